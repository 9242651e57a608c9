// Stand-in for the game's own assembly: its network objects for one peer in one process. An RPC
// sent to everybody runs this peer's own handler at once; the host delivers RPCs from other
// players with HandleRPC.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct ZDOID : IEquatable<ZDOID>
{
    public ZDOID(uint id)
    {
        ID = id;
    }

    public uint ID { get; }

    public bool Equals(ZDOID other) => ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => (int)ID;
    public override string ToString() => "ZDOID:" + ID;
}

public class ZDO
{
    private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

    public ZDO(ZDOID uid)
    {
        m_uid = uid;
    }

    public ZDOID m_uid;

    public void Set(string name, bool value)
    {
        m_bools[name] = value;
    }

    public bool GetBool(string name, bool defaultValue = false)
    {
        return m_bools.TryGetValue(name, out bool value) ? value : defaultValue;
    }
}

public class ZNetView : MonoBehaviour
{
    public static long Everybody = 0L;
    private static uint s_nextId = 1;

    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();
    private ZDO m_zdo;

    /// <summary>
    /// Set by the host: this peer owns the object.
    /// </summary>
    public bool m_owner;

    private void Awake()
    {
        m_zdo = new ZDO(new ZDOID(s_nextId++));
    }

    public bool IsOwner() => m_owner;
    public ZDO GetZDO() => m_zdo;

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name] = (sender, args) => f(sender, (T)args[0]);
    }

    public void InvokeRPC(long targetPeerID, string method, params object[] parameters)
    {
        System.Console.WriteLine($"[RPC] {method}({string.Join(", ", parameters)}) -> {(targetPeerID == Everybody ? "everybody" : targetPeerID.ToString())} from {name}");
        if (m_functions.TryGetValue(method, out Action<long, object[]> f)) f(0L, parameters);
    }

    /// <summary>
    /// Host side: an RPC that arrives from another peer on this view.
    /// </summary>
    public void HandleRPC(long sender, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method, out Action<long, object[]> f)) f(sender, parameters);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name)
    {
        return m_prefabs.FirstOrDefault(p => p != null && p.name == name);
    }

    public GameObject FindInstance(ZDOID id)
    {
        ZNetView view = Resources.FindObjectsOfTypeAll<ZNetView>().FirstOrDefault(v => v.GetZDO().m_uid.Equals(id));
        return view != null ? view.gameObject : null;
    }
}
