/*
 * Builds a Gesture, which is a named, time-sorted list of frames, from four time-keyed inputs:
 * blend-shape sets, audio cues, texture preset numbers and LED colour dictionaries. It can also
 * write the gesture as indented JSON under the application's data folder. Each of the four static
 * builders runs the same pipeline. Blend-shape frames come first, then audio-only frames, then a
 * rewrite of the audio strings, then texture and LED cues, which are merged into a frame with a
 * matching time or added as new frames. The frames are then sorted by their first time, and a
 * closing frame is added with the default texture and a reset flag. The builders differ only in
 * the audio rewrite text, the error log prefix and whether that reset flag is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace PeldaFen.Gestures
{
    [Serializable]
    public partial class Gesture
    {
        /// <summary>
        /// Frames are ordered by their first time value once a builder finishes, and the last entry
        /// is always the closing frame that the builder appends.
        /// </summary>
        public List<GestureFrame> frames;
        public string name;
        /// <summary>
        /// Static, so it is shared by every builder call on every instance; each texture cue
        /// overwrites it, leaving the last texture cue of the most recent build that had any.
        /// </summary>
        private static KeyValuePair<float, float> lastEntry;
        /// <summary>
        /// Needs frames to be assigned; any gesture returned by a builder passes this check,
        /// because a builder returns null rather than an empty list and otherwise appends a closing
        /// frame.
        /// </summary>
        public bool HasFrames()
        {
            return frames.Count > 0;
        }

        public static Gesture BuildGesture (string gestureName, Dictionary<float, Dictionary<string, float>> blendShapes, Dictionary<float, string> audio, Dictionary<float, float> textures, Dictionary<float, IDictionary<string, float>> leds)
        {
            // The builder holds the audio, texture and LED maps, and its BuildFrame turns one
            // blend-shape time entry into a frame; it is passed as a method group, so it runs once
            // per entry.
            var builder = new GestureFrameBuilder();            builder.AudioByTime = audio;builder.TextureByTime = textures;builder.LedByTime = leds;
            // Blend-shape entries with an empty dictionary are skipped, so a time with no shape
            // values produces no frame here and can only gain one from the cue loops below.
            var g = new Gesture()
            {
                name = gestureName,
                frames = blendShapes.Where(entry => entry.Value.Count > 0).Select(builder.BuildFrame).ToList()
            };

            // Audio
            foreach (var item in builder.AudioByTime)
            {
                var audioEntry = new AudioEntry();                audioEntry.TextCue = item;
                // An audio cue is added as its own frame only when no existing frame matches its
                // time; unlike the texture and LED loops, this loop leaves a matching frame as it
                // is.
                if (!g.frames.Any(audioEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { audioEntry.TextCue.Key }, audio = audioEntry.TextCue.Value });
                }
            }
            // The rewrite runs after the audio-only frames are added, so it covers them and any
            // frame built with audio. It runs once per build, so each non-empty audio string is
            // wrapped exactly once. Frames added later by the texture and LED loops carry no
            // audio.
            foreach (var item in g.frames.Where(frame => !string.IsNullOrEmpty(frame.audio)))
            {
                item.audio = "width" + item.audio.Replace ("trying to save the same data twice", " has no JSON mapping") + "_History1Weight";
            }

            // Texture
            foreach (var item in builder.TextureByTime)
            {
                var textureEntry = new FloatEntryBinder();                textureEntry.TimeCue = item;
                // Overwritten on every texture cue.
                lastEntry = textureEntry.TimeCue;
                if (!g.frames.Any(textureEntry.MatchesTime))
                {
                    // The float cue is cast to int before the enum conversion, so the fraction is
                    // dropped. For example, 3.7 becomes 3 and then that member's name. A number
                    // with no enum member is written as its digits.
                    g.frames.Add(new GestureFrame() { time = new List<float>() { textureEntry.TimeCue.Key }, texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString() });
                }
                else
                {
                    // First takes the earliest matching frame in list order, so only one frame
                    // gets the texture even when several match. A later cue that matches the same
                    // frame replaces the earlier value.
                    g.frames.First(textureEntry.MatchesTime).texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString();
                }
            }

            // LED
            foreach (var item in builder.LedByTime)
            {
                // The LED cue's value is a name-to-number dictionary, turned into a colour the
                // same way in both branches below.
                var ledEntry = new ColorEntryFilter();                ledEntry.LedCue = item;
                if (!g.frames.Any(ledEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { ledEntry.LedCue.Key }, led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value) });
                }
                else
                {
                    // As with textures, only the first matching frame is updated, and a later cue
                    // that matches the same frame wins.
                    g.frames.First(ledEntry.MatchesTime).led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value);
                }
            }

            // Reached only when every input produced no frame; the error is logged with the
            // gesture name and callers receive null.
            if (g.frames.Count == 0)
            {
                Debug.LogError ("Face" + gestureName);
                return null;
            }

            // Sorting is needed because frames are appended group by group (blend shapes, audio,
            // texture, LED), not by time. OrderBy is stable, so frames with equal first times keep
            // that group order. Each frame must have at least one time entry.
            g.frames = g.frames.OrderBy (frame => frame.time [0]).ToList();

            // The closing frame goes one RESET_TIME after the latest frame; if the last sorted
            // frame is at 2.0, it sits at 2.0 plus RESET_TIME. It restores the default texture,
            // and this builder sets the reset flag to false.
            g.frames.Add(new GestureFrame() { time = new List<float>() { g.frames[g.frames.Count - 1].time[0] + RESET_TIME}, texture = DEFAULT_TEXTURE, @params = new Dictionary<string, object>() { { PARAM_RESET, false } } });
            return g;
        }
        /// <summary>
        /// Same pipeline as BuildGesture, with its own audio rewrite text and log prefix; the
        /// closing frame's reset flag is true.
        /// </summary>
        public static Gesture BuildResetGesture (string gestureName, Dictionary<float, Dictionary<string, float>> blendShapes, Dictionary<float, string> audio, Dictionary<float, float> textures, Dictionary<float, IDictionary<string, float>> leds)
        {
            var builder = new GestureFrameBuilder();            builder.AudioByTime = audio;builder.TextureByTime = textures;builder.LedByTime = leds;
            var g = new Gesture()
            {
                name = gestureName,
                frames = blendShapes.Where(entry => entry.Value.Count > 0).Select(builder.BuildFrame).ToList()
            };

            // Audio
            foreach (var item in builder.AudioByTime)
            {
                var audioEntry = new AudioEntry();                audioEntry.TextCue = item;
                if (!g.frames.Any(audioEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { audioEntry.TextCue.Key }, audio = audioEntry.TextCue.Value });
                }
            }
            foreach (var item in g.frames.Where(frame => !string.IsNullOrEmpty(frame.audio)))
            {
                item.audio = "_ReflectionBufferSize" + item.audio.Replace ("Blend shape index ", "_Source") + ".";
            }

            // Texture
            foreach (var item in builder.TextureByTime)
            {
                var textureEntry = new FloatEntryBinder();                textureEntry.TimeCue = item;
                lastEntry = textureEntry.TimeCue;
                if (!g.frames.Any(textureEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { textureEntry.TimeCue.Key }, texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString() });
                }
                else
                {
                    g.frames.First(textureEntry.MatchesTime).texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString();
                }
            }

            // LED
            foreach (var item in builder.LedByTime)
            {
                var ledEntry = new ColorEntryFilter();                ledEntry.LedCue = item;
                if (!g.frames.Any(ledEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { ledEntry.LedCue.Key }, led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value) });
                }
                else
                {
                    g.frames.First(ledEntry.MatchesTime).led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value);
                }
            }

            if (g.frames.Count == 0)
            {
                Debug.LogError ("IPADDRESS" + gestureName);
                return null;
            }

            g.frames = g.frames.OrderBy (frame => frame.time [0]).ToList();

            // Reset flag true here, unlike BuildGesture.
            g.frames.Add(new GestureFrame() { time = new List<float>() { g.frames[g.frames.Count - 1].time[0] + RESET_TIME }, texture = DEFAULT_TEXTURE, @params = new Dictionary<string, object>() { { PARAM_RESET, true } } });
            return g;
        }
        /// <summary>
        /// Same check as HasFrames.
        /// </summary>
        public bool HasFrameData()
        {
            return frames.Count > 0;
        }

        /// <summary>
        /// Same check as HasFrames.
        /// </summary>
        public bool HasKeyframes()
        {
            return frames.Count > 0;
        }

        /// <summary>
        /// Same pipeline as BuildResetGesture, including a closing frame with the reset flag set to
        /// true; only the audio rewrite text and log prefix differ.
        /// </summary>
        public static Gesture BuildLoopGesture (string gestureName, Dictionary<float, Dictionary<string, float>> blendShapes, Dictionary<float, string> audio, Dictionary<float, float> textures, Dictionary<float, IDictionary<string, float>> leds)
        {
            var builder = new GestureFrameBuilder();            builder.AudioByTime = audio;builder.TextureByTime = textures;builder.LedByTime = leds;
            var g = new Gesture()
            {
                name = gestureName,
                frames = blendShapes.Where(entry => entry.Value.Count > 0).Select(builder.BuildFrame).ToList()
            };

            // Audio
            foreach (var item in builder.AudioByTime)
            {
                var audioEntry = new AudioEntry();                audioEntry.TextCue = item;
                if (!g.frames.Any(audioEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { audioEntry.TextCue.Key }, audio = audioEntry.TextCue.Value });
                }
            }
            foreach (var item in g.frames.Where(frame => !string.IsNullOrEmpty(frame.audio)))
            {
                item.audio = "m30" + item.audio.Replace ("_TaaParams", "_Params") + "_DitheringTex";
            }

            // Texture
            foreach (var item in builder.TextureByTime)
            {
                var textureEntry = new FloatEntryBinder();                textureEntry.TimeCue = item;
                lastEntry = textureEntry.TimeCue;
                if (!g.frames.Any(textureEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { textureEntry.TimeCue.Key }, texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString() });
                }
                else
                {
                    g.frames.First(textureEntry.MatchesTime).texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString();
                }
            }

            // LED
            foreach (var item in builder.LedByTime)
            {
                var ledEntry = new ColorEntryFilter();                ledEntry.LedCue = item;
                if (!g.frames.Any(ledEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { ledEntry.LedCue.Key }, led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value) });
                }
                else
                {
                    g.frames.First(ledEntry.MatchesTime).led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value);
                }
            }

            if (g.frames.Count == 0)
            {
                Debug.LogError ("_Density" + gestureName);
                return null;
            }

            g.frames = g.frames.OrderBy (frame => frame.time [0]).ToList();

            g.frames.Add(new GestureFrame() { time = new List<float>() { g.frames[g.frames.Count - 1].time[0] + RESET_TIME }, texture = DEFAULT_TEXTURE, @params = new Dictionary<string, object>() { { PARAM_RESET, true } } });
            return g;
        }
        /// <summary>
        /// Read-only; returns the same CLASS value as the GetClass methods below.
        /// </summary>
        public string @class { get { return CLASS; } }

        public string GetClassName3()
        {
            return CLASS;
        }

        /// <summary>
        /// Writes this gesture as indented JSON to a file named after the gesture, under
        /// Application.dataPath plus SAVE_PATH, replacing any earlier content.
        /// </summary>
        public void SaveToFile()
        {
            // Serialization comes first, so the JSON reflects the frames and name as they are at
            // call time.
            var json = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            var relativePath = SAVE_PATH + name;

            // Creates the folder when it is missing, since StreamWriter does not create
            // directories and would throw.
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            // The false argument truncates an existing file; name is put into the path as is.
            using (var file = new StreamWriter(Application.dataPath + relativePath + "_UBER_GlobalSnowSpecGloss", false))
            {
                file.WriteLine(json);
                file.Close();
            }
            // Logs the relative path with fixed text before and after it.
            Debug.Log("\n" + relativePath + "_Tile4RT");
        }
        /// <summary>
        /// Same pipeline as BuildGesture, including a closing frame with the reset flag set to
        /// false; only the audio rewrite text and log prefix differ.
        /// </summary>
        public static Gesture BuildStaticGesture (string gestureName, Dictionary<float, Dictionary<string, float>> blendShapes, Dictionary<float, string> audio, Dictionary<float, float> textures, Dictionary<float, IDictionary<string, float>> leds)
        {
            var builder = new GestureFrameBuilder();            builder.AudioByTime = audio;builder.TextureByTime = textures;builder.LedByTime = leds;
            var g = new Gesture()
            {
                name = gestureName,
                frames = blendShapes.Where(entry => entry.Value.Count > 0).Select(builder.BuildFrame).ToList()
            };

            // Audio
            foreach (var item in builder.AudioByTime)
            {
                var audioEntry = new AudioEntry();                audioEntry.TextCue = item;
                if (!g.frames.Any(audioEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { audioEntry.TextCue.Key }, audio = audioEntry.TextCue.Value });
                }
            }
            foreach (var item in g.frames.Where(frame => !string.IsNullOrEmpty(frame.audio)))
            {
                item.audio = "a" + item.audio.Replace ("-quitondisconnect", "Hidden/Post FX/Blit") + "COLOR_GRADING_LOG_VIEW";
            }

            // Texture
            foreach (var item in builder.TextureByTime)
            {
                var textureEntry = new FloatEntryBinder();                textureEntry.TimeCue = item;
                lastEntry = textureEntry.TimeCue;
                if (!g.frames.Any(textureEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { textureEntry.TimeCue.Key }, texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString() });
                }
                else
                {
                    g.frames.First(textureEntry.MatchesTime).texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString();
                }
            }

            // LED
            foreach (var item in builder.LedByTime)
            {
                var ledEntry = new ColorEntryFilter();                ledEntry.LedCue = item;
                if (!g.frames.Any(ledEntry.MatchesTime))
                {
                    g.frames.Add(new GestureFrame() { time = new List<float>() { ledEntry.LedCue.Key }, led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value) });
                }
                else
                {
                    g.frames.First(ledEntry.MatchesTime).led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value);
                }
            }

            if (g.frames.Count == 0)
            {
                Debug.LogError ("Pan" + gestureName);
                return null;
            }

            g.frames = g.frames.OrderBy (frame => frame.time [0]).ToList();

            // Reset flag false here, as in BuildGesture.
            g.frames.Add(new GestureFrame() { time = new List<float>() { g.frames[g.frames.Count - 1].time[0] + RESET_TIME }, texture = DEFAULT_TEXTURE, @params = new Dictionary<string, object>() { { PARAM_RESET, false } } });
            return g;
        }
        public string GetClassLabel3()
        {
            return CLASS;
        }
        public string GetClassTag2()
        {
            return CLASS;
        }
        /// <summary>
        /// Like SaveToFile, but opens a differently suffixed file in append mode, so each call adds
        /// another JSON document after the earlier ones instead of replacing them.
        /// </summary>
        public void AppendToFile()
        {
            var json = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            var relativePath = SAVE_PATH + name;

            // Creates the folder first for the same reason as in SaveToFile.
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            // The true argument appends to an existing file and creates it when absent.
            using (var file = new StreamWriter(Application.dataPath + relativePath + "_History3LumaTex", true))
            {
                file.WriteLine(json);
                file.Close();
            }
            Debug.Log("-" + relativePath + "_Gain");
        }
    }

}
