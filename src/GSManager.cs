using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps the GameSparks requests. Each public call sends one request and reports back through its
/// own event, with ResponseData carrying either data or errors plus hasErrors. Events are raised
/// only if someone is subscribed, so handlers must be attached before the call. Several calls also
/// write directly into the menu, game, friends, search, chat and leaderboard controllers.
/// </summary>
public class GSManager : MonoBehaviour
{
    /// <summary>
    /// Server push messages arrive through static SDK listeners. Invites and turns taken by the
    /// opponent reach this component only through these two.
    /// </summary>
    private void OnEnable()
    {
        ChallengeIssuedMessage.Listener += onChallengeIssuedMessage;
        ChallengeTurnTakenMessage.Listener += onChallengeTurnTakenMessage;
    }

    private void OnDisable()
    {
        ChallengeIssuedMessage.Listener -= onChallengeIssuedMessage;
        ChallengeTurnTakenMessage.Listener -= onChallengeTurnTakenMessage;
    }

    public event OnGetInviteResponse onGetInviteResponse;
    public delegate void OnGetInviteResponse(ResponseData data);
    /// <summary>
    /// The invite message is passed on raw as ResponseData.data; nothing is parsed here.
    /// </summary>
    void onChallengeIssuedMessage(GSMessage message)
    {
        if (onGetInviteResponse != null)
        {
            onGetInviteResponse(new ResponseData { data = message });
        }
    }

    public event OnGetSettingsResponse onGetSettingsResponse;
    public delegate void OnGetSettingsResponse(ResponseData data);
    /// <summary>
    /// The GAME_SETTINGS property must hold the platform's app version (appVersionIOS on iOS,
    /// appVersionAndroid elsewhere) and adsFrequency as integers. .Value throws on any that is
    /// missing, and then no event is raised.
    /// </summary>
    public void GetSettings()
    {
        new GetPropertyRequest()
            .SetPropertyShortCode("GAME_SETTINGS")
            .Send((response) => {
                if(!response.HasErrors)
                {
                    GameSettings GameSettings = new GameSettings();
#if UNITY_IOS
                    GameSettings.appVersion = response.BaseData.GetObject("property").GetInt("appVersionIOS").Value;
#else
                    GameSettings.appVersion = response.BaseData.GetObject("property").GetInt("appVersionAndroid").Value;
#endif
                    GameSettings.adsFrequency = response.BaseData.GetObject("property").GetInt("adsFrequency").Value;

                    if (onGetSettingsResponse != null)
                    {
                        onGetSettingsResponse(new ResponseData { data = GameSettings });
                    }
                } else
                {
                    if (onGetSettingsResponse != null)
                    {
                        onGetSettingsResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    /// <summary>
    /// Copies the server profile onto player and then makes it the global DBData.Get.player, so
    /// handlers that run afterwards already see it. Every GetInt and GetBoolean here is followed by
    /// .Value, which throws if the key is missing, so the server must send every one of these
    /// fields.
    /// </summary>
    public void PlayerScriptData(GSData data, Player player)
    {
        player.email = data.GetString("email");
        player.appVersion = data.GetInt("appversion").Value;
        player.country = data.GetString("country");
        player.language = data.GetString("language");
        player.vip = data.GetBoolean("vip").Value;
        player.vipEnd = data.GetString("vipEnd");
        player.review = data.GetInt("review").Value;
        player.played = data.GetInt("played").Value;
        player.wins = data.GetInt("wins").Value;
        player.randomPlayed = data.GetInt("randomPlayed").Value;
        player.randomWins = data.GetInt("randomWins").Value;
        player.pointsWon = data.GetInt("pointsWon").Value;
        player.highScore = data.GetInt("highScore").Value;
        player.profileImage = data.GetString("profileImage");
        player.consecutiveWins = data.GetInt("consecutiveWins").Value;
        player.consecutiveEasyWins = data.GetInt("consecutiveEasyWins").Value;
        player.consecutiveMediumWins = data.GetInt("consecutiveMediumWins").Value;
        player.consecutiveHardWins = data.GetInt("consecutiveHardWins").Value;
        player.cleanSheets = data.GetInt("cleanSheets").Value;
        player.comeBacks = data.GetInt("comeBacks").Value;
        player.doubles = data.GetInt("doubles").Value;
        player.pushToken = data.GetString("pushToken");
        player.remindDouble = data.GetInt("remindDouble").Value;
        player.remindTripple = data.GetInt("remindTripple").Value;
        player.bonus = data.GetInt("bonus").Value;
        player.autoDelete = data.GetBoolean("autoDelete").Value;
        player.leadNotifications = data.GetBoolean("leadNotifications").Value;
        player.gameIntro = data.GetBoolean("gameIntro").Value;
        player.gameMenuIntro = data.GetBoolean("gameMenuIntro").Value;
        player.listMenuIntro = data.GetBoolean("listMenuIntro").Value;
        player.fullRegistered = data.GetBoolean("fullRegistered").Value;
        player.fbVIP = data.GetBoolean("fbVIP").Value;

        // The global player object is replaced, not merged. Any reference held to the previous
        // instance keeps the old values.
        DBData.Get.player = player;
    }

    //REGISTER DEVICE
    public event OnRegisterDeviceResponse onRegisterDeviceResponse;
    public delegate void OnRegisterDeviceResponse(ResponseData data, bool displayTaken, string displaySuggest);
    /// <summary>
    /// Authenticates by device rather than by password, using the chosen username as the display
    /// name. The handler also receives whether the name was taken and the server's suggestion.
    /// </summary>
    public void RegisterDevice(string json)
    {
        ParamSignUp param = JsonUtility.FromJson<ParamSignUp>(json);

        GSRequestData thisScriptData = new GSRequestData();
        // The server gets an empty email and full=false here, whereas RegisterPlayer sends the
        // real email and full=true.
        thisScriptData.Add("email", string.Empty);
        thisScriptData.Add("appversion", APICtrl.Get.shortVersion);
        thisScriptData.Add("country", LangCtrl.currCountry);
        thisScriptData.Add("language", LangCtrl.currLang);
        thisScriptData.Add("username", param.username);
        thisScriptData.Add("full", false);

        new DeviceAuthenticationRequest()
            .SetDisplayName(param.username)
            .SetScriptData(thisScriptData)
            .Send((response) => {
                if(!response.HasErrors)
                {
                    Player player = new Player();

                    player.userId = response.UserId;
                    player.displayName = response.DisplayName;
                    // Only holds until PlayerScriptData below replaces it with the server's email.
                    player.email = param.email;
                    player.appVersion = APICtrl.Get.shortVersion;
                    player.country = LangCtrl.currCountry;
                    player.language = LangCtrl.currLang;

                    bool displayNameTaken = false;
                    string displaySuggest = string.Empty;
                    // displaySuggest is read only when the server sets DisplayNameTaken; otherwise
                    // the handler gets false and an empty string.
                    if(response.ScriptData.GetBoolean("DisplayNameTaken").HasValue)
                    {
                        displayNameTaken = response.ScriptData.GetBoolean("DisplayNameTaken").Value;
                        displaySuggest = response.ScriptData.GetString("DisplayNameSuggest");
                    }
                    // RegOpt and its scriptData must be present, or the next access throws before
                    // any event is raised. Boards, by contrast, is optional.
                    GSData regOpt = response.ScriptData.GetGSData("RegOpt");
                    GSData scriptData = regOpt.GetGSData("scriptData");

                    // This overwrites the email, appVersion, country and language set above with
                    // the server's values, and replaces DBData.Get.player. Of the local fields,
                    // only userId and displayName survive.
                    PlayerScriptData(scriptData, player);

                    // Board totals go straight onto the menu labels as strings. When Boards is
                    // missing, the labels keep their old text.
                    if(response.ScriptData.GetGSData("Boards") != null)
                    {
                        GSData Boards = response.ScriptData.GetGSData("Boards");
                        MenuScreenCtrl.Get.dayPoints.text = Boards.GetString("daily");
                        MenuScreenCtrl.Get.weekPoints.text = Boards.GetString("weekly");
                        MenuScreenCtrl.Get.monthPoints.text = Boards.GetString("monthly");
                        MenuScreenCtrl.Get.yearPoints.text = Boards.GetString("yearly");
                    }

                    print("DISPLAYSUGGEST: " + displaySuggest);

                    if (onRegisterDeviceResponse != null)
                    {
                        onRegisterDeviceResponse(new ResponseData { data = player }, displayNameTaken, displaySuggest);
                    }
                } else
                {
                    if (onRegisterDeviceResponse != null)
                    {
                        // On failure the name flags are always false and empty.
                        onRegisterDeviceResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors }, false, string.Empty);
                    }
                }
            });
    }

    //UPDATE REGISTRATION
    public event OnUpdateRegistrationResponse onUpdateRegistrationResponse;
    public delegate void OnUpdateRegistrationResponse(ResponseData data);
    /// <summary>
    /// The same JSON is parsed twice: into ParamSignUp for the local email, and whole as the
    /// event's data attribute. The local player is marked fully registered only after the server
    /// accepts.
    /// </summary>
    public void UpdateRegistration(string json)
    {
        ParamSignUp param = JsonUtility.FromJson<ParamSignUp>(json);
        GSRequestData scriptData = new GSRequestData(json);

        new LogEventRequest()
            .SetEventKey("updateRegistration")
            .SetEventAttribute("data", scriptData)
            .Send((response) => 
            {
                if (!response.HasErrors)
                {
                    // DBData.Get.player must already be set by an earlier sign-in, since it is
                    // written to here.
                    DBData.Get.player.email = param.email;
                    DBData.Get.player.fullRegistered = true;

                    if (onUpdateRegistrationResponse != null)
                    {
                        onUpdateRegistrationResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdateRegistrationResponse != null)
                    {
                        onUpdateRegistrationResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnGetUserResponse onGetUserResponse;
    public delegate void OnGetUserResponse(ResponseData data);
    /// <summary>
    /// Loads the signed-in account. Unlike device sign-in and login, the profile fields come
    /// straight from ScriptData, not from RegOpt. The newplayer flag in the JSON decides whether
    /// FBC receives the display name.
    /// </summary>
    public void GetUser(string json)
    {
        userGet thisUser = JsonUtility.FromJson<userGet>(json);

        new AccountDetailsRequest().Send((response) =>
        {

            if (!response.HasErrors)
            {
                Player player = new Player();
                player.userId = response.UserId;
                player.displayName = response.DisplayName;

                // fbid is set only when the account has an "FB" external id; otherwise it keeps
                // the Player default.
                if(response.ExternalIds.GetString("FB") != null)
                {
                    player.fbid = response.ExternalIds.GetString("FB");
                }

                // Achievements are stored globally before the player is built, independent of the
                // event subscribers.
                DBData.Get.playerAchievements = response.Achievements;

                PlayerScriptData(response.ScriptData, player);

                if (response.ScriptData.GetGSData("Boards") != null)
                {
                    GSData Boards = response.ScriptData.GetGSData("Boards");
                    MenuScreenCtrl.Get.dayPoints.text = Boards.GetString("daily");
                    MenuScreenCtrl.Get.weekPoints.text = Boards.GetString("weekly");
                    MenuScreenCtrl.Get.monthPoints.text = Boards.GetString("monthly");
                    MenuScreenCtrl.Get.yearPoints.text = Boards.GetString("yearly");
                }

                if(thisUser.newplayer)
                {
                    FBC.Get.NewUsername(response.DisplayName);
                }

                if (onGetUserResponse != null)
                {
                    onGetUserResponse(new ResponseData { data = player });
                }
            } else
            {
                if (onGetUserResponse != null)
                {
                    onGetUserResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                }
            }
        });
    }

    public event OnRegisterResponse onRegisterResponse;
    public delegate void OnRegisterResponse(ResponseData data);
    /// <summary>
    /// Creates a username and password account with full=true, using the username as the display
    /// name. Unlike the other sign-in paths, it does not call PlayerScriptData, so
    /// DBData.Get.player is not set here.
    /// </summary>
    public void RegisterPlayer(string json)
    {
        ParamSignUp param = JsonUtility.FromJson<ParamSignUp>(json);
        GSRequestData thisScriptData = new GSRequestData();
        thisScriptData.Add("email", param.email);
        thisScriptData.Add("appversion", APICtrl.Get.shortVersion);
        thisScriptData.Add("country", LangCtrl.currCountry);
        thisScriptData.Add("language", LangCtrl.currLang);
        thisScriptData.Add("full", true);

        new RegistrationRequest()
            .SetDisplayName(param.username)
            .SetPassword(param.password)
            .SetUserName(param.username)
            .SetScriptData(thisScriptData)
            .Send((response) => {
                if(!response.HasErrors)
                {
                    Player player = new Player();
                    player.userId = response.UserId;
                    player.displayName = response.DisplayName;
                    player.email = param.email;
                    player.appVersion = APICtrl.Get.shortVersion;
                    player.country = LangCtrl.currCountry;
                    player.language = LangCtrl.currLang;

                    if(onRegisterResponse != null)
                    {
                        onRegisterResponse(new ResponseData { data = player });
                    }
                } else
                {
                    if (onRegisterResponse != null)
                    {
                        onRegisterResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    //LOGIN PLAYER
    public event OnLoginResponse onLoginResponse;
    public delegate void OnLoginResponse(ResponseData data);
    /// <summary>
    /// With reset set, the same login also carries a password reset: action resetPassword plus the
    /// token and new password. Otherwise action is an empty string. Username and password are sent
    /// in both cases.
    /// </summary>
    public void LoginPlayer(string json)
    {
        ParamLogIn param = JsonUtility.FromJson<ParamLogIn>(json);
        GSRequestData thisData = new GSRequestData();
        if (param.reset)
        {
            thisData.Add("action", "resetPassword");
            thisData.Add("token", param.token);
            thisData.Add("password", param.newpassword);
            print("LETS RESET");
        } else
        {
            thisData.Add("action", string.Empty);
        }

        new AuthenticationRequest()
            .SetUserName(param.username)
            .SetPassword(param.password)
            .SetScriptData(thisData)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    Player player = new Player();
                    player.userId = response.UserId;
                    player.displayName = response.DisplayName;

                    GSData RegOpt = response.ScriptData.GetGSData("RegOpt");
                    GSData scriptData = RegOpt.GetGSData("scriptData");
                    // Like registration, this needs RegOpt.scriptData and replaces
                    // DBData.Get.player before onLoginResponse fires.
                    PlayerScriptData(scriptData, player);

                    if (onLoginResponse != null)
                    {
                        onLoginResponse(new ResponseData { data = player });
                    }
                } else
                {
                    if (onLoginResponse != null)
                    {
                        onLoginResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    //LOGOUT PLAYER
    public event OnLogoutResponse onLogoutResponse;
    public delegate void OnLogoutResponse(ResponseData data);
    /// <summary>
    /// GS.Reset runs only after the server confirms the session end. On error the SDK state is left
    /// as it was.
    /// </summary>
    public void LogoutPlayer()
    {
        // Durable, so the SDK keeps the request queued until it can be delivered.
        new EndSessionRequest()
            .SetDurable(true)
            .Send((response) => {
                if(!response.HasErrors)
                {
                    GS.Reset();

                    if(onLogoutResponse != null)
                    {
                        onLogoutResponse(new ResponseData { data = response });
                    }
                } else
                {
                    if (onLogoutResponse != null)
                    {
                        onLogoutResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnFindRandomGameResponse onFindRandomGameResponse;
    public delegate void OnFindRandomGameResponse(ResponseData data, string action);
    /// <summary>
    /// endTime comes from DBData's timestamp helper and is sent with the search.
    /// </summary>
    public void FindRandomGame()
    {
        new LogEventRequest()
            .SetEventKey("findRandomGames")
            .SetEventAttribute("endTime", DBData.Get.TimeStamp("endTime"))
            .Send((response) => {
                if(!response.HasErrors)
                {
                    string thisAction = string.Empty;
                    GSData scriptData = response.BaseData.GetGSData("scriptData");
                    // A reply without scriptData is reported as "createdGame"; otherwise the
                    // server's action string is passed on. On error the action is null.
                    if (response.BaseData.GetGSData("scriptData") == null)
                    {
                        thisAction = "createdGame";
                    } else
                    {
                        thisAction = scriptData.GetString("action");
                    }

                    if (onFindRandomGameResponse != null)
                    {
                        onFindRandomGameResponse(new ResponseData { data = response }, thisAction);
                    }
                } else
                {
                    if (onFindRandomGameResponse != null)
                    {
                        onFindRandomGameResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors }, null);
                    }
                }
            });
    }

    //GET CURRENT GAMES
    public event OnGetGamesResponse onGetGamesResponse;
    public delegate void OnGetGamesResponse(ResponseData data, bool refresh);
    /// <summary>
    /// Rebuilds a Game for each running challenge and fills allGames, then raises
    /// onGetGamesResponse with refresh passed back. The event fires only after allGames has been
    /// updated.
    /// </summary>
    public void GetGames(bool refresh)
    {
        // At most 50 running challenges are fetched; any beyond that do not appear.
        new ListChallengeRequest()
            .SetShortCode("quency")
            .SetState("RUNNING")
            .SetEntryCount(50)
            .Send((response) => {
                if(!response.HasErrors)
                {
                    foreach(ListChallengeResponse._Challenge challenge in response.ChallengeInstances)
                    {
                        Game thisGame = new Game();
                        thisGame.bagTiles = new List<Tile>();
                        thisGame.usedTiles = new List<Tile>();
                        thisGame.playerTiles = new List<Tile>();
                        thisGame.boardFields = new List<BoardField>();
                        thisGame.tempBoardFields = new List<BoardField>();
                        thisGame.abandonTiles = new List<Tile>();

                        thisGame.challengeId = challenge.ChallengeId;
                        thisGame.whosTurn = challenge.NextPlayer;

                        GSData scriptData = challenge.ScriptData;

                        thisGame.newTilePlacement = scriptData.GetInt("newTilePlacement").Value;
                        thisGame.runningPoints = scriptData.GetInt("runningPoints").Value;
                        thisGame.firstCombi = scriptData.GetBoolean("firstCombi").Value;
                        thisGame.firstCombiOwner = scriptData.GetString("firstCombiOwner");
                        thisGame.hasDouble = scriptData.GetString("double");
                        thisGame.cleanSheet = scriptData.GetString("cleanSheet");
                        thisGame.comeBack = scriptData.GetString("comeBack");
                        thisGame.winner = scriptData.GetString("winner");
                        thisGame.nextTurn = scriptData.GetString("nextTurn");
                        thisGame.friendsId = scriptData.GetString("friendsId");
                        thisGame.deletedBy = scriptData.GetString("deletedBy");
                        thisGame.isThief = scriptData.GetBoolean("isThief").Value;
                        thisGame.isRandom = scriptData.GetBoolean("isRandom").Value;
                        thisGame.isShaken = scriptData.GetBoolean("isShaken").Value;
                        GSData removedTile = scriptData.GetGSData("removedTile");
                        // scriptData must always carry a removedTile object. The switch fields are
                        // filled only when the removed tile belongs to the current player;
                        // otherwise they keep the Game defaults.
                        if (removedTile.GetString("playerId") == DBData.Get.player.userId)
                        {
                            thisGame.switchTile = true;
                            thisGame.switchPlacement = removedTile.GetInt("invPlacement").Value;
                            GSData thisRemovedTile = removedTile.GetGSData("removedTile");
                            thisGame.switchID = thisRemovedTile.GetInt("id").Value;
                            thisGame.switchNumber = thisRemovedTile.GetString("number");
                            thisGame.switchColor = thisRemovedTile.GetString("color");
                        }

                        //bag tiles
                        List<GSData> bagTiles = scriptData.GetGSDataList("bagTiles");
                        //used tiles
                        List<GSData> usedTiles = scriptData.GetGSDataList("usedTiles");
                        //board tiles
                        List<GSData> boardTiles = scriptData.GetGSDataList("boardTiles");
                        //temp board tiles
                        List<GSData> tempBoardTiles = scriptData.GetGSDataList("tempBoardTiles");
                        //your tiles
                        List<GSData> playerTiles = scriptData.GetGSData("playerTiles").GetGSDataList(DBData.Get.player.userId);
                        //abandon tiles
                        List<GSData> abandonTiles = scriptData.GetGSDataList("abandonTiles");
                        //combi tiles
                        thisGame.combiTiles = scriptData.GetIntList("combiTiles");

                        //RETRIEVE BAG TILES AND SAVE IN GAME VARIABLE
                        foreach (GSData thisBagTiles in bagTiles)
                        {
                            Tile newTile = new Tile();

                            newTile.id = thisBagTiles.GetInt("id").Value;
                            newTile.color = thisBagTiles.GetString("color");
                            newTile.number = thisBagTiles.GetString("number");

                            thisGame.bagTiles.Add(newTile);
                        }

                        //RETRIEVE USED TILES AND SAVE IN GAME VARIABLE
                        foreach (GSData thisUsedTiles in usedTiles)
                        {
                            Tile newTile = new Tile();

                            newTile.id = thisUsedTiles.GetInt("id").Value;
                            newTile.color = thisUsedTiles.GetString("color");
                            newTile.number = thisUsedTiles.GetString("number");

                            thisGame.usedTiles.Add(newTile);
                        }

                        //RETRIEVE PLAYER TILES AND SAVE IN GAME VARIABLE
                        foreach (GSData thisPlayerTiles in playerTiles)
                        {
                            Tile newTile = new Tile();

                            newTile.id = thisPlayerTiles.GetInt("id").Value;
                            newTile.color = thisPlayerTiles.GetString("color");
                            newTile.number = thisPlayerTiles.GetString("number");

                            thisGame.playerTiles.Add(newTile);
                        }

                        //RETRIEVE BOARD TILES AND SAVE IN GAME VARIABLE
                        foreach (GSData thisBoardTiles in boardTiles)
                        {
                            BoardField newTile = new BoardField();

                            newTile.id = thisBoardTiles.GetInt("id").Value;
                            newTile.color = thisBoardTiles.GetString("color");
                            newTile.number = thisBoardTiles.GetInt("number").Value;
                            newTile.owner = thisBoardTiles.GetString("owner");
                            newTile.locked = thisBoardTiles.GetBoolean("locked").Value;
                            newTile.combi = thisBoardTiles.GetBoolean("combi").Value;

                            thisGame.boardFields.Add(newTile);
                        }

                        //RETRIEVE TEMP BOARD TILES AND SAVE IN GAME VARIABLE
                        foreach (GSData thisTempBoardTiles in tempBoardTiles)
                        {
                            BoardField newTile = new BoardField();

                            newTile.id = thisTempBoardTiles.GetInt("id").Value;
                            newTile.color = thisTempBoardTiles.GetString("color");
                            newTile.number = thisTempBoardTiles.GetInt("number").Value;
                            newTile.owner = thisTempBoardTiles.GetString("owner");
                            newTile.locked = thisTempBoardTiles.GetBoolean("locked").Value;
                            newTile.combi = thisTempBoardTiles.GetBoolean("combi").Value;

                            thisGame.tempBoardFields.Add(newTile);
                        }

                        //GET OPPONENT OF THIS CHALLENGE
                        foreach (ListChallengeResponse._Challenge._PlayerDetail accepted in challenge.Accepted)
                        {
                            // Takes the last accepted player whose id differs from the current
                            // user, which for a two-player challenge is the opponent. oppId stays
                            // null while only the current player has accepted.
                            if (accepted.Id != DBData.Get.player.userId)
                            {
                                thisGame.oppName = accepted.Name;
                                thisGame.oppId = accepted.Id;
                            }
                        }

                        // A game with no opponent yet is left out of the list entirely.
                        // playerStats is read only here because it is looked up by both player
                        // ids.
                        if (thisGame.oppId != null)
                        {
                            GSData playerStats = scriptData.GetGSData("playerStats");
                            thisGame.playerCombi = playerStats.GetGSData(DBData.Get.player.userId).GetInt("combi").Value;
                            thisGame.hasShaken = playerStats.GetGSData(DBData.Get.player.userId).GetBoolean("shake").Value;
                            thisGame.hasMessage = playerStats.GetGSData(DBData.Get.player.userId).GetBoolean("message").Value;
                            thisGame.oppCombi = playerStats.GetGSData(thisGame.oppId).GetInt("combi").Value;
                            thisGame.oppWarning = playerStats.GetGSData(thisGame.oppId).GetInt("warning").Value;
                            thisGame.oppPicture = playerStats.GetGSData(thisGame.oppId).GetString("picture");
                            thisGame.oppToken = playerStats.GetGSData(thisGame.oppId).GetString("token");
                            thisGame.oppCountry = playerStats.GetGSData(thisGame.oppId).GetString("country");
                            thisGame.oppLanguage = playerStats.GetGSData(thisGame.oppId).GetString("lang");
                            thisGame.status = playerStats.GetGSData(DBData.Get.player.userId).GetString("status");
                            thisGame.lockedPoints = playerStats.GetGSData(DBData.Get.player.userId).GetInt("gamepoints").Value;

                            // Games this player deleted stay hidden. With refresh, entries with
                            // the same challengeId are replaced in place and a game not already in
                            // allGames is not added. Without refresh every game is appended, so
                            // allGames must be empty beforehand or games appear twice.
                            if (scriptData.GetString("deletedBy") != DBData.Get.player.userId)
                            {
                                if (refresh)
                                {
                                    for (int i = 0; i < MenuScreenCtrl.Get.allGames.Count; i++)
                                    {
                                        if (MenuScreenCtrl.Get.allGames[i].challengeId == thisGame.challengeId)
                                        {
                                            MenuScreenCtrl.Get.allGames[i] = thisGame;
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    MenuScreenCtrl.Get.allGames.Add(thisGame);
                                }
                            }
                        }
                    }

                    if(onGetGamesResponse != null)
                    {
                        onGetGamesResponse(new ResponseData { data = response }, refresh);
                    }
                } else
                {
                    if(onGetGamesResponse != null)
                    {
                        onGetGamesResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors }, refresh);
                    }
                }
            });
    }

    public event OnGetInvitesResponse onGetInvitesResponse;
    public delegate void OnGetInvitesResponse(ResponseData data);
    /// <summary>
    /// invitesList is cleared only on success, so a failed call keeps the previous invites.
    /// </summary>
    public void GetInvites()
    {
        new LogEventRequest()
            .SetEventKey("getInvites")
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    List<GSData> invitesReturned = response.ScriptData.GetGSDataList("invitesReturn");
                    MenuScreenCtrl.Get.invitesList.Clear();
                    foreach (GSData thisInviteData in invitesReturned)
                    {
                        Invites invite = new Invites();

                        invite.challengeId = thisInviteData.GetString("inviteId");
                        invite.oppId = thisInviteData.GetString("challengerId");
                        invite.oppName = thisInviteData.GetString("challengerName");

                        if (!MenuScreenCtrl.Get.invitesList.Contains(invite))
                        {
                            MenuScreenCtrl.Get.invitesList.Add(invite);
                        }
                    }

                    if (onGetInvitesResponse != null)
                    {
                        onGetInvitesResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onGetInvitesResponse != null)
                    {
                        onGetInvitesResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    /// <summary>
    /// Durable, so the SDK keeps it queued until delivered. Errors are only logged and no event is
    /// raised, so callers learn nothing of the result.
    /// </summary>
    public void AcceptChallenge(string challengeId)
    {
        new AcceptChallengeRequest()
            .SetChallengeInstanceId(challengeId)
            .SetMessage("You're goin down!")
            .SetDurable(true)
            .Send((response) => {
                if(response.HasErrors)
                {
                    Debug.Log(response.Errors);
                }
            });
    }

    /// <summary>
    /// Errors are only logged; no event is raised.
    /// </summary>
    public void DeclineChallenge(string challengeId)
    {
        new DeclineChallengeRequest()
            .SetChallengeInstanceId(challengeId)
            .Send((response) => {
                if(response.HasErrors)
                {
                    Debug.Log(response.Errors);
                }
            });
    }

    /// <summary>
    /// The upload coroutine runs on this component, so deactivating or destroying its GameObject
    /// stops it.
    /// </summary>
    public void GetUploadUrl()
    {
        new GetUploadUrlRequest()
            .Send((response) => {
                StartCoroutine(PictureCtrl.Get.UploadAFile(response.Url));
            });
    }

    //TAKE TURN (PLACE TILE BY TURN)
    public event OnTakeTurnResponse onTakeTurnResponse;
    
    public delegate void OnTakeTurnResponse(ResponseData data);
    /// <summary>
    /// The whole JSON is sent as the turn data and also parsed only to get challengeId. Not
    /// durable, so it is not queued for resend. Handlers receive the raw ScriptData in
    /// dataStringJson.
    /// </summary>
    public void TakeTurn(string json)
    {
        GameSend game = JsonUtility.FromJson<GameSend>(json);

        GSRequestData scriptData = new GSRequestData(json);

        new LogChallengeEventRequest()
            .SetChallengeInstanceId(game.challengeId)
            .SetEventKey("takeTurn")
            .SetDurable(false)
            .SetEventAttribute("data", scriptData)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    // TakeTurnReturn and its newTile must be present, or this throws before the
                    // handler runs.
                    GSData TakeTurnReturn = response.ScriptData.GetGSData("TakeTurnReturn");

                    GSData newTileRaw = TakeTurnReturn.GetGSData("newTile");
                    Tile newTile = JsonUtility.FromJson<Tile>(newTileRaw.JSON);

                    if (onTakeTurnResponse != null)
                    {
                        onTakeTurnResponse(new ResponseData { dataStringJson = response.ScriptData});
                    }
                }
                else
                {
                    if (onTakeTurnResponse != null)
                    {
                        onTakeTurnResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnUpdateLanguageResponse onUpdateLanguageResponse;
    public delegate void OnUpdateLanguageResponse(ResponseData data);
    public void UpdateLanguage(string language)
    {
        new LogEventRequest()
            .SetEventKey("updateLanguage")
            .SetEventAttribute("lang", language)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    if (onUpdateLanguageResponse != null)
                    {
                        onUpdateLanguageResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdateLanguageResponse != null)
                    {
                        onUpdateLanguageResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    /// <summary>
    /// Sent without any result handling: no event and no error check. The same applies to
    /// updateBonus, updateBonusReminder, friendOptions, testScore and awardBadge below.
    /// </summary>
    public void CloseExpiredGame(string challengeId)
    {
        new LogEventRequest()
            .SetEventKey("closeExpiredGame")
            .SetEventAttribute("challengeId", challengeId)
            .Send((response) => {
            });
    }

    //UPDATE PROFILE
    public event OnUpdateProfileResponse onUpdateProfileResponse;
    public delegate void OnUpdateProfileResponse(ResponseData data);
    /// <summary>
    /// The JSON is sent as the json attribute. On success handlers get the full response plus the
    /// server's Return block in dataStringJson.
    /// </summary>
    public void UpdateProfile(string json)
    {
        GSRequestData scriptData = new GSRequestData(json);

        new LogEventRequest()
            .SetEventKey("updateProfile")
            .SetEventAttribute("json", scriptData)
            .Send((response) => {
                if(!response.HasErrors)
                {
                    GSData Return = response.ScriptData.GetGSData("Return");

                    if (onUpdateProfileResponse != null)
                    {
                        onUpdateProfileResponse(new ResponseData { data = response, dataStringJson = Return});
                    }
                } else
                {
                    if (onUpdateProfileResponse != null)
                    {
                        onUpdateProfileResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    //UPDATE GAME
    public event OnUpdateGameResponse onUpdateGameResponse;
    public delegate void OnUpdateGameResponse(ResponseData data);
    public void UpdateGame(string json)
    {
        GSRequestData scriptData = new GSRequestData(json);

        new LogEventRequest()
            .SetEventKey("updateGameData")
            .SetEventAttribute("data", scriptData)
            .Send((response) => {
                if(!response.HasErrors)
                {
                    if (onUpdateGameResponse != null)
                    {
                        onUpdateGameResponse(new ResponseData { data = response });
                    }
                } else
                {
                    if (onUpdateGameResponse != null)
                    {
                        onUpdateGameResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    /// <summary>
    /// Raises onUpdateGameResponse, the same event UpdateGame uses, so handlers cannot tell which
    /// request answered.
    /// </summary>
    public void UpdateGameWhosTurn(string json)
    {
        GSRequestData scriptData = new GSRequestData(json);

        new LogEventRequest()
            .SetEventKey("updateGameWhosTurn")
            .SetEventAttribute("data", scriptData)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    if (onUpdateGameResponse != null)
                    {
                        onUpdateGameResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdateGameResponse != null)
                    {
                        onUpdateGameResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnUpdateCountryResponse onUpdateCountryResponse;
    public delegate void OnUpdateCountryResponse(ResponseData data);
    public void UpdateCountry(string country)
    {
        new LogEventRequest()
            .SetEventKey("updateCountry")
            .SetEventAttribute("country", country)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    if (onUpdateCountryResponse != null)
                    {
                        onUpdateCountryResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdateCountryResponse != null)
                    {
                        onUpdateCountryResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnUpdateVersionResponse onUpdateVersionResponse;
    public delegate void OnUpdateVersionResponse(ResponseData data);
    /// <summary>
    /// int.Parse runs before the request is built, so a version that is not a whole number in int
    /// range throws and nothing is sent.
    /// </summary>
    public void UpdateVersion(string version)
    {
        new LogEventRequest()
            .SetEventKey("updateVersion")
            .SetEventAttribute("version", int.Parse(version))
            .Send((response) => {
                if (!response.HasErrors)
                {
                    if (onUpdateVersionResponse != null)
                    {
                        onUpdateVersionResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdateVersionResponse != null)
                    {
                        onUpdateVersionResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnUpdatePictureResponse onUpdatePictureResponse;
    public delegate void OnUpdatePictureResponse(ResponseData data);
    public void UpdatePicture(string pictureId)
    {
        new LogEventRequest()
            .SetEventKey("updatePicture")
            .SetEventAttribute("picture", pictureId)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    if (onUpdatePictureResponse != null)
                    {
                        onUpdatePictureResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdatePictureResponse != null)
                    {
                        onUpdatePictureResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    //UPDATE GAME STATUS
    public event OnUpdateGameStatusResponse onUpdateGameStatusResponse;
    public delegate void OnUpdateGameStatusResponse(ResponseData data);
    public void UpdateGameStatus(string gameId)
    {
        new LogEventRequest()
            .SetEventKey("updateGameStatus")
            .SetEventAttribute("gameId", gameId)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    if (onUpdateGameStatusResponse != null)
                    {
                        onUpdateGameStatusResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdateGameStatusResponse != null)
                    {
                        onUpdateGameStatusResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnUpdateGameWarningResponse onUpdateGameWarningResponse;
    public delegate void OnUpdateGameWarningResponse(ResponseData data);
    public void UpdateGameWarning(string json)
    {
        GSRequestData scriptData = new GSRequestData(json);

        new LogEventRequest()
            .SetEventKey("updateGameWarning")
            .SetEventAttribute("json", scriptData)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    if (onUpdateGameWarningResponse != null)
                    {
                        onUpdateGameWarningResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdateGameWarningResponse != null)
                    {
                        onUpdateGameWarningResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnUpdatePushTokenResponse onUpdatePushTokenResponse;
    public delegate void OnUpdatePushTokenResponse(ResponseData data);
    public void UpdatePushToken(string token)
    {
        new LogEventRequest()
            .SetEventKey("updatePushToken")
            .SetEventAttribute("pushToken", token)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    if (onUpdatePushTokenResponse != null)
                    {
                        onUpdatePushTokenResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onUpdatePushTokenResponse != null)
                    {
                        onUpdatePushTokenResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnGetPlayerImageResponse onGetPlayerImageResponse;
    public delegate void OnGetPlayerImageResponse(ResponseData data, ParamImageGet imgParam);
    /// <summary>
    /// The local picture cache is used only for the current player's own non-game picture that is
    /// already cached. Every other case asks the server for the url. On error the handler gets null
    /// instead of the parameters.
    /// </summary>
    public void GetPlayerImageUrl(string json)
    {
        ParamImageGet param = JsonUtility.FromJson<ParamImageGet>(json);

        if (!param.gamePic && PictureCtrl.Get.playerImages.ContainsKey(param.playerId) && PictureCtrl.Get.playerImages != null && param.playerId == DBData.Get.player.userId)
        {
            StartCoroutine(PictureCtrl.Get.DoGetPlayerPic(param));
        }
        else
        {
            new LogEventRequest()
                .SetEventKey("getPicture")
                .SetEventAttribute("thisPlayerId", param.playerId)
                .Send((response) => {
                    if (!response.HasErrors)
                    {
                        GSData thisData = response.ScriptData.GetGSData("pictureReturn");

                        // The url is written into param, and that same object is handed to the
                        // handler.
                        param.urlId = thisData.GetString("url");

                        if (onGetPlayerImageResponse != null)
                        {
                            onGetPlayerImageResponse(new ResponseData { data = response }, param);
                        }
                    }
                    else
                    {
                        if (onGetPlayerImageResponse != null)
                        {
                            onGetPlayerImageResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors }, null);
                        }
                    }
                });
        }
    }

    public event OnGetFriendsResponse onGetFriendsResponse;
    public delegate void OnGetFriendsResponse(ResponseData data);
    /// <summary>
    /// friendsList is cleared only on success, so a failed call leaves the previous friends in
    /// place.
    /// </summary>
    public void GetFriends()
    {
        new LogEventRequest()
            .SetEventKey("getFriends")
            .Send((response) => {
                if (!response.HasErrors)
                {
                    List <GSData> playerFriends = response.ScriptData.GetGSDataList("playerFriends");
                    FriendsCtrl.Get.friendsList.Clear();
                    foreach (GSData thisFriend in playerFriends)
                    {
                        Friend theFriend = new Friend();

                        theFriend.friendsId = thisFriend.GetString("friendsId");
                        theFriend.friendId = thisFriend.GetString("friendId");
                        theFriend.friendName = thisFriend.GetString("friendName");
                        theFriend.friendImage = thisFriend.GetString("friendImage");
                        theFriend.friendToken = thisFriend.GetString("friendToken");
                        theFriend.played = thisFriend.GetInt("played").Value;
                        theFriend.wins = thisFriend.GetInt("wins").Value;
                        theFriend.pointsWon = thisFriend.GetInt("pointsWon").Value;
                        theFriend.pointsLost = thisFriend.GetInt("pointsLost").Value;
                        theFriend.friendCountry = thisFriend.GetString("friendCountry");

                        FriendsCtrl.Get.friendsList.Add(theFriend);
                    }

                    if (onGetFriendsResponse != null)
                    {
                        onGetFriendsResponse(new ResponseData { data = response});
                    }
                } else
                {
                    if (onGetFriendsResponse != null)
                    {
                        onGetFriendsResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnChallengeSentResponse onChallengeSentResponse;
    public delegate void OnChallengeSentResponse(ResponseData data);
    /// <summary>
    /// On success, if the server returns opponent data, a push invitation is sent from here. The
    /// handler also gets the raw ScriptData in dataStringJson.
    /// </summary>
    public void ChallengePlayer(string friendId)
    {
        new LogEventRequest()
            .SetEventKey("challengeFriend")
            .SetEventAttribute("oppId", friendId)
            .SetEventAttribute("endTime", DBData.Get.TimeStamp("endTime"))
            .Send((response) => {
                if (!response.HasErrors)
                {
                    GSData thisData = response.ScriptData.GetGSData("data");

                    if (thisData != null)
                    {
                        // Called with the opponent's language before the OPPTEXT entries are read
                        // below; keep that order.
                        LangCtrl.Get.GetOppLanguage(thisData.GetString("oppLang"));

                        // The push goes out only when the opponent has a push token. §_USERNAME_§
                        // in the subtitle becomes the current player's display name.
                        if (thisData.GetString("pushToken") != null)
                        {
                            PushCtrl.Get.PostPush(thisData.GetString("pushToken"), LangCtrl.OPPTEXT["game_invitation"], LangCtrl.OPPTEXT["game_invitation_sub"].Replace("§_USERNAME_§", DBData.Get.player.displayName), "Invite.mp3", 1);
                        }
                    }

                    if (onChallengeSentResponse != null)
                    {
                        onChallengeSentResponse(new ResponseData { data = response, dataStringJson = response.ScriptData});
                    }
                }
                else
                {
                    if (onChallengeSentResponse != null)
                    {
                        onChallengeSentResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    /// <summary>
    /// Applies a turn pushed by the server to the matching Game in allGames. The object is changed
    /// in place, so any screen holding the same instance sees the new state. friendsId, deletedBy,
    /// hasShaken, hasMessage and the switch-tile fields are not read here and keep the values
    /// GetGames gave them.
    /// </summary>
    private void onChallengeTurnTakenMessage(GSMessage message)
    {
        GSData challenge = message.BaseData.GetGSData("challenge");

        Game thisGame = new Game();
        foreach (Game game in MenuScreenCtrl.Get.allGames)
        {
            if(game.challengeId == challenge.GetString("challengeId"))
            {
                GSData scriptData = challenge.GetGSData("scriptData");

                game.whosTurn = challenge.GetString("nextPlayer");
                game.challengeId = challenge.GetString("challengeId");
                game.isThief = scriptData.GetBoolean("isThief").Value;
                game.isRandom = scriptData.GetBoolean("isRandom").Value;
                game.isShaken = scriptData.GetBoolean("isShaken").Value;
                game.newTilePlacement = scriptData.GetInt("newTilePlacement").Value;
                game.runningPoints = scriptData.GetInt("runningPoints").Value;
                game.firstCombi = scriptData.GetBoolean("firstCombi").Value;
                game.firstCombiOwner = scriptData.GetString("firstCombiOwner");
                game.hasDouble = scriptData.GetString("double");
                game.cleanSheet = scriptData.GetString("cleanSheet");
                game.comeBack = scriptData.GetString("comeBack");
                game.winner = scriptData.GetString("winner");
                game.runningPoints = scriptData.GetInt("runningPoints").Value;
                game.nextTurn = scriptData.GetString("nextTurn");

                //bag tiles
                List<GSData> bagTiles = scriptData.GetGSDataList("bagTiles");
                //used tiles
                List<GSData> usedTiles = scriptData.GetGSDataList("usedTiles");
                //board tiles
                List<GSData> boardTiles = scriptData.GetGSDataList("boardTiles");
                //temp board tiles
                List<GSData> tempBoardTiles = scriptData.GetGSDataList("tempBoardTiles");
                //your tiles
                List<GSData> playerTiles = scriptData.GetGSData("playerTiles").GetGSDataList(DBData.Get.player.userId);
                //abandon tiles
                List<GSData> abandonTiles = scriptData.GetGSDataList("abandonTiles");
                //combi tiles
                game.combiTiles = scriptData.GetIntList("combiTiles");

                // The lists are emptied before refilling so tiles from the previous turn don't
                // linger. They must already exist, as they do for games built by GetGames.
                game.bagTiles.Clear();
                game.playerTiles.Clear();
                game.usedTiles.Clear();
                game.boardFields.Clear();
                game.tempBoardFields.Clear();

                //RETRIEVE BAG TILES AND SAVE IN GAME VARIABLE
                foreach (GSData thisBagTiles in bagTiles)
                {
                    Tile newTile = new Tile();

                    newTile.id = thisBagTiles.GetInt("id").Value;
                    newTile.color = thisBagTiles.GetString("color");
                    newTile.number = thisBagTiles.GetString("number");

                    game.bagTiles.Add(newTile);
                }

                //RETRIEVE USED TILES AND SAVE IN GAME VARIABLE
                foreach (GSData thisUsedTiles in usedTiles)
                {
                    Tile newTile = new Tile();

                    newTile.id = thisUsedTiles.GetInt("id").Value;
                    newTile.color = thisUsedTiles.GetString("color");
                    newTile.number = thisUsedTiles.GetString("number");

                    game.usedTiles.Add(newTile);
                }

                //RETRIEVE PLAYER TILES AND SAVE IN GAME VARIABLE
                foreach (GSData thisPlayerTiles in playerTiles)
                {
                    Tile newTile = new Tile();

                    newTile.id = thisPlayerTiles.GetInt("id").Value;
                    newTile.color = thisPlayerTiles.GetString("color");
                    newTile.number = thisPlayerTiles.GetString("number");

                    game.playerTiles.Add(newTile);
                }

                //RETRIEVE BOARD TILES AND SAVE IN GAME VARIABLE
                foreach (GSData thisBoardTiles in boardTiles)
                {
                    BoardField newTile = new BoardField();

                    newTile.id = thisBoardTiles.GetInt("id").Value;
                    newTile.color = thisBoardTiles.GetString("color");
                    newTile.number = thisBoardTiles.GetInt("number").Value;
                    newTile.owner = thisBoardTiles.GetString("owner");
                    newTile.locked = thisBoardTiles.GetBoolean("locked").Value;
                    newTile.combi = thisBoardTiles.GetBoolean("combi").Value;

                    game.boardFields.Add(newTile);
                }

                //RETRIEVE TEMP BOARD TILES AND SAVE IN GAME VARIABLE
                foreach (GSData thisTempBoardTiles in tempBoardTiles)
                {
                    BoardField newTile = new BoardField();

                    newTile.id = thisTempBoardTiles.GetInt("id").Value;
                    newTile.color = thisTempBoardTiles.GetString("color");
                    newTile.number = thisTempBoardTiles.GetInt("number").Value;
                    newTile.owner = thisTempBoardTiles.GetString("owner");
                    newTile.locked = thisTempBoardTiles.GetBoolean("locked").Value;
                    newTile.combi = thisTempBoardTiles.GetBoolean("combi").Value;

                    game.tempBoardFields.Add(newTile);
                }

                //GET OPPONENT OF THIS CHALLENGE
                List<GSData> accepted = challenge.GetGSDataList("accepted");
                foreach (GSData thisAccepted in accepted)
                {
                    if (thisAccepted.GetString("id") != DBData.Get.player.userId)
                    {
                        game.oppName = thisAccepted.GetString("name");
                        game.oppId = thisAccepted.GetString("id");
                    }
                }

                // Without an opponent only a log line is written, and the opponent's stats keep
                // their previous values.
                if (game.oppId == null)
                {
                    Init.Log("LETS STOP THIS", true);
                }
                else
                {
                    GSData playerStats = scriptData.GetGSData("playerStats");
                    game.playerCombi = playerStats.GetGSData(DBData.Get.player.userId).GetInt("combi").Value;
                    game.oppCombi = playerStats.GetGSData(game.oppId).GetInt("combi").Value;
                    game.oppWarning = playerStats.GetGSData(game.oppId).GetInt("warning").Value;
                    game.oppPicture = playerStats.GetGSData(game.oppId).GetString("picture");
                    game.oppToken = playerStats.GetGSData(game.oppId).GetString("token");
                    game.oppCountry = playerStats.GetGSData(game.oppId).GetString("country");
                    game.oppLanguage = playerStats.GetGSData(game.oppId).GetString("lang");
                    game.status = playerStats.GetGSData(DBData.Get.player.userId).GetString("status");
                    game.lockedPoints = playerStats.GetGSData(DBData.Get.player.userId).GetInt("gamepoints").Value;
                }

                thisGame = game;
            }
        }

        // Inside a game, the list entry and the open game screen are updated. From the menu, the
        // whole list is republished instead.
        if (APICtrl.Get.insideGame)
        {
            Init.Log("Inside Game 1", false);
            for (int i = 0; i < MenuScreenCtrl.Get.allGames.Count; i++)
            {
                if (MenuScreenCtrl.Get.allGames[i].challengeId == challenge.GetString("challengeId"))
                {
                    MenuScreenCtrl.Get.allGames[i] = thisGame;
                }
            }

            // Only the game currently open on screen gets the popup and text updates; other games
            // change just their list entry.
            if (GameCtrl2.Get.thisGame.challengeId == challenge.GetString("challengeId"))
            {
                Init.Log("Inside Game 2", false);
                GameCtrl2.Get.thisGame = thisGame;
                // nextPlayer equal to the current user means the opponent has just played and it
                // is now this player's turn.
                if (challenge.GetString("nextPlayer") == DBData.Get.player.userId)
                {
                    Init.Log("Inside Game 3", false);
                    PopUp thisPop = new PopUp();
                    // The popup id is specific to each challenge: "turnTaken-" followed by the
                    // challenge id.
                    thisPop.id = "turnTaken-" + challenge.GetString("challengeId");
                    thisPop.type = "turnMessage";
                    // oppName comes from GameCtrl2.Get.thisGame, which was set to thisGame just
                    // before.
                    thisPop.headline = LangCtrl.TEXT["opponent_placed_tile"].Replace("§_USERNAME_§", GameCtrl2.Get.thisGame.oppName).ToUpper();
                    thisPop.content = LangCtrl.TEXT["opponent_placed_tile_sub"].ToUpper();
                    PopupCtrl.Get.OpenPop(thisPop);

                    GameCtrl2.Get.infoTitle.text = LangCtrl.TEXT["your_turn"].Replace("§_USERNAME_§", GameCtrl2.Get.thisGame.oppName).ToUpper();

                    // With more than one combi tile the shown score adds a combination bonus to
                    // the server's running points: 25 when firstCombi is set, 10 otherwise.
                    // Example: runningPoints 40 shows 65 or 50. With zero or one combi tile it
                    // shows 40 unchanged.
                    if (thisGame.combiTiles.Count > 1)
                    {
                        if (thisGame.firstCombi)
                        {
                            GameCtrl2.Get.runningPoints.text = (thisGame.runningPoints + 25).ToString();
                        }
                        else
                        {
                            GameCtrl2.Get.runningPoints.text = (thisGame.runningPoints + 10).ToString();
                        }
                    }
                    else
                    {
                        GameCtrl2.Get.runningPoints.text = thisGame.runningPoints.ToString();
                    }
                }
                else
                {
                    Init.Log("Inside Game 4", false);
                    GameCtrl2.Get.infoTitle.text = LangCtrl.TEXT["waiting_turn"].Replace("§_USERNAME_§", thisGame.oppName).ToUpper();
                    // Same bonus rule as the branch above: +25 for a first combination, +10
                    // otherwise, and only when combiTiles has more than one entry. The combi
                    // animation runs only in this branch, when the next turn is not the current
                    // player's.
                    if (thisGame.combiTiles.Count > 1)
                    {
                        if (thisGame.firstCombi)
                        {
                            GameCtrl2.Get.runningPoints.text = (thisGame.runningPoints + 25).ToString();
                        }
                        else
                        {
                            GameCtrl2.Get.runningPoints.text = (thisGame.runningPoints + 10).ToString();
                        }
                        Init.Log("Inside Game 5", false);
                        // Credits the combination to the current player's id and starts it with no
                        // delay.
                        GameCtrl2.Get.AnimateCombi(DBData.Get.player.userId, thisGame.combiTiles, 0f);
                    }
                    else
                    {
                        GameCtrl2.Get.runningPoints.text = thisGame.runningPoints.ToString();
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < MenuScreenCtrl.Get.allGames.Count; i++)
            {
                if (MenuScreenCtrl.Get.allGames[i].challengeId == challenge.GetString("challengeId"))
                {
                    MenuScreenCtrl.Get.allGames[i] = thisGame;
                }
            }

            MenuScreenCtrl.Get.PublishGames(true);
        }
    }

    public event OnUpdateUsernameResponse onUpdateUsernameResponse;
    public delegate void OnUpdateUsernameResponse(ResponseData data);
    /// <summary>
    /// Sends the new name with the current version, country and language.
    /// </summary>
    public void UpdateUsername(string username)
    {
        new LogEventRequest()
            .SetEventKey("changeUsername")
            .SetEventAttribute("uname", username)
            .SetEventAttribute("appversion", APICtrl.Get.shortVersion)
            .SetEventAttribute("country", LangCtrl.currCountry)
            .SetEventAttribute("language", LangCtrl.currLang)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    GSData thisData = response.ScriptData.GetGSData("response");
                    
                    // The local display name is taken from the argument, not from the reply, and
                    // only on success.
                    DBData.Get.player.displayName = username;

                    if (onUpdateUsernameResponse != null)
                    {
                        onUpdateUsernameResponse(new ResponseData { data = response, dataStringJson = thisData});
                    }
                }
                else
                {
                    if (onUpdateUsernameResponse != null)
                    {
                        onUpdateUsernameResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    public event OnSearchFriendsResponse onSearchFriendsResponse;
    public delegate void OnSearchFriendsResponse(ResponseData data);
    /// <summary>
    /// result is cleared only on success. Search rows carry friendPic and friendLang rather than
    /// the stats that GetFriends reads.
    /// </summary>
    public void SearchFriends(string q)
    {
        new LogEventRequest()
            .SetEventKey("searchFriends")
            .SetEventAttribute("q", q)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    List<GSData> returnSearch = response.ScriptData.GetGSDataList("friendsReturn");
                    SearchCtrl.Get.result.Clear();
                    foreach (GSData thisFriend in returnSearch)
                    {
                        Friend theFriend = new Friend();

                        theFriend.friendId = thisFriend.GetString("friendId");
                        theFriend.friendName = thisFriend.GetString("friendName");
                        theFriend.friendImage = thisFriend.GetString("friendPic");
                        theFriend.friendToken = thisFriend.GetString("friendToken");
                        theFriend.friendLang = thisFriend.GetString("friendLang");
                        theFriend.friendCountry = thisFriend.GetString("friendCountry");

                        SearchCtrl.Get.result.Add(theFriend);
                    }

                    if (onSearchFriendsResponse != null)
                    {
                        onSearchFriendsResponse(new ResponseData { data = response});
                    }
                }
                else
                {
                    if (onSearchFriendsResponse != null)
                    {
                        onSearchFriendsResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    /// <summary>
    /// int.Parse throws before anything is sent if bonus is not a whole number in int range.
    /// </summary>
    public void updateBonus(string bonus)
    {
        new LogEventRequest()
            .SetEventKey("updateBonus")
            .SetEventAttribute("bonus", int.Parse(bonus))
            .Send((response) =>
            {
            });
    }

    public void updateBonusReminder(string json)
    {
        GSRequestData scriptData = new GSRequestData(json);

        new LogEventRequest()
            .SetEventKey("updateBonusReminder")
            .SetEventAttribute("json", scriptData)
            .Send((response) =>
            {
            });
    }

    public void friendOptions(string json)
    {
        GSRequestData scriptData = new GSRequestData(json);

        new LogEventRequest()
            .SetEventKey("friendOptions")
            .SetEventAttribute("json", scriptData)
            .Send((response) =>
            {
            });
    }

    public void testScore()
    {
        new LogEventRequest()
        .SetEventKey("testScore")
        .Send((response) =>
        {
        });
    }

    /// <summary>
    /// Sent as an authentication with empty username and password. An error reply whose action is
    /// "complete" is treated as success; any other error shows the error object, and a reply
    /// without errors changes nothing.
    /// </summary>
    public void RequestPassword(string email)
    {

        GSRequestData thisScriptData = new GSRequestData();
        // The recovery mail texts are taken from the current language and sent with the request.
        thisScriptData.Add("emailText", LangCtrl.TEXT["recovery_email_text"]);
        thisScriptData.Add("emailHtml1", LangCtrl.TEXT["recovery_email_html1"]);
        thisScriptData.Add("emailHtml2", LangCtrl.TEXT["recovery_email_html2"]);
        thisScriptData.Add("action", "passwordRecoveryRequest");
        thisScriptData.Add("email", email);

        new AuthenticationRequest()
            .SetUserName(string.Empty)
            .SetPassword(string.Empty)
            .SetScriptData(thisScriptData)
            .Send((response) => {
                if (response.HasErrors)
                {
                    if(response.Errors.GetString("action") == "complete")
                    {
                        PopupCtrl.Get.whatPop.GetComponent<UsernamePopCtrl>().errorObject.SetActive(false);
                        PopupCtrl.Get.PopSlideCtrl(PopupCtrl.Get.req2);
                    } else
                    {
                        PopupCtrl.Get.whatPop.GetComponent<UsernamePopCtrl>().errorObject.SetActive(true);
                    }
                }
            });
    }

    public event OnGetLeaderboardResponse onGetLeaderboardResponse;
    public delegate void OnGetLeaderboardResponse(ResponseData data, string bType, string bPeriod);
    /// <summary>
    /// Clears the grid and list before the request, so they stay empty if it fails. The handler
    /// receives the board type and period back.
    /// </summary>
    public void GetLeaderboard(string json)
    {
        Init.Log("RequestLeaderboard!", true);

        List<GameObject> children = new List<GameObject>();
        // Rows are gathered first and destroyed afterwards. Unity removes destroyed objects at the
        // end of the frame, so leadGrid still lists them until then.
        foreach (Transform child in LeaderboardCtrl.Get.leadGrid.transform) children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));
        LeaderboardCtrl.Get.theList.Clear();

        ParamWhatBoard thisBoard = JsonUtility.FromJson<ParamWhatBoard>(json);

        string boardShortcode = string.Empty;
        // Any period other than week, month or year gets the daily headline.
        if (thisBoard.boardType == "personal")
        {
            if (thisBoard.boardPeriod == "week")
            {
                LeaderboardCtrl.Get.headLine.text = LangCtrl.TEXT["week_rank"];
                LeaderboardCtrl.Get.subText.text = LangCtrl.TEXT["personal"];
            }
            else if (thisBoard.boardPeriod == "month")
            {
                // Month and year headlines reuse week_rank by swapping out the localized word for
                // week. If a language's week_rank does not contain TEXT["week"] exactly, the week
                // headline shows instead.
                LeaderboardCtrl.Get.headLine.text = LangCtrl.TEXT["week_rank"].Replace(LangCtrl.TEXT["week"], LangCtrl.TEXT["month"]);
                LeaderboardCtrl.Get.subText.text = LangCtrl.TEXT["personal"];
            }
            else if (thisBoard.boardPeriod == "year")
            {
                LeaderboardCtrl.Get.headLine.text = LangCtrl.TEXT["week_rank"].Replace(LangCtrl.TEXT["week"], LangCtrl.TEXT["year"]);
                LeaderboardCtrl.Get.subText.text = LangCtrl.TEXT["personal"];
            }
            else
            {
                LeaderboardCtrl.Get.headLine.text = LangCtrl.TEXT["daily_rank"];
                LeaderboardCtrl.Get.subText.text = LangCtrl.TEXT["personal"];
            }
        }
        else
        {
            if (thisBoard.boardPeriod == "week")
            {
                LeaderboardCtrl.Get.headLine.text = LangCtrl.TEXT["week_rank"];
                // The "50" shown here must match SetEntryCount(50) on the global request below.
                LeaderboardCtrl.Get.subText.text = LangCtrl.TEXT["world_top"].Replace("§_RANK_§", "50");
            }
            else if (thisBoard.boardPeriod == "month")
            {
                LeaderboardCtrl.Get.headLine.text = LangCtrl.TEXT["week_rank"].Replace(LangCtrl.TEXT["week"], LangCtrl.TEXT["month"]);
                LeaderboardCtrl.Get.subText.text = LangCtrl.TEXT["world_top"].Replace("§_RANK_§", "50");
            }
            else if (thisBoard.boardPeriod == "year")
            {
                LeaderboardCtrl.Get.headLine.text = LangCtrl.TEXT["week_rank"].Replace(LangCtrl.TEXT["week"], LangCtrl.TEXT["year"]);
                LeaderboardCtrl.Get.subText.text = LangCtrl.TEXT["world_top"].Replace("§_RANK_§", "50");
            }
            else
            {
                LeaderboardCtrl.Get.headLine.text = LangCtrl.TEXT["daily_rank"];
                LeaderboardCtrl.Get.subText.text = LangCtrl.TEXT["world_top"].Replace("§_RANK_§", "50");
            }
        }

        // Only day, week, month and year produce a shortcode; any other period leaves it empty.
        if (thisBoard.boardPeriod == "day")
        {
            // The suffix comes from DBData's snapshot timestamp and selects the board for the
            // current period.
            boardShortcode = "dayRank.day." + DBData.Get.TimeStamp("snapshotDay");
        } else if (thisBoard.boardPeriod == "week")
        {
            boardShortcode = "weekRank.week." + DBData.Get.TimeStamp("snapshotWeek");
        } else if (thisBoard.boardPeriod == "month")
        {
            boardShortcode = "monthRank.month." + DBData.Get.TimeStamp("snapshotMonth");
        }
        else if (thisBoard.boardPeriod == "year")
        {
            boardShortcode = "yearRank.year." + DBData.Get.TimeStamp("snapshotYear");
        }

        // Stored so the leaderboard screen knows which board the rows belong to.
        LeaderboardCtrl.Get.period = thisBoard.boardPeriod;
        LeaderboardCtrl.Get.type = thisBoard.boardType;

        if (thisBoard.boardType == "personal")
        {
            // Personal boards show entries around the player (50 entries, includeFirst 24,
            // includeLast 25); the global board fetches the top 50.
            new AroundMeLeaderboardRequest()
            .SetLeaderboardShortCode(boardShortcode)
            .SetEntryCount(50)
            .SetIncludeFirst(24)
            .SetIncludeLast(25)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    foreach (AroundMeLeaderboardResponse._LeaderboardData entry in response.Data)
                    {
                        LeadBoard thisRanking = new LeadBoard();

                        // Each field is converted with ToString, so a null rank, id, name or
                        // country throws inside the callback.
                        thisRanking.rank = entry.Rank.ToString();
                        thisRanking.playerId = entry.UserId.ToString();
                        thisRanking.playerName = entry.UserName.ToString();
                        thisRanking.score = entry.GetNumberValue("score").ToString();
                        thisRanking.country = entry.Country.ToString();

                        LeaderboardCtrl.Get.theList.Add(thisRanking);
                    }

                    if (onGetLeaderboardResponse != null)
                    {
                        onGetLeaderboardResponse(new ResponseData { data = response }, thisBoard.boardType, thisBoard.boardPeriod);
                    }
                }
                else
                {
                    if (onGetLeaderboardResponse != null)
                    {
                        onGetLeaderboardResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors }, thisBoard.boardType, thisBoard.boardPeriod);
                    }
                }
            });
        } else
        {
            new LeaderboardDataRequest()
            .SetLeaderboardShortCode(boardShortcode)
            .SetEntryCount(50)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    foreach (LeaderboardDataResponse._LeaderboardData entry in response.Data)
                    {
                        LeadBoard thisRanking = new LeadBoard();

                        thisRanking.rank = entry.Rank.ToString();
                        thisRanking.playerId = entry.UserId.ToString();
                        thisRanking.playerName = entry.UserName.ToString();
                        thisRanking.score = entry.GetNumberValue("score").ToString();
                        thisRanking.country = entry.Country.ToString();

                        LeaderboardCtrl.Get.theList.Add(thisRanking);
                    }

                    if (onGetLeaderboardResponse != null)
                    {
                        onGetLeaderboardResponse(new ResponseData { data = response }, thisBoard.boardType, thisBoard.boardPeriod);
                    }
                }
                else
                {
                    if (onGetLeaderboardResponse != null)
                    {
                        onGetLeaderboardResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors }, thisBoard.boardType, thisBoard.boardPeriod);
                    }
                }
            });
        }
    }

    public void Awardbadge(string badge)
    {
        new LogEventRequest()
            .SetEventKey("awardBadge")
            .SetEventAttribute("badge", badge)
            .Send((response) =>
            {
            });
    }

    /// <summary>
    /// PublishGames runs as soon as the request is sent, before the server answers, and the reply
    /// is not checked.
    /// </summary>
    public void DeleteGame(string json)
    {
        GSRequestData scriptData = new GSRequestData(json);

        new LogEventRequest()
            .SetEventKey("deleteGame")
            .SetEventAttribute("data", scriptData)
            .Send((response) => {
            });


        MenuScreenCtrl.Get.PublishGames(true);
    }

    public event OnGetMessagesResponse onGetMessagesResponse;
    public delegate void OnGetMessagesResponse(ResponseData data);
    /// <summary>
    /// On success the message list is cleared first. When the reply has no thisChat, it stays
    /// empty.
    /// </summary>
    public void GetMessages(string challengeId)
    {
        new LogEventRequest()
            .SetEventKey("getChallengemessages")
            .SetEventAttribute("challengeId", challengeId)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    ChatCtrl.Get.messages.Clear();
                    if (response.ScriptData.GetGSData("thisChat") != null)
                    {
                        GSData thisChat = response.ScriptData.GetGSData("thisChat");

                        List<GSData> messages = thisChat.GetGSDataList("messages");

                        foreach (GSData thisData in messages)
                        {
                            ParamChatMessage thisMessage = new ParamChatMessage();

                            thisMessage.playerId = thisData.GetString("playerId");
                            thisMessage.message = thisData.GetString("message");

                            ChatCtrl.Get.messages.Add(thisMessage);

                        }
                    }

                    if (onGetMessagesResponse != null)
                    {
                        onGetMessagesResponse(new ResponseData { data = response });
                    }
                }
                else
                {
                    if (onGetMessagesResponse != null)
                    {
                        onGetMessagesResponse(new ResponseData { errors = response.Errors, hasErrors = response.HasErrors });
                    }
                }
            });
    }

    /// <summary>
    /// The object is serialized with Newtonsoft.Json, and the event key comes from the caller. The
    /// push after success goes to the opponent of the game open in GameCtrl2, so this must only be
    /// called for that game's chat.
    /// </summary>
    public void SaveChat(object thisObject, string whatEvent, string thisMessage)
    {
        GSRequestData chatData = new GSRequestData(JsonConvert.SerializeObject(thisObject));

        new LogEventRequest()
            .SetEventKey(whatEvent)
            .SetEventAttribute("jsonValue", chatData)
            .SetEventAttribute("thisMessage", thisMessage)
            .Send((response) => {
                if (!response.HasErrors)
                {
                    // Loads the opponent's language before OPPTEXT is read for the push text; keep
                    // this order.
                    LangCtrl.Get.GetOppLanguage(GameCtrl2.Get.thisGame.oppLanguage);
                    PushCtrl.Get.PostPush(GameCtrl2.Get.thisGame.oppToken, LangCtrl.OPPTEXT["new_message"], LangCtrl.OPPTEXT["new_message_sub"].Replace("§_USERNAME_§", DBData.Get.player.displayName), "newmessage.mp3", 1);
                }
            });
    }
}
