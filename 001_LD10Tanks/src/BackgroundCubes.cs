/*
 * Builds a marching-cubes mesh on a worker thread, using two auto-reset events as a handshake.
 * StartJob first waits for any earlier job, copies the level into a private EvalLevel so the
 * caller may keep changing its own, then wakes the worker. SyncJob blocks until the worker signals
 * done, then copies the generator's vertices and triangles into the public lists, so read those
 * lists only after SyncJob. Close waits for any job, sets the exit flag and wakes the worker so
 * Run returns.
 */
using System.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace LD10Tanks
{
    public class BackgroundCubes
    {
        /// <summary>
        /// Stays true from StartJob until SyncJob has taken the results.
        /// </summary>
        private volatile bool m_job_started;
        /// <summary>
        /// The worker clears this as soon as Generate returns, so callers can poll it without
        /// blocking.
        /// </summary>
        private volatile bool m_job_running;

        public bool JobStarted
        {
            get { return m_job_started; }
        }
        public bool JobRunning
        {
            get { return m_job_running; }
        }

        AutoResetEvent m_evt_new_work = new AutoResetEvent(false);
        AutoResetEvent m_evt_work_done = new AutoResetEvent(false);

        volatile bool m_exit = false;

        EvalLevel m_level;
        MarchingCubes m_tri_gen;

        public FastList<VertexPositionNormalColor> vertices = new FastList<VertexPositionNormalColor>();
        public FastList<int> triangles = new FastList<int>();

        public BackgroundCubes(MarchingCubes tri_gen)
        {
            m_level = new EvalLevel();
            m_tri_gen = tri_gen;
            Thread t = new Thread(Run);
            t.Start();
        }

        public void Close()
        {
            SyncJob();
            m_exit = true;
            m_evt_new_work.Set();
        }

        public void StartJob(EvalLevel level)
        {
            SyncJob();
            m_level.CopyFrom(level);
            m_job_started = true;
            m_job_running = true;
            m_evt_new_work.Set();
        }

        public void SyncJob()
        {
            if (!m_job_started)
                return;
            // Each Set from Run releases exactly one wait here, because the event resets itself.
            m_evt_work_done.WaitOne();
            m_job_started = false;
            this.vertices.CopyFrom(m_tri_gen.Vertices);
            this.triangles.CopyFrom(m_tri_gen.Triangles);
        }


        private void Run()
        {
            while (!m_exit)
            {
                m_evt_new_work.WaitOne();
                // Close wakes the worker only to exit, so this check keeps it from generating
                // again.
                if (m_exit)
                    return;
                m_tri_gen.Generate(m_level);
                m_job_running = false;
                m_evt_work_done.Set();
            }
        }
    }
}
