/*
 * Stand-in for the UniWebView web-view component: a web stand-in that prints what it would load
 * and raises the load-begin event on a later frame, as the page starts loading.
 */
using System;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	[NonSerialized] string _url;
	[NonSerialized] int _loads;

	/// <summary>Raised when a page starts loading, with the view and the URL.</summary>
	public event Action<UniWebView, string> OnLoadBegin;

	public string url { get { return _url; } }

	public void Load(string url)
	{
		_url = url;
		var load = ++_loads;
		Debug.Log("[UniWebView] Load " + url);
		Engine.Post(() =>
		{
			if (this != null && load == _loads && OnLoadBegin != null) OnLoadBegin(this, url);
		});
	}

	public void Show()
	{
		Debug.Log("[UniWebView] Show " + _url);
	}

	/// <summary>Stops the page that is loading.</summary>
	public void Stop()
	{
		_loads++;
		Debug.Log("[UniWebView] Stop " + _url);
	}
}
