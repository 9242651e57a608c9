/*
 * Shows a draggable in-game settings window, drawn with IMGUI, that reads and writes the mod's
 * ModConfig entries: an on/off switch, notifications, Toggle or Hold mode, the hotkey, stream
 * force and volume, plus a reset to defaults. A single instance lives on a persistent GameObject
 * created by EnsureExists, and Toggle, Open and Close drive the shared m_isOpen flag. While open,
 * Update suppresses game input, keeps the cursor free and captures a new hotkey during rebinding.
 * OnGUI then builds the styles on first use and draws the modal window. Styles belong to the
 * instance, but their procedurally generated textures are cached in static fields and built at
 * most once each.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using GoldRain.Configuration;

namespace GoldRain.UI
{
    public class GoldRainSettingsGUI : MonoBehaviour
    {
        /// <summary>
        /// Set both by EnsureExists and by Awake, so a component added to any GameObject becomes
        /// the instance that IsOpen reports on.
        /// </summary>
        public static GoldRainSettingsGUI Instance { get; private set; }
        /// <summary>
        /// False when no instance exists, so callers can query it before EnsureExists without a
        /// null check.
        /// </summary>
        public static bool IsOpen => Instance != null && Instance.m_isOpen;

        private bool m_isOpen;
        /// <summary>
        /// True while the hotkey row waits for a key; Update does the scanning and OnGUI shows the
        /// listening button.
        /// </summary>
        private bool m_isRebinding;
        /// <summary>
        /// Set together with m_isRebinding when the change button is clicked; the next Update
        /// clears it and skips scanning for that one frame.
        /// </summary>
        private bool m_justStartedRebinding;
        /// <summary>
        /// Window position and size; ModalWindow returns it after each drag, and Open re-centres
        /// it.
        /// </summary>
        private Rect m_windowRect;
        private Vector2 m_scrollPosition;

        private GUIStyle m_windowStyle;
        private GUIStyle m_headerBannerStyle;
        private GUIStyle m_subHeaderStyle;
        private GUIStyle m_buttonStyle;
        private GUIStyle m_activeButtonStyle;
        private GUIStyle m_rebindButtonStyle;
        private GUIStyle m_boxStyle;
        private GUIStyle m_labelStyle;
        private GUIStyle m_boldLabelStyle;
        private GUIStyle m_sliderTrackStyle;
        private GUIStyle m_sliderThumbStyle;

        /// <summary>
        /// First loaded font whose name matches one of InitStyles' substrings; while it stays null
        /// the styles use the skin's default font.
        /// </summary>
        private Font m_valheimFont;

        /// <summary>
        /// Static textures are shared by every instance and built lazily by the Get*Texture
        /// methods; none of them is ever destroyed.
        /// </summary>
        private static Texture2D s_windowTex;
        private static Texture2D s_btnNormalTex;
        private static Texture2D s_btnHoverTex;
        private static Texture2D s_btnActiveTex;
        private static Texture2D s_bannerTex;
        private static Texture2D s_boxTex;
        private static Texture2D s_sliderTrackTex;
        private static Texture2D s_sliderThumbTex;

        /// <summary>
        /// Returns at once if an instance already exists; otherwise it creates one on a GameObject
        /// marked DontDestroyOnLoad, so the window survives scene loads.
        /// </summary>
        public static void EnsureExists()
        {
            if (Instance != null) return;
            GameObject go = new GameObject("GoldRain_SettingsGUI");
            UnityEngine.Object.DontDestroyOnLoad(go);
            Instance = go.AddComponent<GoldRainSettingsGUI>();
        }

        /// <summary>
        /// Window is 500 wide and at most 560 tall, with 40 pixels kept free vertically, then
        /// centred; on a 1920x1080 screen that gives x 710, y 260, h 560, and on a 1920x500 screen
        /// h 460, y 20.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            float w = 500f;
            float h = Mathf.Min(560f, Screen.height - 40f);
            m_windowRect = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);
        }

        /// <summary>
        /// Unity calls Update before OnGUI in a frame, so a key captured here is already saved when
        /// the window redraws.
        /// </summary>
        private void Update()
        {
            if (!m_isOpen) return;

            // Escape is read before ResetInputAxes, because that call makes button and key queries
            // return nothing for the rest of the frame.
            bool escapePressed = Input.GetKeyDown(KeyCode.Escape);
            // Input is cleared each frame so the game does not react to keys while the window is
            // open; rebinding skips the reset so the key scan below still sees presses.
            if (!m_isRebinding)
            {
                Input.ResetInputAxes();
            }

            // Repeated every frame because other game code may lock or hide the cursor again while
            // the window is open.
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();

            // Escape during rebinding only cancels the capture and leaves the window open;
            // otherwise it closes the window, and the rest of Update is skipped either way.
            if (escapePressed)
            {
                if (m_isRebinding)
                {
                    m_isRebinding = false;
                }
                else
                {
                    Close();
                }
                return;
            }

            if (m_isRebinding)
            {
                // Skipping one frame keeps input from the frame in which rebinding began from
                // being taken as the new key.
                if (m_justStartedRebinding)
                {
                    m_justStartedRebinding = false;
                    return;
                }

                // Keys are scanned in enum order and the first one pressed this frame wins.
                // KeyCode.None is never bound, nor the left mouse button, whose clicks on this
                // window (the rebind button again, to cancel) OnGUI handles after this Update. The
                // new key is saved straight away instead of waiting for Close.
                KeyCode[] allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
                foreach (KeyCode kc in allKeys)
                {
                    if (Input.GetKeyDown(kc) && kc != KeyCode.None && kc != KeyCode.Mouse0)
                    {
                        // Escape found by the scan still ends rebinding but leaves the current
                        // binding unchanged.
                        if (kc != KeyCode.Escape)
                        {
                            ModConfig.PeeHotkey.Value = kc;
                            ModConfig.Save();
                            // Confirmation goes to the local player's top-left message area only
                            // when a player exists and notifications are enabled.
                            if (Player.m_localPlayer != null && ModConfig.ShowNotifications.Value)
                            {
                                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft,
                                    "[Gold Rain] Клавиша назначена: <color=#FFE600><b>" + FormatKeyCodeName(kc) + "</b></color>", 0, null);
                            }
                        }
                        m_isRebinding = false;
                        break;
                    }
                }
            }
        }

        public void Toggle()
        {
            if (m_isOpen)
            {
                Close();
                return;
            }
            Open();
        }

        /// <summary>
        /// Clears any leftover rebinding state and re-centres the window, so a position dragged
        /// during the previous session is not kept.
        /// </summary>
        public void Open()
        {
            m_isOpen = true;
            m_isRebinding = false;
            m_justStartedRebinding = false;

            float w = 500f;
            float h = Mathf.Min(560f, Screen.height - 40f);
            m_windowRect = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);

            // Disables the game's menu dialog so clicks on this window do not also reach it.
            SetMenuInteractable(false);

            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }

        /// <summary>
        /// Saves every setting, including slider values that DrawWindowContent changes without
        /// saving.
        /// </summary>
        public void Close()
        {
            m_isOpen = false;
            m_isRebinding = false;
            ModConfig.Save();
            SetMenuInteractable(true);

            // Cursor is locked and hidden again only when a player exists and no menu, inventory
            // or minimap is showing, so closing over one of those leaves its cursor usable.
            if (Player.m_localPlayer != null && !Menu.IsVisible() && !InventoryGui.IsVisible() && !Minimap.IsOpen())
            {
                ZCursor.LockState = CursorLockMode.Locked;
                ZCursor.Hide();
            }
        }

        /// <summary>
        /// Adds a CanvasGroup to the menu dialog if it has none, then toggles raycast blocking and
        /// interactivity through it. Any exception is swallowed, so a missing or half-built menu
        /// never stops the window from opening or closing.
        /// </summary>
        private static void SetMenuInteractable(bool state)
        {
            try
            {
                if (Menu.instance != null && Menu.instance.m_menuDialog != null)
                {
                    CanvasGroup cg = Menu.instance.m_menuDialog.GetComponent<CanvasGroup>();
                    if (cg == null)
                    {
                        cg = Menu.instance.m_menuDialog.gameObject.AddComponent<CanvasGroup>();
                    }
                    cg.blocksRaycasts = state;
                    cg.interactable = state;
                }
            }
            catch { }
        }

        /// <summary>
        /// Restores the menu dialog in case the component is destroyed while the window is still
        /// open.
        /// </summary>
        private void OnDestroy()
        {
            SetMenuInteractable(true);
        }

        private void OnGUI()
        {
            // Returns before InitStyles, so no styles or textures are built until the window is
            // first opened.
            if (!m_isOpen) return;

            InitStyles();
            // A very low depth keeps this window in front of other IMGUI drawing.
            GUI.depth = -1000;

            // The window id is a fixed constant that other IMGUI windows must not reuse; the
            // returned rect keeps any drag made through DragWindow.
            m_windowRect = GUI.ModalWindow(748192, m_windowRect, DrawWindowContent, "Золотой Дождь — Настройки", m_windowStyle);
        }

        /// <summary>
        /// Runs inside the modal window. Buttons write to ModConfig and, apart from the sliders,
        /// save straight away; each value is read again on every GUI event, so the display always
        /// follows the config, even when it is changed elsewhere.
        /// </summary>
        private void DrawWindowContent(int windowId)
        {
            GUILayout.Space(6f);

            // TOP BANNER
            GUILayout.Label("  Процедурная механика мочеиспускания викинга", m_headerBannerStyle);

            // Only the five sections scroll; the reset and close buttons sit below the scroll view
            // and stay visible when the window is shortened on small screens.
            m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));

            // SECTION 1: Global Settings
            GUILayout.BeginVertical(m_boxStyle);
            GUILayout.Label("<b>1. Общие настройки</b>", m_subHeaderStyle);

            GUILayout.BeginHorizontal();
            GUILayout.Label("Работа мода:", m_labelStyle, GUILayout.Width(180f));
            bool modEnabled = ModConfig.ModEnabled.Value;
            string modStateStr = modEnabled ? "<color=#A0FFA0><b>ВКЛЮЧЕН</b></color>" : "<color=#FFA0A0><b>ОТКЛЮЧЕН</b></color>";
            // The label shows the current state in colour, and a click writes the opposite value.
            if (GUILayout.Button("Мод: " + modStateStr, m_buttonStyle, GUILayout.Height(30f)))
            {
                ModConfig.ModEnabled.Value = !modEnabled;
                ModConfig.Save();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(4f);

            GUILayout.BeginHorizontal();
            GUILayout.Label("Уведомления на экране:", m_labelStyle, GUILayout.Width(180f));
            bool notifs = ModConfig.ShowNotifications.Value;
            if (GUILayout.Button(notifs ? "<color=#FFE600>ВКЛ</color>" : "<color=#AAAAAA>ВЫКЛ</color>", m_buttonStyle, GUILayout.Height(28f)))
            {
                ModConfig.ShowNotifications.Value = !notifs;
                ModConfig.Save();
            }
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();
            GUILayout.Space(8f);

            // SECTION 2: Stream Hotkey Mode
            GUILayout.BeginVertical(m_boxStyle);
            GUILayout.Label("<b>2. Режим управления струей</b>", m_subHeaderStyle);

            GUILayout.BeginHorizontal();
            // Any mode other than Toggle counts as Hold, both when the highlighted button is
            // chosen and when the description is picked below.
            bool isToggle = ModConfig.PeeMode.Value == PeeMode.Toggle;
            GUIStyle toggleBtnSt = isToggle ? m_activeButtonStyle : m_buttonStyle;
            if (GUILayout.Button("Переключатель (Toggle)", toggleBtnSt, GUILayout.Height(32f)))
            {
                ModConfig.PeeMode.Value = PeeMode.Toggle;
                ModConfig.Save();
            }
            GUIStyle holdBtnSt = !isToggle ? m_activeButtonStyle : m_buttonStyle;
            if (GUILayout.Button("Удержание (Hold)", holdBtnSt, GUILayout.Height(32f)))
            {
                ModConfig.PeeMode.Value = PeeMode.Hold;
                ModConfig.Save();
            }
            GUILayout.EndHorizontal();

            GUILayout.Label(isToggle ?
                "<color=#CCCCCC><i>Нажал клавишу — струя полилась, нажал еще раз — остановилась.</i></color>" :
                "<color=#CCCCCC><i>Струя льется только пока вы удерживаете клавишу нажатой.</i></color>", m_labelStyle);

            GUILayout.EndVertical();
            GUILayout.Space(8f);

            // SECTION 3: Custom Hotkey Rebinding
            GUILayout.BeginVertical(m_boxStyle);
            GUILayout.Label("<b>3. Горячая клавиша</b>", m_subHeaderStyle);

            GUILayout.BeginHorizontal();
            GUILayout.Label("Клавиша мочеиспускания:", m_labelStyle, GUILayout.Width(180f));

            // While listening, clicking the highlighted button a second time cancels rebinding,
            // the same as Escape does in Update.
            if (m_isRebinding)
            {
                if (GUILayout.Button("<color=#FFE600><b>Слушаю клавишу... (ESC отмена)</b></color>", m_rebindButtonStyle, GUILayout.Height(34f)))
                {
                    m_isRebinding = false;
                }
            }
            else
            {
                KeyCode currentKey = ModConfig.PeeHotkey.Value;
                string keyDisplayName = FormatKeyCodeName(currentKey);

                if (GUILayout.Button("<b>" + keyDisplayName + "</b>  <color=#FFE600>[Изменить]</color>", m_buttonStyle, GUILayout.Height(34f)))
                {
                    // Only sets flags; Update picks up the key on a later frame.
                    m_isRebinding = true;
                    m_justStartedRebinding = true;
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.Space(8f);

            // SECTION 4: Physics & Sound Sliders
            GUILayout.BeginVertical(m_boxStyle);
            GUILayout.Label("<b>4. Физика дуги и 3D звук</b>", m_subHeaderStyle);

            // Slider 1: Force
            float force = ModConfig.StreamForce.Value;
            GUILayout.BeginHorizontal();
            GUILayout.Label($"Сила струи (скорость дуги): <b><color=#FFE600>{force:F1}x</color></b>", m_labelStyle);
            GUILayout.EndHorizontal();

            // Slider value comes from the config on every event, so a move is kept only if it
            // passes the threshold in one step; smaller moves fall back to the stored value.
            float newForce = GUILayout.HorizontalSlider(force, 1.0f, 5.0f, m_sliderTrackStyle, m_sliderThumbStyle);
            // Changes above 0.05 are stored rounded to one decimal: dragging to 3.27 stores 3.3,
            // shown as 3.3x. Nothing is saved here; Close or another button saves it.
            if (Mathf.Abs(newForce - force) > 0.05f)
            {
                ModConfig.StreamForce.Value = (float)Math.Round(newForce, 1);
            }

            GUILayout.Space(6f);

            // Slider 2: Volume
            float vol = ModConfig.AudioVolume.Value;
            // Volume is stored from 0 to 1 and shown as a whole percentage: 0.35 displays as 35%.
            int volPct = Mathf.RoundToInt(vol * 100f);
            GUILayout.BeginHorizontal();
            GUILayout.Label($"Громкость звука струи: <b><color=#FFE600>{volPct}%</color></b>", m_labelStyle);
            GUILayout.EndHorizontal();

            float newVol = GUILayout.HorizontalSlider(vol, 0.0f, 1.0f, m_sliderTrackStyle, m_sliderThumbStyle);
            // Changes above 0.01 are stored rounded to two decimals: 0.347 becomes 0.35. Like
            // force, the value is not saved until Close or another button saves it.
            if (Mathf.Abs(newVol - vol) > 0.01f)
            {
                ModConfig.AudioVolume.Value = (float)Math.Round(newVol, 2);
            }

            GUILayout.EndVertical();
            GUILayout.Space(8f);

            // SECTION 5: Credits / Collab Footer
            GUILayout.BeginVertical(m_boxStyle);
            GUILayout.Label("<b>5. Благодарности и ссылки</b>", m_subHeaderStyle);
            GUILayout.Label("Мод сделан благодаря стримеру <b><color=#A970FF>ExampleStreamer</color></b>", m_labelStyle);
            GUILayout.Space(4f);

            GUILayout.BeginHorizontal();
            // Each link button opens its fixed URL through Application.OpenURL and changes no
            // setting.
            if (GUILayout.Button("<b>Twitch: examplestreamer</b>", m_buttonStyle, GUILayout.Height(30f)))
            {
                Application.OpenURL("https://www.twitch.tv/examplestreamer");
            }
            if (GUILayout.Button("<b>Хаб: streamer-hub</b>", m_buttonStyle, GUILayout.Height(30f)))
            {
                Application.OpenURL("https://streamer-hub.example/");
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.EndScrollView();

            GUILayout.Space(8f);

            GUILayout.BeginHorizontal();
            // Writes fixed default values into every setting shown in the window, the hotkey
            // included, and saves them together.
            if (GUILayout.Button("Сброс по умолчанию", m_buttonStyle, GUILayout.Width(160f), GUILayout.Height(34f)))
            {
                ModConfig.ModEnabled.Value = true;
                ModConfig.PeeHotkey.Value = KeyCode.P;
                ModConfig.PeeMode.Value = PeeMode.Toggle;
                ModConfig.StreamForce.Value = 3.0f;
                ModConfig.AudioVolume.Value = 0.35f;
                ModConfig.ShowNotifications.Value = true;
                ModConfig.Save();
            }
            GUILayout.FlexibleSpace();

            if (GUILayout.Button("<b>Закрыть</b>", m_activeButtonStyle, GUILayout.Width(130f), GUILayout.Height(34f)))
            {
                Close();
            }
            GUILayout.EndHorizontal();

            // Only the top 32 pixels act as the drag handle, so the sliders and buttons below
            // still receive their own clicks.
            GUI.DragWindow(new Rect(0, 0, m_windowRect.width, 32));
        }

        /// <summary>
        /// Maps common keys to localized display names, used both for the hotkey button and for the
        /// rebind message; any key not listed falls back to its enum name.
        /// </summary>
        private static string FormatKeyCodeName(KeyCode kc)
        {
            switch (kc)
            {
                case KeyCode.Mouse0: return "Левая кнопка мыши (ЛКМ)";
                case KeyCode.Mouse1: return "Правая кнопка мыши (ПКМ)";
                case KeyCode.Mouse2: return "Колёсико мыши (СКМ)";
                case KeyCode.Mouse3: return "Боковая кнопка 3";
                case KeyCode.Mouse4: return "Боковая кнопка 4";
                case KeyCode.Mouse5: return "Боковая кнопка 5";
                case KeyCode.Mouse6: return "Боковая кнопка 6";

                case KeyCode.Alpha0: return "0";
                case KeyCode.Alpha1: return "1";
                case KeyCode.Alpha2: return "2";
                case KeyCode.Alpha3: return "3";
                case KeyCode.Alpha4: return "4";
                case KeyCode.Alpha5: return "5";
                case KeyCode.Alpha6: return "6";
                case KeyCode.Alpha7: return "7";
                case KeyCode.Alpha8: return "8";
                case KeyCode.Alpha9: return "9";

                case KeyCode.Return: return "Enter";
                case KeyCode.KeypadEnter: return "Num Enter";
                case KeyCode.LeftShift: return "Левый Shift";
                case KeyCode.RightShift: return "Правый Shift";
                case KeyCode.LeftControl: return "Левый Ctrl";
                case KeyCode.RightControl: return "Правый Ctrl";
                case KeyCode.LeftAlt: return "Левый Alt";
                case KeyCode.RightAlt: return "Правый Alt";
                case KeyCode.Space: return "Пробел (Space)";
                case KeyCode.Tab: return "Tab";
                case KeyCode.Quote: return "' (русская э)";
                case KeyCode.BackQuote: return "~ (русская ё)";
                case KeyCode.Semicolon: return "; (русская ж)";
                case KeyCode.Comma: return ", (русская б)";
                case KeyCode.Period: return ". (русская ю)";
                case KeyCode.Slash: return "/";
                case KeyCode.Backslash: return "\\";
                case KeyCode.LeftBracket: return "[ (русская х)";
                case KeyCode.RightBracket: return "] (русская ъ)";
                case KeyCode.Minus: return "-";
                case KeyCode.Equals: return "=";

                default: return kc.ToString();
            }
        }

        /// <summary>
        /// Each style is created once per instance, on the first OnGUI after opening, because
        /// GUI.skin may only be used inside OnGUI. Styles copied from another style come after it:
        /// the active and rebind buttons copy m_buttonStyle, and the bold label copies
        /// m_labelStyle.
        /// </summary>
        private void InitStyles()
        {
            // Searches every loaded font and takes the first whose name contains one of three
            // substrings. Styles built before a match is found keep a null font, and until a match
            // appears the search runs again on every call.
            if (m_valheimFont == null)
            {
                var fonts = Resources.FindObjectsOfTypeAll<Font>();
                foreach (var f in fonts)
                {
                    if (f != null && (f.name.Contains("Averia") || f.name.Contains("Norse") || f.name.Contains("Valheim")))
                    {
                        m_valheimFont = f;
                        break;
                    }
                }
            }

            if (m_windowStyle == null)
            {
                // Border 14 marks the fixed corners of the 64x64 frame texture, so its 5-pixel
                // frame stays sharp when the window is stretched; the top padding of 24 leaves
                // room for the title.
                m_windowStyle = new GUIStyle(GUI.skin.window)
                {
                    normal = {
                        background = GetVikingWindowTexture(),
                        textColor = new Color(0.95f, 0.8f, 0.45f, 1f)
                    },
                    onNormal = {
                        background = GetVikingWindowTexture(),
                        textColor = new Color(0.95f, 0.8f, 0.45f, 1f)
                    },
                    border = new RectOffset(14, 14, 14, 14),
                    padding = new RectOffset(16, 16, 24, 16),
                    font = m_valheimFont,
                    fontStyle = FontStyle.Bold,
                    fontSize = 15,
                    alignment = TextAnchor.UpperCenter
                };
            }

            if (m_headerBannerStyle == null)
            {
                m_headerBannerStyle = new GUIStyle(GUI.skin.label)
                {
                    normal = {
                        background = GetVikingBannerTexture(),
                        textColor = new Color(1f, 0.88f, 0.52f, 1f)
                    },
                    border = new RectOffset(6, 6, 6, 6),
                    padding = new RectOffset(10, 10, 5, 5),
                    font = m_valheimFont,
                    fontStyle = FontStyle.Bold,
                    fontSize = 12,
                    alignment = TextAnchor.MiddleLeft
                };
            }

            if (m_subHeaderStyle == null)
            {
                m_subHeaderStyle = new GUIStyle(GUI.skin.label)
                {
                    font = m_valheimFont,
                    fontSize = 13,
                    fontStyle = FontStyle.Bold,
                    normal = { textColor = new Color(0.95f, 0.82f, 0.45f, 1f) },
                    richText = true
                };
            }

            if (m_buttonStyle == null)
            {
                // Each state gets its own cached texture, so hovering or pressing swaps the frame
                // colour without creating new textures.
                m_buttonStyle = new GUIStyle(GUI.skin.button)
                {
                    normal = {
                        background = GetVikingButtonTexture(false, false),
                        textColor = new Color(0.92f, 0.88f, 0.82f, 1f)
                    },
                    hover = {
                        background = GetVikingButtonTexture(true, false),
                        textColor = new Color(1f, 0.95f, 0.6f, 1f)
                    },
                    active = {
                        background = GetVikingButtonTexture(false, true),
                        textColor = Color.white
                    },
                    border = new RectOffset(8, 8, 8, 8),
                    font = m_valheimFont,
                    fontStyle = FontStyle.Bold,
                    fontSize = 12,
                    richText = true,
                    alignment = TextAnchor.MiddleCenter
                };
            }

            if (m_activeButtonStyle == null)
            {
                // Copies every setting from the normal button and changes only the resting texture
                // and colour, so the selected mode and the close button look permanently hovered.
                m_activeButtonStyle = new GUIStyle(m_buttonStyle)
                {
                    normal = {
                        background = GetVikingButtonTexture(true, false),
                        textColor = new Color(1f, 0.92f, 0.45f, 1f)
                    },
                    fontStyle = FontStyle.Bold
                };
            }

            if (m_rebindButtonStyle == null)
            {
                // Same construction as the active style, with a stronger text colour for the
                // listening state.
                m_rebindButtonStyle = new GUIStyle(m_buttonStyle)
                {
                    normal = {
                        background = GetVikingButtonTexture(true, false),
                        textColor = new Color(1f, 0.9f, 0.2f, 1f)
                    },
                    fontStyle = FontStyle.Bold
                };
            }

            if (m_boxStyle == null)
            {
                m_boxStyle = new GUIStyle(GUI.skin.box)
                {
                    normal = {
                        background = GetVikingBoxTexture()
                    },
                    border = new RectOffset(6, 6, 6, 6),
                    padding = new RectOffset(10, 10, 8, 8)
                };
            }

            if (m_labelStyle == null)
            {
                m_labelStyle = new GUIStyle(GUI.skin.label)
                {
                    richText = true,
                    font = m_valheimFont,
                    fontSize = 12,
                    normal = { textColor = new Color(0.9f, 0.86f, 0.8f, 1f) },
                    alignment = TextAnchor.MiddleLeft
                };
            }

            if (m_boldLabelStyle == null)
            {
                m_boldLabelStyle = new GUIStyle(m_labelStyle)
                {
                    fontStyle = FontStyle.Bold,
                    normal = { textColor = new Color(1f, 0.9f, 0.5f, 1f) }
                };
            }

            if (m_sliderTrackStyle == null)
            {
                // fixedHeight 12 matches the 12-pixel-high track texture, and border 4 keeps its
                // ends from stretching.
                m_sliderTrackStyle = new GUIStyle(GUI.skin.horizontalSlider)
                {
                    normal = {
                        background = GetSliderTrackTexture()
                    },
                    fixedHeight = 12f,
                    border = new RectOffset(4, 4, 4, 4),
                    margin = new RectOffset(4, 4, 6, 6)
                };
            }

            if (m_sliderThumbStyle == null)
            {
                // Fixed 16x20 size matches the thumb texture pixel for pixel, so it is drawn
                // unscaled.
                m_sliderThumbStyle = new GUIStyle(GUI.skin.horizontalSliderThumb)
                {
                    normal = {
                        background = GetSliderThumbTexture()
                    },
                    fixedWidth = 16f,
                    fixedHeight = 20f,
                    border = new RectOffset(4, 4, 4, 4)
                };
            }
        }

        /// <summary>
        /// Builds a 64x64 frame by classifying each pixel by edgeDist, its distance to the nearest
        /// edge: 0–1 outer outline, 2–3 a bright band, 4 a dark inner line, and 5 or more the body.
        /// </summary>
        private static Texture2D GetVikingWindowTexture()
        {
            if (s_windowTex != null) return s_windowTex;
            Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            Color32[] pixels = new Color32[64 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    int dL = x;
                    int dR = 63 - x;
                    int dT = y;
                    int dB = 63 - y;
                    int edgeDist = Mathf.Min(Mathf.Min(dL, dR), Mathf.Min(dT, dB));

                    if (edgeDist <= 1)
                    {
                        pixels[y * 64 + x] = new Color32(38, 30, 22, 255);
                    }
                    else if (edgeDist == 2 || edgeDist == 3)
                    {
                        pixels[y * 64 + x] = new Color32(205, 164, 88, 255);
                    }
                    else if (edgeDist == 4)
                    {
                        pixels[y * 64 + x] = new Color32(18, 14, 10, 255);
                    }
                    else
                    {
                        // Body pixels are lighter by 2 on every fourth column, plus a gradient
                        // from 0 to 11 along y; at x 8, y 32 the red channel is 22 + 2 + 6 = 30.
                        // Alpha 248 makes the body a little translucent.
                        byte columnStripe = (byte)((x % 4 == 0) ? 2 : 0);
                        byte gradient = (byte)Mathf.Clamp((y / 64f) * 12f, 0, 15);
                        byte r = (byte)(22 + columnStripe + gradient);
                        byte g = (byte)(18 + columnStripe + gradient);
                        byte b = (byte)(14 + columnStripe + gradient);
                        pixels[y * 64 + x] = new Color32(r, g, b, 248);
                    }
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            s_windowTex = tex;
            return tex;
        }

        /// <summary>
        /// Caches one texture per state, and active takes priority: (true, true) returns or builds
        /// the active texture. A new texture is stored in the slot for the state it was built for.
        /// </summary>
        private static Texture2D GetVikingButtonTexture(bool hover, bool active)
        {
            if (active && s_btnActiveTex != null) return s_btnActiveTex;
            if (hover && s_btnHoverTex != null) return s_btnHoverTex;
            if (!hover && !active && s_btnNormalTex != null) return s_btnNormalTex;

            Texture2D tex = new Texture2D(64, 32, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            Color32[] pixels = new Color32[64 * 32];

            // Only the 2-pixel outline and the body change with state; the dark line at distance 2
            // is the same for all three.
            Color32 borderC = active ? new Color32(229, 184, 92, 255) : (hover ? new Color32(255, 215, 68, 255) : new Color32(138, 105, 54, 255));
            Color32 baseC = active ? new Color32(26, 20, 15, 255) : (hover ? new Color32(52, 42, 32, 255) : new Color32(36, 28, 22, 255));

            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    int dL = x;
                    int dR = 63 - x;
                    int dT = y;
                    int dB = 31 - y;
                    int edgeDist = Mathf.Min(Mathf.Min(dL, dR), Mathf.Min(dT, dB));

                    if (edgeDist <= 1)
                    {
                        pixels[y * 64 + x] = borderC;
                    }
                    else if (edgeDist == 2)
                    {
                        pixels[y * 64 + x] = new Color32(18, 14, 10, 255);
                    }
                    else
                    {
                        pixels[y * 64 + x] = baseC;
                    }
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            if (active) s_btnActiveTex = tex;
            else if (hover) s_btnHoverTex = tex;
            else s_btnNormalTex = tex;
            return tex;
        }

        /// <summary>
        /// Builds a 64x28 plate with a 2-pixel outline and a slightly translucent body, cached
        /// after the first call.
        /// </summary>
        private static Texture2D GetVikingBannerTexture()
        {
            if (s_bannerTex != null) return s_bannerTex;
            Texture2D tex = new Texture2D(64, 28, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[64 * 28];
            for (int y = 0; y < 28; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    int eDist = Mathf.Min(Mathf.Min(x, 63 - x), Mathf.Min(y, 27 - y));
                    if (eDist <= 1)
                    {
                        pixels[y * 64 + x] = new Color32(180, 140, 68, 255);
                    }
                    else
                    {
                        pixels[y * 64 + x] = new Color32(42, 32, 20, 240);
                    }
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            s_bannerTex = tex;
            return tex;
        }

        /// <summary>
        /// Section background: a 32x32 texture with a 2-pixel outline, both more translucent than
        /// the window behind it.
        /// </summary>
        private static Texture2D GetVikingBoxTexture()
        {
            if (s_boxTex != null) return s_boxTex;
            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    int eDist = Mathf.Min(Mathf.Min(x, 31 - x), Mathf.Min(y, 31 - y));
                    if (eDist <= 1)
                    {
                        pixels[y * 32 + x] = new Color32(85, 68, 48, 200);
                    }
                    else
                    {
                        pixels[y * 32 + x] = new Color32(20, 16, 12, 220);
                    }
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            s_boxTex = tex;
            return tex;
        }

        /// <summary>
        /// Track texture has a 1-pixel outline, the only pixels where eDist is 0, and a dark body.
        /// </summary>
        private static Texture2D GetSliderTrackTexture()
        {
            if (s_sliderTrackTex != null) return s_sliderTrackTex;
            Texture2D tex = new Texture2D(32, 12, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[32 * 12];
            for (int y = 0; y < 12; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    int eDist = Mathf.Min(Mathf.Min(x, 31 - x), Mathf.Min(y, 11 - y));
                    if (eDist == 0)
                    {
                        pixels[y * 32 + x] = new Color32(100, 80, 50, 255);
                    }
                    else
                    {
                        pixels[y * 32 + x] = new Color32(14, 12, 10, 240);
                    }
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            s_sliderTrackTex = tex;
            return tex;
        }

        /// <summary>
        /// Thumb texture has two 1-pixel rings, the outer one brighter, around a dark centre, sized
        /// to match m_sliderThumbStyle.
        /// </summary>
        private static Texture2D GetSliderThumbTexture()
        {
            if (s_sliderThumbTex != null) return s_sliderThumbTex;
            Texture2D tex = new Texture2D(16, 20, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[16 * 20];
            for (int y = 0; y < 20; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    int eDist = Mathf.Min(Mathf.Min(x, 15 - x), Mathf.Min(y, 19 - y));
                    if (eDist == 0)
                    {
                        pixels[y * 16 + x] = new Color32(220, 180, 80, 255);
                    }
                    else if (eDist == 1)
                    {
                        pixels[y * 16 + x] = new Color32(160, 120, 50, 255);
                    }
                    else
                    {
                        pixels[y * 16 + x] = new Color32(50, 40, 28, 255);
                    }
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            s_sliderThumbTex = tex;
            return tex;
        }
    }
}
