/*
 * Converts this object's world position back into a grid cell and passes that cell to the player.
 * Example: position (4.5, -3) gives row 2, column 3.
 */
using UnityEngine;

public class TileClickHandler : MonoBehaviour
{
    private const float TILE_SIZE = 1.5f;

    public void HandleClick()
    {
        Vector3 worldPos = transform.position;

        int col = Mathf.RoundToInt(worldPos.x / TILE_SIZE);
        int row = -Mathf.RoundToInt(worldPos.y / TILE_SIZE);

        if (Player.Instance != null)
        {
            Player.Instance.SetTileData(row, col);
        }
        else
        {
            Debug.LogWarning("Player 인스턴스를 찾을 수 없습니다.");
        }
    }
}
