using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using UnityEngine;

/// <summary>
/// ObleNia extensions.
/// </summary>
public static class ObleNiaExtensions
{
    /// <summary>
    /// Gets string representation of enum.
    /// </summary>
    /// <param name="value"></param>
    public static string GetDescription(this Enum value)
    {
        // This throws for a value that is not a declared member, such as a combination of flags,
        // because GetField returns null for it.
        var descriptions = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

        return descriptions.Length > 0 ? descriptions[0].Description : value.ToString();
    }

    /// <summary>
    /// Resizes list with filling the new items (except it's static value).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="newSize"></param>
    /// <param name="fillWith"></param>
    public static void Resize<T>(this List<T> list, int newSize, T fillWith = default(T))
    {
        // Every new slot gets this same value, so with a reference type all the added items share
        // one instance.
        _listResize(list, newSize, () => fillWith);
    }

    /// <summary>
    /// Resizes list with filling the new items (except it's static value).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="newSize"></param>
    /// <param name="func"></param>
    public static void Resize<T>(this List<T> list, int newSize, Func<T> func)
    {
        // The factory is called once for each added slot, so each item can be a separate instance.
        _listResize(list, newSize, func);
    }

    private static void _listResize<T>(List<T> list, int newSize, Func<T> func)
    {
        int size = list.Count;

        if (newSize < size)
            list.RemoveRange(newSize, size - newSize);
        else if (newSize > size)
        {
            // Raising the capacity once avoids repeated regrowth while adding many items.
            if (newSize > list.Capacity) // Optimization
                list.Capacity = newSize;

            for (int i = size; i < newSize; ++i)
                list.Add(func());
        }
    }

    /// <summary>
    /// Sets pivot to RectTransform.
    /// Code taken from http://answers.unity3d.com/questions/790489/how-to-change-ui-panel-pivot-point.html
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="pivot"></param>
    public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
    {
        Vector2 size = rectTransform.rect.size;
        Vector2 deltaPivot = rectTransform.pivot - pivot;
        // The shift is the pivot change scaled by the rect size, so the rect stays where it is on
        // screen. For example, a 100x50 rect moved from pivot (0.5,0.5) to (0,0) shifts by
        // (-50,-25).
        Vector3 deltaPosition = new Vector3(deltaPivot.x * size.x, deltaPivot.y * size.y);
        rectTransform.pivot = pivot;
        rectTransform.localPosition -= deltaPosition;
    }

    /// <summary>
    /// Adds component to GameObject and updates its sorting order provider if present.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="gameObject"></param>
    public static T AddComponentGartevik<T>(this GameObject gameObject) where T : UnityEngine.Component
    {
        var comp = gameObject.AddComponent<T>();
        var sop = gameObject.GetComponent<SortingOrderProvider>();

        if (sop != null)
            sop.ManualUpdate();

        return comp;
    }

    /// <summary>
    /// Calculates matrix which relatively transforms point from sourceTransform to destTransform.
    /// Code taken fromhttp://forum.unity3d.com/threads/location-relative-to-rectangle.317473/ and modified.
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <returns></returns>
    public static Matrix4x4 TransformTo(this Transform from, Transform to)
    {
        // Matrices apply from right to left: local to world of from first, then world to local of
        // to.
        return to.worldToLocalMatrix * from.localToWorldMatrix;
    }

    /// <summary>
    /// Gets transformed rect from current space to other.
    /// Code taken from http://forum.unity3d.com/threads/location-relative-to-rectangle.317473/ and modified.
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="to"></param>
    /// <returns></returns>
    public static Rect RectRelativeTo(this RectTransform transform, Transform to)
    {
        Matrix4x4 m = transform.TransformTo(to);
        Rect rect = transform.rect;
        Vector3 min = new Vector2(rect.xMin, rect.yMin);
        Vector3 max = new Vector2(rect.xMax, rect.yMax);

        // Only two corners are transformed, so under rotation or a negative scale the result can
        // be inverted or fail to cover the real bounds.
        min = m.MultiplyPoint(min);
        max = m.MultiplyPoint(max);

        rect.xMin = min.x;
        rect.yMin = min.y;
        rect.xMax = max.x;
        rect.yMax = max.y;

        return rect;
    }

    /// <summary>
    /// Gets the difference between two collections (elements of source collection, missed in target collection).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public static List<T> GetDifferenceWith<T>(this ICollection<T> source, ICollection<T> target)
    {
        var result = new List<T>();

        foreach (T item in source)
        {
            // Contains costs O(n) for a List target, so large lists make this quadratic.
            if (!target.Contains(item))
                result.Add(item);
        }

        return result;
    }

    #region System.Linq-like extension methods

    public static List<T> ToList<T>(this IEnumerable<T> source)
    {
        return ToList<T, T>(source);
    }

    public static List<T> ToList<T, T1>(this IEnumerable<T1> source)
        where T1 : T
    {
        // Preallocation happens only when the source is an ICollection<T> of the target type, not
        // of T1.
        var result = (source is ICollection<T>
            ? new List<T>(((ICollection<T>)source).Count)
            : new List<T>());

        foreach (T1 item in source)
            result.Add(item);

        return result;
    }

    public static string Join(this IEnumerable<string> source, string delimiter = ", ")
    {
        var sb = new StringBuilder();
        bool first = true;

        foreach (string s in source)
        {
            if (first)
                first = false;
            else
                sb.Append(delimiter);

            sb.Append(s);
        }

        return sb.ToString();
    }

    public static T First<T>(this IEnumerable<T> source)
    {
        if (source == null)
            throw new ArgumentNullException("source");

        var list = source as IList<T>;

        if (list != null)
            return list.Count == 0 ? default(T) : list[0];

        foreach (T item in source)
            return item;

        return default(T);
    }

    public static TSource Last<TSource>(this IEnumerable<TSource> source)
    {
        if (source == null)
            throw new ArgumentNullException("source");

        var list = source as IList<TSource>;

        if (list != null)
        {
            int count = list.Count;

            if (count > 0)
                return list[count - 1];
        }
        else
        {
            using (var enumerator = source.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    TSource current;
                    do
                    {
                        current = enumerator.Current;
                    }
                    while (enumerator.MoveNext());

                    return current;
                }
            }
        }

        // An empty source returns default here instead of throwing.
        return default(TSource);
    }

    public static int Count<T>(this IEnumerable<T> source, Func<T, bool> selector)
    {
        int res = 0;

        foreach (T item in source)
        {
            if (selector(item))
                ++res;
        }

        return res;
    }

    #endregion  // System.Linq-like extension methods
}
