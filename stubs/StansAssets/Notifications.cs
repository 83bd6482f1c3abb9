// Stand-in for Stan's Assets' Android notifications and dialogs (AndroidNotificationManager,
// AndroidNotificationBuilder, GoogleCloudMessageService, AndroidDialog), written from their
// callers. Scheduled local notifications and the next id are kept in notifications.json in the
// data folder.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public class AndroidNotificationBuilder
{
    private string _iconName;
    private bool _vibration;

    public AndroidNotificationBuilder(int id, string title, string message, int time)
    {
        Id = id;
        Title = title;
        Message = message;
        Time = time;
    }

    public int Id { get; private set; }
    public string Title { get; private set; }
    public string Message { get; private set; }
    // Delay in seconds.
    public int Time { get; private set; }

    public void SetIconName(string iconName)
    {
        _iconName = iconName;
    }

    public void SetVibration(bool vibration)
    {
        _vibration = vibration;
    }

    public override string ToString()
    {
        return Id + " in " + Time + " s: " + Title + " - " + Message + " (icon " + _iconName + ", vibration " + _vibration + ")";
    }
}

public class AndroidNotificationManager : Singleton<AndroidNotificationManager>
{
    private const string FileName = "notifications.json";

    // The id of the notification that launched the app, -1 for none. Set it after Engine.Reset,
    // before the first scene loads; each Engine.Reset sets it back to -1.
    public static int LaunchNotificationId = -1;

    static AndroidNotificationManager()
    {
        Engine.OnReset(() => LaunchNotificationId = -1);
    }

    public event Action<int> OnNotificationIdLoaded;

    // The scheduled (not cancelled) local notifications, as kept in the data folder.
    public static List<AndroidNotificationBuilder> Scheduled
    {
        get { return ServiceDataFile.Read<NotificationData>(FileName).Scheduled; }
    }

    // Counts up from 1, across runs.
    public int GetNextId
    {
        get
        {
            NotificationData data = ServiceDataFile.Read<NotificationData>(FileName);
            data.LastId++;
            ServiceDataFile.Write(FileName, data);
            return data.LastId;
        }
    }

    public int ScheduleLocalNotification(AndroidNotificationBuilder builder)
    {
        NotificationData data = ServiceDataFile.Read<NotificationData>(FileName);
        data.Scheduled.Add(builder);
        ServiceDataFile.Write(FileName, data);
        Debug.Log("Notification scheduled: " + builder);
        return builder.Id;
    }

    public void CancelLocalNotification(int id)
    {
        NotificationData data = ServiceDataFile.Read<NotificationData>(FileName);
        data.Scheduled.RemoveAll(n => { return n.Id == id; });
        ServiceDataFile.Write(FileName, data);
        Debug.Log("Notification cancelled: " + id);
    }

    public void LocadAppLaunchNotificationId()
    {
        OnNotificationIdLoaded?.Invoke(LaunchNotificationId);
    }

    private class NotificationData
    {
        public int LastId { get; set; }
        public List<AndroidNotificationBuilder> Scheduled { get; set; } = new List<AndroidNotificationBuilder>();
    }
}

public class GoogleCloudMessageService : Singleton<GoogleCloudMessageService>
{
    public static event Action<string, Dictionary<string, object>, bool> ActionGameThriveNotificationReceived;

    public void Init()
    {
        Debug.Log("Push notifications: service started");
    }
}

public static class AndroidDialog
{
    // Every dialog of this run, as "title: message".
    public static readonly List<string> Shown = new List<string>();

    static AndroidDialog()
    {
        Engine.OnReset(() => Shown.Clear());
    }

    public static void Create(string title, string message, string ok, string cancel)
    {
        Shown.Add(title + ": " + message);
        Debug.Log("Dialog: " + title + ": " + message + " [" + ok + "] [" + cancel + "]");
    }
}
