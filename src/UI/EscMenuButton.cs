/*
 * Adds a "Золотой Дождь" entry to the ESC menu by cloning the menu's settings button. Postfixes on
 * Menu.Start and Menu.Update both call EnsureButton. It returns early while s_buttonObj still
 * refers to a live clone, and Unity treats a destroyed clone as null, so the button is rebuilt on
 * the next Update. The clone gets a new click handler that creates and toggles the settings
 * window, loses its localization components and gets its label replaced.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace GoldRain.UI
{
    public static class EscMenuButton
    {
        /// <summary>
        /// Unity's overloaded == makes this compare equal to null once the clone is destroyed,
        /// which lets EnsureButton build it again.
        /// </summary>
        private static GameObject s_buttonObj;

        public static void EnsureButton(Menu menu)
        {
            if (menu == null || menu.m_settingsButton == null) return;
            if (s_buttonObj != null) return;

            Transform parent = menu.m_settingsButton.transform.parent;
            if (parent == null) return;

            try
            {
                // Instantiate copies the whole hierarchy, including the settings button's
                // listeners and localization scripts; both are replaced below.
                s_buttonObj = UnityEngine.Object.Instantiate(menu.m_settingsButton.gameObject, parent);
                s_buttonObj.name = "GoldRain_MenuButton";

                // Ставим кнопку сразу после кнопки настроек
                int settingsIndex = menu.m_settingsButton.transform.GetSiblingIndex();
                // Example: if settings sits at index 3, the clone goes to 4 and later entries
                // shift down by one.
                s_buttonObj.transform.SetSiblingIndex(settingsIndex + 1);

                // Переназначаем onClick
                Button btn = s_buttonObj.GetComponent<Button>();
                if (btn != null)
                {
                    // A fresh event object drops the copied listeners, so a click does not also
                    // open the game settings.
                    btn.onClick = new Button.ButtonClickedEvent();
                    btn.onClick.AddListener(() =>
                    {
                        // EnsureExists runs first so Instance is set before Toggle; the ?. still
                        // skips the call if it is null.
                        GoldRainSettingsGUI.EnsureExists();
                        GoldRainSettingsGUI.Instance?.Toggle();
                    });
                }

                // Подавляем локализацию (перезапись текста мода локализацией)
                var mbs = s_buttonObj.GetComponentsInChildren<MonoBehaviour>(true);
                foreach (var mb in mbs)
                {
                    // A type-name match on "localize", in any case, catches localization scripts
                    // that could overwrite the new label. Destroy is deferred until the end of the
                    // frame.
                    if (mb != null && mb.GetType().Name.ToLower().Contains("localize"))
                    {
                        UnityEngine.Object.Destroy(mb);
                    }
                }

                // Заменяем текст
                var tmpText = s_buttonObj.GetComponentInChildren<TMPro.TMP_Text>();
                // A TMP label gets a rich-text colour; the legacy Text fallback gets plain text.
                if (tmpText != null)
                {
                    tmpText.text = "<color=#FFE600>Золотой Дождь</color>";
                }
                else
                {
                    var uiText = s_buttonObj.GetComponentInChildren<Text>();
                    if (uiText != null)
                    {
                        uiText.text = "Золотой Дождь";
                    }
                }

                // Обновляем лейаут
                if (menu.menuEntriesParent != null)
                {
                    // Forces the layout group to place the inserted entry now instead of on a
                    // later layout pass.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(menu.menuEntriesParent);
                }
            }
            catch (Exception ex)
            {
                // If the exception comes after Instantiate, s_buttonObj already holds the clone,
                // so later calls return early.
                Debug.LogWarning($"[GoldRain] Не удалось добавить кнопку в ESC меню: {ex.Message}");
            }
        }

        [HarmonyPatch(typeof(Menu), "Start")]
        private static class Menu_Start_Patch
        {
            private static void Postfix(Menu __instance)
            {
                EnsureButton(__instance);
            }
        }

        [HarmonyPatch(typeof(Menu), "Update")]
        private static class Menu_Update_Patch
        {
            /// <summary>
            /// Called every frame; while the clone exists it costs only the early-return checks.
            /// </summary>
            private static void Postfix(Menu __instance)
            {
                EnsureButton(__instance);
            }
        }
    }
}
