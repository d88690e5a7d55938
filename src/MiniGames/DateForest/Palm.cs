/*
 * Holds palm part placements: PalmKnot is one trunk or frond sprite position with its template
 * index, zoom and row, and Palm pairs a trunk with a frond, either of which may be null. Materials
 * are static and are set once by DateForest before any knot is drawn.
 */
using System.Collections.Generic;
using ObleNia;
using ObleNia.ResourceSystem;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.DateForest
{
    public class PalmKnot
    {
        public int knotIndex;
        public int row;
        public readonly Vector2 position;
        public readonly float zoom;
        private static int _rowCount;
        private static List<List<Material>> _trunkMaterials;
        private static List<List<Material>> _frondMaterials;

        public PalmKnot(int knotIndex, Vector2 position, float zoom, int row)
        {
            this.knotIndex = knotIndex;
            this.position = position;
            this.zoom = zoom;
            this.row = row;
        }

        public static void Init(int rowCount, List<List<Material>> trunkMaterials, List<List<Material>> frondMaterials)
        {
            _rowCount = rowCount;
            _trunkMaterials = trunkMaterials;
            _frondMaterials = frondMaterials;
        }

        public void VisualizeKnot(SceneItemSprite knot, bool isTrunk)
        {
            knot.Active = true;
            knot.Position = position;
            knot.Scale = zoom * Vector2.one;

            // Foreground knots use row rowCount+1, which maps to the nearest row's material; the
            // list index is row-1.
            var r = row > _rowCount ? row - 1 : row;

            knot.GetComponent<Renderer>().material = isTrunk ? _trunkMaterials[knotIndex][r - 1] : _frondMaterials[knotIndex][r - 1];
        }
    }

    public class Palm
    {
        public PalmKnot trunk;
        public PalmKnot frond;

        public Palm(PalmKnot trunk, PalmKnot frond)
        {
            this.trunk = trunk;
            this.frond = frond;
        }

        /// <summary>
        /// Sprites come from the pool; the frond is ordered one above the trunk so the leaves cover
        /// it, and a null part or sprite is skipped.
        /// </summary>
        public void VisualizePalm(int order, SceneItemSprite trunkKnot, SceneItemSprite frondKnot)
        {
            if (trunk != null && trunkKnot != null)
            {
                trunk.VisualizeKnot(trunkKnot, true);
                trunkKnot.OrderInLayer = order;
            }

            if (frond != null && frondKnot != null)
            {
                frond.VisualizeKnot(frondKnot, false);
                frondKnot.OrderInLayer = order + 1;
            }
        }
    }
}
