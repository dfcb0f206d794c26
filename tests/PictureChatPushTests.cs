/*
 * Drives the scene through TestScene's typed commands and checks chat, player pictures and push
 * notifications. The checks read controller state, the printed screen of the show command, and the
 * pushes recorded in PushService.Sent. Each test starts a fresh scene from a backend document,
 * then issues tap, call, push and wait commands; the waits let timed steps finish before the
 * asserts. State shared across commands lives in the controllers' Get singletons, PushService.Sent
 * and the backend's request list, so a test clears or drains these where earlier steps could have
 * filled them.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Chat, pictures and push notifications, through the scene the host builds.
/// </summary>
public class PictureChatPushTests
{
    /// <summary>
    /// Counts only the direct children of the chat grid with the given name, since enumerating a
    /// Transform yields its immediate children, so this counts message rows of one kind.
    /// </summary>
    static int Rows(string name) => ChatCtrl.Get.chatGrid.transform.Cast<Transform>().Count(t => t.gameObject.name == name);

    [Fact]
    public void TheChatOpensWithItsMessagesTakesNewOnesAndPushesASentOne()
    {
        TestScene.Start();
        // Tapping the second game row opens challenge c2; the wait lets the opening finish before
        // the game's id is read.
        TestScene.Run("tap game 2");
        TestScene.Run("wait 2");
        Assert.Equal("c2", GameCtrl2.Get.thisGame.challengeId);

        // Requesting c2's messages through DBData is what opens the chat here, with both sides'
        // stored messages on screen.
        TestScene.Run("call DBData DataRequest getMessages c2");
        TestScene.Run("wait 1");
        Assert.True(ChatCtrl.Get.chatOpen);
        string screen = TestScene.Run("show");
        Assert.Contains("oppMessage: Good luck!", screen);
        Assert.Contains("myMessage: You too", screen);

        // A chatSent script message for the open challenge adds one opponent row, so there are two
        // oppMessage rows afterwards: the stored one and this one.
        TestScene.Run("push ScriptMessage {\"extCode\":\"chatSent\",\"data\":{\"challengeId\":\"c2\",\"message\":\"Hi there\"}}");
        TestScene.Run("wait 1");
        Assert.Contains("oppMessage: Hi there", TestScene.Run("show"));
        Assert.Equal(2, Rows("oppMessage"));

        // Saving a message from this side pushes to the opponent's token, and the push text starts
        // with new_message from the opponent's table OPPTEXT.
        TestScene.Run("call GSManager SaveChat {\"challengeId\":\"c2\"} saveChat See you");
        TestScene.Run("wait 1");
        Assert.Contains(PushService.Sent, s => s.StartsWith("push to token-cleo: " + LangCtrl.OPPTEXT["new_message"]));
    }

    [Fact]
    public void AMessageForAClosedChatMarksItsGameRow()
    {
        TestScene.Start();
        // The message is for c1 while no chat is open, so it sets hasMessage on c1's game and
        // shows that row's chat icon.
        TestScene.Run("push ScriptMessage {\"extCode\":\"chatSent\",\"data\":{\"challengeId\":\"c1\",\"message\":\"Hey\"}}");
        TestScene.Run("wait 1");

        GameItemCtrl row = TestScene.GameRows().Single(r => r.thisGame.challengeId == "c1");
        Assert.True(row.thisGame.hasMessage);
        Assert.True(row.chatIcon.activeSelf);
    }

    [Fact]
    public void PicturesShowOnTheProfileRowsAndFriendsAndAnUploadBecomesTheProfilePicture()
    {
        TestScene.Start();
        Assert.True(PictureCtrl.Get.profileImageObj.activeSelf);
        // Assert.Same shows the profile picture and the opponent's row picture use the very
        // texture objects cached in playerImages under each user id.
        Assert.Same(PictureCtrl.Get.playerImages["u1"], PictureCtrl.Get.profileImage.texture);
        GameItemCtrl boRow = TestScene.GameRows().Single(r => r.thisGame.oppId == "u2");
        Assert.True(boRow.PlayerImageMask.activeSelf);
        Assert.Same(PictureCtrl.Get.playerImages["u2"], boRow.PlayerImage.texture);

        // Loading friends shows the picture holder for the friend who has a picture and hides it
        // for the one who has none.
        TestScene.Run("call FriendsCtrl GetFriends");
        TestScene.Run("wait 2");
        CtrlSearchFriend bo = TestScene.FriendRows().Single(f => f.friendId == "u2");
        CtrlSearchFriend cleo = TestScene.FriendRows().Single(f => f.friendId == "u3");
        Assert.True(bo.imageHolder.activeSelf);
        Assert.NotNull(bo.friendImage.texture);
        Assert.False(cleo.imageHolder.activeSelf);

        byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
        // The bytes go into the data folder as profile.png before the upload, and the current
        // texture is kept so the test can see a new one replace it.
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "profile.png"), png);
        Texture before = PictureCtrl.Get.profileImage.texture;
        // Drains the request log so the later sent command reports only what the upload caused.
        TestScene.Run("sent");
        // After getting an upload URL, the player's profileImage starts with upload- and an
        // updatePicture request has been sent.
        TestScene.Run("call DBData DataRequest getUploadUrl");
        TestScene.Run("wait 2");

        Assert.NotSame(before, PictureCtrl.Get.profileImage.texture);
        Assert.StartsWith("upload-", DBData.Get.player.profileImage);
        Assert.Contains("updatePicture", TestScene.Run("sent"));
    }

    [Fact]
    public void TheDeviceTokenIsSentWhenNewAndAChallengePushesInTheOpponentsLanguage()
    {
        TestScene.Start();
        // Registering yields a device token that is stored on the player and sent with
        // updatePushToken, because the account has none yet.
        string token = PushService.Register();
        Assert.Equal(token, DBData.Get.player.pushToken);
        Assert.Contains(GameSparks.Backend.Requests, r => r.Contains("updatePushToken") && r.Contains(token));

        // The account holds this device's token already: it is not sent again.
        TestScene.Start(TestScene.Doc(d => d["accounts"][0]["scriptData"]["pushToken"] = token), keepData: true);
        Assert.DoesNotContain(GameSparks.Backend.Requests, r => r.Contains("updatePushToken"));

        // Clearing Sent first lets Single below prove that the challenge made exactly one push.
        PushService.Sent.Clear();
        // Challenging u2 pushes an invitation to that player's token, with the challenger's name
        // put in place of §_USERNAME_§, plus a sound and badge 1.
        TestScene.Run("call DBData DataRequest challengeFriend u2");
        TestScene.Run("wait 2");
        // Loads the nl opponent texts so the expected string is built from the same OPPTEXT
        // entries as the push.
        LangCtrl.Get.GetOppLanguage("nl");
        Assert.Equal("push to token-bo: " + LangCtrl.OPPTEXT["game_invitation"] + " | "
            + LangCtrl.OPPTEXT["game_invitation_sub"].Replace("§_USERNAME_§", "Anna") + " (sound Invite.mp3, badge 1)", PushService.Sent.Single());
    }
}
