/*
 * Signs the player in anonymously with Firebase Auth and keeps CurrentUser matched to the SDK's
 * own user through the StateChanged event. Initialize must run first, because it fetches the auth
 * instance that every other member reads. AuthStartAsObservable is the login entry point. It
 * reuses a current user, or it shows a connection dialog while SignInAsObservable runs; after a
 * failure it shows an error dialog and starts over.
 */
using System;
using System.Threading.Tasks;
using Firebase.Auth;
using JALRERA.UI;
using UniRx;
using UnityEngine;

namespace Network.Firebase.Auth
{
    public class AuthManager : IFirebaseManager
    {
        private FirebaseAuth _auth;
        public FirebaseUser CurrentUser { get; private set; }

        public string CurrentUserId
        {
            // Null when no one is signed in. In the editor a fixed literal is returned instead of
            // the real user id, so every editor session yields the same id.
            get { return CurrentUser != null ? (Application.isEditor ? "ZZZZZZZZZZZZZZZDEBUG" : CurrentUser.UserId) : null; }
        }

        public bool IsLogined
        {
            get { return CurrentUser != null; }
        }

        public void Initialize()
        {
            _auth = FirebaseAuth.DefaultInstance;
            _auth.StateChanged += this.AuthStateChanged;
            // Calls the handler once by hand, so a user the SDK already holds at start is picked
            // up without waiting for the next state change.
            this.AuthStateChanged(this, null);
        }

        private void AuthStateChanged(object sender, EventArgs eventArgs)
        {
            // Compares object references, so getting the same user object back from the SDK means
            // nothing changed. A switch straight from one user to another logs nothing but still
            // updates CurrentUser below.
            if (_auth.CurrentUser == this.CurrentUser)
            {
                return;
            }
            if (this.CurrentUser == null && _auth.CurrentUser != null)
            {
                Debug.LogFormat("SignedIn: {0}\n  DisplayName: {1}\n  Anonymous: {2}\n  Email Verified: {3}\n  ProviderId: {4}",
                    _auth.CurrentUser.UserId, _auth.CurrentUser.DisplayName, _auth.CurrentUser.IsAnonymous, _auth.CurrentUser.IsEmailVerified, _auth.CurrentUser.ProviderId);
            }
            else if (this.CurrentUser != null && _auth.CurrentUser == null)
            {
                Debug.LogFormat("Signed out: {0}", this.CurrentUser.UserId);
            }
            this.CurrentUser = _auth.CurrentUser;
        }

        private IObservable<FirebaseUser> SignInAsObservable()
        {
            // Every subscription starts a new anonymous sign-in, and disposing the subscription
            // does not cancel it. FromCurrentSynchronizationContext captures the context of the
            // thread that subscribes.
            return Observable.Create<FirebaseUser>(
                observer =>
                {
                    // The continuation runs on the main thread's context, where the subscribers'
                    // dialogs can be dismissed and opened.
                    _auth.SignInAnonymouslyAsync().ContinueWith(task =>
                    {
                        if (task.IsCanceled)
                        {
                            observer.OnError(new Exception("SignIn Canceled"));
                        }
                        else if (task.IsFaulted)
                        {
                            observer.OnError(task.Exception);
                        }
                        else if (task.IsCompleted)
                        {
                            observer.OnNext(task.Result);
                            observer.OnCompleted();
                        }
                        else
                        {
                            observer.OnError(new Exception("Unknown Error"));
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                    return Disposable.Create(() => { });
                });
        }

        public IObservable<LoginStatus> AuthStartAsObservable()
        {
            // IsLogined is read when this method is called, not when the result is subscribed. A
            // signed-in user gets a LoginStatus with false and no dialog; a fresh sign-in below
            // gives true.
            if (IsLogined)
            {
                    return Observable.Create<LoginStatus>(observer =>
                    {
                    Debug.Log("IsLogined: " + IsLogined);
                        observer.OnNext(new LoginStatus(CurrentUser, false));
                        observer.OnCompleted();
                        return Disposable.Empty;
                });
            }

            return Dialog.OpenAsObservable(Dialog.Style.NetworkConnection)
                .SelectMany(dialog => SignInAsObservable()
                    .Select(currentUser => new LoginStatus(currentUser, true))
                    .DoOnCompleted(dialog.Dismiss)
                    .Catch<LoginStatus, Exception>(ex =>
                    {
                        dialog.Dismiss();
                        // After any sign-in error the connection dialog closes and an error dialog
                        // opens. Once that dialog emits, this method runs again, so sign-in
                        // repeats with no limit until it succeeds. If a user was set in the
                        // meantime, the new call returns at once.
                        return Dialog.OpenAsObservable(Dialog.Style.NetworkConnectionError)
                            .SelectMany(d => this.AuthStartAsObservable());
                    }));
        }

        public void Dispose()
        {
            if (_auth == null)
            {
                return;
            }
            this._auth.StateChanged -= this.AuthStateChanged;
            this._auth = null;
        }
    }
}
