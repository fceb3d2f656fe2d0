using System;
using UnityEngine;

namespace PeldaFen.Example
{
    public static class Program
    {
        // What the Unity player does: load the scene, run frames until Application.Quit, then end the process.
        public static void Main()
        {
            Application.dataPath = RobotScene.FindDataPath();
            RobotScene.Build();
            PlayerLoop.Run();
            Environment.Exit(0);
        }
    }
}
