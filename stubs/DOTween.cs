// Replacement for DOTween (DG.Tweening): the local-rotation tween the project calls, advanced by the player loop.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public class Tween
    {
        private static readonly List<Tween> running = new List<Tween>();

        private readonly Transform target;
        private readonly Quaternion from;
        private readonly Quaternion to;
        private readonly float duration;
        private float elapsed;

        static Tween() => PlayerLoop.tweens += () => { foreach (Tween t in running.ToArray()) t.Step(); };

        internal Tween(Transform target, Quaternion to, float duration)
        {
            this.target = target;
            // The start rotation is read when the tween is made; DOTween reads it when the tween
            // starts, at its first update.
            from = target.localRotation;
            this.to = to;
            this.duration = duration;
            running.Add(this);
        }

        public void Kill() => running.Remove(this);

        private void Step()
        {
            if (target == null) { Kill(); return; }
            elapsed += Time.deltaTime;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            // DOTween's default ease, OutQuad.
            target.localRotation = Quaternion.Slerp(from, to, t * (2f - t));
            if (t >= 1f) Kill();
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(Transform target, Quaternion to, float duration) : base(target, to, duration) { }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Turns the transform's localRotation to the given euler angles over the duration.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, Quaternion.Euler(endValue), duration);
    }
}
