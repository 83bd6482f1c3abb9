// Stand-in for Stan's Assets' Google Play saved games (GooglePlaySavedGamesManager, GP_Snapshot and
// its meta, GP_SnapshotConflict, GP_SpanshotLoadResult, GP_DeleteSnapshotResult), written from
// their callers. Snapshots are kept by name in savedgames.json in the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using SA.Common.Pattern;
using UnityEngine;

public class GP_SnapshotMeta
{
    public string Title { get; set; }
    public string Description { get; set; }
    // Milliseconds since 1970 (UTC).
    public long LastModifiedTimestamp { get; set; }
}

public class GP_Snapshot
{
    public GP_SnapshotMeta meta;
}

public class GP_SnapshotConflict
{
    internal Action<GP_Snapshot> Resolver;

    // The stored (server) snapshot and the one this run was writing.
    public GP_Snapshot Snapshot;
    public GP_Snapshot ConflictingSnapshot;

    public void Resolve(GP_Snapshot snapshot)
    {
        Resolver(snapshot);
    }
}

public class GP_SpanshotLoadResult : GooglePlayResult
{
    public GP_Snapshot Snapshot;
}

public class GP_DeleteSnapshotResult : GooglePlayResult
{
}

// Each run remembers the last-modified stamp of every snapshot it last listed or wrote. Writing a
// snapshot that another run stored after that (or that this run never saw) raises ActionConflict
// instead of writing.
public class GooglePlaySavedGamesManager : Singleton<GooglePlaySavedGamesManager>
{
    private const string FileName = "savedgames.json";

    private readonly Dictionary<string, long> _seen = new Dictionary<string, long>();

    public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded;
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;
    public static event Action<GP_SnapshotConflict> ActionConflict;
    public static event Action<GP_DeleteSnapshotResult> ActionGameSaveRemoved;

    // The snapshots as of the last LoadAvailableSavedGames.
    public List<GP_SnapshotMeta> AvailableGameSaves { get; private set; } = new List<GP_SnapshotMeta>();

    public void LoadAvailableSavedGames()
    {
        AvailableGameSaves = Read().Values.ToList();
        foreach (GP_SnapshotMeta meta in AvailableGameSaves)
        {
            _seen[meta.Title] = meta.LastModifiedTimestamp;
        }
        ActionAvailableGameSavesLoaded?.Invoke(new GooglePlayResult());
    }

    public void CreateNewSnapshot(string name, string description, Texture2D screenshot, string data, long playedTime)
    {
        Debug.Log("Saved games: writing " + name + " (screenshot " + screenshot.width + "x" + screenshot.height + ", played " + playedTime + " s)");
        GP_SnapshotMeta written = new GP_SnapshotMeta
        {
            Title = name,
            Description = description,
            LastModifiedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
        GP_SnapshotMeta stored;
        long seen;
        if (Read().TryGetValue(name, out stored) && (!_seen.TryGetValue(name, out seen) || stored.LastModifiedTimestamp > seen))
        {
            Debug.Log("Saved games: conflict on " + name);
            ActionConflict?.Invoke(new GP_SnapshotConflict { Snapshot = new GP_Snapshot { meta = stored }, ConflictingSnapshot = new GP_Snapshot { meta = written }, Resolver = Write });
            return;
        }
        Write(new GP_Snapshot { meta = written });
    }

    public void DeleteSpanshotByName(string name)
    {
        Dictionary<string, GP_SnapshotMeta> all = Read();
        all.Remove(name);
        ServiceDataFile.Write(FileName, all);
        _seen.Remove(name);
        Debug.Log("Saved games: deleted " + name);
        ActionGameSaveRemoved?.Invoke(new GP_DeleteSnapshotResult());
    }

    private void Write(GP_Snapshot snapshot)
    {
        Dictionary<string, GP_SnapshotMeta> all = Read();
        all[snapshot.meta.Title] = snapshot.meta;
        ServiceDataFile.Write(FileName, all);
        _seen[snapshot.meta.Title] = snapshot.meta.LastModifiedTimestamp;
        ActionGameSaveResult?.Invoke(new GP_SpanshotLoadResult { Snapshot = snapshot, Message = "Saved " + snapshot.meta.Title });
    }

    private static Dictionary<string, GP_SnapshotMeta> Read()
    {
        return ServiceDataFile.Read<Dictionary<string, GP_SnapshotMeta>>(FileName);
    }
}
