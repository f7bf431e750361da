namespace DrataLix
{
    public partial class Install
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Install));
            this.installGroupBox = new System.Windows.Forms.GroupBox();
            this.exitButton = new System.Windows.Forms.Button();
            this.installButton = new System.Windows.Forms.Button();
            this.installProgressBar = new System.Windows.Forms.ProgressBar();
            this.installLocationLabel = new System.Windows.Forms.Label();
            this.installLocationTextbox = new System.Windows.Forms.TextBox();
            this.browseInstallLocationButton = new System.Windows.Forms.Button();
            this.installGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // installGroupBox
            // 
            this.installGroupBox.Controls.Add(this.exitButton);
            this.installGroupBox.Controls.Add(this.installButton);
            this.installGroupBox.Controls.Add(this.installProgressBar);
            this.installGroupBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.installGroupBox.Location = new System.Drawing.Point(0, 55);
            this.installGroupBox.Margin = new System.Windows.Forms.Padding(2);
            this.installGroupBox.Name = "installGroupBox";
            this.installGroupBox.Padding = new System.Windows.Forms.Padding(2);
            this.installGroupBox.Size = new System.Drawing.Size(423, 77);
            this.installGroupBox.TabIndex = 0;
            this.installGroupBox.TabStop = false;
            this.installGroupBox.Text = "Install (Latest version: fetching...)";
            // 
            // exitButton
            // 
            this.exitButton.Location = new System.Drawing.Point(214, 42);
            this.exitButton.Margin = new System.Windows.Forms.Padding(2);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(200, 26);
            this.exitButton.TabIndex = 2;
            this.exitButton.Text = "Exit";
            this.exitButton.UseVisualStyleBackColor = true;
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // installButton
            // 
            this.installButton.Enabled = false;
            this.installButton.Location = new System.Drawing.Point(9, 42);
            this.installButton.Margin = new System.Windows.Forms.Padding(2);
            this.installButton.Name = "installButton";
            this.installButton.Size = new System.Drawing.Size(200, 26);
            this.installButton.TabIndex = 1;
            this.installButton.Text = "Start installation";
            this.installButton.UseVisualStyleBackColor = true;
            this.installButton.Click += new System.EventHandler(this.installButton_Click);
            // 
            // installProgressBar
            // 
            this.installProgressBar.Location = new System.Drawing.Point(9, 19);
            this.installProgressBar.Margin = new System.Windows.Forms.Padding(2);
            this.installProgressBar.Name = "installProgressBar";
            this.installProgressBar.Size = new System.Drawing.Size(405, 19);
            this.installProgressBar.TabIndex = 0;
            // 
            // installLocationLabel
            // 
            this.installLocationLabel.AutoSize = true;
            this.installLocationLabel.Location = new System.Drawing.Point(7, 7);
            this.installLocationLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.installLocationLabel.Name = "installLocationLabel";
            this.installLocationLabel.Size = new System.Drawing.Size(100, 13);
            this.installLocationLabel.TabIndex = 1;
            this.installLocationLabel.Text = "Installation location:";
            // 
            // installLocationTextbox
            // 
            this.installLocationTextbox.Location = new System.Drawing.Point(9, 24);
            this.installLocationTextbox.Margin = new System.Windows.Forms.Padding(2);
            this.installLocationTextbox.Name = "installLocationTextbox";
            this.installLocationTextbox.Size = new System.Drawing.Size(333, 20);
            this.installLocationTextbox.TabIndex = 2;
            this.installLocationTextbox.TextChanged += new System.EventHandler(this.installLocationTextbox_TextChanged);
            // 
            // browseInstallLocationButton
            // 
            this.browseInstallLocationButton.Location = new System.Drawing.Point(346, 23);
            this.browseInstallLocationButton.Margin = new System.Windows.Forms.Padding(2);
            this.browseInstallLocationButton.Name = "browseInstallLocationButton";
            this.browseInstallLocationButton.Size = new System.Drawing.Size(68, 22);
            this.browseInstallLocationButton.TabIndex = 3;
            this.browseInstallLocationButton.Text = "Browse";
            this.browseInstallLocationButton.UseVisualStyleBackColor = true;
            this.browseInstallLocationButton.Click += new System.EventHandler(this.browseInstallLocationButton_Click);
            // 
            // Install
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(423, 132);
            this.Controls.Add(this.browseInstallLocationButton);
            this.Controls.Add(this.installLocationTextbox);
            this.Controls.Add(this.installLocationLabel);
            this.Controls.Add(this.installGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "Install";
            this.Text = "pxpm® | Windows Installer";
            this.Load += new System.EventHandler(this.Main_Load);
            this.installGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox installGroupBox;
        private System.Windows.Forms.ProgressBar installProgressBar;
        private System.Windows.Forms.Button installButton;
        private System.Windows.Forms.Button exitButton;
        private System.Windows.Forms.Label installLocationLabel;
        private System.Windows.Forms.TextBox installLocationTextbox;
        private System.Windows.Forms.Button browseInstallLocationButton;
    }
}
