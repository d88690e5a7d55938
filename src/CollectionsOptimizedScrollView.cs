/*
 * Drives a scroll view base class with collection view items by forwarding item creation and
 * per-index setup to two caller-supplied delegates, while item size and axis are fixed overrides.
 * SetDelegates has to be called before the base asks for objects, since invoking an unset delegate
 * throws a NullReferenceException.
 */
using System.Collections.Generic;
using ObleNia.UI;
using UnityEngine;

public class CollectionsOptimizedScrollView : OptimizedScrollViewBase<Game.UI.CollectionView>
{
    System.Func<RectTransform, Game.UI.CollectionView> _createObject;
    System.Action<Game.UI.CollectionView, int> _setUpObject;

    public void SetDelegates(System.Func<RectTransform, Game.UI.CollectionView> createObjectDelegate,
                             System.Action<Game.UI.CollectionView, int> setUpObjectDelegate)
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
    /// The same fixed size is returned for every item, so all rows share one size.
    /// </summary>
    protected override Vector2  GetObjectSize()
    {
        return new Vector2(835, 246);
    }

    protected override Game.UI.CollectionView  CreateObject(RectTransform parent)
    {
        return _createObject(parent);
    }

    protected override void SetUpObject(Game.UI.CollectionView obj, int index)
    {
        _setUpObject(obj, index);
    }
    #endregion Overrides
    
    /// <summary>
    /// Lazily yields the obj of each prefabsList entry, so it reflects the list as it is when
    /// enumerated, not when the property is read.
    /// </summary>
    public IEnumerable<Game.UI.CollectionView> Prefabs {
        get {
            for (var i = 0; i < this.prefabsList.Count; ++i) {
                yield return this.prefabsList[i].obj;
            }
        }
    }
}
