/*
 * Edits the messenger's user settings and pushes saved changes out to the other open windows. The
 * constructor fills the background-theme list; Load then discovers sound themes from .wav files
 * beside the executable, copies Properties.Settings.Default into the controls, and only afterwards
 * hooks the sound boxes so a choice plays a preview. Save writes every control back to the
 * settings, persists them, regroups or splits IM tabs when that option changed, re-themes the
 * buddy list, tabbed and message windows, and closes. A version label may offer to download and
 * start an update, which exits the application on success.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;

namespace RetroInstantMessenger
{
    public partial class SetupForm : Form
    {
        /// <summary>
        /// Folder name resolved against the directory of the executing assembly, not the current
        /// working directory.
        /// </summary>
        private const string SoundFolder = "sound";
        /// <summary>
        /// Each entry is both a subfolder of SoundFolder and the soundType string used by
        /// PlaySound, so the two must stay spelled alike.
        /// </summary>
        private readonly string[] soundCategories = { "buddy_offline", "buddy_online", "message_sent", "message_received" };
        /// <summary>
        /// These replace the designer's placeholder items; "Random" must stay in the list because
        /// LoadSettings falls back to it.
        /// </summary>
        private readonly string[] backgroundThemes = { "Bubble", "Retro", "Retrogreen", "Matrix", "Bash", "Random" };

        public SetupForm()
        {
            InitializeComponent();
            // Filled here rather than in Load, so the list already holds the real themes when
            // LoadSettings matches the saved value against it.
            LoadBackgroundThemes();
        }

        private void SetupForm_Load(object sender, EventArgs e)
        {
            // Must run before LoadSettings: the saved sound names can only be selected once they
            // are items in the boxes.
            LoadSoundThemes();
            LoadSettings();
            // Subscribed after LoadSettings, so only a sound the user chooses is previewed.
            receiveMessageSoundComboBox.SelectedIndexChanged += receiveMessageSoundComboBox_SelectedIndexChanged;
            sendMessageSoundComboBox.SelectedIndexChanged += sendMessageSoundComboBox_SelectedIndexChanged;
            buddyOnlineSoundComboBox.SelectedIndexChanged += buddyOnlineSoundComboBox_SelectedIndexChanged;
            buddyOfflineSoundComboBox.SelectedIndexChanged += buddyOfflineSoundComboBox_SelectedIndexChanged;
            // Overwrites the designer's placeholder text with the running version.
            versionLabel.Text = "Version: " + AppVersion.FullVersion;
            CheckForAvailableUpdate();
            DarkMode.ApplyToForm(this);
            
            // Set after DarkMode.ApplyToForm so these two label colours win over whatever that
            // call assigned to them.
            if (DarkMode.IsEnabled)
            {
                versionLabel.ForeColor = Color.FromArgb(160, 160, 160);
                updateAvailableLabel.ForeColor = Color.FromArgb(100, 149, 237);
            }
            else
            {
                versionLabel.ForeColor = SystemColors.GrayText;
                updateAvailableLabel.ForeColor = Color.DodgerBlue;
            }
        }

        /// <summary>
        /// A theme is the part of a .wav file name before its first underscore, so "Retro_1.wav" in
        /// any category folder yields "Retro". The HashSet merges names found in several
        /// categories, and a missing category folder is skipped. Every box gets the same sorted
        /// list, including "None", even if a theme has files in only one category.
        /// </summary>
        private void LoadSoundThemes()
        {
            // "None" is seeded so it is always selectable, and is the fallback LoadSettings and
            // GetSelectedThemeForSoundType rely on.
            HashSet<string> themes = new HashSet<string> { "None" };
            string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            foreach (string category in soundCategories)
            {
                string categoryPath = Path.Combine(assemblyLocation, SoundFolder, category);
                if (Directory.Exists(categoryPath))
                {
                    string[] files = Directory.GetFiles(categoryPath, "*.wav");
                    foreach (string file in files)
                    {
                        string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
                        if (parts.Length > 0)
                        {
                            themes.Add(parts[0]);
                        }
                    }
                }
            }

            Console.WriteLine("Found themes: " + string.Join(", ", themes));

            // Clearing drops the designer's fixed items so only discovered themes remain.
            receiveMessageSoundComboBox.Items.Clear();
            sendMessageSoundComboBox.Items.Clear();
            buddyOnlineSoundComboBox.Items.Clear();
            buddyOfflineSoundComboBox.Items.Clear();

            var sortedThemes = themes.OrderBy(t => t).ToArray();
            
            receiveMessageSoundComboBox.Items.AddRange(sortedThemes);
            sendMessageSoundComboBox.Items.AddRange(sortedThemes);
            buddyOnlineSoundComboBox.Items.AddRange(sortedThemes);
            buddyOfflineSoundComboBox.Items.AddRange(sortedThemes);

            Console.WriteLine($"Populated sound ComboBoxes with {sortedThemes.Length} items");
        }

        private void LoadBackgroundThemes()
        {
            backgroundTheme.Items.Clear();
            backgroundTheme.Items.AddRange(backgroundThemes);
        }

        /// <summary>
        /// Copies each stored setting into its control. A stored name that is not among the items
        /// selects nothing here; the null checks at the end then pick a default.
        /// </summary>
        private void LoadSettings()
        {
            sendMessageComboBox.SelectedItem = Properties.Settings.Default.SendMessageKey;
            receiveMessageSoundComboBox.SelectedItem = Properties.Settings.Default.ReceiveMessageSound;
            sendMessageSoundComboBox.SelectedItem = Properties.Settings.Default.SendMessageSound;
            buddyOnlineSoundComboBox.SelectedItem = Properties.Settings.Default.BuddyOnlineSound;
            buddyOfflineSoundComboBox.SelectedItem = Properties.Settings.Default.BuddyOfflineSound;

            string backgroundThemeValue = Properties.Settings.Default.BackgroundTheme;
            // An unknown or empty stored theme falls back to "Random" instead of leaving the box
            // empty, which SaveButton_Click would read as null.
            if (backgroundTheme.Items.Contains(backgroundThemeValue))
            {
                backgroundTheme.SelectedItem = backgroundThemeValue;
            }
            else
            {
                backgroundTheme.SelectedItem = "Random";
            }

            darkModeCheckBox.Checked = Properties.Settings.Default.DarkMode;
            autoAwayCheckBox.Checked = Properties.Settings.Default.AutoAwayEnabled;
            // NumericUpDown throws when Value lies outside Minimum..Maximum, so the stored minutes
            // must be 15 to 60 as set in the designer.
            autoAwayMinutesNumericUpDown.Value = Properties.Settings.Default.AutoAwayMinutes;
            autoOnlineAfterActivityCheckBox.Checked = Properties.Settings.Default.AutoOnlineAfterActivity;
            combineIMTabsCheckBox.Checked = Properties.Settings.Default.CombineIMTabs;
            sendTypingNotificationsCheckBox.Checked = Properties.Settings.Default.SendTypingNotifications;

            // Must be -1 to 2; the index maps to Keep, Clear history on restart, Don't keep in
            // item order.
            chatHistoryModeComboBox.SelectedIndex = Properties.Settings.Default.ChatHistoryMode;
            // Same range rule: the stored count must be 1 to 100.
            chatHistoryMessageCountNumericUpDown.Value = Properties.Settings.Default.ChatHistoryMessageCount;
            
            string historyDirectory = Properties.Settings.Default.ChatHistoryDirectory;
            // An empty setting shows the directory ChatHistoryManager currently uses, so the box
            // is never blank.
            if (string.IsNullOrEmpty(historyDirectory))
            {
                historyDirectory = ChatHistoryManager.HistoryDirectory;
            }
            chatHistoryDirectoryTextBox.Text = historyDirectory;

            // Any value other than "24hour", including empty, selects the 12-hour item at index 0.
            if (Properties.Settings.Default.ChatHistoryTimeFormat == "24hour")
            {
                chatHistoryTimeFormatComboBox.SelectedIndex = 1;
            }
            else
            {
                chatHistoryTimeFormatComboBox.SelectedIndex = 0;
            }

            // Case labels map the stored string to the item's position; an unrecognised value
            // selects index 0, "mm/dd/yyyy".
            switch (Properties.Settings.Default.ChatHistoryDateFormat)
            {
                case "dd/mm/yyyy":
                    chatHistoryDateFormatComboBox.SelectedIndex = 1;
                    break;
                case "yyyy/mm/dd":
                    chatHistoryDateFormatComboBox.SelectedIndex = 2;
                    break;
                case "yyyy/dd/mm":
                    chatHistoryDateFormatComboBox.SelectedIndex = 3;
                    break;
                default:
                    chatHistoryDateFormatComboBox.SelectedIndex = 0;
                    break;
            }

            // Called explicitly so the count controls match the loaded mode whether or not setting
            // SelectedIndex raised the change event.
            UpdateChatHistoryControls();

            // "Enter" is a designer item and "None" is always added by LoadSoundThemes, so these
            // fallbacks always succeed and leave Save a non-null selection.
            if (sendMessageComboBox.SelectedItem == null)
                sendMessageComboBox.SelectedItem = "Enter";

            if (receiveMessageSoundComboBox.SelectedItem == null)
                receiveMessageSoundComboBox.SelectedItem = "None";

            if (sendMessageSoundComboBox.SelectedItem == null)
                sendMessageSoundComboBox.SelectedItem = "None";

            if (buddyOnlineSoundComboBox.SelectedItem == null)
                buddyOnlineSoundComboBox.SelectedItem = "None";

            if (buddyOfflineSoundComboBox.SelectedItem == null)
                buddyOfflineSoundComboBox.SelectedItem = "None";
        }

        /// <summary>
        /// Relies on LoadSettings having given every combo box a selection; a null SelectedItem
        /// here would throw before anything is saved.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.SendMessageKey = sendMessageComboBox.SelectedItem.ToString();
            Properties.Settings.Default.ReceiveMessageSound = receiveMessageSoundComboBox.SelectedItem.ToString();
            Properties.Settings.Default.SendMessageSound = sendMessageSoundComboBox.SelectedItem.ToString();
            Properties.Settings.Default.BuddyOnlineSound = buddyOnlineSoundComboBox.SelectedItem.ToString();
            Properties.Settings.Default.BuddyOfflineSound = buddyOfflineSoundComboBox.SelectedItem.ToString();
            Properties.Settings.Default.BackgroundTheme = backgroundTheme.SelectedItem.ToString();

            // Read before CombineIMTabs is overwritten so the check after saving can tell whether
            // the option actually changed.
            bool wasCombined = Properties.Settings.Default.CombineIMTabs;
            bool isNowCombined = combineIMTabsCheckBox.Checked;

            Properties.Settings.Default.DarkMode = darkModeCheckBox.Checked;
            Properties.Settings.Default.AutoAwayEnabled = autoAwayCheckBox.Checked;
            Properties.Settings.Default.AutoAwayMinutes = (int)autoAwayMinutesNumericUpDown.Value;
            Properties.Settings.Default.AutoOnlineAfterActivity = autoOnlineAfterActivityCheckBox.Checked;
            Properties.Settings.Default.CombineIMTabs = isNowCombined;
            Properties.Settings.Default.SendTypingNotifications = sendTypingNotificationsCheckBox.Checked;

            Properties.Settings.Default.ChatHistoryMode = chatHistoryModeComboBox.SelectedIndex;
            Properties.Settings.Default.ChatHistoryMessageCount = (int)chatHistoryMessageCountNumericUpDown.Value;
            
            // Trimmed; a blank entry leaves ChatHistoryManager.HistoryDirectory as it was. The
            // path is handed to ChatHistoryManager rather than written to a setting in this
            // method.
            string historyDirectory = chatHistoryDirectoryTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(historyDirectory))
            {
                ChatHistoryManager.HistoryDirectory = historyDirectory;
            }

            // Inverse of the mapping in LoadSettings: index 1 stores "24hour", anything else
            // "12hour".
            Properties.Settings.Default.ChatHistoryTimeFormat = chatHistoryTimeFormatComboBox.SelectedIndex == 1 ? "24hour" : "12hour";
            
            // Order must match the combo items and the switch in LoadSettings; LoadSettings always
            // selects one of the four, so the index is 0 to 3.
            string[] dateFormats = { "mm/dd/yyyy", "dd/mm/yyyy", "yyyy/mm/dd", "yyyy/dd/mm" };
            Properties.Settings.Default.ChatHistoryDateFormat = dateFormats[chatHistoryDateFormatComboBox.SelectedIndex];

            // Persisted before the other windows are refreshed below.
            Properties.Settings.Default.Save();

            // Tabs are regrouped or split only on an actual change; saving with the option
            // unchanged leaves window layout alone.
            if (wasCombined != isNowCombined)
            {
                var buddyListForm = BuddyListForm.GetInstance();
                if (buddyListForm != null && !buddyListForm.IsDisposed)
                {
                    if (isNowCombined)
                    {
                        buddyListForm.GroupExistingWindowsIntoTabs();
                    }
                    else
                    {
                        buddyListForm.SplitTabsIntoIndividualWindows();
                    }
                }
            }

            ActivityTracker.UpdateTimerState();

            DarkMode.ApplyToForm(this);

            // Each refresh goes through Invoke when the form belongs to another thread, so the
            // calls run on that form's UI thread and finish before the next step.
            var buddyListFormForBg = BuddyListForm.GetInstance();
            if (buddyListFormForBg != null && !buddyListFormForBg.IsDisposed)
            {
                if (buddyListFormForBg.InvokeRequired)
                {
                    buddyListFormForBg.Invoke(new Action(() => 
                    {
                        buddyListFormForBg.ApplyBackgroundTheme();
                        DarkMode.ApplyToForm(buddyListFormForBg);
                        buddyListFormForBg.RefreshTabs();
                    }));
                }
                else
                {
                    buddyListFormForBg.ApplyBackgroundTheme();
                    DarkMode.ApplyToForm(buddyListFormForBg);
                    buddyListFormForBg.RefreshTabs();
                }

                // Nested under the buddy-list check: with no live buddy list form, neither the
                // tabbed form nor the message windows are refreshed.
                var tabbedForm = TabbedMessageForm.GetInstance();
                if (tabbedForm != null && !tabbedForm.IsDisposed)
                {
                    if (tabbedForm.InvokeRequired)
                    {
                        tabbedForm.Invoke(new Action(() => 
                        {
                            tabbedForm.RefreshDarkMode();
                        }));
                    }
                    else
                    {
                        tabbedForm.RefreshDarkMode();
                    }
                }

                // Windows that are null or already disposed are skipped; each live one is
                // re-themed and reloads its font preferences.
                var allMessageWindows = buddyListFormForBg.GetAllOpenMessageWindows();
                foreach (var kvp in allMessageWindows)
                {
                    var messageWindow = kvp.Value;
                    if (messageWindow != null && !messageWindow.IsDisposed)
                    {
                        if (messageWindow.InvokeRequired)
                        {
                            messageWindow.Invoke(new Action(() => 
                            {
                                DarkMode.ApplyToForm(messageWindow);
                                messageWindow.ReloadFontPreferences();
                            }));
                        }
                        else
                        {
                            DarkMode.ApplyToForm(messageWindow);
                            messageWindow.ReloadFontPreferences();
                        }
                    }
                }
            }

            // Closes only after all refreshes have run, since every Invoke above is synchronous.
            Close();
        }

        /// <summary>
        /// "None" means silent, so only a real theme is passed on as a preview with the category
        /// name.
        /// </summary>
        private void PlaySound(string soundType)
        {
            string selectedTheme = GetSelectedThemeForSoundType(soundType);
            if (selectedTheme != "None")
            {
                SoundPlayer.PlaySound(soundType, selectedTheme);
            }
        }

        /// <summary>
        /// Maps a category name to its combo box; an unknown category or a box with no selection
        /// yields "None".
        /// </summary>
        private string GetSelectedThemeForSoundType(string soundType)
        {
            switch (soundType)
            {
                case "message_received":
                    return receiveMessageSoundComboBox.SelectedItem?.ToString() ?? "None";
                case "message_sent":
                    return sendMessageSoundComboBox.SelectedItem?.ToString() ?? "None";
                case "buddy_online":
                    return buddyOnlineSoundComboBox.SelectedItem?.ToString() ?? "None";
                case "buddy_offline":
                    return buddyOfflineSoundComboBox.SelectedItem?.ToString() ?? "None";
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Each of the four handlers passes its own category, matching a folder name in
        /// soundCategories.
        /// </summary>
        private void receiveMessageSoundComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            PlaySound("message_received");
        }

        private void sendMessageSoundComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            PlaySound("message_sent");
        }

        private void buddyOnlineSoundComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            PlaySound("buddy_online");
        }

        private void buddyOfflineSoundComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            PlaySound("buddy_offline");
        }

        /// <summary>
        /// Shows the label only when Globals.AvailableUpdate exists and reports an update; a null
        /// update object hides it.
        /// </summary>
        private void CheckForAvailableUpdate()
        {
            if (Globals.AvailableUpdate?.IsUpdateAvailable == true)
            {
                updateAvailableLabel.Text = $"New version available: {Globals.AvailableUpdate.Version}";
                updateAvailableLabel.Visible = true;
            }
            else
            {
                updateAvailableLabel.Visible = false;
            }
        }

        /// <summary>
        /// Asks before updating; only a Yes starts the download, and any other answer leaves
        /// everything as it was.
        /// </summary>
        private async void updateAvailableLabel_Click(object sender, EventArgs e)
        {
            if (Globals.AvailableUpdate?.IsUpdateAvailable == true)
            {
                var result = MessageBox.Show(
                    $"A new version ({Globals.AvailableUpdate.Version}) is available.\n\n" +
                    $"Previous versions may be volatile and not function correctly.\n\n" +
                    $"Do you want to download and install the update now?\n\n" +
                    $"The application will close, update automatically, and restart.",
                    "Update Available",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);

                if (result == DialogResult.Yes)
                {
                    try
                    {
                        // DoEvents lets the label repaint with the new text before the await
                        // below.
                        updateAvailableLabel.Text = "Downloading update...";
                        updateAvailableLabel.ForeColor = Color.Orange;
                        Application.DoEvents();

                        var updateStarted = await UpdateChecker.StartUpdateAsync(Globals.AvailableUpdate.DownloadUrl);
                        
                        // A started update closes this form and exits the application so the
                        // update can proceed.
                        if (updateStarted)
                        {
                            Close();
                            Application.Exit();
                        }
                        else
                        {
                            MessageBox.Show(
                                "Failed to start the update process. Please try again later.",
                                "Update Failed",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            // On failure the label text and visibility are restored from the
                            // current update state.
                            CheckForAvailableUpdate();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(
                            $"Update failed: {ex.Message}",
                            "Update Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        CheckForAvailableUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Only mode 0, "Keep", enables the message-count controls; the other two modes and no
        /// selection disable them.
        /// </summary>
        private void UpdateChatHistoryControls()
        {
            bool showHistoryCount = chatHistoryModeComboBox.SelectedIndex == 0;
            chatHistoryMessageCountLabel.Enabled = showHistoryCount;
            chatHistoryMessageCountNumericUpDown.Enabled = showHistoryCount;
            chatHistoryMessagesLabel.Enabled = showHistoryCount;
        }

        private void chatHistoryModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateChatHistoryControls();
        }

        private void chatHistoryDirectoryBrowseButton_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog after it closes.
            using (var folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "Select chat history directory";
                // The dialog opens at the path currently in the text box.
                folderDialog.SelectedPath = chatHistoryDirectoryTextBox.Text;
                
                // Cancel leaves the text box unchanged; nothing is saved until Save is pressed.
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    chatHistoryDirectoryTextBox.Text = folderDialog.SelectedPath;
                }
            }
        }
    }
}
