/// <summary>
/// What MapModel.ToggleCarvedTile did to the tile.
/// </summary>
public enum CarveToggleResult
{
    Failed,
    Added,
    Removed
}
