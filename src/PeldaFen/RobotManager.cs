/*
 * Tracks which of two robot generations is live, keeping its GameObject, its IRobotController and
 * the camera orbit target in step. Awake adopts a robot already in the scene, and LoadRobot later
 * swaps it for a new copy of the chosen prefab.
 */
using UnityEngine;

namespace PeldaFen{
    public class RobotManager : MonoBehaviour {
        /// <summary>
        /// Holds 1 or 2 to match the live robot; if Awake finds neither named robot, the inspector
        /// value stays.
        /// </summary>
        public int RobotVersion = 2;

        public GameObject FirstGenRobot;
        public GameObject SecondGenRobot;
        public GameObject ActiveRobot { 
            get => activeRobot; 
            set => activeRobot = value; 
        }
        public IRobotController ActiveRobotController { 
            get => activeRobotController; 
            set => activeRobotController = value; 
        }

        private GameObject activeRobot;

        private IRobotController activeRobotController;
        private MouseOrbit mouseOrbit;
        

        void Awake () {
            mouseOrbit = FindObjectOfType<MouseOrbit>();
            ActiveRobot = GameObject.Find("1stGenRobot");
            
            // The first-generation name is checked first, so if both robots are present that one
            // is adopted.
            if(ActiveRobot != null){
                RobotVersion = 1;
                ActiveRobotController = ActiveRobot.GetComponent<IRobotController>();
                mouseOrbit.RobotRoot = ActiveRobot;
            }else{
                ActiveRobot = GameObject.Find("2ndGenRobot");
                if(ActiveRobot != null){
                    RobotVersion = 2;
                    ActiveRobotController = ActiveRobot.GetComponent<IRobotController>();
                    mouseOrbit.RobotRoot = ActiveRobot;
                }
            }
        }
        public void LoadRobot(int robot){//Destroy the last robot and starts a new one and attach it to the cameras
             // Asking for the version already loaded keeps the current instance; for example,
             // LoadRobot(2) while RobotVersion is 2 does nothing.
             if(RobotVersion == robot) return;
            if(ActiveRobot != null){
                Destroy(ActiveRobot);
            }

            if(robot == 1){
                ActiveRobot = Instantiate(FirstGenRobot);
                ActiveRobotController = ActiveRobot.GetComponent<IRobotController>();
                mouseOrbit.RobotRoot = ActiveRobot;
            }else if(robot == 2){
                ActiveRobot = Instantiate(SecondGenRobot);
                ActiveRobotController = ActiveRobot.GetComponent<IRobotController>();
                mouseOrbit.RobotRoot = ActiveRobot;
            }else{
                return;
            }
            // Updated only after a prefab is spawned, so the check at the top compares against the
            // robot actually loaded.
            RobotVersion = robot;
        }
    }
}
