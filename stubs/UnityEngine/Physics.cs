// Stand-in for the Unity engine: ray casts against box colliders that are axis-aligned in world
// space, with a fixed table of layer names.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only BoxCollider can be hit, and its box uses the object's world position but ignores
    /// rotation and scale, unlike Unity, which orients and scales it with the transform. Layer
    /// names come from a fixed table, not from project settings.
    /// </summary>
    public class Collider : Component
    {
        internal virtual bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 c = transform.position + center;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            float[] min = { c.x - size.x / 2f, c.y - size.y / 2f, c.z - size.z / 2f };
            float[] max = { c.x + size.x / 2f, c.y + size.y / 2f, c.z + size.z / 2f };
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i];
                float t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = i;
                }
                exit = Math.Min(exit, t2);
            }
            // A ray that starts inside the box does not hit it, as in the engine.
            if (enterAxis < 0 || enter < 0f || enter > exit || enter > maxDistance) return false;
            float[] n = new float[3];
            n[enterAxis] = d[enterAxis] > 0f ? -1f : 1f;
            hit = new RaycastHit(origin + direction * enter, new Vector3(n[0], n[1], n[2]), enter, this);
            return true;
        }
    }

    public struct RaycastHit
    {
        public RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.collider = collider;
        }

        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float distance { get; }
        public Collider collider { get; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (Object obj in Object.s_live.ToArray())
            {
                if (obj is Collider col && (layerMask & (1 << col.gameObject.layer)) != 0
                    && col.Raycast(origin, dir, maxDistance, out RaycastHit hit))
                {
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }
    }

    public static class LayerMask
    {
        private static readonly string[] s_layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "character", "piece", "terrain", "", "", "character_net"
        };

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_layers, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
