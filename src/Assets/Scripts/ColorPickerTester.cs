using UnityEngine;

// The texture editor's main picker-driven colour component: while active, the picker's colour goes to its
// renderer, as TransparentColorPicker does for the eyebrows and lips.
public class ColorPickerTester : TransparentColorPicker
{
}
