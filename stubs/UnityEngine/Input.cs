// Stand-in for the Unity engine (UnityEngine): input and physics. Input is a device stand-in: its state is what a
// driver or a test sets; nothing is pressed otherwise. Physics is plain: sphere raycasts and a rigidbody's spin,
// stepped at Time.fixedDeltaTime.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        UpArrow = 273, DownArrow = 274,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9
    }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly bool[] mouseButtons = new bool[3];

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);
        public static bool GetMouseButton(int button) => mouseButtons[button];
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key); else held.Remove(key);
        }

        public static void SetMouseButton(int button, bool down) => mouseButtons[button] = down;
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
        }
    }

    public class Collider : Component
    {
        /// <summary>
        /// Never a hit here; Unity's Collider.Raycast tests the collider's own shape.
        /// </summary>
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Vector3 c = transform.localToWorldMatrix.MultiplyPoint(center);
            // Local scale only; Unity scales the radius by the largest absolute lossy (world)
            // scale.
            Vector3 s = transform.localScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - (Vector3.Dot(oc, oc) - r * r);
            if (disc < 0f) return false;
            float root = (float)Math.Sqrt(disc), t = -b - root;
            if (t < 0f) t = -b + root;
            if (t < 0f || t > maxDistance) return false;
            hitInfo.distance = t;
            hitInfo.point = ray.GetPoint(t);
            return true;
        }
    }

    public class Rigidbody : Component
    {
        private Vector3 pendingAcceleration;

        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;

        /// <summary>
        /// The mode is ignored; in Unity, Force and Impulse torques are divided by the inertia
        /// tensor.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            // ForceMode.Acceleration: an angular acceleration in the body's own axes, whatever its inertia.
            pendingAcceleration += transform.rotation * torque;
        }

        internal void Step()
        {
            // No angular drag here; Unity's default angularDrag of 0.05 slows the spin each step.
            Vector3 w = angularVelocity + pendingAcceleration * Time.fixedDeltaTime;
            pendingAcceleration = Vector3.zero;
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            angularVelocity = w;
            if (w.magnitude > 0f) transform.rotation = Quaternion.AngleAxis(w.magnitude * Time.fixedDeltaTime * Mathf.Rad2Deg, w) * transform.rotation;
        }
    }
}
