/*
 * Holds serializable gesture data: an RGB color and a frame with time points, a persist flag,
 * texture and audio strings, an LED color, free-form parameters and blend-shape weights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaFen.Gestures
{
    [System.Serializable]
    public class SerializableColor
    {
        public int red;
        public int green;
        public int blue;

        public static SerializableColor ColorFromColor32(Color32 color)
        {
            return new SerializableColor
            {
                red = color.r,
                green = color.g,
                blue = color.b
            };
        }

        /// <summary>
        /// Missing "Red", "Green" or "Blue" keys give 0, and the int cast truncates, so 200.7
        /// becomes 200.
        /// </summary>
        public static SerializableColor ColorFromDictionary(IDictionary<string, float> dictionary)
        {
            return new SerializableColor
            {
                red = dictionary.ContainsKey("Red") ? (int)dictionary["Red"] : 0,
                green = dictionary.ContainsKey("Green") ? (int)dictionary["Green"] : 0,
                blue = dictionary.ContainsKey("Blue") ? (int)dictionary["Blue"] : 0
            };
        }
    }

    [System.Serializable]
    public class GestureFrame
    {
        public List<float> time;
        public bool persist;
        public string texture;
        public string audio;
        public SerializableColor led;
        /// <summary>
        /// Only this collection starts non-null; the other fields stay null unless assigned.
        /// </summary>
        public Dictionary<string, object> @params = new Dictionary<string, object>();
        public Dictionary<string, float> blendShapes;

        /// <summary>
        /// Uses the track key as the single time point and copies the weights, so later changes to
        /// the track's dictionary don't reach the frame.
        /// </summary>
        public static GestureFrame CreateFromTrack(KeyValuePair<float, Dictionary<string, float>> track)
        {
            return new GestureFrame
            {
                time = new List<float> { track.Key },
                blendShapes = new Dictionary<string, float>(track.Value)
            };
        }
    }
}
