/*
 * Keeps progress in iCloud key-value storage under the single key "LastUnlockLevel" through the
 * iCloudManager singleton. Load attaches handlers for external changes and for init, then starts
 * init. After a successful init it requests that key, and the reply, either a bare level number or
 * GameDataVO JSON, is passed to GameSaveLoadedAction. Values changed from outside are merged by
 * taking the highest value of each level field and sent to GameSaveConflictLoadedAction. Save
 * writes the data back as JSON under the same key.
 */
using UnityEngine;
using Assets.Scripts.Game.VO;
using Newtonsoft.Json;
using SA.Common.Pattern;

namespace Assets.Scripts.Data
{
    public class ICloudSaveController : MonoBehaviour
    {
        public System.Action<GameDataVO> GameSaveLoadedAction;
        public System.Action<GameDataVO> GameSaveConflictLoadedAction;

        static string LastUnlockLevelString = "LastUnlockLevel";

        public void Load()
        {
            iCloudManager.OnStoreDidChangeExternally += HandleOnStoreDidChangeExternally;
            iCloudManager.OnCloudInitAction += OnCloudInitAction;
            Singleton<iCloudManager>.Instance.init();
        }

        void OnCloudInitAction(SA.Common.Models.Result result)
        {

            // If init fails, no data is requested and GameSaveLoadedAction is not raised.
            if (result.IsSucceeded)
            {
                iCloudManager.OnCloudDataReceivedAction += OnCloudDataReceivedAction;
                Singleton<iCloudManager>.Instance.requestDataForKey(LastUnlockLevelString);
            }
        }

        void OnCloudDataReceivedAction(iCloudData data)
        {

            // Detached as soon as the reply arrives, so only one reply per Load reaches
            // GameSaveLoadedAction.
            iCloudManager.OnCloudDataReceivedAction -= OnCloudDataReceivedAction;

            GameDataVO savedData = new GameDataVO();

            // An empty entry still raises the action, carrying a newly constructed GameDataVO.
            if (!data.IsEmpty)
            {
                if (data.stringValue.Length < 3)
                {
                    savedData = new GameDataVO();
                    savedData.LastUnlockedLevel = int.Parse(data.stringValue);
                }
                else
                {
                    savedData = JsonConvert.DeserializeObject<GameDataVO>(data.stringValue);
                }
            }

            if (GameSaveLoadedAction != null)
            {
                GameSaveLoadedAction(savedData);
            }
        }

        void HandleOnStoreDidChangeExternally(System.Collections.Generic.List<iCloudData> changedData)
        {
            GameDataVO savedData = new GameDataVO();
            GameDataVO finalData = new GameDataVO();
            // Every changed entry is merged whatever its key; e.g. values 3 and 9 give
            // LastUnlockedLevel 9.
            foreach (var data in changedData)
            {
                Debug.Log("Cloud data with key:  " + data.key + " was changed");
                Debug.Log("Cloud data with key:  " + data.stringValue + " was changed");

                if (data.stringValue.Length < 3)
                {
                    savedData = new GameDataVO();
                    savedData.LastUnlockedLevel = int.Parse(data.stringValue);
                }
                else
                {
                    savedData = JsonConvert.DeserializeObject<GameDataVO>(data.stringValue);
                }


                if (savedData.LastUnlockedLevel >= finalData.LastUnlockedLevel)
                {
                    finalData.LastUnlockedLevel = savedData.LastUnlockedLevel;
                }

                if (savedData.LastUnlockedChristmasLevel >= finalData.LastUnlockedChristmasLevel)
                {
                    finalData.LastUnlockedChristmasLevel = savedData.LastUnlockedChristmasLevel;
                }
            }


            if (GameSaveConflictLoadedAction != null)
            {
                GameSaveConflictLoadedAction(finalData);
            }
        }

        public void Save(GameDataVO gameData)
        {
            Debug.Log(JsonConvert.SerializeObject(gameData));

            // Save writes JSON, so later reads take the deserialize branch unless the stored
            // string is shorter than 3 characters.
            Singleton<iCloudManager>.Instance.setString(LastUnlockLevelString, JsonConvert.SerializeObject(gameData));
        }
    }
}
