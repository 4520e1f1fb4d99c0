// The loop: loads the scene, then plays the player's commands from standard input, one a line, at 60
// frames a second of game time, until the input ends or the game quits; then prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        private const float Frame = 1f / 60f;

        public static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Start();
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                Run(line);
            }

            Console.Write(EngineHost.DescribeScreen());
        }

        /// <summary>
        /// Loads the scene. The pointer starts in the middle of the screen (at a corner it would scroll the camera),
        /// and the first frame runs before the player sees anything.
        /// </summary>
        public static void Start()
        {
            EngineHost.SetMousePosition(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
            Scene.Load();
            Frames(1);
        }

        /// <summary>Plays one command line of the player's (the tests play the same commands).</summary>
        public static void Run(string line)
        {
            try
            {
                Run(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (FormatException)
            {
                Console.WriteLine($"not a number in: {line}");
            }
        }

        private static void Run(string[] c)
        {
            if (c.Length == 0 || c[0].StartsWith("#"))
                return;
            switch (c[0])
            {
                case "wait" when c.Length == 2:
                    Frames(Seconds(c[1]));
                    break;
                case "mouse" when c.Length == 3:
                    EngineHost.SetMousePosition(new Vector2(Number(c[1]), Number(c[2])));
                    break;
                case "click" when c.Length == 2 && (c[1] == "left" || c[1] == "right" || c[1] == "middle"):
                case "key" when c.Length == 2:
                    Hold(c[1], 1);
                    break;
                case "hold" when c.Length == 3 || c.Length == 6 && c[3] == "drag":
                    Hold(c[1], Seconds(c[2]), c.Length == 6 ? new Vector2(Number(c[4]), Number(c[5])) : Vector2.zero);
                    break;
                case "scroll" when c.Length == 2:
                    EngineHost.AddScroll(Number(c[1]));
                    Frames(1);
                    break;
                case "press" when c.Length == 2 || c.Length == 3:
                    Press(c[1], c.Length == 3 ? (int)Number(c[2]) : 1);
                    break;
                case "choose" when c.Length == 3:
                    Choose(c[1], (int)Number(c[2]));
                    break;
                case "screen" when c.Length == 1:
                    Console.Write(EngineHost.DescribeScreen());
                    break;
                default:
                    Console.WriteLine($"unknown command: {string.Join(" ", c)}");
                    break;
            }
        }

        private static float Number(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static int Seconds(string s) => Mathf.Max(1, Mathf.RoundToInt(Number(s) / Frame));

        private static void Frames(int count)
        {
            for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
                EngineHost.RunFrame(Frame);
        }

        /// <summary>
        /// Holds a key or mouse button down for that many frames, moving the mouse by the drag every frame, then lets it
        /// go for a frame (a click is a press and a release).
        /// </summary>
        private static void Hold(string name, int frames, Vector2 drag = default)
        {
            EngineHost.SetButton(name, true);
            for (int i = 0; i < frames && !EngineHost.QuitRequested; i++)
            {
                if (drag != Vector2.zero)
                    EngineHost.SetMouseDelta(drag);
                EngineHost.RunFrame(Frame);
            }

            EngineHost.SetButton(name, false);
            Frames(1);
        }

        /// <summary>
        /// Clicks the n-th (counted from 1, in the screen's hierarchy order) active button of that name: the pointer
        /// goes to the button's centre and the left button is pressed for a frame, so whatever lies on top there gets it.
        /// </summary>
        private static void Press(string name, int n)
        {
            List<Button> buttons = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
                .Where(b => b.name == name && b.isActiveAndEnabled).OrderBy(b => HierarchyKey(b.transform), KeyOrder.Instance).ToList();
            if (n < 1 || n > buttons.Count)
            {
                Console.WriteLine($"no active button {name} #{n} (there are {buttons.Count})");
                return;
            }

            var corners = new Vector3[4];
            ((RectTransform)buttons[n - 1].transform).GetWorldCorners(corners);
            EngineHost.SetMousePosition((corners[0] + corners[2]) * 0.5f);
            Hold("left", 1);
        }

        /// <summary>Roots by creation, then sibling indices: the order the screen lists things in.</summary>
        private static List<int> HierarchyKey(Transform t)
        {
            var key = new List<int>();
            for (; t.parent != null; t = t.parent)
                key.Insert(0, t.GetSiblingIndex());
            key.Insert(0, t.gameObject.GetInstanceID());
            return key;
        }

        private sealed class KeyOrder : IComparer<List<int>>
        {
            public static readonly KeyOrder Instance = new KeyOrder();

            public int Compare(List<int> a, List<int> b)
            {
                for (int i = 0; i < a.Count && i < b.Count; i++)
                    if (a[i] != b[i])
                        return a[i].CompareTo(b[i]);
                return a.Count.CompareTo(b.Count);
            }
        }

        /// <summary>
        /// Picks an entry of the dropdown of that name that can be clicked (counted from 0, as the dropdown counts),
        /// then a frame.
        /// </summary>
        private static void Choose(string name, int index)
        {
            TMP_Dropdown dropdown = UnityEngine.Object.FindObjectsByType<TMP_Dropdown>(FindObjectsSortMode.None)
                .FirstOrDefault(d => d.name == name && EngineHost.CanClick(d));
            if (dropdown == null)
            {
                Console.WriteLine($"no clickable dropdown {name}");
                return;
            }

            dropdown.value = index;
            Frames(1);
        }
    }
}
