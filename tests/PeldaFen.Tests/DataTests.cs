/*
 * Tests gesture building and saving, blend-shape mapping, JSON loading, HSV conversion, small
 * helpers, post-processing effects and texture loading, each run against a fresh scene from Host.
 * Gesture factories and save methods are found by reflection, so the theories run every public
 * method that returns a Gesture through the same inputs and compare frame times, params, audio,
 * textures and LEDs. Tests that touch files point Application.dataPath at a temporary folder
 * through TempDataPath, which must be disposed to put the old path back. Effect tests build a
 * deferred camera with a PostProcessingBehaviour, step one frame with fog turned on only for that
 * frame, then read the uber material and the camera's command buffer. Log output is captured with
 * Host.Log and checked with AssertLogged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PeldaFen.Gestures;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;
using Xunit;
using Audio = System.Collections.Generic.Dictionary<float, string>;
using Leds = System.Collections.Generic.Dictionary<float, System.Collections.Generic.IDictionary<string, float>>;
using Textures = System.Collections.Generic.Dictionary<float, float>;
using Track = System.Collections.Generic.Dictionary<float, System.Collections.Generic.Dictionary<string, float>>;

namespace PeldaFen.Tests;

public class DataTests
{
    /// <summary>A fresh folder as Application.dataPath while the test runs; deleted after.</summary>
    private sealed class TempDataPath : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the outer data path
        /// before the constructor replaces it.
        /// </summary>
        private readonly string previous = Application.dataPath;
        /// <summary>
        /// Each instance gets its own uniquely named folder, so parallel or repeated tests never
        /// share written files.
        /// </summary>
        public readonly string Path = Directory.CreateTempSubdirectory("peldafen-").FullName;
        public TempDataPath() => Application.dataPath = Path;
        /// <summary>
        /// Restores the path first, then deletes the folder and everything written into it; a test
        /// that skips the using scope would leave later tests reading from a deleted folder.
        /// </summary>
        public void Dispose() { Application.dataPath = previous; Directory.Delete(Path, true); }
    }

    /// <summary>
    /// Looks the factory up by name alone and calls it with a null target, so it must be a public
    /// static method taking name, shapes, audio, textures and LEDs in that order. A null return
    /// from the factory stays null through the cast.
    /// </summary>
    private static Gesture Build(string factory, Track shapes, Audio audio, Textures textures, Leds leds, string name = "nod") =>
        (Gesture)typeof(Gesture).GetMethod(factory).Invoke(null, new object[] { name, shapes, audio, textures, leds });

    /// <summary>
    /// Single throws on zero or several matches, so every call also asserts that exactly one frame
    /// sits at that time. The comparison is exact float equality, so times must be the same
    /// literals used in the inputs.
    /// </summary>
    private static GestureFrame At(Gesture g, float time) => g.frames.Single(f => f.time[0] == time);

    private static (int, int, int) Rgb(SerializableColor c) => (c.red, c.green, c.blue);

    /// <summary>
    /// Invariant culture keeps "0.5" parsing the same on any machine, and "NaN" parses to
    /// float.NaN, which one theory relies on.
    /// </summary>
    private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Turns "a=1;b=2" into a name-to-value map. A repeated name throws from ToDictionary, and
    /// insertion order is the spec's order, which the mapper tests depend on.
    /// </summary>
    private static Dictionary<string, float> Shapes(string spec) =>
        spec.Split(';').Select(p => p.Split('=')).ToDictionary(p => p[0], p => F(p[1]));

    private static void AssertLogged(string expected, string log)
    {
        // A null expectation demands a completely empty log; otherwise the expected text only has
        // to appear somewhere in it.
        if (expected == null) Assert.Equal("", log); else Assert.Contains(expected, log);
    }

    // ---- 21. Gestures ----

    [Fact]
    public void Gesture_FromTracks_OrderedFramesThenAReset()
    {
        Host.NewScene();
        // Keys are inserted out of time order to show that the factory sorts frames by time
        // itself.
        Gesture g = Gesture.CreateLoopingGesture("nod",
            new Track { [0.5f] = Shapes("peldafen_BrowsUp=40;Pan=10"), [0f] = Shapes("peldafen_ModifierBlink=100") },
            new Audio { [0.5f] = "hi", [0.25f] = "ho" }, new Textures { [0.5f] = 3, [1f] = 4 },
            new Leds { [0.25f] = Shapes("Red=1"), [1.5f] = Shapes("Red=10;Green=20;Blue=30") });

        // The times are the union of shape (0, 0.5), audio (0.25, 0.5), texture (0.5, 1) and LED
        // (0.25, 1.5) times, plus a final frame at 2, half a second after the last entry at 1.5.
        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 1f, 1.5f, 2f }, g.frames.Select(f => f.time.Single()));
        // A modifier blink of 100 lands on both eye-blink params at 1, so the raw 0-100 value is
        // divided by 100.
        Assert.Equal(new Dictionary<string, object> { ["EyeBlink_L"] = 1f, ["EyeBlink_R"] = 1f }, At(g, 0f).@params);
        // BrowsUp 40 becomes 0.4 with its prefix dropped, while Pan 10 becomes NECK_PAN and keeps
        // its raw value.
        Assert.Equal(new Dictionary<string, object> { ["BrowsUp"] = 0.4f, ["NECK_PAN"] = 10f }, At(g, 0.5f).@params);
        // At 0.5 the audio comes out in the decorated form asserted here and texture index 3 comes
        // out as the preset name "blush".
        Assert.Equal(("tophiStarting Communicator on new thread: [{0}]", "blush"), (At(g, 0.5f).audio, At(g, 0.5f).texture));
        // The texture at 1 is index 4, and the LED at 1.5 carries all three channels unchanged.
        Assert.Equal(("cold_despair", (10, 20, 30)), (At(g, 1f).texture, Rgb(At(g, 1.5f).led)));
        // The trailing frame restores the "default" texture and, for this factory, sets the reset
        // flag in its params.
        Assert.Equal(("default", true), (g.frames.Last().texture, g.frames.Last().@params["reset"]));
    }

    /// <summary>
    /// GetMethods returns public methods only, and the filter keeps any that return Gesture; each
    /// name becomes one theory row.
    /// </summary>
    public static IEnumerable<object[]> Factories() =>
        typeof(Gesture).GetMethods().Where(m => m.ReturnType == typeof(Gesture)).Select(m => new object[] { m.Name });

    // Shapes at 0.75 (every factory keeps them), audio at 0.5 and 1, textures at 1 (taken) and 1.25, LEDs at 1.25 (taken) and 1.5;
    // a texture or LED at a taken time joins that frame.
    [Theory]
    [MemberData(nameof(Factories))]
    public void Gesture_EveryFactory_OneFramePerTimeInOrderThenAReset(string factory)
    {
        Host.NewScene();
        // Expected times: audio 0.5, shapes 0.75, audio and texture 1, texture and LED 1.25, LED
        // 1.5, then the closing frame at 1.5 + 0.5 = 2.
        Gesture g = Build(factory, new Track { [0.75f] = Shapes("peldafen_BrowsUp=40;peldafen_Smile=50") }, new Audio { [1f] = "bye", [0.5f] = "hello" },
            new Textures { [1.25f] = 4, [1f] = 3 }, new Leds { [1.5f] = Shapes("Red=10;Green=20"), [1.25f] = Shapes("Red=1") });

        Assert.Equal(new[] { 0.5f, 0.75f, 1f, 1.25f, 1.5f, 2f }, g.frames.Select(f => f.time.Single()));
        Assert.NotEqual("bye", At(g, 1f).audio); // audio is decorated, each the same way
        // Swapping the clip name in the 0.5 audio must reproduce the 1 audio exactly, which proves
        // every factory wraps clip names in the same pattern; the texture index 3 at 1 must read
        // "blush".
        Assert.Equal((At(g, 1f).audio, "blush"), (At(g, 0.5f).audio.Replace("hello", "bye"), At(g, 1f).texture));
        // The LED at 1.5 lists only red and green, so blue must come out as 0.
        Assert.Equal(("cold_despair", 1, (10, 20, 0)), (At(g, 1.25f).texture, At(g, 1.25f).led.red, Rgb(At(g, 1.5f).led)));
        // The last frame always carries the "default" texture; its reset flag must be true unless
        // the factory is named in NotResetting.
        Assert.Equal(("default", !NotResetting.Split(' ').Contains(factory)), (g.frames.Last().texture, g.frames.Last().@params["reset"]));

        // With every input empty the factory must return null and log the gesture's name.
        string log = Host.Log(() => g = Build(factory, new Track(), new Audio(), new Textures(), new Leds(), "empty_gesture"));
        Assert.Null(g); // no frames at all: null, and the name logged
        Assert.Contains("empty_gesture", log);
    }

    /// <summary>
    /// Names are matched by splitting on single spaces, so each entry must be the exact method name
    /// with one space between entries.
    /// </summary>
    private const string NotResetting = "CreateNonResettingGesture CreateGesture CreateGestureWithTail CreateTaaGesture CreateGestureWithoutReset " +
        "BuildGesture2 BuildGestureFromMaps BuildGesture BuildStaticGesture CreateEyebrowGesture CreateTextureGesture CreateShaderGesture";

    // Audio, texture and LED entries at the time of a shape frame, an audio frame or a texture frame all join that frame.
    [Theory]
    [MemberData(nameof(Factories))]
    public void Gesture_EntriesAtATakenTime_JoinItsFrame(string factory)
    {
        Host.NewScene();
        Gesture g = Build(factory, new Track { [0.5f] = Shapes("peldafen_BrowsUp=40;peldafen_Smile=50") }, new Audio { [0.5f] = "hello", [1f] = "bye" },
            new Textures { [0.5f] = 3, [1f] = 3, [1.25f] = 3 }, new Leds { [0.5f] = Shapes("Red=1"), [1f] = Shapes("Red=1"), [1.25f] = Shapes("Red=1") });

        // The shape, audio, texture and LED entries collapse into frames at 0.5, 1 and 1.25, and
        // the closing frame follows at 1.25 + 0.5 = 1.75.
        Assert.Equal(new[] { 0.5f, 1f, 1.25f, 1.75f }, g.frames.Select(f => f.time.Single()));
        // The null-conditional lets a factory that drops audio pass only if it drops it at both
        // times; otherwise the 1 audio must equal the 0.5 audio with the clip name swapped.
        Assert.Equal(At(g, 1f).audio, At(g, 0.5f).audio?.Replace("hello", "bye"));
        // led?.red yields null when a frame has no LED, which fails against 1, so every factory
        // must keep the LED and texture at all three times.
        Assert.All(new[] { 0.5f, 1f, 1.25f }, t => Assert.Equal(("blush", 1), (At(g, t).texture, At(g, t).led?.red)));
    }

    // The shape tracks each family of factories keeps, of -0.5 (2 shapes), 0 (2), 0.25 (none), 0.5 (1), 0.75 (a NaN), and where
    // their shapes go: mapped into params, raw into params, or into blendShapes; the audio at 0.5 joins the frame there.
    [Theory]
    [InlineData("CreateLoopingGesture", "0 0.25 0.5 0.75", "mapped")]
    [InlineData("CreateNonResettingGesture", "0 0.25 0.5 0.75", "params")]
    [InlineData("CreateGesture", "0.25 0.5 0.75", "blendShapes")]
    [InlineData("CreateGestureFromFrames", "-0.5 0 0.5 0.75", "mapped")]
    [InlineData("CreateGestureFromTimeline", "-0.5 0 0.75", "mapped")]
    [InlineData("BuildGesture2", "-0.5 0 0.25 0.5", "blendShapes")]
    [InlineData("CreateEyebrowGesture", "-0.5 0 0.25 0.5 0.75", "blendShapes")]
    [InlineData("CreateAudioGesture", "-0.5 0 0.25 0.5 0.75", "blendShapes")]
    public void Gesture_FactoryFamilies_KeepTheirShapeTracks(string factory, string kept, string shapes)
    {
        Host.NewScene();
        Gesture g = Build(factory, new Track
            {
                [0.75f] = Shapes("peldafen_BrowsUp=NaN;peldafen_Smile=50"), [0.5f] = Shapes("peldafen_BrowsUp=40"), [0.25f] = new Dictionary<string, float>(),
                [0f] = Shapes("peldafen_BrowsUp=40;peldafen_Smile=50"), [-0.5f] = Shapes("peldafen_BrowsUp=40;peldafen_Smile=50"),
            },
            new Audio { [0.5f] = "hello" }, new Textures(), new Leds());

        // RemoveEmptyEntries keeps an empty kept string from producing a bogus time.
        float[] keptTimes = kept.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(F).ToArray();
        // Expected times are the kept shape times plus the audio time 0.5, sorted and
        // de-duplicated, then the closing frame at 0.5 past the later of 0.5 and the last kept
        // time. For CreateGestureFromTimeline that gives -0.5, 0, 0.5, 0.75, 1.25; for
        // BuildGesture2, whose last kept time is 0.5, the close is 1.
        Assert.Equal(keptTimes.Append(0.5f).Distinct().OrderBy(t => t).Append(0.5f + Math.Max(0.5f, keptTimes.DefaultIfEmpty().Max())),
            g.frames.Select(f => f.time.Single()));
        // The 0.25 track is empty, so it has no BrowsUp to look for. The NaN BrowsUp at 0.75 must
        // still appear where that track is kept. Mapped families drop the prefix, the others keep
        // the raw name, and blendShapes families store it in blendShapes rather than params.
        foreach (float t in keptTimes.Where(t => t != 0.25f))
            Assert.Contains(shapes == "mapped" ? "BrowsUp" : "peldafen_BrowsUp", shapes == "blendShapes" ? At(g, t).blendShapes.Keys : At(g, t).@params.Keys);
        // Every family must keep the audio entry at 0.5, whether or not it kept a shape track
        // there.
        Assert.NotNull(At(g, 0.5f).audio);
    }

    [Fact]
    public void Gesture_AudioGesture_AudioIsAWaveInTheUsersHome()
    {
        Host.NewScene();
        Gesture g = Gesture.CreateAudioGesture("talk", new Track(), new Audio { [0.5f] = "hello (UnityEngine.AudioClip)" }, new Textures(), new Leds());
        // The clip's " (UnityEngine.AudioClip)" suffix is dropped and the name becomes a .wav path
        // directly under the user profile folder.
        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/hello.wav", At(g, 0.5f).audio);
    }

    /// <summary>
    /// One shape frame at 0.5 plus the closing frame gives the two frames the save test checks.
    /// </summary>
    private static Gesture SmallGesture() =>
        Gesture.CreateGesture("wave", new Track { [0.5f] = Shapes("peldafen_Smile=50") }, new Audio(), new Textures(), new Leds());

    /// <summary>
    /// Each row names a parameterless save method and the suffix it appends to "wave" for the file
    /// name, after any "+" and "~" markers; an empty suffix means the file is named just "wave".
    /// </summary>
    [Theory]
    [InlineData("SaveAsJson", ".json")]
    [InlineData("AppendCompact", "+~false")]
    [InlineData("SaveCompact", "~_ScaleOffsetRes")]
    [InlineData("SaveFormatted", "_History4ChromaTex")]
    [InlineData("AppendFormatted", "+ was not found in the blend shape map")]
    [InlineData("SaveToDefaultPath", "")]
    [InlineData("SaveUnformatted", "~_BlurTexture")]
    [InlineData("SaveFormattedCopy", "_Vignette_Center")]
    [InlineData("AppendJsonFile", "+.json")]
    [InlineData("SaveCompactFile", "~x")]
    [InlineData("SaveGestureFile", "_NORMALMAP")]
    [InlineData("SaveQuotedFile", "\"{0}\"")]
    [InlineData("SaveIndented", "Texture")]
    [InlineData("Save", "~_ConsoleSettings")]
    [InlineData("AppendIndentedJson2", "+*")]
    [InlineData("AppendIndentedJsonCopy", "+Mouse ScrollWheel")]
    [InlineData("AppendIndentedJsonBackup", "+Face")]
    [InlineData("OverwriteJson", "~_Vignette_Mask")]
    [InlineData("AppendIndentedJsonLog", "+true")]
    [InlineData("SaveToFile", "_UBER_GlobalSnowSpecGloss")]
    [InlineData("AppendToFile", "+_History3LumaTex")]
    [InlineData("AppendIndentedJson", "+_Grain_Params2")]
    [InlineData("SaveCompactJson", "~_NormalAndRoughnessTexture")]
    [InlineData("SaveIndentedJson", "From")]
    [InlineData("SaveIndentedJsonAudio", " (UnityEngine.AudioClip)")]
    [InlineData("AppendHistogramJson", "+_History4LumaTex")]
    public void Gesture_EverySaveMethod_WritesItsFile(string method, string file) // "+" appends, "~" compact JSON
    {
        // "+~false", for example, means append, compact, and a file named "wavefalse"; a suffix
        // with no markers overwrites with indented JSON.
        bool appends = file.StartsWith('+'), indented = !file.TrimStart('+').StartsWith('~');
        Host.NewScene();
        Gesture g = SmallGesture();
        using var data = new TempDataPath();
        // Type.EmptyTypes picks the overload that takes no arguments, so overloads with parameters
        // do not make the lookup ambiguous.
        MethodInfo save = typeof(Gesture).GetMethod(method, Type.EmptyTypes);
        // Saving twice separates appending methods, which leave two copies, from overwriting ones,
        // which leave one.
        string log = Host.Log(() => { save.Invoke(g, null); save.Invoke(g, null); });

        // The expected text is the loader's own serialisation in the same formatting, followed by
        // the platform newline.
        string once = JsonDataLoader.SerializeToJson(g, indented ? Formatting.Indented : Formatting.None) + Environment.NewLine;
        Assert.Equal(appends ? once + once : once, File.ReadAllText(Path.Combine(data.Path, "Resources/Data/Gestures", "wave" + file.TrimStart('+', '~'))));
        // Indented output spans several lines and compact output is one line, so this checks the
        // marker against the file itself.
        Assert.Equal(indented, once.Trim().Contains('\n'));
        JObject json = JObject.Parse(once);
        // Two frames: the shape frame at 0.5 and the closing frame.
        Assert.Equal(("wave", "furhatos.gestures.Gesture", 2), ((string)json["name"], (string)json["class"], json["frames"].Count()));
        Assert.Contains("/Resources/Data/Gestures/wave", log);
    }

    // ---- 22. BlendShapeMapper ----

    [Fact]
    public void Mapper_MapsThroughTheShippedMapAndScales()
    {
        Host.NewScene();
        // Clears the private static cache so the map is read afresh here rather than reused from
        // an earlier test.
        typeof(BlendShapeMapper).GetField("blendshapesMap", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // The map loads afresh through JsonDataLoader.LoadJsonObject from Resources/data/BlendShapeMap.json (job 23's real input).
        Dictionary<string, object> frame = null;
        string log = Host.Log(() => frame = BlendShapeMapper.BuildBlendShapeDictionary(
            Shapes("peldafen_ModifierBlink=80;peldafen_BrowsUp=50;Tilt=-10;peldafen_JawOpen=100")));

        // The blink of 80 is split to both eyes and divided by 100, BrowsUp 50 becomes 0.5, and
        // Tilt keeps its raw -10 under the neck name. JawOpen 100 becomes 0.2, so the divisor
        // comes from the map entry rather than being a fixed 100.
        Assert.Equal(new Dictionary<string, object>
        {
            ["EyeBlink_L"] = 0.8f, ["EyeBlink_R"] = 0.8f, ["BrowsUp"] = 0.5f, ["NECK_TILT"] = -10f, ["GLOB_JawOpen"] = 0.2f,
        }, frame);
        Assert.Equal("", log);
    }

    /// <summary>
    /// Input order matters. When the left blink comes first, the general blink fills only the right
    /// eye. When the general blink comes first, it takes both eyes, and the later left entry is
    /// logged as unmapped and kept raw at 0.3. Unknown names such as Nose are kept, scaled, and
    /// logged.
    /// </summary>
    [Theory]
    [InlineData("peldafen_ModifierBlinkLeft=30;peldafen_ModifierBlink=80", "EyeBlink_L=0.3;EyeBlink_R=0.8", null)]
    [InlineData("peldafen_ModifierBlink=80;peldafen_ModifierBlinkLeft=30", "EyeBlink_L=0.8;EyeBlink_R=0.8;peldafen_ModifierBlinkLeft=0.3",
        "peldafen_ModifierBlinkLeft was not found in the blend shape map")]
    [InlineData("Nose=20;peldafen_Frown=50", "Nose=0.2;Frown=0.5", "Nose was not found in the blend shape map")]
    public void Mapper_UnplacedShapesKeptRawAndLogged(string input, string expected, string logged)
    {
        Host.NewScene();
        Dictionary<string, object> frame = null;
        string log = Host.Log(() => frame = BlendShapeMapper.BuildBlendShapeDictionary(Shapes(input)));
        // The expected values are boxed to object so the dictionary types match for the equality
        // check.
        Assert.Equal(Shapes(expected).ToDictionary(p => p.Key, p => (object)p.Value), frame);
        AssertLogged(logged, log);
    }

    /// <summary>
    /// A known prefixed name loses its prefix silently, while an unknown name comes back unchanged
    /// with a log line.
    /// </summary>
    [Theory]
    [InlineData("peldafen_Frown", "Frown", null)]
    [InlineData("Nose", "Nose", "Blend shape index Nose has no JSON mapping")]
    public void Mapper_MapBlendShape_UnknownLoggedAndKept(string name, string expected, string logged)
    {
        Host.NewScene();
        string mapped = null;
        string log = Host.Log(() => mapped = BlendShapeMapper.MapBlendShape(name));
        Assert.Equal(expected, mapped);
        AssertLogged(logged, log);
    }

    // ---- 23. JsonDataLoader ----

    public class Cue { public FaceTexturePreset texture; public float weight; }

    [Fact]
    public void Json_LoadJsonList_ReadsAListFromResourcesData()
    {
        using var data = new TempDataPath();
        // The loader reads from Resources/data under the data path and is given the file name
        // without its extension.
        File.WriteAllText(Directory.CreateDirectory(data.Path + "/Resources/data").FullName + "/cue_list.json", "[{\"texture\":\"blush\",\"weight\":0.5},{\"texture\":\"heart_eyes\"}]");
        List<Cue> cues = JsonDataLoader.LoadJsonList<Cue>("cue_list");
        // The second object has no weight, so it reads as 0.
        Assert.Equal(new[] { (FaceTexturePreset.blush, 0.5f), (FaceTexturePreset.heart_eyes, 0f) }, cues.Select(c => (c.texture, c.weight)));
    }

    /// <summary>
    /// A null content means no file is written, which shows up as an ArgumentNullException in the
    /// log. The JSON literal null yields the definition-file message naming the relative path.
    /// </summary>
    [Theory]
    [InlineData(true, null, "ArgumentNullException")]
    [InlineData(true, "null", "Cannot load definition file <data/cue_null_list.json>")]
    [InlineData(false, null, "ArgumentNullException")]
    [InlineData(false, "null", "Cannot load definition file <data/cue_null_object.json>")]
    public void Json_MissingOrNullFile_LoggedEmptyOrDefault(bool list, string content, string logged)
    {
        using var data = new TempDataPath();
        // Builds names such as "cue_null_list" or "cue_missing_object" from the case.
        string file = "cue_" + (content == null ? "missing" : "null") + (list ? "_list" : "_object");
        if (content != null) File.WriteAllText(Directory.CreateDirectory(data.Path + "/Resources/data").FullName + "/" + file + ".json", content);
        // Starts as a string, so a call that never assigns makes the list cast or the null check
        // fail.
        object result = "unset";
        string log = Host.Log(() => result = list ? JsonDataLoader.LoadJsonList<Cue>(file) : JsonDataLoader.LoadJsonObject<Cue>(file));
        // Failures never throw out of the loader: lists come back empty and objects come back
        // null.
        if (list) Assert.Empty((List<Cue>)result); else Assert.Null(result);
        Assert.Contains(logged, log);
    }

    [Fact]
    public void Json_Serialize_LeavesNullsOut()
    {
        var frame = new GestureFrame { time = new List<float> { 1f }, texture = "blush" };
        // Null fields such as audio and led are left out, while the bool persist and the empty
        // params map are still written.
        Assert.Equal("{\"time\":[1.0],\"persist\":false,\"texture\":\"blush\",\"params\":{}}", JsonDataLoader.SerializeToJson(frame));
        // Indented output uses two-space indentation, one property per line.
        Assert.Contains("\n  \"texture\": \"blush\",", JsonDataLoader.SerializeToJson(frame, Formatting.Indented));
    }

    [Fact]
    public void Json_Parse_TypedOrJObject()
    {
        const string json = "{\"audio\":\"hi\",\"led\":{\"green\":2}}";
        // The generic and type-argument forms give a typed frame, and the forms without a type
        // give a JObject.
        Assert.Equal(2, JsonDataLoader.ParseJsonAs<GestureFrame>(json).led.green);
        Assert.Equal("hi", Assert.IsType<GestureFrame>(JsonDataLoader.ParseJsonWithType(json, typeof(GestureFrame))).audio);
        Assert.Equal("hi", (string)Assert.IsType<JObject>(JsonDataLoader.ParseJsonWithType(json))["audio"]);
        Assert.Equal(2, (int)Assert.IsType<JObject>(JsonDataLoader.ParseJsonAs(json))["led"]["green"]);
    }

    // ---- 24. HsvConverter / HsvColor ----

    private static void AssertRgb(double r, double g, double b, Color c)
    {
        // Each channel is compared to five decimal places, which absorbs float rounding from the
        // 0-255 round trip.
        Assert.Equal(r, c.r, 5);
        Assert.Equal(g, c.g, 5);
        Assert.Equal(b, c.b, 5);
    }

    [Fact]
    public void Hsv_AUnityColourToHsvAndBack()
    {
        HsvColor hsv = HsvConverter.ToHsv(new Color(1f, 0.5f, 0f)); // channels taken as whole 0-255 values: 255, 127, 0
        // Red is the maximum and blue the minimum, so the hue is 60 × (127 − 0) / 255, about
        // 29.88.
        Assert.Equal(60.0 * 127 / 255, hsv.Hue, 6);
        Assert.Equal((1.0, 1.0), (hsv.Saturation, hsv.Value));
        // Alpha is passed through separately and never converted.
        Color back = HsvConverter.ToColor(hsv.Hue, hsv.Saturation, hsv.Value, 0.25f);
        AssertRgb(1, 127 / 255.0, 0, back);
        Assert.Equal(0.25f, back.a);
    }

    // Hue = 360 minus the computed hue (red, then blue, then green tested as the maximum), which lands on the usual circle;
    // the rows cover the hue wrap (red), each sector of ToColor, grey (no saturation) and black.
    [Theory]
    [InlineData(255, 0, 0, 0.0)]
    [InlineData(255, 255, 0, 60.0)]
    [InlineData(0, 255, 0, 120.0)]
    [InlineData(0, 255, 255, 180.0)]
    [InlineData(0, 0, 255, 240.0)]
    [InlineData(255, 0, 128, 360.0 - 60.0 * 128 / 255)]
    [InlineData(128, 128, 128, 0.0)]
    [InlineData(0, 0, 0, 0.0)]
    public void Hsv_RgbToHsvAndBack(int r, int g, int b, double hue)
    {
        // Each row is converted and then converted back, so the round trip must return the
        // channels divided by 255.
        HsvColor hsv = HsvConverter.ToHsv(r, g, b);
        Assert.Equal(hue, hsv.Hue, 6);
        AssertRgb(r / 255.0, g / 255.0, b / 255.0, HsvConverter.ToColor(hsv.Hue, hsv.Saturation, hsv.Value, 1f));
    }

    /// <summary>
    /// A hue of 360 must give the same colour as 0.
    /// </summary>
    [Fact]
    public void Hsv_ToColor_Hue360WrapsToRed() => AssertRgb(1, 0, 0, HsvConverter.ToColor(360, 1, 1, 1f));

    // ---- 25. Helpers, ListExtensions, FloatExtensions ----

    [Theory]
    [InlineData(true, "BlendShapeMap.json", true, null)]
    [InlineData(false, "", true, null)]
    [InlineData(true, "missing.json", true, "File doesn't exist!\n")]
    [InlineData(true, "missing.json", false, null)]
    [InlineData(false, "missing", true, "Path doesn't exist!\n")]
    [InlineData(false, "missing", false, null)]
    public void Helpers_FileAndDirectoryExists_MissingLoggedUnlessAskedNot(bool file, string name, bool logError, string logged)
    {
        Host.NewScene();
        string path = Application.dataPath + "/Resources/data/" + name;
        bool found = false;
        string log = Host.Log(() => found = file ? Helpers.FileExists(path, logError) : Helpers.DirectoryExists(path, logError));
        Assert.Equal(!name.StartsWith("missing"), found);
        // The expected log is the message and then the full path.
        AssertLogged(logged == null ? null : logged + path, log);
    }

    [Fact]
    public void Helpers_JoinToString()
    {
        var items = new[] { 1, 2, 3 };
        // With no separator the items run together; a char or string separator is placed between
        // items only.
        Assert.Equal(("123", "1,2,3", "1 - 2 - 3"), (items.JoinToString(), items.JoinToString(','), items.JoinToString(" - ")));
    }

    [Fact]
    public void Helpers_WhereNot_DropsMatches()
    {
        var messages = new UniRx.Subject<string>();
        var passed = new List<string>();
        UniRx.Observable.Subscribe(Helpers.WhereNot(messages, string.IsNullOrEmpty), passed.Add);
        // Both the empty string and null match string.IsNullOrEmpty and are dropped; the other
        // items pass in order.
        foreach (string m in new[] { "B0,1", "", null, "Q" }) messages.OnNext(m);
        Assert.Equal(new[] { "B0,1", "Q" }, passed);
    }

    [Theory]
    [InlineData("Head", "Head")]
    [InlineData("Neck", "Head/Neck")]
    [InlineData("Eye", "Head/Neck/Face/Eye")] // depth first: before the later child Head/Eye
    [InlineData("Jaw", null)]
    public void Helpers_FindChildByName_SearchesDepthFirst(string name, string expectedPath)
    {
        Host.NewScene();
        Transform head = new GameObject("Head").transform;
        Transform Child(Transform parent, string childName)
        {
            Transform child = new GameObject(childName).transform;
            child.SetParent(parent);
            return child;
        }
        // Neck is attached before the direct Eye child, so a depth-first search reaches
        // Head/Neck/Face/Eye first.
        Child(Child(Child(head, "Neck"), "Face"), "Eye");
        Child(head, "Eye");
        // Walks up to the root to build a slash path for comparison.
        string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        Transform found = Helpers.FindChildByName(head, name);
        Assert.Equal(expectedPath, found == null ? null : PathOf(found));
    }

    [Theory]
    [InlineData(1, null, "1")]
    [InlineData(3, null, "1,2,3")]
    [InlineData(5, null, "1,2,3,0,0")]
    [InlineData(5, 9, "1,2,3,9,9")]
    public void ListExtensions_Resize_CutsOrFills(int size, int? fill, string expected)
    {
        var list = new List<int> { 1, 2, 3 };
        if (fill.HasValue) list.Resize(size, fill.Value); else list.Resize(size);
        Assert.Equal(expected, string.Join(",", list));
    }

    [Theory]
    [InlineData(1f, 1.2f, null, false)]
    [InlineData(1f, 1.2f, 0.5f, true)]
    public void FloatExtensions_AreEqual_WithinTolerance(float a, float b, float? tolerance, bool expected) =>
        Assert.Equal(expected, tolerance.HasValue ? a.AreEqual(b, tolerance.Value) : a.AreEqual(b));

    [Fact]
    public void FloatExtensions_ToFixed_RoundsHalfAwayFromZero() => Assert.Equal(0.13f, 0.125f.toFixed(2));

    // ---- 26. Post-processing effects ----

    private static PostProcessingBehaviour EffectsCamera(params PostProcessingModel[] models)
    {
        // Each call starts a fresh scene, so the camera and its models are the only
        // post-processing objects present.
        Host.NewScene();
        var go = new GameObject("Main Camera");
        go.AddComponent<Camera>().renderingPath = RenderingPath.DeferredShading; // deferred: a G-buffer for the fog
        var behaviour = go.AddComponent<PostProcessingBehaviour>();
        behaviour.models.AddRange(models);
        return behaviour;
    }

    private static T On<T>(T model) where T : PostProcessingModel
    {
        // Reset puts the model's default settings back, so tests assign custom settings after
        // calling this.
        model.Reset();
        model.enabled = true;
        return model;
    }

    private static void Frame(bool fog = true)
    {
        RenderSettings.fog = fog;
        // Fog stays on only for this frame; the finally block turns it off even if the frame
        // throws, so later tests do not inherit it.
        try { Host.Frames(1); } finally { RenderSettings.fog = false; }
    }

    private static List<string> FogCommands(PostProcessingBehaviour b) =>
        b.GetComponent<Camera>().GetCommandBuffers(CameraEvent.AfterImageEffectsOpaque).SingleOrDefault()?.commands ?? new List<string>();

    private static int Id(string name) => Shader.PropertyToID(name);

    /// <summary>
    /// The temporary target's ID is formatted into the expected command strings.
    /// </summary>
    private static readonly int TempRt = Id("_TempRT");

    [Fact]
    public void Effects_AFrameSetsEachEnabledEffect()
    {
        var grain = On(new GrainModel());
        // Intensity 0.25 shows up as 5 in _Grain_Params1 and size 2 halves the tiling in
        // _Grain_Params2.
        grain.settings = new GrainModel.Settings { intensity = 0.25f, size = 2f, luminanceContribution = 0.6f };
        var b = EffectsCamera(grain, On(new DitheringModel()), On(new ChromaticAberrationModel()), On(new FogModel()));
        Frame();

        Material uber = b.uberMaterial;
        Camera camera = b.GetComponent<Camera>();
        (float w, float h) = (camera.pixelWidth, camera.pixelHeight);
        // Keywords are sorted so the check does not depend on the order effects were applied.
        Assert.Equal(new[] { "CHROMATIC_ABERRATION", "DITHERING", "GRAIN" }, uber.shaderKeywords.OrderBy(k => k));
        Assert.Equal(new Vector4(0.6f, 5f, 0f, 0f), uber.GetVector(Id("_Grain_Params1")));
        Vector4 p2 = uber.GetVector(Id("_Grain_Params2"));
        // The screen size is divided by the 192-pixel lookup texture and then by the grain size of
        // 2.
        Assert.Equal((w / 192 / 2, h / 192 / 2), (p2.x, p2.y));
        // The last two components are random offsets and are only range-checked.
        Assert.All(new[] { p2.z, p2.w }, random => Assert.InRange(random, 0f, 1f));
        Texture lookup = uber.GetTexture(Id("_GrainTex"));
        Assert.Equal(("Grain Lookup Texture", 192, 192), (lookup.name, lookup.width, lookup.height));
        // After one frame the dithering uses noise image 1; the next test shows the index
        // advancing each frame.
        Assert.Equal("LDR_LLL1_1", uber.GetTexture(Id("_DitheringTex")).name);
        Vector4 coords = uber.GetVector(Id("_DitheringCoords"));
        // The 64-pixel noise texture tiles across the screen.
        Assert.Equal((w / 64, h / 64), (coords.x, coords.y));
        // The default intensity of 0.1 is scaled by 0.03.
        Assert.Equal(0.1f * 0.03f, uber.GetFloat(Id("_ChromaticAberration_Amount")));
        Texture2D spectrum = (Texture2D)uber.GetTexture(Id("_ChromaticAberration_Spectrum"));
        // The built-in spectrum is three pixels: red, green, blue.
        Assert.Equal(new[] { new Color(1f, 0f, 0f), new Color(0f, 1f, 0f), new Color(0f, 0f, 1f) }, spectrum.GetPixels());
        // The fog copies the camera target into a temporary texture and blits it back through the
        // fog shader with pass 1 when the skybox is excluded, then releases the temporary texture.
        Assert.Equal(new[]
        {
            $"GetTemporaryRT(#{TempRt}, {w}x{h}, 24, Bilinear, Default)", $"Blit(CameraTarget, #{TempRt})",
            $"Blit(#{TempRt}, CameraTarget, Hidden/Post FX/Fog, pass 1)", $"ReleaseTemporaryRT(#{TempRt})",
        }, FogCommands(b));
        // The fog needs the depth texture, so enabling it switches the camera's depth mode on.
        Assert.Equal(DepthTextureMode.Depth, camera.depthTextureMode);
    }

    [Fact]
    public void Effects_Dithering_NextNoiseImageEachFrameWraps()
    {
        var b = EffectsCamera(On(new DitheringModel()));
        // After two frames the index is 2. After 64 frames it is back to 0, so the index is the
        // frame count modulo 64.
        Host.Frames(2);
        Assert.Equal("LDR_LLL1_2", b.uberMaterial.GetTexture(Id("_DitheringTex")).name);
        Host.Frames(62);
        Assert.Equal("LDR_LLL1_0", b.uberMaterial.GetTexture(Id("_DitheringTex")).name);
    }

    [Fact]
    public void Effects_ChromaticAberration_OwnSpectrum()
    {
        // A custom spectral texture must be bound as-is rather than replaced by the built-in one.
        var own = new Texture2D(4, 1);
        var model = On(new ChromaticAberrationModel());
        model.settings = new ChromaticAberrationModel.Settings { intensity = 0.5f, spectralTexture = own };
        var b = EffectsCamera(model);
        Frame();
        Assert.Same(own, b.uberMaterial.GetTexture(Id("_ChromaticAberration_Spectrum")));
    }

    [Fact]
    public void Effects_Fog_WithTheSkyboxUsesPass0()
    {
        var fog = On(new FogModel());
        fog.settings = new FogModel.Settings { excludeSkybox = false };
        var b = EffectsCamera(fog);
        Frame();
        // The blit back is the third command, and including the skybox switches it to pass 0.
        Assert.Equal($"Blit(#{TempRt}, CameraTarget, Hidden/Post FX/Fog, pass 0)", FogCommands(b)[2]);
    }

    [Theory]
    [InlineData("grain", "disabled")]
    [InlineData("grain", "no intensity")]
    [InlineData("dithering", "disabled")]
    [InlineData("chromatic aberration", "disabled")]
    [InlineData("chromatic aberration", "no intensity")]
    [InlineData("fog", "disabled")]
    [InlineData("fog", "fog off in the render settings")]
    [InlineData("fog", "forward rendering: no G-buffer")]
    public void Effects_AnInactiveEffectLeavesNothing(string effect, string why)
    {
        PostProcessingModel model = effect switch
        {
            "grain" => On(new GrainModel()), "dithering" => On(new DitheringModel()),
            "chromatic aberration" => On(new ChromaticAberrationModel()), _ => On(new FogModel()),
        };
        // On already enabled the model, so only the "disabled" case turns it off here.
        model.enabled = why != "disabled";
        // A grain with only a size set has zero intensity, and default settings give chromatic
        // aberration zero intensity.
        if (why == "no intensity" && model is GrainModel grain) grain.settings = new GrainModel.Settings { size = 1f };
        if (why == "no intensity" && model is ChromaticAberrationModel chroma) chroma.settings = default;
        var b = EffectsCamera(model);
        // Set after EffectsCamera, which always chooses deferred shading.
        if (why.StartsWith("forward")) b.GetComponent<Camera>().renderingPath = RenderingPath.Forward;
        Frame(fog: !why.StartsWith("fog off"));

        // Whatever the reason, an inactive effect leaves no keyword, texture, fog command or depth
        // texture mode behind.
        Assert.Empty(b.uberMaterial.shaderKeywords);
        Assert.All(new[] { "_GrainTex", "_DitheringTex", "_ChromaticAberration_Spectrum" }, t => Assert.Null(b.uberMaterial.GetTexture(Id(t))));
        Assert.Empty(FogCommands(b));
        Assert.Equal(DepthTextureMode.None, b.GetComponent<Camera>().depthTextureMode);
    }

    // "NN:MM": ApplyPresetNN sets the settings of CreatePresetMM.
    public static IEnumerable<object[]> GrainPresets() =>
        "01:50 02:10 03:50 04:48 05:10 06:15 07:12 08:46 09:37 10:47 11:36 12:35 13:07 14:30 15:07 16:02 17:26 18:05 19:44 20:03 21:18 22:15 23:08 24:24"
            .Split(' ').Select(p => new object[] { "ApplyPreset" + p[..2], "CreatePreset" + p[3..] });

    [Theory]
    [MemberData(nameof(GrainPresets))]
    [InlineData("Reset", "get_defaultSettings")]
    public void GrainModel_PresetsSetItsSettings(string method, string preset)
    {
        // Settings start at their default value so the method under test must write every field.
        var model = new GrainModel { settings = default };
        typeof(GrainModel).GetMethod(method).Invoke(model, null);
        // The static preset getter is invoked by reflection and compared field for field; the
        // Reset row compares against the defaultSettings property getter.
        Assert.Equal(typeof(GrainModel.Settings).GetMethod(preset).Invoke(null, null), model.settings);
    }

    // ---- 27. TextureLoader ----

    [Fact]
    public void TextureLoader_LoadsInALaterFrame()
    {
        Host.NewScene();
        Texture loaded = null;
        // The callback fires only after the load completes, so nothing is set yet when LoadTexture
        // returns.
        TextureLoader.LoadTexture(Path.Combine(Application.dataPath, "Resources", "Bluenoise64", "LDR_LLL1_5.png"), t => loaded = t);
        Assert.Null(loaded);
        Host.Frames(1);
        // The loaded texture is named after the file without its extension.
        Assert.Equal(("LDR_LLL1_5", 64, 64), (loaded.name, loaded.width, loaded.height));
    }

    [Fact]
    public void TextureLoader_MissingFileLogged()
    {
        Host.NewScene();
        // A random name makes sure the file does not exist.
        string missing = Path.GetTempPath() + "peldafen-missing-" + Guid.NewGuid() + ".png";
        bool called = false;
        // Two frames give the failed request time to finish; the callback must never run and the
        // failure is logged with the file URL.
        string log = Host.Log(() => { TextureLoader.LoadTexture(missing, t => called = true); Host.Frames(2); });
        Assert.False(called);
        Assert.Contains($"Attempt to download texture from [file://{missing}] failed with exception", log);
    }
}
