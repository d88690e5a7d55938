/*
 * Tracks a fractional level (CurrentValue) together with the total score it stands for, using a
 * table of per-level scores read through a callback. In absolute mode the table holds cumulative
 * thresholds, so level i spans from entry i-1 (0 for the first level) to entry i. In relative
 * mode, entry i is the score needed within level i. Initialize derives the starting score from the
 * level, and AddScore then moves the level forward by a non-negative score amount. Levels past the
 * end of the table reuse its last span.
 */
using System;
using UnityEngine;

namespace ObleNia.Tools
{
    public class ScoreNormalizer
    {
        protected int tableSize;
        protected double curValue;
        protected Func<int, long> getScoreFunc;
        protected bool absValues;
        protected long curScore;


        public ScoreNormalizer()
        {
        }

        public ScoreNormalizer(bool absolutely, double currentValue, int tableLength, Func<int, long> getScoreFromTable)
        {
            Initialize(absolutely, currentValue, tableLength, getScoreFromTable);
        }

        /// <summary>
        /// Must be called before AddScore when the parameterless constructor was used, because
        /// AddScore reads the table callback.
        /// </summary>
        public void Initialize(bool absolutely, double currentValue, int tableLength, Func<int, long> getScoreFromTable)
        {
            absValues = absolutely;
            tableSize = tableLength;
            curValue = currentValue;
            getScoreFunc = getScoreFromTable;

            if (!absolutely)
                curScore = CalcCurScoreRel();
            else
                curScore = CalcCurScoreAbs();
        }

        public long AddScore(int value)
        {
            if (value < 0)
            {
                Debug.LogErrorFormat("ScoreNormalizer AddScore(): Illegal value!");

                return curScore;
            }

            int res = (int)curValue;
            int indRes = Math.Min(res, tableSize - 1);

            if (absValues)
            {
                // Example: with table 100, 300, 600 and CurrentValue 1.5, the span is 200 and the
                // carried residue is 100. Adding 250 makes 350, which exceeds 200, so the level
                // becomes 2 with 150 left of span 300, giving 2.5.
                long oldX = indRes == 0 ? 0 : getScoreFunc(indRes - 1);
                long x = getScoreFunc(indRes);
                long residue = x - oldX;
                double preResidue = curValue - res;
                long deltaResidue = (int)Math.Round(preResidue * residue);

                deltaResidue += value;

                // The test is strictly greater: landing exactly on the span leaves a fraction of
                // 1.0, which equals the next whole level.
                while (deltaResidue > residue)
                {
                    deltaResidue -= residue;
                    ++res;

                    if (res < tableSize)
                    {
                        oldX = x;
                        x = getScoreFunc(res);
                        residue = x - oldX;
                    }
                }

                preResidue = (double)deltaResidue / residue;
                curValue = res + preResidue;
            }
            else
            {
                long x = getScoreFunc(indRes);
                double preResidue = curValue - res;
                long deltaResidue = (int)Math.Round(preResidue * x);

                deltaResidue += value;

                while (deltaResidue > x)
                {
                    deltaResidue -= x;
                    ++res;

                    if (res < tableSize)
                    {
                        x = getScoreFunc(res);
                    }
                }

                preResidue = (double)deltaResidue / x;
                curValue = res + preResidue;
            }

            // The total is kept by adding, not recomputed from the new level, so rounding in the
            // level does not change it.
            curScore += value;

            return curScore;
        }

        public double CurrentValue
        {
            get { return curValue; }
        }

        public long CurrentScore
        {
            get { return curScore; }
        }

        protected long CalcCurScoreAbs()
        {
            long score = 0;
            int levelInt = (int)curValue;

            if (levelInt >= tableSize)
                levelInt = tableSize - 1;

            if (levelInt > 0)
                score = getScoreFunc(levelInt - 1);

            long residue = getScoreFunc(levelInt);
            // Example: table 100, 300, 600 and CurrentValue 1.5 give 100 + round(0.5 * 200) = 200.
            long delta = score + (long)Math.Round((curValue - levelInt) * (residue - score));

            return delta;
        }

        protected long CalcCurScoreRel()
        {
            long score = 0;
            int levelInt = (int)curValue;
            int i = 0;
            long residue = 0;
            // The loop body runs levelInt + 1 times. It leaves score as the sum of the entries
            // below the current level and residue as the current level's entry. Example: table
            // 100, 200, 300 and value 1.5 give 100 + round(0.5 * 200) = 200.
            do
            {
                score += residue;
                if (i < tableSize)
                    residue = getScoreFunc(i);
            }
            while (i++ < levelInt);

            score += (long)Math.Round((curValue - levelInt) * residue);

            return score;
        }
    }
}
