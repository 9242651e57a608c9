using HarmonyLib;
using UnityEngine;
using GoldRain.Core;

namespace GoldRain.Network
{
    /// <summary>
    /// Carries the stream state and hits between clients. State goes out both as an RPC for players
    /// already present and as a ZDO value that players arriving later read.
    /// </summary>
    public static class PeeNetwork
    {
        public const string RPC_PEE_NAME = "RPC_GoldRain_Pee";
        public const string RPC_PEE_HIT = "RPC_GoldRain_PeeHit";
        /// <summary>
        /// Stored on the acting player's own ZDO. Observers check it every frame and follow its
        /// changes.
        /// </summary>
        public const string ZDO_PEE_KEY = "GoldRain_IsPeeing";

        public static ZNetView GetZNetView(Player player)
        {
            return player != null ? player.GetComponent<ZNetView>() : null;
        }

        // Отправка попадания струей против другого игрока
        public static void SendPeeHit(Player targetPlayer)
        {
            if (targetPlayer == null)
            {
                return;
            }

            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null)
            {
                return;
            }

            ZNetView localZNet = GetZNetView(localPlayer);
            // Only the owner of the local player's view sends, so a hit always originates from the
            // client controlling the acting player.
            if (localZNet == null || !localZNet.IsOwner())
            {
                return;
            }

            // Receivers look the target up by this ID, so a client that hasn't loaded the target
            // shows no drops. If the RPC also runs here, the second Apply only refreshes, because
            // Refresh keeps the larger remaining time.
            ZDOID targetZDOID = targetPlayer.GetZDOID();

            // Отправляем RPC всем, чтобы на всех клиентах (включая цель) появились капли намокания
            localZNet.InvokeRPC(ZNetView.Everybody, RPC_PEE_HIT, targetZDOID);

            // Немедленно применяем локально (для офлайн-игры и для избежания задержек)
            GoldPeeWetDrip.Apply(targetPlayer);
        }

        // Локальный вызов для активации анимации и синхронизации
        public static void SendPeeState(Player player, bool state)
        {
            ZNetView znv = GetZNetView(player);
            if (znv == null)
            {
                return;
            }

            // Only the owner writes state, and calls from non-owners do nothing. Observers learn
            // the state from the RPC or from the ZDO.
            if (znv.IsOwner())
            {
                // Отправляем RPC на всех
                znv.InvokeRPC(ZNetView.Everybody, RPC_PEE_NAME, state);

                // Обновляем состояние в ZDO для игроков, входящих позже
                ZDO zdo = znv.GetZDO();
                if (zdo != null)
                {
                    zdo.Set(ZDO_PEE_KEY, state);
                }
            }
        }

        // Регистрация RPC
        public static void RegisterRPC(Player player)
        {
            ZNetView znv = GetZNetView(player);
            if (znv == null)
            {
                return;
            }

            // The handler captures this player, so it drives the controller of the player whose
            // view received the RPC.
            znv.Register<bool>(RPC_PEE_NAME, (sender, state) =>
            {
                PeeController pc = player.GetComponent<PeeController>();
                if (pc == null)
                {
                    pc = player.gameObject.AddComponent<PeeController>();
                }
                if (pc != null)
                {
                    pc.SetPeeing(state); // Запускаем/останавливаем анимацию
                }
            });

            znv.Register<ZDOID>(RPC_PEE_HIT, (sender, targetID) =>
            {
                GameObject go = ZNetScene.instance?.FindInstance(targetID);
                if (go != null)
                {
                    Player p = go.GetComponent<Player>();
                    if (p != null)
                    {
                        // Создаем локальный эффект капель
                        GoldPeeWetDrip.Apply(p);

                        // Сообщение жертве на клиенте жертвы
                        if (p == Player.m_localPlayer)
                        {
                            // Shown only on the target's own client. Other clients only see the
                            // drops.
                            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "<color=#FFE600>Вас обмочили! (Золотой дождь)</color>");
                        }
                    }
                }
            });

            // Проверяем состояние в ZDO при входе игрока
            CheckLateJoinSync(player);
        }

        // Проверка синхронизации при входе опоздавших игроков
        public static void CheckLateJoinSync(Player player)
        {
            ZNetView znv = GetZNetView(player);
            if (znv == null)
            {
                return;
            }

            // Owners write this key and never read it back.
            if (znv.IsOwner())
            {
                // Владелец сам инициализирует состояние в ZDO
                return; 
            }

            // На клиентах-наблюдателях проверяем ZDO
            ZDO zdo = znv.GetZDO();
            if (zdo != null)
            {
                bool isPeeing = zdo.GetBool(ZDO_PEE_KEY, false);
                PeeController pc = player.GetComponent<PeeController>();
                if (pc != null)
                {
                    // This runs every frame from the Update patch, so SetPeeing is called only
                    // when the stored state changes. The RPC comes before the stored state, which
                    // must not undo it.
                    if (pc.LastStoredState != isPeeing)
                    {
                        pc.LastStoredState = isPeeing;
                        pc.SetPeeing(isPeeing);
                    }
                }
                else if (isPeeing)
                {
                    // A controller is added only for a stored true state. A missing controller
                    // already means not peeing here.
                    pc = player.gameObject.AddComponent<PeeController>();
                    pc.LastStoredState = true;
                    pc.SetPeeing(true);
                }
            }
        }

        [HarmonyPatch(typeof(Player), "Awake")]
        private static class Player_Awake_Patch
        {
            private static void Postfix(Player __instance)
            {
                // Runs for every player instance, remote ones included, so each client can receive
                // RPCs on every player's view.
                RegisterRPC(__instance);
            }
        }

        /// <summary>
        /// Runs every frame for every player, which is how late joiners converge on the stored
        /// state.
        /// </summary>
        [HarmonyPatch(typeof(Player), "Update")]
        private static class Player_Update_Patch
        {
            private static void Postfix(Player __instance)
            {
                // Периодическая проверка синхронизации писающих игроков (например, при подключении)
                CheckLateJoinSync(__instance);
            }
        }
    }
}
