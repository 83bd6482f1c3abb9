/*
 * Keeps game progress in Google Play saved-game snapshots through the GooglePlaySavedGamesManager
 * singleton. Load attaches handlers to the manager's static events and requests the list of saves.
 * Each snapshot description holds either a bare level number or GameDataVO JSON, and the highest
 * value of each level field across all snapshots goes to GameSaveLoadedAction. A snapshot conflict
 * is resolved in favour of the newer snapshot, while the merged progress goes to
 * GameSaveConflictLoadedAction. Saving serializes the data, captures a screenshot at frame end,
 * writes a snapshot named "Roofbot" and on success deletes snapshots with any other title.
 */
using UnityEngine;
using Newtonsoft.Json;
using Assets.Scripts.Game.VO;
using SA.Common.Pattern;
using System.Collections;

namespace Assets.Scripts.Data
{
    public class GooglePlaySaveController : MonoBehaviour
    {
        /// <summary>
        /// Raised once per successful listing with the highest values found across every listed
        /// snapshot.
        /// </summary>
        public System.Action<GameDataVO> GameSaveLoadedAction;
        /// <summary>
        /// Raised after a conflict is resolved, carrying the higher level values of the two
        /// conflicting snapshots.
        /// </summary>
        public System.Action<GameDataVO> GameSaveConflictLoadedAction;

        static string LastUnlockLevelString = "LastUnlockLevel";

        public void Load()
        {
            // Handlers are attached before the request so its result events are caught; the
            // listing handler detaches itself, while the conflict handler stays attached.
            GooglePlaySavedGamesManager.ActionConflict += ActionConflict;
            GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += ActionAvailableGameSavesLoaded;
            Singleton<GooglePlaySavedGamesManager>.Instance.LoadAvailableSavedGames();
        }

        private void ActionConflict(GP_SnapshotConflict result)
        {

            Debug.Log("Conflict Detected: ");
            GP_Snapshot serverSnapshot = result.Snapshot;
            GP_Snapshot deviceSnapshot = result.ConflictingSnapshot;

            // The server snapshot wins ties; e.g. server timestamp 100 and device timestamp 200
            // resolve to the device snapshot.
            GP_Snapshot mostRecentSnapshot = serverSnapshot;
            if (serverSnapshot.meta.LastModifiedTimestamp < deviceSnapshot.meta.LastModifiedTimestamp)
            {
                mostRecentSnapshot = deviceSnapshot;
            }


            result.Resolve(mostRecentSnapshot);

            // As in the listing, a description shorter than 3 characters is a bare level number.
            GameDataVO serverVo = serverSnapshot.meta.Description.Length < 3 ? new GameDataVO { LastUnlockedLevel = int.Parse(serverSnapshot.meta.Description) } : JsonConvert.DeserializeObject<GameDataVO>(serverSnapshot.meta.Description);
            GameDataVO deviceVo = deviceSnapshot.meta.Description.Length < 3 ? new GameDataVO { LastUnlockedLevel = int.Parse(deviceSnapshot.meta.Description) } : JsonConvert.DeserializeObject<GameDataVO>(deviceSnapshot.meta.Description);

            // Progress is merged field by field, independent of which snapshot won: server level 5
            // and device level 3 give 5 even when the device snapshot was newer.
            if (serverVo.LastUnlockedLevel >= deviceVo.LastUnlockedLevel)
            {
                deviceVo.LastUnlockedLevel = serverVo.LastUnlockedLevel;
            }

            if (serverVo.LastUnlockedChristmasLevel >= deviceVo.LastUnlockedChristmasLevel)
            {
                deviceVo.LastUnlockedChristmasLevel = serverVo.LastUnlockedChristmasLevel;
            }

            if (GameSaveConflictLoadedAction != null)
            {
                GameSaveConflictLoadedAction(deviceVo);
            }

        }

        private void ActionAvailableGameSavesLoaded(GooglePlayResult res)
        {
            // Detached first, so a later listing does not run this merge again unless Load is
            // called again.
            GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded -= ActionAvailableGameSavesLoaded;
            if (res.IsSucceeded)
            {

                GameDataVO savedData = new GameDataVO();
                // finalData collects the highest value of each level field over all snapshots,
                // while savedData is replaced for each snapshot.
                GameDataVO finalData = new GameDataVO();
                foreach (var snapshot in Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves)
                {
                    Debug.Log("Cloud data with key:  " + snapshot.Description + " Loaded");

                    if (snapshot.Description.Length < 3)
                    {
                        savedData = new GameDataVO();
                        savedData.LastUnlockedLevel = int.Parse(snapshot.Description);
                    }
                    else
                    {
                        savedData = JsonConvert.DeserializeObject<GameDataVO>(snapshot.Description);
                    }


                    // Example: snapshots holding levels 4, 7 and 2 leave
                    // finalData.LastUnlockedLevel at 7.
                    if (savedData.LastUnlockedLevel >= finalData.LastUnlockedLevel)
                    {
                        finalData.LastUnlockedLevel = savedData.LastUnlockedLevel;
                    }

                    if (savedData.LastUnlockedChristmasLevel >= finalData.LastUnlockedChristmasLevel)
                    {
                        finalData.LastUnlockedChristmasLevel = savedData.LastUnlockedChristmasLevel;
                    }
                }

                if (GameSaveLoadedAction != null)
                {
                    GameSaveLoadedAction(finalData);
                }

            }
            else
            {
                // On failure neither action is raised, so listeners receive no data.
                Debug.Log("Available Game Saves Load failed");
            }


        }


        public void CreateNewSnapshot(GameDataVO gameData)
        {
            StartCoroutine(MakeScreenshotAndSaveGameData(JsonConvert.SerializeObject(gameData)));
        }

        IEnumerator MakeScreenshotAndSaveGameData(string gameDataJson)
        {

            // Waiting for the end of the frame lets ReadPixels copy the fully rendered frame
            // rather than a partly drawn one.
            yield return new WaitForEndOfFrame();

            int width = Screen.width;
            int height = Screen.height;
            Texture2D Screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);

            Screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            Screenshot.Apply();

            // Whole seconds since the app started, passed as the played-time value.
            long TotalPlayedTime = (long)Time.realtimeSinceStartup;
            string CurrentSaveName = "Roofbot";

            // Subscribed before the save request so its result is caught; the handler removes
            // itself when it runs.
            GooglePlaySavedGamesManager.ActionGameSaveResult += ActionGameSaveResult;
            // The JSON is passed as both the data and the description, so the load and conflict
            // paths can read progress from the description alone.
            Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot(CurrentSaveName, gameDataJson, Screenshot, gameDataJson, TotalPlayedTime);


            // Texture2D is a native Unity object, so it is destroyed explicitly once the save call
            // has returned.
            GameObject.Destroy(Screenshot);



        }


        void ActionGameSaveResult(GP_SpanshotLoadResult result)
        {
            GooglePlaySavedGamesManager.ActionGameSaveResult -= ActionGameSaveResult;
            Debug.Log("ActionGameSaveResult: " + result.Message);
            if (result.IsSucceeded)
            {
                SA_StatusBar.text = "Games Saved: " + result.Snapshot.meta.Title;
                // Removing the other titles leaves the snapshot just written as the one the next
                // load reads.
                RemoveAllSnapshotsExceptLast(result.Snapshot.meta.Title);

            }
            else
            {
                SA_StatusBar.text = "Games Save Failed";
            }
        }

        void RemoveAllSnapshotsExceptLast(string snapshotName)
        {
            foreach (var snapshot in Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves)
            {
                // Matching is by title, so every snapshot sharing the saved title is kept.
                if (!snapshotName.Equals(snapshot.Title))
                {
                    Remove(snapshot.Title);
                }
            }
        }

        public void Remove(string snapshotName)
        {
            // Each call adds one subscription, and each delete result removes one.
            GooglePlaySavedGamesManager.ActionGameSaveRemoved += ActionGameSaveRemoved;
            Singleton<GooglePlaySavedGamesManager>.Instance.DeleteSpanshotByName(snapshotName);
        }

        void ActionGameSaveRemoved(GP_DeleteSnapshotResult result)
        {
            GooglePlaySavedGamesManager.ActionGameSaveRemoved -= ActionGameSaveRemoved;
        }



    }
}
