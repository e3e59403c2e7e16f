/*
 * Draws a level as a square view scaled from a 0..10 map and lets the left mouse button select
 * tanks and walls and drag their points. Painting converts model coordinates to pixels through
 * MapToScreen, while dragging converts pixel deltas back through ScreenToMap, both scaled by
 * AreaSize. MouseDown either starts dragging a point of the selected item or picks the nearest hit
 * item, MouseMove moves the grabbed point, and MouseUp ends the drag. Assigning a new level or
 * selection raises the matching event and repaints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TankLevelEditor
{
    /// <summary>
    /// Signature shared by both editor events; the argument is the new level or the new active
    /// item, either of which may be null.
    /// </summary>
    public delegate void ItemCallback(Object item);

    public partial class LevelEditor : UserControl
    {
        /// <summary>
        /// Level being drawn and edited; while it is null the view is an empty dark-gray square and
        /// clicks select nothing.
        /// </summary>
        private Level m_level;
        /// <summary>
        /// Selected tank or wall, drawn in yellow; only this item's points can be dragged.
        /// </summary>
        private LevelItem m_active_item;

        private ItemCallback m_level_changed;
        public event ItemCallback LevelChangedEvent
        {
            // Handlers are combined by hand into the private delegate that the setters invoke, so
            // a null field means there are no subscribers.
            add { m_level_changed = m_level_changed + value; }
            remove { m_level_changed = m_level_changed - value; }
        }

        private ItemCallback m_active_item_changed;
        public event ItemCallback ActiveItemChangedEvent
        {
            add { m_active_item_changed = m_active_item_changed + value; }
            remove { m_active_item_changed = m_active_item_changed - value; }
        }

        private enum MouseMode
        {
            None,
            DraggingItemPoint
        };
        /// <summary>
        /// Becomes DraggingItemPoint only when MouseDown lands on a point of the active item, and
        /// returns to None on left-button release.
        /// </summary>
        private MouseMode m_mouse_mode = MouseMode.None;
        /// <summary>
        /// Last pointer position; MouseMove moves the dragged point by the difference from it and
        /// then updates it.
        /// </summary>
        private int m_mouse_x;
        private int m_mouse_y;
        /// <summary>
        /// Index of the dragged point as passed to GetPoint and SetPoint: 0 for a tank, 0 or 1 for
        /// a wall.
        /// </summary>
        private int m_mouse_drag_idx;

        /// <summary>
        /// Side in pixels of the square drawing area: the smaller client dimension, at least 1 so
        /// ScreenToMap never divides by zero. For a 375x315 control it is 315.
        /// </summary>
        private int AreaSize
        {
            get { return Math.Max(Math.Min(ClientSize.Width, ClientSize.Height), 1); }
        }

        public Level EditLevel
        {
            get { return m_level; }
            set
            {
                // Reassigning the same level raises no events and does not repaint.
                if (m_level == value) return;
                // The selection is cleared first, so listeners see the active-item change before
                // the level change and no item from the old level stays selected.
                ActiveItem = null;
                m_level = value;
                if (m_level_changed != null) m_level_changed(m_level);
                Invalidate();
            }
        }

        public LevelItem ActiveItem
        {
            get { return m_active_item; }
            set
            {
                if (m_active_item == value) return;
                m_active_item = value;
                if (m_active_item_changed != null) m_active_item_changed(m_active_item);
                Invalidate();
            }
        }

        public LevelEditor()
        {
            InitializeComponent();
        }

        private void LevelEditor_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.Gray);

            int size = AreaSize;

            if (EditLevel == null)
            {
                g.FillRectangle(Brushes.DarkGray, 0, 0, size, size);
            }
            else
            {
                g.FillRectangle(Brushes.Black, 0, 0, size, size);

                foreach (Tank tank in EditLevel.tanks)
                {
                    bool active = tank == ActiveItem;

                    PointF pt = MapToScreen(tank.pos);
                    // Tanks are drawn as circles one map unit wide; at AreaSize 300 the radius is
                    // 15 pixels.
                    float r = MapToScreen(0.5f);

                    Brush brush = Brushes.Gray;
                    if (tank.FixedPosition) brush = Brushes.Red;
                    // Yellow for the selection takes precedence over red for a fixed tank.
                    if (active) brush = Brushes.Yellow;

                    Pen p = new Pen(brush);

                    g.DrawEllipse(p, pt.X - r, pt.Y - r, r * 2, r * 2);
                    p.Dispose();

                    g.FillRectangle(brush, pt.X - 2, pt.Y - 2, 4, 4);
                }

                foreach (Wall wall in EditLevel.walls)
                {
                    bool active = wall == ActiveItem;

                    PointF end1 = MapToScreen(wall.pt1);
                    PointF end2 = MapToScreen(wall.pt2);
                    // Half the wall thickness in pixels; the default 0.5 at AreaSize 300 gives
                    // 7.5.
                    float d = MapToScreen(wall.Thickness) * 0.5f;

                    // For wall direction (dx, dy) the perpendicular is (-dy, dx); once normalized
                    // it offsets both ends by half the thickness to outline the wall as a
                    // rectangle. A wall from (0,0) to (30,0) pixels gives (0,1).
                    float vx = -(end2.Y - end1.Y);
                    float vy = end2.X - end1.X;
                    float m = (float)Math.Sqrt(vx * vx + vy * vy);
                    // Ends closer than 0.01 pixels have no usable direction, so the offset is
                    // zeroed and the outline collapses to a single segment.
                    if (m > 0.01f)
                    {
                        vx /= m;
                        vy /= m;
                    }
                    else
                    {
                        vx = 0;
                        vy = 0;
                    }

                    Brush brush = Brushes.Gray;
                    if (wall.Type == WallType.HoleShallow || wall.Type == WallType.HoleDeep) brush = Brushes.Blue;
                    if (active) brush = Brushes.Yellow;

                    Pen p = new Pen(brush);

                    // The first two lines are the end caps, the last two the long sides.
                    g.DrawLine(p, end1.X - vx * d, end1.Y - vy * d, end1.X + vx * d, end1.Y + vy * d);
                    g.DrawLine(p, end2.X - vx * d, end2.Y - vy * d, end2.X + vx * d, end2.Y + vy * d);
                    g.DrawLine(p, end1.X - vx * d, end1.Y - vy * d, end2.X - vx * d, end2.Y - vy * d);
                    g.DrawLine(p, end1.X + vx * d, end1.Y + vy * d, end2.X + vx * d, end2.Y + vy * d);
                    p.Dispose();

                    g.FillRectangle(brush, end1.X - 2, end1.Y - 2, 4, 4);
                    g.FillRectangle(brush, end2.X - 2, end2.Y - 2, 4, 4);
                }
            }
        }

        private void LevelEditor_Resize(object sender, EventArgs e)
        {
            // The map scale depends on the client size, so the whole view has to be redrawn.
            Invalidate();
        }

        /// <summary>
        /// Returns the pixel distance to the first point of the item that lies within 10 pixels of
        /// the mouse, with its index in pt_idx, or -1 with pt_idx -1 when no point is that close.
        /// Point order decides, not which point is nearest.
        /// </summary>
        private float MouseDistToItem(LevelItem item, int mx, int my, out int pt_idx)
        {
            pt_idx = -1;
            int c = 0;
            while (c < item.PointCount)
            {
                PointF pt = MapToScreen(item.GetPoint(c));
                float dx = pt.X - mx;
                float dy = pt.Y - my;
                float d = (float)Math.Sqrt(dx * dx + dy * dy);
                if (d <= 10)
                {
                    pt_idx = c;
                    return d;
                }
                c = c + 1;
            }
            return -1;
        }

        private float MapToScreen(float xy)
        {
            // Map coordinates 0..10 span AreaSize pixels; with AreaSize 300, 2.5 becomes 75.
            return xy / 10 * AreaSize;
        }
        private PointF MapToScreen(PointF pt)
        {
            return new PointF(MapToScreen(pt.X), MapToScreen(pt.Y));
        }

        private float ScreenToMap(float xy)
        {
            // Inverse of MapToScreen; with AreaSize 300, a 30-pixel move becomes 1 map unit.
            return xy / AreaSize * 10;
        }
        private PointF ScreenToMap(PointF pt)
        {
            return new PointF(ScreenToMap(pt.X), ScreenToMap(pt.Y));
        }

        private void LevelEditor_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_mouse_x = e.X;
                m_mouse_y = e.Y;

                // if item is already selected check dragging first
                if (ActiveItem != null)
                {
                    int p = -1;
                    // Points of the selected item are tested before all others, so they can be
                    // grabbed even where items overlap.
                    if (MouseDistToItem(ActiveItem, e.X, e.Y, out p) >= 0)
                    {
                        m_mouse_mode = MouseMode.DraggingItemPoint;
                        m_mouse_drag_idx = p;
                        Invalidate();
                        return;
                    }
                }

                if (EditLevel == null) return;

                // find closest item
                LevelItem closest = null;
                float closest_dist = 0;
                foreach (Tank t in EditLevel.tanks)
                {
                    int p = -1;
                    float d = MouseDistToItem(t, e.X, e.Y, out p);
                    if (d < 0) continue;
                    // Strict less-than keeps the first of equally near hits, so tanks beat walls
                    // and earlier items beat later ones.
                    if (closest == null || d < closest_dist)
                    {
                        closest = t;
                        closest_dist = d;
                    }
                }
                foreach (Wall w in EditLevel.walls)
                {
                    int p = -1;
                    float d = MouseDistToItem(w, e.X, e.Y, out p);
                    if (d < 0) continue;
                    if (closest == null || d < closest_dist)
                    {
                        closest = w;
                        closest_dist = d;
                    }
                }
                // A click that hits nothing sets null and deselects; picking an item does not
                // start a drag, so moving it needs a second press.
                ActiveItem = closest;
            }
        }

        private void LevelEditor_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_mouse_mode = MouseMode.None;
            }
        }

        private void LevelEditor_MouseMove(object sender, MouseEventArgs e)
        {
            // The delta is taken and the stored position updated on every move, dragging or not,
            // so a drag starts from the press position.
            int rdx = e.X - m_mouse_x;
            int rdy = e.Y - m_mouse_y;

            m_mouse_x = e.X;
            m_mouse_y = e.Y;
            if (m_mouse_mode == MouseMode.DraggingItemPoint && ActiveItem != null)
            {
                // PointF is a struct, so GetPoint yields a copy and the change only reaches the
                // item through SetPoint.
                PointF pt = ActiveItem.GetPoint(m_mouse_drag_idx);

                pt.X += ScreenToMap(rdx);
                pt.Y += ScreenToMap(rdy);

                // Keeps the dragged point inside the 0..10 map square.
                if (pt.X < 0) pt.X = 0;
                if (pt.Y < 0) pt.Y = 0;
                if (pt.X > 10) pt.X = 10;
                if (pt.Y > 10) pt.Y = 10;

                ActiveItem.SetPoint(m_mouse_drag_idx, pt);
                Invalidate();
            }
        }

    }
}
