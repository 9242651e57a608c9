/*
 * Loads the mod and turns a hotkey into the local player's peeing state each frame. Awake stores
 * the singleton, binds the config and applies every Harmony patch in the assembly; OnDestroy
 * removes them. Update makes sure the living local player has a PeeController, reads the
 * configured key and mode, and changes the state through SetPeeing. Each SetPeeing call is paired
 * with PeeNetwork.SendPeeState. Input is ignored while the mod's settings, chat, console, text
 * input or menu is open, and a nested patch creates the settings GUI after Game.Start.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using GoldRain.Core;
using GoldRain.Network;
using GoldRain.UI;
using GoldRain.Configuration;
using HarmonyLib;
using UnityEngine;

namespace GoldRain
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class GoldRainPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.bralarix.goldrain";
        public const string ModName = "GoldRain";
        public const string ModVersion = "1.0.0";

        private Harmony _harmony;

        public static GoldRainPlugin Instance { get; private set; }
        /// <summary>
        /// Log reads Instance, so it only works once Awake has assigned it.
        /// </summary>
        public static ManualLogSource Log => Instance.Logger;

        private void Awake()
        {
            // Must come before the LogInfo call below, since Log goes through Instance.
            Instance = this;

            // Инициализация конфигурации
            ModConfig.Init(Config);

            // Инициализация Harmony патчей
            _harmony = new Harmony(ModGUID);
            // PatchAll applies every [HarmonyPatch] class in this assembly, including
            // Game_Start_Patch and the Menu patches in EscMenuButton.
            _harmony.PatchAll();

            Log.LogInfo($"[GoldRain] Мод v{ModVersion} успешно загружен и готов к работе.");
        }

        private void OnDestroy()
        {
            // Null-conditional, because _harmony stays null if ModConfig.Init threw before it was
            // created.
            _harmony?.UnpatchSelf();
        }

        [HarmonyPatch(typeof(Game), "Start")]
        private static class Game_Start_Patch
        {
            /// <summary>
            /// Runs after Game.Start finishes, so the settings GUI is created once a game session
            /// starts.
            /// </summary>
            static void Postfix()
            {
                GoldRainSettingsGUI.EnsureExists();
            }
        }

        private void Update()
        {
            // Глобальная проверка: если мод отключен в конфиге — отключаем мочеиспускание и выходим
            if (ModConfig.ModEnabled != null && !ModConfig.ModEnabled.Value)
            {
                // A null ModEnabled entry counts as enabled. When disabled, an active stream is
                // stopped and the stop is sent once, and the early return keeps the hotkey inert.
                var localPlayer = Player.m_localPlayer;
                if (localPlayer != null)
                {
                    var pc = localPlayer.GetComponent<PeeController>();
                    if (pc != null && pc.IsPeeing)
                    {
                        pc.SetPeeing(false);
                        PeeNetwork.SendPeeState(localPlayer, false);
                    }
                }
                return;
            }

            // Returning here leaves the state as it is. In hold mode, a key released while input
            // was blocked is caught later by the not-held check.
            if (IsInputBlocked()) return;

            var player = Player.m_localPlayer;
            if (player == null || player.IsDead()) return;

            // Инициализация контроллера, если его вдруг нет
            var controller = player.GetComponent<PeeController>();
            if (controller == null)
            {
                // Added lazily, so the controller appears on the first unblocked frame in which
                // the player is alive.
                controller = player.gameObject.AddComponent<PeeController>();
            }

            // Считывание клавиши из конфига
            KeyCode hotkey = ModConfig.PeeHotkey != null ? ModConfig.PeeHotkey.Value : KeyCode.P;
            // A null config entry falls back to P, and KeyCode.None switches the hotkey off
            // entirely.
            if (hotkey == KeyCode.None) return;

            // Toggle flips the state on each press. Any other mode value, or a null entry, gets
            // hold behaviour: press starts, release stops.
            if (ModConfig.PeeMode != null && ModConfig.PeeMode.Value == PeeMode.Toggle)
            {
                if (Input.GetKeyDown(hotkey))
                {
                    bool newState = !controller.IsPeeing;
                    controller.SetPeeing(newState);
                    PeeNetwork.SendPeeState(player, newState);
                }
            }
            else
            {
                if (Input.GetKeyDown(hotkey))
                {
                    // The guard stops a repeated start message from being sent while already
                    // peeing.
                    if (!controller.IsPeeing)
                    {
                        controller.SetPeeing(true);
                        PeeNetwork.SendPeeState(player, true);
                    }
                }
                else if (Input.GetKeyUp(hotkey))
                {
                    if (controller.IsPeeing)
                    {
                        controller.SetPeeing(false);
                        PeeNetwork.SendPeeState(player, false);
                    }
                }
                else if (controller.IsPeeing && !Input.GetKey(hotkey))
                {
                    // Защита на случай Alt-Tab
                    controller.SetPeeing(false);
                    PeeNetwork.SendPeeState(player, false);
                }
            }
        }

        /// <summary>
        /// Any one open overlay blocks input. Console resolves to the game's global type, not
        /// System.Console, because global namespace members are looked up before using directives.
        /// </summary>
        private static bool IsInputBlocked()
        {
            // Блокируем если открыты настройки
            if (GoldRainSettingsGUI.IsOpen) return true;
            // Блокируем если открыт чат
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            // Блокируем если открыта консоль
            if (Console.IsVisible()) return true;
            // Блокируем если открыт ввод
            if (TextInput.IsVisible()) return true;
            // Блокируем если открыто меню
            if (Menu.IsVisible()) return true;
            return false;
        }
    }
}
