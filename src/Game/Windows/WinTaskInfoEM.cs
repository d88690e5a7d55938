/*
 * Shows a chapter task: its title, a description and a character sprite from the current chapter's
 * locale group, and an icon for each farm item with its held and required counts. InitInfo finds
 * the description by matching keys that start with the task name plus TextLocKeySuffix. The text
 * after the key's last underscore names the "p_progress:" sprite to show. InitItems requests the
 * spinner, creates the icons and hands their tasks to the processor, and OnDestroy releases all of
 * these.
 */
using System.Collections.Generic;
using System.Linq;
using Game.ChapterTasks;
using Game.Helpers;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinTaskInfoEM : WinBase
    {
        [SerializeField]
        protected ObleNia.UI.GartevikImage persImage;
        [SerializeField]
        protected Text descrText;
        [SerializeField]
        protected RectTransform itemsRoot;
        [SerializeField]
        protected CollectionItemIcon itemPrefab;
        [SerializeField]
        protected ResourceTaskProcessor taskProcessor;

        /// <summary>
        /// \A anchors at the start of the key and \S+ needs at least one non-space character after
        /// the prefix. Example: task "t1" with suffix "_text_" gives \At1_text_\S+, which matches
        /// "t1_text_joy".
        /// </summary>
        protected const string RegExTemplate = @"\A{0}\S+";
        protected List<CollectionItemIcon> icons;
        
        protected override void Initialize(params object[] args)
        {
            var task = (Task)args[0];
            InitInfo(task);
            InitItems(task);
        }

        protected void InitInfo(Task task)
        {
            var locGrp = LocaleManager.Instance.GetGroup(ChaptersManager.Instance.CurChapterName);
            SetTitleText(locGrp.GetString( task.name + "_title"));
            var keys = locGrp.GetKeysByRegex(RegExTemplate.FArgs(task.name + TextLocKeySuffix));
            // Exactly one matching key is required; none or several only logs an error, leaving
            // the description and the sprite as they were.
            if(keys.Count == 1)
            {
                var key = keys[0];
                // Example: key "t1_text_joy" gives urlKey "joy" and sprite key "p_progress:joy".
                var urlKey = key.Substring(key.LastIndexOf('_')+1);
                
                descrText.text = locGrp.GetString(key);
                var mgr = ResManagerProvider.GetManager<IGraphSpriteResManager>();
                string progKey = "p_progress:" + urlKey;
                // The sprite is loaded only if this window does not already hold it, so a repeated
                // call does not load it twice.
                if (!mgr.HasResource(progKey, this))
                    mgr.LoadResource(progKey, this);
                persImage.SetSprite(progKey);
            }
            else
                Debug.LogErrorFormat("{0}: Description for task {1} not found!", GetType(), task.name);
        }

        protected void InitItems(Task task)
        {
            ResManagerProvider.Get<IGraphUiResource>().LoadResource("spinner_white", this);
            var farmItems = task.farmItems;
            icons = new List<CollectionItemIcon>(farmItems.Count);
            foreach (var farmItem in farmItems)
            {
                var icon = Instantiate(itemPrefab, itemsRoot, false);
                var item = farmItem.item;
                // Here icons come from the plain group, without "_icon", and the info window keeps
                // its buy button.
                icon.Initialize(item, false, true);
                // Example: 3 held toward a requirement of 5 shows "3/5".
                icon.SetText(item.Quantity + "/" + farmItem.quantity);
                icons.Add(icon);
                taskProcessor.Load(icon.ResourceTasks);
            }
        }

        protected override void OnDestroy()
        {
            // Only stopping the processor needs it alive; the icons and the spinner are unloaded
            // even when it was destroyed first.
            if (taskProcessor)
            {
                taskProcessor.StopProcessing();
            }
            foreach (var icon in icons)
            foreach (var task in icon.ResourceTasks)
                task.UnLoad();
            ResManagerProvider.Get<IGraphUiResource>().UnLoadResource("spinner_white", this);

            var mgr = ResManagerProvider.GetManager<IGraphSpriteResManager>();
            // Released by the "p_progress" group rather than by the exact key InitInfo loaded.
            mgr.UnLoadResourceByGroup("p_progress", this);
            base.OnDestroy();
        }

        protected virtual string TextLocKeySuffix => "_text_";
    }
}
