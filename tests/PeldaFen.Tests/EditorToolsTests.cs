/*
 * Drives the camera orbit scripts, projection mapping, the face camera controller, the tilt
 * window, the face editor, the inspector controllers and the wheel controller through simulated
 * mouse, keys, axes, UI controls and frames from Host. Input, screen and play-mode state are
 * global, so Dispose puts them back after every test. The scene builders at the end each start a
 * fresh scene or robot and return just the pieces a test pokes. Rotations are compared with Angle
 * and DeltaAngle so Euler wrap-around never causes a false failure.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PeldaFen.Tests
{
    /// <summary>Jobs 14–20: camera, projection and editor tools, run from their components, UI events, keys and mouse.</summary>
    public sealed class EditorToolsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so every test
        /// begins with no button, axis or key held, the mouse at the origin, full screen on and
        /// play mode on.
        /// </summary>
        public void Dispose()
        {
            Input.SetMouseButton(0, false);
            foreach (string axis in new[] { "Mouse X", "Mouse Y", "Mouse ScrollWheel" }) Input.SetAxis(axis, 0f);
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) Input.SetKey(key, false);
            Input.mousePosition = Vector3.zero;
            Screen.fullScreen = true;
            Application.isPlaying = true;
        }

        // Job 14: MouseOrbit, UBER_MouseOrbit_DynamicDistance
        [Fact]
        public void MouseOrbit_DragOrbitsAroundTheRobot()
        {
            Transform camera = OrbitCamera(0f);
            Input.SetMouseButton(0, true);
            Input.SetAxis("Mouse X", 1f);
            Host.Frames(10);
            // Ten frames of horizontal drag must turn the camera by at least 10° of yaw.
            Assert.InRange(camera.eulerAngles.y, 10f, 180f);
            // A dot product near 1 means the camera still looks straight at the focus point after
            // orbiting.
            Assert.True(Vector3.Dot(camera.forward, (Focus - camera.position).normalized) > 0.99999f);
        }

        [Fact]
        public void MouseOrbit_StartsAndResetsToTheStartRotation()
        {
            Host.StartRobot();
            Transform camera = GameObject.Find("Main Camera").transform;
            // The rotation is set before any Start frame, so the orbit script adopts it as its
            // start rotation.
            Quaternion start = camera.rotation = Quaternion.Euler(10f, 30f, 0f);
            Host.Frames(2);
            Assert.True(Angle(start, camera.rotation) < 0.01f, camera.eulerAngles.ToString());
            Input.SetMouseButton(0, true);
            Input.SetAxis("Mouse X", 1f);
            Host.Frames(10);
            Input.SetMouseButton(0, false);
            // After the drag, ResetToStart must bring the camera back within 0.01° of that start.
            camera.GetComponent<MouseOrbit>().ResetToStart();
            Host.Frames(2);
            Assert.True(Angle(start, camera.rotation) < 0.01f, camera.eulerAngles.ToString());
        }

        /// <summary>
        /// Dragging up stops at a pitch of -20 and dragging down at 80; with a normal angle of -10
        /// the upper stop moves to -30.
        /// </summary>
        [Theory]
        [InlineData(3f, 0f, -20f)]
        [InlineData(-3f, 0f, 80f)]
        [InlineData(3f, -10f, -30f)]
        public void MouseOrbit_PitchStopsAtTheAngleLimits(float mouseY, float normalAngle, float expectedPitch)
        {
            Transform camera = OrbitCamera(normalAngle);
            Input.SetMouseButton(0, true);
            Input.SetAxis("Mouse Y", mouseY);
            Host.Frames(60);
            // eulerAngles.x reads in 0-360, so -20 appears as 340; DeltaAngle makes the comparison
            // wrap-safe.
            Assert.InRange(DeltaAngle(camera.eulerAngles.x, expectedPitch), -0.01f, 0.01f);
        }

        /// <summary>
        /// The wheel zooms in to a minimum distance of 0.5 and out to a maximum of 10.
        /// </summary>
        [Theory]
        [InlineData(1f, 0.5f)]
        [InlineData(-1f, 10f)]
        public void MouseOrbit_WheelZoomIsClamped(float wheel, float expectedDistance)
        {
            Transform camera = OrbitCamera(0f);
            Input.SetAxis("Mouse ScrollWheel", wheel);
            Host.Frames(150);
            Assert.Equal(expectedDistance, Vector3.Distance(camera.position, Focus), 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UberOrbit_DragOnObjectTurnsIt_BesideItOrbits(bool pressOnObject)
        {
            (Transform camera, Transform bust) = UberScene();
            // One frame lets the orbit script start before the mouse is pressed.
            Host.Frames(1);
            // The camera sits on the z axis facing the bust at the origin, so the screen centre
            // falls on its collider while (50, 50) misses it.
            Input.mousePosition = pressOnObject ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0f) : new Vector3(50f, 50f, 0f);
            Input.SetMouseButton(0, true);
            Input.SetAxis("Mouse X", 1f);
            Host.Frames(10);
            // Exactly one of the two may move: the object when the press hit it, the camera
            // otherwise.
            float objectTurn = Angle(Quaternion.identity, bust.rotation), cameraYaw = Math.Abs(DeltaAngle(camera.eulerAngles.y, 0f));
            Assert.True(pressOnObject ? objectTurn > 5f && cameraYaw < 0.01f : objectTurn < 0.01f && cameraYaw > 5f,
                $"the object turned {objectTurn}°, the camera {cameraYaw}°");
        }

        /// <summary>
        /// The distance is measured from the bust's centre, so it is the clamped zoom distance plus
        /// the 0.3 collider radius: 1 + 0.3 with no wheel, the minimum 0.5 + 0.3, and the maximum
        /// 10 + 0.3.
        /// </summary>
        [Theory]
        [InlineData(0f, 1.3f)]
        [InlineData(1f, 0.8f)]
        [InlineData(-1f, 10.3f)]
        public void UberOrbit_KeepsClampedZoomDistanceFromTheSurface(float wheel, float expectedDistance)
        {
            Transform camera = UberScene().camera;
            Input.SetAxis("Mouse ScrollWheel", wheel);
            Host.Frames(150);
            Assert.Equal(expectedDistance, camera.position.magnitude, 3);
        }

        // Job 15: ProjectionMapping, ProjectionMapping_DeformableMask
        [Theory]
        [InlineData(0f)]
        [InlineData(1.4f)]
        public void ProjectionMapping_Uv2IsTheProjectorsView_RecomputedWhenItMoves(float rigHeight)
        {
            (ProjectionMapping projection, Camera projector, MeshRenderer mask, Mesh mesh) = ProjectionScene();
            // The projector camera is used only for its view and is switched off.
            Assert.False(projector.enabled);
            Assert.Same(UnityEngine.Object.FindObjectOfType<MaskManager>().maskMaterial, mask.sharedMaterial);
            Assert.Equal(LayerMask.NameToLayer("Face"), projection.gameObject.layer);
            Assert.Equal(LayerMask.NameToLayer("Face"), mask.gameObject.layer);
            // Vertex 1 at (0.1, 0.2, 0.5), seen from the projector half a metre behind the rig,
            // gives these UVs.
            AssertNear(0.58660f, 0.67321f, mesh.uv2[1]);
            projection.transform.position = new Vector3(0f, rigHeight, 0f);
            projector.transform.localPosition = new Vector3(0.1f, 0f, -0.5f);
            // Shifting the projector 0.1 along x puts the vertex straight ahead horizontally, so u
            // becomes 0.5 and v stays put. Rig height makes no difference because rig, projector
            // and mask move together.
            Host.Frames(1);
            AssertNear(0.5f, 0.67321f, mesh.uv2[1]);
        }

        [Fact]
        public void ProjectionMapping_RecomputesWhenTheProjectorTurnsOrItsViewChanges()
        {
            (ProjectionMapping projection, Camera projector, _, Mesh mesh) = ProjectionScene();
            // Turning the projector, narrowing its field of view and changing the aspect must each
            // move the UVs.
            var changes = new Action[] { () => projector.transform.localRotation = Quaternion.Euler(0f, 10f, 0f), () => projector.fieldOfView = 30f, () => projection.Aspect = 2f };
            for (int i = 0; i < changes.Length; i++)
            {
                Vector2 before = mesh.uv2[1];
                changes[i]();
                Host.Frames(1);
                Assert.True(Vector3.Distance(before, mesh.uv2[1]) > 0.01f, "change " + i);
            }
        }

        [Fact]
        public void Projections_OfMeshesOfDifferentSizes_EachRecomputeTheirOwnUv2()
        {
            (_, Camera projector, _, Mesh mesh) = ProjectionScene();
            // Three vertices, unlike the two-vertex mesh, so components that held one shared
            // buffer would mismatch.
            Vector3[] larger = { Vector3.zero, new Vector3(0.1f, 0.2f, 0.5f), Vector3.up };
            (Camera, Mesh) DeformableMask(Vector3[] vertices)
            {
                var mask = new GameObject("Mask");
                var maskMesh = new Mesh { vertices = vertices };
                mask.AddComponent<SkinnedMeshRenderer>().sharedMesh = maskMesh;
                Camera maskProjector = Child(mask, "Projector").AddComponent<Camera>();
                maskProjector.transform.localPosition = new Vector3(0f, 0f, -0.5f);
                mask.AddComponent<ProjectionMapping_DeformableMask>();
                return (maskProjector, maskMesh);
            }
            (Camera deformableProjector, Mesh deformableMesh) = DeformableMask(mesh.vertices);
            var rig = new GameObject("Projection 2");
            Child(rig, "Projector").AddComponent<Camera>();
            GameObject rigMask = Child(rig, "Mask");
            rigMask.AddComponent<MeshRenderer>();
            rigMask.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = larger };
            rig.AddComponent<ProjectionMapping>();
            DeformableMask(larger);
            Host.Frames(1);
            // Both original projectors move by 0.1 together; each must land on the same result as
            // in the single-mask test, unaffected by the extra rig and masks.
            projector.transform.localPosition = deformableProjector.transform.localPosition = new Vector3(0.1f, 0f, -0.5f);
            Host.Frames(1);
            AssertNear(0.5f, 0.67321f, mesh.uv2[1]);
            AssertNear(0.5f, 0.67321f, deformableMesh.uv2[1]);
        }

        [Theory]
        [InlineData(0f)]
        [InlineData(1.4f)]
        public void DeformableMask_LoadedMaskFollowsItsProjector(float maskParentHeight)
        {
            Host.StartRobot();
            // Raising the mask's parent must not change its UVs, since the projector moves with
            // it.
            GameObject.Find("MaskParent").transform.position = new Vector3(0f, maskParentHeight, 0f);
            GameObject mask = LoadMask();
            Host.Frames(1);
            Camera projector = mask.transform.Find("Projector").GetComponent<Camera>();
            var skin = mask.GetComponent<SkinnedMeshRenderer>();
            Assert.False(projector.enabled);
            Assert.Same(GameObject.Find("Engine").GetComponent<MaskManager>().maskMaterial, skin.sharedMaterial);
            Assert.Equal(LayerMask.NameToLayer("Face"), mask.layer);
            AssertNear(0.36262f, 0.33515f, skin.sharedMesh.uv2[0]);
            projector.transform.localPosition = new Vector3(-0.05f, 0f, -0.5f);
            Host.Frames(1);
            // Shifting the projector sideways recentres u on 0.5 and leaves v unchanged.
            AssertNear(0.5f, 0.33515f, skin.sharedMesh.uv2[0]);
        }

        // Job 16: RTCameraController
        [Fact]
        public void RTCamera_KeypadMovesFaceCamera_Keypad0TogglesRenderTexture()
        {
            Camera faceCamera = StartRobotFace().transform.Find("FaceCamera").GetComponent<Camera>();
            Transform t = faceCamera.transform;
            var moves = new[]
            {
                (KeyCode.Keypad6, Vector3.right), (KeyCode.Keypad4, -Vector3.right), (KeyCode.Keypad2, Vector3.up),
                (KeyCode.Keypad8, -Vector3.up), (KeyCode.Keypad9, Vector3.forward), (KeyCode.Keypad7, -Vector3.forward),
            };
            // Each keypad press moves the face camera 0.001 along its axis, with 2 going up and 8
            // going down as asserted.
            foreach ((KeyCode key, Vector3 direction) in moves)
            {
                Vector3 before = t.localPosition;
                Press(key);
                Assert.True(Vector3.Distance(before + direction * 0.001f, t.localPosition) < 1e-5f, key.ToString());
            }
            GameObject mainCamera = GameObject.Find("Main Camera");
            // Captured before the toggle because Keypad0 flips full-screen mode.
            bool fullScreen = Screen.fullScreen;
            // The first Keypad0 press renders the face camera to the screen, hides the main camera
            // and flips full screen; the second press restores the FaceRT target and the main
            // camera.
            Press(KeyCode.Keypad0);
            Assert.Null(faceCamera.targetTexture);
            Assert.False(mainCamera.activeSelf);
            Assert.Equal(!fullScreen, Screen.fullScreen);
            Press(KeyCode.Keypad0);
            Assert.Same(Resources.Load<RenderTexture>("FaceRT"), faceCamera.targetTexture);
            Assert.True(mainCamera.activeSelf);
        }

        // Job 17: TiltWindow
        [Fact]
        public void TiltWindow_TiltsAfterTheMouse_NoFurtherThanItsRange()
        {
            Host.NewScene();
            var window = new GameObject("Window");
            // The window's starting yaw of 30° is kept as the base that tilts are added to.
            Quaternion start = window.transform.localRotation = Quaternion.Euler(0f, 30f, 0f);
            window.AddComponent<TiltWindow>();
            Input.mousePosition = new Vector3(Screen.width, Screen.height, 0f);
            // With the mouse at the top-right corner the window settles on -3° pitch and +5° yaw
            // from its start; 120 frames give the easing time to finish.
            Host.Frames(120);
            Assert.True(Angle(start * Quaternion.Euler(-3f, 5f, 0f), window.transform.localRotation) < 0.01f);
            // A position far outside the screen is clamped to the same ±3° and ±5° range.
            Input.mousePosition = new Vector3(-5000f, 99999f, 0f);
            Host.Frames(120);
            Assert.True(Angle(start * Quaternion.Euler(-3f, -5f, 0f), window.transform.localRotation) < 0.01f);
        }

        // Job 18: Face editor
        [Fact]
        public void FaceEditor_RegistersFace_SlidersSetBlendShapesByNameAndBones()
        {
            var e = StartFaceEditor(withBones: true);
            var skin = e.Face.GetComponent<SkinnedMeshRenderer>();
            // Starting the face makes it the active mesh, enables the mask toggle, and gives the
            // fourth material a normal map and the FaceViewRT texture.
            Assert.Same(e.Face, e.Modifier.ActiveMesh);
            Assert.True(e.EditMask.interactable);
            Assert.True(skin.sharedMaterials[3].IsKeywordEnabled("_NORMALMAP"));
            Assert.Same(Resources.Load<RenderTexture>("FaceViewRT"), skin.sharedMaterials[3].mainTexture);

            // Sliders set blend shapes by name; 42.7 becomes a weight of 42 at index 4, and an
            // unknown name is only logged.
            e.Modifier.UpdateBlendShape(Slider("GLOB_Smile", 42.7f));
            Assert.Contains("Blend shape not found", Host.Log(() => e.Modifier.UpdateBlendShape(Slider("NoSuchShape", 50f))));
            Assert.Equal(new[] { 0f, 0f, 0f, 0f, 42f, 0f }, Enumerable.Range(0, 6).Select(skin.GetBlendShapeWeight));
            // The jaw's child is its tip, which the bone sliders move and scale.
            Transform tip = e.Face.transform.Find("jaw").GetChild(0);
            e.Modifier.UpdateBoneScale(Slider("jaw", 0.5f));
            // Unity's == on vectors allows a small tolerance, so float error in the transforms
            // does not fail these checks.
            Assert.True(new Vector3(1.5f, 1.5f, 1f) == tip.localScale);
            e.Modifier.UpdateBonePositionY(Slider("jaw", 0.2f));
            Assert.True(new Vector3(0f, 1.2f, 0f) == tip.position);
            // After Y 0.2 then X 0.3 the tip sits at (0.3, 1, 0): the X setter leaves no trace of
            // the earlier Y offset.
            e.Modifier.UpdateBonePositionX(Slider("jaw", 0.3f));
            Assert.True(new Vector3(0.3f, 1f, 0f) == tip.position);
        }

        [Fact]
        public void ActivateCharacter_FaceWithoutBones_TurnsMaskEditorOff()
        {
            var e = StartFaceEditor(withBones: false);
            // Without bones the face makes the mask toggle non-interactive and collapses the mask
            // editor to zero scale.
            Assert.False(e.EditMask.interactable);
            Assert.True(Vector3.zero == e.Ui.transform.Find("MaskEditor").localScale);
        }

        [Fact]
        public void ActivateMask_ToggleSwitchesEditingFaceAndMask()
        {
            var e = StartFaceEditor(withBones: true);
            GameObject mask = LoadMask();
            mask.AddComponent<ActivateMask>();
            Host.Frames(1);
            Renderer[] faceParts = { e.Face.GetComponent<SkinnedMeshRenderer>(), e.Face.transform.Find("brows").GetComponent<MeshRenderer>() };
            // Turning the toggle on makes the mask the active mesh and hides both face renderers;
            // turning it off reverses both.
            e.EditMask.isOn = true;
            Assert.Same(mask, e.Modifier.ActiveMesh);
            Assert.All(faceParts, r => Assert.False(r.enabled));
            e.EditMask.isOn = false;
            Assert.Same(e.Face, e.Modifier.ActiveMesh);
            Assert.All(faceParts, r => Assert.True(r.enabled));
        }

        [Fact]
        public void ActivateMask_NothingUnderMaskParent_TurnsToggleBackOff()
        {
            var e = StartFaceEditor(withBones: true);
            // ActivateMask sits on a MaskParent child while no mask is loaded.
            GameObject.Find("MaskParent").transform.Find("Face").gameObject.AddComponent<ActivateMask>();
            Host.Frames(1);
            // The click must log no exception and must set the toggle back off, leaving the face
            // active and visible.
            Assert.DoesNotContain("Exception", Host.Log(() => Click(e.EditMask)));
            Assert.False(e.EditMask.isOn);
            Assert.True(e.Face.GetComponent<SkinnedMeshRenderer>().enabled);
            Assert.Same(e.Face, e.Modifier.ActiveMesh);
        }

        [Fact]
        public void FaceEditorManager_TogglesUiFromItsStartState_AndMaskEditorControls()
        {
            Host.NewScene();
            (FaceEditorManager manager, GameObject ui) = EditorUi(new GameObject("Main Camera"), true);
            // The mask-controls toggle is wired to the manager by hand, as a scene would do it.
            var toggle = Control<Toggle>("Toggle Mask Controls", t => t.onValueChanged.AddListener(_ => manager.ToggleMaskEditorControls(t)));
            Host.Frames(1);
            // The canvas starts enabled, so the first toggle hides it and the second shows it
            // again.
            manager.ToggleUI();
            Assert.False(ui.GetComponent<Canvas>().enabled);
            manager.ToggleUI();
            Assert.True(ui.GetComponent<Canvas>().enabled);
            Transform maskEditor = ui.transform.Find("MaskEditor");
            toggle.isOn = true;
            Assert.True(Vector3.one == maskEditor.localScale);
            toggle.isOn = false;
            Assert.True(Vector3.zero == maskEditor.localScale);
        }

        /// <summary>
        /// Dropdown 1 selects the tester picker on the editor itself, 2 both eyebrows together, and
        /// 0 the lips.
        /// </summary>
        [Theory]
        [InlineData(1, "TextureEditor")]
        [InlineData(2, "eyebrowR,eyebrowL")]
        [InlineData(0, "lips")]
        public void TextureManager_DropdownPicksThePickerThatColours(int choice, string expectedActive)
        {
            Host.NewScene();
            var picker = new GameObject("Picker").AddComponent<ColorPicker>();
            var editor = new GameObject("TextureEditor");
            // The tester picker sits on the editor object and the three others on named children;
            // every picker starts active.
            TransparentColorPicker[] pickers = new[] { ColourPicker<ColorPickerTester>(editor, picker) }
                .Concat(new[] { "eyebrowR", "eyebrowL", "lips" }.Select(n => ColourPicker<TransparentColorPicker>(Child(editor, n), picker))).ToArray();
            var manager = new GameObject("TextureManager").AddComponent<TextureManager>();
            SetField(manager, "textureEditor", editor);
            Host.Frames(1);
            manager.SetActiveTexture(Control<Dropdown>("Dropdown", d => d.value = choice));
            // After the choice, only active pickers take the new green; the rest show red.
            picker.CurrentColor = Color.green;
            foreach (TransparentColorPicker p in pickers)
            {
                bool active = expectedActive.Split(',').Contains(p.name);
                Assert.Equal(active, p.isActive);
                Assert.True((active ? Color.green : Color.red) == p.renderer.sharedMaterial.GetColor("_Color"), p.name);
            }
        }

        [Fact]
        public void FaceTexModifier_SwapsEyebrowsInTurn_SetsHeight()
        {
            Host.NewScene();
            var editor = new GameObject("TextureEditor");
            editor.transform.position = new Vector3(0f, 1f, 0f);
            MeshRenderer[] brows = { Painted(Child(editor, "eyebrowR")), Painted(Child(editor, "eyebrowL")) };
            var modifier = editor.AddComponent<FaceTexModifier>();
            // Three textures per side, one list for each eyebrow.
            Texture2D[][] textures = Enumerable.Range(0, 2).Select(_ => Enumerable.Range(0, 3).Select(i => new Texture2D(1, 1)).ToArray()).ToArray();
            SetField(modifier, "eyebrowRTextures", textures[0].ToList());
            SetField(modifier, "eyebrowLTextures", textures[1].ToList());
            // Starts the index at 2; the loop asserts that successive swaps show textures 1, 2 and
            // 0 on both sides together.
            SetField(modifier, "currentEyebrowIndex", 2);
            Host.Frames(1);
            foreach (int expected in new[] { 1, 2, 0 })
            {
                modifier.SwapEyebrows();
                Assert.All(new[] { 0, 1 }, side => Assert.Same(textures[side][expected], brows[side].sharedMaterial.mainTexture));
            }
            // Two calls leave the editor at y 1.1, so each height replaces the last one over the
            // base y of 1 rather than adding to it.
            modifier.SetHeight(0.2f);
            modifier.SetHeight(0.1f);
            Assert.True(new Vector3(0f, 1.1f, 0f) == editor.transform.position);
        }

        [Fact]
        public void SliderManager_LogsTheValue()
        {
            Host.NewScene();
            var manager = new GameObject("SliderManager").AddComponent<SliderManager>();
            // The value is printed on its own, so the trimmed log is just "7".
            Assert.Equal("7", Host.Log(() => manager.ValueChangeCheck(7)).Trim());
        }

        // Job 19: Inspector controllers
        [Fact]
        public void RobotAnimationController_EditMode_FlooredSlidersPoseNeck()
        {
            Engine engine = Host.StartRobot();
            // Edit mode is forced so Validate takes the inspector path.
            Application.isPlaying = false;
            var controller = new GameObject("RobotAnimation").AddComponent<RobotAnimationController>();
            (controller.Tilt, controller.Roll, controller.Pan) = (10.7f, 5.2f, -14.5f);
            PlayerLoop.Validate(controller);
            // Values are floored, not rounded: 10.7 becomes 10, 5.2 becomes 5 and -14.5 becomes
            // -15; the engine's editor angles receive the same values.
            Assert.Equal((10f, 5f, -15f), (controller.Tilt, controller.Roll, controller.Pan));
            Assert.Equal((10f, 5f, -15f), (engine.EditorTilt, engine.EditorRoll, engine.EditorPan));
            Host.Frames(1);
            // The pivot's rotation combines a fixed 75° roll with the inverse of the 5° roll and
            // the 10° tilt as yaw.
            Quaternion expected = Quaternion.Euler(0f, 0f, 75f) * Quaternion.Inverse(Quaternion.Euler(5f, 0f, 0f)) * Quaternion.Euler(0f, 10f, 0f);
            Assert.True(Angle(expected, GameObject.Find("PivotSphere").transform.localRotation) < 0.01f);
        }

        [Fact]
        public void LedAnimationController_ColourLightsWholeRing()
        {
            Host.StartRobot();
            var controller = new GameObject("LedAnimation").AddComponent<LedAnimationController>();
            controller.LedColor = new Color(1f, 0.5f, 0f);
            PlayerLoop.Validate(controller);
            Host.Frames(1);
            // The ring has 86 lights, and a single colour turns every one on in that colour.
            Light[] leds = RingLeds();
            Assert.Equal(86, leds.Length);
            Assert.All(leds, led => Assert.True(led.gameObject.activeSelf && led.color == new Color32(255, 127, 0, 255), led.color.ToString()));
        }

        [Fact]
        public void LedAnimationController_PureColourTakesOverSlidersStandingAtOne()
        {
            Host.NewScene();
            var controller = new GameObject("LedAnimation").AddComponent<LedAnimationController>();
            (controller.Red, controller.Green, controller.Blue) = (1, 1, 1);
            controller.LedColor = Color.white;
            PlayerLoop.Validate(controller);
            Assert.Equal((255, 255, 255), (controller.Red, controller.Green, controller.Blue));
            Assert.Equal(new Color32(255, 255, 255, 255), Engine.ChangeLedColor);
        }

        [Theory]
        [InlineData(255)]
        [InlineData(0)]
        public void LedRing_BlackOrClearSwitchesLedsOff(byte alpha)
        {
            Host.StartRobot();
            // Red first lights the whole ring, so the later check proves the black colour turned
            // the lights off.
            Engine.ChangeLedColor = new Color32(255, 0, 0, 255);
            Host.Frames(1);
            Assert.All(RingLeds(), led => Assert.True(led.gameObject.activeSelf));
            // Black turns every light off whether its alpha is opaque or clear.
            Engine.ChangeLedColor = new Color32(0, 0, 0, alpha);
            Host.Frames(1);
            Assert.All(RingLeds(), led => Assert.False(led.gameObject.activeSelf));
        }

        [Fact]
        public void TextureAnimationController_PresetTexturesFace()
        {
            GameObject face = StartRobotFace();
            var controller = face.GetComponent<BlendShapeController>();
            new GameObject("TextureAnimation").AddComponent<TextureAnimationController>().Texture = FaceTexturePreset.@default;
            // Texture loading takes several frames, so the test waits until the preset name is
            // current and every material has a texture.
            Assert.True(Host.FramesUntil(() => controller.CurrentName == "default" && controller.MeshRenderer.sharedMaterials.All(m => m.mainTexture != null)));
            Assert.Equal("face", controller.MeshRenderer.sharedMaterials[0].mainTexture.name);
        }

        [Fact]
        public void RobotConfigurer_NamesTheRobotTheProgramLoads()
        {
            Host.NewScene();
            var configurer = new GameObject("RobotConfigurer").AddComponent<RobotConfigurer>();
            // Validating the configurer stores the robot name in ModelPaths, which the robot scene
            // then loads an object by.
            configurer.CurrentRobot = "torsen";
            PlayerLoop.Validate(configurer);
            Assert.Equal("torsen", ModelPaths.ModelName);
            Example.RobotScene.Build();
            Assert.True(Host.FramesUntil(() => GameObject.Find("torsen")?.GetComponent<BlendShapeController>() != null));
        }

        // Job 20: ExampleWheelController
        [Fact]
        public void WheelController_UpArrowSpinsWheel_MotionAmountToMaterial()
        {
            (Rigidbody wheel, MeshRenderer motion) = WheelScene(30f);
            Input.SetKey(KeyCode.UpArrow, true);
            Host.Frames(10);
            // Holding the up arrow spins the wheel with negative angular velocity about x.
            Assert.True(wheel.angularVelocity.x < -5f);
            // The material's motion amount is the spin speed divided by 100.
            Assert.Equal(-wheel.angularVelocity.x / 100f, motion.sharedMaterial.GetFloat("_MotionAmount"), 5);
        }

        [Theory]
        [InlineData(25)]
        [InlineData(100)]
        public void WheelController_SpinsUpAlikeAtAnyFrameRate(int frameRate)
        {
            (Rigidbody wheel, _) = WheelScene(30f);
            Application.targetFrameRate = frameRate;
            Input.SetKey(KeyCode.UpArrow, true);
            // One second of frames at either rate must give about the same speed, near 30 at an
            // acceleration of 30.
            Host.Frames(frameRate); // one second
            Assert.InRange(-wheel.angularVelocity.x, 28f, 30.1f);
        }

        [Theory]
        [InlineData(KeyCode.UpArrow, 0.25f)]
        [InlineData(KeyCode.DownArrow, -0.25f)]
        public void WheelController_MotionAmountIsClamped(KeyCode key, float expected)
        {
            (Rigidbody wheel, MeshRenderer motion) = WheelScene(300f);
            Input.SetKey(key, true);
            Host.Frames(40);
            // The spin speed levels off at 100.
            Assert.Equal(100f, Math.Abs(wheel.angularVelocity.x), 3);
            // 100 divided by 100 would be 1, but the motion amount is held to ±0.25.
            Assert.Equal(expected, motion.sharedMaterial.GetFloat("_MotionAmount"));
        }

        // Scenes and helpers
        private static Vector3 Focus => GameObject.Find("CameraFocus").transform.position;

        private static Transform OrbitCamera(float normalAngle)
        {
            Host.StartRobot();
            Transform camera = GameObject.Find("Main Camera").transform;
            // Two frames let Start and the first update run after the normal angle is set.
            camera.GetComponent<MouseOrbit>().set_normal_angle(normalAngle);
            Host.Frames(2);
            return camera;
        }

        private static (Transform camera, Transform bust) UberScene()
        {
            Host.NewScene();
            var bust = new GameObject("Bust");
            // The bust's 0.3 radius is the offset the zoom-distance test adds.
            bust.AddComponent<SphereCollider>().radius = 0.3f;
            // The MainCamera tag makes this object Camera.main.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.position = new Vector3(0f, 0f, -2f);
            camera.AddComponent<Camera>();
            var orbit = camera.AddComponent<UBER_MouseOrbit_DynamicDistance>();
            (orbit.target, orbit.targetFocus, orbit.distance) = (bust, new GameObject("Focus").transform, 1f);
            return (camera.transform, bust.transform);
        }

        private static (ProjectionMapping, Camera, MeshRenderer, Mesh) ProjectionScene()
        {
            Host.NewScene();
            new GameObject("MaskManager").AddComponent<MaskManager>().maskMaterial = new Material(Shader.Find("PeldaFen/Mask"));
            var rig = new GameObject("Projection");
            var projector = Child(rig, "Projector").AddComponent<Camera>();
            // The projector sits half a metre behind the rig, facing the mask.
            projector.transform.localPosition = new Vector3(0f, 0f, -0.5f);
            var mesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0.1f, 0.2f, 0.5f) } };
            var mask = Child(rig, "Mask").AddComponent<MeshRenderer>();
            mask.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            var projection = rig.AddComponent<ProjectionMapping>();
            // One frame lets ProjectionMapping start and write the first UVs.
            Host.Frames(1);
            return (projection, projector, mask, mesh);
        }

        private static GameObject StartRobotFace()
        {
            Host.StartRobot();
            // The robot's face loads over several frames; the assert fails if it never appears.
            Assert.True(Host.FramesUntil(() => GameObject.Find("alex")?.GetComponent<BlendShapeController>() != null));
            return GameObject.Find("alex");
        }

        // The robot's mask, as the M command has it loaded under MaskParent.
        private static GameObject LoadMask()
        {
            // Setting ChangeMask loads the mask under MaskParent as an object named after the
            // robot with "NewMask" appended.
            Engine.ChangeMask = "alex";
            Assert.True(Host.FramesUntil(() => GameObject.Find("alexNewMask") != null));
            return GameObject.Find("alexNewMask");
        }

        // The robot scene plus the face editor: UI on the main camera, BlendShapeModifier on "Engine", a face of four materials.
        private static (GameObject Face, GameObject Ui, Toggle EditMask, BlendShapeModifier Modifier) StartFaceEditor(bool withBones)
        {
            Mesh mesh = StartRobotFace().GetComponent<SkinnedMeshRenderer>().sharedMesh;
            // The editor UI lives on the robot's main camera with its canvas starting hidden.
            GameObject ui = EditorUi(Camera.main.gameObject, false).ui, face = new GameObject("face");
            var editMask = ui.transform.Find("Toggle Edit Mask").GetComponent<Toggle>();
            editMask.interactable = !withBones; // the opposite of what the face should make of it
            var skin = face.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMesh = mesh;
            skin.sharedMaterials = new[] { "skin", "eyes", "teeth", "view" }.Select(n => new Material(Shader.Find("Standard")) { name = n }).ToArray();
            Child(face, "brows").AddComponent<MeshRenderer>();
            if (withBones)
            {
                GameObject jaw = Child(face, "jaw");
                jaw.transform.position = new Vector3(0f, 1f, 0f);
                jaw.AddComponent<BoneModifier>();
                Child(jaw, "jawTip");
                // The jaw is registered as the mesh's only bone so the face counts as boned.
                skin.bones = new[] { jaw.transform };
            }
            face.AddComponent<ActivateCharacter>();
            var modifier = GameObject.Find("Engine").AddComponent<BlendShapeModifier>();
            Host.Frames(1);
            return (face, ui, editMask, modifier);
        }

        private static (FaceEditorManager manager, GameObject ui) EditorUi(GameObject cameraObject, bool canvasEnabled)
        {
            var ui = new GameObject("FaceEditorUI");
            ui.AddComponent<Canvas>().enabled = canvasEnabled;
            Child(ui, "MaskEditor");
            Child(ui, "Toggle Edit Mask").AddComponent<Toggle>();
            var manager = cameraObject.AddComponent<FaceEditorManager>();
            manager.faceEditorUI = ui;
            return (manager, ui);
        }

        private static T ColourPicker<T>(GameObject go, ColorPicker picker) where T : TransparentColorPicker
        {
            var p = go.AddComponent<T>();
            (p.renderer, p.picker, p.isActive) = (Painted(go), picker, true);
            return p;
        }

        private static (Rigidbody, MeshRenderer) WheelScene(float acceleration)
        {
            Host.NewScene();
            var wheel = new GameObject("Wheel");
            MeshRenderer motion = Painted(Child(wheel, "MotionVectors"));
            var controller = wheel.AddComponent<ExampleWheelController>();
            (controller.acceleration, controller.motionVectorRenderer) = (acceleration, motion);
            // The Rigidbody is added in the same frame as the controller, before any Start has
            // run.
            return (wheel.AddComponent<Rigidbody>(), motion);
        }

        private static Light[] RingLeds()
        {
            Transform ring = GameObject.Find("LedRing").transform;
            // Children without a Light component are skipped.
            return Enumerable.Range(0, ring.childCount).Select(i => ring.GetChild(i).GetComponent<Light>()).Where(l => l != null).ToArray();
        }

        private static MeshRenderer Painted(GameObject go)
        {
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Standard"));
            return renderer;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the child at the parent's origin instead of
            // preserving a world position.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static T Control<T>(string name, Action<T> set) where T : Component
        {
            var control = new GameObject(name).AddComponent<T>();
            set(control);
            return control;
        }

        private static Slider Slider(string name, float value) => Control<Slider>(name, s => s.value = value);

        // A key held for one frame, then released.
        private static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            // Held for one frame and released for one, so a key-down is seen exactly once.
            Host.Frames(1);
            Input.SetKey(key, false);
            Host.Frames(1);
        }

        // A click on a toggle as the EventSystem delivers it: an exception in a listener is logged.
        private static void Click(Toggle toggle)
        {
            try { toggle.isOn = !toggle.isOn; }
            catch (Exception e) { Debug.LogException(e); }
        }

        private static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        private static float Angle(Quaternion a, Quaternion b)
        {
            Quaternion d = Quaternion.Inverse(a) * b;
            // The relative rotation's vector part and |w| give 2·atan2(|v|, |w|); taking |w|
            // treats q and −q as the same rotation, so the result is the shortest angle, 0-180°.
            // Identity against a 10° yaw gives 10.
            return (float)(2.0 * Math.Atan2(Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z), Math.Abs(d.w))) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Maps the difference into [-180, 180); adding 540 keeps the C# remainder non-negative.
        /// For 350 and 0: 350 + 540 = 890, 890 % 360 = 170, 170 − 180 = −10.
        /// </summary>
        private static float DeltaAngle(float a, float b) => ((a - b) % 360f + 540f) % 360f - 180f;

        private static void AssertNear(float u, float v, Vector2 actual) =>
            Assert.True(Vector3.Distance(new Vector2(u, v), actual) < 1e-4f, $"uv2 is {actual.x:F5}, {actual.y:F5}, not {u}, {v}");
    }
}
