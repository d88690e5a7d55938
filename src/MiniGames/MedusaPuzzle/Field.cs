/*
 * Keeps a rectangular grid of cell positions and a matching 0/1 occupancy grid, both indexed as
 * [row][column]. Placed checks that a rectangular block fits and overlaps no taken cell, and
 * TakeOrReleaseCells then marks or clears that block's cells.
 */
using System.Collections.Generic;
using ObleNia.Types;
using UnityEngine;

namespace MiniGames.MedusaPuzzle
{
    public class Field
    {
        public List<List<Vector2>> field;
        public List<List<int>> grid;

        private readonly int _height;
        private readonly int _width;

        public Field(Vector2 posField, Vector2 cellSize, int width, int height)
        {
            _height = height;
            _width = width;

            field = new List<List<Vector2>>(_height);
            grid = new List<List<int>>(_height);

            for (var i = 0; i < _height; i++)
            {
                var fl = new List<Vector2>(_width);
                var gl = new List<int>(_width);

                for (var j = 0; j < _width; j++)
                {
                    // Cell j of row i sits at posField plus (j * cellSize.x, i * cellSize.y).
                    fl.Add(posField + new Vector2(j * cellSize.x, i * cellSize.y));
                    gl.Add(0);
                }

                field.Add(fl);
                grid.Add(gl);
            }
        }

        public void ResetField()
        {
            for (var i = grid.Count - 1; i >= 0; i--)
            {
                for (var j = grid[i].Count - 1; j >= 0; j--)
                {
                    grid[i][j] = 0;
                }
            }
        }

        /// <summary>
        /// posInGrid.x is the row and posInGrid.y the column. The block must fit from that corner:
        /// with height 5, a 2-row block at row 4 fails because 2 &gt; 5 - 4. Only cells set to 1 in
        /// the block are tested, and the width comes from blocks[0], so an empty block list throws.
        /// </summary>
        public bool Placed(Point posInGrid, List<List<int>> blocks)
        {
            var l1 = blocks.Count;
            var l2 = blocks[0].Count;

            if (l1 > _height - posInGrid.x || l2 > _width - posInGrid.y)
                return false;

            for (var i = 0; i < l1; i++)
            {
                for (var j = 0; j < l2; j++)
                {
                    if (blocks[i][j] == 1 && grid[posInGrid.x + i][posInGrid.y + j] == 1)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Indexes without range checks, so it expects a position that Placed accepted; cells with
        /// 0 in the block are left as they are.
        /// </summary>
        public void TakeOrReleaseCells(Point posInGrid, List<List<int>> blocks, bool take)
        {
            var l1 = blocks.Count;
            var l2 = blocks[0].Count;

            for (var i = 0; i < l1; i++)
            {
                for (var j = 0; j < l2; j++)
                {
                    if (blocks[i][j] == 1)
                    {
                        grid[posInGrid.x + i][posInGrid.y + j] = take ? 1 : 0;
                    }
                }
            }
        }
    }
}
