/*
 * Stand-in for the AppsFlyer SDK's Unity class: accepts the calls and prints them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
	public static void setIsDebug(bool isDebug) { Debug.Log("[AppsFlyer] setIsDebug " + isDebug); }

	public static void setAppID(string appId) { Debug.Log("[AppsFlyer] setAppID"); }

	/// <summary>
	/// The dev key is ignored, not even printed, while the SDK uses it to start tracking.
	/// </summary>
	public static void init(string devKey) { Debug.Log("[AppsFlyer] init"); }

	public static void setCustomerUserID(string customerUserId) { Debug.Log("[AppsFlyer] setCustomerUserID " + customerUserId); }

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Debug.Log("[AppsFlyer] trackRichEvent " + eventName + " {" + string.Join(", ", eventValues.Select(p => p.Key + ": " + p.Value)) + "}");
	}
}
