/*
 * Keeps copies of map state for the local pilot and the partner pilot, both read from Map, and
 * draws the local pilot's minimap as child objects of this transform. Start copies each pilot's
 * discovered cells into its show grid, reads the answer limit, and either hides the minimap or
 * draws it, depending on the current stage. WaitForMapAndPlayer reads the answer limit again once
 * Map and Player exist. Every physics step rebuilds the partner's position grid. Every frame,
 * Update starts a delayed answer check for both pilots once this pilot's submit flag and the
 * partner's submit flag are both set.
 */
using UnityEngine;
using System.Collections;

public class ToPartner : MonoBehaviour
{
    /// <summary>
    /// The four grids below have this fixed size, but the copy loops index them by the pilot
    /// arrays' dimensions, so those arrays must be no larger than 9 by 9.
    /// </summary>
    private const int MAX_MAP_SIZE = 9;

    [HideInInspector] public int[,] toCoordinateReal = new int[MAX_MAP_SIZE, MAX_MAP_SIZE];
    [HideInInspector] public int[,] toDiscoveredReal = new int[MAX_MAP_SIZE, MAX_MAP_SIZE];
    [HideInInspector] public int[,] toShowCoordinate = new int[MAX_MAP_SIZE, MAX_MAP_SIZE];
    [HideInInspector] public int[,] playerShowCoordinate = new int[MAX_MAP_SIZE, MAX_MAP_SIZE];

    /// <summary>
    /// Awake only sets this when it is empty, so a second ToPartner leaves the first one as the
    /// instance.
    /// </summary>
    public static ToPartner instance;

    SettingManager settingManager;
    [HideInInspector] public int toPilot;
    [HideInInspector] public int toPlayerRow, toPlayerColumn;
    [HideInInspector] public int[,] realPositionPartner;
    [HideInInspector] public int toRotation;
    /// <summary>
    /// The to-prefixed flags belong to the partner pilot; the three flags below belong to this
    /// pilot.
    /// </summary>
    [HideInInspector] public bool toSubmit, toCorrect, toGameover;
    [HideInInspector] public int toAnswerLimit;

    [HideInInspector] public bool submit;
    [HideInInspector] public bool correct;
    [HideInInspector] public bool gameover;

    /// <summary>
    /// Stops Update from starting a second DelayedAnswerCheck while one is still waiting.
    /// </summary>
    bool isChecking = false;

    // 미니맵 설정
    private const float MINIMAP_TILE_SIZE = 3f;
    public float tileSize = MINIMAP_TILE_SIZE;
    public Vector3 tileScale = new Vector3(2f, 2f, 1f);

    [Header("Minimap Offset Settings")]
    public Vector3 offset = new Vector3(MINIMAP_X_OFFSET, MINIMAP_Y_OFFSET, 0f);
    private const float MINIMAP_X_OFFSET = -30f;
    private const float MINIMAP_Y_OFFSET = 20f;

    [Header("Minimap Tile Prefabs (1~5)")]
    public GameObject[] tilePrefabs;

    [Header("Minimap Answer Tile")]
    public GameObject answerTilePrefab;

    [Header("Minimap Canvas & Sprite")]
    public GameObject miniMapCanvas;
    public GameObject miniMapSprite;

    public GameObject answerTilePrefabHelian;
    public GameObject answerTilePrefabInotera;

    [Header("Minimap Stage 제한")]
    public int stageThreshold = 6; // 6 이상이면 숨김

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void Start()
    {
        settingManager = FindAnyObjectByType<SettingManager>();
        // This only fills toShowCoordinate in solo play, so in a two-player game the grid stays as
        // it is.
        UpdateToCoordinateFromOtherPilot();
        UpdatePlayerShowCoordinateFromCurrentPilot();
        // If Map or Player is not ready yet, this is skipped, and WaitForMapAndPlayer reads the
        // answer limit once both exist.
        if (Map.instance != null && Player.Instance != null)
        {
            toAnswerLimit = Map.instance.answerLimit;
            Player.Instance.prevToAnswerLimit = toAnswerLimit;
        }
        
        int stage = DataManager.Instance.nowPlayer.currentStage;

        if(stage >= stageThreshold || stage < 1)
        {
            SetMiniMapActive(false);
        }
        else
        {
            SetMiniMapActive(true);
            DrawMinimapFromPilotData();
        }

        // Filling this here means realPositionPartner is not null before the first FixedUpdate.
        InitializeRealPositionPartner();
        StartCoroutine(WaitForMapAndPlayer());
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            DrawMinimapFromPilotData();
        }

        // Both pilots must have submitted before any check starts.
        if (submit && toSubmit && !isChecking)
        {
            isChecking = true;
            StartCoroutine(DelayedAnswerCheck());
        }
    }
    void FixedUpdate()
    {
        InitializeRealPositionPartner();
    }

    IEnumerator DelayedAnswerCheck()
    {
        isChecking = true;

        // Both flags are cleared before the wait, so an answer submitted during the two seconds
        // starts a new check only after isChecking is reset.
        submit = false;
        toSubmit = false;

        yield return new WaitForSeconds(2f);

        Map.instance.CheckBothPilotsAnswer();

        isChecking = false;
    }

    /// <summary>
    /// The answer button: submits this pilot's answer; in solo play both pilots' answers go at once.
    /// </summary>
    public void SubmitAnswer()
    {
        submit = true;
        // In solo play one press sets both flags, so Update starts the check on the next frame.
        if (Player.Instance != null && Player.Instance.isSolo) toSubmit = true;
    }

    public void UpdateToCoordinateFromOtherPilot()
    {
        if (Player.Instance == null || !Player.Instance.isSolo || Map.instance == null) return;

        // Pilots are numbered 1 and 2; any pilot number other than 1 gets pilot 1 as its partner.
        int otherPilot = (Player.Instance.pilot == 1) ? 2 : 1;
        ref Map.PilotData pilot = ref Map.instance.GetPilot(otherPilot);

        int[,] coordinate = pilot.coordinate;
        int[,] discovered = pilot.discovered;

        int rows = coordinate.GetLength(0);
        int cols = coordinate.GetLength(1);

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                // A cell shows its coordinate value only when its discovered state is 2 or 3; for
                // example, a cell with discovered state 1 shows 0.
                toShowCoordinate[i, j] = (discovered[i, j] == 2 || discovered[i, j] == 3) ? coordinate[i, j] : 0;
            }
        }
    }

    public void UpdatePlayerShowCoordinateFromCurrentPilot()
    {
        if (Map.instance == null || Player.Instance == null) return;

        int myPilot = Player.Instance.pilot;
        ref Map.PilotData pilot = ref Map.instance.GetPilot(myPilot);

        int[,] coordinate = pilot.coordinate;
        int[,] discovered = pilot.discovered;

        int rows = coordinate.GetLength(0);
        int cols = coordinate.GetLength(1);

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                playerShowCoordinate[i, j] = (discovered[i, j] == 2 || discovered[i, j] == 3) ? coordinate[i, j] : 0;
            }
        }
    }

    public void InitializeRealPositionPartner()
    {
        if (Map.instance == null || Player.Instance == null) return;

        // In solo play the partner is always pilot 2; otherwise it is the other pilot.
        int partnerPilot = Player.Instance.isSolo ? 2 : (Player.Instance.pilot == 1 ? 2 : 1);
        ref Map.PilotData partner = ref Map.instance.GetPilot(partnerPilot);

        int[,] coordinate = partner.coordinate;

        int rows = coordinate.GetLength(0);
        // The grid is square and uses the row count for both sides, with a single 1 marking the
        // partner's cell.
        int[,] partnerPosition = new int[rows, rows];

        // If the position is out of range, the grid stays all zeros and a warning is logged on
        // every physics step.
        if (toPlayerRow >= 0 && toPlayerRow < rows && toPlayerColumn >= 0 && toPlayerColumn < rows)
        {
            partnerPosition[toPlayerRow, toPlayerColumn] = 1;
        }
        else
        {
            Debug.LogWarning($"toPlayerRow/Column 값이 범위를 벗어났습니다: ({toPlayerRow}, {toPlayerColumn})");
        }

        // Each call replaces realPositionPartner with the grid that Map.RotateMap returns for the
        // partner's unrotation value.
        realPositionPartner = Map.instance.RotateMap(partnerPosition, partner.unrotation);
    }

    IEnumerator WaitForMapAndPlayer()
    {
        yield return new WaitUntil(() => Map.instance != null && Player.Instance != null);

        toAnswerLimit = Map.instance.answerLimit;
        Player.Instance.prevToAnswerLimit = toAnswerLimit;
    }

    public void DrawMinimapFromPilotData()
    {
        if (Map.instance == null || Player.Instance == null)
        {
            return;
        }

        int myPilot = Player.Instance.pilot;
        ref Map.PilotData pilot = ref Map.instance.GetPilot(myPilot);

        if (pilot.miniMap == null)
        {
            Debug.LogWarning("PilotData에 miniMap 배열이 없습니다.");
            return;
        }

        int rows = pilot.miniMap.GetLength(0);
        int cols = pilot.miniMap.GetLength(1);

        // These values center the grid on the offset; for example, with 5 columns and tileSize 3,
        // startX is -6, so the columns land at -6, -3, 0, 3 and 6, and with 5 rows the first row
        // sits at the top, at y = 6.
        float startX = -(cols - 1) * 0.5f * tileSize;
        float startY = (rows - 1) * 0.5f * tileSize;

        // Every child is destroyed, including any child that is not a tile, so each redraw
        // replaces the last drawing instead of stacking on it.
        ClearAllChildren();

        // If no layer named MiniMap exists, the tiles fall back to the default layer 0.
        int minimapLayer = LayerMask.NameToLayer("MiniMap");
        if (minimapLayer == -1)
            minimapLayer = 0;

        for (int y = 0; y < rows; y++)
        {
            for (int x = 0; x < cols; x++)
            {
                int tileType = pilot.miniMap[y, x];
                // A value of 0 means an empty cell, and values from 1 up to the number of prefabs
                // select tilePrefabs[value - 1]; any other value is logged and skipped.
                if (tileType == 0) continue;

                if (tileType < 1 || tileType > tilePrefabs.Length)
                {
                    Debug.LogWarning($"미니맵 타일 타입 오류: ({y},{x}) = {tileType}");
                    continue;
                }

                Vector3 tilePos = new Vector3(
                    x * tileSize + startX,
                    -y * tileSize + startY,
                    0f
                ) + offset;

                GameObject tile = Instantiate(
                    tilePrefabs[tileType - 1],
                    tilePos,
                    Quaternion.identity,
                    transform
                );

                tile.transform.localScale = tileScale;
                tile.layer = minimapLayer;
            }
        }

        // Pilot 1 uses the Helian marker, and every other pilot number uses the Inotera marker.
        GameObject answerPrefabToUse = (myPilot == 1)
            ? answerTilePrefabHelian
            : answerTilePrefabInotera;

        if (pilot.miniAnswer != null && answerPrefabToUse != null)
        {
            int answerRows = pilot.miniAnswer.GetLength(0);
            int answerCols = pilot.miniAnswer.GetLength(1);

            // A size mismatch only logs a warning; the markers still use startX and startY from
            // the miniMap, so they may not line up with the tiles.
            if (answerRows != rows || answerCols != cols)
            {
                Debug.LogWarning("miniMap과 miniAnswer 배열 크기가 다릅니다.");
            }

            for (int y = 0; y < answerRows; y++)
            {
                for (int x = 0; x < answerCols; x++)
                {
                    if (pilot.miniAnswer[y, x] == 1)
                    {
                        // Each marker is placed 1.5 units above the center of its cell.
                        Vector3 answerPos = new Vector3(
                            x * tileSize + startX,
                            -y * tileSize + startY + 1.5f,
                            0f
                        ) + offset;

                        GameObject answerTile = Instantiate(
                            answerPrefabToUse,
                            answerPos,
                            Quaternion.identity,
                            transform
                        );

                        answerTile.transform.localScale = new Vector3(2.2f, 2.2f, 0f);
                        answerTile.layer = minimapLayer;

                        SpriteRenderer sr = answerTile.GetComponent<SpriteRenderer>();
                        if (sr != null)
                        {
                            // A sorting order of 10 lifts the marker above lower-ordered sprites
                            // in the same sorting layer.
                            sr.sortingOrder = 10;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Either object may be unassigned; only the ones that are set are toggled.
    /// </summary>
    public void SetMiniMapActive(bool isActive)
    {
        if (miniMapCanvas != null)
        {
            miniMapCanvas.SetActive(isActive);
        }

        if (miniMapSprite != null)
        {
            miniMapSprite.SetActive(isActive);
        }
    }

    void ClearAllChildren()
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }
}
