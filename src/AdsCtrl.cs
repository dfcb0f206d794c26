/*
 * Runs Heyzap banner, interstitial and rewarded video ads for players who are not VIP, reached
 * through the static Get set in Awake. AvctivateAds fetches a rewarded video and shows a top
 * banner. The banner listener toggles a placeholder object. A completed rewarded video grants
 * bonus 2 and stores a daily flag. Interstitials are throttled by a PlayerPrefs counter, and the
 * allowed count doubles while that flag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using Heyzap;

public class AdsCtrl : MonoBehaviour
{
	public static AdsCtrl Get; //Singleton
	public bool dailyEnabled;
	public GameObject adDummy;

	/// <summary>
	/// A banner that loads hides the placeholder, and a banner error shows it again; clicks are
	/// ignored.
	/// </summary>
	Heyzap.HZBannerAd.AdDisplayListener bannerlistener = delegate (string adState, string adTag) {
		if (adState.Equals("loaded"))
		{
			APICtrl.Get.adDummy.SetActive(false);
		}
		if (adState.Equals("error"))
		{
			APICtrl.Get.adDummy.SetActive(true);
		}
		if (adState.Equals("click"))
		{
		}
	};

	/// <summary>
	/// On a completed video the bonus is saved to the database, the day is stored under dayAd,
	/// dailyEnabled is set to 1 and the triple points button is hidden.
	/// </summary>
	HZIncentivizedAd.AdDisplayListener listener = delegate (string adState, string adTag) {
		if (adState.Equals("available"))
		{
			print("REWARDED IS AVAILABLE");
		}
		if (adState.Equals("incentivized_result_complete"))
		{
			DBData.Get.player.bonus = 2;
			//Request data from database
			DBData.Get.DataRequest("updateBonus", "2");
			PlayerPrefs.SetString("dayAd", DBData.Get.TimeStamp("addDay"));
			PlayerPrefs.SetInt("dailyEnabled", 1);
			MenuScreenCtrl.Get.tripplePoints.SetActive(false);
		}
		if (adState.Equals("incentivized_result_incomplete"))
		{
			print("REWARDED IS INCOMPLETE");
		}
	};

	void Start()
	{
		//Start Heyzap
		Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);
		//Set listener for Rewarded ad
		HZIncentivizedAd.SetDisplayListener(listener);
		//Set listener for Banner ads
		Heyzap.HZBannerAd.SetDisplayListener(bannerlistener);
		// A missing key reads as 0, so dailyEnabled starts false.
		if (PlayerPrefs.GetInt("dailyEnabled") > 0)
		{
			dailyEnabled = true;
		}
		else {
			dailyEnabled = false;
		}
	}

	public void Awake()
	{
		Get = this; //Singleton
	}

	public void AvctivateAds()
	{
		// Ads run only for a player with a non-empty userId who is not VIP; otherwise the UI
		// offset for the banner is removed.
		if (DBData.Get.player.userId != string.Empty && !DBData.Get.player.vip)
		{
			Get.CacheRewarded(true, true);
			Get.ShowBanner();
		}
		else {
			APICtrl.Get.SetUIOffset(false);
		}
	}

	public void CacheRewarded(bool daily, bool startup)
	{
		if (!DBData.Get.player.vip)
		{
			//Fetch Rewarded Video ad
			HZIncentivizedAd.Fetch();
		}
	}

	public void ShowBanner()
	{
		if (!DBData.Get.player.vip)
		{
			print("IS IPHONE X: " + Init.isX);
			APICtrl.Get.SetUIOffset(true);
			//Show banner ad
			HZBannerAd.ShowWithOptions(new HZBannerShowOptions
			{
				Position = "top"
			});

			if (Init.isX)
			{
				// On iPhone X the placeholder's top edge is set to APICtrl's topOffset and it is
				// sized to full screen width by 85 high.
				adDummy.GetComponent<RectTransform>().offsetMax = new Vector2(adDummy.GetComponent<RectTransform>().offsetMax.x, APICtrl.Get.topOffset);
				adDummy.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, 85);
			}
			adDummy.SetActive(true);
		}
	}

	public void HideBanner()
	{
		// The editor has no native banner, so only the placeholder is hidden there.
		if (!Application.isEditor)
		{
			HZBannerAd.Destroy();
		}
		else
		{
			adDummy.SetActive(false);
		}
	}

	public void ShowInterstitial(float delay)
	{
		if (!DBData.Get.player.vip)
		{
			StartCoroutine(doShowInterstitial(delay));
		}
	}

	IEnumerator doShowInterstitial(float delay)
	{
		// With adsFrequency 3 the fourth call shows an ad, because 4 > 3, and resets the counter
		// to 0; with dailyEnabled set the limit is 6.
		PlayerPrefs.SetInt("adCount", PlayerPrefs.GetInt("adCount") + 1);
		int aFreq = DBData.Get.gameSettings.adsFrequency;
		if (PlayerPrefs.GetInt("dailyEnabled") > 0)
		{
			aFreq = DBData.Get.gameSettings.adsFrequency * 2;
		}
		if (PlayerPrefs.GetInt("adCount") > aFreq)
		{
			APICtrl.Get.inistitialReady = true;
		}
		yield return new WaitForSeconds(delay);
		// Checked again after the wait because an overlapping call may already have shown an ad
		// and reset the counter.
		if (PlayerPrefs.GetInt("adCount") > aFreq)
		{
			Init.Log("Showing an interstitial", false);
			PlayerPrefs.SetInt("adCount", 0);
			HZInterstitialAd.Show();
		}
	}

	public void ShowRewardedAd()
	{
		// The editor cannot play videos, so it grants the reward directly.
		if (Application.isEditor)
		{
			DBData.Get.player.bonus = 2;
			//Request data from database
			DBData.Get.DataRequest("updateBonus", "2");
			PlayerPrefs.SetString("dayAd", DBData.Get.TimeStamp("addDay"));
			PlayerPrefs.SetInt("dailyEnabled", 1);
		}
		//Show Rewarded Video ad
		if (HZIncentivizedAd.IsAvailable())
		{
			HZIncentivizedAd.Show();
		}
	}

	public void GotoNumfeud()
	{
		Application.OpenURL("market://details?q=pname:com.example.numfeud13/");
	}
}
