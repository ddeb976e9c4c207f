/*
 * Keeps one away window in a static field, so every method here acts on the same window.
 * ShowAwayNotification creates the window when there is none or it was disposed, fills the label
 * and shows it. AddMessageToAwayNotification adds a "sender: text" line to its list.
 * HideAwayNotification disposes the window and clears the field. A close by the user only hides
 * the window, so its list and sound switch stay until HideAwayNotification.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    /// <summary>
    /// Shown while the user is away: the away message, the messages received meanwhile and a
    /// "Disable sounds" switch. Closing it by hand only hides it.
    /// </summary>
    public class AwayMessageNotification : Form
    {
        /// <summary>
        /// Null before the first ShowAwayNotification and after HideAwayNotification, so
        /// GetInstance can return null.
        /// </summary>
        private static AwayMessageNotification instance;

        private Label awayMessageLabel;
        private ListBox receivedMessagesListBox;
        private CheckBox disableSoundsCheckBox;

        public bool DisableSounds => disableSoundsCheckBox.Checked;

        public AwayMessageNotification()
        {
            InitializeComponent();
            DarkMode.ApplyToForm(this);
        }

        private void InitializeComponent()
        {
            awayMessageLabel = new Label { Location = new Point(12, 12), Size = new Size(296, 60), UseMnemonic = false };
            var receivedLabel = new Label { Text = "Messages received while away:", Location = new Point(12, 78), AutoSize = true };
            receivedMessagesListBox = new ListBox { Location = new Point(12, 98), Size = new Size(296, 121), HorizontalScrollbar = true };
            disableSoundsCheckBox = new CheckBox { Text = "Disable sounds", Location = new Point(12, 228), AutoSize = true };

            Text = "Retro IM - Away";
            ClientSize = new Size(320, 258);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { awayMessageLabel, receivedLabel, receivedMessagesListBox, disableSoundsCheckBox });
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Any other close reason, such as Windows shutting down, lets the close go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                BuddyListForm.GetInstance().UpdateAwayNotificationMenuVisibility();
            }
            else
            {
                base.OnFormClosing(e);
            }
        }

        public static AwayMessageNotification GetInstance()
        {
            return instance;
        }

        public static void ShowAwayNotification(string message)
        {
            // A hidden window that was not disposed is reused, so the messages it already lists
            // stay.
            if (instance == null || instance.IsDisposed)
            {
                instance = new AwayMessageNotification();
            }
            // Expanded after the tags are gone: the away window writes a FONT element per
            // character, which splits "%n" in its HTML.
            instance.awayMessageLabel.Text = AwayMessageForm.ProcessAwayMessageVariables(
                AwayMessageForm.GetPlainTextFromHtml(message), Globals.globalUsername);
            instance.Show();
        }

        public static void HideAwayNotification()
        {
            instance?.Dispose();
            instance = null;
        }

        public static void AddMessageToAwayNotification(string from, string message)
        {
            // A message that arrives while no window exists is dropped, not kept for later.
            if (instance != null && !instance.IsDisposed)
            {
                instance.receivedMessagesListBox.Items.Add($"{from}: {AwayMessageForm.GetPlainTextFromHtml(message)}");
            }
        }
    }
}
