using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LD10Tanks
{
    /// <summary>
    /// Meshes the surface of an inside/outside solid by marching tetrahedra, following it from the
    /// level's start points through the grid cells it crosses.
    /// </summary>
    public class MarchingCubes
    {
        const int BisectSteps = 6;
        static readonly Color SurfaceColor = new Color(40, 40, 40);
        // Corner bit 0 is +X, bit 1 +Y and bit 2 +Z. Each cell is split into six tetrahedra
        // around its main diagonal 0-7, so every face is cut along the same diagonal as the
        // neighbour's.
        static readonly int[] Tetras = { 0, 1, 3, 7, 0, 1, 5, 7, 0, 2, 3, 7, 0, 2, 6, 7, 0, 4, 5, 7, 0, 4, 6, 7 };
        // Corners on the +X, +Y and +Z face of a cell.
        static readonly int[] FaceMasks = { 0xAA, 0xCC, 0xF0 };

        private Vector3 m_min;
        private float m_cell_size;
        private int[] m_size;   // corners per axis
        private int[] m_step;   // index step per axis
        private int[] m_offset = new int[8];
        private byte[] m_inside;    // 0 not sampled yet, 1 inside, 2 outside
        private int[] m_edge_vtx;   // vertex + 1 per corner and direction mask
        private bool[] m_visited;
        private int[] m_tet = new int[4];
        private EvalLevel m_level;

        public FastList<VertexPositionNormalColor> Vertices = new FastList<VertexPositionNormalColor>();
        public FastList<int> Triangles = new FastList<int>();

        public MarchingCubes(BoundingBox box, float cell_size)
        {
            m_min = box.Min;
            m_cell_size = cell_size;
            // Only corners within the box exist, so a solid running past it is left open there.
            Vector3 cells = (box.Max - box.Min) / cell_size;
            m_size = new int[] { (int)(cells.X + 0.001f) + 1, (int)(cells.Y + 0.001f) + 1, (int)(cells.Z + 0.001f) + 1 };
            m_step = new int[] { 1, m_size[0], m_size[0] * m_size[1] };
            for (int b = 0; b < 8; b++)
            {
                m_offset[b] = (b & 1) * m_step[0] + (b >> 1 & 1) * m_step[1] + (b >> 2 & 1) * m_step[2];
            }
            int count = m_step[2] * m_size[2];
            m_inside = new byte[count];
            m_edge_vtx = new int[count * 8];
            m_visited = new bool[count];
        }

        public void Generate(EvalLevel level)
        {
            m_level = level;
            Vertices.Clear();
            Triangles.Clear();
            Array.Clear(m_inside, 0, m_inside.Length);
            Array.Clear(m_edge_vtx, 0, m_edge_vtx.Length);
            Array.Clear(m_visited, 0, m_visited.Length);

            // A cell is indexed by its lowest corner. From each start point walk +X to the first
            // cell the surface crosses.
            Stack<int> todo = new Stack<int>();
            foreach (Vector3 start in level.StartPoints)
            {
                Vector3 rel = (start - m_min) / m_cell_size;
                int cell = CellCoord(rel.Y, 1) * m_step[1] + CellCoord(rel.Z, 2) * m_step[2];
                for (int x = CellCoord(rel.X, 0); x < m_size[0] - 1; x++)
                {
                    int mask = CellMask(cell + x);
                    if (mask != 0 && mask != 255)
                    {
                        todo.Push(cell + x);
                        break;
                    }
                }
            }

            // Flood fill through the faces that have both inside and outside corners.
            while (todo.Count > 0)
            {
                int cell = todo.Pop();
                if (m_visited[cell])
                    continue;
                m_visited[cell] = true;

                int mask = CellMask(cell);
                AddCell(cell, mask);
                for (int a = 0; a < 3; a++)
                {
                    int pos = cell / m_step[a] % m_size[a];
                    int hi = mask & FaceMasks[a];
                    int lo = mask & ~FaceMasks[a] & 255;
                    if (pos > 0 && lo != 0 && lo != (~FaceMasks[a] & 255))
                        todo.Push(cell - m_step[a]);
                    if (pos < m_size[a] - 2 && hi != 0 && hi != FaceMasks[a])
                        todo.Push(cell + m_step[a]);
                }
            }

            // Winding cross products point into the solid, so they are subtracted; their length
            // weights each face by its area.
            VertexPositionNormalColor[] vtx = Vertices.RawList;
            int[] tri = Triangles.RawList;
            for (int i = 0; i < Triangles.Count; i += 3)
            {
                Vector3 n = Vector3.Cross(vtx[tri[i + 1]].Position - vtx[tri[i]].Position,
                    vtx[tri[i + 2]].Position - vtx[tri[i]].Position);
                vtx[tri[i]].Normal -= n;
                vtx[tri[i + 1]].Normal -= n;
                vtx[tri[i + 2]].Normal -= n;
            }
            for (int i = 0; i < Vertices.Count; i++)
            {
                vtx[i].Normal.Normalize();
            }
        }

        private int CellCoord(float rel, int axis)
        {
            return Math.Max(0, Math.Min(m_size[axis] - 2, (int)Math.Floor(rel)));
        }

        private Vector3 CornerPos(int idx)
        {
            return m_min + new Vector3(idx % m_size[0], idx / m_step[1] % m_size[1], idx / m_step[2]) * m_cell_size;
        }

        /// <summary>
        /// Bit b is set when corner b is inside; corners are sampled once per Generate.
        /// </summary>
        private int CellMask(int cell)
        {
            int mask = 0;
            for (int b = 0; b < 8; b++)
            {
                int idx = cell + m_offset[b];
                if (m_inside[idx] == 0)
                {
                    Vector3 pt = CornerPos(idx);
                    m_inside[idx] = (byte)(m_level.IsInside(ref pt) ? 1 : 2);
                }
                if (m_inside[idx] == 1)
                    mask |= 1 << b;
            }
            return mask;
        }

        private void AddCell(int cell, int mask)
        {
            for (int t = 0; t < Tetras.Length; t += 4)
            {
                // Inside corners first, outside ones from the end.
                int n = 0, o = 3;
                for (int k = t; k < t + 4; k++)
                {
                    int b = Tetras[k];
                    if ((mask >> b & 1) != 0)
                        m_tet[n++] = b;
                    else
                        m_tet[o--] = b;
                }
                int[] s = m_tet;
                if (n == 1)
                    AddTriangle(cell, s[0], s[1], s[0], s[2], s[0], s[3]);
                else if (n == 3)
                    AddTriangle(cell, s[0], s[3], s[1], s[3], s[2], s[3]);
                else if (n == 2)
                {
                    AddTriangle(cell, s[0], s[2], s[0], s[3], s[1], s[3]);
                    AddTriangle(cell, s[0], s[2], s[1], s[3], s[1], s[2]);
                }
            }
        }

        /// <summary>
        /// Each vertex lies on the edge from inside corner a to outside corner b.
        /// </summary>
        private void AddTriangle(int cell, int a0, int b0, int a1, int b1, int a2, int b2)
        {
            int v0 = EdgeVertex(cell, a0, b0);
            int v1 = EdgeVertex(cell, a1, b1);
            int v2 = EdgeVertex(cell, a2, b2);
            VertexPositionNormalColor[] vtx = Vertices.RawList;
            Vector3 cross = Vector3.Cross(vtx[v1].Position - vtx[v0].Position, vtx[v2].Position - vtx[v0].Position);
            // The triangle's plane separates corner a0 from b0, so the outside lies towards b0;
            // clockwise seen from there means the cross product points the other way.
            Vector3 out_dir = new Vector3((b0 & 1) - (a0 & 1), (b0 >> 1 & 1) - (a0 >> 1 & 1), (b0 >> 2) - (a0 >> 2));
            if (Vector3.Dot(cross, out_dir) > 0)
            {
                int t = v1;
                v1 = v2;
                v2 = t;
            }
            Triangles.Add(v0);
            Triangles.Add(v1);
            Triangles.Add(v2);
        }

        private int EdgeVertex(int cell, int a, int b)
        {
            // Tetrahedron edges always join a corner to one with more bits set, so the edge is
            // keyed by its lower corner and the bits between them, shared with neighbour cells.
            int key = (cell + m_offset[a & b]) * 8 + (a ^ b);
            if (m_edge_vtx[key] == 0)
            {
                Vector3 pt_in = CornerPos(cell + m_offset[a]);
                Vector3 pt_out = CornerPos(cell + m_offset[b]);
                for (int i = 0; i < BisectSteps; i++)
                {
                    Vector3 mid = (pt_in + pt_out) * 0.5f;
                    if (m_level.IsInside(ref mid))
                        pt_in = mid;
                    else
                        pt_out = mid;
                }
                Vertices.Add(new VertexPositionNormalColor((pt_in + pt_out) * 0.5f, Vector3.Zero, SurfaceColor));
                m_edge_vtx[key] = Vertices.Count;
            }
            return m_edge_vtx[key] - 1;
        }
    }
}
