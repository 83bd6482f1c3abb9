using System.Collections.Generic;
using System.IO;
using Assets.Scripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LaunchTests
    {
        [Fact]
        public void J1_LaunchPlaysIntroVideoThenSignsInLoadsProgressAndOpensIntro()
        {
            Run run = new Run(new Dictionary<string, int> { ["lastLevel"] = 3 }, null,
                folder => File.WriteAllText(Path.Combine(folder, "savedgames.json"),
                    "{\"Old\":{\"Title\":\"Old\",\"Description\":\"7\",\"LastModifiedTimestamp\":1}}"));
            run.Do("wait 0.1");
            Assert.Equal("VideoScene", Engine.ActiveScene);
            Assert.Equal("introVideo.mp4", Run.Find<MediaPlayerCtrl>().m_strFileName);

            run.Do("wait 4");

            Assert.Equal("IntroScene", Engine.ActiveScene);
            Assert.Equal(1, PlayerPrefs.GetInt(UserData.SessionKey));
            Assert.True(GooglePlayConnection.Instance.IsConnected);
            Assert.Equal(7, Run.User.LastLevel);
            Assert.Equal(1, PlayerPrefs.GetInt(UserData.IsIntroLevelPassedKey));
        }
    }
}
