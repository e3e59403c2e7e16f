/*
 * Builds a large sphere mesh that faces inward, and declares the vertex layout it uses. The
 * constructor evaluates a radius-1 sphere field through MarchingCubes and copies the resulting
 * vertices and triangle indices. It then scales every vertex by BackgroundRadius, negates each
 * normal, gives each vertex one fixed color and swaps the first two indices of each triangle.
 * VertexPositionNormalColor holds a position, normal and color, and its VertexElements table gives
 * the byte offsets a vertex declaration needs for that layout.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LD10Tanks
{
    public class BackgroundMesh
    {
        const float BackgroundRadius = 15.0f;
        public VertexPositionNormalColor[] vtx;
        public int[] idx;

        public BackgroundMesh()
        {
            float cellsize = 0.5f;
            // Each half-extent is 1 + 2 * 0.5 = 2, so the grid box reaches one full unit past the
            // sphere on every side.
            Vector3 ext = new Vector3(1.0f+cellsize*2.0f, 1.0f + cellsize * 2.0f, 1.0f + cellsize * 2.0f);
            MarchingCubes generator = new MarchingCubes(new BoundingBox(-ext, ext), cellsize);
            EvalLevel level = new EvalLevel();
            level.StartPoints.Add(Vector3.Zero);
            level.FieldSolid.AddSphere(Vector3.Zero, 1.0f);
            generator.Generate(level);
            vtx = generator.Vertices.ToArray();
            idx = generator.Triangles.ToArray();

            for(int i = 0; i < vtx.Length; i++)
            {
                vtx[i].Position *= BackgroundRadius;
                vtx[i].Normal *= -1.0f;
                vtx[i].Color = new Color(new Vector3(0.3f, 0.561f, 0.123f));
            }
            // Swapping two indices of every triple reverses each triangle's winding to match the
            // negated normals. The loop assumes idx.Length is a multiple of three.
            for (int i = 0; i < idx.Length; i += 3)
            {
                int t = idx[i];
                idx[i] = idx[i + 1];
                idx[i + 1] = t;
            }

            generator = null;
            GC.Collect();
        }
    }

    public struct VertexPositionNormalColor
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Color Color;

        public VertexPositionNormalColor(Vector3 pos, Vector3 normal, Color col)
        {
            this.Position = pos;
            this.Normal = normal;
            this.Color = col;
        }
        /// <summary>
        /// Offsets 0, 12 and 24 follow the field order: each Vector3 takes 12 bytes, so Normal
        /// starts after Position and the packed Color starts after both.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
            new[]
            {
                new VertexElement(
                    0,
                    0,
                    VertexElementFormat.Vector3,
                    VertexElementMethod.Default,
                    VertexElementUsage.Position,
                    0),
                new VertexElement(
                    0,
                    12,
                    VertexElementFormat.Vector3,
                    VertexElementMethod.Default,
                    VertexElementUsage.Normal,
                    0),
                    new VertexElement(
                    0,
                    24,
                    VertexElementFormat.Color,
                    VertexElementMethod.Default,
                    VertexElementUsage.Color,
                    0)
            };
    }
}
