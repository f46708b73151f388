using UnityEngine;
using System;

/// <summary>
/// Read-only after construction; IsAnswer marks tiles in the solution.
/// </summary>
[Serializable]
public class TileData
{
    public TileType Type { get; }
    public bool IsAnswer { get; }

    public TileData(TileType type, bool isAnswer)
    {
        Type = type;
        IsAnswer = isAnswer;
    }
}
