/*
 * Holds shared settings for the robot scene (frame rate, LED count, tags, texture file names,
 * image extensions) and finds the folder that holds the robot models. LocateModelPath starts at
 * the parent of Application.dataPath and climbs one directory at a time until a "models" subfolder
 * passes Helpers.DirectoryExists. It stores the result in ModelPath and then sets IsModelReady.
 */
using System.IO;
using UnityEngine;

namespace PeldaFen
{
    public static class ModelPaths
    {
        public static bool IsModelReady
        {
            get { return isModelReady; }
            private set { isModelReady = value; }
        }

        public static string ModelName = "alex";

        //Whether the model folder has been located
        private static bool isModelReady = false;

        public const int FrameRate = 30;

        public const int LedCount = 86;

        //Tag for the main camera gameobject
        public const string CameraTag = "MainCamera";

        //Tag for the robot gameobject
        public const string RobotTag = "Robot";

        public const float Tolerance = 0.008f;

        //File containing all the available textures
        public const string TextureListFile = "textures.txt";

        //Folder containing all the robot models
        public static readonly string DirectorySeparator = "" + Path.DirectorySeparatorChar + "";
        /// <summary>
        /// The separator sits on both sides so that adding this to a directory's FullName gives a
        /// full folder path with a trailing separator, for example "/home/proj" becomes
        /// "/home/proj/models/" on Unix.
        /// </summary>
        public static readonly string ModelFolderPath = DirectorySeparator + "models" + DirectorySeparator;
        public static readonly string TextureFolderPath = DirectorySeparator + "textures" ;
        

        public static readonly string[] ImageExtensions = { "jpg", "png" };

        public static string FaceLayer = "Face";

        //Full path to the model folder
        private static string modelPath;

        public static string ModelPath
        {
            get { return modelPath; }
            private set { modelPath = value; }
        }

        static ModelPaths()
        {
            isModelReady = false;
        }

        public static void LocateModelPath()
        {
            DirectoryInfo directoryInfo = Directory.GetParent(Application.dataPath);

            ModelPath = directoryInfo.FullName + ModelFolderPath;

            Debug.LogWarning("DataPath = " + directoryInfo);
            // Each pass moves one level up. The loop stops at the first match, or at the
            // filesystem root when Parent returns null; in that case ModelPath keeps the last
            // candidate it tried.
            while (directoryInfo.Exists && !Helpers.DirectoryExists(ModelPath, true))
            {
                directoryInfo = directoryInfo.Parent;
                if (directoryInfo == null)
                    break;
                ModelPath = directoryInfo.FullName + ModelFolderPath;
            }

            Debug.LogWarning("ModelPath = " + ModelPath);

            // This is set once the search ends, even if no match was found. Until this method
            // runs, ModelPath is null.
            IsModelReady = true;
        }
    }
}
