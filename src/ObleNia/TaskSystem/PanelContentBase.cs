/*
 * Concrete content whose pre-placed items come from an Inspector-assigned list and are yielded in
 * list order for Initialize to register.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public class PanelContentBase : PanelContentAbstract
    {
        [SerializeField]
        protected List<PanelItemAbstract> items;

        protected override IEnumerable<IPanelItem> ExistingItems
        {
            get { foreach(PanelItemAbstract item in items) yield return item; }
        }
    }
}
