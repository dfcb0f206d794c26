// Stand-in for the analytics SDK (AppsFlyer): prints each event with its values through
// UnityEngine.Engine.Log; the set-up calls keep nothing; nothing leaves the machine.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) { }

    public static void setIsDebug(bool debug) { }

    public static void setAppID(string appId) { }

    public static void init(string key, string callbackObject) { }

    public static void trackEvent(string eventName, string eventValue)
    {
        Engine.Log("analytics: " + eventName + " " + eventValue);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Engine.Log("analytics: " + eventName + " {" + string.Join(", ", eventValues.Select(kv => kv.Key + "=" + kv.Value)) + "}");
    }
}
