// Stand-in for the sign-in service's client (PlayFab), not a service: LoginWithPlayFab accepts and
// remembers the user; GetAccountInfo answers the remembered user, else a guest account named after
// the OS user. The PlayFabId is a stable hash of the user name.
using System;
using PlayFab.ClientModels;

namespace PlayFab
{
    public class PlayFabError
    {
        public string ErrorMessage;
        public string GenerateErrorReport() => ErrorMessage;
    }

    public static class PlayFabClientAPI
    {
        static string user;

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            user = request.Username;
            resultCallback(new LoginResult { PlayFabId = Id(user) });
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            var name = user ?? "guest-" + Environment.UserName;
            resultCallback(new GetAccountInfoResult { AccountInfo = new UserAccountInfo { PlayFabId = Id(name), Username = name } });
        }

        static string Id(string name)
        {
            uint hash = 2166136261;
            foreach (var c in name) hash = (hash ^ c) * 16777619;
            return hash.ToString("X8");
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithPlayFabRequest { public string Username, Password; }
    public class LoginResult { public string PlayFabId; }
    public class GetAccountInfoRequest { }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
    public class UserAccountInfo { public string PlayFabId, Username; }
}
