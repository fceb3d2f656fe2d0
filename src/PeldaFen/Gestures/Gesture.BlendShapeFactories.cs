/*
 * Builds Gesture timelines from per-time dictionaries of blend shapes, audio, texture and LED
 * data, and writes a gesture to disk as JSON. Each factory keeps the blend-shape entries with a
 * positive time, merges audio, texture and LED entries into the frame with exactly the same time
 * or adds a new frame, rewrites audio strings, sorts by time and appends a closing reset frame.
 * The four factories differ only in the audio rewrite, the error text and the reset flag. The save
 * methods share one path scheme, Application.dataPath plus SAVE_PATH plus name plus a suffix, and
 * differ in formatting, suffix and append mode.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace PeldaFen.Gestures
{
    public partial class Gesture
    {
        /// <summary>
        /// Returns null instead of a gesture when no usable entry exists, so callers must check the
        /// result before use.
        /// </summary>
        public static Gesture CreateGesture(string gestureName, Dictionary<float, Dictionary<string, float>> blendShapes, Dictionary<float, string> audioData, Dictionary<float, float> textureData, Dictionary<float, IDictionary<string, float>> ledData)
        {
            // Only positive times survive this filter, so a blend-shape entry at time 0 or below
            // is dropped, while audio, texture and LED entries at those times are still added
            // below. Each inner dictionary is copied, so later edits to the caller's dictionary do
            // not reach the frame.
            Gesture gesture = new Gesture()
            {
                name = gestureName,
                frames = blendShapes.Where(s => s.Key > 0)
                    .Select(s => new GestureFrame()
                    {
                        time = new List<float>() {s.Key},
                        blendShapes = new Dictionary<string, float>(s.Value)
                    }).ToList()
            };
            
            // Dictionary keys are unique, so each audio time either merges into one existing frame
            // or adds one new frame; no time point gets two audio frames.
            foreach (var item in audioData)
            {
                // Matching is exact float equality on time[0], so 1.0f and 0.99999f end up as
                // separate frames. Any and First each scan the whole list, so the merge grows
                // quadratically with the number of time points.
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).audio = item.Value;
                    continue;
                }
                 
                // Only audio element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    audio = item.Value
                });
            }
            
            // Runs after the audio merge and before texture and LED frames exist, so it rewrites
            // each frame that holds audio exactly once. Frames added later carry null audio and
            // are never rewritten.
            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                frame.audio = "m22" + frame.audio.Replace("_RcpAspect", "_MainTex") + "_OcclusionTexture1";
            }
            
            foreach (var item in textureData)
            {
                // lastEntry is assigned from a static method, so it is shared state: after the
                // loop it holds the last texture pair enumerated, and it keeps its previous value
                // when textureData is empty.
                lastEntry = item;
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).texture = ((FaceTexturePreset) item.Value).ToString();
                    continue;
                }
                 
                // Only texture element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    texture = ((FaceTexturePreset) item.Value).ToString()
                });
            }
            
            // Runs after the texture loop, so an LED time that matches an audio-only or
            // texture-only frame merges into it instead of adding a duplicate time point.
            foreach (var item in ledData)
            {
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).led = SerializableColor.ColorFromDictionary(item.Value);
                    continue;
                }
                 
                // Only LED element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    led = SerializableColor.ColorFromDictionary(item.Value)
                });
            }

            // Reached only when no blend-shape time is positive and audio, texture and LED data
            // are all empty.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("_InvScreenSize" + gestureName);
                return null;
            }
            
            // Sorting must come before the reset frame, which reads the last element as the latest
            // time. Example: blend shapes at 0.5 and 1.0, audio at 1.0 and texture at 0.2 produce
            // frames 0.5, 1.0 with audio, 0.2, which sort to 0.2, 0.5, 1.0.
            gesture.frames = gesture.frames.OrderBy(s => s.time[0]).ToList();
            
            // The closing frame sits RESET_TIME after the latest frame, at 1.0 + RESET_TIME in the
            // example above. It sets DEFAULT_TEXTURE and PARAM_RESET false, so every gesture
            // returned from here has at least two frames.
            gesture.frames.Add(new GestureFrame()
            {
                time = new List<float>() {gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME},
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>() {{PARAM_RESET, false}}
            });

            return gesture;
        }

        /// <summary>
        /// GetClassTag4, GetClassLabel4 and GetClassKey all return the same CLASS value; none reads
        /// the instance's name or frames.
        /// </summary>
        public string GetClassTag4()
        {
            return CLASS;
        }

        public string GetClassLabel4()
        {
            return CLASS;
        }

        public string GetClassKey()
        {
            return CLASS;
        }

        /// <summary>
        /// Repeats every build step of CreateGesture; only the audio prefix, replaced text and
        /// suffix and the error text differ. A change to the merge or sort logic has to be repeated
        /// in each factory.
        /// </summary>
        public static Gesture CreateGestureWithTail(string gestureName, Dictionary<float, Dictionary<string, float>> blendShapes, Dictionary<float, string> audioData, Dictionary<float, float> textureData, Dictionary<float, IDictionary<string, float>> ledData)
        {
            Gesture gesture = new Gesture()
            {
                name = gestureName,
                frames = blendShapes.Where(s => s.Key > 0)
                    .Select(s => new GestureFrame()
                    {
                        time = new List<float>() {s.Key},
                        blendShapes = new Dictionary<string, float>(s.Value)
                    }).ToList()
            };
            
            foreach (var item in audioData)
            {
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).audio = item.Value;
                    continue;
                }
                 
                // Only audio element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    audio = item.Value
                });
            }
            
            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                // The prefix and suffix are added on every build, so audio strings that already
                // carry them would receive them a second time.
                frame.audio = " was not found in the blend shape map" + frame.audio.Replace("right", "Robot") + "_NORMALMAP";
            }
            
            foreach (var item in textureData)
            {
                lastEntry = item;
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).texture = ((FaceTexturePreset) item.Value).ToString();
                    continue;
                }
                 
                // Only texture element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    texture = ((FaceTexturePreset) item.Value).ToString()
                });
            }
            
            foreach (var item in ledData)
            {
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).led = SerializableColor.ColorFromDictionary(item.Value);
                    continue;
                }
                 
                // Only LED element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    led = SerializableColor.ColorFromDictionary(item.Value)
                });
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("Chromatic Aberration Spectrum Lookup" + gestureName);
                return null;
            }
            
            gesture.frames = gesture.frames.OrderBy(s => s.time[0]).ToList();
            
            gesture.frames.Add(new GestureFrame()
            {
                time = new List<float>() {gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME},
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>() {{PARAM_RESET, false}}
            });

            return gesture;
        }

        /// <summary>
        /// Same merge, sort and null rules as CreateGesture, with its own audio rewrite and error
        /// text.
        /// </summary>
        public static Gesture CreateNeckTiltGesture(string gestureName, Dictionary<float, Dictionary<string, float>> blendShapes, Dictionary<float, string> audioData, Dictionary<float, float> textureData, Dictionary<float, IDictionary<string, float>> ledData)
        {
            Gesture gesture = new Gesture()
            {
                name = gestureName,
                frames = blendShapes.Where(s => s.Key > 0)
                    .Select(s => new GestureFrame()
                    {
                        time = new List<float>() {s.Key},
                        blendShapes = new Dictionary<string, float>(s.Value)
                    }).ToList()
            };
            
            foreach (var item in audioData)
            {
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).audio = item.Value;
                    continue;
                }
                 
                // Only audio element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    audio = item.Value
                });
            }
            
            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                frame.audio = "m30" + frame.audio.Replace("value", "_SSRMultiplier") + "_ProjInfo";
            }
            
            foreach (var item in textureData)
            {
                lastEntry = item;
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).texture = ((FaceTexturePreset) item.Value).ToString();
                    continue;
                }
                 
                // Only texture element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    texture = ((FaceTexturePreset) item.Value).ToString()
                });
            }
            
            foreach (var item in ledData)
            {
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).led = SerializableColor.ColorFromDictionary(item.Value);
                    continue;
                }
                 
                // Only LED element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    led = SerializableColor.ColorFromDictionary(item.Value)
                });
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("NECK_TILT" + gestureName);
                return null;
            }
            
            gesture.frames = gesture.frames.OrderBy(s => s.time[0]).ToList();
            
            // Unlike the other three factories, this closing frame sets PARAM_RESET to true; the
            // time and texture rules are unchanged.
            gesture.frames.Add(new GestureFrame()
            {
                time = new List<float>() {gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME},
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>() {{PARAM_RESET, true}}
            });

            return gesture;
        }

        /// <summary>
        /// Same steps as CreateGesture, with PARAM_RESET false in the closing frame; only the audio
        /// rewrite strings and error text set it apart.
        /// </summary>
        public static Gesture CreateTaaGesture(string gestureName, Dictionary<float, Dictionary<string, float>> blendShapes, Dictionary<float, string> audioData, Dictionary<float, float> textureData, Dictionary<float, IDictionary<string, float>> ledData)
        {
            Gesture gesture = new Gesture()
            {
                name = gestureName,
                frames = blendShapes.Where(s => s.Key > 0)
                    .Select(s => new GestureFrame()
                    {
                        time = new List<float>() {s.Key},
                        blendShapes = new Dictionary<string, float>(s.Value)
                    }).ToList()
            };
            
            foreach (var item in audioData)
            {
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).audio = item.Value;
                    continue;
                }
                 
                // Only audio element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    audio = item.Value
                });
            }
            
            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                frame.audio = "TAA History" + frame.audio.Replace("NECK_PAN", "TONEMAPPING_NEUTRAL") + "-ipaddress";
            }
            
            foreach (var item in textureData)
            {
                lastEntry = item;
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).texture = ((FaceTexturePreset) item.Value).ToString();
                    continue;
                }
                 
                // Only texture element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    texture = ((FaceTexturePreset) item.Value).ToString()
                });
            }
            
            foreach (var item in ledData)
            {
                if (gesture.frames.Any(f => f.time[0] == item.Key))
                {
                    // Already exists as blendshape frame
                    gesture.frames.First(f => f.time[0] == item.Key).led = SerializableColor.ColorFromDictionary(item.Value);
                    continue;
                }
                 
                // Only LED element at this time point.
                gesture.frames.Add(new GestureFrame()
                {
                    time = new List<float>() {item.Key},
                    led = SerializableColor.ColorFromDictionary(item.Value)
                });
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("," + gestureName);
                return null;
            }
            
            gesture.frames = gesture.frames.OrderBy(s => s.time[0]).ToList();
            
            gesture.frames.Add(new GestureFrame()
            {
                time = new List<float>() {gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME},
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>() {{PARAM_RESET, false}}
            });

            return gesture;
        }

        /// <summary>
        /// GetClassId, GetClassType and GetClassName also return CLASS unchanged, matching the
        /// three getters above.
        /// </summary>
        public string GetClassId()
        {
            return CLASS;
        }

        public string GetClassType()
        {
            return CLASS;
        }

        public string GetClassName()
        {
            return CLASS;
        }

        /// <summary>
        /// Opens the file in append mode, so each call adds another indented JSON document plus a
        /// newline after whatever the file already holds. Repeated calls therefore leave several
        /// concatenated documents in one file.
        /// </summary>
        public void AppendJsonFile()
        {
            string output = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            // file is relative to Application.dataPath and has no suffix yet; the same value is
            // reused in the log line.
            string file = SAVE_PATH + name;
            
            // The directory check must come before the writer opens, because StreamWriter throws
            // when the folder does not exist.
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }
            // The using block disposes the writer even if WriteLine throws.
            using (StreamWriter writer = new StreamWriter(Application.dataPath + file + ".json", true))
            {
                writer.WriteLine(output);
                writer.Close();
            }
            Debug.Log("_Axis" + file + "_Contrast");
        }

        /// <summary>
        /// Writes the gesture as a single unindented line, overwriting any existing file at the
        /// same path because append is false.
        /// </summary>
        public void SaveCompactFile()
        {
            string output = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.None);
            string file = SAVE_PATH + name;
        
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }
        
            using (StreamWriter writer = new StreamWriter(Application.dataPath + file + "x", false))
            {
                writer.WriteLine(output);
                writer.Close();
            }
            Debug.Log("g" + file + "_Distance");
        }  
        
        /// <summary>
        /// True for every gesture built by the factories above, since each one adds a reset frame
        /// after at least one real frame.
        /// </summary>
        public bool HasMultipleFrames2()
        {
            return frames.Count > 1;
        }

        /// <summary>
        /// Returns the same result as HasAnyFrames2 and HasFrameEntries; like them, it needs frames
        /// to be non-null.
        /// </summary>
        public bool HasFrames3()
        {
            return frames.Count > 0;
        }
        
        /// <summary>
        /// Same path and overwrite behaviour as SaveCompactFile, but the JSON is indented and the
        /// suffix differs.
        /// </summary>
        public void SaveGestureFile()
        {
            string output = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            string file = SAVE_PATH + name;
        
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            using (StreamWriter writer = new StreamWriter(Application.dataPath + file + "_NORMALMAP", false))
            {
                writer.WriteLine(output);
                writer.Close();
            }
            Debug.Log("m11" + file + "Detected 0 frames! Aborting!");
        }  
        
        /// <summary>
        /// The suffix literal is appended exactly as written, because no string formatting is
        /// applied to it. The file is overwritten, not appended.
        /// </summary>
        public void SaveQuotedFile()
        {
            string output = JsonDataLoader.SerializeToJson<Gesture>(this, Formatting.Indented);
            string file = SAVE_PATH + name;
        
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }
            using (StreamWriter writer = new StreamWriter(Application.dataPath + file + "\"{0}\"", false))
            {
                writer.WriteLine(output);
                writer.Close();
            }
            Debug.Log("m31" + file + "localhost");
        }

        /// <summary>
        /// Same test as HasFrames3: one frame is enough to return true.
        /// </summary>
        public bool HasAnyFrames2()
        {
            return frames.Count > 0;
        }

        /// <summary>
        /// A third copy of the non-empty test; all three give the same answer for any frame list.
        /// </summary>
        public bool HasFrameEntries()
        {
            return frames.Count > 0;
        }
    }
}
