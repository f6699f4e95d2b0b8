// Stand-in for the platform that hosts this app (its root object and services are not part of this
// project): its tracking records the events, its parental gate asks whoever is at the screen, and its
// settings window is the project's own.
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using LEGO.Core.ProductRegistration.Models;
using LEGO.Core.UI;
using LEGO.Tracking;
using UnityEngine;
using UnityEngine.UI;

public class LegoRoot : MonoBehaviour
{
    public static LegoRoot Instance { get; private set; }

    public ITrackingService trackingService { get; private set; }

    public IIntegrationHubUIService integrationHubUIService { get; private set; }

    /// <summary>
    /// The gate's prompt, hidden until asked for, with one button per answer.
    /// </summary>
    [SerializeField] GameObject parentalGate;
    [SerializeField] Button parentAnswerButton;
    [SerializeField] Button childAnswerButton;

    /// <summary>
    /// The project's settings window, initialised with the platform's UI manager and configuration.
    /// </summary>
    [SerializeField] SettingsWindow settingsWindow;
    [SerializeField] UIManager uiManager;
    [SerializeField] UiConfiguration uiConfiguration;

    private Action<Result> _gateCallback;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        trackingService = new RecordingTracking();
        integrationHubUIService = new HubUI(this);
        parentAnswerButton.onClick.AddListener(() => AnswerGate(Result.IsParent));
        childAnswerButton.onClick.AddListener(() => AnswerGate(Result.IsChild));
        parentalGate.SetActive(false);
        settingsWindow.Init(uiManager, uiConfiguration);
        settingsWindow.gameObject.SetActive(false);
    }

    private void AnswerGate(Result result)
    {
        parentalGate.SetActive(false);
        Action<Result> callback = _gateCallback;
        _gateCallback = null;
        callback?.Invoke(result);
    }

    private static Exception NotUsed()
    {
        return new NotSupportedException("Not used by this app.");
    }

    /// <summary>
    /// Keeps every event it is sent, one line each ("navigation NAME k=v,...").
    /// </summary>
    public class RecordingTracking : ITrackingService
    {
        public readonly List<string> Events = new List<string>();

        public void TrackNavigation(string statename, Dictionary<string, string> dict)
        {
            Record("navigation", statename, dict);
        }

        public void TrackCustom(string name, Dictionary<string, string> dict)
        {
            Record("custom", name, dict);
        }

        private void Record(string kind, string name, Dictionary<string, string> dict)
        {
            string line = kind + " " + name + " " + string.Join(",", dict.Select(pair => pair.Key + "=" + pair.Value));
            Events.Add(line);
            Debug.Log("Tracked " + line);
        }

        public void TrackAction(string actionName, Dictionary<string, string> dict) => throw NotUsed();
        public void TrackCustom(Dictionary<string, string> dict) => throw NotUsed();
        public void TrackCustom(string name, Dictionary<string, string> dict, Dictionary<int, int> events) => throw NotUsed();
        public string EnforceNamingConvention(string inputvalue) => throw NotUsed();
    }

    /// <summary>
    /// The hub's panels that this app opens: the parental gate and the settings window's policy panel.
    /// </summary>
    private class HubUI : IIntegrationHubUIService
    {
        private readonly LegoRoot _root;

        public HubUI(LegoRoot root)
        {
            _root = root;
        }

        public void ShowParentalGate(Action<Result> resultCallback)
        {
            _root._gateCallback = resultCallback;
            _root.parentalGate.SetActive(true);
        }

        public void OpenPolicyPanel()
        {
            _root.settingsWindow.OpenPolicyPanel();
        }

        public event Action WindowOpen;
        public event Action WindowClosed;

        public void ShowButton() => throw NotUsed();
        public void HideButton() => throw NotUsed();
        public void DestroyButton() => throw NotUsed();
        public void ShowWindow() => throw NotUsed();
        public void HideWindow() => throw NotUsed();
        public void DestroyWindow() => throw NotUsed();
        public void OpenFriendsWindow(string searchText = null) => throw NotUsed();
        public void ShowProductRegistrationWindow(Action<ProductValidationModel> OnRegisterCompleted, Action OnRegisterFailed) => throw NotUsed();
        public void ShowProductRegistrationWindowChina(string appGUID, Action<ProductInfoModel> OnRegisterCompleted, Action OnRegisterFailed) => throw NotUsed();
        public void SetButtonIdle(bool value) => throw NotUsed();
    }
}
