/*
 * Drives a scroll view base class with paint view items. Item creation and per-index setup are
 * forwarded to delegates given to SetDelegates, which must be called before the base needs
 * objects, because invoking an unset delegate throws. Item size and axis are fixed overrides.
 */
using System.Collections.Generic;
using ObleNia.UI;
using UnityEngine;

public class PaintingsOptimizedScrollView : OptimizedScrollViewBase<Game.UI.PaintView>
{
    System.Func<RectTransform, Game.UI.PaintView> _createObject;
    System.Action<Game.UI.PaintView, int> _setUpObject;

    public void SetDelegates(System.Func<RectTransform, Game.UI.PaintView> createObjectDelegate,
                             System.Action<Game.UI.PaintView, int> setUpObjectDelegate)
    {
        _createObject = createObjectDelegate;
        _setUpObject = setUpObjectDelegate;
    }

    #region Overrides
    protected override int  Axis {
        get {
            return 1;
        }
    }

    /// <summary>
    /// Every item gets this same size.
    /// </summary>
    protected override Vector2  GetObjectSize()
    {
        return new Vector2(820, 108);
    }

    protected override Game.UI.PaintView  CreateObject(RectTransform parent)
    {
        return _createObject(parent);
    }

    protected override void SetUpObject(Game.UI.PaintView obj, int index)
    {
        _setUpObject(obj, index);
    }
    #endregion Overrides
    
    /// <summary>
    /// Lazily yields the obj of each prefabsList entry, read at enumeration time rather than when
    /// the property is read.
    /// </summary>
    public IEnumerable<Game.UI.PaintView> Prefabs {
        get {
            for (var i = 0; i < this.prefabsList.Count; ++i) {
                yield return this.prefabsList[i].obj;
            }
        }
    }
}
