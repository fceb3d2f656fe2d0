/*
 * Turns per-time cue tables into a time-ordered list of gesture frames and writes gestures to disk
 * as JSON. Each of the four static factories starts from frames that GestureFrameBuilder builds
 * for the frameValues entries it accepts. It then merges in audio, texture and LED cues: a cue
 * either creates a new single-time frame or, for texture and LED, overwrites the matching existing
 * frame. Each factory then sorts the frames, appends a closing frame RESET_TIME past the last one,
 * and returns null when nothing was collected. The factories differ only in the entry filter, the
 * audio-text rewrite, the logged message and the PARAM_RESET flag, and all of them overwrite the
 * shared lastEntry member in their texture loops.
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
        /// Writes the gesture as indented JSON to a file under Application.dataPath whose name is
        /// built from SAVE_PATH, name and a fixed suffix, creating the folder first if it is
        /// missing.
        /// </summary>
        public void SaveIndented()
        {
            string text = JsonDataLoader.SerializeToJson(this, Formatting.Indented);
            // SAVE_PATH is used both as the folder checked below and as a plain prefix of the file
            // path, so the file lands inside that folder only when SAVE_PATH ends with a
            // separator.
            string path = SAVE_PATH + name;
            // Directory.CreateDirectory also creates any missing parent folders, so one call
            // covers a nested SAVE_PATH.
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            // append: false truncates an existing file of the same name, so saving the same
            // gesture again replaces the earlier content instead of adding a second copy.
            using (StreamWriter streamWriter = new StreamWriter(Application.dataPath + path + "Texture", append: false))
            {
                // WriteLine adds a line terminator after the JSON text.
                streamWriter.WriteLine(text);
                streamWriter.Close();
            }
            Debug.Log("left" + path + "_ChannelMixerGreen");
        }

        /// <summary>
        /// Follows the same steps as SaveIndented but uses Formatting.None, so the JSON is on one
        /// line. Its file-name suffix is also different, so the two save methods write separate
        /// files.
        /// </summary>
        public void Save()
        {
            string text = JsonDataLoader.SerializeToJson(this, Formatting.None);
            string path = SAVE_PATH + name;
            if (!Directory.Exists(Application.dataPath + SAVE_PATH))
            {
                Directory.CreateDirectory(Application.dataPath + SAVE_PATH);
            }

            using (StreamWriter streamWriter = new StreamWriter(Application.dataPath + path + "_ConsoleSettings", append: false))
            {
                streamWriter.WriteLine(text);
                streamWriter.Close();
            }
            Debug.Log("_Opacity" + path + "value");
        }

        /// <summary>
        /// Returns the CLASS constant. GetClassLabel, GetClassTag, GetClassKey2, GetClassId2,
        /// GetClassCode and GetClassType2 return that same value.
        /// </summary>
        public string GetClassName2()
        {
            return CLASS;
        }

        public string GetClassLabel()
        {
            return CLASS;
        }

        /// <summary>
        /// Builds a gesture from only those frameValues entries that DelegateCache.HasValues
        /// accepts, and closes it with a reset frame whose PARAM_RESET is true. If no frames result
        /// from any of the four inputs, it logs an error and returns null.
        /// </summary>
        public static Gesture CreateGestureFromFrames(string gestureName, Dictionary<float, Dictionary<string, float>> frameValues, Dictionary<float, string> audioByTime, Dictionary<float, float> textureByTime, Dictionary<float, IDictionary<string, float>> ledByTime)
        {
            // The builder holds the three cue tables so that BuildFrame can read them for each
            // accepted entry. The loops below walk the same tables through the builder's
            // properties.
            GestureFrameBuilder builder = new GestureFrameBuilder();
            builder.AudioByTime = audioByTime;
            builder.TextureByTime = textureByTime;
            builder.LedByTime = ledByTime;
            // Each frameValues entry that passes the filter becomes one frame via BuildFrame. A
            // time that was filtered out can still get a frame later if an audio, texture or LED
            // cue names it.
            Gesture gesture = new Gesture
            {
                name = gestureName,
                frames = frameValues.Where(DelegateCache.Instance.HasValues).Select(builder.BuildFrame).ToList()
            };
            // Audio cues only ever create frames. A cue whose time already has a matching frame is
            // not written here, so that frame keeps whatever audio BuildFrame gave it.
            using (Dictionary<float, string>.Enumerator enumerator = builder.AudioByTime.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    AudioEntry audioEntry = new AudioEntry();
                    audioEntry.TextCue = enumerator.Current;
                    if (!gesture.frames.Any(audioEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            audioEntry.TextCue.Key
				            },
                            audio = audioEntry.TextCue.Value
                        });
                    }
                }
            }

            foreach (GestureFrame item in gesture.frames.Where(DelegateCache.Instance.HasAudio))
            {
                // Rewrites the audio of every frame that HasAudio accepts, covering frames from
                // BuildFrame and from the loop above. Each one gets a fixed substring replaced and
                // is then wrapped in a fixed prefix and suffix. The rewrite runs once, after all
                // audio frames exist, so no text is wrapped twice. Frames that the texture and LED
                // loops create later have no audio set, so they are not touched.
                item.audio = "_ReflectionBlur" + item.audio.Replace("m23", "_Curve") + "m11";
            }

            using (Dictionary<float, float>.Enumerator enumerator3 = builder.TextureByTime.GetEnumerator())
            {
                while (enumerator3.MoveNext())
                {
                    FloatEntryBinder textureEntry = new FloatEntryBinder();
                    textureEntry.TimeCue = enumerator3.Current;
                    // lastEntry is assigned inside a static method, so it is a static member
                    // shared by every call. After the loop it holds the last texture cue
                    // enumerated, or keeps its previous value when textureByTime is empty.
                    lastEntry = textureEntry.TimeCue;
                    // A texture cue either sets the texture on the first frame that MatchesTime
                    // accepts or adds a new frame at the cue's time. The float value is truncated
                    // to int before the enum cast. For example, 2.9 becomes 2 and yields the name
                    // of the FaceTexturePreset member with value 2, or the text "2" if no member
                    // has that value.
                    if (!gesture.frames.Any(textureEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            textureEntry.TimeCue.Key
				            },
                            texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString()
                        });
                    }
                    else
                    {
                        // Only the first matching frame is updated; any later frames that also
                        // match keep their texture.
                        gesture.frames.First(textureEntry.MatchesTime).texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString();
                    }
                }
            }

            // LED cues follow the same pattern as texture cues. The dictionary of channel values
            // becomes a color through SerializableColor.ColorFromDictionary, which is then set on
            // the first matching frame or on a new frame at the cue's time.
            using (Dictionary<float, IDictionary<string, float>>.Enumerator enumerator4 = builder.LedByTime.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    ColorEntryFilter ledEntry = new ColorEntryFilter();
                    ledEntry.LedCue = enumerator4.Current;
                    if (!gesture.frames.Any(ledEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            ledEntry.LedCue.Key
				            },
                            led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value)
                        });
                    }
                    else
                    {
                        // If MatchesTime accepts a frame that an earlier texture cue created, one
                        // frame ends up carrying both that texture and this LED color.
                        gesture.frames.First(ledEntry.MatchesTime).led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value);
                    }
                }
            }

            // Zero frames means nothing survived the filter and all three cue tables were empty.
            // In that case the error names the gesture and the caller gets null instead of a
            // gesture with no frames.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("_TreatBackfaceHitAsMiss" + gestureName);
                return null;
            }

            // Frames are appended in input order above, so they must be sorted before the reset
            // frame is placed. LINQ OrderBy is stable, so frames with equal keys keep the order in
            // which they were added.
            gesture.frames = gesture.frames.OrderBy(DelegateCache.Instance.Time0Value).ToList();
            // The closing frame's time is the first time of whichever frame is now last, plus
            // RESET_TIME. For example, a last frame at 2.5 with RESET_TIME of 0.5 puts this frame
            // at 3.0. Indexing Count - 1 cannot fail here because the empty case has already
            // returned. The frame also resets the texture to DEFAULT_TEXTURE.
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>
			{
				{
					PARAM_RESET,
					true
				}
			}
            });
            return gesture;
        }

        public string GetClassTag()
        {
            return CLASS;
        }

        public string GetClassKey2()
        {
            return CLASS;
        }

        /// <summary>
        /// Follows the same steps as CreateGestureFromFrames, except that frameValues entries must
        /// pass DelegateCache.HasMultipleValues, and the audio rewrite and the error message use
        /// other fixed strings.
        /// </summary>
        public static Gesture CreateGestureFromTimeline(string gestureName, Dictionary<float, Dictionary<string, float>> frameValues, Dictionary<float, string> audioByTime, Dictionary<float, float> textureByTime, Dictionary<float, IDictionary<string, float>> ledByTime)
        {
            GestureFrameBuilder builder = new GestureFrameBuilder();
            builder.AudioByTime = audioByTime;
            builder.TextureByTime = textureByTime;
            builder.LedByTime = ledByTime;
            Gesture gesture = new Gesture
            {
                name = gestureName,
                frames = frameValues.Where(DelegateCache.Instance.HasMultipleValues).Select(builder.BuildFrame).ToList()
            };
            using (Dictionary<float, string>.Enumerator enumerator = builder.AudioByTime.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    AudioEntry audioEntry = new AudioEntry();
                    audioEntry.TextCue = enumerator.Current;
                    if (!gesture.frames.Any(audioEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            audioEntry.TextCue.Key
				            },
                            audio = audioEntry.TextCue.Value
                        });
                    }
                }
            }

            foreach (GestureFrame item in gesture.frames.Where(DelegateCache.Instance.HasAudio))
            {
                // Uses this method's own fixed search, prefix and suffix strings; as before, the
                // rewrite runs in a single pass before any texture or LED frames are added.
                item.audio = "m10" + item.audio.Replace("m22", "y") + "Shaders/EyeHistogram";
            }

            using (Dictionary<float, float>.Enumerator enumerator3 = builder.TextureByTime.GetEnumerator())
            {
                while (enumerator3.MoveNext())
                {
                    FloatEntryBinder textureEntry = new FloatEntryBinder();
                    textureEntry.TimeCue = enumerator3.Current;
                    lastEntry = textureEntry.TimeCue;
                    if (!gesture.frames.Any(textureEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            textureEntry.TimeCue.Key
				            },
                            texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString()
                        });
                    }
                    else
                    {
                        gesture.frames.First(textureEntry.MatchesTime).texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString();
                    }
                }
            }

            using (Dictionary<float, IDictionary<string, float>>.Enumerator enumerator4 = builder.LedByTime.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    ColorEntryFilter ledEntry = new ColorEntryFilter();
                    ledEntry.LedCue = enumerator4.Current;
                    if (!gesture.frames.Any(ledEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            ledEntry.LedCue.Key
				            },
                            led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value)
                        });
                    }
                    else
                    {
                        gesture.frames.First(ledEntry.MatchesTime).led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value);
                    }
                }
            }

            if (gesture.frames.Count == 0)
            {
                Debug.LogError("\"INFINITY\"" + gestureName);
                return null;
            }

            // Sorting again comes before the reset frame is appended, so the closing time is
            // measured from the frame that sorts last.
            gesture.frames = gesture.frames.OrderBy(DelegateCache.Instance.Time0Value).ToList();
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>
			{
				{
					PARAM_RESET,
					true
				}
			}
            });
            return gesture;
        }

        /// <summary>
        /// Returns true when there are at least two frames. Right after any factory here returns a
        /// gesture this always holds, because the non-empty frame list gains the reset frame.
        /// HasFrameSequence and HasPlayableFrames make the same test.
        /// </summary>
        public bool HasMultipleFrames4()
        {
            return frames.Count > 1;
        }

        /// <summary>
        /// Repeats CreateGestureFromFrames step for step, with the HasValues filter and PARAM_RESET
        /// set to true. Only the fixed strings in the audio rewrite and the error message differ.
        /// </summary>
        public static Gesture CreateGestureWithReset(string gestureName, Dictionary<float, Dictionary<string, float>> frameValues, Dictionary<float, string> audioByTime, Dictionary<float, float> textureByTime, Dictionary<float, IDictionary<string, float>> ledByTime)
        {
            GestureFrameBuilder builder = new GestureFrameBuilder();
            builder.AudioByTime = audioByTime;
            builder.TextureByTime = textureByTime;
            builder.LedByTime = ledByTime;
            Gesture gesture = new Gesture
            {
                name = gestureName,
                frames = frameValues.Where(DelegateCache.Instance.HasValues).Select(builder.BuildFrame).ToList()
            };
            using (Dictionary<float, string>.Enumerator enumerator = builder.AudioByTime.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    AudioEntry audioEntry = new AudioEntry();
                    audioEntry.TextCue = enumerator.Current;
                    if (!gesture.frames.Any(audioEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            audioEntry.TextCue.Key
				            },
                            audio = audioEntry.TextCue.Value
                        });
                    }
                }
            }

            foreach (GestureFrame item in gesture.frames.Where(DelegateCache.Instance.HasAudio))
            {
                // The search text here is a CRLF line break, so every such break in the audio text
                // is replaced before the prefix and suffix are added.
                item.audio = "MaskParent" + item.audio.Replace("\r\n", "_CameraToWorldMatrix") + "Toggle Edit Mask";
            }

            using (Dictionary<float, float>.Enumerator enumerator3 = builder.TextureByTime.GetEnumerator())
            {
                while (enumerator3.MoveNext())
                {
                    FloatEntryBinder textureEntry = new FloatEntryBinder();
                    textureEntry.TimeCue = enumerator3.Current;
                    lastEntry = textureEntry.TimeCue;
                    if (!gesture.frames.Any(textureEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            textureEntry.TimeCue.Key
				            },
                            texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString()
                        });
                    }
                    else
                    {
                        gesture.frames.First(textureEntry.MatchesTime).texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString();
                    }
                }
            }

            using (Dictionary<float, IDictionary<string, float>>.Enumerator enumerator4 = builder.LedByTime.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    ColorEntryFilter ledEntry = new ColorEntryFilter();
                    ledEntry.LedCue = enumerator4.Current;
                    if (!gesture.frames.Any(ledEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            ledEntry.LedCue.Key
				            },
                            led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value)
                        });
                    }
                    else
                    {
                        gesture.frames.First(ledEntry.MatchesTime).led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value);
                    }
                }
            }

            // As in the other factories, reaching this check with no frames means neither
            // frameValues nor any cue table contributed one.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("peldafen_ModifierBlinkRight" + gestureName);
                return null;
            }

            gesture.frames = gesture.frames.OrderBy(DelegateCache.Instance.Time0Value).ToList();
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>
			{
				{
					PARAM_RESET,
					true
				}
			}
            });
            return gesture;
        }

        public string GetClassId2()
        {
            return CLASS;
        }

        public bool HasFrameSequence()
        {
            return frames.Count > 1;
        }

        public bool HasPlayableFrames()
        {
            return frames.Count > 1;
        }

        public string GetClassCode()
        {
            return CLASS;
        }

        /// <summary>
        /// Uses the HasMultipleValues filter like CreateGestureFromTimeline. It still appends a
        /// closing frame RESET_TIME past the last one, but with PARAM_RESET explicitly set to false
        /// rather than left out.
        /// </summary>
        public static Gesture CreateGestureWithoutReset(string gestureName, Dictionary<float, Dictionary<string, float>> frameValues, Dictionary<float, string> audioByTime, Dictionary<float, float> textureByTime, Dictionary<float, IDictionary<string, float>> ledByTime)
        {
            GestureFrameBuilder builder = new GestureFrameBuilder();
            builder.AudioByTime = audioByTime;
            builder.TextureByTime = textureByTime;
            builder.LedByTime = ledByTime;
            Gesture gesture = new Gesture
            {
                name = gestureName,
                frames = frameValues.Where(DelegateCache.Instance.HasMultipleValues).Select(builder.BuildFrame).ToList()
            };
            using (Dictionary<float, string>.Enumerator enumerator = builder.AudioByTime.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    AudioEntry audioEntry = new AudioEntry();
                    audioEntry.TextCue = enumerator.Current;
                    if (!gesture.frames.Any(audioEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            audioEntry.TextCue.Key
				            },
                            audio = audioEntry.TextCue.Value
                        });
                    }
                }
            }

            foreach (GestureFrame item in gesture.frames.Where(DelegateCache.Instance.HasAudio))
            {
                // Replace matches only the whole fixed phrase. Audio text that does not contain it
                // is wrapped unchanged.
                item.audio = " inputValue: " + item.audio.Replace("Null for this non-null object, property ", "shapeindex count: ") + ". Object type is ";
            }

            using (Dictionary<float, float>.Enumerator enumerator3 = builder.TextureByTime.GetEnumerator())
            {
                while (enumerator3.MoveNext())
                {
                    FloatEntryBinder textureEntry = new FloatEntryBinder();
                    textureEntry.TimeCue = enumerator3.Current;
                    lastEntry = textureEntry.TimeCue;
                    if (!gesture.frames.Any(textureEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            textureEntry.TimeCue.Key
				            },
                            texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString()
                        });
                    }
                    else
                    {
                        gesture.frames.First(textureEntry.MatchesTime).texture = ((FaceTexturePreset)(int)textureEntry.TimeCue.Value).ToString();
                    }
                }
            }

            using (Dictionary<float, IDictionary<string, float>>.Enumerator enumerator4 = builder.LedByTime.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    ColorEntryFilter ledEntry = new ColorEntryFilter();
                    ledEntry.LedCue = enumerator4.Current;
                    if (!gesture.frames.Any(ledEntry.MatchesTime))
                    {
                        gesture.frames.Add(new GestureFrame
                        {
                            time = new List<float>
				            {
					            ledEntry.LedCue.Key
				            },
                            led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value)
                        });
                    }
                    else
                    {
                        gesture.frames.First(ledEntry.MatchesTime).led = SerializableColor.ColorFromDictionary(ledEntry.LedCue.Value);
                    }
                }
            }

            // An empty result is handled the same way as in the other factories: the error is
            // logged with the gesture name appended and null is returned.
            if (gesture.frames.Count == 0)
            {
                Debug.LogError("_ScreenEdgeFading" + gestureName);
                return null;
            }

            gesture.frames = gesture.frames.OrderBy(DelegateCache.Instance.Time0Value).ToList();
            // Unlike the other three factories, the appended frame's PARAM_RESET value is false.
            // Its time and DEFAULT_TEXTURE are set the same way.
            gesture.frames.Add(new GestureFrame
            {
                time = new List<float> { gesture.frames[gesture.frames.Count - 1].time[0] + RESET_TIME },
                texture = DEFAULT_TEXTURE,
                @params = new Dictionary<string, object>
			{
				{
					PARAM_RESET,
					false
				}
			}
            });
            return gesture;
        }

        public string GetClassType2()
        {
            return CLASS;
        }
    }
}
