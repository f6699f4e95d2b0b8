using System.Collections;
using System.Reflection;
using DG.Tweening;
using LEGO.Base;
using SmartWebBrowser;
using Tayx.Graphy.CustomizationScene;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        public const string LibraryScene = "Library";

        /// <summary>
        /// The example of the library parts that neither app calls: Graphy's three slider helpers
        /// (moved with `slide`, read with `show`) and one button each for the spiral tween,
        /// StringInList, the typed preferences and the web browser, which print what they return.
        /// </summary>
        static void LibraryMain()
        {
            GameObject canvas = Obj("Canvas", null, typeof(Canvas));
            Slider multipleOf3 = LibrarySlider("MultipleOf3", canvas.transform);
            Add<ForceSliderToMultipleOf3>(multipleOf3.gameObject, ("m_slider", multipleOf3));
            Slider powerOf2 = LibrarySlider("PowerOf2", canvas.transform);
            Add<ForceSliderToPowerOf2>(powerOf2.gameObject, ("m_slider", powerOf2));
            Slider withText = LibrarySlider("WithText", canvas.transform);
            Add<UpdateTextWithSliderValue>(Label("SliderValue", canvas.transform, "").gameObject, ("m_slider", withText));

            var example = canvas.AddComponent<LibraryExample>();
            TextButton("Spiral", canvas.transform, "Spiral").onClick.AddListener(example.Spiral);
            TextButton("StringInList", canvas.transform, "StringInList").onClick.AddListener(example.StringLists);
            TextButton("Preferences", canvas.transform, "Preferences").onClick.AddListener(example.ReadPreferences);
            TextButton("WebBrowser", canvas.transform, "WebBrowser").onClick.AddListener(example.OpenBrowser);
        }

        static Slider LibrarySlider(string name, Transform parent)
        {
            Slider slider = Obj(name, parent, typeof(Slider)).GetComponent<Slider>();
            slider.maxValue = 10000;
            return slider;
        }
    }

    /// <summary>
    /// The caller's part for the library parts: each button creates the project's classes and logs
    /// what they return.
    /// </summary>
    public class LibraryExample : MonoBehaviour
    {
        public static string[] Qualities() => new[] { "Low", "Medium", "High" };

        // Fields as an inspector would list them: one list from a method, one from a method that is not there.
        [StringInList(typeof(LibraryExample), nameof(Qualities))] public string quality;
        [StringInList(typeof(LibraryExample), "Presets")] public string preset;

        public void Spiral()
        {
            Transform point = new GameObject("SpiralPoint").transform;
            point.DOSpiral(1f, Vector3.up, SpiralMode.Expand, speed: 2f, frequency: 3f, depth: 0.5f);
            // A zero axis and speed: the code takes its defaults.
            Rigidbody body = new GameObject("SpiralBody").AddComponent<Rigidbody>();
            body.DOSpiral(1f, Vector3.zero, speed: 0f);
            StartCoroutine(LogWhenDone(1f, point, body.transform));
        }

        IEnumerator LogWhenDone(float duration, params Transform[] targets)
        {
            yield return new WaitForSeconds(duration);
            // One frame more, so that the tween's last step has run.
            yield return null;
            foreach (Transform target in targets)
                Debug.Log(target.name + " ends at " + target.position);
        }

        public void StringLists()
        {
            foreach (FieldInfo field in typeof(LibraryExample).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                string[] list = field.GetCustomAttribute<StringInList>().List;
                Debug.Log(field.Name + ": " + (list == null ? "no list" : string.Join(", ", list)));
            }
        }

        public void ReadPreferences()
        {
            var prefs = new Preferences("<?xml version=\"1.0\"?><prefs><camera><fov>25.5</fov><steps>12</steps>" +
                "<offset>1,2.5,-3</offset><views>Front,Top,Side</views></camera></prefs>");
            Debug.Log("fov " + prefs.GetPrefAsFloat("camera/fov") + ", steps " + prefs.GetPrefAsInt("camera/steps") +
                ", offset " + prefs.GetPrefAsVector3("camera/offset") + ", views " + string.Join(" / ", prefs.GetPrefAsStringArr("camera/views")));
            Debug.Log("zoom " + prefs.GetPrefAsInt("camera/zoom"));
        }

        public void OpenBrowser()
        {
            AndroidJavaObject.Calls.Clear();
            WebBrowser.Open("https://example.com/terms");
            foreach (string call in AndroidJavaObject.Calls)
                Debug.Log("java: " + call);
        }
    }
}
