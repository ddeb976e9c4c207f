namespace RetroInstantMessenger
{
    partial class LoginForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button HelpButton;
        private System.Windows.Forms.Button SetupButton;
        private System.Windows.Forms.Button SignOnButton;
        private System.Windows.Forms.MaskedTextBox LoginPasswordField;
        private System.Windows.Forms.LinkLabel ScreenNameLink;
        private System.Windows.Forms.LinkLabel ForgotPasswordLink;
        private System.Windows.Forms.CheckBox SavePasswordCheckBox;
        private System.Windows.Forms.CheckBox AutoLoginCheckBox;
        private System.Windows.Forms.ComboBox ScreenNameComboBox;
        private System.Windows.Forms.Label ScreenNameLabel;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.Label VersionInfoLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private bool _isAppStarting = true;



        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this.HelpButton = new System.Windows.Forms.Button();
            this.SetupButton = new System.Windows.Forms.Button();
            this.SignOnButton = new System.Windows.Forms.Button();
            this.LoginPasswordField = new System.Windows.Forms.MaskedTextBox();
            this.ScreenNameLink = new System.Windows.Forms.LinkLabel();
            this.ForgotPasswordLink = new System.Windows.Forms.LinkLabel();
            this.SavePasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.AutoLoginCheckBox = new System.Windows.Forms.CheckBox();
            this.ScreenNameComboBox = new System.Windows.Forms.ComboBox();
            this.ScreenNameLabel = new System.Windows.Forms.Label();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.VersionInfoLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // HelpButton
            // 
            this.HelpButton.FlatAppearance.BorderSize = 3;
            resources.ApplyResources(this.HelpButton, "HelpButton");
            this.HelpButton.Name = "HelpButton";
            this.HelpButton.UseVisualStyleBackColor = true;
            this.HelpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // SetupButton
            // 
            this.SetupButton.FlatAppearance.BorderSize = 3;
            resources.ApplyResources(this.SetupButton, "SetupButton");
            this.SetupButton.Name = "SetupButton";
            this.SetupButton.UseVisualStyleBackColor = true;
            this.SetupButton.Click += new System.EventHandler(this.SetupButton_Click);
            // 
            // SignOnButton
            // 
            this.SignOnButton.FlatAppearance.BorderSize = 3;
            resources.ApplyResources(this.SignOnButton, "SignOnButton");
            this.SignOnButton.Name = "SignOnButton";
            this.SignOnButton.UseVisualStyleBackColor = true;
            this.SignOnButton.Click += new System.EventHandler(this.SignOnButton_Click);
            // 
            // LoginPasswordField
            // 
            resources.ApplyResources(this.LoginPasswordField, "LoginPasswordField");
            this.LoginPasswordField.Name = "LoginPasswordField";
            this.LoginPasswordField.PasswordChar = '*';
            this.LoginPasswordField.MaskInputRejected += new System.Windows.Forms.MaskInputRejectedEventHandler(this.LoginPasswordField_MaskInputRejected);
            // 
            // ScreenNameLink
            // 
            resources.ApplyResources(this.ScreenNameLink, "ScreenNameLink");
            this.ScreenNameLink.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.ScreenNameLink.Name = "ScreenNameLink";
            this.ScreenNameLink.TabStop = true;
            this.ScreenNameLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ScreenNameLink_LinkClicked);
            // 
            // ForgotPasswordLink
            // 
            resources.ApplyResources(this.ForgotPasswordLink, "ForgotPasswordLink");
            this.ForgotPasswordLink.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.ForgotPasswordLink.Name = "ForgotPasswordLink";
            this.ForgotPasswordLink.TabStop = true;
            this.ForgotPasswordLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ForgotPasswordLink_LinkClicked);
            // 
            // SavePasswordCheckBox
            // 
            resources.ApplyResources(this.SavePasswordCheckBox, "SavePasswordCheckBox");
            this.SavePasswordCheckBox.Name = "SavePasswordCheckBox";
            this.SavePasswordCheckBox.UseVisualStyleBackColor = true;
            this.SavePasswordCheckBox.CheckedChanged += new System.EventHandler(this.SavePasswordCheckBox_CheckedChanged);
            // 
            // AutoLoginCheckBox
            // 
            resources.ApplyResources(this.AutoLoginCheckBox, "AutoLoginCheckBox");
            this.AutoLoginCheckBox.Name = "AutoLoginCheckBox";
            this.AutoLoginCheckBox.UseVisualStyleBackColor = true;
            // 
            // ScreenNameComboBox
            // 
            resources.ApplyResources(this.ScreenNameComboBox, "ScreenNameComboBox");
            this.ScreenNameComboBox.FormattingEnabled = true;
            this.ScreenNameComboBox.Name = "ScreenNameComboBox";
            this.ScreenNameComboBox.SelectedIndexChanged += new System.EventHandler(this.ScreenNameComboBox_SelectedIndexChanged);
            // 
            // ScreenNameLabel
            // 
            resources.ApplyResources(this.ScreenNameLabel, "ScreenNameLabel");
            this.ScreenNameLabel.Name = "ScreenNameLabel";
            this.ScreenNameLabel.Click += new System.EventHandler(this.ScreenNameLabel_Click);
            // 
            // PasswordLabel
            // 
            resources.ApplyResources(this.PasswordLabel, "PasswordLabel");
            this.PasswordLabel.Name = "PasswordLabel";
            // 
            // VersionInfoLabel
            // 
            resources.ApplyResources(this.VersionInfoLabel, "VersionInfoLabel");
            this.VersionInfoLabel.Name = "VersionInfoLabel";
            this.VersionInfoLabel.Click += new System.EventHandler(this.VersionInfoLabel_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::RetroInstantMessenger.Properties.Resources.cage;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.PictureBox1_Click);
            // 
            // LoginForm
            // 
            this.AcceptButton = this.SignOnButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.VersionInfoLabel);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.ScreenNameLabel);
            this.Controls.Add(this.ScreenNameComboBox);
            this.Controls.Add(this.AutoLoginCheckBox);
            this.Controls.Add(this.SavePasswordCheckBox);
            this.Controls.Add(this.ForgotPasswordLink);
            this.Controls.Add(this.ScreenNameLink);
            this.Controls.Add(this.LoginPasswordField);
            this.Controls.Add(this.SignOnButton);
            this.Controls.Add(this.SetupButton);
            this.Controls.Add(this.HelpButton);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "LoginForm";
            this.Load += new System.EventHandler(this.LoginForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
