/*
 * Holds one pilot's parsed stage: the tile grid, two integer grids, several counts and a player
 * row and column. All of it is set once through the constructor and is read-only afterward.
 * Because this is a struct, copies share the same array instances.
 */
using UnityEngine;
using System;

[Serializable]
public struct MapData
{
    /// <summary>
    /// Indexed [row, col]; MapModel and MapView size their own grids from its dimensions, and
    /// MapView skips null or Nix entries when drawing.
    /// </summary>
    public TileData[,] Tiles { get; private set; }
    public int[,] MiniMap { get; private set; }
    public int[,] MiniAnswer { get; private set; }
    
    public int Rotation { get; private set; }
    public int Unrotation { get; private set; }
    /// <summary>
    /// Caps how many player marks ToggleCarvedTile allows; AnswerGiven marks are not counted.
    /// </summary>
    public int CarveLimit { get; private set; }
    public int NumberOfTile { get; private set; }

    public int PlayerRow { get; private set; }
    public int PlayerCol { get; private set; }

    public MapData(
        TileData[,] tiles, int[,] miniMap, int[,] miniAnswer, 
        int rotation, int unrotation, int carveLimit, int numberOfTile, 
        int playerRow, int playerCol)
    {
        Tiles = tiles;
        MiniMap = miniMap;
        MiniAnswer = miniAnswer;
        Rotation = rotation;
        Unrotation = unrotation;
        CarveLimit = carveLimit;
        NumberOfTile = numberOfTile;
        PlayerRow = playerRow;
        PlayerCol = playerCol;
    }
}
