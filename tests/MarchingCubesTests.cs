/*
 * Builds levels from solid and excluded shapes plus start points, meshes them with MarchingCubes
 * over a 3-unit cube at 0.1 spacing, and checks the result. Generate also asserts the mesh is not
 * empty, so the later checks cannot pass on an empty mesh. AssertClosed checks that every edge is
 * shared by exactly two triangles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace LD10Tanks.Tests
{
    public class MarchingCubesTests
    {
        /// <summary>
        /// Center lies off the 0.1-spaced grid points that start at -1.5.
        /// </summary>
        static readonly Vector3 Center = new Vector3(0.03f, 0.02f, 0.01f);

        static MarchingCubes Generate(EvalLevel level)
        {
            var mc = new MarchingCubes(new BoundingBox(new Vector3(-1.5f, -1.5f, -1.5f), new Vector3(1.5f, 1.5f, 1.5f)), 0.1f);
            mc.Generate(level);
            Assert.True(mc.Triangles.Count > 0);
            return mc;
        }

        static Vector3 Pos(MarchingCubes mc, int i)
        {
            return mc.Vertices[mc.Triangles[i]].Position;
        }

        static void AssertClosed(MarchingCubes mc)
        {
            var edges = new Dictionary<long, int>();
            for (int i = 0; i < mc.Triangles.Count; i++)
            {
                // This pairs each index with the next one in its triangle and wraps at the third,
                // so triangle 3..5 yields the edges 3-4, 4-5 and 5-3.
                int a = mc.Triangles[i], b = mc.Triangles[i % 3 == 2 ? i - 2 : i + 1], n;
                // Ordering the pair makes both directions share one key; vertices 7 and 3 both
                // give (3 << 32) | 7.
                long key = (long)Math.Min(a, b) << 32 | (long)Math.Max(a, b);
                edges[key] = edges.TryGetValue(key, out n) ? n + 1 : 1;
            }
            // A hole leaves some edge counted once, and a fold leaves one counted three or more
            // times.
            Assert.All(edges.Values, n => Assert.Equal(2, n));
        }

        [Fact]
        public void SphereIsClosedWithOutwardNormalsAndClockwiseWinding()
        {
            var level = new EvalLevel();
            level.FieldSolid.AddSphere(Center, 1);
            level.StartPoints.Add(Center);
            MarchingCubes mc = Generate(level);

            AssertClosed(mc);
            for (int i = 0; i < mc.Vertices.Count; i++)
            {
                Vector3 d = mc.Vertices[i].Position - Center;
                // The tolerance matches the 0.1 cell size.
                Assert.InRange(d.Length(), 0.9f, 1.1f);
                Assert.True(Vector3.Dot(mc.Vertices[i].Normal, d) > 0);
            }
            // XNA culls counter-clockwise faces; with its right-handed axes a triangle clockwise
            // seen from outside has its (v1 - v0) x (v2 - v0) pointing into the solid.
            for (int i = 0; i < mc.Triangles.Count; i += 3)
            {
                Vector3 p0 = Pos(mc, i), p1 = Pos(mc, i + 1), p2 = Pos(mc, i + 2);
                // A negative dot product means the triangle is clockwise as seen from outside.
                Assert.True(Vector3.Dot(Vector3.Cross(p1 - p0, p2 - p0), p0 - Center) < 0);
            }
        }

        [Fact]
        public void OnlySurfacesReachedFromStartPointsAreMeshed()
        {
            var level = new EvalLevel();
            level.FieldSolid.AddSphere(new Vector3(-0.8f, 0, 0), 0.5f);
            level.FieldSolid.AddSphere(new Vector3(0.8f, 0, 0), 0.5f);
            // The spheres span x from -1.3 to -0.3 and from 0.3 to 1.3. Only the right one holds a
            // start point, so no vertex may lie left of 0.2.
            level.StartPoints.Add(new Vector3(0.8f, 0, 0));
            MarchingCubes mc = Generate(level);

            AssertClosed(mc);
            for (int i = 0; i < mc.Vertices.Count; i++)
                Assert.True(mc.Vertices[i].Position.X > 0.2f);
        }

        [Fact]
        public void ExcludedSphereCutsACraterIntoABox()
        {
            var level = new EvalLevel();
            // The box top is at y = 0, so the 0.5 exclusion sphere removes a half-ball bowl below
            // it.
            level.FieldSolid.AddBox(new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 0, 1)));
            level.FieldExclude.AddSphere(Center, 0.5f);
            level.StartPoints.Add(new Vector3(0, -0.8f, 0));
            MarchingCubes mc = Generate(level);

            AssertClosed(mc);
            int crater = 0;
            for (int i = 0; i < mc.Vertices.Count; i++)
            {
                float dist = (mc.Vertices[i].Position - Center).Length();
                Assert.True(dist > 0.4f);
                // Vertices within 0.6 of Center and below y = -0.2 lie on the bowl's wall, which
                // only the exclusion sphere creates.
                if (dist < 0.6f && mc.Vertices[i].Position.Y < -0.2f)
                    crater++;
            }
            Assert.True(crater > 20);
        }
    }
}
