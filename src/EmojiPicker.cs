/*
 * Places one button per smiley in a four-column grid of 44-pixel cells. A click stores that
 * button's text and sets DialogResult to OK, which closes the modal picker. ShowEmojiPicker then
 * reads the stored text before the form is disposed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    /// <summary>
    /// A small grid of smileys; a click closes it and gives that smiley's text.
    /// </summary>
    public class EmojiPicker : Form
    {
        private static readonly string[] Smileys =
        {
            ":-)", ";-)", ":-(", ":-D",
            ":-P", ":-O", ":-/", "8-)",
            ":'(", ">:-(", ":-*", "O:-)"
        };

        private string selectedEmoji;

        public EmojiPicker()
        {
            InitializeComponent();
            DarkMode.ApplyToForm(this);
        }

        /// <summary>
        /// With 12 smileys, (12 + 3) / 4 gives 3 rows, so the client area is 8 + 4×44 = 184 wide
        /// and 8 + 3×44 = 140 high.
        /// </summary>
        private void InitializeComponent()
        {
            const int columns = 4, buttonSize = 44;
            for (int i = 0; i < Smileys.Length; i++)
            {
                var button = new Button
                {
                    Text = Smileys[i],
                    Location = new Point(4 + (i % columns) * buttonSize, 4 + (i / columns) * buttonSize),
                    Size = new Size(buttonSize - 2, buttonSize - 2)
                };
                button.Click += (s, e) =>
                {
                    selectedEmoji = ((Button)s).Text;
                    DialogResult = DialogResult.OK;
                };
                Controls.Add(button);
            }

            Text = "Smileys";
            ClientSize = new Size(8 + columns * buttonSize, 8 + (Smileys.Length + columns - 1) / columns * buttonSize);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Returns the chosen smiley, or null when the picker is closed without a choice.
        /// </summary>
        public static string ShowEmojiPicker(IWin32Window owner)
        {
            using (var picker = new EmojiPicker())
            {
                return picker.ShowDialog(owner) == DialogResult.OK ? picker.selectedEmoji : null;
            }
        }
    }
}
