/*
 * Runs the sign-on window. On load it refills the screen-name list and the password and auto-login
 * fields from LoginFormPreferences, and can sign on automatically. PerformLogin checks the
 * password, authenticates through WebSocketManager and, on success, stores the credentials in
 * Globals, saves preferences, creates the shared tray icon, shows the buddy list and hides this
 * form. The static SignOut undoes those steps and shows this same instance again with auto-login
 * turned off. The _isAppStarting flag is shared by LoginForm_Load and OnLocationChanged: window
 * positions are not saved until loading ends, and the automatic sign-on is tried only on the first
 * load.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using Microsoft.Win32;
using RetroInstantMessenger.Properties;
using System.Text.Json;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Runtime.InteropServices;

namespace RetroInstantMessenger
{
    /// <summary>
    /// The form that handles user to login and registration process
    /// </summary>
    public partial class LoginForm : Form
    {
        public LoginForm()
        {
            // InitializeComponent must run first because ApplyBackgroundTheme writes pictureBox1,
            // which is created there, and dark mode needs the controls to exist before it can
            // restyle them.
            InitializeComponent();
            ApplyBackgroundTheme();
            DarkMode.ApplyToForm(this);            
        }

        /// <summary>
        /// Returns the first LoginForm listed in Application.OpenForms, or a new form that has not
        /// been shown yet when none is listed. SignOut relies on this to reach the form that
        /// PerformLogin hid, along with its screen-name box and check boxes.
        /// </summary>
        public static LoginForm GetInstance()
        {
            return Application.OpenForms.OfType<LoginForm>().FirstOrDefault() ?? new LoginForm();
        }

        
        
        /// <summary>
        /// Restores the window position and saved preferences, signing on automatically if enabled
        /// </summary>
        private async void LoginForm_Load(object sender, EventArgs e)
        {
            
            // _isAppStarting is still true here, so the move this restore causes is not written
            // back by OnLocationChanged.
            WindowFormPreferences.LoadWindowPosition("LoginForm", this);
            // This fills the check boxes from the saved preferences, so the auto-login test below
            // sees the saved value for the last user.
            LoadSavedPreferences();
            
            // Version number is not shown
            VersionInfoLabel.Visible = false;
            
            
            // If auto-login is enabled, sign on automatically
            if (AutoLoginCheckBox.Checked && _isAppStarting)
            {
                // The flag is cleared before the await, so window moves during the automatic
                // sign-on are saved, and a second Load cannot start another automatic sign-on.
                _isAppStarting = false;
                await CheckForUpdatesAndAutoLogin();
            }
            
            
            
            
            // This covers the path where auto-login is off, so position saving starts once loading
            // is done.
            _isAppStarting = false;
        }




        /// <summary>
        /// Sets the background image of the login form from the theme setting, picking one at random if requested
        /// </summary>
        public void ApplyBackgroundTheme()
        {
            // Used only for "Random". Any other setting is lowercased and used as the resource
            // key, so "RetroGreen" looks up "retrogreen".
            string[] validTypes = { "bubble", "retro", "retrogreen", "matrix", "bash" };
            string preference = Properties.Settings.Default.BackgroundTheme;
            string typeKey;

            // The comparison is exact and case-sensitive, so "random" is not treated as a request
            // for a random pick and becomes the key "random".
            if (preference == "Random")
            {
                Random rnd = new();
                // Next(5) returns 0 to 4, so each of the five keys can be picked with equal
                // chance.
                typeKey = validTypes[rnd.Next(validTypes.Length)];
            }
            else
            {
                typeKey = preference.ToLowerInvariant();
            }

            // GetObject returns null when no resource has that key, and in that case the image
            // already in the picture box stays.
            var image = (Image)Properties.Resources.ResourceManager.GetObject(typeKey);
            if (image != null)
            {
                pictureBox1.Image = image;
            }
            
            
        }
       

        private void ScreenNameLabel_Click(object sender, EventArgs e)
        {           
        }

        private void PictureBox1_Click(object sender, EventArgs e)
        {

        }
        
        private void UpdateVersionLabelText()
        {
            VersionInfoLabel.Text = $"Version {AppVersion.FullVersion}";
            
            // Add tooltip with build date
            var toolTip = new ToolTip();
            toolTip.SetToolTip(VersionInfoLabel, 
                $"Version: {AppVersion.FullVersion}\n" +
                $"Build date: {AppVersion.BuildDate.ToString("yyyy-MM-dd")}");
        }
        
        /// <summary>
        /// UseShellExecute is needed for a URL to open in the default browser on .NET Core and
        /// later. Any failure is shown in a message box and not rethrown.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://messenger.example/index.html",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open help page: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// The dialog is modal and owned by this form, and the using block disposes it once it
        /// closes.
        /// </summary>
        private void SetupButton_Click(object sender, EventArgs e)
        {
            // Open the setup form
            using (var setupForm = new SetupForm())
            {
                setupForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Main sign-on function
        /// </summary>
        private async void SignOnButton_Click(object sender, EventArgs e)
        {
            // Because this handler is async void, it must not throw. The awaited method restores
            // the button in its finally block.
            await CheckForUpdatesBeforeLogin();
        }
        
        /// <summary>
        /// No update check runs here: the method only disables the button while PerformLogin is
        /// awaited, so a second click cannot start a login that runs alongside the first. The
        /// finally block restores the button even if an exception escapes, setting the text to
        /// "Sign On" and replacing the text loaded from resources.
        /// </summary>
        private async Task CheckForUpdatesBeforeLogin()
        {
            SignOnButton.Enabled = false;
            SignOnButton.Text = "Signing On...";
            
            try
            {
                Console.WriteLine("Proceeding with login...");
                await PerformLogin();
            }
            finally
            {
                SignOnButton.Enabled = true;
                SignOnButton.Text = "Sign On";
            }
        }
        
        /// <summary>
        /// This is the automatic path, and it leaves the button enabled. PerformLogin already
        /// catches failures from authentication and from the success steps, so this catch only sees
        /// exceptions raised outside that inner try.
        /// </summary>
        private async Task CheckForUpdatesAndAutoLogin()
        {
            try
            {
                Console.WriteLine("Starting auto-login...");
                
                Console.WriteLine("Proceeding with auto-login");
                await PerformLogin();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unexpected error during auto-login update check: {ex.Message}");
                Console.WriteLine("Auto-login disabled for this session, user will need to login manually");
            }
        }
        
        private async Task PerformLogin()
        {
            // Only the password is checked on the client; the screen name is sent as typed, even
            // when empty.
            string username = ScreenNameComboBox.Text;
            string password = LoginPasswordField.Text;            // Validate inputs before proceeding
            if (string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Password cannot be empty.", "Login Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LoginPasswordField.Focus();
                return;
            }
            
            // For example, "abc12" has 5 characters and is rejected here, before any network call
            // is made.
            if (password.Length < 6)
            {
                MessageBox.Show("Password must be at least 6 characters long.", "Login Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                LoginPasswordField.Focus();
                return;
            }
            
            Console.WriteLine("Starting login process...");
            
            // Resetting before each attempt keeps state from an earlier failed or signed-out
            // session out of this one.
            WebSocketManager.Reset();
            
            try
            {
                var result = await WebSocketManager.AuthenticateAsync(username, password);
                
                // The server's casing is used everywhere after this point, so typing "alice" can
                // store, list and show "Alice". Hide is the last step, so this form disappears
                // only after the buddy list is up. Because it is hidden and not closed,
                // GetInstance can find it again at sign-out.
                if (result.Success)
                {
                    string correctCasingUsername = result.CorrectCasingUsername;
                    Globals.globalUsername = correctCasingUsername;
                    Globals.globalPassword = password;
                    SavePreferences(correctCasingUsername, password, AutoLoginCheckBox.Checked);
                    SetupNotifyIcon();
                    ShowBuddyListForm();
                    Hide();
                    Console.WriteLine("Login successful. BuddyListForm should be visible now. Correct username: " + correctCasingUsername);
                }
                else
                {
                    // The form stays open with its fields as they were. On a manual sign-on, the
                    // caller's finally block re-enables the button.
                    Console.WriteLine($"Login failed: {result.ErrorMessage}");
                    MessageBox.Show($"Login failed: {result.ErrorMessage}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception during login process: {ex.Message}");
                MessageBox.Show($"An error occurred during login: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Handles the preferences of the login form, saving the username, password, and auto-login status
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="autoLogin"></param>
        private void SavePreferences(string username, string password, bool autoLogin)
        {
            // Save password only if the checkbox is checked
            bool savePassword = SavePasswordCheckBox.Checked;
            // An empty password is what SetLastSuccessfulUser reads as "save password off", so it
            // leaves that box unchecked on the next load.
            LoginFormPreferences.SavePreferences(username, savePassword ? password : string.Empty, autoLogin);

            // Update ComboBox items
            int index = ScreenNameComboBox.FindStringExact(username);
            // FindStringExact ignores case, so a stored "alice" is replaced by "Alice" instead of
            // a second entry being added.
            if (index != -1)
            {
                ScreenNameComboBox.Items[index] = username;
            }
            else
            {
                ScreenNameComboBox.Items.Add(username);
            }

            // Save settings
            Settings.Default.LastUsername = username;
            // SetLastSuccessfulUser reads LastUsername back on the next load.
            Settings.Default.Save();
        }

        /// <summary>
        /// Loads the saved preferences for the login form
        /// </summary>
        private void LoadSavedPreferences()
        {
            // The list is cleared before it is refilled, so calling this again does not duplicate
            // entries.
            StringCollection screenNames = LoginFormPreferences.GetUsernames();

            ScreenNameComboBox.Items.Clear();            

            foreach (string screenName in screenNames)
            {
                ScreenNameComboBox.Items.Add(screenName);
            }
            
            // This must come after the list is filled, because it checks Items.Contains.
            SetLastSuccessfulUser();            
        }

        /// <summary>
        /// Sets the last successful user based on stored preferences, automatically filling in password and auto-login if applicable
        /// </summary>
        private void SetLastSuccessfulUser()
        {
            string lastUsername = Settings.Default.LastUsername;
            
            // Items.Contains compares the strings exactly, including case. If the last name is not
            // in the list, every field is cleared.
            if (!string.IsNullOrEmpty(lastUsername) && ScreenNameComboBox.Items.Contains(lastUsername))
            {
                ScreenNameComboBox.Text = lastUsername;
                string password = LoginFormPreferences.GetPassword(lastUsername);
                bool autoLogin = LoginFormPreferences.GetAutoLogin(lastUsername);

                LoginPasswordField.Text = password;
                AutoLoginCheckBox.Checked = autoLogin;
                // The save-password box follows whether a non-empty password was stored for that
                // name.
                SavePasswordCheckBox.Checked = !string.IsNullOrEmpty(password);
            }
            else
            {
                ScreenNameComboBox.Text = "";
                LoginPasswordField.Text = "";
                AutoLoginCheckBox.Checked = false;
                SavePasswordCheckBox.Checked = false;
            }
        }

        /// <summary>
        /// Loads the system tray icon and sets up the context menu
        /// </summary>
        private void SetupNotifyIcon()
        {
            // Load NotifyIcon from local file
            if (Globals.NotifyIcon == null)
            {
                // The icon is built once per sign-on: SignOut disposes it and sets it to null, so
                // the next successful login builds it again. The file is read from the
                // application's base directory.
                string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "retro_im_tray.ico");
                Globals.NotifyIcon = new NotifyIcon
                {
                    Icon = new Icon(iconPath),
                    Visible = true,
                    Text = "Retro IM"
                };
                // These handlers and the menu lambdas capture this LoginForm instance.
                Globals.NotifyIcon.DoubleClick += new EventHandler(NotifyIcon_DoubleClick);

                ContextMenuStrip contextMenu = new ContextMenuStrip();
                contextMenu.Items.Add("Open Buddy List", null, (s, ev) => ShowBuddyListForm());

                // Add menu item for away notification window
                var awayNotificationItem = new ToolStripMenuItem("Show Away Notification");
                // UpdateTrayMenuAwayNotificationVisibility finds this item by its exact text "Show
                // Away Notification", so changing the text here breaks that lookup.
                awayNotificationItem.Click += (s, ev) => ShowAwayNotificationFromTray();
                awayNotificationItem.Visible = false; // Hidden by default
                contextMenu.Items.Add(awayNotificationItem);

                contextMenu.Items.Add(new ToolStripSeparator());
                contextMenu.Items.Add("Sign Out", null, async (s, ev) => await SignOut());
                contextMenu.Items.Add("Exit", null, (s, ev) => ExitApplication());
                Globals.NotifyIcon.ContextMenuStrip = contextMenu;
            }
        }

        /// <summary>
        /// Listens for system sleep and wake events to handle tray icon persistence
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // These are the Win32 power-broadcast message and its suspend and resume codes. Only
            // these two codes are acted on, and base.WndProc runs for every message, so normal
            // handling continues.
            const int WM_POWERBROADCAST = 0x0218;
            const int PBT_APMSUSPEND = 0x0004; // System is going to sleep
            const int PBT_APMRESUMESUSPEND = 0x0007; // System has resumed from sleep

            if (m.Msg == WM_POWERBROADCAST)
            {
                if (m.WParam.ToInt32() == PBT_APMSUSPEND)
                {
                    OnSleep();
                }
                else if (m.WParam.ToInt32() == PBT_APMRESUMESUSPEND)
                {
                    OnResume();
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// What happens when the system goes to sleep
        /// </summary>
        private void OnSleep()
        {
            // Debug
            Console.WriteLine("System is going to sleep");
        }

        /// <summary>
        /// What happens when the system resumes from sleep
        /// </summary>
        private void OnResume()
        {
            // A null or empty globalToken means no one is signed in, because SignOut sets it to
            // null. In that case nothing is restored.
            Console.WriteLine("System has resumed from sleep");

            // Signed out: the sign-on window is all there is to show
            if (string.IsNullOrEmpty(Globals.globalToken)) return;

            // This rebuilds the tray icon if it is missing; otherwise it makes the existing icon
            // visible again.
            if (Globals.NotifyIcon == null)
            {
                // Notify icon is null, perhaps need to recreate it
                SetupNotifyIcon();
            }
            else
            {
                // Ensure the tray icon is visible after wake
                Globals.NotifyIcon.Visible = true;
            }

            // Ensure the BuddyListForm is visible
            var existingBuddyListForm = Application.OpenForms.OfType<BuddyListForm>().FirstOrDefault();
            // A minimized buddy list is set back to Normal first, because Show and Activate alone
            // leave it minimized.
            if (existingBuddyListForm != null && !existingBuddyListForm.IsDisposed)
            {
                if (existingBuddyListForm.WindowState == FormWindowState.Minimized)
                {
                    existingBuddyListForm.WindowState = FormWindowState.Normal;
                }
                existingBuddyListForm.Show();
                existingBuddyListForm.BringToFront();
                existingBuddyListForm.Activate();
            }
        }

        /// <summary>
        /// Opens the buddy list form
        /// </summary>
        private void ShowBuddyListForm()
        {
            // Show runs before Invoke because Invoke needs the form's window handle, and calling
            // it on a form with no handle throws InvalidOperationException. Invoke runs the update
            // on the UI thread and waits for it, passing any buddy-list update that is pending in
            // Globals.
            var buddyListForm = BuddyListForm.GetInstance();

            buddyListForm.Show();
            buddyListForm.Invoke((System.Windows.Forms.MethodInvoker)(() => buddyListForm.UpdateBuddyList(Globals.PendingBuddyListUpdate)));            
        }

        /// <summary>
        /// Shows the away notification window from the system tray (only if user is still away)
        /// </summary>
        private void ShowAwayNotificationFromTray()
        {
            // The away window is shown only when an instance exists, is not disposed and is
            // hidden. Both menus are then refreshed, so the tray item hides now that the window is
            // visible.
            var buddyListForm = BuddyListForm.GetInstance();
            if (buddyListForm != null)
            {
                // Get or create the away notification instance
                var awayNotification = AwayMessageNotification.GetInstance();
                if (awayNotification != null && !awayNotification.IsDisposed && !awayNotification.Visible)
                {
                    awayNotification.Show();
                    awayNotification.BringToFront();

                    // Update menu items
                    buddyListForm.UpdateAwayNotificationMenuVisibility();
                    UpdateTrayMenuAwayNotificationVisibility();
                }
            }
        }

        /// <summary>
        /// Update tray menu away notification visibility
        /// </summary>
        public static void UpdateTrayMenuAwayNotificationVisibility()
        {
            // This is static so other forms can call it. Example: away true, instance exists and
            // window hidden gives shouldShow true; if any of the three is not met, the item is
            // hidden. The loop stops at the first matching item, and nothing changes when the
            // buddy list or the item is not found.
            Console.WriteLine("UpdateTrayMenuAwayNotificationVisibility called");

            if (Globals.NotifyIcon?.ContextMenuStrip != null)
            {
                var buddyListForm = BuddyListForm.GetInstance();
                if (buddyListForm != null)
                {
                    // Check if user is still away
                    bool isStillAway = buddyListForm.IsAway;

                    // Get or check if away notification instance exists
                    var awayNotification = AwayMessageNotification.GetInstance();
                    bool instanceExists = awayNotification != null && !awayNotification.IsDisposed;
                    bool instanceIsVisible = instanceExists && awayNotification.Visible;

                    // Show tray menu item if user is away AND instance exists AND window is NOT currently visible
                    bool shouldShow = isStillAway && instanceExists && !instanceIsVisible;

                    Console.WriteLine($"Tray menu update - isAway: {isStillAway}, instance exists: {instanceExists}, window visible: {instanceIsVisible}, should show: {shouldShow}");

                    foreach (ToolStripItem item in Globals.NotifyIcon.ContextMenuStrip.Items)
                    {
                        if (item is ToolStripMenuItem menuItem && menuItem.Text == "Show Away Notification")
                        {
                            Console.WriteLine($"Found tray menu item, setting visible to: {shouldShow}");
                            menuItem.Visible = shouldShow;
                            return;
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("NotifyIcon or ContextMenuStrip is null");
            }
        }

        /// <summary>
        /// Logs the user out.
        /// </summary>
        /// <returns></returns>
        public static async Task SignOut()
        {
            Console.WriteLine("Starting sign out process...");

            // The order is: close message windows, leave the away state, hide the buddy list,
            // remove the tray icon, disconnect, reset, clear Globals, then show the login form
            // again.
            BuddyListForm buddyListForm = BuddyListForm.GetInstance();

            // Close all message windows (including IM windows) first
            buddyListForm.CloseAllMessageWindows();

            // End an away state, so the next sign-on starts available
            if (buddyListForm.IsAway)
            {
                // This runs before DisconnectAsync, while the connection is still open.
                buddyListForm.SetAwayStatus(false, "");
            }

            // Hide BuddyListForm instance
            buddyListForm.Hide(); 
            
            // Remove notification icon
            if (Globals.NotifyIcon != null)
            {                
                // The icon is hidden before it is disposed so it leaves the tray. Setting it to
                // null lets SetupNotifyIcon build a new one and lets OnResume see it as absent.
                Globals.NotifyIcon.Visible = false;
                Globals.NotifyIcon.Dispose();
                Globals.NotifyIcon = null;
            }

            // Disconnect WebSocket
            await WebSocketManager.DisconnectAsync();
            
            // Reset WebSocket manager to clear all authentication state
            WebSocketManager.Reset();

            // Clear static fields
            Globals.globalUsername = null;
            Globals.globalPassword = null;
            // Once globalToken is null, OnResume returns without restoring any windows.
            Globals.globalToken = null;
            Globals.PendingBuddyListUpdate = null;           
            


            // Show login form
            var loginForm = GetInstance();
            // The password is read back from the stored preferences, not from the field, and
            // auto-login is saved as false, so the next start does not sign on automatically.
            // SetLastSuccessfulUser then reloads the fields from these values, which clears the
            // auto-login box.
            string username = loginForm.ScreenNameComboBox.Text;
            string password = LoginFormPreferences.GetPassword(username);
            bool savePassword = loginForm.SavePasswordCheckBox.Checked;

            LoginFormPreferences.SavePreferences(username, savePassword ? password : string.Empty, false);
            loginForm.SetLastSuccessfulUser();
            
            loginForm.Show();
            
            Console.WriteLine("Finished sign out process.");
        }

        /// <summary>
        /// Handles the visibility change of the login form
        /// </summary>
        /// <param name="e"></param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            // The theme is applied again each time the form becomes visible, so with "Random" a
            // different background can appear after each sign-out.
            base.OnVisibleChanged(e);
            if (Visible)
            {                
                ApplyBackgroundTheme();
            }
        }
        

        /// <summary>
        /// Handles the application exit
        /// </summary>
        private void ExitApplication()
        {
            // FastExit is used in place of the awaited DisconnectAsync. The icon is disposed so it
            // does not stay in the tray. Application.Exit closes forms with
            // CloseReason.ApplicationExitCall, so OnFormClosing does not cancel that close or call
            // this method again.
            Console.WriteLine("Exiting application...");
            
            // Force immediate exit without async operations
            WebSocketManager.FastExit();
            
            if (Globals.NotifyIcon != null)
            {
                Globals.NotifyIcon.Dispose();
                Globals.NotifyIcon = null;
            }
            Application.Exit();
        }

        /// <summary>
        /// Handles the double-click event to open the buddy list form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // The buddy list is restored from minimized and brought to the front, whether it was
            // minimized, hidden or behind other windows.
            var buddyListForm = BuddyListForm.GetInstance();
            
            // Ensure the form is visible
            if (buddyListForm.WindowState == FormWindowState.Minimized)
            {
                buddyListForm.WindowState = FormWindowState.Normal;
            }
            
            buddyListForm.Show();
            buddyListForm.BringToFront();
            buddyListForm.Activate();
            buddyListForm.Focus();
        }

        /// <summary>
        /// This opens the registration page in the default browser and reports a failure in a
        /// message box.
        /// </summary>
        private void ScreenNameLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://messenger.example/register.html",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open registration page: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Choosing a saved name from the list loads its password and auto-login setting. The
        /// save-password box follows whether that password is empty. Typing a name without
        /// selecting it does not raise this event.
        /// </summary>
        private void ScreenNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedUsername = ScreenNameComboBox.Text;
            LoginPasswordField.Text = LoginFormPreferences.GetPassword(selectedUsername);
            AutoLoginCheckBox.Checked = LoginFormPreferences.GetAutoLogin(selectedUsername);
            SavePasswordCheckBox.Checked = !string.IsNullOrEmpty(LoginPasswordField.Text);
        }

        private void LoginPasswordField_MaskInputRejected(object sender, MaskInputRejectedEventArgs e)
        {

        }

        private void ForgotPasswordLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://messenger.example/resetpassword.html",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open password reset page: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SavePasswordCheckBox_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// When the user closes this window, the close is cancelled and the whole application exits
        /// instead, saving the window position first.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancel the default close behavior
                e.Cancel = true;
                WindowFormPreferences.SaveWindowPosition("LoginForm", this);
                ExitApplication();
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            // After startup, every move is saved; during Load the restored position is not written
            // back.
            if (!_isAppStarting)
            {
                WindowFormPreferences.SaveWindowPosition("LoginForm", this);
            }
        }

        /// <summary>
        /// The version label is hidden in Load, so this About box only appears if the label is made
        /// visible and clicked.
        /// </summary>
        private void VersionInfoLabel_Click(object sender, EventArgs e)
        {
            MessageBox.Show(
                $"Retro Instant Messenger\n\n" +
                $"Version: {AppVersion.FullVersion}\n" +
                $"Build date: {AppVersion.BuildDate.ToString("yyyy-MM-dd")}\n\n" +
                $"© 2025 Jordan Reed",
                "About Retro IM",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
        }
    }
    
}
