/*
 * Drives the scene the host builds with the sample backend through server pushes and checks what
 * each one changes: the game list and its rows, the open game's texts, points and fields, the
 * popups, the player's stats, achievements and high scores. Turn builds a push body from one of
 * the sample's challenges, and Combi edits that body's scriptData. Push sends a body through the
 * scene's "push" command and then waits so the scene can react. Backend.TakeSent and
 * TestScene.Sent are called before an action to drop earlier requests, so later checks see only
 * the requests that action sent.
 */
using System;
using System.Linq;
using GameSparks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The backend's pushes on games, a turn's combi, won and lost, auto delete and the
/// achievements and scores, through the scene the host builds with the sample backend.
/// </summary>
public class GamePushTests
{
    // A push about one of the sample's challenges (0 = c1 against Bo, 1 = c2 against Cleo), edited.
    internal static string Turn(int i, string next, Action<JObject> edit = null)
    {
        // Parses a fresh copy of the sample on each call, so edits never carry over between pushes
        // or tests.
        JObject c = (JObject)JObject.Parse(TestScene.Sample)["challenges"][i];
        c["nextPlayer"] = next;
        // Every push gets the same fixed nextTurn value, whatever the sample holds.
        c["scriptData"]["nextTurn"] = "209901011200";
        // The optional edit gets the scriptData object, not the whole challenge, so Combi can
        // write its keys directly.
        edit?.Invoke((JObject)c["scriptData"]);
        // Wraps the challenge as {"challenge": ...} on one line; the push command takes the type
        // and the JSON as one command string.
        return new JObject { ["challenge"] = c }.ToString(Newtonsoft.Json.Formatting.None);
    }

    // c1's scriptData after a combi of five fields of owner, with the players' combis and Anna's points.
    static Action<JObject> Combi(string owner, int mine, int theirs, bool first = false, int count = 5) => sd =>
    {
        // Tiles are count indices 10 apart, starting at 4 for u1 and at 0 otherwise; for u1 with
        // count 5 that gives 4, 14, 24, 34, 44, the fields the first-combi test expects to be
        // locked.
        sd["combiTiles"] = new JArray(Enumerable.Range(0, count).Select(k => (owner == "u1" ? 4 : 0) + 10 * k));
        sd["firstCombi"] = first;
        // The owner is written only for a first combi; otherwise it is an empty string.
        sd["firstCombiOwner"] = first ? owner : "";
        sd["playerStats"]["u1"]["combi"] = mine;
        sd["playerStats"]["u2"]["combi"] = theirs;
        // Anna (u1) has 60 game points, which the won and lost pops later show as "60 POINTS".
        sd["playerStats"]["u1"]["gamepoints"] = 60;
    };

    /// <summary>
    /// The wait defaults to one second; tests that need animations or popups to finish pass a
    /// longer wait.
    /// </summary>
    static void Push(string type, string json, float wait = 1)
    {
        TestScene.Run("push " + type + " " + json);
        TestScene.Run("wait " + wait);
    }

    /// <summary>
    /// Returns null when no row matches. The "o &amp;&amp;" test uses Unity's object-to-bool
    /// conversion to skip destroyed objects, and hidden rows are skipped as well.
    /// </summary>
    static GameObject Row(string id) => MenuScreenCtrl.Get.allGameObjects.FirstOrDefault(o => o && o.activeSelf && o.GetComponent<GameItemCtrl>().thisGame.challengeId == id);

    [Fact]
    public void AStartedGameIsAddedToTheList()
    {
        TestScene.Start();
        // Clears the start-up requests so the Contains check below sees only what the push caused.
        Backend.TakeSent();
        // The sample's c1 is turned into a new game c9 against u4 named Dan, so the push adds a
        // game rather than updating one.
        Push("ChallengeStartedMessage", Turn(0, "u1").Replace("\"c1\"", "\"c9\"").Replace("\"u2\"", "\"u4\"").Replace("\"Bo\"", "\"Dan\""));

        Assert.Equal("Dan", MenuScreenCtrl.Get.allGames.Single(g => g.challengeId == "c9").oppName);
        Assert.Equal("Dan", Row("c9").GetComponent<GameItemCtrl>().playerName.text);
        Assert.Contains(Backend.TakeSent(), r => r.Contains("\"thisPlayerId\":\"u4\""));
    }

    [Fact]
    public void ATurnOnTheMenuRepublishesTheList()
    {
        TestScene.Start();
        // Before the push, c2 is on the opponent's turn and its row is yellow.
        Assert.Equal(ColorCtrl.Get.yellow, Row("c2").GetComponent<UnityEngine.UI.Image>().color);

        // nextPlayer u1 makes c2 Anna's turn, so the row turns green; on the menu no turn-taken
        // popup opens.
        Push("ChallengeTurnTakenMessage", Turn(1, "u1"));

        Assert.Equal(ColorCtrl.Get.green, Row("c2").GetComponent<UnityEngine.UI.Image>().color);
        Assert.False(PopupCtrl.Get.turntakenMessage.activeSelf);
    }

    [Fact]
    public void InsideAGameOnlyThatGamesTurnGetsThePopAndTexts()
    {
        TestScene.OpenGame();
        // OpenGame opens c1, so this push is about a game in the list that is not the open one:
        // only its list entry changes.
        Push("ChallengeTurnTakenMessage", Turn(1, "u1"));
        Assert.False(PopupCtrl.Get.turntakenMessage.activeSelf);
        Assert.Equal("u1", MenuScreenCtrl.Get.allGames.Single(g => g.challengeId == "c2").whosTurn);
        Assert.Equal("c1", GameCtrl2.Get.thisGame.challengeId);

        // A push for the open game with the opponent next updates the title but shows no popup.
        Push("ChallengeTurnTakenMessage", Turn(0, "u2"));
        Assert.False(PopupCtrl.Get.turntakenMessage.activeSelf);
        Assert.Equal("WAITING FOR BO", GameCtrl2.Get.infoTitle.text);

        // With Anna next on the open game, the popup, the title and the running points (80, taken
        // from the push) all change.
        Push("ChallengeTurnTakenMessage", Turn(0, "u1", sd => sd["runningPoints"] = 80));
        Assert.Equal("turnTaken-c1", PopupCtrl.Get.currPop.id);
        Assert.Equal("BO PLACED A TILE", PopupCtrl.Get.turntakenMessage.GetComponent<PopBadgeInfoCtrl>().title.text);
        Assert.Equal("YOUR TURN AGAINST BO", GameCtrl2.Get.infoTitle.text);
        Assert.Equal("80", GameCtrl2.Get.runningPoints.text);
    }

    [Fact]
    public void AnInvitePushReloadsTheInvites()
    {
        TestScene.Start();
        MenuScreenCtrl.Get.invitesList.Clear();
        TestScene.Sent();

        TestScene.Run("push ChallengeIssuedMessage {\"challenge\":{\"challengeId\":\"inv1\"}}");
        TestScene.Run("wait 1");

        Assert.Contains(TestScene.Sent(), r => r.Contains("\"getInvites\""));
        Assert.Single(MenuScreenCtrl.Get.invitesList);
        Assert.Equal("1", MenuScreenCtrl.Get.invitesTxt.text);
    }

    // A combi adds 25 to the running points when it is the first, 10 otherwise; one tile is no combi.
    [Theory]
    [InlineData("u1", true, 5, "119")]
    [InlineData("u2", false, 5, "104")]
    [InlineData("u1", false, 1, "94")]
    public void ACombisPointsShowWithTheTurn(string next, bool first, int count, string shown)
    {
        TestScene.OpenGame();
        // The combi belongs to whoever is not next, the player who just moved. One tile leaves the
        // base of 94 shown, so a first combi gives 94 + 25 = 119 and a later one 94 + 10 = 104,
        // for either owner. The wait is only 0.2 seconds.
        Push("ChallengeTurnTakenMessage", Turn(0, next, Combi(next == "u1" ? "u2" : "u1", 1, 1, first, count)), 0.2f);
        Assert.Equal(shown, GameCtrl2.Get.runningPoints.text);
    }

    [Fact]
    public void MyFirstCombiLocksItsFieldsAndOpensTheCombiPop()
    {
        TestScene.OpenGame();
        // Anna's own first combi, with u2 next; the three-second wait lets the lock and popup run.
        Push("ChallengeTurnTakenMessage", Turn(0, "u2", Combi("u1", 1, 0, true)), 3);

        foreach (int f in new[] { 4, 14, 24, 34, 44 })
            Assert.True(GameCtrl2.Get.fieldObjects[f].GetComponent<CtrlField>().oLocked.activeSelf);
        Assert.Equal("inGamePop", PopupCtrl.Get.currPop.id);
        // The localized text is compared after its "§_BREAK_§ " marker is replaced by a newline.
        Assert.Equal(LangCtrl.TEXT["got_first_combi"].Replace("§_BREAK_§ ", "\n"), PopupCtrl.Get.currPop.content);
    }

    [Fact]
    public void AWonTurnCountsTheStatsAndTheSecondCombiOpensTheWonPopWithTheLockedPoints()
    {
        // Edits the takeTurn reply so that the move made below comes back as a won game with high
        // score 160 and a clean sheet.
        TestScene.OpenGame(doc =>
        {
            JObject r = (JObject)doc["events"]["takeTurn"]["scriptData"]["TakeTurnReturn"];
            r["gameWon"] = true;
            r["highScore"] = 160;
            r["cleansheet"] = true;
        });
        // Drags Anna's first tile onto a free field of the open game, which sends takeTurn and
        // gets the edited reply.
        TestScene.Run("drag 0 " + TestScene.FreeFieldFor(GameCtrl2.Get.thisGame, GameCtrl2.Get.thisGame.playerTiles[0]));
        TestScene.Run("wait 5");
        Player p = DBData.Get.player;
        // Played goes from the sample's 12 to 13; the other stats take the reply's values.
        Assert.Equal((13, 8, 160, 2), (p.played, p.wins, p.highScore, p.cleanSheets));

        // Anna's second combi (mine = 2) opens the won pop with the 60 points that Combi sets.
        Push("ChallengeTurnTakenMessage", Turn(0, "u2", Combi("u1", 2, 1)), 3);
        Assert.Equal("wonPop-c1", PopupCtrl.Get.currPop.id);
        Assert.Equal("YOU WON 60 POINTS", PopupCtrl.Get.wonPop.GetComponent<PopBadgeInfoCtrl>().content.text);
        Assert.Equal("YOU BEAT BO", GameCtrl2.Get.infoTitle.text);
    }

    // The opponent's second combi loses the game (replayed by refresh); their first only counts
    // the running points down.
    [Theory]
    [InlineData(2, true)]
    [InlineData(2, false)]
    [InlineData(1, false)]
    public void TheOpponentsCombiLosesOnlyWhenItIsTheirSecond_AndAutoDeleteRemovesTheLostGame(int theirs, bool autoDelete)
    {
        // Only the account's autoDelete flag differs between cases; the combi count decides the
        // outcome.
        TestScene.OpenGame(doc => doc["accounts"][0]["scriptData"]["autoDelete"] = autoDelete);
        // u2 owns the combi and Anna is next, so theirs is the opponent's combi count.
        Push("ChallengeTurnTakenMessage", Turn(0, "u1", Combi("u2", 1, theirs)));
        TestScene.Run("call PopupCtrl ClosePop");
        TestScene.Run("wait 2");
        // Requests are cleared after the pop closes, so sent holds only what the refresh caused.
        Backend.TakeSent();
        TestScene.Run("call GameCtrl2 RefreshBoard");
        TestScene.Run("wait 5");
        string sent = string.Join("\n", Backend.TakeSent());

        // A second opponent combi loses: played rises to 13, the status update is sent, and
        // deleteGame follows only with autoDelete. A first one leaves the running points at 94.
        bool lost = theirs > 1;
        Assert.Equal(lost, PopupCtrl.Get.currPop?.id == "gameLost-c1");
        Assert.Equal(lost ? 13 : 12, DBData.Get.player.played);
        Assert.Equal(lost, sent.Contains("\"eventKey\":\"updateGameStatus\",\"gameId\":\"c1\""));
        Assert.Equal(lost && autoDelete, sent.Contains("\"eventKey\":\"deleteGame\""));
        if (lost) Assert.Equal("YOU SECURED 60 POINTS", PopupCtrl.Get.lostPop.GetComponent<PopBadgeInfoCtrl>().content.text);
        else Assert.Equal("94", GameCtrl2.Get.runningPoints.text);

        // Escape leaves the game; the row is gone only when a lost game was deleted.
        TestScene.Run("key escape");
        TestScene.Run("wait 3");
        Assert.False(APICtrl.Get.insideGame);
        Assert.Equal(!(lost && autoDelete), Row("c1") != null);
    }

    [Fact]
    public void AnAchievementOpensTheBadgePop_AndNewHighScoresShowOnTheMenu()
    {
        TestScene.Start();
        // The waits are zero so all pushes queue up before the single wait below; the
        // achievement's pop must still be the one showing.
        Push("AchievementEarnedMessage", "{\"achievementShortCode\":\"STREAK_3\",\"achievementName\":\"Three in a row\"}", 0);
        foreach (var (board, score) in new[] { ("Daily Rank", 40), ("Week Rank", 135), ("Month Rank", 500), ("Year Rank", 1700), ("Other", 9) })
            Push("NewHighScoreMessage", "{\"leaderboardName\":\"" + board + "\",\"leaderboardData\":{\"score\":" + score + "}}", 0);
        TestScene.Run("wait 1");

        Assert.Equal("badge-STREAK_3", PopupCtrl.Get.currPop.id);
        Assert.Equal("STREAK_3", PopupCtrl.Get.badgeWonPop.GetComponent<PopBadgeWonCtrl>().whatBadge);
        Assert.Contains("badgeWonPop/content: Three in a row", TestScene.Run("show"));
        Assert.Contains("STREAK_3", DBData.Get.playerAchievements);
        var m = MenuScreenCtrl.Get;
        // Each named board writes its score to its own field: day, week, month, year.
        Assert.Equal(new[] { "40", "135", "500", "1700" }, new[] { m.dayPoints.text, m.weekPoints.text, m.monthPoints.text, m.yearPoints.text });
    }

    [Fact]
    public void LetsBadgeOpensOneBadgePop_AndABadgeInfoShowsItsTiers()
    {
        TestScene.Start();
        Init.Get.whatBadge = "COMEBACK_1";
        // Setting the static flag with whatBadge asks the scene to open that badge's pop; after
        // the wait the flag must be cleared and exactly one pop opened.
        Init.letsBadge = true;
        TestScene.Run("wait 1");
        Assert.False(Init.letsBadge);
        Assert.Equal("badge-COMEBACK_1", PopupCtrl.Get.currPop.id);

        TestScene.Run("call PopupCtrl ClosePop");
        TestScene.Run("wait 2");
        // Opens the info pop for the streak badge, whose bronze tier text is checked.
        TestScene.Run("call PopupCtrl OpenBadgePop streak");
        Assert.Equal("badgeInfo", PopupCtrl.Get.currPop.type);
        Assert.Equal("3 WINS IN A ROW", PopupCtrl.Get.badgeInfo.GetComponent<PopBadgeInfoCtrl>().bronze.text);
    }

    // A win against the hard computer counts the streak; closing the won pop awards the lowest tier not yet held.
    [Theory]
    [InlineData(2, 0, "HARD_3")]
    [InlineData(5, 1, "HARD_5")]
    [InlineData(3, 1, null)]
    public void AWinAgainstTheComputerSendsTheStreaksBadge(int before, int held, string badge)
    {
        TestScene.Start();
        // The streak count and the highest tier held are kept in PlayerPrefs; the win adds one to
        // the count. With 2 and 0 the count becomes 3 and HARD_3 is sent. With 5 and 1 it becomes
        // 6 and HARD_5 is sent. With 3 and 1 it becomes 4 and nothing is sent.
        PlayerPrefs.SetInt("hardConsecutiveCount", before);
        PlayerPrefs.SetInt("hardConsecutive", held);
        TestScene.Run("call AI OpenAIGame");
        TestScene.Run("wait 1");
        TestScene.Run("call AI CreateAIGame 9");
        TestScene.Run("wait 6");
        // Setting playerCombi to 2 before animating a combi on fields 0 to 4 makes this the
        // player's second combi, which wins the computer game.
        GameCtrl2.Get.thisGame.playerCombi = 2;
        TestScene.Run("call GameCtrl2 AnimateCombi pl [0,1,2,3,4] 0");
        TestScene.Run("wait 3");
        Assert.Equal("wonPop", PopupCtrl.Get.currPop.type);
        // Clears requests so only what closing the won pop sends is checked.
        Backend.TakeSent();

        TestScene.Run("call PopupCtrl ClosePop");
        TestScene.Run("wait 1");
        Assert.Equal(before + 1, PlayerPrefs.GetInt("hardConsecutiveCount"));
        // SingleOrDefault yields null when no awardBadge request was sent and fails the test if
        // more than one was.
        Assert.Equal(badge, Backend.TakeSent().Where(r => r.Contains("awardBadge")).Select(r => (string)JObject.Parse(r)["badge"]).SingleOrDefault());
    }
}
