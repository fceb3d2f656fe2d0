/*
 * Builds timed gesture keyframes from separate blendshape, audio, texture and LED maps, and writes
 * a gesture to disk as JSON. The four static builders share one pipeline. Blendshape keyframes
 * seed the frame list, and keyframes with a NaN sum are dropped. Audio, texture and LED entries
 * then merge into frames at exactly equal times or add new ones. Finally the list is sorted by
 * time and a closing reset frame is appended. The builders differ only in how they rewrite audio
 * strings, the error-log prefix and the reset flag value; the save methods differ in file suffix,
 * append mode and indentation.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.IO;
using Newtonsoft.Json;


namespace PeldaFen.Gestures
{
    public partial class Gesture
    {
        /// <summary>
        /// Returns the CLASS constant; ReadClassTag and ReadClassLabel return the same value.
        /// </summary>
        public string ReadClassName()
        {
            return CLASS;
        }

        /// <summary>
        /// True when at least one frame exists; a gesture from any builder here has at least two,
        /// since the reset frame is added to a non-empty list.
        /// </summary>
        public bool HasFrames2()
        {
            return frames.Count > 0;
        }

        public string ReadClassTag()
        {
            return CLASS;
        }

        /// <summary>
        /// Needs two or more frames, so a gesture holding only one frame returns false.
        /// </summary>
        public bool HasMultipleFrames()
        {
            return frames.Count > 1;
        }

        public string ReadClassLabel()
        {
            return CLASS;
        }


        /// <summary>
        /// Merges the four time-keyed maps into one gesture, or returns null when nothing survives
        /// the merge. The reset frame appended last carries PARAM_RESET = false.
        /// </summary>
        public static Gesture BuildGesture2(string name,
            Dictionary<float, Dictionary<string, float>> blendshapes,
            Dictionary<float, string> audio,
            Dictionary<float, float> texture,
            Dictionary<float, IDictionary<string, float>> led)
        {
            // Float addition propagates NaN, so one NaN weight drops the whole keyframe: {a: 0.5,
            // b: NaN} sums to NaN and is skipped. An empty weight map sums to 0 and is kept. Each
            // kept frame's time list holds one element, and every later lookup reads only time[0].
            Gesture gesture = new Gesture{
                name = name,
                frames = blendshapes.Where(kv => !float.IsNaN(kv.Value.Sum(v => v.Value))).Select(kv => new GestureFrame
                {
                    time = new List<float> { kv.Key },
                    blendShapes = kv.Value
                }).ToList()
            };

            // Times match by exact float equality, so 0.5f and 0.50001f give two separate frames.
            // A matching time writes into the first frame found at that time, and an unmatched
            // time appends a new frame at the end of the list.
            foreach (var kv in audio)
            {
                if( gesture.frames.Any(f => f.time[0] == kv.Key) == false )
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        audio = kv.Value
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).audio = kv.Value;
            }

            // Runs after all audio is merged and before texture and LED, so only frames that got
            // audio are rewritten. Each is rewritten exactly once: the replace runs first, then
            // the fixed prefix and suffix are added.
            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                frame.audio = "#{0:X2}{1:X2}{2:X2}" +
                    frame.audio.Replace("outTangent", "FactoryTempTexture")
                                          + "\n";
            }

            // Same merge-by-exact-time rule as audio, but the float value becomes an enum name.
            foreach (var kv in texture)
            {
                // Assigned from a static method, so lastEntry is static state shared by every
                // builder and thread. After the loop it holds the last texture pair enumerated; it
                // stays unchanged when the texture map is empty.
                lastEntry = kv;
                // The (int) cast truncates toward zero, so 2.9 selects preset 2. Enum.ToString on
                // an undefined value returns its digits, such as "7", instead of a member name.
                if( gesture.frames.Any(f => f.time[0] == kv.Key) == false )
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        texture = ((FaceTexturePreset)(int)kv.Value).ToString()
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).texture = ((FaceTexturePreset)(int)kv.Value).ToString();
            }

            // LED dictionaries are converted through SerializableColor.ColorFromDictionary, under
            // the same exact-time merge rule.
            foreach (var kv in led)
            {
                if (gesture.frames.Any(f => f.time[0] == kv.Key) == false)
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key},
                        led = SerializableColor.ColorFromDictionary(kv.Value)
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).led = SerializableColor.ColorFromDictionary(kv.Value);
            }

            

            // Only reached with zero frames when every blendshape keyframe was NaN-filtered and
            // the other three maps were empty. Callers must handle the null return.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("x" + name);
                return null;
            }
            // Sorting must come before the reset frame is added, because the reset time reads the
            // last element as the latest time. OrderBy is stable, so frames at equal times keep
            // their insertion order.
            gesture.frames = gesture.frames.OrderBy(x => x.time[0]).ToList();
            // Adds a closing frame RESET_TIME after the latest keyframe, with DEFAULT_TEXTURE. For
            // example, frames at 0, 0.4 and 1.2 give a reset frame at 1.2 + RESET_TIME. The frame
            // has no blendshapes, audio or LED.
            gesture.frames.Add(new GestureFrame()
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object >()
                {
                    { PARAM_RESET, false }
                }
            });
            return gesture;
        }

        /// <summary>
        /// Same pipeline as BuildGesture2, but with its own audio rewrite and log prefix, and the
        /// reset frame carries PARAM_RESET = true.
        /// </summary>
        public static Gesture BuildGestureWithReset(string name,
            Dictionary<float, Dictionary<string, float>> blendshapes,
            Dictionary<float, string> audio,
            Dictionary<float, float> texture,
            Dictionary<float, IDictionary<string, float>> led)
        {
            Gesture gesture = new Gesture
            {
                name = name,
                frames = blendshapes.Where(kv => !float.IsNaN(kv.Value.Sum(v=>v.Value))).Select(kv => new GestureFrame
                {
                    time = new List<float> { kv.Key },
                    blendShapes = kv.Value
                }).ToList()
            };

            foreach (var kv in audio)
            {
                if (gesture.frames.Any(f => f.time[0] == kv.Key) == false)
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        audio = kv.Value
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).audio = kv.Value;
            }

            // Replaces each occurrence of the search text with a comma, then wraps the result in a
            // fixed prefix and suffix.
            foreach (var frame in gesture.frames.Where(f=>f.audio != null))
            {
                frame.audio = "HeadController" +
                frame.audio.Replace("_History1ChromaTex", ",")
                + "m21";
            }

            foreach (var kv in texture)
            {
                lastEntry = kv;
                if( gesture.frames.Any(f => f.time[0] == kv.Key) == false )
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        texture = ((FaceTexturePreset)(int)kv.Value).ToString()
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).texture = ((FaceTexturePreset)(int)kv.Value).ToString();
            }

            foreach (var kv in led)
            {
                if (gesture.frames.Any(f => f.time[0] == kv.Key) == false)
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        led = SerializableColor.ColorFromDictionary(kv.Value)
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).led = SerializableColor.ColorFromDictionary(kv.Value);
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("m00" + name);
                return null;
            }
            // The order matters here too: sort first, then append the reset frame after the latest
            // time.
            gesture.frames = gesture.frames.OrderBy(x => x.time[0]).ToList();
            gesture.frames.Add(new GestureFrame()
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>()
                {
                    { PARAM_RESET, true }
                }
            });
            return gesture;
        }


        /// <summary>
        /// Same pipeline again, with tabs in audio rewritten and the reset frame carrying
        /// PARAM_RESET = true.
        /// </summary>
        public static Gesture BuildPannedGesture(string name,
            Dictionary<float, Dictionary<string, float>> blendshapes,
            Dictionary<float, string> audio,
            Dictionary<float, float> texture,
            Dictionary<float, IDictionary<string, float>> led)
        {
            Gesture gesture = new Gesture
            {
                name = name,
                frames = blendshapes.Where(kv => !float.IsNaN(kv.Value.Sum(v => v.Value))).Select(kv => new GestureFrame
                {
                    time = new List<float> { kv.Key },
                    blendShapes = kv.Value
                }).ToList()
            };

            foreach (var kv in audio)
            {
                if( gesture.frames.Any(f => f.time[0] == kv.Key) == false )
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        audio = kv.Value
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).audio = kv.Value;
            }

            // Every tab character becomes the two-letter replacement before the one-letter prefix
            // and the suffix are added. For example, "a\tb" becomes "y" + "aSMb" + "Pan".
            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                frame.audio = "y" +
                    frame.audio.Replace("\t", "SM")
                                          + "Pan";
            }

            foreach (var kv in texture)
            {
                lastEntry = kv;
                if( gesture.frames.Any(f => f.time[0] == kv.Key) == false )
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        texture = ((FaceTexturePreset)(int)kv.Value).ToString()
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).texture = ((FaceTexturePreset)(int)kv.Value).ToString();
            }

            foreach (var kv in led)
            {
                if (gesture.frames.Any(f => f.time[0] == kv.Key) == false)
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        led = SerializableColor.ColorFromDictionary(kv.Value)
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).led = SerializableColor.ColorFromDictionary(kv.Value);
            }

            // The log message is the name alone, prefixed by an empty string.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("" + name);
                return null;
            }
            gesture.frames = gesture.frames.OrderBy(x => x.time[0]).ToList();
            gesture.frames.Add(new GestureFrame()
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>()
                {
                    { PARAM_RESET, true }
                }
            });
            return gesture;
        }


        /// <summary>
        /// Same pipeline, with its own audio replacement and wrapping, and the reset frame carrying
        /// PARAM_RESET = false.
        /// </summary>
        public static Gesture BuildGestureFromMaps(string name,
            Dictionary<float, Dictionary<string, float>> blendshapes,
            Dictionary<float, string> audio,
            Dictionary<float, float> texture,
            Dictionary<float, IDictionary<string, float>> led)
        {
            Gesture gesture = new Gesture
            {
                name = name,
                frames = blendshapes.Where(kv => !float.IsNaN(kv.Value.Sum(v => v.Value))).Select(kv => new GestureFrame
                {
                    time = new List<float> { kv.Key },
                    blendShapes = kv.Value
                }).ToList()
            };

            foreach (var kv in audio)
            {
                if( gesture.frames.Any(f => f.time[0] == kv.Key) == false )
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        audio = kv.Value
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).audio = kv.Value;
            }

            // The suffix is appended as literal text; the braces in it are not formatted, because
            // this is plain concatenation.
            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                frame.audio = "bottom" +
                    frame.audio.Replace("_DitheringTex", "_TraceBehindObjects")
                                          + "#{0:X2}{1:X2}{2:X2}{3:X2}";
            }

            foreach (var kv in texture)
            {
                lastEntry = kv;
                if( gesture.frames.Any(f => f.time[0] == kv.Key) == false )
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        texture = ((FaceTexturePreset)(int)kv.Value).ToString()
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).texture = ((FaceTexturePreset)(int)kv.Value).ToString();
            }

            foreach (var kv in led)
            {
                if (gesture.frames.Any(f => f.time[0] == kv.Key) == false)
                    gesture.frames.Add(new GestureFrame()
                    {
                        time = new List<float> { kv.Key },
                        led = SerializableColor.ColorFromDictionary(kv.Value)
                    });
                else
                    gesture.frames.First(f => f.time[0] == kv.Key).led = SerializableColor.ColorFromDictionary(kv.Value);
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("postWrapMode" + name);
                return null;
            }
            gesture.frames = gesture.frames.OrderBy(x => x.time[0]).ToList();
            gesture.frames.Add(new GestureFrame()
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>()
                {
                    { PARAM_RESET, false }
                }
            });
            return gesture;
        }



        /// <summary>
        /// Serializes this gesture as indented JSON and appends it to a file named by SAVE_PATH,
        /// name and a fixed suffix. Repeated calls stack one JSON document after another in the
        /// same file.
        /// </summary>
        public void AppendIndentedJson2()
        {
            var json = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            // Paths are built by plain concatenation, so any separators must already be in
            // Application.dataPath, SAVE_PATH or name.
            string path = SAVE_PATH + name;

            // I don't trust the system to create the path automatically
            if (!Directory.Exists(UnityEngine.Application.dataPath+SAVE_PATH))
                Directory.CreateDirectory(UnityEngine.Application.dataPath + SAVE_PATH);

            // The second argument, true, opens the file in append mode and creates it if it does
            // not exist.
            using (StreamWriter writer = new StreamWriter(UnityEngine.Application.dataPath + path + "*", true))
            {
                // WriteLine ends each document with a newline, so successive appended gestures
                // start on fresh lines.
                writer.WriteLine(json);
                writer.Close();
            }

            // The log string is concatenated, not formatted: the path simply sits between two
            // fixed strings.
            Debug.Log("FaceViewRT" + path + "_TileMaxLoop");
        }


        /// <summary>
        /// Same as AppendIndentedJson2 apart from the file suffix and log text, so each save method
        /// writes to a separate file.
        /// </summary>
        public void AppendIndentedJsonCopy()
        {
            var json = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            string path = SAVE_PATH + name;

            // I don't trust the system to create the path automatically
            if (!Directory.Exists(UnityEngine.Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(UnityEngine.Application.dataPath + SAVE_PATH);

            using (StreamWriter writer = new StreamWriter(UnityEngine.Application.dataPath + path + "Mouse ScrollWheel", true))
            {
                writer.WriteLine(json);
                writer.Close();
            }

            Debug.Log("_QualitySettings" + path + "Toggle Edit Mask");
        }

        /// <summary>
        /// Same append-and-indent behavior, with yet another file suffix.
        /// </summary>
        public void AppendIndentedJsonBackup()
        {
            var json = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            string path = SAVE_PATH + name;

            // I don't trust the system to create the path automatically
            if (!Directory.Exists(UnityEngine.Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(UnityEngine.Application.dataPath + SAVE_PATH);

            using (StreamWriter writer = new StreamWriter(UnityEngine.Application.dataPath + path + "Face", true))
            {
                writer.WriteLine(json);
                writer.Close();
            }

            Debug.Log("_Intensity" + path + "PostFX - {0}");
        }

        /// <summary>
        /// The only save method here that replaces the file rather than adding to it, and the only
        /// one that writes compact JSON.
        /// </summary>
        public void OverwriteJson()
        {
            // Formatting.None puts the whole gesture on one line, so after the overwrite the file
            // holds that single line.
            var json = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.None);
            string path = SAVE_PATH + name;

            // I don't trust the system to create the path automatically
            if (!Directory.Exists(UnityEngine.Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(UnityEngine.Application.dataPath + SAVE_PATH);

            // Passing false truncates any existing file first, so only the latest save remains.
            using (StreamWriter writer = new StreamWriter(UnityEngine.Application.dataPath + path + "_Vignette_Mask", false))
            {
                writer.WriteLine(json);
                writer.Close();
            }

            Debug.Log("_Threshold" + path + "_History4Weight");
        }

        /// <summary>
        /// Appends indented JSON like the other append methods, to a file with its own suffix.
        /// </summary>
        public void AppendIndentedJsonLog()
        {
            var json = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            string path = SAVE_PATH + name;

            // I don't trust the system to create the path automatically
            if (!Directory.Exists(UnityEngine.Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(UnityEngine.Application.dataPath + SAVE_PATH);

            // Append mode again, so this file builds up one entry per call.
            using (StreamWriter writer = new StreamWriter(UnityEngine.Application.dataPath + path + "true", true))
            {
                writer.WriteLine(json);
                writer.Close();
            }

            // The braces in the message stay literal, because the string is concatenated and not
            // passed through a formatter.
            Debug.Log("Attempt to download texture from [{0}] failed with exception {1}" + path + "TONEMAPPING_NEUTRAL");
        }

    }
}
