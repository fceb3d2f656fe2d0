// Replacement for Standard Assets' FPSCounter (UnityStandardAssets.Utility): frames counted over half-second periods
// of the real clock (Time.realtimeSinceStartup).
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class FPSCounter : MonoBehaviour
    {
        private const float MeasurePeriod = 0.5f;
        private int frames;
        private float periodEnd;

        public int CurrentFps { get; private set; }

        private void Start() => periodEnd = Time.realtimeSinceStartup + MeasurePeriod;

        private void Update()
        {
            frames++;
            if (Time.realtimeSinceStartup < periodEnd) return;
            CurrentFps = (int)(frames / MeasurePeriod);
            frames = 0;
            periodEnd += MeasurePeriod;
        }
    }
}
