/// <summary>
/// Tile kinds as the stage data numbers them; Nix (0) is no tile, and 1 to 5 pick the tile prefabs
/// in order.
/// </summary>
public enum TileType
{
    Nix = 0,
    Tile1 = 1,
    Tile2 = 2,
    Tile3 = 3,
    Tile4 = 4,
    Tile5 = 5
}
