/*
 * Moves a local player object from keyboard input, sends its position and attack or skill actions
 * through GameStateManager.ExecutePlayerAction, and mirrors other players as red cubes that glide
 * toward their last reported positions. Start subscribes to the manager's state, action and turn
 * events. The state event creates or refreshes entries in _remotePlayers, and a "move" action sets
 * an entry's target. Each frame, Update moves the local player and eases every remote cube.
 * Nothing runs until Start has found the manager and the manager reports an active game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GameStateManager를 사용하여 실시간 게임 데이터 동기화를 구현하는 예제
/// </summary>
public class GameDataSyncExample : MonoBehaviour
{
    [Header("Player Settings")]
    [SerializeField] private Transform playerTransform;
    /// <summary>
    /// Units per second. Input is normalized first, so this is the speed in every direction.
    /// </summary>
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private float syncInterval = 0.1f;
    
    // 게임 상태 관리자
    private GameStateManager _gameStateManager;
    
    // 마지막 동기화된 위치
    private Vector3 _lastSentPosition;
    
    // 마지막 동기화 시간
    private float _lastSyncTime;
    
    // 원격 플레이어 오브젝트 관리
    private Dictionary<string, RemotePlayerData> _remotePlayers = new Dictionary<string, RemotePlayerData>();
    
    /// <summary>
    /// Record for one remote player, keyed by player id in _remotePlayers. It holds the latest
    /// state from the state event, the cube created for that player and the position the cube is
    /// easing toward.
    /// </summary>
    [System.Serializable]
    private class RemotePlayerData
    {
        public string playerId;
        public PlayerGameState playerState;
        public Transform transform;
        /// <summary>
        /// Written by UpdateRemotePlayerPosition and read every frame by
        /// UpdateRemotePlayersPosition. It starts at Vector3.zero, where the cube spawns, so a new
        /// cube stays still until its first move arrives.
        /// </summary>
        public Vector3 targetPosition;
    }
    
    void Start()
    {
        // GameStateManager 인스턴스 획득
        _gameStateManager = GameStateManager.Instance;
        
        if (_gameStateManager == null)
        {
            Debug.LogError("❌ GameStateManager를 찾을 수 없습니다!");
            // Returning here skips the event subscriptions, and Update keeps returning early
            // because the field stays null.
            return;
        }
        
        // 이벤트 구독
        _gameStateManager.OnGameStateChanged += OnGameStateChanged;
        _gameStateManager.OnPlayerActionExecuted += OnPlayerActionExecuted;
        _gameStateManager.OnTurnChanged += OnTurnChanged;
        
        Debug.Log("✅ 게임 데이터 동기화 시스템 초기화 완료");
    }
    
    void Update()
    {
        // Input runs before the sync step, so the sync step sees the position from this frame.
        if (_gameStateManager == null || !_gameStateManager.IsGameActive)
            return;
            
        HandlePlayerInput();
        SyncPlayerPosition();
        UpdateRemotePlayersPosition();
    }
    
    /// <summary>
    /// 플레이어 입력 처리
    /// </summary>
    private void HandlePlayerInput()
    {
        Vector3 moveInput = Vector3.zero;
        
        // 키보드 입력
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            moveInput.z += 1;
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            moveInput.z -= 1;
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            moveInput.x -= 1;
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            moveInput.x += 1;
        
        // 이동 적용
        if (moveInput != Vector3.zero && playerTransform != null)
        {
            // Example: W and D together give (1,0,1), about 1.41 long. Normalizing makes the
            // length 1, so with moveSpeed 5 diagonal movement is also 5 units per second.
            moveInput.Normalize();
            playerTransform.position += moveInput * moveSpeed * Time.deltaTime;
        }
        
        // 특별 액션 입력
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // GetKeyDown is true only on the frame the key goes down, so holding Space sends one
            // attack rather than one per frame.
            ExecuteAttackAction();
        }
        
        if (Input.GetKeyDown(KeyCode.Q))
        {
            ExecuteSkillAction();
        }
    }
    
    /// <summary>
    /// 플레이어 위치 동기화
    /// </summary>
    private void SyncPlayerPosition()
    {
        if (playerTransform == null) return;
        
        // Two gates apply: at least syncInterval seconds since the last send, and more than 0.1
        // units moved since then. _lastSyncTime changes only when a send happens, so after
        // standing still the first move past 0.1 units goes out at once. Example: at moveSpeed 5
        // the player covers 0.5 units per 0.1 s, so while walking about one send goes out per
        // interval.
        if (Time.time - _lastSyncTime >= syncInterval)
        {
            Vector3 currentPosition = playerTransform.position;
            
            // 위치가 변경된 경우에만 전송
            if (Vector3.Distance(currentPosition, _lastSentPosition) > 0.1f)
            {
                // Keys "x", "y" and "z" match the field names of PositionData, which
                // HandleMoveAction uses to read incoming moves.
                var moveData = new Dictionary<string, object>
                {
                    { "x", currentPosition.x },
                    { "y", currentPosition.y },
                    { "z", currentPosition.z }
                };
                
                _gameStateManager.ExecutePlayerAction("move", moveData);
                _lastSentPosition = currentPosition;
                _lastSyncTime = Time.time;
            }
        }
    }
    
    /// <summary>
    /// 원격 플레이어 위치 업데이트 (보간)
    /// </summary>
    private void UpdateRemotePlayersPosition()
    {
        // Each frame closes a fraction Time.deltaTime * 10 of the remaining gap. Example: at 60
        // frames per second that is about 0.17, so a cube 1 unit away moves about 0.17 units and
        // slows as it nears the target. Lerp clamps the fraction at 1, so below 10 fps the cube
        // snaps to its target.
        foreach (var kvp in _remotePlayers)
        {
            var remotePlayer = kvp.Value;
            if (remotePlayer.transform != null)
            {
                // 부드러운 이동을 위한 보간
                remotePlayer.transform.position = Vector3.Lerp(
                    remotePlayer.transform.position,
                    remotePlayer.targetPosition,
                    Time.deltaTime * 10f
                );
            }
        }
    }
    
    /// <summary>
    /// 특별 액션 실행 예제
    /// </summary>
    private void ExecuteAttackAction()
    {
        // Carries the current position as a Vector3 with a fixed damage of 10 and type "basic".
        // The skill payload below uses the same shape, with skill id 1 and mana cost 20.
        var attackData = new Dictionary<string, object>
        {
            { "target_position", playerTransform.position },
            { "damage", 10 },
            { "attack_type", "basic" }
        };
        
        _gameStateManager.ExecutePlayerAction("attack", attackData);
        Debug.Log("⚔️ 공격 액션 실행!");
    }
    
    private void ExecuteSkillAction()
    {
        var skillData = new Dictionary<string, object>
        {
            { "skill_id", 1 },
            { "cast_position", playerTransform.position },
            { "mana_cost", 20 }
        };
        
        _gameStateManager.ExecutePlayerAction("use_skill", skillData);
        Debug.Log("✨ 스킬 액션 실행!");
    }
    
    /// <summary>
    /// 게임 상태 변경 이벤트 처리
    /// </summary>
    private void OnGameStateChanged(GameStateData gameState)
    {
        Debug.Log($"🔄 게임 상태 변경 - Turn: {gameState.turn_number}, Current Player: {gameState.current_turn}");
        
        // 플레이어 정보 업데이트
        if (gameState.players != null)
        {
            // Every non-local player with a non-empty id is passed on, and the local player never
            // gets a cube. A repeated id only refreshes its stored state.
            foreach (var player in gameState.players)
            {
                if (player != null && !string.IsNullOrEmpty(player.player_id))
                {
                    string playerId = player.player_id;
                    if (playerId != _gameStateManager.LocalPlayerId)
                    {
                        UpdateRemotePlayer(playerId, player);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// 플레이어 액션 실행 이벤트 처리
    /// </summary>
    private void OnPlayerActionExecuted(PlayerActionData actionData)
    {
        Debug.Log($"🎯 플레이어 액션 실행: {actionData.action_type} by {actionData.player_id}");
        
        switch (actionData.action_type)
        {
            case "move":
                HandleMoveAction(actionData);
                break;
            case "attack":
                HandleAttackAction(actionData);
                break;
            case "use_skill":
                HandleSkillAction(actionData);
                break;
        }
    }
    
    /// <summary>
    /// 턴 변경 이벤트 처리
    /// </summary>
    private void OnTurnChanged(string currentTurn)
    {
        Debug.Log($"🔄 턴 변경: {currentTurn}");
        
        // 자신의 턴인지 확인
        if (currentTurn == _gameStateManager.LocalPlayerId)
        {
            Debug.Log("✅ 내 턴입니다!");
        }
        else
        {
            Debug.Log("⏳ 상대방 턴입니다.");
        }
    }
    
    /// <summary>
    /// 이동 액션 처리
    /// </summary>
    private void HandleMoveAction(PlayerActionData actionData)
    {
        // action_data is a JSON string. A null or empty string is ignored, and malformed JSON is
        // caught below and only logged.
        if (!string.IsNullOrEmpty(actionData.action_data))
        {
            try
            {
                var moveData = JsonUtility.FromJson<PositionData>(actionData.action_data);
                Vector3 newPosition = new Vector3(moveData.x, moveData.y, moveData.z);
                
                // 다른 플레이어의 이동인 경우
                if (actionData.player_id != _gameStateManager.LocalPlayerId)
                {
                    // Local echoes are dropped because input already drives the local transform.
                    // Ids not yet added by a state event are ignored by
                    // UpdateRemotePlayerPosition.
                    UpdateRemotePlayerPosition(actionData.player_id, newPosition);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"❌ 위치 데이터 파싱 실패: {e.Message}");
            }
        }
    }
    
    /// <summary>
    /// 공격 액션 처리
    /// </summary>
    private void HandleAttackAction(PlayerActionData actionData)
    {
        Debug.Log($"⚔️ {actionData.player_id}가 공격했습니다!");
    }
    
    /// <summary>
    /// 스킬 액션 처리
    /// </summary>
    private void HandleSkillAction(PlayerActionData actionData)
    {
        Debug.Log($"✨ {actionData.player_id}가 스킬을 사용했습니다!");
    }
    
    /// <summary>
    /// 원격 플레이어 정보 업데이트
    /// </summary>
    private void UpdateRemotePlayer(string playerId, PlayerGameState playerState)
    {
        // A state event is the only path that adds a player. Move actions never create one.
        if (!_remotePlayers.ContainsKey(playerId))
        {
            // 새로운 원격 플레이어 생성
            CreateRemotePlayer(playerId, playerState);
        }
        else
        {
            // 기존 원격 플레이어 업데이트
            _remotePlayers[playerId].playerState = playerState;
        }
    }
    
    /// <summary>
    /// 원격 플레이어 오브젝트 생성
    /// </summary>
    private void CreateRemotePlayer(string playerId, PlayerGameState playerState)
    {
        GameObject remotePlayerObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        remotePlayerObj.name = $"RemotePlayer_{playerId}";
        remotePlayerObj.transform.position = Vector3.zero; // 초기 위치
        
        // 원격 플레이어 색상 구분 (로컬 플레이어와 다르게)
        var renderer = remotePlayerObj.GetComponent<Renderer>();
        if (renderer != null)
        {
            // Accessing renderer.material gives this cube its own material instance, so the red
            // color stays on this cube only.
            renderer.material.color = Color.red; // 원격 플레이어는 빨간색
        }
        
        var remotePlayerData = new RemotePlayerData
        {
            playerId = playerId,
            playerState = playerState,
            transform = remotePlayerObj.transform,
            targetPosition = Vector3.zero
        };
        
        _remotePlayers[playerId] = remotePlayerData;
        Debug.Log($"👤 원격 플레이어 생성: {playerId}");
    }
    
    /// <summary>
    /// 원격 플레이어 위치 업데이트
    /// </summary>
    private void UpdateRemotePlayerPosition(string playerId, Vector3 newPosition)
    {
        if (_remotePlayers.TryGetValue(playerId, out RemotePlayerData remotePlayer))
        {
            remotePlayer.targetPosition = newPosition;
        }
    }
    
    /// <summary>
    /// Target type for JsonUtility in HandleMoveAction. Any missing key leaves its field at 0.
    /// </summary>
    [System.Serializable]
    private class PositionData
    {
        public float x, y, z;
    }
    
    /// <summary>
    /// The manager holds delegates to these methods. Removing them stops it from calling into this
    /// component after it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        // 이벤트 구독 해제
        if (_gameStateManager != null)
        {
            _gameStateManager.OnGameStateChanged -= OnGameStateChanged;
            _gameStateManager.OnPlayerActionExecuted -= OnPlayerActionExecuted;
            _gameStateManager.OnTurnChanged -= OnTurnChanged;
        }
    }
}
