/*
 * Mirrors this user's present items from the Realtime Database into DataProperty and removes items
 * on request. Initialize builds the path from the signed-in user's id, creates DataProperty and
 * subscribes ValueChanged. It must run before the delete methods, which use DatabaseReference. A
 * null in DataProperty means either a read error or that everything was just deleted.
 */
using System;
using Firebase.Database;
using Network.Exceptions;
using UniRx;
using UnityEngine;

namespace Network.Firebase.Database
{
    public class PresentBox : IFirebaseDatabaseModel
    {
        private const string Path = "/PresentBoxData/{0}/PresentItems";

        public DatabaseReference DatabaseReference { get; private set; }

        public ReactiveProperty<DataSnapshot> DataProperty { get; private set; }

        public void Initialize()
        {
            if (DatabaseReference != null)
            {
                return;
            }
            // The path is fixed on the first call, and the guard above keeps it even if the user
            // id changes later.
            var path = string.Format(Path, FirebaseManager.Auth.CurrentUserId);
            DatabaseReference = FirebaseDatabase.DefaultInstance.GetReference(path);
            DataProperty = new ReactiveProperty<DataSnapshot>();

            DatabaseReference.ValueChanged += ValueChanged;
        }

        public void Dispose()
        {
            if (DatabaseReference != null)
            {
                DatabaseReference.ValueChanged -= ValueChanged;
            }
            if (DataProperty != null)
            {
                DataProperty.Dispose();
            }
        }

        private void ValueChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError(args.DatabaseError.Message);
                // Null is pushed on error, the same value that DeleteAllAsObservable pushes after
                // a full delete.
                this.DataProperty.SetValueAndForceNotify(null);
                return;
            }
            Debug.LogFormat("<color=green>[{0}]:{1}</color>", args.Snapshot.Key, args.Snapshot.GetRawJsonValue());

            this.DataProperty.SetValueAndForceNotify(args.Snapshot);
        }

        public IObservable<ProcessMessage> DeleteAsObservable(string deleteKey)
        {
            return Observable.Create<ProcessMessage>(observer =>
            {
                // The first message goes out on subscription, before the removal starts. Each
                // subscription issues its own removal.
                observer.OnNext(new ProcessMessage("削除します"));
                DatabaseReference.Child(deleteKey).RemoveValueAsync().ContinueWith(result =>
                {
                    if (result.IsCompleted && !result.IsFaulted)
                    {
                        observer.OnNext(new ProcessMessage("削除しました", 1));
                        observer.OnCompleted();
                    }
                    else
                    {
                        // Any faulted removal is reported as NotSetFirebasePathException, whatever
                        // its cause.
                        observer.OnError(new NotSetFirebasePathException());
                    }
                });
                return Disposable.Create(() => { });
            });
        }

        public IObservable<ProcessMessage> DeleteAllAsObservable()
        {
            return Observable.Create<ProcessMessage>(observer =>
            {
                observer.OnNext(new ProcessMessage("すべて削除します"));
                DatabaseReference.RemoveValueAsync().ContinueWith(result =>
                {
                    if (result.IsCompleted && !result.IsFaulted)
                    {
                        // DataProperty is cleared right away here rather than left to the
                        // ValueChanged listener.
                        DataProperty.SetValueAndForceNotify(null);
                        observer.OnNext(new ProcessMessage("すべて削除しました", 1));
                        observer.OnCompleted();
                    }
                    else
                    {
                        observer.OnError(new NotSetFirebasePathException());
                    }
                });
                return Disposable.Create(() => { });
            });
        }
    }
}
