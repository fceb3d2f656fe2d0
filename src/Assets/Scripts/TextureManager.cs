/*
 * Turns on the color picker that matches a dropdown choice. Every picker under the editor object
 * is switched off first, then the root picker (value 1), both eyebrow pickers (value 2) or the
 * lips picker (any other value) is switched on.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextureManager : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private GameObject textureEditor;
    #endregion

    void Start()
    {

    }

    void Update()
    {

    }

    public void SetActiveTexture(Dropdown dropdown)
    {
        // GetComponentsInChildren also returns components on textureEditor itself, so the root
        // picker is cleared here too.
        foreach (ColorPickerTester colorPicker in textureEditor.GetComponentsInChildren<ColorPickerTester>())
        {
            colorPicker.isActive = false;
        }
        foreach (TransparentColorPicker transparentPicker in textureEditor.GetComponentsInChildren<TransparentColorPicker>())
        {
            transparentPicker.isActive = false;
        }
        if (dropdown.value == 1)
        {
            textureEditor.GetComponent<ColorPickerTester>().isActive = true;
            return;
        }
        if (dropdown.value == 2)
        {
            textureEditor.transform.Find("eyebrowR").GetComponent<TransparentColorPicker>().isActive = true;
            textureEditor.transform.Find("eyebrowL").GetComponent<TransparentColorPicker>().isActive = true;
            return;
        }
        // This is reached for value 0 and for any value besides 1 and 2.
        textureEditor.transform.Find("lips").GetComponent<TransparentColorPicker>().isActive = true;
    }
}
