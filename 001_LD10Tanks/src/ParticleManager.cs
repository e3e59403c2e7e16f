/*
 * Runs a CPU particle system in a fixed array of 10000 slots. SpawnParticles appends randomized
 * particles until the array is full. Update moves each particle by its velocity, counts down its
 * lifetime and fades its alpha near the end. It then packs the survivors to the front in their old
 * order and rewrites vertices, so the first vertex_count entries are the live particles to draw.
 * New particles reach vertices only at the next Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LD10Tanks
{
    public class ParticleManager
    {
        struct Particle
        {
            public Vector3 pos;
            public Vector3 vel;
            public Color color;
            public float lifetime;
            public float fade_start_lifetime;
        }

        public VertexPositionColor[] vertices = new VertexPositionColor[MaxParticles];
        public int vertex_count;
        private const int MaxParticles = 10000;

        private Particle[] m_particles = new Particle[MaxParticles];
        private int m_particle_cnt;


        public void Update(float delta_t)
        {
            int cnt = 0;

            for (int i = 0; i < m_particle_cnt; i++)
            {
                Particle p = m_particles[i];
                p.pos += p.vel * delta_t;
                p.lifetime -= delta_t;

                Color c = p.color;

                if (p.lifetime < p.fade_start_lifetime)
                {
                    // Example: with a lifetime of 2, fading starts at 0.4, and at 0.2 left the
                    // alpha is half the original.
                    byte alpha = (byte)(c.A * (p.lifetime / p.fade_start_lifetime));
                    c = new Color(c.R, c.G, c.B, alpha);
                }

                if (p.lifetime > 0)
                {
                    vertices[cnt] = new VertexPositionColor(p.pos, c);
                    // cnt never passes i, so survivors are packed in place without a second array.
                    m_particles[cnt++] = p;
                }
            }

            m_particle_cnt = cnt;
            this.vertex_count = cnt;
        }

        public void SpawnParticles(Vector3 pos, float radius, float speed,
            float lifetime, int amount, Color color)
        {
            while (amount-- > 0)
            {
                // When the array is full, the rest of the requested amount is dropped without
                // notice.
                if (m_particle_cnt >= m_particles.Length)
                    return;
                Particle p;
                p.pos = pos + RandUnitVector3() * RandFloat(0, radius);
                p.vel = RandUnitVector3() * (speed * RandFloat(0.9f, 1.1f));
                p.color = color;
                // Lifetime varies from 50% to 150% of the request and speed by ±10%, and fading
                // covers the last fifth of each particle's own lifetime.
                p.lifetime = lifetime * RandFloat(0.5f, 1.5f);
                p.fade_start_lifetime = p.lifetime * 0.2f;
                m_particles[m_particle_cnt++] = p;
            }
        }

        private static Vector3 RandUnitVector3()
        {
            Vector3 v;

            // Samples inside the cube from -1 to 1 and rejects near-zero vectors, so Normalize
            // always gets a usable length.
            do
            {
                v.X = RandFloat();
                v.Y = RandFloat();
                v.Z = RandFloat();
            }
            while (v.LengthSquared() < 0.01f);

            v.Normalize();
            return v;
        }

        private static float RandFloat()
        {
            return RandFloat(-1, 1);
        }

        private static float RandFloat(float min, float max)
        {
            // Maps NextDouble's range of 0 inclusive to 1 exclusive onto min inclusive to max
            // exclusive.
            return min + (float)GameMain.random.NextDouble() * (max - min);
        }
    }
}
