using UnityEngine;

/// <summary>
/// Moving and resetting the local pilot's tiles on the celestial overlay.
/// </summary>
public partial class Celestial
{
    /// <summary>
    /// Q puts the local pilot's tiles back where they started, unrotated.
    /// </summary>
    private void HandleResetInput()
    {
        if (!Input.GetKeyDown(KeyCode.Q)) return;

        CurrentCelMove = Vector3.zero;
        if (Player.Instance != null && Player.Instance.pilot == 1) rotateCount1 = 0;
        else                                                       rotateCount2 = 0;

        PlacePlayerTiles();
    }

    /// <summary>
    /// Moves by one step only when the whole player grid stays inside MIN_X..MAX_X and
    /// MIN_Y..MAX_Y.
    /// </summary>
    private bool TryMoveCelestial(Vector3 move)
    {
        Vector3 next = CurrentCelMove + move;
        Vector3 topLeft = playerOrigin + next;
        Vector3 bottomRight = topLeft + new Vector3((MAX_MAP_SIZE - 1) * tileSpacing, -(MAX_MAP_SIZE - 1) * tileSpacing, 0f);

        if (topLeft.x < MIN_X || bottomRight.x > MAX_X || bottomRight.y < MIN_Y || topLeft.y > MAX_Y) return false;

        CurrentCelMove = next;
        PlacePlayerTiles();
        return true;
    }
}
