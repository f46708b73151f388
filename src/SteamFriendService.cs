/*
 * Wraps Steamworks friend queries behind a lazily created shared instance. It can list the user's
 * regular friends, turn a friend's persona state into Korean display text, and open the Steam
 * friends overlay. Results and progress are also written to the Unity log. The instance keeps no
 * state of its own, so every call queries Steam directly.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

//스팀 친구 관련
public class SteamFriendService
{
    private static SteamFriendService _instance;
    public static SteamFriendService Instance
    {
        get
        {
            // The instance is created on first access and kept, even if Steam was not initialized
            // at that moment.
            if (_instance == null)
            {
                _instance = new SteamFriendService();
            }
            return _instance;
        }
    }

    public SteamFriendService()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("❌ Steamworks 초기화 실패 - 친구 서비스 비활성화");
            // The early return only skips the rest of the constructor; the object is still built,
            // and no flag records the failure.
            return;
        }
    }

    // Steam 친구 리스트 가져오기
    public List<CSteamID> GetFriendList()
    {
        List<CSteamID> friends = new List<CSteamID>();
        // The flag limits the count to regular friends, and the loop below must use the same flag
        // so its indices match this count.
        int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

        Debug.Log($"👥 Steam 친구 수: {friendCount}");

        for (int i = 0; i < friendCount; i++)
        {
            CSteamID friendID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
            friends.Add(friendID);
            string friendName = SteamFriends.GetFriendPersonaName(friendID);
            // i + 1 numbers the log from one, so index 0 is shown as friend 1.
            Debug.Log($"🔹 친구 {i + 1}: {friendName} (Steam ID: {friendID})");
        }

        return friends;
    }

    // Steam 친구 온라인 상태 확인
    public string GetFriendStatus(CSteamID friendID)
    {
        if (!friendID.IsValid())
        {
            Debug.LogError("❌ 유효하지 않은 Steam ID");
            // Callers get a string in every case, so this message takes the place of a status
            // text.
            return "유효하지 않은 ID";
        }

        EPersonaState status = SteamFriends.GetFriendPersonaState(friendID);
        string name = SteamFriends.GetFriendPersonaName(friendID);
        // Any persona state not listed here falls through to the unknown-status text.
        string statusText = status switch
        {
            EPersonaState.k_EPersonaStateOffline => "오프라인",
            EPersonaState.k_EPersonaStateOnline => "온라인",
            EPersonaState.k_EPersonaStateBusy => "바쁨",
            EPersonaState.k_EPersonaStateAway => "자리 비움",
            EPersonaState.k_EPersonaStateSnooze => "수면 모드",
            EPersonaState.k_EPersonaStateLookingToTrade => "거래 찾는 중",
            EPersonaState.k_EPersonaStateLookingToPlay => "게임할 준비됨",
            _ => "알 수 없음"
        };

        Debug.Log($"👤 {name} 상태: {statusText}");
        return statusText;
    }

    public bool InviteFriendToLobby(CSteamID friendID, CSteamID lobbyID)
    {
        Debug.Log("ℹ\uFE0F InviteFriendToLobby 비활성화됨");
        return false;
    }

    // Steam 친구 오버레이 열기
    public void OpenFriendsOverlay()
    {
        // Checked on each call because the shared instance can exist while Steam is not
        // initialized.
        if (SteamManager.Initialized)
        {
            SteamFriends.ActivateGameOverlay("Friends");
            Debug.Log("📂 Steam 친구 오버레이 실행됨.");
        }
        else
        {
            Debug.LogError("❌ Steam이 초기화되지 않음.");
        }
    }
}
