/*
 * The result of AuthStartAsObservable: the signed-in user, and whether the sign-in happened just
 * now rather than being already in place.
 */
using Firebase.Auth;

namespace Network.Firebase.Auth
{
    public class LoginStatus
    {
        public FirebaseUser User { get; private set; }
        public bool IsNewUser { get; private set; }

        public LoginStatus(FirebaseUser user, bool isNewUser)
        {
            User = user;
            IsNewUser = isNewUser;
        }
    }
}
