/*
 * Stores its owner model as JSON (JsonUtility) at /{type name}/{FirebasePath} in the Firebase
 * database and in the local file LocalPath, and loads it back from the database into the owner
 * through SetData. Data that cannot be read or fails IsValidation gives a
 * SaveDataValidationException; a node with nothing stored yet gives the owner SetData(null) (its
 * defaults), which is stored there at once. Local file errors are reported on OnLocalSaveError and
 * OnLocalLoadError.
 */
using System;
using System.IO;
using Firebase.Database;
using JALRERA.Utility;
using Network.Exceptions;
using UniRx;
using UnityEngine;

namespace Network.IO
{
    /// <summary>
    /// Keeps one model in two stores. SaveAsObservable writes the owner's JSON to a local file and,
    /// for the Firebase target, also to the database node. LoadFromFirebaseAsObservable reads that
    /// node, checks it and hands it to the owner with SetData. Both report their steps as
    /// ProcessMessage values that end with progress 1. The save lock set by SaveLock links the two:
    /// saves are skipped until a load has put real data into the owner.
    /// </summary>
    public class MultiIo<T> : IMultiIo<T>
    {
        private readonly DataModelBase<T> _owner;

        private readonly Subject<Exception> _onLocalLoadError = new Subject<Exception>();

        private readonly Subject<Exception> _onLocalSaveError = new Subject<Exception>();

        /// <summary>
        /// Set by SaveLock and cleared only after a load from Firebase has passed SetData without
        /// an error.
        /// </summary>
        private bool _isSaveLocked;

        public string LocalPath { get; set; }

        public string FirebasePath { get; set; }

        public IObservable<Exception> OnLocalLoadError
        {
            get { return _onLocalLoadError.AsObservable(); }
        }

        public IObservable<Exception> OnLocalSaveError
        {
            get { return _onLocalSaveError.AsObservable(); }
        }

        /// <summary>
        /// The node is the type name followed by FirebasePath: a type named Save with FirebasePath
        /// u1 lives at Save/u1.
        /// </summary>
        private string DatabasePath
        {
            get { return typeof(T).Name + "/" + FirebasePath; }
        }

        public MultiIo(DataModelBase<T> owner)
        {
            _owner = owner;
        }

        public void SaveLock()
        {
            _isSaveLocked = true;
        }

        public void DeleteLocalFile()
        {
            if (File.Exists(LocalPath))
            {
                File.Delete(LocalPath);
            }
        }

        public IObservable<ProcessMessage> SaveAsObservable(MultiIoOptionTarget target)
        {
            return Observable.Create<ProcessMessage>(observer =>
            {
                // Until the data has been loaded the owner holds only placeholders, which must
                // not overwrite what is stored.
                if (_isSaveLocked)
                {
                    // A locked save still ends as done (progress 1) without writing anything, so a
                    // chain of saves carries on.
                    observer.OnNext(new ProcessMessage(typeof(T).Name + ": ロード前のため保存しません", 1));
                    observer.OnCompleted();
                    return Disposable.Empty;
                }
                // Validation comes before any write, so invalid data reaches neither store.
                if (!_owner.IsValidation())
                {
                    observer.OnError(new SaveDataValidationException(typeof(T).Name + " is not valid"));
                    return Disposable.Empty;
                }
                // A local-only save needs no path, and a Firebase save without one is refused
                // before the file is touched.
                if (target == MultiIoOptionTarget.Firebase && FirebasePath == null)
                {
                    observer.OnError(new NotSetFirebasePathException());
                    return Disposable.Empty;
                }

                var json = JsonUtility.ToJson(_owner);
                observer.OnNext(new ProcessMessage(typeof(T).Name + ": 保存します"));
                try
                {
                    File.WriteAllText(LocalPath, json);
                }
                catch (Exception exception)
                {
                    // The error always goes to OnLocalSaveError. Only a local-only save fails with
                    // it; a Firebase save goes on to the database.
                    _onLocalSaveError.OnNext(exception);
                    if (target == MultiIoOptionTarget.Local)
                    {
                        observer.OnError(exception);
                        return Disposable.Empty;
                    }
                }
                if (target == MultiIoOptionTarget.Local)
                {
                    observer.OnNext(new ProcessMessage(typeof(T).Name + ": 保存しました", 1));
                    observer.OnCompleted();
                    return Disposable.Empty;
                }

                // The same JSON that went to the file replaces the whole node, and completion
                // comes from the task's continuation once the database call finishes.
                FirebaseDatabase.DefaultInstance.GetReference(DatabasePath).SetRawJsonValueAsync(json).ContinueWith(task =>
                {
                    if (task.IsFaulted || task.IsCanceled)
                    {
                        observer.OnError(task.Exception ?? new Exception("Save Canceled"));
                        return;
                    }
                    observer.OnNext(new ProcessMessage(typeof(T).Name + ": 保存しました", 1));
                    observer.OnCompleted();
                });
                // Disposing the subscription does not cancel a write that has already started.
                return Disposable.Empty;
            });
        }

        public IObservable<ProcessMessage> LoadFromFirebaseAsObservable()
        {
            return Observable.Create<ProcessMessage>(observer =>
            {
                if (FirebasePath == null)
                {
                    observer.OnError(new NotSetFirebasePathException());
                    return Disposable.Empty;
                }

                observer.OnNext(new ProcessMessage(typeof(T).Name + ": 読み込みます"));
                FirebaseDatabase.DefaultInstance.GetReference(DatabasePath).GetValueAsync().ContinueWith(task =>
                {
                    if (task.IsFaulted || task.IsCanceled)
                    {
                        observer.OnError(task.Exception ?? new Exception("Load Canceled"));
                        return;
                    }

                    T data;
                    try
                    {
                        // A parse failure here and a failed check below both count as corrupt
                        // data, not as a network error.
                        data = JsonUtility.FromJson<T>(task.Result.GetRawJsonValue());
                    }
                    catch (Exception exception)
                    {
                        observer.OnError(new SaveDataValidationException(exception.Message));
                        return;
                    }
                    // Only data whose type derives from DataModelBase<T> can be checked; other
                    // data goes to the owner unchecked.
                    var model = data as DataModelBase<T>;
                    if (model != null && !model.IsValidation())
                    {
                        observer.OnError(new SaveDataValidationException(typeof(T).Name + " is not valid"));
                        return;
                    }
                    try
                    {
                        _owner.SetData(data);
                    }
                    catch (Exception exception)
                    {
                        observer.OnError(exception);
                        return;
                    }
                    // Since the lock is cleared only here, a failed load leaves saves held back.
                    _isSaveLocked = false;
                    observer.OnNext(new ProcessMessage(typeof(T).Name + ": 読み込みました", 1));

                    // When the node gave no object, the owner now holds its defaults. They are
                    // written back at once, and this load ends with that save's messages and its
                    // completion or error.
                    if (data == null)
                    {
                        SaveAsObservable(MultiIoOptionTarget.Firebase).Subscribe(observer);
                        return;
                    }
                    observer.OnCompleted();
                });
                return Disposable.Empty;
            });
        }
    }
}
