/*
 * Plays one move each against the computer through the scene's AI script. It checks that the
 * computer's answer follows the drop rules and that the game is saved to aiGame.dat and comes back
 * through Continue. It also checks that a rematch, a shake and a combi turn each leave a save that
 * loads again.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Through the scene the host builds: a game against the computer, a move each, saved and
/// continued.
/// </summary>
public class AiGameTests
{
    [Fact]
    public void TheComputerAnswersWithALegalMove_AndTheGameIsSavedAndContinued()
    {
        TestScene.Start();
        TestScene.Run("call AI OpenAIGame");
        TestScene.Run("wait 1");
        // With no saved game there is nothing to continue.
        Assert.False(MenuCtrl.Get.continueBtn.activeSelf);
        // The argument sets the size of the computer's hand, as the counts of 5 here and 7 for the
        // rematch show.
        TestScene.Run("call AI CreateAIGame 5");
        TestScene.Run("wait 5");
        Game g = GameCtrl2.Get.thisGame;
        Assert.True(g.isAI);
        Assert.Equal(5, g.aiTiles.Count);

        // A colour tile (id 48 or lower) is picked because only those have a field of their own to
        // drop on.
        int slot = g.playerTiles.FindIndex(t => t.id <= 48);
        int mine = TestScene.FreeFieldFor(g, g.playerTiles[slot]);
        // The owners before the move are kept so that the field the computer took can be judged
        // against them afterwards.
        string[] before = g.boardFields.Select(f => f.owner).ToArray();
        TestScene.Run("drag " + slot + " " + mine);
        TestScene.Run("wait 5");
        Assert.Equal("pl", g.boardFields[mine].owner);
        TestScene.WaitForComputer(g);

        // After the computer's move, newTilePlacement holds the field it played.
        int his = g.newTilePlacement;
        Tile used = g.usedTiles.Last();
        BoardField field = g.boardFields[his];
        Assert.Equal("ai", field.owner);
        // A thief must have taken one of the player's fields. Any other tile must have gone on a
        // free field that is not a 13 and that matches the tile, unless the tile is a joker.
        if (used.color == "t")
        {
            Assert.True(g.isThief);
            Assert.Equal("pl", before[his]);
        }
        else
        {
            Assert.Equal("0", before[his]);
            Assert.NotEqual(13, field.number);
            Assert.True(used.color == "j" || (used.color == field.color && used.number == field.number.ToString()));
        }
        Assert.Equal(98, g.runningPoints);
        Assert.StartsWith("YOUR TURN", GameCtrl2.Get.infoTitle.text);

        Assert.True(File.Exists(Application.persistentDataPath + "/aiGame.dat"));
        TestScene.Run("call AI OpenAIGame");
        TestScene.Run("wait 1");
        // Continue loads the saved game into a new Game object with the same owners and computer
        // hand, with the player to move.
        TestScene.Run("tap ContinueBtn");
        TestScene.Run("wait 5");
        Game loaded = GameCtrl2.Get.thisGame;
        Assert.NotSame(g, loaded);
        Assert.Equal(g.boardFields.Select(f => f.owner), loaded.boardFields.Select(f => f.owner));
        Assert.Equal(g.aiTiles.Select(t => t.id), loaded.aiTiles.Select(t => t.id));
        Assert.Equal("pl", loaded.whosTurn);

        // A new game over a saved one (a rematch) replaces the save.
        TestScene.Run("call AI CreateAIGame 7");
        TestScene.Run("wait 5");
        Game rematch = GameCtrl2.Get.thisGame;
        // A combi turn and a shake save the game in play, and it loads again.
        foreach (System.Action save in new System.Action[] { AI.Get.SaveShake, () => AI.Get.TakeTurn(true) })
        {
            save();
            Assert.DoesNotContain("error:", TestScene.Run("call AI Load") + TestScene.Run("wait 5"));
            // A shake changes the colours, so comparing colours shows that the shaken board was
            // saved and loaded back.
            Assert.Equal(rematch.boardFields.Select(f => f.color), GameCtrl2.Get.thisGame.boardFields.Select(f => f.color));
        }
        TestScene.Run("call AI OpenAIGame");
        TestScene.Run("wait 1");
        TestScene.Run("call AI GoToGame");
        TestScene.Run("wait 5");
        // GoToGame yields a new object holding the rematch's seven computer tiles, not the first
        // game's five.
        Assert.NotSame(rematch, GameCtrl2.Get.thisGame);
        Assert.Equal(7, GameCtrl2.Get.thisGame.aiTiles.Count);
    }
}
