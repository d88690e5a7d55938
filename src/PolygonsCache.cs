/*
 * Keeps world-space integer copies of the outlines of every active child Polygon that has paths,
 * in the form ClipperLib uses, together with a bounding rect and an owner-aware active flag.
 * OrderedInit builds one PolygonDataInternal per polygon, stores it in both an id dictionary and a
 * list, sorts the list by OrderInLayer and exposes both through CollectionSet, which wraps the
 * same objects rather than copies. UpdatePolygon later rewrites an entry's points in place from
 * the current transform position and a rotation, so that entry must first have been built with
 * newPoly true. Collection stays null until OrderedInit runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using ClipperLib;
using ObleNia;
using ObleNia.Scene;
using UnityEngine;
using Debug = UnityEngine.Debug;

[DisallowMultipleComponent]
public class PolygonsCache : MonoBehaviour, IComponentInitOrder
{
    public CollectionSet Collection { get; private set; }

    public InitOrderList Order
    {
        get { return InitOrderList.SceneCommonComponents; }
    }

    /// <summary>
    /// Сортировка списка полигонов по значению OrderInLayer.
    /// </summary>
    public void UpdateSorting()
    {
        // The getter reads by index from _sortedList itself, so it sees items at their current
        // positions while the sort swaps them.
        SortPolygonByLayers(_sortedList, n => _sortedList[n].Polygon.OrderInLayer);
    }

    /// <summary>
    /// Обновление координат полигона по заданному индексу выбранного с возможностью поворота полигона.
    /// </summary>
    /// <param name="id">Индекс полигона</param>
    /// <param name="angle">Угол поворота [0, 360)</param>
    public void UpdatePolygon(int id, float angle)
    {
        IPolygonData pd;

        // An unknown id is logged and every cached entry is left untouched.
        if (!_polygonsById.TryGetValue(id, out pd))
        {
            Debug.LogError(TextUtils.FArgs("PolygonsCache: there is no polygon with id {0}!", id));
            return;
        }

        var pos = (Vector2) pd.Polygon.gameObject.transform.position;
        // paths is the stored list itself, so CachePolygon overwrites the cached points in place.
        var paths = pd.Paths;
        var rect = new Rect();
        var area = pd.Area;

        CachePolygon(pd.Polygon.polyPaths, pos, angle, false, ref paths, ref rect, ref area);

        (pd as PolygonDataInternal).Rect = rect;
    }

    #region Private methods

    private Dictionary<int, IPolygonData> _polygonsById;
    private List<IPolygonData> _sortedList;

    /// <summary>
    /// Инициализация массива кешируемых полигонов.
    /// </summary>
    public void OrderedInit()
    {
        _sortedList = new List<IPolygonData>();
        _polygonsById = new Dictionary<int, IPolygonData>();

        foreach (var polygon in gameObject.GetComponentsInChildren<Polygon>(false))
        {
            // Polygons with no paths get no entry, so UpdatePolygon on their id logs an error.
            if (polygon.polyPaths.Count <= 0)
            {
                continue;
            }

            var pos = (Vector2) polygon.gameObject.transform.position;
            var paths = new List<List<IntPoint>>();
            var rect = new Rect();
            var area = polygon.Area;

            CachePolygon(polygon.polyPaths, pos, 0, true,
                ref paths, ref rect, ref area);

            // The key is the transform's instance ID; Dictionary.Add throws if the same key comes
            // up twice.
            var id = polygon.transform.GetInstanceID();
            var owner = polygon.GetComponent<IPolygonOwner>(); //may be null
            IPolygonData item = new PolygonDataInternal(id, polygon.name, polygon, paths, rect, area, owner);

            _sortedList.Add(item);
            _polygonsById.Add(id, item);
        }

        // Later UpdateSorting calls reorder this same list, which Collection exposes.
        UpdateSorting();

        // CollectionSet holds these two instances, so later in-place updates and re-sorts are
        // visible through it.
        Collection = new CollectionSet(_polygonsById, _sortedList);
    }

    /// <summary>
    /// Рассчет необходимых координат для построения каждого полигона.
    /// В случае, если newPoly = False, то координаты обновляются по имеющейся коллекции dstPaths.
    /// </summary>
    /// <param name="srcPaths">Исходная коллекция полигонов по которому будет производиться расчет.</param>
    /// <param name="pos">Позиция полигона в мировых координатах.</param>
    /// <param name="angle">Угол поворота полигона.</param>
    /// <param name="newPoly">Все координаты заново или обновить имеющиеся.</param>
    /// <param name="dstPaths">Целевая коллекция для заполнения необходимыми данными.</param>
    /// <param name="rect">Ограничивающий прямоугольник полигона.</param>
    /// <param name="area">Площадь полигона.</param>
    private static void CachePolygon(IList<Polygon.PolyPath> srcPaths, Vector2 pos, float angle, bool newPoly,
        ref List<List<IntPoint>> dstPaths, ref Rect rect, ref double area)
    {
        // Points are rotated about the polygon's local origin, then shifted by pos, and the angle
        // is given in degrees; an angle of exactly 0 skips the trigonometry.
        var useRotate = (angle != 0);

        double sinRot = 0;
        double cosRot = 0;

        // Bounds start at the opposite extremes so the first point sets them; with no points the
        // rect keeps float.MaxValue and float.MinValue.
        var xMin = float.MaxValue;
        var xMax = float.MinValue;
        var yMin = float.MaxValue;
        var yMax = float.MinValue;

        if (useRotate)
        {
            angle = angle * Mathf.Deg2Rad;
            sinRot = Math.Sin(angle);
            cosRot = Math.Cos(angle);
        }

        for (var i = 0; i < srcPaths.Count; i++)
        {
            // In update mode dstPaths[i] must already hold at least as many points as srcPaths[i],
            // otherwise the indexing below throws.
            var polyPath = newPoly ? new List<IntPoint>() : dstPaths[i];

            for (var k = 0; k < srcPaths[i].List.Count; k++)
            {
                IntPoint point;

                if (useRotate)
                {
                    double x = srcPaths[i].List[k].x;
                    double y = srcPaths[i].List[k].y;

                    // The int cast truncates toward zero: local x 3 with pos.x 2.9 gives (int)5.9
                    // = 5, and -0.5 gives 0.
                    point.x = (int) (cosRot * x - sinRot * y + pos.x);
                    point.y = (int) (sinRot * x + cosRot * y + pos.y);
                }
                else
                {
                    point.x = (int) (srcPaths[i].List[k].x + pos.x);
                    point.y = (int) (srcPaths[i].List[k].y + pos.y);
                }

                if (newPoly)
                {
                    polyPath.Add(point);
                }
                else
                {
                    polyPath[k] = point;
                }

                // The bounds come from the truncated integer points, so the rect matches the
                // cached path and not the exact transformed outline.
                if (point.x < xMin)
                {
                    xMin = point.x;
                }
                if (point.x > xMax)
                {
                    xMax = point.x;
                }
                if (point.y < yMin)
                {
                    yMin = point.y;
                }
                if (point.y > yMax)
                {
                    yMax = point.y;
                }
            }

            if (newPoly)
            {
                dstPaths.Add(polyPath);
            }
        }

        rect.xMin = xMin;
        rect.xMax = xMax;
        rect.yMin = yMin;
        rect.yMax = yMax;
    }

    /// <summary>
    /// Сортировка коллекции по возрастанию значений, получаемых через orderGetter.
    /// </summary>
    /// <typeparam name="T">Тип сортируемой коллекции.</typeparam>
    /// <param name="objList">Объект сортируемой коллекции.</param>
    /// <param name="orderGetter">Способ получения значения индекса для сортировки.</param>
    public static void SortPolygonByLayers<T>(IList<T> objList, Func<int, int> orderGetter) where T : class
    {
        // Selection sort from the end: for each i, the largest non-null value in 0..i moves to i,
        // which gives ascending order. Ties keep the later item, because only a strictly greater
        // value replaces curInd. Example [3,1,2]: at i=2 index 0 (value 3) is picked, giving
        // [2,1,3]; at i=1 index 0 (value 2) is picked, giving [1,2,3].
        for (var i = objList.Count - 1; i > 0; --i)
        {
            // Null entries never move and are never compared.
            if (objList[i] == null)
            {
                continue;
            }

            var curInd = i;
            var curVal = orderGetter(i);

            for (var j = i - 1; j >= 0; --j)
            {
                if (objList[j] == null)
                {
                    continue;
                }

                var tmpVal = orderGetter(j);

                if (tmpVal <= curVal)
                {
                    continue;
                }

                curVal = tmpVal;
                curInd = j;
            }

            //Swap
            var tmp = objList[i];

            objList[i] = objList[curInd];
            objList[curInd] = tmp;
        }
    }

    #endregion

    #region Nested Collection types

    public class CollectionSet
    {
        /// <summary>
        /// These are the same instances PolygonsCache mutates; this class only narrows access to
        /// them.
        /// </summary>
        private readonly Dictionary<int, IPolygonData> _polygonsById;
        private readonly List<IPolygonData> _sortedList;

        public CollectionSet(Dictionary<int, IPolygonData> dict, List<IPolygonData> list)
        {
            _polygonsById = dict;
            _sortedList = list;
        }

        public ReadOnlyCollection<IPolygonData> SortedList
        {
            // Each call returns a new read-only wrapper over the live list, so it reflects later
            // re-sorts.
            get { return _sortedList.AsReadOnly(); }
        }


        public bool ContainsKey(int key)
        {
            return _polygonsById.ContainsKey(key);
        }

        public bool TryGetValue(int key, out IPolygonData value)
        {
            return _polygonsById.TryGetValue(key, out value);
        }

        public IPolygonData this[int index]
        {
            // This is keyed by polygon id, not by list position; an unknown id throws
            // KeyNotFoundException, unlike TryGetValue.
            get { return _polygonsById[index]; }
        }
    }


    private class PolygonDataInternal : IPolygonData
    {
        /// <summary>
        /// Captured once at construction; it is null when the polygon had no IPolygonOwner, and
        /// that selects GameObject-based activity below.
        /// </summary>
        readonly Func<bool> _ownerActive;

        public PolygonDataInternal(int id, string name, Polygon polygon, List<List<IntPoint>> paths, Rect rect, double area, IPolygonOwner owner)
        {
            Id = id;
            Name = name;
            Polygon = polygon;
            Paths = paths;
            Rect = rect;
            Area = area;

            if (owner != null)
            {
                _ownerActive = owner.GetActivePropertyGetter();
            }
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public Polygon Polygon { get; private set; }

        public List<List<IntPoint>> Paths { get; private set; }

        public Rect Rect { get; set; }

        public double Area { get; set; }

        public bool Active
        {
            get
            {
                // With an owner, the owner's getter decides; otherwise activeInHierarchy is used,
                // so an inactive parent also reports false.
                return _ownerActive != null ? _ownerActive() : Polygon.gameObject.activeInHierarchy;
            }

            set
            {
                // Owner-controlled polygons can't be toggled here; the attempt is logged and
                // ignored.
                if (_ownerActive != null)
                {
                    Debug.LogError(TextUtils.FArgs("IPolygonData: Attempt to modify 'Active' property of the '{0}' polygon with specified owner", Name));
                    return;
                }

                Polygon.gameObject.SetActive(value);
            }
        }
    }
    #endregion
}
