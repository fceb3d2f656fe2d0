/*
 * Drives a character mesh from UI sliders, where each slider's GameObject name picks either a
 * blend shape on the active SkinnedMeshRenderer or a child transform whose BoneModifier gets the
 * slider value. setActiveSkinnedMesh must run after ActiveMesh is set and before blend shape
 * updates, because it builds the name-to-index map they look up; until then UpdateBlendShape does
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BlendShapeModifier : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> ShapeModifiers = new List<GameObject>();
    [SerializeField]
    private List<string> modifierNames = new List<string>();

    public GameObject ActiveMesh;
    private SkinnedMeshRenderer skinnedMesh;

    /// <summary>
    /// Maps blend shape names to their indices on the current mesh and is rebuilt by
    /// setActiveSkinnedMesh.
    /// </summary>
    private Dictionary<string, int> shapeindex = new Dictionary<string, int>();

     //start of unity lifecycle method
     private void Start() {
         

        Debug.Log("shapeindex count: " + shapeindex.Count);
     }

     public void UpdateBoneScale(Slider slider){

    // The slider's name must be a child name or path under ActiveMesh that carries a BoneModifier,
    // which is the same lookup the position methods use.
    ActiveMesh.transform.Find(slider.name).GetComponent<BoneModifier>().SetScale(slider.value);
     }

    public void setActiveSkinnedMesh()
    {
        skinnedMesh = ActiveMesh.GetComponent<SkinnedMeshRenderer>();
        // Clearing first drops the previous mesh's entries, and a mesh with two blend shapes of
        // the same name makes Add throw.
        shapeindex.Clear();
        for (int i = 0; i < skinnedMesh.sharedMesh.blendShapeCount; i++)
        {
            shapeindex.Add(skinnedMesh.sharedMesh.GetBlendShapeName(i), i);
        }
    }

    public void UpdateBlendShape(Slider slider)
    {
        if (skinnedMesh != null)
        {
            // The cast truncates toward zero, so a slider value of 37.9 sets weight 37.
            int inputValue = (int)slider.value;

              Debug.Log("skinnedMesh: " + skinnedMesh.name);
            if (shapeindex.TryGetValue(slider.name, out int index))
            {
                Debug.Log("slider.name: " + slider.name + " inputValue: " + inputValue + " index: " + index);

                skinnedMesh.SetBlendShapeWeight(index, inputValue);
            }
            else
            {
                Debug.Log("Blend shape not found"); // Log not found message
            }
        }
    }

    public void UpdateBonePositionY(Slider slider){

    ActiveMesh.transform.Find(slider.name).GetComponent<BoneModifier>().SetPositionY(slider.value);
     }

    // Update is called once per frame
    void Update() { }

    public void UpdateBonePositionX(Slider slider){

    ActiveMesh.transform.Find(slider.name).GetComponent<BoneModifier>().SetPositionX(slider.value);
     }
    
}
