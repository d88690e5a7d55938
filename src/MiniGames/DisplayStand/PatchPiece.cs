/*
 * Tracks one rectangular patch piece whose alpha steps 0, 0.3, 1 on successive Appearance calls;
 * IsVisible holds from the second call until ResetPatchPiece.
 */
using UnityEngine;

/** Патч */
namespace MiniGames.DisplayStand
{
    public class PatchPiece
    {
        public float alpha;
        public Rect pieceRect;

        public PatchPiece( Rect rect )
        {
            pieceRect = rect;
            _mediumAlpha = 0.3f;
        }

        public bool IsVisible
        {
            get { return _visible >= 2; }
        }

        public void ResetPatchPiece()
        {
            alpha = 0.0f;
            _visible = 0;
        }

        public void Appearance()
        {
            // Calls beyond the second keep alpha at 1 while the counter keeps growing.
            alpha = _visible == 0 ? _mediumAlpha : 1f;
            _visible++;
        }

        private int _visible;
        private readonly float _mediumAlpha;
    }
}
