/*
 * Draws the merged 9x9 answer board of both players on a UI canvas on request, and removes it
 * again. GenerateCurrentMaps first destroys every board made so far, then starts a coroutine that
 * waits one second before SpawnCombinedRawMap parses both CSV sources for the current stage and
 * builds the board. Each board parent is kept in spawnedMapParents, which is how DestroyAllMaps
 * finds it. Tiles and carves are UI Images that CreateUIElementFromSprite copies from prefab
 * sprites.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnswerOnMap : MonoBehaviour
{
    public MapParsing mapParser;
    public GameObject[] prefabs;
    public GameObject carvePrefab1;
    public GameObject carvePrefab2;

    [Header("CSV 파일 이름 및 인덱스")]
    public string csvFileName1 = "Pilot1";
    public string csvFileName2 = "Pilot2";

    [Header("위치 조정")]
    public float tileSpacing = 70f;
    public float carveYOffset = 40f;

    [Header("부모 위치 조정")]
    public Vector2 pilot1Position = new Vector2(-650f, 250f);
    public Vector2 pilot2Position = new Vector2(-650f, -250f);
    public Vector2 overlapPosition = new Vector2(650f, 0f);
    public Vector2 overlapOffset = new Vector2(0f, 0f);

    [Header("UI 크기 조절")]
    public float tileScale = 0.2f;
    public float carveScale = 1f;

    public float overlapTileScale = 0.5f;
    public float overlapCarveScale = 1f;

    [Header("UI 상위 객체 (Canvas)")]
    public RectTransform canvasTransform;

    [Header("Overlap 전용 설정")]
    public float overlapTileSpacing = 70f;
    public float overlapCarveYOffset = 40f;

    // 생성된 맵 부모 오브젝트를 저장할 리스트
    private List<GameObject> spawnedMapParents = new List<GameObject>();
    void Start()
    {
        
        if (canvasTransform == null)
            canvasTransform = FindFirstObjectByType<Canvas>()?.GetComponent<RectTransform>();

        // Start only logs here; the check is not repeated when a board is generated later.
        if (DataManager.Instance == null || canvasTransform == null)
        {
            Debug.LogError("DataManager 또는 Canvas 연결 안 됨");
        }
    }

    /// <summary>
    /// Calling this twice within the delay still leaves one board, because DestroyAllMaps stops the
    /// first pending coroutine before the new one starts.
    /// </summary>
    public void GenerateCurrentMaps()
    { 
        DestroyAllMaps();

        // WaitForSeconds counts scaled time, so with Time.timeScale at 0 the board is not drawn
        // until time runs again.
        StartCoroutine(GenerateMapsWithDelay(1f)); // 1초 대기
    }

    private IEnumerator GenerateMapsWithDelay(float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);

        SpawnCombinedRawMap(csvFileName1, csvFileName2, "Overlap", overlapPosition + overlapOffset);
    }

    /// <summary>
    /// Public, so a caller can clear the board without drawing a new one.
    /// </summary>
    public void DestroyAllMaps()
    {
        // A board still waiting to be drawn is dropped too.
        StopAllCoroutines();

        // 이미 생성된 맵이 있으면 삭제
        foreach (var mapParent in spawnedMapParents)
        {
            // A parent already destroyed elsewhere compares equal to null in Unity and is skipped.
            if (mapParent != null)
                Destroy(mapParent);
        }
        spawnedMapParents.Clear();
    }

    void SpawnCombinedRawMap(string csvFileName1, string csvFileName2, string parentName, Vector2 centerPosition)
    {
        // Read after the delay, so a stage change during the wait is reflected.
        int stageIndex = DataManager.Instance.nowPlayer.currentStage;


        Link map1 = mapParser.Parse(csvFileName1, stageIndex);
        Link map2 = mapParser.Parse(csvFileName2, stageIndex);

        int size = 9;

        var parentGO = new GameObject(parentName, typeof(RectTransform));
        RectTransform parent = parentGO.GetComponent<RectTransform>();
        parent.SetParent(canvasTransform, false);
        parent.localScale = Vector3.one;

        // Registered before any tiles are added, so destroying the parent also removes all its
        // tile and carve children.
        spawnedMapParents.Add(parentGO); // ← 생성된 맵 부모 저장

        float totalWidth = size * overlapTileSpacing;
        float totalHeight = size * overlapTileSpacing;
        Vector2 origin = centerPosition - new Vector2(totalWidth / 2f, -totalHeight / 2f);
        // E.g. centre (650, 0) and spacing 70 put the top-left corner at (335, 315).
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

                // A tile from either player draws the cell. E.g. val1 = 6 and val2 = 2 pick
                // prefabs[1].
                if ((val1 >= 1 && val1 <= 5) || (val2 >= 1 && val2 <= 5))
                {
                    GameObject tileGO = CreateUIElementFromSprite(prefabs[tileIndex - 1], "Tile", pos, parent, overlapTileScale);

                    if (ans1[y, x] > 0 || ans2[y, x] > 0)
                    {
                        GameObject carveGO = null;

                        // In stages 1 to 5 the carve follows player 1's answer: 1 gives
                        // carvePrefab1, anything else gives carvePrefab2, and the carve stays
                        // fully opaque.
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
                            // Other stages choose by parity: stage 6 gives carvePrefab1 and stage
                            // 7 gives carvePrefab2.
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
                                // If either answer is 2 at this cell, the carve's alpha drops to
                                // 0.7.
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
    /// Returns null after logging when the prefab has no sprite to copy; otherwise it returns a new
    /// Image object under the parent.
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
        rt.SetParent(parent, false);
        rt.anchoredPosition = anchoredPos;
        // A child carve's scale multiplies with its tile's: overlapCarveScale 1 under a tile at
        // 0.5 appears at half size.
        rt.localScale = Vector3.one * scale;

        Image img = go.GetComponent<Image>();
        img.sprite = sr.sprite;
        img.preserveAspect = true;

        return go;
    }

    /// <summary>
    /// Quarter-turn rotation of a square grid; 0 or an unknown value returns the input array
    /// itself.
    /// </summary>
    public int[,] Rotate(int[,] real_one, int rotation)
    {
        int size = real_one.GetLength(0);
        int[,] rotated = new int[size, size];
        switch (rotation)
        {
            case 0: return real_one;
            case 1:
                // 오른쪽으로 90도 회전: (x, y) → (size - 1 - y, x)
                for (int x = 0; x < size; x++)
                    for (int y = 0; y < size; y++)
                        rotated[size - 1 - y, x] = real_one[x, y];
                break;

            case 2:
                for (int x = 0; x < size; x++)
                    for (int y = 0; y < size; y++)
                        rotated[size - 1 - x, size - 1 - y] = real_one[x, y];
                break;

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

    /// <summary>
    /// It only yields for 2 seconds, so it delays nothing except a caller that yields on it.
    /// </summary>
    private IEnumerator WaitForFewSeconds()
    {
        yield return new WaitForSeconds(2.0f);
    }
}
