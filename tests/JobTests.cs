/*
 * Exercises each feature end to end through the host: config defaults and patches at load, toggle
 * and hold modes, input gates, the stream's arc, auto-stop conditions, hits on players and
 * creatures, the drip, remote streams, sound, the Esc-menu button and the settings window. Each
 * test drives the host with text commands through Run. It then inspects components on the players,
 * the captured output, the config file on disk and the ModConfig entries. Every test gets a new
 * host and output, so counts over the whole output belong to that test alone.
 */
using System.Linq;
using GoldRain.Configuration;
using GoldRain.Core;
using GoldRain.Example;
using GoldRain.Network;
using GoldRain.UI;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GoldRain.Tests
{
    /// <summary>
    /// One test for each job of shared/JOBS.md, through the plug-in as the host joins it.
    /// </summary>
    public class JobTests : HostTest
    {
        [Fact]
        public void Load_WritesDefaults_AppliesPatches_Logs()
        {
            // Every default must appear, exactly as written, in the config file on disk right
            // after load.
            foreach (string line in new[] { "ModEnabled = true", "PeeHotkey = P", "PeeMode = Toggle", "StreamForce = 3", "AudioVolume = 0.35", "ShowNotifications = true" })
            {
                Assert.Contains(line, ConfigText);
            }
            // Compares the sorted Type.Method names of every method Harmony has patched, so an
            // extra or a missing patch fails the test.
            Assert.Equal(new[] { "Game.Start", "Menu.Start", "Menu.Update", "Player.Awake", "Player.Update" },
                Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n));
            // Checks the whole log line, including the level and source prefix.
            Assert.Contains("[Info   :GoldRain] [GoldRain] Мод v1.0.0 успешно загружен и готов к работе.", Out.ToString());
        }

        [Fact]
        public void ToggleMode_StartsAndStopsEverything()
        {
            // In Toggle mode one press starts the stream; the half second lets the per-frame
            // updates draw the arc and start the effects.
            Run("press P", "run 0.5");
            var pc = Pc(H.LocalPlayer);
            var sound = H.LocalPlayer.GetComponentInChildren<AudioSource>();
            Assert.True(pc.IsPeeing);
            Assert.True(H.LocalPlayer.m_handItemsHidden);
            Assert.True(Line(H.LocalPlayer).enabled);
            // The arc has 20 points, so index 19 is its end throughout these tests.
            Assert.Equal(20, Line(H.LocalPlayer).positionCount);
            Assert.True(H.LocalPlayer.GetComponentInChildren<ParticleSystem>().isPlaying);
            Assert.True(sound.isPlaying);
            // The default AudioVolume of 0.35 times 0.2 gives 0.07; the sound test shows the same
            // factor at 1.0.
            Assert.Equal(0.07f, sound.volume, 3);
            // The start notice goes to the screen centre and the stop notice to the top left.
            Assert.Contains("[Message Center] <color=#FFE600>Облегчение...</color>", Out.ToString());
            // Starting both broadcasts the RPC and writes the flag into the player's ZDO.
            Assert.Contains("[RPC] RPC_GoldRain_Pee(True) -> everybody", Out.ToString());
            Assert.True(H.LocalPlayer.GetComponent<ZNetView>().GetZDO().GetBool(PeeNetwork.ZDO_PEE_KEY));

            Run("press P", "run 0.5");
            Assert.False(pc.IsPeeing);
            Assert.False(H.LocalPlayer.m_handItemsHidden);
            Assert.False(Line(H.LocalPlayer).enabled);
            Assert.False(H.LocalPlayer.GetComponentInChildren<ParticleSystem>().isPlaying);
            Assert.False(sound.isPlaying);
            Assert.Contains("[Message TopLeft] <color=#FFE600>Готово.</color>", Out.ToString());
            Assert.Contains("[RPC] RPC_GoldRain_Pee(False) -> everybody", Out.ToString());
            // The read defaults to true, so this passes only if false was written, not if the key
            // is missing.
            Assert.False(H.LocalPlayer.GetComponent<ZNetView>().GetZDO().GetBool(PeeNetwork.ZDO_PEE_KEY, true));
        }

        [Fact]
        public void HoldMode_KeyDownStarts_KeyUpStops_MissedReleaseStops()
        {
            ModConfig.PeeMode.Value = PeeMode.Hold;
            Run("hold P", "run 0.1");
            Assert.True(Pc(H.LocalPlayer).IsPeeing);
            // Releasing the key stops the stream within a single 0.02 s frame.
            Run("release P", "run 0.02");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);

            // With chat open the release goes unseen and the stream keeps running; once chat
            // hides, the key is found up and the stream stops.
            Run("hold P", "run 0.1", "show chat", "release P", "run 0.1");
            Assert.True(Pc(H.LocalPlayer).IsPeeing);
            Run("hide chat", "run 0.02");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);
            // One stop comes from the normal release and one from the missed release.
            Assert.Equal(2, Count("RPC_GoldRain_Pee(False)"));
        }

        [Fact]
        public void InputGates_BlockTheHotkey_ModOffStopsOnce()
        {
            // Each screen must swallow the hotkey; hiding it again keeps the next case clean.
            foreach (string screen in new[] { "chat", "console", "textinput", "menu" })
            {
                Run("show " + screen, "press P", "hide " + screen);
                Assert.False(Pc(H.LocalPlayer).IsPeeing, screen);
            }
            // The mod's own settings window blocks the hotkey too.
            GoldRainSettingsGUI.Instance.Open();
            Run("press P");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);
            GoldRainSettingsGUI.Instance.Close();

            // With the hotkey unset, neither P nor a press reported as None starts anything.
            ModConfig.PeeHotkey.Value = KeyCode.None;
            Run("press P", "press None");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);
            ModConfig.PeeHotkey.Value = KeyCode.P;

            Run("press P");
            Assert.True(Pc(H.LocalPlayer).IsPeeing);
            // Disabling the mod mid-stream stops it and later presses are ignored. Exactly one
            // False RPC shows the stop is sent once.
            ModConfig.ModEnabled.Value = false;
            Run("run 0.2", "press P");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);
            Assert.Equal(1, Count("RPC_GoldRain_Pee(False)"));
        }

        [Fact]
        public void Arc_FollowsAimAndForce_EndsOnGround_PosesBones()
        {
            // Spine rotation before streaming, to show that the pose changes it.
            Transform spine = H.LocalPlayer.GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.Spine);
            Quaternion rest = spine.rotation;
            Run("press P", "run 0.5");
            LineRenderer line = Line(H.LocalPlayer);
            // With force 3 and level aim, the stream starts about 0.95 m up and 0.22 m forward and
            // lands at ground height about 1.73 m ahead.
            Assert.Equal(0.95f, line.GetPosition(0).y, 2);
            Assert.Equal(0.22f, line.GetPosition(0).z, 2);
            Assert.Equal(0f, line.GetPosition(19).y, 3);
            Assert.Equal(1.73f, line.GetPosition(19).z, 1);
            // The splash particles are moved to the arc's end.
            Assert.Equal(line.GetPosition(19).z, H.LocalPlayer.GetComponentInChildren<ParticleSystem>().transform.position.z, 3);
            Assert.NotEqual(rest, spine.rotation);
            // Saved to check that the texture scrolls while streaming.
            Vector2 offset = line.material.mainTextureOffset;

            // After this aim, the end lies 55 degrees to the side, measured as atan2(x, z), and
            // less than 1 m forward.
            Run("aim 90 -60", "run 0.5");
            Vector3 end = line.GetPosition(19) - line.GetPosition(0);
            Assert.Equal(55f, Mathf.Rad2Deg * (float)System.Math.Atan2(end.x, end.z), 0);
            Assert.True(end.z < 1.0f);
            Assert.NotEqual(offset.x, line.material.mainTextureOffset.x);

            // Raising StreamForce from 3 to 5, with aim reset to 0, carries the landing point past
            // 2.2 m.
            ModConfig.StreamForce.Value = 5f;
            Run("aim 0", "run 0.5");
            Assert.True(line.GetPosition(19).z > 2.2f);
        }

        [Fact]
        public void AutoStop_EachConditionStopsAndSendsFalse()
        {
            // Each pair sets one stop condition and then clears it; a newline splits an entry into
            // two commands. The velocities are 1.4 m/s with no move key, 0.7 with Forward held, 3
            // up and 4.1 down; health 98.9 is 1.1 below 100.
            var conditions = new (string on, string off)[]
            {
                ("set dead", "set dead off"), ("set swimming", "set swimming off"), ("set running", "set running off"),
                ("set velocity 0 0 1.4", "set velocity 0 0 0"), ("move Forward\nset velocity 0 0 0.7", "move\nset velocity 0 0 0"),
                ("set velocity 0 3 0", "set velocity 0 0 0"), ("set velocity 0 -4.1 0", "set velocity 0 0 0"),
                ("set attack", "set attack off"), ("set dodge", "set dodge off"), ("set health 98.9", "set health 100")
            };
            // Each round starts a stream, applies the condition, allows one 0.02 s frame and
            // expects a stop. It then clears the condition so the next press can start again.
            foreach ((string on, string off) in conditions)
            {
                Run("press P");
                Assert.True(Pc(H.LocalPlayer).IsPeeing, on);
                Run(on.Split('\n'));
                Run("run 0.02");
                Assert.False(Pc(H.LocalPlayer).IsPeeing, on);
                Run(off.Split('\n'));
            }
            // Exactly one False RPC per condition.
            Assert.Equal(conditions.Length, Count("RPC_GoldRain_Pee(False)"));
        }

        [Fact]
        public void HittingAPlayer_SendsHit_WetsAndDrips_AndAHitArrivingWetsUs()
        {
            // Aiming 37.6 degrees after the 1.5 s wait puts the other player in the stream; 1.4 s
            // of streaming must send the hit just once.
            Run("run 1.5", "aim 37.6", "press P", "run 1.4");
            ZDOID other = H.OtherPlayer.GetZDOID();
            Assert.Equal(1, Count($"[RPC] RPC_GoldRain_PeeHit({other}) -> everybody"));
            Assert.True(Wet(H.OtherPlayer));
            Assert.NotNull(H.OtherPlayer.GetComponent<GoldPeeWetDrip>());
            Assert.False(Wet(H.LocalPlayer));

            // An incoming hit from the other player wets us, starts the drip and shows the centre
            // notice.
            Run("other hit");
            Assert.True(Wet(H.LocalPlayer));
            Assert.NotNull(H.LocalPlayer.GetComponent<GoldPeeWetDrip>());
            Assert.Contains("[Message Center] <color=#FFE600>Вас обмочили! (Золотой дождь)</color>", Out.ToString());
        }

        [Fact]
        public void HittingACreature_MakesItWet()
        {
            // The mirrored aim hits the creature instead.
            Run("run 1.5", "aim -37.6", "press P", "run 0.5");
            Assert.True(Wet(H.Creature));
            // Creature hits are applied locally and send no hit RPC.
            Assert.DoesNotContain("RPC_GoldRain_PeeHit", Out.ToString());
        }

        [Fact]
        public void DripEffect_LastsFifteenSeconds_ThenGoesWithItsEmitter()
        {
            // An incoming hit starts a 15 s drip. At 14.9 s the component and its single emitter
            // child are present; by 15.1 s both are gone.
            Run("other hit", "run 14.9");
            Assert.NotNull(H.LocalPlayer.GetComponent<GoldPeeWetDrip>());
            Assert.Single(H.LocalPlayer.GetComponentsInChildren<Transform>(), t => t.name == "GoldRain_WetDripEmitter");
            Run("run 0.2");
            Assert.Null(H.LocalPlayer.GetComponent<GoldPeeWetDrip>());
            Assert.DoesNotContain(H.LocalPlayer.GetComponentsInChildren<Transform>(), t => t.name == "GoldRain_WetDripEmitter");
        }

        [Fact]
        public void OtherPlayersStreams_FollowRpcAndStoredState_AndAreNotSentBack()
        {
            // The other player's RPC starts their stream locally. After they look -20, the end
            // swings to negative x, following their aim.
            Run("other stream on", "look -20", "run 0.5");
            Assert.True(Pc(H.OtherPlayer).IsPeeing);
            Vector3 end = Line(H.OtherPlayer).GetPosition(19) - Line(H.OtherPlayer).GetPosition(0);
            Assert.True(end.x < -0.3f);
            Run("other stream off", "run 0.1");
            Assert.False(Pc(H.OtherPlayer).IsPeeing);
            // Remote starts and stops are never sent back out.
            Assert.DoesNotContain("[RPC]", Out.ToString());

            // A new host over the same folder: the other player has no controller until the stored
            // ZDO flag alone starts their stream, and later stops it.
            H = new Host(ConfigRoot);
            Assert.Null(Pc(H.OtherPlayer));
            Run("other stored on", "run 0.02");
            Assert.True(Pc(H.OtherPlayer).IsPeeing);
            Run("other stored off", "run 0.02");
            Assert.False(Pc(H.OtherPlayer).IsPeeing);
        }

        [Fact]
        public void Sound_UsesFermenterTap_ElseGeneratedLoop_AndFollowsVolume()
        {
            Run("press P", "run 0.1");
            AudioSource sound = H.LocalPlayer.GetComponentInChildren<AudioSource>();
            // With no fermenter present, the generated clip is used: 2 s long, looping, on the
            // line renderer's object.
            Assert.Equal("GoldRain_StreamAudio", sound.clip.name);
            Assert.Equal(2f, sound.clip.length, 3);
            Assert.True(sound.loop);
            Assert.Same(Line(H.LocalPlayer).gameObject, sound.gameObject);
            // AudioVolume 1 gives a source volume of 0.2, picked up while the stream runs.
            ModConfig.AudioVolume.Value = 1f;
            Run("run 0.1");
            Assert.Equal(0.2f, sound.volume, 3);

            // Stop, add a fermenter, start again: the clip is chosen anew at start and now comes
            // from the fermenter's tap.
            Run("press P", "fermenter", "press P", "run 0.1");
            Assert.Equal("fermenter_tap", sound.clip.name);
        }

        [Fact]
        public void EscMenuButton_OneCopyAfterSettings_TogglesTheWindow()
        {
            // After half a second the menu holds exactly one mod button, placed right after
            // Settings.
            Run("run 0.5");
            Button[] buttons = H.GameMenu.menuEntriesParent.GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "Continue", "Settings", "<color=#FFE600>Золотой Дождь</color>", "Logout" },
                buttons.Select(b => b.GetComponentInChildren<TMP_Text>().text));
            // The copied button carries no Localize, while the original Settings button keeps its
            // own.
            Assert.Null(buttons[2].GetComponentInChildren<Localize>());
            Assert.NotNull(buttons[1].GetComponentInChildren<Localize>());

            // Clicking the mod button opens the window without also running Settings; invoking it
            // again closes the window.
            Run("show menu", "click Золотой");
            Assert.True(GoldRainSettingsGUI.IsOpen);
            Assert.DoesNotContain("[Menu] Settings", Out.ToString());
            buttons[2].onClick.Invoke();
            Assert.False(GoldRainSettingsGUI.IsOpen);
        }

        [Fact]
        public void SettingsWindow_IsModal_EscapeClosesSavesAndLocksCursor()
        {
            // The window stays open after the menu hides. The cursor is free and visible, the menu
            // dialog is disabled and the hotkey stays blocked.
            Run("show menu", "click Золотой", "hide menu");
            Assert.True(GoldRainSettingsGUI.IsOpen);
            Assert.Equal(CursorLockMode.None, ZCursor.LockState);
            Assert.True(ZCursor.Visible);
            Assert.False(H.GameMenu.m_menuDialog.GetComponent<CanvasGroup>().interactable);
            Run("press P");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);
            ModConfig.StreamForce.Value = 4f;

            // Escape closes the window, writes the file, re-enables the menu dialog, and locks and
            // hides the cursor. An empty LastDrawn means nothing more was drawn.
            Run("press Escape");
            Assert.False(GoldRainSettingsGUI.IsOpen);
            Assert.Contains("StreamForce = 4", ConfigText);
            Assert.True(H.GameMenu.m_menuDialog.GetComponent<CanvasGroup>().interactable);
            Assert.Equal(CursorLockMode.Locked, ZCursor.LockState);
            Assert.False(ZCursor.Visible);
            Assert.Empty(GUI.LastDrawn);
        }

        [Fact]
        public void SettingsControls_ChangeAndSaveEachSetting()
        {
            // To rebind, click the change button and let one frame pass so the click is not taken
            // as the new key, then press the key; it is saved at once.
            Run("show menu", "click Золотой", "click Изменить", "run 0.02", "press Semicolon");
            Assert.Equal(KeyCode.Semicolon, ModConfig.PeeHotkey.Value);
            Assert.Contains("PeeHotkey = Semicolon", ConfigText);
            // Semicolon is named with a layout hint in parentheses.
            Assert.Contains("Клавиша назначена: <color=#FFE600><b>; (русская ж)</b></color>", Out.ToString());
            // Starting a rebind and clicking the listening button cancels it, keeping Semicolon.
            Run("click Изменить", "run 0.02", "click Слушаю");
            Assert.Equal(KeyCode.Semicolon, ModConfig.PeeHotkey.Value);
            Assert.Contains("Button: ; (русская ж)  [Изменить]  {#EAE0D1}", GUI.LastDrawn);

            // Slider 1 sets StreamForce, where 4.26 rounds to 4.3. Slider 2 sets AudioVolume,
            // where 0.456 rounds to 0.46 and shows as 46%. The two toggle clicks turn
            // ShowNotifications and ModEnabled off, and the last two clicks open links through
            // Application.OpenURL.
            Run("click Hold", "slider 1 4.26", "slider 2 0.456", "click ВКЛ", "click Мод", "click Twitch", "click Хаб");
            Assert.Contains("Button: Удержание (Hold)  {#FFEA72}", GUI.LastDrawn);
            Assert.Contains("Label: Струя льется только пока вы удерживаете клавишу нажатой.", GUI.LastDrawn);
            Assert.Contains("Label: Громкость звука струи: 46%", GUI.LastDrawn);
            Assert.Equal((PeeMode.Hold, 4.3f, 0.46f, false, false),
                (ModConfig.PeeMode.Value, ModConfig.StreamForce.Value, ModConfig.AudioVolume.Value, ModConfig.ShowNotifications.Value, ModConfig.ModEnabled.Value));
            Assert.Contains("[Application] OpenURL https://www.twitch.tv/examplestreamer", Out.ToString());
            Assert.Contains("[Application] OpenURL https://streamer-hub.example/", Out.ToString());

            // Reset restores all six defaults.
            Run("click Сброс");
            Assert.Equal((KeyCode.P, PeeMode.Toggle, 3f, 0.35f, true, true),
                (ModConfig.PeeHotkey.Value, ModConfig.PeeMode.Value, ModConfig.StreamForce.Value, ModConfig.AudioVolume.Value, ModConfig.ShowNotifications.Value, ModConfig.ModEnabled.Value));
        }

        [Fact]
        public void SettingsPersist_SavedAndHandEditedValuesAreReadAtLoad()
        {
            // The close button saves, so a new host over the same folder reads 4.5 and Hold back.
            Run("show menu", "click Золотой", "slider 1 4.5", "click Hold", "click Закрыть");
            H = new Host(ConfigRoot);
            Assert.Equal((4.5f, PeeMode.Hold), (ModConfig.StreamForce.Value, ModConfig.PeeMode.Value));

            // A hand-written file with two entries: those two are read, the missing PeeMode falls
            // back to Toggle, and the new hotkey G works.
            System.IO.File.WriteAllText(System.IO.Path.Combine(ConfigRoot, "BepInEx", "config", "com.bralarix.goldrain.cfg"),
                "[Controls]\nPeeHotkey = G\n\n[Audio]\nAudioVolume = 0.8\n");
            H = new Host(ConfigRoot);
            Assert.Equal((KeyCode.G, 0.8f, PeeMode.Toggle), (ModConfig.PeeHotkey.Value, ModConfig.AudioVolume.Value, ModConfig.PeeMode.Value));
            Run("press G");
            Assert.True(Pc(H.LocalPlayer).IsPeeing);
        }
    }
}
