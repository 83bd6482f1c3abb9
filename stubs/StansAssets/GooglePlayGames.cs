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
    public GP_GamesStatusCodes Response = GP_GamesStatusCodes.OK;
    public string Message = string.Empty;

    public bool IsSucceeded
    {
        get { return Response == GP_GamesStatusCodes.OK; }
    }
}

public class GP_AchievementResult : GooglePlayResult
{
    public string achievementId;
}

public class GooglePlayConnectionResult
{
    public bool IsSuccess;
    public string code;
}

// Sign-in succeeds and IsConnected stays true for the rest of the run, unless the player cancels
// it (the player's --no-sign-in): then IsConnected stays false.
public class GooglePlayConnection : Singleton<GooglePlayConnection>
{
    public static bool PlayerCancels;

    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public bool IsConnected { get; private set; }

    public void Connect()
    {
        if (PlayerCancels)
        {
            Debug.Log("Google Play: sign-in cancelled by the player");
            ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult { IsSuccess = false, code = "CANCELED" });
            return;
        }
        IsConnected = true;
        Debug.Log("Google Play: connected");
        ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult { IsSuccess = true, code = "SUCCESS" });
    }
}

// No catalogue: an achievement is known once touched, its name is its id, TotalSteps is 0.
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

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    private const string FileName = "achievements.json";

    public static event Action<GooglePlayResult> ActionAchievementsLoaded;
    public static event Action<GP_AchievementResult> ActionAchievementUpdated;

    public List<GPAchievement> Achievements { get; private set; } = new List<GPAchievement>();

    public void LoadAchievements()
    {
        Achievements = Read().Values.ToList();
        ActionAchievementsLoaded?.Invoke(new GooglePlayResult());
    }

    public void UnlockAchievementById(string id)
    {
        Change(id, a => a.State = GPAchievementState.UNLOCKED);
    }

    public void RevealAchievementById(string id)
    {
        Change(id, a => a.State = (GPAchievementState)Math.Max((int)a.State, (int)GPAchievementState.REVEALED));
    }

    public void IncrementAchievementById(string id, int steps)
    {
        Change(id, a =>
        {
            a.Type = GPAchievementType.INCREMENTAL;
            a.CurrentSteps += steps;
            a.State = (GPAchievementState)Math.Max((int)a.State, (int)GPAchievementState.REVEALED);
        });
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("Google Play achievements:");
        foreach (GPAchievement a in Read().Values)
        {
            Debug.Log("  " + a.Id + " " + a.State + " " + a.CurrentSteps);
        }
    }

    private void Change(string id, Action<GPAchievement> change)
    {
        Dictionary<string, GPAchievement> all = Read();
        GPAchievement achievement;
        if (!all.TryGetValue(id, out achievement))
        {
            achievement = all[id] = new GPAchievement { Id = id, Name = id, Description = string.Empty };
        }
        change(achievement);
        ServiceDataFile.Write(FileName, all);
        Debug.Log("Google Play achievement " + id + ": " + achievement.State + " " + achievement.CurrentSteps);
        ActionAchievementUpdated?.Invoke(new GP_AchievementResult { achievementId = id });
    }

    private static Dictionary<string, GPAchievement> Read()
    {
        return ServiceDataFile.Read<Dictionary<string, GPAchievement>>(FileName);
    }
}
