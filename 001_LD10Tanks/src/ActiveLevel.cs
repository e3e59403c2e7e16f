/*
 * Runs one playable level. Reset copies a level's tanks, and Revert rebuilds the terrain as a
 * solid field and an exclusion field, then has BackgroundCubes mesh it. StartSimulation fires one
 * tank. Update moves the bullets, carves a crater wherever a bullet enters the terrain, and fires
 * any tank a bullet reaches, so shots chain from tank to tank. Each crater marks the mesh dirty,
 * and a new mesh job starts only once no job is pending; Vertices and Triangles return the lists
 * held by BackgroundCubes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace LD10Tanks
{
    public class ActiveLevel
    {
        const float GroundDepth = 1.0f;
        const float GameXZSize = 10.0f;

        const float CellSize = 0.19f;
        const float HeightNormal = 0.4f;
        const float HeightTall = 0.65f;
        const float BulletSpeed = 3.0f;
        const float BulletExplosionRadius = 0.3f;
        EvalLevel m_level;
        BackgroundCubes m_tri_gen;
        bool m_tri_gen_dirty;

        ParticleManager m_particle_mgr;

        public string name = "";
        public int unique_id;
        public List<Tank> tanks = new List<Tank>();
        public List<Bullet> bullets = new List<Bullet>();

        public FastList<VertexPositionNormalColor> Vertices
        {
            get
            {
                return m_tri_gen.vertices;
            }
        }

        public FastList<int> Triangles
        {
            get
            {
                return m_tri_gen.triangles;
            }
        }

        bool m_simulating;  
        float m_simulation_time;

        public bool SimulationStarted
        {
            get
            {
                return m_simulating;
            }
        }

        public float SimulationTime
        {
            get
            {
                return m_simulation_time;
            }
        }

        /// <summary>
        /// This is false before StartSimulation, even when no bullets exist.
        /// </summary>
        public bool SimulationFinished
        {
            get
            {
                // nothing particular simulated, just bullets
                return SimulationStarted && bullets.Count == 0;
            }
        }

        /// <summary>
        /// A finished chain still leaves the level unsolved while any tank has unfired bullets.
        /// With no tanks, this is true as soon as the simulation finishes.
        /// </summary>
        public bool LevelDone
        {
            get
            {
                if (!SimulationFinished)
                    return false;

                for (int ii = 0; ii < tanks.Count; ii++)
                {
                    Tank t = tanks[ii];
                    if (t.fired < t.bullets)
                        return false;
                } 

                return true;
            }
        }

        public ActiveLevel(ParticleManager particle_mgr)
        {
            m_particle_mgr = particle_mgr;

            float y_min = -GroundDepth;
            float y_max = 1.0f;

            float size = GameXZSize;

            m_level = new EvalLevel();

            // The meshing grid reaches 0.57 past the 10 by 10 playfield and past the y range of -1
            // to 1 on every side.
            MarchingCubes generator = new MarchingCubes(new BoundingBox(
                new Vector3(-size * 0.5f - 0.57f, y_min - 0.57f, -size * 0.5f - 0.57f),
                new Vector3( size * 0.5f + 0.57f, y_max + 0.57f,  size * 0.5f + 0.57f)), CellSize);

            m_tri_gen = new BackgroundCubes(generator);
        }

        public void Quit()
        {
            m_tri_gen.Close();
        }

        /// <summary>
        /// Each tank is rebuilt with new Tank(t), so the tanks list holds its own Tank instances
        /// rather than those in level.tanks.
        /// </summary>
        public void Reset(GameLevel level)
        {
            name = level.name;
            unique_id = level.unique_id;

            tanks.Clear();
            foreach (Tank t in level.tanks)
            {
                tanks.Add(new Tank(t));
            }

            Revert(level);
        }

        /// <summary>
        /// Revert keeps the current tanks and name and only calls Reset on each tank, so it replays
        /// the same setup after a run.
        /// </summary>
        public void Revert(GameLevel level)
        {
            m_level.Clear();

            // level exactly what is size
            float y_min = -GroundDepth;
            float size = GameXZSize; // 10
            // The ground slab spans -5 to 5 in x and z and -1 to 0 in y, so the playing surface is
            // at y = 0.
            m_level.FieldSolid.AddBox(new BoundingBox(
                    new Vector3(-size * 0.5f, y_min,     -size * 0.5f),
                    new Vector3(size * 0.5f, 0, size * 0.5f)));

            // y_min + CellSize is -1 + 0.19 = -0.81, one cell above the bottom of the slab.
            m_level.StartPoints.Add(new Vector3(0, y_min + CellSize, 0));

            EvalField field;
            float shift, height;
            foreach (Wall a_wall in level.walls)
            {
                field = null; // no effect
                shift = 0.0f;
                height = 0.0f;
                // Walls sit on the ground: Normal spans y 0 to 0.4 and Tall spans y 0 to 0.65.
                // Holes are 1.15-high exclusion boxes. Shallow is centred at 0.175 and spans -0.4
                // to 0.75, and Deep spans -0.65 to 0.5, cutting the ground 0.4 or 0.65 deep. Other
                // types leave field null and are skipped.
                switch (a_wall.type)
                {
                    case WallType.Normal: 
                        field = m_level.FieldSolid;
                        height = HeightNormal;
                        shift = height * 0.5f;
                        break;
                    case WallType.Tall: 
                        field = m_level.FieldSolid;
                        height = HeightTall;
                        shift = height * 0.5f;
                        break;
                    case WallType.HoleShallow:
                        field = m_level.FieldExclude;
                        height = 1.15f;
                        shift = -0.4f + height * 0.5f;
                        break;
                    case WallType.HoleDeep:
                        field = m_level.FieldExclude;
                        height = 1.15f;
                        shift = -0.65f + height * 0.5f;
                        break;
                }
                if (field != null)
                    AddWall(field, shift, height, a_wall.pos1, a_wall.pos2, a_wall.thickness);
            }

            // Tanks are reset after the job starts. The dirty flag is then cleared, because this
            // job already covers the current fields.
            m_tri_gen.StartJob(m_level);

            bullets.Clear();
            m_simulating = false;
            m_simulation_time = 0;

            for (int ii = 0; ii < tanks.Count; ii++)
                tanks[ii].Reset();

            m_tri_gen.SyncJob();
            m_tri_gen_dirty = false;
        }

        /// <summary>
        /// Repeat calls are ignored. The first tank fires at once, so bullets exist before the next
        /// Update.
        /// </summary>
        public void StartSimulation(int start_tank)
        {
            if (m_simulating)
                return;

            m_simulating = true;
            FireTank(start_tank);
        }

        public void Update(float delta_t)
        {


            // A job that has finished is synced on the next Update instead of waiting for a
            // blocking sync.
            if (m_tri_gen.JobStarted && !m_tri_gen.JobRunning)
            {
                // sync as soon as possible => no drops in fps
                m_tri_gen.SyncJob();
            }

            // Craters gather in the fields while a job is pending, and one later job covers all of
            // them.
            if (m_tri_gen_dirty && !m_tri_gen.JobStarted)
            {
                m_tri_gen.StartJob(m_level);
                m_tri_gen_dirty = false;
            }

            // untimed simulations (ex: level editor) can have start never called
            if (!SimulationStarted || SimulationFinished)
                return;

            m_simulation_time += delta_t;

            // The index advances only for a kept bullet, because RemoveAt shifts the next bullet
            // into slot ii.
            for (int ii = 0; ii < bullets.Count; )
            {
                Bullet b = bullets[ii];
                bool remove = false;
                // At 3 units per second, a step of 0.016 s moves a bullet 0.048 along dir.
                b.pos = b.pos + b.dir * (delta_t * BulletSpeed);

                // A bullet inside the terrain removes a 0.3-radius sphere of terrain, spawns
                // debris and is consumed. It also marks the mesh for rebuilding.
                if (m_level.IsInside(ref b.pos))
                {
                    m_level.FieldExclude.AddSphere(b.pos, BulletExplosionRadius);

                    m_particle_mgr.SpawnParticles(b.pos,
                        BulletExplosionRadius,
                        BulletExplosionRadius,
                        1.5f, 500, new Color(58, 71, 24, 250));

                    remove = true;
                    m_tri_gen_dirty = true;
                }
                if (!remove)
                {
                    // test explosion detonation 
                    int tank_hit = GetTankIdx(b.pos, b.owner_tank, BulletExplosionRadius);
                    if (tank_hit != -1)
                    {
                        FireTank(tank_hit);
                        remove = true;
                    }
                }

                if (!remove)
                {
                    // tank did not hit, remove bullet if left "safe" area of game
                    const float BoundsLenX = 11f;
                    const float BoundsLenZ = 11f;

                    // The bounds are ±5.5, which is 0.5 past the field edge at ±5.
                    if (b.pos.X < -BoundsLenX * 0.5f || b.pos.Z < -BoundsLenZ * 0.5f
                        || b.pos.X > BoundsLenX * 0.5f || b.pos.Z > BoundsLenZ * 0.5f)
                    {
                        remove = true;
                    }
                }

                if (remove)
                {
                    bullets.RemoveAt(ii);
                }
                else
                    ii++;

            }
        }

        // radius
        public int GetTankIdx(Vector3 world_pos, int ignore_tank, float dist)
        {
            // The distance is measured in the XZ plane only, and the first tank in range wins.
            // Passing -1 checks every tank. For example, a bullet at (1, 0.2, 0) and a tank at
            // (1.2, 0) give 0.04 ≤ 0.09, which is a hit.
            float dist_sq = dist * dist;
            Vector2 p2d = new Vector2(world_pos.X, world_pos.Z);
            for (int ii = 0; ii < tanks.Count; ii++)
            {
                if (ii == ignore_tank)
                    continue;

                float test_sq = (p2d - tanks[ii].pos).LengthSquared();

                if (test_sq <= dist_sq)
                    return ii;
            }

            return -1;
        }

        public bool TankIntersectsTanks(int idx)
        {
            // Two tanks overlap when their XZ centres are 0.6 or less apart, which is a squared
            // distance of 0.36.
            const float TankMin = BulletExplosionRadius;
            const float TankMax = TankMin * 2;

            float dist_sq = TankMax * TankMax;
            Tank a = tanks[idx];
            for (int ii = 0; ii < tanks.Count; ii++)
            {
                if (ii == idx)
                    continue;

                Tank b = tanks[ii];
                if ((b.pos - a.pos).LengthSquared() <= dist_sq)
                    return true;
            }

            return false;
        }

        private void FireTank(int tank_idx)
        {
            // A -1 from GetTankIdx lands here and is ignored. An emptied tank does nothing, which
            // ends the chain.
            if (tank_idx < 0)
                return;
            Tank t = tanks[tank_idx];

            if (t.fired >= t.bullets)
                return;

            Vector3 gun_end = t.GunPos3D;
            // Every gun fires from the shared GunPos3D. The muzzle puff sits 0.4 further along
            // that gun's direction.
            for (int gg = 0; gg < t.GunCount; gg++)
            {
                Vector3 gun_dir = t.GetGunDir(gg);
                bullets.Add(new Bullet(gun_end, gun_dir, tank_idx));

                m_particle_mgr.SpawnParticles(gun_end + gun_dir * HeightNormal, 
                    0.1f,
                    0.1f, 
                    0.5f, 50, new Color(48, 61, 14, 150));
            }

            // One shot uses one bullet, whatever GunCount is.
            t.fired++;
        }

        void AddWall(EvalField dest, float y, float height, Vector2 pt1, Vector2 pt2, float thickness)
        {
            // The box is centred on the segment midpoint at height y and oriented along pt1 to
            // pt2, with world up. For example, (0,0) to (2,0) gives a centre of (1, y, 0) and a
            // length of 2.
            Vector3 dir = new Vector3(pt2.X, 0, pt2.Y) - new Vector3(pt1.X, 0, pt1.Y);
            Vector3 false_up = new Vector3(0, 1, 0);

            Vector2 ctr = Vector2.Lerp(pt1, pt2, 0.5f);
            Vector3 pos = new Vector3(ctr.X, y, ctr.Y);
            float length = dir.Length();
            float wall_height = Math.Abs(height);
            dest.AddBox(pos, dir, false_up, length, wall_height, thickness);
        }

    }
}
