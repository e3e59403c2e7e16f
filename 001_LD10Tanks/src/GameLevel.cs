/*
 * Holds a level's tanks and walls and tests a circle in the ground plane against every wall.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace LD10Tanks
{
    public class GameLevel
    {
        public string name = "";
        public int unique_id;

        public List<Tank> tanks = new List<Tank>();
        public List<Wall> walls = new List<Wall>();

        public bool BallIntersectsWalls(Vector2 pos, float radius)
        {
            float r2 = radius * radius;
            for (int i = 0; i < walls.Count; i++)
            {
                Wall w = walls[i];

                Vector2 d = pos - w.coll_center;
                float x = Vector2.Dot(d, w.coll_dir1);
                float y = Vector2.Dot(d, w.coll_dir2);

                float rx = MathHelper.Clamp(x, -w.coll_extents.X, w.coll_extents.X);
                float ry = MathHelper.Clamp(y, -w.coll_extents.Y, w.coll_extents.Y);
                float vx = x - rx;
                float vy = y - ry;
                float d2 = vx * vx + vy * vy;
                // Each wall is a rectangle in its own frame, and clamping the local position to
                // its half extents gives the nearest rectangle point; touching counts as a hit.
                // Example: extents (2, 0.1) and local (3, 0.5) leave (1, 0.4), squared 1.16, so
                // radius 1 misses and radius 1.1 hits.
                if (d2 <= r2) return true;
            }

            return false;
        }
    }
}
