/*
 * The Firebase services (Auth, Database, DynamicLinks) and the database models they own: each is
 * started with Initialize and detaches its handlers with Dispose.
 */
using System;

namespace Network.Firebase
{
    public interface IFirebaseManager : IDisposable
    {
        void Initialize();
    }

    public interface IFirebaseDatabaseModel : IDisposable
    {
        void Initialize();
    }
}
