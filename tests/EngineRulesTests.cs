using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of the scripts that rest on the engine's timing and lifetime: the pop queue, the spinner's
/// minimum time, the tripple ad's panels, delayed sounds and the sound toggle.
/// </summary>
public class EngineRulesTests
{
    static PopUp Pop(string id) => new PopUp { id = id, type = "action", buttons = new[] { "OK" } };

    [Fact]
    public void PopsShowOneAtATimeInQueueOrderAndARepeatedIdIsDropped()
    {
        TestScene.Start();
        PopupCtrl popups = PopupCtrl.Get;

        PopUp three = Pop("first");
        three.buttons = new[] { "A", "B", "C" };
        popups.OpenPop(three);
        popups.OpenPop(Pop("second"));
        popups.OpenPop(Pop("first"));
        Assert.Equal(new[] { "first", "second" }, popups.popUps.Select(p => p.id));
        Assert.Equal("first", popups.currPop.id);
        TestScene.Run("wait 0.7");
        Assert.Equal(Vector3.one, popups.basicMenu.transform.localScale);

        popups.ClosePop();
        TestScene.Run("wait 0.8");
        Assert.Null(popups.currPop);
        Assert.False(popups.basicMenu.activeSelf);
        // The next pop comes a second after the close, on the same object, and grows in again.
        TestScene.Run("wait 0.3");
        Assert.Equal("second", popups.currPop.id);
        Assert.True(popups.basicMenu.activeSelf);
        // One button: the three-button row of the first pop is hidden again.
        Assert.False(popups.basicMenu.GetComponent<PopBasicCtrl>().btnBObj.activeSelf);
        TestScene.Run("wait 0.7");
        Assert.Equal(Vector3.one, popups.basicMenu.transform.localScale);
    }

    [Fact]
    public void ADelayedPopIsQueuedOnlyAfterItsDelay()
    {
        TestScene.Start();
        PopupCtrl popups = PopupCtrl.Get;

        popups.DelayedPop(Pop("later"), 2f);
        TestScene.Run("wait 1.9");
        Assert.Empty(popups.popUps);
        TestScene.Run("wait 0.2");
        Assert.Equal("later", popups.currPop.id);
    }

    [Fact]
    public void TheSpinnerHidesNoSoonerThanTwoSecondsAfterShowing()
    {
        TestScene.Start();
        SpinnerCtrl spinner = SpinnerCtrl.Get;

        SpinnerAlphaCtrl box = spinner.mainboxes[0].GetComponent<SpinnerAlphaCtrl>();
        box.deactivateWhenDone = true;
        spinner.ShowSpinner(true);
        spinner.HideSpinner();
        // A box that turns off when done does so only once its fade is done.
        TestScene.Run("wait 0.1");
        Assert.True(box.gameObject.activeSelf);
        TestScene.Run("wait 0.5");
        Assert.False(box.gameObject.activeSelf);
        Assert.Equal(1f, box.menu.alpha);
        TestScene.Run("wait 1.3");
        Assert.True(spinner.spinnerIsRunning);
        Assert.True(spinner.dimmer.activeSelf);
        TestScene.Run("wait 0.8");
        Assert.False(spinner.spinnerIsRunning);
        Assert.False(spinner.dimmer.activeSelf);
    }

    [Fact]
    public void TheTrippleAdShowsPanelsZeroOneZero()
    {
        TestScene.Start();
        GameObject tripple = Object.Instantiate(APICtrl.Get.trippleObj);
        tripple.SetActive(true);
        TrippleAdCtrl ad = tripple.GetComponent<TrippleAdCtrl>();
        int Shown() => ad.textAreaObjects.IndexOf(ad.currTextObj);

        TestScene.Run("wait 3");
        Assert.Equal(0, Shown());
        TestScene.Run("wait 5");
        Assert.Equal(1, Shown());
        TestScene.Run("wait 1");
        Assert.False(ad.textAreaObjects[0].activeSelf);
        TestScene.Run("wait 4");
        Assert.Equal(0, Shown());
        Assert.True(ad.textAreaObjects[0].activeSelf);
    }

    [Fact]
    public void ADelayedMoveSoundIsDroppedWhenItsObjectIsDeactivatedFirst()
    {
        TestScene.Start();
        AudioCtrl audio = AudioCtrl.Get;

        audio.PlayerMove(0.5f);
        Assert.DoesNotContain("sound move", TestScene.Run("wait 0.4"));
        Assert.Contains("sound move", TestScene.Run("wait 0.2"));

        audio.PlayerMove(0.5f);
        audio.gameObject.SetActive(false);
        audio.gameObject.SetActive(true);
        Assert.DoesNotContain("sound move", TestScene.Run("wait 1"));
    }

    [Fact]
    public void TheAudioToggleStoresSfxAndSwitchesTheFxSource()
    {
        TestScene.Start();
        TestScene.Run("call MenuCtrl OpenMenu profileMenu");
        TestScene.Run("wait 1");

        string off = TestScene.Run("toggle audioToggle off");
        Assert.Equal(0, PlayerPrefs.GetInt("sfx"));
        Assert.False(AudioCtrl.Get.fx.enabled);
        // The click before the switch is heard, the one after it is not.
        Assert.Single(off.Split('\n'), l => l == "sound click");

        string on = TestScene.Run("toggle audioToggle on");
        Assert.Equal(1, PlayerPrefs.GetInt("sfx"));
        Assert.True(AudioCtrl.Get.fx.enabled);
        Assert.Single(on.Split('\n'), l => l == "sound click");
    }
}
