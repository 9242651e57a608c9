// Stand-in for the Unity engine's immediate-mode GUI: each OnGUI pass records the controls drawn,
// and the host can click a button by its text or set a slider, for the next pass.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;

        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; private set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; private set; } = new GUIStyleState();
        public GUIStyleState hover { get; private set; } = new GUIStyleState();
        public GUIStyleState active { get; private set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset margin { get; set; } = new RectOffset(0, 0, 0, 0);
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            onNormal = other.onNormal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            border = other.border;
            padding = other.padding;
            margin = other.margin;
            font = other.font;
            fontStyle = other.fontStyle;
            fontSize = other.fontSize;
            alignment = other.alignment;
            richText = other.richText;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
        }
    }

    public class GUISkin
    {
        public GUIStyle window { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle box { get; } = new GUIStyle();
        public GUIStyle horizontalSlider { get; } = new GUIStyle();
        public GUIStyle horizontalSliderThumb { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static List<string> s_pass = new List<string>();
        private static List<string> s_buttons = new List<string>();
        private static List<string> s_lastButtons = new List<string>();
        private static string s_click;
        private static int s_sliderIndex = -1;
        private static float s_sliderValue;
        private static int s_slidersDrawn;

        public static GUISkin skin { get; } = new GUISkin();
        public static int depth { get; set; }

        /// <summary>
        /// Host side: the controls of the last pass, one line each ("Button: text").
        /// </summary>
        public static IReadOnlyList<string> LastDrawn { get; private set; } = new List<string>();

        internal static bool HasPendingInput => s_click != null || s_sliderIndex >= 0;

        /// <summary>
        /// Calls the window function once and returns the rect unchanged; unlike Unity, nothing
        /// outside the window is blocked from input.
        /// </summary>
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Record("Window", text);
            func(id);
            return clientRect;
        }

        /// <summary>
        /// Empty here, so the window never moves, where Unity lets the user drag it by this area.
        /// </summary>
        public static void DragWindow(Rect position)
        {
        }

        /// <summary>
        /// Host side: the last pass's button with this visible text, else the first whose text
        /// holds it, answers true once on the next pass. False when no such button was drawn.
        /// </summary>
        public static bool Click(string textPart)
        {
            s_click = s_lastButtons.Find(t => t == textPart) ?? s_lastButtons.Find(t => t.Contains(textPart));
            return s_click != null;
        }

        /// <summary>
        /// Host side: the n-th slider (from 0) answers this value once.
        /// </summary>
        public static void SetSlider(int index, float value)
        {
            s_sliderIndex = index;
            s_sliderValue = value;
        }

        public static string VisibleText(string text)
        {
            return Regex.Replace(text ?? "", "<[^>]+>", "");
        }

        internal static void Record(string kind, string text)
        {
            s_pass.Add(kind + ": " + VisibleText(text));
        }

        internal static bool ClickButton(string text, GUIStyle style)
        {
            s_buttons.Add(VisibleText(text));
            Color c = style != null ? style.normal.textColor : Color.white;
            Record("Button", text + string.Format("  {{#{0:X2}{1:X2}{2:X2}}}", (int)(c.r * 255), (int)(c.g * 255), (int)(c.b * 255)));
            if (s_click != VisibleText(text)) return false;
            s_click = null;
            return true;
        }

        internal static float Slider(float value, float leftValue, float rightValue)
        {
            Record("Slider", value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " (" + leftValue + "-" + rightValue + ")");
            if (s_slidersDrawn++ != s_sliderIndex) return value;
            s_sliderIndex = -1;
            return Mathf.Clamp(s_sliderValue, leftValue, rightValue);
        }

        internal static void BeginPass()
        {
            s_pass = new List<string>();
            s_buttons = new List<string>();
            s_slidersDrawn = 0;
        }

        internal static void EndPass()
        {
            LastDrawn = s_pass;
            s_lastButtons = s_buttons;
            s_click = null;
            s_sliderIndex = -1;
        }

        internal static void Clear()
        {
            BeginPass();
            EndPass();
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Record("Label", text);
        }

        /// <summary>
        /// Unity's GUILayout.Button is true when the mouse is released over it; here it is true
        /// only on the pass after GUI.Click named its visible text.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.ClickButton(text, style);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options)
        {
            return GUI.Slider(value, leftValue, rightValue);
        }

        /// <summary>
        /// The position comes back unchanged and nothing scrolls or is clipped, where Unity returns
        /// the position the user scrolled to.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        /// <summary>
        /// These options carry no size, so widths and heights given to GUILayout calls have no
        /// effect here.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }
}
