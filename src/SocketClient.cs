/*
 * Declares serializable data shapes for game-data sync messages, lobby requests and responses, and
 * saved player progress. They hold only public fields and no behavior. The snake_case field names
 * are the names these fields carry when serialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Steamworks;

// 게임 데이터 동기화를 위한 메시지 구조체
[Serializable]
public class GameDataSyncMessage
{
    public string type;
    public string steam_id;
    public string game_data;
}

#region Lobby Data Structures
// 로비 정보를 담는 클래스
[Serializable]
public class PlayerInfo
{
    public string steam_id;
    public string name;
    public string persona_name;
    public string avatar_url;
    public bool is_ready;
    public bool is_host;
    public string join_time;
    public string last_seen;
    public int character_id = -1;  // 캐릭터 ID (-1: 미선택, 0: Sun, 1: Moon)
    public int character_type = -1;  // 기존 호환성을 위한 필드 (character_id와 동일)
}

[Serializable]
public class LobbyInfo
{
    public string lobby_id;
    public string lobby_name;
    public string creator_steam_id;
    public int max_players;
    public int current_players;
    public string game_mode;
    public LobbyStatus status;
    public bool is_private;
    public List<PlayerInfo> players;
    public string created_at;
    public string updated_at;
}

[Serializable]
public class CreateLobbyRequest
{
    public string creator_steam_id;
    public string lobby_name;
    public int max_players;
    public bool is_private;
}

[Serializable]
public class UpdatePlayerReadyRequest
{
    public bool is_ready;
}

[Serializable]
public class UpdateCharacterRequest
{
    public int character_type; // 0: Sun, 1: Moon
}

[Serializable]
public class ApiResponse<T>
{
    public bool success;
    /// <summary>
    /// Holds the payload of type T; success and message describe the outcome of the call.
    /// </summary>
    public T data;
    public string message;
}

[Serializable]
public class LobbyListResponse
{
    public List<LobbyInfo> lobbies;
}
#endregion

// PlayerData 클래스 - 게임 내에서 사용되는 플레이어 데이터
[Serializable]
public class PlayerData
{
    public int maxStage;

    /// <summary>
    /// Map passes this value to MapParsing.Parse as the line index for each pilot's stage file.
    /// </summary>
    public int currentStage;
    public int pilot;
    public float musicSound;
    public float sfxSound;
    /// <summary>
    /// Fixed sizes: isStageClear has 22 entries and thirdStageLight has 10, so stage indexes stored
    /// here must fall within 0 to 21.
    /// </summary>
    public bool[] isStageClear = new bool[22];
    public bool isPrologue;
    public bool isRealEnd;
    public bool isDrawLine;
    public float[] thirdStageLight = new float[10];
    public bool isHeart;
    public bool isKeyAni;
    public int typeOfResolution;
    public int languageNum;
}
