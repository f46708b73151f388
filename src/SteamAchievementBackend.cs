/// <summary>
/// Two IAchievementBackend implementations: one logs the id to the console, the other passes it to
/// SteamAchievementHelper.
/// </summary>
public class DummyAchievementBackend : IAchievementBackend
{
    public void Unlock(string id)
    {
        UnityEngine.Debug.Log($"[ACH] UNLOCK: {id}");
    }
}

public class SteamAchievementBackend : IAchievementBackend
{
    public void Unlock(string id)
    {
        SteamAchievementHelper.UnlockAchievement(id);
    }
}
