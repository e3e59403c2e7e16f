using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LD10Tanks
{
    /// <summary>
    /// Bucket grid on the XZ plane, with cells stored as a flat array of size sizex by sizez,
    /// indexed ix * sizez + iz.
    /// </summary>
    public class SphereGrid
    {
        private float m_minx;
        private float m_minz;
        private float m_size;
        private int m_sizex;
        private int m_sizez;
        /// <summary>
        /// One shared radius for all tests, the largest ever added, so smaller spheres test as that
        /// size here; Clear does not reset it.
        /// </summary>
        private float m_maxradius;
        private List<Vector3>[] m_cells;

        public SphereGrid(Vector2 min_xz, Vector2 max_xz, float cell_size)
        {
            m_minx = min_xz.X;
            m_minz = min_xz.Y;
            m_size = cell_size;
            // The extra cell covers the max edge: range 0..10 with size 1 gives 11 cells.
            m_sizex = (int)((max_xz.X - min_xz.X) / m_size) + 1;
            m_sizez = (int)((max_xz.Y - min_xz.Y) / m_size) + 1;
            m_cells = new List<Vector3>[m_sizex * m_sizez];
            for(int i = 0; i < m_cells.Length; i++)
            {
                m_cells[i] = new List<Vector3>();
            }
        }

        public void Clear()
        {
            for(int i = 0; i < m_cells.Length; i++)
            {
                m_cells[i].Clear();
            }
        }
        private void AddToCell(Vector3 pos)
        {
            // Casting truncates toward zero, so points up to one cell below the min still land in
            // index 0; truly negative indices are dropped.
            int ix = (int)((pos.X - m_minx) / m_size);
            if (ix < 0) return;
            int iz = (int)((pos.Z - m_minz) / m_size);
            if (iz < 0) return;
            int idx = ix * m_sizez + iz;
            // Only the flat index is checked, so an ix past the edge can wrap into another
            // column's cells.
            if (idx >= m_cells.Length) return;
            m_cells[idx].Add(pos);
        }
        public void AddSphere(Vector3 pos, float radius)
        {
            // The centre is put in the cell of its own position and of each box corner, so a cell
            // overlapping the sphere at those points can find it. It may appear twice in one cell.
            AddToCell(pos);
            AddToCell(pos + new Vector3(-radius, -radius, -radius));
            AddToCell(pos + new Vector3(radius, -radius, -radius));
            AddToCell(pos + new Vector3(-radius, radius, -radius));
            AddToCell(pos + new Vector3(radius, radius, -radius));
            AddToCell(pos + new Vector3(-radius, -radius, radius));
            AddToCell(pos + new Vector3(radius, -radius, radius));
            AddToCell(pos + new Vector3(-radius, radius, radius));
            AddToCell(pos + new Vector3(radius, radius, radius));
            m_maxradius = Math.Max(m_maxradius, radius);
        }

        /// <summary>
        /// Only the point's own cell is searched, against centres bucketed there.
        /// </summary>
        public bool IsPointInside(Vector3 pos)
        {
            int ix = (int)((pos.X - m_minx) / m_size);
            if (ix < 0) return false;
            int iz = (int)((pos.Z - m_minz) / m_size);
            if (iz < 0) return false;
            int idx = ix * m_sizez + iz;
            if (idx >= m_cells.Length) return false;

            for(int i = 0; i < m_cells[idx].Count; i++)
            {
                float r = Vector3.Distance(pos, m_cells[idx][i]);
                if (r <= m_maxradius) return true;
            }

            return false;
        }
    }
}
