/*
 * Checks a cold start: the run opens in VideoScene playing the intro video, then about four
 * seconds later reaches IntroScene with one session counted in PlayerPrefs.
 */
using Assets.Scripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LaunchPlaysIntroVideoThenCountsSessionAndOpensIntro()
        {
            Run run = new Run();
            run.Do("wait 0.1");
            Assert.Equal("VideoScene", Engine.ActiveScene);
            Assert.Equal("introVideo.mp4", Run.Find<MediaPlayerCtrl>().m_strFileName);

            run.Do("wait 4");

            Assert.Equal("IntroScene", Engine.ActiveScene);
            Assert.Equal(1, PlayerPrefs.GetInt(UserData.SessionKey));
        }
    }
}
