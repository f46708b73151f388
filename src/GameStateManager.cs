/*
 * Keeps the client's copy of one game's state and passes actions between the local player and the
 * socket layer. StartGame stores the game and player ids, asks the GameWebSocketManager on the
 * same object to connect, and starts a coroutine that every stateUpdateInterval seconds empties a
 * queue of actions and dispatches each by type. Local actions are queued at once and then sent to
 * the server. Remote actions arrive through socket events and are queued the same way, except
 * echoes of the local player's own. State snapshots replace the stored state, and the outward
 * events are raised one frame later through small coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 게임 상태를 관리하고 로컬과 서버 간 동기화를 담당하는 매니저
/// </summary>
public class GameStateManager : MonoBehaviour
{
    /// <summary>
    /// Seconds between passes of StateUpdateCoroutine. With the default 0.1, about ten passes run
    /// per second, and each pass handles every action queued since the last one.
    /// </summary>
    [Header("Game Settings")]
    [SerializeField] private float stateUpdateInterval = 0.1f;
    /// <summary>
    /// Gates only DebugLog; warnings and errors are logged whatever this is set to.
    /// </summary>
    [SerializeField] private bool enableDebugLogs = true;
    
    // 현재 게임 상태
    private GameStateData _currentGameState;
    /// <summary>
    /// Latest state per player, keyed by player_id. Each snapshot that lists an id overwrites its
    /// entry, and only StopGame removes entries, so a player missing from a later snapshot keeps
    /// the last entry it had.
    /// </summary>
    private Dictionary<string, PlayerGameState> _playerStates = new Dictionary<string, PlayerGameState>();
    
    // 컴포넌트 참조
    private GameWebSocketManager _webSocketManager;
    
    // 상태 동기화
    private readonly Queue<PlayerActionData> _pendingActions = new Queue<PlayerActionData>();
    /// <summary>
    /// Taken by StopGame, OnGameStateUpdated, ProcessPlayerActionLocally and StateUpdateCoroutine
    /// around the stored state and the action queue. C# locks are reentrant, so a thread that
    /// already holds it can take it again without blocking.
    /// </summary>
    private readonly object _stateLock = new object();
    
    // 게임별 클라이언트 ID (상대방 식별용)
    private string _localPlayerId;
    private string _gameId;
    
    // 상태
    private bool _isGameActive = false;
    /// <summary>
    /// Handle to the running StateUpdateCoroutine so StopGame can stop it; null while no game runs.
    /// </summary>
    private Coroutine _stateUpdateCoroutine;
    
    // 싱글톤 패턴
    public static GameStateManager Instance { get; private set; }
    
    // 게임 생명주기 이벤트
    public event Action<GameStateData> OnGameStateChanged;
    /// <summary>
    /// Raised one frame after an action, local or remote, is queued, whenever the update coroutine
    /// later dispatches it.
    /// </summary>
    public event Action<PlayerActionData> OnPlayerActionExecuted;
    /// <summary>
    /// Carries the new current_turn player id; raised only when that id differs from the previous
    /// snapshot's.
    /// </summary>
    public event Action<string> OnTurnChanged;
    public event Action OnGameStarted;
    public event Action OnGameEnded;
    public event Action<string> OnGameError;
    
    /// <summary>
    /// The first instance becomes the singleton and survives scene loads. Any later instance
    /// destroys its own object and returns before touching a socket manager, so only the singleton
    /// subscribes to socket events.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 컴포넌트 초기화
        _webSocketManager = GetComponent<GameWebSocketManager>();
        // Reuses a socket manager already on this object or adds one, so the later calls always
        // have a target.
        if (_webSocketManager == null)
        {
            _webSocketManager = gameObject.AddComponent<GameWebSocketManager>();
        }
        
        // 이벤트 연결
        _webSocketManager.OnGameConnected += OnGameConnected;
        _webSocketManager.OnGameDisconnected += OnGameDisconnected;
        _webSocketManager.OnGameStateUpdated += OnGameStateUpdated;
        _webSocketManager.OnPlayerActionReceived += OnPlayerActionReceived;
        _webSocketManager.OnGameError += OnWebSocketError;
    }
    
    /// <summary>
    /// Only the singleton cleans up. A destroyed duplicate never subscribed to anything and must
    /// not clear Instance.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            // Ends a running game, which disconnects the socket and raises OnGameEnded; it does
            // nothing if no game is running.
            StopGame();
            
            // 이벤트 해제
            if (_webSocketManager != null)
            {
                _webSocketManager.OnGameConnected -= OnGameConnected;
                _webSocketManager.OnGameDisconnected -= OnGameDisconnected;
                _webSocketManager.OnGameStateUpdated -= OnGameStateUpdated;
                _webSocketManager.OnPlayerActionReceived -= OnPlayerActionReceived;
                _webSocketManager.OnGameError -= OnWebSocketError;
            }
            
            Instance = null;
        }
    }
    
    /// <summary>
    /// 게임 시작
    /// </summary>
    public void StartGame(string gameId, string playerId)
    {
        // A second StartGame while a game is active is ignored with a warning; StopGame must run
        // first before switching games.
        if (_isGameActive)
        {
            Debug.LogWarning("⚠️ 이미 게임이 진행 중입니다.");
            return;
        }
        
        _gameId = gameId;
        _localPlayerId = playerId;
        _isGameActive = true;
        
        DebugLog($"🎮 게임 시작 - Game ID: {gameId}, Player ID: {playerId}");
        
        // WebSocket 연결
        _webSocketManager.ConnectToGame(gameId, playerId);
        
        // 상태 동기화 시작
        _stateUpdateCoroutine = StartCoroutine(StateUpdateCoroutine());
        
        // Raised right after the connect request, without waiting for OnGameConnected and without
        // the one-frame delay the other events use.
        OnGameStarted?.Invoke();
    }
    
    /// <summary>
    /// 게임 종료
    /// </summary>
    public void StopGame()
    {
        // This guard makes repeated calls harmless, which OnDestroy relies on.
        if (!_isGameActive)
            return;
        
        // Clearing the flag also ends StateUpdateCoroutine's loop at its next check.
        _isGameActive = false;
        
        // 코루틴 정리
        if (_stateUpdateCoroutine != null)
        {
            StopCoroutine(_stateUpdateCoroutine);
            _stateUpdateCoroutine = null;
        }
        
        // WebSocket 연결 해제
        _webSocketManager.DisconnectFromGame();
        
        // 상태 초기화
        lock (_stateLock)
        {
            // Queued actions that have not yet been dispatched are thrown away, not processed.
            _currentGameState = null;
            _playerStates.Clear();
            _pendingActions.Clear();
        }
        
        DebugLog("🏁 게임 종료");
        
        OnGameEnded?.Invoke();
    }
    
    /// <summary>
    /// 로컬 플레이어 액션 실행
    /// </summary>
    public void ExecutePlayerAction(string actionType, Dictionary<string, object> actionData)
    {
        // Actions are refused, not buffered, while no game is active or the socket is down.
        if (!_isGameActive || !_webSocketManager.IsConnected)
        {
            Debug.LogWarning("⚠️ 게임에 연결되지 않아 액션을 실행할 수 없습니다.");
            return;
        }
        
        // 액션 데이터 생성
        var action = new PlayerActionData
        {
            action_type = actionType,
            player_id = _localPlayerId,
            action_data = ActionDataToJson(actionData),
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
        
        // 로컬에서 즉시 실행 (클라이언트 예측)
        ProcessPlayerActionLocally(action);
        
        // 서버로 전송
        _webSocketManager.SendPlayerAction(action);
        
        DebugLog($"🎯 플레이어 액션 실행: {actionType}");
    }
    
    /// <summary>
    /// JsonUtility skips dictionaries, so the details go out as one JSON object: strings quoted,
    /// numbers and bools as they are, anything else (a Vector3) through JsonUtility.
    /// </summary>
    private static string ActionDataToJson(Dictionary<string, object> actionData)
    {
        var fields = new List<string>();
        foreach (var pair in actionData)
        {
            // Each value is written by its kind: null as null; strings quoted, with backslashes
            // and quotes escaped; bools in lowercase; other primitives with the invariant culture,
            // so 1.5 stays 1.5 under any locale; anything else as its JsonUtility object. Example:
            // dx=2, name=a"b, ok=true gives {"dx":2,"name":"a\"b","ok":true}.
            string value =
                pair.Value == null ? "null" :
                pair.Value is string text ? "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" :
                pair.Value is bool flag ? (flag ? "true" : "false") :
                pair.Value.GetType().IsPrimitive ? Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture) :
                JsonUtility.ToJson(pair.Value);
            fields.Add($"\"{pair.Key}\":{value}");
        }
        // Fields appear in the order the dictionary lists them, and an empty dictionary gives {}.
        return "{" + string.Join(",", fields) + "}";
    }
    
    /// <summary>
    /// 강제 상태 동기화 요청
    /// </summary>
    public void ForceSync()
    {
        // While disconnected the request is skipped without any message, so the socket manager's
        // own warning is never reached.
        if (_webSocketManager.IsConnected)
        {
            _webSocketManager.RequestGameState();
            DebugLog("🔄 게임 상태 강제 동기화 요청");
        }
    }
    
    // WebSocket 이벤트 핸들러들
    private void OnGameConnected()
    {
        DebugLog("✅ 게임 서버에 연결됨");
    }
    
    private void OnGameDisconnected()
    {
        DebugLog("🔌 게임 서버 연결 해제됨");
        
        // This handler only logs; retries are scheduled by GameWebSocketManager's disconnect
        // handler.
        if (_isGameActive)
        {
            DebugLog("🔄 게임 서버 재연결 시도 중...");
        }
    }
    
    private void OnGameStateUpdated(GameStateData gameState)
    {
        lock (_stateLock)
        {
            // Captured before the replacement so that a change of player can be told apart from a
            // change of turn_number alone.
            var previousCurrentTurn = _currentGameState?.current_turn;
            
            // 턴 변경 감지
            bool turnChanged = _currentGameState == null ||
                               _currentGameState.turn_number != gameState.turn_number || 
                               _currentGameState.current_turn != gameState.current_turn;
            
            // The snapshot replaces the stored one even when nothing about the turn changed, but
            // in that case no event is raised.
            _currentGameState = gameState;
            
            // 플레이어 상태 업데이트
            if (gameState.players != null)
            {
                foreach (var player in gameState.players)
                {
                    if (player != null && !string.IsNullOrEmpty(player.player_id))
                    {
                        // Null entries and entries without an id are skipped. If an id appears
                        // twice in one snapshot, the later entry wins.
                        _playerStates[player.player_id] = player;
                    }
                }
            }
            
            // Example: the stored state is turn 3 for player A. A new snapshot with turn 4 for A
            // raises only OnGameStateChanged; turn 4 for B also raises OnTurnChanged with B; turn
            // 3 for A raises nothing.
            if (turnChanged)
            {
                DebugLog($"🔄 게임 상태 업데이트 - Turn: {gameState.turn_number}, Current Player: {gameState.current_turn}");
                
                // 다음 프레임에 이벤트 호출
                StartCoroutine(InvokeGameStateChanged(gameState));
                
                // On the first snapshot previousCurrentTurn is null, so any non-null current_turn
                // also raises OnTurnChanged.
                if (previousCurrentTurn != gameState.current_turn)
                {
                    StartCoroutine(InvokeTurnChanged(gameState.current_turn));
                }
            }
        }
    }
    
    private void OnPlayerActionReceived(PlayerActionData actionData)
    {
        // 본인의 액션이 아닌 경우에만 처리 (본인 액션은 이미 로컬에서 처리됨)
        if (actionData.player_id != _localPlayerId)
        {
            ProcessPlayerActionLocally(actionData);
            DebugLog($"📨 다른 플레이어 액션 수신: {actionData.action_type} from {actionData.player_id}");
        }
    }
    
    private void OnWebSocketError(string error)
    {
        Debug.LogError($"❌ 게임 WebSocket 오류: {error}");
        // Every socket error is logged and passed unchanged to OnGameError subscribers.
        OnGameError?.Invoke(error);
    }
    
    /// <summary>
    /// 플레이어 액션 로컬 처리
    /// </summary>
    private void ProcessPlayerActionLocally(PlayerActionData actionData)
    {
        lock (_stateLock)
        {
            // Queued under the same lock the update coroutine holds while it empties the queue, so
            // the action is dispatched on that coroutine's next pass.
            _pendingActions.Enqueue(actionData);
        }
        
        // 다음 프레임에 이벤트 호출
        StartCoroutine(InvokePlayerActionExecuted(actionData));
    }
    
    /// <summary>
    /// 상태 업데이트 코루틴
    /// </summary>
    private IEnumerator StateUpdateCoroutine()
    {
        // The loop ends at its next check after the game stops; StopGame also stops the coroutine
        // directly.
        while (_isGameActive)
        {
            lock (_stateLock)
            {
                // 대기 중인 액션들 처리
                while (_pendingActions.Count > 0)
                {
                    var action = _pendingActions.Dequeue();
                    // Each pass empties the whole queue, so a burst of actions is dispatched in
                    // arrival order within one pass.
                    ProcessGameSpecificAction(action);
                }
            }
            
            yield return new WaitForSeconds(stateUpdateInterval);
        }
    }
    
    /// <summary>
    /// 게임별 액션 처리
    /// </summary>
    private void ProcessGameSpecificAction(PlayerActionData actionData)
    {
        // Unknown types are logged and dropped. Each of the three known handlers only logs the
        // acting player.
        switch (actionData.action_type)
        {
            case "move":
                ProcessMoveAction(actionData);
                break;
            case "attack":
                ProcessAttackAction(actionData);
                break;
            case "use_skill":
                ProcessSkillAction(actionData);
                break;
            default:
                DebugLog($"⚠️ 알 수 없는 액션 타입: {actionData.action_type}");
                break;
        }
    }
    
    /// <summary>
    /// 이동 액션 처리
    /// </summary>
    private void ProcessMoveAction(PlayerActionData actionData)
    {
        DebugLog($"🚶 이동 액션 처리: {actionData.player_id}");
    }
    
    /// <summary>
    /// 공격 액션 처리
    /// </summary>
    private void ProcessAttackAction(PlayerActionData actionData)
    {
        DebugLog($"⚔️ 공격 액션 처리: {actionData.player_id}");
    }
    
    /// <summary>
    /// 스킬 액션 처리
    /// </summary>
    private void ProcessSkillAction(PlayerActionData actionData)
    {
        DebugLog($"✨ 스킬 액션 처리: {actionData.player_id}");
    }
    
    /// <summary>
    /// 게임 상태 변경 이벤트 코루틴
    /// </summary>
    private IEnumerator InvokeGameStateChanged(GameStateData gameState)
    {
        // StartCoroutine runs this body up to the yield at once, so the event fires on the next
        // frame, after OnGameStateUpdated has released its lock.
        yield return null; // 프레임 대기
        OnGameStateChanged?.Invoke(gameState);
    }
    
    /// <summary>
    /// 플레이어 액션 실행 이벤트 코루틴
    /// </summary>
    private IEnumerator InvokePlayerActionExecuted(PlayerActionData actionData)
    {
        yield return null; // 프레임 대기
        OnPlayerActionExecuted?.Invoke(actionData);
    }
    
    /// <summary>
    /// 턴 변경 이벤트 코루틴
    /// </summary>
    private IEnumerator InvokeTurnChanged(string currentTurn)
    {
        yield return null; // 프레임 대기
        OnTurnChanged?.Invoke(currentTurn);
    }
    
    /// <summary>
    /// 디버그 로그 출력
    /// </summary>
    private void DebugLog(string message)
    {
        if (enableDebugLogs)
        {
            Debug.Log($"[GameStateManager] {message}");
        }
    }
    
    // Public Properties
    public bool IsGameActive => _isGameActive;
    public string GameId => _gameId;
    public string LocalPlayerId => _localPlayerId;
    /// <summary>
    /// Read without the lock. It is null before the first snapshot and after StopGame.
    /// </summary>
    public GameStateData CurrentGameState => _currentGameState;
    /// <summary>
    /// Each call returns a new copy of the map, so changes callers make to it don't reach the
    /// stored map.
    /// </summary>
    public Dictionary<string, PlayerGameState> PlayerStates => new Dictionary<string, PlayerGameState>(_playerStates);
    public bool IsConnected => _webSocketManager?.IsConnected ?? false;
}
