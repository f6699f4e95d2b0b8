using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The host: registers the scenes, loads the one asked for, runs frames and delivers the commands
    /// read from standard input, one a line.
    /// </summary>
    public static class Program
    {
        /// <summary>Game time run after each command, so that what it starts can show.</summary>
        public const float SettleSeconds = 0.5f;

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Player SCENE   (commands on standard input: click, type, slide, drag, pan, pinch, tap, key, wait, send, show, quit; NAME#N is the N-th object named NAME)");
                return 2;
            }
            // The machine's culture stays, so the platform sees the device's region; numbers keep ".".
            var culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            culture.NumberFormat = CultureInfo.InvariantCulture.NumberFormat;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = culture;
            Application.persistentDataPath = Environment.GetEnvironmentVariable("PLAYER_SAVE_DIR") ?? Path.Combine(Path.GetTempPath(), "player-save");
            Scenes.Register();
            SceneManager.LoadScene(args[0]);
            EngineHost.Run(1f);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                if (!Execute(line))
                    Console.WriteLine("(nothing to " + line + ")");
                EngineHost.Run(SettleSeconds);
            }
            return 0;
        }

        /// <summary>Delivers one command; false when it found nothing to act on.</summary>
        public static bool Execute(string line)
        {
            var parts = line.Split(' ');
            string rest = line.Substring(parts[0].Length).Trim();
            switch (parts[0])
            {
                case "click":
                    return UIInput.Click(rest) || GUIRecorder.Press(rest);
                case "type":
                    // The label may hold spaces: the text is what follows the last label that matches.
                    foreach (var control in GUIRecorder.Controls.Where(c => c.StartsWith("Label ")))
                    {
                        string label = control.Substring(7, control.Length - 8);
                        if (rest.StartsWith(label + " ") || rest == label)
                            return GUIRecorder.Type(label, rest.Substring(label.Length).Trim());
                    }
                    return false;
                case "slide":
                    return UIInput.Slide(string.Join(" ", parts.Skip(1).Take(parts.Length - 2)), Number(parts.Last()));
                case "drag":
                    return UIInput.Drag(string.Join(" ", parts.Skip(1).Take(parts.Length - 3)), Number(parts[parts.Length - 2]), Number(parts.Last()));
                case "pan":
                    TouchKit.HostPan(new Vector2(Number(parts[1]), Number(parts[2])), parts.Length > 3 ? (int)Number(parts[3]) : 1);
                    return true;
                case "pinch":
                    TouchKit.HostPinch(Number(parts[1]));
                    return true;
                case "tap":
                    TouchKit.HostTap(new Vector2(Number(parts[1]), Number(parts[2])), parts.Length > 3 ? (int)Number(parts[3]) : 1);
                    return true;
                case "key":
                    if (!Enum.TryParse(rest, out KeyCode key))
                        return false;
                    Input.PressKey(key);
                    return true;
                case "wait":
                    EngineHost.Run(Number(parts[1]));
                    return true;
                case "send":
                    return parts.Length > 2 && EngineHost.HostMessage(parts[1], parts[2], parts.Length > 3 ? string.Join(" ", parts.Skip(3)) : null);
                case "show":
                    Console.Write(Show());
                    return true;
            }
            return false;
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The stand-in's screen: the active objects with their texts, images, buttons and cameras, then
        /// the controls of the last IMGUI pass. Canvas objects off the screen (a popup waiting below
        /// it) are left out with their children.
        /// </summary>
        public static string Show()
        {
            var text = new StringBuilder();
            foreach (var root in EngineHost.RootObjects.Where(o => o.activeInHierarchy))
                Show(root.transform, 0, text);
            foreach (var control in GUIRecorder.Controls)
                text.AppendLine("gui " + control);
            return text.ToString();
        }

        /// <summary>
        /// A canvas covers the screen wherever its object is, so a canvas object's screen point is
        /// its offset from its canvas, from the middle of the screen.
        /// </summary>
        private static bool OffScreen(Transform transform)
        {
            Canvas canvas = transform.GetComponentInParent<Canvas>();
            if (canvas == null)
                return false;
            Vector3 offset = transform.position - canvas.transform.position;
            return !new Rect(0f, 0f, Screen.width, Screen.height).Contains(new Vector2(Screen.width / 2f + offset.x, Screen.height / 2f + offset.y));
        }

        private static void Show(Transform transform, int depth, StringBuilder text)
        {
            var go = transform.gameObject;
            if (OffScreen(transform))
                return;
            text.Append(new string(' ', depth * 2)).Append(go.name);
            foreach (var label in go.GetComponents<Text>())
                text.Append(" text=\"").Append(label.text).Append('"');
            foreach (var label in go.GetComponents<TMP_Text>())
                text.Append(" text=\"").Append(label.text).Append('"');
            foreach (var image in go.GetComponents<Image>())
                text.Append(" image=").Append(image.sprite != null ? image.sprite.name : "none").Append(image.color.a < 1f ? " alpha=" + image.color.a.ToString("0.##") : "");
            foreach (var raw in go.GetComponents<RawImage>())
                text.Append(" rawimage=").Append(raw.texture != null ? raw.texture.name : "none");
            foreach (var button in go.GetComponents<Button>())
                text.Append(button.interactable && button.enabled ? " [button]" : " [button, off]");
            foreach (var slider in go.GetComponents<Slider>())
                text.Append(" [slider ").Append(slider.value).Append('/').Append(slider.maxValue).Append(']');
            foreach (var camera in go.GetComponents<Camera>())
                text.Append(" camera at ").Append(transform.position).Append(" looking ").Append(transform.forward);
            text.AppendLine();
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                    Show(child, depth + 1, text);
            }
        }
    }
}
