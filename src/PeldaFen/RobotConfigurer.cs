/*
 * On script load or inspector edits, even outside play mode, sets ModelPaths' model name to
 * CurrentRobot and locates the model path when it isn't ready.
 */
using UnityEngine;

namespace PeldaFen
{
    [ExecuteInEditMode]
    public class RobotConfigurer : MonoBehaviour
    {
        public string CurrentRobot = "mirai";

        private void OnValidate()
        {
            ModelPaths.ModelName = CurrentRobot;
            if (!ModelPaths.IsModelReady)
            {
                ModelPaths.LocateModelPath();
            }
        }
    }
}
