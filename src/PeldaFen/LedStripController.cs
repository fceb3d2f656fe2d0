/*
 * Builds a ring of LEDs and recolors them each frame from colors queued on an Engine. GenerateLeds
 * clones the LedInstance template around the world vertical axis and snaps each copy onto
 * PositionCollider. Update applies and clears the Engine's per-index changes, then repaints the
 * whole ring whenever Engine.ChangeLedColor differs from the last applied color. Awake must fill
 * the arrays before Update or SetLedColor run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaFen
{
    [ExecuteInEditMode]
    public class LedStripController : MonoBehaviour
    {
        public GameObject LedInstance;
        public Collider PositionCollider;

        private UnityEngine.GameObject[] ledObjects;
        
        private UnityEngine.Light[] ledLights;
        
        private UnityEngine.LensFlare[] ledFlares;
        
        private UnityEngine.Material[] ledMaterials;
        
        private bool isGenerated;
        private UnityEngine.Vector3 ledCenter;

        private Engine cachedEngine;

        private Color32 ringColor;

        /// <summary>
        /// Resolves the Engine once, falling back to a scene search, and reuses the cached
        /// reference afterwards.
        /// </summary>
        private Engine CurrentEngine
        {
            get
            {
                if (cachedEngine == null)
                    cachedEngine = Engine.Instance ?? FindObjectOfType<Engine>();
                return cachedEngine;
            }
        }

        public void Awake()
        {
            ClearChildren();
            GenerateLeds(ModelPaths.LedCount);
        }

        public void Update()
        {
            Engine engine = CurrentEngine;
            if (engine.LedsChanges.Count > 0)
            {
                foreach (KeyValuePair<int, Color32> ledsChange in engine.LedsChanges)
                {
                    SetLedColor(ledsChange.Key, ledsChange.Value);
                }
                // Clearing after applying means each queued change is applied only once.
                engine.LedsChanges.Clear();
            }
            // Repaints all LEDs only when the shared color changes, so per-LED colors otherwise
            // persist.
            if (!Engine.ChangeLedColor.Equals(ringColor))
            {
                ringColor = Engine.ChangeLedColor;
                SetAllLedsToColor(ringColor);
            }
        }

        public void SetAllLedsToColor(Color color)
        {
            for (int i = 0; i < ledLights.Length; i++)
            {
                SetLedColor(i, color);
            }
        }

        public void SetLedColor(int index, Color color)
        {
            // Black or fully transparent switches the LED object off and leaves its stored colors
            // untouched.
            bool active = color != UnityEngine.Color.black && color != UnityEngine.Color.clear;
            if (ledObjects[index].activeSelf != active)
            {
                ledObjects[index].SetActive(active);
            }
            if (!active)
                return;
            ledLights[index].color = color;
            ledFlares[index].color = color;
            ledMaterials[index].color = color;
        }

        private void ClearChildren()
        {
            List<GameObject> list = new List<GameObject>();
            // Children are collected first because destroying them mid-loop would shift the child
            // indexes.
            for (int i = 0; i < transform.childCount; i++)
            {
                list.Add(transform.GetChild(i).gameObject);
            }
            // The first two children survive, and every later child is destroyed, so clones from
            // an earlier Awake (which also runs in edit mode) don't accumulate.
            for (int j = 2; j < list.Count; j++)
            {
                DestroyImmediate(list[j]);
            }
        }

        private void GenerateLeds(int ledCount)
        {
            if (isGenerated)
                return;
            ledLights = new Light[ledCount];
            ledMaterials = new Material[ledCount];
            ledFlares = new LensFlare[ledCount];
            ledObjects = new GameObject[ledCount];
            Vector3 ledPosition = LedInstance.transform.position;
            // For example, 12 LEDs give a 30 degree step, so LED 3 sits 90 degrees around the axis
            // from the template.
            float angleStep = 360f / ledCount;
            
            ledCenter = new Vector3(0, LedInstance.transform.position.y, 0);
            for (int i = 0; i < ledCount; i++)
            {
                GameObject led;
                if (i > 0)
                {
                    led = Instantiate(LedInstance);
                    led.transform.position = ledPosition;
                    led.transform.RotateAround(Vector3.zero, Vector3.up, angleStep * i);
                }
                else
                {
                    // Index 0 reuses the template itself rather than a clone.
                    led = LedInstance;
                }
                led.transform.SetParent(transform);
                ledObjects[i] = led;
                ledLights[i] = led.GetComponent<Light>();
                ledFlares[i] = led.GetComponent<LensFlare>();
                // Reading .material gives each renderer its own material instance, so recoloring
                // one LED leaves the others unchanged.
                ledMaterials[i] = led.transform.GetChild(0).GetComponent<MeshRenderer>().material;
            }
            SetAllLedsToColor(Color.black);
            foreach (Light light in ledLights)
            {
                // Casts from each light toward the central axis at its height. On a hit within 10
                // units, the light faces the center and sits 0.002 units short of the surface.
                Ray ray = new Ray(light.transform.position, -light.transform.position + ledCenter);
                RaycastHit hitInfo;
                if (PositionCollider.Raycast(ray, out hitInfo, 10.0f))
                {
                    light.transform.LookAt(ledCenter, Vector3.up);
                    light.transform.position = ray.GetPoint(hitInfo.distance - 0.002f);
                }
            }
            isGenerated = true;
        }
    }
}
