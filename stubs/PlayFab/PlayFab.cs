// Stand-in for the PlayFab client SDK (PlayFabSettings, PlayFabClientAPI, PlayFabError and the
// PlayFab.ClientModels request/result types), written from its callers. Accounts by custom id are
// kept in playfab.json; title data is read from titledata.json (a flat object), both in the data
// folder.
using System;
using System.Collections.Generic;
using System.Text.Json;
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
        private static string _playFabId;

        static PlayFabClientAPI()
        {
            Engine.OnReset(() => _playFabId = null);
        }

        /// <summary>
        /// Logs into the account of the custom id; a new id gets a new account when CreateAccount
        /// is set.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            if (string.IsNullOrEmpty(request.CustomId))
            {
                Fail(errorCallback, "CustomId is missing");
                return;
            }
            Dictionary<string, string> accounts = ServiceDataFile.Read<Dictionary<string, string>>("playfab.json");
            string playFabId;
            bool created = false;
            if (!accounts.TryGetValue(request.CustomId, out playFabId))
            {
                if (request.CreateAccount != true)
                {
                    Fail(errorCallback, "User not found");
                    return;
                }
                playFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                accounts[request.CustomId] = playFabId;
                ServiceDataFile.Write("playfab.json", accounts);
                created = true;
            }
            _playFabId = playFabId;
            Debug.Log("PlayFab: logged in as " + playFabId + (created ? " (new account)" : ""));
            resultCallback(new LoginResult { PlayFabId = playFabId, NewlyCreated = created });
        }

        /// <summary>
        /// Answers titledata.json (values that are not strings are given as their JSON text), an
        /// empty dictionary when the file is missing.
        /// </summary>
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            if (_playFabId == null)
            {
                Fail(errorCallback, "Must be logged in to call this method");
                return;
            }
            Dictionary<string, string> data = new Dictionary<string, string>();
            try
            {
                foreach (KeyValuePair<string, JsonElement> pair in ServiceDataFile.Read<Dictionary<string, JsonElement>>("titledata.json"))
                {
                    data[pair.Key] = pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString() : pair.Value.GetRawText();
                }
            }
            catch (Exception e)
            {
                Fail(errorCallback, "titledata.json: " + e.Message);
                return;
            }
            resultCallback(new GetTitleDataResult { Data = data });
        }

        private static void Fail(Action<PlayFabError> errorCallback, string message)
        {
            Debug.Log("PlayFab error: " + message);
            if (errorCallback != null)
            {
                errorCallback(new PlayFabError { ErrorMessage = message });
            }
        }
    }
}
