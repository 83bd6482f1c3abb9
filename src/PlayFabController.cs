/*
 * Logs in to PlayFab at start, using the device's unique identifier as the custom id and creating
 * an account if needed. On success it fetches title data and hands the same key/value dictionary
 * to the store, ad and user-data controllers. The public constants hold key names for entries in
 * that dictionary. Login or fetch failures are only logged, so the controllers keep whatever
 * values they had.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class PlayFabController : MonoBehaviour
{
    public const string AmountInHint1Key = "amountInHint1";
    public const string AmountInHint2Key = "amountInHint2";
    public const string AmountInHint3Key = "amountInHint3";
    public const string AmountInHint4Key = "amountInHint4";
    public const string LevelsPlayedBeforeShowAd = "levelsPlayedBeforeShowAd";
    public const string MinutesToWaitBeforeFreeHintOffered = "minutesToWaitBeforeFreeHintOffered";
    public const string RestartLevelsBeforeShowAd = "restartLevelsBeforeShowAd";

    private const string TitleId = "YOUR_PLAYFAB_TITLE_ID";
    public string PlayFabId;

    private Assets.Scripts.Utils.StoreController _storeController;
    private Assets.Scripts.Utils.HeyzapController _heyzapController;
    private Assets.Scripts.UserData _userData;
    
    private void Awake()
    {
        // Set in Awake, before Start sends the login request that depends on it.
        PlayFabSettings.TitleId = TitleId;
        DontDestroyOnLoad(gameObject);
    }

    private void Start ()
    {
        // These references are used only once title data arrives, so the three objects must exist
        // when Start runs.
        _storeController = FindObjectOfType<Assets.Scripts.Utils.StoreController>();
        _heyzapController = FindObjectOfType<Assets.Scripts.Utils.HeyzapController>();
        _userData = FindObjectOfType<Assets.Scripts.UserData>();

        var request = new LoginWithCustomIDRequest
        {
            TitleId = TitleId,
            CreateAccount = true,
            CustomId = SystemInfo.deviceUniqueIdentifier
        };
        // The callbacks run later and asynchronously; if login fails, title data is never
        // requested.
        PlayFabClientAPI.LoginWithCustomID(request, LoginSuccessCallback, LoginFailCallback, null);
    }

    private void LoginSuccessCallback(LoginResult loginResult)
    {
        PlayFabId = loginResult.PlayFabId;

        // Title data is requested first, so the log lines below print before its result comes
        // back.
        PlayFabClientAPI.GetTitleData(
            new GetTitleDataRequest(), 
            GetTitleDataSuccessCallback, 
            GetTitleDataFailCallback,
            null);

        Debug.Log("Got PlayFabID: "+ PlayFabId);
        Debug.Log(loginResult.NewlyCreated ? "(new account)" : "(existing account)");
    }

    private void LoginFailCallback(PlayFabError playFabError)
    {
        Debug.Log("Error logging in player with custom ID:");
        Debug.Log(playFabError.ErrorMessage);
    }

    private void GetTitleDataSuccessCallback(GetTitleDataResult titleDataResult)
    {
        // All three controllers receive the same dictionary, in this order.
        _storeController.UpdatePlayFabData(titleDataResult.Data);
        _heyzapController.UpdatePlayFabData(titleDataResult.Data);
        _userData.UpdatePlayFabData(titleDataResult.Data);
    }

    private void GetTitleDataFailCallback(PlayFabError playFabError)
    {
        Debug.Log("Title Data Error: "+playFabError.ErrorMessage);
    }
}
