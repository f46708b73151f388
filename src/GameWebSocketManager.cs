/*
 * Wraps one game's WebSocket session in queues and events for GameStateManager. Outgoing requests
 * are put in GameMessage envelopes and queued under a lock; a coroutine that runs only while
 * connected sends them as JSON. Strings from the socket are queued by its callback, then emptied
 * every Update, parsed, and raised as typed events. The connect and disconnect callbacks start and
 * stop the heartbeat and send coroutines, and a lost connection during an active game schedules
 * delayed retries, up to maxReconnectAttempts. ConnectToGame records the session and resets the
 * retry count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 게임 전용 WebSocket 연결 및 액션 동기화를 담당하는 매니저
/// </summary>
public class GameWebSocketManager : MonoBehaviour
{
    [Header("Connection Settings")]
    [SerializeField] private float heartbeatInterval = 5f;
    /// <summary>
    /// Seconds to wait before each retry.
    /// </summary>
    [SerializeField] private float reconnectDelay = 3f;
    /// <summary>
    /// Retry budget per outage; a successful connect resets the count to zero.
    /// </summary>
    [SerializeField] private int maxReconnectAttempts = 5;
    
    private WebSocketClient _gameWebSocket;
    private bool _isConnected;
    /// <summary>
    /// Set while a retry chain is waiting, so a disconnect callback during that wait doesn't start
    /// a second chain.
    /// </summary>
    private bool _isReconnecting;
    private int _reconnectAttempts = 0;
    
    // 메시지 큐
    private readonly Queue<string> _incomingMessages = new Queue<string>();
    /// <summary>
    /// Envelopes waiting for MessageProcessorCoroutine; they are only added while connected.
    /// </summary>
    private readonly Queue<GameMessage> _outgoingMessages = new Queue<GameMessage>();
    /// <summary>
    /// One lock guards both queues.
    /// </summary>
    private readonly object _messageLock = new object();
    
    // 게임 세션 정보
    private string _gameId;
    private string _playerId;
    /// <summary>
    /// Cleared by DisconnectFromGame and by a game_ended message; while it is false, no retry is
    /// scheduled.
    /// </summary>
    private bool _isGameActive = false;
    
    // 코루틴
    private Coroutine _heartbeatCoroutine;
    private Coroutine _messageProcessorCoroutine;
    
    // 이벤트
    public event Action OnGameConnected;
    public event Action OnGameDisconnected;
    public event Action<GameStateData> OnGameStateUpdated;
    public event Action<PlayerActionData> OnPlayerActionReceived;
    public event Action<string> OnGameError;
    
    void Awake()
    {
        // 게임별 싱글톤이 아니라 일반 컴포넌트로 동작
    }
    
    void Update()
    {
        // Incoming messages are handled once per frame, so the events raised from them fire inside
        // Update.
        ProcessIncomingMessages();
    }
    
    void OnDestroy()
    {
        // Destroying the component closes the session and stops all of its coroutines.
        DisconnectFromGame();
    }
    
    /// <summary>
    /// 게임 WebSocket 연결
    /// </summary>
    public void ConnectToGame(string gameId, string playerId)
    {
        // While connected, a second call is ignored and the current game and player ids are kept.
        if (_isConnected)
        {
            Debug.LogWarning("⚠️ 이미 게임에 연결되어 있습니다.");
            return;
        }
        
        _gameId = gameId;
        _playerId = playerId;
        _isGameActive = true;
        _reconnectAttempts = 0;
        
        Debug.LogWarning("ℹ️ 게임 WebSocket 연결이 비활성화되어 있습니다.");
    }
    
    /// <summary>
    /// 게임 WebSocket 연결 해제
    /// </summary>
    public void DisconnectFromGame()
    {
        // Both flags are cleared first, so no callback raised during teardown can schedule a
        // retry.
        _isGameActive = false;
        _isReconnecting = false;
        
        // Stops the heartbeat, the send loop and any waiting retry chain at once.
        StopAllCoroutines();
        
        if (_gameWebSocket != null)
        {
            // Handlers are detached before Close so the closing client can't call back into this
            // object.
            _gameWebSocket.OnMessageReceived -= OnWebSocketMessage;
            _gameWebSocket.OnConnected -= OnWebSocketConnected;
            _gameWebSocket.OnDisconnected -= OnWebSocketDisconnected;
            _gameWebSocket.OnError -= OnWebSocketError;
            
            _gameWebSocket.Close();
            // Removes the WebSocketClient component that ConnectWebSocket added, so the next
            // connect adds a fresh one.
            Destroy(_gameWebSocket);
            _gameWebSocket = null;
        }
        
        _isConnected = false;
        
        Debug.Log("🔌 게임 WebSocket 연결 해제 완료");
    }
    
    /// <summary>
    /// 플레이어 액션 전송
    /// </summary>
    public void SendPlayerAction(PlayerActionData actionData)
    {
        // Actions are dropped with a warning while disconnected; nothing is saved for later.
        if (!_isConnected)
        {
            Debug.LogWarning("⚠️ 게임에 연결되지 않아 액션을 전송할 수 없습니다.");
            return;
        }
        
        // The action is serialized into the envelope's data string, so it travels as JSON inside a
        // string, and its action_data, already JSON text, is escaped a second time.
        var message = new GameMessage
        {
            type = "player_action",
            game_id = _gameId,
            player_id = _playerId,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            data = JsonUtility.ToJson(actionData)
        };
        
        lock (_messageLock)
        {
            _outgoingMessages.Enqueue(message);
        }
    }
    
    /// <summary>
    /// 게임 상태 요청
    /// </summary>
    public void RequestGameState()
    {
        if (!_isConnected)
        {
            Debug.LogWarning("⚠️ 게임에 연결되지 않아 상태를 요청할 수 없습니다.");
            return;
        }
        
        var message = new GameMessage
        {
            type = "request_game_state",
            game_id = _gameId,
            player_id = _playerId,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            data = ""
        };
        
        lock (_messageLock)
        {
            _outgoingMessages.Enqueue(message);
        }
    }
    
    /// <summary>
    /// WebSocket 연결
    /// </summary>
    private IEnumerator ConnectWebSocket()
    {
        string serverIp = EnvLoader.GetServerIp();
        string port = "8080";
        // The path holds the game id and then the player id, each inserted exactly as given.
        string wsUrl = $"ws://{serverIp}:{port}/ws/game/{_gameId}/{_playerId}";
        
        Debug.Log($"🔌 게임 WebSocket 연결 시도: {wsUrl}");
        
        // Each attempt adds a new client component and subscribes to its callbacks.
        _gameWebSocket = gameObject.AddComponent<WebSocketClient>();
        _gameWebSocket.OnMessageReceived += OnWebSocketMessage;
        _gameWebSocket.OnConnected += OnWebSocketConnected;
        _gameWebSocket.OnDisconnected += OnWebSocketDisconnected;
        _gameWebSocket.OnError += OnWebSocketError;
        
        // _isConnected is checked after the client's connect routine finishes; only
        // OnWebSocketConnected sets it to true.
        yield return StartCoroutine(_gameWebSocket.Connect(wsUrl));
        
        // 연결 실패 시 재연결 시도
        if (!_isConnected && _isGameActive && _reconnectAttempts < maxReconnectAttempts)
        {
            yield return StartCoroutine(AttemptReconnect());
        }
    }
    
    /// <summary>
    /// 게임 WebSocket 재연결 시도
    /// </summary>
    private IEnumerator AttemptReconnect()
    {
        // Returns at once if another chain is already waiting.
        if (_isReconnecting)
            yield break;

        _isReconnecting = true;
        _reconnectAttempts++;
        
        Debug.Log($"🔄 게임 WebSocket 재연결 시도 ({_reconnectAttempts}/{maxReconnectAttempts})");
        
        yield return new WaitForSeconds(reconnectDelay);
        
        // Example with max 5: attempts count from 1 to 5. After the fifth connect fails,
        // ConnectWebSocket's check 5 < 5 is false, so retrying stops there.
        if (_isGameActive && _reconnectAttempts <= maxReconnectAttempts)
        {
            // The flag is cleared before connecting so that a failure inside ConnectWebSocket can
            // start the next AttemptReconnect.
            _isReconnecting = false;
            yield return StartCoroutine(ConnectWebSocket());
        }
        else
        {
            Debug.LogError("❌ 게임 WebSocket 재연결 실패 - 최대 시도 횟수 초과");
            OnGameError?.Invoke("연결 실패 - 재시도 횟수 초과");
            _isReconnecting = false;
        }
    }
    
    /// <summary>
    /// WebSocket 연결 성공 콜백
    /// </summary>
    private void OnWebSocketConnected()
    {
        // Must be true before the coroutines start, because each loop checks it, and before
        // RequestGameState, which otherwise only warns.
        _isConnected = true;
        _reconnectAttempts = 0;
        _isReconnecting = false;
        
        Debug.Log("✅ 게임 WebSocket 연결 성공");
        
        // 하트비트 및 메시지 처리 흐름 시작
        _heartbeatCoroutine = StartCoroutine(HeartbeatCoroutine());
        _messageProcessorCoroutine = StartCoroutine(MessageProcessorCoroutine());
        
        OnGameConnected?.Invoke();
        
        // 게임 상태 요청
        RequestGameState();
    }
    
    /// <summary>
    /// WebSocket 연결 해제 콜백
    /// </summary>
    private void OnWebSocketDisconnected()
    {
        // Both loops also check _isConnected, but stopping them here ends them without waiting out
        // their current delay.
        _isConnected = false;
        
        // 하트비트 코루틴 중지
        if (_heartbeatCoroutine != null)
        {
            StopCoroutine(_heartbeatCoroutine);
            _heartbeatCoroutine = null;
        }
        
        // 메시지 처리 코루틴 중지
        if (_messageProcessorCoroutine != null)
        {
            StopCoroutine(_messageProcessorCoroutine);
            _messageProcessorCoroutine = null;
        }
        
        Debug.Log("🔌 게임 WebSocket 연결 해제됨");
        // Subscribers are told before any retry is scheduled.
        OnGameDisconnected?.Invoke();
        
        // 게임이 진행 중이면 재연결 시도
        if (_isGameActive && !_isReconnecting && _reconnectAttempts < maxReconnectAttempts)
        {
            StartCoroutine(AttemptReconnect());
        }
    }
    
    /// <summary>
    /// WebSocket 오류 콜백
    /// </summary>
    private void OnWebSocketError(string error)
    {
        Debug.LogError($"❌ 게임 WebSocket 오류: {error}");
        OnGameError?.Invoke(error);
    }
    
    /// <summary>
    /// WebSocket 메시지 수신 콜백
    /// </summary>
    private void OnWebSocketMessage(string message)
    {
        // The callback only queues the text; parsing waits for the next Update.
        lock (_messageLock)
        {
            _incomingMessages.Enqueue(message);
        }
    }
    
    /// <summary>
    /// 수신 메시지 처리
    /// </summary>
    private void ProcessIncomingMessages()
    {
        lock (_messageLock)
        {
            // The lock stays held while each message is handled, so handlers that queue outgoing
            // messages take it again on the same thread.
            while (_incomingMessages.Count > 0)
            {
                string message = _incomingMessages.Dequeue();
                // A message that fails is logged inside ProcessGameMessage, so the loop goes on
                // emptying the rest of the queue.
                ProcessGameMessage(message);
            }
        }
    }
    
    /// <summary>
    /// 게임 메시지 처리
    /// </summary>
    private void ProcessGameMessage(string message)
    {
        try
        {
            // Parsing has two steps: first the envelope, then its data string into the type the
            // envelope names.
            var gameMessage = JsonUtility.FromJson<GameMessage>(message);
            
            switch (gameMessage.type)
            {
                case "game_state_update":
                    var gameState = JsonUtility.FromJson<GameStateData>(gameMessage.data);
                    OnGameStateUpdated?.Invoke(gameState);
                    break;
                    
                case "player_action":
                    var actionData = JsonUtility.FromJson<PlayerActionData>(gameMessage.data);
                    OnPlayerActionReceived?.Invoke(actionData);
                    break;
                    
                case "game_ended":
                    Debug.Log("🏁 게임 종료 알림 수신");
                    // This only stops future retries; no event is raised and nothing is closed
                    // here.
                    _isGameActive = false;
                    break;
                    
                case "error":
                    Debug.LogError($"❌ 서버 오류: {gameMessage.data}");
                    OnGameError?.Invoke(gameMessage.data);
                    break;
                    
                default:
                    Debug.Log($"📨 알 수 없는 게임 메시지: {gameMessage.type}");
                    break;
            }
        }
        catch (Exception e)
        {
            // Exceptions thrown by event subscribers also land here and are reported as parse
            // failures.
            Debug.LogError($"❌ 게임 메시지 파싱 실패: {e.Message}\n메시지: {message}");
        }
    }
    
    /// <summary>
    /// 메시지 처리 코루틴
    /// </summary>
    private IEnumerator MessageProcessorCoroutine()
    {
        while (_isConnected)
        {
            // 전송할 메시지 처리
            lock (_messageLock)
            {
                // Each pass empties the whole queue. With no client present, messages are still
                // taken off the queue and dropped.
                while (_outgoingMessages.Count > 0)
                {
                    var message = _outgoingMessages.Dequeue();
                    string jsonMessage = JsonUtility.ToJson(message);
                    
                    if (_gameWebSocket != null)
                    {
                        _gameWebSocket.SendMessage(jsonMessage);
                    }
                }
            }
            
            yield return new WaitForSeconds(0.016f); // ~60 FPS
        }
    }
    
    /// <summary>
    /// 심장박동 - 연결 상태 유지
    /// </summary>
    private IEnumerator HeartbeatCoroutine()
    {
        while (_isConnected)
        {
            // The wait comes first, so the first heartbeat goes out one interval after connecting;
            // the check after the wait covers a disconnect during it.
            yield return new WaitForSeconds(heartbeatInterval);
            
            if (_isConnected && _gameWebSocket != null)
            {
                // 게임 전용 heartbeat 메시지
                var heartbeat = new GameMessage
                {
                    type = "heartbeat",
                    game_id = _gameId,
                    player_id = _playerId,
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    data = ""
                };
                
                string jsonMessage = JsonUtility.ToJson(heartbeat);
                // Heartbeats go straight to the client, bypassing the outgoing queue and its lock.
                _gameWebSocket.SendMessage(jsonMessage);
            }
        }
    }
    
    // Public Properties
    public bool IsConnected => _isConnected;
    public string GameId => _gameId;
    public string PlayerId => _playerId;
    public bool IsGameActive => _isGameActive;
}
