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
					cachedModel = GameObject.Find(ModelPaths.UserName);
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
				if (currentController == null || text != currentController.PrimaryPath)
				{
					if (controllers.ContainsKey(text))
					{
						blendShapeController = controllers[text];
					}
					if (blendShapeController == null)
					{
						CreateBlendShape(text);
					}
					else
					{
						currentController = blendShapeController;
					}
				}
				Engine.ChangeShapeName = null;
			}
		}

		private void InitializeModel()
		{
			// these objects should be available at bootup.
			mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
			faceRenderTexture = Resources.Load<RenderTexture>("FaceRT");

			// Check if the model is already present in the scene
			if (Model != null)
			{
				AttachToExistingModel(ModelPaths.UserName);
			}
			else
			{
				CreateBlendShape(ModelPaths.UserName);
			}
		}

		public void SwapBlendShape()
		{
			characterIndex = (characterIndex + 1) % CharacterNames.Count;
			CreateBlendShape(CharacterNames[characterIndex]);
		}

		private void AttachToExistingModel(string blendName)
		{
			Debug.Log("blendName: " + blendName);
			BlendShapeController blendShapeController = CreateBlendShapeController(Model, blendName);

			controllers.Add(blendName, blendShapeController);
			currentController = blendShapeController;
		}

		private void CreateBlendShape(string characterName)
		{
			string path = ModelPaths.ModelPath + characterName + ModelPaths.DirectorySeparator + characterName + ModelPaths.DirectorySeparator + characterName + "_blendshape";

			Debug.Log("CreateBlendShape path: " + path);
			AssetBundleLoader.LoadFromUrl(path, characterName, OnModelLoaded);
		}

		private void DestroyCurrentModel()
		{
			if (currentController != null)
			{
				controllers.Remove(currentController.PrimaryPath);
			}

			Destroy(Model);
		}

		private void OnModelLoaded(GameObject loadedModel, string modelName, AssetBundle bundle)
		{
			if (loadedModel != null)
			{
				DestroyCurrentModel();

				// creating a copy of the gameobject that we loaded
				GameObject gameObject = Instantiate(loadedModel, new Vector3(8.203437f, 0.055f, 0.003f), Quaternion.Euler(-69.43401f, 0f, 0f));
				gameObject.name = modelName ?? "";
				BlendShapeController blendShapeController = CreateBlendShapeController(gameObject, modelName);
				if (blendShapeController != null)
				{
					Model = gameObject;
					blendShapeController.Bundle = bundle;
					controllers.Add(modelName, blendShapeController);
					currentController = blendShapeController;

					faceRenderTexture.Create();


					Camera componentInChildren = gameObject.GetComponentInChildren<Camera>();
					componentInChildren.targetTexture = faceRenderTexture;
					faceRenderTexture.Release();
					componentInChildren.gameObject.AddComponent<RTCameraController>().Panel = mainCamera;
				}
				else
				{
					Debug.LogError("Failed to create blendshape controller. Exiting.");
					Camera componentInChildren2 = gameObject.GetComponentInChildren<Camera>();
					RenderTexture targetTexture = componentInChildren2.targetTexture;
					if (targetTexture != null)
					{
						targetTexture.Release();
					}
					componentInChildren2.targetTexture = null;
					DestroyImmediate(gameObject);
				}
			}
		}

		private BlendShapeController CreateBlendShapeController(GameObject model, string modelName)
		{
			try
			{
				string pathToFile = ModelPaths.ModelPath + modelName + ModelPaths.DirectorySeparator;

				if (!Helpers.DirectoryExists(pathToFile, true))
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


				string textFileNamesPathString = pathToFile + "textures.txt";
				if (!Helpers.FileExists(textFileNamesPathString, true))
				{
					return null;
				}

				List<string> blendShapeNames = ReadBlendShapeNames(textFileNamesPathString);
				if (blendShapeNames == null || blendShapeNames.Count == 0)
				{
					return null;
				}

				string numBlendShapesPathString = pathToFile + ModelPaths.TextureFolderPath + ModelPaths.DirectorySeparator;
				if (!Helpers.DirectoryExists(numBlendShapesPathString, true))
				{
					return null;
				}
				if (!blendShapeController.Initialize(modelName, numBlendShapesPathString, blendShapeNames))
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

		private List<string> ReadBlendShapeNames(string path)
		{
			try
			{
				List<string> l = new List<string>();
				using (StreamReader file = new StreamReader(path, Encoding.Default))
				{
					string line;
					while ((line = file.ReadLine()) != null)
					{
						string lastS = line.Split('\t').Last();
						if (!string.IsNullOrEmpty(lastS))
						{
							l.Add(lastS);
						}
					}
					file.Close();
					return l;
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
				return null;
			}
		}
	}
}
