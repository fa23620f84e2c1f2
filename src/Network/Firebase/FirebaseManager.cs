/*
 * Entry point to the Firebase services. Initialize (called by SystemManager on start) creates Auth,
 * Database and DynamicLinks afresh, disposing any from an earlier start, and once the dependency
 * check passes starts them along with the database's Maintenance and Connection watchers. The
 * per-user database models wait for Database.LateInitialize after sign-in.
 */
using Network.Firebase.Auth;
using Network.Firebase.Database;
using Network.Firebase.Dependencies;
using Network.Firebase.DynamicLink;
using UniRx;
using UnityEngine;

namespace Network.Firebase
{
    public static class FirebaseManager
    {
        public static AuthManager Auth { get; private set; }

        public static DatabaseManager Database { get; private set; }

        public static DynamicLinksManager DynamicLinks { get; private set; }

        public static void Initialize()
        {
            if (Auth != null)
            {
                Auth.Dispose();
            }
            if (Database != null)
            {
                Database.Dispose();
            }
            if (DynamicLinks != null)
            {
                DynamicLinks.Dispose();
            }
            Auth = new AuthManager();
            Database = new DatabaseManager();
            DynamicLinks = new DynamicLinksManager();

            new DependenciesManager().Initialize(null).Subscribe(_ =>
            {
                Auth.Initialize();
                Database.Initialize();
                Database.Maintenance.Initialize();
                Database.Connection.Initialize();
                DynamicLinks.Initialize();
            }, exception => Debug.LogException(exception));
        }
    }
}
