/// <summary>
/// The GAME_SETTINGS property of the backend.
/// </summary>
[System.Serializable]
public class GameSettings
{
    public int appVersion;
    public int adsFrequency;
}
