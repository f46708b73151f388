/// <summary>
/// Where AchievementManager sends an unlock.
/// </summary>
public interface IAchievementBackend
{
    void Unlock(string id);
}
