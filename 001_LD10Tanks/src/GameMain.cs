/*
 * Runs the tank-puzzle game loop: it picks the starting level, turns mouse and keyboard input into
 * camera, editing and firing actions, steps the level and particles, and draws the scene and the
 * text overlay each frame. Update projects the mouse onto the ground plane and builds the view and
 * projection matrices. Draw uses those matrices, and the next Update's mouse projection reuses
 * them. The active level, the control mode and the dragged tank index are shared between input
 * handling and rendering, and they decide how tanks are coloured. When the device can render to a
 * single-float surface, Draw first renders depth and blurs it in two passes. It then multiplies an
 * ambient-occlusion quad over the finished scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace LD10Tanks
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameMain : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Drawn in the bottom-left corner of the screen by Draw.
        /// </summary>
        private const string Version = "v1.10";

        /// <summary>
        /// One shared generator; this class uses it to scatter the ambient-occlusion sample offsets
        /// once the graphics content is loaded.
        /// </summary>
        public static Random random = new Random();

        // Game state
        private bool m_ao_enabled = true;
        /// <summary>
        /// Orbit angles in radians: yaw around Y, which is unbounded, and pitch around X, which
        /// Update keeps between 10 and 90 degrees.
        /// </summary>
        private float    m_cam_ang_y = 0;
        private float    m_cam_ang_x = MathHelper.ToRadians(40);
        /// <summary>
        /// Picked each frame from the held number key in Update; MoveCamera is the fallback and the
        /// only mode allowed while the simulation runs.
        /// </summary>
        private enum ControlMode { None, MoveCamera, MoveTank, AimTank, PickStartTank }
        private ControlMode m_cam_mode = ControlMode.MoveCamera;
        /// <summary>
        /// Index of the tank picked on the current left-button press, or -1 when none is held;
        /// Update resets it on release, and RenderScenePass reads it for highlighting.
        /// </summary>
        private int      m_moving_tank_idx = -1;
        /// <summary>
        /// Cleared while F12 is held, which skips the ambient-occlusion quad but still leaves the
        /// depth passes running.
        /// </summary>
        private bool     m_do_ao = true;

        // Matrix arrays
        private Matrix m_view_mtx = Matrix.Identity;
        /// <summary>
        /// Rebuilt at the end of Update; Update unprojects the mouse with the previous frame's
        /// values before they are replaced.
        /// </summary>
        private Matrix m_proj_mtx = Matrix.Identity;

        // Resources
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Owns the shader and fonts; UnloadGraphicsContent releases these through it.
        /// </summary>
        ContentManager content;
        private Highscores       m_highscores;
        private GameLevelList    m_levels;
        private ActiveLevel      m_active_level;
        /// <summary>
        /// Index into m_levels.levels of the level loaded into m_active_level.
        /// </summary>
        private int              m_current_level;

        private BasicEffect   m_basic_effect;
        private Effect        m_normal_shader;
        private SpriteFont    m_font;
        private SpriteFont    m_font_medium;
        private SpriteBatch   m_font_batch;

        /// <summary>
        /// Declarations for the three vertex layouts drawn here; the matching one must be set on
        /// the device before each user-primitive draw.
        /// </summary>
        private VertexDeclaration    m_vdecl_VertexPositionColor;
        private VertexDeclaration    m_vdecl_VertexPositionNormalColor;
        private VertexDeclaration    m_vdecl_VertexPositionTexture;
        private ParticleManager      m_particle_mgr;
        private TankMeshes           m_tank_meshes;
        private BackgroundMesh       m_bg_mesh;
        /// <summary>
        /// Full-size single-channel targets: raw scene depth, depth after the horizontal blur, and
        /// depth after both blurs. They exist only when m_ao_enabled is true.
        /// </summary>
        private RenderTarget2D       m_render_target_depth;
        private RenderTarget2D       m_render_target_depth_blur_tmp;
        private RenderTarget2D       m_render_target_depth_blur;
        /// <summary>
        /// Scratch vertex arrays refilled in place on every draw call, so no arrays are allocated
        /// per frame.
        /// </summary>
        private VertexPositionTexture[]     m_render_quad_vtx = new VertexPositionTexture[4];
        private VertexPositionNormalColor[] m_render_water_vtx = new VertexPositionNormalColor[4];
        private VertexPositionNormalColor[] m_render_line_vtx = new VertexPositionNormalColor[2];

        // Mouse info
        private int      m_last_mouse_x;
        /// <summary>
        /// Previous frame's input, used for press edges, drag deltas and locking the cursor during
        /// camera rotation.
        /// </summary>
        private int      m_last_mouse_y;
        private Vector3  m_last_mouse_field;
        private bool     m_last_mouse_left;
        private bool     m_last_mouse_right;
        private bool     m_last_tab;
        /// <summary>
        /// Saved when a drag starts so a drop on an invalid spot can put the tank back.
        /// </summary>
        private Vector2  m_moving_tank_orig_pos;

        // Game status
        private bool    m_sim_end_seen = false;
        /// <summary>
        /// Set only when a finished run records a new best time; the next right click then advances
        /// the level instead of reverting it.
        /// </summary>
        private bool    m_next_level_on_restart = false;

        // User interface
        private String  m_center_note1;
        /// <summary>
        /// Center messages after a run; the timer counts down in seconds, and Update nulls both
        /// strings once it reaches zero.
        /// </summary>
        private String  m_center_note2;
        private float   m_center_note_timer;


        public GameMain()
        {
            graphics = new GraphicsDeviceManager(this);
            // The content manager reads from the game's service container, so it can load assets
            // once the device service exists.
            content = new ContentManager(Services);
        }

        protected override void OnExiting(Object sender, EventArgs args)
        {
            // Lets the active level shut down its own work before the framework tears down the
            // game.
            m_active_level.Quit();

            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Runs the base initialization first, which in this framework also triggers
            // LoadGraphicsContent, so the shader is ready before any level drawing.
            base.Initialize();

            m_tank_meshes = new TankMeshes();
            m_bg_mesh = new BackgroundMesh();
            m_particle_mgr = new ParticleManager();
            m_highscores = new Highscores();
            m_levels = new GameLevelList();
            // The level shares the particle manager that Update steps and RenderSceneEffectsPass
            // draws.
            m_active_level = new ActiveLevel(m_particle_mgr);

            // Go to the next unfinished level
            m_current_level = 0;
            // Starts at the first level without a recorded score; a negative score marks an
            // unfinished level. With levels 0 and 1 scored and level 2 not, the loop stops at 2.
            // If every level is scored, it stops at the last index because of the Count - 1 bound.
            while (m_current_level < m_levels.levels.Count - 1)
            {
                if (m_highscores.GetLevelScore(m_levels.levels[m_current_level].unique_id) < 0)
                    break;
                m_current_level++;
            }

            // Loads the chosen level's layout into the shared active level.
            m_active_level.Reset(m_levels.levels[m_current_level]);
        }

        /// <summary>
        /// LoadGraphicsContent will be called once per GraphicsDevice creation/reset.
        /// </summary>
        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            // Everything below is created only on a full load, not on a device reset alone.
            if (loadAllContent)
            {
                m_basic_effect = new BasicEffect(graphics.GraphicsDevice, null);
                m_normal_shader = content.Load<Effect>("Content/NormalShader");
                m_font = content.Load<SpriteFont>("Content/MainFont");
                m_font_medium = content.Load<SpriteFont>("Content/MediumFont");
                m_font_batch = new SpriteBatch(graphics.GraphicsDevice);

                m_vdecl_VertexPositionColor = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionColor.VertexElements);
                m_vdecl_VertexPositionNormalColor = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionNormalColor.VertexElements);
                m_vdecl_VertexPositionTexture = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionTexture.VertexElements);
                
                // Back-buffer size, used to size the render targets and to turn pixel offsets into
                // texture-coordinate offsets.
                int w = graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                int h = graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
                // Ambient occlusion is turned on only if the adapter supports a single-float
                // render target with post-pixel-shader blending in the current display format;
                // otherwise the depth targets and AO passes are skipped.
                m_ao_enabled = GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(DeviceType.Hardware, graphics.GraphicsDevice.DisplayMode.Format, ResourceUsage.ResolveTarget, QueryUsages.PostPixelShaderBlending, ResourceType.RenderTarget, SurfaceFormat.Single);
                if (m_ao_enabled)
                {
                    m_render_target_depth = new RenderTarget2D(graphics.GraphicsDevice, w, h, 1, SurfaceFormat.Single);
                    m_render_target_depth_blur_tmp = new RenderTarget2D(graphics.GraphicsDevice, w, h, 1, SurfaceFormat.Single);
                    m_render_target_depth_blur = new RenderTarget2D(graphics.GraphicsDevice, w, h, 1, SurfaceFormat.Single);
                }

                // Initialize pixel kernel
                int kern_len = m_normal_shader.Parameters["BlurWeights"].Elements.Count;
                // Blur tap offsets centered on the pixel, in texture coordinates. For a 9-element
                // array and a width of 800, tap i sits at (i - 4) / 800, from -4 to +4 pixels,
                // horizontally for the W kernel and vertically for the H kernel.
                Vector2[] pixkern = new Vector2[kern_len];
                for (int i = 0; i < kern_len; i++)
                    pixkern[i] = new Vector2((i - kern_len / 2) / (float)w, 0);
                m_normal_shader.Parameters["PixelKernelW"].SetValue(pixkern);
                for (int i = 0; i < kern_len; i++)
                    pixkern[i] = new Vector2(0, (i - kern_len / 2) / (float)h);
                m_normal_shader.Parameters["PixelKernelH"].SetValue(pixkern);

                // Initialize blur weights
                float[] wts = new float[kern_len];
                // Gaussian with sigma 3: the weight is exp(-x²/(2σ²)) / sqrt(2πσ²). At x = 0 it is
                // 1/sqrt(18·3.14159) ≈ 0.133, and at x = ±3 it is ≈ 0.133·e^-0.5 ≈ 0.081.
                float stddev = 3;
                float stddev_sq = 2 * stddev * stddev;
                float normal_distrib = 1 / (float)Math.Sqrt(stddev_sq * 3.14159f);
                for (int i = 0; i < kern_len; i++)
                {
            	    // Signed distance of this tap from the kernel center, matching the offsets
            	    // above.
            	    int x = i - kern_len / 2;
                    // x*x is an integer but is divided by the float stddev_sq, so the exponent is
                    // computed in floating point.
                    wts[i] = normal_distrib * (float)Math.Pow(Math.E, -(x * x) / stddev_sq);
                }
                m_normal_shader.Parameters["BlurWeights"].SetValue(wts);

                // Initialize ambient occlusion samples
                int ao_len = m_normal_shader.Parameters["AOSamples"].Elements.Count;
                // Random offsets, each in the range ±2 pixels on both axes, divided by the
                // back-buffer size to get texture-coordinate offsets for the depth lookups.
                Vector2[] ao_samples = new Vector2[ao_len];
                float ao_dev = 2f; // How many pixels away do we still take depth samples
                for (int i = 0; i < ao_len; i++)
                {
                    // NextDouble gives a magnitude in [0, 2); the coin flips below give the sign,
                    // so the samples fill a square around the pixel.
                    float x = (float)random.NextDouble() * ao_dev;
                    float y = (float)random.NextDouble() * ao_dev;
                    if (random.Next(2) == 0) x = -x;
                    if (random.Next(2) == 0) y = -y;
                    ao_samples[i] = new Vector2(x / w, y / h);
                }
                m_normal_shader.Parameters["AOSamples"].SetValue(ao_samples);
            }
        }

        /// <summary>
        /// UnloadGraphicsContent will be called once per GraphicsDevice destruction.
        /// Game code should unload any content already loaded at this point.
        /// </summary>
        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Only assets loaded through the content manager are released here.
            if (unloadAllContent)
            {
                content.Unload();
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="time">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime time)
        {
            // Do ao?
            m_do_ao = !Keyboard.GetState().IsKeyDown(Keys.F12);

            // Reset mouse field
            Vector3 mousefield = Vector3.Zero;

            // Find intersection on field surface
            Vector3 v = new Vector3(Mouse.GetState().X, Mouse.GetState().Y, 0);
            // Unprojects screen depths 0 and 1 at the cursor to get two world points, whose
            // difference is the mouse ray.
            Vector3 v2 = new Vector3(Mouse.GetState().X, Mouse.GetState().Y, 1);
            Matrix world = Matrix.Identity;
            Vector3 vv = graphics.GraphicsDevice.Viewport.Unproject(v, m_proj_mtx, m_view_mtx, world);
            Vector3 vv2 = graphics.GraphicsDevice.Viewport.Unproject(v2, m_proj_mtx, m_view_mtx, world);
            Vector3 mouseray = vv2 - vv;
            mouseray.Normalize();
            float denom_ray_plane = Vector3.Dot(mouseray, Vector3.UnitY);
            float field_height = 0f;
            float t;
            // Ray–plane test against the ground plane Y = field_height. For a near point at Y = 3
            // and a ray Y component of -0.5, t = -(3 - 0) / -0.5 = 6. A ray that is almost
            // parallel, or a hit behind the camera (t < 0), leaves mousefield at zero.
            if (Math.Abs(denom_ray_plane) > 0.001f)
            {
                // Ray is not parallel to the plane
                t = -(Vector3.Dot(vv, Vector3.UnitY) - field_height) / denom_ray_plane;
                if (t >= 0)
                    mousefield = vv + mouseray * t;
            }

            // Key and mouse states
            bool leftclick = Mouse.GetState().LeftButton == ButtonState.Pressed;
            bool rightclick = Mouse.GetState().RightButton == ButtonState.Pressed;
            bool tab = Keyboard.GetState().IsKeyDown(Keys.Tab);
            bool shift = Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift);

            // Clear mouse if window is not focused
            if (!IsActive)
            {
                // Inputs from an unfocused window are ignored, so no clicks, drags or level
                // switches happen in the background.
                leftclick = false;
                rightclick = false;
                tab = false;
                shift = false;
            }

            // Cam control mode
            ControlMode cam_mode_cur = m_cam_mode;
            // Priority is 1, then 2, then 3; releasing all three falls back to camera control.
            ControlMode cam_mode_new = ControlMode.MoveCamera;
            if (Keyboard.GetState().IsKeyDown(Keys.D1)) cam_mode_new = ControlMode.MoveTank;
            else if (Keyboard.GetState().IsKeyDown(Keys.D2)) cam_mode_new = ControlMode.AimTank;
            else if (Keyboard.GetState().IsKeyDown(Keys.D3)) cam_mode_new = ControlMode.PickStartTank;
            if (m_active_level.SimulationStarted) cam_mode_new = ControlMode.MoveCamera;
            // Clearing the clicks on a mode change makes this frame act as a release, which ends a
            // drag (and checks its drop spot). The next frame then sees a held button as a fresh
            // press in the new mode.
            if (m_cam_mode != cam_mode_new)
            {
                m_cam_mode = cam_mode_new;
                leftclick = false;
                rightclick = false;
            }

            // Level switching in the editor
            if (!m_active_level.SimulationStarted)
            {
                // Tab acts only on its press edge, so holding it moves a single level per press;
                // Shift chooses the direction.
                if (!m_last_tab && tab && !shift && CanMoveLevelIdx(+1)) MoveLevelIdx(+1);
                if (!m_last_tab && tab && shift && CanMoveLevelIdx(-1)) MoveLevelIdx(-1);
            }

            // Left button held: the mode decides what it does. Steps that test !m_last_mouse_left
            // act only on the first frame of a press.
            if (leftclick)
            {
                switch (m_cam_mode)
                {
                    case ControlMode.MoveCamera:
                        IsMouseVisible = false; // Hide it while in use
                        // Measures how far the cursor moved since the last frame, then warps it
                        // back. The pointer stays put while rotation keeps working as relative
                        // movement.
                        int delta_x = Mouse.GetState().X - m_last_mouse_x;
                        int delta_y = Mouse.GetState().Y - m_last_mouse_y;
                        Mouse.SetPosition(m_last_mouse_x, m_last_mouse_y);
                        {
                            // 0.007 radians per pixel, so a 100-pixel drag turns about 0.7
                            // radians, roughly 40 degrees.
                            float f = 0.007f;
                            m_cam_ang_x = MathHelper.Clamp(m_cam_ang_x + delta_y * f, MathHelper.ToRadians(10), MathHelper.ToRadians(90));
                            m_cam_ang_y += delta_x * f;
                        }
                        break;
                    case ControlMode.MoveTank:
                        if (!m_last_mouse_left)
                        {
                            // Looks up a tank near the ground point under the cursor; the code
                            // below treats -1 as no tank. Tanks with fixed_pos cannot be dragged.
                            m_moving_tank_idx = m_active_level.GetTankIdx(mousefield, -1, 0.3f);
                            if ((m_moving_tank_idx != -1) && m_active_level.tanks[m_moving_tank_idx].fixed_pos) m_moving_tank_idx = -1;
                            if (m_moving_tank_idx != -1)
                            {
                                m_moving_tank_orig_pos = m_active_level.tanks[m_moving_tank_idx].pos;
                            }
                        }
                        if (m_moving_tank_idx != -1)
                        {
                            Tank tank = m_active_level.tanks[m_moving_tank_idx];
                            // Moves the tank by the change in ground point since the last frame,
                            // not to the cursor. World X maps to pos.X and world Z to pos.Y, each
                            // clamped to ±4.5.
                            Vector3 mouse_delta = mousefield - m_last_mouse_field;
                            tank.pos.X = MathHelper.Clamp(tank.pos.X + mouse_delta.X, -4.5f, +4.5f);
                            tank.pos.Y = MathHelper.Clamp(tank.pos.Y + mouse_delta.Z, -4.5f, +4.5f);
                        }
                        break;
                    case ControlMode.AimTank:
                        // Unlike MoveTank, aiming also works on fixed tanks.
                        if (!m_last_mouse_left)
                        {
                            m_moving_tank_idx = m_active_level.GetTankIdx(mousefield, -1, 0.3f);
                        }
                        if (m_moving_tank_idx != -1)
                        {
                            Tank tank = m_active_level.tanks[m_moving_tank_idx];
                            // Direction from tank to cursor, flattened onto the ground plane.
                            Vector3 newdir = mousefield - tank.Pos3D;
                            newdir.Y = 0;
                            // Needs a squared distance above 0.05 (about 0.22 units) so that a
                            // cursor near the tank's center does not give an unstable direction.
                            if (newdir.LengthSquared() > 0.05f) // Within legal range?
                            {
                                newdir.Normalize();
                                tank.look_dir = newdir;
                            }
                        }
                        break;
                    case ControlMode.PickStartTank:
                        if (!m_last_mouse_left) // Don't care about drag here
                        {
                            m_moving_tank_idx = m_active_level.GetTankIdx(mousefield, -1, 0.3f);
                            if (m_moving_tank_idx != -1)
                            {
                                // Starting the simulation makes SimulationStarted true, which
                                // forces camera mode from the next frame on.
                                m_active_level.StartSimulation(m_moving_tank_idx);
                            }
                        }
                        break;
                }
            }
            else
            {
                IsMouseVisible = true; // Is hidden while using camera..
                // Drop handling uses the mode from before this frame's switch, so a drag cut short
                // by a mode change is still checked.
                if (cam_mode_cur == ControlMode.MoveTank && m_moving_tank_idx != -1)
                {
                    if (!IsTankAtValidPlace(m_moving_tank_idx))
                    {
                        // Reset position
                        m_active_level.tanks[m_moving_tank_idx].pos = m_moving_tank_orig_pos;
                    }
                }
                // No button is held, so no tank stays picked.
                m_moving_tank_idx = -1;
            }

            if (rightclick)
            {
                // Right click acts only on its press edge and only during a run.
                if (m_active_level.SimulationStarted && !m_last_mouse_right)
                {
                    if (m_next_level_on_restart)
                    {
                        // Move to next level
                        MoveLevelIdx(+1);
                    }
                    else
                    {
                        // Back to editor mode
                        m_active_level.Revert(m_levels.levels[m_current_level]);
                    }
                    // Clears the run's end state so the next run can raise its own end message.
                    m_next_level_on_restart = false;
                    m_sim_end_seen = false;
                    m_center_note_timer = 0;
                }
            }

            // Records this frame's input for next frame's edge tests and deltas; this runs after
            // the clicks may have been cleared above.
            m_last_mouse_x = Mouse.GetState().X;
            m_last_mouse_y = Mouse.GetState().Y;
            m_last_mouse_field = mousefield;
            m_last_mouse_left = leftclick;
            m_last_mouse_right = rightclick;
            m_last_tab = tab;

            // Update camera view matrix
            m_view_mtx = Matrix.CreateRotationY(m_cam_ang_y) * Matrix.CreateRotationX(m_cam_ang_x) * Matrix.CreateTranslation(0, 0, -7);
            // The view matrix orbits the origin: yaw, then pitch, then a step 7 units back. The
            // projection uses an 80° vertical field of view with near 0.1 and far 50.
            m_proj_mtx = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(80),
                (float)graphics.GraphicsDevice.Viewport.Width / graphics.GraphicsDevice.Viewport.Height, 0.1f, 50f);

            // The level and the particles advance by the same frame time in seconds.
            m_active_level.Update((float)time.ElapsedGameTime.TotalSeconds);
            m_particle_mgr.Update((float)time.ElapsedGameTime.TotalSeconds);

            // Detects the end of a run once, the first frame SimulationFinished is seen, and shows
            // a note for 3 seconds.
            if (m_active_level.SimulationStarted && !m_sim_end_seen && m_active_level.SimulationFinished)
            {
                m_sim_end_seen = true;
                m_center_note_timer = 3;
                if (m_active_level.LevelDone)
                {
                    // Only a time that RecordScore accepts as a new best is saved and arms the
                    // advance to the next level on right click.
                    m_center_note1 = "Level complete!";
                    if (m_highscores.RecordScore(m_active_level.unique_id, m_active_level.SimulationTime))
                    {
                        m_center_note2 = "Congratulations! A new best time!";
                        m_highscores.Save();
                        m_next_level_on_restart = true;
                    }
                }
                else
                {
                    m_center_note1 = "Try again";
                    m_center_note2 = "Not all cannons fired..";
                }
            }
            // Counts down while positive; once it is at or below zero, both note strings are
            // cleared on each frame.
            if (m_center_note_timer > 0)
            {
                m_center_note_timer -= (float)time.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                m_center_note1 = null;
                m_center_note2 = null;
            }

            base.Update(time);
        }

        /// <summary>
        /// Rules for a level step: the target must be inside the list, and level 0 is always
        /// reachable. Any other target needs the current or the target level to have a score. From
        /// unscored level 2, moving to unscored 3 is refused, but moving back to scored 1 is
        /// allowed.
        /// </summary>
        private bool CanMoveLevelIdx(int level_idx_add)
        {
            int level_idx_to = m_current_level + level_idx_add;
            if (level_idx_to < 0) return false;
            if (level_idx_to >= m_levels.levels.Count) return false;
            if (level_idx_to == 0) return true;
            // Allowed if the current or the target level has been completed
            return (m_highscores.GetLevelScore(m_levels.levels[m_current_level].unique_id) >= 0) ||
                   (m_highscores.GetLevelScore(m_levels.levels[level_idx_to].unique_id) >= 0);
        }

        /// <summary>
        /// Changes level only if the rules allow it, then reloads the active level from that
        /// level's definition.
        /// </summary>
        private void MoveLevelIdx(int level_idx_add)
        {
            if (!CanMoveLevelIdx(level_idx_add)) return;
            m_current_level += level_idx_add;
            m_active_level.Reset(m_levels.levels[m_current_level]);
        }

        /// <summary>
        /// A drop spot is valid when the tank overlaps no other tank and a ball of radius 0.3 at
        /// its position hits no wall of the current level.
        /// </summary>
        private bool IsTankAtValidPlace(int tank_idx)
        {
            // Overlapping other tanks is not allowed
            if (m_active_level.TankIntersectsTanks(tank_idx)) return false;

            Vector2 pos = m_active_level.tanks[tank_idx].pos;
            if (m_levels.levels[m_current_level].BallIntersectsWalls(pos, 0.3f)) return false;

            return true;
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Light direction and position are set once per frame and shared by every technique
            // below.
            Vector3 lightDir = new Vector3(1, -1, 1);
            lightDir.Normalize();
            Vector3 lightPos = new Vector3(0, 1, 0);
            m_normal_shader.Parameters["LightDir"].SetValue(lightDir);
            m_normal_shader.Parameters["LightPos"].SetValue(lightPos);
            m_normal_shader.Parameters["View"].SetValue(m_view_mtx);
            m_normal_shader.Parameters["Proj"].SetValue(m_proj_mtx);

            // First do the depth rendering for ambient occlusion
            if (m_ao_enabled)
            {
                // Depth rendering
                graphics.GraphicsDevice.SetRenderTarget(0, m_render_target_depth);
                // Black is the cleared value where no geometry is drawn.
                graphics.GraphicsDevice.Clear(Color.Black);
                m_normal_shader.CurrentTechnique = m_normal_shader.Techniques["DepthRenderTechnique"];
                RenderScene(graphics);
                // Resolving makes the depth target's contents readable as a texture by the passes
                // that follow.
                graphics.GraphicsDevice.ResolveRenderTarget(0);

                // Render to smoothen out some
                // Two passes, first to intermediate render target
                graphics.GraphicsDevice.SetRenderTarget(0, m_render_target_depth_blur_tmp);
                // A separable blur: horizontal into the temporary target, then vertical into the
                // final one. This takes two 1D passes instead of one 2D pass.
                m_normal_shader.CurrentTechnique = m_normal_shader.Techniques["GaussianBlurWTechnique"];
                m_normal_shader.Parameters["Texture1"].SetValue(m_render_target_depth.GetTexture());
                RenderQuad(graphics);
                graphics.GraphicsDevice.ResolveRenderTarget(0);

                // Then to modified render target buffer..
                graphics.GraphicsDevice.SetRenderTarget(0, m_render_target_depth_blur);
                // Reads the horizontally blurred result, so the output is blurred on both axes.
                m_normal_shader.CurrentTechnique = m_normal_shader.Techniques["GaussianBlurHTechnique"];
                m_normal_shader.Parameters["Texture1"].SetValue(m_render_target_depth_blur_tmp.GetTexture());
                RenderQuad(graphics);
                graphics.GraphicsDevice.ResolveRenderTarget(0);
            }

            // Return to screen rendering
            graphics.GraphicsDevice.SetRenderTarget(0, null);
            // Main colour pass to the back buffer, followed by transparent effects, which must
            // come after the opaque geometry.
            graphics.GraphicsDevice.Clear(Color.CornflowerBlue);
            m_normal_shader.CurrentTechnique = m_normal_shader.Techniques["NormalRenderTechnique"];
            RenderScene(graphics);
            RenderSceneEffects(graphics);

            // Simple AO
            if (m_ao_enabled)
            {
                // Gives the AO shader both the raw depth and the blurred depth.
                m_normal_shader.CurrentTechnique = m_normal_shader.Techniques["ApplyAOTechnique"];
                m_normal_shader.Parameters["Texture1"].SetValue(m_render_target_depth.GetTexture());
                m_normal_shader.Parameters["Texture2"].SetValue(m_render_target_depth_blur.GetTexture());
                m_normal_shader.CommitChanges();
                // Source factor zero and destination factor source colour make the result
                // destination × quad colour, which multiplies the shader's output over the scene.
                graphics.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
                graphics.GraphicsDevice.RenderState.SourceBlend = Blend.Zero;
                graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
                if (m_do_ao)
                {
                    RenderQuad(graphics);
                }
            }

            // Each DrawString returns the font's line spacing, which moves the next line down.
            float basey = m_font.LineSpacing;
            float edity = m_font_medium.LineSpacing;

            Vector2 v = new Vector2(30, 20);
            // One sprite batch covers every text draw until End below.
            m_font_batch.Begin();
            v.Y += DrawString(m_font, "Level #" + (m_current_level + 1) + ": " + m_active_level.name, v, Color.White);
            v.Y += 10;

            // The right-hand column starts at the same height as the help lines, under the title.
            Vector2 vright = v;
            if (!m_active_level.SimulationStarted)
            {
                v.Y += DrawString(m_font_medium, "Hold [1/2/3] to move/aim/fire a cannon", v, Color.LightGray);
                // A tab hint is shown only when CanMoveLevelIdx allows that step, matching the
                // rules Update uses.
                if (CanMoveLevelIdx(+1))
                    v.Y += DrawString(m_font_medium, "Press TAB to move to the next level", v, Color.LightGray);
                if (CanMoveLevelIdx(-1))
                    v.Y += DrawString(m_font_medium, "Press SHIFT-TAB to move to the previous level", v, Color.LightGray);
            }
            String left_mouse = null;
            switch (m_cam_mode)
            {
                case ControlMode.MoveCamera: left_mouse = "Rotate the camera"; break;
                case ControlMode.MoveTank: left_mouse = "Move a yellow cannon"; break;
                case ControlMode.AimTank: left_mouse = "Aim any cannon"; break;
                case ControlMode.PickStartTank: left_mouse = "Start by firing a cannon"; break;
            }
            if (left_mouse != null)
            {
                v.Y += DrawString(m_font_medium, "Left mouse: " + left_mouse, v, Color.LightBlue);
            }
            if (m_active_level.SimulationStarted)
            {
                if (m_active_level.SimulationFinished)
                {
                    v.Y += DrawString(m_font_medium, "Right mouse: Return to edit mode", v, Color.LightBlue);
                }
                else
                {
                    v.Y += DrawString(m_font_medium, "Right mouse: Stop simulation", v, Color.LightBlue);
                }
            }

            // Timer column 200 pixels from the right edge. Before a run the time is passed as -1,
            // and DrawTime prints a dash for it; a level with no best time gets one too, since its
            // score is negative.
            vright.X = graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - 200;
            vright.Y += DrawTime(m_font,  "Time: ",        m_active_level.SimulationStarted ? m_active_level.SimulationTime : -1, vright, Color.YellowGreen);
            vright.Y += DrawTime(m_font_medium,  "Best: ", m_highscores.GetLevelScore(m_active_level.unique_id),           vright, Color.YellowGreen);

            // Center notes start at 40% of the screen height and stack downward.
            float win_mid = graphics.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.4f;
            if (m_center_note1 != null)
                win_mid += DrawStringCenter(m_font, m_center_note1, win_mid, Color.White);
            if (m_center_note2 != null)
                win_mid += DrawStringCenter(m_font_medium, m_center_note2, win_mid, Color.LightGray);

            // Version number
            float VersionY = graphics.GraphicsDevice.PresentationParameters.BackBufferHeight - m_font_medium.LineSpacing - 2;
            // Placed one line height plus 2 pixels above the bottom edge.
            DrawString(m_font_medium, Version, new Vector2(2, VersionY), Color.LightGray);

            m_font_batch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Splits seconds into mm:ss.hh by truncation. For 75.456 s: hundreds = 7545, seconds = 75
        /// and hundreds = 45, then minutes = 1 and seconds = 15, giving "01:15.45".
        /// </summary>
        private float DrawTime(SpriteFont font, String txt, float time, Vector2 pos, Color color)
        {
            if (time < 0) return DrawString(font, txt + "-", pos, color);
            int hundreds = (int)(time * 100);
            int seconds = hundreds / 100;
            hundreds %= 100;
            int minutes = seconds / 60;
            seconds %= 60;
            return DrawString(font, String.Format("{0}{1:00}:{2:00}.{3:00}", txt, minutes, seconds, hundreds), pos, color);
        }

        private float DrawString(SpriteFont font, String txt, Vector2 pos, Color color)
        {
            // Draw with a nice shadow
            m_font_batch.DrawString(font, txt, pos + new Vector2(3, 3), Color.Black);
            // Drawn after the black copy offset by 3 pixels, so the coloured text sits on top of
            // its shadow.
            m_font_batch.DrawString(font, txt, pos, color);

            return font.LineSpacing;
        }

        private float DrawStringCenter(SpriteFont font, String txt, float y, Color color)
        {
            // Centers horizontally: on an 800-wide buffer a 200-wide string gets x = 300.
            Vector2 strsize = font.MeasureString(txt);
            float x = (graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - strsize.X) * 0.5f;
            return DrawString(font, txt, new Vector2(x, y), color);
        }

        /// <summary>
        /// Renders a quad for post processing rendering with given shader
        /// </summary>
        private void RenderQuad(GraphicsDeviceManager graphics)
        {
            RenderQuad(graphics, 0);
        }

        private void RenderQuad(GraphicsDeviceManager graphics, float z)
        {
            graphics.GraphicsDevice.VertexDeclaration = m_vdecl_VertexPositionTexture;
            // Corners in clip space cover the whole screen. V runs from 0 at the top to 1 at the
            // bottom, so the render-target texture maps the right way up.
            m_render_quad_vtx[0] = new VertexPositionTexture(new Vector3(-1, -1, z), new Vector2(0, 1));
            m_render_quad_vtx[1] = new VertexPositionTexture(new Vector3(-1, +1, z), new Vector2(0, 0));
            m_render_quad_vtx[2] = new VertexPositionTexture(new Vector3(+1, +1, z), new Vector2(1, 0));
            m_render_quad_vtx[3] = new VertexPositionTexture(new Vector3(+1, -1, z), new Vector2(1, 1));
            // Commits parameters set since the last Begin, such as Texture1, before drawing.
            m_normal_shader.CommitChanges();
            m_normal_shader.Begin();
            for (int p = 0; p < m_normal_shader.CurrentTechnique.Passes.Count; p++)
            {
                EffectPass pass = m_normal_shader.CurrentTechnique.Passes[p];
                pass.Begin();
                // Four fan vertices make two triangles covering the screen.
                graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleFan, m_render_quad_vtx, 0, 2);
                pass.End();
            }
            m_normal_shader.End();
        }

        private void RenderScene(GraphicsDeviceManager graphics)
        {
            // Draws the whole scene once for each pass of the current technique, which is the
            // depth technique or the normal technique depending on the caller.
            m_normal_shader.Begin();
            for (int p = 0; p < m_normal_shader.CurrentTechnique.Passes.Count; p++)
            {
                EffectPass pass = m_normal_shader.CurrentTechnique.Passes[p];
                pass.Begin();
                RenderScenePass(graphics);
                pass.End();
            }
            m_normal_shader.End();
        }

        private void RenderScenePass(GraphicsDeviceManager graphics)
        {
            Matrix world;

            world = Matrix.Identity;
            // Parameter changes within a pass take effect only after CommitChanges, so each object
            // below commits before drawing.
            m_normal_shader.Parameters["World"].SetValue(world);
            m_normal_shader.Parameters["WorldViewProj"].SetValue(world * m_view_mtx * m_proj_mtx);
            m_normal_shader.Parameters["LightColor"].SetValue(new Vector4(1, 1, 1, 1));
            m_normal_shader.CommitChanges();

            graphics.GraphicsDevice.VertexDeclaration = m_vdecl_VertexPositionNormalColor;

            // Background
            Render(graphics, m_bg_mesh.vtx, m_bg_mesh.idx);

            // A warmer light colour is used for the level geometry than for the background.
            m_normal_shader.Parameters["LightColor"].SetValue(new Vector4(0.98f, 0.9f, 0.5f, 1));
            m_normal_shader.CommitChanges();

            // Level
            Render(graphics, m_active_level);

            // Tanks
            for (int ti = 0; ti < m_active_level.tanks.Count; ti++)
            {
                // The light colour doubles as a tint, with values above 1 to brighten. Fixed tanks
                // get a red base (10,1,1) by default.
                Tank tank = m_active_level.tanks[ti];
                Vector4 basecolor = new Vector4(1, 1, 1, 1);
                Vector4 gunscolor = new Vector4(1, 1, 1, 1);
                if (tank.fixed_pos)
                    basecolor = new Vector4(10, 1, 1, 1);

                // Highlights follow the control mode. In MoveTank, movable tanks turn yellow, or
                // red (15,0,0) if the held one is at an invalid spot. In AimTank it is blue and in
                // PickStartTank green; while a tank is held in MoveTank or AimTank, only that tank
                // is tinted.
                switch (m_cam_mode)
                {
                    case ControlMode.MoveTank:
                        if (tank.fixed_pos == false)
                        {
                            if (m_moving_tank_idx == -1 || m_moving_tank_idx == ti)
                            {
                                gunscolor = new Vector4(5, 5, 1, 1);
                                basecolor = gunscolor;
                                if (m_moving_tank_idx != -1 && !IsTankAtValidPlace(m_moving_tank_idx))
                                {
                                    gunscolor = new Vector4(15, 0, 0, 1);
                                    basecolor = gunscolor;
                                }
                            }
                        }
                        else
                        {
                            // Fixed tanks in MoveTank mode show their red on the gun as well as
                            // the base.
                            gunscolor = basecolor;
                        }
                        break;
                    case ControlMode.AimTank:
                        if (m_moving_tank_idx == -1 || m_moving_tank_idx == ti)
                        {
                            gunscolor = new Vector4(1, 1, 5, 1);
                            basecolor = gunscolor;
                        }
                        break;
                    case ControlMode.PickStartTank:
                        gunscolor = new Vector4(1, 5, 1, 1);
                        basecolor = gunscolor;
                        break;
                }

                // Base
                Matrix tankmtx_base = tank.BaseMatrix;
                // Base and gun use separate matrices from the tank, so the gun can turn
                // independently of the base.
                world = tankmtx_base;
                m_normal_shader.Parameters["World"].SetValue(world);
                m_normal_shader.Parameters["WorldViewProj"].SetValue(world * m_view_mtx * m_proj_mtx);
                m_normal_shader.Parameters["LightColor"].SetValue(basecolor);
                m_normal_shader.CommitChanges();
                Render(graphics, m_tank_meshes.meshvtx_base, m_tank_meshes.meshidx_base);

                // Top gun
                Matrix tankmtx_gun = tank.TopMatrix;
                world = tankmtx_gun;
                m_normal_shader.Parameters["World"].SetValue(world);
                m_normal_shader.Parameters["WorldViewProj"].SetValue(world * m_view_mtx * m_proj_mtx);
                m_normal_shader.Parameters["LightColor"].SetValue(gunscolor);
                m_normal_shader.CommitChanges();
                // The gun mesh is chosen by the tank type's integer value.
                Render(graphics, m_tank_meshes.meshvtx_top[(int)tank.type], m_tank_meshes.meshidx_top[(int)tank.type]);

                // Remaining bullets in gun
                {
                    // Unfired rounds are drawn on the gun as a fan centered on its axis.
                    int remaining = tank.bullets - tank.fired;
                    if (remaining > 0)
                    {
                        float angle_jump = 55.0f;
                        // Spreads the rounds symmetrically, 55° apart. With 3 left the start is
                        // -(55·2·0.5) = -55, giving -55°, 0° and 55°; with 1 left it is 0°.
                        float angle_start = -(angle_jump * (remaining - 1) * 0.5f);
                        m_normal_shader.Parameters["LightColor"].SetValue(new Vector4(14, 14, 14, 1));
                        // LightColor was set just before the loop and is committed with each
                        // bullet's matrices inside it.
                        for (int bi = 0; bi < remaining; bi++, angle_start += angle_jump)
                        {
                            // Each round is shrunk to 70%, moved 0.15 up and 0.15 along Z in gun
                            // space, and rotated about Y. It then follows the gun's world matrix.
                            world = Matrix.CreateScale(0.7f) *
                                    Matrix.CreateTranslation(0, 0.15f, 0.15f) *
                                    Matrix.CreateRotationY(MathHelper.ToRadians(angle_start)) *
                                    tankmtx_gun;
                            m_normal_shader.Parameters["World"].SetValue(world);
                            m_normal_shader.Parameters["WorldViewProj"].SetValue(world * m_view_mtx * m_proj_mtx);
                            m_normal_shader.CommitChanges();
                            Render(graphics, m_tank_meshes.meshvtx_bullet, m_tank_meshes.meshidx_bullet);
                        }
                    }
                }
            }

            // Fired bullets
            for (int bi = 0; bi < m_active_level.bullets.Count; bi++)
            {
                // Bullets in flight are only translated, never rotated, and drawn with a brighter
                // tint of 3.
                Vector3 pos = m_active_level.bullets[bi].pos;
                world = Matrix.CreateTranslation(pos);
                m_normal_shader.Parameters["World"].SetValue(world);
                m_normal_shader.Parameters["WorldViewProj"].SetValue(world * m_view_mtx * m_proj_mtx);
                m_normal_shader.Parameters["LightColor"].SetValue(new Vector4(3, 3, 3, 1));
                m_normal_shader.CommitChanges();
                Render(graphics, m_tank_meshes.meshvtx_bullet, m_tank_meshes.meshidx_bullet);
            }
        }

        private void RenderSceneEffects(GraphicsDeviceManager graphics)
        {
            // Switches to the alpha technique; this stays current until Draw selects the AO
            // technique or the next frame's depth and normal techniques.
            m_normal_shader.CurrentTechnique = m_normal_shader.Techniques["AlphaRenderTechnique"];
            m_normal_shader.Begin();
            for (int p = 0; p < m_normal_shader.CurrentTechnique.Passes.Count; p++)
            {
                EffectPass pass = m_normal_shader.CurrentTechnique.Passes[p];
                pass.Begin();
                RenderSceneEffectsPass(graphics);
                pass.End();
            }
            m_normal_shader.End();
        }

        private void RenderSceneEffectsPass(GraphicsDeviceManager graphics)
        {
            // Additive blending for the aim lines, with depth writes off so the transparent
            // effects don't hide what is drawn after them.
            graphics.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            graphics.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            Matrix world = Matrix.Identity;
            m_normal_shader.Parameters["World"].SetValue(world);
            m_normal_shader.Parameters["WorldViewProj"].SetValue(world * m_view_mtx * m_proj_mtx);
            m_normal_shader.CommitChanges();

            // Aim lines are 5 units long in the editor and collapse to zero length once the
            // simulation runs.
            float aim_length = 5;
            if (m_active_level.SimulationStarted) aim_length = 0;

            // Aiming helpers
            for (int ti = 0; ti < m_active_level.tanks.Count; ti++)
            {
                Tank tank = m_active_level.tanks[ti];
                for (int gi = 0; gi < tank.GunCount; gi++)
                {
                    // One line for each gun; these reuse the vertex declaration RenderScenePass
                    // left set, since the line array has the same layout.
                    Vector3 aimvec = tank.GetGunDir(gi);
                    RenderLine(graphics, tank.GunPos3D, tank.GunPos3D + aimvec * aim_length, new Color(255, 0, 0, 255));
                }
            }

            // Water
            {
                // Alpha 100 of 255 blends about 39% water colour over the scene.
                Color watercol = new Color(10, 10, 234, 100);
                float water_level = -0.2f;
                float water_len = 4.9f;
                // Strip order (-,-), (+,-), (-,+), (+,+) makes two triangles that cover a 9.8-unit
                // square at height -0.2.
                m_render_water_vtx[0].Position = new Vector3(-water_len, water_level, -water_len);
                m_render_water_vtx[2].Position = new Vector3(-water_len, water_level, +water_len);
                m_render_water_vtx[1].Position = new Vector3(+water_len, water_level, -water_len);
                m_render_water_vtx[3].Position = new Vector3(+water_len, water_level, +water_len);
                m_render_water_vtx[0].Color = watercol;
                m_render_water_vtx[1].Color = watercol;
                m_render_water_vtx[2].Color = watercol;
                m_render_water_vtx[3].Color = watercol;
                graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                // A strip of 4 vertices gives 4 - 2 = 2 triangles.
                graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_render_water_vtx, 0, m_render_water_vtx.Length - 2);
            }

            // Particles
            if (m_particle_mgr.vertex_count > 0)
            {
                // Particles use alpha blending and are drawn as 4-pixel points using the
                // position-colour layout.
                graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                graphics.GraphicsDevice.RenderState.PointSize = 4.0f;

                graphics.GraphicsDevice.VertexDeclaration = m_vdecl_VertexPositionColor;
                graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, m_particle_mgr.vertices, 0, m_particle_mgr.vertex_count);
            }

            // Depth writes and the normal-colour declaration are restored for the next frame's
            // scene passes.
            graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            graphics.GraphicsDevice.VertexDeclaration = m_vdecl_VertexPositionNormalColor;
        }

        private void Render(GraphicsDeviceManager graphics, ActiveLevel level)
        {
            // An empty level draws nothing.
            if (level.Triangles.Count == 0) return;
            // Triangles holds indices, three per triangle, so Count / 3 primitives are drawn from
            // the used part of the raw arrays.
            graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, level.Vertices.RawList, 0, level.Vertices.Count,
                level.Triangles.RawList, 0, level.Triangles.Count / 3);
        }

        private void Render(GraphicsDeviceManager graphics, VertexPositionNormalColor[] vtx, int[] idx)
        {
            // Skips empty meshes; otherwise every index triple becomes one triangle over the full
            // vertex array.
            if (idx.Length == 0) return;
            graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vtx, 0, vtx.Length,
                idx, 0, idx.Length / 3);
        }

        private void RenderLine(GraphicsDeviceManager graphics, Vector3 start, Vector3 end, Color color)
        {
            // The shared two-vertex array is refilled for each line, and each call draws one
            // segment.
            m_render_line_vtx[0].Position = start;
            m_render_line_vtx[0].Color = color;
            m_render_line_vtx[1].Position = end;
            m_render_line_vtx[1].Color = color;
            graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, m_render_line_vtx, 0, 1);
        }
    }
}
