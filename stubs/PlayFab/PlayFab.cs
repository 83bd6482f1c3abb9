// Stand-in for the PlayFab client SDK (PlayFabSettings, PlayFabClientAPI, PlayFabError and the
// PlayFab.ClientModels request/result types), written from its callers. Accounts by custom id are
// kept in playfab.json; title data is read from titledata.json (a flat object of strings), both in
// the data folder.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string CustomId;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public bool NewlyCreated;
    }

    public class GetTitleDataRequest
    {
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data;
    }
}

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public class PlayFabError
    {
        public string ErrorMessage;
    }

    public static class PlayFabClientAPI
    {
        // Logs into the account of the custom id, made on its first login (the caller always asks
        // CreateAccount).
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Dictionary<string, string> accounts = ServiceDataFile.Read<Dictionary<string, string>>("playfab.json");
            string playFabId;
            bool created = !accounts.TryGetValue(request.CustomId, out playFabId);
            if (created)
            {
                playFabId = accounts[request.CustomId] = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                ServiceDataFile.Write("playfab.json", accounts);
            }
            Debug.Log("PlayFab: logged in as " + playFabId + (created ? " (new account)" : ""));
            resultCallback(new LoginResult { PlayFabId = playFabId, NewlyCreated = created });
        }

        // Answers titledata.json, an empty dictionary when the file is missing.
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Dictionary<string, string> data;
            try
            {
                data = ServiceDataFile.Read<Dictionary<string, string>>("titledata.json");
            }
            catch (Exception e)
            {
                Debug.Log("PlayFab error: " + e.Message);
                errorCallback(new PlayFabError { ErrorMessage = "titledata.json: " + e.Message });
                return;
            }
            resultCallback(new GetTitleDataResult { Data = data });
        }
    }
}
