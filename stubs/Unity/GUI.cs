// Stand-in for the engine's API: immediate-mode labels recorded as what is on screen this frame (no real engine here).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly List<string> Labels = new List<string>();

        public static void Label(Rect position, string text) => Labels.Add(text);
    }
}
