/*
 * Exercises the robot program end to end: each test builds the robot scene through Host, drives it
 * from the outside, and then steps frames until the expected scene state appears. Most tests
 * connect the Engine to a local RobotServer and send it command strings, such as B for blend
 * shapes, L for LEDs, P/T/R for the neck, S for skins and M for models. RunExampleAgainstServer
 * instead runs the whole example against a raw TcpListener and returns its log. Some tests also
 * touch shared static state: Engine.ChangeTextureName, Engine.ChangeShapeName, PlayerPrefs and
 * ModelPaths.ModelPath, which is set by reflection and restored afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PeldaFen.Tests
{
    /// <summary>Jobs 1-13: the robot program, through the scene the example builds and the robot server.</summary>
    public class RobotProgramTests
    {
        /// <summary>
        /// GameObject.Find returns only active objects, so a hidden or destroyed face counts as
        /// missing here.
        /// </summary>
        private static GameObject Face(string name = "alex") => GameObject.Find(name);

        /// <summary>
        /// The null-conditional makes a missing face yield false instead of throwing, so this can
        /// be polled before the face exists.
        /// </summary>
        private static bool FaceReady(string name = "alex") => Face(name)?.GetComponent<BlendShapeController>() != null;

        private static AssetBundle LoadBundle(string path)
        {
            // The loader answers through a callback, so the bundle is captured in a local variable
            // and polled for across frames.
            AssetBundle loaded = null;
            AssetBundleLoader.LoadFromUrl(path, "bundle", (prefab, name, bundle) => loaded = bundle);
            // Fails the test if the callback never arrives or arrives with a null bundle.
            Assert.True(Host.FramesUntil(() => loaded != null));
            return loaded;
        }

        /// <summary>The robot scene, connected to the robot server, with its face loaded.</summary>
        private static Engine ConnectedRobot(RobotServer server)
        {
            // The order matters: the client starts connecting first, then the server accepts it,
            // and only then is the face waited for. Tests that send commands rely on the face
            // being ready before their first command.
            Engine engine = Host.StartRobot();
            engine.ComService.StartCommunication("127.0.0.1");
            server.Accept();
            Assert.True(Host.FramesUntil(() => FaceReady()));
            return engine;
        }

        /// <summary>Runs the example with the arguments; the server accepts its connection and sends the lines, then closes.</summary>
        private static string RunExampleAgainstServer(string[] lines, params string[] args)
        {
            // Listens on the fixed loopback port 8082, so Start throws if another process already
            // holds that port.
            var listener = new TcpListener(IPAddress.Loopback, 8082);
            listener.Start();
            Task serving = Task.Run(() =>
            {
                // Serves exactly one client, then closes it, which the example sees as a
                // disconnect.
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    foreach (string line in lines)
                    {
                        byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
                        // Each line goes out as ASCII with a trailing newline.
                        client.GetStream().Write(bytes, 0, bytes.Length);
                        // Blocks until the client writes a byte or closes, so the next line is
                        // sent only after this one has been answered. At the end of the stream
                        // ReadByte returns -1 rather than blocking.
                        client.GetStream().ReadByte();
                    }
                }
            });
            // Stopping the listener ends any pending accept, and the wait on the serving task is
            // capped at 10 seconds.
            try { return Host.RunExample(args); }
            finally { listener.Stop(); serving.Wait(10000); }
        }

        [Fact]
        public void StartUp_ReadsTheArgumentsLogsABadOneAndQuitsOnDisconnect()
        {
            // With no lines, the server closes at once, and -quitondisconnect then makes the
            // example exit so its log can be returned.
            string log = RunExampleAgainstServer(new string[0],
                "-quitondisconnect", "-scene=x", "-texture=obama", "-model=torsen", "-ipaddress=127.0.0.1");

            // The model path is expected to be the directory of the data path plus "/models/".
            Assert.Contains("ModelPath = " + System.IO.Path.GetDirectoryName(PeldaFen.Example.RobotScene.FindDataPath()) + "/models/", log);
            Assert.Contains("Invalid commandline argument", log);
            Assert.Contains("Was given a texture name : obama", log);
            Assert.Contains("Was given a model name : torsen", log);
            Assert.Contains("Will quit on disconnect", log);
        }

        [Fact]
        public void QuitCommand_EndsTheProgram()
        {
            string log = RunExampleAgainstServer(new[] { "Q" }, "-ipaddress=127.0.0.1");

            Assert.Contains("Received message to quit from input : Q", log);
        }

        [Fact]
        public void Connection_TurnsTheImageGreenThenRedOnDisconnect()
        {
            Engine engine;
            using (var server = new RobotServer())
            {
                engine = ConnectedRobot(server);
                // Checked right after ConnectedRobot returns, with no further frames stepped.
                Assert.Equal(Color.green, engine.ConnectedImage.color);
            }
            // Disposing the server at the end of the using block is the disconnect that turns the
            // image red.
            Assert.Equal(Color.red, engine.ConnectedImage.color);
        }

        [Fact]
        public void RefusedConnection_IsLoggedAndReportedAsADisconnect()
        {
            Engine engine = Host.StartRobot();
            // Presetting green means a red image afterwards can only come from the refusal being
            // handled.
            engine.ConnectedImage.color = Color.green;

            // No server is listening at this point, so the connection attempt is refused.
            string log = Host.LogUntil("Connection refused", () => engine.ComService.StartCommunication("127.0.0.1"));

            Assert.Contains("Connection refused", log);
            Assert.True(Host.FramesUntil(() => engine.ConnectedImage.color == Color.red));
        }

        [Fact]
        public void BlendShapeCommand_SetsTheFaceWeight()
        {
            using (var server = new RobotServer())
            {
                ConnectedRobot(server);
                // Per the assertion below, "B1,50" sets blend shape 1 to weight 50.
                server.Send("B1,50");

                Assert.True(Host.FramesUntil(() => Face().GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(1) == 50f));
            }
        }

        [Fact]
        public void CommandSplitAcrossTwoReads_IsDispatchedWhole()
        {
            using (var server = new RobotServer())
            {
                ConnectedRobot(server);
                // The first piece "B1," is sent with an empty second argument and "60" follows
                // separately. Weight 60 can appear only if the two pieces are joined into "B1,60".
                server.Send("B1,", "");
                server.Send("60");

                Assert.True(Host.FramesUntil(() => Face().GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(1) == 60f));
            }
        }

        [Fact]
        public void MalformedAndUnknownCommands_AreLoggedOrSkippedAndLaterCommandsStillWork()
        {
            using (var server = new RobotServer())
            {
                ConnectedRobot(server);
                // A non-numeric index in "Bx,1" must surface as a FormatException in the log.
                string log = Host.LogUntil("FormatException", () => server.Send("Bx,1"));
                // The unknown "X5" prefix must be skipped so that "B2,30" in the same message
                // still applies.
                server.Send("X5B2,30");

                Assert.Contains("FormatException", log);
                Assert.True(Host.FramesUntil(() => Face().GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(2) == 30f));
            }
        }

        [Fact]
        public void LedCommand_LightsOneLedAndBlackSwitchesItOff()
        {
            using (var server = new RobotServer())
            {
                ConnectedRobot(server);
                Transform ring = GameObject.Find("2ndGenRobot").transform.Find("LedRing");
                // The ring has 87 children, and LED n is child n+1: L5 lights child 6 and L6
                // lights child 7.
                Assert.Equal(87, ring.childCount);
                GameObject led5 = ring.GetChild(6).gameObject;

                server.Send("L5,0,0,255");
                Assert.True(Host.FramesUntil(() => led5.activeSelf));
                // The 0–255 components map to 0–1, so 255 becomes 1f in both the light and the
                // lens flare.
                Assert.Equal(new Color(0f, 0f, 1f), led5.GetComponent<Light>().color);
                Assert.Equal(new Color(0f, 0f, 1f), led5.GetComponent<LensFlare>().color);
                Assert.False(ring.GetChild(0).gameObject.activeSelf);

                server.Send("L6,255,0,0");
                Assert.True(Host.FramesUntil(() => ring.GetChild(7).gameObject.activeSelf));
                // Lighting LED 6 must leave LED 5's mesh material blue.
                Assert.Equal(new Color(0f, 0f, 1f), led5.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.color);

                // An all-zero colour deactivates the LED instead of lighting it black.
                server.Send("L5,0,0,0");
                Assert.True(Host.FramesUntil(() => !led5.activeSelf));
            }
        }

        [Fact]
        public void PanTiltRollCommands_TurnTheNeckPivot()
        {
            using (var server = new RobotServer())
            {
                ConnectedRobot(server);
                // Pan 10, tilt 5 and roll 3 arrive in one message.
                server.Send("P10T5R3");

                Transform pivot = GameObject.Find("2ndGenRobot").transform.Find("Neck").Find("PivotSphere");
                // For pan 10 the Z angle is -10 + 90 = 80; roll is applied as an inverse X
                // rotation, then tilt about Y.
                Quaternion expected = Quaternion.Euler(0f, 0f, -10f + 90f) * Quaternion.Inverse(Quaternion.Euler(3f, 0f, 0f)) * Quaternion.Euler(0f, 5f, 0f);
                // Unity's Quaternion equality is approximate. The failure message prints both
                // rotations.
                Assert.True(Host.FramesUntil(() => pivot.localRotation == expected), pivot.localRotation + " != " + expected);
            }
        }

        [Fact]
        public void FirstGeneration_SwapsTheRobotAndTurnsNeckAndHead()
        {
            Engine engine = Host.StartRobot();
            // Unity names instantiated copies with a "(Clone)" suffix, and the second-generation
            // robot must be removed.
            engine.Robot.LoadRobot(1);
            Host.Frames(1);

            GameObject robot = GameObject.Find("1stGenRobot(Clone)");
            Assert.Null(GameObject.Find("2ndGenRobot"));
            Assert.Same(robot, Object.FindObjectOfType<MouseOrbit>().RobotRoot);
            Assert.IsType<OldRobotController>(engine.Robot.ActiveRobotController);

            engine.Pan = -10;
            engine.Tilt = 5;
            engine.Roll = 3;
            // PositionChanged is raised by hand, and the 12 frames give the controller time to
            // apply the new angles.
            engine.PositionChanged = true;
            Host.Frames(12);
            Transform neck = robot.transform.Find("NeckController");
            // The neck yaw is 80 = -10 + 90, again with the roll inverted about X.
            Assert.True(neck.localRotation == Quaternion.Euler(0f, 80f, 0f) * Quaternion.Inverse(Quaternion.Euler(3f, 0f, 0f)));
            // The head takes the tilt on Z: 5 + 90 = 95.
            Assert.True(neck.Find("Fillet27").Find("HeadController").localRotation == Quaternion.Euler(0f, 90f, 95f));

            engine.Robot.LoadRobot(3);
            // Per this assertion, asking for version 3 leaves version 1 loaded.
            Assert.Equal(1, engine.Robot.RobotVersion);
        }

        [Fact]
        public void SkinCommand_GivesTheFaceTheSkinsTexturesAndAnUnknownSkinIsLogged()
        {
            using (var server = new RobotServer())
            {
                ConnectedRobot(server);
                // The material array is read once, and later checks look at these same instances.
                Material[] materials = Face().GetComponent<SkinnedMeshRenderer>().materials;
                Assert.All(materials, m => Assert.Null(m.mainTexture));

                // The "?" ends the skin name, and an unknown name is logged and changes no
                // texture.
                Assert.Contains("No blendshape of name nobody", Host.LogUntil("No blendshape", () => server.Send("Snobody?")));
                Assert.All(materials, m => Assert.Null(m.mainTexture));

                server.Send("Sobama?");
                Assert.True(Host.FramesUntil(() => materials.All(m => m.mainTexture != null)));
                BlendShapeController controller = Face().GetComponent<BlendShapeController>();
                Assert.Equal("obama", controller.CurrentName);
                // Each texture of this skin is 256 pixels wide.
                Assert.All(materials, m => Assert.Equal(256, m.mainTexture.width));

                server.Send("SobamaS?"); // a name's last letter S is its own
                Assert.True(Host.FramesUntil(() => controller.CurrentName != "obama"));
                Assert.Equal("obamaS", controller.CurrentName);
                // Re-initialising with an explicit face/eyes texture list must succeed.
                Assert.True(controller.Initialize(controller.ModelName, controller.TexturesPath, new List<string> { "face", "eyes" }));
            }
        }

        [Fact]
        public void ModelCommand_ReplacesTheFaceAndTheMask()
        {
            using (var server = new RobotServer())
            {
                Engine engine = ConnectedRobot(server);
                server.Send("Mtorsen?");
                // Both the new face and its mask must exist. The extra frame lets Unity finish
                // destroying the old objects, since Destroy takes effect at frame end.
                Assert.True(Host.FramesUntil(() => FaceReady("torsen") && GameObject.Find("torsenNewMask") != null));
                Host.Frames(1);

                Assert.Null(Face("alex"));
                Transform maskParent = engine.Robot.ActiveRobotController.MaskParent.transform;
                // The old "Face" mask child is gone, and the new mask is on the Face layer with
                // MaskMaterial.
                Assert.Null(maskParent.Find("Face"));
                GameObject mask = maskParent.Find("torsenNewMask").gameObject;
                Assert.Equal(LayerMask.NameToLayer("Face"), mask.layer);
                Assert.Equal("MaskMaterial", mask.GetComponent<SkinnedMeshRenderer>().sharedMaterial.name);

                // The bundles of the model switched away from are released: loading them again reads them afresh.
                AssetBundle face = Face("torsen").GetComponent<BlendShapeController>().Bundle;
                // Loading this while torsen is current captures the instance the loader holds for
                // it.
                AssetBundle maskBundle = LoadBundle(ModelPaths.ModelPath + "torsen/torsen/torsen_mask");
                server.Send("Malex?");
                Assert.True(Host.FramesUntil(() => FaceReady("alex") && GameObject.Find("alexNewMask") != null));
                // After switching back to alex, loading again returns a new instance, showing the
                // old one was released.
                Assert.NotSame(face, LoadBundle(ModelPaths.ModelPath + "torsen/torsen/torsen_blendshape"));
                Assert.NotSame(maskBundle, LoadBundle(ModelPaths.ModelPath + "torsen/torsen/torsen_mask"));
            }
        }

        [Fact]
        public void ModelWithNoBundle_IsLoggedAndTheFaceStays()
        {
            using (var server = new RobotServer())
            {
                ConnectedRobot(server);
                // "MnobodyM?" names a model with no bundle on disk.
                string log = Host.LogUntil("Attempt to download", () => server.Send("MnobodyM?"));

                Assert.Contains("Attempt to download model from [file:///", log);
                Assert.Contains("nobodyM/nobodyM/nobodyM_mask", log);
                Assert.True(FaceReady("alex"));
            }
        }

        [Fact]
        public void SettingsPanel_ButtonsMoveTheNeckPickSkinAndModelAndConnect()
        {
            Engine engine = Host.StartRobot();
            Settings settings = Object.FindObjectOfType<Settings>();
            // This local Find looks only among the settings panel's children and returns their
            // Button.
            Button Find(string name) => settings.transform.Find(name).GetComponent<Button>();

            Find("PanButton").onClick.Invoke();
            Find("TiltButton").onClick.Invoke();
            // Each button adds 10 to its angle and flags PositionChanged.
            Assert.Equal((10, 10, true), (engine.Pan, engine.Tilt, engine.PositionChanged));
            Find("ObamaButton").onClick.Invoke();
            Assert.Equal("obama", Engine.ChangeTextureName);
            Find("MilvianButton").onClick.Invoke();
            Assert.Equal("milvian", Engine.ChangeTextureName);
            Find("TorsenButton").onClick.Invoke();
            Assert.Equal("torsen", Engine.ChangeShapeName);

            // The first click shows the input field, the second hides it and the connect button
            // after a frame, and the third shows them again.
            Find("SettingsButton").onClick.Invoke();
            Assert.True(settings.inputField.gameObject.activeSelf);
            Find("SettingsButton").onClick.Invoke();
            Host.Frames(1);
            Assert.False(settings.inputField.gameObject.activeSelf || settings.connectButton.gameObject.activeSelf);
            Find("SettingsButton").onClick.Invoke();

            using (var server = new RobotServer())
            {
                Host.Frames(1);
                // The server is created before the button is clicked, so the connection can be
                // accepted.
                Assert.True(settings.connectButton.gameObject.activeSelf);
                settings.connectButton.onClick.Invoke();
                server.Accept();
                Host.Frames(1);
                // With the input field left untouched, the stored address is "localhost".
                Assert.Equal("localhost", PlayerPrefs.GetString("IPADDRESS"));
                // Once connected, the connect button is hidden.
                Assert.False(settings.connectButton.gameObject.activeSelf);
            }
        }

        [Fact]
        public void SettingsConnect_ConnectsToTheEnteredAddress()
        {
            Host.StartRobot();
            Settings settings = Object.FindObjectOfType<Settings>();
            // The typed address is the one used to connect and the one saved under IPADDRESS.
            settings.inputField.text = "127.0.0.1";

            using (var server = new RobotServer())
            {
                settings.connectButton.onClick.Invoke();
                server.Accept();
                Assert.Equal("127.0.0.1", PlayerPrefs.GetString("IPADDRESS"));
            }
        }

        [Fact]
        public void SwapMaskAndSwapBlendShape_LoadTheNextOfTheirLists()
        {
            Engine engine = Host.StartRobot();
            Assert.True(Host.FramesUntil(() => FaceReady()));

            // Each call loads the entry after the current one in its list, which for the starting
            // alex is torsen.
            Object.FindObjectOfType<MaskManager>().SwapMask();
            Object.FindObjectOfType<BlendShapeManager>().SwapBlendShape();

            Assert.True(Host.FramesUntil(() => FaceReady("torsen") && GameObject.Find("torsenNewMask") != null));
            Host.Frames(1);
            Assert.Null(Face("alex"));
        }

        [Fact]
        public void AssetBundleLoader_ReusesALoadedBundleAndUnloadsIt()
        {
            Engine engine = Host.StartRobot();
            string path = ModelPaths.ModelPath + "alex/alex/alex_mask";
            AssetBundle first = null, second = null, third = null;

            AssetBundleLoader.LoadFromUrl(path, "alex", (prefab, name, bundle) => first = bundle);
            Assert.True(Host.FramesUntil(() => first != null));
            AssetBundleLoader.LoadFromUrl(path, "alex", (prefab, name, bundle) => second = bundle);
            Assert.True(Host.FramesUntil(() => second != null));
            // A second request for a loaded bundle gets the same instance.
            Assert.Same(first, second);

            // After Unload, the next request loads a fresh instance.
            AssetBundleLoader.Unload(first);
            AssetBundleLoader.LoadFromUrl(path, "alex", (prefab, name, bundle) => third = bundle);
            Assert.True(Host.FramesUntil(() => third != null));
            Assert.NotSame(first, third);

            // Destroying the Engine and creating a new one must also drop the loader's held
            // bundle, since the next load returns a new instance.
            Object.Destroy(engine.gameObject);
            Host.Frames(1);
            second = null;
            var reloaded = new GameObject("Engine").AddComponent<Engine>();
            AssetBundleLoader.LoadFromUrl(path, "alex", (prefab, name, bundle) => second = bundle);
            Assert.True(Host.FramesUntil(() => second != null));
            Assert.NotSame(third, second);

            // Two requests while the bundle still loads both get it; a missing bundle answers with nothing.
            first = second = null;
            AssetBundleLoader.LoadFromUrl(path, "alex", (prefab, name, bundle) => first = bundle);
            // Both requests are made before either completes, and each callback must still get the
            // bundle.
            AssetBundleLoader.LoadFromUrl(path, "alex", (prefab, name, bundle) => second = bundle);
            Assert.True(Host.FramesUntil(() => first != null && second != null));
            bool answered = false;
            // For a missing bundle the callback still runs, with both prefab and bundle null.
            AssetBundleLoader.LoadFromUrl(ModelPaths.ModelPath + "nobody/nobody/nobody_mask", "nobody", (prefab, name, bundle) => answered = prefab == null && bundle == null);
            Assert.True(Host.FramesUntil(() => answered));
        }

        [Fact]
        public void FaceThatCannotBeSetUp_IsReplacedOrLeavesTheFaceWhole()
        {
            // A face in the scene with no SkinnedMeshRenderer is not attached; loading its model replaces it.
            Host.NewScene();
            // This bare object named alex has no SkinnedMeshRenderer and is created before the
            // scene is built.
            new GameObject("alex");
            PeldaFen.Example.RobotScene.Build();
            Engine.ChangeShapeName = "alex";
            // The wait passes only once an object named alex carries an RTCameraController child,
            // which the bare object lacks.
            Assert.True(Host.FramesUntil(() => Face()?.GetComponentInChildren<RTCameraController>() != null));

            // A model with no textures.txt: the face stays, and the model's bundle is released.
            PropertyInfo modelPath = typeof(ModelPaths).GetProperty(nameof(ModelPaths.ModelPath));
            string models = ModelPaths.ModelPath, temp = Directory.CreateTempSubdirectory("peldafen-").FullName + "/";
            string broken = temp + "broken/broken/broken_blendshape";
            // Only the blendshape bundle is copied into the temp tree, so this model has no
            // textures.txt.
            Directory.CreateDirectory(Path.GetDirectoryName(broken));
            File.Copy(models + "alex/alex/alex_blendshape", broken);
            try
            {
                modelPath.SetValue(null, temp);
                // Loaded before the switch so it can be compared with a later load.
                AssetBundle bundle = LoadBundle(broken);
                // Setting ChangeShapeName starts the model switch, which must fail with this log
                // line.
                Host.LogUntil("Failed to create blendshape controller", () => Engine.ChangeShapeName = "broken");
                Host.Frames(1);
                Assert.True(FaceReady("alex"));
                // A new instance shows the broken model's bundle was released.
                Assert.NotSame(bundle, LoadBundle(broken));
            }
            finally
            {
                modelPath.SetValue(null, models);
                // Deletes the temp tree recursively, even if an assertion failed.
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void QualityManager_TurnsShadowsOffAfterFiveSecondsUnderFiftyFps()
        {
            // Each call starts a new scene whose QualityManager watches its own FPSCounter and key
            // light.
            Light Scene(int targetFrameRate)
            {
                Host.NewScene();
                Application.targetFrameRate = targetFrameRate;
                var light = new GameObject("Key Light").AddComponent<Light>();
                var quality = new GameObject("Quality").AddComponent<QualityManager>();
                quality.KeyLight = light;
                quality.fps = quality.gameObject.AddComponent<UnityStandardAssets.Utility.FPSCounter>();
                return light;
            }
            void Frames(int count, int pauseMilliseconds)
            {
                // The sleep sets the real duration of each frame before the frame is stepped.
                for (int i = 0; i < count; i++) { Thread.Sleep(pauseMilliseconds); PlayerLoop.Frame(); }
            }

            // Real frames of about 8 ms (over 100 fps) for three half-second periods: 10 s of Time.time at a target of
            // 20 fps, which a counter reading the target rate would call low.
            Light light = Scene(20);
            // 200 frames at a target of 20 fps is 200 × 0.05 = 10 s of Time.time, yet only about
            // 1.6 s of real time.
            Frames(200, 8);
            Assert.Equal(LightShadows.Soft, light.shadows);

            // Real frames of 40 ms (under 25 fps), each 0.25 s of Time.time: the shadows go off after 5 s of them.
            light = Scene(4);
            // 16 × 0.25 = 4 s of Time.time, which is below the 5 s threshold.
            Frames(16, 40);
            Assert.Equal(LightShadows.Soft, light.shadows);
            // 8 more frames bring the total to 24 × 0.25 = 6 s, past 5 s.
            Frames(8, 40);
            Assert.Equal(LightShadows.None, light.shadows);
        }
    }
}
