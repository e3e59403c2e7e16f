/*
 * Keeps each level's best score, where lower is better, in a dictionary keyed by level id. The
 * constructor loads save.dat from the title location and Save writes it back. The file holds an
 * int32 count followed by that many pairs of an int32 id and a float score. Any I/O error is
 * swallowed, so a missing or short file leaves the map empty or partly filled, and a failed save
 * goes unnoticed. RecordScore changes only memory, so Save must be called to keep the result.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace LD10Tanks
{
    public class Highscores
    {
        private string SaveFilename
        {
            get { return Path.Combine(StorageContainer.TitleLocation, "save.dat"); }
        }

        Dictionary<int, float> m_id_score_map = new Dictionary<int, float>();

        public Highscores()
        {
            try
            {
                using (BinaryReader f = new BinaryReader(File.Open(SaveFilename, FileMode.Open, FileAccess.Read)))
                {
                    int count = f.ReadInt32();

                    for (int i = 0; i < count; i++)
                    {
                        int level_id = f.ReadInt32();
                        float score = f.ReadSingle();
                        // A repeated id overwrites the earlier entry, so the last pair read wins.
                        m_id_score_map[level_id] = score;
                    }

                    f.Close();
                }
            }
            catch { }
        }

        public void Save()
        {
            try
            {
                using (BinaryWriter f = new BinaryWriter(File.Open(SaveFilename, FileMode.Create, FileAccess.Write)))
                {
                    // The count written first is what the constructor reads to know how many pairs
                    // follow.
                    f.Write(m_id_score_map.Count);

                    foreach (int id in m_id_score_map.Keys)
                    {
                        f.Write(id);
                        f.Write(m_id_score_map[id]);
                    }

                    f.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns -1 as a marker meaning no score is stored; RecordScore treats any negative
        /// result as absent.
        /// </summary>
        public float GetLevelScore(int level_id)
        {
            if (!m_id_score_map.ContainsKey(level_id))
                return -1;
            else
                return m_id_score_map[level_id];
        }

        /// <summary>
        /// Returns true whenever the score becomes the level's record: its first one or a lower
        /// one.
        /// </summary>
        public bool RecordScore(int level_id, float score)
        {
            float existing = GetLevelScore(level_id);

            // Example: with 12.5 stored, a score of 10 replaces it and returns true, while 15
            // leaves it and returns false.
            if (existing >= 0)
            {
                if (score < existing)
                {
                    m_id_score_map[level_id] = score;
                    // new highscore
                    return true;
                }
                return false;
            }
            else
            {
                m_id_score_map[level_id] = score;
                // first time record
                return true;
            }
        }
    }
}
