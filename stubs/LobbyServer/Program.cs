// Stand-in for the game's lobby server: in-memory lobbies serving the calls LobbyApiService makes,
// in the shapes its callbacks read (a bare lobby, or { success, data, message }), with real errors,
// plus the lobby socket (/lobby/{id}/ws/{steamId}) that sends each member the lobby's game data and
// events. Start it with --urls http://localhost:8000 (loopback only).
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();
app.UseWebSockets();
var store = new LobbyStore();

app.MapPost("/lobby/{id}/create/{steamId}", async (string id, string steamId, HttpRequest req) =>
{
    var body = await JsonSerializer.DeserializeAsync<CreateRequest>(req.Body, LobbyStore.Json);
    lock (store)
    {
        if (store.Lobbies.ContainsKey(id)) return Results.Conflict(Fail("lobby exists"));
        var lobby = new Lobby { lobby_id = id, lobby_name = body.lobby_name, creator_steam_id = steamId, max_players = body.max_players, is_private = body.is_private };
        lobby.Add(steamId, true);
        store.Lobbies[id] = lobby;
        return Results.Json(lobby, LobbyStore.Json);
    }
});

app.MapPost("/lobby/{id}/join/{steamId}", (string id, string steamId) =>
{
    lock (store)
    {
        if (!store.Lobbies.TryGetValue(id, out var lobby)) return Results.NotFound(Fail("lobby not found"));
        if (lobby.Find(steamId) == null)
        {
            if (lobby.current_players >= lobby.max_players) return Results.BadRequest(Fail("lobby is full"));
            lobby.Add(steamId, false);
        }
        return Results.Json(lobby, LobbyStore.Json);
    }
});

app.MapDelete("/lobby/{id}/leave/{steamId}", (string id, string steamId) =>
{
    lock (store)
    {
        if (!store.Lobbies.TryGetValue(id, out var lobby) || lobby.Find(steamId) == null) return Results.NotFound(Fail("not in lobby"));
        lobby.players.RemoveAll(p => p.steam_id == steamId);
        lobby.current_players = lobby.players.Count;
        // Leaving a started game ends the lobby for everyone, as the message tells them.
        if (lobby.status == 1)
        {
            store.Send(lobby, new { type = "game_interrupted", steam_id = steamId, game_data = "partner left the game" });
            store.Lobbies.Remove(id);
        }
        else if (lobby.players.Count == 0) store.Lobbies.Remove(id);
        else if (lobby.creator_steam_id == steamId) { lobby.creator_steam_id = lobby.players[0].steam_id; lobby.players[0].is_host = true; }
        lobby.status = 0;
        return Results.Json(new { success = true, data = "left", message = "" });
    }
});

app.MapGet("/lobby", () =>
{
    lock (store) return Results.Json(new { success = true, data = new { lobbies = store.Lobbies.Values.ToList() }, message = "" }, LobbyStore.Json);
});

app.MapGet("/lobby/{id}", (string id) =>
{
    lock (store) return store.Lobbies.TryGetValue(id, out var lobby) ? Results.Json(lobby, LobbyStore.Json) : Results.NotFound(Fail("lobby not found"));
});

app.MapPut("/lobby/{id}/players/{steamId}/ready", async (string id, string steamId, HttpRequest req) =>
{
    var body = await JsonSerializer.DeserializeAsync<JsonElement>(req.Body);
    lock (store)
    {
        var player = store.Player(id, steamId, out var lobby);
        if (player == null) return Results.NotFound(Fail("not in lobby"));
        player.is_ready = body.GetProperty("is_ready").GetBoolean();
        return Results.Json(new { success = true, data = lobby, message = "" }, LobbyStore.Json);
    }
});

app.MapPut("/lobby/{id}/players/{steamId}/character", async (string id, string steamId, HttpRequest req) =>
{
    var body = await JsonSerializer.DeserializeAsync<JsonElement>(req.Body);
    lock (store)
    {
        var player = store.Player(id, steamId, out var lobby);
        if (player == null) return Results.NotFound(Fail("not in lobby"));
        player.character_id = player.character_type = body.GetProperty("character_type").GetInt32();
        return Results.Json(lobby, LobbyStore.Json);
    }
});

app.MapPost("/lobby/{id}/game-data/{steamId}", async (string id, string steamId, HttpRequest req) =>
{
    string gameData = await new StreamReader(req.Body).ReadToEndAsync();
    lock (store)
    {
        if (store.Player(id, steamId, out var lobby) == null) return Results.NotFound(Fail("not in lobby"));
        store.Send(lobby, new { type = "game_data_sync", steam_id = steamId, game_data = gameData });
        return Results.Json(new { success = true, data = "sent", message = "" });
    }
});

app.MapPost("/lobby/{id}/start/{steamId}", (string id, string steamId) =>
{
    lock (store)
    {
        if (!store.Lobbies.TryGetValue(id, out var lobby)) return Results.NotFound(Fail("lobby not found"));
        if (lobby.creator_steam_id != steamId) return Results.Json(Fail("only the host can start"), statusCode: 403);
        if (lobby.current_players < lobby.max_players) return Results.BadRequest(Fail("lobby is not full"));
        lobby.status = 1;
        string gameId = "game-" + id;
        // The host moves on from this reply; the other members hear it on the socket.
        store.Send(lobby, new { type = "game_started", steam_id = steamId, data = new { game_id = gameId } }, steamId);
        return Results.Json(new { success = true, data = gameId, message = "" });
    }
});

app.MapGet("/players/{steamId}/lobby", (string steamId) =>
{
    lock (store)
    {
        var lobby = store.Lobbies.Values.FirstOrDefault(l => l.Find(steamId) != null);
        return lobby == null ? Results.NotFound(Fail("player is in no lobby")) : Results.Json(new { success = true, data = lobby, message = "" }, LobbyStore.Json);
    }
});

app.Map("/lobby/{id}/ws/{steamId}", async (HttpContext ctx, string id, string steamId) =>
{
    if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
    lock (store) if (store.Player(id, steamId, out _) == null) { ctx.Response.StatusCode = 404; return; }
    using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
    lock (store) store.Sockets[(id, steamId)] = socket;
    var buffer = new byte[1024];
    try
    {
        while (socket.State == WebSocketState.Open)
            if ((await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                break;
            }
    }
    catch (Exception) { }
    lock (store) store.Sockets.Remove((id, steamId));
});

app.Run();

static object Fail(string message) => new { success = false, data = (object)null, message };

class LobbyStore
{
    public static readonly JsonSerializerOptions Json = new() { IncludeFields = true };
    public readonly Dictionary<string, Lobby> Lobbies = new();
    public readonly Dictionary<(string, string), WebSocket> Sockets = new();

    public PlayerInfo Player(string id, string steamId, out Lobby lobby) =>
        Lobbies.TryGetValue(id, out lobby) ? lobby.Find(steamId) : null;

    /// <summary>Sends a message to every member of the lobby with its socket open, but the one excepted;
    /// a member whose socket is closing misses it.</summary>
    public void Send(Lobby lobby, object message, string except = null)
    {
        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message));
        foreach (var key in Sockets.Keys.Where(k => k.Item1 == lobby.lobby_id && k.Item2 != except).ToList())
        {
            try { Sockets[key].SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).Wait(); }
            catch (AggregateException) { }
        }
    }
}

class CreateRequest { public string creator_steam_id; public string lobby_name; public int max_players; public bool is_private; }

class PlayerInfo
{
    public string steam_id, name, persona_name, avatar_url = "", join_time, last_seen;
    public bool is_ready, is_host;
    public int character_id = -1, character_type = -1;
}

class Lobby
{
    public string lobby_id, lobby_name, creator_steam_id, game_mode = "coop", created_at = DateTime.UtcNow.ToString("o"), updated_at;
    public int max_players, current_players, status;
    public bool is_private;
    public List<PlayerInfo> players = new();

    public PlayerInfo Find(string steamId) => players.FirstOrDefault(p => p.steam_id == steamId);

    public void Add(string steamId, bool host)
    {
        string now = DateTime.UtcNow.ToString("o");
        players.Add(new PlayerInfo { steam_id = steamId, name = "Player " + steamId, persona_name = "Player " + steamId, is_host = host, join_time = now, last_seen = now });
        current_players = players.Count;
        updated_at = now;
    }
}
