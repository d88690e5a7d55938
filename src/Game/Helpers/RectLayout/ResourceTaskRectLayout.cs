/*
 * Drives per-frame loading and unloading of resource tasks for the elements of a scrolling
 * container. Each element's rect is tested against the visible rect, widened by a margin along the
 * scroll axis. Elements that overlap have their tasks passed to the processor's Load, and the
 * others may be passed to UnLoad. The test reruns only after the container has moved a set
 * distance along that axis since the last pass, or after RecalcVisibility. Initialize must run
 * first, because it creates the element list and sets Enabled.
 */
using System;
using System.Collections.Generic;
using Game.Helpers.RectLayout;
using Game.Helpers.ResourceTasks;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Game.Helpers.RectLayout
{
    public class ResourceTaskRectLayout : MonoBehaviour
    {
        /// <summary>
        /// Starts false, so Update does nothing until Initialize has run or a caller sets it.
        /// </summary>
        public bool Enabled { get; set; }

        [SerializeField]
        protected Transform container;

        [SerializeField]
        protected RectTransform visibleRect;
        
        /// <summary>
        /// Minimum movement of the container along the scroll axis before visibility is recomputed.
        /// </summary>
        private float _distanceToRecalcVisibility;
        /// <summary>
        /// Extra distance added on both sides of the visible rect along the scroll axis, so
        /// elements just outside the view are loaded early.
        /// </summary>
        private float _distanceMarginForLoad;

        /// <summary>
        /// Container position at the last pass; positive infinity makes the next difference
        /// infinite and so forces a pass.
        /// </summary>
        private float _lastPos;

        private List<IResourceTaskRectElement> _containerItems;
        private IResourceTaskProcessor _resourceTaskProcessor;

        private RectLayoutScroll _layoutScroll;
        private RectLayoutStrategy _strategy;

        public void Initialize(RectLayoutScroll scroll, RectLayoutStrategy strategy, IResourceTaskProcessor resourceTaskProcessor,
            int elementCapacity, float distanceToRecalcVisibility, float distanceMarginForLoad)
        {
            _lastPos = float.PositiveInfinity;

            _layoutScroll = scroll;
            _strategy = strategy;

            _containerItems = new List<IResourceTaskRectElement>(elementCapacity);

            _distanceToRecalcVisibility = distanceToRecalcVisibility;
            _distanceMarginForLoad = distanceMarginForLoad;

            _resourceTaskProcessor = resourceTaskProcessor;

            Enabled = true;
        }

        /// <summary>
        /// Forces a full pass on the next Update even if the container has not moved, e.g. after
        /// new elements were added.
        /// </summary>
        public void RecalcVisibility()
        {
            _lastPos = float.PositiveInfinity;
        }

        /// <summary>
        /// Elements are appended without a duplicate check and are first tested on the next pass.
        /// </summary>
        public void Add(IResourceTaskRectElement element)
        {
            _containerItems.Add(element);
        }

        protected void Update()
        {
            if (!Enabled)
            {
                return;
            }

            // Any other scroll value leaves visibility untouched.
            switch (_layoutScroll)
            {
                case RectLayoutScroll.Vertical:

                    VericalScroll();
                    break;

                case RectLayoutScroll.Horizontal:

                    HorizontalScroll();
                    break;
            }
        }

        private void VericalScroll()
        {
            // Example: with a threshold of 50 and a last pass at y 100, a container at y 120 is
            // skipped, while y 150 triggers a new pass.
            if (Mathf.Abs(_lastPos - container.localPosition.y) >= _distanceToRecalcVisibility)
            {
                _lastPos = container.localPosition.y;

                var visibilityRect = visibleRect.rect;
                // Only the scroll axis is widened, so the cross axis still uses the exact visible
                // bounds.
                visibilityRect.yMin -= _distanceMarginForLoad;
                visibilityRect.yMax += _distanceMarginForLoad;

                for (int i = 0, length = _containerItems.Count; i < length; i++)
                {
                    var item = _containerItems[i];
                    var tasks = item.ResourceTasks;
                    // Elements without tasks are skipped entirely, neither loaded nor unloaded.
                    if (tasks == null)
                    {
                        continue;
                    }

                    var rectTransform = item.RectTransform;
                    var rect = rectTransform.RectRelativeTo(visibleRect);

                    ApplyStategy(item, rect.Overlaps(visibilityRect), tasks);
                }
            }
        }

        private void HorizontalScroll()
        {
            // Same pass as the vertical case, but measured on the x axis and widening xMin and
            // xMax.
            if (Mathf.Abs(_lastPos - container.localPosition.x) >= _distanceToRecalcVisibility)
            {
                _lastPos = container.localPosition.x;

                var visibilityRect = visibleRect.rect;
                visibilityRect.xMin -= _distanceMarginForLoad;
                visibilityRect.xMax += _distanceMarginForLoad;

                for (int i = 0, length = _containerItems.Count; i < length; i++)
                {
                    var item = _containerItems[i];
                    var tasks = item.ResourceTasks;
                    if (tasks == null)
                    {
                        continue;
                    }

                    var rectTransform = item.RectTransform;
                    var rect = rectTransform.RectRelativeTo(visibleRect);

                    ApplyStategy(item, rect.Overlaps(visibilityRect), tasks);
                }
            }
        }

        private void ApplyStategy(IResourceTaskRectElement element, bool visibility, ICollection<IResourceTask> tasks)
        {
            // An empty collection makes Load return false, so First is only read when at least one
            // task was accepted.
            if (visibility)
            {
                if (_resourceTaskProcessor.Load(tasks))
                {
                    // Only the first task decides whether the element shows its waiting state.
                    if (tasks.First().State != ResourceTaskState.LoadingDone)
                    {
                        element.WaitLoading();
                    }
                }
            }
            else
            {
                // Elements leaving the view are unloaded only under LoadUnload; any other strategy
                // keeps their resources.
                switch (_strategy)
                {
                    case RectLayoutStrategy.LoadUnload:

                        _resourceTaskProcessor.UnLoad(tasks);
                        break;
                }
            }
        }
    }
}
