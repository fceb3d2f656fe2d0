/*
 * Keeps one character model in the scene and swaps it when another name is requested. Awake
 * attaches to a model already in the scene under ModelPaths.ModelName, or loads one from an asset
 * bundle. Update polls Engine.ChangeShapeName and reuses a cached controller or starts a load.
 * When a load finishes, OnModelLoaded builds a BlendShapeController from files in the model's
 * folder. Only if that succeeds does it destroy the previous model, unload its bundle and point
 * the new face camera at the shared render texture.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.IO;
namespace PeldaFen
{
	[ExecuteInEditMode]
	public class BlendShapeManager : MonoBehaviour
	{


		[SerializeField]
		private List<string> CharacterNames = new List<string>();
		private int characterIndex = 0;

		private readonly Dictionary<string, BlendShapeController> controllers = new Dictionary<string, BlendShapeController>();


		private BlendShapeController currentController;

		private GameObject cachedModel;
		/// <summary>
		/// A destroyed Unity object compares equal to null, so after Destroy the next read searches
		/// the scene again by ModelPaths.ModelName.
		/// </summary>
		private GameObject Model
		{
			set
			{

				cachedModel = value;

			}
			get
			{
				if (cachedModel == null)
				{
					Debug.Log("no cached model found, loading new ... ");
					cachedModel = GameObject.Find(ModelPaths.ModelName);
				}
				return cachedModel;
			}
		}

		GameObject mainCamera;

		RenderTexture faceRenderTexture;

		private void Awake()
		{
			InitializeModel();
		}

		private void Update()
		{
			string text = Engine.ChangeShapeName;
			if (text != null)
			{
				BlendShapeController blendShapeController = null;
				// A request for the model that is already current is dropped without work.
				if (currentController == null || text != currentController.ModelName)
				{
					if (controllers.ContainsKey(text))
					{
						blendShapeController = controllers[text];
					}
					// With no cached controller a load starts asynchronously, and
					// currentController stays as it is until OnModelLoaded succeeds.
					if (blendShapeController == null)
					{
						CreateBlendShape(text);
					}
					else
					{
						currentController = blendShapeController;
					}
				}
				// Clearing the request makes each name get handled once, not on every frame.
				Engine.ChangeShapeName = null;
			}
		}

		private void InitializeModel()
		{
			// these objects should be available at bootup.
			mainCamera = GameObject.FindGameObjectWithTag(ModelPaths.CameraTag);
			faceRenderTexture = Resources.Load<RenderTexture>("FaceRT");

			// Check if the model is already present in the scene
			if (Model != null)
			{
				AttachToExistingModel(ModelPaths.ModelName);
			}
			else
			{
				CreateBlendShape(ModelPaths.ModelName);
			}
		}

		public void SwapBlendShape()
		{
			// Wraps around: with three names and index 2, (2 + 1) % 3 gives 0.
			characterIndex = (characterIndex + 1) % CharacterNames.Count;
			CreateBlendShape(CharacterNames[characterIndex]);
		}

		private void AttachToExistingModel(string blendName)
		{
			Debug.Log("blendName: " + blendName);
			BlendShapeController blendShapeController = CreateBlendShapeController(Model, blendName);

			// Add throws on a duplicate key; this runs once from InitializeModel, while the
			// dictionary is still empty.
			controllers.Add(blendName, blendShapeController);
			currentController = blendShapeController;
		}

		private void CreateBlendShape(string characterName)
		{
			// For a name "Ava" this gives ModelPath + "Ava" + separator + "Ava" + separator +
			// "Ava_blendshape".
			string path = ModelPaths.ModelPath + characterName + ModelPaths.DirectorySeparator + characterName + ModelPaths.DirectorySeparator + characterName + "_blendshape";

			Debug.Log("CreateBlendShape path: " + path);
			AssetBundleLoader.LoadFromUrl(path, characterName, OnModelLoaded);
		}

		private void DestroyCurrentModel()
		{
			if (currentController != null)
			{
				controllers.Remove(currentController.ModelName);
				AssetBundleLoader.Unload(currentController.Bundle);
			}

			Destroy(Model);
		}

		private void OnModelLoaded(GameObject loadedModel, string modelName, AssetBundle bundle)
		{
			if (loadedModel != null)
			{
				// creating a copy of the gameobject that we loaded
				GameObject model = Instantiate(loadedModel, new Vector3(8.203437f, 0.055f, 0.003f), Quaternion.Euler(-69.43401f, 0f, 0f));
				BlendShapeController blendShapeController = CreateBlendShapeController(model, modelName);
				if (blendShapeController != null)
				{
					// The old model is torn down only after the new controller is valid, so a
					// failed load leaves the previous character in place. Model must be reassigned
					// after this call, or the new instance would be the one destroyed.
					DestroyCurrentModel();
					model.name = modelName ?? "";
					Model = model;
					blendShapeController.Bundle = bundle;
					controllers[modelName] = blendShapeController;
					currentController = blendShapeController;

					faceRenderTexture.Create();


					Camera faceCamera = model.GetComponentInChildren<Camera>();
					faceCamera.targetTexture = faceRenderTexture;
					faceRenderTexture.Release();
					// The face camera is handed the main camera as its Panel.
					faceCamera.gameObject.AddComponent<RTCameraController>().Panel = mainCamera;
				}
				else
				{
					Debug.LogError("Failed to create blendshape controller. Exiting.");
					// On failure the instance is destroyed at once and its bundle unloaded,
					// leaving the current model untouched.
					Camera faceCamera = model.GetComponentInChildren<Camera>();
					RenderTexture targetTexture = faceCamera.targetTexture;
					if (targetTexture != null)
					{
						targetTexture.Release();
					}
					faceCamera.targetTexture = null;
					DestroyImmediate(model);
					AssetBundleLoader.Unload(bundle);
				}
			}
		}

		/// <summary>
		/// Returns null if the model folder, SkinnedMeshRenderer, texture list, material names or
		/// texture folder is missing, or if Initialize fails. Exceptions are logged and also give
		/// null.
		/// </summary>
		private BlendShapeController CreateBlendShapeController(GameObject model, string modelName)
		{
			try
			{
				string modelFolder = ModelPaths.ModelPath + modelName + ModelPaths.DirectorySeparator;

				if (!Helpers.DirectoryExists(modelFolder, true))
				{
					return null;
				}
				if (!model)
				{
					return null;
				}
				if (!model.GetComponent<SkinnedMeshRenderer>())
				{
					return null;
				}

				BlendShapeController blendShapeController = model.GetComponent<BlendShapeController>();
				if (!blendShapeController)
				{
					blendShapeController = model.AddComponent<BlendShapeController>();
				}


				string textureListPath = modelFolder + ModelPaths.TextureListFile;
				if (!Helpers.FileExists(textureListPath, true))
				{
					return null;
				}

				List<string> materialNames = ReadMaterialNames(textureListPath);
				if (materialNames == null || materialNames.Count == 0)
				{
					return null;
				}

				string texturesPath = modelFolder + ModelPaths.TextureFolderPath + ModelPaths.DirectorySeparator;
				if (!Helpers.DirectoryExists(texturesPath, true))
				{
					return null;
				}
				if (!blendShapeController.Initialize(modelName, texturesPath, materialNames))
				{
					Destroy(model);
					return null;
				}

				return blendShapeController;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		private List<string> ReadMaterialNames(string path)
		{
			try
			{
				List<string> names = new List<string>();
				using (StreamReader file = new StreamReader(path, Encoding.Default))
				{
					string line;
					while ((line = file.ReadLine()) != null)
					{
						// The material name is the last tab-separated field: "a\tb\tSkin" yields
						// "Skin". A line with no tab is taken whole, and blank lines or lines
						// ending in a tab are skipped.
						string materialName = line.Split('\t').Last();
						if (!string.IsNullOrEmpty(materialName))
						{
							names.Add(materialName);
						}
					}
					file.Close();
					return names;
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
				// A read failure gives null, which the caller handles the same as an empty list.
				return null;
			}
		}
	}
}
