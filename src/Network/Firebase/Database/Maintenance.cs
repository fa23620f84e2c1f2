/*
 * Publishes the maintenance status stored under the Firebase "Maintenance" node through the
 * CurrentStatus reactive property. Both the one-time read and the ChildChanged listener set new
 * values through ChangeEvent. ChangeEvent notifies subscribers even when the status repeats.
 */
using Firebase.Database;
using UniRx;
using UnityEngine;

namespace Network.Firebase.Database
{
    public class Maintenance : IFirebaseManager
    {
        public struct Status
        {
            public bool IsEnable;
            public string Message;

            public Status(bool isEnable, string message = "しばらくお待ちください...")
            {
                IsEnable = isEnable;
                Message = message;
            }
        }

        private const string Path = "Maintenance";

        private const string OccurredStartMessage = "メンテンス中です\n<size>アプリを終了してください";

        private const string OccurredFinishMessage = "メンテンスが終了しました";

        private DatabaseReference _maintenanceDatabaseReference;

        public ReactiveProperty<Status> CurrentStatus =
            new ReactiveProperty<Status>(new Status(true, "しばらくお待ちください..."));

        public Maintenance()
        {
        }

        public void Initialize()
        {
            _maintenanceDatabaseReference = FirebaseDatabase.DefaultInstance.GetReference(Path);

            // The first read sets the whole status from JSON; after that only changes to IsEnable
            // are followed, using the fixed start or finish messages. A failed first read ends the
            // placeholder as not under maintenance, so the game does not wait for a value that
            // never comes.
            _maintenanceDatabaseReference.GetValueAsync().ContinueWith(task =>
            {
                if (task.IsCanceled || task.IsFaulted)
                {
                    Debug.LogWarning("Maintenance: the first read failed");
                    this.ChangeEvent(new Status(false));
                    return;
                }
                Debug.Log(task.Result.GetRawJsonValue());

                var status = JsonUtility.FromJson<Status>(task.Result.GetRawJsonValue());
                this.ChangeEvent(status);
            });

            _maintenanceDatabaseReference.ChildChanged += MaintenanceChangedEvent;
        }

        private void MaintenanceChangedEvent(object sender, ChildChangedEventArgs args)
        {
            // ChildChanged fires once per changed child, so an edit to Message alone never reaches
            // subscribers.
            if (args.Snapshot.Key != "IsEnable")
            {
                return;
            }
            // Compared as text: a boolean false prints as "False", and any other value, such as
            // true or a string, counts as enabled. Example: the child set to true prints "True"
            // and yields the start message.
            var isEnable = args.Snapshot.Value.ToString() != "False";
            var message = isEnable ? OccurredStartMessage : OccurredFinishMessage;
            var status = new Status(isEnable, message);
            this.ChangeEvent(status);
        }

        private void ChangeEvent(Status status)
        {
            if (CurrentStatus == null)
            {
                return;
            }
            // Forced notification re-sends a status equal to the current one, such as a repeated
            // IsEnable value.
            this.CurrentStatus.SetValueAndForceNotify(status);
        }

        public void Dispose()
        {
            if (CurrentStatus != null)
            {
                CurrentStatus.Dispose();
            }
            if (_maintenanceDatabaseReference == null)
            {
                return;
            }
            _maintenanceDatabaseReference.ChildChanged -= MaintenanceChangedEvent;
        }
    }
}
