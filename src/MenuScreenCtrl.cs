/*
 * Builds the menu's game list: PublishGames sorts the player's games into my-turn, opponent-turn
 * and finished groups, sets the points bonus tier from VIP status, a daily flag and the number of
 * unfinished games, and then fills one list item per game. Without refresh it localizes the static
 * texts and instantiates items from prefabGame; with refresh it refills the existing items by
 * index. GameMyTurn, GameOppTurn and GameFinnished style an item, and each calls timeinhour2.
 * timeinhour2 turns a game's turn stamp into the time left, drops expired games from allGames and
 * allGameObjects, and pushes reminders to the opponent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenCtrl : MonoBehaviour
{

    /// <summary>
    /// Singleton reference, assigned in Awake; other code reaches this instance through it.
    /// </summary>
    public static MenuScreenCtrl Get;
    public Text displayName;
    public GameObject prefabGame;
    public GameObject gridGame;
    public GameObject inviteBadge;
    public GameObject inviteBack;
    public GameObject tripplePoints;
    public GameObject learnGame;
    /// <summary>
    /// Games to publish. timeinhour2 removes expired entries from this list while items are being
    /// built.
    /// </summary>
    public List<Game> allGames = new List<Game>();
    /// <summary>
    /// One item object per published game, in the same order as the sorted games, so index f here
    /// pairs with index f of the sorted list on refresh.
    /// </summary>
    public List<GameObject> allGameObjects = new List<GameObject>();
    public List<GameObject> allInvites = new List<GameObject>();
    public List<Invites> invitesList = new List<Invites>();
    public List<GameObject> footerBtns = new List<GameObject>();
    /// <summary>
    /// Ids of the ping-pong chat-icon tweens that the item stylers start. They are kept so that the
    /// next PublishGames can cancel them before it starts new ones.
    /// </summary>
    public List<int> menuChatLeans = new List<int>();
    /// <summary>
    /// Number of games in the my-turn and opponent-turn groups, recomputed on each publish.
    /// </summary>
    public int activeGames;
    public Text dayPoints;
    public Text weekPoints;
    public Text monthPoints;
    public Text yearPoints;
    public Text invitesTxt;

    /// <summary>
    /// Parallel to textSnippets: field i gets the LangCtrl text keyed by textSnippets[i], so
    /// textSnippets must have at least as many entries.
    /// </summary>
    public List<Text> textFields = new List<Text>();
    public List<string> textSnippets = new List<string>();

    void Awake()
    {
        Get = this;
    }

    public void PublishGames(bool refresh)
    {
        // Stops every chat tween from the previous publish. Items are restyled below and start
        // fresh tweens, so without this, old loops would keep running and their ids would pile up.
        foreach(int k in menuChatLeans)
        {
            LeanTween.cancel(k);
        }
        menuChatLeans.Clear();
        // Invite tweens are also reset, and the invite background is set back to full opacity. The
        // blink is started again further down only if invites exist.
        foreach (int i in InvitesCtrl.Get.inviteLeans)
        {
            LeanTween.cancel(i);
        }
        InvitesCtrl.Get.inviteLeans.Clear();
        inviteBack.GetComponent<CanvasGroup>().alpha = 1;
        if (!GameIntroCtrl.Get.isActive)
        {
            APICtrl.Get.menuFader.GetComponent<CanvasGroup>().alpha = 1;
        }
        // VIP expiry and daily-bonus expiry are settled first, so the tier logic below sees the
        // updated vip flag and dailyEnabled value.
        if (DBData.Get.player.vip)
        {
            // vipEnd and TimeStamp("full") are compared as numbers, so both must be all-digit
            // stamps of the same format. An empty vipEnd never expires the VIP status.
            if (DBData.Get.player.vipEnd != string.Empty && long.Parse(DBData.Get.player.vipEnd) < long.Parse(DBData.Get.TimeStamp("full")))
            {
                DBData.Get.player.bonus = 1;
                DBData.Get.player.vip = false;
                string jsonTxt = JsonUtility.ToJson(new profileUpdate
                {
                    bonus = 1,
                    isAdding = false,
                    action = "updateVIP"
                });
                DBData.Get.DataRequest("updateProfile", jsonTxt);
                AdsCtrl.Get.AvctivateAds();
            }
        }
        else
        {
            if(PlayerPrefs.GetInt("dailyEnabled") > 0)
            {
                // dayAd holds the stamp until which the daily bonus stays on. A missing key reads
                // as "0", so it counts as expired at once.
                if (long.Parse(DBData.Get.TimeStamp("full")) > long.Parse(PlayerPrefs.GetString("dayAd", "0")))
                {
                    PlayerPrefs.SetInt("dailyEnabled", 0);
                    DBData.Get.player.bonus = 1;
                    DBData.Get.DataRequest("updateBonus", "1");
                }
            }
        }
        List<Game> myGames = new List<Game>();
        List<Game> oppGames = new List<Game>();
        List<Game> finishedGames = new List<Game>();
        List<Game> sortedGames = new List<Game>();



        int unfinishedCount = 0;
        foreach (Game thisGame in allGames)
        {
            // Opponent data is requested for every game on each publish, whatever group the game
            // falls into.
            DBData.Get.DataRequest("getOpponentData", thisGame.oppId);
            // Each game lands in exactly one list, so sortedGames.Count always equals allGames.Count.
            // The refresh path relies on this.
            if (thisGame.status == "closed" && thisGame.deletedBy != DBData.Get.player.userId)
            {
                finishedGames.Add(thisGame);
            }
            else if (thisGame.whosTurn == DBData.Get.player.userId)
            {
                myGames.Add(thisGame);
            }
            else if (thisGame.whosTurn != DBData.Get.player.userId)
            {
                oppGames.Add(thisGame);
            }
            // unfinishedCount counts only games that are not closed or retired. It sets the bonus tier and
            // popups below. activeGames counts the two turn lists instead.
            if (thisGame.status == "closed" || thisGame.status == "retiredLost" || thisGame.status == "retiredWon")
            {
            }
            else
            {
                unfinishedCount += 1;
            }
        }
        // Games sorted as finished are left out, but a closed game that this player deleted lands
        // in a turn list and is counted here.
        activeGames = myGames.Count + oppGames.Count;
        // The comparison is on the nextTurn strings. Because those are fixed-width digit stamps,
        // this sorts my-turn games oldest turn first, so the nearest deadline comes first.
        myGames.Sort(delegate (Game e1, Game e2) { return e1.nextTurn.CompareTo(e2.nextTurn); });
        oppGames.Sort(delegate (Game e1, Game e2) { return e1.nextTurn.CompareTo(e2.nextTurn); });
        // The opponent-turn and finished groups are reversed to show the most recent turn first.
        oppGames.Reverse();
        finishedGames.Sort(delegate (Game e1, Game e2) { return e1.nextTurn.CompareTo(e2.nextTurn); });
        finishedGames.Reverse();


        // Bonus tiers: VIP holds at least 3, and a non-VIP with the daily flag holds at least 2.
        // Otherwise unfinishedCount decides: 10–19 gives 2, 20 or more gives at least 3, and 0–9
        // drops back to 1.
        if (DBData.Get.player.vip)
        {
            if (DBData.Get.player.bonus < 3)
            {
                DBData.Get.player.bonus = 3;
                DBData.Get.DataRequest("updateBonus", "3");
            }
        }
        else
        {
            if (PlayerPrefs.GetInt("dailyEnabled") > 0)
            {
                if (DBData.Get.player.bonus < 2)
                {
                    DBData.Get.player.bonus = 2;
                    DBData.Get.DataRequest("updateBonus", "2");

                }
            }
            else
            {
                if (unfinishedCount > 9 && unfinishedCount < 20)
                {
                    // In the 10–19 band only a bonus of 1 or 3 is changed, so a bonus already at 2
                    // sends no request.
                    if (DBData.Get.player.bonus == 1 || DBData.Get.player.bonus == 3)
                    {
                        DBData.Get.player.bonus = 2;
                        DBData.Get.DataRequest("updateBonus", "2");
                    }
                    // The triple popup shows only from 15 unfinished games and only after the
                    // stored triplePop stamp has passed. ShowPointsUpgradePop moves that stamp a
                    // day ahead.
                    if (long.Parse(PlayerPrefs.GetString("triplePop", "0")) < long.Parse(DBData.Get.TimeStamp("full")) && unfinishedCount > 14)
                    {
                        StartCoroutine(ShowPointsUpgradePop(true, 3));
                    }
                }
                else if (unfinishedCount > 19)
                {
                    if (DBData.Get.player.bonus < 3)
                    {
                        DBData.Get.player.bonus = 3;
                        DBData.Get.DataRequest("updateBonus", "3");
                    }
                }
                else
                {
                    if (DBData.Get.player.bonus > 1)
                    {
                        DBData.Get.player.bonus = 1;
                        DBData.Get.DataRequest("updateBonus", "1");
                    }
                    // With 5 to 9 unfinished games the double popup is offered, with the same
                    // stamp check on doublePop.
                    if (long.Parse(PlayerPrefs.GetString("doublePop", "0")) < long.Parse(DBData.Get.TimeStamp("full")) && unfinishedCount > 4)
                    {
                        StartCoroutine(ShowPointsUpgradePop(false, 3));
                    }
                }

            }
        }

        if (invitesList.Count > 0)
        {
            // This adds the invite blink only if no invite tween is listed. The list was cleared
            // at the top, so normally a new blink starts here.
            if (InvitesCtrl.Get.inviteLeans.Count < 1)
                InvitesCtrl.Get.inviteLeans.Add(LeanTween.alphaCanvas(Get.inviteBack.GetComponent<CanvasGroup>(), 0, 1).setLoopPingPong().id);
        }
        // The order of sortedGames is the display order: my turn, then the opponent's turn, then
        // finished.
        sortedGames.AddRange(myGames);

        sortedGames.AddRange(oppGames);
        sortedGames.AddRange(finishedGames);
       
        // Surplus item objects are destroyed so every remaining object has a game at the same
        // index in sortedGames.
        if (allGames.Count < allGameObjects.Count)
        {
            // Example: 5 games and 7 objects gives start 5 and leftCount 2, so objects 5 and 6 are
            // destroyed and then removed from the list.
            int start = allGames.Count;
            int leftCount = allGameObjects.Count - allGames.Count;
            for (int i = start; i < allGameObjects.Count; i++)
            {
                Destroy(allGameObjects[i]);
            }
            allGameObjects.RemoveRange(start, leftCount);
        }
        
        if (refresh)
        {
            
            // While the player is inside a game the list is not refilled. Only the sorting, the
            // bonus update and the trimming above take effect.
            if (!APICtrl.Get.insideGame)
            {
                // timeinhour2 removes an expired game's object from allGameObjects: the loop runs
                // over a copy, so each object keeps its game from sortedGames.
                List<GameObject> refreshObjects = new List<GameObject>(allGameObjects);
                for (int f = 0; f < refreshObjects.Count; f++)
                {
                    GameObject gameOBJ = refreshObjects[f];
                    Game thisGame = sortedGames[f];

                    // The item's game and name are blanked before the styler runs. timeinhour2
                    // matches items by thisGame.challengeId, so the previous game bound to this
                    // item cannot be matched while the new one is checked.
                    gameOBJ.GetComponent<GameItemCtrl>().thisGame = new Game();
                    gameOBJ.GetComponent<GameItemCtrl>().playerName.text = string.Empty;

                    
                    // The styler is chosen by status and turn, not by the sort groups. So a closed
                    // game that this player deleted still gets the finished style, even though it
                    // was sorted into a turn group.
                    if (thisGame.status == "closed" || thisGame.status == "retiredLost" || thisGame.status == "retiredWon")
                    {
                        GameFinnished(thisGame, gameOBJ);
                    }
                    else if (thisGame.whosTurn == thisGame.oppId)
                    {
                        GameOppTurn(thisGame, gameOBJ);
                    }
                    else
                    {
                        GameMyTurn(thisGame, gameOBJ);
                    }
                    // Opponent pictures are applied only on refresh, from the PictureCtrl cache.
                    // Without a cached texture, the mask is hidden and the old texture is cleared.
                    if (PictureCtrl.Get.playerImages.ContainsKey(thisGame.oppId))
                    {
                        gameOBJ.GetComponent<GameItemCtrl>().PlayerImage.texture = PictureCtrl.Get.playerImages[thisGame.oppId];
                        gameOBJ.GetComponent<GameItemCtrl>().PlayerImageMask.SetActive(true);
                    }
                    else
                    {
                        gameOBJ.GetComponent<GameItemCtrl>().PlayerImage.texture = null;
                        gameOBJ.GetComponent<GameItemCtrl>().PlayerImageMask.SetActive(false);
                    }
                }

            }
        }
        else
        {
            for (int i = 0; i < textFields.Count; i++)
            {
                // The snippets "next", "skip" and "done" are shown upper-cased. Every snippet has
                // each "§_BREAK_§ " marker, trailing space included, turned into a line break.
                if (textSnippets[i] == "next" || textSnippets[i] == "skip" || textSnippets[i] == "done")
                {
                    textFields[i].text = LangCtrl.TEXT[textSnippets[i]].Replace("§_BREAK_§ ", "\n").ToUpper();
                }
                else
                {
                    textFields[i].text = LangCtrl.TEXT[textSnippets[i]].Replace("§_BREAK_§ ", "\n");
                }
                
            }

            foreach (Game thisGame in sortedGames)
            {
                GameObject newItem = Instantiate(prefabGame);
                newItem.name = "game";
                // The scale is reset after parenting because SetParent keeps the world transform,
                // which can change the local scale under a scaled canvas.
                newItem.transform.SetParent(gridGame.transform);
                newItem.transform.localScale = new Vector3(1, 1, 1);

                allGameObjects.Add(newItem);
                
                if (thisGame.status == "closed" || thisGame.status == "retiredLost" || thisGame.status == "retiredWon")
                {
                    GameFinnished(thisGame, newItem);
                }
                else if (thisGame.whosTurn == thisGame.oppId)
                {
                    GameOppTurn(thisGame, newItem);
                }
                else
                {
                    GameMyTurn(thisGame, newItem);
                }

                // Every new item ends at zero scale before APICtrl.LetsStart is called.
                newItem.transform.localScale = new Vector3(0, 0, 0);

            }

            APICtrl.Get.LetsStart();
        }
    }

    public IEnumerator ShowPointsUpgradePop(bool tripple, float delay)
    {
        // The popup opens only after the delay, and the stamp for the next allowed showing is
        // written only then.
        yield return new WaitForSeconds(delay);
        if (tripple)
        {
            // Storing a stamp one day ahead makes the "triplePop" check in PublishGames fail until
            // that stamp has passed.
            PlayerPrefs.SetString("triplePop", DBData.Get.TimeStamp("addDay"));
            PopUp tPop = new PopUp();
            tPop.id = "actionTriple";
            tPop.type = "bonusPop";
            tPop.content = LangCtrl.TEXT["tripplepop"].ToUpper();
            tPop.buttons = new string[] { LangCtrl.TEXT["ok"].ToUpper() };
            PopupCtrl.Get.OpenPop(tPop);
        }
        else
        {
            PlayerPrefs.SetString("doublePop", DBData.Get.TimeStamp("addDay"));
            PopUp dPop = new PopUp();
            dPop.id = "actionTriple";
            dPop.type = "bonusPop";
            dPop.content = LangCtrl.TEXT["doublepop"].ToUpper();
            dPop.buttons = new string[] { LangCtrl.TEXT["ok"].ToUpper() };
            PopupCtrl.Get.OpenPop(dPop);
        }
    }

    /// <summary>
    /// Styles an item whose turn is the player's: green background, the time left from timeinhour2,
    /// and no delete button or end status.
    /// </summary>
    void GameMyTurn(Game thisGame, GameObject thisObj)
    {
        thisObj.GetComponent<GameItemCtrl>().thisGame = thisGame;
        thisObj.GetComponent<GameItemCtrl>().playerName.text = thisGame.oppName;
        thisObj.GetComponent<Image>().color = ColorCtrl.Get.green;
        thisObj.GetComponent<GameItemCtrl>().timerTXT.text = timeinhour2(thisGame.nextTurn, thisGame, thisObj);
        thisObj.GetComponent<GameItemCtrl>().timeObj.SetActive(true);
        thisObj.GetComponent<GameItemCtrl>().statsObj.SetActive(false);
        thisObj.GetComponent<GameItemCtrl>().deleteBtn.SetActive(false);
        thisObj.GetComponent<GameItemCtrl>().endStatus.SetActive(false);
        // With no country, or no flag resource for it, the fallback texture "Flags/0" is used.
        Texture flag = null;
        if (thisGame.oppCountry != null) {
            flag = Resources.Load("Flags/" + thisGame.oppCountry.ToUpper()) as Texture;
        }
        // Alpha is reset before a new tween starts, because the cancelled tween may have left the
        // icon partly faded.
        thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>().alpha = 1;
        if (thisGame.hasMessage)
        {
            menuChatLeans.Add(LeanTween.alphaCanvas(thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>(), 0, 1).setLoopPingPong().id);

            thisObj.GetComponent<GameItemCtrl>().chatIcon.SetActive(true);
            

        }
        else
        {
            thisObj.GetComponent<GameItemCtrl>().chatIcon.SetActive(false);
            thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>().alpha = 1;
        }

        if (flag != null)
        {
            thisObj.GetComponent<GameItemCtrl>().flag.texture = flag;
        }
        else
        {
            thisObj.GetComponent<GameItemCtrl>().flag.texture = Resources.Load("Flags/0") as Texture;
        }
    }

    /// <summary>
    /// Same as GameMyTurn except for the yellow background. It is used when whosTurn equals the
    /// opponent's id.
    /// </summary>
    void GameOppTurn(Game thisGame, GameObject thisObj)
    {
        thisObj.GetComponent<GameItemCtrl>().thisGame = thisGame;
        thisObj.GetComponent<GameItemCtrl>().playerName.text = thisGame.oppName;
        thisObj.GetComponent<Image>().color = ColorCtrl.Get.yellow;
        thisObj.GetComponent<GameItemCtrl>().timerTXT.text = timeinhour2(thisGame.nextTurn, thisGame, thisObj);
        thisObj.GetComponent<GameItemCtrl>().timeObj.SetActive(true);
        thisObj.GetComponent<GameItemCtrl>().statsObj.SetActive(false);
        thisObj.GetComponent<GameItemCtrl>().deleteBtn.SetActive(false);
        thisObj.GetComponent<GameItemCtrl>().endStatus.SetActive(false);
        Texture flag = null;
        if (thisGame.oppCountry != null)
        {
            flag = Resources.Load("Flags/" + thisGame.oppCountry.ToUpper()) as Texture;
        }
        thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>().alpha = 1;
        if (thisGame.hasMessage)
        {
            menuChatLeans.Add(LeanTween.alphaCanvas(thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>(), 0, 1).setLoopPingPong().id);

            thisObj.GetComponent<GameItemCtrl>().chatIcon.SetActive(true);
        }
        else
        {
            thisObj.GetComponent<GameItemCtrl>().chatIcon.SetActive(false);
            thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>().alpha = 1;
        }

        if (flag != null)
        {
            thisObj.GetComponent<GameItemCtrl>().flag.texture = flag;
        }
        else
        {
            thisObj.GetComponent<GameItemCtrl>().flag.texture = Resources.Load("Flags/0") as Texture;
        }
       
    }

    /// <summary>
    /// Styles a finished item: red background, a delete button bound to this game, and a win or
    /// loss badge decided by whether winner is the player's id.
    /// </summary>
    void GameFinnished(Game thisGame, GameObject thisObj)
    {
        thisObj.GetComponent<GameItemCtrl>().thisGame = thisGame;
        thisObj.GetComponent<GameItemCtrl>().playerName.text = thisGame.oppName;
        thisObj.GetComponent<Image>().color = ColorCtrl.Get.red;
        thisObj.GetComponent<GameItemCtrl>().deleteTxt.text = LangCtrl.TEXT["delete"].ToUpper();
        thisObj.GetComponent<GameItemCtrl>().deleteBtn.GetComponent<BtnDelete>().game = thisGame;
        thisObj.GetComponent<GameItemCtrl>().timeObj.SetActive(false);
        thisObj.GetComponent<GameItemCtrl>().statsObj.SetActive(false);
        thisObj.GetComponent<GameItemCtrl>().deleteBtn.SetActive(true);
        thisObj.GetComponent<GameItemCtrl>().endStatus.SetActive(true);
        if (thisGame.winner == DBData.Get.player.userId)
        {
            thisObj.GetComponent<GameItemCtrl>().endStatus.GetComponent<Image>().color = ColorCtrl.Get.green;
            thisObj.GetComponent<GameItemCtrl>().endStatusTxt.text = LangCtrl.TEXT["winner"].ToUpper();
        }
        else
        {
            thisObj.GetComponent<GameItemCtrl>().endStatus.GetComponent<Image>().color = ColorCtrl.Get.darkRed;
            thisObj.GetComponent<GameItemCtrl>().endStatusTxt.text = LangCtrl.TEXT["looser"].ToUpper();
        }


        // The returned text is not shown for finished games. The call still runs the expiry
        // logic; reminders go only for open games.
        timeinhour2(thisGame.nextTurn, thisGame, thisObj);
        Texture flag = null;
        if (thisGame.oppCountry != null)
        {
            flag = Resources.Load("Flags/" + thisGame.oppCountry.ToUpper()) as Texture;
        }
        thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>().alpha = 1;
        if (thisGame.hasMessage)
        {
            menuChatLeans.Add(LeanTween.alphaCanvas(thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>(), 0, 1).setLoopPingPong().id);

            thisObj.GetComponent<GameItemCtrl>().chatIcon.SetActive(true);

        }
        else
        {
            thisObj.GetComponent<GameItemCtrl>().chatIcon.SetActive(false);
            thisObj.GetComponent<GameItemCtrl>().chatIcon.GetComponent<CanvasGroup>().alpha = 1;
        }

        if (flag != null)
        {
            thisObj.GetComponent<GameItemCtrl>().flag.texture = flag;
        }
        else
        {
            thisObj.GetComponent<GameItemCtrl>().flag.texture = Resources.Load("Flags/0") as Texture;
        }
    }
    /// <summary>
    /// Reads the first 12 characters of times as year, month, day, hour and minute. The deadline is
    /// that moment plus 3 days and 1 hour, compared with the current UTC time. The text returned is
    /// whole hours capped at 72 with an "h" suffix, or minutes with an "m" suffix when under two
    /// hours.
    /// </summary>
    public string timeinhour2(string times, Game thisGame, GameObject thisObj)
    {
        DateTime deadline = new DateTime(int.Parse(times.Substring(0, 4)), int.Parse(times.Substring(4, 2)), int.Parse(times.Substring(6, 2)), int.Parse(times.Substring(8, 2)), int.Parse(times.Substring(10, 2)), 0, 0);

        TimeSpan timeLimit = new TimeSpan(3, 1, 0, 0);
        deadline = deadline.Add(timeLimit);

        TimeSpan timeDiff;
        DateTime now = DateTime.UtcNow;
        // Dropping the sub-second ticks keeps timeDiff's string free of a ".fffffff" fraction.
        // That fraction would add another dot and break the day split below.
        now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Kind);
        timeDiff = deadline - now;

        
        string remains = timeDiff.ToString();
        // A TimeSpan string starts with "-" only when the deadline has passed. The game's item is
        // then destroyed, the game is removed from allGames, and the server is asked to close it.
        // The text is still computed after that.
        if (remains[0].ToString() == "-")
        {
            for (int i=0;i < allGameObjects.Count; i++)
            {
                if (allGameObjects[i].GetComponent<GameItemCtrl>().thisGame.challengeId == thisGame.challengeId)
                {
                    Destroy(allGameObjects[i]);
                    allGameObjects.RemoveAt(i);
                }
            }
            for (int i = 0; i < allGames.Count; i++)
            {
                if (allGames[i].challengeId == thisGame.challengeId)
                {
                    DBData.Get.DataRequest("closeExpiredGame", thisGame.challengeId);
                    allGames.RemoveAt(i);
                }
            }
        }
        // The string has the form [-][d.]hh:mm:ss. Example: "2.05:30:00" splits into a day part of
        // 2 and hours 05, giving 2*24+5 = 53 and the text "53h".
        string[] dayHourMin = remains.Split('.');
        string[] hourMin = dayHourMin[dayHourMin.Length-1].Split(':');
        
        int totalHours = 0;
        if (dayHourMin.Length > 1)
        {
            totalHours = int.Parse(dayHourMin[0]) * 24;
        }
        totalHours += int.Parse(hourMin[0]);
        // A span of 3.01:00:00 gives 73 hours, which is shown as 72.
        if (totalHours > 72)
        {
            totalHours = 72;
        }
        // Under two hours, the time is shown in minutes: "01:30:00" shows "90m", and "-00:30:00"
        // parses to 0 hours and shows "30m".
        if(totalHours < 2 && totalHours > -2)
        {
            // The last-call reminder goes only to an opponent whose turn it is in an open game
            // whose deadline has not passed. oppWarning 2 marks it as sent, and it also blocks the
            // earlier level-1 reminder. The local update stops a resend before fresh server data
            // arrives.
            if (thisGame.status == "open" && remains[0].ToString() != "-" && thisGame.whosTurn != DBData.Get.player.userId && int.Parse(hourMin[1]) < 60 && int.Parse(hourMin[1]) > 0 && thisGame.oppWarning < 2)
            {
                LangCtrl.Get.GetOppLanguage(thisGame.oppLanguage);
                PushCtrl.Get.PostPush(thisGame.oppToken, LangCtrl.OPPTEXT["time_running_out"], LangCtrl.OPPTEXT["time_running_out_sub"].Replace("§_USERNAME_§", DBData.Get.player.displayName), "MoveMade.mp3", 0);
                string jsonText = JsonUtility.ToJson(new ParamUpdateWarning { challengeId = thisGame.challengeId, warning = 2 });
                DBData.Get.DataRequest("updateGameWarning", jsonText);
                thisGame.oppWarning = 2;
            }
            
            // The sign of the hours is dropped with Math.Abs. Minutes are parsed from their own
            // field, so for "-00:30:00" they count as 30.
            return (Math.Abs(totalHours) * 60 + int.Parse(hourMin[1])) + "m";
        }else
        {
            // The earlier "waiting on you" reminder covers 2 to 11 full hours left on the
            // opponent's turn in an open game. It is sent once, only while oppWarning is 0. It is
            // written both to the server and to the local game so that a repeat publish does not
            // send it again.
            if (thisGame.status == "open" && thisGame.whosTurn != DBData.Get.player.userId && totalHours < 12 && totalHours > 1 && thisGame.oppWarning < 1)
            {
                LangCtrl.Get.GetOppLanguage(thisGame.oppLanguage);
                PushCtrl.Get.PostPush(thisGame.oppToken, LangCtrl.OPPTEXT["waiting_on_you"], LangCtrl.OPPTEXT["waiting_on_you_sub"].Replace("§_USERNAME_§", DBData.Get.player.displayName), "MoveMade.mp3", 0);
                string jsonText = JsonUtility.ToJson(new ParamUpdateWarning { challengeId = thisGame.challengeId, warning = 1 });
                DBData.Get.DataRequest("updateGameWarning", jsonText);
                thisGame.oppWarning = 1;
            }
            // Past deadlines of two or more hours also reach this branch and return a negative or
            // capped hour count with "h".
            return totalHours+ "h";
        }
        
    }

}
