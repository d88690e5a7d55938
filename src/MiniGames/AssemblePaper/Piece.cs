/*
 * Handles one puzzle piece: a sprite with its shadow that is dragged, dropped back onto a shared
 * polygon board and snapped to its home position. Every piece shares the static board polygon,
 * tuning values and animation handler, which come from Init and InitPieceAnimationHandler. On
 * drop, PullOffCursor undoes the drag zoom and, if too little of the piece overlaps the board,
 * walks it along the ray from the board centre until it fits. Lock then snaps the piece home,
 * either at once or after a ping-pong tween, and FinishLock settles its final look and raises
 * FinishLockEvent.
 */
using System;
using System.Collections.Generic;
using ClipperLib;
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.AssemblePaper {
    public class Piece
    {
        public SceneItemSprite piece;
        public SceneItemSprite pieceShadow;

        public List<int> neighbors;

        public bool isLock;
        /// <summary>
        /// Home position, taken from the sprite's position at construction; IsOnPlace, Lock and
        /// FinishLock all measure against it.
        /// </summary>
        private readonly Vector2 _initPosition;
        private static float _radius;
        private static float _offsDown;
        private static float _offsUp;
        private static float _lockZoom;
        private static float _moveZoom;
        private static float _timeEffect;
        private static int _lockDepth;

        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers does not throw.
        /// </summary>
        public event Action FinishLockEvent = () => { };

        private static List<IntPoint> _polygonPath;
        private static Vector2 _polygonCenter;

        private readonly List<List<IntPoint>> _piecePath;
        /// <summary>
        /// Least overlap area that still counts as on the board, a little under the full size to
        /// allow for whole-unit coordinates; e.g. size 10.3 x 8 gives (11-1)*(8-1) = 70.
        /// </summary>
        private readonly float _minArea;

        /// <summary>
        /// One clipper shared by all pieces; IsPieceInPolygon clears it before each use.
        /// </summary>
        private static readonly Clipper ClipLib = new Clipper();

        public Piece(SceneItemSprite piece, SceneItemSprite pieceShadow, List<int> neighbors)
        {
            this.piece = piece;
            this.pieceShadow = pieceShadow;
            this.neighbors = neighbors;

            _initPosition = this.piece.Position;

            _piecePath = new List<List<IntPoint>>();
            _minArea = (Mathf.Ceil(piece.Size.x) - 1) * (Mathf.Ceil(piece.Size.y) - 1);
        }

        public static void Init(List<IntPoint> polygonsPath, Vector2 polygonCenter,
            float radius, float offsDown, float offsUp, float lockZoom, float moveZoom, float timeEffect, int depth)
        {
            _polygonPath = polygonsPath;
            _polygonCenter = polygonCenter;

            _radius = radius;
            _offsDown = offsDown;
            _offsUp = offsUp;
            _lockZoom = lockZoom;
            _moveZoom = moveZoom;
            _timeEffect = timeEffect;

            _lockDepth = depth;
        }

        private static IAnimationHandler _animationHandler;
        public static void InitPieceAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        /// <summary>
        /// A locked piece goes straight to its final state, and FinishLockEvent is raised; a free
        /// piece gets a random top-left chosen so the whole piece stays inside rect.
        /// </summary>
        public void ResetPiece(bool isPieceLock, Rect rect, Color pieceColor)
        {
            piece.Scale = Vector2.one;
            pieceShadow.LocalPosition = -new Vector2(_offsDown, _offsDown);

            if (isPieceLock)
            {
                isLock = true;
                piece.Disabled = true;
                FinishLock(null, false);
            }
            else
            {
                isLock = false;
                piece.Color = pieceColor;
                piece.Position = new Vector2(UnityEngine.Random.Range(rect.xMin, rect.xMax - piece.Size.x),
                    UnityEngine.Random.Range(rect.yMin, rect.yMax - piece.Size.y));
            }
        }

        public void SetOnCursor(Vector2 pointerPos)
        {
            // The hotspot is scaled along with the sprite so the grab point keeps its relative
            // place.
            piece.HotSpot = piece.DefaultHotSpot * _moveZoom;
            piece.Scale = _moveZoom * Vector2.one;
            pieceShadow.LocalPosition = -new Vector2(_offsUp, _offsUp);
        }

        public void PullOffCursor()
        {
            // Offsets the position by HotSpot times (1 - _moveZoom) as scale returns to 1; e.g.
            // zoom 1.2 and default hotspot (10,10) shift it by (2.4,2.4).
            piece.Position -= piece.HotSpot * (1 - _moveZoom);
            piece.Scale = Vector2.one;
            pieceShadow.LocalPosition = -new Vector2(_offsDown, _offsDown);

            if (!IsPieceInPolygon(piece.Position))
            {
                // Search works on the piece centre, not its top-left.
                Vector2 agreePiecePosition = piece.Position + 0.5f * piece.Size;

                // FindAngle's result is converted with Deg2Rad before Cos/Sin.
                float alfa = Helper.FindAngle(_polygonCenter, agreePiecePosition);
                alfa = alfa*Mathf.Deg2Rad;

                float r = (agreePiecePosition - _polygonCenter).magnitude;
                float deltaR = 0.5f * piece.Size.magnitude;

                // Bisection on the distance from the board centre: first step inward by half the
                // diagonal, keep stepping inward while outside, then halve and reverse at each
                // change between inside and outside.
                int sign = -1;
                // Exits only when the step is 2 or less and the last test was inside; e.g.
                // diagonal 40: in 20 inside, out 10 outside, in 5 inside, out 2.5 inside, out 2.5
                // outside, in 1.25 inside, stop.
                while (deltaR > 2 || sign == -1)
                {
                    r += sign * deltaR;
                    agreePiecePosition.x = _polygonCenter.x + r * Mathf.Cos(alfa);
                    agreePiecePosition.y = _polygonCenter.y + r * Mathf.Sin(alfa);
                    // Converts the candidate centre back to a top-left for the overlap test.
                    agreePiecePosition = agreePiecePosition - 0.5f * piece.Size;
                    var IsPieceInPolygonLocal = IsPieceInPolygon(agreePiecePosition);
                    if (sign == -1 && IsPieceInPolygonLocal)
                    {
                        sign = 1;
                        deltaR /= 2;
                        continue;
                    }
                    if (sign == 1 && !IsPieceInPolygonLocal)
                    {
                        sign = -1;
                        deltaR /= 2;
                    }
                }
                piece.Position = new Vector2(Mathf.Floor(agreePiecePosition.x), Mathf.Floor(agreePiecePosition.y));
            }
        }

        public bool IsOnPlace()
        {
            // Radius is inclusive.
            if ((_initPosition - piece.Position).magnitude <= _radius) return true;
            return false;
        }

        public void Lock(bool withEffect)
        {
            isLock = true;
            piece.Position = _initPosition;
            piece.Disabled = true;

            if (withEffect)
            {
                // Moves the top-left up-left by half the growth so the zoom looks centred;
                // lockZoom 1.2 on size (50,40) shifts it by (5,4).
                var zoom = _initPosition - (_lockZoom - 1) * 0.5f * piece.Size;
                // Ping-pong with repeat 2 goes out and back, ending where it began.
                var moveTo = LeanTween.value(
                    piece.GameObject,
                    x => { piece.Position = x; },
                    piece.Position,
                    zoom,
                    _timeEffect)
                    .setRepeat(2)
                    .setLoopPingPong();

                // Only the position tween carries FinishLock as its completion callback; the scale
                // tween joins the same group.
                _animationHandler.RegisterEx(moveTo, piece, FinishLock);

                var zoomTo = LeanTween.value(
                    piece.GameObject,
                    x => { piece.Scale = x; },
                    piece.Scale,
                    _lockZoom*Vector2.one,
                    _timeEffect)
                    .setRepeat(2)
                    .setLoopPingPong();

                _animationHandler.RegisterEx<SceneItemSprite>(zoomTo, piece);
            }
            else
            {
                // Stops any running tweens for this piece before finishing at once.
                if (_animationHandler.IsGroupExists(piece)) _animationHandler.CancelGroup(piece);
                FinishLock(null, false);
            }
        }

        /// <summary>
        /// Resets colour, scale and position so the final state holds even if tweens were cut
        /// short; forced skips the event.
        /// </summary>
        private void FinishLock(SceneItemSprite item, bool forced)
        {
            piece.Color = Color.white;
            piece.Scale = Vector2.one;
            piece.Position = _initPosition;

            piece.OrderInLayer = _lockDepth;
            // Shadow is kept one layer under the piece.
            pieceShadow.OrderInLayer = _lockDepth - 1;

            if (!forced) FinishLockEvent();
        }

        private bool IsPieceInPolygon(Vector2 piecePosition)
        {
            // The shared clipper may still hold paths from another piece.
            ClipLib.Clear();
            ClipLib.AddPath(_polygonPath, PolyType.ptSubject, true);

            _piecePath.Clear();

            _piecePath.Add(new List<IntPoint>());
            // Corners are cut to whole units for the clipper, which is why _minArea is a little
            // under the full size.
            _piecePath[0].Add(new IntPoint((long) piecePosition.x, (long) piecePosition.y));
            _piecePath[0].Add(new IntPoint((long) piecePosition.x, (long) (piecePosition.y + piece.Size.y)));
            _piecePath[0].Add(new IntPoint((long) (piecePosition.x + piece.Size.x), (long) (piecePosition.y + piece.Size.y)));
            _piecePath[0].Add(new IntPoint((long) (piecePosition.x + piece.Size.x), (long) piecePosition.y));

            ClipLib.AddPaths(_piecePath, PolyType.ptClip, true);
            // _piecePath serves as both clip input and result; only its first result polygon is
            // measured.
            ClipLib.Execute(ClipType.ctIntersection, _piecePath, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
            
            if (_piecePath.Count == 0) return false;

            var area = Mathf.Abs((float) Clipper.Area(_piecePath[0]));
            if (area < _minArea) return false;

            return true;
        }
    }
}
