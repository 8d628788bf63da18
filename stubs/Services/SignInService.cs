// Stand-in for the sign-in service behind PluginMgr (PlayFab): a local user that signs in at once.
using System;

namespace Services
{
    public static class SignInService
    {
        public static bool signedIn;
        public static string userID;

        public static void SignIn()
        {
            signedIn = true;
            userID = "local-" + Environment.UserName;
        }
    }
}
