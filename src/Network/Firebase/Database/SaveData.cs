using System;
using Firebase.Database;
using UniRx;
using UnityEngine;

namespace Network.Firebase.Database
{
    public class SaveData : IFirebaseDatabaseModel
    {
        private const string Path = "/SaveData/{0}";

        public DatabaseReference DatabaseReference { get; private set; }

        public ReactiveProperty<DataSnapshot> DataProperty { get; private set; }

        public void Initialize()
        {
            if (DatabaseReference != null)
            {
                return;
            }
            var path = string.Format(Path, FirebaseManager.Auth.CurrentUserId);
            DatabaseReference = FirebaseDatabase.DefaultInstance.GetReference(path);
            DataProperty = new ReactiveProperty<DataSnapshot>();

            // Only removals are watched; added or changed children never reach DataProperty.
            DatabaseReference.ChildRemoved += DatabaseReferenceOnChildRemoved;
        }

        private void DatabaseReferenceOnChildRemoved(object sender, ChildChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                Debug.LogError(args.DatabaseError.Message);
                this.DataProperty.SetValueAndForceNotify(null);
                return;
            }
            Debug.LogFormat("<color=green>[{0}]:{1}</color>", args.Snapshot.Key, args.Snapshot.GetRawJsonValue());

            this.DataProperty.SetValueAndForceNotify(args.Snapshot);
        }

        /// <summary>
        /// Loads this user's save (the same path, through the save's MultiIo) into
        /// DataManager.SaveData: a new user gets the defaults of Init, saved at once; invalid data
        /// gives SaveDataValidationException, a failed read its own error. After a restore the
        /// database holds the restored save, so the stale local file is dropped and the flag
        /// cleared.
        /// </summary>
        public IObservable<ProcessMessage> LoadingAsObservable()
        {
            if (JALRERA.Manager.DataManager.IsRestorationSaveData)
            {
                JALRERA.Manager.DataManager.SaveData.SaveDataIo.DeleteLocalFile();
                JALRERA.Manager.DataManager.IsRestorationSaveData = false;
            }
            return JALRERA.Manager.DataManager.SaveData.SaveDataIo.LoadFromFirebaseAsObservable()
                .Do(message => message.DebugLog());
        }

        public void Dispose()
        {
            if (DatabaseReference != null)
            {
                DatabaseReference.ChildRemoved -= DatabaseReferenceOnChildRemoved;
            }
            if (DataProperty != null)
            {
                DataProperty.Dispose();
            }
        }
    }
}
