// Stand-in for the game's own assembly: characters whose state the host sets in plain fields, and
// their status effects.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    private readonly SEMan m_seman = new SEMan();

    public float m_health = 100f;
    public bool m_dead;
    public bool m_swimming;
    public bool m_running;
    public bool m_inAttack;
    public bool m_inDodge;
    public Vector3 m_velocity;
    public Vector3 m_lookDir = Vector3.forward;

    public SEMan GetSEMan() => m_seman;
    public ZDOID GetZDOID() => GetComponent<ZNetView>().GetZDO().m_uid;
    public bool IsDead() => m_dead;
    public float GetHealth() => m_health;
    public bool IsSwimming() => m_swimming;
    public Vector3 GetVelocity() => m_velocity;
    public bool IsRunning() => m_running;
    public bool InAttack() => m_inAttack;
    public bool InDodge() => m_inDodge;
    public Vector3 GetLookDir() => m_lookDir;
}

public class Humanoid : Character
{
    public bool m_handItemsHidden;

    public void HideHandItems(bool onlyRightHand, bool animation)
    {
        m_handItemsHidden = true;
    }

    private void ShowHandItems(bool onlyRightHand, bool animation)
    {
        m_handItemsHidden = false;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    private void Awake()
    {
        // The game sets up the player here; the plug-in patches it to register its RPCs.
    }

    private void Update()
    {
        // The game reads the player's input here; the plug-in patches it to check the stored state.
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
    }
}

public class SEMan
{
    private readonly HashSet<int> m_effects = new HashSet<int>();

    public void AddStatusEffect(int nameHash, bool resetTime = false)
    {
        m_effects.Add(nameHash);
    }

    public bool HaveStatusEffect(int nameHash) => m_effects.Contains(nameHash);
}

public static class StringExtensionMethods
{
    /// <summary>
    /// The same number for the same text in every run (FNV-1a).
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }
}
