// Stand-in for the AppsFlyer Unity SDK: events are logged, nothing is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    private static string _customerUserId;
    /// <summary>
    /// The key, debug flag and app ID are dropped; the real SDK applies them.
    /// </summary>
    public static void setAppsFlyerKey(string key) { }
    public static void setIsDebug(bool shouldEnable) { }
    public static void setAppID(string appleAppId) { }
    public static void init(string devKey) => Debug.Log("AppsFlyer: init");
    public static void setCustomerUserID(string id) => _customerUserId = id;
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) =>
        Debug.Log($"AppsFlyer: {eventName} user={_customerUserId} {{{string.Join(", ", eventValues.Select(kv => kv.Key + "=" + kv.Value))}}}");
}
