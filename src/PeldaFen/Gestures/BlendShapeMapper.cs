using System.Collections.Generic;
using UnityEngine;

namespace PeldaFen.Gestures {
    /// <summary>
    /// Helper class that defines what gestures does to each parameters,
    /// and translates JSON
    /// </summary>
    public static class BlendShapeMapper {

        #region Definitons
        // Neck movements, useed for realizing the neck movements correctly
        private const string NECK_TILT = "NECK_TILT";
        private const string NECK_PAN = "NECK_PAN";
        private const string NECK_ROLL = "NECK_ROLL";

        // Paroli blend shapes, used for defining the correct range of a parameter
        private const string PAROLI_BLINK_LAYER = "peldafen_ModifierBlink";
        private const string PAROLI_BLINK_LEFT = "peldafen_ModifierBlinkLeft";
        private const string PAROLI_BLINK_RIGHT = "peldafen_ModifierBlinkRight";
        private const string BLENDSHAPE_MOUTH = "GLOB"; // Define what prefix the mouth shapes have

        // Mapping of the blend shapes for this face and their equivalent in Paroli's blend shape set
        private static Dictionary<string, string> blendshapesMap;
        private static Dictionary<string, string> blendshapesMapping {
            get {
                if (blendshapesMap == null) {
                    InitializeBlendShapes();
                }

                return blendshapesMap;
            }
        }

        #endregion

        #region JSON translation

        /// <summary>
        /// Get the blendshape name of the current face that a Paroli blendshape maps to
        /// </summary>
        /// <param name="adaptationKey"> Paroli blendhsape name </param>
        /// <returns> Current face's blendhsape name </returns>
        public static string MapBlendShape(string adaptationKey) {

            // A missing key is logged and the input name is returned unchanged.
            try {
                return blendshapesMapping[adaptationKey];
            } catch {
                Debug.LogError("Blend shape index " + adaptationKey + " has no JSON mapping");
                return adaptationKey.ToString();
            }
        }

        public static Dictionary<string, object> BuildBlendShapeDictionary(Dictionary<string, float> currentFramesBlendshape) {
           
            Dictionary<string, object> keyframeFormat = new Dictionary<string, object>();

            // Iterate through every defined blendshape in the frame
            foreach (KeyValuePair<string, float> blendshape in currentFramesBlendshape) {
                try {
                    // Set up the blend shapes for Paroli blink and normalize the values
                    if (blendshape.Key.Equals(PAROLI_BLINK_LAYER)) {
                        // One blink layer value drives both eyes. If either side is missing from
                        // the map, the lookup throws and the catch stores the layer key itself.
                        string leftBlink = blendshapesMapping[PAROLI_BLINK_LEFT];
                        // These checks stop a second blink entry from overwriting an earlier one.
                        if (!keyframeFormat.ContainsKey(leftBlink)) {
                            keyframeFormat.Add(leftBlink, blendshape.Value / 100);
                        }

                        string rightBlink = blendshapesMapping[PAROLI_BLINK_RIGHT];
                        if (!keyframeFormat.ContainsKey(rightBlink)) {
                            keyframeFormat.Add(rightBlink, blendshape.Value / 100);
                        }
                    } else {
                        string blendshapeIndex = blendshapesMapping[blendshape.Key];

                        // Normalize the blendshapes
                        bool isNeck = blendshapeIndex.Equals(NECK_PAN) ||
                            blendshapeIndex.Equals(NECK_TILT) ||
                            blendshapeIndex.Equals(NECK_ROLL);
                        bool isMouth = blendshapeIndex.StartsWith(BLENDSHAPE_MOUTH);
                        // Neck values pass through as they are, and all others are divided by 100.
                        // Mouth shapes ("GLOB" prefix) are divided by a further 5. For example,
                        // neck 12 stays 12, a mouth shape at 50 becomes 0.1, and any other shape
                        // at 80 becomes 0.8.
                        float normalizedValue = blendshape.Value / ((isNeck) ? 1 : 100);
                        normalizedValue /= (isMouth) ? 5 : 1;

                        // Add the blendshape to the keyframe
                        keyframeFormat.Add(blendshapeIndex, normalizedValue);
                    }
                } catch (System.Exception e) {
                    Debug.LogException(e);
                    Debug.LogError(blendshape.Key + " was not found in the blend shape map");
                    // Unmapped keys are kept under their own name and always divided by 100, with
                    // no neck or mouth rule.
                    keyframeFormat.Add(blendshape.Key, blendshape.Value / 100);
                }
            }

            return keyframeFormat;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get the correct blendshapes and fill the mapping
        /// </summary>
        private static void InitializeBlendShapes() {

            blendshapesMap = JsonDataLoader.LoadJsonObject<Dictionary<string, string>>("BlendShapeMap");

            // blendshapesMap is assigned before these calls, so the getter returns it instead of
            // loading again. Add throws if the JSON already defines Pan, Tilt or Roll.
            blendshapesMapping.Add("Pan", NECK_PAN);
            blendshapesMapping.Add("Tilt", NECK_TILT);
            blendshapesMapping.Add("Roll", NECK_ROLL);
        }

        #endregion
    }
}
