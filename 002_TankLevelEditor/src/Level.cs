/*
 * Holds the level model and reads and writes it as XML. Tanks and walls share LevelItem's indexed
 * point access, which lets the editor select and drag them without knowing their type. LevelList
 * loads levels.xml from the working directory when constructed and writes the whole list back in
 * Save, storing each value in the value attribute of a named child element. Floats travel as
 * integers scaled by 65536, and any missing or unparsable entry falls back to the default of the
 * freshly constructed object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TankLevelEditor
{
    /// <summary>
    /// Points are indexed from 0 to PointCount - 1.
    /// </summary>
    public abstract class LevelItem
    {
        public abstract int PointCount { get; }
        public abstract PointF GetPoint(int idx);
        public abstract void SetPoint(int idx, PointF pt);
    }

    public enum WallType
    {
        Normal,
        Tall,
        HoleShallow,
        HoleDeep
    };

    public class Wall : LevelItem
    {
        public override int PointCount { get { return 2; } }

        /// <summary>
        /// Index 1 is pt2; every other index, including out-of-range ones, is pt1.
        /// </summary>
        public override PointF GetPoint(int idx)
        {
            if (idx == 1) return pt2;
            return pt1;
        }

        public override void SetPoint(int idx, PointF pt)
        {
            if (idx == 1) pt2 = pt;
            else pt1 = pt;
        }

        /// <summary>
        /// Thickness in map units, the same scale as the points.
        /// </summary>
        private float m_thickness = 0.5f;
        private WallType m_type = WallType.Normal;

        public float Thickness
        {
            get { return m_thickness; }
            set { m_thickness = value; }
        }
        public WallType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Public fields rather than properties, so the loader can assign pt1.X in place; the
        /// default is a vertical wall through the map centre from y 4 to y 6.
        /// </summary>
        public PointF pt1 = new PointF(5, 4);
        public PointF pt2 = new PointF(5, 6);
    }

    public enum TankType
    {
        Gun1,
        Gun2,
        Gun3,
        Gun4,
        Gun5
    };

    public class Tank : LevelItem
    {
        public override int PointCount { get { return 1; } }

        /// <summary>
        /// A tank has a single point, so the index is ignored.
        /// </summary>
        public override PointF GetPoint(int idx)
        {
            return pos;
        }

        public override void SetPoint(int idx, PointF pt)
        {
            pos = pt;
        }

        private bool m_fixed_position = false;
        private TankType m_type = TankType.Gun1;
        private int m_bullets = 1;

        public bool FixedPosition
        {
            get { return m_fixed_position; }
            set { m_fixed_position = value; }
        }
        public TankType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        public int Bullets
        {
            get { return m_bullets; }
            // At least one bullet; assigning 0 or a negative value stores 1.
            set { m_bullets = Math.Max(value, 1); }
        }

        public PointF pos = new PointF(5, 5);
    }

    public class Level
    {
        private string m_name = "Untitled";
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Random for every new level and overwritten by the loader when the file holds a
        /// unique_id; the static m_random is initialized before any instance exists.
        /// </summary>
        private int m_unique_id = m_random.Next();
        public int UniqueId
        {
            get { return m_unique_id; }
            set { m_unique_id = value; }
        }

        public List<Wall> walls = new List<Wall>();
        public List<Tank> tanks = new List<Tank>();

        private static Random m_random = new Random();
    }

    public class LevelList
    {
        public List<Level> levels = new List<Level>();

        public LevelList()
        {
            // Each level and item is added before its values are read, so on any exception the
            // list keeps what was parsed so far, and stays empty when the file is missing. A file
            // that can't be read is reported, since a later Save overwrites it.
            try
            {
                XmlDocument doc = new XmlDocument();
                // Without a resolver the document does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load("levels.xml");

                foreach (XmlElement level_elem in doc["levels"].SelectNodes("level"))
                {
                    Level level = new Level();
                    levels.Add(level);

                    // A missing child element keeps the default already set on the new object.
                    level.Name = GetStringValue(level_elem["name"], level.Name);
                    level.UniqueId = GetIntValue(level_elem["unique_id"], level.UniqueId);

                    foreach (XmlElement tank_elem in level_elem.SelectNodes("tank"))
                    {
                        Tank tank = new Tank();
                        level.tanks.Add(tank);

                        tank.pos.X = GetFloatValue(tank_elem["x"], tank.pos.X);
                        tank.pos.Y = GetFloatValue(tank_elem["y"], tank.pos.Y);
                        // Written as 0 or 1; any non-zero value reads as fixed.
                        tank.FixedPosition = (GetIntValue(tank_elem["fixed_position"], tank.FixedPosition ? 1 : 0) != 0);
                        tank.Bullets = GetIntValue(tank_elem["bullets"], tank.Bullets);
                        tank.Type = (TankType)GetIntValue(tank_elem["type"], (int)tank.Type);
                    }

                    foreach (XmlElement wall_elem in level_elem.SelectNodes("wall"))
                    {
                        Wall wall = new Wall();
                        level.walls.Add(wall);

                        wall.pt1.X = GetFloatValue(wall_elem["x1"], wall.pt1.X);
                        wall.pt1.Y = GetFloatValue(wall_elem["y1"], wall.pt1.Y);
                        wall.pt2.X = GetFloatValue(wall_elem["x2"], wall.pt2.X);
                        wall.pt2.Y = GetFloatValue(wall_elem["y2"], wall.pt2.Y);
                        wall.Thickness = GetFloatValue(wall_elem["thickness"], wall.Thickness);
                        wall.Type = (WallType)GetIntValue(wall_elem["type"], (int)wall.Type);
                    }
                }
            }
            catch (FileNotFoundException)
            { }
            catch (Exception e)
            {
                Console.WriteLine(e);
                MessageBox.Show(e.ToString(), "Error loading!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Save()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // Mirrors the layout the constructor reads, so a saved file loads back into the
                // same values.
                XmlElement levels_elem = doc.CreateElement("levels");
                doc.AppendChild(levels_elem);

                foreach (Level l in levels)
                {
                    XmlElement level_elem = doc.CreateElement("level");
                    levels_elem.AppendChild(level_elem);

                    PutValue(level_elem, "name", l.Name);
                    PutValue(level_elem, "unique_id", l.UniqueId);

                    foreach (Tank tank in l.tanks)
                    {
                        XmlElement tank_elem = doc.CreateElement("tank");
                        level_elem.AppendChild(tank_elem);

                        PutValue(tank_elem, "x", tank.pos.X);
                        PutValue(tank_elem, "y", tank.pos.Y);
                        PutValue(tank_elem, "fixed_position", tank.FixedPosition ? 1 : 0);
                        PutValue(tank_elem, "bullets", tank.Bullets);
                        PutValue(tank_elem, "type", (int)tank.Type);
                    }

                    foreach (Wall wall in l.walls)
                    {
                        XmlElement wall_elem = doc.CreateElement("wall");
                        level_elem.AppendChild(wall_elem);

                        PutValue(wall_elem, "x1", wall.pt1.X);
                        PutValue(wall_elem, "y1", wall.pt1.Y);
                        PutValue(wall_elem, "x2", wall.pt2.X);
                        PutValue(wall_elem, "y2", wall.pt2.Y);
                        PutValue(wall_elem, "thickness", wall.Thickness);
                        PutValue(wall_elem, "type", (int)wall.Type);
                    }
                }
                // Overwrites levels.xml in the working directory; failures go to the console and a
                // message box and are not rethrown.
                doc.Save("levels.xml");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                MessageBox.Show(e.ToString(), "Error saving!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the value attribute of the element, or def when the element is null.
        /// </summary>
        private string GetStringValue(XmlElement node, string def)
        {
            if (node == null) return def;
            string ret = node.GetAttribute("value");
            if (ret == null) return def;
            return ret;
        }

        private int GetIntValue(XmlElement node, int def)
        {
            try
            {
                // A null string or non-numeric text makes int.Parse throw, and the catch turns
                // that into the default.
                return int.Parse(GetStringValue(node, null));
            }
            catch
            {
                return def;
            }
        }

        private float GetFloatValue(XmlElement node, float def)
        {
            // The default is converted to fixed point so it comes back unchanged when the entry is
            // missing: 5 becomes 327680 and then 5 again.
            int d = (int)(def * 65536);
            int r = GetIntValue(node, d);
            return r / 65536.0f;
        }

        private void PutValue(XmlElement owner, string name, string val)
        {
            // Each value becomes its own child element named after the field, with the text in a
            // value attribute.
            XmlElement elem = owner.OwnerDocument.CreateElement(name);
            owner.AppendChild(elem);
            elem.SetAttribute("value", val);
        }
        private void PutValue(XmlElement owner, string name, int val)
        {
            PutValue(owner, name, val.ToString());
        }
        private void PutValue(XmlElement owner, string name, float val)
        {
            // Stores 16.16 fixed point, truncated toward zero: 2.5 is written as 163840 and read
            // back as 2.5.
            PutValue(owner, name, (int)(val * 65536));
        }
    }
}
