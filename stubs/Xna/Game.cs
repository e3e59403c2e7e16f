// Stand-in for the XNA Framework: the game window and loop (Windows Forms) and GameTime.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; private set; }

        internal GameTime(TimeSpan elapsed)
        {
            ElapsedGameTime = elapsed;
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        public object GetService(Type type)
        {
            // Always null here, unlike XNA, where GraphicsDeviceManager registers itself in
            // Services and GetService returns it for the graphics service types.
            return null;
        }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDevice GraphicsDevice { get; internal set; }

        public GraphicsDeviceManager(Game game)
        {
            game.m_graphics = this;
        }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager m_graphics;
        private GameForm m_form;
        private bool m_active;
        private bool m_mouse_visible = true;

        public GameServiceContainer Services { get; } = new GameServiceContainer();

        public bool IsActive
        {
            get { return m_active; }
        }

        public bool IsMouseVisible
        {
            get { return m_mouse_visible; }
            set
            {
                if (value == m_mouse_visible) return;
                m_mouse_visible = value;
                if (value) Cursor.Show(); else Cursor.Hide();
            }
        }

        public void Run()
        {
            const int w = 800, h = 600;
            m_form = new GameForm();
            m_form.Text = GetType().Assembly.GetName().Name;
            m_form.ClientSize = new System.Drawing.Size(w, h);
            m_form.FormBorderStyle = FormBorderStyle.FixedSingle;
            m_form.MaximizeBox = false;
            Mouse.m_window = m_form;
            m_graphics.GraphicsDevice = new GraphicsDevice(w, h);
            m_form.Paint += (s, e) => e.Graphics.DrawImageUnscaled(m_graphics.GraphicsDevice.m_back_buffer, 0, 0);
            // Without a window manager X gives focus but no activation, so focus counts as well.
            EventHandler activate = (s, e) => m_active = true;
            EventHandler deactivate = (s, e) =>
            {
                m_active = false;
                Keyboard.ReleaseAll();
            };
            m_form.Activated += activate;
            m_form.GotFocus += activate;
            m_form.Deactivate += deactivate;
            m_form.LostFocus += deactivate;
            m_form.FormClosing += (s, e) => OnExiting(this, EventArgs.Empty);

            Initialize();

            // Like XNA's fixed time step: Update sees 1/60 s, once for each whole step of real time
            // that has passed, catching up at most half a second after a stall; then one Draw.
            TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            TimeSpan max_lag = TimeSpan.FromSeconds(0.5);
            GameTime time = new GameTime(step);
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            using (Timer timer = new Timer())
            {
                timer.Interval = 16;
                timer.Tick += (s, e) =>
                {
                    TimeSpan now = clock.Elapsed;
                    if (now - last > max_lag) last = now - max_lag;
                    for (; now - last >= step; last += step)
                        Update(time);
                    Draw(time);
                    m_form.Invalidate();
                };
                m_form.FormClosed += (s, e) => timer.Stop();
                timer.Start();
                Application.Run(m_form);
            }
            UnloadGraphicsContent(true);
        }

        protected virtual void Initialize()
        {
            LoadGraphicsContent(true);
        }

        protected virtual void LoadGraphicsContent(bool loadAllContent)
        {
        }

        protected virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
        }

        public void Dispose()
        {
            if (m_graphics.GraphicsDevice != null) m_graphics.GraphicsDevice.Dispose();
            if (m_form != null) m_form.Dispose();
        }
    }

    // Takes Tab and the other dialog keys as input, and passes key changes to Keyboard.
    internal class GameForm : Form
    {
        public GameForm()
        {
            DoubleBuffered = true;
        }
        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            return true;
        }
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            return false;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Keyboard.SetKey(e.KeyCode, true);
            base.OnKeyDown(e);
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            Keyboard.SetKey(e.KeyCode, false);
            base.OnKeyUp(e);
        }
    }
}

// The game names this namespace but uses nothing from it.
namespace Microsoft.Xna.Framework.Audio
{
}
