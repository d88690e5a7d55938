/*
 * A Dropdown that moves its click-catching blocker panel under a RectTransform set in the
 * Inspector; if none is assigned, it logs an error and leaves the blocker where the base class
 * made it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObleNia.UI
{
    public class GartevikDropDown : Dropdown
    {
        /// <summary>
        /// Root transform for creating 'Blocker' panel.
        /// </summary>
        [Tooltip("Root transform for creating 'Blocker' panel.")] [SerializeField] protected RectTransform blockerRoot;

        protected override GameObject CreateBlocker(Canvas rootCanvas)
        {
            GameObject blocker = base.CreateBlocker(rootCanvas);

            if (blockerRoot != null)
            {
                // Passing false keeps the blocker's local RectTransform values relative to
                // blockerRoot.
                blocker.transform.SetParent(blockerRoot, false);
            }
            else
            {
                Debug.LogError("'blockerRoot' for 'GartevikDropDown' component doesn't assigned!", gameObject);
            }

            return blocker;
        }
    }
}
