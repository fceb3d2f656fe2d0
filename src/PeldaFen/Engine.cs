/*
 * Reads command-line arguments at startup to set up communication, quit-on-disconnect behaviour,
 * requested texture and model names and robot loading, and drives a connection indicator image.
 * Awake fixes the frame rate and background running, then parses the arguments. The internal
 * handlers only set or clear two one-shot flags, RecentlyConnected and RecentlyDisconnected, and
 * Update consumes them once per frame to recolor ConnectedImage and update IsConnected. Other code
 * reaches the component through the lazily found Instance.
 */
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
        /// <summary>
        /// Whole-number pan, tilt and roll, kept apart from the float editor values below; this
        /// class only stores them through the properties.
        /// </summary>
        private int pan = 0;
        private int tilt = 0;
        private int roll = 0;
        
        private float editorPan = 0.0f;
        private float editorTilt = 0.0f;
        private float editorRoll = 0.0f;
        
        /// <summary>
        /// Pending changes keyed by index; this class creates the dictionaries but never reads or
        /// clears them.
        /// </summary>
        public Dictionary<int, int> BlendShapeChanges = new Dictionary<int, int>();
        public Dictionary<int, Color32> LedsChanges = new Dictionary<int, Color32>();

        /// <summary>
        /// One-shot flags: the handlers below set them, and Update turns them into an indicator
        /// color and clears them.
        /// </summary>
        public bool RecentlyConnected = false;
        public bool RecentlyDisconnected = false;
        public bool ShouldQuitOnDisconnect = false;

        public bool IsConnected = false;
        public bool PositionChanged = false;

        

        public int Pan { get => pan; set => pan = value; }
        public int Tilt { get => tilt; set => tilt = value; }
        public int Roll { get => roll; set => roll = value; }

        public float EditorPan { get => editorPan; set => editorPan = value; }
        public float EditorTilt { get => editorTilt; set => editorTilt = value; }
        public float EditorRoll { get => editorRoll; set => editorRoll = value; }

        void Awake()
        {
            Application.targetFrameRate = ModelPaths.FrameRate;
            // Keeps frames running while the window is unfocused, so Update still processes
            // connection flags.
            Application.runInBackground = true;

            getAttributes();
        }



        public CommunicationService ComService;

        public Image ConnectedImage;

        /// <summary>
        /// These stay null unless a -texture or -model argument sets them.
        /// </summary>
        public static string ChangeTextureName = null;

        public static string ChangeShapeName = null;

        public static string ChangeMask = null;

        public static Color32 ChangeLedColor = new Color32(0, 0, 0, 0);


        private MaskManager maskManager;
        private RobotManager robotManager;

        private static Engine _instance;

        public MaskManager ActiveMask { get => maskManager; set => maskManager = value; }
        public RobotManager Robot { get => robotManager; set => robotManager = value; }

        public static Engine Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed Engine as null, so a
                // destroyed instance triggers a fresh scene search.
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
                // Both lookups must come before the loop, because -scene and -ipaddress use them.
                Robot = GetComponent<RobotManager>();
                ComService = gameObject.GetComponentInChildren<CommunicationService>();

                // Arguments are handled in the order given, and each prefix check is independent,
                // so one argument could match more than one check.
                foreach (string attrib in attributes)
                {
                    // Each argument gets its own try block. A value with no '=' fails on index
                    // [1], and a non-numeric scene fails in int.Parse; the error is logged and the
                    // loop moves on.
                    try
                    {
                        {
                            if (attrib.StartsWith("-ipaddress"))
                            {
                                Debug.Log("Using given ipaddress and starting communication");
                                // Only the piece after the first '=' is kept, so "a=b=c" yields
                                // "b".
                                string address = attrib.Split(new char[] { '=' })[1];
                                PlayerPrefs.SetString("IPADDRESS", address);
                                Engine.Instance.ComService.StartCommunication(address);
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
                                // For "-scene=3" the split gives ["-scene","3"] and LoadRobot
                                // receives 3; a missing RobotManager leaves Robot null and lands
                                // in the catch.
                                Robot.LoadRobot(int.Parse(attrib.Split(new char[] { '=' })[1]));
                            }
                            if (attrib.StartsWith("-model"))
                            {
                                // "-model=head" sets both ChangeShapeName and ChangeMask to
                                // "head".
                                ChangeShapeName = ChangeMask = attrib.Split(new char[] { '=' })[1];
                                Debug.Log("Was given a model name : " + ChangeMask);
                            }
                        }
                    }

                    catch (Exception e) { Debug.Log("Invalid commandline argument"); Debug.LogException(e); }

                }
            }
        }

        /// <summary>
        /// A pending connect wins and returns early, so a disconnect flagged in the same frame
        /// turns the image red only on the next frame.
        /// </summary>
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
        /// <summary>
        /// The quit request comes right after the flag is set, so the red indicator may never be
        /// drawn; Application.Quit is ignored in the editor.
        /// </summary>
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

        /// <summary>
        /// Clearing a pending disconnect keeps the indicator from turning red, but does not set
        /// RecentlyConnected.
        /// </summary>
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

        /// <summary>
        /// Clearing the flag before Update runs cancels a pending green indicator.
        /// </summary>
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

        /// <summary>
        /// Unloads all asset bundles through AssetBundleLoader when the component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            AssetBundleLoader.UnloadAll();
        }
    }

}
