/// <summary>
/// Lobby state as the lobby server sends it, by number.
/// </summary>
public enum LobbyStatus
{
    Waiting = 0,
    InGame = 1,
    Closed = 2
}
