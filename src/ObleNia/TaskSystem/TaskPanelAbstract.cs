/*
 * Panel that finds its content views at Awake, keys them by GameObject name and shows at most one
 * at a time through SwitchToContent. Subclasses supply item prefabs by name, which the contents
 * use to build their items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public abstract class TaskPanelAbstract : MonoBehaviour, ITaskPanel
    {
		protected virtual void Awake()
		{
			// Passing false skips contents on inactive children, so those are never registered.
			var contents = gameObject.GetComponentsInChildren<IPanelContent>(false);

			foreach (var content in contents) {
				content.Initialize(this);
				content.Active = false;
                // Initialize runs before each content is hidden; two contents on objects with the
                // same name make Dictionary.Add throw.
                contentDict.Add(((Component)content).name, content);
			}
		}

        public IPanelContent GetContent(string contentName)
        {
            IPanelContent content;
            TryGetContent(contentName, out content);
            return content;
        }

		public virtual void SwitchToContent(string contentName)
		{
            IPanelContent content;
            if (false == TryGetContent(contentName, out content)) return;

            // Switching to the current name hides it and then shows it again; an unknown name
            // leaves the current content as it is.
            if (false == string.IsNullOrEmpty(curContentName)) contentDict[curContentName].Active = false;
            content.Active = true;

            curContentName = contentName;
		}

        public virtual void SetContentActive(string contentName, bool value)
        {
            IPanelContent content;
            if (false == TryGetContent(contentName, out content)) return;

            content.Active = value;

            if (false == value && contentName == curContentName) curContentName = null;
        }

		public virtual void Show()
		{
			gameObject.SetActive(true);
		}

		public virtual void Hide()
		{
			gameObject.SetActive(false);
		}

        public abstract IPanelItem GetItemPrefab(string prefabName);

        protected bool TryGetContent(string contentName, out IPanelContent content)
        {
            if (contentDict.TryGetValue(contentName, out content)) return true;

            Debug.LogErrorFormat("TaskPanel: There is no Content with name '{0}'!", contentName);
            return false;
        }

        protected string curContentName;

        protected Dictionary<string, IPanelContent> contentDict = new Dictionary<string, IPanelContent>();
    }
}
