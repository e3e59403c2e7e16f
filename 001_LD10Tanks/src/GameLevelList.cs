/*
 * Loads every level element of Content/levels.xml, under the title location, into GameLevel
 * objects with their tanks and walls. Values come from the value attribute of named child elements
 * and are parsed as integers. Coordinates are 16.16 fixed point shifted by -5, and each wall's
 * collision frame is computed as soon as its fields are set.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace LD10Tanks
{
    public class GameLevelList
    {
        public List<GameLevel> levels = new List<GameLevel>();

        public GameLevelList()
        {
            XmlDocument _doc = new XmlDocument();
            // A null resolver stops the document from fetching external resources such as a DTD.
            _doc.XmlResolver = null;
            _doc.Load(Path.Combine(Path.Combine(StorageContainer.TitleLocation, "Content"), "levels.xml"));

            foreach (XmlElement _node in _doc["levels"].SelectNodes("level"))
            {
                GameLevel _lvl = new GameLevel();
                levels.Add(_lvl);

                _lvl.name = GetStringValue(_node["name"], _lvl.name);
                _lvl.unique_id = GetIntValue(_node["unique_id"], _lvl.unique_id);

                foreach (XmlElement _tank in _node.SelectNodes("tank"))
                {
                    Tank tnk = new Tank();
                    _lvl.tanks.Add(tnk);

                    // Example: a stored 327680 becomes 327680 / 65536 = 5.0, and subtracting 5
                    // places it at 0.
                    tnk.pos.X = GetFloatValue(_tank["x"], 0) - 5.0f;
                    tnk.pos.Y = GetFloatValue(_tank["y"], 0) - 5.0f;
                    tnk.fixed_pos = GetIntValue(_tank["fixed_position"], 0) != 0;
                    tnk.bullets = GetIntValue(_tank["bullets"], tnk.bullets);
                    tnk.type = (TankType)GetIntValue(_tank["type"], 0);
                }

                foreach (XmlElement _wall in _node.SelectNodes("wall"))
                {
                    Wall wal = new Wall();
                    _lvl.walls.Add(wal);

                    wal.pos1.X = GetFloatValue(_wall["x1"], 0) - 5.0f;
                    wal.pos1.Y = GetFloatValue(_wall["y1"], 0) - 5.0f;
                    wal.pos2.X = GetFloatValue(_wall["x2"], 0) - 5.0f;
                    wal.pos2.Y = GetFloatValue(_wall["y2"], 0) - 5.0f;
                    wal.thickness = GetFloatValue(_wall["thickness"], 0);
                    wal.type = (WallType)GetIntValue(_wall["type"], 0);
                    // This call must come after pos1, pos2 and thickness are set, because the
                    // collision frame is derived from them.
                    wal.PrecalcCollisions();
                }
            }
        }

        private string GetStringValue(XmlElement node, string def)
        {
            if (node == null) return def;
            string str = node.GetAttribute("value");
            if (str == null) return def;
            return str;
        }
        private int GetIntValue(XmlElement node, int def)
        {
            try
            {
                // A missing element passes null to int.Parse, which throws, as do non-integer or
                // out-of-range text. The catch returns def in each case.
                return int.Parse(GetStringValue(node, null));
            }
            catch
            {
                return def;
            }
        }
        private float GetFloatValue(XmlElement node, float def)
        {
            // The default is scaled the same way, so the division below gives it back for any
            // value that 16.16 can represent.
            int fd = (int)(def * (1 << 16));
            int v = GetIntValue(node, fd);
            return (float)v / (1 << 16);
        }
    }
}
