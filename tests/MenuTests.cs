/*
 * Drives the scene's menus, rows and popups: logging out and back in, the friend list and a friend
 * row's options, adding a friend from a game, deleting a finished game, the first-run list tour,
 * and Escape. Each test starts the scene, issues commands through TestScene.Run, and checks the
 * controllers' singletons. Sent returns the scene's "sent" output as one string; calling it before
 * an action discards earlier requests, so the next call shows only that action's requests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Menus, list rows and the list tour, through the scene the host builds: log out, the friend
/// list and a friend row's options, deleting finished games, the list tour, menus
/// and Escape.
/// </summary>
public class MenuTests
{
    static string Sent() => TestScene.Run("sent");

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // the admin logout, with no menu open
    public void LogOutClearsThePlayerAndShowsTheIntroPopAgain(bool fromProfile)
    {
        TestScene.Start();
        if (fromProfile)
        {
            TestScene.Run("call MenuCtrl OpenMenu profileMenu");
            TestScene.Run("call APICtrl LogOut");
        }
        else
        {
            // Setting adminLogout alone, with no menu open, must trigger the same logout during
            // the wait.
            APICtrl.Get.adminLogout = true;
        }
        TestScene.Run("wait 5");

        Assert.Equal(string.Empty, DBData.Get.player.userId);
        Assert.Null(MenuCtrl.Get.currMenu);
        Assert.Empty(MenuScreenCtrl.Get.allGameObjects);
        // After logout the name field returns to its placeholder and the list is empty.
        Assert.Equal("USERNAME", MenuScreenCtrl.Get.displayName.text);
        Assert.Equal("introPop", PopupCtrl.Get.currPop.id);

        // Signing in again in the same run lists the new player's games.
        TestScene.Run("call DBData DataRequest login {\"username\":\"bo\",\"password\":\"secret2\"}");
        TestScene.Run("wait 5");
        Assert.DoesNotContain("error:", TestScene.Printed);
        Assert.Equal("Anna", Assert.Single(TestScene.GameRows()).playerName.text);
    }

    [Fact]
    public void FriendsAreSortedByNameWithWinPercentAndRedNegativePoints()
    {
        TestScene.Start();

        TestScene.Run("call FriendsCtrl GetFriends");
        TestScene.Run("wait 1");

        var rows = TestScene.FriendRows();
        Assert.Equal(new[] { "Bo", "Cleo" }, rows.Select(r => r.friendName.text));
        Assert.Equal(new[] { "60%", "25%" }, rows.Select(r => r.winPercent.text));
        // Negative points keep their minus sign and turn red; positive points are green.
        Assert.Equal(new[] { "180", "-130" }, rows.Select(r => r.points.text));
        Assert.Equal(ColorCtrl.Get.green, rows[0].points.color);
        Assert.Equal(ColorCtrl.Get.red, rows[1].points.color);
    }

    [Fact]
    public void AFriendRowChallengesThatFriendAndRemovesIt()
    {
        TestScene.Start();
        TestScene.Run("call FriendsCtrl GetFriends");
        TestScene.Run("wait 1");
        Sent();

        // Tapping f2 opens the friend options pop; the action is picked by its localized label,
        // and the request names u2.
        TestScene.Run("tap f2");
        TestScene.Run("wait 1");
        Assert.Equal("friendoption", PopupCtrl.Get.currPop.id);
        TestScene.Run("call PopupCtrl PopAction " + LangCtrl.TEXT["challenge_friend"]);
        TestScene.Run("wait 2");
        Assert.Contains("\"oppId\":\"u2\"", Sent());
        Assert.Contains(LangCtrl.TEXT["player_invited"].Replace("§_USERNAME_§", "Bo").ToUpper(), TestScene.Run("show"));
        TestScene.Run("call PopupCtrl ClosePop");
        TestScene.Run("wait 2");

        TestScene.Run("tap f3");
        TestScene.Run("wait 1");
        TestScene.Run("call PopupCtrl PopAction " + LangCtrl.TEXT["remove_friend"]);
        TestScene.Run("wait 1");
        Assert.DoesNotContain(FriendsCtrl.Get.friendsList, f => f.friendsId == "f3");
        // The removed friend's row is gone, so tapping f3 reports that no active object exists.
        Assert.Contains("no active object f3", TestScene.Run("tap f3"));
        string sent = Sent();
        Assert.Contains("friendOptions", sent);
        Assert.Contains("\"friendsId\":\"f3\"", sent);
    }

    [Fact]
    public void AFriendIsAddedFromTheGame()
    {
        // The open game carries the friend id f9, which the add-friend request activates with
        // activate 1.
        TestScene.OpenGame(d => d["challenges"][0]["scriptData"]["friendsId"] = "f9");
        Sent();

        TestScene.Run("tap AddFriendBtn");
        TestScene.Run("wait 1");
        TestScene.Run("tap ConfirmAddFriendBtn");
        TestScene.Run("wait 1");

        Assert.Contains("\"friendOptions\",\"json\":{\"friendsId\":\"f9\",\"activate\":1}", Sent());
        Assert.Null(MenuCtrl.Get.currMenu);
        Assert.Equal(LangCtrl.TEXT["friend_added_sub"].Replace("§_USERNAME_§", "Bo"), PopupCtrl.Get.currPop.content);
    }

    [Fact]
    public void TheDeleteChoiceRemovesAFinishedGame()
    {
        // AddFinishedGame adds the finished game c3, so the list has three rows.
        TestScene.Start(TestScene.Doc(TestScene.AddFinishedGame));
        Assert.Equal(3, MenuScreenCtrl.Get.allGameObjects.Count);
        Sent();

        TestScene.Run("tap deleteBtn");
        TestScene.Run("wait 1");
        // The delete button stores the very game instance (Assert.Same) that the "this game"
        // choice then removes.
        Assert.Same(PopupCtrl.Get.deleteGame, MenuScreenCtrl.Get.allGames.First(g => g.challengeId == "c3"));
        TestScene.Run("call PopupCtrl PopAction " + LangCtrl.TEXT["this_game"]);
        TestScene.Run("wait 1");

        Assert.DoesNotContain(MenuScreenCtrl.Get.allGames, g => g.challengeId == "c3");
        Assert.Equal(2, MenuScreenCtrl.Get.allGameObjects.Count);
        Assert.Contains("\"challengeId\":\"c3\"", Sent());
    }

    [Fact]
    public void TheListTourStepsAndThenShowsTheGames()
    {
        // An account that has not seen the tour gets it at start: the flag is set and saved, and
        // the rows stay scaled to zero until the tour ends.
        TestScene.Start(TestScene.Doc(d => d["accounts"][0]["scriptData"]["listMenuIntro"] = false));

        Assert.True(DBData.Get.player.listMenuIntro);
        Assert.Contains("listMenuIntro", string.Join("\n", GameSparks.Backend.Requests));
        Assert.True(ListMenuIntroCtrl.Get.slides[0].activeInHierarchy);
        Assert.Equal(Vector3.zero, MenuScreenCtrl.Get.allGameObjects[0].transform.localScale);

        TestScene.Run("call ListMenuIntroCtrl NextSlide");
        TestScene.Run("wait 1");
        Assert.True(ListMenuIntroCtrl.Get.slides[1].activeInHierarchy);
        Assert.False(ListMenuIntroCtrl.Get.slides[0].activeInHierarchy);
        TestScene.Run("call ListMenuIntroCtrl SkipIntro");
        TestScene.Run("wait 2");

        Assert.False(ListMenuIntroCtrl.Get.introHolder.activeInHierarchy);
        Assert.Equal(Vector3.one, MenuScreenCtrl.Get.allGameObjects[0].transform.localScale);
    }

    [Fact]
    public void EscapeClosesTheGameThenTheOpenMenu()
    {
        TestScene.Start();
        // Opens the second row's game; GameCtrl2 must hold that row's game instance itself.
        TestScene.Run("tap game 2");
        TestScene.Run("wait 2");
        Assert.True(APICtrl.Get.insideGame);
        Assert.Same(MenuScreenCtrl.Get.allGameObjects[1].GetComponent<GameItemCtrl>().thisGame, GameCtrl2.Get.thisGame);
        TestScene.Run("key escape");
        TestScene.Run("wait 1");
        Assert.False(APICtrl.Get.insideGame);

        TestScene.Run("call MenuCtrl OpenMenu singlePlayerMenu");
        // The friend list replaces the single player menu as currMenu, so one Escape closes it and
        // leaves no menu open.
        TestScene.Run("call FriendsCtrl GetFriends");
        TestScene.Run("wait 1");
        // The friend list takes the single player menu's place.
        Assert.Same(FriendsCtrl.Get.friendsObject, MenuCtrl.Get.currMenu);
        Assert.False(MenuCtrl.Get.singlePlayerMenu.activeSelf);
        TestScene.Run("key escape");
        TestScene.Run("wait 1");
        Assert.Null(MenuCtrl.Get.currMenu);
        Assert.False(FriendsCtrl.Get.friendsObject.activeSelf);
        Assert.True(APICtrl.Get.menuFader.activeSelf);
    }
}
