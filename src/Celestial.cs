/*
 * Shows a two-layer map overlay. When toggled open, it copies the current pilot's and the
 * partner's grids from Map and ToPartner, then spawns player tiles and partner tiles as children
 * of this object. Each pilot has its own quarter-turn count and offset, which outlast closing the
 * overlay and are reapplied to the copied grids whenever tiles are rebuilt. Keyboard and
 * right-click input only act while the overlay is open, and LateUpdate rebuilds the partner tiles
 * every frame. A partner tile uses a highlighted prefab when a player tile of the same type
 * overlaps it, so player tiles must exist before the partner pass.
 */
using UnityEngine;

public partial class Celestial : MonoBehaviour
{
    /// <summary>
    /// Side length of each cache grid below; the grids are replaced by clones when the overlay
    /// opens, so their size then follows the source arrays.
    /// </summary>
    private const int MAX_MAP_SIZE = 9;
    private SettingManager settingManager;

    // ==========================
    // 좌표 오프셋 상수
    // ==========================
    private const float PLAYER_CEL_X_OFFSET  = 34.5f;
    private const float PLAYER_CEL_Y_OFFSET  = -20.0f;
    private const float PARTNER_CEL_X_OFFSET = 31.5f;
    private const float PARTNER_CEL_Y_OFFSET = -19.6f;
    private const float CEL_TILE_SIZE        = 0.8f;
    private const float MARK_SIZE            = 0.5f;
    private const float MIN_X = 20f;
    private const float MAX_X = 53f;
    private const float MIN_Y = -32f;
    private const float MAX_Y = -3f;

    public static Celestial instance;

    [Header("References")]
    public TipCanvasToggle imageSequencer;
    public GameObject inputUI;

    [Header("Player Tile Prefabs")]
    public GameObject[] celCoordinatePrefabs;  // Player 타일 프리팹
    public GameObject celDiscoveredPrefab;     // 발견되지 않은 타일 프리팹

    [Header("Player Position Prefab")]
    public GameObject playerPositionPrefab;    // 플레이어 위치 표시 프리팹

    [Header("Partner Tile Prefabs")]
    public GameObject[] celToCoordinatePrefabs; // Partner 타일 프리팹
    public GameObject[] sparklePrefabs;         // Player에 발견된 타일 강조 프리팹

    [Header("Placement Settings")]
    public float tileSpacing = 1.5f;             // 타일 간격
    /// <summary>
    /// Grid cell (x, y) is drawn at origin + (x * tileSpacing, -y * tileSpacing) + the pilot's
    /// offset; with the defaults, cell (2, 1) of the player grid lands at (37.5, -21.5).
    /// </summary>
    public Vector3 playerOrigin  = new Vector3(PLAYER_CEL_X_OFFSET, PLAYER_CEL_Y_OFFSET, 0f);
    public Vector3 partnerOrigin = new Vector3(PARTNER_CEL_X_OFFSET, PARTNER_CEL_Y_OFFSET, 0f);
    public Vector3 celTileSize = new Vector3(CEL_TILE_SIZE, CEL_TILE_SIZE, 0f);
    public Vector3 markTileSize = new Vector3(MARK_SIZE, MARK_SIZE, 0f);
    public Vector3 tileScalePlayer = Vector3.one;
    
    /// <summary>
    /// Per-pilot offsets that stay while the component lives; CurrentCelMove picks the one for the
    /// local pilot, and the partner pass reads the other one.
    /// </summary>
    [HideInInspector] public Vector3 celMove1 = Vector3.zero; // Player1 이동량
    [HideInInspector] public Vector3 celMove2 = Vector3.zero; // Player2 이동량

    // ==========================
    // 오버레이 캐시
    // ==========================
    public int[,] celCoordinate      = new int[MAX_MAP_SIZE, MAX_MAP_SIZE];
    public int[,] celDiscovered      = new int[MAX_MAP_SIZE, MAX_MAP_SIZE];
    public int[,] celToCoordinate    = new int[MAX_MAP_SIZE, MAX_MAP_SIZE];
    public int[,] celPlayerCoordinate= new int[MAX_MAP_SIZE, MAX_MAP_SIZE];

    /// <summary>
    /// Quarter-turn counts for pilot 1 and pilot 2, kept in 0..3 by the modulo in the rotate
    /// methods.
    /// </summary>
    int rotateCount1 = 0;
    int rotateCount2 = 0;
    /// <summary>
    /// True while the overlay is open; it gates Update and LateUpdate and decides which branch
    /// ToggleCelestial takes.
    /// </summary>
    bool celSwitch   = false;

    private int celestialLayer;

    void Awake()
    {
        // The first instance wins; a later Celestial leaves the static reference unchanged.
        if (instance == null) instance = this;
        // NameToLayer gives -1 when no layer has that name, which is why every spawn checks for -1
        // before assigning the layer.
        celestialLayer = LayerMask.NameToLayer("Celestial");
        settingManager = FindAnyObjectByType<SettingManager>();
    }

    void Update()
    {
        if (!celSwitch) return;

        HandleResetInput();
        HandleDirectionInput(); // 방향키 이동
        HandleRotateInput();    // 마우스 클릭: 타일 회전
    }

    private void LateUpdate() {
        // While the overlay is open, partner tiles rebuild every frame, since colour depends on
        // overlapping player tiles found by physics.
        if (celSwitch) PlacePartnerTiles();
    }

    /// <summary>
    /// Returns a reference to the offset field itself, so callers can change it in place; pilot 1
    /// maps to celMove1, and any other pilot, or no Player, maps to celMove2.
    /// </summary>
    ref Vector3 CurrentCelMove =>
        ref (Player.Instance != null && Player.Instance.pilot == 1 ? ref celMove1 : ref celMove2);

    void HandleDirectionInput()
    {
        Vector3 move = Vector3.zero;
        // Each key adds one tileSpacing step; opposite keys pressed in the same frame cancel out
        // to zero, and then nothing moves.
        if (Input.GetKeyDown(KeyCode.LeftArrow)  || Input.GetKeyDown(KeyCode.A)) move.x -= tileSpacing;
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) move.x += tileSpacing;
        if (Input.GetKeyDown(KeyCode.UpArrow)    || Input.GetKeyDown(KeyCode.W)) move.y += tileSpacing;
        if (Input.GetKeyDown(KeyCode.DownArrow)  || Input.GetKeyDown(KeyCode.S)) move.y -= tileSpacing;

        if (move != Vector3.zero) {
            TryMoveCelestial(move);
        }
    }

    void HandleRotateInput()
    {
        // Mouse button 1 is the right button.
        if (Input.GetMouseButtonDown(1)) {
            RotatePlayerTiles();
            settingManager.PlayScope();
        }
    }

    // ==========================
    // 1) Celestial 토글 (Player1/Player2)
    // ==========================
    public void ToggleCelestial()
    {
        // Toggling is ignored during a teleport, for both opening and closing.
        if (Player.Instance != null && Player.Instance.isTeleporting) return;

        if (celSwitch == false)
        {
            settingManager.PlayCelBGM();
            // The ToPartner grids are refreshed before InitializeCelestialData clones them, so the
            // overlay shows current values.
            ToPartner.instance.UpdateToCoordinateFromOtherPilot();
            ToPartner.instance.UpdatePlayerShowCoordinateFromCurrentPilot();
            InitializeCelestialData();
            // Player tiles are spawned before partner tiles because the partner pass looks for
            // overlapping player tiles to choose its prefab.
            PlacePlayerTiles();
            PlacePartnerTiles();
            
            celSwitch = true;
            AchievementManager.Instance?.OnCelestialUsed();
        }
        else
        {
            // Closing destroys every child, tiles and markers alike; offsets and rotation counts
            // stay, so reopening restores the same layout.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }

            settingManager.PlayGameBGM();
            celSwitch = false;
        }
    }


    void InitializeCelestialData()
    {
        if (Map.instance == null || ToPartner.instance == null)
        {
            Debug.LogWarning("Map 또는 ToPartner 인스턴스를 찾을 수 없습니다.");
            return;
        }

        int rotateCount;

        // In solo play the other pilot's pack is read (pilot 1 reads 2, any other pilot reads 1);
        // otherwise pilot 1's pack is used.
        if (Player.Instance != null && Player.Instance.isSolo)
        {
            int idx = (Player.Instance.pilot == 1) ? 2 : 1;          // 파트너 팩 선택

            // 참조형으로 읽으면 복사 없이 바로 접근 ▶ 성능 향상
            ref Map.PilotData partnerPack = ref Map.instance.GetPilot(idx);
            // Cloning keeps the overlay's rotations from changing the Map's own arrays.
            celCoordinate = (int[,])partnerPack.coordinate.Clone();
            celDiscovered = (int[,])partnerPack.discovered.Clone();
        }
        else
        {
            ref Map.PilotData p1 = ref Map.instance.GetPilot(1);
            celCoordinate = (int[,])p1.coordinate.Clone();
            celDiscovered = (int[,])p1.discovered.Clone();
        }

        celToCoordinate     = (int[,])ToPartner.instance.toShowCoordinate.Clone();
        celPlayerCoordinate = (int[,])ToPartner.instance.playerShowCoordinate.Clone();

        rotateCount = (Player.Instance.pilot == 1 ? rotateCount1 : rotateCount2);

        // Reapplies the stored quarter turns so a reopened overlay keeps the orientation chosen
        // earlier.
        celCoordinate = Map.instance.RotateMap(celCoordinate, rotateCount);
        celDiscovered = Map.instance.RotateMap(celDiscovered, rotateCount);
    }

    

    
    // ==========================
    // 2) Player 타일 배치
    // ==========================

    // ==========================
    // 타일 배치 (Player 이동량 반영)
    // ==========================
    public void PlacePlayerTiles()
    {
        int rotateCount = (Player.Instance.pilot == 1) ? rotateCount1 : rotateCount2;

        // The position grid is rotated from its unrotated copy on each call, so the counter alone
        // decides orientation; a count of 0 leaves it as is.
        int[,] rotatedPositionMap = Map.instance.RotateMap(celPlayerCoordinate, rotateCount);

        int height = rotatedPositionMap.GetLength(0);
        int width  = rotatedPositionMap.GetLength(1);

        Vector3 move = CurrentCelMove;

        // Only player-owned children are removed here, so partner tiles stay until their own pass.
        foreach (Transform child in transform) {
            if (child.CompareTag("Player1Tile") || child.CompareTag("Player1Discovered") || child.CompareTag("PlayerPosition")) {
                Destroy(child.gameObject);
            }
        }

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int type = rotatedPositionMap[y, x];
                // Type 0 means empty; any other type picks prefab type - 1, so types run from 1 to
                // the prefab array length.
                if (type == 0) continue; // 타일이 없으면 스킵

                Vector3 pos = new Vector3(x * tileSpacing, -y * tileSpacing, 0f) + playerOrigin + move;

                GameObject tile = Instantiate(celCoordinatePrefabs[type - 1], pos, Quaternion.identity, transform);
                tile.transform.localScale = tileScalePlayer;
                tile.tag = "Player1Tile";
                if (celestialLayer != -1) tile.layer = celestialLayer; // 레이어 강제

                SpriteRenderer sr = tile.GetComponent<SpriteRenderer>();
                if (sr != null) sr.sortingOrder = 0;
            }
        }

        // 현재 Player 위치 표시
        var coord = Player.Instance.CurrentTileCoordinates;
        // The player's tile is rotated with the same count and grid height as the tiles; newPos.x
        // is the row and newPos.y the column, which is why they swap into world y and x below.
        Vector2Int newPos  = Map.instance.RotatePosition(coord, rotateCount, height);
        if (newPos.x >= 0 && newPos.y >= 0 && newPos.x < height && newPos.y < width)
        {
            // The marker sits half a unit above its cell and sorts above the tiles (5, against 0
            // for player tiles and 3 for partner tiles).
            Vector3 pos = new Vector3(newPos.y * tileSpacing, -newPos.x * tileSpacing + 0.5f, 0f) + playerOrigin + move;
            GameObject playerPosObj = Instantiate(playerPositionPrefab, pos, Quaternion.identity, transform);
            playerPosObj.tag = "PlayerPosition";
            playerPosObj.transform.localScale = markTileSize;
            if (celestialLayer != -1) playerPosObj.layer = celestialLayer;

            SpriteRenderer sr = playerPosObj.GetComponent<SpriteRenderer>();
            if (sr != null)
                sr.sortingOrder = 5;
        }
    }

    public void PlacePartnerTiles()
    {
        int height = celToCoordinate.GetLength(0);
        int width  = celToCoordinate.GetLength(1);

        // The partner side uses the other pilot's rotation count and offset, so each pilot's grid
        // follows that pilot's own settings.
        int otherPilot = ((Player.Instance != null && Player.Instance.pilot == 1) ? 2 : 1);
        int rotateCount = (otherPilot == 1 ? rotateCount1 : rotateCount2);
        int[,] rotatedPositionMap = Map.instance.RotateMap(celToCoordinate, rotateCount);

        Vector3 move = (otherPilot == 1 ? celMove1 : celMove2);
        Vector3 basePos = partnerOrigin + move;

        // 매 프레임마다 기존 타일 제거
        foreach (Transform child in transform) {
            if (child.CompareTag("Player2Tile"))
                Destroy(child.gameObject);
        }

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int type = rotatedPositionMap[y, x];
                if (type == 0) continue;

                Vector3 pos = basePos + new Vector3(x * tileSpacing, -y * tileSpacing, 0f);

                // Collects colliders within 0.5 units of the partner cell centre, so a player tile
                // drawn at the same spot counts as overlapping.
                Collider2D[] hits = Physics2D.OverlapCircleAll(pos, 0.5f);
                bool hasDiscovered = false;
                bool hasMatchingPlayer = false;

                foreach (var hit in hits)
                {
                    // A discovered hit wins over everything and ends the search; a same-type
                    // player tile only records a match, so a later discovered hit still overrides
                    // it.
                    if (hit.CompareTag("Player1Discovered"))
                    {
                        hasDiscovered = true; break;
                    }
                    else if (hit.CompareTag("Player1Tile") && GetTypeFromName(hit.name) == type)
                    {
                        hasMatchingPlayer = true;
                    }
                }

                // Discovered gives the plain prefab; a same-type player tile with nothing
                // discovered gives the sparkle prefab; no match gives the plain prefab.
                GameObject prefab = hasDiscovered ? celToCoordinatePrefabs[type - 1] : (hasMatchingPlayer ? sparklePrefabs[type - 1] : celToCoordinatePrefabs[type - 1]);
                GameObject tile = Instantiate(prefab, pos, Quaternion.identity, transform);
                tile.tag = "Player2Tile";
                tile.transform.localScale = celTileSize;
                if (celestialLayer != -1) tile.layer = celestialLayer; // 레이어 강제

                SpriteRenderer sr = tile.GetComponent<SpriteRenderer>();
                if (sr != null)
                    sr.sortingOrder = 3;
            }
        }
    }

    /// <summary>
    /// Reads the last digit of the name before any "(Clone)" suffix; "Tile3(Clone)" gives 3, and a
    /// name without digits gives 0, which matches no tile type. Only one digit is read, so "Tile12"
    /// gives 2.
    /// </summary>
    int GetTypeFromName(string name)
    {
        int cloneIndex = name.IndexOf("(Clone)");
        string baseName = cloneIndex >= 0 ? name.Substring(0, cloneIndex) : name;

        for (int i = baseName.Length - 1; i >= 0; i--)
        {
            if (char.IsDigit(baseName[i]))
                return baseName[i] - '0';
        }

        return 0;
    }


    // ==========================
    // 3) 파트너 타일 회전
    // ==========================
    public void RotatePartnerTiles()
    {
        if (Map.instance == null) return;

        const int ROTATION_COUNT = 1;
        // Turns the stored partner grid one quarter turn and advances the local pilot's counter;
        // PlacePartnerTiles then applies the other pilot's counter on top when drawing.
        celToCoordinate = Map.instance.RotateMap(celToCoordinate, ROTATION_COUNT);

        // The counter wraps from 3 to 0, so four turns return to the start.
        if (Player.Instance != null && Player.Instance.pilot == 1) rotateCount1 = (rotateCount1 + 1) % 4;
        else                                                       rotateCount2 = (rotateCount2 + 1) % 4;

        PlacePartnerTiles();
    }

    // ==========================
    // 4) Player 타일 회전
    // ==========================
    public void RotatePlayerTiles()
    {
        if (Map.instance == null) return;

        const int ROTATION_COUNT = 1;
        // The cached player grids turn along with the counter, so they stay equal to what
        // InitializeCelestialData would build; drawing itself reads the counter in
        // PlacePlayerTiles.
        celCoordinate = Map.instance.RotateMap(celCoordinate, ROTATION_COUNT);
        celDiscovered = Map.instance.RotateMap(celDiscovered, ROTATION_COUNT);

        if (Player.Instance != null && Player.Instance.pilot == 1) rotateCount1 = (rotateCount1 + 1) % 4;
        else                                                       rotateCount2 = (rotateCount2 + 1) % 4;

        PlacePlayerTiles();
    }
}
