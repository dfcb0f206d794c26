/*
 * Checks what start-up shows in each of its states: signed in, signed out and offline. A further
 * test checks that a restart loads the scene again. Each test begins from a fresh TestScene start
 * and reads the controller singletons, the backend's request list and the printed screen.
 */
using UnityEngine;
using Xunit;

/// <summary>Start-up and restart, through the scene the host builds.</summary>
public class StartTests
{
    [Fact]
    public void SignedInStartUpShowsTheMainScreenWithTheGames()
    {
        TestScene.Start();

        // A positive ads frequency, a user id and the my_games text show that the settings, the
        // player and the texts all arrived during start-up.
        Assert.True(DBData.Get.gameSettings.adsFrequency > 0);
        Assert.NotEqual(string.Empty, DBData.Get.player.userId);
        Assert.True(LangCtrl.TEXT.ContainsKey("my_games"));
        Assert.NotEmpty(MenuScreenCtrl.Get.allGames);
        // Each listed game has its own row object, so both lists have the same length.
        Assert.Equal(MenuScreenCtrl.Get.allGames.Count, MenuScreenCtrl.Get.allGameObjects.Count);
        string screen = TestScene.Run("show");
        Assert.Contains("Header/displayName: " + DBData.Get.player.displayName, screen);
        Assert.Contains("GameGrid/game/playerName: " + MenuScreenCtrl.Get.allGames[0].oppName, screen);
        Assert.False(PopupCtrl.Get.isOpen);
    }

    [Fact]
    public void NotSignedInShowsTheIntroPop()
    {
        TestScene.StartSignedOut();

        Assert.Equal("introPop", PopupCtrl.Get.currPop.id);
        Assert.True(PopupCtrl.Get.gameIntro.activeInHierarchy);
        Assert.Contains("gameIntro/btnBObj/btnBText2: " + LangCtrl.TEXT["login"].ToUpper(), TestScene.Run("show"));
        Assert.Empty(MenuScreenCtrl.Get.allGames);
    }

    [Fact]
    public void OfflineShowsTheNoConnectionPop()
    {
        TestScene.Start(offline: true);

        // Offline, start-up stops at the noConn pop, keeps GSStart hidden and never asks the
        // backend for the user.
        Assert.False(Init.isConnected);
        Assert.Equal("noConn", PopupCtrl.Get.currPop.id);
        Assert.False(Init.Get.GSStart.activeSelf);
        Assert.DoesNotContain(GameSparks.Backend.Requests, r => r.Contains("getUser"));
    }

    [Fact]
    public void RestartLoadsTheSceneAgain()
    {
        TestScene.Start();
        Init before = Init.Get;
        DBData data = DBData.Get;

        // RestartQuency loads the scene again, so Init.Get is a new object and the old one
        // compares false, as a destroyed Unity object does.
        TestScene.Run("call APICtrl RestartQuency");
        TestScene.Run("wait 1");

        Assert.NotSame(before, Init.Get);
        Assert.False(before);
        // DBData lives through scene loads, with the signed-in player.
        Assert.Same(data, DBData.Get);
        Assert.NotEqual(string.Empty, DBData.Get.player.userId);

        // The copy made by the new scene is gone: each push is handled once.
        TestScene.Sent();
        // The request log was just drained, so the count below covers only what these two pushes
        // cause; the started message is a turn from GamePushTests with its id changed from c1 to
        // c9.
        TestScene.Run("push ChallengeStartedMessage " + GamePushTests.Turn(0, "u1").Replace("\"c1\"", "\"c9\""));
        TestScene.Run("push ChallengeIssuedMessage {\"challenge\":{\"challengeId\":\"inv1\"}}");
        TestScene.Run("wait 1");
        // Exactly one c9 game and one getInvites request show that each push was handled once.
        Assert.Single(MenuScreenCtrl.Get.allGames, g => g.challengeId == "c9");
        Assert.Single(TestScene.Sent(), r => r.Contains("\"getInvites\""));
    }
}
