/*
 * Runs a mini game in which the location's sprites lie scattered at random inside a bounds
 * rectangle, and dragging across that area pushes and turns them. On each frame where the pointer
 * moves, a small polygon around the pointer is clipped with Clipper against item outlines from
 * PolygonsCache to find the items it actually covers. Each item found then pushes the items
 * overlapping its own outline, for up to countIteration levels in all. Moves are applied in
 * discovery order, so a pushed item follows the motion of the already moved item that reached it,
 * with force shrinking down the chain. MoveItem objects carry each item's position, angle and
 * force state from frame to frame.
 */
using System.Collections.Generic;
using ClipperLib;
using Game.Helpers;
using Game.Scene;
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.PurseRummage
{
    /// <summary>
    /// Reports a task list of one entry and returns no random items, so the base hidden-object list
    /// is not filled from a source set.
    /// </summary>
    public class PurseRummage : HoLocation
    {
        public List<SceneItemSprite> findItems;
        public GameObject back;
        public float kfMove;
        public float kfRotate;
        public float radiusDeadZone;
        public int countIteration;

        /// <summary>
        /// One Clipper instance is shared by every PurseRummage through this static field;
        /// GetIntersectList clears it before each clip, so no paths carry over between clips.
        /// </summary>
        private static readonly Clipper ClipLib = new Clipper();
        /// <summary>
        /// _moveItems follows the order of PolygonsCache.Collection.SortedList, and every index
        /// list and _polygonIntersectionBool refers to positions in it.
        /// </summary>
        private List<MoveItem> _moveItems;
        private Rect _boundsRect;
        private bool _isTouch;
        /// <summary>
        /// _rectIntersection holds candidates that pass the quick rectangle test,
        /// _polygonIntersection collects in discovery order every index whose outline really
        /// overlaps, _polygonIntersectionBool flags those same indices, and _difference is the area
        /// still uncovered during one clipping pass.
        /// </summary>
        private List<IntPoint> _polygonTouch;
        private Vector2 _lastMousePos;
        private bool[] _polygonIntersectionBool;
        private List<int> _rectIntersection;
        private List<int> _polygonIntersection;
        private List<List<IntPoint>> _difference;
        private PolygonsCache _polygonsCache;

        protected override int TaskListSize { get { return 1; } }
        protected override int GetAmountOfItemsToFind() { return TaskListSize; }
        protected override List<string> GetRandomItems(HashSet<string> sourceList, int numberOfItems) { return new List<string>(); }

        protected override void _onInit()
        {
            base._onInit();
            textsList.Resize(TaskListSize);

            var bounds = (SceneItemRect)GetItem("@bounds");
            _boundsRect = new Rect(bounds.Position, bounds.Size);

            _polygonsCache = gameObject.GetComponent<PolygonsCache>();
            int countItems = _polygonsCache.Collection.SortedList.Count;
            _moveItems = new List<MoveItem>(countItems);
            for (int i = 0; i < countItems; i++)
            {
                IPolygonData itemPoly = _polygonsCache.Collection.SortedList[i];
                var item = (SceneItemSprite)GetItem(itemPoly.Id);
                MoveItem moveItem = new MoveItem(item, itemPoly);
                _moveItems.Add(moveItem);
            }
            _polygonTouch = new List<IntPoint>();
            _polygonIntersectionBool = new bool[countItems];
            _rectIntersection = new List<int>();
            _polygonIntersection = new List<int>();
            _difference = new List<List<IntPoint>>();

            InitPuzzle();
        }

        /// <summary>
        /// A reset gives every item a fresh random spot and angle rather than restoring earlier
        /// positions.
        /// </summary>
        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        /// <summary>
        /// Picks a random top-left offset between 0 and (bounds size minus item size) on each axis,
        /// so the unrotated sprite fits inside the bounds. It then turns the item to a random angle
        /// about its center of mass; for example, bounds 400 wide and an item 100 wide give an x
        /// offset from 0 to 300.
        /// </summary>
        private void InitPuzzle()
        {
            for (int cntItem = _moveItems.Count, i = 0; i < cntItem; i++)
            {
                MoveItem moveItem = _moveItems[i];
                moveItem.ResetMoveItem();
                var item = moveItem.item;
                var rand = new Vector2(Random.Range(0, _boundsRect.width - item.Size.x),
                                           Random.Range(0, _boundsRect.height - item.Size.y));
                item.Position = _boundsRect.position + rand;
                moveItem.angle = Random.Range(0f, 360f);
                item.SetAngle(item.Position + moveItem.centerOfMass, moveItem.angle);
                LimitPosition(item);
                // curPos is taken only after LimitPosition may have shifted and rounded the item,
                // because the first push copies lastPos from it.
                moveItem.curPos = item.Position;
            }

            // Clearing the touch state means a reset during a drag stops pushing until a new drag
            // begins inside the bounds.
            _isTouch = false;
            _polygonTouch.Clear();
            _rectIntersection.Clear();
            _polygonIntersection.Clear();
            _difference.Clear();
            for (int i = 0; i < _polygonIntersectionBool.Length; i++)
                _polygonIntersectionBool[i] = false;
        }

        /// <summary>
        /// Pushing starts only when the drag begins with the pointer inside the bounds. A drag
        /// begun outside never sets _isTouch, even if the pointer enters the area later.
        /// </summary>
        protected override void OnDragBegin(ISceneItem item)
        {
            base.OnDragBegin(item);
            _lastMousePos = ObleNia.InputSystem.InputManager.Instance.PointerPosition;
            if (_boundsRect.Contains(_lastMousePos))
                _isTouch = true;
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            base.OnDragEnd(item);
            _isTouch = false;
        }

        protected override void _onUpdate()
        {
            base._onUpdate();

            if (_isTouch)
            {
                Vector2 pos = ObleNia.InputSystem.InputManager.Instance.PointerPosition;
                if (!pos.Equals(_lastMousePos) && _boundsRect.Contains(pos))
                {

                    // Runs only on frames where the pointer has moved to a new spot inside the
                    // bounds. The previous frame's chain links and flags are cleared, so the
                    // question of who pushes whom is rebuilt from scratch.
                    BuildPolygonTouch(pos);
                    var count = _moveItems.Count;
                    for (int i = count - 1; i >= 0; i--)
                    {
                        _moveItems[i].prevNumber = -1;
                        _polygonIntersectionBool[i] = false;
                    }
                    _polygonIntersection.Clear();

                    GetIntersectionItems(pos, -1);

                    // Level 1 is the direct touch above. Each pass handles only the indices the
                    // previous level appended, and items found in that pass are appended for the
                    // next one. With countIteration = 3 there are two passes; below 2, only
                    // directly touched items move.
                    var i1 = 2;
                    var beginIntersection = 0;
                    while (i1 <= countIteration)
                    {
                        var endIntersection = _polygonIntersection.Count;
                        for (var i = beginIntersection; i < endIntersection; i++)
                            GetIntersectionItems(pos, _polygonIntersection[i]);

                        beginIntersection = endIntersection;
                        i1++;
                    }

                    count = _polygonIntersection.Count;
                    if (count > 0)
                    {
                        // Direct items follow the pointer's own motion, while a chained item uses
                        // its pusher's center before and after that pusher moved this frame. This
                        // works because _polygonIntersection lists every pusher before the items
                        // it reached, so prevItem.curPos is already updated.
                        var lastMousePos = _lastMousePos;
                        var curMousePos = pos;
                        for (var i = 0; i < count; i++)
                        {
                            MoveItem moveItem = _moveItems[_polygonIntersection[i]];
                            var item = moveItem.item;
                            MoveItem prevItem = null;
                            if (moveItem.prevNumber >= 0)
                            {
                                prevItem = _moveItems[moveItem.prevNumber];
                                lastMousePos = prevItem.lastPos + prevItem.centerOfMass;
                                curMousePos = prevItem.curPos + prevItem.centerOfMass;
                            }

                            moveItem.lastPos = moveItem.curPos;

                            var itemCenter = moveItem.lastPos + moveItem.centerOfMass;

                            // Rotation happens only when the driving point lies beyond
                            // radiusDeadZone * TouchPolyRadius from the item's center. koef rises
                            // from 0 at that edge toward 1 at the sum of both radii; for example,
                            // minDist 20, item radius 50, driver radius 30 and distance 60 give
                            // (60 - 20) / (80 - 20) ≈ 0.67.
                            var distMouseMove = (curMousePos - itemCenter).magnitude;
                            var minDist = radiusDeadZone * AppGlobal.TouchPolyRadius;
                            if (distMouseMove > minDist)
                            {
                                var itemRadius = prevItem == null ? AppGlobal.TouchPolyRadius : prevItem.radius;
                                var koef = (distMouseMove - minDist) / (moveItem.radius + itemRadius - minDist);
                                Vector2 centerRotate = item.Position + moveItem.centerOfMass;
                                var tAngle = Helper.FindAngle(centerRotate, lastMousePos);
                                var cAngle = Helper.FindAngle(centerRotate, curMousePos);
                                var deltAngle = cAngle - tAngle;

                                // Wraps the sweep into [-180, 180] so that crossing the 0/360 seam
                                // turns the short way: going from 350 to 10 gives -340, which is
                                // corrected to +20.
                                if (deltAngle > 180.0f)
                                    deltAngle -= 360.0f;
                                else if (deltAngle < -180.0f)
                                    deltAngle += 360.0f;
                                deltAngle *= Mathf.Clamp01(koef) * moveItem.forceAngle;
                                // The scaled turn is added to the stored angle, which is wrapped
                                // back into [0, 360) before the sprite is rotated about the same
                                // center.
                                deltAngle = moveItem.angle + deltAngle;
                                if (deltAngle >= 360.0f)
                                    deltAngle -= 360;
                                else if (deltAngle < 0.0f)
                                    deltAngle += 360.0f;

                                moveItem.angle = deltAngle;
                                item.SetAngle(centerRotate, deltAngle);
                            }

                            // The driver's displacement is scaled by forceMove, so a chained item
                            // moves by only a fraction of its pusher's motion.
                            item.Position += (curMousePos - lastMousePos) * moveItem.forceMove;
                            LimitPosition(item);
                            moveItem.curPos = item.Position;
                        }
                    }

                    // _lastMousePos advances only on frames handled above, so the next delta is
                    // measured from the last position processed inside the bounds.
                    _lastMousePos = pos;
                }

            }

        }

        /// <summary>
        /// Clamps the cached polygon rectangle so that its center stays within the bounds, applies
        /// the same correction to the sprite, and rounds the result to whole units. Example: bounds
        /// xMin 100 and rect width 80 give a lower limit of 60, so a rect at x = 40 moves the
        /// sprite 20 to the right.
        /// </summary>
        private void LimitPosition(SceneItemSprite item)
        {
            IPolygonData itemPoly;
            _polygonsCache.Collection.TryGetValue(item.Id, out itemPoly);
            Vector2 position = itemPoly.Rect.position;
            float b = _boundsRect.xMin - itemPoly.Rect.width * 0.5f;
            if (position.x < b)
                position.x = b;
            b = _boundsRect.yMin - itemPoly.Rect.height * 0.5f;
            if (position.y < b)
                position.y = b;
            b = _boundsRect.xMax - itemPoly.Rect.width * 0.5f;
            if (position.x > b)
                position.x = b;
            b = _boundsRect.yMax - itemPoly.Rect.height * 0.5f;
            if (position.y > b)
                position.y = b;
            Vector2 pos = item.Position + (position - itemPoly.Rect.position);
            item.Position = new Vector2(Mathf.Round(pos.x), Mathf.Round(pos.y));
        }

        /// <summary>
        /// With -1, finds the items the pointer polygon covers; with an index, finds the items that
        /// item's outline covers. Candidates must first pass a bounding-rectangle overlap test (for
        /// the pointer, a square of half-side TouchPolyRadius). Their outlines are then clipped in
        /// GetIntersectList.
        /// </summary>
        private void GetIntersectionItems(Vector2 posMouse, int numberPrevItem)
        {
            _rectIntersection.Clear();

            if (numberPrevItem == -1)
            {
                var count = _moveItems.Count;
                for (var i = 0; i < count; i++)
                {
                    MoveItem moveItem = _moveItems[i];
                    if (!moveItem.item.Active)
                        continue;

                    IPolygonData itemPoly;
                    _polygonsCache.Collection.TryGetValue(moveItem.item.Id, out itemPoly);
                    Rect r = itemPoly.Rect;
                    if (posMouse.x + AppGlobal.TouchPolyRadius > r.xMin && posMouse.x - AppGlobal.TouchPolyRadius < r.xMax && posMouse.y + AppGlobal.TouchPolyRadius > r.yMin && posMouse.y - AppGlobal.TouchPolyRadius < r.yMax)
                    {
                        _rectIntersection.Add(i);
                    }
                }

                // Clipping runs from the highest candidate index down, starting from the full
                // touch polygon. A higher index therefore takes its share of the touch first, and
                // lower items count only for what is left uncovered.
                count = _rectIntersection.Count;
                if (count > 0)
                {
                    _difference.Clear();
                    _difference.Add(_polygonTouch);

                    GetIntersectList(AppGlobal.TouchPolyArea, count - 1, -1, false, -1);
                }
            }
            else
            {
                MoveItem mI = _moveItems[numberPrevItem];
                IPolygonData mIPoly;
                _polygonsCache.Collection.TryGetValue(mI.item.Id, out mIPoly);
                Rect mRect = mIPoly.Rect;
                var count = _moveItems.Count;
                for (var i = 0; i < count; i++)
                {
                    MoveItem moveItem = _moveItems[i];
                    // Items already found this frame, the pusher included, are skipped, so each
                    // item is pushed at most once per frame.
                    if (!moveItem.item.Active || _polygonIntersectionBool[i])
                        continue;

                    IPolygonData itemPoly;
                    _polygonsCache.Collection.TryGetValue(moveItem.item.Id, out itemPoly);
                    Rect r = itemPoly.Rect;
                    if (mRect.xMax > r.xMin && mRect.xMin < r.xMax && mRect.yMax > r.yMin && mRect.yMin < r.yMax)
                    {
                        _rectIntersection.Add(i);
                    }
                }

                count = _rectIntersection.Count;
                if (count > 0)
                {
                    // prevDepth is the first candidate whose OrderInLayer exceeds the pusher's, or
                    // count if there is none. Candidates from prevDepth up are clipped in
                    // ascending order and those before it in descending order. Each pass starts
                    // from a fresh copy of the pusher's outline.
                    var prevDepth = count;
                    for (var i = 0; i < count; i++)
                    {
                        MoveItem moveItem = _moveItems[_rectIntersection[i]];
                        if (moveItem.item.OrderInLayer > mI.item.OrderInLayer)
                        {
                            prevDepth = i;
                            break;
                        }
                    }
                    var mIArea = AreaPolygon(mIPoly.Paths);
                    _difference.Clear();
                    _difference.AddRange(mIPoly.Paths);

                    GetIntersectList(mIArea, prevDepth, count, true, numberPrevItem);

                    _difference.Clear();
                    _difference.AddRange(mIPoly.Paths);

                    GetIntersectList(mIArea, prevDepth - 1, -1, false, numberPrevItem);
                }
            }

        }

        /// <summary>
        /// Walks _rectIntersection from beginNumber toward endNumber (exclusive), stepping up or
        /// down according to increase. Each step subtracts a candidate's outline from the area
        /// still left in _difference. An empty range, such as beginNumber -1 when walking down,
        /// returns at once.
        /// </summary>
        private void GetIntersectList(double initArea, int beginNumber, int endNumber, bool increase, int nPrevItem)
        {
            if ((increase && beginNumber >= endNumber) || (!increase && beginNumber <= endNumber))
                return;

            var prevArea = initArea;
            for (int i = beginNumber; i != endNumber;)
            {
                MoveItem moveItem = _moveItems[_rectIntersection[i]];
                IPolygonData itemPoly;
                _polygonsCache.Collection.TryGetValue(moveItem.item.Id, out itemPoly);

                ClipLib.Clear();
                ClipLib.AddPaths(_difference, PolyType.ptSubject, true);
                ClipLib.AddPaths(itemPoly.Paths, PolyType.ptClip, true);
                ClipLib.Execute(ClipType.ctDifference, _difference, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

                // The area an item removes is its share of the pushing shape; zero means it misses
                // the remaining area and is not pushed. prevArea advances only on a hit.
                var difArea = AreaPolygon(_difference);
                var curArea = System.Math.Abs(prevArea - difArea);
                if (curArea > 0)
                {
                    _polygonIntersection.Add(_rectIntersection[i]);
                    _polygonIntersectionBool[_rectIntersection[i]] = true;

                    var forceMove = kfMove;
                    var forceAngle = kfRotate;
                    // A chained item's move force is the share of its own polygon area that is
                    // covered, capped at 1, times the pusher's move force. For example, 250
                    // covered out of 1000 with a pusher force of 0.8 gives 0.2. Its turn force is
                    // the pusher's turn force times kfRotate.
                    if (nPrevItem >= 0)
                    {
                        moveItem.prevNumber = nPrevItem;
                        MoveItem prevMoveItem = _moveItems[nPrevItem];
                        forceMove = Mathf.Clamp((float)(curArea / itemPoly.Area), 0, 1);
                        forceMove *= prevMoveItem.forceMove;
                        forceAngle = prevMoveItem.forceAngle * kfRotate;
                    }
                    moveItem.forceMove = forceMove;
                    moveItem.forceAngle = forceAngle;

                    prevArea = difArea;

                    // The pass stops once less than 5% of the starting area remains; with initArea
                    // 1000, anything left below 50 ends it.
                    if (difArea < initArea * 0.05)
                        break;
                }

                if (increase) i++;
                else i--;
            }
        }

        /// <summary>
        /// Offsets the first 12 points of AppGlobal.touchPoly by the pointer position, truncated to
        /// integers for Clipper's integer coordinates.
        /// </summary>
        private void BuildPolygonTouch(Vector2 pos)
        {
            _polygonTouch.Clear();
            for (int i = 0; i < 12; i++)
            {
                IntPoint pt;
                pt.x = AppGlobal.touchPoly[i].x + (int)pos.x;
                pt.y = AppGlobal.touchPoly[i].y + (int)pos.y;
                _polygonTouch.Add(pt);
            }
        }

        /// <summary>
        /// Sums Clipper's signed path areas, so oppositely wound paths reduce the total; an empty
        /// list gives 0.
        /// </summary>
        private double AreaPolygon(List<List<IntPoint>> polygon)
        {
            double area = 0;
            for (int i = polygon.Count - 1; i >= 0; i--)
            {
                area += Clipper.Area(polygon[i]);
            }

            return area;
        }

    }
}
