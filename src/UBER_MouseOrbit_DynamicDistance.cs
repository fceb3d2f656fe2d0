/*
 * Drives a camera that orbits a focus point with the left mouse button and the scroll wheel, or
 * spins the target object itself when a drag begins over one of the target's colliders. Start
 * seeds the orbit angles from the camera's current rotation, then calls Reset, which measures the
 * target from its renderers' combined bounds and caches its colliders. Each LateUpdate picks the
 * drag mode on the press edge and eases velocity targets toward mouse input or zero. It then eases
 * the actual velocities toward those targets before rotating the object and placing the camera.
 * Rays cast toward the focus set the camera distance so the camera stays outside the target's
 * surface.
 */
using UnityEngine;

[AddComponentMenu("UBER/Mouse Orbit - Dynamic Distance")]
public class UBER_MouseOrbit_DynamicDistance : MonoBehaviour
{
    public GameObject target;
    public Transform targetFocus;

    public float distance = 1f;
    [Range(0.1f, 4f)]
    public float ZoomWheelSpeed = 4f;
    public float minDistance = 0.5f;
    public float maxDistance = 10f;
    public float xSpeed = 250f;
    public float ySpeed = 120f;
    public float xObjSpeed = 250f;
    public float yObjSpeed = 120f;
    public float yMinLimit = -20f;
    public float yMaxLimit = 80f;

    [HideInInspector]
    public bool disableSteering;

    private float orbitX;
    private float orbitY;
    private float normalAngle;
    private float currentDistance;
    private float xVelocity;
    private float yVelocity;
    private float xVelocityTarget;
    private float yVelocityTarget;
    private float xObjVelocity;
    private float yObjVelocity;
    private float xObjVelocityTarget;
    private float yObjVelocityTarget;
    private bool rotatingObject;
    private bool mouseWasDown;
    private Collider[] surfaceColliders;
    /// <summary>
    /// Keeps this value until Reset measures a target; it also sets how far behind the camera the
    /// surface rays start.
    /// </summary>
    private float boundsSize = 20f;

    private void Start()
    {
        Vector3 angles = transform.eulerAngles;
        orbitX = angles.y;
        orbitY = angles.x;
        Reset();
    }

    public void Reset()
    {
        // Recording the button state here keeps a button already held during Reset from counting
        // as a new press.
        mouseWasDown = Input.GetMouseButton(0);
        disableSteering = false;
        currentDistance = distance;
        xVelocity = 0f;
        yVelocity = 0f;
        xVelocityTarget = 0f;
        yVelocityTarget = 0f;
        surfaceColliders = null;
        xObjVelocity = 0f;
        yObjVelocity = 0f;
        xObjVelocityTarget = 0f;
        yObjVelocityTarget = 0f;
        if (target)
        {
            Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
            Bounds bounds = default(Bounds);
            bool initialized = false;
            foreach (Renderer renderer in renderers)
            {
                // The first renderer seeds the bounds because default bounds sit at the origin,
                // and encapsulating into them would stretch the box to include the origin.
                if (!initialized)
                {
                    initialized = true;
                    bounds = renderer.bounds;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }
            Vector3 size = bounds.size;
            // Takes the largest axis: a size of (2, 5, 3) gives 5, so currentDistance becomes
            // distance + 6. With no renderers the size is zero and no margin is added.
            float maxSize = size.x > size.y ? size.x : size.y;
            maxSize = size.z > maxSize ? size.z : maxSize;
            boundsSize = maxSize;
            currentDistance += boundsSize * 1.2f;
            surfaceColliders = target.GetComponentsInChildren<Collider>();
        }
    }

    public void DisableSteering(bool state)
    {
        disableSteering = state;
    }

    public void set_normal_angle(float angle)
    {
        normalAngle = angle;
    }

    private void LateUpdate()
    {
        if (target && targetFocus)
        {
            // Only on the press edge does a cursor ray test the target's colliders; a hit turns on
            // object rotation, and that mode lasts until the button is released.
            if (!mouseWasDown && Input.GetMouseButton(0))
            {
                rotatingObject = false;
                if (surfaceColliders != null)
                {
                    RaycastHit hit;
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    foreach (Collider surfaceCollider in surfaceColliders)
                    {
                        if (surfaceCollider.Raycast(ray, out hit, float.PositiveInfinity))
                        {
                            rotatingObject = true;
                            break;
                        }
                    }
                }
            }
            else if (mouseWasDown && !Input.GetMouseButton(0))
            {
                rotatingObject = false;
            }
            mouseWasDown = Input.GetMouseButton(0);

            if (rotatingObject)
            {
                if (Input.GetMouseButton(0) && !disableSteering)
                {
                    // Each frame closes deltaTime * 10 of the gap to the scaled mouse delta, about
                    // one sixth of it at 60 fps, so the input is smoothed.
                    xObjVelocityTarget += (Input.GetAxis("Mouse X") * xObjSpeed * 0.02f - xObjVelocityTarget) * Time.deltaTime * 10f;
                    yObjVelocityTarget += (Input.GetAxis("Mouse Y") * yObjSpeed * 0.02f - yObjVelocityTarget) * Time.deltaTime * 10f;
                }
                else
                {
                    xObjVelocityTarget += (0f - xObjVelocityTarget) * Time.deltaTime * 4f;
                    yObjVelocityTarget += (0f - yObjVelocityTarget) * Time.deltaTime * 4f;
                }
                // While the object is being turned, the camera's velocity targets decay, so the
                // camera coasts to a stop.
                xVelocityTarget += (0f - xVelocityTarget) * Time.deltaTime * 4f;
                yVelocityTarget += (0f - yVelocityTarget) * Time.deltaTime * 4f;
            }
            else
            {
                if (Input.GetMouseButton(0) && !disableSteering)
                {
                    xVelocityTarget += (Input.GetAxis("Mouse X") * xSpeed * 0.02f - xVelocityTarget) * Time.deltaTime * 10f;
                    yVelocityTarget += (Input.GetAxis("Mouse Y") * ySpeed * 0.02f - yVelocityTarget) * Time.deltaTime * 10f;
                }
                else
                {
                    xVelocityTarget += (0f - xVelocityTarget) * Time.deltaTime * 4f;
                    yVelocityTarget += (0f - yVelocityTarget) * Time.deltaTime * 4f;
                }
                xObjVelocityTarget += (0f - xObjVelocityTarget) * Time.deltaTime * 4f;
                yObjVelocityTarget += (0f - yObjVelocityTarget) * Time.deltaTime * 4f;
            }

            // The wheel changes only distance; it reaches currentDistance through the surface-ray
            // result below, so zooming has an effect only when a ray hits.
            distance -= Input.GetAxis("Mouse ScrollWheel") * ZoomWheelSpeed;
            distance = Mathf.Clamp(distance, minDistance, maxDistance);

            xObjVelocity += (xObjVelocityTarget - xObjVelocity) * Time.deltaTime * 20f;
            yObjVelocity += (yObjVelocityTarget - yObjVelocity) * Time.deltaTime * 20f;
            // Each axis is perpendicular to the line of sight and to the camera's right or up
            // vector, and the object turns about the focus by the smoothed velocity in degrees.
            target.transform.RotateAround(targetFocus.position, Vector3.Cross(targetFocus.position - transform.position, transform.right), -xObjVelocity);
            target.transform.RotateAround(targetFocus.position, Vector3.Cross(targetFocus.position - transform.position, transform.up), -yObjVelocity);

            xVelocity += (xVelocityTarget - xVelocity) * Time.deltaTime * 20f;
            yVelocity += (yVelocityTarget - yVelocity) * Time.deltaTime * 20f;
            orbitX += xVelocity;
            orbitY -= yVelocity;
            // The pitch limits are offset by normalAngle, which is set through set_normal_angle.
            orbitY = ClampAngle(orbitY, yMinLimit + normalAngle, yMaxLimit + normalAngle);

            if (surfaceColliders != null)
            {
                RaycastHit hit;
                Vector3 direction = Vector3.Normalize(targetFocus.position - transform.position);
                // Acts as a floor, so the result is never below 0.01.
                float farthestDistance = 0.01f;
                bool hitFound = false;
                foreach (Collider surfaceCollider in surfaceColliders)
                {
                    // The ray starts boundsSize behind the camera so that it begins outside the
                    // object. A hit 1.5 units from the focus with distance 2 gives 3.5, and the
                    // largest value over all colliders is kept.
                    if (surfaceCollider.Raycast(new Ray(transform.position - direction * boundsSize, direction), out hit, float.PositiveInfinity))
                    {
                        farthestDistance = Mathf.Max(Vector3.Distance(hit.point, targetFocus.position) + distance, farthestDistance);
                        hitFound = true;
                    }
                }
                if (hitFound)
                {
                    // Moves a 4 * deltaTime share of the gap each frame, which smooths jumps
                    // between hits.
                    currentDistance += (farthestDistance - currentDistance) * Time.deltaTime * 4f;
                }
            }

            Quaternion rotation = Quaternion.Euler(orbitY, orbitX, 0f);
            // Places the camera currentDistance units back along the rotated −Z axis from the
            // focus, so it faces the focus.
            Vector3 position = rotation * new Vector3(0f, 0f, -currentDistance) + targetFocus.position;
            transform.rotation = rotation;
            transform.position = position;
        }
    }

    private static float ClampAngle(float angle, float min, float max)
    {
        // Wraps only once, so -370 becomes -10 before the clamp.
        if (angle < -360f)
        {
            angle += 360f;
        }
        if (angle > 360f)
        {
            angle -= 360f;
        }
        return Mathf.Clamp(angle, min, max);
    }
}
