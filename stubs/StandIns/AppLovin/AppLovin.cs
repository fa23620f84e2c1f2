/*
 * Stand-in for the AppLovin ad SDK's Unity interface. Every ad is loaded and ready; a shown ad
 * plays to the end and its events reach the listener object (named by SetUnityAdListener) on
 * later frames as "onAppLovinEventReceived" messages, as the SDK sends them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppLovin
{
	static string _listener;

	public static void SetSdkKey(string sdkKey) { Debug.Log("[AppLovin] SetSdkKey"); }

	public static void InitializeSdk() { Debug.Log("[AppLovin] InitializeSdk"); }

	public static void LoadRewardedInterstitial() { Debug.Log("[AppLovin] LoadRewardedInterstitial"); }

	public static void PreloadInterstitial() { Debug.Log("[AppLovin] PreloadInterstitial"); }

	/// <summary>Names the object that receives "onAppLovinEventReceived".</summary>
	public static void SetUnityAdListener(string gameObjectName) { _listener = gameObjectName; }

	public static void ShowAd(float x, float y) { Debug.Log("[AppLovin] ShowAd " + x + ", " + y); }

	public static void HideAd() { Debug.Log("[AppLovin] HideAd"); }

	public static bool HasPreloadedInterstitial() { return true; }

	public static bool IsIncentInterstitialReady() { return true; }

	/// <summary>Shows the interstitial; when it closes the listener gets HIDDENINTER.</summary>
	public static void ShowInterstitial(string placement)
	{
		Debug.Log("[AppLovin] ShowInterstitial " + placement);
		Send("HIDDENINTER");
	}

	/// <summary>Plays the rewarded video to the end: REWARDAPPROVED, then HIDDENREWARDED when it closes.</summary>
	public static void ShowRewardedInterstitial()
	{
		Debug.Log("[AppLovin] ShowRewardedInterstitial");
		Send("REWARDAPPROVED", "HIDDENREWARDED");
	}

	public static void TrackEvent(string name, Dictionary<string, string> parameters)
	{
		Debug.Log("[AppLovin] TrackEvent " + name + " {" + string.Join(", ", parameters.Select(p => p.Key + ": " + p.Value)) + "}");
	}

	/// <summary>Sends the events to the listener object, one a frame, starting next frame.</summary>
	static void Send(params string[] events)
	{
		if (events.Length == 0) return;
		Engine.Post(() =>
		{
			var target = _listener == null ? null : GameObject.Find(_listener);
			if (target != null) target.SendMessage("onAppLovinEventReceived", events[0]);
			Send(events.Skip(1).ToArray());
		});
	}
}
