/*
 * Drives the scene through profile settings, username and profile replies, the game list's order,
 * timers, expiry and reminders, bonus tiers and their pops, VIP and daily-bonus expiry, invites,
 * random games and rematches. WithGames rebuilds the sample's challenge list from copies of Anna's
 * game against Bo, so each case sets only ids, turn times, next player and status. Most tests edit
 * the sample document before TestScene.Start, then run scene commands and check the singletons'
 * state together with the requests in Backend.Requests or TestScene.Sent. Calling TestScene.Sent
 * before an action clears earlier requests, so the later check sees only what that action sent.
 */
using System.Linq;
using GameSparks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Profile and settings, the game list, invites and new games, through the
/// scene the host builds; then the rules they rest on: the list's order, timers, expiry and
/// reminders, the bonus tiers and their pops, VIP and daily-bonus expiry, the profile replies.
/// </summary>
public class ListJobsTests
{
    /// <summary>
    /// Pop texts are compared in upper case, the form the pops show.
    /// </summary>
    static string Text(string key) => LangCtrl.TEXT[key].ToUpper();

    // The sample with its games replaced by copies of Anna's game against Bo: (id, nextTurn, next player, Anna's status).
    static JObject WithGames(params (string id, string next, string turn, string status)[] games)
    {
        JObject doc = JObject.Parse(TestScene.Sample);
        JObject bo = (JObject)doc["challenges"][0];
        doc["challenges"] = new JArray(games.Select(g =>
        {
            // Each game is a deep copy of Bo's challenge, so editing one never changes the others
            // or the template.
            JObject c = (JObject)bo.DeepClone();
            c["challengeId"] = g.id;
            c["nextPlayer"] = g.turn;
            c["scriptData"]["nextTurn"] = g.next;
            c["scriptData"]["playerStats"]["u1"]["status"] = g.status;
            return c;
        }));
        return doc;
    }

    /// <summary>
    /// count games, all open and on Anna's turn with the same nextTurn, ids g0, g1 and so on.
    /// </summary>
    static JObject MyGames(int count) => WithGames(Enumerable.Range(0, count).Select(i => ("g" + i, "$now-90m", "u1", "open")).ToArray());

    [Fact]
    public void TogglesSendTheirFlags_AndAChangedUsernameIsShownOrTakenIsSaid()
    {
        TestScene.Start();
        TestScene.Run("call MenuCtrl OpenMenu profileMenu");
        TestScene.Run("wait 1");
        // Clears the requests from opening the menu, so sent below holds only the toggles'
        // requests.
        TestScene.Sent();
        TestScene.Run("toggle autoToggle on");
        TestScene.Run("toggle leadToggle on");
        // Turning leadToggle on and then off must leave the flag false while both actions are
        // still sent.
        TestScene.Run("toggle leadToggle off");
        TestScene.Run("wait 1");
        Assert.True(DBData.Get.player.autoDelete);
        Assert.False(DBData.Get.player.leadNotifications);
        string sent = string.Join("\n", TestScene.Sent());
        Assert.Contains("\"action\":\"autoDelete\"", sent);
        Assert.Contains("\"action\":\"leadNotifications\"", sent);

        // Sets the new name to Bo, which the sample treats as taken, so the username pop shows the
        // taken error.
        TestScene.Run("call FBC NewUsername Bo");
        TestScene.Run("call DBData DataRequest changeUsername Bo");
        TestScene.Run("wait 1");
        var pop = PopupCtrl.Get.usernamePop.GetComponent<UsernamePopCtrl>();
        Assert.True(pop.errorObject.activeSelf);
        Assert.Equal(LangCtrl.TEXT["registration_username_taken"], pop.error.text);

        TestScene.Run("call DBData DataRequest changeUsername Dora");
        TestScene.Run("wait 2");
        Assert.Equal("Dora", MenuScreenCtrl.Get.displayName.text);
        Assert.False(PopupCtrl.Get.isOpen);
        // The refetch keeps one row per game.
        Assert.Equal(MenuScreenCtrl.Get.allGames.Count, TestScene.GameRows().Length);
        // The sample has two games; after the refetch there are still two rows.
        Assert.Equal(2, MenuScreenCtrl.Get.allGames.Count);
    }

    [Theory]
    [InlineData(true, "", "emailPass", "profileUpdated", "profile_updated")]
    [InlineData(false, "notSamePassword", "emailPass", "profileUpdatedError1", "profile_updated_error_pass")]
    [InlineData(false, "notValidEmail", "emailPass", "profileUpdatedError1", "profile_updated_error_email")]
    [InlineData(false, "Anna7", "newDisplayName", "usernameTakenPop", null)]
    [InlineData(true, "Dora", "newDisplayName", null, null)]
    public void UpdateProfileRepliesOpenTheirPops(bool updated, string error, string action, string popId, string textKey)
    {
        // The updateProfile reply's Return is replaced with the case's updated flag and error
        // string.
        TestScene.Start(TestScene.Doc(d => d["events"]["updateProfile"]["scriptData"]["Return"] = new JObject { ["updated"] = updated, ["error"] = error }));

        TestScene.Run("call DBData DataRequest updateProfile {\"action\":\"" + action + "\"}");
        TestScene.Run("wait 1");

        // A successful display name change opens no pop and refetches: the name shows Dora and the
        // two rows stay.
        if (popId == null)
        {
            Assert.False(PopupCtrl.Get.isOpen);
            Assert.Equal("Dora", MenuScreenCtrl.Get.displayName.text);
            Assert.Equal(2, TestScene.GameRows().Length);
        }
        else if (textKey == null)
        {
            Assert.Equal(popId, PopupCtrl.Get.currPop.type);
            // A taken name opens usernameTakenPop, which carries the rejected name in badgeName.
            Assert.Equal(error, PopupCtrl.Get.currPop.badgeName);
        }
        else
        {
            Assert.Equal(popId, PopupCtrl.Get.currPop.id);
            Assert.Equal(Text(textKey), PopupCtrl.Get.currPop.content);
        }
    }

    [Fact]
    public void TheListIsOrderedWithTimers_ExpiredGamesClose_RemindersGoOut_AndResumeRefetches()
    {
        // PushService.Sent is cleared first so only this test's pushes are counted.
        PushService.Sent.Clear();
        // The finished game is in the reminder window on Bo's turn: no reminder goes for it.
        TestScene.Start(WithGames(
            ("mineLate", "$now-90m", "u1", "open"), ("mineEarly", "$now-630m", "u1", "open"), ("mine90m", "$now-4290m", "u1", "open"),
            ("theirs5h", "$now-4050m", "u2", "open"), ("theirs35m", "$now-4345m", "u2", "open"),
            ("expired", "$now-4530m", "u2", "open"), ("done", "$now-4050m", "u2", "closed")).ToString());

        void AssertList(params string[] ids)
        {
            GameItemCtrl[] rows = TestScene.GameRows();
            // My turn earliest first, their turn latest first, then the finished.
            Assert.Equal(ids, rows.Select(r => r.thisGame.challengeId));
            // Either minute is accepted so a clock tick during the test does not fail it. The
            // expected timers fit a 4380-minute limit: at -4290m 90m are left; at -90m 4290m,
            // shown floored as 71h; at -630m 62h.
            Assert.Contains(rows[0].timerTXT.text, new[] { "89m", "90m" });
            // With all six ids these are rows 2 and 3, mineLate and theirs5h; the second keeps the
            // same positions from the end after mineEarly is dropped.
            Assert.Equal(new[] { "71h", "5h" }, rows.Skip(ids.Length - 4).Take(2).Select(r => r.timerTXT.text));
            Assert.Contains(rows[ids.Length - 2].timerTXT.text, new[] { "34m", "35m" });
            Assert.Equal(ids.Select(id => id == "done" ? ColorCtrl.Get.red : id.StartsWith("mine") ? ColorCtrl.Get.green : ColorCtrl.Get.yellow),
                rows.Select(r => r.GetComponent<Image>().color));
            // The finished game is the last row, red, with its delete button shown and the loser
            // text.
            Assert.True(rows[ids.Length - 1].deleteBtn.activeSelf);
            Assert.Equal(Text("looser"), rows[ids.Length - 1].endStatusTxt.text);
            // The expired game is removed from the games list, not just hidden.
            Assert.DoesNotContain(MenuScreenCtrl.Get.allGames, g => g.challengeId == "expired");
        }
        string[] all = { "mine90m", "mineEarly", "mineLate", "theirs5h", "theirs35m", "done" };
        AssertList(all);
        Assert.Equal("62h", TestScene.GameRows()[1].timerTXT.text);
        string sent = string.Join("\n", Backend.Requests);
        // The expired game is closed on the backend; warning 1 goes for the game with 5h left and
        // warning 2 for the one with 35m left.
        Assert.Contains("\"eventKey\":\"closeExpiredGame\",\"challengeId\":\"expired\"", sent);
        Assert.Contains("{\"challengeId\":\"theirs5h\",\"warning\":1}", sent);
        Assert.Contains("{\"challengeId\":\"theirs35m\",\"warning\":2}", sent);
        // Loads Bo's language so the expected reminder texts match the pushes sent to his token;
        // only the part before " | " is compared.
        LangCtrl.Get.GetOppLanguage("nl");
        Assert.Equal(new[] { "waiting_on_you", "time_running_out" }.Select(k => "push to token-bo: " + LangCtrl.OPPTEXT[k]),
            PushService.Sent.Select(p => p.Substring(0, p.IndexOf(" | "))));

        TestScene.Sent();
        // Unpausing refetches the list, which must come back in the same order and state.
        TestScene.Run("call Engine Pause false");
        TestScene.Run("wait 2");
        Assert.Contains(TestScene.Sent(), r => r.Contains("ListChallengeRequest"));
        AssertList(all);
        // The warnings were stored: no reminder goes out again.
        Assert.Equal(2, PushService.Sent.Count);

        // A game in the middle of the list expires before a refresh: every other row keeps its game.
        MenuScreenCtrl.Get.allGames.Single(g => g.challengeId == "mineEarly").nextTurn = System.DateTime.UtcNow.AddMinutes(-4500).ToString("yyyyMMddHHmm");
        TestScene.Run("call MenuScreenCtrl PublishGames true");
        TestScene.Run("wait 1");
        // Republishing drops only the expired game; the other rows keep their games and timers.
        AssertList(all.Where(id => id != "mineEarly").ToArray());
    }

    [Theory]
    [InlineData(3, 3, 1, null)]
    [InlineData(5, 1, 1, "doublepop")]
    [InlineData(15, 3, 2, "tripplepop")]
    [InlineData(20, 1, 3, null)]
    public void ActiveGamesSetTheBonusTierAndOfferTheNextOnceADay(int games, int bonus, int tier, string popKey)
    {
        // Open games on Anna's turn set the tier: 3 games give 1, 5 give 1 with the double offer,
        // 15 give 2 with the triple offer, and 20 give 3 with no offer.
        JObject doc = MyGames(games);
        doc["accounts"][0]["scriptData"]["bonus"] = bonus;
        TestScene.Start(doc.ToString());

        Assert.Equal(tier, DBData.Get.player.bonus);
        // updateBonus is sent only when the computed tier differs from the stored bonus.
        Assert.Equal(tier != bonus, Backend.Requests.Any(r => r.Contains("\"eventKey\":\"updateBonus\",\"bonus\":" + tier)));
        if (popKey == null)
        {
            Assert.False(PopupCtrl.Get.isOpen);
            return;
        }
        Assert.Equal("bonusPop", PopupCtrl.Get.currPop.type);
        Assert.Equal(Text(popKey), PopupCtrl.Get.currPop.content);
        TestScene.Run("call PopupCtrl ClosePop");
        // After closing the offer, a resume within the same day must not open it again.
        TestScene.Run("call Engine Pause false");
        TestScene.Run("wait 5");
        Assert.False(PopupCtrl.Get.isOpen);
    }

    [Fact]
    public void ALapsedVipAndALapsedDailyBonusDropToBonusOne_AndAVipWithNoEndStays()
    {
        JObject doc = JObject.Parse(TestScene.Sample);
        JToken me = doc["accounts"][0]["scriptData"];
        me["vip"] = true;
        // A VIP whose end has passed loses VIP status, drops to bonus 1 and sends updateVIP.
        me["vipEnd"] = "20200101000000";
        me["bonus"] = 3;
        TestScene.Start(doc.ToString());
        Assert.False(DBData.Get.player.vip);
        Assert.Equal(1, DBData.Get.player.bonus);
        Assert.Contains(Backend.Requests, r => r.Contains("\"action\":\"updateVIP\""));

        PlayerPrefs.SetInt("dailyEnabled", 1);
        // An enabled daily bonus with a dayAd stamp from TimeStamp("addDay") raises the bonus to 2
        // on resume.
        PlayerPrefs.SetString("dayAd", DBData.Get.TimeStamp("addDay"));
        TestScene.Run("call Engine Pause false");
        TestScene.Run("wait 2");
        Assert.Equal(2, DBData.Get.player.bonus);
        // A dayAd stamp in the past turns the daily bonus off, drops the bonus to 1 and sends
        // updateBonus.
        PlayerPrefs.SetString("dayAd", "20200101000000");
        TestScene.Sent();
        TestScene.Run("call Engine Pause false");
        TestScene.Run("wait 2");
        Assert.Equal(0, PlayerPrefs.GetInt("dailyEnabled"));
        Assert.Equal(1, DBData.Get.player.bonus);
        Assert.Contains(TestScene.Sent(), r => r.Contains("\"eventKey\":\"updateBonus\",\"bonus\":1"));

        // The same document is restarted with an empty vipEnd, which keeps VIP and gives bonus 3
        // even though the stored bonus is 1.
        me["vipEnd"] = string.Empty;
        me["bonus"] = 1;
        TestScene.Start(doc.ToString());
        Assert.True(DBData.Get.player.vip);
        Assert.Equal(3, DBData.Get.player.bonus);
        // Starting again leaves two rows, not the earlier rows plus new ones.
        Assert.Equal(2, MenuScreenCtrl.Get.allGameObjects.Count);
    }

    [Fact]
    public void InvitesAreCountedWithSoundAndPulse_AndAreAcceptedOrDeclined()
    {
        TestScene.Start();
        Assert.Equal("1", MenuScreenCtrl.Get.invitesTxt.text);
        Assert.Contains("sound invite", TestScene.Log);
        Assert.Single(InvitesCtrl.Get.inviteLeans);
        TestScene.Sent();

        // Accepting and declining are separate requests, each carrying its own invite id.
        TestScene.Run("call DBData DataRequest acceptChallenge inv1");
        TestScene.Run("call DBData DataRequest rejectChallenge inv2");
        TestScene.Run("wait 1");
        string[] sent = TestScene.Sent();
        Assert.Contains(sent, r => r.Contains("AcceptChallengeRequest") && r.Contains("\"inv1\""));
        Assert.Contains(sent, r => r.Contains("DeclineChallengeRequest") && r.Contains("\"inv2\""));
    }

    [Theory]
    [InlineData(true, "randomjoined")]
    [InlineData(false, "randomcreated")] // a reply with no scriptData
    public void ARandomGameIsJoinedOrCreated(bool joined, string popId)
    {
        JObject doc = JObject.Parse(TestScene.Sample);
        // Removing the findRandomGames event from the sample makes the search create a game
        // instead of joining one.
        if (!joined) ((JObject)doc["events"]).Remove("findRandomGames");
        TestScene.Start(doc.ToString());
        TestScene.Run("call AI OpenAIGame");
        TestScene.Run("wait 1");
        TestScene.Sent();

        TestScene.Run("call CreateGameCtrl FindRandomGames");
        TestScene.Run("wait 2");

        Assert.Contains(TestScene.Sent(), r => r.Contains("\"findRandomGames\""));
        Assert.False(MenuCtrl.Get.singlePlayerMenu.activeSelf);
        Assert.Equal(popId, PopupCtrl.Get.currPop.id);
        Assert.Equal(Text(joined ? "random_game_joined" : "random_game_created"), PopupCtrl.Get.currPop.content);
    }

    [Fact]
    public void RematchChallengesTheOpponentAgain()
    {
        TestScene.Start();
        TestScene.Run("tap game");
        TestScene.Run("wait 2");
        Assert.Equal("u2", GameCtrl2.Get.thisGame.oppId);
        TestScene.Sent();
        PushService.Sent.Clear();

        // The rematch challenges the same opponent (u2) and sends one push to Bo's token.
        TestScene.Run("call GameCtrl2 ReMatchBtn");
        TestScene.Run("wait 2");

        Assert.Contains(TestScene.Sent(), r => r.Contains("\"challengeFriend\"") && r.Contains("\"oppId\":\"u2\""));
        Assert.Equal("inviteCreated", PopupCtrl.Get.currPop.id);
        Assert.StartsWith("push to token-bo: ", PushService.Sent.Single());
    }
}
