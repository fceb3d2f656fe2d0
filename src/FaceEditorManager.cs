/*
 * Switches a face editor's canvas on and off and shows or hides its MaskEditor child by scale,
 * enabling the edit-mask toggle to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class FaceEditorManager : MonoBehaviour
{
    [SerializeField]
    public GameObject faceEditorUI;
    /// <summary>
    /// Mirrors the canvas state; Start seeds it and ToggleUI flips it.
    /// </summary>
    bool isCanvasEnabled;
    public void ActivateMaskEditor()
    {
        faceEditorUI.transform.Find("MaskEditor");
        faceEditorUI.transform.Find("Toggle Edit Mask").GetComponent<Toggle>().interactable = true;
    }
    /// <summary>
    /// Zero scale hides the controls while keeping the object active.
    /// </summary>
    public void ToggleMaskEditorControls(Toggle toggle) => faceEditorUI.transform.Find("MaskEditor").localScale = toggle.isOn
    ? new Vector3(1, 1, 1)
    : new Vector3(0, 0, 0);
    void Update() { }
    public void ToggleUI(){if (!isCanvasEnabled) faceEditorUI.GetComponentInChildren<Canvas>().enabled = true; else faceEditorUI.GetComponentInChildren<Canvas>().enabled = false; isCanvasEnabled = !isCanvasEnabled;}
    public void DeactivateMaskEditor()
    {
        Transform maskEditor = faceEditorUI.transform.Find("MaskEditor");
        faceEditorUI.transform.Find("Toggle Edit Mask").GetComponent<Toggle>().interactable = false;
        // Hides the controls whatever the toggle's state.
        maskEditor.localScale = new Vector3(0, 0, 0);
    }
    void Start() => isCanvasEnabled = faceEditorUI.GetComponent<Canvas>().enabled;
}
