namespace PeldaFen {
    using UnityEngine;

    /// <summary>
    /// Checks if our game can run in high quality mode, it assumes that we start in high quality mode(default)
    /// If our game can't run in high quality it switches to low quality mode (disables shadows etc)
    /// </summary>
    public class QualityManager : MonoBehaviour {

        private const float minFPS = 50f;
        // how long should fps be low for to change the quality level
        private const float holdTime = 5f;
        // cache the directional light in the scene
        public Light KeyLight;
        // Used to display FPS
        public UnityStandardAssets.Utility.FPSCounter fps;
        // how long we had low fps
        private float lowFPSTimer;
        // set once we have switched to low quality mode
        private bool lowQuality;

        /// <summary>
        /// Low Quality Mode
        /// </summary>
        private void Update() {
            // if we already are in low quality mode, we don't need to do anything
            if (lowQuality) {
                return;
            }

            // if we haven't booted up the game yet, don't do anything!
            if (Time.time < 3f) {
                // Frames in the first 3 seconds never count toward the timer.
                return;
            }

            if (fps.CurrentFps < minFPS) {
                lowFPSTimer += Time.deltaTime;
            } else {
                // Decays instead of resetting, so a brief recovery doesn't erase accumulated low
                // time. The decay runs per frame, so at 60 fps one second above the threshold
                // shrinks the timer to about 0.002 of its value.
                lowFPSTimer *= 0.9f;
            }

            // if we consistently have fps < 50, maybe its a good idea to switch to low quality mode!
            if (lowFPSTimer > holdTime) {
                // Only runs once, because lowQuality stops all later Updates.
                SwitchToLowResMode();
            }
        }

        /// <summary>
        /// Low Res
        /// </summary>
        private void SwitchToLowResMode() {
            // set global quality mode
            lowQuality = true;

            // No shadows
            KeyLight.shadows = LightShadows.None;
        }
    }
}
