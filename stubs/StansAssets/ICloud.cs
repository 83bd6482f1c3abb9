// Stand-in for Stan's Assets' iOS services: iCloud key-value store (iCloudManager, iCloudData) and
// Game Center achievements (GameCenterManager), written from their callers. iCloud values are kept
// in icloud.json in the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using SA.Common.Models;
using SA.Common.Pattern;
using UnityEngine;

public class iCloudData
{
    public iCloudData(string key, string stringValue)
    {
        this.key = key;
        this.stringValue = stringValue;
    }

    public string key { get; private set; }
    public string stringValue { get; private set; }

    public bool IsEmpty
    {
        get { return string.IsNullOrEmpty(stringValue); }
    }
}

/// <summary>
/// Each run is a device (another device is another run on the same data folder). A run remembers
/// in memory the stamp of each key it last read or wrote; init tells, through
/// OnStoreDidChangeExternally, of the keys stored with a later stamp. A fresh run has read nothing,
/// so its init tells of every key that holds a value, written by earlier runs.
/// </summary>
public class iCloudManager : Singleton<iCloudManager>
{
    private const string FileName = "icloud.json";

    private readonly Dictionary<string, long> _seen = new Dictionary<string, long>();

    public static event Action<Result> OnCloudInitAction;
    public static event Action<iCloudData> OnCloudDataReceivedAction;
    public static event Action<List<iCloudData>> OnStoreDidChangeExternally;

    public void init()
    {
        List<iCloudData> changed = new List<iCloudData>();
        foreach (KeyValuePair<string, StoredValue> pair in Read())
        {
            long seen;
            if (!_seen.TryGetValue(pair.Key, out seen) || pair.Value.Stamp > seen)
            {
                _seen[pair.Key] = pair.Value.Stamp;
                changed.Add(new iCloudData(pair.Key, pair.Value.Value));
            }
        }
        Debug.Log("iCloud: init, " + changed.Count + " keys changed externally");
        if (OnCloudInitAction != null)
        {
            OnCloudInitAction(new Result(true));
        }
        if (changed.Count > 0 && OnStoreDidChangeExternally != null)
        {
            OnStoreDidChangeExternally(changed);
        }
    }

    public void requestDataForKey(string key)
    {
        StoredValue stored;
        string value = null;
        if (Read().TryGetValue(key, out stored))
        {
            _seen[key] = stored.Stamp;
            value = stored.Value;
        }
        if (OnCloudDataReceivedAction != null)
        {
            OnCloudDataReceivedAction(new iCloudData(key, value));
        }
    }

    public void setString(string key, string value)
    {
        Dictionary<string, StoredValue> all = Read();
        long stamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        all[key] = new StoredValue { Value = value, Stamp = stamp };
        ServiceDataFile.Write(FileName, all);
        _seen[key] = stamp;
        Debug.Log("iCloud: " + key + " = " + value);
    }

    private static Dictionary<string, StoredValue> Read()
    {
        return ServiceDataFile.Read<Dictionary<string, StoredValue>>(FileName);
    }

    private class StoredValue
    {
        public string Value { get; set; }
        /// <summary>Milliseconds since 1970 (UTC) of the write.</summary>
        public long Stamp { get; set; }
    }
}

public static class GameCenterManager
{
    /// <summary>Every submission of this run, e.g. "com.example.id 25".</summary>
    public static readonly List<string> SubmittedAchievements = new List<string>();

    static GameCenterManager()
    {
        Engine.OnReset(() => SubmittedAchievements.Clear());
    }

    public static void SubmitAchievement(float percent, string id, bool notify)
    {
        SubmittedAchievements.Add(id + " " + percent);
        Debug.Log("Game Center achievement " + id + ": " + percent + "%");
    }
}
