/*
 * Projects the view of a hidden child camera onto a child mesh by writing each vertex's viewport
 * position into the mesh's second UV set. Awake finds the camera and mesh, turns off the camera's
 * rendering, computes the UVs once and primes the change tracker. Start gives the mesh renderer
 * the mask material and puts both objects on the face layer, then enables Update. Update
 * recomputes the UVs only when the tracker sees the camera's local transform, field of view or
 * Aspect change.
 */
using UnityEngine;

namespace PeldaFen
{
    [ExecuteInEditMode]
    public class ProjectionMapping : MonoBehaviour
    {
        [Range(0.2f, 3f)]
        public float Aspect = 1f;

        GameObject _projectionCam;
        Camera _camera;

        Vector3[] _vertexsPositions;

        // The mesh.
        Mesh _projectorMesh;

        // The Renderer.
        MeshRenderer _projectorMeshRenderer;

        // Just one UV set needs to be changed for projection, so will hardcode it.
        Vector2[] _originalUV2;
        /// <summary>
        /// Primed in Awake, so Update's first check compares against the camera state from Awake
        /// instead of reporting a change by default.
        /// </summary>
        TransformChangeTracker _camChange = new TransformChangeTracker();
        bool _isEnabled = false;

        #region constructor
        void Awake()
        {

            _camera = GetComponentInChildren<Camera>();
            //disable rendering

            _camera.enabled = false;

            MeshFilter meshFilter = GetComponentInChildren<MeshFilter>();
            // This is the shared mesh, so the uv2 written by SetUV2 is seen by every renderer
            // using it.
            _projectorMesh = meshFilter.sharedMesh;
            _projectorMeshRenderer = meshFilter.GetComponent<MeshRenderer>();
            _vertexsPositions = _projectorMesh.vertices;
            _originalUV2 = new Vector2[_vertexsPositions.Length];

            SetUV2();

            _camChange.HasTransformChanged(_camera.transform, _camera.fieldOfView, Aspect);

        }

        #endregion

        void Start()
        {

            MaskManager maskMan = FindObjectOfType<MaskManager>();
            _projectorMeshRenderer.material = maskMan.maskMaterial;

            int maskLayer = LayerMask.NameToLayer(ModelPaths.FaceLayer);
            gameObject.layer = maskLayer;
            _projectorMeshRenderer.gameObject.layer = maskLayer;

            _isEnabled = true;
        }

        #region internalMethods
        private void SetUV2()
        {
            // Applied before projecting so that the viewport mapping uses Aspect rather than the
            // render target's own ratio.
            _camera.aspect = Aspect;

            if (_originalUV2 == null)
            {
                return;
            }

            for (int v = 0; v < _originalUV2.Length; v++)
            {
                // Each vertex goes from local to world space through this object's matrix, then
                // into the camera's viewport, and the depth component is dropped when stored as a
                // Vector2. For example, a vertex at the centre of the view gets (0.5, 0.5).
                _originalUV2[v] = _camera.WorldToViewportPoint(transform.localToWorldMatrix.MultiplyPoint(_vertexsPositions[v]));
            }
            _projectorMesh.uv2 = _originalUV2;

        }

        #endregion

        void Update()
        {
            // Until Start has run, _isEnabled is false, so the UVs are not recomputed before the
            // material and layer are set.
            if (_isEnabled && _camChange.HasTransformChanged(_camera.transform, _camera.fieldOfView, Aspect))
            {
                SetUV2();
            }
        }

        private class TransformChangeTracker
        {
            bool _firstFrame;
            Vector3 _lastPosition;
            Quaternion _lastRotation;
            Vector3 _lastScale;

            float _lastFOV;
            float _lastAspect;

            public bool HasTransformChanged(Transform t, float fov, float aspect)
            {
                var hasChanged = false;

                // The first call always reports a change.
                if (!_firstFrame)
                {
                    _firstFrame = true;
                    hasChanged = true;
                }
                else
                {
                    if (_lastPosition != t.localPosition)
                    {
                        hasChanged = true;
                    }
                    if (_lastRotation != t.localRotation)
                    {
                        hasChanged = true;
                    }
                    if (_lastScale != t.localScale)
                    {
                        hasChanged = true;
                    }
                }
                // Mathf.Epsilon is the smallest positive float, so almost any difference counts as
                // a change.
                if (System.Math.Abs(_lastFOV - fov) > Mathf.Epsilon) // yes, i'm going this far
                {
                    hasChanged = true;
                }
                if (System.Math.Abs(_lastAspect - aspect) > Mathf.Epsilon) // yes, i'm going this far
                {
                    hasChanged = true;
                }

                // These are stored on every call, so each result compares only against the
                // previous call.
                _lastPosition = t.localPosition;
                _lastRotation = t.localRotation;
                _lastScale = t.localScale;
                _lastFOV = fov;
                _lastAspect = aspect;

                return hasChanged;
            }
        }
    }
}
