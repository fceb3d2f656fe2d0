/*
 * Runs in the editor as well as in play mode, and each frame reads shared state on Engine. It
 * applies queued blend shape weights to the SkinnedMeshRenderer. When a texture set is requested
 * by name, it looks for one image file per material key under TexturesPath plus that name, and
 * assigns the files to the matching materials. Keys with no file get back the texture captured at
 * Initialize. Initialize must run after Awake and before any texture change, because it fills both
 * dictionaries that the later steps iterate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;


namespace PeldaFen
{
    [ExecuteInEditMode]
    public class BlendShapeController : MonoBehaviour
    {
        /// <summary>
        /// Keys are fragments of material names; a value is the image file found for that key,
        /// where an empty string means use the original texture.
        /// </summary>
        private readonly Dictionary<string, string> texturePaths = new Dictionary<string, string>();
        /// <summary>
        /// Each key's original main texture, captured in Initialize and used as the fallback when
        /// no file is located.
        /// </summary>
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public SkinnedMeshRenderer MeshRenderer { get; private set; }

        public AssetBundle Bundle { get; set; }

        public string ModelName { get; private set; }

        public string CurrentName { get; private set; }

        public string TexturesPath { get; set; }

        private void Awake()
        {
            // Cached once here; ApplyBlendShapeChanges and ApplyTextures both rely on it.
            MeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
        }

        /// <summary>
        /// Returns false when the material count differs from the key count or any key matches no
        /// material; the dictionaries may then be left partly filled. A duplicate name in
        /// materialNames makes Add throw.
        /// </summary>
        public bool Initialize(string modelName, string texturesPath, List<string> materialNames)
        {
            ModelName = string.Copy(modelName);
            TexturesPath = string.Copy(texturesPath);

            texturePaths.Clear();
            textures.Clear();

            foreach (var materialName in materialNames)
            {
                texturePaths.Add(materialName, "");
                Debug.Log("texKey: " + materialName);
            }

            Renderer rend = gameObject.GetComponent<Renderer>();
            // For example, three names given for a renderer with two materials returns false
            // before any texture is captured.
            if (rend.materials.Length != texturePaths.Count)
            {
                Debug.Log("rend.materials.Length: " + rend.materials.Length);
                Debug.Log("_texturePaths.Count: " + texturePaths.Count);
                Debug.Log("_texturePaths.Keys: " + texturePaths.Keys);
                Debug.Log("texturePaths is configured incorrectly!");
                return false;
            }

            Debug.Log("1");
            var materials = rend.materials;
            foreach (var key in texturePaths.Keys)
            {
                // Matching is by substring, taking the first material whose name contains the key,
                // so key "Body" matches "Body (Instance)".
                var thisMat = materials.FirstOrDefault(mat => mat.name.Contains(key));
                if (thisMat != null)
                {

                    textures.Add(key, thisMat.mainTexture);
                }
                else
                {
                    Debug.LogError("Could not find material corresponding to texture key:" + key + ". Blendshape creation will fail.");
                    return false;
                }
            }

            Debug.Log("2");

            return true;
        }

        public void Update()
        {
            ApplyBlendShapeChanges();
            ChangeMatTexture();
        }

        private void ApplyBlendShapeChanges()
        {
            // Clearing after applying makes each queued weight apply once, not on every frame.
            if (Engine.Instance.BlendShapeChanges.Count > 0)
            {
                foreach (var blendShapeChange in Engine.Instance.BlendShapeChanges)
                {
                    MeshRenderer.SetBlendShapeWeight(blendShapeChange.Key, blendShapeChange.Value);
                }
                Engine.Instance.BlendShapeChanges.Clear();
            }
        }

        public void ChangeMatTexture()
        {
            // Handles a one-shot request: the name is cleared afterwards, and CurrentName is set
            // even when locating fails, so asking again for the same name is ignored.
            if (Engine.ChangeTextureName != null)
                if (CurrentName != Engine.ChangeTextureName)
                {
                    if (LocateTextures(Engine.ChangeTextureName))
                    {

                        Debug.Log("Changing texture to " + Engine.ChangeTextureName);

                        ApplyTextures();
                    }
                    else
                    {
                        Debug.Log("No blendshape of name " + Engine.ChangeTextureName);
                    }

                    CurrentName = Engine.ChangeTextureName;
                    Engine.ChangeTextureName = null;
                }
        }

        private void ApplyTextures()
        {
            var materials = MeshRenderer.materials;
            foreach (var key in texturePaths.Keys)
            {
                var thisMat = materials.FirstOrDefault(mat => mat.name.Contains(key));
                if (thisMat != null)
                {
                    string path = texturePaths[key];
                    // An empty path restores the original texture; otherwise the file is loaded
                    // and assigned through a callback.
                    if (string.IsNullOrEmpty(path))
                        ChangeTexture(thisMat, textures[key]);
                    else
                    {
                        TextureLoader.LoadTexture(path, delegate (Texture newTexture) { ChangeTexture(thisMat, newTexture); });
                    }
                }
            }
        }

        /// <summary>
        /// Builds the folder by plain concatenation, e.g. "Skins/" + "Red" + separator, so
        /// TexturesPath must carry its own trailing separator. Returns false only for a missing
        /// folder or an exception; a missing single file just leaves that key empty.
        /// </summary>
        private bool LocateTextures(string skinName)
        {

            try
            {
                string path = TexturesPath + skinName + ModelPaths.DirectorySeparator;


                if (!Helpers.DirectoryExists(path, true))
                    return false;


                // Iterates a copy of the keys because the loop writes texturePaths[key], and
                // changing a dictionary while enumerating its Keys throws.
                foreach (var key in texturePaths.Keys.ToList())
                {
                    string[] fExts = ModelPaths.ImageExtensions;

                    string texturePath = "";

                    // Each extension is tried in four casings, e.g. "png" as given, "PNG", "png"
                    // and "Png", stopping at the first existing file.
                    foreach (string fExt in fExts)
                    {
                        texturePath = path + key + "." + fExt;
                        if (Helpers.FileExists(texturePath, false))
                        {
                            break;
                        }
                        texturePath = path + key + "." + fExt.ToUpper();
                        if (Helpers.FileExists(texturePath, false))
                        {
                            break;
                        }

                        texturePath = path + key + "." + fExt.ToLower();
                        if (Helpers.FileExists(texturePath, false))
                        {
                            break;
                        }

                        TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
                        texturePath = path + key + "." + textInfo.ToTitleCase(fExt.ToLower());
                        if (Helpers.FileExists(texturePath, false))
                        {
                            break;
                        }
                    }
                    // If no candidate existed, texturePath still holds the last one tried, so it
                    // is checked again and cleared.
                    if (!string.IsNullOrEmpty(texturePath) && !Helpers.FileExists(texturePath, false))
                    {
                        texturePath = "";
                    }
                    if (string.IsNullOrEmpty(texturePath))
                    {
                        Debug.LogError("Texture not found for: " + key);
                    }

                    texturePaths[key] = texturePath;
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// A null texture, from a failed load or a material with no original, leaves the material
        /// unchanged.
        /// </summary>
        private void ChangeTexture(Material thisMat, Texture thisTexture)
        {
            if (thisTexture != null)
            {
                thisMat.mainTexture = thisTexture;
            }
        }
    }
}
