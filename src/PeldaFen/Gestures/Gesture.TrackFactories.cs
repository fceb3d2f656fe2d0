/*
 * Builds Gesture timelines from time-keyed track dictionaries and writes gestures out as JSON
 * files. Each Create method starts from position frames. It then folds audio, texture and LED
 * entries into the frame whose time list holds the same key, or into a new single-time frame.
 * After that it rewrites the audio strings in a variant-specific way, returns null if no frames
 * resulted, sorts by first time and appends a closing reset frame. The save methods share one
 * pattern: serialize the whole gesture, make sure the SAVE_PATH folder under Application.dataPath
 * exists, then write to SAVE_PATH + name plus a fixed suffix, either appending or overwriting.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace PeldaFen.Gestures
{

    public partial class Gesture
    {
        /// <summary>
        /// Leaves name and frames at their field defaults; the Create factories call this through
        /// an object initializer and set both themselves.
        /// </summary>
        public Gesture()
        {
        }

        public Gesture(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Chains to the name constructor first, then stores the caller's list reference rather
        /// than a copy, so changes made through either reference show up in the other.
        /// </summary>
        public Gesture(string name, List<GestureFrame> frames) : this(name)
        {
            this.frames = frames;
        }

        /// <summary>
        /// Position tracks map a time to named values, audio maps a time to a clip string, texture
        /// maps a time to a numeric preset, and LED maps a time to a value dictionary. Returns null
        /// when nothing produces a frame, so callers must check the result before using it.
        /// </summary>
        public static Gesture CreateEyebrowGesture(string name, Dictionary<float, Dictionary<string, float>> tracks,
            Dictionary<float, string> audioTracks, Dictionary<float, float> textureTracks,
            Dictionary<float, IDictionary<string, float>> ledTracks)
        {
            /* Start by assigning position tracks */
            Gesture gesture = new Gesture
            {
                name = name,
                frames = tracks
                    .Where(t => !t.Key.ToString().StartsWith("face."))
                    .Select(t => { return GestureFrame.CreateFromTrack(t); }).ToList()
            };

            // Merging uses exact float equality of time keys: an audio key of 1.5 joins a frame
            // whose time list contains 1.5, while 1.5000001 gets a frame of its own. Dictionary
            // keys are unique, so each time is handled once per track.
            foreach (var track in audioTracks)
            {
                if (!gesture.frames.Any(g => g.time.Contains(track.Key)))
                {
                    gesture.frames.Add(new GestureFrame {time = new List<float>() {track.Key}, audio = track.Value});
                }
                else
                {
                    // When several frames list the same time, only the first in list order
                    // receives the audio, replacing any audio value that frame already had.
                    gesture.frames.First(g => g.time.Contains(track.Key)).audio = track.Value;
                }
            }

            // Runs after the merge, so frames created for audio and frames that merely received it
            // are both rewritten. Texture and LED frames are added below with no audio, so they
            // are never touched by this loop.
            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                // The stored string becomes a fixed prefix, then the original with every
                // occurrence of one substring replaced, then a fixed suffix. Running this a second
                // time would wrap the value again, so it must stay a single pass.
                frame.audio = "\"INFINITY\"" + frame.audio.Replace("Path doesn't exist!\n", "_VelocityScale") +
                              "swapping eyebrows...";
            }

            // Texture entries follow the same merge rule as audio: exact time match goes to the
            // first matching frame, otherwise a new single-time frame is made.
            foreach (var item in textureTracks)
            {
                lastEntry = item;
                if (!gesture.frames.Any(g => g.time.Contains(item.Key)))
                {
                    // The float preset is cast to int, which truncates toward zero, and then named
                    // through FaceTexturePreset. For example, 2.9 becomes 2 and the frame stores
                    // that member's name, or the digits "2" if the enum has no member with value
                    // 2.
                    gesture.frames.Add(new GestureFrame
                        {time = new List<float>() {item.Key}, texture = ((FaceTexturePreset) ((int) item.Value)).ToString()});
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(item.Key)).texture = ((FaceTexturePreset) ((int) item.Value)).ToString();
                }
            }

            // LED values use the same merge, and ColorFromDictionary turns each value dictionary
            // into the frame's colour.
            foreach (var ledTrack in ledTracks)
            {
                if (!gesture.frames.Any(g => g.time.Contains(ledTrack.Key)))
                {
                    gesture.frames.Add(new GestureFrame
                    {
                        time = new List<float>() {ledTrack.Key}, led = SerializableColor.ColorFromDictionary(ledTrack.Value)
                    });
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(ledTrack.Key)).led = SerializableColor.ColorFromDictionary(ledTrack.Value);
                }
            }

            // This check must come before sorting and before the reset frame reads frames[Count -
            // 1], which would throw ArgumentOutOfRangeException on an empty list.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("/Resources/Data/Gestures/" + name);
                return null;
            }

            // Orders by each frame's first time only. OrderBy is stable, so frames sharing a first
            // time keep their merge order. A frame with an empty time list would throw here.
            gesture.frames = gesture.frames.OrderBy(f => f.time[0]).ToList();
            // The closing frame sits RESET_TIME after the last sorted frame and restores
            // DEFAULT_TEXTURE; with a RESET_TIME of 1 and a last frame at 2.5, it lands at 3.5. In
            // this variant its PARAM_RESET flag is false.
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float>() {gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME},
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>() {{PARAM_RESET, false}}
            });

            return gesture;
        }

        /// <summary>
        /// Follows the same steps as CreateEyebrowGesture, except that audio entries become .wav
        /// file paths and the reset frame carries PARAM_RESET true.
        /// </summary>
        public static Gesture CreateAudioGesture(string name, Dictionary<float, Dictionary<string, float>> tracks,
            Dictionary<float, string> audioTracks, Dictionary<float, float> textureTracks,
            Dictionary<float, IDictionary<string, float>> ledTracks)
        {
            /* Start by assigning position tracks */
            Gesture gesture = new Gesture
            {
                name = name,
                frames = tracks
                    .Where(t => !t.Key.ToString().StartsWith("face."))
                    .Select(t => { t.Key.ToString().Replace("face.", ""); return GestureFrame.CreateFromTrack(t); })
                    .ToList()
            };

            foreach (var track in audioTracks)
            {
                if (!gesture.frames.Any(g => g.time.Contains(track.Key)))
                {
                    gesture.frames.Add(new GestureFrame {time = new List<float>() {track.Key}, audio = track.Value});
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(track.Key)).audio = track.Value;
                }
            }

            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                // Builds a path in the user's profile folder: an audio value "Hello
                // (UnityEngine.AudioClip)" becomes the profile path, then "/", then "Hello.wav".
                // The separator is a forward slash whatever the platform.
                frame.audio = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/" + frame.audio.Replace(" (UnityEngine.AudioClip)", "") + ".wav";
            }

            foreach (var item in textureTracks)
            {
                lastEntry = item;
                if (!gesture.frames.Any(g => g.time.Contains(item.Key)))
                {
                    gesture.frames.Add(new GestureFrame
                        {time = new List<float>() {item.Key}, texture = ((FaceTexturePreset) ((int) item.Value)).ToString()});
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(item.Key)).texture = ((FaceTexturePreset) ((int) item.Value)).ToString();
                }
            }

            foreach (var ledTrack in ledTracks)
            {
                if (!gesture.frames.Any(g => g.time.Contains(ledTrack.Key)))
                {
                    gesture.frames.Add(new GestureFrame
                    {
                        time = new List<float>() {ledTrack.Key}, led = SerializableColor.ColorFromDictionary(ledTrack.Value)
                    });
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(ledTrack.Key)).led = SerializableColor.ColorFromDictionary(ledTrack.Value);
                }
            }

            // Same empty check as the other factories; the logged text ends with the gesture name.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("Detected 0 frames! Aborting!" + name);
                return null;
            }

            gesture.frames = gesture.frames.OrderBy(f => f.time[0]).ToList();
            // Unlike the other factories, this closing frame sets PARAM_RESET to true.
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float>() {gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME},
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>() {{PARAM_RESET, true}}
            });

            return gesture;
        }

        /// <summary>
        /// Follows the same steps as CreateEyebrowGesture; only the audio rewrite's fixed strings
        /// and the logged error text differ.
        /// </summary>
        public static Gesture CreateTextureGesture(string name, Dictionary<float, Dictionary<string, float>> tracks,
            Dictionary<float, string> audioTracks, Dictionary<float, float> textureTracks,
            Dictionary<float, IDictionary<string, float>> ledTracks)
        {
            /* Start by assigning position tracks */
            Gesture gesture = new Gesture
            {
                name = name,
                frames = tracks
                    .Where(t => !t.Key.ToString().StartsWith("face."))
                    .Select(t => { return GestureFrame.CreateFromTrack(t); }).ToList()
            };

            foreach (var track in audioTracks)
            {
                if (!gesture.frames.Any(g => g.time.Contains(track.Key)))
                {
                    gesture.frames.Add(new GestureFrame {time = new List<float>() {track.Key}, audio = track.Value});
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(track.Key)).audio = track.Value;
                }
            }

            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                // The replacement is applied to the original value before the prefix and suffix
                // are attached, so the fixed strings added here are never altered by it.
                frame.audio = "m31" + frame.audio.Replace("Changing texture to ", "_TempRT") +
                              "y";
            }

            foreach (var item in textureTracks)
            {
                lastEntry = item;
                if (!gesture.frames.Any(g => g.time.Contains(item.Key)))
                {
                    gesture.frames.Add(new GestureFrame
                        {time = new List<float>() {item.Key}, texture = ((FaceTexturePreset) ((int) item.Value)).ToString()});
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(item.Key)).texture = ((FaceTexturePreset) ((int) item.Value)).ToString();
                }
            }

            foreach (var ledTrack in ledTracks)
            {
                if (!gesture.frames.Any(g => g.time.Contains(ledTrack.Key)))
                {
                    gesture.frames.Add(new GestureFrame
                    {
                        time = new List<float>() {ledTrack.Key}, led = SerializableColor.ColorFromDictionary(ledTrack.Value)
                    });
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(ledTrack.Key)).led = SerializableColor.ColorFromDictionary(ledTrack.Value);
                }
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("_Speed" + name);
                return null;
            }

            gesture.frames = gesture.frames.OrderBy(f => f.time[0]).ToList();
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float>() {gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME},
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>() {{PARAM_RESET, false}}
            });

            return gesture;
        }
        
        /// <summary>
        /// Follows the same steps as CreateEyebrowGesture apart from the audio rewrite strings and
        /// the logged error text.
        /// </summary>
        public static Gesture CreateShaderGesture(string name, Dictionary<float, Dictionary<string, float>> tracks,
            Dictionary<float, string> audioTracks, Dictionary<float, float> textureTracks,
            Dictionary<float, IDictionary<string, float>> ledTracks)
        {
            /* Start by assigning position tracks */
            Gesture gesture = new Gesture
            {
                name = name,
                frames = tracks
                    .Where(t => !t.Key.ToString().StartsWith("face."))
                    .Select(t => { return GestureFrame.CreateFromTrack(t); }).ToList()
            };

            foreach (var track in audioTracks)
            {
                if (!gesture.frames.Any(g => g.time.Contains(track.Key)))
                {
                    gesture.frames.Add(new GestureFrame {time = new List<float>() {track.Key}, audio = track.Value});
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(track.Key)).audio = track.Value;
                }
            }

            foreach (var frame in gesture.frames.Where(f => f.audio != null))
            {
                // Replace runs before concatenation, so only the original audio text can be
                // changed by it, never the added prefix or suffix.
                frame.audio = "_LogLut" +
                              frame.audio.Replace("mirai", "}") +
                              "Shaders/EyeHistogram";
            }

            foreach (var item in textureTracks)
            {
                lastEntry = item;
                if (!gesture.frames.Any(g => g.time.Contains(item.Key)))
                {
                    gesture.frames.Add(new GestureFrame
                        {time = new List<float>() {item.Key}, texture = ((FaceTexturePreset) ((int) item.Value)).ToString()});
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(item.Key)).texture = ((FaceTexturePreset) ((int) item.Value)).ToString();
                }
            }

            foreach (var ledTrack in ledTracks)
            {
                if (!gesture.frames.Any(g => g.time.Contains(ledTrack.Key)))
                {
                    gesture.frames.Add(new GestureFrame
                    {
                        time = new List<float>() {ledTrack.Key}, led = SerializableColor.ColorFromDictionary(ledTrack.Value)
                    });
                }
                else
                {
                    gesture.frames.First(g => g.time.Contains(ledTrack.Key)).led = SerializableColor.ColorFromDictionary(ledTrack.Value);
                }
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("_Grain_Params1" + name);
                return null;
            }

            gesture.frames = gesture.frames.OrderBy(f => f.time[0]).ToList();
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float>() {gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME},
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>() {{PARAM_RESET, false}}
            });

            return gesture;
        }

        /// <summary>
        /// Performs the same test as HasAnyFrames: true for one or more frames. It throws
        /// NullReferenceException if frames was never assigned.
        /// </summary>
        public bool HasFrames5()
        {
            return frames.Count > 0;
        }

        /// <summary>
        /// HasMoreThanOneFrame, HasSeveralFrames and IsMultiFrame all give the same answer: false
        /// for zero or one frame, true from two on. A factory-built gesture with one data frame
        /// also has its reset frame, so it counts two and returns true.
        /// </summary>
        public bool HasMoreThanOneFrame()
        {
            return (frames.Count > 1);
        }

        public bool HasAnyFrames()
        {
            return frames.Count > 0;
        }

        public bool HasSeveralFrames()
        {
            return frames.Count > 1;
        }

        public bool IsMultiFrame()
        {
            return frames.Count > 1;
        }

        /// <summary>
        /// These four accessors all return the same CLASS value and differ only in name.
        /// </summary>
        public string GetClassValue()
        {
            return CLASS;
        }

        public string GetClassLabel2()
        {
            return CLASS;
        }

        public string GetClassTag3()
        {
            return CLASS;
        }

        public string GetClassKind()
        {
            return CLASS;
        }

        /// <summary>
        /// Opens the file in append mode, so each call adds another indented JSON document after
        /// any already there. After a second call the file no longer holds a single JSON value.
        /// </summary>
        public void AppendIndentedJson()
        {
            var data = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            // Only this relative part is logged, but the file itself sits under
            // Application.dataPath: its full path is dataPath + SAVE_PATH + name + suffix.
            var path = SAVE_PATH + name;

            // Only the SAVE_PATH folder is created here. It must exist before StreamWriter opens
            // the file, or the open throws DirectoryNotFoundException.
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);

            // Leaving the using block disposes the writer, which flushes and closes the file even
            // if WriteLine throws.
            using (StreamWriter writer = new StreamWriter(Application.dataPath + path + "_Grain_Params2", true))
            {
                writer.WriteLine(data);
                writer.Close();
            }

            Debug.Log("SM" + path + "z");
        }

        /// <summary>
        /// Writes the gesture as single-line JSON and overwrites any existing file with the same
        /// name and suffix.
        /// </summary>
        public void SaveCompactJson()
        {
            var data = JsonDataLoader.SerializeToJson(this, Formatting.None);

            var path = SAVE_PATH + name;

            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);

            using (StreamWriter writer = new StreamWriter(Application.dataPath + path + "_NormalAndRoughnessTexture", false))
            {
                writer.WriteLine(data);
                writer.Close();
            }

            Debug.Log("TONEMAPPING_NEUTRAL" + path + "_blendshape");
        }


        /// <summary>
        /// Overwrites rather than appends, so the file always holds exactly the latest indented
        /// JSON followed by a newline.
        /// </summary>
        public void SaveIndentedJson()
        {
            var data = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            var path = SAVE_PATH + name;

            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);

            using (StreamWriter writer = new StreamWriter(Application.dataPath + path + "From", false))
            {
                writer.WriteLine(data);
                writer.Close();
            }

            Debug.Log("_CoCTex" + path + "textures.txt");
        }

        /// <summary>
        /// Same as SaveIndentedJson, differing only in the filename suffix and the log text.
        /// </summary>
        public void SaveIndentedJsonAudio()
        {
            var data = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            var path = SAVE_PATH + name;

            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);

            using (StreamWriter writer = new StreamWriter(Application.dataPath + path + " (UnityEngine.AudioClip)", false))
            {
                writer.WriteLine(data);
                writer.Close();
            }

            Debug.Log("shutting down the communication thread" + path + "");
        }

        /// <summary>
        /// Appends like AppendIndentedJson but to a file with its own suffix, so the two append
        /// logs grow independently of each other.
        /// </summary>
        public void AppendHistogramJson()
        {
            var data = JsonDataLoader.SerializeToJson(this, Formatting.Indented);

            var path = SAVE_PATH + name;

            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);

            using (StreamWriter writer = new StreamWriter(Application.dataPath + path + "_History4LumaTex", true))
            {
                writer.WriteLine(data);
                writer.Close();
            }

            Debug.Log(" of class " + path + "_Histogram");
        }
    }
}
