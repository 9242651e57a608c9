/*
 * Holds the plug-in's settings as static entries bound to a BepInEx config file. Init binds six
 * entries in four sections, General, Controls, Stream and Audio, each keeping any value already in
 * the file, then saves so the file lists every entry with its description; Save does nothing
 * before Init.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace GoldRain.Configuration
{
    public enum PeeMode
    {
        Toggle,
        Hold
    }

    /// <summary>
    /// The plug-in's settings. The entries stay null until Init binds them.
    /// </summary>
    public static class ModConfig
    {
        /// <summary>
        /// Kept so Save can write later changes.
        /// </summary>
        private static ConfigFile s_config;

        public static ConfigEntry<bool> ModEnabled;
        public static ConfigEntry<KeyCode> PeeHotkey;
        public static ConfigEntry<PeeMode> PeeMode;
        public static ConfigEntry<float> StreamForce;
        public static ConfigEntry<float> AudioVolume;
        public static ConfigEntry<bool> ShowNotifications;

        public static void Init(ConfigFile config)
        {
            s_config = config;

            ModEnabled = config.Bind("General", "ModEnabled", true, "Включает или отключает мод.");
            ShowNotifications = config.Bind("General", "ShowNotifications", true, "Показывать уведомления на экране.");
            PeeHotkey = config.Bind("Controls", "PeeHotkey", KeyCode.P, "Клавиша мочеиспускания.");
            PeeMode = config.Bind("Controls", "PeeMode", Configuration.PeeMode.Toggle, "Toggle — нажатие включает и выключает, Hold — пока клавиша удерживается.");
            // The ranges 1 to 5 and 0 to 1 are only in the descriptions; Bind sets no acceptable
            // range, so any value in the file is taken.
            StreamForce = config.Bind("Stream", "StreamForce", 3.0f, "Сила струи (скорость дуги), от 1 до 5.");
            AudioVolume = config.Bind("Audio", "AudioVolume", 0.35f, "Громкость звука струи, от 0 до 1.");

            Save();
        }

        public static void Save()
        {
            s_config?.Save();
        }
    }
}
