/*
 * Probes the thresholds and branches behind the feature tests: which colliders end the arc, the
 * health and movement tolerances, and hit spacing shared by all targets. It also covers drip
 * timing and death, who reads the stored flag, rebind cancelling, slider dead zones and the
 * generated clip. Wall adds a 1 by 1 by 0.1 m box collider half a metre up, at a given z, on a
 * named layer.
 */
using GoldRain.Configuration;
using GoldRain.Core;
using GoldRain.Network;
using GoldRain.UI;
using UnityEngine;
using Xunit;

namespace GoldRain.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : HostTest
    {
        private static void Wall(string name, string layer, Transform parent, float z)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
            go.transform.SetParent(parent, false);
            // Set after parenting, so z is in world space even under the player.
            go.transform.position = new Vector3(0f, 0.5f, z);
            go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.1f);
        }

        [Fact]
        public void Arc_SkipsOwnCollidersAndOtherLayers_StopsAtTheFirstHit()
        {
            // A wall in the player's own hierarchy and one on the UI layer are both ignored, so
            // the end stays at 1.73 m.
            Wall("Shield", "character", H.LocalPlayer.transform, 1.0f);
            Wall("Glass", "UI", null, 1.2f);
            Run("press P", "run 0.3");
            Assert.Equal(1.73f, Line(H.LocalPlayer).GetPosition(19).z, 1);

            Wall("Far", "piece", null, 1.5f);
            Wall("Near", "Default", null, 1.3f);
            Run("run 0.02");
            LineRenderer line = Line(H.LocalPlayer);
            // Of the two walls on hit layers the nearer wins; the end at 1.25 is its front face,
            // which is 1.3 minus half the 0.1 depth.
            Assert.Equal(1.25f, line.GetPosition(19).z, 2);
            // Points after the hit repeat it, so point 18 equals point 19.
            Assert.Equal(line.GetPosition(19), line.GetPosition(18));
        }

        [Fact]
        public void Health_ToleratesOnePoint_BaselineOnlyRises()
        {
            // A 0.5 drop is tolerated, and healing back to 100 keeps the baseline there.
            Run("press P", "set health 99.5", "run 0.02", "set health 100", "run 0.02");
            Assert.True(Pc(H.LocalPlayer).IsPeeing);
            // 99.6 and 99.2 are within one point of 100; 98.8 is 1.2 below and stops the stream.
            Run("set health 99.6", "run 0.02", "set health 99.2", "run 0.02");
            Assert.True(Pc(H.LocalPlayer).IsPeeing);
            Run("set health 98.8", "run 0.02");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);

            // Healing to 105 mid-stream raises the baseline, so 103.9, which is 1.1 below it,
            // stops the stream.
            Run("set health 100", "press P", "set health 105", "run 0.02", "set health 103.9", "run 0.02");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);
        }

        [Fact]
        public void Movement_KeyNeedsOverPointSix_WithoutKeyOverOnePointThree_VerticalLimits()
        {
            // 1.0 m/s without a key and 0.5 with Forward are under 1.3 and 0.6; 2.7 up and 3.9
            // down stay below the 3 and 4.1 that stop the stream elsewhere.
            Run("press P", "set velocity 0 0 1.0", "run 0.02", "move Forward", "set velocity 0 0 0.5", "run 0.02");
            Run("move", "set velocity 0 2.7 0", "run 0.02", "set velocity 0 -3.9 0", "run 0.02");
            Assert.True(Pc(H.LocalPlayer).IsPeeing);
        }

        [Fact]
        public void HitSpacing_IsSharedByPlayersAndCreatures()
        {
            // The player hit at 0.5 s starts the spacing. 0.8 s later the creature is still dry,
            // and 1.0 s after that it is wet; only the player hit sent an RPC.
            Run("run 1.5", "aim 37.6", "press P", "run 0.5");
            Assert.True(Wet(H.OtherPlayer));
            Run("aim -37.6", "run 0.8");
            Assert.False(Wet(H.Creature));
            Run("run 1.0");
            Assert.True(Wet(H.Creature));
            Assert.Equal(1, Count("RPC_GoldRain_PeeHit"));
        }

        [Fact]
        public void Drip_KeepsTheLongerTime_EndsOnDeath_SkipsTheDead()
        {
            // Apply with 20 s, then a 15 s hit: the longer time holds past 16 s and ends by 20.1
            // s.
            GoldPeeWetDrip.Apply(H.LocalPlayer, 20f);
            Run("other hit", "run 16");
            Assert.NotNull(H.LocalPlayer.GetComponent<GoldPeeWetDrip>());
            Run("run 4.1");
            Assert.Null(H.LocalPlayer.GetComponent<GoldPeeWetDrip>());

            // Death ends the drip, and Apply on a dead character adds nothing and leaves it dry.
            Run("other hit", "set dead", "run 0.02");
            Assert.Null(H.LocalPlayer.GetComponent<GoldPeeWetDrip>());
            H.OtherPlayer.m_dead = true;
            GoldPeeWetDrip.Apply(H.OtherPlayer);
            Assert.Null(H.OtherPlayer.GetComponent<GoldPeeWetDrip>());
            Assert.False(Wet(H.OtherPlayer));
        }

        [Fact]
        public void StoredState_IsNotReadBackByTheOwner_RemoteStopsOnSwimmingAreLocal()
        {
            // The owner only writes the flag; setting it directly does not start the local stream.
            H.LocalPlayer.GetComponent<ZNetView>().GetZDO().Set(PeeNetwork.ZDO_PEE_KEY, true);
            Run("run 0.1");
            Assert.False(Pc(H.LocalPlayer).IsPeeing);

            Run("other stream on", "run 0.1");
            // A remote player who is swimming has their stream stopped here, without any RPC.
            H.OtherPlayer.m_swimming = true;
            Run("run 0.02");
            Assert.False(Pc(H.OtherPlayer).IsPeeing);
            Assert.DoesNotContain("[RPC]", Out.ToString());
        }

        [Fact]
        public void Rebinding_SkipsItsFirstFrame_EscapeOrASecondClickCancels_NamesFallBackToTheEnum()
        {
            // No frame passes after the click, so the press falls in the skipped frame and is
            // ignored.
            Run("show menu", "click Золотой", "click Изменить", "press Semicolon");
            Assert.Equal(KeyCode.P, ModConfig.PeeHotkey.Value);
            // Escape cancels the rebind but leaves the window open.
            Run("press Escape");
            Assert.True(GoldRainSettingsGUI.IsOpen);
            Run("window");
            Assert.Contains("Button: P  [Изменить]  {#EAE0D1}", GUI.LastDrawn);

            // Clicking the listening button cancels, so the later press is ignored.
            Run("click Изменить", "click Слушаю", "run 0.02", "press Semicolon");
            Assert.Equal(KeyCode.P, ModConfig.PeeHotkey.Value);

            // G has no special name, so the enum name is shown.
            Run("click Изменить", "run 0.02", "press G");
            Assert.Equal(KeyCode.G, ModConfig.PeeHotkey.Value);
            Assert.Contains("Клавиша назначена: <color=#FFE600><b>G</b></color>", Out.ToString());

            // Escape closes the window, but with the inventory open the cursor stays unlocked.
            Run("show inventory", "press Escape");
            Assert.False(GoldRainSettingsGUI.IsOpen);
            Assert.Equal(CursorLockMode.None, ZCursor.LockState);
        }

        [Fact]
        public void Sliders_IgnoreSmallMoves()
        {
            ModConfig.StreamForce.Value = 3.02f;
            ModConfig.AudioVolume.Value = 0.352f;
            // Moves of 0.04 and 0.006 are ignored; 3.08 is 0.06 away from 3.02, so it is taken and
            // rounds to 3.1.
            Run("show menu", "click Золотой", "slider 1 3.06", "slider 2 0.358");
            Assert.Equal((3.02f, 0.352f), (ModConfig.StreamForce.Value, ModConfig.AudioVolume.Value));
            Run("slider 1 3.08");
            Assert.Equal(3.1f, ModConfig.StreamForce.Value);
        }

        [Fact]
        public void GeneratedSound_IsTwoSecondsMono_ItsEndFadesIntoItsStart()
        {
            // 88200 mono samples at 44100 Hz make 2 s; the last sample must match sample 4409 and
            // be non-zero.
            Run("press P");
            AudioClip clip = H.LocalPlayer.GetComponentInChildren<AudioSource>().clip;
            Assert.Equal((88200, 1, 44100), (clip.samples, clip.channels, clip.frequency));
            var data = new float[clip.samples];
            clip.GetData(data, 0);
            Assert.Equal(data[4409], data[88199], 3);
            Assert.NotEqual(0f, data[88199]);
        }
    }
}
