/*
 * Keeps the working font and both colours in fields that start as the caller's values. Each button
 * opens the matching system dialog, writes the result back only on OK and redraws the sample.
 * ShowFontColorPicker runs the form modally. On OK it returns the fields; otherwise it returns a
 * null font with the original colours.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RetroInstantMessenger
{
    /// <summary>
    /// Lets the user pick a font, a text colour and a background colour, with a sample of the three.
    /// </summary>
    public class FontColorPicker : Form
    {
        private Label sampleLabel;
        private Font selectedFont;
        private Color selectedForeColor;
        private Color selectedBackColor;

        public FontColorPicker(Font font, Color foreColor, Color backColor)
        {
            selectedFont = font;
            selectedForeColor = foreColor;
            selectedBackColor = backColor;
            InitializeComponent();
            DarkMode.ApplyToForm(this);
            // Must come after InitializeComponent, because sampleLabel is created there.
            UpdateSample();
        }

        private void InitializeComponent()
        {
            var fontButton = new Button { Text = "Font...", Location = new Point(12, 12), Size = new Size(90, 23) };
            var foreColorButton = new Button { Text = "Text Color...", Location = new Point(108, 12), Size = new Size(90, 23) };
            var backColorButton = new Button { Text = "Background...", Location = new Point(204, 12), Size = new Size(90, 23) };
            sampleLabel = new Label
            {
                Text = "AaBbYyZz",
                Location = new Point(12, 44),
                Size = new Size(282, 60),
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = ContentAlignment.MiddleCenter
            };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(138, 114), Size = new Size(75, 23) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(219, 114), Size = new Size(75, 23) };

            fontButton.Click += (s, e) =>
            {
                using (var fontDialog = new FontDialog { Font = selectedFont })
                {
                    if (fontDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        selectedFont = fontDialog.Font;
                        UpdateSample();
                    }
                }
            };
            foreColorButton.Click += (s, e) =>
            {
                selectedForeColor = PickColor(selectedForeColor);
                UpdateSample();
            };
            backColorButton.Click += (s, e) =>
            {
                selectedBackColor = PickColor(selectedBackColor);
                UpdateSample();
            };

            Text = "Font and Color";
            ClientSize = new Size(306, 149);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { fontButton, foreColorButton, backColorButton, sampleLabel, okButton, cancelButton });
        }

        /// <summary>
        /// A cancelled dialog returns the colour passed in, so the caller's assignment leaves its
        /// field unchanged.
        /// </summary>
        private Color PickColor(Color color)
        {
            using (var colorDialog = new ColorDialog { Color = color })
            {
                if (colorDialog.ShowDialog(this) == DialogResult.OK)
                {
                    color = colorDialog.Color;
                }
            }
            return color;
        }

        private void UpdateSample()
        {
            sampleLabel.Font = selectedFont;
            sampleLabel.ForeColor = selectedForeColor;
            // A default Color, as when backColor is omitted, is drawn as white. The empty value
            // itself is still what OK returns.
            sampleLabel.BackColor = selectedBackColor.IsEmpty ? Color.White : selectedBackColor;
        }

        /// <summary>
        /// Returns the chosen values on OK; on Cancel the font is null and the colours are the ones
        /// passed in.
        /// </summary>
        public static (Font font, Color foreColor, Color backColor) ShowFontColorPicker(IWin32Window owner, Font font, Color foreColor, Color backColor = default)
        {
            using (var picker = new FontColorPicker(font, foreColor, backColor))
            {
                if (picker.ShowDialog(owner) == DialogResult.OK)
                {
                    return (picker.selectedFont, picker.selectedForeColor, picker.selectedBackColor);
                }
                return (null, foreColor, backColor);
            }
        }
    }
}
