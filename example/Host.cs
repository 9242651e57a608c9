/*
 * Builds a small game scene for the GoldRain plug-in and drives it from text commands, so a script
 * can run the plug-in without the game. The constructor first resets static engine, input and
 * screen state, then adds the plug-in before any game object, then the game singletons, a menu,
 * ground, two players and a creature, and ends with one frame. Execute turns each command line
 * into key presses, mouse clicks, slider values, screen toggles, player flags or messages from the
 * other player's client, running frames where the game must see a change. PrintState reads back
 * each player's stream, line, sound and wet state, the settings, the menu and the settings window,
 * so a script's output can be compared.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using GoldRain.Configuration;
using GoldRain.Core;
using GoldRain.Network;
using GoldRain.UI;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GoldRain.Example
{
    /// <summary>
    /// Plays the host's part: the loader adds the plug-in, the game builds its scene, runs frames and
    /// receives keys, clicks and network events.
    /// </summary>
    public class Host
    {
        public GoldRainPlugin Plugin;
        /// <summary>
        /// Also stored in Player.m_localPlayer by the constructor; its ZNetView is owned, while
        /// OtherPlayer's is not.
        /// </summary>
        public Player LocalPlayer;
        public Player OtherPlayer;
        public Character Creature;
        public Menu GameMenu;
        public GameCamera Camera;

        public Host(string configRoot)
        {
            // Static state outlives a Host, so it is reset before anything is built: no local
            // player, every input-blocking screen closed, no held buttons and a locked, hidden
            // cursor.
            Engine.Reset();
            Player.m_localPlayer = null;
            Console.Visible = TextInput.Visible = InventoryGui.Visible = Minimap.Visible = Menu.Visible = false;
            ZInput.HeldButtons.Clear();
            ZCursor.LockState = CursorLockMode.Locked;
            ZCursor.Hide();
            // Set before the plug-in component is created, so the plug-in's code runs with the
            // game root already pointing at configRoot.
            Paths.GameRootPath = configRoot;

            // Added before every other game object, so patches the plug-in applies are in place
            // when the components below are created; the loop prints every method Harmony reports
            // as patched in the process.
            Plugin = new GameObject("BepInEx_Manager").AddComponent<GoldRainPlugin>();
            foreach (MethodBase method in Harmony.GetAllPatchedMethods())
            {
                System.Console.WriteLine("[Harmony] patched " + method.DeclaringType.Name + "." + method.Name);
            }

            // ZNetScene.instance is needed later by AddFermenter, and Chat.instance by the chat
            // screen toggle.
            new GameObject("_NetScene").AddComponent<ZNetScene>();
            new GameObject("HUD").AddComponent<MessageHud>();
            new GameObject("Chat").AddComponent<Chat>();
            // The camera stands 1.8 up and 3 behind the local player, who is at the origin; the
            // aim command only turns it.
            Camera = new GameObject("GameCamera").AddComponent<GameCamera>();
            Camera.transform.position = new Vector3(0f, 1.8f, -3f);
            new GameObject("_GameMain").AddComponent<Game>();
            BuildMenu();

            // A 1-high box centred at y -0.5 spans y -1 to 0, so the ground's top is at y 0, where
            // every body below stands; it is 100 by 100 wide.
            var ground = new GameObject("Terrain") { layer = LayerMask.NameToLayer("terrain") };
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);

            // While the local player's components are created, Player.m_localPlayer is still null
            // from the reset above; it is set only after AddPlayer returns.
            LocalPlayer = AddPlayer("Player", new Vector3(0f, 0f, 0f), true);
            Player.m_localPlayer = LocalPlayer;
            OtherPlayer = AddPlayer("Player(Clone)", new Vector3(1f, 0f, 1.3f), false);

            // The creature gets only a body and a Character, with no ZNetView; PrintState reads
            // only its Wet effect.
            var boar = new GameObject("Boar") { layer = LayerMask.NameToLayer("character") };
            boar.transform.position = new Vector3(-1f, 0f, 1.3f);
            AddBody(boar);
            Creature = boar.AddComponent<Character>();

            // One frame so the new components have been updated once before the first command
            // runs.
            Engine.RunFrame();
        }

        /// <summary>
        /// Builds Menu &gt; MenuDialog &gt; MenuEntries with one button per label, each with a
        /// TMP_Text and a Localize child; the Settings button is also kept in m_settingsButton. A
        /// click on any of them only prints its label.
        /// </summary>
        private void BuildMenu()
        {
            var menuObject = new GameObject("Menu");
            GameMenu = menuObject.AddComponent<Menu>();
            var dialog = new GameObject("MenuDialog", typeof(RectTransform));
            dialog.transform.SetParent(menuObject.transform, false);
            var entries = new GameObject("MenuEntries", typeof(RectTransform));
            entries.transform.SetParent(dialog.transform, false);
            GameMenu.m_menuDialog = dialog.transform;
            GameMenu.menuEntriesParent = (RectTransform)entries.transform;
            foreach (string label in new[] { "Continue", "Settings", "Logout" })
            {
                var buttonObject = new GameObject(label, typeof(RectTransform));
                buttonObject.transform.SetParent(entries.transform, false);
                Button button = buttonObject.AddComponent<Button>();
                // The foreach variable is fresh in each pass, so every listener prints its own
                // label.
                button.onClick.AddListener(() => System.Console.WriteLine("[Menu] " + label));
                var text = new GameObject("Text", typeof(RectTransform));
                text.transform.SetParent(buttonObject.transform, false);
                text.AddComponent<TMP_Text>().text = label;
                text.AddComponent<Localize>();
                if (label == "Settings") GameMenu.m_settingsButton = button;
            }
        }

        /// <summary>
        /// A box 0.6 wide and deep and 2 high, centred 1 up, spans y 0 to 2 above the object's
        /// origin, so it stands on the ground.
        /// </summary>
        private static void AddBody(GameObject go)
        {
            var body = go.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.size = new Vector3(0.6f, 2f, 0.6f);
        }

        /// <summary>
        /// The local player has a humanoid avatar; the other player's bones are found by name.
        /// The view comes first, as on the game's prefab, so the patched Awake finds it.
        /// </summary>
        private static Player AddPlayer(string name, Vector3 position, bool owner)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer("character") };
            go.transform.position = position;
            AddBody(go);
            var visual = new GameObject("Visual");
            visual.transform.SetParent(go.transform, false);
            // Positions add up from the player's origin: hips at y 1, spine 1.2, upper arms 1.5 at
            // x -0.2 and 0.2, forearms 1.2, hands 0.95.
            Transform hips = Bone("Hips", visual.transform, new Vector3(0f, 1f, 0f));
            Transform spine = Bone("Spine", hips, new Vector3(0f, 0.2f, 0f));
            // For the other player animator is null, so every SetBoneTransform below is skipped
            // and only the named bone objects remain.
            Animator animator = owner ? visual.AddComponent<Animator>() : null;
            animator?.SetBoneTransform(HumanBodyBones.Hips, hips);
            animator?.SetBoneTransform(HumanBodyBones.Spine, spine);
            foreach (string side in new[] { "L", "R" })
            {
                float x = side == "L" ? -0.2f : 0.2f;
                Transform upper = Bone("UpperArm_" + side, spine, new Vector3(x, 0.3f, 0f));
                Transform lower = Bone("ForeArm_" + side, upper, new Vector3(0f, -0.3f, 0f));
                Transform hand = Bone("Hand_" + side, lower, new Vector3(0f, -0.25f, 0f));
                bool left = side == "L";
                animator?.SetBoneTransform(left ? HumanBodyBones.LeftUpperArm : HumanBodyBones.RightUpperArm, upper);
                animator?.SetBoneTransform(left ? HumanBodyBones.LeftLowerArm : HumanBodyBones.RightLowerArm, lower);
                animator?.SetBoneTransform(left ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand, hand);
            }
            // The owner flag is true only for the local player.
            go.AddComponent<ZNetView>().m_owner = owner;
            return go.AddComponent<Player>();
        }

        private static Transform Bone(string name, Transform parent, Vector3 localPosition)
        {
            var bone = new GameObject(name);
            bone.transform.SetParent(parent, false);
            bone.transform.localPosition = localPosition;
            return bone.transform;
        }

        private static Quaternion Aim(float yaw, float pitch)
        {
            // The pitch is negated because Unity's x rotation tilts forward downward; Aim(90, 30)
            // turns forward from +z to +x and raises it 30 degrees.
            return Quaternion.Euler(-pitch, yaw, 0f);
        }

        /// <summary>
        /// Runs one command line; returns false for one it does not know.
        /// </summary>
        public bool Execute(string line)
        {
            // Words are split on spaces with empties dropped; a blank line or one starting with #
            // does nothing and counts as known.
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            // The text after the command word with inner spaces kept: "click  Save settings" gives
            // "Save settings".
            string rest = line.Trim().Substring(w[0].Length).Trim();
            // Numbers use the invariant culture, so "0.5" reads the same in every locale; a
            // missing or unreadable word throws.
            float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
            // A missing word counts as true, so "other stream" turns the stream on; any word but
            // on or true gives false.
            bool B(int i) => w.Length <= i || w[i] == "on" || w[i] == "true";
            switch (w[0])
            {
                case "hold":
                    // Key names ignore case: "hold p" presses KeyCode.P; an unknown name throws.
                    Input.Press(Enum.Parse<KeyCode>(w[1], true));
                    break;
                case "release":
                    Input.Release(Enum.Parse<KeyCode>(w[1], true));
                    break;
                case "press":
                    // Down for one frame and up for the next, so Update sees the press and the
                    // release in separate frames.
                    Execute("hold " + w[1]);
                    Engine.RunFrame();
                    Execute("release " + w[1]);
                    Engine.RunFrame();
                    break;
                case "run":
                    // Without a number it runs 0.02 seconds.
                    Engine.RunSeconds(w.Length > 1 ? F(1) : 0.02f);
                    break;
                case "click":
                    Click(rest);
                    break;
                case "slider":
                    // The command counts sliders from 1, GUI.SetSlider from 0, so "slider 2 0.8"
                    // sets the second one; the value is answered on the next pass, which the frame
                    // after it runs.
                    GUI.SetSlider(int.Parse(w[1]) - 1, F(2));
                    Engine.RunFrame();
                    break;
                case "window":
                    System.Console.WriteLine(GUI.LastDrawn.Count == 0 ? "(no window drawn)" : "  " + string.Join("\n  ", GUI.LastDrawn));
                    break;
                case "show":
                case "hide":
                    Screen(w[1], w[0] == "show");
                    break;
                case "move":
                    // Replaces every held button with the listed names; "move" alone releases all.
                    ZInput.HeldButtons.Clear();
                    foreach (string button in w.Skip(1)) ZInput.HeldButtons.Add(button);
                    break;
                case "set":
                    // The word defaults to on; the values parse from the third word on, with
                    // unreadable ones as 0, so "set velocity 1 0 2" gives 1, 0, 2 and "set dead"
                    // gives on.
                    SetPlayer(w[1], w.Length > 2 ? w[2] : "on", w.Skip(2).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f).ToArray());
                    break;
                case "aim":
                    Camera.transform.rotation = Aim(F(1), w.Length > 2 ? F(2) : 0f);
                    break;
                case "look":
                    // Only the other player's look direction changes: "look 0" gives forward +z.
                    OtherPlayer.m_lookDir = Aim(F(1), w.Length > 2 ? F(2) : 0f) * Vector3.forward;
                    break;
                case "other":
                    Other(w[1], B(2));
                    break;
                case "fermenter":
                    AddFermenter();
                    break;
                case "state":
                    PrintState();
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// As with a real mouse, the left button goes down for one frame's Update and comes up in
        /// the next frame, where the button under it is clicked.
        /// </summary>
        private void Click(string text)
        {
            Input.Press(KeyCode.Mouse0);
            Engine.RunFrame();
            Input.Release(KeyCode.Mouse0);
            // The menu path is taken only when the menu shows and no IMGUI control was drawn in
            // the last pass; the first menu button whose visible text holds the words is invoked
            // at once.
            if (Menu.IsVisible() && GUI.LastDrawn.Count == 0)
            {
                Button button = GameMenu.GetComponentsInChildren<Button>()
                    .FirstOrDefault(b => GUI.VisibleText(b.GetComponentInChildren<TMP_Text>()?.text).Contains(text));
                if (button == null) System.Console.WriteLine("(no menu button \"" + text + "\")");
                button?.onClick.Invoke();
            }
            else if (!GUI.Click(text))
            {
                System.Console.WriteLine("(no button \"" + text + "\" drawn)");
            }
            Engine.RunFrame();
        }

        private static void Screen(string name, bool visible)
        {
            switch (name)
            {
                case "menu": Menu.Visible = visible; break;
                // Chat is shown by giving it focus, not by a visibility flag.
                case "chat": Chat.instance.m_hasFocus = visible; break;
                case "console": Console.Visible = visible; break;
                case "textinput": TextInput.Visible = visible; break;
                case "inventory": InventoryGui.Visible = visible; break;
                case "map": Minimap.Visible = visible; break;
                default: System.Console.WriteLine("(unknown screen " + name + ")"); break;
            }
        }

        private void SetPlayer(string what, string word, float[] v)
        {
            bool on = word == "on" || word == "true";
            switch (what)
            {
                // health and velocity read the values after the word, so they throw when too few
                // numbers are given.
                case "health": LocalPlayer.m_health = v[0]; break;
                case "velocity": LocalPlayer.m_velocity = new Vector3(v[0], v[1], v[2]); break;
                case "dead": LocalPlayer.m_dead = on; break;
                case "swimming": LocalPlayer.m_swimming = on; break;
                case "running": LocalPlayer.m_running = on; break;
                case "attack": LocalPlayer.m_inAttack = on; break;
                case "dodge": LocalPlayer.m_inDodge = on; break;
                default: System.Console.WriteLine("(unknown state " + what + ")"); break;
            }
        }

        /// <summary>
        /// The other player's client: its stream state as its SendPeeState sends it, only its
        /// stored value (as a late joiner finds it), or its stream hitting the local player.
        /// </summary>
        private void Other(string what, bool on)
        {
            ZNetView view = OtherPlayer.GetComponent<ZNetView>();
            switch (what)
            {
                case "stream":
                    // The RPC comes at once; the stored value follows with the next sync.
                    view.HandleRPC(2L, PeeNetwork.RPC_PEE_NAME, on);
                    Engine.RunFrame();
                    view.GetZDO().Set(PeeNetwork.ZDO_PEE_KEY, on);
                    break;
                case "stored":
                    // Sets the stored value with no RPC, as a client joining later would find it.
                    view.GetZDO().Set(PeeNetwork.ZDO_PEE_KEY, on);
                    break;
                case "hit":
                    // Sends a hit RPC from the other player's view carrying the local player's
                    // ZDOID.
                    view.HandleRPC(2L, PeeNetwork.RPC_PEE_HIT, LocalPlayer.GetZDOID());
                    break;
                default:
                    System.Console.WriteLine("(unknown: other " + what + ")");
                    break;
            }
        }

        /// <summary>
        /// Registers a fermenter prefab whose tap effect is a ZSFX with one mono clip of 44100
        /// samples at 44100 Hz, which is one second long.
        /// </summary>
        private static void AddFermenter()
        {
            var sfx = new GameObject("sfx_fermenter_tap");
            AudioClip tap = AudioClip.Create("fermenter_tap", 44100, 1, 44100, false);
            sfx.AddComponent<ZSFX>().m_audioClips = new[] { tap };
            var fermenter = new GameObject("fermenter");
            fermenter.AddComponent<Fermenter>().m_tapEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = sfx } };
            ZNetScene.instance.m_prefabs.Add(fermenter);
        }

        private static object Field(object target, string name)
        {
            // Reads a private instance field by name; a null target gives null, and a field that
            // does not exist throws, since GetField then returns null.
            return target?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public void PrintState()
        {
            foreach (Player p in new[] { LocalPlayer, OtherPlayer })
            {
                var pc = p.GetComponent<PeeController>();
                var line = p.GetComponentInChildren<LineRenderer>();
                var splash = p.GetComponentInChildren<ParticleSystem>();
                var sound = p.GetComponentInChildren<AudioSource>();
                var drip = p.GetComponent<GoldPeeWetDrip>();
                System.Console.WriteLine($"{(p == LocalPlayer ? "local" : "other")}: stream {(pc != null && pc.IsPeeing ? "on" : "off")}, stored {PeeNetwork.ZDO_PEE_KEY}={p.GetComponent<ZNetView>().GetZDO().GetBool(PeeNetwork.ZDO_PEE_KEY)}, hand items {(p.m_handItemsHidden ? "hidden" : "shown")}");
                // Only a player with a LineRenderer gets the line, pose and sound lines, and they
                // expect a ParticleSystem and an AudioSource beside it.
                if (line != null)
                {
                    System.Console.WriteLine($"  line {(line.enabled ? "shown" : "hidden")} {line.GetPosition(0)} -> {line.GetPosition(line.positionCount - 1)}, splashes {(splash.isPlaying ? "playing" : "stopped")} at {splash.transform.position}");
                    Transform[] bones = p.GetComponentsInChildren<Transform>();
                    // Shadows the static Bone method; First throws if no child has that name.
                    Vector3 Bone(string name) => bones.First(t => t.name == name).position;
                    System.Console.WriteLine($"  pose: spine forward {bones.First(t => t.name == "Spine").forward}, hands {Bone("Hand_L")} {Bone("Hand_R")}, texture offset {line.material.mainTextureOffset.x.ToString("0.00", CultureInfo.InvariantCulture)}");
                    System.Console.WriteLine($"  sound {sound.clip?.name} volume {sound.volume.ToString("0.000", CultureInfo.InvariantCulture)} {(sound.isPlaying ? "playing" : "stopped")}");
                }
                // The cast expects _remainingDuration to be a float field on GoldPeeWetDrip.
                System.Console.WriteLine($"  Wet {(p.GetSEMan().HaveStatusEffect("Wet".GetStableHashCode()) ? "yes" : "no")}, drip {(drip != null ? ((float)Field(drip, "_remainingDuration")).ToString("0.0", CultureInfo.InvariantCulture) + " s left" : "none")}");
            }
            System.Console.WriteLine($"creature: Wet {(Creature.GetSEMan().HaveStatusEffect("Wet".GetStableHashCode()) ? "yes" : "no")}");
            System.Console.WriteLine($"settings: ModEnabled={ModConfig.ModEnabled.Value} PeeHotkey={ModConfig.PeeHotkey.Value} PeeMode={ModConfig.PeeMode.Value} StreamForce={ModConfig.StreamForce.Value.ToString(CultureInfo.InvariantCulture)} AudioVolume={ModConfig.AudioVolume.Value.ToString(CultureInfo.InvariantCulture)} ShowNotifications={ModConfig.ShowNotifications.Value}");
            System.Console.WriteLine("menu: " + string.Join(" | ", GameMenu.menuEntriesParent.GetComponentsInChildren<Button>().Select(b => GUI.VisibleText(b.GetComponentInChildren<TMP_Text>().text) + (b.GetComponentInChildren<Localize>() != null ? " (localized)" : ""))));
            var group = GameMenu.m_menuDialog.GetComponent<CanvasGroup>();
            // A missing settings window instance reads as not listening, and a menu dialog without
            // a CanvasGroup counts as clickable.
            System.Console.WriteLine($"window {(GoldRainSettingsGUI.IsOpen ? "open" : "closed")}, listening for key {((bool?)Field(GoldRainSettingsGUI.Instance, "m_isRebinding") == true ? "yes" : "no")}, cursor {ZCursor.LockState} {(ZCursor.Visible ? "shown" : "hidden")}, menu dialog {(group == null || group.interactable ? "clickable" : "not clickable")}");
        }
    }
}
