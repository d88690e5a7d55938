/*
 * Static helpers that draw circle and rectangle outlines using Unity's Debug.DrawLine, with
 * overloads that default the colour to white and accept a rectangle as two corners, a corner plus
 * size, or a Rect.
 */
using UnityEngine;

namespace MiniGames
{
    public static class DebugDrawing
    {
        public static void DrawDebugCircle(Vector2 center, float radius, Color color)
        {
            // The outline starts at angle zero, the point (center.x + radius, center.y).
            var start = center + new Vector2(radius * Mathf.Cos(0), radius * Mathf.Sin(0));
            // Uses 72 segments of 5 degrees each; the last one ends at 360 degrees, back on the
            // start point, which closes the circle.
            for (int i = 5; i <= 360; i += 5)
            {
                var angle = i * Mathf.Deg2Rad;
                var end = center + radius * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

                Debug.DrawLine(start, end, color);
                start = end;
            }
        }

        public static void DrawDebugCircle(Vector2 center, float radius)
        {
            DrawDebugCircle(center, radius, Color.white);
        }

        public static void DrawDebugRect(Vector2 pos1, Vector2 pos2, Color color)
        {
            // pos1 and pos2 are treated as opposite corners, and the other two corners are made by
            // swapping their coordinates, so any diagonal order works; for example, (0,0) and
            // (2,1) yield (0,1) and (2,0).
            var pos3 = new Vector2(pos1.x, pos2.y);
            var pos4 = new Vector2(pos2.x, pos1.y);

            Debug.DrawLine(pos1, pos3, color);
            Debug.DrawLine(pos3, pos2, color);
            Debug.DrawLine(pos2, pos4, color);
            Debug.DrawLine(pos4, pos1, color);
        }

        public static void DrawDebugRect(Vector2 pos1, Vector2 pos2)
        {
            DrawDebugRect(pos1, pos2, Color.white);
        }

        public static void DrawDebugRect(Vector2 pos, float width, float height, Color color)
        {
            // Width and height are added to pos, so negative values draw the rectangle to the left
            // of or below pos.
            var pos2 = pos + new Vector2(width, height);

            DrawDebugRect(pos, pos2, color);
        }

        public static void DrawDebugRect(Vector2 pos, float width, float height)
        {
            DrawDebugRect(pos, width, height, Color.white);
        }

        public static void DrawDebugRect(Rect rect, Color color)
        {
            var pos1 = rect.position;
            var pos2 = rect.position + new Vector2(rect.width, rect.height);

            DrawDebugRect(pos1, pos2, color);
        }

        public static void DrawDebugRect(Rect rect)
        {
            var pos1 = rect.position;
            var pos2 = rect.position + new Vector2(rect.width, rect.height);

            DrawDebugRect(pos1, pos2, Color.white);
        }
    }
}
