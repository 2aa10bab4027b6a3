/*
 * Plain stand-in for the Unity engine: physics as axis-aligned boxes. Colliders report bounds (the
 * box around a turned collider), overlap and cast queries return colliders nearest first (casts
 * only those on the layers of their mask), a CharacterController slides against solid colliders
 * and stands on them, and trigger enter/exit messages are sent on each fixed step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 min, max;
        public Bounds(Vector3 center, Vector3 size) { min = center - size / 2; max = center + size / 2; }
        public Vector3 center => (min + max) / 2;
        public bool Intersects(Bounds o) => min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
        public Vector3 ClosestPoint(Vector3 p) => Vector3.Max(min, Vector3.Min(max, p));
        public Bounds Expanded(float by) => new() { min = min - Vector3.one * by, max = max + Vector3.one * by };
        /// <summary>The axis-aligned box around a box of that size turned about its center.</summary>
        internal static Bounds Turned(Vector3 center, Vector3 size, Quaternion turn) =>
            new(center, Abs(turn * Vector3.right) * size.x + Abs(turn * Vector3.up) * size.y + Abs(turn * Vector3.forward) * size.z);
        internal static Vector3 Abs(Vector3 v) => new(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        /// <summary>Distance along a unit ray to the box, or null when it misses.</summary>
        public float? Cast(Vector3 origin, Vector3 dir)
        {
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(dir[i]) < 1e-6f) { if (origin[i] < min[i] || origin[i] > max[i]) return null; continue; }
                float a = (min[i] - origin[i]) / dir[i], b = (max[i] - origin[i]) / dir[i];
                near = MathF.Max(near, MathF.Min(a, b)); far = MathF.Min(far, MathF.Max(a, b));
            }
            return near <= far ? near : null;
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public Vector3 center;
        protected abstract Vector3 Size { get; }
        public Bounds bounds => Bounds.Turned(transform.TransformPoint(center), Vector3.Scale(Size, Bounds.Abs(transform.lossyScale)), transform.rotation);
        public Vector3 ClosestPointOnBounds(Vector3 p) => bounds.ClosestPoint(p);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        protected override Vector3 Size => size;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        protected override Vector3 Size => Vector3.one * radius * 2;
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f, height = 2f;
        public bool isGrounded { get; private set; }
        protected override Vector3 Size => new(radius * 2, height, radius * 2);

        /// <summary>Moves axis by axis; a step into a solid collider (touching is not) is dropped, a fall lands on its top.</summary>
        public void Move(Vector3 motion)
        {
            isGrounded = false;
            for (int axis = 0; axis < 3; axis++)
            {
                if (motion[axis] == 0) continue;
                Vector3 step = Vector3.zero;
                step[axis] = motion[axis];
                transform.position += step;
                Collider[] blocking = Physics.Solids().Where(c => !c.transform.IsChildOf(transform) && c.bounds.Intersects(bounds.Expanded(-0.001f))).ToArray();
                if (blocking.Length == 0) continue;
                if (axis == 1 && motion.y < 0)
                {
                    transform.position += Vector3.up * (blocking.Max(c => c.bounds.max.y) - bounds.min.y);
                    isGrounded = true;
                }
                else transform.position -= step;
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class LayerMask
    {
        // The engine's built-in layers, then the one that the game names at the first free index.
        private static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Camera Passable" };
        public static int NameToLayer(string name) => Array.IndexOf(_names, name);
    }

    public static class Physics
    {
        internal static IEnumerable<Collider> All() => Object.FindObjectsOfType<Collider>().Where(c => c.enabled);
        internal static IEnumerable<Collider> Solids() => All().Where(c => !c.isTrigger);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Bounds box = Bounds.Turned(center, halfExtents * 2f, orientation);
            return Nearest(All().Where(c => c.bounds.Intersects(box)), center);
        }

        /// <summary>
        /// Distance is measured to each collider's axis-aligned bounds, not to its real shape as in
        /// Unity, so a turned or round collider can be found from farther off.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 center, float radius) =>
            Nearest(All().Where(c => (c.bounds.ClosestPoint(center) - center).magnitude <= radius), center);

        private static Collider[] Nearest(IEnumerable<Collider> found, Vector3 from) =>
            found.OrderBy(c => (c.bounds.ClosestPoint(from) - from).sqrMagnitude).ToArray();

        /// <summary>
        /// The default mask of -1 includes the Ignore Raycast layer, which Unity's default mask
        /// leaves out.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask = -1) =>
            SphereCast(origin, 0f, direction, out hit, maxDistance, layerMask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask = -1)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider c in All().Where(c => (layerMask >> c.gameObject.layer & 1) != 0)) // triggers too, as by default in the engine
            {
                // The ray is tested against the box grown by the radius on every side, so a sphere
                // cast near an edge or corner hits sooner than Unity's swept sphere would.
                float? d = c.bounds.Expanded(radius).Cast(origin, dir);
                if (d > 0 && d.Value <= maxDistance && d.Value < best) // a collider the cast starts in is not hit
                {
                    best = d.Value;
                    hit = new RaycastHit { distance = d.Value, collider = c, point = c.bounds.ClosestPoint(origin + dir * d.Value) };
                }
            }
            return hit.collider != null;
        }

        private static HashSet<(Collider, Collider)> _touching = new();

        internal static void StepTriggers()
        {
            Collider[] all = All().ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = 0; j < all.Length; j++)
                    if (all[i].isTrigger && i != j && all[i].gameObject != all[j].gameObject && all[i].bounds.Intersects(all[j].bounds))
                        now.Add((all[i], all[j]));
            foreach (var (trigger, other) in now.Except(_touching)) Message("OnTriggerEnter", trigger, other);
            foreach (var (trigger, other) in _touching.Except(now)) Message("OnTriggerExit", trigger, other);
            _touching = now;
        }

        private static void Message(string message, Collider trigger, Collider other)
        {
            if (trigger == null || other == null) return;
            foreach (Component c in trigger.gameObject._components.ToList()) Engine.Send(c, message, other);
            foreach (Component c in other.gameObject._components.ToList()) Engine.Send(c, message, trigger);
        }
    }
}
