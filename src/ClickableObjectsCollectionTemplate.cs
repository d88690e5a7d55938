/*
 * Base for collections of clickable items: Awake gets the required PolygonsController and
 * subscribes to its click, drag-begin and drag-end events. Each event passes a polygon id to a
 * virtual handler that subclasses override and that does nothing by default.
 */
using UnityEngine;

[RequireComponent(typeof(PolygonsController))]
public abstract class ClickableObjectsCollectionTemplate<T> : ObjectsCollectionTemplate<T> where T : MonoBehaviour
{
   protected PolygonsController pController;

   protected ClickableObjectsCollectionTemplate() : base() {}

   override protected void Awake()
   {
      base.Awake();
      pController = GetComponent<PolygonsController>();
      pController.onClickEvent.AddListener(OnClick);
      pController.onDragBeginEvent.AddListener(OnDragBegin);
      pController.onDragEndEvent.AddListener(OnDragEnd);
   }

   protected virtual void OnClick(int polygonId)
   {}

   protected virtual void OnDragBegin(int polygonId)
   {}

   protected virtual void OnDragEnd(int polygonId)
   {}
}
