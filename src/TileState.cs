/*
 * Mutable per-tile progress; MapModel changes these values in place through the references held in
 * its grid.
 */
using System;
using UnityEngine;
[Serializable]
public class TileState
{
    public DiscoverState Discover { get; set; }
    public CarvedState Carved { get; set; }

    public TileState(DiscoverState discover, CarvedState carved)
    {
        Discover = discover;
        Carved = carved;
    }
}
