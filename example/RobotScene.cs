/*
 * Builds, in code, the scene the player runs: an orbiting camera with grain and dithering, a key
 * light, a second-generation robot, a UI canvas whose buttons call Settings handlers, an event
 * system, and an Engine object that carries the managers. FindDataPath walks upward from the
 * program's folder to the first src/Assets; Main stores that path in Application.dataPath before
 * calling Build, so lookups made from it, such as Resources.Load, resolve under that folder. Build
 * creates each root inactive, wires fields and listeners between components, and only then passes
 * the roots to PlayerLoop.LoadScene. Two robot hierarchies made through PlayerLoop.MakeAsset go
 * only to RobotManager and are not among the roots handed to LoadScene.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

namespace PeldaFen.Example
{
    /// <summary>The robot scene, as the Unity scene file would give it: objects, components and their fields.</summary>
    public static class RobotScene
    {
        /// <summary>src/Assets, found from the program's folder upwards.</summary>
        public static string FindDataPath()
        {
            // The loop checks the base folder and then each parent in turn; Parent becomes null
            // above the filesystem root, which ends the loop.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string assets = Path.Combine(dir.FullName, "src", "Assets");
                if (Directory.Exists(assets)) return assets;
            }
            // Reached only when no folder on the way up has src/Assets, for example when the
            // program runs from a copy outside the source tree.
            throw new DirectoryNotFoundException("src/Assets not found above " + AppContext.BaseDirectory);
        }

        public static void Build()
        {
            var focus = Root("CameraFocus");
            focus.transform.position = new Vector3(0f, 1.4f, 0f);

            var mainCamera = Root("Main Camera");
            mainCamera.tag = "MainCamera";
            mainCamera.transform.position = new Vector3(0f, 1.4f, -1f);
            mainCamera.AddComponent<Camera>();
            // The focus is at (0, 1.4, 0) and the camera at (0, 1.4, -1), so the orbit starts one
            // unit away, level with the focus and looking along +Z.
            mainCamera.AddComponent<MouseOrbit>().targetFocus = focus.transform;
            var postProcessing = mainCamera.AddComponent<PostProcessingBehaviour>();
            postProcessing.models.Add(new GrainModel { enabled = true });
            postProcessing.models.Add(new DitheringModel { enabled = true });

            var keyLight = Root("Key Light");
            keyLight.AddComponent<Light>();

            // The same builder also makes the RobotManager's second-generation copy below, so the
            // scene robot and that copy have the same hierarchy.
            GameObject robot = SecondGenRobot(Root("2ndGenRobot"));

            var canvas = Root("Canvas");
            canvas.AddComponent<Canvas>();
            var connectedImage = Child(canvas, "ConnectedImage").AddComponent<Image>();
            connectedImage.color = Color.red;
            var settingsPanel = Child(canvas, "Settings");
            var settings = settingsPanel.AddComponent<Settings>();
            settings.inputField = Child(settingsPanel, "InputField").AddComponent<InputField>();
            // Only the connect button is kept on Settings; the other buttons are reached only
            // through their listeners, which are bound to this Settings instance before it wakes.
            settings.connectButton = Button(settingsPanel, "ConnectButton", settings.connectButtonClick);
            Button(settingsPanel, "PanButton", settings.panButtonClick);
            Button(settingsPanel, "TiltButton", settings.tiltButtonClick);
            Button(settingsPanel, "SettingsButton", settings.settingsButtonClick);
            Button(settingsPanel, "ObamaButton", settings.changeTextureButtonClick);
            Button(settingsPanel, "MilvianButton", settings.changeTextureNAButtonClick);
            Button(settingsPanel, "TorsenButton", settings.changeModelButtonClick);

            var eventSystem = Root("EventSystem");
            eventSystem.AddComponent<EventSystem>();

            var engineObject = Root("Engine");
            var robotManager = engineObject.AddComponent<RobotManager>();
            // These two hierarchies are not passed to LoadScene, so RobotManager holds them
            // without their being roots of the scene.
            robotManager.FirstGenRobot = FirstGenRobot(PlayerLoop.MakeAsset(new GameObject("1stGenRobot")));
            robotManager.SecondGenRobot = SecondGenRobot(PlayerLoop.MakeAsset(new GameObject("2ndGenRobot")));
            var engine = engineObject.AddComponent<Engine>();
            engine.ComService = Child(engineObject, "Communication").AddComponent<CommunicationService>();
            engine.ConnectedImage = connectedImage;
            var maskManager = engineObject.AddComponent<MaskManager>();
            // The name must match a non-public instance field declared on the component's own
            // type; otherwise GetField returns null and SetValue throws a NullReferenceException.
            SetField(maskManager, "MaskNames", new System.Collections.Generic.List<string> { "alex", "torsen" });
            maskManager.maskMaterial = new Material(Shader.Find("PeldaFen/Mask")) { name = "MaskMaterial" };
            var blendShapeManager = engineObject.AddComponent<BlendShapeManager>();
            SetField(blendShapeManager, "CharacterNames", new System.Collections.Generic.List<string> { "alex", "torsen" });
            var quality = engineObject.AddComponent<QualityManager>();
            // This is the Light added to the key light root above; a second Light on that object
            // would make the choice depend on GetComponent.
            quality.KeyLight = keyLight.GetComponent<Light>();
            quality.fps = engineObject.AddComponent<FPSCounter>();

            // Only these roots are handed over; their children come with them through the
            // hierarchy.
            PlayerLoop.LoadScene(focus, mainCamera, keyLight, robot, canvas, eventSystem, engineObject);
        }

        private static GameObject SecondGenRobot(GameObject robot)
        {
            robot.tag = "Robot";
            // These children carry only their names and their place in the hierarchy; no
            // components or positions are set on them.
            Child(Child(robot, "Neck"), "PivotSphere");
            Child(Child(robot, "MaskParent"), "Face").AddComponent<MeshRenderer>();
            var ring = Child(robot, "LedRing");
            ring.transform.position = new Vector3(0f, 1.2f, 0f);
            var led = Child(ring, "Led");
            // In world space the LED sits 0.1 along X from the ring's centre at height 1.2; the
            // robot root stays at the origin.
            led.transform.position = new Vector3(0.1f, 1.2f, 0f);
            led.AddComponent<Light>();
            led.AddComponent<LensFlare>();
            Child(led, "LedMesh").AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Led" };
            var collider = Child(ring, "RingCollider").AddComponent<SphereCollider>();
            collider.radius = 0.08f;
            // The strip controller is given the single LED and the ring's collider, both built
            // just above, so it is added after they exist.
            var strip = ring.AddComponent<LedStripController>();
            strip.LedInstance = led;
            strip.PositionCollider = collider;
            robot.AddComponent<RobotController>();
            return robot;
        }

        private static GameObject FirstGenRobot(GameObject robot)
        {
            robot.tag = "Robot";
            Child(Child(Child(robot, "NeckController"), "Fillet27"), "HeadController");
            Child(Child(robot, "MaskParent"), "Face").AddComponent<MeshRenderer>();
            robot.AddComponent<OldRobotController>();
            return robot;
        }

        // Roots start inactive, so that their fields are set before Awake, as a scene's are.
        private static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // Passing false keeps the new object's identity local transform under its parent;
            // positions set later through transform.position are world values.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static Button Button(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
        {
            var button = Child(parent, name).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// Non-public fields are found only on the exact runtime type, not on its base classes.
        /// </summary>
        private static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
