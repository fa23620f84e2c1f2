/*
 * Tracks whether the client is connected to the Firebase Realtime Database by listening to the
 * special .info/connected location. ValueChanged keeps IsConnected current.
 * IsConnectedAsObservable answers at once from that cached flag when it is true. Otherwise it
 * reads the location and retries every half second until the flag is true or the retries run out.
 */
using System;
using Firebase.Database;
using UniRx;
using UnityEngine;

namespace Network.Firebase.Database
{
    public class Connection : IFirebaseDatabaseModel
    {
        private const string Path = ".info/connected";

        private DatabaseReference _connectionDatabaseReference;

        /// <summary>
        /// Shared by all subscriptions of IsConnectedAsObservable, and reset to 0 on each success
        /// or final failure.
        /// </summary>
        private int _retryCounter;

        private const int MaxRetryCount = 3;

        public bool IsConnected { get; private set; }

        public void Dispose()
        {
            if (_connectionDatabaseReference == null)
            {
                return;
            }
            _connectionDatabaseReference.ValueChanged -= this.ValueChanged;
        }

        public void Initialize()
        {
            _connectionDatabaseReference = FirebaseDatabase.DefaultInstance.GetReference(Path);

            _connectionDatabaseReference.ValueChanged += this.ValueChanged;

            _retryCounter = 0;
        }

        private void ValueChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError(args.DatabaseError.Message);
                return;
            }
            Debug.LogFormat("<color=green>[{0}]:{1}</color>", args.Snapshot.Key, args.Snapshot.GetRawJsonValue());

            // The value at this location is a boolean, so the cast holds. On a database error
            // IsConnected keeps its last value.
            this.IsConnected = (bool) args.Snapshot.Value;
        }

        public IObservable<ProcessMessage> IsConnectedAsObservable()
        {
            return Observable.Create<ProcessMessage>(observer =>
            {
                if (IsConnected)
                {
                    _retryCounter = 0;
                    observer.OnNext(new ProcessMessage("Network Connected"));
                    observer.OnCompleted();
                    return Disposable.Create(() => { });
                }

                _connectionDatabaseReference.GetValueAsync().ContinueWith(task =>
                {
                    // A faulted or canceled read counts as not connected and takes the retry path.
                    // Result is read only when the read succeeded.
                    var succeeded = task.IsCompleted && !task.IsFaulted && !task.IsCanceled;
                    if (succeeded)
                    {
                        Debug.LogFormat("<color=green>[{0}]:{1}</color>", task.Result.Key, task.Result.GetRawJsonValue());
                        this.IsConnected = (bool) task.Result.Value;
                    }

                    if (succeeded && (bool) task.Result.Value)
                    {
                        _retryCounter = 0;
                        observer.OnNext(new ProcessMessage("Network Connected"));
                        observer.OnCompleted();
                    }
                    else
                    {
                        // With the counter starting at 0, the check passes at 0, 1, 2 and 3. A
                        // connection that never comes therefore gets the first read plus four
                        // retries, five reads about 0.5 s apart, before the error. Each retry
                        // subscribes a new IsConnectedAsObservable to the same observer, and it
                        // can succeed at once if ValueChanged set the flag in the meantime.
                        if (_retryCounter <= MaxRetryCount)
                        {
                            _retryCounter++;
                            Observable
                                .Timer(TimeSpan.FromSeconds(0.5))
                                .SelectMany(IsConnectedAsObservable())
                                .Subscribe(observer);
                            return;
                        }
                        _retryCounter = 0;
                        observer.OnError(new Exception("Not Network Connected"));
                    }
                });
                return Disposable.Create(() => { });
            });
        }
    }
}
