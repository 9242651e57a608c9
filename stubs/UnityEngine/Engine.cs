// Stand-in for the Unity engine: the host side of the player loop, which the example and the tests
// call in place of the engine's own main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// One frame: Start once for new behaviours, then Update, LateUpdate and OnGUI on every
        /// live, enabled behaviour, found by name as the engine does.
        /// </summary>
        public static void RunFrame(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour mb in Live())
            {
                if (mb.m_started) continue;
                mb.m_started = true;
                Messages.Send(mb, "Start");
            }
            foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "Update");
            foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "LateUpdate");
            // A click is handled in an event pass of its own, then the repaint pass draws its result.
            for (int pass = GUI.HasPendingInput ? 2 : 1; pass > 0; pass--)
            {
                GUI.BeginPass();
                foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "OnGUI");
                GUI.EndPass();
            }
            Input.EndFrame();
        }

        public static void RunSeconds(float seconds, float deltaTime = 0.02f)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds / deltaTime); i++) RunFrame(deltaTime);
        }

        /// <summary>
        /// Destroys every object, so that the next scene starts empty.
        /// </summary>
        public static void Reset()
        {
            foreach (Object obj in Object.s_live.ToArray())
            {
                if (obj is GameObject go && go.transform.parent == null) Object.Destroy(go);
            }
            foreach (Object obj in Object.s_live.ToArray()) Object.Destroy(obj);
            Time.time = 0f;
            Input.Clear();
            GUI.Clear();
        }

        private static IEnumerable<MonoBehaviour> Live()
        {
            foreach (MonoBehaviour mb in Object.s_live.OfType<MonoBehaviour>().ToArray())
            {
                if (mb != null && mb.enabled) yield return mb;
            }
        }
    }

    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Send(Component target, string message)
        {
            Type type = target.GetType();
            if (!s_methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_methods[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }
    }
}
