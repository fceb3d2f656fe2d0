/*
 * Turns the engine's pan, roll and tilt values into a rotation of the neck's pivot sphere. In play
 * mode the pivot is tweened to the new angle only when the engine's PositionChanged flag is set,
 * and the flag is then cleared. Outside play mode the editor pan, roll and tilt values are applied
 * directly every Update.
 */
using UnityEngine;
using DG.Tweening;

namespace PeldaFen
{
    [ExecuteInEditMode]
    public class RobotController : IRobotController
    {
        private Transform neck;
        private Transform neck_pivot;
        private LedStripController lsc;
        private Tween tween;
        private Engine engine;

        /// <summary>
        /// Expects a child named "Neck" that holds a "PivotSphere".
        /// </summary>
        private void InitializeReferences()
        {
            neck = transform.Find("Neck");
            neck_pivot = neck.Find("PivotSphere");
            engine = Engine.Instance;
            if (engine == null)
            {
                engine = FindObjectOfType<Engine>();
            }
            lsc = GetComponentInChildren<LedStripController>();
        }

        /// <summary>
        /// Looks up the LED strip again on first use if the cached one is null.
        /// </summary>
        private LedStripController LedStrip
        {
            get
            {
                if (lsc == null)
                {
                    lsc = GetComponentInChildren<LedStripController>();
                }
                return lsc;
            }
        }

        private void Awake()
        {
            InitializeReferences();
        }

        public void Update()
        {
            // Keeps retrying the lookup each frame until both pivot and engine are found.
            if (neck_pivot == null || engine == null)
            {
                InitializeReferences();
            }
            if (!Application.isPlaying)
            {
                UpdatePositionEditor();
                return;
            }
            if (Engine.Instance.PositionChanged)
            {
                UpdatePosition();
                // Clearing the flag means each change starts only one tween.
                Engine.Instance.PositionChanged = false;
            }
        }

        public void UpdatePosition()
        {
            float timeToMove = 0.24f;
            // Killing the running tween lets the new target replace it instead of two tweens
            // fighting.
            if (tween != null) { tween.Kill(); }
            Quaternion globalRotation = Quaternion.Euler(0, 0, Engine.Instance.Pan + 90);
            Quaternion offsetRotation = Quaternion.Inverse(Quaternion.Euler(Engine.Instance.Roll, 0, 0));
            Quaternion normalizingRotation = Quaternion.Euler(0, Engine.Instance.Tilt, 0);
            // The order matters because rotations do not commute; for example, pan 0 still gives
            // 90 degrees about Z.
            Quaternion localToGlobalRotation = globalRotation * offsetRotation * normalizingRotation;
            tween = neck_pivot.DOLocalRotate(localToGlobalRotation.eulerAngles, timeToMove);
        }

        public void UpdatePositionEditor()
        {
            Quaternion globalRotation = Quaternion.Euler(0, 0, engine.EditorPan + 90);
            Quaternion offsetRotation = Quaternion.Inverse(Quaternion.Euler(engine.EditorRoll, 0, 0));
            Quaternion normalizingRotation = Quaternion.Euler(0, engine.EditorTilt, 0);
            Quaternion netRotation = globalRotation * offsetRotation * normalizingRotation;
            // Set without a tween, so the scene view shows the change at once.
            neck_pivot.localRotation = netRotation;
        }
    }
}
