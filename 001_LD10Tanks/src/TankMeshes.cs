/*
 * Builds the tank base, turret variants with one to MaxGuns barrels, and the bullet mesh by
 * describing each part as an EvalLevel shape and running one MarchingCubes generator over a fixed
 * box. The constructor clears and refills a single EvalLevel for each part and copies the
 * generator's output after each run. It also fills the static gun_height and gun_dirs, which Tank
 * reads to place and aim shots, so a TankMeshes must be constructed before those Tank members are
 * used.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LD10Tanks
{
    public class TankMeshes
    {
        const float MainRadius = 0.5f;
        const float BaseHeight = 0.1f;
        const float TopHeight = 0.1f;
        const float BulletRadius = 0.1f;
        const float GunAngle = 45.0f;
        const float GenCellSize = 0.03f;

        public const int MaxGuns = 5;

        public VertexPositionNormalColor[] meshvtx_base;
        public int[] meshidx_base;
        /// <summary>
        /// The arrays are indexed by gun count minus one, which equals the TankType value a tank
        /// uses.
        /// </summary>
        public VertexPositionNormalColor[][] meshvtx_top;
        public int[][] meshidx_top;
        public static float gun_height;
        public static Vector3[][] gun_dirs;
        public VertexPositionNormalColor[] meshvtx_bullet;
        public int[] meshidx_bullet;

        public TankMeshes()
        {
            // One generator and box serve every part, so each mesh is built on the same grid at
            // GenCellSize resolution.
            MarchingCubes generator = new MarchingCubes(new BoundingBox(new Vector3(-1.0f, -BaseHeight+0.01f, -1.0f), 
                    new Vector3(1.0f, 0.5f, 1.0f)), GenCellSize);
            EvalLevel level = new EvalLevel();

            AddBase(level);
            Generate(generator, level, out meshvtx_base, out meshidx_base);

            meshvtx_top = new VertexPositionNormalColor[MaxGuns][];
            meshidx_top = new int[MaxGuns][];
            gun_dirs = new Vector3[MaxGuns][];
            for (int i = 0; i < MaxGuns; i++)
            {
                // The level is cleared before each part so that shapes and start points from the
                // previous part do not carry over.
                level.Clear();
                // Each call also overwrites the static gun_height, which depends only on
                // constants, so all variants agree on it.
                AddTop(level, i + 1, out gun_dirs[i]);
                Generate(generator, level, out meshvtx_top[i], out meshidx_top[i]);
            }

            level.Clear();
            AddBullet(level);
            Generate(generator, level, out meshvtx_bullet, out meshidx_bullet);
            for(int i = 0; i < meshvtx_bullet.Length; i++)
            {
                // The bullet's generated colors are replaced with one yellow.
                meshvtx_bullet[i].Color = new Color(252, 225, 17);
            }

            generator = null;
            GC.Collect();
        }
        private void AddBase(EvalLevel level)
        {
            // Builds a disc from y -0.1 to 0.1 whose radius narrows from 0.5 at the bottom to 0.05
            // at the top.
            level.FieldSolid.AddCylinder(new Vector3(0, -BaseHeight, 0), new Vector3(0, BaseHeight, 0),
                    MainRadius, MainRadius*0.1f);
            level.StartPoints.Add(new Vector3(0, 0, 0));
        }
        private void AddTop(EvalLevel level, int guns, out Vector3[] gun_dir)
        {
            // top_h = 0.1 + 0.02 = 0.12, which gives gun_height = 0.12 + 0.05 = 0.17 as the barrel
            // axis height.
            float top_h = BaseHeight + TopHeight * 0.2f;
            level.FieldSolid.AddCylinder(new Vector3(0, BaseHeight, 0),
                new Vector3(0, top_h, 0), BulletRadius, BulletRadius);
            level.StartPoints.Add(new Vector3(0, (BaseHeight + top_h) * 0.5f, 0));
            gun_height = top_h+BulletRadius*0.5f;

            // guns
            float angle = -MathHelper.ToRadians(90.0f + GunAngle * (guns-1)*0.5f);
            float angle_step = MathHelper.ToRadians(GunAngle);
            gun_dir = new Vector3[guns];
            // Barrels are 45 degrees apart and centered on -90 degrees, whose direction is
            // (0,0,-1); three guns get -135, -90 and -45 degrees. That -Z center is the axis
            // TopMatrix turns toward look_dir, so gun_dirs line up with the tank's facing.
            for (int i = 0; i < guns; i++, angle += angle_step)
            {
                // The zero factor puts every barrel's inner end on the vertical axis. The outer
                // end sits 0.45 from the axis, and each barrel has radius 0.05.
                float x1 = (float)Math.Cos(angle) * BulletRadius * 0.0f;
                float z1 = (float)Math.Sin(angle) * BulletRadius * 0.0f;
                float x2 = (float)Math.Cos(angle) * MainRadius*0.9f;
                float z2 = (float)Math.Sin(angle) * MainRadius*0.9f;
                gun_dir[i] = new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle));
                float y = gun_height;
                level.FieldSolid.AddCylinder(new Vector3(x1, y, z1), new Vector3(x2, y, z2),
                            0.05f, 0.05f, false);
            }

            float top_h2 = top_h + BulletRadius*1.9f;
            // Adds a tapered capsule leaning back along -X, from radius 0.07 at (0, 0.12, 0) to
            // radius 0.02 at (-0.17, 0.31, 0).
            level.FieldSolid.AddCylinder(new Vector3(0, top_h, 0), new Vector3(-BulletRadius*1.7f, top_h2, 0), BulletRadius * 0.7f, BulletRadius*0.2f, true);
        }
        private void AddBullet(EvalLevel level)
        {
            level.StartPoints.Add(Vector3.Zero);
            level.FieldSolid.AddSphere(Vector3.Zero, BulletRadius);
        }

        private void AddBaseHighPoly(EvalLevel level)
        {
            float lower_h = BaseHeight*0.4f;
            float upper_h = lower_h + BaseHeight * 0.2f;
            level.FieldSolid.AddCylinder(new Vector3(0, lower_h, 0), new Vector3(0, upper_h, 0),
                    MainRadius, MainRadius);
            level.StartPoints.Add(new Vector3(0, (lower_h+upper_h)*0.5f, 0));

            // bolts
            for (int i = 0; i < 5; i++)
            {
                float angle = (float)i / 5 * (float)Math.PI * 2.0f;
                float x = (float)Math.Cos(angle) * MainRadius;
                float z = (float)Math.Sin(angle) * MainRadius;

                float ylower = upper_h + BaseHeight * 0.2f;
                level.FieldSolid.AddCylinder(new Vector3(x, 0, z), new Vector3(x, ylower, z), 0.1f, 0.05f, true);
                float yupper = ylower + BaseHeight * 0.1f;
                level.FieldSolid.AddCylinder(new Vector3(x, ylower, z), new Vector3(x*1.01f, yupper, z*1.01f), 0.07f, 0.07f);

            }

            for(int i = 0; i < 17; i++)
            {
                float angle = (float)i / 17 * (float)Math.PI * 2.0f;
                float x1 = (float)Math.Cos(angle) * MainRadius*0.5f;
                float z1 = (float)Math.Sin(angle) * MainRadius*0.5f;
                float x2 = (float)Math.Cos(angle) * MainRadius * 0.8f;
                float z2 = (float)Math.Sin(angle) * MainRadius * 0.8f;
                level.FieldSolid.AddCylinder(new Vector3(x1, upper_h + BaseHeight * 0.1f, z1),
                    new Vector3(x2, upper_h + BaseHeight * 0.01f, z2),
                    BaseHeight * 0.1f, BaseHeight * 0.1f, true);
            }

            float sphere_offs = upper_h * 0.0f;
            level.FieldSolid.AddSphere(new Vector3(0, sphere_offs, 0), BulletRadius - sphere_offs);
        }
        private void AddTopHighPoly(EvalLevel level, int guns)
        {
            float top_h = BaseHeight + TopHeight * 0.2f;
            level.FieldSolid.AddCylinder(new Vector3(0, BaseHeight, 0),
                new Vector3(0, top_h, 0), BulletRadius, BulletRadius);
            level.StartPoints.Add(new Vector3(0, (BaseHeight + top_h) * 0.5f, 0));

            // guns
            float angle = -MathHelper.ToRadians(GunAngle * (guns-1)*0.5f);
            float angle_step = MathHelper.ToRadians(GunAngle);
            for (int i = 0; i < guns; i++, angle += angle_step)
            {
                float x1 = (float)Math.Cos(angle) * BulletRadius * 0.0f;
                float z1 = (float)Math.Sin(angle) * BulletRadius * 0.0f;
                float x2 = (float)Math.Cos(angle) * MainRadius*0.7f;
                float z2 = (float)Math.Sin(angle) * MainRadius*0.7f;

                float y = top_h + BulletRadius*0.3f;
                level.FieldSolid.AddCylinder(new Vector3(x1, y, z1), new Vector3(x2, y, z2), BulletRadius * 0.3f, BulletRadius*0.3f, false);
                level.FieldExclude.AddCylinder(new Vector3(x1, y, z1), new Vector3(x2, y, z2),
                            BulletRadius*0.3f*0.6f, BulletRadius * 0.3f * 0.6f, true);
            }

            float top_h2 = top_h + BulletRadius * 0.9f;
            level.FieldSolid.AddCylinder(new Vector3(0, top_h, 0), new Vector3(-BulletRadius * 1.2f, top_h2, 0), BulletRadius * 0.7f, BulletRadius * 0.2f, true);

        }

        private void Generate(MarchingCubes generator, EvalLevel level, out VertexPositionNormalColor[] vtx, out int[] idx)
        {
            // Copying into new arrays lets the same generator run again for the next part without
            // changing meshes already stored.
            generator.Generate(level);
            vtx = generator.Vertices.ToArray();
            idx = generator.Triangles.ToArray();
        }
    }
}
