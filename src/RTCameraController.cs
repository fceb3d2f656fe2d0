using UnityEngine;

public class RTCameraController : MonoBehaviour
{
    private Camera mcam;
    private RenderTexture newrt = null;
    private GameObject panel;
    /// <summary>
    /// Starts false, so the first Keypad0 press runs HideRT, and later presses alternate.
    /// </summary>
    private bool needNewrt;

    public GameObject Panel
    {
        get
        {
            return panel;
        }
        set
        {
            panel = value;
        }
    }

    void Awake()
    {
        // Needs a Camera on the same GameObject.
        mcam = GetComponent<Camera>();
    }

    void Update()
    {
        // Movement is polled every frame, before the Keypad0 toggle check.
        move();
        if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            if (needNewrt)
            {
                ShowRT();
            }
            else
            {
                HideRT();
            }
        }

    }

    void ShowRT()
    {
        // Reloads FaceRT from Resources on each show, and the camera then renders into it instead
        // of the screen.
        newrt = Resources.Load<RenderTexture>("FaceRT");
        mcam.targetTexture = newrt;
        // Panel must be set before Keypad0 is pressed.
        Panel.SetActive(true);
        needNewrt = false;
    }

    void HideRT()
    {
        mcam.targetTexture = null;
        Panel.SetActive(false);
        needNewrt = true;
        // Runs only on hide, so fullscreen flips on every second Keypad0 press.
        Screen.fullScreen = !Screen.fullScreen;
    }

    void move(Vector3 Dir)
    {
        // Swaps y and z in local space: Keypad8 gives (0,0,-0.001), which is translated as
        // (0,-0.001,0).
        transform.Translate(new Vector3(Dir.x, Dir.z, Dir.y));
    }

    void move()
    {
        // Each held key moves 0.001 units per frame, and opposite keys held together cancel out.
        if (Input.GetKey(KeyCode.Keypad8))
        {
            Vector3 Dir = new Vector3(0f, 0f, 0.001f);
            move(-Dir);
        }
        if (Input.GetKey(KeyCode.Keypad2))
        {
            Vector3 Dir = new Vector3(0f, 0f, 0.001f);
            move(Dir);
        }
        if (Input.GetKey(KeyCode.Keypad4))
        {
            Vector3 Dir = new Vector3(0.001f, 0f, 0f);
            move(-Dir);
        }
        if (Input.GetKey(KeyCode.Keypad6))
        {
            Vector3 Dir = new Vector3(0.001f, 0f, 0f);
            move(Dir);
        }
        if (Input.GetKey(KeyCode.Keypad7))
        {
            Vector3 Dir = new Vector3(0f, 0.001f, 0f);
            move(-Dir);
        }
        if (Input.GetKey(KeyCode.Keypad9))
        {
            Vector3 Dir = new Vector3(0f, 0.001f, 0f);
            move(Dir);
        }
    }

}
