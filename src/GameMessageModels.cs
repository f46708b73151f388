using System;
using UnityEngine;

/// <summary>
/// 게임 메시지 기본 구조
/// </summary>
[Serializable]
public class GameMessage
{
    public string type;                 // 메시지 타입
    public string game_id;             // 게임 ID
    public string player_id;           // 플레이어 ID
    public long timestamp;             // 타임스탬프
    /// <summary>
    /// This field holds nested JSON. It is parsed a second time into GameStateData or
    /// PlayerActionData according to type.
    /// </summary>
    public string data;                // 실제 데이터 (JSON 문자열)
}

/// <summary>
/// 게임 상태 데이터
/// </summary>
[Serializable]
public class GameStateData
{
    public string game_id;             // 게임 ID
    /// <summary>
    /// This field holds a player id, and it is compared against PlayerGameState.player_id.
    /// </summary>
    public string current_turn;        // 현재 턴 플레이어 ID
    public int turn_number;            // 턴 번호
    public PlayerGameState[] players;  // 플레이어 상태들
    public string game_specific_data;  // 게임별 추가 데이터 (JSON)
}

/// <summary>
/// 플레이어 액션 데이터
/// </summary>
[Serializable]
public class PlayerActionData
{
    public string action_type;         // 액션 타입 (move, attack, use_skill 등)
    public string player_id;           // 플레이어 ID
    /// <summary>
    /// The action's details as one JSON object, written from their dictionary by GameStateManager.
    /// </summary>
    public string action_data;         // 액션 상세 데이터 (JSON)
    public long timestamp;             // 실행 시간
}
