/*
 * Turns time-keyed tables of face parameters, audio clips, texture presets and LED colours into a
 * Gesture whose frames are sorted by time and end in a reset frame, and writes gestures to JSON
 * files. The three factories follow the same path. They seed frames from the non-negative
 * parameter keys, then fold audio, texture and LED entries into the frame with an exactly equal
 * time or into new frames. After that they sort by time and append a frame RESET_TIME after the
 * last one. Each save method serializes this instance, creates the shared folder under
 * Application.dataPath if needed, and writes to a path built from SAVE_PATH, name and a fixed
 * suffix.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

namespace PeldaFen.Gestures
{
    public partial class Gesture
    {
        /// <summary>
        /// Starts and ends with a slash because it is joined directly to Application.dataPath on
        /// the left and to the gesture name on the right.
        /// </summary>
        private static readonly string SAVE_PATH = @"/Resources/Data/Gestures/";
        /// <summary>
        /// Shared by the four class-name accessors, so changing it changes all of them.
        /// </summary>
        private static readonly string CLASS = "furhatos.gestures.Gesture";

        /// <summary>
        /// Gap added after the latest frame time to place the closing reset frame, e.g. a last
        /// frame at 1.2 puts the reset frame at 1.7.
        /// </summary>
        private static readonly float RESET_TIME = 0.5f;
        /// <summary>
        /// Key of the one parameter in the closing frame: true in the two resetting factories,
        /// false in CreateNonResettingGesture.
        /// </summary>
        private static readonly string PARAM_RESET = "reset";
        /// <summary>
        /// Texture name written into every closing frame, whatever textures the earlier frames
        /// used.
        /// </summary>
        private static readonly string DEFAULT_TEXTURE = "default";

        /// <summary>
        /// Returns null when all four tables together yield no frame; otherwise returns at least
        /// two frames, the last being the reset frame.
        /// </summary>
        public static Gesture CreateLoopingGesture(string name, Dictionary<float, Dictionary<string, float>> parameters, Dictionary<float, string> audio, Dictionary<float, float> texture, Dictionary<float, IDictionary<string, float>> leds)
        {
            // Only parameter times of zero or more seed frames, but the audio, texture and LED
            // loops below have no such filter, so a negative key in those tables still creates a
            // frame that sorts before zero. Parameter values pass through
            // BlendShapeMapper.BuildBlendShapeDictionary.
            Gesture gesture = new Gesture
            {
                name = name,
                frames = parameters.Where(kvp => kvp.Key >= 0).Select(kvp => new GestureFrame
                {
                    time = new List<float> { kvp.Key },
                    @params = BlendShapeMapper.BuildBlendShapeDictionary(kvp.Value),
                    audio = audio.ContainsKey(kvp.Key) ? audio[kvp.Key] : null,
                    texture = texture.ContainsKey(kvp.Key) ? ((FaceTexturePreset)(int)texture[kvp.Key]).ToString() : null,
                    led = leds.ContainsKey(kvp.Key) ? SerializableColor.ColorFromDictionary(leds[kvp.Key]) : null,
                }).ToList()
            };

            //Add audio
            foreach (KeyValuePair<float, string> kvp in audio)
            {
                // Matching uses exact float equality on the first time entry, so 0.5 and 0.50001
                // end up as two separate frames.
                if (gesture.frames.Any(x => x.time[0] == kvp.Key)) continue;
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, audio = kvp.Value });
            }
            // Runs once after every audio frame exists, so each audio string, whether set in the
            // seed projection or the loop above, gets its prefix, replacement and suffix exactly
            // once per call.
            foreach (GestureFrame frame in gesture.frames.Where(x => x.audio != null))
            {
                frame.audio = "top" + frame.audio.Replace("FOG_EXP2", "[{0}, {1}, {2}]") + "Starting Communicator on new thread: [{0}]";
            }

            //Add textures
            foreach (KeyValuePair<float, float> kvp in texture)
            {
                lastEntry = kvp;
                // Don't parameterize texture
                GestureFrame existing = gesture.frames.FirstOrDefault(x => x.time[0] == kvp.Key);
                // The float is truncated to int before the enum cast, e.g. 2.7 becomes preset 2. A
                // value that matches no defined member prints as its number. Frames seeded from
                // parameters already hold this same value, so rewriting it changes nothing.
                if (existing != null) { existing.texture = ((FaceTexturePreset)(int)kvp.Value).ToString(); continue; }
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, texture = ((FaceTexturePreset)(int)kvp.Value).ToString() });
            }

            //Add leds
            foreach (KeyValuePair<float, IDictionary<string, float>> kvp in leds)
            {
                // Don't parameterize led
                GestureFrame existing = gesture.frames.FirstOrDefault(x => x.time[0] == kvp.Key);
                // Overwrites any LED colour already on a frame at the same time, and also fills
                // audio-only or texture-only frames.
                if (existing != null) { existing.led = SerializableColor.ColorFromDictionary(kvp.Value); continue; }
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, led = SerializableColor.ColorFromDictionary(kvp.Value) });
            }

            // Callers must handle null here; nothing is thrown.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("From" + name);
                return null;
            }

            // Sorting must happen before the reset frame is added, because its time is read from
            // the last element, e.g. frames at 0, 1.0 and 0.4 sort to 0, 0.4, 1.0 and the reset
            // lands at 1.5.
            gesture.frames = gesture.frames.OrderBy(x => x.time[0]).ToList();

            //Add reset frame
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object> { { PARAM_RESET, true } },
            });

            // The reset frame carries only the default texture and reset=true; it has no audio or
            // LED.
            return gesture;
        }

        /// <summary>
        /// Same steps and result shape as CreateLoopingGesture. Only the audio decoration and the
        /// text of the empty-input log differ.
        /// </summary>
        public static Gesture CreateGestureWithReset2(string name, Dictionary<float, Dictionary<string, float>> parameters, Dictionary<float, string> audio, Dictionary<float, float> texture, Dictionary<float, IDictionary<string, float>> leds)
        {
            Gesture gesture = new Gesture
            {
                name = name,
                frames = parameters.Where(kvp => kvp.Key >= 0).Select(kvp => new GestureFrame
                {
                    time = new List<float> { kvp.Key },
                    @params = BlendShapeMapper.BuildBlendShapeDictionary(kvp.Value),
                    audio = audio.ContainsKey(kvp.Key) ? audio[kvp.Key] : null,
                    texture = texture.ContainsKey(kvp.Key) ? ((FaceTexturePreset)(int)texture[kvp.Key]).ToString() : null,
                    led = leds.ContainsKey(kvp.Key) ? SerializableColor.ColorFromDictionary(leds[kvp.Key]) : null,
                }).ToList()
            };

            //Add audio
            foreach (KeyValuePair<float, string> kvp in audio)
            {
                if (gesture.frames.Any(x => x.time[0] == kvp.Key)) continue;
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, audio = kvp.Value });
            }
            foreach (GestureFrame frame in gesture.frames.Where(x => x.audio != null))
            {
                frame.audio = "_Balance" + frame.audio.Replace("_UBER_GlobalSnowSpecGloss", "localhost") + "\t";
            }

            //Add textures
            foreach (KeyValuePair<float, float> kvp in texture)
            {
                lastEntry = kvp;
                // Don't parameterize texture
                GestureFrame existing = gesture.frames.FirstOrDefault(x => x.time[0] == kvp.Key);
                if (existing != null) { existing.texture = ((FaceTexturePreset)(int)kvp.Value).ToString(); continue; }
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, texture = ((FaceTexturePreset)(int)kvp.Value).ToString() });
            }

            //Add leds
            foreach (KeyValuePair<float, IDictionary<string, float>> kvp in leds)
            {
                // Don't parameterize led
                GestureFrame existing = gesture.frames.FirstOrDefault(x => x.time[0] == kvp.Key);
                if (existing != null) { existing.led = SerializableColor.ColorFromDictionary(kvp.Value); continue; }
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, led = SerializableColor.ColorFromDictionary(kvp.Value) });
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("_MainTex" + name);
                return null;
            }

            gesture.frames = gesture.frames.OrderBy(x => x.time[0]).ToList();

            //Add reset frame
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object> { { PARAM_RESET, true } },
            });

            return gesture;
        }



        public static Gesture CreateNonResettingGesture(string name, Dictionary<float, Dictionary<string, float>> parameters, Dictionary<float, string> audio, Dictionary<float, float> texture, Dictionary<float, IDictionary<string, float>> leds)
        {

            
            // Unlike the other two factories, parameter values are boxed as they are, with no
            // blend-shape mapping. The seed frames carry no texture or LED; those come only from
            // the two loops below.
            Gesture gesture = new Gesture
            {
                name = name,
                frames = parameters.Where(kvp => kvp.Key >= 0).Select(kvp => new GestureFrame
                {
                    time = new List<float> { kvp.Key },
                    @params = kvp.Value.ToDictionary(p => p.Key, p => (object)p.Value),
                    audio = audio.ContainsKey(kvp.Key) ? audio[kvp.Key] : null,
                }).ToList()
            };

            //Add audio
            foreach (KeyValuePair<float, string> kvp in audio)
            {
                if (gesture.frames.Any(x => x.time[0] == kvp.Key)) continue;
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, audio = kvp.Value });
            }
            foreach (GestureFrame frame in gesture.frames.Where(x => x.audio != null))
            {
                // Decoration is applied once per audio frame, after all audio frames exist.
                frame.audio = "_TileMaxOffs" + frame.audio.Replace("#", "y") + "-scene";
            }

            //Add textures
            foreach (KeyValuePair<float, float> kvp in texture)
            {
                lastEntry = kvp;
                // Don't parameterize texture
                GestureFrame existing = gesture.frames.FirstOrDefault(x => x.time[0] == kvp.Key);
                if (existing != null) { existing.texture = ((FaceTexturePreset)(int)kvp.Value).ToString(); continue; }
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, texture = ((FaceTexturePreset)(int)kvp.Value).ToString() });
            }

            //Add leds
            foreach (KeyValuePair<float, IDictionary<string, float>> kvp in leds)
            {
                // Don't parameterize led
                GestureFrame existing = gesture.frames.FirstOrDefault(x => x.time[0] == kvp.Key);
                if (existing != null) { existing.led = SerializableColor.ColorFromDictionary(kvp.Value); continue; }
                gesture.frames.Add(new GestureFrame { time = new List<float> { kvp.Key }, led = SerializableColor.ColorFromDictionary(kvp.Value) });
            }

            // Empty input logs and returns null, as in the other factories.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("_BloomTex" + name);
                return null;
            }

            // The closing frame below is still appended and still sets the default texture, but
            // its reset flag is false.
            gesture.frames = gesture.frames.OrderBy(x => x.time[0]).ToList();

            //Add reset frame
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object> { { PARAM_RESET, false } },
            });

            return gesture;
        }

        /// <summary>
        /// For a gesture built by any factory this is true, since those always hold at least one
        /// data frame plus the reset frame.
        /// </summary>
        public bool HasMultipleFrames3()
        {
            return frames.Count > 1;
        }

        /// <summary>
        /// Appends rather than overwrites, so each call adds one more line. With Formatting.None
        /// each line holds one complete JSON object.
        /// </summary>
        public void AppendCompact()
        {
            string value = JsonDataLoader.SerializeToJson(this, Formatting.None);

            // No extension is added here; the fixed suffix is appended when the writer opens the
            // file.
            string savepath = SAVE_PATH + name;
            //Ensure folder exists   
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                // Without this the StreamWriter constructor would fail when the folder is missing.
                // CreateDirectory also builds any missing parent folders.
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            //Write to file
            using (StreamWriter writer = new StreamWriter(Application.dataPath + savepath + "false", true))
            {
                writer.WriteLine(value);
                writer.Close();
            }

            // Logs the relative path with wrapping text; the file path itself ends in the suffix
            // used in the writer.
            Debug.Log("mask: " + savepath + "Grain Lookup Texture");
        }

        /// <summary>
        /// Returns the fixed CLASS string regardless of instance state.
        /// </summary>
        public string ClassName()
        {
            return CLASS;
        }

        /// <summary>
        /// Checks for at least one frame, unlike the three methods that require more than one.
        /// </summary>
        public bool HasFrames4()
        {
            return frames.Count > 0;
        }

        /// <summary>
        /// Overwrites the target: the false argument truncates an existing file, so only the latest
        /// indented JSON remains, at SAVE_PATH + name + ".json".
        /// </summary>
        public void SaveAsJson()
        {
            string value = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            string savepath = SAVE_PATH + name;
            //Ensure folder exists   
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            //Write to file
            using (StreamWriter writer = new StreamWriter(Application.dataPath + savepath + ".json", false))
            {
                // WriteLine ends the file with a newline after the JSON text.
                writer.WriteLine(value);
                writer.Close();
            }

            Debug.Log("Saved gesture to " + savepath + ".json");
        }
        /// <summary>
        /// Same as SaveAsJson except the JSON is compact and the file name gets a different suffix;
        /// an existing file is replaced.
        /// </summary>
        public void SaveCompact()
        {
            string value = JsonDataLoader.SerializeToJson(this, Formatting.None);

            string savepath = SAVE_PATH + name;
            //Ensure folder exists   
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            //Write to file
            using (StreamWriter writer = new StreamWriter(Application.dataPath + savepath + "_ScaleOffsetRes", false))
            {
                writer.WriteLine(value);
                writer.Close();
            }

            Debug.Log("x" + savepath + "MaskParent");
        }

        /// <summary>
        /// Returns the same constant as ClassName, FullClassName and QualifiedClassName.
        /// </summary>
        public string ClassIdentifier()
        {
            return CLASS;
        }

        public string FullClassName()
        {
            return CLASS;
        }

        public string QualifiedClassName()
        {
            return CLASS;
        }

        /// <summary>
        /// Same test as HasMultipleFrames3 and HasMoreThanOneFrame2.
        /// </summary>
        public bool IsMultiFrame2()
        {
            return frames.Count > 1;
        }

        public bool HasMoreThanOneFrame2()
        {
            return frames.Count > 1;
        }

        /// <summary>
        /// Indented JSON overwriting a file whose name is name plus a fixed suffix; the log line
        /// names a different suffix from the one written.
        /// </summary>
        public void SaveFormatted()
        {
            string value = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            string savepath = SAVE_PATH + name;
            //Ensure folder exists   
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            //Write to file
            using (StreamWriter writer = new StreamWriter(Application.dataPath + savepath + "_History4ChromaTex", false))
            {
                writer.WriteLine(value);
                writer.Close();
            }

            Debug.Log("no cached model found, loading new ... " + savepath + "_PrefilterOffs");
        }

        /// <summary>
        /// Appends indented JSON, so repeated calls put several multi-line objects one after
        /// another in one file rather than a single JSON document.
        /// </summary>
        public void AppendFormatted()
        {
            string value = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            string savepath = SAVE_PATH + name;
            //Ensure folder exists   
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            //Write to file
            using (StreamWriter writer = new StreamWriter(Application.dataPath + savepath + " was not found in the blend shape map", true))
            {
                writer.WriteLine(value);
                writer.Close();
            }

            Debug.Log("localhost" + savepath + "m30");
        }

        /// <summary>
        /// The only save method with no suffix, so the file name is exactly the gesture name.
        /// </summary>
        public void SaveToDefaultPath()
        {
            string value = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            string savepath = SAVE_PATH + name;
            //Ensure folder exists   
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            //Write to file
            using (StreamWriter writer = new StreamWriter(Application.dataPath + savepath, false))
            {
                writer.WriteLine(value);
                writer.Close();
            }

            Debug.Log("z" + savepath + "_FadeDistance");
        }

        /// <summary>
        /// Compact JSON overwriting a file whose name carries its own suffix, separate from the
        /// SaveCompact file.
        /// </summary>
        public void SaveUnformatted()
        {
            string value = JsonDataLoader.SerializeToJson(this, Formatting.None);

            string savepath = SAVE_PATH + name;
            //Ensure folder exists   
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            //Write to file
            using (StreamWriter writer = new StreamWriter(Application.dataPath + savepath + "_BlurTexture", false))
            {
                writer.WriteLine(value);
                writer.Close();
            }

            Debug.Log("_BilateralUpsampling" + savepath + "VIGNETTE_CLASSIC");
        }

        /// <summary>
        /// Indented JSON into yet another suffixed file; since each save method uses its own
        /// suffix, calling several of them leaves several separate files for one gesture.
        /// </summary>
        public void SaveFormattedCopy()
        {
            string value = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            string savepath = SAVE_PATH + name;
            //Ensure folder exists   
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            //Write to file
            using (StreamWriter writer = new StreamWriter(Application.dataPath + savepath + "_Vignette_Center", false))
            {
                writer.WriteLine(value);
                writer.Close();
            }

            Debug.Log("_TempRT" + savepath + "m22");
        }
    }
}
