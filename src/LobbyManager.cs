using UnityEngine;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using System.IO;
public class LobbyManager : MonoBehaviour
{
    // 🎯 캐릭터 타입 상수 (서버와 일치하도록 변경)
    private const int NONE_CHARACTER = -1;    // 미선택
    private const int HELIAN_CHARACTER = 0;   // 헬리안
    private const int OENOTHERA_CHARACTER = 1; // 오에노테라
    
    // 🎯 로비 멤버 수 상수
    private const int MAX_LOBBY_MEMBERS = 2;  // 최대 로비 멤버 수
    
    // 🎯 로비/게임 상수
    private const string LOBBY_NAME = "ArcanumNights Lobby";
    private const string GAME_NAME = "ArcanumNights";
    
    private LobbyInfo _currentLobby;
    private int _hostCharacter = NONE_CHARACTER;
    private int _guestCharacter = NONE_CHARACTER;
    private bool _isHost = false;
    private bool _isPolling = false;
    private Coroutine _pollingCoroutine;
    private bool _isGameMode = false;
    
    // Steam 로비 관련 콜백
    private Callback<LobbyEnter_t> _lobbyEnterCallback;
    private Callback<LobbyDataUpdate_t> _lobbyDataUpdateCallback;
    private Callback<LobbyChatUpdate_t> _lobbyChatUpdateCallback;
    private WebSocketClient _lobbySocket;
    
    // 로비 컨트롤러 UI 버튼들
    [SerializeField] private GameObject _inviteButton;
    [SerializeField] private GameObject _startButton;
    
    /// <summary>
    /// 외부에서 현재 로비 ID를 읽을 수 있도록 노출
    /// </summary>
    public string CurrentLobbyID 
    {
        get => _currentLobby?.lobby_id;
    }
    
    /// <summary>
    /// 호스트 여부를 외부에서 읽기 전용으로 노출
    /// </summary>
    public bool IsHost { get => _isHost; }
    
    /// <summary>
    /// 호스트 캐릭터 타입을 외부에서 읽을 수 있도록 노출
    /// </summary>
    public int HostCharacter { get => _hostCharacter; }
    
    /// <summary>
    /// 게스트 캐릭터 타입을 외부에서 읽을 수 있도록 노출
    /// </summary>
    public int GuestCharacter { get => _guestCharacter; }
    
    /// <summary>
    /// 현재 로비 정보를 외부에서 읽을 수 있도록 노출
    /// </summary>
    public LobbyInfo CurrentLobby { get => _currentLobby; }
    
    void Start()
    {
        _lobbyEnterCallback = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
        _lobbyDataUpdateCallback = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
        _lobbyChatUpdateCallback = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
        CheckCurrentLobby();
        StartCoroutine(LoadAchievementList());
    }
    
    /// <summary>
    /// Steam 로비 입장 시 호출
    /// </summary>
    private void OnLobbyEnter(LobbyEnter_t callback)
    {
        Debug.Log($"🚪 Steam 로비 입장! 로비 ID: {callback.m_ulSteamIDLobby}, 응답: {callback.m_EChatRoomEnterResponse}");
        
        // 성공적으로 입장했는지 확인
        if (callback.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            // 로비 데이터 새로고침
            RefreshLobbyData();
        }
        else
        {
            Debug.LogWarning($"⚠️ Steam 로비 입장 실패 - 응답 코드: {callback.m_EChatRoomEnterResponse}");
        }
    }
    
    /// <summary>
    /// Steam 로비 데이터 업데이트 시 호출
    /// </summary>
    private void OnLobbyDataUpdate(LobbyDataUpdate_t callback)
    {
        Debug.Log($"📊 Steam 로비 데이터 업데이트! 로비 ID: {callback.m_ulSteamIDLobby}, 멤버 ID: {callback.m_ulSteamIDMember}, 성공: {callback.m_bSuccess}");
        
        if (callback.m_bSuccess != 0)
        {
            // 로비 데이터 새로고침
            RefreshLobbyData();
        }
    }
    
    /// <summary>
    /// Steam 로비 멤버 상태 변경 시 호출
    /// </summary>
    private void OnLobbyChatUpdate(LobbyChatUpdate_t callback)
    {
        string changeType = callback.m_rgfChatMemberStateChange switch
        {
            (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered => "입장",
            (uint)EChatMemberStateChange.k_EChatMemberStateChangeLeft => "퇴장",
            (uint)EChatMemberStateChange.k_EChatMemberStateChangeDisconnected => "연결 해제",
            (uint)EChatMemberStateChange.k_EChatMemberStateChangeKicked => "강퇴",
            (uint)EChatMemberStateChange.k_EChatMemberStateChangeBanned => "차단",
            _ => "알 수 없음"
        };
        
        Debug.Log($"👥 Steam 로비 멤버 상태 변경! 로비 ID: {callback.m_ulSteamIDLobby}, 멤버 ID: {callback.m_ulSteamIDUserChanged}, 상태: {changeType}");
        
        // 우리가 있는 로비인지 확인
        if (_currentLobby != null && callback.m_ulSteamIDLobby.ToString() == _currentLobby.lobby_id)
        {
            // 약간의 지연 후 로비 데이터 새로고침 (Steam 로비 상태가 안정화될 시간을 줌)
            StartCoroutine(DelayedRefreshLobbyData());
        }
    }
    
    /// <summary>
    /// 약간의 지연 후 로비 데이터 새로고침
    /// </summary>
    private IEnumerator DelayedRefreshLobbyData()
    {
        yield return new WaitForSeconds(1f); // 1초 지연
        RefreshLobbyData();
    }
    
    /// <summary>
    /// 도전과제 목록을 로드하고 출력
    /// </summary>
    private IEnumerator LoadAchievementList()
    {
        yield return new WaitForSeconds(0.1f); // 최소 대기
        
        // Steam 초기화 완료를 여러 번 체크
        float waitTime = 0f;
        float maxWaitTime = 10f;
        
        // Polls every 0.5 s for up to 10 s, which is about 20 checks after the initial 0.1 s wait.
        while (waitTime < maxWaitTime)
        {
            if (SteamAchievementManager.Instance.IsReady)
            {
                var achievements = SteamAchievementHelper.GetAllAchievements();
                var (unlocked, total) = SteamAchievementHelper.GetProgress();
                
                // If total is 0, the percentage becomes NaN in the log. It does not throw.
                Debug.Log($"📊 [Achievement] 도전과제 진행도: {unlocked}/{total} ({(float)unlocked / total * 100f:F1}%)");
                Debug.Log("========== 도전과제 목록 ==========");
                
                foreach (var achievement in achievements)
                {
                    var status = achievement.isUnlocked ? "✅" : "❌";
                    Debug.Log($"{status} {achievement.displayName} - {achievement.description}");
                }
                
                Debug.Log("====================================");
                yield break;
            }
            
            yield return new WaitForSeconds(0.5f);
            waitTime += 0.5f;
        }
        
        Debug.LogWarning("⚠️ [Achievement] 목록 로드 타임아웃");
    }
    
    /// <summary>
    /// 현재 참여 중인 로비가 있는지 확인합니다.
    /// </summary>
    private void CheckCurrentLobby()
    {
        LobbyApiService.Instance.GetPlayerLobby(
            (lobbyInfo) =>
            {
                if (lobbyInfo != null)
                {
                    _currentLobby = lobbyInfo;
                    // Host status comes from comparing the lobby creator's Steam ID to this user.
                    // Without Steam, the empty string is the comparison value.
                    _isHost = lobbyInfo.creator_steam_id == (SteamManager.Initialized ? SteamUser.GetSteamID().ToString() : "");
                    Debug.Log($"✅ 기존 로비 발견: {lobbyInfo.lobby_id}");
                    ConnectLobbyWebSocket(lobbyInfo.lobby_id);
                    StartPolling();
                    UpdateLobbyMembersInfo();
                }
            },
            (error) =>
            {
                Debug.Log($"ℹ️ 참가 중인 로비 없음: {error}");
            }
        );
    }
    
    /// <summary>
    /// 로비 WebSocket 연결
    /// </summary>
    private void ConnectLobbyWebSocket(string lobbyId)
    {
        DisconnectLobbyWebSocket();
        string steamId = SteamManager.Initialized ? SteamUser.GetSteamID().ToString() : "unknown";
        _lobbySocket = gameObject.AddComponent<WebSocketClient>();
        _lobbySocket.OnMessageReceived += OnLobbySocketMessage;
        StartCoroutine(_lobbySocket.Connect($"{EnvLoader.GetServerUrl().Replace("http", "ws")}/lobby/{lobbyId}/ws/{steamId}"));
    }
    
    /// <summary>
    /// 로비 WebSocket 메시지 처리: 상대방 데이터 동기화, 게임 시작/종료/중단
    /// </summary>
    private void OnLobbySocketMessage(string message)
    {
        GameDataSyncMessage socketMessage = JsonUtility.FromJson<GameDataSyncMessage>(message);
        switch (socketMessage.type)
        {
            case "game_data_sync":
                string mySteamId = SteamManager.Initialized ? SteamUser.GetSteamID().ToString() : "unknown";
                if (socketMessage.steam_id == mySteamId) return;
                OnGameDataSyncReceived(JsonUtility.FromJson<PlayerData>(socketMessage.game_data));
                // 호스트가 먼저 보내고, 게스트는 받은 뒤 자신의 데이터로 응답
                if (!_isHost) SendHostGameData();
                break;
            case "game_started":
                HandleGameStarted(message);
                break;
            case "game_ended":
                HandleGameEnded(message);
                break;
            case "game_interrupted":
                HandleGameInterrupted(socketMessage.game_data);
                break;
        }
    }
    
    /// <summary>
    /// 로비 WebSocket 연결 해제
    /// </summary>
    private void DisconnectLobbyWebSocket()
    {
        if (_lobbySocket == null) return;
        _lobbySocket.OnMessageReceived -= OnLobbySocketMessage;
        Destroy(_lobbySocket);
        _lobbySocket = null;
    }
    
    /// <summary>
    /// 로비 데이터 새로고침
    /// </summary>
    private void RefreshLobbyData()
    {
        if (_currentLobby != null)
        {
            LobbyApiService.Instance.GetLobby(_currentLobby.lobby_id,
                (lobbyInfo) =>
                {
                    if (lobbyInfo != null)
                    {
                        _currentLobby = lobbyInfo;
                        
                        RefreshLobbyUI();
                    }
                    else
                    {
                        // 로비 정보가 null인 경우 (로비가 삭제됨)
                        Debug.LogWarning("⚠️ 로비 정보가 null입니다. 로비가 삭제되었을 수 있습니다.");
                        // A null reply with no error also means the lobby no longer exists.
                        ClearLobbyState();
                    }
                },
                (error) =>
                {
                    Debug.LogWarning($"로비 데이터 새로고침 실패: {error}");
                    
                    // 404 에러 (로비가 존재하지 않음)인 경우 상태 초기화
                    if (error.Contains("404") || error.Contains("400"))
                    {
                        Debug.Log("🔄 로비가 존재하지 않으므로 상태를 정리합니다");
                        ClearLobbyState();
                    }
                }
            );
        }
    }
    
    /// <summary>
    /// 새로 받은 로비 정보로 멤버, 캐릭터, 버튼 표시 갱신
    /// </summary>
    private void RefreshLobbyUI()
    {
        UpdateLobbyMembersInfo();
        UpdateCharacterInfo();
        
        // ChangeCharactor에게 로비 데이터 변경 알림
        ChangeCharactor changeCharactor = FindObjectOfType<ChangeCharactor>();
        if (changeCharactor != null)
        {
            changeCharactor.OnLobbyDataUpdated();
        }
    }
    
    /// <summary>
    /// 앱 종료 시 로비에서 나가기
    /// </summary>
    private void OnDestroy()
    {
        StopPolling();
        DisconnectLobbyWebSocket();
        
        // 로비에 있는 경우 나가기 (SDK API 없이 서버로 직접 나가기)
        if (_currentLobby != null)
        {
            Debug.Log("🔄 앱 종료로 인한 자동 로비 퇴장");
            
            // Steam 로비에서 나가기
            if (SteamManager.Initialized && ulong.TryParse(_currentLobby.lobby_id, out ulong steamLobbyId))
            {
                CSteamID lobbyId = new CSteamID(steamLobbyId);
                SteamMatchmaking.LeaveLobby(lobbyId);
                Debug.Log($"🚪 앱 종료로 Steam 로비에서 나감: {lobbyId}");
            }
            
            // The request is issued during destroy, and its callbacks may never run if the app is
            // closing.
            LobbyApiService.Instance.LeaveLobby(_currentLobby.lobby_id,
                () => Debug.Log("✅ 앱 종료 시 서버 로비 퇴장 완료"),
                (error) => Debug.LogWarning($"⚠️ 앱 종료 시 서버 로비 퇴장 실패: {error}")
            );
        }
    }
    
    /// <summary>
    /// 앱 포커스 변경 시 로비 상태 확인 (비활성화)
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
    }
    
    /// <summary>
    /// 앱이 포커스를 받을 때 로비 상태 확인 (비활성화)
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
    }
    
    /// <summary>
    /// 로비 나가기
    /// </summary>
    public void LeaveOrDestroyLobby()
    {
        if (_currentLobby == null)
        {
            Debug.LogError("❌ 유효하지 않은 로비 ID");
            return;
        }
        
        Debug.Log($"로비 퇴장 요청 - 로비 ID: {_currentLobby.lobby_id}");
        
        // 먼저 Steam 로비에서 나가기
        if (SteamManager.Initialized && ulong.TryParse(_currentLobby.lobby_id, out ulong steamLobbyId))
        {
            CSteamID lobbyId = new CSteamID(steamLobbyId);
            SteamMatchmaking.LeaveLobby(lobbyId);
            Debug.Log($"🚪 Steam 로비에서 나감: {lobbyId}");
        }
        
        // 서버 로비에서 나가기
        LobbyApiService.Instance.LeaveLobby(_currentLobby.lobby_id, 
            () => 
            {
                Debug.Log("✅ 서버 로비 퇴장 완료");
                // Local state is cleared on both success and failure, so the client never stays
                // attached to a lobby it has asked to leave.
                ClearLobbyState();
            },
            (error) => 
            {
                Debug.LogError($"❌ 서버 로비 퇴장 실패: {error}");
                // 서버 API 실패해도 로컬 상태는 정리
                Debug.Log("🔄 서버 로비 퇴장 실패했지만 로컬 상태는 정리합니다");
                ClearLobbyState();
            }
        );
    }
    
    /// <summary>
    /// 로비 상태 초기화
    /// </summary>
    private void ClearLobbyState()
    {
        _currentLobby = null;
        _isHost = false;
        _hostCharacter = NONE_CHARACTER;
        _guestCharacter = NONE_CHARACTER;
        
        // 멀티플레이 모드 종료
        if (DataManager.Instance != null)
        {
            // Clearing isMulti drops the merged progress state, so a later lobby has to sync again
            // before it can start.
            DataManager.Instance.isMulti = false;
        }
        
        // 폴링 중지
        StopPolling();
        
        // WebSocket 연결 해제
        DisconnectLobbyWebSocket();
        
        UpdateLobbyMembersInfo();
        UpdateCharacterInfo();
        Debug.Log("🔄 로비 상태 초기화 완료");
    }
    
    /// <summary>
    /// 로비 생성 - 서버 API 직접 호출 사용
    /// </summary>
    public void CreateLobby()
    {
        // Steam 초대 없이 로비 생성만 (서버 API 직접 호출)
        LobbyApiService.Instance.CreateLobby(LOBBY_NAME, MAX_LOBBY_MEMBERS,
            (lobbyInfo) =>
            {
                _currentLobby = lobbyInfo;
                _isHost = true;
               
                Debug.Log($"✅ 로비 생성 완료! 로비 ID: {lobbyInfo.lobby_id}");
                 
                // WebSocket 연결
                ConnectLobbyWebSocket(lobbyInfo.lobby_id);
                // 폴링 시작
                StartPolling();
                
                UpdateLobbyMembersInfo();
            },
            (error) =>
            {
                Debug.LogError($"❌ 로비 생성 실패: {error}");
            }
        );
    }
    
    /// <summary>
    /// 상태 폴링 시작
    /// </summary>
    private void StartPolling()
    {
        // _isPolling guards against a second coroutine when several paths (create, join, existing
        // lobby, leaving game mode) each call StartPolling.
        if (!_isPolling && _currentLobby != null)
        {
            _isPolling = true;
            _pollingCoroutine = StartCoroutine(PollLobbyState());
        }
    }
    
    /// <summary>
    /// 상태 폴링 중지
    /// </summary>
    private void StopPolling()
    {
        // The flag is cleared even when no coroutine handle exists, so a loop that is still
        // running exits on its next check.
        _isPolling = false;
        if (_pollingCoroutine != null)
        {
            StopCoroutine(_pollingCoroutine);
            _pollingCoroutine = null;
        }
    }
    
    /// <summary>
    /// 상태 폴링 코루틴 (3초마다 로비 상태 확인)
    /// </summary>
    private IEnumerator PollLobbyState()
    {
        // Both conditions are checked each pass. StopPolling or ClearLobbyState ends the loop at
        // the next wake-up even if the coroutine has not been stopped.
        while (_isPolling && _currentLobby != null)
        {
            // The wait comes before the request, so the first poll happens 3 seconds after start.
            // Each pass issues a request without waiting for the previous reply, so slow replies
            // can overlap and arrive out of order.
            yield return new WaitForSeconds(3f);
            
            LobbyApiService.Instance.GetLobby(_currentLobby.lobby_id,
                (lobbyInfo) =>
                {
                    // A reply that arrives after the lobby was left is dropped.
                    if (lobbyInfo != null && _currentLobby != null)
                    {
                        // 전원 입장 여부 확인
                        bool isMemberChanged = _currentLobby.current_players != lobbyInfo.current_players;
                        _currentLobby = lobbyInfo;
                        RefreshLobbyUI();
                        
                        if (isMemberChanged)
                        {
                            Debug.Log($"🔄 로비 멤버 수 변경: {lobbyInfo.current_players}/{lobbyInfo.max_players}");
                            // A member left, so the merged progress no longer holds: the next full poll
                            // syncs again, and a guest who joins again gets the host's data.
                            if (lobbyInfo.current_players < lobbyInfo.max_players)
                            {
                                DataManager.Instance.isMulti = false;
                            }
                        }
                        
                        // 전원 입장 완료 시 게임 데이터 동기화
                        if (lobbyInfo.current_players == lobbyInfo.max_players && !DataManager.Instance.isMulti)
                        {
                            StartGameDataSync();
                        }
                    }
                },
                (error) =>
                {
                    Debug.LogWarning($"⚠️ 로비 상태 폴링 실패: {error}");
                }
            );
        }
    }
    
    /// <summary>
    /// Steam 초대 오버레이 표시 (더 이상 사용 안 함)
    /// </summary>
    public void ShowInviteOverlay()
    {
        Debug.Log("ℹ️ Steam 초대 오버레이는 비활성화되어 있습니다.");
    }
    
    /// <summary>
    /// 로비에 참가합니다. Steam 로비 참가 후 서버 로비에 참가하며, 상태는 Polling으로 자동 갱신
    /// </summary>
    /// <param name="lobbyID">로비 ID</param>
    public void JoinLobby(string lobbyID) 
    {
        // 🔥 로비 참가 전 현재 로비 상태 확인 및 정리
        if (!SteamManager.Initialized)
        {
            Debug.LogError("❌ Steamworks 초기화 실패 - Steam 클라이언트를 실행해주세요!");
            return;
        }
        
        // 현재 로비에 있다면 먼저 나가기
        if (_currentLobby != null)
        {
            if (_currentLobby.lobby_id == lobbyID)
            {
                Debug.Log($"ℹ️ 이미 같은 로비에 있습니다: {lobbyID}");
                return;
            }
            else
            {
                Debug.Log("🔄 다른 로비에 입장하기 전 현재 로비 정리 중...");
                // Leaving is asynchronous: the server request is still pending when joining
                // continues, and its callback later runs ClearLobbyState. That can reset the state
                // of the newly joined lobby if it finishes after the join reply.
                LeaveOrDestroyLobby();
                Debug.Log("🔄 현재 로비 정리 완료");
            }
        }
        
        // Set before any join reply, so that for the whole join a guest is never shown the host's
        // start button.
        _isHost = false;
        
        Debug.Log($"📥 로비 참가 시도 중... 로비 ID: {lobbyID}");
         
        // Steam ID 파싱
        if (ulong.TryParse(lobbyID, out ulong steamLobbyId))
        {
            // Steam 로비 참가 시도
            CSteamID lobbyId = new CSteamID(steamLobbyId);
            SteamAPICall_t steamJoinCall = SteamMatchmaking.JoinLobby(lobbyId);
            
            // Steam 로비 참가 결과 콜백
            CallResult<LobbyEnter_t>.Create((result, ioFailure) =>
            {
                if (!ioFailure && result.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
                {
                    Debug.Log($"✅ Steam 로비 참가 성공! 로비 ID: {result.m_ulSteamIDLobby}");
                    JoinServerLobby(lobbyID);
                }
                else
                {
                    Debug.LogError($"❌ Steam 로비 참가 실패: {result.m_EChatRoomEnterResponse}");
                }
            }).Set(steamJoinCall);
        }
        else
        {
            Debug.LogError($"❌ 유효하지 않은 로비 ID: {lobbyID}");
        }
    }
    
    /// <summary>
    /// 서버 로비 참가 함수 (Steam 로비 참가 후 호출)
    /// </summary>
    /// <param name="lobbyID">로비 ID</param>
    private void JoinServerLobby(string lobbyID)
    {
        // 로비 참가 - 서버 API V1 호출
        LobbyApiService.Instance.JoinLobby(lobbyID,
            (lobbyInfo) =>
            {
                _currentLobby = lobbyInfo;
                _isHost = false;
                
                Debug.Log($"✅ 서버 로비 참가 성공! 로비 ID: {lobbyInfo.lobby_id}");
                
                // WebSocket 연결
                ConnectLobbyWebSocket(lobbyInfo.lobby_id);
                // 폴링 시작
                StartPolling();
                
                UpdateLobbyMembersInfo();
            },
            (error) =>
            {
                Debug.LogError($"❌ 서버 로비 참가 실패: {error}");
                
                // 서버 로비 참가 실패 시 Steam 로비에서도 나가기
                if (ulong.TryParse(lobbyID, out ulong steamLobbyId))
                {
                    CSteamID lobbyId = new CSteamID(steamLobbyId);
                    SteamMatchmaking.LeaveLobby(lobbyId);
                    Debug.Log($"🚪 서버 로비 참가 실패로 Steam 로비에서 나감: {lobbyId}");
                }
            },
            skipSteamJoin: true
        );
    }
    
    /// <summary>
    /// 로비 멤버 정보 업데이트
    /// </summary>
    private void UpdateLobbyMembersInfo()
    {
        if (_currentLobby == null)
        {
            return;
        }
        
        int memberCount = _currentLobby.current_players;
        UpdateUIButtons(memberCount);
    }
    
    /// <summary>
    /// UI 버튼 상태 업데이트
    /// </summary>
    private void UpdateUIButtons(int memberCount)
    {
        Debug.Log($"🔧 UI 버튼 상태 업데이트 - 멤버 수: {memberCount}, 호스트 여부: {_isHost}, 로비 존재: {_currentLobby != null}");
        
        // 로비가 존재하는 경우 초대 버튼 숨김
        if (_currentLobby != null)
        {
            // 초대 버튼은 항상 숨김 (Steam 초대 비활성화)
            if (_inviteButton != null)
            {
                _inviteButton.SetActive(false);
            }
            
            // 게임 시작 버튼은 호스트이고 게임 시작이 가능할 때만 표시
            if (_startButton != null)
            {
                bool canStart = CanStartGame();
                // Guests never see the start button, even when every start condition is met.
                bool shouldShow = _isHost && canStart;
                _startButton.SetActive(shouldShow);
                
                if (_isHost)
                {
                    Debug.Log($"🎮 게임 시작 버튼 상태 - 표시: {shouldShow}, 시작 가능: {canStart}");
                }
            }
        }
        else
        {
            // 로비가 없는 경우 모든 버튼 숨김
            if (_inviteButton != null)
            {
                _inviteButton.SetActive(false);
            }
            if (_startButton != null)
            {
                _startButton.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// 게임 시작 가능 여부 확인 (전원 모두 선택 완료했는지)
    /// </summary>
    private bool CanStartGame()
    {
        if (_currentLobby == null || _currentLobby.players == null)
        {
            return false;
        }
        
        // 로비에 2명이 모두 있는지 확인
        if (_currentLobby.current_players != 2)
        {
            Debug.Log($"게임 시작 불가: 멤버 수 부족 ({_currentLobby.current_players}/2)");
            return false;
        }
        
        // 모든 플레이어가 캐릭터를 선택했는지 확인
        if (!AllPlayersHaveSelectedCharacters())
        {
            Debug.Log("게임 시작 불가: 모든 플레이어가 캐릭터를 선택하지 않음");
            return false;
        }
        
        // 게임 데이터 동기화 완료 확인
        if (!DataManager.Instance.isMulti)
        {
            Debug.Log("게임 시작 불가: 게임 데이터 동기화가 완료되지 않음");
            return false;
        }
        
        Debug.Log("✅ 게임 시작 가능!");
        return true;
    }
    
    /// <summary>
    /// 모든 플레이어가 캐릭터를 선택했는지 확인 (캐릭터 무관)
    /// </summary>
    private bool AllPlayersHaveSelectedCharacters()
    {
        if (_currentLobby == null || _currentLobby.players == null)
        {
            return false;
        }
        
        // 모든 플레이어가 캐릭터를 선택했는지 확인
        foreach (var player in _currentLobby.players)
        {
            // Any player still at NONE_CHARACTER (-1) blocks the start. Both characters may be the
            // same, since only "chosen" is checked.
            if (player.character_id == NONE_CHARACTER)
            {
                Debug.Log($"플레이어 {player.steam_id}가 아직 캐릭터를 선택하지 않음");
                return false;
            }
        }
        
        Debug.Log("✅ 모든 플레이어가 캐릭터를 선택함");
        return true;
    }

    /// <summary>
    /// 모든 플레이어가 준비되었는지 확인 (캐릭터 선택 완료) - 호환성 유지
    /// </summary>
    private bool AllPlayersReady()
    {
        if (_currentLobby == null || _currentLobby.players == null)
        {
            return false;
        }
        
        return AllPlayersHaveSelectedCharacters();
    }
    
    /// <summary>
    /// 캐릭터 선택 업데이트 (서버 API 직접 호출)
    /// </summary>
    public void UpdateCharacterSelection(int characterType)
    {
        if (_currentLobby == null)
        {
            Debug.LogError("❌ 유효하지 않은 로비 ID");
            return;
        }

        Debug.Log($"캐릭터 선택 업데이트 - 호스트여부: {_isHost}, 캐릭터: {characterType}");

        // 서버 API V1 호출
        LobbyApiService.Instance.UpdateCharacterSelection(_currentLobby.lobby_id, characterType,
            (lobbyInfo) =>
            {
                _currentLobby = lobbyInfo;
                
                Debug.Log($"✅ 캐릭터 선택 업데이트 성공 - 캐릭터: {characterType}");
                
                // 캐릭터 정보 업데이트
                UpdateCharacterInfo();
                
                // UI 상태도 즉시 업데이트
                UpdateLobbyMembersInfo();
                
                // ChangeCharactor에게 로비 데이터 변경 알림
                ChangeCharactor changeCharactor = FindObjectOfType<ChangeCharactor>();
                if (changeCharactor != null)
                {
                    changeCharactor.OnLobbyDataUpdated();
                }
            },
            (error) =>
            {
                Debug.LogError($"❌ 캐릭터 선택 업데이트 실패: {error}");
            }
        );
    }
    
    /// <summary>
    /// 캐릭터 정보를 업데이트합니다.
    /// </summary>
    private void UpdateCharacterInfo()
    {
        if (_currentLobby == null || _currentLobby.players == null)
        {
            return;
        }
        
        Debug.Log($"📝 캐릭터 정보 업데이트 - 로비 ID: {_currentLobby.lobby_id}");

        // Reset before the scan so that a player who has left does not keep their old character.
        // With several non-host players, the last one in the list wins.
        _hostCharacter = NONE_CHARACTER;
        _guestCharacter = NONE_CHARACTER;
        
        // 새로운 응답 구조에 맞게 플레이어 정보 업데이트
        foreach (var player in _currentLobby.players)
        {
            if (player.is_host)
            {
                _hostCharacter = player.character_id;
            }
            else
            {
                _guestCharacter = player.character_id;
            }
        }
        
        Debug.Log($"캐릭터 선택 상태 - 호스트: {_hostCharacter}, 게스트: {_guestCharacter}");
    }
    
    /// <summary>
    /// 게임 데이터 동기화 시작
    /// </summary>
    private void StartGameDataSync()
    {
        if (_currentLobby == null || _currentLobby.current_players != _currentLobby.max_players)
        {
            Debug.LogWarning("⚠️ 로비가 가득 차지 않아 게임 데이터 동기화를 시작할 수 없습니다.");
            return;
        }

        Debug.Log("🎮 게임 데이터 동기화 시작...");

        // 호스트는 먼저 자신의 데이터를 전송
        if (_isHost)
        {
            SendHostGameData();
        }
    }
    
    /// <summary>
    /// 호스트 게임 데이터 전송
    /// </summary>
    private void SendHostGameData()
    {
        if (DataManager.Instance == null)
        {
            Debug.LogError("❌ DataManager가 없습니다.");
            return;
        }
        
        // DataManager에서 현재 플레이어 데이터 직접 가져오기
        var playerData = DataManager.Instance.nowPlayer;
        
        LobbyApiService.Instance.SendGameData(_currentLobby.lobby_id, playerData,
            () =>
            {
                Debug.Log("✅ 호스트 게임 데이터 전송 완료");
            },
            (error) =>
            {
                Debug.LogError($"❌ 호스트 게임 데이터 전송 실패: {error}");
            }
        );
    }
    
    /// <summary>
    /// 상대방 게임 데이터 수신 처리
    /// </summary>
    private void OnGameDataSyncReceived(PlayerData otherPlayerData)
    {
        if (DataManager.Instance == null)
        {
            Debug.LogError("❌ DataManager가 없습니다.");
            return;
        }
        
        Debug.Log("📥 상대방 게임 데이터 수신 완료");
        
        // DataManager에서 현재 플레이어 데이터 가져오기
        var myPlayerData = DataManager.Instance.nowPlayer;
        
        // 🎮 멀티플레이 진행 상황 병합 로직
        // A와 B 중 누구든 클리어한 기록이 있으면 병합하여 멀티 데이터에 설정
        
        // 1. 스테이지 클리어 상황 병합
        bool[] mergedStageClear = new bool[22];
        // The merge buffer holds 22 entries and the loop runs over this player's array length, so
        // a longer local array overruns it and a shorter other-player array throws on the index;
        // both arrays are expected to match that size.
        for (int i = 0; i < myPlayerData.isStageClear.Length; i++)
        {
            // A stage counts as cleared for the pair when either player has cleared it.
            mergedStageClear[i] = myPlayerData.isStageClear[i] || otherPlayerData.isStageClear[i];
        }
        
        // 2. 3스테이지 빛 진행 상황 병합
        bool[] mergedLight = new bool[10];
        // Light progress arrives as floats but is merged to bools: any value above zero on either
        // side counts as lit. The buffer holds 10 entries, and the loop is bounded only by this
        // player's array length, not the other player's.
        for (int i = 0; i < myPlayerData.thirdStageLight.Length; i++)
        {
            // 두 값 중 하나라도 > 0이면 클리어된 것으로 간주
            mergedLight[i] = myPlayerData.thirdStageLight[i] > 0f || otherPlayerData.thirdStageLight[i] > 0f;
        }
        
        // 3. 최대 스테이지 병합 (더 낮은 값으로 설정)
        int mergedMaxStage = Mathf.Min(myPlayerData.maxStage, otherPlayerData.maxStage);
        
        // 4. 멀티플레이 데이터에 병합된 상황 설정
        DataManager.Instance.CopyStageArray(mergedStageClear, mergedLight);
        DataManager.Instance.multiMaxStage = mergedMaxStage;
        // Setting isMulti last marks the merge as finished. CanStartGame and StartGame both refuse
        // to proceed until this flag is true.
        DataManager.Instance.isMulti = true;
        
        Debug.Log($"🎮 멀티플레이 게임 데이터 설정 완료 - 최대 스테이지: {DataManager.Instance.multiMaxStage}");
        
        // 로비 멤버 정보 업데이트
        UpdateLobbyMembersInfo();
    }

    /// <summary>
    /// 게임 시작 (서버 API 직접 호출 + 모든 씬 로드)
    /// </summary>
    public void StartGame()
    {
        if (_currentLobby == null)
        {
            Debug.LogError("❌ 유효하지 않은 로비 ID");
            return;
        }
        
        if (!_isHost)
        {
            Debug.LogError("❌ 호스트만 게임을 시작할 수 있습니다.");
            return;
        }
        
        if (!DataManager.Instance.isMulti)
        {
            Debug.LogError("❌ 게임 데이터 동기화가 완료되지 않았습니다.");
            return;
        }

        // 서버 API V1 호출
        LobbyApiService.Instance.StartGame(_currentLobby.lobby_id,
            (gameId) =>
            {
                Debug.Log($"✅ 게임 시작 성공! 게임 ID: {gameId}");
                // 성공 시 게임으로 전환 (WebSocket 메시지를 기다리지 않고 바로 전환)
                TransitionToGame(gameId);
            },
            (error) =>
            {
                Debug.LogError($"❌ 게임 시작 실패: {error}");
            }
        );
    }
    
    /// <summary>
    /// 게임 시작 메시지 처리 (WebSocket에서 호출)
    /// </summary>
    private void HandleGameStarted(string message)
    {
        try
        {
            string gameId = null;
            
            // "game_id" 직접 파싱 (중첩된 구조에서 data.game_id 형태)
            if (message.Contains("\"game_id\""))
            {
                // 11 is the length of the searched key including its colon and opening quote, so
                // the index lands on the first character of the value. When the key is missing,
                // IndexOf returns -1 and the sum is 10, which the check below rejects.
                int gameIdIndex = message.IndexOf("\"game_id\":\"") + 11;
                int endIndex = message.IndexOf("\"", gameIdIndex);
                // gameIdIndex > 10 means the exact "game_id":" pattern was found. endIndex >
                // gameIdIndex rejects an empty value or a value with no closing quote.
                if (gameIdIndex > 10 && endIndex > gameIdIndex)
                {
                    gameId = message.Substring(gameIdIndex, endIndex - gameIdIndex);
                }
            }

            if (!string.IsNullOrEmpty(gameId))
            {
                Debug.Log($"🎮 WebSocket으로 게임 시작 알림 수신 - Game ID: {gameId}");
                TransitionToGame(gameId);
            }
            else
            {
                Debug.LogError("❌ 게임 ID를 찾을 수 없습니다.");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"❌ 게임 시작 메시지 파싱 실패: {e.Message}");
        }
    }
    
    /// <summary>
    /// 게임으로 전환
    /// </summary>
    private void TransitionToGame(string gameId)
    {
        if (string.IsNullOrEmpty(gameId))
        {
            Debug.LogError("❌ 유효하지 않은 게임 ID");
            return;
        }

        Debug.Log($"🎮 게임으로 전환 시작 - Game ID: {gameId}");
        
        // 현재 로비 데이터 보존
        string currentPlayerId = SteamManager.Initialized ? SteamUser.GetSteamID().ToString() : "unknown";
        
        // 기존 GameStateManager가 없으면 생성
        var gameManager = FindObjectOfType<GameStateManager>();
        // An existing GameStateManager is reused, so there is only one per scene.
        if (gameManager == null)
        {
            var gameStateManagerGO = new GameObject("GameStateManager");
            gameManager = gameStateManagerGO.AddComponent<GameStateManager>();
            Debug.Log("✅ GameStateManager 생성됨");
        }
        
        // 게임 시작
        gameManager.StartGame(gameId, currentPlayerId);
        
        // WebSocket 게임 모드 활성화 (폴링 중지하여 로비 UI 숨김)
        SetLobbyWebSocketGameMode(true);
        
        // 씬 전환은 하지 않고 현재 씬에서 게임 진행
        StartCoroutine(LoadGameScene());
    }
    
    /// <summary>
    /// 게임 씬 로드
    /// </summary>
    private IEnumerator LoadGameScene()
    {
        // 씬 전환 없이 현재 씬에서 게임 진행
        Debug.Log("🎮 게임 씬 로드 완료 (현재 씬에서 진행)");
        
        yield return null;
        
        // UI 활성화 (만약 로비 UI가 숨겨져 있다면)
        EnableGameUI();
    }
    
    /// <summary>
    /// 게임 UI 활성화
    /// </summary>
    private void EnableGameUI()
    {
        // 로비 관련 UI 숨기기
        if (_inviteButton != null)
            _inviteButton.SetActive(false);
        if (_startButton != null)
            _startButton.SetActive(false);
            
        Debug.Log("🎮 게임 UI 활성화");
    }
    
    /// <summary>
    /// WebSocket 게임 모드 설정
    /// </summary>
    private void SetLobbyWebSocketGameMode(bool isGameMode)
    {
        _isGameMode = isGameMode;
        
        if (isGameMode)
        {
            // 게임 모드로 전환 시 폴링 중지 (게임 UI가 기본 로비 UI를 숨기도록)
            StopPolling();
        }
        else
        {
            // 게임 모드 해제 시 폴링 재시작
            if (_currentLobby != null)
            {
                // Polling restarts and refreshes right away, without waiting the first 3 seconds,
                // so the lobby view is current after a game.
                StartPolling();
                RefreshLobbyData();
            }
        }
    }
    
    /// <summary>
    /// 게임 종료 처리 (게임 종료 시 로비로 돌아가기)
    /// </summary>
    private void HandleGameEnded(string message)
    {
        try
        {
            Debug.Log($"🏁 게임 종료 처리: {message}");
            
            // 게임 상태 정리
            var gameManager = GameStateManager.Instance;
            if (gameManager != null)
            {
                gameManager.StopGame();
            }
            
            // WebSocket 게임 모드 해제
            SetLobbyWebSocketGameMode(false);
            
            // 로비 UI 복원
            RestoreLobbyUI();
            
            Debug.Log("✅ 로비로 복귀 완료");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"❌ 게임 종료 처리 실패: {e.Message}");
        }
    }
    
    /// <summary>
    /// 게임 중단 처리 (게임 중단 시 로비 상태 정리)
    /// </summary>
    private void HandleGameInterrupted(string reason)
    {
        Debug.LogWarning($"⚠️ 게임 중단: {reason}");
        
        // 게임 상태 정리
        var gameManager = GameStateManager.Instance;
        if (gameManager != null)
        {
            gameManager.StopGame();
        }
        
        // 로비 상태 정리 (다른 플레이어 없이 혼자 남은 상태)
        ClearLobbyState();
        
        // 사용자에게 알림
        Debug.Log($"💬 사용자 알림: {reason}");
    }
    
    /// <summary>
    /// 로비 UI 복원
    /// </summary>
    private void RestoreLobbyUI()
    {
        // 로비 멤버 정보 업데이트
        UpdateLobbyMembersInfo();
        
        Debug.Log("🏠 로비 UI 복원");
    }
}
