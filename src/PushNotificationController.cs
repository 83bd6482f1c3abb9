/*
 * Keeps this object across scene loads, initialises the cloud messaging service once in Awake and
 * attaches HandleNotification to its notification-received event.
 */
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public class PushNotificationController : MonoBehaviour {

    void Awake () 
	{
        DontDestroyOnLoad(gameObject);
        Singleton<GoogleCloudMessageService>.Instance.Init();
        GoogleCloudMessageService.ActionGameThriveNotificationReceived += HandleNotification;
    }

    private void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
    }
}
