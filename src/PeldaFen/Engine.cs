using UnityEngine;
using UnityEngine.UI;
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PeldaFen
{
    public class Engine : MonoBehaviour
    {
        private int blendshapeIndex = 0;
        private int intMicIndex = 0;
        private int intSlideIndex = 0;
        
        private float floatMicIndex = 0.0f;
        private float floatSpeedIndex = 0.0f;
        private float floatSlideIndex = 0.0f;
        
        public Dictionary<int, int> BlendShapeChanges = new Dictionary<int, int>();
        public Dictionary<int, Color32> LedsChanges = new Dictionary<int, Color32>();

        public bool RecentlyConnected = false;
        public bool RecentlyDisconnected = false;
        public bool ShouldQuitOnDisconnect = false;

        public bool IsConnected = false;
        public bool PositionChanged = false;

        

        public int ConnectionAttempts { get => blendshapeIndex; set => blendshapeIndex = value; }
        public int ServoSpeed { get => intMicIndex; set => intMicIndex = value; }
        public int NeckAngle { get => intSlideIndex; set => intSlideIndex = value; }

        public float ReconnectDelay { get => floatMicIndex; set => floatMicIndex = value; }
        public float IdleTimer { get => floatSpeedIndex; set => floatSpeedIndex = value; }
        public float ElapsedTime { get => floatSlideIndex; set => floatSlideIndex = value; }

        void Awake()
        {
            Application.targetFrameRate = 30;
            Application.runInBackground = true;

            getAttributes();
        }



        public CommunicationService ComService;

        public Image ConnectedImage;

        public static string ChangeTextureName = null;

        public static string ChangeShapeName = null;

        public static string ChangeMask = null;

        public static Color32 ChangeLedColor = new Color32(0, 0, 0, 0);


        private MaskManager Mask_Manager;
        private RobotManager robo_man;

        private static Engine _instance;

        public MaskManager ActiveMask { get => Mask_Manager; set => Mask_Manager = value; }
        public RobotManager Robot { get => robo_man; set => robo_man = value; }

        public static Engine Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<Engine>();
                }

                return _instance;
            }
        }

        private void getAttributes()
        {

            string[] attributes = Environment.GetCommandLineArgs();
            ModelPaths.LocateModelPath();

            {
                Robot = GetComponent<RobotManager>();
                ComService = gameObject.GetComponentInChildren<CommunicationService>();

                foreach (string attrib in attributes)
                {
                    try
                    {
                        {
                            if (attrib.StartsWith("-ipaddress"))
                            {
                                Debug.Log("Using given ipaddress and starting communication");
                                string t = attrib.Split(new char[] { '=' })[1];
                                PlayerPrefs.SetString("IPADDRESS", t);
                                Engine.Instance.ComService.StartCommunication(t);
                            }
                            if (attrib.StartsWith("-quitondisconnect"))
                            {
                                Debug.Log("Will quit on disconnect");
                                ShouldQuitOnDisconnect = true;
                            }
                            if (attrib.StartsWith("-texture"))
                            {
                                ChangeTextureName = attrib.Split(new char[] { '=' })[1];
                                Debug.Log("Was given a texture name : " + ChangeTextureName);
                            }
                            if (attrib.StartsWith("-scene"))
                            {
                                Robot.LoadRobot(int.Parse(attrib.Split(new char[] { '=' })[1]));
                            }
                            if (attrib.StartsWith("-model"))
                            {
                                ChangeShapeName = ChangeMask = attrib.Split(new char[] { '=' })[1];
                                Debug.Log("Was given a model name : " + ChangeMask);
                            }
                        }
                    }

                    catch (Exception e) { Debug.Log("Invalid commandline argument"); Debug.LogException(e); }

                }
            }
        }

        void Update()
        {
            if (RecentlyConnected)
            {
                ConnectedImage.color = Color.green;
                IsConnected = true;
                RecentlyConnected = false;
                return;
            }
            if (RecentlyDisconnected)
            {
                ConnectedImage.color = Color.red;
                IsConnected = false;
                RecentlyDisconnected = false;
            }
        }

        internal void ClearDisconnectFlag()
        {
            RecentlyDisconnected = false;
        }
        internal void HandleDisconnect()
        {
            RecentlyDisconnected = true;
            if (ShouldQuitOnDisconnect)
            {
                Application.Quit();
            }
        }

        internal void HandleDisconnectNotify()
        {
            RecentlyDisconnected = true;
            if (ShouldQuitOnDisconnect)
            {
                Application.Quit();
            }
        }

        internal void HandleReconnect()
        {
            RecentlyDisconnected = false;
        }

        internal void HandleReconnectNotify()
        {
            RecentlyDisconnected = false;
        }

        internal void SetConnectedFlag()
        {
            RecentlyConnected = true;
        }

        internal void ClearConnectedFlag()
        {
            RecentlyConnected = false;
        }

        internal void ResetConnectedFlag()
        {
            RecentlyConnected = false;
        }

        internal void DropConnectedFlag()
        {
            RecentlyConnected = false;
        }

        internal void UnsetConnectedFlag()
        {
            RecentlyConnected = false;
        }

        private void OnDestroy()
        {
            AssetBundleLoader.UnloadAll();
        }
    }

}
