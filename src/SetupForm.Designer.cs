namespace RetroInstantMessenger
{
    partial class SetupForm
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupForm));
            this.sendMessageComboBox = new System.Windows.Forms.ComboBox();
            this.receiveMessageSoundComboBox = new System.Windows.Forms.ComboBox();
            this.sendMessageSoundComboBox = new System.Windows.Forms.ComboBox();
            this.buddyOnlineSoundComboBox = new System.Windows.Forms.ComboBox();
            this.buddyOfflineSoundComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.saveButton = new System.Windows.Forms.Button();
            this.backgroundThemeLabel = new System.Windows.Forms.Label();
            this.backgroundTheme = new System.Windows.Forms.ComboBox();
            this.darkModeCheckBox = new System.Windows.Forms.CheckBox();
            this.autoAwayCheckBox = new System.Windows.Forms.CheckBox();
            this.autoAwayMinutesNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.autoAwayMinutesLabel = new System.Windows.Forms.Label();
            this.autoOnlineAfterActivityCheckBox = new System.Windows.Forms.CheckBox();
            this.combineIMTabsCheckBox = new System.Windows.Forms.CheckBox();
            this.sendTypingNotificationsCheckBox = new System.Windows.Forms.CheckBox();
            this.advancedSettingsLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.updateAvailableLabel = new System.Windows.Forms.Label();
            this.chatHistoryLabel = new System.Windows.Forms.Label();
            this.chatHistoryModeLabel = new System.Windows.Forms.Label();
            this.chatHistoryModeComboBox = new System.Windows.Forms.ComboBox();
            this.chatHistoryMessageCountLabel = new System.Windows.Forms.Label();
            this.chatHistoryMessageCountNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.chatHistoryMessagesLabel = new System.Windows.Forms.Label();
            this.chatHistoryDirectoryLabel = new System.Windows.Forms.Label();
            this.chatHistoryDirectoryTextBox = new System.Windows.Forms.TextBox();
            this.chatHistoryDirectoryBrowseButton = new System.Windows.Forms.Button();
            this.chatHistoryTimeFormatLabel = new System.Windows.Forms.Label();
            this.chatHistoryTimeFormatComboBox = new System.Windows.Forms.ComboBox();
            this.chatHistoryDateFormatLabel = new System.Windows.Forms.Label();
            this.chatHistoryDateFormatComboBox = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.autoAwayMinutesNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chatHistoryMessageCountNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // sendMessageComboBox
            // 
            this.sendMessageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sendMessageComboBox.FormattingEnabled = true;
            this.sendMessageComboBox.Items.AddRange(new object[] {
            "Enter",
            "SHIFT+Enter"});
            this.sendMessageComboBox.Location = new System.Drawing.Point(150, 37);
            this.sendMessageComboBox.Name = "sendMessageComboBox";
            this.sendMessageComboBox.Size = new System.Drawing.Size(121, 21);
            this.sendMessageComboBox.TabIndex = 0;
            // 
            // receiveMessageSoundComboBox
            // 
            this.receiveMessageSoundComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.receiveMessageSoundComboBox.FormattingEnabled = true;
            this.receiveMessageSoundComboBox.Items.AddRange(new object[] {
            "None",
            "Retro"});
            this.receiveMessageSoundComboBox.Location = new System.Drawing.Point(150, 97);
            this.receiveMessageSoundComboBox.Name = "receiveMessageSoundComboBox";
            this.receiveMessageSoundComboBox.Size = new System.Drawing.Size(121, 21);
            this.receiveMessageSoundComboBox.TabIndex = 1;
            // 
            // sendMessageSoundComboBox
            // 
            this.sendMessageSoundComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sendMessageSoundComboBox.FormattingEnabled = true;
            this.sendMessageSoundComboBox.Items.AddRange(new object[] {
            "None",
            "Retro"});
            this.sendMessageSoundComboBox.Location = new System.Drawing.Point(150, 127);
            this.sendMessageSoundComboBox.Name = "sendMessageSoundComboBox";
            this.sendMessageSoundComboBox.Size = new System.Drawing.Size(121, 21);
            this.sendMessageSoundComboBox.TabIndex = 2;
            // 
            // buddyOnlineSoundComboBox
            // 
            this.buddyOnlineSoundComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.buddyOnlineSoundComboBox.FormattingEnabled = true;
            this.buddyOnlineSoundComboBox.Items.AddRange(new object[] {
            "None",
            "Retro"});
            this.buddyOnlineSoundComboBox.Location = new System.Drawing.Point(150, 157);
            this.buddyOnlineSoundComboBox.Name = "buddyOnlineSoundComboBox";
            this.buddyOnlineSoundComboBox.Size = new System.Drawing.Size(121, 21);
            this.buddyOnlineSoundComboBox.TabIndex = 3;
            // 
            // buddyOfflineSoundComboBox
            // 
            this.buddyOfflineSoundComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.buddyOfflineSoundComboBox.FormattingEnabled = true;
            this.buddyOfflineSoundComboBox.Items.AddRange(new object[] {
            "None",
            "Retro"});
            this.buddyOfflineSoundComboBox.Location = new System.Drawing.Point(150, 187);
            this.buddyOfflineSoundComboBox.Name = "buddyOfflineSoundComboBox";
            this.buddyOfflineSoundComboBox.Size = new System.Drawing.Size(121, 21);
            this.buddyOfflineSoundComboBox.TabIndex = 4;
            // 
            // backgroundThemeLabel
            // 
            this.backgroundThemeLabel.AutoSize = true;
            this.backgroundThemeLabel.Location = new System.Drawing.Point(12, 226);
            this.backgroundThemeLabel.Name = "backgroundThemeLabel";
            this.backgroundThemeLabel.Size = new System.Drawing.Size(101, 13);
            this.backgroundThemeLabel.TabIndex = 13;
            this.backgroundThemeLabel.Text = "Background Theme";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "General Settings:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(102, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Send message with:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Sound Settings:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 100);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(127, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Receive message sound:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 130);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(112, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Send message sound:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 160);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(103, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "Buddy online sound:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 192);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(103, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Buddy offline sound:";
            // 
            // backgroundTheme
            // 
            this.backgroundTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.backgroundTheme.FormattingEnabled = true;
            this.backgroundTheme.Items.AddRange(new object[] {
            "None",
            "Retro"});
            this.backgroundTheme.Location = new System.Drawing.Point(150, 218);
            this.backgroundTheme.Name = "backgroundTheme";
            this.backgroundTheme.Size = new System.Drawing.Size(121, 21);
            this.backgroundTheme.TabIndex = 5;
            // 
            // darkModeCheckBox
            // 
            this.darkModeCheckBox.AutoSize = true;
            this.darkModeCheckBox.Location = new System.Drawing.Point(150, 250);
            this.darkModeCheckBox.Name = "darkModeCheckBox";
            this.darkModeCheckBox.Size = new System.Drawing.Size(79, 17);
            this.darkModeCheckBox.TabIndex = 6;
            this.darkModeCheckBox.Text = "Dark Mode";
            this.darkModeCheckBox.UseVisualStyleBackColor = true;
            // 
            // autoAwayCheckBox
            // 
            this.autoAwayCheckBox.AutoSize = true;
            this.autoAwayCheckBox.Location = new System.Drawing.Point(150, 273);
            this.autoAwayCheckBox.Name = "autoAwayCheckBox";
            this.autoAwayCheckBox.Size = new System.Drawing.Size(141, 17);
            this.autoAwayCheckBox.TabIndex = 9;
            this.autoAwayCheckBox.Text = "Auto-away after";
            this.autoAwayCheckBox.UseVisualStyleBackColor = true;
            // 
            // autoAwayMinutesNumericUpDown
            // 
            this.autoAwayMinutesNumericUpDown.Location = new System.Drawing.Point(297, 272);
            this.autoAwayMinutesNumericUpDown.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.autoAwayMinutesNumericUpDown.Minimum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.autoAwayMinutesNumericUpDown.Name = "autoAwayMinutesNumericUpDown";
            this.autoAwayMinutesNumericUpDown.Size = new System.Drawing.Size(60, 20);
            this.autoAwayMinutesNumericUpDown.TabIndex = 10;
            this.autoAwayMinutesNumericUpDown.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // autoAwayMinutesLabel
            // 
            this.autoAwayMinutesLabel.AutoSize = true;
            this.autoAwayMinutesLabel.Location = new System.Drawing.Point(363, 275);
            this.autoAwayMinutesLabel.Name = "autoAwayMinutesLabel";
            this.autoAwayMinutesLabel.Size = new System.Drawing.Size(43, 13);
            this.autoAwayMinutesLabel.TabIndex = 11;
            this.autoAwayMinutesLabel.Text = "minutes";
            // 
            // autoOnlineAfterActivityCheckBox
            // 
            this.autoOnlineAfterActivityCheckBox.AutoSize = true;
            this.autoOnlineAfterActivityCheckBox.Location = new System.Drawing.Point(150, 296);
            this.autoOnlineAfterActivityCheckBox.Name = "autoOnlineAfterActivityCheckBox";
            this.autoOnlineAfterActivityCheckBox.Size = new System.Drawing.Size(171, 17);
            this.autoOnlineAfterActivityCheckBox.TabIndex = 12;
            this.autoOnlineAfterActivityCheckBox.Text = "Auto-online after activity";
            this.autoOnlineAfterActivityCheckBox.UseVisualStyleBackColor = true;
            // 
            // combineIMTabsCheckBox
            // 
            this.combineIMTabsCheckBox.AutoSize = true;
            this.combineIMTabsCheckBox.Location = new System.Drawing.Point(150, 319);
            this.combineIMTabsCheckBox.Name = "combineIMTabsCheckBox";
            this.combineIMTabsCheckBox.Size = new System.Drawing.Size(201, 17);
            this.combineIMTabsCheckBox.TabIndex = 13;
            this.combineIMTabsCheckBox.Text = "Combine IM tabs into a single window";
            this.combineIMTabsCheckBox.UseVisualStyleBackColor = true;
            // 
            // sendTypingNotificationsCheckBox
            // 
            this.sendTypingNotificationsCheckBox.AutoSize = true;
            this.sendTypingNotificationsCheckBox.Location = new System.Drawing.Point(150, 342);
            this.sendTypingNotificationsCheckBox.Name = "sendTypingNotificationsCheckBox";
            this.sendTypingNotificationsCheckBox.Size = new System.Drawing.Size(151, 17);
            this.sendTypingNotificationsCheckBox.TabIndex = 14;
            this.sendTypingNotificationsCheckBox.Text = "Send typing notifications";
            this.sendTypingNotificationsCheckBox.UseVisualStyleBackColor = true;
            // 
            // chatHistoryLabel
            // 
            this.chatHistoryLabel.AutoSize = true;
            this.chatHistoryLabel.Location = new System.Drawing.Point(12, 375);
            this.chatHistoryLabel.Name = "chatHistoryLabel";
            this.chatHistoryLabel.Size = new System.Drawing.Size(98, 13);
            this.chatHistoryLabel.TabIndex = 17;
            this.chatHistoryLabel.Text = "Chat History Settings:";
            // 
            // chatHistoryModeLabel
            // 
            this.chatHistoryModeLabel.AutoSize = true;
            this.chatHistoryModeLabel.Location = new System.Drawing.Point(12, 398);
            this.chatHistoryModeLabel.Name = "chatHistoryModeLabel";
            this.chatHistoryModeLabel.Size = new System.Drawing.Size(72, 13);
            this.chatHistoryModeLabel.TabIndex = 24;
            this.chatHistoryModeLabel.Text = "Chat history:";
            // 
            // chatHistoryModeComboBox
            // 
            this.chatHistoryModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.chatHistoryModeComboBox.FormattingEnabled = true;
            this.chatHistoryModeComboBox.Items.AddRange(new object[] {
            "Keep",
            "Clear history on restart",
            "Don't keep"});
            this.chatHistoryModeComboBox.Location = new System.Drawing.Point(150, 395);
            this.chatHistoryModeComboBox.Name = "chatHistoryModeComboBox";
            this.chatHistoryModeComboBox.Size = new System.Drawing.Size(200, 21);
            this.chatHistoryModeComboBox.TabIndex = 18;
            this.chatHistoryModeComboBox.SelectedIndexChanged += new System.EventHandler(this.chatHistoryModeComboBox_SelectedIndexChanged);
            // 
            // chatHistoryMessageCountLabel
            // 
            this.chatHistoryMessageCountLabel.AutoSize = true;
            this.chatHistoryMessageCountLabel.Location = new System.Drawing.Point(12, 425);
            this.chatHistoryMessageCountLabel.Name = "chatHistoryMessageCountLabel";
            this.chatHistoryMessageCountLabel.Size = new System.Drawing.Size(129, 13);
            this.chatHistoryMessageCountLabel.TabIndex = 19;
            this.chatHistoryMessageCountLabel.Text = "Show the last";
            // 
            // chatHistoryMessageCountNumericUpDown
            // 
            this.chatHistoryMessageCountNumericUpDown.Location = new System.Drawing.Point(150, 422);
            this.chatHistoryMessageCountNumericUpDown.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.chatHistoryMessageCountNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.chatHistoryMessageCountNumericUpDown.Name = "chatHistoryMessageCountNumericUpDown";
            this.chatHistoryMessageCountNumericUpDown.Size = new System.Drawing.Size(60, 20);
            this.chatHistoryMessageCountNumericUpDown.TabIndex = 20;
            this.chatHistoryMessageCountNumericUpDown.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // chatHistoryMessagesLabel
            // 
            this.chatHistoryMessagesLabel.AutoSize = true;
            this.chatHistoryMessagesLabel.Location = new System.Drawing.Point(220, 425);
            this.chatHistoryMessagesLabel.Name = "chatHistoryMessagesLabel";
            this.chatHistoryMessagesLabel.Size = new System.Drawing.Size(120, 13);
            this.chatHistoryMessagesLabel.TabIndex = 21;
            this.chatHistoryMessagesLabel.Text = "messages from history";
            // 
            // chatHistoryDirectoryLabel
            // 
            this.chatHistoryDirectoryLabel.AutoSize = true;
            this.chatHistoryDirectoryLabel.Location = new System.Drawing.Point(12, 455);
            this.chatHistoryDirectoryLabel.Name = "chatHistoryDirectoryLabel";
            this.chatHistoryDirectoryLabel.Size = new System.Drawing.Size(98, 13);
            this.chatHistoryDirectoryLabel.TabIndex = 21;
            this.chatHistoryDirectoryLabel.Text = "History Directory:";
            // 
            // chatHistoryDirectoryTextBox
            // 
            this.chatHistoryDirectoryTextBox.Location = new System.Drawing.Point(150, 452);
            this.chatHistoryDirectoryTextBox.Name = "chatHistoryDirectoryTextBox";
            this.chatHistoryDirectoryTextBox.Size = new System.Drawing.Size(200, 20);
            this.chatHistoryDirectoryTextBox.TabIndex = 22;
            // 
            // chatHistoryDirectoryBrowseButton
            // 
            this.chatHistoryDirectoryBrowseButton.Location = new System.Drawing.Point(360, 450);
            this.chatHistoryDirectoryBrowseButton.Name = "chatHistoryDirectoryBrowseButton";
            this.chatHistoryDirectoryBrowseButton.Size = new System.Drawing.Size(60, 23);
            this.chatHistoryDirectoryBrowseButton.TabIndex = 23;
            this.chatHistoryDirectoryBrowseButton.Text = "Browse";
            this.chatHistoryDirectoryBrowseButton.UseVisualStyleBackColor = true;
            this.chatHistoryDirectoryBrowseButton.Click += new System.EventHandler(this.chatHistoryDirectoryBrowseButton_Click);
            // 
            // chatHistoryTimeFormatLabel
            // 
            this.chatHistoryTimeFormatLabel.AutoSize = true;
            this.chatHistoryTimeFormatLabel.Location = new System.Drawing.Point(12, 485);
            this.chatHistoryTimeFormatLabel.Name = "chatHistoryTimeFormatLabel";
            this.chatHistoryTimeFormatLabel.Size = new System.Drawing.Size(71, 13);
            this.chatHistoryTimeFormatLabel.TabIndex = 25;
            this.chatHistoryTimeFormatLabel.Text = "Time format:";
            // 
            // chatHistoryTimeFormatComboBox
            // 
            this.chatHistoryTimeFormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.chatHistoryTimeFormatComboBox.FormattingEnabled = true;
            this.chatHistoryTimeFormatComboBox.Items.AddRange(new object[] {
            "12 hour (h:mm:ss AM/PM)",
            "24 hour (HH:mm:ss)"});
            this.chatHistoryTimeFormatComboBox.Location = new System.Drawing.Point(150, 482);
            this.chatHistoryTimeFormatComboBox.Name = "chatHistoryTimeFormatComboBox";
            this.chatHistoryTimeFormatComboBox.Size = new System.Drawing.Size(200, 21);
            this.chatHistoryTimeFormatComboBox.TabIndex = 26;
            // 
            // chatHistoryDateFormatLabel
            // 
            this.chatHistoryDateFormatLabel.AutoSize = true;
            this.chatHistoryDateFormatLabel.Location = new System.Drawing.Point(12, 515);
            this.chatHistoryDateFormatLabel.Name = "chatHistoryDateFormatLabel";
            this.chatHistoryDateFormatLabel.Size = new System.Drawing.Size(71, 13);
            this.chatHistoryDateFormatLabel.TabIndex = 27;
            this.chatHistoryDateFormatLabel.Text = "Date format:";
            // 
            // chatHistoryDateFormatComboBox
            // 
            this.chatHistoryDateFormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.chatHistoryDateFormatComboBox.FormattingEnabled = true;
            this.chatHistoryDateFormatComboBox.Items.AddRange(new object[] {
            "mm/dd/yyyy",
            "dd/mm/yyyy",
            "yyyy/mm/dd",
            "yyyy/dd/mm"});
            this.chatHistoryDateFormatComboBox.Location = new System.Drawing.Point(150, 512);
            this.chatHistoryDateFormatComboBox.Name = "chatHistoryDateFormatComboBox";
            this.chatHistoryDateFormatComboBox.Size = new System.Drawing.Size(200, 21);
            this.chatHistoryDateFormatComboBox.TabIndex = 28;
            // 
            // advancedSettingsLabel
            // 
            this.advancedSettingsLabel.AutoSize = true;
            this.advancedSettingsLabel.Location = new System.Drawing.Point(12, 253);
            this.advancedSettingsLabel.Name = "advancedSettingsLabel";
            this.advancedSettingsLabel.Size = new System.Drawing.Size(100, 13);
            this.advancedSettingsLabel.TabIndex = 13;
            this.advancedSettingsLabel.Text = "Advanced Settings:";
            // 
            // versionLabel
            // 
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new System.Drawing.Point(12, 595);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(80, 13);
            this.versionLabel.TabIndex = 15;
            this.versionLabel.Text = "Version: 1.3.4.2";
            this.versionLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            // 
            // updateAvailableLabel
            // 
            this.updateAvailableLabel.AutoSize = true;
            this.updateAvailableLabel.Location = new System.Drawing.Point(12, 610);
            this.updateAvailableLabel.Name = "updateAvailableLabel";
            this.updateAvailableLabel.Size = new System.Drawing.Size(120, 13);
            this.updateAvailableLabel.TabIndex = 16;
            this.updateAvailableLabel.Text = "New version available: ";
            this.updateAvailableLabel.ForeColor = System.Drawing.Color.DodgerBlue;
            this.updateAvailableLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.updateAvailableLabel.Visible = false;
            this.updateAvailableLabel.Click += new System.EventHandler(this.updateAvailableLabel_Click);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(400, 590);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 14;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // SetupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 630);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Controls.Add(this.autoOnlineAfterActivityCheckBox);
            this.Controls.Add(this.combineIMTabsCheckBox);
            this.Controls.Add(this.sendTypingNotificationsCheckBox);
            this.Controls.Add(this.chatHistoryLabel);
            this.Controls.Add(this.chatHistoryModeLabel);
            this.Controls.Add(this.chatHistoryModeComboBox);
            this.Controls.Add(this.chatHistoryMessageCountLabel);
            this.Controls.Add(this.chatHistoryMessageCountNumericUpDown);
            this.Controls.Add(this.chatHistoryMessagesLabel);
            this.Controls.Add(this.chatHistoryDirectoryLabel);
            this.Controls.Add(this.chatHistoryDirectoryTextBox);
            this.Controls.Add(this.chatHistoryDirectoryBrowseButton);
            this.Controls.Add(this.chatHistoryTimeFormatLabel);
            this.Controls.Add(this.chatHistoryTimeFormatComboBox);
            this.Controls.Add(this.chatHistoryDateFormatLabel);
            this.Controls.Add(this.chatHistoryDateFormatComboBox);
            this.Controls.Add(this.autoAwayMinutesLabel);
            this.Controls.Add(this.autoAwayMinutesNumericUpDown);
            this.Controls.Add(this.autoAwayCheckBox);
            this.Controls.Add(this.darkModeCheckBox);
            this.Controls.Add(this.advancedSettingsLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.updateAvailableLabel);
            this.Controls.Add(this.backgroundTheme);
            this.Controls.Add(this.backgroundThemeLabel);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buddyOfflineSoundComboBox);
            this.Controls.Add(this.buddyOnlineSoundComboBox);
            this.Controls.Add(this.sendMessageSoundComboBox);
            this.Controls.Add(this.receiveMessageSoundComboBox);
            this.Controls.Add(this.sendMessageComboBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SetupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Setup";
            this.Load += new System.EventHandler(this.SetupForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.autoAwayMinutesNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chatHistoryMessageCountNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox sendMessageComboBox;
        private System.Windows.Forms.ComboBox receiveMessageSoundComboBox;
        private System.Windows.Forms.ComboBox sendMessageSoundComboBox;
        private System.Windows.Forms.ComboBox buddyOnlineSoundComboBox;
        private System.Windows.Forms.ComboBox buddyOfflineSoundComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Label backgroundThemeLabel;
        private System.Windows.Forms.ComboBox backgroundTheme;
        private System.Windows.Forms.CheckBox darkModeCheckBox;
        private System.Windows.Forms.CheckBox autoAwayCheckBox;
        private System.Windows.Forms.NumericUpDown autoAwayMinutesNumericUpDown;
        private System.Windows.Forms.Label autoAwayMinutesLabel;
        private System.Windows.Forms.CheckBox autoOnlineAfterActivityCheckBox;
        private System.Windows.Forms.CheckBox combineIMTabsCheckBox;
        private System.Windows.Forms.CheckBox sendTypingNotificationsCheckBox;
        private System.Windows.Forms.Label advancedSettingsLabel;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Label updateAvailableLabel;
        private System.Windows.Forms.Label chatHistoryLabel;
        private System.Windows.Forms.Label chatHistoryModeLabel;
        private System.Windows.Forms.ComboBox chatHistoryModeComboBox;
        private System.Windows.Forms.Label chatHistoryMessageCountLabel;
        private System.Windows.Forms.NumericUpDown chatHistoryMessageCountNumericUpDown;
        private System.Windows.Forms.Label chatHistoryMessagesLabel;
        private System.Windows.Forms.Label chatHistoryDirectoryLabel;
        private System.Windows.Forms.TextBox chatHistoryDirectoryTextBox;
        private System.Windows.Forms.Button chatHistoryDirectoryBrowseButton;
        private System.Windows.Forms.Label chatHistoryTimeFormatLabel;
        private System.Windows.Forms.ComboBox chatHistoryTimeFormatComboBox;
        private System.Windows.Forms.Label chatHistoryDateFormatLabel;
        private System.Windows.Forms.ComboBox chatHistoryDateFormatComboBox;
    }
}
