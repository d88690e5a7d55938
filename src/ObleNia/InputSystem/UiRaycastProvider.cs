/*
 * Answers whether the pointer is over any UI element by raycasting through the current EventSystem
 * at Input.mousePosition. HasPointerOverUIObject caches its answer in a reused results list until
 * ResetHasPointerOverUIObject is called, which the input providers do once per Update.
 * GetRaycastResults always casts again and returns that same list, so it also refreshes the cached
 * answer, and the list it returns changes on the next raycast.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObleNia.InputSystem
{
    public class UiRaycastProvider : IUiRaycastProvider
    {
        public UiRaycastProvider()
        {
            _isResultCached = false;
        }

        public bool HasPointerOverUIObject
        {
            get
            {
                if (_isResultCached)
                {
                    return _tempRaycastResults.Count > 0;
                }

                PointerEventData pointerEventData =
                    new PointerEventData(AppGlobal.CurrentEventSystem);
                pointerEventData.position = Input.mousePosition;
                AppGlobal.CurrentEventSystem.RaycastAll(pointerEventData, _tempRaycastResults);
                _isResultCached = true;

                return _tempRaycastResults.Count > 0;
            }
        }

        public void ResetHasPointerOverUIObject()
        {
            _isResultCached = false;
        }

        public List<RaycastResult> GetRaycastResults()
        {
            PointerEventData pointerEventData =
                new PointerEventData(AppGlobal.CurrentEventSystem);
            pointerEventData.position = Input.mousePosition;
            AppGlobal.CurrentEventSystem.RaycastAll(pointerEventData, _tempRaycastResults);

            return _tempRaycastResults;
        }

        private bool _isResultCached;
        private readonly List<RaycastResult> _tempRaycastResults = new List<RaycastResult>();
    }
}
