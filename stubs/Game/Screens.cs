// Stand-in for the game's own assembly: its screens, menus, camera, input and cursor, whose state
// the host sets.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    private void Awake()
    {
        instance = this;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        System.Console.WriteLine($"[Message {type}] {text}");
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public bool m_hasFocus;

    private void Awake()
    {
        instance = this;
    }

    public bool HasFocus() => m_hasFocus;
}

public class Console : MonoBehaviour
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public class TextInput : MonoBehaviour
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public class InventoryGui : MonoBehaviour
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public class Minimap : MonoBehaviour
{
    public static bool Visible;

    public static bool IsOpen() => Visible;
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public static bool Visible;

    public Button m_settingsButton;
    public Transform m_menuDialog;
    public RectTransform menuEntriesParent;

    public static bool IsVisible() => Visible;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // The game wires up the menu here; the plug-in patches it to add its button.
    }

    private void Update()
    {
        // The game handles the menu here; the plug-in patches it to add its button if missing.
    }
}

public class Game : MonoBehaviour
{
    private void Start()
    {
        // The game starts the world here; the plug-in patches it to create its settings window.
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake()
    {
        instance = this;
    }
}

public static class ZInput
{
    /// <summary>
    /// Set by the host: the buttons held now.
    /// </summary>
    public static readonly HashSet<string> HeldButtons = new HashSet<string>();

    public static bool GetButton(string name) => HeldButtons.Contains(name);
}

public static class ZCursor
{
    public static CursorLockMode LockState { get; set; } = CursorLockMode.Locked;
    public static bool Visible { get; private set; }

    public static void Show()
    {
        Visible = true;
    }

    public static void Hide()
    {
        Visible = false;
    }
}

public class Localize : MonoBehaviour
{
}

public class Fermenter : MonoBehaviour
{
    public EffectList m_tapEffects = new EffectList();
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips;
}
