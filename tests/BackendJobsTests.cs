/*
 * Covers the jobs that go through the sample backend and analytics: a taken name on device
 * registration, friend search, the month leaderboard and a button's analytics event. Requests are
 * checked through TestScene.Sent(), and screen text through "show".
 */
using System.Linq;
using Xunit;

/// <summary>
/// The jobs that rest on the backend and analytics,
/// through the scene the host builds with the sample backend.
/// </summary>
public class BackendJobsTests
{
    [Fact]
    public void RegisterDeviceWithATakenNameOffersTheSuggestionAndAFreeNameSignsIn()
    {
        TestScene.StartSignedOut();

        TestScene.Run("call DBData DataRequest registerDevice {\"username\":\"Bo\"}");
        TestScene.Run("wait 2");
        // The taken-name pop carries the backend's suggested name, Bo1, in badgeName.
        Assert.Equal("usernameTakenPop", PopupCtrl.Get.currPop.type);
        Assert.Equal("Bo1", PopupCtrl.Get.currPop.badgeName);
        string pop = TestScene.Run("show");
        // Pop texts come from LangCtrl.TEXT and are shown upper-cased.
        Assert.Contains("userTakenPop/title: " + LangCtrl.TEXT["username_taken"].ToUpper(), pop);
        Assert.Contains("userTakenPop/description: " + LangCtrl.TEXT["username_taken_info"].ToUpper(), pop);
        Assert.Contains("userTakenPop/newName: Bo1", pop);

        TestScene.Run("call DBData DataRequest registerDevice {\"username\":\"Dora\"}");
        TestScene.Run("wait 2");
        Assert.Equal("Dora", DBData.Get.player.displayName);
        Assert.Contains("/displayName: Dora", TestScene.Run("show"));
    }

    [Fact]
    public void SearchSendsTheQueryAndAnEmptyQuerySendsNothing()
    {
        TestScene.Start();
        TestScene.Run("call MenuCtrl OpenMenu searchMenu");
        TestScene.Run("wait 1");
        // The requests sent so far are read and thrown away, so that the next read holds only what
        // the taps send.
        TestScene.Sent();

        TestScene.Run("tap SearchBtn");
        TestScene.Run("wait 1");
        // With the query field empty, a tap on search sends no searchFriends request.
        Assert.DoesNotContain(TestScene.Sent(), r => r.Contains("searchFriends"));

        // Types "o" into the field named q, which the request then carries as "q":"o".
        TestScene.Run("type q o");
        TestScene.Run("tap SearchBtn");
        TestScene.Run("wait 1");
        Assert.Contains(TestScene.Sent(), r => r.Contains("\"searchFriends\"") && r.Contains("\"q\":\"o\""));
        Assert.Equal(new[] { "Bo", "Cleo" }, SearchCtrl.Get.result.Select(f => f.friendName));
    }

    [Fact]
    public void AMonthBoardShowsItsHeadlineAndOneRowPerEntry()
    {
        TestScene.Start();

        TestScene.Run("call LeaderboardCtrl LetsGetleaderboard month");
        TestScene.Run("wait 1");

        // The month headline is the week_rank text with the word for week swapped for the word for
        // month.
        Assert.Equal(LangCtrl.TEXT["week_rank"].Replace(LangCtrl.TEXT["week"], LangCtrl.TEXT["month"]), LeaderboardCtrl.Get.headLine.text);
        Assert.Equal(new[] { "Anna", "Bo", "Cleo" }, LeaderboardCtrl.Get.theList.Select(r => r.playerName));
        Assert.Equal("410", LeaderboardCtrl.Get.theList[0].score);
        // The request asks for the board named by monthRank.month followed by the snapshotMonth
        // time stamp from DBData.
        Assert.Contains(TestScene.Sent(), r => r.Contains("\"monthRank.month." + DBData.Get.TimeStamp("snapshotMonth") + "\""));
    }

    [Fact]
    public void AButtonEventReachesAnalytics()
    {
        TestScene.Start();

        TestScene.Run("call AFBtnCtrl TrigEvent shareVictory");

        // The event reaches the analytics log with an IsTrue=true parameter.
        Assert.Contains("analytics: shareVictory {IsTrue=true}", TestScene.Log);
    }
}
