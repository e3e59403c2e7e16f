/*
 * Main window: lists the levels that LevelList reads from levels.xml in the working directory,
 * edits the picked one in the LevelEditor and shows the active item, or the level while no item
 * is active, in a property grid. The buttons add a level, a tank or a wall, delete the active item
 * and save the whole list back.
 */
using System;
using System.Windows.Forms;

namespace TankLevelEditor
{
    public partial class MainForm : Form
    {
        private LevelList m_level_list = new LevelList();

        public MainForm()
        {
            InitializeComponent();
            levelListBox.Items.AddRange(m_level_list.levels.ToArray());
        }

        private void levelListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            levelEditor.EditLevel = (Level)levelListBox.SelectedItem;
        }

        private void levelEditor_LevelChanged(object level)
        {
            propertyGrid.SelectedObject = level;
        }

        private void levelEditor_ActiveItemChanged(object item)
        {
            propertyGrid.SelectedObject = item ?? levelEditor.EditLevel;
        }

        private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            levelEditor.Invalidate();
            // Putting the level back in its slot makes the list show a new name.
            levelListBox.Items[levelListBox.SelectedIndex] = levelListBox.SelectedItem;
        }

        private void newLevelButton_Click(object sender, EventArgs e)
        {
            Level level = new Level();
            m_level_list.levels.Add(level);
            levelListBox.SelectedIndex = levelListBox.Items.Add(level);
        }

        private void addTankButton_Click(object sender, EventArgs e)
        {
            if (levelEditor.EditLevel == null) return;
            Tank tank = new Tank();
            levelEditor.EditLevel.tanks.Add(tank);
            levelEditor.ActiveItem = tank;
        }

        private void addWallButton_Click(object sender, EventArgs e)
        {
            if (levelEditor.EditLevel == null) return;
            Wall wall = new Wall();
            levelEditor.EditLevel.walls.Add(wall);
            levelEditor.ActiveItem = wall;
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (levelEditor.ActiveItem == null) return;
            levelEditor.EditLevel.tanks.Remove(levelEditor.ActiveItem as Tank);
            levelEditor.EditLevel.walls.Remove(levelEditor.ActiveItem as Wall);
            levelEditor.ActiveItem = null;
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            m_level_list.Save();
        }
    }
}
