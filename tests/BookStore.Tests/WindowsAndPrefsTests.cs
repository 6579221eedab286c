using System;
using System.IO;
using BookStore.EVMETOR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BookStore.Tests
{
    public class WindowsAndPrefsTests : EngineTest
    {
        WindowAlert MakeAlert()
        {
            WindowAlert alert = null;
            EngineLoop.Build(() =>
            {
                var go = new GameObject("alert");
                alert = go.AddComponent<WindowAlert>();
                alert.fadeScreen = Add<CanvasGroup>("fade", go.transform);
                alert.content = Add<CanvasGroup>("content", go.transform);
                alert.lblOk = Add<Text>("ok", go.transform);
                alert.lblCancel = Add<Text>("cancel", go.transform);
                alert.lblTitle = Add<Text>("title", go.transform);
                go.SetActive(false);
            });
            return alert;
        }

        [Fact]
        public void AlertFadesInWithItsTextsAndOkRunsOnlyTheOkAction()
        {
            WindowAlert alert = MakeAlert();
            int ok = 0, cancel = 0;
            alert.Show("Yes", "No", "Exit?", () => ok++, () => cancel++);
            Assert.True(alert.gameObject.activeSelf);
            Assert.Equal("Exit?", alert.lblTitle.text);
            Assert.Equal("Yes", alert.lblOk.text);
            EngineLoop.StepSeconds(0.2f);
            Assert.InRange(alert.content.alpha, 0.01f, 0.99f);
            EngineLoop.StepSeconds(alert.animationTime);
            Assert.Equal(1f, alert.content.alpha);
            Assert.Equal(Vector3.one, alert.content.transform.localScale);

            alert.BtnOkClick();
            Assert.Equal(1, ok);
            EngineLoop.StepSeconds(alert.animationTime + 0.2f);
            Assert.False(alert.gameObject.activeSelf);
            Assert.Equal(0, cancel);
            Assert.Equal(1, ok);
        }

        [Fact]
        public void CancelRunsTheCancelAction()
        {
            WindowAlert alert = MakeAlert();
            int ok = 0, cancel = 0;
            alert.Show("Yes", "No", "Exit?", () => ok++, () => cancel++);
            EngineLoop.StepSeconds(1f);
            alert.BtnCancelClick();
            EngineLoop.StepSeconds(1f);
            Assert.Equal(0, ok);
            Assert.Equal(1, cancel);
            Assert.False(alert.gameObject.activeSelf);
        }

        [Fact]
        public void SavedVolumesAreReadBackByANewPreferences()
        {
            var first = new GameObject("prefs").AddComponent<Preferences>();
            int changes = 0;
            first.onAudioVolumeChange += () => changes++;
            first.MusicVolume = 0.3f;
            first.SoundFXVolume = 0.6f;
            first.SoundFXVolume = 0.6f;
            Assert.Equal(2, changes);
            first.gameObject.SetActive(false);

            Application.SetDataRoot(Path.Combine(root, "elsewhere"));
            Assert.Equal(1f, new GameObject("other").AddComponent<Preferences>().MusicVolume);
            Application.SetDataRoot(root);
            var second = new GameObject("again").AddComponent<Preferences>();
            Assert.Equal(0.3f, second.MusicVolume);
            Assert.Equal(0.6f, second.SoundFXVolume);
        }
    }
}
