/*
 * Shows or hides a face's skinned mesh with every child MeshRenderer, and on start makes this
 * object the Engine object's active BlendShapeModifier mesh, puts the FaceViewRT render texture on
 * its fourth material, and enables the mask editor only for meshes with bones.
 */
using System.Collections.Generic;
using UnityEngine;
using DG;
using DG.Tweening;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.UI;
using Object = System.Object;

public class ActivateCharacter : MonoBehaviour
{
    List<Material> materials;
    Color startColor;

    public void ActivateFace()
    {
        GetComponent<SkinnedMeshRenderer>().enabled = true;
        // GetComponentsInChildren skips inactive children by default, so parts under an inactive
        // object keep their renderer state.
        MeshRenderer[] parts = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].enabled = true;
        }
    }

    void Start()
    {
        RenderTexture resource = Resources.Load<RenderTexture>("FaceViewRT");
        GameObject.Find("Engine").GetComponent<BlendShapeModifier>().ActiveMesh = transform.gameObject;
        GameObject.Find("Engine").GetComponent<BlendShapeModifier>().setActiveSkinnedMesh();
        // Index 3 requires at least four materials on this renderer, or this throws.
        transform.GetComponent<Renderer>().materials[3].EnableKeyword("_NORMALMAP");
        GetComponent<SkinnedMeshRenderer>().materials[3].SetTexture("_MainTex", resource);
        if (transform.GetComponent<SkinnedMeshRenderer>().bones.Length > 0)
        {
            Camera.main.GetComponent<FaceEditorManager>().ActivateMaskEditor();
        }
        else
        {
            Camera.main.GetComponent<FaceEditorManager>().DeactivateMaskEditor();
        }
    }

    public void DeactivateFace()
    {
        GetComponent<SkinnedMeshRenderer>().enabled = false;
        MeshRenderer[] parts = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].enabled = false;
        }
    }

    void Update()
    {

    }
}
