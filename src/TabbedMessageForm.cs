/*
 * Hosts one chat per buddy as a borderless MessageWindowForm embedded in a tab page, keyed by
 * buddy name in messageWindows, behind a shared instance that GetInstance recreates after
 * disposal. Tabs are owner-drawn with a close glyph; the mouse handler recomputes that same
 * rectangle to close a conversation. Unread tabs get a " *" suffix that is cleared on selection,
 * so tab lookups accept either form of the name. Closing a tab also tells BuddyListForm to drop
 * its reference, and the form closes itself once the last tab is gone. Position is taken from an
 * open message window or from saved preferences, and is saved on every move and close.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace RetroInstantMessenger
{
    public class TabbedMessageForm : Form
    {
        /// <summary>
        /// Each tab's text is the buddy name, possibly followed by " *"; that text is the only link
        /// from a tab back to its messageWindows key.
        /// </summary>
        private TabControl messageTabControl;
        private static TabbedMessageForm instance;
        /// <summary>
        /// Keys are exact buddy names and must stay in step with the tab pages; every public lookup
        /// goes through this dictionary, not the tabs.
        /// </summary>
        private Dictionary<string, MessageWindowForm> messageWindows = new();

        public TabbedMessageForm()
        {
            // InitializeComponent must run first: ApplyDarkModeToForm only styles
            // messageTabControl when it is non-null, and positioning overrides the StartPosition
            // set here.
            InitializeComponent();
            ApplyDarkModeToForm();
            SetupWindowPositioning();
        }

        private void SetupWindowPositioning()
        {
            // Check if there are any live message windows to sync position with
            var livePosition = GetLiveMessageWindowPosition();
            
            if (livePosition.HasValue)
            {
                // Sync with live message window position
                Location = livePosition.Value;
                StartPosition = FormStartPosition.Manual;
            }
            else
            {
                // Load TabbedMessageForm's own saved position or fall back to LastIMWindowPosition
                WindowFormPreferences.LoadWindowPosition("TabbedMessageForm", this);
                
                // If no position is saved for this form, fall back to the last IM window position
                if (StartPosition == FormStartPosition.CenterScreen)
                {
                    // InitializeComponent already set StartPosition to Manual, so this fallback
                    // runs only if the load above changed it to CenterScreen.
                    WindowFormPreferences.LoadWindowPosition("LastIMWindowPosition", this);
                }
            }

            // Save both positions when the window is moved or closed
            Move += (s, e) =>
            {
                // Both keys are written so that either this form or a later IM window can reuse
                // the last position.
                WindowFormPreferences.SaveWindowPosition("TabbedMessageForm", this);
                WindowFormPreferences.SaveWindowPosition("LastIMWindowPosition", this);
            };

            FormClosed += (s, e) =>
            {
                WindowFormPreferences.SaveWindowPosition("TabbedMessageForm", this);
                WindowFormPreferences.SaveWindowPosition("LastIMWindowPosition", this);
            };
        }

        /// <summary>
        /// Returns the location of the first entry in BuddyListForm's open-window dictionary, and
        /// only if that window is undisposed and visible; in any other case, including any
        /// exception, it returns null.
        /// </summary>
        private Point? GetLiveMessageWindowPosition()
        {
            try
            {
                // Get any existing message windows to check their position
                var buddyListForm = BuddyListForm.GetInstance();
                if (buddyListForm != null && !buddyListForm.IsDisposed)
                {
                    var allMessageWindows = buddyListForm.GetAllOpenMessageWindows();
                    // This guard is needed because First() throws on an empty collection.
                    if (allMessageWindows.Count > 0)
                    {
                        // Get the first available message window's position
                        var firstWindow = allMessageWindows.Values.First();
                        if (!firstWindow.IsDisposed && firstWindow.Visible)
                        {
                            return firstWindow.Location;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If there's any issue getting the position, fall back to default behavior
                // This ensures the application doesn't crash due to window positioning issues
            }
            
            return null;
        }

        private void ApplyDarkModeToForm()
        {
            DarkMode.ApplyToForm(this);
            
            // Apply to tab control
            if (messageTabControl != null)
            {
                messageTabControl.BackColor = DarkMode.IsEnabled ? DarkMode.DarkBackColor : SystemColors.Control;
                messageTabControl.ForeColor = DarkMode.IsEnabled ? DarkMode.DarkForeColor : SystemColors.ControlText;
            }
        }

        /// <summary>
        /// The fixed 120x22 tab size and OwnerDrawFixed mode mean MessageTabControl_DrawItem paints
        /// every tab, including the text and the close glyph.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Text = "Retro IM - Multi IM";
            ClientSize = new Size(575, 485);

            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.Manual;
            MinimumSize = new Size(575, 485);
            MaximizeBox = false;
            MinimizeBox = true;

            messageTabControl = new TabControl
            {
                Dock = DockStyle.Fill,
                Multiline = false,
                SizeMode = TabSizeMode.Fixed,
                ItemSize = new Size(120, 22),
                DrawMode = TabDrawMode.OwnerDrawFixed,
                BackColor = DarkMode.IsEnabled ? DarkMode.DarkBackColor : SystemColors.Control,
                ForeColor = DarkMode.IsEnabled ? DarkMode.DarkForeColor : SystemColors.ControlText
            };
            messageTabControl.SelectedIndexChanged += MessageTabControl_SelectedIndexChanged;
            messageTabControl.DrawItem += MessageTabControl_DrawItem;
            messageTabControl.MouseDown += MessageTabControl_MouseDown;
            Controls.Add(messageTabControl);

            ResumeLayout(false);
        }

        /// <summary>
        /// If a conversation already exists, its tab (plain or starred) is selected and the method
        /// returns without showing or raising the form. Otherwise a new tab is built and the form
        /// is shown and brought forward.
        /// </summary>
        public void OpenConversation(string buddyName)
        {
            if (messageWindows.ContainsKey(buddyName))
            {
                // Switch to existing tab
                var existingTab = messageTabControl.TabPages.Cast<TabPage>().FirstOrDefault(tp => tp.Text == buddyName || tp.Text == $"{buddyName} *");
                if (existingTab != null)
                    messageTabControl.SelectedTab = existingTab;
                return;
            }

            // Create new message window
            var window = new MessageWindowForm(buddyName)
            {
                TopLevel = false,
                FormBorderStyle = FormBorderStyle.None,
                Dock = DockStyle.Fill,
            };

            // A form can be added as a child control only with TopLevel false, which the
            // initializer above sets.
            var tab = new TabPage(buddyName);
            tab.Controls.Add(window);

            // The window is registered before its tab is selected, because selecting it raises
            // SelectedIndexChanged, which retitles the form.
            messageWindows[buddyName] = window;
            messageTabControl.TabPages.Add(tab);
            messageTabControl.SelectedTab = tab;
            this.Text = $"Retro IM - Multi IM ({buddyName})";
            // A non-top-level form still needs Show to become visible inside its tab.
            window.Show();

            // GetInstance constructs the form without showing it, so the first conversation is
            // what makes it appear.
            if (!this.Visible)
            {
                this.Show();
            }

            this.BringToFront();
        }

        /// <summary>
        /// An unknown name is a no-op. Otherwise the tab is removed, the window is closed, and the
        /// entry is dropped both here and in BuddyListForm, then the title and form lifetime are
        /// updated.
        /// </summary>
        public void CloseConversation(string buddyName)
        {
            if (messageWindows.ContainsKey(buddyName))
            {
                var window = messageWindows[buddyName];
                var tab = messageTabControl.TabPages.Cast<TabPage>().FirstOrDefault(tp => 
                    tp.Text == buddyName || tp.Text == $"{buddyName} *");
                if (tab != null)
                    messageTabControl.TabPages.Remove(tab);

                // Close the window properly
                window.Close();
                messageWindows.Remove(buddyName);

                // Tell BuddyListForm to remove this window from its dictionary
                var buddyListFormInstance = BuddyListForm.GetInstance();
                if (buddyListFormInstance != null && !buddyListFormInstance.IsDisposed)
                {
                    buddyListFormInstance.RemoveMessageWindowReference(buddyName);
                }

                // Update title with selected tab
                if (messageTabControl.TabPages.Count > 0 && messageTabControl.SelectedTab != null)
                {
                    this.Text = $"Retro IM - Multi IM ({messageTabControl.SelectedTab.Text})";
                }
                else
                {
                    this.Text = "Retro IM - Multi IM";
                }

                // Close when no tabs are left; the instance is recreated when needed
                if (messageTabControl.TabPages.Count == 0)
                {
                    // With messageWindows already empty, the CloseAllConversations call in
                    // OnFormClosing has nothing left to close.
                    this.Close();
                }
            }
        }

        public MessageWindowForm GetMessageWindow(string buddyName)
        {
            // Returns null when no conversation is open for that name.
            return messageWindows.ContainsKey(buddyName) ? messageWindows[buddyName] : null;
        }

        public bool HasConversation(string buddyName)
        {
            return messageWindows.ContainsKey(buddyName);
        }

        public void UpdateBuddyStatus(string buddyName, bool isOnline, string? awayMessage = null, bool awayStatus = false)
        {
            // Status updates for buddies without an open tab are dropped.
            if (messageWindows.ContainsKey(buddyName))
            {
                messageWindows[buddyName].UpdateBuddyStatus(isOnline, awayMessage, awayStatus);
            }
        }

        /// <summary>
        /// Messages for buddies without an open tab are ignored here, and no tab is created for
        /// them.
        /// </summary>
        public void ReceiveMessage(string buddyName, string message, bool playSound = true)
        {
            if (messageWindows.ContainsKey(buddyName))
            {
                messageWindows[buddyName].AppendMessage(buddyName, message, playSound);

                // Add asterisk to tab title if not currently selected
                var tab = messageTabControl.TabPages.Cast<TabPage>().FirstOrDefault(tp => tp.Text == buddyName);
                if (tab != null && messageTabControl.SelectedTab != tab)
                {
                    tab.Text = $"{buddyName} *";
                }
            }
        }

        private void MessageTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (messageTabControl.SelectedTab != null)
            {
                // Remove asterisk when tab is selected
                var selectedTabText = messageTabControl.SelectedTab.Text;
                if (selectedTabText.EndsWith(" *"))
                {
                    // "alice *" has length 7, so Substring(0, 5) gives "alice".
                    selectedTabText = selectedTabText.Substring(0, selectedTabText.Length - 2);
                    messageTabControl.SelectedTab.Text = selectedTabText;
                }
                
                this.Text = $"Retro IM - Multi IM ({selectedTabText})";
            }
            else
            {
                this.Text = "Retro IM - Multi IM";
            }
        }

        /// <summary>
        /// The tab's colours depend on whether it is selected and whether dark mode is on. Its
        /// bounds are filled, the text is drawn left-aligned, and "×" is drawn in a 12x12 box
        /// placed 16px in from the right edge and 4px down.
        /// </summary>
        private void MessageTabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            var tabControl = sender as TabControl;
            var tabPage = tabControl.TabPages[e.Index];

            Color backColor, foreColor;
            if (e.Index == tabControl.SelectedIndex)
            {
                backColor = DarkMode.IsEnabled ? DarkMode.DarkTabSelectedBackColor : SystemColors.ControlLight;
                foreColor = DarkMode.IsEnabled ? DarkMode.DarkTabSelectedForeColor : Color.Black;
            }
            else
            {
                backColor = DarkMode.IsEnabled ? DarkMode.DarkTabUnselectedBackColor : SystemColors.Control;
                foreColor = DarkMode.IsEnabled ? DarkMode.DarkTabUnselectedForeColor : Color.Black;
            }

            using (var backBrush = new SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(backBrush, e.Bounds);
            }

            string tabText = tabPage.Text;

            using (var textBrush = new SolidBrush(foreColor))
            {
                using StringFormat sf = new StringFormat
                {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center
                };
                // The text rectangle leaves 20px free on the right so long names are clipped
                // before they reach the close glyph.
                Rectangle textRect = new Rectangle(e.Bounds.X + 4, e.Bounds.Y, e.Bounds.Width - 20, e.Bounds.Height);
                e.Graphics.DrawString(tabText, tabControl.Font, textBrush, textRect, sf);
            }

            // This geometry must match the hit box in MessageTabControl_MouseDown, or clicks will
            // miss the drawn "×".
            Rectangle closeRect = new Rectangle(e.Bounds.Right - 16, e.Bounds.Y + 4, 12, 12);
            using (var closeBrush = new SolidBrush(foreColor))
            {
                using StringFormat closeSf = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
                e.Graphics.DrawString("×", tabControl.Font, closeBrush, closeRect, closeSf);
            }
        }

        /// <summary>
        /// Each tab's close box is hit-tested. For a tab spanning x 0 to 120, Right - 16 = 104, so
        /// clicks at x 104 to 115 and 4 to 15px below the top close it. Clicks outside every box
        /// fall through to the normal tab selection.
        /// </summary>
        private void MessageTabControl_MouseDown(object sender, MouseEventArgs e)
        {
            for (int i = 0; i < messageTabControl.TabPages.Count; i++)
            {
                var tabRect = messageTabControl.GetTabRect(i);
                var closeRect = new Rectangle(tabRect.Right - 16, tabRect.Y + 4, 12, 12);
                if (closeRect.Contains(e.Location))
                {
                    var buddyName = messageTabControl.TabPages[i].Text;
                    // Remove any asterisk that might be on the tab name
                    if (buddyName.EndsWith(" *"))
                    {
                        // The suffix is stripped because messageWindows is keyed by the bare buddy
                        // name.
                        buddyName = buddyName.Substring(0, buddyName.Length - 2);
                    }
                    CloseConversation(buddyName);
                    // CloseConversation removes a tab page and shifts the indices, so the loop
                    // must stop here.
                    break;
                }
            }
        }

        public bool HasAnyConversations()
        {
            return messageWindows.Count > 0;
        }

        public List<string> GetAllConversationNames()
        {
            // A copy is returned, so callers can't change the dictionary's keys through it.
            return new List<string>(messageWindows.Keys);
        }

        public void CloseAllConversations()
        {
            var buddyListFormInstance = BuddyListForm.GetInstance();
            // The loop runs over a copy of the keys, so changes to messageWindows made while a
            // window closes cannot break the enumeration.
            var conversationNames = new List<string>(messageWindows.Keys);
            foreach (var buddyName in conversationNames)
            {
                messageWindows[buddyName].Close();

                // Also tell BuddyListForm to remove this window's reference (safe even if the list is empty)
                if (buddyListFormInstance != null && !buddyListFormInstance.IsDisposed)
                {
                    buddyListFormInstance.RemoveMessageWindowReference(buddyName);
                }
            }
            messageWindows.Clear();
            // Tabs are cleared once at the end instead of per conversation; this form itself stays
            // open.
            messageTabControl.TabPages.Clear();
            this.Text = "Retro IM - Multi IM";
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only user-initiated closes tear down the conversations and clear the shared
            // instance; other close reasons go straight to the base handler.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                CloseAllConversations();
                instance = null; // Clear the instance so it can be recreated when needed
            }
            base.OnFormClosing(e);
        }

        public static TabbedMessageForm GetInstance()
        {
            // A disposed instance is replaced, so callers should fetch the form again instead of
            // keeping a reference across a close.
            if (instance == null || instance.IsDisposed)
            {
                instance = new TabbedMessageForm();
            }
            return instance;
        }

        /// <summary>
        /// Refreshes dark mode for this form and all hosted MessageWindowForm controls
        /// </summary>
        public void RefreshDarkMode()
        {
            ApplyDarkModeToForm();
            
            // Refresh dark mode for all hosted message windows
            foreach (var window in messageWindows.Values)
            {
                // Windows already disposed but still listed are skipped.
                if (!window.IsDisposed)
                {
                    DarkMode.ApplyToForm(window);
                }
            }
        }
    }
}
