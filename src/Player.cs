/// <summary>
/// The signed-in account and its profile scriptData. language and country stay null until set.
/// </summary>
[System.Serializable]
public class Player
{
    /// <summary>
    /// Starts empty rather than null; PictureCtrl also puts a loaded picture on the profile when
    /// the picture's player id equals this.
    /// </summary>
    public string userId = string.Empty;
    public string displayName;
    public string email;
    public string fbid;
    public int appVersion;
    public string country;
    public string language;
    public bool vip;
    public string vipEnd = string.Empty;
    public int review;
    public int played;
    public int wins;
    public int randomPlayed;
    public int randomWins;
    public int pointsWon;
    public int highScore;
    public string profileImage;
    public int consecutiveWins;
    public int consecutiveEasyWins;
    public int consecutiveMediumWins;
    public int consecutiveHardWins;
    public int cleanSheets;
    public int comeBacks;
    public int doubles;
    /// <summary>
    /// PushCtrl sends the device token to the backend only when it differs from this value, and
    /// then stores it here.
    /// </summary>
    public string pushToken;
    public int remindDouble;
    public int remindTripple;
    public int bonus;
    public bool autoDelete;
    public bool leadNotifications;
    public bool gameIntro;
    public bool gameMenuIntro;
    /// <summary>
    /// ListMenuIntroCtrl sets this when its tour starts; once it is true, WelcomeCtrl.CloseWelcome
    /// opens the games without the tour.
    /// </summary>
    public bool listMenuIntro;
    public bool fullRegistered;
    public bool fbVIP;
}
