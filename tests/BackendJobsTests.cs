using System.Linq;
using GameSparks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs that rest on the backend, ads and analytics (J4, J5, J9, J12, J13, J19, J23, J24),
/// through the scene the host builds with the sample backend.
/// </summary>
public class BackendJobsTests
{
    static void StartSignedOut()
    {
        JObject doc = JObject.Parse(TestScene.Sample);
        doc["signedIn"] = null;
        TestScene.Start(doc.ToString());
    }

    static string[] Sent() => Backend.TakeSent().ToArray();

    [Fact]
    public void J5_LoginWithAWrongPasswordShowsTheErrorAndARightOneSignsIn()
    {
        StartSignedOut();
        TestScene.Run("call PopupCtrl PopSlideCtrl loginObj");
        var login = PopupCtrl.Get.loginObj.GetComponent<UsernamePopCtrl>();

        TestScene.Run("call DBData DataRequest login {\"username\":\"anna\",\"password\":\"wrong\"}");
        TestScene.Run("wait 1");
        Assert.True(login.errorObject.activeSelf);
        Assert.Null(Backend.SignedInUserId);

        TestScene.Run("call DBData DataRequest login {\"username\":\"anna\",\"password\":\"secret1\"}");
        TestScene.Run("wait 2");
        Assert.Equal("u1", DBData.Get.player.userId);
        Assert.Contains("/displayName: Anna", TestScene.Run("show"));
    }

    [Fact]
    public void J4_RegisterDeviceWithATakenNameOffersTheSuggestionAndAFreeNameSignsIn()
    {
        StartSignedOut();

        TestScene.Run("call DBData DataRequest registerDevice {\"username\":\"Bo\"}");
        TestScene.Run("wait 2");
        Assert.Equal("usernameTakenPop", PopupCtrl.Get.currPop.type);
        Assert.Equal("Bo1", PopupCtrl.Get.currPop.badgeName);

        TestScene.Run("call DBData DataRequest registerDevice {\"username\":\"Dora\"}");
        TestScene.Run("wait 2");
        Assert.Equal("Dora", DBData.Get.player.displayName);
        Assert.Contains("/displayName: Dora", TestScene.Run("show"));
    }

    [Fact]
    public void J12_FriendsAreSortedByNameWithWinPercentAndRedNegativePoints()
    {
        TestScene.Start();

        TestScene.Run("call FriendsCtrl GetFriends");
        TestScene.Run("wait 1");

        var rows = FriendsCtrl.Get.friendsGrid.transform.Cast<Transform>().Select(t => t.GetComponent<CtrlSearchFriend>()).Where(r => r).ToList();
        Assert.Equal(new[] { "Bo", "Cleo" }, rows.Select(r => r.friendName.text));
        Assert.Equal(new[] { "60%", "25%" }, rows.Select(r => r.winPercent.text));
        Assert.Equal(new[] { "180", "-130" }, rows.Select(r => r.points.text));
        Assert.Equal(ColorCtrl.Get.green, rows[0].points.color);
        Assert.Equal(ColorCtrl.Get.red, rows[1].points.color);
    }

    [Fact]
    public void J13_SearchSendsTheQueryAndAnEmptyQuerySendsNothing()
    {
        TestScene.Start();
        TestScene.Run("call MenuCtrl OpenMenu searchMenu");
        TestScene.Run("wait 1");
        Sent();

        TestScene.Run("tap SearchBtn");
        TestScene.Run("wait 1");
        Assert.DoesNotContain(Sent(), r => r.Contains("searchFriends"));

        TestScene.Run("type q o");
        TestScene.Run("tap SearchBtn");
        TestScene.Run("wait 1");
        Assert.Contains(Sent(), r => r.Contains("\"searchFriends\"") && r.Contains("\"q\":\"o\""));
        Assert.Equal(new[] { "Bo", "Cleo" }, SearchCtrl.Get.result.Select(f => f.friendName));
    }

    [Fact]
    public void J19_AMonthBoardShowsItsHeadlineAndOneRowPerEntry()
    {
        TestScene.Start();

        TestScene.Run("call LeaderboardCtrl LetsGetleaderboard month");
        TestScene.Run("wait 1");

        Assert.Equal(LangCtrl.TEXT["week_rank"].Replace(LangCtrl.TEXT["week"], LangCtrl.TEXT["month"]), LeaderboardCtrl.Get.headLine.text);
        Assert.Equal(new[] { "Anna", "Bo", "Cleo" }, LeaderboardCtrl.Get.theList.Select(r => r.playerName));
        Assert.Equal("410", LeaderboardCtrl.Get.theList[0].score);
        Assert.Contains(Sent(), r => r.Contains("\"monthRank.month." + DBData.Get.TimeStamp("snapshotMonth") + "\""));
    }

    [Fact]
    public void J9_AnInvitePushReloadsTheInvites()
    {
        TestScene.Start();
        MenuScreenCtrl.Get.invitesList.Clear();
        Sent();

        TestScene.Run("push ChallengeIssuedMessage {\"challenge\":{\"challengeId\":\"inv1\"}}");
        TestScene.Run("wait 1");

        Assert.Contains(Sent(), r => r.Contains("\"getInvites\""));
        Assert.Single(MenuScreenCtrl.Get.invitesList);
        Assert.Equal("1", MenuScreenCtrl.Get.invitesTxt.text);
    }

    [Fact]
    public void J23_TheRewardedVideoGivesBonusTwoAndTheDailyFlag()
    {
        TestScene.Start();
        Sent();

        TestScene.Run("call AdsCtrl ShowRewardedAd");
        TestScene.Run("wait 1");

        Assert.Contains("ads: rewarded video shown", TestScene.Printed);
        Assert.Equal(2, DBData.Get.player.bonus);
        Assert.Contains(Sent(), r => r.Contains("\"updateBonus\"") && r.Contains("\"bonus\":2"));
        Assert.Equal(1, PlayerPrefs.GetInt("dailyEnabled"));
    }

    [Fact]
    public void J23_InterstitialsShowAfterTheFrequencyDoubledWithTheDailyBonus()
    {
        TestScene.Start();
        int Shown() => TestScene.Log.Count(l => l == "ads: interstitial shown");
        void Offer(int times)
        {
            for (int i = 0; i < times; i++) { TestScene.Run("call AdsCtrl ShowInterstitial 0"); TestScene.Run("wait 0.1"); }
        }

        // The sample's adsFrequency is 3: the fourth chance shows one.
        Offer(3);
        Assert.Equal(0, Shown());
        Offer(1);
        Assert.Equal(1, Shown());

        PlayerPrefs.SetInt("dailyEnabled", 1);
        Offer(6);
        Assert.Equal(1, Shown());
        Offer(1);
        Assert.Equal(2, Shown());
    }

    [Fact]
    public void J24_AButtonEventReachesAnalytics()
    {
        TestScene.Start();

        TestScene.Run("call AFBtnCtrl TrigEvent shareVictory");

        Assert.Contains("analytics: shareVictory {IsTrue=true}", TestScene.Log);
    }
}
