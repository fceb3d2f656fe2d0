/*
 * Exposes a child GameObject named MaskParent, which is looked up on first read and cached
 * afterwards.
 */
namespace PeldaFen
{
    using UnityEngine;

    public class IRobotController : MonoBehaviour
    {
        private GameObject maskParent;

        public GameObject MaskParent
        {
            get
            {
                // Unity's null check also counts a destroyed object as null, so the lookup runs
                // again if the cached child was destroyed.
                if (this.maskParent == null)
                {
                    this.maskParent = Helpers.FindChildByName(base.transform, "MaskParent").gameObject;
                }
                return this.maskParent;
            }
        }
    }
}
