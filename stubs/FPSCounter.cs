// Replacement for Standard Assets' FPSCounter (UnityStandardAssets.Utility): frames counted over half-second periods
// of the player loop's clock.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class FPSCounter : MonoBehaviour
    {
        private const float MeasurePeriod = 0.5f;
        private int frames;
        private float periodEnd;

        public int CurrentFps { get; private set; }

        private void Start() => periodEnd = Time.time + MeasurePeriod;

        private void Update()
        {
            frames++;
            if (Time.time < periodEnd) return;
            CurrentFps = (int)(frames / MeasurePeriod);
            frames = 0;
            periodEnd += MeasurePeriod;
        }
    }
}
