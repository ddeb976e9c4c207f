/*
 * A modal name prompt in which Enter presses OK and Escape presses Cancel. The caller reads
 * MessageName afterwards, and it holds the text exactly as typed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    /// <summary>
    /// Asks for the name under which an away message is saved for later use.
    /// </summary>
    public class SaveAwayMessageDialog : Form
    {
        private TextBox nameTextBox;

        public string MessageName => nameTextBox.Text;

        public SaveAwayMessageDialog()
        {
            InitializeComponent();
            DarkMode.ApplyToForm(this);
        }

        private void InitializeComponent()
        {
            var nameLabel = new Label { Text = "Enter a name for this away message:", Location = new Point(12, 12), AutoSize = true };
            nameTextBox = new TextBox { Location = new Point(12, 34), Size = new Size(260, 20) };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 66), Size = new Size(75, 23) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, 66), Size = new Size(75, 23) };

            Text = "Save Away Message";
            ClientSize = new Size(284, 101);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { nameLabel, nameTextBox, okButton, cancelButton });
        }
    }
}
