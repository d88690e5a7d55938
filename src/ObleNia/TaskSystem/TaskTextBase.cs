/*
 * Text panel item whose string and colour can be set and which can be marked with a fade-out.
 * Initialize takes the Text component on this object and records its colour for ResetToDefault.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ObleNia.TaskSystem
{
    public class TaskTextBase : PanelItemAbstract, ITaskText
    {
        protected Text text;

        protected Color defColor;

        private RectTransform _rectTransform;

        public RectTransform RectTransform
        {
            // Looked up on first use and cached afterwards.
            get { return _rectTransform ?? (_rectTransform = GetComponent<RectTransform>()); }
        }

        public override int Id { get; protected set; }

        public override void Initialize(int id, Transform parent)
        {
            Id = id;

            transform.SetParent(parent, false);

            text = GetComponent<Text>();
            if (null != text) defColor = text.color;
            if (null == text) Debug.LogErrorFormat(gameObject, "'{0}' required Text component!", GetType().Name);
        }

        public virtual void SetMarked(Action finishAction = null)
        {
            // IsMarked stays true even after ResetToDefault restores the colour.
            IsMarked = true;
            StartCoroutine(_setMarked(finishAction));
        }

        public virtual bool IsMarked { get; protected set; }

        public void ResetToDefault()
        {
            text.color = defColor;
        }

        public virtual string Text { get { return text.text; } set { text.text = value; } }

        public Color Color
        {
            get { return text.color; }
            set { text.color = value; }
        }

        IEnumerator _setMarked(Action finishAction)
        {
            Color c = Color;

            // Lowers alpha by 4 per second from the current colour, so an alpha of 1 reaches 0.2
            // after about 0.2 s, and then finishAction runs; ResetToDefault brings the alpha back.
            while (c.a > 0.2f)
            {
                c.a -= Time.deltaTime * 4f;
                Color = c;

                yield return null;
            }

            if (null != finishAction) finishAction();
        }
    }
}
