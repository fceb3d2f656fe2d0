// Replacement for the HSV colour picker asset's ColorPicker component (its HsvColor and HsvConverter are in src/Assets).
using UnityEngine;
using UnityEngine.Events;

public class ColorPicker : MonoBehaviour
{
    public class ColorChangedEvent : UnityEvent<Color> { }

    private Color currentColor = Color.white;

    public ColorChangedEvent onValueChanged = new ColorChangedEvent();

    public Color CurrentColor
    {
        get => currentColor;
        set
        {
            if (currentColor == value) return;
            currentColor = value;
            onValueChanged.Invoke(value);
        }
    }
}
