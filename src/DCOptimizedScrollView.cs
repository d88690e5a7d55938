/*
 * Scroll view of LogString rows that hands row creation and per-index setup to callbacks supplied
 * through SetDelegates, and takes its row size from DarkConsole.
 */
using System;
using ObleNia.UI;
using UnityEngine;

public class DCOptimizedScrollView : OptimizedScrollViewBase<LogString>
{
   private Func<RectTransform, LogString> _createObject;
   private Action<LogString, int> _setUpObject;

   /// <summary>
   /// Call this before the base class creates or sets up any row, since CreateObject and
   /// SetUpObject invoke these delegates directly.
   /// </summary>
   public void SetDelegates(Func<RectTransform, LogString> createObjectDelegate, Action<LogString, int> setUpObjectDelegate)
   {
      _createObject = createObjectDelegate;
      _setUpObject = setUpObjectDelegate;
   }

   protected override int Axis { get { return 1; } }

   protected override Vector2 GetObjectSize()
   {
      return DarkConsole.GetLogStringObjSize();
   }

   protected override LogString CreateObject(RectTransform parent)
   {
      return _createObject.Invoke(parent);
   }

   protected override void SetUpObject(LogString obj, int index)
   {
      _setUpObject.Invoke(obj, index);
   }
}
