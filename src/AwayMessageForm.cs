using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using RetroInstantMessenger.Properties;

namespace RetroInstantMessenger
{
    public partial class AwayMessageForm : Form
    {
        #region Properties

        /// <summary>
        /// Hidden from the designer so the form designer neither lists nor serializes this value,
        /// which exists only at run time.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string AwayMessage
        {
            // Each read rebuilds the HTML from the box, which briefly moves the selection over
            // every character before restoring it.
            get => GetFormattedText();
            // Any string holding both '<' and '>' is parsed as HTML; anything else is shown as
            // plain text.
            set => SetFormattedText(value);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool IsAway
        {
            // Wraps the isAway field, which the second constructor seeds and imAwayButton_Click
            // sets to true.
            get => isAway;
            set => isAway = value;
        }

        #endregion

        // Track current away status
        private bool isAway;

        // Current away message for the session
        private string currentAwayMessage = "";

        // Dictionary to store saved messages with their labels
        private Dictionary<string, string> savedMessages = new Dictionary<string, string>();

        /// <summary>
        /// Constructor for AwayMessageForm
        /// </summary>
        public AwayMessageForm()
        {
            // Order matters: the controls must exist before LoadSavedMessages fills the dropdown
            // and loads the Default text, and the font preferences are applied after that text is
            // in place.
            InitializeComponent();
            InitializeDefaultText();
            LoadSavedMessages();
            DarkMode.ApplyToForm(this);
            LoadFontPreferences();
            LoadIcon();
        }

        /// <summary>
        /// Constructor that accepts existing message and status
        /// </summary>
        /// <param name="existingMessage">Previously set away message</param>
        /// <param name="currentAwayStatus">Current away status</param>
        public AwayMessageForm(string existingMessage, bool currentAwayStatus) : this()
        {
            if (!string.IsNullOrEmpty(existingMessage))
            {
                SetFormattedText(existingMessage);
            }
            else if (!string.IsNullOrEmpty(Settings.Default.LastAwayMessage))
            {
                SetFormattedText(Settings.Default.LastAwayMessage);
            }
            else
            {
                // Same template as the Default entry in LoadSavedMessages; %n, %d and %t stay in
                // place here and are expanded later by ProcessAwayMessageVariables.
                SetFormattedText("<HTML><BODY>Hi %n, I am away since %d at %t</BODY></HTML>");
            }
            isAway = currentAwayStatus;
        }

        private void InitializeDefaultText()
        {
            // White matches the background value both converters treat as no background, so
            // unformatted text does not gain a background-color style.
            awayMessageRichTextBox.BackColor = Color.White;
        }

        private void LoadIcon()
        {
            // Load the application icon for this form
            try
            {
                // The icon is looked up next to the executable; a missing file leaves the default
                // form icon, and any load error is swallowed.
                string iconPath = Path.Combine(Application.StartupPath, "retro_im_tray.ico");
                if (File.Exists(iconPath))
                {
                    Icon = new Icon(iconPath);
                }
            }
            catch
            {
                // Ignore icon loading errors
            }
        }

        #region Event Handlers

        private void fontButton_Click(object sender, EventArgs e)
        {
            using (FontDialog fontDialog = new FontDialog())
            {
                // SelectionFont is null when the selection spans several fonts, so the box's
                // overall font is offered instead.
                fontDialog.Font = awayMessageRichTextBox.SelectionFont ?? awayMessageRichTextBox.Font;
                // The dialog limits sizes to 8–36 points, while the Smaller and Larger buttons
                // allow 6–36.
                fontDialog.MinSize = 8;
                fontDialog.MaxSize = 36;

                if (fontDialog.ShowDialog() == DialogResult.OK)
                {
                    // With text selected, only that text changes; otherwise the whole box font
                    // changes and becomes the saved default for later forms.
                    if (awayMessageRichTextBox.SelectionLength > 0)
                    {
                        awayMessageRichTextBox.SelectionFont = fontDialog.Font;
                    }
                    else
                    {
                        awayMessageRichTextBox.Font = fontDialog.Font;
                        // Only this whole-box path and the matching one in fontColorButton_Click
                        // persist the font; bold, italic, size and background changes are not
                        // saved as preferences.
                        SaveAwayFontPreferences();
                    }
                }
            }
        }

        private void fontColorButton_Click(object sender, EventArgs e)
        {
            // The current color comes from the selection when there is one, otherwise from the box
            // foreground, mirroring where the result is applied.
            Font currentFont = awayMessageRichTextBox.SelectionFont ?? awayMessageRichTextBox.Font;
            Color currentColor = awayMessageRichTextBox.SelectionLength > 0 
                ? awayMessageRichTextBox.SelectionColor 
                : awayMessageRichTextBox.ForeColor;

            // The third tuple value returned by the picker is discarded; a null font is taken as
            // cancel, and then neither font nor color changes.
            var (newFont, newColor, _) = FontColorPicker.ShowFontColorPicker(this, currentFont, currentColor);
            
            if (newFont != null)
            {
                if (awayMessageRichTextBox.SelectionLength > 0)
                {
                    awayMessageRichTextBox.SelectionFont = newFont;
                    awayMessageRichTextBox.SelectionColor = newColor;
                }
                else
                {
                    awayMessageRichTextBox.Font = newFont;
                    awayMessageRichTextBox.ForeColor = newColor;
                    SaveAwayFontPreferences();
                }
            }
        }

        private void backgroundColorButton_Click(object sender, EventArgs e)
        {
            using (ColorDialog colorDialog = new ColorDialog())
            {
                // Starts from the selection's background even when nothing is selected, but with
                // no selection the chosen color goes to the whole box background.
                colorDialog.Color = awayMessageRichTextBox.SelectionBackColor;
                if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                    if (awayMessageRichTextBox.SelectionLength > 0)
                    {
                        awayMessageRichTextBox.SelectionBackColor = colorDialog.Color;
                    }
                    else
                    {
                        // Not persisted, unlike the whole-box font and foreground color.
                        awayMessageRichTextBox.BackColor = colorDialog.Color;
                    }
                }
            }
        }

        private void boldButton_Click(object sender, EventArgs e)
        {
            ToggleFontStyle(FontStyle.Bold);
        }

        private void italicButton_Click(object sender, EventArgs e)
        {
            ToggleFontStyle(FontStyle.Italic);
        }

        private void underlineButton_Click(object sender, EventArgs e)
        {
            ToggleFontStyle(FontStyle.Underline);
        }

        private void ToggleFontStyle(FontStyle style)
        {
            Font currentFont = awayMessageRichTextBox.SelectionFont ?? awayMessageRichTextBox.Font;
            // The style is a flag set, so one attribute is toggled without touching the others;
            // for example, Bold|Italic toggled with Bold gives Italic.
            FontStyle newStyle = currentFont.Style;

            // Toggle the style
            if ((newStyle & style) == style)
                newStyle &= ~style;  // Remove style if present
            else
                newStyle |= style;   // Add style if not present

            // Create new font with toggled style
            Font newFont = new Font(currentFont.FontFamily, currentFont.Size, newStyle);

            // Same scope rule as the other formatting buttons, and changes made here are not
            // written to settings.
            if (awayMessageRichTextBox.SelectionLength > 0)
            {
                awayMessageRichTextBox.SelectionFont = newFont;
            }
            else
            {
                awayMessageRichTextBox.Font = newFont;
            }
        }

        private void imAwayButton_Click(object sender, EventArgs e)
        {
            // Set away status and message
            isAway = true;
            // An empty box converts to an empty string, so in that case neither the last message
            // nor the saved list is changed.
            currentAwayMessage = GetFormattedText();

            // ALWAYS save the away message to settings for the popup
            if (!string.IsNullOrWhiteSpace(currentAwayMessage))
            {
                // LastAwayMessage is what the second constructor falls back to when no message is
                // passed in.
                Settings.Default.LastAwayMessage = currentAwayMessage;
                Settings.Default.Save();
            }

            // Only save to dropdown list if requested
            if (saveForLaterCheckBox.Checked && !string.IsNullOrWhiteSpace(currentAwayMessage))
            {
                // Runs before the form closes, so the naming dialog and any overwrite prompt
                // appear while this form is still open.
                SaveCurrentMessage();
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private string GetFormattedText()
        {
            return ConvertRichTextToHtml();
        }

        public void SetFormattedText(string htmlText)
        {
            try
            {
                // The test only checks that both brackets are present, so plain text such as "a <
                // b > c" goes to the HTML parser, which skips "< b >" as an unknown tag and leaves
                // "a  c".
                if (htmlText.Contains("<") && htmlText.Contains(">"))
                {
                    ConvertHtmlToRichText(htmlText);
                }
                else
                {
                    awayMessageRichTextBox.Text = htmlText;
                }
            }
            catch
            {
                // A null argument throws in Contains and also lands here.
                awayMessageRichTextBox.Text = htmlText;
            }
        }

        /// <summary>
        /// Each character is emitted as its own FONT element, so "Hi" in bold 8.25pt Tahoma becomes
        /// two elements such as &lt;FONT STYLE="font-weight: bold; font-family: Tahoma; font-size:
        /// 8.25pt; "&gt;H&lt;/FONT&gt;. Family and size are always written, so every character
        /// carries a STYLE attribute.
        /// </summary>
        private string ConvertRichTextToHtml()
        {
            if (string.IsNullOrEmpty(awayMessageRichTextBox.Text))
                return "";

            // Start the HTML document
            string html = "<HTML><BODY>";

            // Track the current position
            int currentPos = awayMessageRichTextBox.SelectionStart;
            // The caret and selection are saved because the loop below selects every character in
            // turn.
            int currentLength = awayMessageRichTextBox.SelectionLength;

            try
            {
                // Process each character to build the HTML
                for (int i = 0; i < awayMessageRichTextBox.Text.Length; i++)
                {
                    // Selecting one character at a time is how the box reports that character's
                    // font and colors.
                    awayMessageRichTextBox.Select(i, 1);

                    Font font = awayMessageRichTextBox.SelectionFont;
                    Color textColor = awayMessageRichTextBox.SelectionColor;
                    Color backColor = awayMessageRichTextBox.SelectionBackColor;

                    // Escape HTML characters
                    string currentChar = awayMessageRichTextBox.Text[i].ToString();
                    // Escaping keeps typed brackets and ampersands from being read back as tags or
                    // entities; line breaks become <BR>, which ConvertHtmlToRichText turns back
                    // into "\n".
                    if (currentChar == "<") currentChar = "&lt;";
                    else if (currentChar == ">") currentChar = "&gt;";
                    else if (currentChar == "&") currentChar = "&amp;";
                    else if (currentChar == "\"") currentChar = "&quot;";
                    else if (currentChar == "\n") currentChar = "<BR>";

                    // Build font attributes
                    string fontAttrs = "";
                    if (font.Bold) fontAttrs += "font-weight: bold; ";
                    if (font.Italic) fontAttrs += "font-style: italic; ";
                    if (font.Underline) fontAttrs += "text-decoration: underline; ";

                    fontAttrs += "font-family: " + font.FontFamily.Name + "; ";
                    // Invariant culture keeps a decimal point, so 8.25 stays "8.25pt" under a
                    // comma-decimal culture, matching the invariant parse in ParseFontFromStyle.
                    fontAttrs += $"font-size: {font.Size.ToString(CultureInfo.InvariantCulture)}pt; ";

                    // Only add color if it's not black
                    if (textColor != Color.Black)
                        fontAttrs += $"color: #{textColor.R:X2}{textColor.G:X2}{textColor.B:X2}; ";

                    // Only add background if it's not white (default)
                    if (backColor != Color.White && backColor != Color.Empty)
                        fontAttrs += $"background-color: #{backColor.R:X2}{backColor.G:X2}{backColor.B:X2}; ";

                    // Add the styled character
                    if (!string.IsNullOrEmpty(fontAttrs))
                        html += $"<FONT STYLE=\"{fontAttrs}\">{currentChar}</FONT>";
                    else
                        html += currentChar;
                }
            }
            finally
            {
                // Restore original selection
                awayMessageRichTextBox.Select(currentPos, currentLength);
            }

            // Close the HTML document
            html += "</BODY></HTML>";
            // An empty box gives an empty string, never a bare wrapper with no body text.
            return html;
        }

        /// <summary>
        /// Reads the output of ConvertRichTextToHtml: each FONT element's text is appended and then
        /// styled from its STYLE attribute, &lt;BR&gt; becomes a newline, entities outside FONT
        /// elements are decoded one at a time, and any other tag is skipped.
        /// </summary>
        private void ConvertHtmlToRichText(string html)
        {
            awayMessageRichTextBox.Clear();

            if (string.IsNullOrEmpty(html))
                return;

            string text = html;

            // Remove HTML wrapper if present
            text = text.Replace("<HTML><BODY>", "");
            // Only the exact uppercase wrapper strings are removed; other spellings fall into the
            // unknown-tag branch below.
            text = text.Replace("</BODY></HTML>", "");

            // Process the content character by character
            int i = 0;
            while (i < text.Length)
            {
                // A '<' as the very last character is not treated as a tag start and is appended
                // as text.
                if (text[i] == '<' && i < text.Length - 1)
                {
                    // Find the end of the tag
                    int tagEnd = text.IndexOf('>', i);
                    // A '<' with no later '>' stops parsing, so the rest of the string is dropped.
                    if (tagEnd == -1) break;

                    string tag = text.Substring(i, tagEnd - i + 1);

                    // Check if it's a FONT tag with styling
                    if (tag.StartsWith("<FONT STYLE=\""))
                    {
                        // If no closing </FONT> follows, the index is already past the opening
                        // tag, so the remaining characters are added as plain unstyled text.
                        i = tagEnd + 1;
                        int fontEndTag = text.IndexOf("</FONT>", i);
                        if (fontEndTag != -1)
                        {
                            string content = text.Substring(i, fontEndTag - i);

                            // Unescape HTML entities
                            content = content.Replace("&lt;", "<");
                            content = content.Replace("&gt;", ">");
                            // &amp; must be decoded after &lt; and &gt;. A typed "&lt;" is written
                            // as "&amp;lt;" and has to come back as "&lt;", not "<".
                            content = content.Replace("&amp;", "&");
                            content = content.Replace("&quot;", "\"");
                            content = content.Replace("<BR>", "\n");

                            // Parse font attributes from the tag
                            Font font = ParseFontFromStyle(tag);
                            Color textColor = ParseColorFromStyle(tag);
                            Color backColor = ParseBackColorFromStyle(tag);

                            // Add the text with formatting
                            int start = awayMessageRichTextBox.TextLength;
                            // The content is appended first and then selected by its start and
                            // length so the style applies only to this run.
                            awayMessageRichTextBox.AppendText(content);
                            awayMessageRichTextBox.Select(start, content.Length);

                            if (font != null)
                                awayMessageRichTextBox.SelectionFont = font;

                            // ParseColorFromStyle never returns Empty, so a run with no color
                            // entry is set to black.
                            if (textColor != Color.Empty)
                                awayMessageRichTextBox.SelectionColor = textColor;

                            // White and missing backgrounds are not applied, leaving the box's own
                            // background to show.
                            if (backColor != Color.Empty && backColor != Color.White)
                                awayMessageRichTextBox.SelectionBackColor = backColor;

                            // 7 is the length of "</FONT>".
                            i = fontEndTag + 7; // Skip past </FONT>
                        }
                    }
                    else if (tag == "<BR>")
                    {
                        awayMessageRichTextBox.AppendText("\n");
                        i = tagEnd + 1;
                    }
                    else
                    {
                        // Unknown tag, skip it
                        i = tagEnd + 1;
                    }
                }
                else
                {
                    // Regular character
                    char ch = text[i];
                    // Outside FONT elements, entities are decoded as they are met; any other '&'
                    // is copied as a single character.
                    if (ch == '&' && text.Substring(i).StartsWith("&lt;"))
                    {
                        awayMessageRichTextBox.AppendText("<");
                        i += 4;
                    }
                    else if (ch == '&' && text.Substring(i).StartsWith("&gt;"))
                    {
                        awayMessageRichTextBox.AppendText(">");
                        i += 4;
                    }
                    else if (ch == '&' && text.Substring(i).StartsWith("&amp;"))
                    {
                        awayMessageRichTextBox.AppendText("&");
                        i += 5;
                    }
                    else if (ch == '&' && text.Substring(i).StartsWith("&quot;"))
                    {
                        awayMessageRichTextBox.AppendText("\"");
                        i += 6;
                    }
                    else
                    {
                        awayMessageRichTextBox.AppendText(ch.ToString());
                        i++;
                    }
                }
            }

            // Reset cursor to beginning
            awayMessageRichTextBox.Select(0, 0);
        }

        /// <summary>
        /// Missing entries fall back to Tahoma 8.25pt regular, and any exception, such as from a
        /// size of zero, returns that same default font.
        /// </summary>
        private Font ParseFontFromStyle(string tag)
        {
            try
            {
                // 7 is the length of STYLE="; the caller only passes tags that start with <FONT
                // STYLE=", so the search finds it.
                int styleStart = tag.IndexOf("STYLE=\"") + 7;
                int styleEnd = tag.IndexOf("\"", styleStart);
                string style = tag.Substring(styleStart, styleEnd - styleStart);

                string fontFamily = "Tahoma";
                float fontSize = 8.25f;
                FontStyle fontStyle = FontStyle.Regular;

                // Parse font-family
                Match fontFamilyMatch = Regex.Match(style, @"font-family:\s*([^;]+)");
                // The family is everything after "font-family:" up to the next semicolon, trimmed,
                // so names with spaces such as "Comic Sans MS" survive.
                if (fontFamilyMatch.Success)
                    fontFamily = fontFamilyMatch.Groups[1].Value.Trim();

                // Parse font-size
                Match fontSizeMatch = Regex.Match(style, @"font-size:\s*([0-9.]+)pt");
                // If the number does not parse, TryParse sets fontSize to 0 and the Font
                // constructor then throws, so the catch returns the default font.
                if (fontSizeMatch.Success)
                    float.TryParse(fontSizeMatch.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out fontSize);

                // Check for bold, italic, underline
                if (style.Contains("font-weight: bold"))
                    fontStyle |= FontStyle.Bold;
                if (style.Contains("font-style: italic"))
                    fontStyle |= FontStyle.Italic;
                if (style.Contains("text-decoration: underline"))
                    fontStyle |= FontStyle.Underline;

                return new Font(fontFamily, fontSize, fontStyle);
            }
            catch
            {
                return new Font("Tahoma", 8.25f, FontStyle.Regular);
            }
        }

        /// <summary>
        /// The lookbehind rejects a match preceded by a hyphen or word character, so
        /// "background-color" is never read as the text color.
        /// </summary>
        private Color ParseColorFromStyle(string tag)
        {
            try
            {
                // Parse color, not matching background-color
                Match colorMatch = Regex.Match(tag, @"(?<![-\w])color:\s*#([A-Fa-f0-9]{6})");
                if (colorMatch.Success)
                {
                    string hexColor = colorMatch.Groups[1].Value;
                    // Each pair of hex digits is one channel, e.g. "FF8000" gives 255, 128, 0.
                    int r = Convert.ToInt32(hexColor.Substring(0, 2), 16);
                    int g = Convert.ToInt32(hexColor.Substring(2, 2), 16);
                    int b = Convert.ToInt32(hexColor.Substring(4, 2), 16);
                    return Color.FromArgb(r, g, b);
                }

                // Black when no color entry exists, so the caller's Empty check never skips
                // applying a color.
                return Color.Black;
            }
            catch
            {
                return Color.Black;
            }
        }

        private Color ParseBackColorFromStyle(string tag)
        {
            try
            {
                // Parse background color
                Match backColorMatch = Regex.Match(tag, @"background-color:\s*#([A-Fa-f0-9]{6})");
                if (backColorMatch.Success)
                {
                    string hexColor = backColorMatch.Groups[1].Value;
                    int r = Convert.ToInt32(hexColor.Substring(0, 2), 16);
                    int g = Convert.ToInt32(hexColor.Substring(2, 2), 16);
                    int b = Convert.ToInt32(hexColor.Substring(4, 2), 16);
                    return Color.FromArgb(r, g, b);
                }

                // White when no background entry exists, which the caller treats as no background.
                return Color.White;
            }
            catch
            {
                return Color.White;
            }
        }

        private void smallerButton_Click(object sender, EventArgs e)
        {
            // Two-point steps, clamped by ChangeFontSize.
            ChangeFontSize(-2);
        }

        private void normalButton_Click(object sender, EventArgs e)
        {
            // 8.25 points is the same size ParseFontFromStyle uses when none is given.
            SetFontSize(8.25f);
        }

        private void largerButton_Click(object sender, EventArgs e)
        {
            ChangeFontSize(2);
        }

        private void linkButton_Click(object sender, EventArgs e)
        {
            InsertVariableAtCursor("http://");
        }

        private void emojiButton_Click(object sender, EventArgs e)
        {
            // A null or empty result means nothing was picked.
            string selectedEmoji = EmojiPicker.ShowEmojiPicker(this);
            if (!string.IsNullOrEmpty(selectedEmoji))
            {
                InsertVariableAtCursor(selectedEmoji);
            }
        }

        private void ChangeFontSize(float delta)
        {
            Font currentFont = awayMessageRichTextBox.SelectionFont ?? awayMessageRichTextBox.Font;
            // Clamped to 6–36 points: 8.25 + 2 gives 10.25, 35 + 2 gives 36, and 7 − 2 gives 6.
            float newSize = Math.Max(6, Math.Min(36, currentFont.Size + delta));
            Font newFont = new Font(currentFont.FontFamily, newSize, currentFont.Style);

            if (awayMessageRichTextBox.SelectionLength > 0)
            {
                awayMessageRichTextBox.SelectionFont = newFont;
            }
            else
            {
                awayMessageRichTextBox.Font = newFont;
            }
        }

        /// <summary>
        /// Family and style are kept; only the size is replaced.
        /// </summary>
        private void SetFontSize(float size)
        {
            Font currentFont = awayMessageRichTextBox.SelectionFont ?? awayMessageRichTextBox.Font;
            Font newFont = new Font(currentFont.FontFamily, size, currentFont.Style);

            if (awayMessageRichTextBox.SelectionLength > 0)
            {
                awayMessageRichTextBox.SelectionFont = newFont;
            }
            else
            {
                awayMessageRichTextBox.Font = newFont;
            }
        }

        private void InsertVariableAtCursor(string variable)
        {
            // Assigning SelectedText replaces any selected text, or inserts at the caret when
            // nothing is selected; focus returns to the box so typing can continue.
            awayMessageRichTextBox.SelectedText = variable;
            awayMessageRichTextBox.Focus();
        }

        #endregion

        #region Static Helper Methods for Away Message Processing

        /// <summary>
        /// Processes away message variables with proper HTML support
        /// </summary>
        public static string ProcessAwayMessageVariables(string htmlMessage, string viewerScreenname)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(htmlMessage))
                return htmlMessage;

            // Process variables while preserving HTML structure
            string processed = htmlMessage;
            // %n is replaced first, so a screen name that itself contains %t or %d is expanded
            // too; a null name becomes "Unknown".
            processed = processed.Replace("%n", viewerScreenname ?? "Unknown");
            // Time and date use the current culture; "h:mm tt" gives an hour without a leading
            // zero, e.g. 9:05 PM. Each placeholder reads the clock separately.
            processed = processed.Replace("%t", DateTime.Now.ToString("h:mm tt"));
            processed = processed.Replace("%d", DateTime.Now.ToString("MMMM d, yyyy"));

            return processed;
        }

        /// <summary>
        /// Gets plain text from HTML formatted message (for fallback)
        /// </summary>
        public static string GetPlainTextFromHtml(string htmlMessage)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(htmlMessage))
                return htmlMessage;

            // Simple HTML tag removal (fallback only)
            string plainText = htmlMessage
                .Replace("<HTML><BODY>", "")
                .Replace("</BODY></HTML>", "")
                .Replace("<BR>", "\n");

            // Remove other HTML tags
            plainText = Regex.Replace(plainText, @"<[^>]*>", "")
                .Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&amp;", "&")
                .Replace("&quot;", "\"");

            // <BR> is turned into a newline before the tag strip, which would otherwise delete it,
            // and entities are decoded after the strip, so a decoded '<' is never taken for a tag.
            return plainText;
        }

        #endregion

        // Returns the raw RTF content of the message box
        public string GetRichTextBoxRtf()
        {
            // Raw RTF of the box, separate from the HTML form returned by AwayMessage.
            return awayMessageRichTextBox.Rtf;
        }

        #region Helper Methods

        /// <summary>
        /// Rebuilds the dictionary and dropdown from scratch: Default is always first, with the
        /// built-in template, then each stored "label||message" entry in stored order.
        /// </summary>
        private void LoadSavedMessages()
        {
            // Clear existing items
            savedMessages.Clear();
            labelDropdown.Items.Clear();
            
            // Create Default away message
            savedMessages["Default"] = "<HTML><BODY>Hi %n, I am away since %d at %t</BODY></HTML>";
            labelDropdown.Items.Add("Default");
            
            try
            {
                if (Settings.Default.SavedAwayMessages != null)
                {
                    foreach (string savedMessageData in Settings.Default.SavedAwayMessages)
                    {
                        // Parse label and message from saved data (format: "label||message")
                        if (savedMessageData.Contains("||"))
                        {
                            // Limiting the split to two parts keeps any "||" inside the message,
                            // so "A||B||C" gives label "A" and message "B||C".
                            string[] parts = savedMessageData.Split(new string[] { "||" }, 2, StringSplitOptions.None);
                            if (parts.Length == 2)
                            {
                                string label = parts[0];
                                string message = parts[1];
                                
                                // Skip if it's the Default message (we already added it)
                                if (label != "Default")
                                {
                                    // SaveMessages also writes Default, so skipping it on load
                                    // keeps the built-in template from being replaced by a stored
                                    // copy.
                                    savedMessages[label] = message;
                                    labelDropdown.Items.Add(label);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // If loading fails, reset to just the Default message
                Settings.Default.SavedAwayMessages = new StringCollection();
            }

            // Guarantees a non-null collection, since SaveMessages calls Clear on it directly. The
            // catch above only replaces it in memory; nothing is stored until SaveMessages runs.
            if (Settings.Default.SavedAwayMessages == null)
            {
                Settings.Default.SavedAwayMessages = new StringCollection();
            }
            
            // Select the Default message by default
            if (savedMessages.Count > 0 && labelDropdown.Items.Count > 0)
            {
                // Setting index 0 picks Default and fires labelDropdown_SelectedIndexChanged,
                // which already loads its text; the lines below load it again directly.
                labelDropdown.SelectedIndex = 0; // Select Default
                string defaultLabel = labelDropdown.Items[0].ToString();
                if (savedMessages.ContainsKey(defaultLabel))
                {
                    SetFormattedText(savedMessages[defaultLabel]);
                }
            }
        }

        /// <summary>
        /// Rewrites the whole stored list from the dictionary, Default included, in dictionary
        /// enumeration order; a failure is reported in a message box rather than thrown.
        /// </summary>
        private void SaveMessages()
        {
            try
            {
                Settings.Default.SavedAwayMessages.Clear();
                
                // Save all messages with their labels
                foreach (var savedMessage in savedMessages)
                {
                    // Store in format "label||message" for easy parsing
                    Settings.Default.SavedAwayMessages.Add($"{savedMessage.Key}||{savedMessage.Value}");
                }
                
                Settings.Default.Save();
            }
            catch
            {
                // Handle settings save errors gracefully
                MessageBox.Show("Failed to save away messages.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Picking a label replaces the box contents with that message, discarding unsaved edits.
        /// </summary>
        private void labelDropdown_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Load message when selection changes
            if (labelDropdown.SelectedIndex >= 0 && labelDropdown.SelectedItem != null)
            {
                string selectedLabel = labelDropdown.SelectedItem.ToString();
                if (savedMessages.ContainsKey(selectedLabel))
                {
                    SetFormattedText(savedMessages[selectedLabel]);
                }
            }
        }

        /// <summary>
        /// Acts only on a selected entry; Default is refused before any confirmation is asked.
        /// </summary>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (labelDropdown.SelectedIndex >= 0 && labelDropdown.SelectedItem != null)
            {
                string labelToDelete = labelDropdown.SelectedItem.ToString();
                
                // Don't allow deleting the Default message
                if (labelToDelete == "Default")
                {
                    MessageBox.Show("The default away message cannot be deleted.", "Cannot Delete", 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                
                if (MessageBox.Show($"Are you sure you want to delete the away message '{labelToDelete}'?", 
                    "Delete Away Message", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Remove from saved messages
                    savedMessages.Remove(labelToDelete);
                    labelDropdown.Items.Remove(labelToDelete);
                    
                    // Clear the text if no items remain or select first item
                    awayMessageRichTextBox.Clear();
                    // Default stays at index 0 because it cannot be deleted, so selecting index 0
                    // shows the Default message through the change handler.
                    if (labelDropdown.Items.Count > 0)
                    {
                        labelDropdown.SelectedIndex = 0;
                    }
                    else
                    {
                        labelDropdown.SelectedIndex = -1; // No selection
                    }
                    // Settings are rewritten only after a confirmed delete.
                    SaveMessages();
                }
            }
        }

        /// <summary>
        /// Called from imAwayButton_Click when the checkbox is ticked; asks for a name and stores
        /// the current HTML under it.
        /// </summary>
        private void SaveCurrentMessage()
        {
            // Converted again here rather than reusing the caller's value, which gives the same
            // HTML as long as the box is unchanged.
            string formattedMessage = GetFormattedText();
            if (string.IsNullOrWhiteSpace(formattedMessage))
                return;

            // Show input dialog for message name
            using (SaveAwayMessageDialog inputDialog = new SaveAwayMessageDialog())
            {
                // Cancelling the name dialog or giving a blank name saves nothing, but the away
                // status set by the caller still stands.
                if (inputDialog.ShowDialog() == DialogResult.OK)
                {
                    string messageName = inputDialog.MessageName;
                    
                    if (!string.IsNullOrWhiteSpace(messageName))
                    {
                        // Don't allow saving with the "Default" name
                        if (messageName == "Default")
                        {
                            // The check is case-sensitive, so "default" is accepted as a separate
                            // label.
                            MessageBox.Show("Cannot save a message with the name 'Default'. Please choose a different name.", 
                                "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        
                        // Check if label already exists
                        if (savedMessages.ContainsKey(messageName))
                        {
                            // Declining the overwrite leaves the existing message untouched and
                            // returns without saving.
                            if (MessageBox.Show($"An away message with the name '{messageName}' already exists. Do you want to overwrite it?", 
                                "Overwrite Away Message", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                return;
                        }
                        
                        // Save the message
                        savedMessages[messageName] = formattedMessage;
                        
                        // Add to dropdown if it's a new message
                        if (!labelDropdown.Items.Contains(messageName))
                        {
                            // An overwritten label is already listed, so the dropdown gains no
                            // duplicate; selecting it afterwards fires the change handler, which
                            // reloads the message into the box from its own HTML.
                            labelDropdown.Items.Add(messageName);
                        }
                        
                        // Select the newly saved/overwritten message
                        labelDropdown.SelectedItem = messageName;
                        
                        // Save to persistent storage
                        SaveMessages();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the away-message font and color strings from settings; any conversion error, such
        /// as a malformed value, falls back to Arial 10 regular in black.
        /// </summary>
        private void LoadFontPreferences()
        {
            try
            {
                // Use away messages specific font preferences
                FontConverter fontConverter = new FontConverter();
                Font savedFont = (Font)fontConverter.ConvertFromString(Settings.Default.DefaultAwayMessageFont);
                ColorConverter colorConverter = new ColorConverter();
                Color savedColor = (Color)colorConverter.ConvertFromString(Settings.Default.DefaultAwayMessageColor);

                awayMessageRichTextBox.Font = savedFont;
                awayMessageRichTextBox.ForeColor = savedColor;
            }
            catch
            {
                // If loading fails, use defaults
                awayMessageRichTextBox.Font = new Font("Arial", 10, FontStyle.Regular);
                awayMessageRichTextBox.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Stores the whole-box font and color as strings that LoadFontPreferences converts back;
        /// save errors are ignored, so the preference may not persist.
        /// </summary>
        private void SaveAwayFontPreferences()
        {
            try
            {
                // Save to away messages specific font preferences
                FontConverter fontConverter = new FontConverter();
                ColorConverter colorConverter = new ColorConverter();
                // Selection formatting is not included; only the box's overall Font and ForeColor
                // are written.
                Settings.Default.DefaultAwayMessageFont = fontConverter.ConvertToString(awayMessageRichTextBox.Font);
                Settings.Default.DefaultAwayMessageColor = colorConverter.ConvertToString(awayMessageRichTextBox.ForeColor);
                Settings.Default.Save();
            }
            catch
            {
                // Silently ignore save errors
            }
        }

        #endregion

    }
}
