/*
 * Keeps a renderer's material color in step with a color picker while isActive is set, and starts
 * the picker at the stored Color.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransparentColorPicker : MonoBehaviour
{

    public Renderer renderer;
    public ColorPicker picker;
    public Color Color = Color.red;
    public bool isActive;

    void Start()
    {
        this.picker.onValueChanged.AddListener(delegate (Color newColor)
        {
            if (this.isActive)
            {
                this.renderer.material.SetColor("_Color", newColor);
                this.Color = newColor;
            }
        });
        if (isActive)
        {
            // Reads the picker's color before the next step overwrites it with Color.
            this.renderer.material.SetColor("_Color", picker.CurrentColor);
        }
        this.picker.CurrentColor = this.Color;
    }

    void Update()
    {

    }
}
