/*
 * Stand-in for UniRx's ObservableWWW and WWWErrorException: each subscription sends a new request
 * through UnityEngine.WWW, polls it once a frame and, when it is done, emits the text (or the WWW)
 * and completes, or errors with a WWWErrorException when the request failed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
	public static class ObservableWWW
	{
		public static IObservable<string> Get(string url, Dictionary<string, string> headers = null)
		{
			return Request(() => new WWW(url, null, headers ?? new Dictionary<string, string>()), www => www.text);
		}

		public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null)
		{
			return Request(() => new WWW(url, null, headers ?? new Dictionary<string, string>()), www => www);
		}

		/// <summary>Posts the form; the form's headers are sent along with the given ones (which win).</summary>
		public static IObservable<string> Post(string url, WWWForm content, Dictionary<string, string> headers = null)
		{
			return Request(() =>
			{
				var merged = new Dictionary<string, string>(content.headers);
				if (headers != null)
					foreach (var header in headers) merged[header.Key] = header.Value;
				return new WWW(url, content.data, merged);
			}, www => www.text);
		}

		static IObservable<T> Request<T>(Func<WWW> send, Func<WWW, T> result)
		{
			return Rx.Create<T>(observer =>
			{
				var www = send();
				IDisposable poll = null;
				poll = FrameLoop.EveryFrame(() =>
				{
					if (!www.isDone) return;
					poll.Dispose();
					if (!string.IsNullOrEmpty(www.error))
					{
						observer.OnError(new WWWErrorException(www));
						return;
					}
					observer.OnNext(result(www));
					observer.OnCompleted();
				});
				return poll;
			});
		}
	}

	/// <summary>A failed WWW request: the WWW and its error text.</summary>
	public class WWWErrorException : Exception
	{
		public WWW WWW { get; private set; }
		public string RawErrorMessage { get; private set; }

		public WWWErrorException(WWW www) : base(www.error + " (" + www.url + ")")
		{
			WWW = www;
			RawErrorMessage = www.error;
		}
	}
}
