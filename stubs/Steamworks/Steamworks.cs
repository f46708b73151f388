// Stand-in for the Steam client API (Steamworks): a local client that runs unless STEAM_RUNNING is
// 0/false, with the user's id from STEAM_USER_ID and the app id from STEAM_APP_ID (480 by default).
// Lobbies get new ids, call results and callbacks arrive on a later frame, achievements come from
// steam_stub.json and their unlocks persist in the data folder, friends come from the same file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static readonly CSteamID Nil = new CSteamID(0);
        public bool IsValid() => m_SteamID != 0;
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => !(a == b);
        public override bool Equals(object o) => o is CSteamID c && this == c;
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }
    public struct SteamAPICall_t { public ulong m_SteamAPICall; public SteamAPICall_t(ulong v) { m_SteamAPICall = v; } }
    public struct AppId_t { public uint m_AppId; public AppId_t(uint v) { m_AppId = v; } public override string ToString() => m_AppId.ToString(); }

    public enum EResult { k_EResultOK = 1 }
    public enum ELobbyType { k_ELobbyTypePublic = 2 }
    public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2 }
    public enum EChatMemberStateChange { k_EChatMemberStateChangeEntered = 1, k_EChatMemberStateChangeLeft = 2, k_EChatMemberStateChangeDisconnected = 4, k_EChatMemberStateChangeKicked = 8, k_EChatMemberStateChangeBanned = 16 }
    public enum EFriendFlags { k_EFriendFlagImmediate = 4 }
    public enum EPersonaState { k_EPersonaStateOffline = 0, k_EPersonaStateOnline = 1, k_EPersonaStateBusy = 2, k_EPersonaStateAway = 3, k_EPersonaStateSnooze = 4, k_EPersonaStateLookingToTrade = 5, k_EPersonaStateLookingToPlay = 6 }

    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_EChatRoomEnterResponse; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDMember; public byte m_bSuccess; }
    public struct LobbyChatUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDUserChanged; public uint m_rgfChatMemberStateChange; }
    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }

    /// <summary>The stand-in client: settings, queued results and the data file.</summary>
    public static class SteamClient
    {
        static ulong nextCall = 1, nextLobby;
        internal static readonly List<(int frame, ulong call, object payload)> queue = new List<(int, ulong, object)>();
        internal static readonly List<object> callbacks = new List<object>();
        static JObject data;

        public static bool Running
        {
            get { var v = Environment.GetEnvironmentVariable("STEAM_RUNNING"); return v != "0" && !string.Equals(v, "false", StringComparison.OrdinalIgnoreCase); }
        }
        public static ulong UserId => ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out var id) ? id : 76561198000000001UL;
        public static uint AppId => uint.TryParse(Environment.GetEnvironmentVariable("STEAM_APP_ID"), out var id) ? id : 480;
        internal static JObject Data => data ?? (data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "steam_stub.json"))));

        internal static ulong NewLobbyId()
        {
            if (nextLobby == 0) nextLobby = 109775240000000000UL + (ulong)(DateTime.UtcNow.Ticks % 100000000) * 100 + UserId % 100;
            return nextLobby++;
        }

        /// <summary>Posts a result for a later frame, to its call result (by handle) and the callbacks.</summary>
        internal static SteamAPICall_t Post(object payload)
        {
            var call = nextCall++;
            queue.Add((Time.frameCount, call, payload));
            return new SteamAPICall_t(call);
        }

        internal static void RunCallbacks()
        {
            foreach (var item in queue.Where(q => q.frame < Time.frameCount).ToList())
            {
                queue.Remove(item);
                foreach (var cb in callbacks.ToList()) ((IDeliver)cb).Deliver(item.call, item.payload);
            }
        }
        public static void Reset() { queue.Clear(); callbacks.Clear(); data = null; SteamUserStats.unlocked = null; }
    }

    interface IDeliver { void Deliver(ulong call, object payload); }

    public class CallResult<T> : IDeliver
    {
        public delegate void APIDispatchDelegate(T result, bool ioFailure);
        readonly APIDispatchDelegate handler;
        ulong call;
        CallResult(APIDispatchDelegate h) { handler = h; SteamClient.callbacks.Add(this); }
        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);
        /// <summary>
        /// Steamworks.NET's Set replaces the handler given to Create when func is not null. This
        /// stub ignores func, so only the Create handler ever runs.
        /// </summary>
        public void Set(SteamAPICall_t h, APIDispatchDelegate func = null) { call = h.m_SteamAPICall; }
        public void Deliver(ulong c, object payload)
        {
            if (c != call || !(payload is T t)) return;
            call = 0;
            // Here a CallResult leaves the callback list after its first result, so calling Set on
            // it again never delivers. In Steamworks.NET the same CallResult can be Set again for
            // another call.
            SteamClient.callbacks.Remove(this);
            // ioFailure is always false here, while the Steam client reports true when a call
            // fails in transport.
            handler?.Invoke(t, false);
        }
    }

    public class Callback<T> : IDeliver
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate handler;
        Callback(DispatchDelegate h) { handler = h; SteamClient.callbacks.Add(this); }
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
        public void Deliver(ulong c, object payload) { if (payload is T t) handler?.Invoke(t); }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(SteamClient.UserId);
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => new AppId_t(SteamClient.AppId);
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType type, int maxMembers)
        {
            ulong id = SteamClient.NewLobbyId();
            Debug.Log($"[steam] lobby {id} created for {maxMembers}");
            return SteamClient.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id });
        }
        // The lobby itself lives on the lobby server, which the stand-in can't see: any valid id is entered.
        public static SteamAPICall_t JoinLobby(CSteamID lobby)
        {
            var resp = lobby.IsValid() ? EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess : EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            return SteamClient.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.m_SteamID, m_EChatRoomEnterResponse = (uint)resp });
        }
        public static void LeaveLobby(CSteamID lobby) => Debug.Log($"[steam] left lobby {lobby}");
        public static bool SetLobbyData(CSteamID lobby, string key, string value) => lobby.IsValid();
    }

    public static class SteamFriends
    {
        static JArray Friends => (JArray)SteamClient.Data["friends"];
        /// <summary>
        /// The flags are ignored: every entry in the file's friends array is counted. Steam counts
        /// only the friends that match the flags.
        /// </summary>
        public static int GetFriendCount(EFriendFlags flags) => Friends.Count;
        public static CSteamID GetFriendByIndex(int i, EFriendFlags flags) => i >= 0 && i < Friends.Count ? new CSteamID((ulong)Friends[i]["id"]) : CSteamID.Nil;
        static JToken Friend(CSteamID id) => Friends.FirstOrDefault(f => (ulong)f["id"] == id.m_SteamID);
        public static string GetFriendPersonaName(CSteamID id) => (string)Friend(id)?["name"] ?? "[unknown]";
        public static EPersonaState GetFriendPersonaState(CSteamID id) => (EPersonaState)((int?)Friend(id)?["state"] ?? 0);
        public static void ActivateGameOverlay(string dialog) => Debug.Log($"[steam] overlay opens {dialog}");
    }

    public static class SteamUserStats
    {
        internal static Dictionary<string, uint> unlocked;
        static string File_ => Path.Combine(Application.persistentDataPath, $"steam_achievements_{SteamClient.UserId}.json");
        static Dictionary<string, uint> Unlocked => unlocked ?? (unlocked = File.Exists(File_)
            ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, uint>>(File.ReadAllText(File_))
            : new Dictionary<string, uint>());
        static JArray List => (JArray)SteamClient.Data["achievements"];
        static bool Known(string id) => List.Any(a => (string)a["id"] == id);

        public static bool RequestCurrentStats()
        {
            SteamClient.Post(new UserStatsReceived_t { m_nGameID = SteamClient.AppId, m_eResult = EResult.k_EResultOK });
            return true;
        }
        public static bool GetAchievement(string id, out bool achieved) { achieved = Unlocked.ContainsKey(id); return Known(id); }
        public static bool GetAchievementAndUnlockTime(string id, out bool achieved, out uint unlockTime)
        {
            achieved = Unlocked.TryGetValue(id, out unlockTime);
            return Known(id);
        }
        public static bool SetAchievement(string id)
        {
            // Steam returns false here until RequestCurrentStats has completed through its
            // callback. This stub accepts any known id at once.
            if (!Known(id)) return false;
            if (!Unlocked.ContainsKey(id)) Unlocked[id] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return true;
        }
        public static bool StoreStats()
        {
            // Steam answers StoreStats with a UserStatsStored_t callback. This stub writes the
            // file and posts nothing.
            File.WriteAllText(File_, Newtonsoft.Json.JsonConvert.SerializeObject(Unlocked));
            return true;
        }
        public static uint GetNumAchievements() => (uint)List.Count;
        public static string GetAchievementName(uint i) => i < List.Count ? (string)List[(int)i]["id"] : "";
        public static string GetAchievementDisplayAttribute(string id, string key) =>
            (string)List.FirstOrDefault(a => (string)a["id"] == id)?[key] ?? "";
    }
}
