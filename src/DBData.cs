/*
 * Acts as a singleton bridge between the game's UI controllers and a GSManager backend wrapper.
 * Callers pass a request key and a parameter string to DataRequest, which forwards them to the
 * matching dataManager method, and results come back through the dataManager events subscribed in
 * OnEnable. The response handlers update the shared player and gameSettings fields, write
 * PlayerPrefs, and drive other singletons such as MenuScreenCtrl, PopupCtrl and GameCtrl2.
 * Messages the server pushes without a request (challenge started, upload complete, achievements,
 * high scores, script messages) arrive through static GameSparks listeners. TimeStamp builds date
 * keys and epoch-millisecond strings by name. dataManager must be assigned before OnEnable, and
 * after a user loads, registers or logs in, GetInitialPlayerData runs before UpdatePlayerCheck.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using UnityEngine.UI;
using UnityEngine.Networking;

using GameSparks;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;


public class DBData: MonoBehaviour
{


    /// <summary>
    /// Holds the first instance whose Awake ran; other code reaches this class through it, and it
    /// is null until then.
    /// </summary>
    public static DBData Get = null;
	/// <summary>
	/// OnEnable dereferences this with no null check, so it must be set before the component is
	/// enabled.
	/// </summary>
	public GSManager dataManager;
    /// <summary>
    /// onGetSettingsResponse replaces this using an "as" cast, which yields null if the response
    /// data is not a GameSettings.
    /// </summary>
    public GameSettings gameSettings;
	/// <summary>
	/// The register and register-device handlers replace this object, and most other handlers read
	/// userId, displayName or the stat counters from it.
	/// </summary>
	public Player player;

	/// <summary>
	/// AchievementMessageHandler appends to this without checking for duplicates, so a short code
	/// that arrives twice is stored twice.
	/// </summary>
	public List<string> playerAchievements = new List<string>(); // Keep track of player achievements
    static Dictionary<string, int> gv;
   


    /// <summary>
    /// The first instance claims Get and survives scene loads, and any later copy destroys its own
    /// GameObject. Destroy is deferred to the end of the frame and the method does not return after
    /// calling it, so the editor printout below still runs on a copy.
    /// </summary>
    void Awake()
    {
        if (Get == null) {
            Get = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy (gameObject);
        }

        // In the editor only, this prints the UTC time one, three, six and twelve months ahead in
        // the 14-digit form that TimeStamp uses.
        if (Application.isEditor) {

            print("1MONTH: " + TimeStamp("monthPlus"));
            print("3MONTH: " + TimeStamp("monthsPlus3"));
            print("6MONTH: " + TimeStamp("monthsPlus6"));
            print("12MONTH: " + TimeStamp("yearPlus"));

        }

    }

    /// <summary>
    /// Picks the output by an exact, case-sensitive key match, and an unknown key returns
    /// string.Empty. Most branches start from UTC now. The "snapshotLast..." keys return seconds
    /// since 1970 with "000" appended, which is the same instant in milliseconds. The other keys
    /// return formatted date text.
    /// </summary>
    public string TimeStamp(string what)
    {
        DateTime dateNow = DateTime.UtcNow; 
        string tStamp = string.Empty;

        if (what == "full") {

            // Year down to second as 14 digits: 14:07:09 on the 5th of March comes out as
            // yyyy0305140709, and strings in this form sort correctly as text.
            tStamp = dateNow.ToString("yyyyMMddHHmmss");

        } else if (what == "snapshotYear") {
        
            tStamp = dateNow.ToString("yyyy");
        
        } else if (what == "snapshotLastYear") {

            // Cuts the date back to midnight on the first of January of the current year, so after
            // AddYears(-1) the value is the first instant of last year. DateTime subtraction
            // ignores Kind, so the count is taken as UTC.
            dateNow = new DateTime (dateNow.Year, 1, 1);

            System.DateTime prevYear = dateNow.AddYears (-1);
            int periodStart = (int)prevYear.Subtract (new System.DateTime (1970, 1, 1, 0, 0, 0)).TotalSeconds;


            // Appending three zeros turns seconds into milliseconds as text: 86400 seconds, one
            // day after 1970 began, becomes "86400000".
            tStamp = string.Concat (periodStart, "000");

        } else if (what == "snapshotMonth") {

            // Year and month only, as yyyyMM, for example yyyy03 in March.
            tStamp = dateNow.ToString("yyyyMM");

        } else if (what == "snapshotLastMonth") {

            // Dropping the day and the time here means the result marks a period boundary rather
            // than the current moment minus a month.
            dateNow = new DateTime (dateNow.Year, dateNow.Month, 1);

            // prevMonth here holds midnight on the first day of the previous month. AddMonths rolls
            // back across January into December of the year before.
            System.DateTime prevMonth = dateNow.AddMonths (-1);
            int periodStart = (int)prevMonth.Subtract (new System.DateTime (1970, 1, 1, 0, 0, 0)).TotalSeconds;


            tStamp = string.Concat (periodStart, "000");

        } else if (what == "snapshotWeek") {
        
            // Week 1 is the first week with at least four days in the new year, and weeks start on
            // Monday. The calendar comes from the current thread's culture.
            System.Globalization.CalendarWeekRule weekRule = System.Globalization.CalendarWeekRule.FirstFourDayWeek;
            DayOfWeek dateFirstDayOfWeek = DayOfWeek.Monday;
            System.Globalization.Calendar cal = System.Threading.Thread.CurrentThread.CurrentCulture.Calendar;
            // The "00" format pads single digits, so week 7 becomes "07" and the key is always
            // four year digits followed by two week digits.
            string week = cal.GetWeekOfYear(System.DateTime.UtcNow, weekRule, dateFirstDayOfWeek).ToString("00");

            // Early January days in last year's final week take last year.
            tStamp = string.Concat ((dateNow.Month == 1 && int.Parse(week) > 50 ? dateNow.AddYears(-1) : dateNow).ToString ("yyyy"), week);

        } else if (what == "snapshotLastWeek") {
        
            // This branch uses local time instead of UTC and keeps the time of day. Days since
            // Monday (Sunday counts as 6) plus 7: on a Wednesday it steps back 2 + 7 = 9 days, to
            // the Monday of the previous week.
            dateNow = System.DateTime.Now.AddDays (-(((int)System.DateTime.Now.DayOfWeek + 6) % 7) - 7);
            // This uses the same seconds-since-1970 conversion as the other snapshotLast branches.
            // Because the time of day is kept, the result is not on a midnight boundary.
            int periodStart = (int) dateNow.Subtract(new System.DateTime(1970,1,1,0,0,0)).TotalSeconds;

            tStamp = string.Concat (periodStart, "000");

        } else if (what == "snapshotDay") {

            // This gives the same yyyyMMdd text as the "basic" key.
            tStamp = dateNow.ToString ("yyyyMMdd");

        } else if (what == "snapshotLastDay") {

            // Midnight UTC at the start of yesterday: any time today gives the first instant of
            // the previous UTC day, converted to epoch milliseconds below.
            dateNow = new DateTime(dateNow.Year, dateNow.Month, dateNow.Day).AddDays(-1);
            int periodStart = (int) dateNow.Subtract(new System.DateTime(1970,1,1,0,0,0)).TotalSeconds;

            tStamp = string.Concat (periodStart, "000");

        } else if (what == "year") {

            // This gives the same four-digit year as "snapshotYear".
            tStamp = dateNow.ToString ("yyyy");

        } else if (what == "basic") {
        
            tStamp = dateNow.ToString ("yyyyMMdd");
        
        } else if (what == "week") {

            System.Globalization.CalendarWeekRule weekRule = System.Globalization.CalendarWeekRule.FirstFourDayWeek;
            DayOfWeek dateFirstDayOfWeek = DayOfWeek.Monday;
            System.Globalization.Calendar cal = System.Threading.Thread.CurrentThread.CurrentCulture.Calendar;
            // Unlike "snapshotWeek", the number is neither padded nor prefixed with a year, so
            // week 7 comes out as "7".
            tStamp = cal.GetWeekOfYear(System.DateTime.UtcNow, weekRule, dateFirstDayOfWeek).ToString();
        
        } else if (what == "weekPlus") {

            // The "...Plus", "addDay" and "test" branches all shift UTC now and return the
            // 14-digit form.
            tStamp = dateNow.AddDays(7).ToString ("yyyyMMddHHmmss");
        
        } else if (what == "addDay") {

            tStamp = dateNow.AddDays (1).ToString ("yyyyMMddHHmmss");
        
        }   else if (what == "monthPlus") {
        
            // AddMonths clamps to the last valid day, so the 31st plus one month, landing in a
            // 30-day month, gives the 30th at the same time of day.
            tStamp = dateNow.AddMonths (1).ToString ("yyyyMMddHHmmss");
        
        }   else if (what == "monthsPlus3") {

            tStamp = dateNow.AddMonths (3).ToString ("yyyyMMddHHmmss");
                        
        }   else if (what == "monthsPlus6") {

            tStamp = dateNow.AddMonths (6).ToString ("yyyyMMddHHmmss");
        
        }   else if (what == "yearPlus") {
        
            tStamp = dateNow.AddYears (1).ToString ("yyyyMMddHHmmss");
        
        }   else if (what == "test") {

        // One minute ahead of now.
        tStamp = dateNow.AddMinutes (1).ToString ("yyyyMMddHHmmss");

    } else if (what == "endTime") {
		// Adds 365 days, not one calendar year, so a span that contains the 29th of February ends
		// one calendar day earlier. The result has the form yyyy-MM-ddTHH:mmZ, with no seconds,
		// and the Z is correct because dateNow is UTC.
		DateTime referenceDate = dateNow.AddDays(365);
		tStamp = referenceDate.ToString("yyyy") + "-" + referenceDate.ToString("MM") + "-" + referenceDate.ToString("dd") + "T" + referenceDate.ToString("HH") + ":" + referenceDate.ToString("mm") + "Z";
	}
            
        // When no key matched, this is still string.Empty.
        return tStamp;
    }

    /// <summary>
    /// Each dataManager event gets its own handler. The static message listeners below fire for
    /// server pushes that no DataRequest call started.
    /// </summary>
    void OnEnable()
    {
        dataManager.onGetSettingsResponse += onGetSettingsResponse;
        dataManager.onGetUserResponse += onGetUserResponse;
        dataManager.onRegisterDeviceResponse += onRegisterDeviceResponse;
        dataManager.onUpdateRegistrationResponse += onUpdateRegistrationResponse;
        dataManager.onRegisterResponse += onRegisterResponse;
        dataManager.onLogoutResponse += onLogoutResponse;
        dataManager.onLoginResponse += onLoginResponse;
        dataManager.onGetGamesResponse += onGetGamesResponse;
        dataManager.onFindRandomGameResponse += onFindRandomGameResponse;
        dataManager.onTakeTurnResponse += onTakeTurnResponse;
        dataManager.onGetPlayerImageResponse += onGetPlayerImageResponse;
        dataManager.onGetFriendsResponse += onGetFriendsResponse;
        dataManager.onGetInvitesResponse += onGetInvitesResponse;
        dataManager.onGetInviteResponse += onGetInviteResponse;
        dataManager.onUpdateUsernameResponse += onUpdateUsernameResponse;
        dataManager.onSearchFriendsResponse += onSearchFriendsResponse;
        dataManager.onChallengeSentResponse += onChallengeSentResponse;
        dataManager.onUpdateProfileResponse += onUpdateProfileResponse;
        dataManager.onGetLeaderboardResponse += onGetLeaderboardResponse;
        dataManager.onGetMessagesResponse += onGetMessagesResponse;

         // These Listener fields are static, so they would go on calling this instance's handlers
         // unless OnDisable removes them.
         ChallengeStartedMessage.Listener += onChallengeStartedMessage;
         UploadCompleteMessage.Listener += onImageUploaded;


        // Add events for achievement/score messages
        AchievementEarnedMessage.Listener += AchievementMessageHandler;
        NewHighScoreMessage.Listener += NewScoreMessageHandler;
        ScriptMessage.Listener += GotMessageHandler;

    }

    /// <summary>
    /// Removes exactly the five static listeners that OnEnable added.
    /// </summary>
    void OnDisable()
    {
        // A copy destroyed in Awake must not go on handling the static messages.
        ChallengeStartedMessage.Listener -= onChallengeStartedMessage;
        UploadCompleteMessage.Listener -= onImageUploaded;
        AchievementEarnedMessage.Listener -= AchievementMessageHandler;
        NewHighScoreMessage.Listener -= NewScoreMessageHandler;
        ScriptMessage.Listener -= GotMessageHandler;
    }
		
    /// <summary>
    /// Only script messages with ExtCode "chatSent" are handled, and any other code is ignored.
    /// </summary>
    public void GotMessageHandler(GameSparks.Api.Messages.ScriptMessage message) {

		GSData extData = message.Data;

		if (message.ExtCode == "chatSent") {

			// This assumes allGames[i] and allGameObjects[i] describe the same game, because the
			// index from the row list is used to flag both.
			for (int i = 0; i < MenuScreenCtrl.Get.allGameObjects.Count; i++) {
				if (MenuScreenCtrl.Get.allGameObjects[i].GetComponent<GameItemCtrl>().thisGame.challengeId == extData.GetString("challengeId") && !ChatCtrl.Get.chatOpen) {
					MenuScreenCtrl.Get.allGameObjects[i].GetComponent<GameItemCtrl>().thisGame.hasMessage = true;
					MenuScreenCtrl.Get.allGames[i].hasMessage = true;
					// Animates the chat icon's CanvasGroup alpha toward 0 over one second, then
					// back, looping without end.
					LeanTween.alphaCanvas(MenuScreenCtrl.Get.allGameObjects[i].GetComponent<GameItemCtrl> ().chatIcon.GetComponent<CanvasGroup>(), 0f, 1f).setLoopPingPong();
					MenuScreenCtrl.Get.allGameObjects[i].GetComponent<GameItemCtrl>().chatIcon.SetActive(true);
				}
			}

			// This runs in addition to the row update. If the player is currently in the game the
			// message belongs to, an open chat shows the text at once, and a closed chat only gets
			// a flag and a pulse.
			if (APICtrl.Get.insideGame && GameCtrl2.Get.thisGame.challengeId == extData.GetString("challengeId")) {
				if (ChatCtrl.Get.chatOpen) {
					ChatCtrl.Get.InstantiateMessage(extData.GetString("message"));

					// The challenge id travels in the email field of profileUpdate, with action
					// "insideChat".
					string jsonString = JsonUtility.ToJson(new profileUpdate()
						{
							action = "insideChat",
							email = extData.GetString("challengeId"),
						});

					// This goes through the offline check in DataRequest, so with no network the
					// server is not told.
					DBData.Get.DataRequest("updateProfile", jsonString);
				} else {
					GameCtrl2.Get.thisGame.hasMessage = true;
					// The tween id is kept in chatLeans, and menuObjects[3] is the element that
					// pulses.
					GameCtrl2.Get.chatLeans.Add(LeanTween.alphaCanvas(GameCtrl2.Get.menuObjects[3].GetComponent<CanvasGroup>(), 0f, 1f).setLoopPingPong().id);
				}
			}
		}
    }

    /// <summary>
    /// Maps a string key to one dataManager call. Nothing happens, and no response handler fires,
    /// when the device is offline or the key matches no case. The keys getSettings, logout,
    /// findRandomGame, getUploadUrl, getFriends and getInvites ignore param, so null is accepted
    /// there.
    /// </summary>
    public void DataRequest(string req, string param)
    {

		// NotReachable only means no network interface is available. Any other value lets the
		// request through, even when the server itself cannot be reached.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
            return;
        }


        switch (req)
        {


            case "getSettings":
                dataManager.GetSettings();
                break;
            case "getUser":
                dataManager.GetUser(param);
                break;
            case "registerDevice":
                dataManager.RegisterDevice(param);
                break;
            case "registerUser":
                dataManager.RegisterPlayer(param);
                break;
            case "login":
                dataManager.LoginPlayer(param);
                break;
            case "logout":
                dataManager.LogoutPlayer();
                break;
            case "findRandomGame":
                dataManager.FindRandomGame();
                break;
            case "updateRegistration":
                dataManager.UpdateRegistration(param);
                break;
            case "getUploadUrl":
                dataManager.GetUploadUrl();
                break;
            case "updateLanguage":
                dataManager.UpdateLanguage(param);
                break;
            case "updateCountry":
                dataManager.UpdateCountry(param);
                break;
            case "updateVersion":
                dataManager.UpdateVersion(param);
                break;
            case "updatePicture":
                dataManager.UpdatePicture(param);
                break;
            case "updateGameStatus":
                dataManager.UpdateGameStatus(param);
                break;
            case "updateGameWarning":
                dataManager.UpdateGameWarning(param);
                break;
            case "updatePushToken":
                dataManager.UpdatePushToken(param);
                break;
            case "getPlayerImage":
                dataManager.GetPlayerImageUrl(param);
                break;
            case "getFriends":
                dataManager.GetFriends();
                break;
            case "challengeFriend":
                dataManager.ChallengePlayer(param);
                break;
            case "acceptChallenge":
                dataManager.AcceptChallenge(param);
                break;
            case "rejectChallenge":
                dataManager.DeclineChallenge(param);
                break;
            case "getInvites":
                dataManager.GetInvites();
                break;
            case "changeUsername":
                dataManager.UpdateUsername(param);
                break;
            case "search":
                dataManager.SearchFriends(param);
                break;
            case "updateBonus":
                dataManager.updateBonus(param);
                break;
            case "updateBonusReminder":
                dataManager.updateBonusReminder(param);
                break;
            case "friendOptions":
                dataManager.friendOptions(param);
                break;
            case "updateProfile":
                dataManager.UpdateProfile(param);
                break;
            case "requestPassword":
                dataManager.RequestPassword(param);
                break;
            // This key is spelled with a lower-case "l" in "leaderboard", and callers must match
            // it exactly.
            case "getleaderboard":
                dataManager.GetLeaderboard(param);
                break;
			case "awardBadge":
				dataManager.Awardbadge(param);
				break;
			case "deleteSingleGame":
				dataManager.DeleteGame(param);
				break;
			case "updateGame":
				dataManager.UpdateGame(param);
				break;
			case "updateGameWhosTurn":
				dataManager.UpdateGameWhosTurn(param);
				break;
			case "getMessages":
				dataManager.GetMessages(param);
				break;
			case "closeExpiredGame":
				dataManager.CloseExpiredGame(param);
				break;

        default:
            break;
        }


    }

    /// <summary>
    /// The chat is opened only after the messages have come back without errors.
    /// </summary>
    void onGetMessagesResponse(ResponseData data)
    {
        if (!data.hasErrors) {
			ChatCtrl.Get.doOpenChat();
        }
    }

    /// <summary>
    /// The refetch after a new name appends every game: the list and its rows are emptied first.
    /// </summary>
    void EmptyGameList()
    {
        // The row objects are cleared only after the loop, because changing a list while foreach
        // walks it throws. Destroy itself takes effect at the end of the frame.
        MenuScreenCtrl.Get.allGames.Clear();
        foreach (GameObject row in MenuScreenCtrl.Get.allGameObjects) Destroy(row);
        MenuScreenCtrl.Get.allGameObjects.Clear();
    }

    /// <summary>
    /// Sends a profile field to the server only when the local player lacks it or holds an older
    /// value, and sets the local field first so a repeat call in the same session sends nothing.
    /// For example, a stored appVersion of 3 against a shortVersion of 4 is set to 4, and "4" is
    /// sent. An empty language or country string counts as set. Push setup runs first and the token
    /// fetch runs last.
    /// </summary>
    public void UpdatePlayerCheck()
    {


      PushCtrl.Get.InitPush();

        if (player.language == null)
        {
            player.language = LangCtrl.currLang;
            DataRequest("updateLanguage", LangCtrl.currLang);
        }

        if (player.appVersion < APICtrl.Get.shortVersion)
        {
            player.appVersion = APICtrl.Get.shortVersion;
            DataRequest("updateVersion", APICtrl.Get.shortVersion.ToString());
        }

        if (player.country == null)
        {
            player.country = LangCtrl.currCountry;
            DataRequest("updateCountry", LangCtrl.currCountry);
        }

      PushCtrl.Get.GetUserToken();
    }

    void onGetSettingsResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
			gameSettings = data.data as GameSettings;
        }
    }

    /// <summary>
    /// On success this loads games, invites and the player picture, syncs the profile, and applies
    /// the saved language. On failure it restarts the welcome flow.
    /// </summary>
    void onGetUserResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
			GetInitialPlayerData(true);
            UpdatePlayerCheck();

          if (!string.IsNullOrEmpty(player.language)) {
            LangCtrl.Get.ChangeLanguage(player.language, string.Empty, true);
          }

            // PlayerPrefs.GetInt returns 0 for a missing key, so the first run copies any positive
            // count. The local record is only ever raised: local 5 against server 3 stays 5.
            if (player.consecutiveEasyWins > PlayerPrefs.GetInt("easyConsecutive")) {
                PlayerPrefs.SetInt("easyConsecutive", player.consecutiveEasyWins);
              }

              if (player.consecutiveMediumWins > PlayerPrefs.GetInt("mediumConsecutive")) {
                PlayerPrefs.SetInt("mediumConsecutive", player.consecutiveMediumWins);


              }
              if (player.consecutiveHardWins > PlayerPrefs.GetInt("hardConsecutive")) {
                PlayerPrefs.SetInt("hardConsecutive", player.consecutiveHardWins);

              }
           
       

                MenuScreenCtrl.Get.displayName.text = player.displayName;

     

        }
        else
        {
            WelcomeCtrl.Get.StartWelcome(2f, true);
        }
    }

    /// <summary>
    /// player is replaced even when the name was taken. displaySuggest is passed in badgeName so
    /// the popup can show the name the server offers instead.
    /// </summary>
    void onRegisterDeviceResponse(ResponseData data, bool displayTaken, string displaySuggest)
    {
        if (!data.hasErrors) {


            player = data.data as Player;

            PopupCtrl.Get.ClosePop();

            if (displayTaken) {
            // Pop up username already taken
            PopUp newPop = new PopUp();
            newPop.type = "usernameTakenPop";
            newPop.id = "usernameTakenPop";
            newPop.headline = LangCtrl.TEXT["username_taken"];
            newPop.content = LangCtrl.TEXT["username_taken_info"];
            newPop.badgeName = displaySuggest;
          
            newPop.buttons = new string[]{ LangCtrl.TEXT["try_again"] };
     

              // The popup appears after one second, once the ClosePop above has run.
              PopupCtrl.Get.DelayedPop(newPop, 1f);




            } else {

              // New accounts pass false, so no player picture is requested. firstTime is set only
              // on this path, not when the name was taken.
              GetInitialPlayerData(false);
              UpdatePlayerCheck();

               

              MenuScreenCtrl.Get.displayName.text = player.displayName;
              APICtrl.Get.firstTime = true;

            }

				
        } else {
            WelcomeCtrl.Get.StartWelcome(2f, false);
        }
    }

    /// <summary>
    /// Marks the account as fully registered only after the server accepts the update.
    /// </summary>
    void onUpdateRegistrationResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
            player.fullRegistered = true;
            PopupCtrl.Get.ClosePop();
        }
    }


    void onGetFBUserResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
            GetInitialPlayerData(true);

            UpdatePlayerCheck();

            if (player.consecutiveEasyWins > PlayerPrefs.GetInt("easyConsecutive")) {
                PlayerPrefs.SetInt("easyConsecutive", player.consecutiveEasyWins);
            }

            if (player.consecutiveMediumWins > PlayerPrefs.GetInt("mediumConsecutive")) {
                PlayerPrefs.SetInt("mediumConsecutive", player.consecutiveMediumWins);


            }
            if (player.consecutiveHardWins > PlayerPrefs.GetInt("hardConsecutive")) {
                PlayerPrefs.SetInt("hardConsecutive", player.consecutiveHardWins);

            }

          
            MenuScreenCtrl.Get.displayName.text = player.displayName;




        }
        else
        {
            WelcomeCtrl.Get.StartWelcome(2f, true);
        }


    }


    /// <summary>
    /// This follows the same steps as the untaken branch of onRegisterDeviceResponse, but the popup
    /// closes last.
    /// </summary>
    void onRegisterResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
            player = data.data as Player;

			GetInitialPlayerData(false);
			UpdatePlayerCheck();

			MenuScreenCtrl.Get.displayName.text = player.displayName;
            APICtrl.Get.firstTime = true;

            PopupCtrl.Get.ClosePop();
        }
        else
        {
            WelcomeCtrl.Get.StartWelcome(2f, false);
        }
    }


    /// <summary>
    /// There are three outcomes: success, an error whose "action" is "complete", and any other
    /// error. An existing account passes true, so its picture is fetched.
    /// </summary>
    void onLoginResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
            GetInitialPlayerData(true);

     
            MenuScreenCtrl.Get.displayName.text = player.displayName;

            UpdatePlayerCheck();

            PopupCtrl.Get.ClosePop();


        }
        else if (data.errors.ContainsKey("action") && data.errors.GetString("action") == "complete")
        {
            
            // Shows the second slide. Every slide after index 1 is then removed with a 0.6 delay:
            // with four slides, indices 2 and 3 go, and slides 0 and 1 stay.
            PopupCtrl.Get.PopSlideCtrl(PopupCtrl.Get.slides[1]);

            for (int i = 0; i < PopupCtrl.Get.slides.Count; i++) {
                if (i > 1) {
                    PopupCtrl.Get.RemoveSlide(0.6f, PopupCtrl.Get.slides[i]);
                }
            }


        }
        else
        {

            // This expects the current popup to carry a UsernamePopCtrl.
            PopupCtrl.Get.whatPop.GetComponent<UsernamePopCtrl>().errorObject.SetActive(true);
        }
    }

	/// <summary>
	/// GetGames and GetInvites are called on dataManager directly, so they skip the offline check
	/// in DataRequest, while the picture request goes through it. A missing "sfx" preference reads
	/// as 0 and turns effects off.
	/// </summary>
	public void GetInitialPlayerData(bool getImage) {


		dataManager.GetGames (false);
		dataManager.GetInvites ();

		if (PlayerPrefs.GetInt("sfx") == 0) {
             AudioCtrl.Get.fx.enabled = false;
         } else {
                AudioCtrl.Get.fx.enabled = true;
        }   

			
		if (getImage) {

			string jsonString = JsonUtility.ToJson(new ParamImageGet() {
				playerId = player.userId
			});
			DataRequest("getPlayerImage", jsonString);
		}
	}



    void onLogoutResponse(ResponseData data)
    {


        if (!data.hasErrors)
        {
            // An admin logout (APICtrl.adminLogout) can come with no menu open.
            if (MenuCtrl.Get.currMenu != null)
                MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation>().AnimateCloseMenu(0f);
            // The coroutine runs on this persistent object, so it is not tied to the menu that was
            // just closed.
            StartCoroutine(APICtrl.Get.LogOutShowWelcome());
         
        }
    }

    /// <summary>
    /// Goes through the games already held in MenuScreenCtrl.allGames before they are published. An
    /// open game is fixed up when the stored turn is still the player's but the newest tile on the
    /// board is already the player's own: the turn is handed to the opponent both locally and on
    /// the server.
    /// </summary>
    void onGetGamesResponse(ResponseData data, bool refresh)
    {

        if (!data.hasErrors)
        {
			APICtrl.Get.gotInitGames = true;
            List<string> getPictures = new List<string>();
            int moves = 0;

            foreach (Game g in MenuScreenCtrl.Get.allGames) {

                if (g.status == "open") {
                   

                    // The < 100 test runs first, so boardFields is indexed only with placements
                    // below 100.
                    if (g.newTilePlacement < 100 && g.whosTurn == Get.player.userId && g.boardFields[g.newTilePlacement].owner == Get.player.userId) {

                        g.whosTurn = g.oppId;
                        string turnJson = JsonUtility.ToJson(new GameUpdateWTurn()
                        {
                            challengeId = g.challengeId,
                            opponent = g.oppId
                        });

                        Get.DataRequest("updateGameWhosTurn", turnJson);
                        moves++;
                    }
                }

                // getPictures limits picture requests to one per distinct opponent: three games
                // against the same opponent make one request.
                if (!getPictures.Contains(g.oppId))
                {
                    string jsonString = JsonUtility.ToJson(new ParamImageGet()
                    {
                        playerId = g.oppId,
						gamePic = true
                    });

                    Get.DataRequest("getPlayerImage", jsonString);

                    getPictures.Add(g.oppId);
                }
            }

            // The list is published after every turn correction, so the rows show the corrected
            // turn.
            MenuScreenCtrl.Get.PublishGames(refresh);

        }
    }
    

    void onFindRandomGameResponse(ResponseData data, string action)
    {
        if (!data.hasErrors)
        {
            // Any action other than "joinedGame" is treated as a newly created random game.
            if (action == "joinedGame") {

                PopUp randomJoined = new PopUp();
                randomJoined.id = "randomjoined";
                randomJoined.type = "action";

                randomJoined.headline = LangCtrl.TEXT["random_game"].ToUpper();
                randomJoined.content =LangCtrl.TEXT["random_game_joined"].ToUpper();

                randomJoined.buttons = new string[]{ LangCtrl.TEXT["ok"]};
                PopupCtrl.Get.OpenPop(randomJoined);


            } else {
                PopUp randomCreated = new PopUp();
                randomCreated.id = "randomcreated";
                randomCreated.type = "action";

                randomCreated.headline =LangCtrl.TEXT["random_game"].ToUpper();
                randomCreated.content =LangCtrl.TEXT["random_game_created"].ToUpper();

                randomCreated.buttons = new string[]{ LangCtrl.TEXT["ok"]};
                PopupCtrl.Get.OpenPop(randomCreated);

            }
        }
    }

    void onChallengeSentResponse(ResponseData response)
    {
        if (!response.hasErrors) {
            PopUp newPop = new PopUp();
            newPop.id = "inviteCreated";
            newPop.type = "action";

            newPop.headline = LangCtrl.TEXT["invite_sent"].ToUpper();
            // The placeholder in the text is replaced with the name stored in
            // PopupCtrl.inviteName, and the popup appears after a one-second delay.
            newPop.content = LangCtrl.TEXT["player_invited"].Replace("§_USERNAME_§",PopupCtrl.Get.inviteName).ToUpper();

            newPop.buttons = new string[]{ LangCtrl.TEXT["ok"] };
            PopupCtrl.Get.DelayedPop(newPop, 1f);
        }
    }

    /// <summary>
    /// On success this places the drawn tile, updates the local stats, stores nextTurn, notifies
    /// the opponent and unlocks the inventory. On failure it shows an error and puts the placed
    /// tile back.
    /// </summary>
    void onTakeTurnResponse(ResponseData response)
    {
        if (!response.hasErrors)
        {
			SpinnerCtrl.Get.HideSpinner ();

            var gsData = response.dataStringJson.GetGSData("TakeTurnReturn");
            var newTile = gsData.GetGSData("newTile");
            var drawnTile = JsonUtility.FromJson<Tile>(newTile.JSON);
            // The drawn tile is deserialized from the nested "newTile" JSON and generated at the
            // index the server returned.
            GameCtrl2.Get.GenerateTile(gsData.GetInt("newTilePlacement").Value, drawnTile, true, 0.5f, false);


			// GetBoolean and GetInt return nullable values, and .Value throws
			// InvalidOperationException if the key is missing. A win adds one to played and wins,
			// and also to the random counters in a random game.
			if (gsData.GetBoolean ("gameWon").Value) {

						Get.player.highScore = gsData.GetInt ("highScore").Value;

						Get.player.played++;
						Get.player.wins++;

						if (GameCtrl2.Get.thisGame.isRandom) {
							Get.player.randomPlayed++; 
							Get.player.randomWins++;
		

						}



						if (gsData.GetBoolean ("cleansheet").Value) {
							Get.player.cleanSheets++;
						}

						if (gsData.GetBoolean ("comeback").Value) {
							Get.player.comeBacks++;

						}
					
				}

				GameCtrl2.Get.thisGame.nextTurn = gsData.GetString ("nextTurn");


				// GetOppLanguage runs with the opponent's language before the push text is taken
				// from OPPTEXT in the next statement.
				LangCtrl.Get.GetOppLanguage (GameCtrl2.Get.thisGame.oppLanguage);

				PushCtrl.Get.PostPush (GameCtrl2.Get.thisGame.oppToken, LangCtrl.OPPTEXT ["opponent_placed_tile"].Replace ("§_USERNAME_§", Get.player.displayName), LangCtrl.OPPTEXT ["opponent_placed_tile_sub"], "MoveMade.mp3", 1);

				GameCtrl2.Get.UnLockInventory (true, true, 0f);

			} else {

				SpinnerCtrl.Get.HideSpinner ();

				PopUp turnError = new PopUp ();
				turnError.id = "turnError";
				turnError.type = "action";

				turnError.headline = LangCtrl.TEXT["turn_error"].ToUpper();
				// The pattern includes the trailing space, so only "§_BREAK_§ " followed by a
				// space becomes a line break.
				turnError.content = LangCtrl.TEXT["turn_error_sub"].Replace("§_BREAK_§ ","\n").ToUpper();

				turnError.buttons = new string[]{ LangCtrl.TEXT["ok"]};
				PopupCtrl.Get.OpenPop(turnError);


				// return tile to board placement again if something went wrong!
				foreach (GameObject inventoryField in BoardCtrl.Get.inventoryFields) {

					// The tile goes back into the first empty inventory slot, and the break stops
					// the search there. If no slot is empty, the tile stays where it is.
					if (inventoryField.transform.childCount == 0) {



						GameObject tile = GameCtrl2.Get.pickedField.GetComponent<CtrlField> ().childTile;

						tile.transform.SetParent(inventoryField.transform);

						// Restores the tile tint from its one-letter color code. A code other than
						// g, b, y or r leaves the current color unchanged.
						if (tile.GetComponent<CtrlTile> ().color == "g") {
							tile.GetComponent<CtrlTile> ().thisColor.color = ColorCtrl.Get.green;
						} else if (tile.GetComponent<CtrlTile> ().color == "b") {
							tile.GetComponent<CtrlTile> ().thisColor.color = ColorCtrl.Get.blue;
						} else if (tile.GetComponent<CtrlTile> ().color == "y") {
							tile.GetComponent<CtrlTile> ().thisColor.color = ColorCtrl.Get.yellow;
						} else if (tile.GetComponent<CtrlTile> ().color == "r") {
							tile.GetComponent<CtrlTile> ().thisColor.color = ColorCtrl.Get.red;
						}


						GameCtrl2.Get.pickedField.GetComponent<CtrlField>().oBrick.SetActive (false);

						GameCtrl2.Get.pickedField.GetComponent<CtrlField>().thisColor.SetActive (true);
						GameCtrl2.Get.pickedField.GetComponent<CtrlField>().thisColor.GetComponent<Image> ().enabled = true;
						// The field is reset to an unowned, untaken state with no child tile, so
						// it can be played again.
						GameCtrl2.Get.pickedField.GetComponent<CtrlField>().owner = "0";
						GameCtrl2.Get.pickedField.GetComponent<CtrlField>().isTaken = false;
						GameCtrl2.Get.pickedField.GetComponent<CtrlField>().childTile = null;

						tile.GetComponent<CtrlTile>().thisValue.enabled = true;
						tile.GetComponent<CtrlTile>().countDown.SetActive (false);
						tile.SetActive (true);
						break;
					}
					}
			}
    }

	/// <summary>
	/// Builds a Game from the pushed challenge, adds it to allGames, and creates its menu row. All
	/// tile lists are created first, so the adds below never hit null.
	/// </summary>
	void onChallengeStartedMessage(GSMessage message)
	{


		GameSparks.Core.GSData challenge = message.BaseData.GetGSData ("challenge");


		Game newGame = new Game();

		newGame.bagTiles = new List<Tile>();
		newGame.usedTiles = new List<Tile>();
		newGame.playerTiles = new List<Tile>();
		newGame.boardFields = new List<BoardField>();
		newGame.tempBoardFields = new List<BoardField>();
		newGame.abandonTiles = new List<Tile>();



		newGame.challengeId = challenge.GetString("challengeId");
		newGame.whosTurn = challenge.GetString("nextPlayer");

		GameSparks.Core.GSData gameData = challenge.GetGSData ("scriptData");

		newGame.newTilePlacement = gameData.GetInt("newTilePlacement").Value;
		newGame.runningPoints = gameData.GetInt("runningPoints").Value;
		newGame.firstCombi = gameData.GetBoolean("firstCombi").Value;
		newGame.firstCombiOwner = gameData.GetString("firstCombiOwner");
		newGame.hasDouble = gameData.GetString("double");
		newGame.cleanSheet = gameData.GetString("cleanSheet");
		newGame.comeBack = gameData.GetString("comeBack");
		newGame.winner = gameData.GetString("winner");
		newGame.nextTurn = gameData.GetString("nextTurn");
		newGame.friendsId = gameData.GetString("friendsId");
		newGame.deletedBy = gameData.GetString("deletedBy");
		newGame.isThief = gameData.GetBoolean("isThief").Value;
		newGame.isRandom = gameData.GetBoolean("isRandom").Value;
		newGame.isShaken = gameData.GetBoolean("isShaken").Value;

		GSData removedTile = gameData.GetGSData("removedTile");

		// The removed-tile data is copied only when the tile was taken from this player. Its
		// details sit in a nested "removedTile" object.
		if (removedTile.GetString("playerId") == Get.player.userId) {
			newGame.switchTile = true;
			newGame.switchPlacement = removedTile.GetInt("invPlacement").Value;
			GSData removedTileResult = removedTile.GetGSData("removedTile");
			newGame.switchID = removedTileResult.GetInt("id").Value;
			newGame.switchNumber = removedTileResult.GetString("number");
			newGame.switchColor = removedTileResult.GetString("color");
		}
	

		List<GSData> bagTiles = gameData.GetGSDataList("bagTiles");
		List<GSData> usedTiles = gameData.GetGSDataList("usedTiles");
		List<GSData> boardTiles = gameData.GetGSDataList("boardTiles");
		List<GSData> tempBoardTiles = gameData.GetGSDataList("tempBoardTiles");
		// Only this player's hand is read, from playerTiles keyed by user id.
		List<GSData> playerTiles = gameData.GetGSData ("playerTiles").GetGSDataList (Get.player.userId);
		List<GSData> abandonTiles = gameData.GetGSDataList ("abandonTiles");

		newGame.combiTiles = gameData.GetIntList("combiTiles");

		foreach (GSData tileBag in bagTiles)
		{
			Tile bagTile = new Tile();
			bagTile.id = tileBag.GetInt("id").Value;
			bagTile.color = tileBag.GetString("color");
			bagTile.number = tileBag.GetString("number");
			newGame.bagTiles.Add(bagTile);
		}

		foreach (GSData tileUsed in usedTiles)
		{
			Tile used = new Tile();
			used.id = tileUsed.GetInt("id").Value;
			used.color = tileUsed.GetString("color");
			used.number = tileUsed.GetString("number");
			newGame.usedTiles.Add(used);
		}

		foreach (GSData tilePlayer in playerTiles)
		{
			Tile playerTile = new Tile();
			playerTile.id = tilePlayer.GetInt("id").Value;
			playerTile.color = tilePlayer.GetString("color");
			playerTile.number = tilePlayer.GetString("number");
			newGame.playerTiles.Add(playerTile);
		}

		foreach (GSData tileBoard in boardTiles)
		{
			BoardField board = new BoardField();
			board.id = tileBoard.GetInt("id").Value;
			board.color = tileBoard.GetString("color");
			// Board fields store number as an int, while Tile stores it as a string.
			board.number = tileBoard.GetInt("number").Value;
			board.owner = tileBoard.GetString("owner");
			board.locked = tileBoard.GetBoolean("locked").Value;
			board.combi = tileBoard.GetBoolean("combi").Value;

			newGame.boardFields.Add(board);
		}

		foreach (GSData tempBoard in tempBoardTiles)
		{
			BoardField tempField = new BoardField();
			tempField.id = tempBoard.GetInt("id").Value;
			tempField.color = tempBoard.GetString("color");
			tempField.number = tempBoard.GetInt("number").Value;
			tempField.owner = tempBoard.GetString("owner");
			tempField.locked = tempBoard.GetBoolean("locked").Value;
			tempField.combi = tempBoard.GetBoolean("combi").Value;

			newGame.tempBoardFields.Add(tempField);
		}

		newGame.nextTurn = gameData.GetString("nextTurn");
		newGame.friendsId = gameData.GetString("friendsId");
		newGame.deletedBy = gameData.GetString("deletedBy");
		newGame.isThief = gameData.GetBoolean("isThief").Value;

		// The opponent is the last entry in "accepted" whose id differs from the player's.
		foreach (GSData gameAccepted in challenge.GetGSDataList("accepted"))
		{
			if (gameAccepted.GetString("id") != Get.player.userId) {
				newGame.oppName = gameAccepted.GetString ("name");
				newGame.oppId = gameAccepted.GetString ("id");
			}
		}

		// When no other player has accepted, oppId stays null, so the game is only logged and not
		// added.
		if (newGame.oppId == null) {
			Init.Log("LETS STOP THIS", true);

		} else {

			// Per-player stats are keyed by user id. The player's own status and locked points
			// come from the player's entry.
			GSData players = gameData.GetGSData("playerStats");
			newGame.playerCombi = players.GetGSData(Get.player.userId).GetInt("combi").Value;
			newGame.hasShaken = players.GetGSData(Get.player.userId).GetBoolean("shake").Value;
			newGame.hasMessage = players.GetGSData(Get.player.userId).GetBoolean("message").Value;

			newGame.oppCombi = players.GetGSData(newGame.oppId).GetInt("combi").Value;
			newGame.oppWarning = players.GetGSData(newGame.oppId).GetInt("warning").Value;
			newGame.oppPicture = players.GetGSData(newGame.oppId).GetString("picture");
			newGame.oppToken = players.GetGSData(newGame.oppId).GetString("token");
			newGame.oppCountry = players.GetGSData(newGame.oppId).GetString("country");
			newGame.oppLanguage = players.GetGSData (newGame.oppId).GetString ("lang");



			newGame.status = players.GetGSData(Get.player.userId).GetString("status");

			newGame.lockedPoints = players.GetGSData(Get.player.userId).GetInt("gamepoints").Value;

			MenuScreenCtrl.Get.allGames.Add(newGame);

			GameObject instGame = Instantiate(MenuScreenCtrl.Get.prefabGame);
			instGame.name = "game";
			instGame.transform.SetParent(MenuScreenCtrl.Get.gridGame.transform);
			instGame.transform.localScale = new Vector3(1, 1, 1);
			instGame.GetComponent<GameItemCtrl>().thisGame = newGame;
			instGame.GetComponent<GameItemCtrl>().playerName.text = newGame.oppName;
			MenuScreenCtrl.Get.allGameObjects.Add(instGame);

			// The row's image holder and mask go with the request, so the picture lands in this
			// row.
			string jsonString = JsonUtility.ToJson(new ParamImageGet()
				{
					playerId = newGame.oppId,
					imgHolder = instGame.GetComponent<GameItemCtrl>().PlayerImage,
					imgMask = instGame.GetComponent<GameItemCtrl>().PlayerImageMask
				});
			DataRequest("getPlayerImage", jsonString);


			Texture tex = null;
			if (newGame.oppCountry != null) {
				// The flag is loaded from Resources under the upper-case country code. When there
				// is no country, or no texture under that name, "Flags/0" is loaded instead.
				tex = Resources.Load("Flags/" + newGame.oppCountry.ToUpper()) as Texture;
			}



			if (tex != null)
			{
				instGame.GetComponent<GameItemCtrl>().flag.texture = tex;
			}
			else
			{

				instGame.GetComponent<GameItemCtrl>().flag.texture = Resources.Load("Flags/" + 0) as Texture;

			}

			// Passes true, the same refresh flag value that onGetGamesResponse forwards from
			// dataManager.
			MenuScreenCtrl.Get.PublishGames(true);

		}
	}

    void onImageUploaded(GSMessage message)
    {
        // The upload id is stored locally first and then sent as the new picture.
        player.profileImage = message.BaseData.GetString("uploadId");
        DataRequest("updatePicture", message.BaseData.GetString("uploadId"));
    }

    /// <summary>
    /// A null imgParam is ignored. hasErrors is not checked, and gamePic picks which PictureCtrl
    /// coroutine loads the picture.
    /// </summary>
    void onGetPlayerImageResponse(ResponseData data, ParamImageGet imgParam)
    {
		
        if (imgParam != null)
        {
            Init.Log("ImageResponse ID: " + imgParam.playerId, false);
			
            if (imgParam.gamePic){
				StartCoroutine(PictureCtrl.Get.DoGetGamePic(imgParam));
           } else {
				StartCoroutine(PictureCtrl.Get.DoGetPlayerPic(imgParam));
			}

        }
    }

    

    void AchievementMessageHandler(AchievementEarnedMessage _message) {
        UnityEngine.Debug.Log("AWARDED ACHIEVEMENT \n " + _message.AchievementShortCode);
        playerAchievements.Add(_message.AchievementShortCode);

		PopUp newPop = new PopUp();
		// The popup id includes the achievement short code, and the badge name is the short code
		// as well.
		newPop.id = "badge-" + _message.AchievementShortCode;
		newPop.type = "badgeWon";
		newPop.headline = LangCtrl.TEXT["congratulation"].ToUpper();
		newPop.content = _message.AchievementName;
     	newPop.badgeName = _message.AchievementShortCode;

		newPop.buttons = new string[]{ LangCtrl.TEXT["share_achivement"]};

		PopupCtrl.Get.OpenPop(newPop);
    }

    /// <summary>
    /// Only the four leaderboard names below are matched, exactly. GetInt returns a nullable int,
    /// and a missing score prints as an empty string.
    /// </summary>
    void NewScoreMessageHandler(NewHighScoreMessage _message) {


        string leaderboardName = _message.LeaderboardName;

        if (leaderboardName == "Daily Rank") {

            MenuScreenCtrl.Get.dayPoints.text = _message.LeaderboardData.BaseData.GetInt("score").ToString();

        } else if (leaderboardName == "Week Rank") {

            MenuScreenCtrl.Get.weekPoints.text = _message.LeaderboardData.BaseData.GetInt("score").ToString();

        } else if (leaderboardName == "Month Rank") {

            MenuScreenCtrl.Get.monthPoints.text = _message.LeaderboardData.BaseData.GetInt("score").ToString();

        } else  if (leaderboardName == "Year Rank"){

            MenuScreenCtrl.Get.yearPoints.text = _message.LeaderboardData.BaseData.GetInt("score").ToString();

        }


    }

    void onGetFriendsResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
            // With no friends loaded, the search submenu opens instead.
            if (FriendsCtrl.Get.friendsList.Count > 0) {
                FriendsCtrl.Get.PublishFriends();
            } else {
                MenuCtrl.Get.OpenSubMenu(MenuCtrl.Get.searchMenu);
            }

        }
    }

    void onGetInviteResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
            // A single invite response triggers a full invite refresh. getInvites ignores its
            // param, so null is accepted.
            DataRequest("getInvites", null);
        }
    }

    /// <summary>
    /// The count label and the sound update on each response that has invites. A pulse is added
    /// only when inviteLeans is empty, so repeated responses do not stack tweens.
    /// </summary>
    void onGetInvitesResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
            if (MenuScreenCtrl.Get.invitesList.Count > 0) {
                print("I AM STARTING INVITE ANIMATION");

                AudioCtrl.Get.InviteNotification();
                MenuScreenCtrl.Get.allInvites.Clear();

                MenuScreenCtrl.Get.invitesTxt.text = MenuScreenCtrl.Get.invitesList.Count.ToString();

                if (InvitesCtrl.Get.inviteLeans.Count < 1) {
                    InvitesCtrl.Get.inviteLeans.Add(LeanTween.alphaCanvas(MenuScreenCtrl.Get.inviteBack.GetComponent<CanvasGroup>(), 0f, 1f).setLoopPingPong().id);
                }
            }

        }
    }

    void onUpdateUsernameResponse(ResponseData data)
    {
        if (!data.hasErrors)
        {
			// A response without errors can still report the name as taken. Otherwise the game
			// list is emptied and rebuilt for the new name.
			if (data.dataStringJson.GetBoolean ("isTaken").Value) {
				PopupCtrl.Get.whatPop.GetComponent<UsernamePopCtrl>().error.text = LangCtrl.TEXT["registration_username_taken"];
				PopupCtrl.Get.whatPop.GetComponent<UsernamePopCtrl>().errorObject.SetActive(true);
			} else {
				EmptyGameList();
				GetInitialPlayerData(false);
				UpdatePlayerCheck();

           
				MenuScreenCtrl.Get.displayName.text = player.displayName;
				APICtrl.Get.firstTime = true;

				PopupCtrl.Get.ClosePop();
			}
        }
        else
        {
            PopupCtrl.Get.whatPop.GetComponent<UsernamePopCtrl>().error.text = LangCtrl.TEXT["registration_username_taken"];
            PopupCtrl.Get.whatPop.GetComponent<UsernamePopCtrl>().errorObject.SetActive(true);
        }
    }

    /// <summary>
    /// "updated" decides between the success branch and the error branch. In the error branch,
    /// "error" names the problem, and for a display-name clash it carries the suggested name.
    /// </summary>
    void onUpdateProfileResponse(ResponseData data) {

        if (!data.hasErrors) {

            PopUp newPop = new PopUp();


            if (data.dataStringJson.GetBoolean("updated").Value) {


                if (data.dataStringJson.GetString("action") == "emailPass") {

                    newPop.id = "profileUpdated";
                    newPop.type = "action";

                    newPop.headline = LangCtrl.TEXT["profile_update_success"].ToUpper();
                    newPop.content = LangCtrl.TEXT["profile_updated"].ToUpper();

                    newPop.buttons = new string[]{ LangCtrl.TEXT["ok"]};

                    PopupCtrl.Get.OpenPop(newPop);

                } else if (data.dataStringJson.GetString("action") == "newDisplayName") {
                    EmptyGameList();
                    GetInitialPlayerData(false);
                    UpdatePlayerCheck();

                    // On this path the "error" field holds the new display name.
                    player.displayName = data.dataStringJson.GetString("error");
                    MenuScreenCtrl.Get.displayName.text = player.displayName;
                    APICtrl.Get.firstTime = true;
                }

            } else {

                if (data.dataStringJson.GetString("error") == "notSamePassword") {
                    newPop.id = "profileUpdatedError1";
                    newPop.type = "action";
                    newPop.aColor = 1;

                    newPop.headline = LangCtrl.TEXT["update_error"].ToUpper();
                    newPop.content = LangCtrl.TEXT["profile_updated_error_pass"].ToUpper();

                    newPop.buttons = new string[]{ LangCtrl.TEXT["ok"]};
                } else if (data.dataStringJson.GetString("error") == "notValidEmail") {
                    newPop.id = "profileUpdatedError1";
                    newPop.type = "action";
                    newPop.aColor = 1;

                    newPop.headline = LangCtrl.TEXT["update_error"].ToUpper();
                    newPop.content = LangCtrl.TEXT["profile_updated_error_email"].ToUpper();

                    newPop.buttons = new string[]{ LangCtrl.TEXT["ok"]};
                } else if (data.dataStringJson.GetString("action") == "newDisplayName") {

                    PopUp takenPop = new PopUp();
                    takenPop.type = "usernameTakenPop";
                    // A "full" timestamp is appended to the id, which changes each second.
                    takenPop.id = "usernameTakenPop" + TimeStamp("full");
                    takenPop.headline = LangCtrl.TEXT["username_taken"];
                    takenPop.content = LangCtrl.TEXT["username_taken_info"];
                    takenPop.badgeName = data.dataStringJson.GetString("error");

                    takenPop.buttons = new string[]{ LangCtrl.TEXT["try_again"] };


                    PopupCtrl.Get.DelayedPop(takenPop, 0.5f);
                }
            }

            PopupCtrl.Get.OpenPop(newPop);

        }

    }

    void onSearchFriendsResponse(ResponseData data) {
        if (!data.hasErrors) {
            // The search results are shown only after a response without errors.
            SearchCtrl.Get.PublishSearch();
        }
    }

    public void testScore()
    {
        dataManager.testScore();
    }

    void onGetLeaderboardResponse(ResponseData data, string bType, string bPeriod) {
        if (!data.hasErrors) {
          // The board type and period from the request are passed through unchanged.
          LeaderboardCtrl.Get.PublishBoard(bType, bPeriod);
        }
    }



}
