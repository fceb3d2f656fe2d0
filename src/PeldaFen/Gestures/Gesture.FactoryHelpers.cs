/*
 * Nested helpers for Gesture that turn per-time blend shape data into GestureFrame objects and
 * test frames against cues. GestureFrameBuilder joins each time's blend shapes with audio, texture
 * and LED values stored under the same time key. The entry classes match a frame to a cue by exact
 * float equality with the frame's first time, and DelegateCache holds shared predicates and a time
 * selector.
 */
using System.Collections.Generic;

namespace PeldaFen.Gestures
{

    public partial class Gesture
    {
        /// <summary>
        /// All three dictionaries must be set before BuildFrame runs, because ContainsKey on a null
        /// dictionary throws.
        /// </summary>
        private sealed class GestureFrameBuilder
        {
            public Dictionary<float, string> AudioByTime;
            public Dictionary<float, float> TextureByTime;
            public Dictionary<float, IDictionary<string, float>> LedByTime;

            public GestureFrame BuildFrame(KeyValuePair<float, Dictionary<string, float>> kvp)
            {
                // Keys are matched exactly, so a cue at 0.5f only reaches the frame at 0.5f; a
                // missing key leaves that field null. The texture value is truncated to an int
                // before it becomes a FaceTexturePreset name, so 2.7f maps to preset 2.
                return new GestureFrame
                {
                    time = new List<float> { kvp.Key },
                    @params = BlendShapeMapper.BuildBlendShapeDictionary(kvp.Value),
                    audio = AudioByTime.ContainsKey(kvp.Key) ? AudioByTime[kvp.Key] : null,
                    texture = TextureByTime.ContainsKey(kvp.Key) ? ((FaceTexturePreset)(int)TextureByTime[kvp.Key]).ToString() : null,
                    led = LedByTime.ContainsKey(kvp.Key) ? SerializableColor.ColorFromDictionary(LedByTime[kvp.Key]) : null,
                };
            }
        }

        private sealed class AudioEntry
        {
            public KeyValuePair<float, string> TextCue;

            /// <summary>
            /// Reads only time[0], so the frame needs at least one time.
            /// </summary>
            public bool MatchesTime(GestureFrame f)
            {
                return f.time[0] == TextCue.Key;
            }
        }

        private sealed class FloatEntryBinder
        {
            public KeyValuePair<float, float> TimeCue;

            public bool MatchesTime(GestureFrame f)
            {
                return f.time[0] == TimeCue.Key;
            }
        }

        private sealed class ColorEntryFilter
        {
            public KeyValuePair<float, IDictionary<string, float>> LedCue;

            public bool MatchesTime(GestureFrame f)
            {
                return f.time[0] == LedCue.Key;
            }
        }

        /// <summary>
        /// Instance is one shared object, and its methods keep no state between calls.
        /// </summary>
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();

            public bool HasValues(KeyValuePair<float, Dictionary<string, float>> entry)
            {
                return entry.Value.Count > 0;
            }

            /// <summary>
            /// True only when the frame holds two or more blend shapes.
            /// </summary>
            public bool HasMultipleValues(KeyValuePair<float, Dictionary<string, float>> entry)
            {
                return entry.Value.Count > 1;
            }

            public bool HasAudio(GestureFrame frame)
            {
                return frame.audio != null;
            }

            public float Time0Value(GestureFrame frame)
            {
                return frame.time[0];
            }
        }
    }

}
