/*
 * Gives the direction from one point to another in degrees, in the range 0 to 360.
 */
using UnityEngine;

namespace MiniGames
{
    public static class Helper
    {
        public static float FindAngle(Vector2 beginPos, Vector2 endPos)
        {
            float res;

            // A vertical line is handled apart from the rest to avoid dividing by zero: up gives
            // 90, down gives 270, and identical points give 0.
            if (endPos.x.Equals(beginPos.x))
            {
                res = 90f;

                if (endPos.y < beginPos.y)
                {
                    res += 180f;
                }
                else if (endPos.y.Equals(beginPos.y))
                {
                    res = 0f;
                }
            }
            else
            {
                // The arctangent result is converted from radians to degrees; it lies between -90
                // and 90, and the offsets below move it into the right quadrant. For example,
                // (0,0) to (-1,-1) gives 45 + 180 = 225, and (0,0) to (1,-1) gives -45 + 360 =
                // 315.
                res = Mathf.Atan((endPos.y - beginPos.y) / (endPos.x - beginPos.x)) * 57.29578f;

                if (endPos.x < beginPos.x)
                {
                    res += 180f;
                }
                else if (endPos.y < beginPos.y)
                {
                    res += 360f;
                }
            }

            return res;
        }
    }
}
