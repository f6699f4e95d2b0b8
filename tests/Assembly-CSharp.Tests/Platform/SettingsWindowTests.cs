/*
 * Opens the settings window and moves between its settings and policy panels, judging the outcome
 * by which objects are active. Before Init, the window is given one safe-area element through its
 * private field, and the panels are found among its children.
 */
using System.Reflection;
using Core;
using LEGO.Core.UI;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests.Platform
{
    public class SettingsWindowTests : EngineTest
    {
        [Fact]
        public void OpensItsPanelsAndHidesWhenTheSettingsPanelCloses()
        {
            var go = new GameObject("SettingsWindow");
            var window = go.AddComponent<SettingsWindow>();
            var safeArea = new GameObject("SafeArea").AddComponent<SafeAreaElement>();
            // The field is set by reflection, so its name must match the private field exactly or
            // GetField returns null and SetValue throws.
            typeof(SettingsWindow).GetField("safeAreaElements", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, new[] { safeArea });
            var settings = go.GetComponentInChildren<SettingsPanel>();
            var policy = go.GetComponentInChildren<PolicyPanel>();
            // Init comes after the panels exist, so it can work with the children found above.
            window.Init(new GameObject("UI").AddComponent<UIManager>(), ScriptableObject.CreateInstance<UiConfiguration>());
            // As in the scene: the window and its panels start hidden.
            settings.gameObject.SetActive(false);
            policy.gameObject.SetActive(false);
            go.SetActive(false);

            window.Open();
            Assert.True(go.activeSelf && settings.gameObject.activeSelf);
            Assert.False(policy.gameObject.activeSelf);

            settings.Close();
            // Closing the settings panel hides the whole window, not only the panel.
            Assert.False(go.activeSelf);

            window.OpenPolicyPanel();
            // OpenPolicyPanel shows the window again, but with the policy panel in place of the
            // settings panel.
            Assert.True(go.activeSelf && policy.gameObject.activeSelf);
            Assert.False(settings.gameObject.activeSelf);
        }
    }
}
