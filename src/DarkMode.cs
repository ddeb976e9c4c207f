using System.Drawing;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    /// <summary>
    /// IsEnabled reads the setting on every call, so a change takes effect only for controls
    /// painted or restyled afterwards; already styled forms keep their colours until the Apply
    /// methods run again.
    /// </summary>
    public static class DarkMode
    {
        public static bool IsEnabled => Properties.Settings.Default.DarkMode;

        // Modern Discord-Inspired Dark Mode Colors
        public static readonly Color DarkBackColor = Color.FromArgb(32, 32, 32);        // #202020 - Discord-like dark gray
        public static readonly Color DarkForeColor = Color.FromArgb(220, 220, 220);     // #DCDCDC - Light gray text
        public static readonly Color DarkControlBackColor = Color.FromArgb(45, 45, 48); // #2D2D30 - Control background
        public static readonly Color DarkTextBoxBackColor = Color.FromArgb(69, 69, 69); // #454545 - Text area background (lighter gray)
        public static readonly Color DarkButtonBackColor = Color.FromArgb(63, 63, 70);  // #3F3F46 - Button background
        public static readonly Color DarkBorderColor = Color.FromArgb(76, 76, 76);      // #4C4C4C - Subtle borders
        
        // Tab colors
        public static readonly Color DarkTabSelectedBackColor = Color.FromArgb(255, 140, 0);     // #FF8C00 - Bright orange
        public static readonly Color DarkTabUnselectedBackColor = Color.FromArgb(45, 45, 48);    // #2D2D30 - Control background
        public static readonly Color DarkTabSelectedForeColor = Color.Black;                     // #000000 - Black text on orange
        public static readonly Color DarkTabUnselectedForeColor = Color.FromArgb(180, 180, 180); // #B4B4B4 - Dimmed text
        
        // Buddy list colors
        public static readonly Color DarkBuddyOnlineColor = Color.FromArgb(0, 255, 127);        // #00FF7F - Bright spring green
        public static readonly Color DarkBuddyOfflineColor = Color.FromArgb(128, 128, 128);     // #808080 - Gray
        public static readonly Color DarkBuddyAwayColor = Color.FromArgb(255, 165, 0);          // #FFA500 - Orange
        public static readonly Color DarkBuddyHoverColor = Color.FromArgb(85, 85, 95);          // #55555F - Hover highlight

        // Light mode colors (defaults)
        public static readonly Color LightBackColor = SystemColors.Control;
        /// <summary>
        /// These are system colours, so light mode follows the Windows colour scheme rather than
        /// fixed values.
        /// </summary>
        public static readonly Color LightForeColor = SystemColors.ControlText;
        public static readonly Color LightControlBackColor = SystemColors.Window;
        public static readonly Color LightTextBoxBackColor = SystemColors.Window;
        public static readonly Color LightButtonBackColor = SystemColors.Control;

        /// <summary>
        /// Gets the appropriate buddy list text color based on dark mode setting
        /// </summary>
        public static Color GetBuddyOnlineColor() => IsEnabled ? DarkBuddyOnlineColor : Color.Black;
        /// <summary>
        /// Light mode uses fixed named colours here, not system colours.
        /// </summary>
        public static Color GetBuddyOfflineColor() => IsEnabled ? DarkBuddyOfflineColor : Color.Gray;
        public static Color GetBuddyAwayColor() => IsEnabled ? DarkBuddyAwayColor : Color.DarkOrange;

        /// <summary>
        /// Gets sender text color based on dark mode setting
        /// </summary>
        public static Color GetMessageSenderColor(bool isCurrentUser)
        {
            if (IsEnabled)
            {
                // The dark colour for the current user has the same value as the selected-tab
                // orange.
                return isCurrentUser ? Color.FromArgb(255, 140, 0) : Color.FromArgb(255, 69, 0); // Orange for self, Red-Orange for buddy
            }
            return isCurrentUser ? Color.Blue : Color.Red;
        }

        /// <summary>
        /// Gets button color based on dark mode setting
        /// </summary>
        public static Color GetButtonColor() => IsEnabled ? DarkButtonBackColor : SystemColors.ButtonFace;
        /// <summary>
        /// The dark value matches DarkBuddyHoverColor; light mode uses the system highlight colour.
        /// </summary>
        public static Color GetHoverColor() => IsEnabled ? Color.FromArgb(85, 85, 95) : SystemColors.Highlight;
        public static Color GetBuddyHoverColor() => IsEnabled ? DarkBuddyHoverColor : SystemColors.Highlight;

        /// <summary>
        /// Applies dark mode colors to a form and all its controls
        /// </summary>
        public static void ApplyToForm(Form form)
        {
            if (IsEnabled)
            {
                form.BackColor = DarkBackColor;
                form.ForeColor = DarkForeColor;
            }
            else
            {
                form.BackColor = LightBackColor;
                form.ForeColor = LightForeColor;
            }

            ApplyToControls(form.Controls);
        }

        /// <summary>
        /// Recursively applies dark mode colors to all controls
        /// </summary>
        public static void ApplyToControls(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                // Each parent is styled before its children; the default case below relies on this
                // order.
                ApplyToControl(control);
                
                if (control.HasChildren)
                {
                    ApplyToControls(control.Controls);
                }
            }
        }

        /// <summary>
        /// Applies dark mode colors to a specific control
        /// </summary>
        public static void ApplyToControl(Control control)
        {
            if (IsEnabled)
            {
                // The first matching case wins. TabPage must stay above Panel, because TabPage
                // derives from Panel and would otherwise get the panel background. Subclasses such
                // as LinkLabel or DarkModeTabControl fall into their base-type case.
                switch (control)
                {
                    case TextBox textBox:
                        textBox.BackColor = DarkTextBoxBackColor;
                        textBox.ForeColor = DarkForeColor;
                        break;

                    case RichTextBox richTextBox:
                        // Check if this is a chat result area (specific RichTextBox names or in chat context)
                        if (richTextBox.Name == "chatRichTextBox")
                        {
                            // Chat result areas use lighter gray for better readability
                            richTextBox.BackColor = DarkTextBoxBackColor;
                            // Text colors will be set dynamically when chat messages are added
                        }
                        else
                        {
                            // Other RichTextBox controls
                            richTextBox.BackColor = DarkTextBoxBackColor;
                            richTextBox.ForeColor = DarkForeColor;
                        }
                        break;

                    case ComboBox comboBox:
                        comboBox.BackColor = DarkTextBoxBackColor;
                        comboBox.ForeColor = DarkForeColor;
                        break;

                    case Button button:
                        button.BackColor = DarkButtonBackColor;
                        button.ForeColor = DarkForeColor;
                        // Standard-style buttons draw with visual styles and ignore BackColor;
                        // Flat style is needed for the dark fill and the FlatAppearance border to
                        // show.
                        button.FlatStyle = FlatStyle.Flat;
                        button.FlatAppearance.BorderColor = DarkBorderColor;
                        button.FlatAppearance.BorderSize = 1;
                        break;

                    case CheckBox checkBox:
                        checkBox.BackColor = DarkBackColor;
                        checkBox.ForeColor = DarkForeColor;
                        break;

                    case Label label:
                        // Transparent background preserves hover effects on buddy list items
                        label.BackColor = Color.Transparent; // Allow parent background to show through
                        label.ForeColor = DarkForeColor;
                        break;

                    case NumericUpDown numericUpDown:
                        numericUpDown.BackColor = DarkTextBoxBackColor;
                        numericUpDown.ForeColor = DarkForeColor;
                        break;

                    case TreeView treeView:
                        treeView.BackColor = DarkTextBoxBackColor;
                        treeView.ForeColor = DarkForeColor;
                        break;

                    case TabControl tabControl:
                        // The tab pages are also child controls, so the recursion visits them
                        // again through the TabPage case, which sets the same colours.
                        tabControl.BackColor = DarkBorderColor;  // Show border color around tabs
                        tabControl.ForeColor = DarkForeColor;
                        
                        // Style individual tabs
                        foreach (TabPage tabPage in tabControl.TabPages)
                        {
                            tabPage.BackColor = DarkTabUnselectedBackColor;
                            tabPage.ForeColor = DarkTabUnselectedForeColor;
                        }
                        break;

                    case TabPage tabPage:
                        tabPage.BackColor = DarkTabUnselectedBackColor;
                        tabPage.ForeColor = DarkTabUnselectedForeColor;
                        break;

                    case Panel panel:
                        panel.BackColor = DarkBackColor;
                        break;

                    case GroupBox groupBox:
                        groupBox.BackColor = DarkBackColor;
                        groupBox.ForeColor = DarkForeColor;
                        break;

                    case MenuStrip menuStrip:
                        menuStrip.BackColor = DarkControlBackColor;
                        menuStrip.ForeColor = DarkForeColor;
                        menuStrip.Renderer = new DarkModeMenuRenderer();
                        break;

                    // Only colours still equal to the system Control or Window colours are
                    // replaced, so custom colours survive. Color equality also compares the
                    // known-colour identity, so a plain ARGB colour of the same shade does not
                    // match. A child with no colour of its own inherits its parent's, which is
                    // already dark by now, so such children usually skip this test and show the
                    // parent's colour.
                    default:
                        // Apply to any control that has default background colors
                        if (control.BackColor == SystemColors.Control || control.BackColor == SystemColors.Window)
                        {
                            control.BackColor = DarkBackColor;
                        }
                        if (control.ForeColor == SystemColors.ControlText || control.ForeColor == SystemColors.WindowText)
                        {
                            control.ForeColor = DarkForeColor;
                        }
                        break;
                }
            }
            else
            {
                // Reset to light mode colors
                switch (control)
                {
                    case TextBox textBox:
                        textBox.BackColor = LightTextBoxBackColor;
                        textBox.ForeColor = LightForeColor;
                        break;

                    case RichTextBox richTextBox:
                        // Check if this is a chat result area
                        if (richTextBox.Name == "chatRichTextBox")
                        {
                            richTextBox.BackColor = LightTextBoxBackColor;
                            // Text colors will be set dynamically when chat messages are added
                        }
                        else
                        {
                            // Other RichTextBox controls
                            richTextBox.BackColor = LightTextBoxBackColor;
                            richTextBox.ForeColor = LightForeColor;
                        }
                        break;

                    case ComboBox comboBox:
                        comboBox.BackColor = LightTextBoxBackColor;
                        comboBox.ForeColor = LightForeColor;
                        break;

                    case Button button:
                        button.BackColor = LightButtonBackColor;
                        button.ForeColor = LightForeColor;
                        button.FlatStyle = FlatStyle.Standard;
                        break;

                    case CheckBox checkBox:
                        checkBox.BackColor = LightBackColor;
                        checkBox.ForeColor = LightForeColor;
                        break;

                    case Label label:
                        // Transparent background preserves hover effects on buddy list items
                        label.BackColor = Color.Transparent; // Allow parent background to show through
                        label.ForeColor = LightForeColor;
                        break;

                    case NumericUpDown numericUpDown:
                        numericUpDown.BackColor = LightTextBoxBackColor;
                        numericUpDown.ForeColor = LightForeColor;
                        break;

                    case TreeView treeView:
                        treeView.BackColor = LightTextBoxBackColor;
                        treeView.ForeColor = LightForeColor;
                        break;

                    case TabControl tabControl:
                        tabControl.BackColor = LightControlBackColor;
                        tabControl.ForeColor = LightForeColor;
                        break;

                    case TabPage tabPage:
                        tabPage.BackColor = LightControlBackColor;
                        tabPage.ForeColor = LightForeColor;
                        break;

                    case Panel panel:
                        panel.BackColor = LightBackColor;
                        break;

                    case GroupBox groupBox:
                        groupBox.BackColor = LightBackColor;
                        groupBox.ForeColor = LightForeColor;
                        break;

                    case MenuStrip menuStrip:
                        menuStrip.BackColor = LightBackColor;
                        menuStrip.ForeColor = LightForeColor;
                        menuStrip.RenderMode = ToolStripRenderMode.ManagerRenderMode;
                        break;

                    default:
                        // Unlike the dark branch, this resets every control not listed above,
                        // including ones with custom colours.
                        control.BackColor = LightBackColor;
                        control.ForeColor = LightForeColor;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Custom renderer for dark mode menus
    /// </summary>
    public class DarkModeMenuRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// The colour table supplies the border, drop-down and image-margin colours; item
        /// backgrounds and text are painted by the overrides below.
        /// </summary>
        public DarkModeMenuRenderer() : base(new DarkModeColorTable())
        {
        }

        /// <summary>
        /// Selected is true while an item is hovered or keyboard-focused. The base method is not
        /// called, so no gradient or item border is drawn here.
        /// </summary>
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            if (e.Item.Selected)
            {
                // Gray hover highlight - unified color for dropdown items (File, Tools, Help menus)
                using (var hoverBrush = new SolidBrush(DarkMode.DarkBuddyHoverColor)) // #55555F - Same as button hover
                {
                    e.Graphics.FillRectangle(hoverBrush, e.Item.ContentRectangle);
                }
            }
            else
            {
                using (var backgroundBrush = new SolidBrush(DarkMode.DarkControlBackColor))
                {
                    e.Graphics.FillRectangle(backgroundBrush, e.Item.ContentRectangle);
                }
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Forces the same text colour on every menu item, overriding any per-item ForeColor.
            e.TextColor = DarkMode.DarkForeColor;
            base.OnRenderItemText(e);
        }
    }

    /// <summary>
    /// Custom color table for dark mode menus
    /// </summary>
    public class DarkModeColorTable : ProfessionalColorTable
    {
        public override Color MenuItemSelected => DarkMode.DarkBuddyHoverColor; // #55555F - Same as button hover
        public override Color MenuItemSelectedGradientBegin => DarkMode.DarkBuddyHoverColor;
        /// <summary>
        /// Begin and End are the same colour, so the selection gradient renders as a flat fill.
        /// </summary>
        public override Color MenuItemSelectedGradientEnd => DarkMode.DarkBuddyHoverColor; // No gradient - flat color
        public override Color MenuItemBorder => DarkMode.DarkBorderColor;
        public override Color MenuBorder => DarkMode.DarkBorderColor;
        public override Color ToolStripDropDownBackground => DarkMode.DarkControlBackColor;
        public override Color ImageMarginGradientBegin => DarkMode.DarkControlBackColor;
        public override Color ImageMarginGradientEnd => DarkMode.DarkControlBackColor;
        public override Color ImageMarginGradientMiddle => DarkMode.DarkControlBackColor;
    }

    /// <summary>
    /// Custom TabControl with bright orange for selected tabs in dark mode
    /// </summary>
    public class DarkModeTabControl : TabControl
    {
        /// <summary>
        /// The paint mode is fixed at construction from the current setting; call RefreshDarkMode
        /// after the setting changes.
        /// </summary>
        public DarkModeTabControl()
        {
            UpdatePaintMode();
        }

        private void UpdatePaintMode()
        {
            // SetStyle sets or clears all three flags together. Without UserPaint the native
            // control draws itself and the custom OnPaint is not used, so switching back to light
            // hands drawing back to Windows.
            bool isDarkMode = DarkMode.IsEnabled;
            // Use owner draw when dark mode is enabled
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, isDarkMode);
        }

        public void RefreshDarkMode()
        {
            UpdatePaintMode();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Also covers the case where the setting was turned off before RefreshDarkMode was
            // called.
            if (!DarkMode.IsEnabled)
            {
                // Use default painting when dark mode is disabled
                base.OnPaint(e);
                return;
            }

            // Fill background with dark control color
            using (var bgBrush = new SolidBrush(DarkMode.DarkControlBackColor))
            {
                e.Graphics.FillRectangle(bgBrush, ClientRectangle);
            }

            // Draw tabs manually for proper dark mode colors
            for (int i = 0; i < TabPages.Count; i++)
            {
                var tabRect = GetTabRect(i);
                var tabPage = TabPages[i];
                // SelectedIndex is -1 when there are no tabs, so no header is highlighted.
                bool isSelected = i == SelectedIndex;

                // Determine colors
                Color backgroundColor = isSelected ? DarkMode.DarkTabSelectedBackColor : DarkMode.DarkTabUnselectedBackColor;
                Color textColor = isSelected ? DarkMode.DarkTabSelectedForeColor : DarkMode.DarkTabUnselectedForeColor;

                // Fill tab background
                using (var brush = new SolidBrush(backgroundColor))
                {
                    e.Graphics.FillRectangle(brush, tabRect);
                }

                // Draw tab text
                using var stringFormat = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };

                using (var textBrush = new SolidBrush(textColor))
                {
                    e.Graphics.DrawString(tabPage.Text, Font, textBrush, tabRect, stringFormat);
                }
            }

            // Draw border around tab area
            var borderRect = DisplayRectangle;
            // This puts the border one pixel outside the page area on every side. Example: for
            // DisplayRectangle (4,25,100,50) the page covers x 4..103 and y 25..74, and the pen
            // draws x 3 and 104 and y 24 and 75.
            borderRect.X -= 1;
            borderRect.Y -= 1;
            borderRect.Width += 1;
            borderRect.Height += 1;

            using (var borderPen = new Pen(DarkMode.DarkBorderColor))
            {
                e.Graphics.DrawRectangle(borderPen, borderRect);
            }
        }
    }
}
