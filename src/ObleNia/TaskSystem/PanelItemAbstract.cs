/*
 * Base for panel items: subclasses store the id and parent themselves in Initialize, and Active
 * switches the whole GameObject on or off.
 */
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public abstract class PanelItemAbstract : MonoBehaviour, IPanelItem
    {
        public abstract int Id { get; protected set; }

        public abstract void Initialize(int id, Transform parent);

        public virtual bool Active
        {
            get { return gameObject.activeInHierarchy; }
            set { gameObject.SetActive(value); }
        }
    }
}
