/*
 * Keeps Engine.ChangeTextureName equal to the selected preset's name, both every frame and on
 * inspector edits, even in edit mode. It writes only when the name differs.
 */
using PeldaFen;
using UnityEngine;

namespace PeldaFen
{
    [ExecuteInEditMode]
    public class TextureAnimationController : MonoBehaviour
    {
        public FaceTexturePreset Texture;

        private void Update()
        {
            ApplyTexture();
        }

        void OnValidate()
        {
            ApplyTexture();
        }

        private void ApplyTexture()
        {
            if (Engine.ChangeTextureName == Texture.ToString())
                return;

            Engine.ChangeTextureName = Texture.ToString();
        }
    }
}
