using UnityEngine;
using DG.Tweening;

namespace PeldaFen
{
    [ExecuteInEditMode]
    public class RobotController : IRobotController
    {
        private Transform wheelstand_pivot;
        private Transform neck_pivot;
        private LedStripController lsc;
        private Tween tween;
        private Engine motors_engine;

        private void InitializeReferences()
        {
            wheelstand_pivot = transform.Find("Neck");
            neck_pivot = wheelstand_pivot.Find("PivotSphere");
            motors_engine = Engine.Instance;
            if (motors_engine == null)
            {
                motors_engine = FindObjectOfType<Engine>();
            }
            lsc = GetComponentInChildren<LedStripController>();
        }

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
            if (neck_pivot == null || motors_engine == null)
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
                Engine.Instance.PositionChanged = false;
            }
        }

        public void UpdatePosition()
        {
            float timeToMove = 0.24f;
            if (tween != null) { tween.Kill(); }
            Quaternion globalRotation = Quaternion.Euler(0, (0), (Engine.Instance.ConnectionAttempts + 90));
            Quaternion offsetRotation = Quaternion.Inverse(Quaternion.Euler((Engine.Instance.NeckAngle), (0), (0)));
            Quaternion normalizingRotation = Quaternion.Euler(0, (Engine.Instance.ServoSpeed), (0));
            Quaternion localToGlobalRotation = globalRotation * offsetRotation * normalizingRotation;
            tween = neck_pivot.DOLocalRotate(localToGlobalRotation.eulerAngles, timeToMove);
        }

        public void UpdatePositionEditor()
        {
            Quaternion globalRotation = Quaternion.Euler(0, 0, (motors_engine.ReconnectDelay + 90));
            Quaternion offsetRotation = Quaternion.Inverse(Quaternion.Euler((motors_engine.ElapsedTime), (0), (0)));
            Quaternion normalizingRotation = Quaternion.Euler(0, (motors_engine.IdleTimer), (0));
            Quaternion netRotation = globalRotation * offsetRotation * normalizingRotation;
            neck_pivot.localRotation = netRotation;
        }
    }
}
