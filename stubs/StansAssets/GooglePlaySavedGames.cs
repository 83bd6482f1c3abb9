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
    /// <summary>Milliseconds since 1970 (UTC).</summary>
    public long LastModifiedTimestamp { get; set; }
}

public class GP_Snapshot
{
    public GP_Snapshot(GP_SnapshotMeta meta)
    {
        this.meta = meta;
    }

    public GP_SnapshotMeta meta { get; private set; }
}

public class GP_SnapshotConflict
{
    private readonly Action<GP_Snapshot> _resolve;

    public GP_SnapshotConflict(GP_Snapshot snapshot, GP_Snapshot conflictingSnapshot, Action<GP_Snapshot> resolve)
    {
        Snapshot = snapshot;
        ConflictingSnapshot = conflictingSnapshot;
        _resolve = resolve;
    }

    /// <summary>The stored (server) snapshot.</summary>
    public GP_Snapshot Snapshot { get; private set; }

    /// <summary>The snapshot this run was writing.</summary>
    public GP_Snapshot ConflictingSnapshot { get; private set; }

    public void Resolve(GP_Snapshot snapshot)
    {
        _resolve(snapshot);
    }
}

public class GP_SpanshotLoadResult : GooglePlayResult
{
    public GP_SpanshotLoadResult(GP_Snapshot snapshot, string message) : base(GP_GamesStatusCodes.OK, message)
    {
        Snapshot = snapshot;
    }

    public GP_Snapshot Snapshot { get; private set; }
}

public class GP_DeleteSnapshotResult : GooglePlayResult
{
    public GP_DeleteSnapshotResult(string message) : base(GP_GamesStatusCodes.OK, message)
    {
    }
}

/// <summary>
/// Each run remembers the last-modified stamp of every snapshot it last listed or wrote. Writing a
/// snapshot that another run stored after that (or that this run never saw) raises ActionConflict
/// instead of writing.
/// </summary>
public class GooglePlaySavedGamesManager : Singleton<GooglePlaySavedGamesManager>
{
    private const string FileName = "savedgames.json";

    private readonly Dictionary<string, long> _seen = new Dictionary<string, long>();

    public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded;
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;
    public static event Action<GP_SnapshotConflict> ActionConflict;
    public static event Action<GP_DeleteSnapshotResult> ActionGameSaveRemoved;

    /// <summary>The snapshots as of the last LoadAvailableSavedGames.</summary>
    public List<GP_SnapshotMeta> AvailableGameSaves { get; private set; } = new List<GP_SnapshotMeta>();

    public void LoadAvailableSavedGames()
    {
        AvailableGameSaves = Read().Values.ToList();
        foreach (GP_SnapshotMeta meta in AvailableGameSaves)
        {
            _seen[meta.Title] = meta.LastModifiedTimestamp;
        }
        if (ActionAvailableGameSavesLoaded != null)
        {
            ActionAvailableGameSavesLoaded(new GooglePlayResult(GP_GamesStatusCodes.OK, string.Empty));
        }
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
            if (ActionConflict != null)
            {
                ActionConflict(new GP_SnapshotConflict(new GP_Snapshot(stored), new GP_Snapshot(written), Write));
            }
            return;
        }
        Write(new GP_Snapshot(written));
    }

    public void DeleteSpanshotByName(string name)
    {
        Dictionary<string, GP_SnapshotMeta> all = Read();
        all.Remove(name);
        ServiceDataFile.Write(FileName, all);
        _seen.Remove(name);
        Debug.Log("Saved games: deleted " + name);
        if (ActionGameSaveRemoved != null)
        {
            ActionGameSaveRemoved(new GP_DeleteSnapshotResult(name));
        }
    }

    private void Write(GP_Snapshot snapshot)
    {
        Dictionary<string, GP_SnapshotMeta> all = Read();
        all[snapshot.meta.Title] = snapshot.meta;
        ServiceDataFile.Write(FileName, all);
        _seen[snapshot.meta.Title] = snapshot.meta.LastModifiedTimestamp;
        if (ActionGameSaveResult != null)
        {
            ActionGameSaveResult(new GP_SpanshotLoadResult(snapshot, "Saved " + snapshot.meta.Title));
        }
    }

    private static Dictionary<string, GP_SnapshotMeta> Read()
    {
        return ServiceDataFile.Read<Dictionary<string, GP_SnapshotMeta>>(FileName);
    }
}
