namespace TankLevelEditor
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.levelListBox = new System.Windows.Forms.ListBox();
            this.levelEditor = new TankLevelEditor.LevelEditor();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.newLevelButton = new System.Windows.Forms.Button();
            this.addTankButton = new System.Windows.Forms.Button();
            this.addWallButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // levelListBox
            // 
            this.levelListBox.DisplayMember = "Name";
            this.levelListBox.FormattingEnabled = true;
            this.levelListBox.Location = new System.Drawing.Point(12, 12);
            this.levelListBox.Name = "levelListBox";
            this.levelListBox.Size = new System.Drawing.Size(150, 316);
            this.levelListBox.TabIndex = 0;
            this.levelListBox.SelectedIndexChanged += new System.EventHandler(this.levelListBox_SelectedIndexChanged);
            // 
            // levelEditor
            // 
            this.levelEditor.Location = new System.Drawing.Point(168, 12);
            this.levelEditor.Name = "levelEditor";
            this.levelEditor.Size = new System.Drawing.Size(315, 315);
            this.levelEditor.TabIndex = 1;
            this.levelEditor.LevelChangedEvent += new TankLevelEditor.ItemCallback(this.levelEditor_LevelChanged);
            this.levelEditor.ActiveItemChangedEvent += new TankLevelEditor.ItemCallback(this.levelEditor_ActiveItemChanged);
            // 
            // propertyGrid
            // 
            this.propertyGrid.Location = new System.Drawing.Point(489, 12);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(203, 315);
            this.propertyGrid.TabIndex = 2;
            this.propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid_PropertyValueChanged);
            // 
            // newLevelButton
            // 
            this.newLevelButton.Location = new System.Drawing.Point(12, 333);
            this.newLevelButton.Name = "newLevelButton";
            this.newLevelButton.Size = new System.Drawing.Size(75, 23);
            this.newLevelButton.TabIndex = 3;
            this.newLevelButton.Text = "New level";
            this.newLevelButton.UseVisualStyleBackColor = true;
            this.newLevelButton.Click += new System.EventHandler(this.newLevelButton_Click);
            // 
            // addTankButton
            // 
            this.addTankButton.Location = new System.Drawing.Point(93, 333);
            this.addTankButton.Name = "addTankButton";
            this.addTankButton.Size = new System.Drawing.Size(75, 23);
            this.addTankButton.TabIndex = 4;
            this.addTankButton.Text = "Add tank";
            this.addTankButton.UseVisualStyleBackColor = true;
            this.addTankButton.Click += new System.EventHandler(this.addTankButton_Click);
            // 
            // addWallButton
            // 
            this.addWallButton.Location = new System.Drawing.Point(174, 333);
            this.addWallButton.Name = "addWallButton";
            this.addWallButton.Size = new System.Drawing.Size(75, 23);
            this.addWallButton.TabIndex = 5;
            this.addWallButton.Text = "Add wall";
            this.addWallButton.UseVisualStyleBackColor = true;
            this.addWallButton.Click += new System.EventHandler(this.addWallButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Location = new System.Drawing.Point(255, 333);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(75, 23);
            this.deleteButton.TabIndex = 6;
            this.deleteButton.Text = "Delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(336, 333);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 7;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(704, 368);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.addWallButton);
            this.Controls.Add(this.addTankButton);
            this.Controls.Add(this.newLevelButton);
            this.Controls.Add(this.propertyGrid);
            this.Controls.Add(this.levelEditor);
            this.Controls.Add(this.levelListBox);
            this.Name = "MainForm";
            this.Text = "Tank Level Editor";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox levelListBox;
        private TankLevelEditor.LevelEditor levelEditor;
        private System.Windows.Forms.PropertyGrid propertyGrid;
        private System.Windows.Forms.Button newLevelButton;
        private System.Windows.Forms.Button addTankButton;
        private System.Windows.Forms.Button addWallButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button saveButton;
    }
}
