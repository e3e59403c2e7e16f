/*
 * Exercises the game's logic without drawing. It loads the shipped levels, runs fire chains to the
 * end, checks that a shot into a wall remeshes the level, checks overlap tests, saves best times
 * and starts the full game. Parallel runs are disabled for the whole assembly because the tests
 * share save.dat, the static gun directions and the process's open forms. Play is the common path:
 * it resets an ActiveLevel from a shipped level, aims one cannon, runs a callback, starts the
 * simulation and steps it in 10 ms updates until it finishes. Tests that create an ActiveLevel
 * always call Quit in a finally block.
 */
using System;
using System.IO;
using LD10Tanks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LD10Tanks.Tests
{
    public class GameTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test. Because the build is guarded by the static
        /// field, the meshes are built only once per process.
        /// </summary>
        public GameTests()
        {
            // Gun directions are read from the meshes' build, as GameMain.Initialize builds them first.
            if (TankMeshes.gun_dirs == null) new TankMeshes();
        }

        [Fact]
        public void ShippedLevelsAreReadWithCoordinatesShifted()
        {
            var levels = new GameLevelList().levels;

            // Shipped levels must come back in file order with these names.
            Assert.Equal(new[] { "First shot", "Around the wall", "Two barrels" },
                levels.ConvertAll(l => l.name).ToArray());
            GameLevel around = levels[1];
            Assert.Equal(2, around.unique_id);
            // The expected values are the positions given in the comments below, less 5 on each
            // axis. For example, the cannon at (2,5) in level 1 is read as (-3,0).
            Assert.Equal(new Vector2(-3, 0), around.tanks[0].pos);
            Assert.Equal(new[] { false, true, false }, around.tanks.ConvertAll(t => t.fixed_pos).ToArray());
            Assert.Equal(WallType.Tall, around.walls[0].type);
            Assert.Equal(new Vector2(0, -3), around.walls[0].pos1);
            Assert.Equal(0.5f, around.walls[0].thickness);
            Assert.Equal(TankType.Gun2, levels[2].tanks[0].type);
            Assert.Equal(3, levels[2].walls.Count);
        }

        [Theory]
        [InlineData(0, 0, 1f, 0f)]   // Gun1 at (3,5) aimed along +X at the cannon at (7,5)
        [InlineData(2, 0, 0f, -1f)]  // Gun2 at (5,5) aimed along -Z: its two barrels reach both cannons
        public void AimedChainFiresEveryCannon(int level_idx, int start, float dir_x, float dir_z)
        {
            // The callback is left empty because nothing needs checking before the shot.
            ActiveLevel level = Play(level_idx, start, new Vector3(dir_x, 0, dir_z), lvl => { });
            try
            {
                Assert.True(level.LevelDone);
                Assert.True(level.SimulationTime > 0);
                // Each cannon must have fired exactly as many shots as it holds bullets, so no
                // cannon in the chain was missed.
                Assert.All(level.tanks, t => Assert.Equal(t.bullets, t.fired));
            }
            finally
            {
                level.Quit();
            }
        }

        [Fact]
        public void ShotIntoWallCutsCraterAndRemeshes()
        {
            // The cannon at (2,5) aimed at the fixed one at (8,5) hits the tall wall at x 5.
            Func<ActiveLevel, bool> in_wall = lvl =>
            {
                for (int i = 0; i < lvl.Vertices.Count; i++)
                {
                    Vector3 p = lvl.Vertices[i].Position;
                    // Looks for a mesh vertex inside the wall's footprint near the origin, at a
                    // height between 0.05 and 0.3. The test expects such a vertex only after the
                    // shot has cut a crater there.
                    if (Math.Abs(p.X) < 0.2f && Math.Abs(p.Z) < 0.2f && p.Y > 0.05f && p.Y < 0.3f) return true;
                }
                return false;
            };
            // Starts as true so the test fails if the callback never runs before firing.
            bool before = true;
            ActiveLevel level = Play(1, 0, new Vector3(1, 0, 0), lvl => before = in_wall(lvl));
            try
            {
                Assert.False(before);
                // Lets the background remesh finish and be taken up.
                for (int i = 0; i < 500 && !in_wall(level); i++)
                {
                    System.Threading.Thread.Sleep(10);
                    // Allows up to 500 rounds of a 10 ms sleep followed by an update, about five
                    // seconds, for the background remesh to finish and be picked up.
                    level.Update(0.01f);
                }
                Assert.True(in_wall(level));
                // The wall stopped the shot, so the level is not done and the fixed cannon at
                // index 1 never fired.
                Assert.False(level.LevelDone);
                Assert.Equal(0, level.tanks[1].fired);
            }
            finally
            {
                level.Quit();
            }
        }

        [Fact]
        public void CannonMayNotOverlapWallsOrCannons()
        {
            GameLevel around = new GameLevelList().levels[1];
            // The wall is tested straight from the level list, without an ActiveLevel. A
            // radius-0.3 ball is expected to touch it at x 0.4 but not at x 0.6 or at (0,2.6).
            Assert.True(around.BallIntersectsWalls(new Vector2(0.4f, 0), 0.3f));
            Assert.False(around.BallIntersectsWalls(new Vector2(0.6f, 0), 0.3f));
            Assert.False(around.BallIntersectsWalls(new Vector2(0, 2.6f), 0.3f));

            var level = new ActiveLevel(new ParticleManager());
            try
            {
                level.Reset(around);
                Assert.False(level.TankIntersectsTanks(0));
                // Placing cannon 0 half a unit from cannon 1 must register as an overlap. The
                // level's own starting positions do not overlap.
                level.tanks[0].pos = level.tanks[1].pos + new Vector2(0.5f, 0);
                Assert.True(level.TankIntersectsTanks(0));
            }
            finally
            {
                level.Quit();
            }
        }

        [Fact]
        public void LowerTimeIsNewBestAndSaved()
        {
            // The file is deleted both before and after the test, so saved scores neither leak
            // into it nor leave it.
            string file = Path.Combine(StorageContainer.TitleLocation, "save.dat");
            File.Delete(file);
            try
            {
                var scores = new Highscores();
                // A first time of 10 is a best. 12 is slower and is refused. 8 is faster and is
                // accepted.
                Assert.True(scores.RecordScore(7, 10f));
                Assert.False(scores.RecordScore(7, 12f));
                Assert.True(scores.RecordScore(7, 8f));
                scores.Save();

                // A new Highscores reads the saved file. A level with no saved time reports -1.
                Assert.Equal(8f, new Highscores().GetLevelScore(7));
                Assert.Equal(-1f, new Highscores().GetLevelScore(8));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void StartOpensOnFirstLevelWithoutBestTime()
        {
            string file = Path.Combine(StorageContainer.TitleLocation, "save.dat");
            var scores = new Highscores();
            // With a best time stored under 1, the game is expected to open on level index 1, not
            // 0.
            scores.RecordScore(1, 5f);
            scores.Save();
            int current = -1;
            try
            {
                using (var game = new GameMain())
                using (var timer = new System.Windows.Forms.Timer())
                {
                    // Closes the window once a few frames have run; Run returns after OnExiting.
                    timer.Interval = 500;
                    timer.Tick += (s, e) =>
                    {
                        // The current level is read from a private field by reflection. Closing
                        // the only form then ends Run.
                        current = (int)typeof(GameMain).GetField("m_current_level",
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game);
                        System.Windows.Forms.Application.OpenForms[0].Close();
                    };
                    timer.Start();
                    game.Run();
                }
            }
            finally
            {
                File.Delete(file);
            }
            // The check comes after the finally block, so save.dat is removed even when the game
            // fails to start.
            Assert.Equal(1, current);
        }

        private static ActiveLevel Play(int level_idx, int start, Vector3 look_dir, Action<ActiveLevel> before_fire)
        {
            GameLevel src = new GameLevelList().levels[level_idx];
            var level = new ActiveLevel(new ParticleManager());
            level.Reset(src);
            // The starting cannon fires along look_dir, so it must be set before StartSimulation.
            level.tanks[start].look_dir = look_dir;
            before_fire(level);
            level.StartSimulation(start);
            // At most 2000 steps of 0.01 s, which is 20 simulated seconds. If the run has not
            // finished by then, the next assertion fails.
            for (int i = 0; i < 2000 && !level.SimulationFinished; i++)
                level.Update(0.01f);
            Assert.True(level.SimulationFinished);
            return level;
        }
    }
}
