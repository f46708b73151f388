using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class Map : MonoBehaviour
{
    /// <summary>
    /// Only the first Map to wake becomes the instance. Later ones keep pointing at it.
    /// </summary>
    public static Map instance;

    // 파일럿 번호
    public const int PILOT1 = 1;
    public const int PILOT2 = 2;

    private const float TILE_SIZE = 1.5f;
    private const float CARVED_Y_OFFSET = 0.66f;
    public const int ANSWER_LIMIT = 3;

    //맵 csv 할당
    [Header("맵 csv 할당")]
    public MapParsing parser;      // CSV파싱.

    // 파일럿 데이터
    [Header("파일럿 데이터")]
    [SerializeField]
    private PilotData pilot1;
    [SerializeField]
    private PilotData pilot2;

    //맵 초기화 변수
    [Header("맵 초기화 변수")]
    public int answerLimit;             // 차트 사용 가능 횟수
    public int mainFrameLayer;          // "MainFrame" 레이어 값

    // 타일 (Tile)
    public GameObject[,] tileObjectsPilot1;
    public GameObject[,] tileObjectsPilot2;
    public GameObject[] tilePrefabs;     // 타일 프리팹 배열 (번호별)

    // 발견 타일 (Found Tile)
    public GameObject discoveredTilePrefab; // discovered 타일 애니메이션 프리팹 (SpriteRenderer + Animator + Particle System)
    public GameObject[,] discoveredTileObjectsPilot1;
    public GameObject[,] discoveredTileObjectsPilot2;

    // 조각난 타일 (Carved Tile)
    public GameObject carvedTilePrefab1;
    public GameObject carvedTilePrefab2;
    private GameObject[,] carvedTileObjectsPilot1;   // carvedTilePrefab1 인스턴스 배열
    private GameObject[,] carvedTileObjectsPilot2;   // carvedTilePrefab2 인스턴스 배열

    // 애니메이션용 타일 (Animated Tile)
    [Header("애니메이션용 타일 프리팹")]
    public GameObject animatedTilePrefab;
    [Header("타일 관련 변수")]
    public float tileSize = TILE_SIZE;
    public float carvedYOffset = CARVED_Y_OFFSET;

    // UI 관련
    [Header("UI 오버랩 방지용")]
    public CelestialCanvasToggle cKeyToggle;
    public TipCanvasToggle imageSequencer;

    // 유니티 세팅
    [Header("유니티 세팅")]
    private SettingManager settingManager;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        settingManager = FindAnyObjectByType<SettingManager>();

        // 파싱
        parser = GetComponent<MapParsing>();

        // 레이어셋
        mainFrameLayer = LayerMask.NameToLayer("MainFrame");


        // Both pilots are parsed and rotated before InitializeCarved, which reads the rotated
        // answer.
        InitPilot(ref pilot1, parser.Parse("Pilot1", DataManager.Instance.nowPlayer.currentStage));
        InitPilot(ref pilot2, parser.Parse("Pilot2", DataManager.Instance.nowPlayer.currentStage));

        // carved 초기화
        InitializeCarved(ref pilot1);
        InitializeCarved(ref pilot2);

        // 기타 변수 초기화

        answerLimit = Map.ANSWER_LIMIT;
        // Both tile arrays are sized from pilot1, so both pilots are expected to have the same
        // grid size.
        int rows = pilot1.answer.GetLength(0);
        int cols = pilot1.answer.GetLength(1);
        tileObjectsPilot1 = new GameObject[rows, cols];
        tileObjectsPilot2 = new GameObject[rows, cols];

    }

    private void Start()
    {
        // Player의 OnTileClicked 이벤트 구독
        if (Player.Instance != null)
        {
            // The lambda reads Player.Instance.pilot each time it fires, so it follows pilot
            // switches. It is never unsubscribed.
            Player.Instance.OnTileClicked += (() => UpdateDiscoveredForMouseClick(Player.Instance.pilot));
        }
        PlaceTiles();
        
        // 모든 초기화가 완료된 후 플레이어 위치 재설정
        if (Player.Instance != null)
        {
            // Runs after PlaceTiles so the player is positioned over freshly placed tiles.
            Player.Instance.MoveToTile();
        }
        
        // 업적: 스테이지 시작 기록
        AchievementManager.Instance?.OnStageStart();
    }

    private void Update()
    {
        // Celestial 캔버스(인덱스 6)가 활성화되어 있는지 확인
        bool isCelestialCanvasActive = cKeyToggle != null
                                       && cKeyToggle.canvases != null
                                       && cKeyToggle.initiallyDisabledIndex >= 0
                                       && cKeyToggle.initiallyDisabledIndex < cKeyToggle.canvases.Length
                                       && cKeyToggle.canvases[cKeyToggle.initiallyDisabledIndex] != null
                                       && cKeyToggle.canvases[cKeyToggle.initiallyDisabledIndex].enabled;

        // Tip 캔버스가 활성화되어 있는지 확인
        bool isTipCanvasActive = imageSequencer != null
                                && imageSequencer.imageCanvas != null
                                && imageSequencer.imageCanvas.enabled;

        Player p = Player.Instance;
        if (p == null)
            return;

        // R키 입력 시 발견 처리 
        if (Input.GetKeyDown(KeyCode.R) && !isCelestialCanvasActive && !isTipCanvasActive && !p.isTeleporting)
        {
            if (DataManager.Instance != null && DataManager.Instance.IsHiddenStage())
            {
                // This return leaves Update, so mouse, E and F input in the same frame are not
                // processed either.
                return; // 히든 스테이지에서는 발견 불가
            }

            UpdateDiscoveredForRKey(p.pilot);
        }

        // 마우스 클릭 입력 시 발견 처리 (움직임은 Player 스크립트에서 처리)
        if (Input.GetMouseButtonDown(0) && !p.isTeleporting)
        {
            UpdateDiscoveredForMouseClick(p.pilot);
        }
        // E키로 조각 토글
        if (Input.GetKeyDown(KeyCode.E) && !isCelestialCanvasActive && !isTipCanvasActive && !p.isTeleporting)
        {
            ToggleCarvedAtPlayerPosition(p.pilot);
        }
        // F키로 해당 파일럿의 모든 조각 삭제
        if (Input.GetKeyDown(KeyCode.F) && !isCelestialCanvasActive && !isTipCanvasActive && !p.isTeleporting)
        {
            ClearCarvedTilesForPilot(p.pilot);
        }
    }

    // LateUpdate의 경우 화면에 표시될 때 실행
    private void LateUpdate()
    {
        // discovered 타일 업데이트
        UpdateDiscoveredTileObjects(Player.Instance.pilot);

        // carved 타일 업데이트
        UpdateCarvedTileObjects(Player.Instance.pilot);
    }

    /// <summary>
    /// PilotData 초기화 함수
    /// </summary>
    private void InitPilot(ref PilotData pd, Link link)
    {
        pd.link = link;

        pd.coordinateReal = link.coordinate_real;
        pd.answerReal = link.answer_real;
        pd.rotation = link.rotation;
        // Number of further quarter turns that bring the rotated grid back to the original. For
        // example, rotation 1 gives 3 and rotation 0 gives 0.
        pd.unrotation = (4 - pd.rotation) % 4;
        pd.carveLimit = link.carve_limit;
        pd.numberOfTile = link.numberOfTile;

        pd.coordinate = RotateMap(pd.coordinateReal, pd.rotation);
        pd.answer = RotateMap(pd.answerReal, pd.rotation);

        pd.miniMap = link.mini_map;
        pd.miniAnswer = link.mini_answer;

        pd.discovered = InitializeDiscovered(pd.coordinate);
    }

    /// <summary>
    /// carvers 퍼즐 기원 조각 초기화 함수
    /// carved 배열 초기화: answer 배열에서 값이 2인 곳은 2, 나머지는 0으로 초기화
    /// carveUse(사용 코인개수) += 2인 곳의 개수
    /// carveLimit(얻는 코인개수) += 2인 곳의 개수
    /// </summary>
    private void InitializeCarved(ref PilotData pd)
    {
        // Assumes a square grid. Every preset cell (answer 2) adds one to both carveLimit and
        // carveUse, so preset pieces do not eat into the free budget. For example, carve_limit 5
        // with three 2s gives limit 8 and use 3, leaving 5 free marks. Calling this twice would
        // add the 2s to carveLimit twice.
        int N = pd.answer.GetLength(0);
        pd.carved = new int[N, N];
        pd.carveUse = 0;

        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < N; j++)
            {
                if (pd.answer[i, j] == 2)
                {
                    pd.carved[i, j] = 2;
                    pd.carveLimit += 1;
                    pd.carveUse += 1;
                        
                }
                else
                {
                    pd.carved[i, j] = 0;   
                }
            }
        }
    }



    /// <summary>
    /// pilotId에 해당하는 PilotData 객체에 ref를 통한 참조 반환.
    /// </summary>
    public ref PilotData GetPilot(int pilotId)
    {
        // Any id other than PILOT1, including invalid ones, yields pilot2.
        if (pilotId == Map.PILOT1)
            return ref pilot1;
        else
            return ref pilot2;
    }

    /// <summary>
    /// 좌표에서 회전 계산 res[i, j] = real_one[rotated_i, rotated_j]
    /// real_one: 회전 전 원본 배열
    /// rotation: 회전 횟수
    /// 반환 값: 회전된 배열
    /// </summary>
    public int[,] RotateMap(int[,] real_one, int rotation)
    {
        // Assumes a square array. Rotation 1 is a clockwise quarter turn; with n = 9, rotMap[0,0]
        // takes real_one[8,0].
        int n = real_one.GetLength(0);
        int[,] rotMap = new int[n, n];
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                switch (rotation)
                {
                    case 0:
                        rotMap[i, j] = real_one[i, j]; 
                        break;
                    case 1:
                        rotMap[i, j] = real_one[n - 1 - j, i];
                        break;
                    case 2:
                        rotMap[i, j] = real_one[n - 1 - i, n - 1 - j];
                        break;
                    case 3:
                        rotMap[i, j] = real_one[j, n - 1 - i];
                        break;
                    // Values outside 0..3, including negatives, are logged and copied unrotated.
                    default:
                        Debug.LogError("존재하지 않는 Rotation값: " + rotation);
                        rotMap[i, j] = real_one[i, j];
                        break;
                }
            }
        }
        return rotMap;
    }

    /// <summary>
    /// 좌표에서 회전 계산
    /// </summary>
    public Vector2Int RotatePosition(Vector2Int coord, int rotateCount, int size)
    {
        // A negative count stays negative after %, so the loop does not run and the coordinate is
        // returned unchanged. Each step maps (x, y) to (y, size-1-x); with size 9, (2,5) becomes
        // (5,6).
        rotateCount %= 4;
        int _x = coord.x;
        int _y = coord.y;
        for (int i = 0; i < rotateCount; i++)
        {
            int tempX = _x;
            _x = _y;
            _y = size - 1 - tempX;
        }
        return new Vector2Int(_x, _y);
    }

    /// <summary>
    /// 오브젝트 계층 구조 전체에 레이어 설정 (재귀적으로)
    /// </summary>
    void SetLayerSetting(GameObject obj, int layer)
    {
        // Recurses so every child renders on the same layer as its root.
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerSetting(child.gameObject, layer);
        }
    }

    // 1. 타일 (코드9x9)
    public void PlaceTiles()
    {
        // 1~5번 타일 프리팹이 할당되어 있는지 확인
        if (tilePrefabs == null || tilePrefabs.Length < 5)
        {
            Debug.LogError("타일 프리팹을 Inspector에 5개 할당해주세요. (1~5)");
            return;
        }

        // 현재 파일럿 번호 및 해당 파일럿 coordinate 배열
        int currentPilot = Player.Instance.pilot;
        int[,] coordinate = GetPilot(currentPilot).coordinate;
        int rows = coordinate.GetLength(0);
        int cols = coordinate.GetLength(1);

        // 기존에 생성된 타일(자식 오브젝트)들 삭제
        foreach (Transform child in transform)
        {
            // Destroy takes effect at end of frame, so old and new children briefly coexist. Any
            // other child of this transform, such as a running discovery animation, is removed
            // too.
            Destroy(child.gameObject);
        }

        // 9x9 배열 순회하면서 숫자에 맞는 타일 프리팹 배치
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                int pos = coordinate[i, j];
                if (pos != 0 && pos >= 1 && pos <= tilePrefabs.Length)
                {
                    // 1칸 = tileSize, 예: (j * tileSize, -i * tileSize, 0)
                    Vector3 position = new Vector3(j * tileSize, -i * tileSize, 0f);
                    GameObject tile = Instantiate(tilePrefabs[pos - 1], position, Quaternion.identity, transform);
                    SetLayerSetting(tile, mainFrameLayer);
                }
                // pos가 0이면 아무 생성도 하지 않음.
            }
        }

        // Marks the current cell for the newly placed grid.
        UpdateDiscoveredForMouseClick(currentPilot);
    }

    // 2. 발견 타일 (Found Tile)
    /// <summary>
    /// discovered 배열 초기화: 테두리 타일(coordinate==0)은 0, 나머지는 1
    /// </summary>
    private int[,] InitializeDiscovered(int[,] coordinate)
    {
        int n = coordinate.GetLength(0);
        int m = coordinate.GetLength(1);
        int[,] discovered = new int[n, m];
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < m; j++)
            {
                // discovered states: 0 border, 1 undiscovered, 2 discovered with R (counted), 3
                // current cell marker from clicks or placement.
                discovered[i, j] = (coordinate[i, j] == 0) ? 0 : 1;
            }
        }
        return discovered;
    }

    /// <summary>
    /// R키 입력 시 호출되어 pilotId에 해당하는 파일럿의 플레이어 현재 타일 발견 처리
    /// </summary>
    private void UpdateDiscoveredForRKey(int pilotId)
    {
        Player p = Player.Instance;
        if (p == null || p.isTeleporting)
            return;

        int targetRow, targetCol;
        if (pilotId == Map.PILOT1)
        {
            targetRow = p.playerRow;
            targetCol = p.playerColumn;
        }
        else
        {
            // Pilot 2's position comes from ToPartner, not from Player.
            targetRow = ToPartner.instance.toPlayerRow;
            targetCol = ToPartner.instance.toPlayerColumn;
        }

        ref PilotData pilot = ref GetPilot(pilotId);
        int[,] discovered = pilot.discovered;
        int rows = discovered.GetLength(0);
        int cols = discovered.GetLength(1);
        if (targetRow < 0 || targetRow >= rows || targetCol < 0 || targetCol >= cols)
            return;

        ref int discoveredCount = ref pilot.discoverUse;

        // discoverUse grows only the first time a cell turns 2. Repeats play a warning instead.
        if (discovered[targetRow, targetCol] != 2)
        {
            discovered[targetRow, targetCol] = 2;
            discoveredCount += 1;

            Vector3 spawnPosition = new Vector3(targetCol * tileSize, -targetRow * tileSize, 0f);
            GameObject newTile = Instantiate(animatedTilePrefab, spawnPosition, Quaternion.identity, transform);
            SetLayerSetting(newTile, mainFrameLayer);

            // sortingOrder를 2로 고정
            SpriteRenderer sr;
            if (newTile.TryGetComponent<SpriteRenderer>(out sr))
            {
                sr.sortingOrder = 2;
            }

            // Animator 컴포넌트를 통해 Discover 트리거 실행
            Animator animator;
            if (newTile.TryGetComponent<Animator>(out animator))
            {
                animator.SetTrigger("Discover");
            }

            // 애니메이션 지속시간(2초) 후 오브젝트 삭제
            Destroy(newTile, 2f);

            settingManager.PlayRecord();
        }
        // 이미 발견된 경우
        else
        {
            settingManager.PlayWarning1();
        }
    }

    /// <summary>
    /// 마우스 클릭 또는 타일 배치 시 호출되어 pilotId에 해당하는 파일럿의 플레이어 현재 타일 업데이트
    /// </summary>
    public void UpdateDiscoveredForMouseClick(int pilotId)
    {
        Player p = Player.Instance;
        if (p == null)
            return;

        int targetRow, targetCol;
        if (pilotId == Map.PILOT1)
        {
            targetRow = p.playerRow;
            targetCol = p.playerColumn;
        }
        else
        {
            targetRow = ToPartner.instance.toPlayerRow;
            targetCol = ToPartner.instance.toPlayerColumn;
        }

        ref PilotData pilot = ref GetPilot(pilotId);
        int[,] discovered = pilot.discovered;
        int rows = discovered.GetLength(0);
        int cols = discovered.GetLength(1);
        if (targetRow < 0 || targetRow >= rows || targetCol < 0 || targetCol >= cols)
            return;

        // A 2 is never downgraded. Every other 3 becomes 1, so at most one cell per pilot holds 3.
        if (discovered[targetRow, targetCol] != 2)
        {
            discovered[targetRow, targetCol] = 3;
        }
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                if (i != targetRow || j != targetCol)
                {
                    if (discovered[i, j] == 3)
                    {
                        discovered[i, j] = 1;
                    }
                }
            }
        }

        pilot.discovered = discovered;
    }

    //4. 조각난 타일 (Carved Tile)
    /// <summary>
    /// E키 입력 시 호출: 플레이어의 current 타일의 carved 값을 토글  
    /// 0 -> 1, 1 -> 0, 2 -> 2  
    /// 단, carved == 0 상태에서 carveUse가 carveLimit에 닿았으면 아무 동작도 하지 않음.
    /// </summary>
    public void ToggleCarvedAtPlayerPosition(int pilotId)
    {
        Player p = Player.Instance;
        if (p == null || p.isTeleporting)
            return;

        int targetRow, targetCol;
        if (pilotId == Map.PILOT1)
        {
            targetRow = p.playerRow;
            targetCol = p.playerColumn;
        }
        else
        {
            targetRow = ToPartner.instance.toPlayerRow;
            targetCol = ToPartner.instance.toPlayerColumn;
        }

        ref PilotData pilot = ref GetPilot(pilotId);
        int[,] carvedArr = pilot.carved;
        ref int carveLimit = ref pilot.carveLimit;
        ref int carveUse = ref pilot.carveUse;

        if (targetRow < 0 || targetRow >= carvedArr.GetLength(0) ||
            targetCol < 0 || targetCol >= carvedArr.GetLength(1))
            return;

        // Preset pieces (2) are locked and cannot be toggled.
        if (carvedArr[targetRow, targetCol] == 2)
        {
            settingManager.PlayWarning1();
            return;
        }

        if (carvedArr[targetRow, targetCol] == 0)
        {
            // A new mark is refused once carveUse reaches carveLimit. Unmarking below always frees
            // one.
            if (carveUse >= carveLimit)
            {
                settingManager.PlayWarning1();
                return;
            }
            else
            {
                carvedArr[targetRow, targetCol] = 1;
                carveUse += 1;
                settingManager.PlayMark();
            }
        }
        else
        {
            // Only a 1 reaches this branch, so carveUse cannot drop below the preset count.
            carvedArr[targetRow, targetCol] = 0;
            carveUse -= 1;
            settingManager.PlayMark();
        }

        pilot.carved = carvedArr;
    }

    /// <summary> 정답 확인 함수
    /// 두 파일럿 모두 정답이면 발견 비율을 반영하고 클리어 처리, 틀리면 정답 횟수를 감소시킴
    /// </summary>
    public void CheckBothPilotsAnswer() //정답 확인
    {
        ref PilotData pilotData1 = ref GetPilot(Map.PILOT1);
        ref PilotData pilotData2 = ref GetPilot(Map.PILOT2);

        // The puzzle counts as solved only when carved equals answer cell for cell for both
        // pilots. Since carved holds only 0, 1 or 2, any other answer value can never match.
        bool isPilot1Correct = CheckPilotAnswer(pilotData1.answer, pilotData1.carved);
        bool isPilot2Correct = CheckPilotAnswer(pilotData2.answer, pilotData2.carved);

        if (isPilot1Correct && isPilot2Correct)
        {
            // 정답 시 DataManager에 찾은 데이터 반영
            UpdateDiscoverRatioToDataManager();

            // 업적: 스테이지 클리어 기록
            AchievementManager.Instance?.OnStageClear();

            ToPartner.instance.correct = true;
        }
        else
        {
            Debug.Log("틀렸습니다.");
            // The decrement lands 2 seconds later. Several wrong checks within that window each
            // decrement once, and destroying or disabling this object drops pending ones.
            StartCoroutine(DelayedDecrementAnswerLimit());
        }
    }

    /// <summary>
    /// 주어진 파일럿 정답만 확인
    /// </summary>
    private bool CheckPilotAnswer(int[,] answer, int[,] carved)
    {
        int rows = answer.GetLength(0);
        int cols = answer.GetLength(1);
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                if (answer[i, j] != carved[i, j])
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary> 2초 대기 후 정답 횟수 감소
    /// </summary>

    private System.Collections.IEnumerator DelayedDecrementAnswerLimit()
    {
        yield return new WaitForSeconds(2f);
        ToPartner.instance.toAnswerLimit--;
        Debug.Log(string.Format("[DecrementAnswerLimit] 현재 남은 횟수: {0}", ToPartner.instance.toAnswerLimit));
        // Reaching zero or below ends the run and loads the "Fail" scene.
        if (ToPartner.instance.toAnswerLimit <= 0)
        {
            ToPartner.instance.gameover = true;
            SceneManager.LoadScene("Fail");
        }
    }

    /// <summary>
    /// 정답 시 DataManager의 sunUseRatio, moonUseRatio에 발견된 타일이 차지하는 비율 반영
    /// </summary>
    public void UpdateDiscoverRatioToDataManager()
    {
        ref PilotData sunPilot = ref GetPilot(Map.PILOT1);
        ref PilotData moonPilot = ref GetPilot(Map.PILOT2);

        // 태양 파일럿의 비율 계산
        float sunRatio = sunPilot.numberOfTile > 0
            ? (float)sunPilot.discoverUse / sunPilot.numberOfTile
            : 0f;

        // 달 파일럿의 비율 계산
        float moonRatio = moonPilot.numberOfTile > 0
            ? (float)moonPilot.discoverUse / moonPilot.numberOfTile
            : 0f;

        // DataManager에 반영
        DataManager.Instance.sunUseRatio = sunRatio;
        DataManager.Instance.moonUseRatio = moonRatio;

        Debug.Log($"[Map] sunUseRatio: {sunRatio:F2}, moonUseRatio: {moonRatio:F2}");
    }

    /// <summary> 파일럿 정보 저장 및 반환 구조체
    /// -link(data)
    /// -coordinate: 파일럿 별 맵 좌표(회전 값 각각), answer, discovered, carved, carveLimit, rotation, unrotation(unreal to real에 대한 연산)
    /// </summary>
    [System.Serializable]
    public struct PilotData
    {
        // link DATA
        public Link link;
        /// <summary>
        /// PilotData is a struct, so edits must go through the ref from GetPilot. A plain copy
        /// shares the arrays but loses changes to the int fields such as carveUse and discoverUse.
        /// </summary>
        public int[,] coordinateReal;
        public int[,] answerReal;
        public int rotation;
        public int unrotation;
        public int carveLimit;
        public int numberOfTile;

        // implicit DATA
        [HideInInspector] public int[,] coordinate;
        [HideInInspector] public int[,] answer;
        [HideInInspector] public int[,] discovered;
        [HideInInspector] public int[,] carved;
        [HideInInspector] public int[,] miniMap;
        [HideInInspector] public int[,] miniAnswer;

        // stat
        [HideInInspector] public int discoverUse;
        [HideInInspector] public int carveUse;
    }
}
