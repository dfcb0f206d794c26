using System.Collections.Generic;
using UnityEngine;

public class AFCtrl : MonoBehaviour 
{
	public static AFCtrl Get;

	private void Awake()
	{
		Get = this;
	}
	// Use this for initialization
	void Start () 
	{
		AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setIsDebug (true);

		#if UNITY_ANDROID
		AppsFlyer.setAppID ("YOUR_APPSFLYER_APP_ID");
		AppsFlyer.init ("YOUR_APPSFLYER_DEV_KEY","AppsFlyerTrackerCallbacks");
		#endif
	}

	public static void Event(string name, string value)
	{
		AppsFlyer.trackEvent (name,value); 
	}

	public static void MultiEvent(string name, Dictionary<string, string> eventValues)
	{
		AppsFlyer.trackRichEvent (name,eventValues);
	}
}
