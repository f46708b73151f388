using UnityEngine;

/// <summary>
/// Draws the pilot's covers over undiscovered tiles and markers over carved ones, one object per
/// cell, the way MapView draws them from the model.
/// </summary>
public partial class Map
{
    /// <summary>
    /// Covers stand on tiles whose discovered value is 1 (not yet found); 2 (found) and 3 (preview)
    /// show the tile.
    /// </summary>
    private void UpdateDiscoveredTileObjects(int pilotId)
    {
        ref PilotData pilot = ref GetPilot(pilotId);
        ref GameObject[,] objects = ref (pilotId == PILOT1 ? ref discoveredTileObjectsPilot1 : ref discoveredTileObjectsPilot2);

        int[,] discovered = pilot.discovered;
        int rows = discovered.GetLength(0);
        int cols = discovered.GetLength(1);
        if (objects == null) objects = new GameObject[rows, cols];

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                bool shouldShow = discovered[i, j] == 1;
                if (shouldShow && objects[i, j] == null)
                {
                    GameObject cover = Instantiate(discoveredTilePrefab, new Vector3(j * tileSize, -i * tileSize, 0f), Quaternion.identity, transform);
                    SetLayerSetting(cover, mainFrameLayer);
                    SpriteRenderer sr;
                    if (cover.TryGetComponent<SpriteRenderer>(out sr)) sr.sortingOrder = 2;
                    objects[i, j] = cover;
                }
                else if (!shouldShow && objects[i, j] != null)
                {
                    Destroy(objects[i, j]);
                    objects[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Markers stand on carved values 1 (the player's) and 2 (given by the answer, drawn at 70%).
    /// </summary>
    private void UpdateCarvedTileObjects(int pilotId)
    {
        ref PilotData pilot = ref GetPilot(pilotId);
        ref GameObject[,] objects = ref (pilotId == PILOT1 ? ref carvedTileObjectsPilot1 : ref carvedTileObjectsPilot2);
        GameObject prefab = pilotId == PILOT1 ? carvedTilePrefab1 : carvedTilePrefab2;

        int[,] carved = pilot.carved;
        int rows = carved.GetLength(0);
        int cols = carved.GetLength(1);
        if (objects == null) objects = new GameObject[rows, cols];

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                bool shouldShow = carved[i, j] == 1 || carved[i, j] == 2;
                if (shouldShow && objects[i, j] == null)
                {
                    GameObject marker = Instantiate(prefab, new Vector3(j * tileSize, -i * tileSize + carvedYOffset, 0f), Quaternion.identity, transform);
                    SetLayerSetting(marker, mainFrameLayer);
                    SpriteRenderer sr;
                    if (marker.TryGetComponent<SpriteRenderer>(out sr))
                    {
                        sr.sortingOrder = 15;
                        if (carved[i, j] == 2) sr.color = new Color(1f, 1f, 1f, 0.7f);
                    }
                    objects[i, j] = marker;
                }
                else if (!shouldShow && objects[i, j] != null)
                {
                    Destroy(objects[i, j]);
                    objects[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// F key: removes the pilot's own marks (1) and gives their coins back; marks given by the
    /// answer (2) stay.
    /// </summary>
    public void ClearCarvedTilesForPilot(int pilotId)
    {
        ref PilotData pilot = ref GetPilot(pilotId);
        int[,] carved = pilot.carved;
        int cleared = 0;

        for (int i = 0; i < carved.GetLength(0); i++)
        {
            for (int j = 0; j < carved.GetLength(1); j++)
            {
                if (carved[i, j] == 1)
                {
                    carved[i, j] = 0;
                    cleared++;
                }
            }
        }

        if (cleared == 0) return;

        pilot.carveUse -= cleared;
        settingManager.PlayMark();
    }
}
