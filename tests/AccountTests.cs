/*
 * Drives account flows through the text commands that TestScene.Run takes: "tap" presses a named
 * button, "call" runs a script method with a JSON or plain argument, "wait" lets scene time pass,
 * and "show" prints the scene as path: text lines. Each test starts with nobody signed in. It then
 * checks the backend's signed-in id, the player data in DBData.Get.player, the pop that PopupCtrl
 * holds as whatPop and the printed scene text.
 */
using System.Text.RegularExpressions;
using GameSparks;
using Xunit;

/// <summary>
/// Registering with e-mail and password, recovering and resetting a password, logging in with a
/// wrong and a right one, completing a device registration, through the scene the host builds,
/// starting signed out.
/// </summary>
public class AccountTests
{
    /// <summary>
    /// True when the pop's UsernamePopCtrl has its error object switched on, which is how these
    /// tests see a rejected request.
    /// </summary>
    static bool Error(UnityEngine.GameObject pop) => pop.GetComponent<UsernamePopCtrl>().errorObject.activeSelf;

    [Fact]
    public void RegisteringSignsInWithTheProfile()
    {
        TestScene.StartSignedOut();
        // btnBText1 opens the create pop that the register request reports back to.
        TestScene.Run("tap btnBText1");

        TestScene.Run("call DBData DataRequest registerUser {\"username\":\"dora\",\"email\":\"dora@example.com\",\"password\":\"pw1\"}");
        TestScene.Run("wait 2");

        // The new account's id must reach both the backend session and the player data.
        Assert.Equal("u4", Backend.SignedInUserId);
        Assert.Equal("u4", DBData.Get.player.userId);
        Assert.Equal("dora@example.com", DBData.Get.player.email);
        Assert.Contains("/displayName: dora", TestScene.Run("show"));
        // A successful register leaves no pop open.
        Assert.Null(PopupCtrl.Get.whatPop);
    }

    [Fact]
    public void RegisteringATakenUserNameSignsNobodyInAndKeepsTheCreatePop()
    {
        TestScene.StartSignedOut();
        TestScene.Run("tap btnBText1");

        // The backend already holds the name bo, so the register is refused.
        TestScene.Run("call DBData DataRequest registerUser {\"username\":\"bo\",\"email\":\"x@example.com\",\"password\":\"pw1\"}");
        TestScene.Run("wait 3");

        Assert.Null(Backend.SignedInUserId);
        // A failed register leaves the player's id as an empty string, not null.
        Assert.Equal(string.Empty, DBData.Get.player.userId);
        Assert.Same(PopupCtrl.Get.usernamePop, PopupCtrl.Get.whatPop);
        Assert.DoesNotContain("/displayName: bo", TestScene.Run("show"));
    }

    /// <summary>Login pop, then the recovery slide; asks for a mail to that address.</summary>
    static void RequestRecovery(string email)
    {
        TestScene.Run("tap btnBText2");
        // Slides the login pop on to req1, the first recovery slide, which is where the request's
        // reply is shown.
        TestScene.Run("call PopupCtrl PopSlideCtrl req1");
        TestScene.Run("call DBData DataRequest requestPassword " + email);
        TestScene.Run("wait 1");
    }

    [Fact]
    public void RecoveryShowsTheErrorForAnUnknownAddressAndMovesToTheNextSlideForAKnownOne()
    {
        TestScene.StartSignedOut();
        // An unknown address keeps req1 in front with its error on.
        RequestRecovery("nobody@example.com");
        Assert.Same(PopupCtrl.Get.req1, PopupCtrl.Get.whatPop);
        Assert.True(Error(PopupCtrl.Get.req1));

        // A known address clears req1's error, hides req1 and moves on to req2.
        TestScene.Run("call DBData DataRequest requestPassword anna@example.com");
        TestScene.Run("wait 1");
        Assert.Same(PopupCtrl.Get.req2, PopupCtrl.Get.whatPop);
        Assert.False(Error(PopupCtrl.Get.req1));
        Assert.True(PopupCtrl.Get.req2.activeSelf);
        Assert.False(PopupCtrl.Get.req1.activeSelf);
    }

    [Fact]
    public void AResetWithTheMailedTokenReturnsToTheLoginSlideWhereTheNewPasswordSignsIn()
    {
        TestScene.StartSignedOut();
        RequestRecovery("anna@example.com");
        // The recovery mail prints its token as "(token N)", and the digits are cut from that
        // printed text.
        string token = Regex.Match(TestScene.Printed, @"\(token (\d+)\)").Groups[1].Value;
        // A reset is a login with reset set to true, an empty password, the mailed token and the
        // new password. TOKEN is swapped for the real value below.
        string reset = "call DBData DataRequest login {\"username\":\"anna\",\"password\":\"\",\"reset\":true,\"token\":\"TOKEN\",\"newpassword\":\"new1\"}";

        // The test expects a token of 1 to be refused, so req2 stays in front and shows its error.
        TestScene.Run(reset.Replace("TOKEN", "1"));
        TestScene.Run("wait 1");
        Assert.Same(PopupCtrl.Get.req2, PopupCtrl.Get.whatPop);
        Assert.True(Error(PopupCtrl.Get.req2));

        TestScene.Run(reset.Replace("TOKEN", token));
        TestScene.Run("wait 1");
        Assert.Same(PopupCtrl.Get.loginObj, PopupCtrl.Get.whatPop);
        // The recovery slides are dropped: going back from the login slide reaches the intro pop.
        Assert.Equal(new[] { PopupCtrl.Get.gameIntro, PopupCtrl.Get.loginObj }, PopupCtrl.Get.slides);
        // A reset does not sign in, so the new password is tried separately below.
        Assert.Null(Backend.SignedInUserId);

        // The old password is now a wrong one: the login slide shows the error.
        TestScene.Run("call DBData DataRequest login {\"username\":\"anna\",\"password\":\"secret1\"}");
        TestScene.Run("wait 1");
        Assert.Null(Backend.SignedInUserId);
        Assert.True(Error(PopupCtrl.Get.loginObj));
        // The error line shows the login_error text from LangCtrl.TEXT, upper-cased.
        Assert.Contains("loginObj/errorObject/error: " + LangCtrl.TEXT["login_error"].ToUpper(), TestScene.Run("show"));
        TestScene.Run("call DBData DataRequest login {\"username\":\"anna\",\"password\":\"new1\"}");
        TestScene.Run("wait 2");
        // With the new password anna signs in as u1, and the profile shows Anna.
        Assert.Equal("u1", DBData.Get.player.userId);
        Assert.Contains("/displayName: Anna", TestScene.Run("show"));
    }

    [Fact]
    public void CompletingADeviceRegistrationMarksThePlayerFullyRegisteredAndClosesThePop()
    {
        // The start data is edited so that the scene runs with device id device-2.
        TestScene.StartSignedOut(d => d["deviceId"] = "device-2");
        TestScene.Run("call DBData DataRequest registerDevice {\"username\":\"Dora\"}");
        TestScene.Run("wait 3");
        // A device registration carries only a name, so the player is not yet fully registered.
        Assert.False(DBData.Get.player.fullRegistered);
        // ShowUpdatePop brings up fullReg, the pop that asks for the missing e-mail and password.
        TestScene.Run("call APICtrl ShowUpdatePop");
        TestScene.Run("wait 3");
        Assert.Same(PopupCtrl.Get.fullReg, PopupCtrl.Get.whatPop);

        TestScene.Run("call DBData DataRequest updateRegistration {\"username\":\"Dora\",\"email\":\"dora@example.com\",\"password\":\"pw1\"}");
        TestScene.Run("wait 1");

        Assert.True(DBData.Get.player.fullRegistered);
        Assert.Equal("dora@example.com", DBData.Get.player.email);
        Assert.Null(PopupCtrl.Get.whatPop);
        Assert.False(PopupCtrl.Get.fullReg.activeSelf);
        // Backend.Requests keeps each raw request, so the update must have gone out carrying the
        // new address.
        Assert.Contains(Backend.Requests, r => r.Contains("\"updateRegistration\"") && r.Contains("dora@example.com"));
    }
}
