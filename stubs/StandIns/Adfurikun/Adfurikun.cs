/*
 * Stand-in for the Adfurikun ad SDK's Unity components (banner and interstitial, reward movie,
 * interstitial movie). Every ad is ready; a shown ad plays to the end and reports back on a later
 * frame through the same messages the SDK sends to the object that asked for it.
 */
using System;
using System.Collections;
using UnityEngine;

public class AdfurikunUtility : MonoBehaviour
{
	public void showBannerAd(int index)
	{
		Debug.Log("[Adfurikun] showBannerAd " + index);
	}

	public void hideBannerAd(int index)
	{
		Debug.Log("[Adfurikun] hideBannerAd " + index);
	}

	/// <summary>Shows the interstitial; once it is closed, "AdfurikunIntersAdClose" goes to the given object.</summary>
	public void showIntersAd(GameObject target)
	{
		Debug.Log("[Adfurikun] showIntersAd");
		Engine.Post(() =>
		{
			if (target != null) target.SendMessage("AdfurikunIntersAdClose");
		});
	}
}

/// <summary>Shared play-through of the movie components: the status reports, each on its own later frame.</summary>
internal static class AdfurikunMovie
{
	internal static void Play(string product, GameObject target, string message, params int[] statuses)
	{
		Debug.Log("[Adfurikun] " + product);
		Report(target, message, statuses, 0);
	}

	static void Report(GameObject target, string message, int[] statuses, int index)
	{
		if (index >= statuses.Length) return;
		Engine.Post(() =>
		{
			if (target == null) return;
			target.SendMessage(message, new ArrayList { statuses[index] });
			Report(target, message, statuses, index + 1);
		});
	}
}

public class AdfurikunMovieRewardUtility : MonoBehaviour
{
	public enum ADF_MovieStatus { NotPrepared, FinishedPlaying, FailedPlaying, AdClose }

	[NonSerialized] GameObject _srcObject;

	public void setMovieRewardSrcObject(GameObject target) { _srcObject = target; }

	public bool isPreparedMovieReward() { return true; }

	/// <summary>Plays the reward movie: "MovieRewardCallback" gets FinishedPlaying, then AdClose.</summary>
	public void playMovieReward()
	{
		AdfurikunMovie.Play("playMovieReward", _srcObject, "MovieRewardCallback",
			(int)ADF_MovieStatus.FinishedPlaying, (int)ADF_MovieStatus.AdClose);
	}
}

public class AdfurikunMovieInterstitialUtility : MonoBehaviour
{
	public enum ADF_MovieStatus { NotPrepared, FinishedPlaying, FailedPlaying, AdClose }

	[NonSerialized] GameObject _srcObject;

	public void setMovieInterstitialSrcObject(GameObject target) { _srcObject = target; }

	public bool isPreparedMovieInterstitial() { return true; }

	/// <summary>Plays the interstitial movie: "MovieInterstitialCallback" gets FinishedPlaying, then AdClose.</summary>
	public void playMovieInterstitial()
	{
		AdfurikunMovie.Play("playMovieInterstitial", _srcObject, "MovieInterstitialCallback",
			(int)ADF_MovieStatus.FinishedPlaying, (int)ADF_MovieStatus.AdClose);
	}
}
