/*
 * Drives the lobby screen against the real lobby server that LobbyServerFixture starts once for
 * the whole class. The player under test logs in with a Steam id passed through environment
 * variables; a second id is scripted with direct HTTP calls to the server. Replies and socket
 * messages reach the game on other threads, so each check goes through Until, which runs frames
 * and sleeps in real time until the condition holds. Most tests also read the game's log lines, in
 * Korean or English, to see which step the client reached.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The player in the test drives the lobby screen; the other player is scripted over the lobby
/// server's HTTP API with a second Steam id.
/// </summary>
public class LobbyTests : GameTest, IClassFixture<LobbyServerFixture>
{
    /// <summary>
    /// The id is ten fixed digits plus seven random ones, e.g. 76561198001234567, so each test
    /// instance differs from Other and from the ids of other instances.
    /// </summary>
    private readonly string Me = "7656119800" + new System.Random().Next(1000000, 9999999);
    private const string Other = "76561198000000002";
    private static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();
    private readonly string url;

    public LobbyTests(LobbyServerFixture server)
    {
        url = server.Url;
        // These lines run after the GameTest constructor, which has already reset the engine, but
        // before any test calls Start. Clearing STEAM_RUNNING removes a value another test may
        // have left; WithoutSteamRunningNoLobbyIsMade sets it to "0" itself.
        Environment.SetEnvironmentVariable("STEAM_USER_ID", Me);
        Environment.SetEnvironmentVariable("STEAM_RUNNING", null);
    }

    /// <summary>
    /// Blocks on the reply and returns its body whatever the status code, so tests can match error
    /// text such as "player is in no lobby". Every method, GET and DELETE included, carries a JSON
    /// body that is empty by default.
    /// </summary>
    private string Call(HttpMethod method, string path, string body = "")
    {
        var request = new HttpRequestMessage(method, url + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        var response = http.SendAsync(request).Result;
        return response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Runs frames, with real time for the server's replies, until the condition holds.</summary>
    private static bool Until(Func<bool> condition, float seconds = 15f)
    {
        // Each pass checks the condition, runs one frame, then sleeps 5 ms. After the deadline one
        // last check is made, so a condition met during the final frame still counts. It returns
        // false on timeout, and every caller asserts the result.
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(5))
        {
            if (condition()) return true;
            Engine.RunFrames(1);
        }
        return condition();
    }

    /// <summary>
    /// A fresh lookup on every use, inactive objects included, taking the first LobbyManager found.
    /// </summary>
    private static LobbyManager Lobby => Find<LobbyManager>();

    /// <summary>
    /// Three cases: the host picks before the guest joins, after it joins, or before it joins with
    /// the guest leaving and rejoining; a late pick combined with a rejoin is not run.
    /// </summary>
    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void TwoPlayersCreateJoinChooseSyncAndTheHostStartsTheGame(bool hostPicksAfterTheGuestJoins, bool guestLeavesAndJoinsAgain)
    {
        // The host's save claims stage 9 and the guest later sends 4, yet the test expects a
        // maximum of 4 and stage 3 cleared once the two are synced.
        Start("LobbyScene", d => d.maxStage = 9);
        Do("click CreateLobbyButton");
        Assert.True(Until(() => Lobby.CurrentLobbyID != null && Logged("WebSocket 연결 성공")));
        string id = Lobby.CurrentLobbyID;
        Assert.True(Lobby.IsHost);
        if (!hostPicksAfterTheGuestJoins)
        {
            Do("click SunButton");
            Assert.True(Until(() => Logged("캐릭터 선택 업데이트 성공")));
        }

        // 게스트는 호스트가 고른 뒤에 고른다; 입장 직후 호스트가 고르면 그 응답이 먼저 2명을 받는다
        Call(HttpMethod.Post, $"/lobby/{id}/join/{Other}");
        // Here the pick comes right after the join, so the select reply is the first one to see
        // two players.
        if (hostPicksAfterTheGuestJoins) Do("click SunButton");
        // Both logs must appear: the character update and the host sending its own game data to
        // the newly joined guest.
        Assert.True(Until(() => Logged("캐릭터 선택 업데이트 성공") && Logged("호스트 게임 데이터 전송 완료")));
        Call(HttpMethod.Put, $"/lobby/{id}/players/{Other}/character", "{\"character_type\":1}");
        // isStageClear is indexed from zero here, and GetIsStageClear(3) reads the same slot.
        var otherProgress = new PlayerData { maxStage = 4 };
        otherProgress.isStageClear[3] = true;
        Call(HttpMethod.Post, $"/lobby/{id}/game-data/{Other}", JsonUtility.ToJson(otherProgress));
        Assert.True(Until(() => DataManager.Instance.isMulti));
        Assert.Equal(4, DataManager.Instance.GetMaxStage());
        Assert.True(DataManager.Instance.GetIsStageClear(3));

        if (guestLeavesAndJoinsAgain)
        {
            // 동기화 뒤 나갔다가 다시 들어온 게스트도 호스트의 데이터를 받고, 그 답이 다시 병합된다
            Func<int> sent = () => { lock (Engine.Output) return Engine.Output.Count(l => l.Contains("호스트 게임 데이터 전송 완료")); };
            Call(HttpMethod.Delete, $"/lobby/{id}/leave/{Other}");
            Assert.True(Until(() => !DataManager.Instance.isMulti));
            int sentBefore = sent();
            Call(HttpMethod.Post, $"/lobby/{id}/join/{Other}");
            Assert.True(Until(() => sent() > sentBefore));
            Call(HttpMethod.Put, $"/lobby/{id}/players/{Other}/character", "{\"character_type\":1}");
            Call(HttpMethod.Post, $"/lobby/{id}/game-data/{Other}", JsonUtility.ToJson(otherProgress));
            Assert.True(Until(() => DataManager.Instance.isMulti));
        }

        // The guest's choice of 1 comes from the PUT above; the start button has to become visible
        // before the host can start.
        Assert.True(Until(() => Lobby.GuestCharacter == 1 && Find<Transform>("LobbyStartButton").gameObject.activeSelf));
        Assert.Equal(0, Lobby.HostCharacter);
        // The host picked SunButton and HostCharacter is 0; that button's sprite is then expected
        // to be the host frame.
        Assert.Equal("frame0_host", Find<UnityEngine.UI.Button>("SunButton").image.sprite.name);

        Do("click LobbyStartButton");
        Assert.True(Until(() => GameStateManager.Instance.IsGameActive));
        Do("click LeaveLobbyButton");
        Assert.True(Until(() => Lobby.CurrentLobbyID == null));
        // After leaving, the server's record of the lobby must no longer mention this player's id.
        Assert.DoesNotContain(Me, Call(HttpMethod.Get, $"/lobby/{id}"));
    }

    [Fact]
    public void AGuestJoinsByIdReceivesTheHostsProgressAndCannotStart()
    {
        // A fixed id. Other creates the lobby and is its host, so this player joins as the guest.
        string id = "109775240000000777";
        Call(HttpMethod.Post, $"/lobby/{id}/create/{Other}", "{\"lobby_name\":\"L\",\"max_players\":2}");
        Start("LobbyScene");
        Do($"type LobbyIdInput {id}");
        Do("click JoinLobbyButton");
        Assert.True(Until(() => Lobby.CurrentLobbyID == id && Logged("WebSocket 연결 성공")));
        Assert.False(Lobby.IsHost);

        Call(HttpMethod.Post, $"/lobby/{id}/game-data/{Other}", JsonUtility.ToJson(new PlayerData { maxStage = 2 }));
        Assert.True(Until(() => DataManager.Instance.isMulti && Logged("호스트 게임 데이터 전송 완료")));
        // The test expects 1, the guest's own saved value, even though the host sent 2.
        Assert.Equal(1, DataManager.Instance.GetMaxStage());

        // Called directly, not through a click. The refusal is logged at once, so no Until is
        // needed.
        Lobby.StartGame();
        Assert.True(Logged("호스트만 게임을 시작할 수 있습니다."));

        // 게임 중 상대가 나가면 로비 상태가 정리된다
        Call(HttpMethod.Post, $"/lobby/{id}/start/{Other}");
        Assert.True(Until(() => GameStateManager.Instance.IsGameActive));
        Call(HttpMethod.Delete, $"/lobby/{id}/leave/{Other}");
        Assert.True(Until(() => Lobby.CurrentLobbyID == null && !GameStateManager.Instance.IsGameActive));
        Assert.False(DataManager.Instance.isMulti);
        // The server itself must report that this player holds no lobby.
        Assert.Contains("player is in no lobby", Call(HttpMethod.Get, $"/players/{Me}/lobby"));
    }

    [Fact]
    public void JoiningAnUnknownLobbyIsRefused()
    {
        Start("LobbyScene");
        Do("type LobbyIdInput 12345");
        Do("click JoinLobbyButton");
        Assert.True(Until(() => Logged("서버 로비 참가 실패")));
        Assert.Null(Lobby.CurrentLobbyID);
        // The server refused the join, and the client must still leave the Steam lobby it had
        // entered.
        Assert.True(Logged("[steam] left lobby 12345"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ALobbyFoundAtStartIsResumedSyncsWithTheGuestAndStarts(bool guestAlreadyIn)
    {
        // The two cases use different lobbies on the shared server; true gives
        // "109775240000000889", false gives "...888".
        string id = "10977524000000088" + (guestAlreadyIn ? 9 : 8);
        // The lobby exists on the server under this player before the scene loads, so the screen
        // finds and resumes it at start.
        Call(HttpMethod.Post, $"/lobby/{id}/create/{Me}", "{\"lobby_name\":\"L\",\"max_players\":2}");
        if (guestAlreadyIn) Call(HttpMethod.Post, $"/lobby/{id}/join/{Other}");
        Start("LobbyScene");
        Assert.True(Until(() => Lobby.CurrentLobbyID == id && Logged("WebSocket 연결 성공")));
        Assert.True(Lobby.IsHost);

        if (!guestAlreadyIn) Call(HttpMethod.Post, $"/lobby/{id}/join/{Other}");
        Assert.True(Until(() => Logged("호스트 게임 데이터 전송 완료")));
        Call(HttpMethod.Post, $"/lobby/{id}/game-data/{Other}", JsonUtility.ToJson(new PlayerData { maxStage = 2 }));
        Assert.True(Until(() => DataManager.Instance.isMulti));
        Lobby.StartGame();
        Assert.True(Until(() => GameStateManager.Instance.IsGameActive));
        // After an engine reset, the lobby is expected to drop this player within five seconds.
        Engine.Reset();
        Assert.True(Until(() => !Call(HttpMethod.Get, $"/lobby/{id}").Contains(Me), 5f));
    }

    [Fact]
    public void WithoutSteamRunningNoLobbyIsMade()
    {
        // The finally below restores the variable even when an assertion fails, so later tests see
        // Steam running again.
        Environment.SetEnvironmentVariable("STEAM_RUNNING", "0");
        try
        {
            Start("LobbyScene");
            Do("click CreateLobbyButton");
            // Failures without Steam are logged at once; no frames are run before checking.
            Assert.True(Logged("로비 생성 실패: Steam 오류"));
            Do("type LobbyIdInput 1");
            Do("click JoinLobbyButton");
            Assert.True(Logged("Steamworks 초기화 실패"));
            SteamFriendService.Instance.OpenFriendsOverlay();
            Assert.True(Logged("Steam이 초기화되지 않음"));
        }
        finally { Environment.SetEnvironmentVariable("STEAM_RUNNING", null); }
    }

    [Fact]
    public void LobbyPanelSetsUpTheGuestAndTheHostAndStartsOnlyAsAReadyHost()
    {
        Start("LobbyScene");
        // Joining with a code sets the panel up as a guest, which hides the character switch.
        // Ready then makes start interactable, but a guest still may not start.
        Do("click JoinWithCodeButton");
        Assert.False(Find<Transform>("SwitchCharacterButton").gameObject.activeSelf);
        Do("click ReadyButton");
        Assert.True(Find<UnityEngine.UI.Button>("StartGameButton").interactable);
        Do("click StartGameButton");
        Assert.True(Logged("Guest cannot start the game."));

        // Generating a code makes this side the host: the ready button hides and start works at
        // once. The remaining clicks swap the host's character and add and kick a guest.
        Do("click GenerateCodeButton");
        Assert.False(Find<Transform>("ReadyButton").gameObject.activeSelf);
        Do("click StartGameButton");
        Assert.True(Logged("Starting multiplayer game in host mode."));
        Do("click SwitchCharacterButton");
        Assert.Equal("Moon", Find<UnityEngine.UI.Image>("HostCharacterImage").sprite.name);
        Do("click GuestJoinedButton");
        Assert.True(Find<Transform>("GuestCharacterImage").gameObject.activeSelf);
        Do("click KickGuestButton");
        Assert.False(Find<Transform>("GuestCharacterImage").gameObject.activeSelf);
        // With the guest kicked, start is no longer interactable.
        Assert.False(Find<UnityEngine.UI.Button>("StartGameButton").interactable);
    }

    [Fact]
    public void GameSessionStartsStopsAndRefusesActionsWithoutTheGameSocket()
    {
        Start("LobbyScene");
        var session = GameStateManager.Instance;
        // The session starts without a game socket, and any player action is then refused with a
        // log line.
        session.StartGame("game-1", Me);
        Assert.True(session.IsGameActive);
        Assert.True(Logged("게임 WebSocket 연결이 비활성화되어 있습니다."));
        session.ExecutePlayerAction("attack", new System.Collections.Generic.Dictionary<string, object>());
        Assert.True(Logged("게임에 연결되지 않아 액션을 실행할 수 없습니다."));

        var sync = Find<GameDataSyncExample>();
        Vector3 before = Find<Transform>("playerTransform").position;
        // Ten frames with D held must move the player transform to the right.
        Input.HoldKey(KeyCode.D, true);
        Engine.RunFrames(10);
        Input.HoldKey(KeyCode.D, false);
        Assert.True(Find<Transform>("playerTransform").position.x > before.x);

        session.StopGame();
        Assert.False(session.IsGameActive);
    }

    [Fact]
    public void FriendsAreListedWithTheirStatesAndTheOverlayOpens()
    {
        Start("LobbyScene");
        // Asking each friend's status makes the names show in the log; the stub's list is expected
        // to hold three friends, one of them Lune.
        foreach (var friend in SteamFriendService.Instance.GetFriendList()) SteamFriendService.Instance.GetFriendStatus(friend);
        SteamFriendService.Instance.OpenFriendsOverlay();
        Assert.True(Logged("Steam 친구 수: 3"));
        Assert.True(Logged("Lune"));
        Assert.True(Logged("[steam] overlay opens Friends"));
        // An invite with the ids 1 and 2 is expected to fail.
        Assert.False(SteamFriendService.Instance.InviteFriendToLobby(new Steamworks.CSteamID(1), new Steamworks.CSteamID(2)));
    }
}
