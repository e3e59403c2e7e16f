/*
 * Tests the level editor's public types. LevelList writes levels.xml and a fresh LevelList reads
 * it back. The LevelEditor control picks and drags items when fed synthetic mouse events.
 * MainForm's buttons add and delete items. Each test builds its own objects, so the only shared
 * state is the process working directory, which the save test points at a new temporary folder and
 * then restores. Message boxes are handled by a Windows Forms timer that fires inside the dialog's
 * own message loop and closes it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TankLevelEditor.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Exposes the control's own mouse events so a test can drive it without a window.
        /// </summary>
        class TestEditor : LevelEditor
        {
            /// <summary>
            /// MouseEventArgs takes button, clicks, x, y and wheel delta. All three helpers report
            /// the left button, so a Drag between Down and Up counts as a drag with the button
            /// held. Only Down and Up carry a click count of 1.
            /// </summary>
            public void Down(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public void Drag(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
            public void Up(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        }

        [Fact]
        public void LevelListSavesAndReadsBack()
        {
            // LevelList and the damaged-file step use the relative name levels.xml, so the test
            // moves into an empty temporary folder. The list then starts empty and no real file is
            // touched. The old directory is restored before the folder is deleted, because Windows
            // cannot delete the process's current directory.
            string old_dir = Directory.GetCurrentDirectory();
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                Directory.SetCurrentDirectory(dir);
                LevelList list = new LevelList();
                Assert.Empty(list.levels);

                Level level = new Level();
                level.Name = "Bridge";
                level.UniqueId = 42;
                Tank tank = new Tank();
                tank.pos = new PointF(2.5f, 7.25f);
                tank.Type = TankType.Gun3;
                tank.Bullets = 4;
                tank.FixedPosition = true;
                level.tanks.Add(tank);
                Wall wall = new Wall();
                wall.pt1 = new PointF(1, 2);
                wall.pt2 = new PointF(9.5f, 0.75f);
                wall.Type = WallType.HoleDeep;
                wall.Thickness = 1.5f;
                level.walls.Add(wall);
                list.levels.Add(level);
                list.Save();

                // A new LevelList reads back what Save wrote. The chosen values (2.5, 7.25, 0.75,
                // 9.5, 1.5) are exact in binary floating point, so plain equality holds after the
                // text round trip.
                Level read = Assert.Single(new LevelList().levels);
                Assert.Equal("Bridge", read.Name);
                Assert.Equal(42, read.UniqueId);
                Tank t = Assert.Single(read.tanks);
                Assert.Equal(new PointF(2.5f, 7.25f), t.pos);
                Assert.Equal(TankType.Gun3, t.Type);
                Assert.Equal(4, t.Bullets);
                Assert.True(t.FixedPosition);
                Wall w = Assert.Single(read.walls);
                Assert.Equal(new PointF(1, 2), w.pt1);
                Assert.Equal(new PointF(9.5f, 0.75f), w.pt2);
                Assert.Equal(WallType.HoleDeep, w.Type);
                Assert.Equal(1.5f, w.Thickness);

                // A damaged file is reported before a Save could overwrite it.
                File.WriteAllText("levels.xml", "<levels><level><name value=\"Bridge\" />");
                string shown = null;
                // The constructor's error dialog is modal and runs its own message loop, so this
                // timer still ticks while it is open. After 200 ms the tick records the caption of
                // the first open form and closes it, which lets the constructor return. If no
                // dialog appears, the timer is disposed before it ticks and shown stays null.
                using (var timer = new Timer())
                {
                    timer.Interval = 200;
                    timer.Tick += (s, e) =>
                    {
                        shown = Application.OpenForms[0].Text;
                        Application.OpenForms[0].Close();
                    };
                    timer.Start();
                    new LevelList();
                }
                Assert.Equal("Error loading!", shown);
            }
            finally
            {
                Directory.SetCurrentDirectory(old_dir);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EditorSelectsByClickAndDragsWithinMap()
        {
            TestEditor editor = new TestEditor();
            // At 300 pixels square the editor draws 30 pixels per map unit, so the whole map spans
            // 0 to 10 in each direction.
            editor.Size = new Size(300, 300);
            Level level = new Level();
            Tank tank = new Tank();
            tank.pos = new PointF(2, 2);
            level.tanks.Add(tank);
            Wall wall = new Wall();
            level.walls.Add(wall);
            editor.EditLevel = level;

            // 30 pixels a map unit: the tank at (60,60), the wall ends at (150,120) and (150,180).
            editor.Down(62, 61);
            // The click at (62,61) lands a couple of pixels from the tank's centre at (60,60) and
            // still selects it. The click at (250,250) touches nothing and clears the selection.
            Assert.Same(tank, editor.ActiveItem);
            editor.Down(250, 250);
            Assert.Null(editor.ActiveItem);
            editor.Down(150, 180);
            // The click at (150,180) hits the wall's end at map (5,6), so the wall itself becomes
            // the active item.
            Assert.Same(wall, editor.ActiveItem);

            editor.Down(150, 180);
            editor.Drag(180, 150);
            editor.Up(180, 150);
            editor.Drag(200, 200);
            // The press at (150,180) grabs pt2, and dragging to (180,150) moves it to (180/30,
            // 150/30) = (6,5). The later Drag to (200,200) comes after Up, so it moves nothing.
            // pt1 stays at (5,4) throughout.
            Assert.Equal(new PointF(6, 5), wall.pt2);
            Assert.Equal(new PointF(5, 4), wall.pt1);

            editor.Down(180, 150);
            editor.Drag(500, -100);
            editor.Up(500, -100);
            // Dragging to (500,-100) would give (16.7,-3.3) in map units. The editor limits this
            // to the map, leaving pt2 at (10,0).
            Assert.Equal(new PointF(10, 0), wall.pt2);
        }

        // PerformClick ignores a button on a form that is not shown, so the click is raised directly.
        static void Click(Form form, string name)
        {
            // Finds the button by name among the form's direct children and raises its protected
            // OnClick by reflection. A button nested in another container would not be found and
            // the call would fail.
            typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.Controls[name], new object[] { EventArgs.Empty });
        }

        [Fact]
        public void MainFormButtonsAddAndDeleteItems()
        {
            // The form is never shown; disposing it at the end of the using block releases its
            // controls.
            using (MainForm form = new MainForm())
            {
                LevelEditor editor = (LevelEditor)form.Controls["levelEditor"];
                // The editor has no level until the new-level button creates one.
                Click(form, "newLevelButton");
                Level level = editor.EditLevel;
                Assert.NotNull(level);

                // Each add button puts one new item in the level and makes it the active item.
                // Delete then removes only the active item, which is the wall, so the tank stays.
                Click(form, "addTankButton");
                Assert.Same(Assert.Single(level.tanks), editor.ActiveItem);
                Click(form, "addWallButton");
                Assert.Same(Assert.Single(level.walls), editor.ActiveItem);
                Click(form, "deleteButton");
                Assert.Empty(level.walls);
                Assert.Single(level.tanks);
            }
        }
    }
}
