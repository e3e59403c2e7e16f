/*
 * Describes a solid region as a union of spheres, oriented boxes and linearly tapered cylinders,
 * and answers whether a point lies inside it. The Add methods store precomputed shape data in
 * three lists. IsInside tests spheres first, then boxes, then cylinders, and returns on the first
 * hit. Once InitSphereGrid has been called, sphere tests go through a SphereGrid instead of the
 * list, and AddSphere, Clear and CopyFrom keep that grid in step with m_spheres.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LD10Tanks
{
    public class EvalField
    {
        public struct SphereInfo
        {
            public Vector3 pos;
            public float radius;
            public float radius2;
        }
        public struct BoxInfo
        {
            public Vector3 center;
            public Vector3 axis_x;
            public Vector3 axis_y;
            public Vector3 axis_z;
            public Vector3 size;
        }
        public struct CylinderInfo
        {
            public Vector3 pt1;
            public Vector3 pt2;
            public Vector3 dir;
            /// <summary>
            /// This is the squared length of dir, the divisor that turns a projection onto dir into
            /// a 0..1 parameter along the segment. It must be non-zero, so pt1 and pt2 must differ.
            /// </summary>
            public float len2;
            public float radius1;
            public float radius2;
            public bool capsule; // round the edges of the cylinder
        }

        private SphereGrid m_sphere_grid;
        private List<SphereInfo> m_spheres = new List<SphereInfo>();
        private List<BoxInfo> m_boxes = new List<BoxInfo>();
        private List<CylinderInfo> m_cylinders = new List<CylinderInfo>();

        public EvalField()
        {
        }

        public void Clear()
        {
            m_spheres.Clear();
            m_boxes.Clear();
            m_cylinders.Clear();
            if (m_sphere_grid != null) m_sphere_grid.Clear();
        }
        public void CopyFrom(EvalField field)
        {
            Clear();
            m_spheres.AddRange(field.m_spheres);
            m_boxes.AddRange(field.m_boxes);
            m_cylinders.AddRange(field.m_cylinders);
            // Only this field's own grid is refilled; the source's grid is not read, and a field
            // without a grid stays without one.
            if(m_sphere_grid != null)
            {
                for(int i = 0; i < m_spheres.Count; i++)
                {
                    m_sphere_grid.AddSphere(m_spheres[i].pos, m_spheres[i].radius);
                }
            }
        }
        public void InitSphereGrid(Vector2 min_xz, Vector2 max_xz, float cell_size)
        {
            // Spheres that already exist are inserted now and later ones go in through AddSphere,
            // so the grid may be created before or after spheres are added.
            m_sphere_grid = new SphereGrid(min_xz, max_xz, cell_size);
            for(int i = 0; i < m_spheres.Count; i++)
            {
                m_sphere_grid.AddSphere(m_spheres[i].pos, m_spheres[i].radius);
            }
        }

        public void AddSphere(Vector3 pos, float radius)
        {
            SphereInfo info;
            info.pos = pos;
            info.radius = radius;
            info.radius2 = radius * radius;
            m_spheres.Add(info);

            if (m_sphere_grid != null) m_sphere_grid.AddSphere(pos, radius);
        }
        public void AddBox(BoundingBox box)
        {
            BoxInfo info;
            info.center = (box.Min + box.Max) * 0.5f;
            info.axis_x = new Vector3(1, 0, 0);
            info.axis_y = new Vector3(0, 1, 0);
            info.axis_z = new Vector3(0, 0, 1);
            info.size = (box.Max - box.Min) * 0.5f;
            m_boxes.Add(info);
        }
        public void AddBox(Vector3 center, Vector3 dir, Vector3 up,
            float size_dir, float size_up, float size_side)
        {
            BoxInfo info = new BoxInfo();
            info.center = center;
            info.axis_x = dir;
            info.axis_x.Normalize();
            // dir and up must not be parallel, or this cross product is zero. Because axis_x and
            // axis_y are unit length and perpendicular, axis_z comes out unit length.
            info.axis_y = Vector3.Cross(dir, up);
            info.axis_y.Normalize();
            info.axis_z = Vector3.Cross(info.axis_x, info.axis_y);
            // Full lengths are halved into half extents; size_side pairs with axis_y and size_up
            // pairs with axis_z, matching the order in which the axes were built.
            info.size = new Vector3(size_dir * 0.5f, size_side * 0.5f, size_up * 0.5f);
            m_boxes.Add(info);
        }
        public void AddCylinder(Vector3 pt1, Vector3 pt2, float radius1, float radius2)
        {
            AddCylinder(pt1, pt2, radius1, radius2, false);
        }
        public void AddCylinder(Vector3 pt1, Vector3 pt2, float radius1, float radius2,
            bool capsule)
        {
            CylinderInfo info = new CylinderInfo();
            info.pt1 = pt1;
            info.pt2 = pt2;
            info.dir = pt2 - pt1;
            info.len2 = info.dir.LengthSquared();
            info.radius1 = radius1;
            info.radius2 = radius2;
            info.capsule = capsule;
            m_cylinders.Add(info);
        }
        public bool IsInside(ref Vector3 pt)
        {
            if(m_sphere_grid != null)
            {
                // With a grid, only spheres that overlap the grid's XZ range can be found; without
                // one, every sphere is tested.
                if (m_sphere_grid.IsPointInside(pt)) return true;
            }
            else
            {
                for (int i = 0; i < m_spheres.Count; i++)
                {
                    Vector3 d = pt - m_spheres[i].pos;
                    if (d.LengthSquared() <= m_spheres[i].radius2) return true;
                }
            }
            for (int i = 0; i < m_boxes.Count; i++)
            {
                Vector3 d = pt - m_boxes[i].center;
                // Projecting the offset onto each box axis gives the point's local coordinates.
                // The point is inside when each magnitude is within its half extent, boundary
                // included.
                float dx = Math.Abs(Vector3.Dot(d, m_boxes[i].axis_x));
                float dy = Math.Abs(Vector3.Dot(d, m_boxes[i].axis_y));
                float dz = Math.Abs(Vector3.Dot(d, m_boxes[i].axis_z));

                if(dx <= m_boxes[i].size.X &&
                    dy <= m_boxes[i].size.Y &&
                    dz <= m_boxes[i].size.Z)
                {
                    return true;
                }
            }
            for(int i = 0; i < m_cylinders.Count; i++)
            {
                // tp equals dot(pt - pt1, dir) / len2: it is 0 at pt1, 1 at pt2, and outside that
                // range beyond the ends.
                float tp = -Vector3.Dot(m_cylinders[i].pt1 - pt, m_cylinders[i].dir) / m_cylinders[i].len2;
                if(tp < 0 || tp > 1)
                {
                    // Beyond the ends only a capsule counts, using a sphere at the nearer end
                    // point with that end's radius; a plain cylinder is flat there.
                    if(m_cylinders[i].capsule)
                    {
                        float cap_r;
                        Vector3 cap_p;
                        if(tp < 0)
                        {
                            cap_r = m_cylinders[i].radius1;
                            cap_p = m_cylinders[i].pt1;
                        }
                        else
                        {
                            cap_r = m_cylinders[i].radius2;
                            cap_p = m_cylinders[i].pt2;
                        }
                        if ((pt - cap_p).LengthSquared() <= cap_r * cap_r) return true;
                    }
                }
                else
                {
                    // The radius varies linearly from radius1 to radius2. Example: pt1 (0,0,0),
                    // pt2 (0,2,0), radii 1 and 0, and point (0.3,1,0) give tp 0.5, r 0.5 and axis
                    // point (0,1,0). The squared distance is 0.09, which is at most 0.25, so the
                    // point is inside.
                    float r = ((1.0f-tp) * m_cylinders[i].radius1 + tp * m_cylinders[i].radius2);
                    Vector3 p = m_cylinders[i].pt1 + tp * m_cylinders[i].dir;
                    if( (pt-p).LengthSquared() <= r * r) return true;
                }
            }
            return false;
        }
    }
}
