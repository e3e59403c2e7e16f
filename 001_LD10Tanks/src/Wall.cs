/*
 * Holds a wall segment from level data, plus a rectangle collision frame that PrecalcCollisions
 * derives once the positions and thickness are set.
 */
using Microsoft.Xna.Framework;
using System;

namespace LD10Tanks
{
    public class Wall
    {
        public Vector2 pos1;
        public Vector2 pos2;
        public float thickness;
        public WallType type;

        public Vector2 coll_center;
        public Vector2 coll_dir1;
        public Vector2 coll_dir2;
        public Vector2 coll_extents;

        public void PrecalcCollisions()
        {
            coll_center = (pos1 + pos2) * 0.5f;

            coll_dir1 = pos2 - pos1;
            // pos1 and pos2 must differ, or the direction cannot be normalized. coll_dir2 is
            // coll_dir1 turned 90 degrees, and the extents are half the length and half the
            // thickness.
            coll_dir1.Normalize();
            coll_dir2 = new Vector2(-coll_dir1.Y, coll_dir1.X);
            coll_extents = new Vector2((pos2 - pos1).Length(), thickness) * 0.5f;
        }
    }
}
