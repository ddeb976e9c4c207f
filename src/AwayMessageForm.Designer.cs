namespace RetroInstantMessenger
{
    partial class AwayMessageForm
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
            this.labelDropdownLabel = new System.Windows.Forms.Label();
            this.labelDropdown = new System.Windows.Forms.ComboBox();
            this.enterMessageLabel = new System.Windows.Forms.Label();
            this.awayMessageRichTextBox = new System.Windows.Forms.RichTextBox();
            this.deleteButton = new System.Windows.Forms.Button();
            this.fontButton = new System.Windows.Forms.Button();
            this.fontColorButton = new System.Windows.Forms.Button();
            this.backgroundColorButton = new System.Windows.Forms.Button();
            this.smallerButton = new System.Windows.Forms.Button();
            this.normalButton = new System.Windows.Forms.Button();
            this.largerButton = new System.Windows.Forms.Button();
            this.boldButton = new System.Windows.Forms.Button();
            this.italicButton = new System.Windows.Forms.Button();
            this.underlineButton = new System.Windows.Forms.Button();
            this.linkButton = new System.Windows.Forms.Button();
            this.emojiButton = new System.Windows.Forms.Button();
            this.saveForLaterCheckBox = new System.Windows.Forms.CheckBox();
            this.imAwayButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelDropdownLabel
            // 
            this.labelDropdownLabel.AutoSize = true;
            this.labelDropdownLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDropdownLabel.Location = new System.Drawing.Point(8, 9);
            this.labelDropdownLabel.Name = "labelDropdownLabel";
            this.labelDropdownLabel.Size = new System.Drawing.Size(70, 13);
            this.labelDropdownLabel.TabIndex = 0;
            this.labelDropdownLabel.Text = "Enter label:";
            // 
            // labelDropdown
            // 
            this.labelDropdown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.labelDropdown.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelDropdown.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDropdown.FormattingEnabled = true;
            this.labelDropdown.Location = new System.Drawing.Point(84, 6);
            this.labelDropdown.Name = "labelDropdown";
            this.labelDropdown.Size = new System.Drawing.Size(200, 21);
            this.labelDropdown.TabIndex = 1;
            this.labelDropdown.SelectedIndexChanged += new System.EventHandler(this.labelDropdown_SelectedIndexChanged);
            // 
            // deleteButton
            // 
            this.deleteButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.deleteButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.deleteButton.Location = new System.Drawing.Point(290, 5);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(50, 23);
            this.deleteButton.TabIndex = 2;
            this.deleteButton.Text = "Delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // enterMessageLabel
            // 
            this.enterMessageLabel.AutoSize = true;
            this.enterMessageLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.enterMessageLabel.Location = new System.Drawing.Point(8, 35);
            this.enterMessageLabel.Name = "enterMessageLabel";
            this.enterMessageLabel.Size = new System.Drawing.Size(128, 13);
            this.enterMessageLabel.TabIndex = 2;
            this.enterMessageLabel.Text = "Enter new Away message:";
            // 
            // awayMessageRichTextBox
            // 
            this.awayMessageRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.awayMessageRichTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.awayMessageRichTextBox.Location = new System.Drawing.Point(8, 112);
            this.awayMessageRichTextBox.Name = "awayMessageRichTextBox";
            this.awayMessageRichTextBox.Size = new System.Drawing.Size(474, 120);
            this.awayMessageRichTextBox.TabIndex = 15;
            this.awayMessageRichTextBox.Text = "";
            // 
            // fontButton
            // 
            this.fontButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.fontButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fontButton.Location = new System.Drawing.Point(8, 54);
            this.fontButton.Name = "fontButton";
            this.fontButton.Size = new System.Drawing.Size(50, 23);
            this.fontButton.TabIndex = 3;
            this.fontButton.Text = "Font";
            this.fontButton.UseVisualStyleBackColor = true;
            this.fontButton.Click += new System.EventHandler(this.fontButton_Click);
            // 
            // fontColorButton
            // 
            this.fontColorButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.fontColorButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fontColorButton.Location = new System.Drawing.Point(64, 54);
            this.fontColorButton.Name = "fontColorButton";
            this.fontColorButton.Size = new System.Drawing.Size(75, 23);
            this.fontColorButton.TabIndex = 2;
            this.fontColorButton.Text = "Font Color";
            this.fontColorButton.UseVisualStyleBackColor = true;
            this.fontColorButton.Click += new System.EventHandler(this.fontColorButton_Click);
            // 
            // backgroundColorButton
            // 
            this.backgroundColorButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.backgroundColorButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.backgroundColorButton.Location = new System.Drawing.Point(145, 54);
            this.backgroundColorButton.Name = "backgroundColorButton";
            this.backgroundColorButton.Size = new System.Drawing.Size(75, 23);
            this.backgroundColorButton.TabIndex = 5;
            this.backgroundColorButton.Text = "Background";
            this.backgroundColorButton.UseVisualStyleBackColor = true;
            this.backgroundColorButton.Click += new System.EventHandler(this.backgroundColorButton_Click);
            // 
            // smallerButton
            // 
            this.smallerButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.smallerButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.smallerButton.Location = new System.Drawing.Point(226, 54);
            this.smallerButton.Name = "smallerButton";
            this.smallerButton.Size = new System.Drawing.Size(55, 23);
            this.smallerButton.TabIndex = 6;
            this.smallerButton.Text = "Smaller";
            this.smallerButton.UseVisualStyleBackColor = true;
            this.smallerButton.Click += new System.EventHandler(this.smallerButton_Click);
            // 
            // normalButton
            // 
            this.normalButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.normalButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.normalButton.Location = new System.Drawing.Point(287, 54);
            this.normalButton.Name = "normalButton";
            this.normalButton.Size = new System.Drawing.Size(50, 23);
            this.normalButton.TabIndex = 7;
            this.normalButton.Text = "Normal";
            this.normalButton.UseVisualStyleBackColor = true;
            this.normalButton.Click += new System.EventHandler(this.normalButton_Click);
            // 
            // largerButton
            // 
            this.largerButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.largerButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.largerButton.Location = new System.Drawing.Point(343, 54);
            this.largerButton.Name = "largerButton";
            this.largerButton.Size = new System.Drawing.Size(50, 23);
            this.largerButton.TabIndex = 8;
            this.largerButton.Text = "Larger";
            this.largerButton.UseVisualStyleBackColor = true;
            this.largerButton.Click += new System.EventHandler(this.largerButton_Click);
            // 
            // boldButton
            // 
            this.boldButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.boldButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.boldButton.Location = new System.Drawing.Point(399, 54);
            this.boldButton.Name = "boldButton";
            this.boldButton.Size = new System.Drawing.Size(23, 23);
            this.boldButton.TabIndex = 9;
            this.boldButton.Text = "B";
            this.boldButton.UseVisualStyleBackColor = true;
            this.boldButton.Click += new System.EventHandler(this.boldButton_Click);
            // 
            // italicButton
            // 
            this.italicButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.italicButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.italicButton.Location = new System.Drawing.Point(428, 54);
            this.italicButton.Name = "italicButton";
            this.italicButton.Size = new System.Drawing.Size(23, 23);
            this.italicButton.TabIndex = 10;
            this.italicButton.Text = "I";
            this.italicButton.UseVisualStyleBackColor = true;
            this.italicButton.Click += new System.EventHandler(this.italicButton_Click);
            // 
            // underlineButton
            // 
            this.underlineButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.underlineButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.underlineButton.Location = new System.Drawing.Point(457, 54);
            this.underlineButton.Name = "underlineButton";
            this.underlineButton.Size = new System.Drawing.Size(23, 23);
            this.underlineButton.TabIndex = 11;
            this.underlineButton.Text = "U";
            this.underlineButton.UseVisualStyleBackColor = true;
            this.underlineButton.Click += new System.EventHandler(this.underlineButton_Click);
            // 
            // linkButton
            // 
            this.linkButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.linkButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkButton.Location = new System.Drawing.Point(8, 83);
            this.linkButton.Name = "linkButton";
            this.linkButton.Size = new System.Drawing.Size(40, 23);
            this.linkButton.TabIndex = 12;
            this.linkButton.Text = "Link";
            this.linkButton.UseVisualStyleBackColor = true;
            this.linkButton.Click += new System.EventHandler(this.linkButton_Click);
            // 
            // emojiButton
            // 
            this.emojiButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.emojiButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.emojiButton.Location = new System.Drawing.Point(54, 83);
            this.emojiButton.Name = "emojiButton";
            this.emojiButton.Size = new System.Drawing.Size(60, 23);
            this.emojiButton.TabIndex = 13;
            this.emojiButton.Text = "Emoji";
            this.emojiButton.UseVisualStyleBackColor = true;
            this.emojiButton.Click += new System.EventHandler(this.emojiButton_Click);
            // 
            // saveForLaterCheckBox
            // 
            this.saveForLaterCheckBox.AutoSize = true;
            this.saveForLaterCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.saveForLaterCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.saveForLaterCheckBox.Location = new System.Drawing.Point(8, 240);
            this.saveForLaterCheckBox.Name = "saveForLaterCheckBox";
            this.saveForLaterCheckBox.Size = new System.Drawing.Size(115, 18);
            this.saveForLaterCheckBox.TabIndex = 16;
            this.saveForLaterCheckBox.Text = "Save for later use";
            this.saveForLaterCheckBox.UseVisualStyleBackColor = true;
            // 
            // imAwayButton
            // 
            this.imAwayButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.imAwayButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.imAwayButton.Location = new System.Drawing.Point(407, 270);
            this.imAwayButton.Name = "imAwayButton";
            this.imAwayButton.Size = new System.Drawing.Size(75, 23);
            this.imAwayButton.TabIndex = 17;
            this.imAwayButton.Text = "I'm Away";
            this.imAwayButton.UseVisualStyleBackColor = true;
            this.imAwayButton.Click += new System.EventHandler(this.imAwayButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cancelButton.Location = new System.Drawing.Point(326, 270);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 18;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // AwayMessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(490, 305);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.imAwayButton);
            this.Controls.Add(this.saveForLaterCheckBox);
            this.Controls.Add(this.awayMessageRichTextBox);
            this.Controls.Add(this.emojiButton);
            this.Controls.Add(this.linkButton);
            this.Controls.Add(this.underlineButton);
            this.Controls.Add(this.italicButton);
            this.Controls.Add(this.boldButton);
            this.Controls.Add(this.largerButton);
            this.Controls.Add(this.normalButton);
            this.Controls.Add(this.smallerButton);
            this.Controls.Add(this.backgroundColorButton);
            this.Controls.Add(this.fontColorButton);
            this.Controls.Add(this.fontButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.enterMessageLabel);
            this.Controls.Add(this.labelDropdown);
            this.Controls.Add(this.labelDropdownLabel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AwayMessageForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Away Message";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelDropdownLabel;
        private System.Windows.Forms.ComboBox labelDropdown;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Label enterMessageLabel;
        private System.Windows.Forms.RichTextBox awayMessageRichTextBox;
        private System.Windows.Forms.Button fontButton;
        private System.Windows.Forms.Button fontColorButton;
        private System.Windows.Forms.Button backgroundColorButton;
        private System.Windows.Forms.Button smallerButton;
        private System.Windows.Forms.Button normalButton;
        private System.Windows.Forms.Button largerButton;
        private System.Windows.Forms.Button boldButton;
        private System.Windows.Forms.Button italicButton;
        private System.Windows.Forms.Button underlineButton;
        private System.Windows.Forms.Button linkButton;
        private System.Windows.Forms.Button emojiButton;
        private System.Windows.Forms.CheckBox saveForLaterCheckBox;
        private System.Windows.Forms.Button imAwayButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
