/*
 * Loads face masks from asset bundles and places them under the active robot's mask parent. Each
 * frame, Update takes a mask id posted in Engine.ChangeMask, and SwitchToMask loads only when that
 * id differs from the current one. CreateMask builds the bundle URL and passes OnMaskLoaded as the
 * loader's callback, which swaps the face object and unloads the previous bundle. MaskState holds
 * the shared id, URL, bundle and face object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaFen
{
    public class MaskManager : MonoBehaviour
    {
        [SerializeField] private List<string> MaskNames = new List<string>();
        [SerializeField] public Material maskMaterial;
        private MaskState currentMask = new MaskState();  // Stores the current mask data including ID, URL, and asset bundle
        private int maskIndex = 0;  // Tracks the index of the current mask in the MaskNames list

        private void Start()
        {
            // Clears Unity's asset bundle cache at startup.
            Caching.ClearCache();
        }

        private void Update()
        {
            if (Engine.ChangeMask != null)
            {
                SwitchToMask(Engine.ChangeMask);
                // Cleared so the same request is not handled again next frame.
                Engine.ChangeMask = null;
            }
        }

        public void SwapMask()
        {
            // Wraps around, e.g. with three names index 2 becomes 0; the list needs at least one
            // name.
            maskIndex = (maskIndex + 1) % MaskNames.Count;
            Debug.Log("MaskNames[maskIndex]" + MaskNames[maskIndex]);
            CreateMask(MaskNames[maskIndex]);
        }

        public void CreateMask(string id)
        {
            string url = ModelPaths.ModelPath + id + ModelPaths.DirectorySeparator + id + ModelPaths.DirectorySeparator;
            string fileName = id;
            // For "bertil" on robot version 1 only the file name changes; the folder stays
            // "bertil".
            if (id == "bertil" && Engine.Instance.Robot.RobotVersion == 1)
            {
                fileName = "bertiloldrobot";
            }
            url = url + fileName + "_mask";
            // Set before loading finishes, so repeated SwitchToMask calls with this id are ignored
            // while it loads.
            currentMask.MaskId = id;
            currentMask.MaskUrl = url;
            Debug.Log("path: " + url);
            Debug.Log("ID: " + id);
            Debug.Log("currentMask.ID: " + currentMask.MaskId);
            Debug.Log("currentMask.URL: " + currentMask.MaskUrl);
            AssetBundleLoader.LoadFromUrl(url, id, OnMaskLoaded);
        }

        public void SwitchToMask(string id)
        {
            if (currentMask.MaskId != id)
            {
                CreateMask(id);
            }
        }

        private void DestroyCurrentMask() => Destroy(currentMask.FaceObject);
        /// <summary>
        /// A null prefab leaves the current mask and bundle untouched; the old bundle is unloaded
        /// only when it differs from the new one.
        /// </summary>
        private void OnMaskLoaded(GameObject maskPrefab, string id, AssetBundle bundle) { if (maskPrefab != null) { DestroyCurrentMask(); var mask = Instantiate(maskPrefab, Engine.Instance.Robot.ActiveRobotController.MaskParent.transform); mask.layer = LayerMask.NameToLayer(ModelPaths.FaceLayer); mask.name = id + "NewMask"; currentMask.FaceObject = mask; if (currentMask.LoadedBundle != bundle) { AssetBundleLoader.Unload(currentMask.LoadedBundle); } currentMask.LoadedBundle = bundle; } }

        public class MaskState
        {
            public string MaskId;
            public string MaskUrl;
            public AssetBundle LoadedBundle;
            private GameObject faceObject;

            public GameObject FaceObject
            {
                get
                {
                    // With nothing assigned yet, or after a destroyed object, falls back to the
                    // mask parent's child named "Face".
                    if (faceObject == null)
                    {
                        faceObject = Engine.Instance.Robot.ActiveRobotController.MaskParent.transform.Find("Face").gameObject;
                    }
                    return faceObject;
                }
                set
                {
                    faceObject = value;
                }
            }
        }
    }
}
