/*
 * Checks that the native Firebase dependencies are present before Firebase is used, tries to fix
 * them if not, and reports the result as a single-item observable. In the editor it first applies
 * the database URL and service-account settings from an EditorAllowAccount. Those settings are
 * applied when Initialize is called; the dependency check runs again on each subscription.
 */
using System;
using Firebase;
using Firebase.Unity.Editor;
using UniRx;
using UnityEngine;

namespace Network.Firebase.Dependencies
{
    public class EditorAllowAccount
    {
        public string DatabaseUrl;
        public string P12FileName;
        public string ServiceAccountEmail;
        public string P12Pssword;
    }

    public class DependecyStatusException : Exception
    {
        public DependecyStatusException(string message) : base(message)
        {
        }
    }

    public class DependenciesManager
    {
        private static void SetEditorAllowAccount(EditorAllowAccount account)
        {
            if (!Application.isEditor)
            {
                return;
            }
            if (account == null)
            {
                // Without an account, editor runs go on without these settings.
                Debug.LogWarning("Firebaseエディタ権限を使用していません");
                return;
            }
            FirebaseApp.DefaultInstance.SetEditorDatabaseUrl(account.DatabaseUrl);
            FirebaseApp.DefaultInstance.SetEditorP12FileName(account.P12FileName);
            FirebaseApp.DefaultInstance.SetEditorServiceAccountEmail(account.ServiceAccountEmail);
            FirebaseApp.DefaultInstance.SetEditorP12Password(account.P12Pssword);
        }

        public IObservable<Unit> Initialize(EditorAllowAccount account)
        {
            if (Application.isEditor)
            {
                SetEditorAllowAccount(account);
            }

            return Observable.Create<Unit>(observer =>
            {
                var dependencyStatus = FirebaseApp.CheckDependencies();
                Debug.Log(dependencyStatus);
                if (dependencyStatus != DependencyStatus.Available)
                {
                    // After the fix the status is checked again rather than trusting the fix task.
                    // Only an Available status counts as success.
                    FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
                    {
                        dependencyStatus = FirebaseApp.CheckDependencies();
                        Debug.Log(dependencyStatus);
                        if (dependencyStatus == DependencyStatus.Available)
                        {
                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();
                            return;
                        }
                        Debug.LogException(task.Exception);
                        // The status is written into the message, so the unresolved dependency
                        // state shows in the error.
                        observer.OnError(new DependecyStatusException(
                            "Could not resolve all Firebase dependencies:" + dependencyStatus));
                        return;
                    });
                }
                else
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                }
                // Disposing does not stop a fix that is already running.
                return Disposable.Empty;
            });
        }
    }
}
