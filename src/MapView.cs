/*
 * Draws a pilot's map as Unity GameObjects: one base tile per non-Nix cell, a covering overlay on
 * each Hidden tile, and a mark on each carved or given tile. Render rebuilds the base tiles and
 * then the overlays, while RefreshTileAt updates a single cell's overlays after a model change.
 * Three object grids mirror the map's cells, and a slot is non-null only while its object exists.
 * Refreshes therefore create or destroy objects only when the state differs. Every spawned object
 * is a child of this transform, set to the main frame layer and placed 1.5 units apart, with rows
 * running downward.
 */
using UnityEngine;

public class MapView : MonoBehaviour
{
    [Header("Layer")]
    [SerializeField] private string mainFrameLayerName = "MainFrame";
    /// <summary>
    /// Resolved once in Awake; every spawned object and all its children get this layer.
    /// </summary>
    private int mainFrameLayer;

    [Header("Base Tile Prefabs (Tile1 ~ Tile5)")]
    [SerializeField] private GameObject[] tilePrefabs;

    [Header("Overlay Prefabs")]
    [SerializeField] private GameObject discoveredTilePrefab;
    /// <summary>
    /// The mark prefab is chosen by pilot: 1 uses the first prefab, and any other value uses the
    /// second.
    /// </summary>
    [SerializeField] private GameObject carvedTilePrefab1;
    [SerializeField] private GameObject carvedTilePrefab2;

    [Header("Animation Prefabs")]
    [SerializeField] private GameObject animatedTilePrefab;

    /// <summary>
    /// Each grid matches the map's size; a null slot means no object currently stands on that cell.
    /// </summary>
    private GameObject[,] baseTileObjects;
    private GameObject[,] discoveredTileObjects;
    private GameObject[,] carvedTileObjects;

    private void Awake()
    {
        mainFrameLayer = LayerMask.NameToLayer(mainFrameLayerName);
        // NameToLayer returns -1 for an unknown name; falling back to layer 0 keeps the later
        // layer assignments in range.
        if (mainFrameLayer == -1)
        {
            Debug.LogWarning($"Layer '{mainFrameLayerName}'를 찾을 수 없습니다. Default 레이어를 사용합니다.");
            mainFrameLayer = 0;
        }
    }

    /// <summary>
    /// Rebuilds every base tile, then brings the overlays in line with the model; overlays already
    /// present are kept or destroyed, not recreated.
    /// </summary>
    public void Render(MapData mapData, MapModel mapModel, int pilot)
    {
        RenderBaseTiles(mapData);
        RefreshStateOverlays(mapData, mapModel, pilot);
    }

    public void RenderBaseTiles(MapData mapData)
    {
        // With fewer than five prefabs nothing is drawn, and the old base tiles stay in place.
        if (tilePrefabs == null || tilePrefabs.Length < 5)
        {
            Debug.LogError("tilePrefabs에 Tile1~Tile5 프리팹을 할당해야 합니다.");
            return;
        }

        // Old objects are destroyed before the array is replaced; otherwise they would remain in
        // the scene with no reference left to them.
        ClearGrid(baseTileObjects);

        int rowNum = mapData.Tiles.GetLength(0);
        int colNum = mapData.Tiles.GetLength(1);
        baseTileObjects = new GameObject[rowNum, colNum];

        for (int i = 0; i < rowNum; i++)
        {
            for (int j = 0; j < colNum; j++)
            {
                var tileData = mapData.Tiles[i, j];
                if (tileData == null || tileData.Type == TileType.Nix) continue;

                // Example: a TileType value of 3 picks tilePrefabs[2]; a type whose value is 0, or
                // past the end of the array, is skipped.
                int prefabIndex = (int)tileData.Type - 1;
                if (prefabIndex < 0 || prefabIndex >= tilePrefabs.Length) continue;

                Vector3 worldPos = GridToWorld(i, j);
                GameObject obj = Instantiate(tilePrefabs[prefabIndex], worldPos, Quaternion.identity, transform);
                SetLayerIncludingChildren(obj, mainFrameLayer);
                baseTileObjects[i, j] = obj;
            }
        }
    }

    /// <summary>
    /// Refreshes one cell only; row and col are not range-checked here, so they must lie inside the
    /// map.
    /// </summary>
    public void RefreshTileAt(MapData mapData, MapModel mapModel, int pilot, int row, int col)
    {
        // Nothing is drawn until the map is loaded and the model has been initialized.
        if (mapData.Tiles == null || mapModel.TileStates == null) return;

        // A new map size gets fresh, empty grids, and objects held by the old grids are not
        // destroyed here.
        EnsureOverlayArrays(mapData);
        RefreshDiscoveredTileAt(mapData, mapModel, row, col);
        // If the chosen mark prefab is null, only the covering overlay is updated.
        var carvedPrefab = (pilot == 1) ? carvedTilePrefab1 : carvedTilePrefab2;
        if (carvedPrefab != null)
        {
            RefreshCarvedTileAt(mapData, mapModel, row, col, carvedPrefab);
        }
    }

    /// <summary>
    /// Walks every cell in the model and updates both overlays for each one.
    /// </summary>
    public void RefreshStateOverlays(MapData mapData, MapModel mapModel, int pilot)
    {
        if (mapData.Tiles == null || mapModel.TileStates == null) return;

        EnsureOverlayArrays(mapData);
        RefreshDiscoveredTiles(mapData, mapModel);
        RefreshCarvedTiles(mapData, mapModel, pilot);
    }

    /// <summary>
    /// Spawns a temporary effect at the cell, fires its Discover trigger and destroys it after two
    /// seconds, whatever the animation's length.
    /// </summary>
    public void PlayDiscoverAnimation(int row, int col)
    {
        if (animatedTilePrefab == null) return;

        Vector3 worldPos = GridToWorld(row, col);
        GameObject obj = Instantiate(animatedTilePrefab, worldPos, Quaternion.identity, transform);
        SetLayerIncludingChildren(obj, mainFrameLayer);

        SpriteRenderer sr;
        // Order 2 matches the covering overlay's order.
        if (obj.TryGetComponent<SpriteRenderer>(out sr)) sr.sortingOrder = 2;

        Animator anim;
        if (obj.TryGetComponent<Animator>(out anim)) anim.SetTrigger("Discover");

        Destroy(obj, 2f);
    }

    /// <summary>
    /// Empties all three grids but keeps the arrays, so a later refresh of the same size reuses
    /// them.
    /// </summary>
    public void ClearAll()
    {
        ClearGrid(baseTileObjects);
        ClearGrid(discoveredTileObjects);
        ClearGrid(carvedTileObjects);
    }

    private void RefreshDiscoveredTiles(MapData mapData, MapModel mapModel)
    {
        int rowNum = mapModel.TileStates.GetLength(0);
        int colNum = mapModel.TileStates.GetLength(1);

        for (int i = 0; i < rowNum; i++)
        {
            for (int j = 0; j < colNum; j++)
            {
                RefreshDiscoveredTileAt(mapData, mapModel, i, j);
            }
        }
    }

    private void RefreshDiscoveredTileAt(MapData mapData, MapModel mapModel, int row, int col)
    {
        var tileData = mapData.Tiles[row, col];
        var state = mapModel.TileStates[row, col];

        // The overlay covers a tile only while it is Hidden, so Preview and Discovered tiles show
        // uncovered; Nix and null cells never get one.
        bool shouldShow =
            tileData != null &&
            tileData.Type != TileType.Nix &&
            state.Discover == DiscoverState.Hidden;

        if (shouldShow)
        {
            // An existing overlay is left as it is, so repeated refreshes don't stack objects.
            if (discoveredTileObjects[row, col] == null)
            {
                Vector3 worldPos = GridToWorld(row, col);
                GameObject obj = Instantiate(discoveredTilePrefab, worldPos, Quaternion.identity, transform);
                SetLayerIncludingChildren(obj, mainFrameLayer);

                SpriteRenderer sr;
                if (obj.TryGetComponent<SpriteRenderer>(out sr)) sr.sortingOrder = 2;

                discoveredTileObjects[row, col] = obj;
            }
        }
        else
        {
            if (discoveredTileObjects[row, col] != null)
            {
                Destroy(discoveredTileObjects[row, col]);
                discoveredTileObjects[row, col] = null;
            }
        }
    }

    private void RefreshCarvedTiles(MapData mapData, MapModel mapModel, int pilot)
    {
        // Without the selected prefab, no marks are added or removed anywhere.
        var carvedPrefab = (pilot == 1) ? carvedTilePrefab1 : carvedTilePrefab2;
        if (carvedPrefab == null) return;

        int rowNum = mapModel.TileStates.GetLength(0);
        int colNum = mapModel.TileStates.GetLength(1);

        for (int i = 0; i < rowNum; i++)
        {
            for (int j = 0; j < colNum; j++)
            {
                RefreshCarvedTileAt(mapData, mapModel, i, j, carvedPrefab);
            }
        }
    }

    private void RefreshCarvedTileAt(MapData mapData, MapModel mapModel, int row, int col, GameObject carvedPrefab)
    {
        var tileData = mapData.Tiles[row, col];
        var state = mapModel.TileStates[row, col];

        // Player marks and stage-given marks use the same prefab; only their transparency differs.
        bool shouldShow =
            tileData != null &&
            tileData.Type != TileType.Nix &&
            (state.Carved == CarvedState.Carved || state.Carved == CarvedState.AnswerGiven);

        if (shouldShow)
        {
            if (carvedTileObjects[row, col] == null)
            {
                var worldPos = GridToWorld(row, col);
                // Marks sit 0.66 units higher than the cell's position.
                worldPos.y += 0.66f;

                var obj = Instantiate(carvedPrefab, worldPos, Quaternion.identity, transform);
                SetLayerIncludingChildren(obj, mainFrameLayer);

                SpriteRenderer sr;
                if (obj.TryGetComponent<SpriteRenderer>(out sr))
                {
                    // Order 15 draws marks above the covering overlay, which uses 2.
                    sr.sortingOrder = 15;
                    if (state.Carved == CarvedState.AnswerGiven)
                    {
                        // Given marks are drawn at 70 percent opacity, which sets them apart from
                        // player marks.
                        sr.color = new Color(1f, 1f, 1f, 0.7f);
                    }
                }
                carvedTileObjects[row, col] = obj;
                return;
            }

            // An existing mark is restyled rather than replaced: given marks get 70 percent alpha,
            // and all others go back to opaque white.
            SpriteRenderer exSr;
            if (carvedTileObjects[row, col].TryGetComponent<SpriteRenderer>(out exSr))
            {
                exSr.sortingOrder = 15;
                if (state.Carved == CarvedState.AnswerGiven)
                {
                    exSr.color = new Color(1f, 1f, 1f, 0.7f);
                    return;
                }

                exSr.color = Color.white;
            }
        }
        else
        {
            if (carvedTileObjects[row, col] != null)
            {
                Destroy(carvedTileObjects[row, col]);
                carvedTileObjects[row, col] = null;
            }
        }
    }

    private void EnsureOverlayArrays(MapData mapData)
    {
        // Sized from mapData.Tiles, while the refresh loops use the model's dimensions, so both
        // sets of dimensions must match.
        int rowNum = mapData.Tiles.GetLength(0);
        int colNum = mapData.Tiles.GetLength(1);

        if (discoveredTileObjects == null ||
            discoveredTileObjects.GetLength(0) != rowNum ||
            discoveredTileObjects.GetLength(1) != colNum)
        {
            discoveredTileObjects = new GameObject[rowNum, colNum];
        }

        if (carvedTileObjects == null ||
            carvedTileObjects.GetLength(0) != rowNum ||
            carvedTileObjects.GetLength(1) != colNum)
        {
            carvedTileObjects = new GameObject[rowNum, colNum];
        }
    }

    /// <summary>
    /// Example: row 2, col 3 gives (4.5, -3, 0); TileClickHandler inverts this using the same 1.5
    /// spacing.
    /// </summary>
    private Vector3 GridToWorld(int row, int col)
    {
        const float tileSize = 1.5f;
        return new Vector3(col * tileSize, -row * tileSize, 0f);
    }

    private void SetLayerIncludingChildren(GameObject obj, int layer)
    {
        // The true argument includes inactive children.
        var transforms = obj.GetComponentsInChildren<Transform>(true);
        foreach (var t in transforms)
        {
            t.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Destroys the objects and empties their slots, so the next refresh makes new ones.
    /// </summary>
    private void ClearGrid(GameObject[,] grid)
    {
        // The grid is null before the first render, so clearing it then does nothing.
        if (grid == null) return;

        int rowCount = grid.GetLength(0);
        int colCount = grid.GetLength(1);
        for (int i = 0; i < rowCount; i++)
        {
            for (int j = 0; j < colCount; j++)
            {
                if (grid[i, j] != null)
                {
                    Destroy(grid[i, j]);
                    grid[i, j] = null;
                }
            }
        }
    }
}
