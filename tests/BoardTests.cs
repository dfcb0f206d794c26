/*
 * Opens the sample's game c1, in which Anna (u1) plays Bo (u2), through the scene, with optional
 * edits to its document. It drags hand tiles onto board fields, lets the countdown run, and reads
 * what goes to the backend with "sent". It also checks the drop rules, the shake, the refresh
 * replay and swapping a tile that cannot be played.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Placing a tile and the in-game actions around a turn, through the scene the host
/// builds; and the rules of a legal drop.
/// </summary>
public class BoardTests
{
    // The sample's game c1 (Anna's turn against Bo) with the edits made to its document and its scriptData.
    static void OpenGame(Action<JObject, JObject> edit = null) =>
        TestScene.OpenGame(doc => edit?.Invoke(doc, (JObject)doc["challenges"][0]["scriptData"]));

    /// <summary>
    /// Hand slot i. A tile in the slot is its child.
    /// </summary>
    static Transform Slot(int i) => BoardCtrl.Get.inventoryFields[i].transform;

    /// <summary>
    /// allFields lists the hand slots first and then the board, so board field i sits at index
    /// inventoryFields.Count + i.
    /// </summary>
    static CtrlField Field(int i) => BoardCtrl.Get.allFields[BoardCtrl.Get.inventoryFields.Count + i].GetComponent<CtrlField>();

    // The first free field of the colour and number of the hand tile in slot.
    static int FreeFieldFor(int slot) => TestScene.FreeFieldFor(GameCtrl2.Get.thisGame, GameCtrl2.Get.thisGame.playerTiles[slot]);

    /// <summary>
    /// A drop counts as placed when the picked field is the target. The slot must then be empty, or
    /// still hold its one tile if the drop was refused.
    /// </summary>
    static bool Placed(int slot, int field)
    {
        TestScene.Run("drag " + slot + " " + field);
        bool placed = GameCtrl2.Get.pickedField == Field(field).gameObject;
        Assert.Equal(placed ? 0 : 1, Slot(slot).childCount);
        return placed;
    }

    [Fact]
    public void ALegalDropCountsDownThenSendsTheTurn_AndTheReplysTileFillsTheHand()
    {
        OpenGame();
        int field = FreeFieldFor(0);
        // Empties the sent log, so that later reads show only this move's requests.
        TestScene.Run("sent");

        Assert.True(Placed(0, field));
        CtrlTile tile = Field(field).childTile.GetComponent<CtrlTile>();
        Assert.True(tile.countDown.activeSelf);
        TestScene.Run("wait 2");
        // Two seconds into the countdown nothing has been sent, and by four seconds the turn has
        // gone.
        Assert.DoesNotContain("takeTurn", TestScene.Run("sent"));

        TestScene.Run("wait 2");
        string sent = TestScene.Run("sent");
        Assert.Contains("\"eventKey\":\"takeTurn\"", sent);
        // The turn names the board field and hand slot 0, and carries neither the thief nor the
        // joker flag.
        Assert.Contains("\"newTilePlacement\":" + field + ",\"usedInvPlacement\":0,\"isThief\":false,\"isJoker\":false", sent);
        Assert.Equal("u1", Field(field).owner);
        TestScene.Run("wait 1");
        // The sample answers a joker for the used slot.
        Assert.Equal("j", Slot(0).GetChild(0).GetComponent<CtrlTile>().color);
    }

    [Fact]
    public void AnErrorReplyReturnsTheTileWithTheTurnErrorPop()
    {
        // The backend's reply to takeTurn is replaced with an error.
        OpenGame((doc, game) => doc["events"]["takeTurn"] = JObject.Parse("{\"error\":{\"turn\":\"invalid\"}}"));
        int field = FreeFieldFor(0);
        Assert.True(Placed(0, field));
        TestScene.Run("wait 5");

        Assert.Equal("turnError", PopupCtrl.Get.currPop.id);
        Assert.Equal(1, Slot(0).childCount);
        Assert.True(Slot(0).GetChild(0).GetComponent<CtrlTile>().thisValue.enabled);
        // After the error the tile is back in its slot and usable, and the field is free again.
        Assert.Equal("0", Field(field).owner);
    }

    [Fact]
    public void PickingThePlacedTileUpDuringTheCountDownCancelsTheMove()
    {
        OpenGame();
        int field = FreeFieldFor(0);
        Assert.True(Placed(0, field));
        TestScene.Run("wait 1");
        DragHandler tile = Field(field).childTile.GetComponent<DragHandler>();
        var data = new PointerEventData(null);
        // A begin and end drag with no drop picks the tile up off the field.
        tile.OnBeginDrag(data);
        tile.OnEndDrag(data);
        TestScene.Run("sent");
        // Four seconds is past the point at which a running countdown would have sent the turn.
        TestScene.Run("wait 4");

        Assert.DoesNotContain("takeTurn", TestScene.Run("sent"));
        Assert.Same(Slot(0), tile.transform.parent);
        Assert.False(tile.GetComponent<CtrlTile>().countDown.activeSelf);
        Assert.Null(Field(field).childTile);
        // The hand is free again: the move can be made anew.
        Assert.True(Placed(0, field));
    }

    // Slot 0 holds the sample's b1, slot 1 a joker, slot 2 a thief; Bo (u2) owns fields 0 (locked
    // here) and 45.
    [Theory]
    [InlineData("colour tile on its field", true, 0, -1, true)]
    [InlineData("colour tile on another colour", true, 0, 1, false)]
    [InlineData("joker on a free field", true, 1, 1, true)]
    [InlineData("joker on a free 13", true, 1, 74, false)]
    [InlineData("thief on the opponent's field", true, 2, 45, true)]
    [InlineData("thief on the opponent's locked field", true, 2, 0, false)]
    [InlineData("thief on a free field", true, 2, 1, false)]
    [InlineData("colour tile out of turn", false, 0, -1, false)]
    public void ADropIsPlacedOnlyWhereTheRulesAllow(string what, bool myTurn, int slot, int field, bool placed)
    {
        OpenGame((doc, game) =>
        {
            if (!myTurn) doc["challenges"][0]["nextPlayer"] = "u2";
            JArray hand = (JArray)game["playerTiles"]["u1"];
            hand[1] = JObject.Parse("{\"id\":49,\"color\":\"j\",\"number\":\"J\"}");
            hand[2] = JObject.Parse("{\"id\":51,\"color\":\"t\",\"number\":\"T\"}");
            game["boardTiles"][0]["locked"] = true;
        });
        // A field of -1 stands for the slot tile's own free field.
        if (field < 0) field = FreeFieldFor(slot);
        Assert.True(Placed(slot, field) == placed, what);
        // isJoker and isThief are set only when the joker or the thief is actually placed.
        Assert.Equal(placed && slot == 1, GameCtrl2.Get.isJoker);
        Assert.Equal(placed && slot == 2, GameCtrl2.Get.isThief);
    }

    [Fact]
    public void AShakenBoardIsSentWithTheTurn_AndRefreshReplaysTheLastMove()
    {
        OpenGame();
        // A refresh replays the opponent's last move, which plays the move sound.
        Assert.Contains("sound move", TestScene.Run("call GameCtrl2 RefreshBoard") + TestScene.Run("wait 3"));

        TestScene.Run("call GameCtrl2 ShakeBoard");
        TestScene.Run("wait 2");
        int field = FreeFieldFor(0);
        // After a shake the field on screen shows the shaken game data's colour.
        Assert.Equal(GameCtrl2.Get.thisGame.boardFields[field].color, Field(field).color);
        TestScene.Run("sent");
        Assert.True(Placed(0, field));
        TestScene.Run("wait 4");
        string sent = TestScene.Run("sent");
        Assert.Contains("\"shake\":true", sent);
        // A turn after a shake carries the flag and the new board fields.
        Assert.Contains("\"newBoardFields\":[{", sent);
    }

    [Fact]
    public void RefreshBeforeTheOpponentHasMovedReplaysNothing()
    {
        // With newTilePlacement set to 999, a refresh must log no error and play no move sound.
        OpenGame((doc, game) => game["newTilePlacement"] = 999);
        string log = TestScene.Run("call GameCtrl2 RefreshBoard") + TestScene.Run("wait 3");
        Assert.DoesNotContain("error:", log);
        Assert.DoesNotContain("sound move", log);
    }

    [Fact]
    public void AnUnplayableTileIsSwappedForANewOne()
    {
        // No free field is a red 14.
        OpenGame((doc, game) => game["playerTiles"]["u1"][3] = JObject.Parse("{\"id\":99,\"color\":\"r\",\"number\":\"14\"}"));
        // The unplayable tile raises the newtilereplace pop, with aType set to its slot, 3.
        Assert.Equal("newtilereplace", PopupCtrl.Get.currPop.type);
        Assert.Equal(3, PopupCtrl.Get.currPop.aType);
        TestScene.Run("sent");

        // The pop is answered with the upper-cased get_new_tile button text.
        TestScene.Run("call PopupCtrl PopAction " + LangCtrl.TEXT["get_new_tile"].ToUpper());
        TestScene.Run("wait 3");
        // The new tile comes through updateGameData and fills slot 3, both in the game data and on
        // screen.
        Assert.Contains("\"eventKey\":\"updateGameData\"", TestScene.Run("sent"));
        Tile now = GameCtrl2.Get.thisGame.playerTiles[3];
        Assert.NotEqual("14", now.number);
        Assert.Equal(now.number, Slot(3).GetChild(0).GetComponent<CtrlTile>().number);
    }
}
