/*
 * Builds picture boards of a stage's answer on a UI canvas from two CSV sources read through
 * MapParsing: one board per player and a third, merged board. Start reads the current stage from
 * DataManager, picks the 4x4 or the 9x9 layout, then calls SpawnMap twice and SpawnCombinedRawMap
 * once. Each of these creates an empty RectTransform parent under the canvas and fills it cell by
 * cell with Images that CreateUIElementFromSprite copies from prefab sprites. Carve markers are
 * children of their tile, so they move and scale with it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnswerOfPuzzle : MonoBehaviour
{
    public MapParsing mapParser;
    /// <summary>
    /// Indexed by tile value minus one; values 1 to 5 are drawn, so at least five entries are
    /// needed, each with a SpriteRenderer that holds a sprite.
    /// </summary>
    public GameObject[] prefabs;
    public GameObject carvePrefab1;
    public GameObject carvePrefab2;

    [Header("CSV 파일 이름 및 인덱스")]
    public string csvFileName1 = "Pilot1";
    public string csvFileName2 = "Pilot2";

    [Header("위치 조정")]
    public float tileSpacing = 70f;
    /// <summary>
    /// Measured in the tile's local units, so the tile scale shrinks it: 40 at tileScale 0.5 shows
    /// as 20 on the canvas.
    /// </summary>
    public float carveYOffset = 40f;

    [Header("부모 위치 조정")]
    public Vector2 pilot1Position = new Vector2(-650f, 250f);
    public Vector2 pilot2Position = new Vector2(-650f, -250f);
    public Vector2 overlapPosition = new Vector2(650f, 0f);

    public Vector2 overlapOffset = new Vector2(0f, 0f);

    [Header("UI 크기 조절")]
    public float tileScale = 0.5f; 
    public float carveScale = 1f; 

    public float overlapTileScale = 0.5f; 
    public float overlapCarveScale = 1f; 

    

    [Header("UI 상위 객체 (Canvas)")]
    public RectTransform canvasTransform;

    [Header("Overlap 전용 설정")]
    public float overlapTileSpacing = 70f;
    public float overlapCarveYOffset = 40f;

    void Start()
    {
        

        if (canvasTransform == null)
        {
            // The ?. keeps a scene without a Canvas from throwing here, so the check below can
            // report it.
            canvasTransform = FindFirstObjectByType<Canvas>()?.GetComponent<RectTransform>();
        }

        if (DataManager.Instance == null || canvasTransform == null)
        {
            Debug.LogError("DataManager 또는 Canvas 연결 안 됨");
            return;
        }

        int stageIndex = DataManager.Instance.nowPlayer.currentStage;

        // Stages 1 to 5 use chapter 1 and its 4x4 mini grid; stage 0 and stages 6 and up use the
        // 9x9 real grid. E.g. stage 3 gives 1 and stage 7 gives 0.
        int chapterIndex = (stageIndex > 0 && stageIndex < 6) ? 1 : 0;

        // 파일 이름 규칙으로 자동 연결
        SpawnMap(csvFileName1, stageIndex, chapterIndex, "Pilot1", carvePrefab1, pilot1Position);
        SpawnMap(csvFileName2, stageIndex, chapterIndex, "Pilot2", carvePrefab2, pilot2Position);
        // The merged board always uses the 9x9 real grids without rotation, whatever the chapter.
        SpawnCombinedRawMap(csvFileName1, csvFileName2, "Overlap",
                  overlapPosition + overlapOffset);
    }

    /// <summary>
    /// Parses the CSV for the stage, anchors a parent at the board's top-left corner, then places
    /// one tile per cell holding 1 to 5, with a carve on it wherever the answer grid holds 1 or 2.
    /// </summary>
    void SpawnMap(string csvFileName, int stageIndex, int chapterIndex, string parentName, GameObject carvePrefab, Vector2 centerPosition)
    {
        Link map = mapParser.Parse(csvFileName, stageIndex);
        Debug.Log(map.rotation);
        // Both chosen arrays must be at least this size in each dimension.
        int size = chapterIndex == 1 ? 4 : 9;

        var parentGO = new GameObject(parentName, typeof(RectTransform));
        RectTransform parent = parentGO.GetComponent<RectTransform>();
        parent.SetParent(canvasTransform, false);
        parent.localScale = Vector3.one; // 부모는 기본 크기 유지

        float totalWidth = size * tileSpacing;
        float totalHeight = size * tileSpacing;
        // Subtracting (W/2, -H/2) moves left by half the width and up by half the height. E.g.
        // size 9, spacing 70 and centre (-650, 250) give (-965, 565).
        Vector2 origin = centerPosition - new Vector2(totalWidth / 2f, -totalHeight / 2f);
        parent.anchoredPosition = origin;

        // The tile grid and the answer grid are turned by the same map.rotation, so each carve
        // stays on its tile.
        int[,] coordinate = chapterIndex == 1 ? map.mini_map : Rotate(map.coordinate_real, map.rotation);
        int[,] answer = chapterIndex == 1 ? map.mini_answer : Rotate(map.answer_real, map.rotation);

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Columns run right and rows run down from the parent's corner, hence the negative
                // y.
                Vector2 pos = new Vector2(x * tileSpacing, -y * tileSpacing);

                int tileIndex = coordinate[y, x];
                int carveIndex = answer[y, x];

                // Cells outside 1 to 5, such as 0, stay empty, and no carve is drawn there even if
                // the answer marks the cell.
                if (tileIndex > 0 && tileIndex < 6)
                {
                    GameObject tileUIGO = CreateUIElementFromSprite(prefabs[tileIndex - 1], "Tile", pos, parent, tileScale);
                    

                    if (carveIndex == 1)
                    {
                        CreateUIElementFromSprite(carvePrefab, "Carve", new Vector2(0f, carveYOffset), tileUIGO.transform as RectTransform, carveScale);
                    }
                    if (carveIndex == 2)
                    {
                        GameObject dottedCarve = CreateUIElementFromSprite(carvePrefab, "Carve", new Vector2(0f, carveYOffset), tileUIGO.transform as RectTransform, carveScale);
                        Image carveImage = dottedCarve.GetComponent<Image>();
                        if (carveImage != null)
                        {
                            Color c = carveImage.color;
                            c.a = 0.7f; // 투명도 조절
                            carveImage.color = c;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws both players' real 9x9 boards on one grid, with player 1's tile taking the cell when
    /// it is a tile (1 to 5).
    /// </summary>
    void SpawnCombinedRawMap(string csvFileName1, string csvFileName2, string parentName, Vector2 centerPosition)
    {
        // Reads the stage itself, so the carve rules below follow DataManager rather than the
        // chapter chosen in Start.
        int stageIndex = DataManager.Instance.nowPlayer.currentStage;


        Link map1 = mapParser.Parse(csvFileName1, stageIndex);
        Link map2 = mapParser.Parse(csvFileName2, stageIndex);

        int size = 9;

        var parentGO = new GameObject(parentName, typeof(RectTransform));
        RectTransform parent = parentGO.GetComponent<RectTransform>();
        parent.SetParent(canvasTransform, false);
        parent.localScale = Vector3.one;

        float totalWidth = size * overlapTileSpacing;
        float totalHeight = size * overlapTileSpacing;
        Vector2 origin = centerPosition - new Vector2(totalWidth / 2f, -totalHeight / 2f);
        parent.anchoredPosition = origin;

        int[,] raw1 = map1.coordinate_real;
        int[,] raw2 = map2.coordinate_real;
        int[,] ans1 = map1.answer_real;
        int[,] ans2 = map2.answer_real;


        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                Vector2 pos = new Vector2(x * overlapTileSpacing, -y * overlapTileSpacing);

                int val1 = raw1[y, x];
                int val2 = raw2[y, x];
                // Player 1's tile takes the cell when its value is 1 to 5; otherwise player 2's is used.
                int tileIndex = (val1 >= 1 && val1 <= 5) ? val1 : val2;

                // A cell is drawn when either player has a tile there, which also keeps tileIndex
                // within 1 to 5. E.g. val1 = 0 and val2 = 3 draw prefabs[2].
                if ((val1 >= 1 && val1 <= 5) || (val2 >= 1 && val2 <= 5))
                {
                    GameObject tileGO = CreateUIElementFromSprite(prefabs[tileIndex - 1], "Tile", pos, parent, overlapTileScale);

                    // Only one carve is made, even when both players mark the cell.
                    if (ans1[y, x] > 0 || ans2[y, x] > 0)
                    {
                        GameObject carveGO = null;

                        // In stages 1 to 5, an answer of 1 from player 1 gives carvePrefab1. Any
                        // other value, including a cell marked only by player 2, gives
                        // carvePrefab2, and these carves keep full opacity.
                        if (stageIndex > 0 && stageIndex < 6)
                        {
                            if (ans1[y, x] == 1)
                            {
                                carveGO = CreateUIElementFromSprite(carvePrefab1, "Carve",
                                                                    new Vector2(0f, overlapCarveYOffset),
                                                                    tileGO.transform as RectTransform, overlapCarveScale);
                            }
                            else
                            {
                                carveGO = CreateUIElementFromSprite(carvePrefab2, "Carve",
                                                                    new Vector2(0f, overlapCarveYOffset),
                                                                    tileGO.transform as RectTransform, overlapCarveScale);
                            }
                        }
                        else
                        {
                            // Other stages choose by stage parity alone; e.g. stage 8 gives
                            // carvePrefab1 and stage 9 gives carvePrefab2.
                            if (stageIndex % 2 == 0)
                            {
                                carveGO = CreateUIElementFromSprite(carvePrefab1, "Carve",
                                                                    new Vector2(0f, overlapCarveYOffset),
                                                                    tileGO.transform as RectTransform, overlapCarveScale);
                            }
                            else
                            {
                                carveGO = CreateUIElementFromSprite(carvePrefab2, "Carve",
                                                                    new Vector2(0f, overlapCarveYOffset),
                                                                    tileGO.transform as RectTransform, overlapCarveScale);
                            }


                            if (carveGO != null)
                            {
                                // If either player marks the cell with 2, the carve is drawn at
                                // 70% opacity.
                                if (ans1[y, x] == 2 || ans2[y, x] == 2)
                                {
                                    Image carveImage = carveGO.GetComponent<Image>();
                                    if (carveImage != null)
                                    {
                                        Color c = carveImage.color;
                                        c.a = 0.7f; // 투명도 조절
                                        carveImage.color = c;
                                    }
                                }
                            }

                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies only the sprite of the prefab's SpriteRenderer into a new UI Image, and never
    /// instantiates the prefab. It logs an error and returns null when the prefab has no
    /// SpriteRenderer or no sprite.
    /// </summary>
    GameObject CreateUIElementFromSprite(GameObject sourcePrefab, string name, Vector2 anchoredPos, RectTransform parent, float scale)
    {
        SpriteRenderer sr = sourcePrefab.GetComponent<SpriteRenderer>();
        if (sr == null || sr.sprite == null)
        {
            Debug.LogError($"{sourcePrefab.name}에는 SpriteRenderer가 없습니다.");
            return null;
        }

        GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        RectTransform rt = go.GetComponent<RectTransform>();
        // Passing false keeps the position and scale relative to the parent instead of converting
        // them from world space.
        rt.SetParent(parent, false);
        rt.anchoredPosition = anchoredPos;
        rt.localScale = Vector3.one * scale;

        Image img = go.GetComponent<Image>();
        img.sprite = sr.sprite;
        img.preserveAspect = true;

        return go;
    }

    /// <summary>
    /// Turns a grid by the given number of quarter turns and takes the side length from the first
    /// dimension, so it expects a square array. It returns a new array for 1 to 3, and the input
    /// array itself for 0 or an unknown value.
    /// </summary>
    public int[,] Rotate(int[,] real_one, int rotation)
    {
        int size = real_one.GetLength(0);
        int[,] rotated = new int[size, size];
        switch (rotation)
        {
            case 0: return real_one;
            // With size 9, [0, 8] goes to [0, 0] and [0, 0] goes to [8, 0].
            case 1:
                // 오른쪽으로 90도 회전: (x, y) → (size - 1 - y, x)
                for (int x = 0; x < size; x++)
                    for (int y = 0; y < size; y++)
                        rotated[size - 1 - y, x] = real_one[x, y];
                break;

            // A half turn: [a, b] goes to [size-1-a, size-1-b]; with size 9, [1, 2] goes to [7,
            // 6].
            case 2:
                for (int x = 0; x < size; x++)
                    for (int y = 0; y < size; y++)
                        rotated[size - 1 - x, size - 1 - y] = real_one[x, y];
                break;

            // This undoes case 1: [a, b] goes to [b, size-1-a]; with size 9, [0, 0] goes to [0,
            // 8].
            case 3:
                for (int x = 0; x < size; x++)
                    for (int y = 0; y < size; y++)
                        rotated[y, size - 1 - x] = real_one[x, y];
                break;
            default:
                Debug.LogError("존재하지 않는 rotation 값입니다.");
                return real_one;
        }
        return rotated;
    }

}
