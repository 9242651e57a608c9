// Stand-in for the Unity engine: time, screen, logging, resources, the animator's bones and the
// small types the plug-in touches.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Time values are set by the host. Screen always reports 1920 by 1080 rather than the real
    /// display. OpenURL and the Debug calls only write a line to the console, so no page opens and
    /// nothing reaches an editor log.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            System.Console.WriteLine("[Application] OpenURL " + url);
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            System.Console.WriteLine("[Warning] " + message);
        }

        public static void LogException(System.Exception exception)
        {
            System.Console.WriteLine("[Exception] " + exception);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.s_live.OfType<T>().ToArray();
        }
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        Spine = 7,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<HumanBodyBones, Transform> m_bones = new Dictionary<HumanBodyBones, Transform>();

        /// <summary>
        /// An animator whose host assigned bones has a humanoid avatar.
        /// </summary>
        public bool isHuman => m_bones.Count > 0;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return m_bones.TryGetValue(humanBoneId, out Transform bone) ? bone : null;
        }

        public void SetBoneTransform(HumanBodyBones humanBoneId, Transform bone)
        {
            m_bones[humanBoneId] = bone;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight
    }
}
