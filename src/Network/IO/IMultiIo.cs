/*
 * A model's storage in two places: the Firebase database and a local file. MultiIoOptionTarget
 * picks where a save goes: Firebase writes both, Local only the file.
 */
using System;

namespace Network.IO
{
    public enum MultiIoOptionTarget
    {
        Firebase,
        Local,
    }

    public interface IMultiIo<T>
    {
        /// <summary> Path under the model's own node (/{type name}/{FirebasePath}); null until set. </summary>
        string FirebasePath { get; set; }

        /// <summary> Holds back every save until the next load from Firebase has completed. </summary>
        void SaveLock();

        void DeleteLocalFile();

        IObservable<ProcessMessage> SaveAsObservable(MultiIoOptionTarget target);

        IObservable<ProcessMessage> LoadFromFirebaseAsObservable();
    }
}
