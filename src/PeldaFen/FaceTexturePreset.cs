/*
 * Lists face texture preset names; the @ prefix on default escapes the C# keyword so it can serve
 * as a member name.
 */
using UnityEngine;
using UnityEngine.Networking;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PeldaFen {
    public enum FaceTexturePreset
    {
        @default,
        base_textures,
        blank,
        blush,
        cold_despair,
        despair,
        eyelidCrease_off,
        graphic_confused,
        heart_eyes,
        v_sad_tears,
        glitter_gaze
    }
}
