/*
 * Projects each vertex of this object's skinned mesh through a child camera and stores the
 * resulting viewport coordinates as the mesh's second UV set, so a mask material can sample a
 * projected image. Awake bakes and projects once, then primes the pose tracker with the camera's
 * current state. Start assigns the mask material and layer and sets the started flag. Update
 * re-projects only while that flag is set and the tracker reports that the camera's pose, field of
 * view or Aspect has changed.
 */
using UnityEngine;
namespace PeldaFen
{
    [ExecuteInEditMode]
    public class ProjectionMapping_DeformableMask : MonoBehaviour {

        GameObject projector;
        Camera cam;

        Vector3[] meshVertice;
	    Mesh _mesh;
        Mesh _bakedMesh;
        SkinnedMeshRenderer _skinnedmesh;
        Vector2[] coords;

        /// <summary>
        /// Keeps Update from projecting before Start has assigned the material and layer.
        /// </summary>
        bool started = false;

        [Range(0.2f, 3.0f)]
        public float Aspect = 1.0f;

        PoseChangeTracker poseTracker =new PoseChangeTracker();

        private void Awake()
        {
            cam = GetComponentInChildren<Camera>();
            // The camera is disabled, so it draws nothing and serves only for its projection math.
            cam.enabled = false;
            _mesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
            _skinnedmesh = GetComponent<SkinnedMeshRenderer>();
            _bakedMesh = new Mesh();
            Debug.Log("_mesh: " + _mesh.name);
            meshVertice = _mesh.vertices;
            coords = new Vector2[meshVertice.Length];

            project_a_moving_target();

            // Primes the tracker, which returns true on its first call, so Update re-projects only
            // after a later change.
            poseTracker.CheckPoseChanged(cam.transform, cam.fieldOfView, Aspect);

        }

        // Use this for initialization
        void Start () {

            MaskManager maskManager = GameObject.FindObjectOfType<MaskManager>();
            _skinnedmesh.material = maskManager.maskMaterial;
            int maskLayer = LayerMask.NameToLayer(ModelPaths.FaceLayer);
            this.gameObject.layer = maskLayer;
            _skinnedmesh.gameObject.layer = maskLayer;

            started = true;
        }

        private void Update()
        {

            if (started && poseTracker.CheckPoseChanged(cam.transform, cam.fieldOfView, Aspect))
            {

                project_a_moving_target();
            }
        }

        private class PoseChangeTracker  {

            bool initialized = false;
            Vector3 lastPosition;
            Quaternion lastRotation;
            Vector3 lastScale;

            float lastFieldOfView;
            float lastAspect;

            public bool CheckPoseChanged(Transform target, float fieldOfView, float aspect)
            {
                bool changed = false;

                // The first call reports a change no matter what, because no earlier pose has been
                // stored.
                if (initialized == false)
                {
                    initialized = true;
                    changed = true;
                }
                else
                {
                    if (lastPosition != target.localPosition ) {
                       changed = true;
                       }

                    if (lastRotation != target.localRotation ) {
                       changed = true;
                       }

                    if (lastScale != target.localScale ) {
                       changed = true;
                       }
                }


                // Field of view and aspect are compared on every call, including the first,
                // against stored values that start at zero.
                if (System.Math.Abs(lastFieldOfView - fieldOfView) > Mathf.Epsilon ) {
                   changed = true;
                   }
                if (System.Math.Abs(lastAspect - aspect) > Mathf.Epsilon ) {
                   changed = true;
                   }

                lastPosition = target.localPosition;
                lastRotation = target.localRotation;
                lastScale = target.localScale;
                lastFieldOfView = fieldOfView;
                lastAspect = aspect;

                return changed;
            }

        }

        void project_a_moving_target()
        {

            cam.aspect = Aspect;
            base.GetComponent<SkinnedMeshRenderer>().BakeMesh(_bakedMesh);

            if (coords == null  )
                return;

            for (int j = 0; j < coords.Length; j++)
            {
                // Baked vertices are in the renderer's local space, so they are moved to world
                // space before projection; a vertex on the camera's centre line gives (0.5, 0.5),
                // and assigning to Vector2 drops the depth.
                coords[j] = cam.WorldToViewportPoint(base.transform.localToWorldMatrix.MultiplyPoint(_bakedMesh.vertices[j]));
            }

            // Writes to the shared mesh, so the UVs are seen by every renderer that uses it.
            _mesh.uv2 = coords;
        }
    }
}
