/*
 * Controls the player character on the grid: stores each pilot's cell, places or teleports the
 * model there, swaps pilot models and key-hint followers, and drives animations. In solo mode one
 * object serves both pilots. Pilot 1's cell is kept in playerRow/playerColumn and pilot 2's in
 * ToPartner's toPlayerRow/toPlayerColumn, and Tab switches between them. Each physics step it
 * rebuilds one-hot position boards for itself and the partner and turns on glowing when they are
 * within two steps. Teleports keep isTeleporting set for their whole length, which MapController
 * reads to hold back input, and they raise OnTileClicked at the end.
 */
using System.Collections;
using UnityEngine;


public class Player : MonoBehaviour
{
    public static Player Instance { get; private set; }

    [Header("Settings")]
    public bool isSolo = true;
    /// <summary>
    /// World spacing of one cell; GetDestinationPosition multiplies row and column by it.
    /// </summary>
    public float tileSize = TILE_SIZE;
    public float yOffset = PLAYER_Y_OFFSET;
    private const float TILE_SIZE = 1.5f;
    private const float PLAYER_Y_OFFSET = 0.9f;

    private SettingManager settingManager;

    public int pilot;
    public int playerRow;
    public int playerColumn;
    /// <summary>
    /// Lets the first MoveToTile snap into place without a teleport.
    /// </summary>
    private bool isFirstMove = true;
    public bool isTeleporting;
    public bool isGlowing;

    /// <summary>
    /// One-hot board with 1 on the player's cell, rebuilt every FixedUpdate.
    /// </summary>
    public int[,] realPositionPlayer;

    /// <summary>
    /// Raised at the end of every completed teleport, after the return to idle.
    /// </summary>
    public event System.Action OnTileClicked;

    [Header("Input UI (disable 키 입력용)")]
    public GameObject inputUI;

    [Header("Prefabs")]
    public GameObject helianPrefab;
    public GameObject inoteraPrefab;

    [Header("Follower")]
    public GameObject PlayerE_Helian_Prefab;
    public GameObject PlayerE_Inotera_Prefab;
    public GameObject PlayerR_Helian_Prefab;
    public GameObject PlayerR_Inotera_Prefab;
    public GameObject PlayerKeyE_Prefab;
    public GameObject PlayerKeyR_Prefab;

    [HideInInspector]
    public GameObject PlayerE;
    [HideInInspector]
    public GameObject PlayerKeyE;
    [HideInInspector]
    public GameObject PlayerR;
    [HideInInspector]
    public GameObject PlayerKeyR;

    // 오프셋
    [Header("Follower Offsets")]
    public Vector3 offset_PlayerE = new Vector3(-1.2f, 0.4f, 0f);
    public Vector3 offset_PlayerKeyE = new Vector3(-1.2f, -0.4f, 0f);
    public Vector3 offset_PlayerR = new Vector3(1.2f, 0.4f, 0f);
    public Vector3 offset_PlayerKeyR = new Vector3(1.2f, -0.4f, 0f);

    [Header("Key Follower Animator Trigger Names")]
    public string keyETrigger = "PlayE";
    public string keyRTrigger = "PlayR";

    [Header("Teleport Clips (Normal)")]
    public AnimationClip teleportStartClipHel;
    public AnimationClip teleportEndClipHel;
    public AnimationClip teleportStartClipEno;
    public AnimationClip teleportEndClipEno;

    [Header("Teleport Clips (Glow)")]
    public AnimationClip teleportStartClipHelGlow;
    public AnimationClip teleportEndClipHelGlow;
    public AnimationClip teleportStartClipEnoGlow;
    public AnimationClip teleportEndClipEnoGlow;

    [Header("Submit Clips (Normal)")]
    public AnimationClip submitNormalClipHel;
    public AnimationClip submitNormalClipEno;

    [Header("Submit Clips (Glow)")]
    public AnimationClip submitGlowClipHel;
    public AnimationClip submitGlowClipEno;

    private GameObject currentModel;
    private Animator currentAnimator;

    AnimationClip normalStartClip;
    AnimationClip normalEndClip;
    AnimationClip glowStartClip;
    AnimationClip glowEndClip;

    AnimationClip submitNormalClip;
    AnimationClip submitGlowClip;

    private Coroutine idleCycleCoroutine;

    /// <summary>
    /// Parameter names are hashed once, so animator calls skip string lookups.
    /// </summary>
    private readonly int hashGlow = Animator.StringToHash("IsGlow");
    private readonly int hashTeleportStart = Animator.StringToHash("TeleportStart");
    private readonly int hashTeleportEnd = Animator.StringToHash("TeleportEnd");
    private readonly int hashTeleportStartGlow = Animator.StringToHash("TeleportStartGlow");
    private readonly int hashTeleportEndGlow = Animator.StringToHash("TeleportEndGlow");
    private readonly int hashSubmitStart = Animator.StringToHash("SubmitStart");
    private readonly int hashSubmitStartGlow = Animator.StringToHash("SubmitStartGlow");
    private readonly int hashIdle = Animator.StringToHash("Idle");
    private readonly int hashIdle2 = Animator.StringToHash("Idle2");

    /// <summary>
    /// Last seen ToPartner.toAnswerLimit; a drop below it starts the submit animation.
    /// </summary>
    public int prevToAnswerLimit;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        gameObject.tag = "Player";

        settingManager = FindAnyObjectByType<SettingManager>();
        // Read before the position setup below, which picks map data by pilot when isSolo is
        // false.
        pilot = DataManager.Instance.nowPlayer.pilot;
        InitializePlayerPosition();
        InitializeRealPositionPlayer();
    }

    private void Start()
    {
        InstantiatePilotModel();
        StartCoroutine(ReturnToIdleRoutine());

        // Toggling twice ends on the starting pilot but runs the full switch for each one, so
        // model, map, minimap and ToPartner coordinates are refreshed for both.
        if (isSolo)
        {
            for (int i = 0; i < 2; i++)
            {
                TogglePilot();
                ToPartner.instance.UpdateToCoordinateFromOtherPilot();
                ToPartner.instance.UpdatePlayerShowCoordinateFromCurrentPilot();
            }
        }
    }

    private void Update()
    {
        if (isSolo)
        {
            if (inputUI == null || !inputUI.activeSelf)
            {
                if (!isTeleporting && Input.GetKeyDown(KeyCode.Tab))
                {
                    settingManager.PlayButton();
                    TogglePilot();
                }
            }
        }

        // ToPartner의 수량 변경 감지를 Update에서 처리
        if (ToPartner.instance != null)
        {
            int currentLimit = ToPartner.instance.toAnswerLimit;
            // Example: 3 last frame and 2 now starts SubmitRoutine once; a rise only updates the
            // stored value.
            if (currentLimit < prevToAnswerLimit)
                if (currentAnimator != null)
                    StartCoroutine(SubmitRoutine());
            prevToAnswerLimit = currentLimit;
        }

        ToPartner.instance.UpdateToCoordinateFromOtherPilot();
        UpdateFollowers();
    }

    private void FixedUpdate()
    {
        // Both boards are rebuilt just before the glow check, so it compares current positions.
        InitializeRealPositionPlayer();
        ToPartner.instance.InitializeRealPositionPartner();
        UpdateGlowState();
    }

    /// <summary>
    /// In solo mode the shown pilot picks the source, pilot 1 the player's fields and pilot 2
    /// ToPartner's; otherwise the player's own fields hold this player's cell.
    /// </summary>
    public Vector2Int CurrentTileCoordinates
    {
        get
        {
            if (isSolo)
            {
                if (pilot == 1)
                    return new Vector2Int(playerRow, playerColumn);
                else
                    return new Vector2Int(ToPartner.instance.toPlayerRow, ToPartner.instance.toPlayerColumn);
            }
            else
            {
                return new Vector2Int(playerRow, playerColumn);
            }
        }
    }

    private void InitializePlayerPosition()
    {
        // Without a Map the cell fields keep their current values.
        if (Map.instance == null) return;

        // Solo mode fills both pilots' start cells; otherwise only the cell of this player's own
        // pilot.
        if (isSolo)
        {
            var p1 = Map.instance.GetPilot(1);
            var p2 = Map.instance.GetPilot(2);

            playerRow = p1.link.player_row;
            playerColumn = p1.link.player_col;

            ToPartner.instance.toPlayerRow = p2.link.player_row;
            ToPartner.instance.toPlayerColumn = p2.link.player_col;
        }
        else
        {
            var p = Map.instance.GetPilot(pilot);
            playerRow = p.link.player_row;
            playerColumn = p.link.player_col;
        }
    }

    private Vector3 GetDestinationPosition()
    {
        Vector2Int coord = CurrentTileCoordinates;
        // Column gives x and row gives y downward: with tileSize 1.5 and yOffset 0.9, cell (2, 3)
        // maps to (4.5, -2.1), keeping the current z.
        float posX = coord.y * tileSize;
        float posY = -coord.x * tileSize + yOffset;
        return new Vector3(posX, posY, transform.position.z);
    }

    #region SetTileData
    /// <summary>
    /// Stores the cell in the slot of the pilot being shown, ToPartner for pilot 2 in solo mode,
    /// then moves there.
    /// </summary>
    public void SetTileData(int row, int col)
    {
        if (isSolo)
        {
            if (pilot == 1)
            {
                playerRow = row;
                playerColumn = col;
            }
            else
            {
                ToPartner.instance.toPlayerRow = row;
                ToPartner.instance.toPlayerColumn = col;
            }
        }
        else
        {
            playerRow = row;
            playerColumn = col;
        }

        MoveToTile();
    }

    public void MoveToTile()
    {
        Vector3 destination = GetDestinationPosition();
        // Every move after the first runs as a coroutine, so the position changes later, not when
        // this method returns.
        if (isFirstMove)
        {
            transform.position = destination;
            isFirstMove = false;
        }
        else
        {
            StartCoroutine(TeleportRoutine(destination));
        }
    }
    #endregion

    #region Teleport
    private IEnumerator TeleportRoutine(Vector3 destination)
    {
        // Set before anything else so that input here and in MapController stops while the
        // animation runs.
        isTeleporting = true;
        if (currentAnimator == null) yield break;

        // Each wait lasts the length of the clip chosen for the current pilot in
        // InstantiatePilotModel.
        currentAnimator.SetBool(hashGlow, isGlowing);
        settingManager.PlayTeleport();

        if (isGlowing)
        {
            currentAnimator.SetTrigger(hashTeleportStartGlow);
            yield return new WaitForSeconds(glowStartClip.length);
        }
        else
        {
            currentAnimator.SetTrigger(hashTeleportStart);
            yield return new WaitForSeconds(normalStartClip.length);
        }

        // The jump happens between the start and end animations.
        transform.position = destination;

        if (isGlowing)
        {
            currentAnimator.SetTrigger(hashTeleportEndGlow);
            yield return new WaitForSeconds(glowEndClip.length);
        }
        else
        {
            currentAnimator.SetTrigger(hashTeleportEnd);
            yield return new WaitForSeconds(normalEndClip.length);
        }

        // skipIdle2Wait is true, so idle is triggered at once; the event, the achievement call and
        // clearing isTeleporting follow it.
        yield return StartCoroutine(ReturnToIdleRoutine(true));

        OnTileClicked?.Invoke();
        AchievementManager.Instance?.OnMoved(isGlowing);
        isTeleporting = false;
    }
    #endregion

    #region Submit
    /// <summary>
    /// Plays the submit clip for the current glow state, then returns to idle without waiting for
    /// Idle2.
    /// </summary>
    private IEnumerator SubmitRoutine()
    {
        if (currentAnimator == null) yield break;

        currentAnimator.SetBool(hashGlow, isGlowing);

        if (isGlowing)
        {
            currentAnimator.SetTrigger(hashSubmitStartGlow);
            yield return new WaitForSeconds(submitGlowClip.length);
        }
        else
        {
            currentAnimator.SetTrigger(hashSubmitStart);
            yield return new WaitForSeconds(submitNormalClip.length);
        }

        yield return StartCoroutine(ReturnToIdleRoutine(true));
    }
    #endregion

    #region ReturnToIdle
    /// <summary>
    /// skipIdle2Wait = true 이면 Idle2 완료 대기를 생략
    /// (텔레포트 후처럼 Idle2 완료 대기가 불필요한 경우 사용)
    /// </summary>
    private IEnumerator ReturnToIdleRoutine(bool skipIdle2Wait = false)
    {
        if (currentAnimator == null) yield break;

        if (!skipIdle2Wait)
        {
            // Idle2 재생 중이면 완전히 완료될 때까지 대기
            if (currentAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle2"))
            {
                // normalizedTime reaches 1 at the end of one pass through the state, so this waits
                // out the rest of the current Idle2 play.
                while (currentAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
                    yield return null;
            }
        }

        currentAnimator.SetTrigger(hashIdle);
        // Each return to idle restarts the random Idle2 timer.
        StartIdleCycle();
    }
    #endregion

    #region PilotModel
    public void InstantiatePilotModel()
    {
        // The previous model is removed so switching pilots does not stack models under the
        // player.
        if (currentModel != null) 
            Destroy(currentModel);
        GameObject modelPrefab = pilot == 1 ? helianPrefab : inoteraPrefab;
        
        if (modelPrefab == null) 
            return;

        currentModel = Instantiate(modelPrefab, transform);
        currentModel.transform.localPosition = Vector3.zero;
        currentAnimator = currentModel.GetComponentInChildren<Animator>();
        if (currentAnimator == null) 
            return;

        // Rebind and Update(0) reset the new animator and evaluate its default state before any
        // trigger is set.
        currentAnimator.Rebind();
        currentAnimator.Update(0f);

        // Pilot 1 gets the Hel clip set and any other value the Eno set; the teleport and submit
        // waits read these fields.
        if (pilot == 1)
        {
            normalStartClip = teleportStartClipHel;
            normalEndClip = teleportEndClipHel;
            glowStartClip = teleportStartClipHelGlow;
            glowEndClip = teleportEndClipHelGlow;
            submitNormalClip = submitNormalClipHel;
            submitGlowClip = submitGlowClipHel;
        }
        else
        {
            normalStartClip = teleportStartClipEno;
            normalEndClip = teleportEndClipEno;
            glowStartClip = teleportStartClipEnoGlow;
            glowEndClip = teleportEndClipEnoGlow;
            submitNormalClip = submitNormalClipEno;
            submitGlowClip = submitGlowClipEno;
        }
    }
    #endregion

    #region Glow
    private void UpdateGlowState()
    {
        if (realPositionPlayer == null || ToPartner.instance?.realPositionPartner == null) return;

        // The partner board is scanned using the player's board size.
        int size = realPositionPlayer.GetLength(0);
        Vector2Int myPos = FindPosition(realPositionPlayer, size);
        Vector2Int otherPos = FindPosition(ToPartner.instance.realPositionPartner, size);

        if (myPos.x < 0 || otherPos.x < 0) return;

        bool wasGlowing = isGlowing;
        // Manhattan distance of at most 2: (3,4) and (4,5) give 1 + 1 = 2 and glow, while (3,4)
        // and (5,5) give 3 and do not.
        isGlowing = Mathf.Abs(myPos.x - otherPos.x) + Mathf.Abs(myPos.y - otherPos.y) <= 2;

        // Animator and sound change only on a transition, and the resonance sound plays only when
        // glowing starts.
        if (isGlowing != wasGlowing)
        {
            currentAnimator?.SetBool(hashGlow, isGlowing);
            if (isGlowing) 
                settingManager.PlayResonance();
        }
    }

    /// <summary>
    /// Row-major scan for the first cell equal to 1; (-1, -1) when the board has none, as after an
    /// out-of-range cell.
    /// </summary>
    private Vector2Int FindPosition(int[,] arr, int size)
    {
        for (int r = 0; r < size; r++)
            for (int c = 0; c < size; c++)
                if (arr[r, c] == 1)
                    return new Vector2Int(r, c);

        return new Vector2Int(-1, -1);
    }
    #endregion

    #region TogglePilot
    private void TogglePilot()
    {
        // The pilot changes first because every later step reads it: model, destination, boards,
        // map placement, rendering and followers.
        pilot = pilot == 1 ? 2 : 1;
        // The new model starts without glow, and the next FixedUpdate recomputes it, setting the
        // animator flag if glowing turns on.
        isGlowing = false;
        InstantiatePilotModel();
        transform.position = GetDestinationPosition();
        InitializeRealPositionPlayer();
        ToPartner.instance.InitializeRealPositionPartner();
        StartCoroutine(ReturnToIdleRoutine());
        Map.instance.PlaceTiles();
        FindAnyObjectByType<MapController>()?.RenderCurrentPilotMap();
        UpdateAllFollowers();
        ToPartner.instance.DrawMinimapFromPilotData();
        AchievementManager.Instance?.OnViewpointToggled();
    }
    #endregion

    #region IdleCycle
    /// <summary>
    /// A pending timer is stopped first so only one Idle2 countdown runs at a time.
    /// </summary>
    private void StartIdleCycle()
    {
        if (idleCycleCoroutine != null) 
            StopCoroutine(idleCycleCoroutine);
        idleCycleCoroutine = StartCoroutine(IdleCycle());
    }

    private IEnumerator IdleCycle()
    {
        // One random wait of 5 to 10 seconds, then a single Idle2 trigger; the next countdown
        // starts only when ReturnToIdleRoutine runs again.
        yield return new WaitForSeconds(Random.Range(5f, 10f));
        if (currentAnimator != null)
        {
            currentAnimator.SetTrigger(hashIdle2);
        }
    }
    #endregion

    public void InitializeRealPositionPlayer()
    {
        if (Map.instance == null) return;

        // In solo mode this always uses pilot 1's map data and playerRow/playerColumn, which hold
        // pilot 1's cell there, whichever pilot is shown.
        int pilotIndex = isSolo ? 1 : pilot;
        ref var p = ref Map.instance.GetPilot(pilotIndex);
        int size = p.coordinate.GetLength(0);

        int[,] tempBoard = new int[size, size];
        
        int row = playerRow;
        int col = playerColumn;

        // An out-of-range cell leaves the board all zeros, which FindPosition reports as (-1, -1),
        // so the glow state is left as it is.
        if (row >= 0 && row < size && col >= 0 && col < size)
        {
            tempBoard[row, col] = 1;
        }
        else
        {
            Debug.LogWarning($"[InitializeRealPositionPlayer] 좌표가 유효하지 않음: ({row}, {col})");
        }

        // Rotated by the pilot's unrotation value before UpdateGlowState compares it with the
        // partner's board.
        realPositionPlayer = Map.instance.RotateMap(tempBoard, p.unrotation);
    }

    #region Followers
    /// <summary>
    /// Runs every frame so the followers track the player, including the jump mid-teleport.
    /// </summary>
    private void UpdateFollowers()
    {
        if (PlayerE != null)
            PlayerE.transform.position = transform.position + offset_PlayerE;

        if (PlayerKeyE != null)
            PlayerKeyE.transform.position = transform.position + offset_PlayerKeyE;

        if (PlayerR != null)
            PlayerR.transform.position = transform.position + offset_PlayerR;

        if (PlayerKeyR != null)
            PlayerKeyR.transform.position = transform.position + offset_PlayerKeyR;
    }

    /// <summary>
    /// Destroys every follower and recreates them for the current pilot. With isKeyAni off none are
    /// created, so they disappear. The E and R figures use prefabs that depend on the pilot, while
    /// both pilots share the key-hint prefabs.
    /// </summary>
    public void UpdateAllFollowers()
    {
        bool isKeyAni = DataManager.Instance.nowPlayer.isKeyAni;

        if (PlayerE != null) 
        { Destroy(PlayerE); 
        PlayerE = null; }
        if (PlayerR != null) 
        { Destroy(PlayerR); 
        PlayerR = null; }
        if (PlayerKeyE != null) 
        { Destroy(PlayerKeyE); 
        PlayerKeyE = null; }
        if (PlayerKeyR != null) 
        { Destroy(PlayerKeyR); 
        PlayerKeyR = null; }

        GameObject prefabE = pilot == 1 ? PlayerE_Helian_Prefab : PlayerE_Inotera_Prefab;
        GameObject prefabR = pilot == 1 ? PlayerR_Helian_Prefab : PlayerR_Inotera_Prefab;

        if (isKeyAni)
        {
            if (prefabE != null)
                PlayerE = Instantiate(prefabE, transform.position + offset_PlayerE, Quaternion.identity);
            if (prefabR != null)
                PlayerR = Instantiate(prefabR, transform.position + offset_PlayerR, Quaternion.identity);
        }

        if (isKeyAni)
        {
            if (PlayerKeyE_Prefab != null)
                PlayerKeyE = Instantiate(PlayerKeyE_Prefab, transform.position + offset_PlayerKeyE, Quaternion.identity);
            if (PlayerKeyR_Prefab != null)
                PlayerKeyR = Instantiate(PlayerKeyR_Prefab, transform.position + offset_PlayerKeyR, Quaternion.identity);
        }
    }
    #endregion

}
