/*
 * Orbits the attached camera around targetFocus using left-button mouse drags and scroll-wheel
 * zoom. Awake finds the robot by tag, and Start records the camera's initial pose and calls Reset,
 * which fits the starting distance to the robot's renderer bounds. Each LateUpdate smooths drag
 * input in two easing stages, eases the applied distance, and places the camera on a sphere of
 * that radius around the focus. ResetToStart sets a flag so that the next LateUpdate restores the
 * recorded angles instead of moving the camera.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaFen
{
    public class MouseOrbit : MonoBehaviour
    {
        #region Public members

        public float distance = 0.6f;
        [Range(0.1f, 4f)]
        public float ZoomWheelSpeed = 4.0f;
        public float minDistance = 0.5f;
        public float maxDistance = 10f;
        public float xSpeed = 250.0f;
        public float ySpeed = 120.0f;
        public float yMinLimit = -20f;
        public float yMaxLimit = 80f;

        #endregion

        #region Private members

        private GameObject robotRoot;

        /// <summary>
        /// True at launch, so the first LateUpdate only loads the angles from startCamRotation and
        /// returns.
        /// </summary>
        private bool freeze = true;

        private float radius = 20f;

        public Transform targetFocus;
        /// <summary>
        /// Accumulated yaw and pitch in degrees, passed to Quaternion.Euler as y and x.
        /// </summary>
        private float mouse_x;
        private float mouse_y;
        private Quaternion smoothHeadRotation;


        public Vector3 startCamPosition = Vector3.zero;
        public Quaternion startCamRotation = Quaternion.identity;
        private float originalDistance = 0.6f;

        /// <summary>
        /// Distance actually applied to the camera; each frame it eases toward distance.
        /// </summary>
        private float targetDistance;
        private float endDistance = 0.0f;
        /// <summary>
        /// startMouse eases toward endMouse, which eases toward the raw input, giving two-stage
        /// smoothing of drag speed.
        /// </summary>
        private float startMouseX = 0.0f;
        private float startMouseY = 0.0f;
        private float endMouseX = 0.0f;
        private float endMouseY = 0.0f;

        /// <summary>
        /// Added to both pitch limits.
        /// </summary>
        private float normal_angle = 0f;


        #endregion

        public GameObject RobotRoot
        {
            get { return robotRoot; }
            set { robotRoot = value; }
        }

        /// <summary>
        /// Takes effect on the next LateUpdate, not immediately.
        /// </summary>
        public void ResetToStart()
        {
            freeze = true;
        }

        /// <summary>
        /// Fit the orbit distance to the size of the robot
        /// </summary>
        public void Reset()
        {
            targetDistance = distance;

            startMouseX = 0f;
            startMouseY = 0f;
            endMouseX = 0f;
            endMouseY = 0f;

            if (RobotRoot)
            {
                // With no renderers the bounds keep size zero, so radius becomes 0 and
                // targetDistance is unchanged.
                Renderer[] renderers = RobotRoot.GetComponentsInChildren<Renderer>();
                Bounds targetBounds = new Bounds();
                bool boundsIsNew = true;
                foreach (Renderer renderer in renderers)
                {
                    // Seeds from the first renderer so the default bounds at the world origin are
                    // not folded in.
                    if (boundsIsNew)
                    {
                        boundsIsNew = false;
                        targetBounds = renderer.bounds;
                    }
                    else
                        targetBounds.Encapsulate(renderer.bounds);
                }
                Vector3 objectSizes = targetBounds.size;
                float maxObjectSize = objectSizes.x > objectSizes.y ? objectSizes.x : objectSizes.y;
                maxObjectSize = objectSizes.z > maxObjectSize ? objectSizes.z : maxObjectSize;
                radius = maxObjectSize;
                // Example: bounds of 1 × 2 × 0.5 give radius 2, so with distance 0.6
                // targetDistance becomes 0.6 + 2.4 = 3.0.
                targetDistance += radius * 1.2f;
            }
        }

       /// <summary>
       /// Animate the camera, assignnment on target, damping, rotation
       /// </summary>

        private void LateUpdate()
        {
            if (freeze)
            {
                startMouseX = 0f;
                startMouseY = 0f;
                endMouseX = 0f;
                endMouseY = 0f;
                mouse_x = startCamRotation.eulerAngles.y;
                mouse_y = startCamRotation.eulerAngles.x;
                distance = originalDistance;
                // Clearing the flag here means the restore runs for one frame only.
                freeze = false;
                return;

            }

            if (robotRoot && targetFocus)
            {
                // While the pointer is over a UI element, drag input is ignored and the orbit
                // coasts down instead.
                if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject())
                {
                    // At 50 fps the factor is 0.02 × 10 = 0.2, so endMouseX moves a fifth of the
                    // way toward the scaled axis; an axis value of 1 with xSpeed 250 targets 5
                    // degrees per frame.
                    endMouseX += (Input.GetAxis("Mouse X") * xSpeed * 0.02f - endMouseX) * Time.deltaTime * 10f;
                    endMouseY += (Input.GetAxis("Mouse Y") * ySpeed * 0.02f - endMouseY) * Time.deltaTime * 10f;

                }
                else
                {
                    // After release, drag speed decays toward zero at the slower rate 4, so the
                    // orbit coasts to a stop.
                    endMouseX += (0 - endMouseX) * Time.deltaTime * 4f;
                    endMouseY += (0 - endMouseY) * Time.deltaTime * 4f;

                }

                distance -= Input.GetAxis("Mouse ScrollWheel") * ZoomWheelSpeed;
                distance = Mathf.Clamp(distance, minDistance, maxDistance);

                startMouseX += (endMouseX - startMouseX) * Time.deltaTime * 20f;
                startMouseY += (endMouseY - startMouseY) * Time.deltaTime * 20f;

                mouse_x += startMouseX;
                // Pitch moves opposite to the Mouse Y axis.
                mouse_y -= startMouseY;

              
                mouse_y = ClampAngle(mouse_y, yMinLimit + normal_angle, yMaxLimit + normal_angle);
                float check = 0.01f;
      
                // The 0.01 floor keeps the camera from reaching the focus point.
                check = Mathf.Max(distance, check);

                targetDistance += (check - targetDistance) * Time.deltaTime * 4f;
  


                Quaternion rotation = Quaternion.Euler(mouse_y, mouse_x, 0);
                // Pushes the camera back along its own view axis, so it always faces the focus.
                Vector3 position = rotation * new Vector3(0.0f, 0.0f, -targetDistance) + targetFocus.position;

                transform.rotation = rotation;
                transform.position = position;

            }

        }

        /// <summary>
        /// Limit the camera angles to -360 to 360
        /// </summary>
        static float ClampAngle(float angle, float min, float max)
        {
            if (angle < -360F)
                angle += 360F;
            // Wraps only once, so 370 becomes 10 before clamping; with the default limits, 10
            // passes unchanged.
            if (angle > 360F)
                angle -= 360F;
            return Mathf.Clamp(angle, min, max);
        }


        /// <summary>
        /// Sets the offset added to the vertical angle limits
        /// </summary>
        public void set_normal_angle(float angle)
        {
            normal_angle = angle;
        }


        #region Initializations

        private void Start()
        {
            //get the euler angles of the camera
            Vector3 angles = transform.eulerAngles;

            //assign to mouse x and mouse y
            mouse_x = angles.y;
            mouse_y = angles.x;

            startCamPosition = transform.position;
            startCamRotation = transform.rotation;
            Reset();
        }

        private void Awake()
        {
            // Runs before Start, so RobotRoot is already set when Reset measures its bounds.
            RobotRoot = GameObject.FindGameObjectWithTag(ModelPaths.RobotTag);
        }
        #endregion
    }
}
