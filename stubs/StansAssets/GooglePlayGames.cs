// Stand-in for Stan's Assets' Google Play sign-in and achievements (GooglePlayConnection,
// GooglePlayManager and their result types), written from their callers. Achievements are kept
// by id in achievements.json in the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using SA.Common.Pattern;
using UnityEngine;

public enum GP_GamesStatusCodes
{
    OK
}

public enum GP_ConnectionResultCode
{
    SUCCESS
}

public enum GPAchievementType
{
    STANDARD,
    INCREMENTAL
}

public enum GPAchievementState
{
    HIDDEN,
    REVEALED,
    UNLOCKED
}

public class GooglePlayResult
{
    public GooglePlayResult(GP_GamesStatusCodes response, string message)
    {
        Response = response;
        Message = message;
    }

    public GP_GamesStatusCodes Response { get; private set; }
    public string Message { get; private set; }

    public bool IsSucceeded
    {
        get { return Response == GP_GamesStatusCodes.OK; }
    }
}

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;

    public bool IsSuccess
    {
        get { return code == GP_ConnectionResultCode.SUCCESS; }
    }
}

/// <summary>
/// Sign-in always succeeds; IsConnected stays true for the rest of the run.
/// </summary>
public class GooglePlayConnection : Singleton<GooglePlayConnection>
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public bool IsConnected { get; private set; }

    public void Connect()
    {
        IsConnected = true;
        Debug.Log("Google Play: connected");
        if (ActionConnectionResultReceived != null)
        {
            ActionConnectionResultReceived(new GooglePlayConnectionResult { code = GP_ConnectionResultCode.SUCCESS });
        }
    }
}

/// <summary>
/// The stand-in has no achievement catalogue: an achievement is known once touched, its name is
/// its id and TotalSteps is 0 (unknown).
/// </summary>
public class GPAchievement
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public GPAchievementType Type { get; set; }
    public GPAchievementState State { get; set; }
    public int CurrentSteps { get; set; }
    public int TotalSteps { get; set; }
}

public class GP_AchievementResult : GooglePlayResult
{
    public GP_AchievementResult(string id) : base(GP_GamesStatusCodes.OK, string.Empty)
    {
        achievementId = id;
    }

    public string achievementId { get; private set; }
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    private const string FileName = "achievements.json";

    public static event Action<GooglePlayResult> ActionAchievementsLoaded;
    public static event Action<GP_AchievementResult> ActionAchievementUpdated;

    public List<GPAchievement> Achievements { get; private set; } = new List<GPAchievement>();

    public void LoadAchievements()
    {
        Achievements = ServiceDataFile.Read<Dictionary<string, GPAchievement>>(FileName).Values.ToList();
        if (ActionAchievementsLoaded != null)
        {
            ActionAchievementsLoaded(new GooglePlayResult(GP_GamesStatusCodes.OK, string.Empty));
        }
    }

    public void UnlockAchievementById(string id)
    {
        Change(id, a => a.State = GPAchievementState.UNLOCKED);
    }

    public void RevealAchievementById(string id)
    {
        Change(id, a => a.State = a.State == GPAchievementState.UNLOCKED ? a.State : GPAchievementState.REVEALED);
    }

    public void IncrementAchievementById(string id, int steps)
    {
        Change(id, a =>
        {
            a.Type = GPAchievementType.INCREMENTAL;
            a.CurrentSteps += steps;
            a.State = a.State == GPAchievementState.UNLOCKED ? a.State : GPAchievementState.REVEALED;
        });
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("Google Play achievements:");
        foreach (GPAchievement a in ServiceDataFile.Read<Dictionary<string, GPAchievement>>(FileName).Values)
        {
            Debug.Log("  " + a.Id + " " + a.State + " " + a.CurrentSteps);
        }
    }

    private void Change(string id, Action<GPAchievement> change)
    {
        Dictionary<string, GPAchievement> all = ServiceDataFile.Read<Dictionary<string, GPAchievement>>(FileName);
        GPAchievement achievement;
        if (!all.TryGetValue(id, out achievement))
        {
            achievement = new GPAchievement { Id = id, Name = id, Description = string.Empty };
            all[id] = achievement;
        }
        change(achievement);
        ServiceDataFile.Write(FileName, all);
        Debug.Log("Google Play achievement " + id + ": " + achievement.State + " " + achievement.CurrentSteps);
        if (ActionAchievementUpdated != null)
        {
            ActionAchievementUpdated(new GP_AchievementResult(id));
        }
    }
}
