/// <summary>
/// Hidden tiles are covered; Preview is the tile the player stands on; Discovered stays uncovered.
/// </summary>
public enum DiscoverState
{
    Hidden,
    Preview,
    Discovered
}
