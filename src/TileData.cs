using UnityEngine;
using System;

/// <summary>
/// Read-only after construction; IsAnswer marks tiles in the solution, IsGiven the marks the stage
/// gives.
/// </summary>
[Serializable]
public class TileData
{
    public TileType Type { get; }
    public bool IsAnswer { get; }
    public bool IsGiven { get; }

    public TileData(TileType type, bool isAnswer, bool isGiven)
    {
        Type = type;
        IsAnswer = isAnswer;
        IsGiven = isGiven;
    }
}
