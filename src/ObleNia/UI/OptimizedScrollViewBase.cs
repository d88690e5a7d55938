/*
 * Implements a recycling scroll list: only enough item views to fill the viewport plus one are
 * created, and they are rebound to different data indices as the list scrolls. The layout group is
 * switched off and each view is placed by hand from its index. queueFirstIndex and the linked-list
 * queue together say which data range the active views show. Initialize must run before ListSize
 * is set or OnRectTransformChanged is called, because both rely on _layoutGroup and prefabSize.
 * Scrolling either rotates views from one end of the queue to the other or rebinds all of them
 * when the jump is large.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObleNia.UI
{
    [RequireComponent(typeof(HorizontalOrVerticalLayoutGroup))]
    public abstract class OptimizedScrollViewBase<T> : MonoBehaviour where T : MonoBehaviour
    {
        [SerializeField] protected ScrollRect scrollRect;

        private RectTransform _rectTransform;
        private HorizontalOrVerticalLayoutGroup _layoutGroup;

        /// <summary>
        /// Item extent along Axis, read once in Initialize.
        /// </summary>
        protected float prefabSize;
        protected float contentSize;

        /// <summary>
        /// Active views in on-screen order; the first entry shows data index queueFirstIndex.
        /// </summary>
        protected LinkedList<ObjData> queue;
        
        protected float prevPosition;
        protected float listPosition;

        /// <summary>
        /// Fractional count of items the viewport can show, for example a 450 viewport over
        /// 100-sized items gives 4.5.
        /// </summary>
        protected float viewPortCapacity;

        protected int queueFirstIndex;

        /// <summary>
        /// Pool of views; it only grows, and surplus entries are deactivated rather than destroyed.
        /// </summary>
        protected List<ObjData> prefabsList = new List<ObjData>();

        private int _listSize = 0;

        protected abstract int Axis { get; }

        private Vector2 CurFrame
        {
            get
            {
                // Inclusive data range (first, last) covered by the queue, or zero when the queue
                // is empty.
                return queue.Count == 0 ? Vector2.zero : new Vector2(queueFirstIndex, queueFirstIndex + queue.Count - 1);
            }
        }

        private RectTransform rectTransform
        {
            get { return _rectTransform ?? (_rectTransform = GetComponent<RectTransform>()); }
        }

        public int ListSize
        {
            get { return _listSize; }
            // Content size must be updated before the queue is rebuilt; both steps use
            // _layoutGroup, so Initialize has to run first.
            set
            {
                _listSize = value;
                UpdateContentSize();
                UpdateQueue();
            }
        }

        public virtual void Initialize()
        {
            scrollRect.onValueChanged.AddListener(OnScroll);
            _layoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
            // Disabled so the group does not override the anchored positions set by
            // UpdatePosition.
            _layoutGroup.enabled = false;
            prefabSize = GetObjectSize()[Axis];
        }

        public void OnRectTransformChanged()
        {
            viewPortCapacity = scrollRect.viewport.rect.size[Axis] / prefabSize;
            var viewFrame = CalcViewFrame(scrollRect.normalizedPosition);

            queueFirstIndex = (int) viewFrame.x;

            UpdateQueue();
        }

        protected abstract Vector2 GetObjectSize();

        private Vector2 CalcViewFrame(Vector2 scrollPosition)
        {
            // Normalized position 1 maps to the start of the list. For ListSize 20 and capacity
            // 4.5, position 1 gives first 0 and last 4.5; position 0 gives first 15.5.
            var first = (ListSize - viewPortCapacity) * (1f - scrollPosition[Axis]);
            if (first < 0) first = 0;
            var last = first + viewPortCapacity;
            // Continuing the example, last is 20, so first becomes 14.5 and last is clamped to the
            // final index 19.
            if (last > ListSize || ListSize - last < 1e-5f)
            {
                first -= last - ListSize + 1;
                if (first < 0) first = 0f;
                last = ListSize > 0 ? ListSize - 1 : 0;
            }

            return new Vector2(first, last);
        }

        private void UpdateContentSize()
        {
            contentSize = ListSize * (prefabSize + _layoutGroup.spacing) + _layoutGroup.padding.top +
                          _layoutGroup.padding.bottom;
            var size = rectTransform.sizeDelta;
            size[Axis] = contentSize;
            rectTransform.sizeDelta = size;
        }

        private void UpdateQueue()
        {
            // The queue is rebuilt on every call. Pooled views are reused from the front of
            // prefabsList, and any surplus views are deactivated.
            queue = new LinkedList<ObjData>();
            if (viewPortCapacity > 0)
            {
                var viewPortNumItemsRounded = (int) Math.Ceiling(viewPortCapacity);
                // One view beyond the rounded capacity covers a partly visible item at each edge:
                // capacity 4.5 with 20 items gives 6 views; with only 3 items, 3 views.
                var numberOfElements = ListSize <= viewPortNumItemsRounded ? ListSize : viewPortNumItemsRounded + 1;

                UpdatePrefabsList(numberOfElements);

                // Keeps the last view on a valid index; for example a first index of 16 with 6
                // views becomes 14.
                if (queueFirstIndex + numberOfElements > ListSize)
                    queueFirstIndex = ListSize - numberOfElements;

                int i = queueFirstIndex;
                for (int k = 0; k < numberOfElements; k++)
                {
                    var data = prefabsList[k];
                    data.obj.gameObject.SetActive(true);
                    queue.AddLast(data);
                    SetUpObject(data.obj, i);
                    UpdatePosition(data.rt, i);
                    i++;
                }

                for (int k = numberOfElements; k < prefabsList.Count; k++)
                    prefabsList[k].obj.gameObject.SetActive(false);
            }
        }

        protected void UpdatePrefabsList(int newSize)
        {
            var curSize = prefabsList.Count;
            if (newSize <= curSize) return;

            // Adds newSize minus curSize views, each parented under this content rect.
            for (int i = newSize; i > curSize; i--)
            {
                var item = CreateObject(rectTransform);
                var rt = item.GetComponent<RectTransform>();
                prefabsList.Add(new ObjData {obj = item, rt = rt});
            }
        }

        protected abstract T CreateObject(RectTransform parent);
        protected abstract void SetUpObject(T obj, int index);

        protected void OnScroll(Vector2 value)
        {
            var newFrame = CalcViewFrame(value);
            // When the new frame does not overlap the current one, every view is rebound in place
            // instead of being rotated.
            if (newFrame.x > CurFrame.y || CurFrame.x > newFrame.y)
            {
                queueFirstIndex = (int) newFrame.x;
                if (queueFirstIndex > ListSize - queue.Count)
                    queueFirstIndex = ListSize - queue.Count;

                var i = queueFirstIndex;
                foreach (var data in queue)
                {
                    SetUpObject(data.obj, i);
                    UpdatePosition(data.rt, i);
                    i++;
                }
            }
            else
            {
                // Scrolling toward the start: views move from the tail to the head. With a current
                // first index of 5 and a new one of 3.2, restore is 2 and the moved views get
                // indices 4 and 3.
                if (newFrame.x < CurFrame.x && (int)newFrame.x < (int)CurFrame.x)
                {
                    int restore = (int)CurFrame.x - (int)newFrame.x;
                    var index = queueFirstIndex;
                    queueFirstIndex -= restore;
                    while (restore-- > 0)
                    {
                        var data = queue.Last.Value;
                        queue.AddFirst(data);
                        queue.RemoveLast();
                        SetUpObject(data.obj, --index);
                        UpdatePosition(data.rt, index);
                    }
                    return;
                }

                // Scrolling toward the end: views move from the head to the tail and take the
                // indices just past the current last one.
                if (newFrame.y > CurFrame.y && (int)newFrame.y > (int)CurFrame.y)
                {
                    int restore = (int)newFrame.y - (int)CurFrame.y;
                    var index = queueFirstIndex + queue.Count;
                    queueFirstIndex += restore;
                    for (; restore > 0; restore--)
                    {
                        var data = queue.First.Value;
                        queue.AddLast(data);
                        queue.RemoveFirst();
                        SetUpObject(data.obj, index);
                        UpdatePosition(data.rt, index);
                        ++index;
                    }
                } 
            }
        }

        protected void UpdatePosition(RectTransform tr, int index)
        {
            float leading = Axis == 0 ? _layoutGroup.padding.left : _layoutGroup.padding.top;
            // Worked example: prefab size 100, spacing 10, leading padding 8 and index 3 give 8 +
            // 110 * 3 = 338, which is stored as -338.
            float position = leading + (prefabSize + _layoutGroup.spacing) * index;
            var anchoredPosition = tr.anchoredPosition;
            // Items are placed along the negative axis, with spacing and leading padding included.
            anchoredPosition[Axis] = -position;
            tr.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// Pairs a pooled view with its RectTransform so positioning needs no GetComponent call.
        /// </summary>
        protected struct ObjData
        {
            public T obj;
            public RectTransform rt;
        }
    }
}
