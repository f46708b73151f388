using UnityEngine;
using System;

[Serializable]
public class MapModel
{
    public TileState[,] TileStates { get; private set; }

    /// <summary>
    /// Must run before any other method, since they all read TileStates; every tile starts Hidden,
    /// and only the stage's given marks start carved, as AnswerGiven.
    /// </summary>
    public void Initialize(MapData mapData)
    {
        int rowNum = mapData.Tiles.GetLength(0);
        int colNum = mapData.Tiles.GetLength(1);
        TileStates = new TileState[rowNum, colNum];

        for (int i = 0; i < rowNum; i++)
        {
            for (int j = 0; j < colNum; j++)
            {
                CarvedState carved = mapData.Tiles[i, j]?.IsGiven == true ? CarvedState.AnswerGiven : CarvedState.None;
                TileStates[i, j] = new TileState(DiscoverState.Hidden, carved);
            }
        }
    }

    /// <summary>
    /// Returns true only when the tile newly becomes Discovered; out-of-range, Nix or
    /// already-discovered tiles return false.
    /// </summary>
    public bool DiscoverTile(MapData mapData, int row, int col)
    {
        if (row < 0 || row >= TileStates.GetLength(0)) return false;
        if (col < 0 || col >= TileStates.GetLength(1)) return false;
        if (mapData.Tiles[row, col].Type == TileType.Nix) return false;

        var current = TileStates[row, col];

        // 이미 영구 발견된 타일은 무시
        if (current.Discover == DiscoverState.Discovered) return false;

        // TileState is a class, so this writes into the grid, not into a copy.
        current.Discover = DiscoverState.Discovered;
        return true;
    }

    /// <summary>
    /// At most one tile stays in Preview: the clicked one becomes Preview unless already
    /// Discovered, and every other Preview drops back to Hidden.
    /// </summary>
    public void UpdateDiscoveredForMouseClick(MapData mapData, int row, int col)
    {
        if (row < 0 || row >= TileStates.GetLength(0)) return;
        if (col < 0 || col >= TileStates.GetLength(1)) return;
        if (mapData.Tiles[row, col].Type == TileType.Nix) return;

        var current = TileStates[row, col];
        if (current.Discover != DiscoverState.Discovered)
        {
            current.Discover = DiscoverState.Preview;
        }

        int rowNum = TileStates.GetLength(0);
        int colNum = TileStates.GetLength(1);
        for (int i = 0; i < rowNum; i++)
        {
            for (int j = 0; j < colNum; j++)
            {
                // Skipped so the tile just set to Preview is not reset.
                if (i == row && j == col) continue;

                var other = TileStates[i, j];
                if (other.Discover == DiscoverState.Preview)
                {
                    other.Discover = DiscoverState.Hidden;
                }
            }
        }
    }

    /// <summary>
    /// Flips None and Carved; AnswerGiven tiles, Nix tiles, out-of-range cells and a new mark past
    /// the stage's carve limit return Failed and stay unchanged.
    /// </summary>
    public CarveToggleResult ToggleCarvedTile(MapData mapData, int row, int col)
    {
        if (row < 0 || row >= TileStates.GetLength(0)) return CarveToggleResult.Failed;
        if (col < 0 || col >= TileStates.GetLength(1)) return CarveToggleResult.Failed;
        if (mapData.Tiles[row, col].Type == TileType.Nix) return CarveToggleResult.Failed;

        var current = TileStates[row, col];

        // 정답 유래 타일은 모델 차원에서도 보호
        if (current.Carved == CarvedState.AnswerGiven) return CarveToggleResult.Failed;

        if (current.Carved == CarvedState.None)
        {
            // Only the player's own marks count against the limit, not AnswerGiven ones.
            int carvedCount = 0;
            foreach (var state in TileStates)
                if (state.Carved == CarvedState.Carved) carvedCount++;
            if (carvedCount >= mapData.CarveLimit) return CarveToggleResult.Failed;

            current.Carved = CarvedState.Carved;
            return CarveToggleResult.Added;
        }

        current.Carved = CarvedState.None;
        return CarveToggleResult.Removed;
    }

    /// <summary>
    /// Clears only player marks; AnswerGiven tiles keep their mark. Returns whether anything
    /// changed, so callers can skip a redraw.
    /// </summary>
    public bool ClearCarvedTiles()
    {
        int rowNum = TileStates.GetLength(0);
        int colNum = TileStates.GetLength(1);
        bool changed = false;

        for (int i = 0; i < rowNum; i++)
        {
            for (int j = 0; j < colNum; j++)
            {
                var current = TileStates[i, j];
                if (current.Carved == CarvedState.Carved)
                {
                    current.Carved = CarvedState.None;
                    changed = true;
                }
            }
        }

        return changed;
    }
}
