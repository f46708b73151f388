/*
 * Plain serializable record of one player's per-game state, held in public fields.
 */
using System;

[Serializable]
public class PlayerGameState {
    public string player_id;
    public string steam_id;
    public int character_id;
    public bool is_alive;
    public string player_data;

    public PlayerGameState() {
    }
}
