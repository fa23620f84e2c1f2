/*
 * Stand-in for UniRx's Subscribe overloads (UniRx.ObservableExtensions). An error that reaches a
 * subscription with no error handler is thrown, as in UniRx; the frame loop logs it.
 */
using System;
using System.Runtime.ExceptionServices;

namespace UniRx
{
	public static class ObservableExtensions
	{
		static readonly Action Nop = () => { };

		static void Throw(Exception error)
		{
			ExceptionDispatchInfo.Capture(error).Throw();
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source)
		{
			return System.ObservableExtensions.Subscribe(source, _ => { }, Throw, Nop);
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
		{
			return System.ObservableExtensions.Subscribe(source, onNext, Throw, Nop);
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
		{
			return System.ObservableExtensions.Subscribe(source, onNext, onError, Nop);
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
		{
			return System.ObservableExtensions.Subscribe(source, onNext, Throw, onCompleted);
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			return System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
		}
	}
}
