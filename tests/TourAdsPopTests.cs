/*
 * Plays the tutorial, the game-menu tour, the ads and the pops through TestScene commands,
 * checking slides, faders, pops, printed ad lines and backend requests. PlayPlainTile drops one
 * ordinary hand tile and waits out the computer's reply. LineUp rewrites board ownership so that a
 * single drop completes five in a row. The tests rely on each wait being long enough for the
 * scene's timed steps, and on WaitForComputer returning only after the computer's move has come
 * back, before the board is read.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tutorial and the menu tour, ads and pops, through the scene the host builds.
/// </summary>
public class TourAdsPopTests
{
    /// <summary>
    /// The first account's scriptData, where flags such as gameMenuIntro and vip are edited.
    /// </summary>
    static JToken Anna(JObject doc) => doc["accounts"][0]["scriptData"];

    /// <summary>
    /// The tile shown in a hand slot is the first child of that slot's inventory field.
    /// </summary>
    static CtrlTile Hand(int slot) => BoardCtrl.Get.inventoryFields[slot].transform.GetChild(0).GetComponent<CtrlTile>();

    // Drops the first plain hand tile on a free field of its colour and number; the computer answers.
    static void PlayPlainTile(Game g)
    {
        for (int s = 0; s < g.playerTiles.Count; s++)
        {
            Tile t = g.playerTiles[s];
            int f = TestScene.FreeFieldFor(g, t);
            // Skips j and t tiles and any tile without a free matching field, so the drag is a
            // plain placement.
            if (t.color == "j" || t.color == "t" || f < 0) continue;
            TestScene.Run("drag " + s + " " + f);
            TestScene.Run("wait 4");
            TestScene.WaitForComputer(g);
            TestScene.Run("wait 3");
            return;
        }
        // Throws when no hand tile can be placed, so a test cannot carry on without having made a
        // move.
        throw new InvalidOperationException("no plain move");
    }

    // A free field that fits, whose four right-hand (or left-hand) row neighbours are unlocked: those
    // become the player's, so a drop on the field makes a combi.
    static int LineUp(Game g, Func<BoardField, bool> fits)
    {
        for (int f = 0; f < 100; f++)
        {
            if (!fits(g.boardFields[f])) continue;
            // Columns 0 to 5 start the line at the field and columns 6 to 9 start it four fields
            // to the left, so all five ids stay in one row of ten: field 25 gives 25 to 29, field
            // 47 gives 43 to 47.
            int start = f % 10 <= 5 ? f : f - 4;
            var others = Enumerable.Range(start, 5).Where(i => i != f).ToList();
            // A locked neighbour cannot join a new line, so the field is passed over.
            if (others.Any(i => g.boardFields[i].locked)) continue;
            // The four neighbours become the player's in the Game data, so a drop on the returned
            // field completes the line.
            others.ForEach(i => g.boardFields[i].owner = "pl");
            return f;
        }
        throw new InvalidOperationException("no line");
    }

    [Fact]
    public void TheTutorialsDemoHandsOutJokerAndThiefWithArrows_AndAComboEndsItWithTheEndPop()
    {
        TestScene.Start();
        TestScene.Run("call APICtrl HowToPlay");
        TestScene.Run("wait 3");
        // Nine taps on btn2 step through the intro slides into the demo game, which ends on slide
        // 9.
        for (int i = 0; i < 9; i++) { TestScene.Run("tap btn2"); TestScene.Run("wait 3"); }
        TestScene.Run("wait 3");
        Game g = GameCtrl2.Get.thisGame;
        Assert.True(g.isDemo);
        Assert.Equal(9, GameIntroCtrl.Get.whatSlide);

        // The first drop counts down on its guide slide; the computer's answer moves the tour on.
        TestScene.Run("drag 0 " + TestScene.FreeFieldFor(g, g.playerTiles[0]));
        // The first drop moves the tour straight from slide 9 to 11 and shows the countdown on the
        // placed tile.
        Assert.Equal(11, GameIntroCtrl.Get.whatSlide);
        Assert.True(GameIntroCtrl.Get.currTile.GetComponent<CtrlTile>().countDown.activeSelf);
        TestScene.Run("wait 4");
        TestScene.WaitForComputer(g);
        // After the computer's reply, its tile stands on newTilePlacement and the tour has reached
        // slide 12.
        Assert.Equal("ai", g.boardFields[g.newTilePlacement].owner);
        Assert.Equal(12, GameIntroCtrl.Get.whatSlide);
        TestScene.Run("wait 3");
        PlayPlainTile(g);
        int joker = g.playerTiles.FindIndex(t => t.color == "j");
        // After the next plain move a joker is in the hand with its arrow shown; one move later
        // the arrow moves from the joker to the thief, on slide 14.
        Assert.True(Hand(joker).arrow.activeSelf);
        PlayPlainTile(g);
        int thief = g.playerTiles.FindIndex(t => t.color == "t");
        Assert.True(Hand(thief).arrow.activeSelf);
        Assert.False(Hand(joker).arrow.activeSelf);
        Assert.Equal(14, GameIntroCtrl.Get.whatSlide);

        // Dropping the joker on a field lined up by LineUp makes a combi, which ends the demo with
        // the cdintroend pop.
        int field = LineUp(g, b => b.owner == "0" && b.number != 13);
        TestScene.Run("drag " + joker + " " + field);
        TestScene.Run("wait 8");
        Assert.Equal("cdintroend", PopupCtrl.Get.currPop.id);
        Assert.Contains("popupCDIntroEnd/share: " + LangCtrl.TEXT["start_playing"].ToUpper(), TestScene.Run("show"));

        // The pop's share button, labelled start_playing, returns to the menu with no pop left and
        // the current slide hidden.
        TestScene.Run("tap share");
        TestScene.Run("wait 3");
        Assert.Null(PopupCtrl.Get.currPop);
        Assert.True(APICtrl.Get.menuFader.activeSelf);
        Assert.False(APICtrl.Get.gameFader.activeSelf);
        Assert.False(GameIntroCtrl.Get.slides[GameIntroCtrl.Get.whatSlide].activeSelf);
    }

    [Theory]
    [InlineData(0)] // before the demo game: back to the main screen
    [InlineData(4)] // in the demo game: the game closes
    public void SkippingTheTutorialReturnsToTheMainScreenWithAds(int nexts)
    {
        TestScene.Start();
        TestScene.Run("call APICtrl HowToPlay");
        TestScene.Run("wait 3");
        for (int i = 0; i < nexts; i++) { TestScene.Run("tap btn2"); TestScene.Run("wait 3"); }
        TestScene.Run("wait 2");
        // Zero taps stay before the demo game; four taps reach it.
        Assert.Equal(nexts > 0, GameCtrl2.Get.thisGame.isDemo);

        // btn1 skips the tutorial from either point.
        TestScene.Run("tap btn1");
        TestScene.Run("wait 4");

        Assert.False(GameIntroCtrl.Get.isActive);
        Assert.True(APICtrl.Get.menuFader.activeSelf);
        Assert.False(APICtrl.Get.gameFader.activeSelf);
        Assert.False(GameIntroCtrl.Get.slides[nexts].activeSelf);
        // Two banner lines appear: one from start-up and one on the return to the main screen.
        Assert.Equal(2, TestScene.Log.Count(l => l == "ads: banner shown at top"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheGameMenuTourStepsToDoneOrSkips(bool skip)
    {
        // With gameMenuIntro false, the tour has not been seen, so opening a game runs it.
        TestScene.Start(TestScene.Doc(d => Anna(d)["gameMenuIntro"] = false));
        TestScene.Run("tap game 1");
        TestScene.Run("wait 3");
        var tour = GameMenuIntroCtrl.Get;
        // Every menu button stays disabled until the tour ends.
        Assert.All(tour.buttons, b => Assert.False(b.GetComponent<Button>().enabled));
        TestScene.Run("wait 5");
        Assert.True(tour.slides[0].activeSelf);
        Assert.Contains(GameSparks.Backend.Requests, r => r.Contains("gameMenuIntro"));

        if (skip)
        {
            TestScene.Run("tap nextBtn");
            TestScene.Run("wait 2");
            Assert.True(tour.slides[1].activeSelf);
            TestScene.Run("tap skipBtn");
        }
        else
        {
            // Five nextBtn taps reach slide 5, where skip and the next text are hidden; a sixth
            // tap ends the tour.
            for (int i = 0; i < 5; i++) { TestScene.Run("tap nextBtn"); TestScene.Run("wait 2"); }
            Assert.True(tour.slides[5].activeSelf);
            Assert.False(tour.skipBtn.activeSelf);
            Assert.False(tour.nextText.activeSelf);
            TestScene.Run("tap nextBtn");
        }
        TestScene.Run("wait 2");

        Assert.All(tour.slides, s => Assert.False(s.activeSelf));
        Assert.All(tour.buttons, b => Assert.True(b.GetComponent<Button>().enabled));
        // Ending the tour either way re-enables the buttons and sets the button holder to y -125.
        Assert.Equal(-125f, tour.buttonHolder.transform.localPosition.y);
    }

    [Fact]
    public void ASignedInPlayerGetsTheBannerAndItsOffset_HideBannerAndTheStoreLink()
    {
        TestScene.Start();

        Assert.Contains("ads: banner shown at top", TestScene.Log);
        // The ads controller's top edge moves down by adOffset to make room for the banner at the
        // top, and adDummy is inactive.
        Assert.Equal(-APICtrl.Get.adOffset, APICtrl.Get.adsController.GetComponent<RectTransform>().offsetMax.y);
        Assert.False(APICtrl.Get.adDummy.activeSelf);

        TestScene.Run("call AdsCtrl HideBanner");
        TestScene.Run("call MenuCtrl OpenRateIt");

        Assert.Contains("ads: banner removed", TestScene.Log);
        Assert.Contains(TestScene.Log, l => l.StartsWith("OpenURL market://"));
    }

    [Fact]
    public void TheRewardedVideoGivesBonusTwoAndTheDailyFlag()
    {
        TestScene.Start();
        // Drains start-up's requests so the Sent below holds only the reward's requests.
        TestScene.Sent();

        TestScene.Run("call AdsCtrl ShowRewardedAd");
        TestScene.Run("wait 1");

        Assert.Contains("ads: rewarded video shown", TestScene.Printed);
        Assert.Equal(2, DBData.Get.player.bonus);
        // The reward sets bonus to 2, sends it with updateBonus and stores dailyEnabled as 1 in
        // PlayerPrefs.
        Assert.Contains(TestScene.Sent(), r => r.Contains("\"updateBonus\"") && r.Contains("\"bonus\":2"));
        Assert.Equal(1, PlayerPrefs.GetInt("dailyEnabled"));
    }

    [Fact]
    public void InterstitialsShowAfterTheFrequencyDoubledWithTheDailyBonus()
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

        // With dailyEnabled set the frequency doubles from 3 to 6: six more chances show nothing
        // and the seventh shows the second interstitial.
        PlayerPrefs.SetInt("dailyEnabled", 1);
        Offer(6);
        Assert.Equal(1, Shown());
        Offer(1);
        Assert.Equal(2, Shown());
    }

    [Theory]
    [InlineData("player", 1)]
    [InlineData("vip", 0)]
    [InlineData("guest", 0)]
    public void TheFourthClosedGameShowsAnInterstitial_ButVipsAndGuestsGetNoAds(string who, int shown)
    {
        TestScene.Start(TestScene.Doc(d =>
        {
            // vip sets the account flag, and guest clears signedIn so that nobody is signed in.
            if (who == "vip") Anna(d)["vip"] = true;
            if (who == "guest") d["signedIn"] = null;
        }));
        for (int i = 0; i < 4; i++)
        {
            // Each round opens a computer game and closes it with escape, so four games are closed
            // in all.
            TestScene.Run("call AI CreateAIGame 5");
            TestScene.Run("wait 4");
            TestScene.Run("key escape");
            TestScene.Run("wait 3");
        }

        Assert.Equal(shown, TestScene.Log.Count(l => l == "ads: interstitial shown"));
        Assert.Equal(shown, TestScene.Log.Count(l => l == "ads: banner shown at top"));
        // Only the ordinary player gets a banner line, and for vips and guests the offset stays 0.
        Assert.Equal(shown == 0 ? 0 : -APICtrl.Get.adOffset, APICtrl.Get.adsController.GetComponent<RectTransform>().offsetMax.y);
    }

    [Fact]
    public void TheSignInPopsSlideForwardAndBack()
    {
        TestScene.StartSignedOut();
        // btnBText1 on the intro slides to the username pop; PopSlideReverseCtrl slides back and
        // puts gameIntro at x 0 again.
        TestScene.Run("tap btnBText1");
        TestScene.Run("wait 1");
        Assert.True(PopupCtrl.Get.usernamePop.activeSelf);
        Assert.False(PopupCtrl.Get.gameIntro.activeSelf);

        TestScene.Run("call PopupCtrl PopSlideReverseCtrl");
        TestScene.Run("wait 1");

        Assert.True(PopupCtrl.Get.gameIntro.activeSelf);
        Assert.False(PopupCtrl.Get.usernamePop.activeSelf);
        Assert.Equal(0, PopupCtrl.Get.gameIntro.transform.localPosition.x);
        Assert.Contains("pop: gameIntro (introPop)", TestScene.Run("show"));
    }

    /// <summary>
    /// Opens an action pop whose only button carries the label and taps that button, so PopAction
    /// picks its branch from the label text.
    /// </summary>
    static void Action(string label)
    {
        TestScene.Run("call PopupCtrl OpenPop {\"id\":\"a\",\"type\":\"action\",\"headline\":\"H\",\"content\":\"C\",\"buttons\":[\"" + label + "\"]}");
        TestScene.Run("wait 1");
        TestScene.Run("tap btnAText2");
        TestScene.Run("wait 2");
    }

    [Fact]
    public void EachPopActionDoesItsOwnBranch()
    {
        TestScene.Start(TestScene.Doc(TestScene.AddFinishedGame));
        var pops = PopupCtrl.Get;
        // Drains the requests so each later sent command reports only one action's requests.
        TestScene.Run("sent");

        // ok just closes the pop and sends nothing.
        Action(LangCtrl.TEXT["ok"]);
        Assert.Null(pops.currPop);
        Assert.Equal(string.Empty, TestScene.Run("sent"));

        Action(LangCtrl.TEXT["turn_vip"]);
        Assert.Same(MenuCtrl.Get.shopMenu, MenuCtrl.Get.currMenu);
        Assert.Null(pops.currPop);

        // upgrade, passed in upper case, opens a URL and leaves the pop open, so it is closed by
        // hand afterwards.
        Action(LangCtrl.TEXT["upgrade"].ToUpper());
        Assert.Contains(TestScene.Log, l => l.StartsWith("OpenURL"));
        Assert.Equal("a", pops.currPop.id);
        TestScene.Run("call PopupCtrl ClosePop");
        TestScene.Run("wait 2");

        // all_finnished removes the finished game c3 from the list and sends a request with
        // allGames true.
        Action(LangCtrl.TEXT["all_finnished"]);
        Assert.DoesNotContain(MenuScreenCtrl.Get.allGames, g => g.challengeId == "c3");
        Assert.Contains("\"allGames\":true", TestScene.Run("sent"));

        // restart_quency reloads the scene, which prints (scene loads again).
        Action(LangCtrl.TEXT["restart_quency"].ToUpper());
        Assert.Contains("(scene loads again)", TestScene.Log);
    }

    [Fact]
    public void AfterTheFirstCombiTheComputerWaitsForTheInGamePop_AndClosingItLeavesNoPopBehind()
    {
        TestScene.Start();
        TestScene.Run("call AI CreateAIGame 5");
        TestScene.Run("wait 5");
        Game g = GameCtrl2.Get.thisGame;
        // Picks the first hand tile that is neither j nor t and has a free matching field; LineUp
        // then finds a field of that tile's colour and number.
        int slot = g.playerTiles.FindIndex(t => t.color != "j" && t.color != "t" && TestScene.FreeFieldFor(g, t) >= 0);
        Tile tile = g.playerTiles[slot];
        int field = LineUp(g, b => b.owner == "0" && b.color == tile.color && b.number.ToString() == tile.number);

        TestScene.Run("drag " + slot + " " + field);
        // The first combi opens inGamePop and holds the computer's turn: newTilePlacement is still
        // the player's field and the locked points stay 0 until the pop closes.
        TestScene.Run("wait 10");
        Assert.Equal("inGamePop", PopupCtrl.Get.currPop.id);
        Assert.Equal(field, g.newTilePlacement);
        Assert.Equal("ai", g.whosTurn);
        Assert.Equal("0", GameCtrl2.Get.lockedPoints.text);

        // Closing the pop lets the computer move, and the locked points then show 25 for the
        // combi.
        TestScene.Run("tap btnTxt");
        TestScene.WaitForComputer(g);
        Assert.NotEqual(field, g.newTilePlacement);
        Assert.Equal("25", GameCtrl2.Get.lockedPoints.text);

        // With no pop left, the tutorial closes none and hides the menu.
        TestScene.Run("key escape");
        TestScene.Run("wait 2");
        TestScene.Run("call APICtrl HowToPlay");
        TestScene.Run("wait 1");
        // No error line is printed when the tutorial opens with no pop to close.
        Assert.DoesNotContain(TestScene.Log, l => l.StartsWith("error"));
        Assert.False(APICtrl.Get.menuFader.activeSelf);
    }
}
