/*
 * Turns the pan, roll and tilt values held in Engine.Instance into eased local rotations of a neck
 * and a head transform, polling the shared PositionChanged flag each frame.
 */
using DG.Tweening;

namespace PeldaFen
{
    public class OldRobotController : IRobotController
    {
        private UnityEngine.Transform neck;
        private UnityEngine.Transform head;

        private LedStripController ledStripController;

        private DG.Tweening.Tween neckTween;
        private DG.Tweening.Tween headTween;

        private void Awake()
        {
            neck = transform.Find("NeckController");
            // The head is looked up beneath the neck, so the neck must be found first; a missing
            // child makes this chain throw.
            head = neck.Find("Fillet27").Find("HeadController");
        }

        public void Update()
        {
            if (Engine.Instance.PositionChanged)
            {
                UpdatePosition();
                // Clearing the flag after retargeting means each change starts one pair of tweens.
                Engine.Instance.PositionChanged = false;
            }
        }

        public void UpdatePosition()
        {
            float duration = 0.24000001f;

            // Killing the running tweens leaves each transform at its current partial pose, from
            // which the new tween starts.
            if (neckTween != null)
            {
                neckTween.Kill();
            }
            if (headTween != null)
            {
                headTween.Kill();
            }

            // The inverted roll about X is applied before the yaw; with Pan 0 and Roll 0 the neck
            // yaws 90 degrees.
            UnityEngine.Quaternion neckRotation = UnityEngine.Quaternion.Euler(0f, Engine.Instance.Pan + 90f, 0f) *
            UnityEngine.Quaternion.Inverse(UnityEngine.Quaternion.Euler(Engine.Instance.Roll, 0f, 0f));
            UnityEngine.Quaternion headRotation = UnityEngine.Quaternion.Euler(0f, 90f, Engine.Instance.Tilt + 90f);

            neckTween = neck.DOLocalRotate(neckRotation.eulerAngles, duration);
            headTween = head.DOLocalRotate(headRotation.eulerAngles, duration);
        }
    }
}
