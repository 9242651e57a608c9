// Stand-in for the Unity engine: keyboard and mouse keys that the host presses and releases.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Key state comes only from the host's Press and Release calls, never from a device, and
    /// KeyCode lists only a subset of Unity's keys.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Quote = 39,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Semicolon = 59,
        Equals = 61,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106,
        K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116,
        U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        KeypadEnter = 271,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static bool s_reset;

        public static bool GetKey(KeyCode key) => !s_reset && s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => !s_reset && s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_reset && s_up.Contains(key);

        /// <summary>
        /// Every key reads as released for the rest of this frame.
        /// </summary>
        public static void ResetInputAxes()
        {
            s_reset = true;
        }

        /// <summary>
        /// Host side: the key goes down on the next frame and stays held until released.
        /// </summary>
        public static void Press(KeyCode key)
        {
            if (s_held.Add(key)) s_down.Add(key);
        }

        public static void Release(KeyCode key)
        {
            if (s_held.Remove(key)) s_up.Add(key);
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            s_reset = false;
        }

        internal static void Clear()
        {
            s_held.Clear();
            EndFrame();
        }
    }
}
