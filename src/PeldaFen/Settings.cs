/*
 * Handlers for UI buttons that act on the shared Engine instance: pan and tilt clicks each add 10
 * and flag the position as changed, and connect starts communication with a chosen address. A
 * local flag tracks whether the settings controls are open, and Update re-evaluates the connect
 * button's visibility every frame. Other buttons set fixed names on static Engine fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaFen
{
    public class Settings : MonoBehaviour
    {
        public InputField inputField;
        public Button connectButton;

        private bool settingsVisible;

        public void panButtonClick()
        {
            // Each click adds 10 with no upper limit here; PositionChanged marks the new value as
            // pending.
            Engine.Instance.Pan += 10;
            Engine.Instance.PositionChanged = true;
        }

        public void tiltButtonClick()
        {
            Engine.Instance.Tilt += 10;
            Engine.Instance.PositionChanged = true;
        }

        public void connectButtonClick()
        {
            // A null or empty field falls back to "localhost", and that address is stored under
            // IPADDRESS before connecting.
            string address = string.IsNullOrEmpty(inputField.text) ? "localhost" : inputField.text;
            PlayerPrefs.SetString("IPADDRESS", address);
            Engine.Instance.ComService.StartCommunication(address);
        }

        public void settingsButtonClick()
        {
            if (settingsVisible)
            {
                HideSettingsControls();
            }
            else
            {
                inputField.gameObject.SetActive(true);
                connectButton.gameObject.SetActive(true);
            }
            // The flag flips after the controls change, so a click while false shows them and the
            // next hides them.
            settingsVisible = !settingsVisible;
        }

        public void changeTextureButtonClick()
        {
            Engine.ChangeTextureName = "obama";
        }

        public void changeTextureNAButtonClick()
        {
            Engine.ChangeTextureName = "milvian";
        }

        public void changeModelButtonClick()
        {
            Engine.ChangeShapeName = "torsen";
        }

        private void Update()
        {
            // Every frame this overrides the toggle, keeping the button hidden once connected.
            connectButton.gameObject.SetActive(settingsVisible && Engine.Instance.IsConnected == false);
        }

        private void HideSettingsControls()
        {
            inputField.gameObject.SetActive(false);
            connectButton.gameObject.SetActive(false);
        }
    }
}
