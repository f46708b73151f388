/*
 * Ties the lobby flow to both Steam matchmaking and the HTTP server. Creating or joining first
 * acts on the Steam lobby, waits for Steam's reply, and then registers the same Steam lobby ID
 * with the server, while lookups and updates go to the server alone. Every coroutine, including
 * the HttpClient requests, is started on this component, and each outcome reaches the caller only
 * through onSuccess or onError. Server replies come in two shapes, a bare LobbyInfo or an
 * ApiResponse wrapper with success, message and data, and each method parses the shape its
 * endpoint returns.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using Steamworks;

public class LobbyApiService : MonoBehaviour
{
    private static LobbyApiService _instance;
    /// <summary>
    /// This is the same lazy singleton as HttpClient. AddComponent runs Awake, which registers the
    /// new component, and DontDestroyOnLoad keeps running coroutines alive across scene changes.
    /// </summary>
    public static LobbyApiService Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("LobbyApiService");
                _instance = go.AddComponent<LobbyApiService>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Steam ID 가져오기 헬퍼 함수
    private string GetSteamID()
    {
        // Throws instead of returning a placeholder, so each public method can catch the
        // InvalidOperationException and turn it into an onError message. The resulting ID text
        // goes directly into request paths.
        if (!SteamManager.Initialized)
        {
            throw new InvalidOperationException("Steam이 초기화되지 않았습니다.");
        }
        return SteamUser.GetSteamID().ToString();
    }

    // JSON 문자열 값 이스케이프 헬퍼 함수
    private static string EscapeJsonString(string value)
    {
        if (value == null) return "";
        StringBuilder sb = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                default:
                    if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        return sb.ToString();
    }

    // Steam 로비 생성
    public void CreateLobby(string lobbyName, int maxPlayers, Action<LobbyInfo> onSuccess, Action<string> onError = null)
    {
        // Returns at once, and the result arrives later, after both the Steam lobby and the server
        // registration finish. onError can fire here, inside the Steam callback, or from the
        // server request.
        try
        {
            string steamId = GetSteamID();
            StartCoroutine(CreateSteamLobby(lobbyName, maxPlayers, steamId, onSuccess, onError));
        }
        catch (InvalidOperationException ex)
        {
            onError?.Invoke("Steam 오류: " + ex.Message);
        }
    }

    // Steam 로비 생성 코루틴
    private IEnumerator CreateSteamLobby(string lobbyName, int maxPlayers, string steamId, Action<LobbyInfo> onSuccess, Action<string> onError)
    {
        if (!SteamManager.Initialized)
        {
            onError?.Invoke("Steam이 초기화되지 않았습니다.");
            yield break;
        }

        Debug.Log($"🔄 Steam 로비 생성 중... 이름: {lobbyName}, 최대 인원: {maxPlayers}");

        // Steam 로비 생성
        SteamAPICall_t hSteamAPICall = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, maxPlayers);
        
        // Steam 로비 생성 완료 대기
        bool callCompleted = false;
        // This stays Nil unless the callback succeeds, and the check after the wait uses it to
        // tell success from failure.
        CSteamID steamLobbyId = CSteamID.Nil;
        
        // The CallResult is kept alive until Steam answers (see the wait below); a collected one
        // never calls back.
        var lobbyCreated = CallResult<LobbyCreated_t>.Create((result, ioFailure) =>
        {
            // Set before the failure check so the wait loop ends whether Steam succeeded or
            // failed.
            callCompleted = true;
            
            // An I/O failure and any result other than OK both count as failure.
            if (ioFailure || result.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError($"❌ Steam 로비 생성 실패: {result.m_eResult}");
                onError?.Invoke($"Steam 로비 생성 실패: {result.m_eResult}");
                return;
            }

            steamLobbyId = new CSteamID(result.m_ulSteamIDLobby);
            Debug.Log($"✅ Steam 로비 생성 성공! Steam 로비 ID: {steamLobbyId}");

            // Steam 로비에 메타데이터 설정
            SteamMatchmaking.SetLobbyData(steamLobbyId, "name", lobbyName);
            // Lobby metadata can only be written once the new lobby ID exists, so this happens
            // inside the success branch.
            SteamMatchmaking.SetLobbyData(steamLobbyId, "game", "ArcanumNights");
        });
        // Binds the callback to this call handle, so the reply is delivered when Steam callbacks
        // are run and not inside CreateLobby.
        lobbyCreated.Set(hSteamAPICall);

        // Steam 콜백 대기
        while (!callCompleted)
        {
            // Polls every 0.1 seconds with no time limit, so if Steam never answers, this
            // coroutine never reaches the server step.
            yield return new WaitForSeconds(0.1f);
        }
        GC.KeepAlive(lobbyCreated);

        // Steam 로비 생성 실패시 중단
        if (steamLobbyId == CSteamID.Nil)
        {
            // No onError is called here because the callback has already reported the failure.
            yield break;
        }

        // 우리 서버에 로비 등록
        string serverLobbyId = steamLobbyId.ToString();
        
        // In this verbatim interpolated string, doubled quotes produce quotes and doubled braces
        // produce braces. Only lobbyName is escaped, and maxPlayers goes in as a bare number, so
        // name Room and 4 give "lobby_name": "Room" and "max_players": 4.
        string json = $@"{{
            ""creator_steam_id"": ""{steamId}"",
            ""lobby_name"": ""{EscapeJsonString(lobbyName)}"",
            ""max_players"": {maxPlayers},
            ""is_private"": false
        }}";

        // Not yielded, so this coroutine ends right after starting the request. The Steam lobby ID
        // becomes the server lobby ID in the path. The reply is parsed as a bare LobbyInfo, and
        // malformed JSON throws into the catch, which reports a parse error instead of success.
        StartCoroutine(HttpClient.Instance.Post($"/lobby/{serverLobbyId}/create/{steamId}", json,
            (response) =>
            {
                try
                {
                    LobbyInfo lobby = JsonUtility.FromJson<LobbyInfo>(response);
                    Debug.Log($"✅ 서버 로비 등록 성공! 로비 ID: {lobby.lobby_id}");
                    onSuccess?.Invoke(lobby);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"❌ 서버 응답 파싱 오류: {ex.Message}");
                    Debug.LogError($"❌ 받은 응답: {response}");
                    onError?.Invoke($"서버 응답 파싱 오류: {ex.Message}");
                }
            },
            (error) =>
            {
                Debug.LogError($"❌ 서버 로비 등록 실패: {error}");
                onError?.Invoke($"서버 로비 등록 실패: {error}");
            }));
    }

    // Steam 로비 참가 (서버에 Steam ID 기록)
    public void JoinLobby(string lobbyId, Action<LobbyInfo> onSuccess, Action<string> onError = null, bool skipSteamJoin = false)
    {
        // lobbyId is used as the server ID and, for the Steam join, parsed as the decimal Steam
        // lobby ID. Setting skipSteamJoin to true assumes the player is already in the Steam
        // lobby, for example after accepting an invite, and only informs the server.
        try
        {
            string steamId = GetSteamID();
            
            if (skipSteamJoin)
            {
                // Steam 초대를 통해 이미 로비에 참가한 경우: 서버만 호출
                JoinServerAfterSteamInvite(lobbyId, steamId, onSuccess, onError);
            }
            else
            {
                // 일반적인 경우: Steam 로비 참가 → 서버 참가
                StartCoroutine(JoinSteamThenServer(lobbyId, steamId, onSuccess, onError));
            }
        }
        catch (InvalidOperationException ex)
        {
            onError?.Invoke("Steam 오류: " + ex.Message);
        }
    }

    // Steam 초대 후 서버만 참가 (이미 Steam 로비에 있는 상태)
    private void JoinServerAfterSteamInvite(string lobbyId, string steamId, Action<LobbyInfo> onSuccess, Action<string> onError)
    {
        // Posts an empty body because everything the server needs is in the path. This method is
        // not a coroutine, so it returns before the server replies.
        Debug.Log($"📥 Steam 초대 후 서버 로비 참가 시도 중... 로비 ID: {lobbyId}");

        // Steam 로비는 이미 참가한 상태이므로 바로 서버 참가
        StartCoroutine(HttpClient.Instance.Post($"/lobby/{lobbyId}/join/{steamId}", "",
            (response) =>
            {
                try
                {
                    LobbyInfo lobby = JsonUtility.FromJson<LobbyInfo>(response);
                    Debug.Log($"✅ Steam 초대 후 서버 로비 참가 성공! 파싱된 데이터: {lobby.lobby_id}");
                    onSuccess?.Invoke(lobby);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"❌ 서버 응답 파싱 오류: {ex.Message}");
                    Debug.LogError($"❌ 받은 응답: {response}");
                    onError?.Invoke($"서버 응답 파싱 오류: {ex.Message}");
                }
            },
            (error) =>
            {
                Debug.LogError($"❌ 서버 로비 참가 실패: {error}");
                onError?.Invoke($"서버 로비 참가 실패: {error}");
            }));
    }

    // Steam 로비 참가 후 서버 참가 코루틴
    private IEnumerator JoinSteamThenServer(string lobbyId, string steamId, Action<LobbyInfo> onSuccess, Action<string> onError)
    {
        if (!SteamManager.Initialized)
        {
            onError?.Invoke("Steam이 초기화되지 않았습니다.");
            yield break;
        }

        // 로비 ID를 Steam ID로 변환
        if (!ulong.TryParse(lobbyId, out ulong steamLobbyIdLong))
        {
            // Any text that is not a decimal 64-bit number, such as an empty string or one
            // containing letters, fails here before Steam is contacted.
            onError?.Invoke($"유효하지 않은 로비 ID: {lobbyId}");
            yield break;
        }

        CSteamID steamLobbyId = new CSteamID(steamLobbyIdLong);
        Debug.Log($"🔄 Steam 로비 참가 중... 로비 ID: {steamLobbyId}");

        // Steam 로비 참가
        SteamAPICall_t hSteamAPICall = SteamMatchmaking.JoinLobby(steamLobbyId);
        
        bool callCompleted = false;
        // This becomes true only when Steam reports a successful entry, whereas callCompleted only
        // says that a reply arrived.
        bool joinSuccess = false;
        
        var lobbyEntered = CallResult<LobbyEnter_t>.Create((result, ioFailure) =>
        {
            callCompleted = true;
            
            // The enter response is stored as a uint, so the enum is cast before comparing, and
            // any response other than Success counts as failure.
            if (ioFailure || result.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                Debug.LogError($"❌ Steam 로비 참가 실패: {result.m_EChatRoomEnterResponse}");
                onError?.Invoke($"Steam 로비 참가 실패: {result.m_EChatRoomEnterResponse}");
                return;
            }

            Debug.Log($"✅ Steam 로비 참가 성공! 로비 ID: {result.m_ulSteamIDLobby}");
            joinSuccess = true;
        });
        lobbyEntered.Set(hSteamAPICall);

        // Steam 콜백 대기
        while (!callCompleted)
        {
            yield return new WaitForSeconds(0.1f);
        }
        GC.KeepAlive(lobbyEntered);

        // Steam 로비 참가 실패시 중단
        if (!joinSuccess)
        {
            // The callback has already called onError for this failure.
            yield break;
        }

        // 우리 서버에 로비 참가
        yield return StartCoroutine(HttpClient.Instance.Post($"/lobby/{lobbyId}/join/{steamId}", "",
            (response) =>
            {
                // Unlike the create path, this coroutine yields on the server request, so it
                // finishes only after the server has answered and a callback has run.
                try
                {
                    LobbyInfo lobby = JsonUtility.FromJson<LobbyInfo>(response);
                    Debug.Log($"✅ Steam 참가 후 서버 로비 참가 성공! 파싱된 데이터: {lobby.lobby_id}");
                    onSuccess?.Invoke(lobby);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"❌ 서버 응답 파싱 오류: {ex.Message}");
                    Debug.LogError($"❌ 받은 응답: {response}");
                    onError?.Invoke($"서버 응답 파싱 오류: {ex.Message}");
                }
            },
            (error) =>
            {
                Debug.LogError($"❌ 서버 로비 참가 실패: {error}");
                onError?.Invoke($"서버 로비 참가 실패: {error}");
            }));
    }

    // Steam 로비 떠나기
    public void LeaveLobby(string lobbyId, Action onSuccess, Action<string> onError = null)
    {
        try
        {
            // A Steam ID failure here skips both the Steam leave and the server call, and it is
            // the only way this method reaches onError.
            string steamId = GetSteamID();

            Debug.Log($"🔄 로비 떠나기 요청 - 로비 ID: {lobbyId}, Steam ID: {steamId}");
            
            // Steam 로비에서 실제로 떠나기
            if (SteamManager.Initialized && ulong.TryParse(lobbyId, out ulong steamLobbyIdLong))
            {
                // Reached only when lobbyId parses as a number. An unparsable ID skips the Steam
                // leave, but the server is still informed below.
                CSteamID steamLobbyId = new CSteamID(steamLobbyIdLong);
                SteamMatchmaking.LeaveLobby(steamLobbyId);
                Debug.Log($"✅ Steam 로비 떠나기 완료: {steamLobbyId}");
            }

            // 우리 서버에도 알림
            StartCoroutine(HttpClient.Instance.Delete($"/lobby/{lobbyId}/leave/{steamId}",
                (response) =>
                {
                    try
                    {
                        Debug.Log($"✅ 서버 로비 떠나기 성공! 응답: {response}");
                        onSuccess?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"❌ 서버 로비 떠나기 응답 처리 오류: {ex.Message}");
                        // 서버 응답 처리에 실패해도 Steam 로비는 떠났으므로 성공으로 처리
                        onSuccess?.Invoke();
                    }
                },
                (error) =>
                {
                    Debug.LogError($"❌ 서버 로비 떠나기 실패: {error}");
                    // 서버 호출 실패해도 Steam 로비는 떠났으므로 성공으로 처리
                    onSuccess?.Invoke();
                }));
        }
        catch (InvalidOperationException ex)
        {
            onError?.Invoke("Steam 오류: " + ex.Message);
        }
    }

    // 로비 정보 조회
    public void GetLobby(string lobbyId, Action<LobbyInfo> onSuccess, Action<string> onError = null)
    {
        // Needs no Steam ID, so it works without Steam. onError is passed straight through, so
        // network failures arrive as HttpClient's raw message while parse failures get a prefix.
        // The reply is a bare LobbyInfo.
        StartCoroutine(HttpClient.Instance.Get($"/lobby/{lobbyId}",
            (response) =>
            {
                try
                {
                    Debug.Log($"📥 서버 응답 (GetLobby): {response}");
                    LobbyInfo lobby = JsonUtility.FromJson<LobbyInfo>(response);
                    Debug.Log($"✅ 로비 정보 조회 성공! 파싱된 데이터: {lobby.lobby_id}");
                    onSuccess?.Invoke(lobby);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"❌ JSON 파싱 오류: {ex.Message}");
                    Debug.LogError($"❌ 받은 응답: {response}");
                    onError?.Invoke($"응답 파싱 오류: {ex.Message}");
                }
            },
            onError));
    }

    // 로비 목록 조회
    public void ListLobbies(Action<LobbyListResponse> onSuccess = null, Action<string> onError = null)
    {
        // Requests every lobby, with no filter or paging parameters.
        string endpoint = $"/lobby";
        
        StartCoroutine(HttpClient.Instance.Get(endpoint,
            (response) =>
            {
                try
                {
                    // This reply uses the wrapper: success chooses between data and message, and a
                    // fixed text replaces a null message.
                    ApiResponse<LobbyListResponse> apiResponse = JsonUtility.FromJson<ApiResponse<LobbyListResponse>>(response);
                    if (apiResponse.success)
                    {
                        onSuccess?.Invoke(apiResponse.data);
                    }
                    else
                    {
                        onError?.Invoke(apiResponse.message ?? "로비 목록 조회에 실패했습니다.");
                    }
                }
                catch (Exception ex)
                {
                    onError?.Invoke($"응답 파싱 오류: {ex.Message}");
                }
            },
            onError));
    }

    // 플레이어 준비 상태 업데이트 (Steam ID 사용)
    public void UpdatePlayerReady(string lobbyId, bool isReady, Action<LobbyInfo> onSuccess, Action<string> onError = null)
    {
        try
        {
            string steamId = GetSteamID();
            // The body is whatever JsonUtility produces for the request object, and the updated
            // lobby is read from the wrapper's data.
            string json = JsonUtility.ToJson(new UpdatePlayerReadyRequest { is_ready = isReady });
            
            StartCoroutine(HttpClient.Instance.Put($"/lobby/{lobbyId}/players/{steamId}/ready", json,
                (response) =>
                {
                    try
                    {
                        ApiResponse<LobbyInfo> apiResponse = JsonUtility.FromJson<ApiResponse<LobbyInfo>>(response);
                        if (apiResponse.success)
                        {
                            onSuccess?.Invoke(apiResponse.data);
                        }
                        else
                        {
                            onError?.Invoke(apiResponse.message ?? "준비 상태 업데이트에 실패했습니다.");
                        }
                    }
                    catch (Exception ex)
                    {
                        onError?.Invoke($"응답 파싱 오류: {ex.Message}");
                    }
                },
                onError));
        }
        catch (InvalidOperationException ex)
        {
            onError?.Invoke("Steam 오류: " + ex.Message);
        }
    }

    // 캐릭터 선택 정보 업데이트
    public void UpdateCharacterSelection(string lobbyId, int characterType, Action<LobbyInfo> onSuccess, Action<string> onError = null)
    {
        try
        {
            string steamId = GetSteamID();
            // Sent to the character endpoint in the same way as the ready update.
            string json = JsonUtility.ToJson(new UpdateCharacterRequest { character_type = characterType });
            
            StartCoroutine(HttpClient.Instance.Put($"/lobby/{lobbyId}/players/{steamId}/character", json,
                (response) =>
                {
                    try
                    {
                        // Unlike the ready update, this reply is parsed as a bare LobbyInfo, not
                        // an ApiResponse wrapper, so changes on either side must keep the two
                        // shapes matched.
                        LobbyInfo lobby = JsonUtility.FromJson<LobbyInfo>(response);
                        onSuccess?.Invoke(lobby);
                    }
                    catch (Exception ex)
                    {
                        onError?.Invoke($"응답 파싱 오류: {ex.Message}");
                    }
                },
                onError));
        }
        catch (InvalidOperationException ex)
        {
            onError?.Invoke("Steam 오류: " + ex.Message);
        }
    }

    // 게임 데이터 전송
    public void SendGameData(string lobbyId, object gameData, Action onSuccess, Action<string> onError = null)
    {
        try
        {
            string steamId = GetSteamID();
            // The broad catch below means an exception from serializing gameData also reaches
            // onError, not only the Steam failure.
            string json = JsonUtility.ToJson(gameData);
            
            StartCoroutine(HttpClient.Instance.Post($"/lobby/{lobbyId}/game-data/{steamId}", json,
                (response) =>
                {
                    try
                    {
                        ApiResponse<string> apiResponse = JsonUtility.FromJson<ApiResponse<string>>(response);
                        if (apiResponse.success)
                        {
                            onSuccess?.Invoke();
                        }
                        else
                        {
                            onError?.Invoke(apiResponse.message ?? "게임 데이터 전송에 실패했습니다.");
                        }
                    }
                    catch (Exception ex)
                    {
                        onError?.Invoke($"게임 데이터 전송 응답 파싱 실패: {ex.Message}");
                    }
                },
                (error) =>
                {
                    // Transport errors get a prefix here, unlike most other methods, which hand
                    // onError to HttpClient unchanged.
                    onError?.Invoke($"게임 데이터 전송 실패: {error}");
                }));
        }
        catch (Exception ex)
        {
            onError?.Invoke($"게임 데이터 전송 중 오류: {ex.Message}");
        }
    }

    // 게임 시작
    public void StartGame(string lobbyId, Action<string> onSuccess, Action<string> onError = null)
    {
        try
        {
            string steamId = GetSteamID();
                
            // Sends an empty body because the server identifies the caller by the Steam ID in the
            // path. The wrapper's data string is passed to onSuccess unchanged.
            StartCoroutine(HttpClient.Instance.Post($"/lobby/{lobbyId}/start/{steamId}", "",
                (response) =>
                {
                    try
                    {
                        ApiResponse<string> apiResponse = JsonUtility.FromJson<ApiResponse<string>>(response);
                        if (apiResponse.success)
                        {
                            onSuccess?.Invoke(apiResponse.data);
                        }
                        else
                        {
                            onError?.Invoke(apiResponse.message ?? "게임 시작에 실패했습니다.");
                        }
                    }
                    catch (Exception ex)
                    {
                        onError?.Invoke($"응답 파싱 오류: {ex.Message}");
                    }
                },
                onError));
        }
        catch (InvalidOperationException ex)
        {
            onError?.Invoke("Steam 오류: " + ex.Message);
        }
    }

    // Steam ID로 로비 찾기
    public void GetPlayerLobby(Action<LobbyInfo> onSuccess, Action<string> onError = null)
    {
        try
        {
            string steamId = GetSteamID();
            
            // Looks up the lobby by the local Steam ID, so no lobby ID is needed, and the reply
            // uses the ApiResponse wrapper.
            StartCoroutine(HttpClient.Instance.Get($"/players/{steamId}/lobby",
                (response) =>
                {
                    try
                    {
                        ApiResponse<LobbyInfo> apiResponse = JsonUtility.FromJson<ApiResponse<LobbyInfo>>(response);
                        if (apiResponse.success)
                        {
                            onSuccess?.Invoke(apiResponse.data);
                        }
                        else
                        {
                            onError?.Invoke(apiResponse.message ?? "플레이어 로비 조회에 실패했습니다.");
                        }
                    }
                    catch (Exception ex)
                    {
                        onError?.Invoke($"응답 파싱 오류: {ex.Message}");
                    }
                },
                onError));
        }
        catch (InvalidOperationException ex)
        {
            onError?.Invoke("Steam 오류: " + ex.Message);
        }
    }
}
