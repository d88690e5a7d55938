/*
 * Image panel item that can be tinted, given a sprite by name and marked with a shrinking
 * animation. Initialize records the starting scale and colour, which ResetToDefault restores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public class TaskImageBase : PanelItemAbstract, ITaskImage
    {
        [SerializeField]
        protected GartevikImage image;

        protected Vector3 defScale;
        protected Color defColor;

        /// <summary>
        /// Falls back to the component on this object when none is assigned in the Inspector, and
        /// caches it.
        /// </summary>
        protected GartevikImage Image { get { if (image == null) image = GetComponent<GartevikImage>(); return image; } }

        public override int Id { get; protected set; }

        public override void Initialize(int id, Transform parent)
        {
            Id = id;
 
            transform.SetParent(parent, false);

            defScale = transform.localScale;
            defColor = Image.color;
        }

        public virtual void SetMarked(Action finishAction = null)
        {
            IsMarked = true;
            // StartCoroutine needs an active GameObject. IsMarked is set before the animation
            // starts and stays true, because ResetToDefault does not clear it.
            StartCoroutine(_setMarked(finishAction));
        }

        public virtual bool IsMarked { get; protected set; }

        public void ResetToDefault()
        {
            transform.localScale = defScale;
            Image.color = defColor;
        }

        public void SetSprite(string spriteName, string groupName, ResourceType resourceType)
        {
            Image.SetSprite(spriteName, groupName, resourceType);
        }

        public Color Color { get { return Image.color; } set { Image.color = value; } }

        IEnumerator _setMarked(Action finishAction)
        {
            float scale = transform.localScale.x;
            // Shrinks x and y together by 4 per second, starting from the current x scale; from 1
            // it takes about 0.2 s to reach 0.2. Z is set to 1, and the last step may end slightly
            // below 0.2.
            while (scale > 0.2f)
            {
                scale -= Time.deltaTime * 4f;
                transform.localScale = new Vector3(scale, scale, 1);

                yield return null;
            }

            if (null != finishAction) finishAction();
        }
    }
}
