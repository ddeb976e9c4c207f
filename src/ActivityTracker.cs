/*
 * Puts the user away after a stretch without keyboard or mouse input, and can bring them back
 * online once input resumes. Initialize creates a 30-second WinForms timer, and its running state
 * follows the AutoAwayEnabled setting. Each tick reads the system-wide idle time through
 * GetLastInputInfo, compares it with the settings, and switches the buddy list's away status by
 * reflection. The shared wasAutoAway flag marks an away that this timer set, so activity undoes
 * only that away.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    public static class ActivityTracker
    {
        /// <summary>
        /// Null until Initialize runs; the null-conditional calls in UpdateTimerState and Dispose
        /// allow for that.
        /// </summary>
        private static System.Windows.Forms.Timer autoAwayTimer;
        private static DateTime lastActivity = DateTime.Now;
        /// <summary>
        /// Reset to false on every tick where the user is not away, so an away the user sets while
        /// online is not undone by activity.
        /// </summary>
        private static bool wasAutoAway = false;

        /// <summary>
        /// Must match the Win32 layout, and cbSize must hold the struct's size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public static void Initialize()
        {
            autoAwayTimer = new System.Windows.Forms.Timer();
            autoAwayTimer.Interval = 30000; // Check every 30 seconds
            autoAwayTimer.Tick += AutoAwayTimer_Tick;
            UpdateTimerState();
        }

        /// <summary>
        /// Call again whenever AutoAwayEnabled changes, because the tick handler does not check
        /// that setting.
        /// </summary>
        public static void UpdateTimerState()
        {
            if (Properties.Settings.Default.AutoAwayEnabled)
            {
                autoAwayTimer?.Start();
            }
            else
            {
                autoAwayTimer?.Stop();
            }
        }

        public static void Dispose()
        {
            autoAwayTimer?.Stop();
            autoAwayTimer?.Dispose();
        }

        /// <summary>
        /// Skips the tick if the buddy list is missing or disposed, and writes any exception to the
        /// console. Example: with AutoAwayMinutes at 10, the first tick that sees 10 or more idle
        /// minutes sets away. Coming back needs less than one idle minute, so it can lag up to 30
        /// seconds behind new input.
        /// </summary>
        private static void AutoAwayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                var buddyListForm = BuddyListForm.GetInstance();
                if (buddyListForm == null || buddyListForm.IsDisposed)
                    return;

                // Whole minutes only, so the return check below needs under 60 seconds of idle
                // time.
                int idleMinutes = GetIdleTimeMinutes();
                int autoAwayMinutes = Properties.Settings.Default.AutoAwayMinutes;
                bool autoOnlineAfterActivity = Properties.Settings.Default.AutoOnlineAfterActivity;

                // The flag describes the current away only: a user who is not away has no
                // automatic away to undo.
                if (!buddyListForm.IsAway)
                {
                    wasAutoAway = false;
                }

                // Check if we should go away
                if (!buddyListForm.IsAway && idleMinutes >= autoAwayMinutes)
                {
                    wasAutoAway = true;
                    SetAwayStatus(buddyListForm, true, "Auto-away due to inactivity");
                }
                // Check if we should come back online
                else if (buddyListForm.IsAway && wasAutoAway && autoOnlineAfterActivity && idleMinutes < 1)
                {
                    wasAutoAway = false;
                    SetAwayStatus(buddyListForm, false, "");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in auto-away timer: " + ex.Message);
            }
        }

        private static int GetIdleTimeMinutes()
        {
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);

            if (GetLastInputInfo(ref lastInputInfo))
            {
                // Unsigned subtraction stays correct when the 32-bit tick count wraps. For
                // example, dwTime 4294967000 and a tick count of 200 give 496 ms.
                uint idleTime = (uint)Environment.TickCount - lastInputInfo.dwTime;
                // Truncates: 179999 ms becomes 179 seconds, which becomes 2 minutes.
                return (int)(idleTime / 1000 / 60); // Convert to minutes
            }
            // A failed call counts as zero idle time, which the tick treats as recent activity.
            return 0;
        }

        /// <summary>
        /// When called off the UI thread, this blocks on Invoke until the form's thread has run the
        /// change.
        /// </summary>
        private static void SetAwayStatus(BuddyListForm buddyListForm, bool away, string message)
        {
            // Use reflection to call the public SetAwayStatus method
            if (buddyListForm.InvokeRequired)
            {
                buddyListForm.Invoke(new Action(() => SetAwayStatusInternal(buddyListForm, away, message)));
            }
            else
            {
                SetAwayStatusInternal(buddyListForm, away, message);
            }
        }

        private static void SetAwayStatusInternal(BuddyListForm buddyListForm, bool away, string message)
        {
            // Found by name; if the public method is renamed or its (bool, string) signature
            // changes, the call silently does nothing.
            var method = typeof(BuddyListForm).GetMethod("SetAwayStatus",
                BindingFlags.Public | BindingFlags.Instance);

            if (method != null)
            {
                method.Invoke(buddyListForm, new object[] { away, message });
            }
        }

        public static void OnUserActivity()
        {
            lastActivity = DateTime.Now;
        }
    }
}
