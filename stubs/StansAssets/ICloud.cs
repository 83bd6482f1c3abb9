// Stand-in for Stan's Assets' iOS services: iCloud key-value store (iCloudManager, iCloudData) and
// Game Center achievements (GameCenterManager), written from their callers. iCloud values are kept
// in icloud.json in the data folder.
using System;
using System.Collections.Generic;
using SA.Common.Models;
using SA.Common.Pattern;
using UnityEngine;

public class iCloudData
{
    public string key;
    public string stringValue;

    public bool IsEmpty
    {
        get { return string.IsNullOrEmpty(stringValue); }
    }
}

// Each run counts as a device (the data folder's device id is the same for all runs). A run keeps in
// memory the stamp of each key it last read or wrote; init tells of the keys stored with a later
// stamp, so a fresh run's init tells of every key that holds a value.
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
                changed.Add(new iCloudData { key = pair.Key, stringValue = pair.Value.Value });
            }
        }
        Debug.Log("iCloud: init, " + changed.Count + " keys changed externally");
        OnCloudInitAction?.Invoke(new Result { IsSucceeded = true });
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
        OnCloudDataReceivedAction?.Invoke(new iCloudData { key = key, stringValue = value });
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
        // Milliseconds since 1970 (UTC) of the write.
        public long Stamp { get; set; }
    }
}

public static class GameCenterManager
{
    public static void SubmitAchievement(float percent, string id, bool notify)
    {
        Debug.Log("Game Center achievement " + id + ": " + percent + "%");
    }
}
