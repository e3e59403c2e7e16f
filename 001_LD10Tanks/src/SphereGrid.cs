/*
 * Indexes spheres on a uniform 2D grid over the XZ plane to test whether a point lies in any of
 * them without scanning all of them. AddSphere copies a sphere into every cell its XZ bounding
 * square overlaps, so IsPointInside only checks the cell that holds the point. Each cell keeps a
 * growable array that Clear empties without freeing.
 */
using System;
using Microsoft.Xna.Framework;

namespace LD10Tanks
{
    public class SphereGrid
    {
        struct Item
        {
            public Vector3 center;
            public float radius2;
        }
        struct Cell
        {
            public Item[] list;
            public int size;
        }

        private Cell[] m_cells;
        private float m_cell_size;
        private int m_cells_x;
        private int m_cells_y;

        private Vector2 m_grid_min;

        public SphereGrid(Vector2 min_xz, Vector2 max_xz, float cell_size)
        {
            m_cell_size = cell_size;
            // Truncating and adding one covers the full range: min 0, max 10 and size 3 give 3 + 1
            // = 4 cells spanning 0 to 12.
            m_cells_x = (int)((max_xz.X - min_xz.X) / cell_size) + 1;
            m_cells_y = (int)((max_xz.Y - min_xz.Y) / cell_size) + 1;
            m_cells = new Cell[m_cells_x * m_cells_y];

            for (int i = 0; i < m_cells.Length; i++)
            {
                // Each cell starts with room for 8 spheres, and AddSphere doubles a full cell's
                // array.
                m_cells[i].list = new Item[8];
            }

            m_grid_min = min_xz;
        }

        public void Clear()
        {
            for (int i = 0; i < m_cells.Length; i++)
            {
                m_cells[i].size = 0;
            }
        }

        public bool IsPointInside(Vector3 pt)
        {
            Point cell = GetPointCell(ref pt);

            // A point outside the grid is reported as not inside even if a sphere reaches it,
            // since spheres are stored only in grid cells.
            if (cell.X < 0 || cell.Y < 0 || cell.X >= m_cells_x || cell.Y >= m_cells_y)
                return false;
            else
            {
                int idx = cell.X + cell.Y * m_cells_x;
                Item[] list = m_cells[idx].list;
                int num = m_cells[idx].size;
                
                for (int i = 0; i < num; i++)
                {
                    // Checking one cell is enough because AddSphere placed every sphere
                    // overlapping this cell into it.
                    if ((pt - list[i].center).LengthSquared() <= list[i].radius2)
                        return true;
                }

                return false;
            }
        }

        public void AddSphere(Vector3 center, float radius)
        {
            Vector2 c1 = new Vector2(center.X - radius, center.Z - radius);
            Vector2 c2 = new Vector2(center.X + radius, center.Z + radius);
            Point cell_min = GetPointCell(c1);
            Point cell_max = GetPointCell(c2);

            for (int y = cell_min.Y; y <= cell_max.Y; y++)
            {
                // Out-of-range rows and columns are skipped, so a sphere partly outside the grid
                // is stored only in its in-range cells.
                if (y < 0 || y >= m_cells_y)
                    continue;
                
                for (int x = cell_min.X; x <= cell_max.X; x++)
                {
                    if (x < 0 || x >= m_cells_x)
                        continue;

                    int idx = x + y * m_cells_x;
                    Item[] list = m_cells[idx].list;
                    int pos = m_cells[idx].size;
                    if (pos >= list.Length)
                    {
                        Item[] rep = new Item[list.Length * 2];
                        Array.Copy(list, rep, list.Length);
                        list = rep;
                        m_cells[idx].list = list;
                    }
                    list[pos].center = center;
                    list[pos].radius2 = radius * radius;
                    m_cells[idx].size = pos + 1;
                }
            }
        }

        private Point GetPointCell(Vector2 pt)
        {
            // The cast truncates toward zero, so an offset between -m_cell_size and 0 still maps
            // to index 0 rather than -1.
            return new Point((int)((pt.X - m_grid_min.X) / m_cell_size),
                (int)((pt.Y - m_grid_min.Y) / m_cell_size));
        }
        private Point GetPointCell(ref Vector3 pt)
        {
            // The grid's Y coordinate corresponds to world Z.
            return new Point((int)((pt.X - m_grid_min.X) / m_cell_size),
                (int)((pt.Z - m_grid_min.Y) / m_cell_size));
        }
    }
}
