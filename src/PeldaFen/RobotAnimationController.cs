/*
 * Mirrors three inspector sliders (roll, tilt and pan) onto the scene's Engine component, so the
 * robot pose can be set from the editor. Update pushes the current values and marks the Engine
 * position as changed. OnValidate first rounds slider edits down to whole numbers, then pushes
 * them at once. The many public methods are parameterless entry points for buttons. Each forwards
 * to a private SetPose helper that writes the same three values and differs only in whether
 * PositionChanged becomes true or false.
 */
using PeldaFen;
using System;
using UnityEngine;

namespace PeldaFen
{
    /// <summary>
    /// This class defines buttons to animate the robot.
    /// It can also be used to move the robot by sliders.
    /// </summary>
    [ExecuteInEditMode]
    public class RobotAnimationController : MonoBehaviour
    {
        /// <summary>
        /// The inspector limits each slider to -20..20, but the attribute constrains only inspector
        /// editing, so code that assigns these fields directly can go past that range.
        /// </summary>
        [Range(-20, 20)]
        public float Tilt;
        [Range(-20, 20)]
        public float Roll;
        [Range(-20, 20)]
        public float Pan;

        /// <summary>
        /// Unity calls OnValidate after inspector edits and when the component loads, so rounding
        /// happens before the values are sent to the Engine.
        /// </summary>
        void OnValidate()
        {
            // Mathf.Floor rounds toward negative infinity, so 3.7 becomes 3 and -2.3 becomes -3;
            // the fields stay floats with no fractional part.
            Roll = Mathf.Floor(Roll);
            Tilt = Mathf.Floor(Tilt);
            Pan = Mathf.Floor(Pan);
            // Calling Update directly pushes an inspector edit to the Engine right away instead of
            // waiting for Unity's next Update call.
            Update();
        }

        // Update is called once per frame
        public void Update()
        {
            // ExecuteInEditMode lets this run in the editor as well as in play mode, so moving a
            // slider reaches the Engine without entering play mode.
            SetPoseAllFieldsMoving();
        }

        private void SetPoseAllFieldsMoving() {
            // FindObjectOfType searches the loaded scene for an Engine on every call, so the
            // lookup repeats each time a pose is pushed rather than being cached.
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            // This flag is the only thing that differs between the Moving and Idle helpers below;
            // here it is always true.
            e.PositionChanged = true;
        }

        /// <summary>
        /// Several public methods share a helper. Every name containing Moving reaches a helper
        /// that sets PositionChanged true, and every name containing Idle reaches one that sets it
        /// false.
        /// </summary>
        public void RequestAxesIdleTiltP() {
            SetPoseAssignTiltIdle();
        }
        public void ApplyRollFieldIdle() {
            SetPoseRollFieldWriteTiltIdle();
        }
        public void ApplyAxesIdleTiltField() {
            SetPoseTiltFieldIdle();
        }
        public void ApplyRollTiltPanMoving() {
            SetPoseApplyAllMoving();
        }
        public void ApplyRollFieldTiltMoving() {
            SetPoseRollFieldMoving();
        }
        public void RequestRollFieldMoving() {
            SetPoseRollFieldMoving();
        }
        public void RequestAxesIdleAltTiltB() {
            SetPoseStoreTiltIdle();
        }
        public void RequestAxesIdleAltPan() {
            SetPoseApplyIdle();
        }
        public void RequestRollTiltFieldPanMoving() {
            SetPoseRollTiltFieldMoving();
        }
        public void RequestRollFieldAxesMoving() {
            SetPoseRollFieldSetTiltMoving();
        }
        public void RequestAxesIdle() {
            SetPoseIdle();
        }
        public void RequestRollFieldTiltMIdle() {
            SetPoseRollFieldWriteTiltSetPanIdle();
        }
        public void RequestRollFieldTiltAltPanFieldIdle() {
            SetPoseRollPanFieldIdle();
        }
        public void RequestRollFieldTiltFieldIdle() {
            SetPoseRollTiltFieldIdle();
        }
        public void RequestRollTiltPanFieldIdle() {
            SetPosePanFieldIdle();
        }
        public void RequestAxesIdleB() {
            SetPoseIdle();
        }
        public void RequestAxesIdleAltPanB() {
            SetPoseApplyIdle();
        }
        public void RequestRollTiltFieldPanFieldMoving() {
            SetPosePanFieldMoving();
        }
        public void RequestRollTiltPanMoving() {
            SetPoseApplyAllMoving();
        }
        public void RequestRollFieldTiltMovingB() {
            SetPoseRollFieldMoving();
        }
        public void ApplyRollTiltFieldPanFieldMoving() {
            SetPosePanFieldMoving();
        }
        public void ApplyRollFieldTiltMIdle() {
            SetPoseRollFieldWriteTiltSetPanIdle();
        }
        public void ApplyAxesMovingAlt() {
            SetPoseStoreTiltMoving();
        }
        public void RequestAxesIdleAltTilt() {
            SetPoseStoreTiltIdle();
        }
        public void ApplyAxesIdle() {
            SetPoseIdle();
        }
        public void TriggerAxesIdle() {
            SetPoseIdle();
        }
        public void ApplyAxesIdleTiltFieldB() {
            SetPoseTiltFieldIdle();
        }
        public void TriggerRollFieldTiltMoving() {
            SetPoseRollFieldMoving();
        }
        public void RequestRollFieldIdle() {
            SetPoseRollFieldWriteTiltIdle();
        }
        public void PublishAxesIdle() {
            SetPoseIdle();
        }
        public void ResetRollFieldTiltFieldIdle() {
            SetPoseRollTiltFieldIdle();
        }

        /// <summary>
        /// Every private SetPose helper copies all three slider values, whatever axis its name
        /// mentions, so changing what one helper writes also changes each public method that routes
        /// to it.
        /// </summary>
        private void SetPoseAssignTiltIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            // The next Update call sets this flag back to true, so an Idle button's false lasts
            // only until Update runs again.
            e.PositionChanged = false;
        }
        private void SetPoseRollFieldWriteTiltIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPoseTiltFieldIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPoseApplyAllMoving() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = true;
        }
        private void SetPoseRollFieldMoving() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = true;
        }
        private void SetPoseStoreTiltIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPoseApplyIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPoseRollTiltFieldMoving() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = true;
        }
        private void SetPoseRollFieldSetTiltMoving() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = true;
        }
        /// <summary>
        /// Five public methods reach this helper: RequestAxesIdle, RequestAxesIdleB, ApplyAxesIdle,
        /// TriggerAxesIdle and PublishAxesIdle.
        /// </summary>
        private void SetPoseIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPoseRollFieldWriteTiltSetPanIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPoseRollPanFieldIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPoseRollTiltFieldIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPosePanFieldIdle() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = false;
        }
        private void SetPosePanFieldMoving() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = true;
        }
        /// <summary>
        /// Only ApplyAxesMovingAlt calls this helper; its writes match SetPoseAllFieldsMoving, the
        /// helper Update uses.
        /// </summary>
        private void SetPoseStoreTiltMoving() {
            Engine e = FindObjectOfType<Engine>();

            e.EditorRoll = Roll;
            e.EditorTilt = Tilt;
            e.EditorPan = Pan;

            e.PositionChanged = true;
        }
    }
}
