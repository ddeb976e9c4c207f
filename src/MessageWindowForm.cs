using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using static RetroInstantMessenger.WebSocketManager;
using Microsoft.Win32;
using System.Diagnostics;

namespace RetroInstantMessenger
{
  public class MessageWindowForm : Form
  {
    private readonly string buddyName;
    private const int CASCADE_STEP = 25; // Amount to offset each new window
    private readonly Timer ctrlBackspaceTimer;
    private bool buddyIsOnline;
    private bool buddyIsAway;
    private readonly Timer typingTimer;
    private bool isTyping;
    private bool buddyIsTyping;

    private IContainer components;
    private RichTextBox chatRichTextBox;
    private TextBox inputTextBox;
    private Button sendButton;
    private Button emojiButton;
    private Button fontButton;
    private Label statusLabel;

    [DllImport("user32.dll")]
    private static extern bool HideCaret(IntPtr hWnd);

    public MessageWindowForm(string buddyName)
    {
      InitializeComponent();
      chatRichTextBox.TabStop = false;

      // Strip away "(Away)" suffix if present
      this.buddyName = buddyName.Replace(" (Away)", "");
      // From here on, the stripped name is the key for saved positions, chat history, the title
      // and typing-indicator matching.
      this.buddyIsOnline = IsBuddyOnline(this.buddyName);
      this.buddyIsAway = GetBuddyInfo(this.buddyName)?.AwayStatus ?? false;
      UpdateWindowTitle();

      // Setup RichTextBox for HTML display
      chatRichTextBox.ReadOnly = true;
      chatRichTextBox.BackColor = Color.White;
      chatRichTextBox.Font = new Font("Arial", 10F, FontStyle.Regular);
      
      // Apply dark mode if enabled
      DarkMode.ApplyToForm(this);

      // Load font preferences from settings
      LoadFontPreferences();

      // Add event handlers (KeyDown is already wired in InitializeComponent)
      inputTextBox.KeyPress += new KeyPressEventHandler(this.inputTextBox_KeyPress);
      inputTextBox.KeyUp += new KeyEventHandler(this.inputTextBox_KeyUp);
      inputTextBox.TextChanged += new EventHandler(this.inputTextBox_TextChanged);
      // 50 ms is the repeat rate for a held Ctrl+Backspace, once its first wait is over.
      ctrlBackspaceTimer = new Timer { Interval = 50 };
      ctrlBackspaceTimer.Tick += new EventHandler(this.CtrlBackspaceTimer_Tick);
      
      // Initialize typing indicator timer (3 seconds of inactivity = stop typing)
      typingTimer = new Timer { Interval = 3000 };
      typingTimer.Tick += new EventHandler(this.TypingTimer_Tick);

      // Remove focus indicators
      RemoveFocusIndicators();
      
      // Initialize status label
      InitializeStatusLabel();

      // Setup window positioning using custom logic
      SetupWindowPositioning();
    }

    /// <summary>
    /// Order: saved position for this buddy, then the shared last-window position, then a cascade.
    /// Each fallback runs only while StartPosition is still CenterScreen. Both keys are rewritten
    /// on every move and on close, so the shared key holds the last window moved or closed.
    /// </summary>
    private void SetupWindowPositioning()
    {
      // First try to load saved position for this specific conversation
      WindowFormPreferences.LoadWindowPosition($"MessageWindow_{buddyName}", this);
      
      // If no saved position for this buddy, use the last IM window position as reference
      if (StartPosition == FormStartPosition.CenterScreen)
      {
        WindowFormPreferences.LoadWindowPosition("LastIMWindowPosition", this);
      }
      
      // If this is the first IM window ever, center it and save as reference
      if (StartPosition == FormStartPosition.CenterScreen)
      {
        Location = GetCascadedPosition();
        StartPosition = FormStartPosition.Manual;
      }

      // Setup saving positions on move
      Move += (s, e) => {
        // Move fires on each location change, so both keys are written repeatedly during a drag.
        WindowFormPreferences.SaveWindowPosition($"MessageWindow_{buddyName}", this);
        WindowFormPreferences.SaveWindowPosition("LastIMWindowPosition", this);
      };

      // Save position when window closes
      FormClosed += (s, e) => {
        WindowFormPreferences.SaveWindowPosition($"MessageWindow_{buddyName}", this);
        WindowFormPreferences.SaveWindowPosition("LastIMWindowPosition", this);
      };
    }

    /// <summary>
    /// Example: the last window at (100, 100) gives (125, 125). With no previous window, a 500x425
    /// window on a 1920x1040 working area is centered at (710, 307).
    /// </summary>
    private Point GetCascadedPosition()
    {
      // First try to get position from the tabbed window
      Point lastPosition = GetLastWindowPosition();
      
      // A previous window saved at exactly (0, 0) is indistinguishable from none and leads to
      // centering.
      if (lastPosition == Point.Empty)
      {
        // No previous windows, center on screen
        var screen = Screen.PrimaryScreen.WorkingArea;
        lastPosition = new Point(
          screen.X + (screen.Width - Width) / 2,
          screen.Y + (screen.Height - Height) / 2
        );
      }
      else
      {
        // Offset from last position
        lastPosition = new Point(
          lastPosition.X + CASCADE_STEP,
          lastPosition.Y + CASCADE_STEP
        );
      }

      // Check bounds
      if (lastPosition.X > Screen.PrimaryScreen.WorkingArea.Width - Width ||
          lastPosition.Y > Screen.PrimaryScreen.WorkingArea.Height - Height)
      {
        // Wrap around to start
        var screen = Screen.PrimaryScreen.WorkingArea;
        // The bounds test uses working-area width and height without their X/Y offset. In the
        // 1920x1040 example, X above 1420 or Y above 615 recenters instead of stepping further.
        lastPosition = new Point(
          screen.X + (screen.Width - Width) / 2,
          screen.Y + (screen.Height - Height) / 2
        );
      }

      return lastPosition;
    }

    /// <summary>
    /// A visible tabbed window takes precedence over the registry. Any error falls through to the
    /// next source, and Point.Empty means nothing was found.
    /// </summary>
    private Point GetLastWindowPosition()
    {
      try
      {
        // First try to get position from tabbed window if it exists
        var tabbedForm = TabbedMessageForm.GetInstance();
        if (tabbedForm != null && !tabbedForm.IsDisposed && tabbedForm.Visible)
        {
          return tabbedForm.Location;
        }
      }
      catch (Exception)
      {
        // Ignore errors, try the registry next
      }

      try
      {
        // Fallback: check if there's a global "last IM window position" saved in registry
        using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RetroInstantMessenger\WindowPositions"))
        {
          if (key != null)
          {
            var x = key.GetValue("LastIMWindowPosition_X");
            var y = key.GetValue("LastIMWindowPosition_Y");
            if (x != null && y != null)
            {
              // The unboxing cast needs DWORD values. Any other value kind throws, is caught, and
              // yields Point.Empty.
              return new Point((int)x, (int)y);
            }
          }
        }
      }
      catch (Exception)
      {
        // Ignore errors, will center window
      }
      
      return Point.Empty;
    }

    /// <summary>
    /// The history box is display only. On focus its caret is hidden and the selection collapses to
    /// the end, so appends land after the existing text.
    /// </summary>
    private void RemoveFocusIndicators()
    {
      // Configure chat display
      chatRichTextBox.HideSelection = false;  // Keep selection visible even when window loses focus
      
      // Remove focus rect on text box
      chatRichTextBox.Cursor = Cursors.IBeam;
      chatRichTextBox.GotFocus += (s, e) =>
      {
        HideCaret(chatRichTextBox.Handle);
        chatRichTextBox.SelectionStart = chatRichTextBox.TextLength;
        chatRichTextBox.SelectionLength = 0;
      };
      chatRichTextBox.Enter += (s, e) =>
      {
        HideCaret(chatRichTextBox.Handle);
        chatRichTextBox.SelectionStart = chatRichTextBox.TextLength;
        chatRichTextBox.SelectionLength = 0;
      };

      // Hide caret periodically to ensure it stays hidden
      var caretTimer = new Timer { Interval = 50 };
      caretTimer.Tick += (s, e) =>
      {
        if (chatRichTextBox.Focused)
        {
          HideCaret(chatRichTextBox.Handle);
        }
      };
      caretTimer.Start();
      FormClosed += (s, e) => caretTimer.Dispose();

      // Update button styles for dark mode
      UpdateButtonStyles();
    }

    private void UpdateButtonStyles()
    {
      // Update send button
      sendButton.FlatStyle = FlatStyle.Flat;
      sendButton.FlatAppearance.BorderSize = 1;
      sendButton.FlatAppearance.BorderColor = DarkMode.IsEnabled ? DarkMode.DarkBorderColor : SystemColors.ControlDark;
      sendButton.BackColor = DarkMode.IsEnabled ? DarkMode.DarkButtonBackColor : SystemColors.Control;
      sendButton.ForeColor = DarkMode.IsEnabled ? DarkMode.DarkForeColor : SystemColors.ControlText;

      // Update emoji button
      emojiButton.FlatStyle = FlatStyle.Flat;
      emojiButton.FlatAppearance.BorderSize = 1;
      emojiButton.FlatAppearance.BorderColor = DarkMode.IsEnabled ? DarkMode.DarkBorderColor : SystemColors.ControlDark;
      emojiButton.BackColor = DarkMode.IsEnabled ? DarkMode.DarkButtonBackColor : SystemColors.Control;
      emojiButton.ForeColor = DarkMode.IsEnabled ? DarkMode.DarkForeColor : SystemColors.ControlText;

      // Update font button
      fontButton.FlatStyle = FlatStyle.Flat;
      fontButton.FlatAppearance.BorderSize = 1;
      fontButton.FlatAppearance.BorderColor = DarkMode.IsEnabled ? DarkMode.DarkBorderColor : SystemColors.ControlDark;
      fontButton.BackColor = DarkMode.IsEnabled ? DarkMode.DarkButtonBackColor : SystemColors.Control;
      fontButton.ForeColor = DarkMode.IsEnabled ? DarkMode.DarkForeColor : SystemColors.ControlText;
    }

    private bool IsBuddyOnline(string buddyName)
    {
      // Ask the BuddyListForm directly for the latest status
      return BuddyListForm.GetInstance().IsBuddyOnline(buddyName);
    }

    /// <summary>
    /// Precedence: typing beats offline, offline beats away, and away beats online.
    /// </summary>
    private void UpdateWindowTitle()
    {
      string status;
      if (buddyIsTyping)
      {
        status = "typing...";
      }
      else if (!buddyIsOnline)
      {
        status = "Offline";
      }
      else
      {
        // Check if this specific buddy is away
        var buddy = GetBuddyInfo(buddyName);
        bool isAway = buddy?.AwayStatus ?? false;
        status = isAway ? "Away" : "Online";
      }
      
      this.Text = $"Retro IM - {buddyName} | {status}";
    }

    /// <summary>
    /// May be called off the UI thread. It re-enters itself through Invoke.
    /// </summary>
    public void UpdateBuddyStatus(bool isOnline, string awayMessage = null, bool awayStatus = false)
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new Action(() => UpdateBuddyStatus(isOnline, awayMessage, awayStatus)));
        return;
      }

      bool wasOnline = buddyIsOnline;
      buddyIsOnline = isOnline;
      bool wasAway = buddyIsAway;
      buddyIsAway = isOnline && awayStatus;
      UpdateWindowTitle();
      UpdateStatusLabel(); // Update the status label when buddy status changes

      // The online/offline line is posted only on a change. The away line below doesn't check for a
      // change: each call with awayStatus true posts one. "No longer away" is posted only when the
      // buddy was away and stays online.
      if (wasOnline != isOnline)
      {
        string statusMessage = isOnline ? $"{buddyName} is now online." : $"{buddyName} has gone offline.";
        AppendSystemMessage(statusMessage);
      }
      
      // Also update when away status changes
      if (isOnline && awayStatus)
      {
        // Only show away message if there is one, otherwise just show "away"
        if (!string.IsNullOrEmpty(awayMessage))
        {
          // Away messages can carry HTML, so tags are stripped before display.
          string awayText = StripHtmlTags(awayMessage);
          AppendSystemMessage($"{buddyName} is away: {awayText}");
        }
        else
        {
          AppendSystemMessage($"{buddyName} is away");
        }
      }
      else if (isOnline && wasOnline && !awayStatus && wasAway)
      {
        // Away status changed from away to back
        AppendSystemMessage($"{buddyName} is no longer away.");
      }
    }

    private void SendButton_Click(object sender, EventArgs e)
    {
      SendMessage();
    }

    /// <summary>
    /// Input that is empty or only whitespace is ignored. The text that is sent is not trimmed.
    /// </summary>
    private void SendMessage()
    {
      if (!String.IsNullOrEmpty(inputTextBox.Text.Trim()))
      {
        // Stop typing indicator when sending message
        if (isTyping)
        {
          // Clears the typing indicator on the other side before the message arrives.
          isTyping = false;
          typingTimer.Stop();
          SendTypingIndicator(false);
        }
        
        // Convert rich text to HTML
        string htmlMessage = ConvertRichTextToHtml(inputTextBox);
        Console.WriteLine($"SendMessage - Generated HTML: '{htmlMessage}'");
        
        // Display locally, log, then send
        AppendMessage(Globals.globalUsername, htmlMessage);
        ChatHistoryManager.LogMessage(buddyName, htmlMessage, isOutgoing: true);
        inputTextBox.Clear();
        
        WebSocketManager.SendMessageToBuddy(buddyName, htmlMessage);
        SoundPlayer.PlaySound("message_sent", Properties.Settings.Default.SendMessageSound);

        // If buddy is offline, show a system message
        if (!buddyIsOnline)
        {
          AppendSystemMessage($"{buddyName} is offline - message queued for delivery");
        }
      }
    }

    private string ConvertRichTextToHtml(System.Windows.Forms.TextBox tb)
    {
      // Get font and color (properly handle dark mode)
      string safeText = tb.Text;
      Font currentFont = tb.Font;
      Color currentColor = tb.ForeColor;
      Color currentBackColor = tb.BackColor;

      // Debug font preferences
      Console.WriteLine($"Debug ConvertRichTextToHtml: text='{safeText}', font={currentFont.Name}, size={currentFont.Size}, color={currentColor}, backColor={currentBackColor}");

      // Determine baseline defaults properly accounting for dark mode
      var baselineFont = new Font("Arial", 10.0F); // Standard default font
      var baselineTextColor = DarkMode.IsEnabled ? DarkMode.DarkForeColor : Color.Black;
      var baselineBackColor = DarkMode.IsEnabled ? DarkMode.DarkTextBoxBackColor : Color.White;

      // Check if formatting is different from defaults
      bool hasCustomFont = (currentFont.Name != baselineFont.Name) || 
                          (Math.Abs(currentFont.Size - baselineFont.Size) > 0.1F);
      // Compared by channels for the reason given at ColorsAreEqual. Color.Empty counts as no
      // custom color.
      bool hasCustomColor = !ColorsAreEqual(currentColor, baselineTextColor) && currentColor != Color.Empty;
      bool hasCustomBackColor = !ColorsAreEqual(currentBackColor, baselineBackColor) && currentBackColor != Color.Empty;

      // Debug formatting detection
      Console.WriteLine($"Debug: currentFont='{currentFont.Name}' size={currentFont.Size}, baselineFont='{baselineFont.Name}' size={baselineFont.Size}");
      Console.WriteLine($"Debug: currentColor={currentColor}, baselineTextColor={baselineTextColor}");
      Console.WriteLine($"Debug: currentBackColor={currentBackColor}, baselineBackColor={baselineBackColor}");
      Console.WriteLine($"Debug: hasCustomFont={hasCustomFont}, hasCustomColor={hasCustomColor}, hasCustomBackColor={hasCustomBackColor}");

      // This is forced to true below, so every outgoing message is wrapped in HTML/BODY/FONT even
      // at default formatting. AppendMessage on the receiving side looks for that wrapper to
      // decide on formatted display.
      bool hasCustomFormatting = hasCustomFont || hasCustomColor || hasCustomBackColor;
      
      // Always generate HTML, even without custom formatting
      if (!hasCustomFormatting)
      {
        Console.WriteLine("No custom formatting detected, but FORCING HTML generation for testing...");
        hasCustomFormatting = true; // Force HTML generation
      }

      // Wrap in HTML and add font tag properly
      Console.WriteLine("Custom formatting detected, generating HTML...");
      // A TextBox has one font and one color, so the whole message gets a single FONT tag.
      // Example: Tahoma 14pt in color 51,102,153 on default backing gives <HTML><BODY><FONT
      // FACE="Tahoma" SIZE="4" COLOR="#336699">text</FONT></BODY></HTML>.
      var sb = new StringBuilder();
      sb.Append("<HTML><BODY>");
      sb.Append("<FONT");
      
      bool hasAttributes = false;
                    
      // Add face attribute if font family differs
      if (currentFont.Name != baselineFont.Name)
      {
        Console.WriteLine("Adding FACE attribute: " + currentFont.Name);
        sb.AppendFormat(" FACE=\"{0}\"", currentFont.Name);
        hasAttributes = true;
      }
      
      // Add size attribute if size differs (convert points to HTML size scale)
      if (Math.Abs(currentFont.Size - baselineFont.Size) > 0.1F)
      {
        // The cast truncates before banding. 10.5pt differs from the 10pt baseline, so SIZE is
        // written, but as 2, which reads back as 10pt. 16pt is written as 5 and reads back as
        // 18pt.
        int htmlSize = ConvertPointsToHtmlSize((int)currentFont.Size);
        Console.WriteLine($"Adding SIZE attribute: {htmlSize} (from point size {currentFont.Size})");
        sb.AppendFormat(" SIZE=\"{0}\"", htmlSize);
        hasAttributes = true;
      }
      
      // Add COLOR attribute if *explicitly* different
      if (hasCustomColor)
      {
        string colorHex = ColorTranslator.ToHtml(currentColor);
        Console.WriteLine("Adding COLOR attribute: " + colorHex);
        sb.AppendFormat(" COLOR=\"{0}\"", colorHex);
        hasAttributes = true;
      }
      
      // Add BACK attribute if *explicitly* different
      if (hasCustomBackColor)
      {
        string backHex = ColorTranslator.ToHtml(currentBackColor);
        Console.WriteLine("Adding BACK attribute: " + backHex);
        sb.AppendFormat(" BACK=\"{0}\"", backHex);
        hasAttributes = true;
      }
      
      // If no attributes were added, add a default font face
      if (!hasAttributes)
      {
        Console.WriteLine("No attributes were added, adding default FACE attribute");
        sb.AppendFormat(" FACE=\"{0}\"", currentFont.Name);
      }
      
      sb.Append(">");
      // Escape HTML special characters to prevent them from being interpreted as HTML tags
      sb.Append(System.Security.SecurityElement.Escape(safeText));
      sb.Append("</FONT>");
      sb.Append("</BODY></HTML>");
      
      string result = sb.ToString();
      Console.WriteLine("Generated HTML: " + result);
      return result;
    }
    
    /// <summary>
    /// Bands: up to 8pt is 1, 9 to 10 is 2, 11 to 12 is 3, 13 to 14 is 4, 15 to 18 is 5, 19 to 24
    /// is 6, above that is 7.
    /// </summary>
    private int ConvertPointsToHtmlSize(int points)
    {
      // HTML font sizes 1-7, with 3 being approximately 12pt
      if (points <= 8) return 1;
      if (points <= 10) return 2;
      if (points <= 12) return 3;
      if (points <= 14) return 4;
      if (points <= 18) return 5;
      if (points <= 24) return 6;
      return 7; // Above 24pt
    }

    /// <summary>
    /// Color's own equality also compares name and known-color state, so Color.Black and
    /// Color.FromArgb(255, 0, 0, 0) count as different there. This compares only the four channels,
    /// alpha included.
    /// </summary>
    private bool ColorsAreEqual(Color color1, Color color2)
    {
      // Compare RGB values to determine if colors are functionally the same
      return color1.R == color2.R && color1.G == color2.G && color1.B == color2.B && color1.A == color2.A;
    }

    private void emojiButton_Click(object sender, EventArgs e)
    {
      // Show emoji picker and insert selected emoji
      string selectedEmoji = EmojiPicker.ShowEmojiPicker(this);
      if (!string.IsNullOrEmpty(selectedEmoji))
      {
        // Insert the selected emoji into the message box
        int pos = inputTextBox.SelectionStart;
        string txt = inputTextBox.Text.Insert(pos, selectedEmoji);
        inputTextBox.Text = txt;
        
        // Move cursor to after the inserted emoji
        inputTextBox.SelectionStart = pos + selectedEmoji.Length;
        inputTextBox.Focus();
      }
    }

    private void fontButton_Click(object sender, EventArgs e)
    {
      // Show font/color picker with current settings of the input box
      var (font, fgColor, bgColor) = FontColorPicker.ShowFontColorPicker(this, inputTextBox.Font, inputTextBox.ForeColor, inputTextBox.BackColor);

      // Only apply if a font was chosen
      if (font != null)
      {
        // Apply to the input textbox
        inputTextBox.Font = font;
        inputTextBox.ForeColor = fgColor;
        inputTextBox.BackColor = bgColor;
        
        // Save preferences to settings
        SaveFontPreferences();
      }
    }

    public void ReloadFontPreferences()
    {
      LoadFontPreferences();
    }

    /// <summary>
    /// Any missing or unparsable setting sends all three values to the defaults for the current
    /// mode. An empty back-color setting uses the history box's background.
    /// </summary>
    private void LoadFontPreferences()
    {
      try
      {
        // Load font preferences from settings
        var fontConverter = new FontConverter();
        var font = (Font)fontConverter.ConvertFromString(Properties.Settings.Default.DefaultMessageFont);
        
        var colorConverter = new ColorConverter();
        var textColor = (Color)colorConverter.ConvertFromString(Properties.Settings.Default.DefaultMessageColor);
        
        Color backColor;
        if (!string.IsNullOrEmpty(Properties.Settings.Default.DefaultMessageBackColor))
        {
          backColor = (Color)colorConverter.ConvertFromString(Properties.Settings.Default.DefaultMessageBackColor);
        }
        else
        {
          // Default to the chat window's background color
          backColor = chatRichTextBox.BackColor;
        }
        
        // Apply to the input textbox
        inputTextBox.Font = font;
        // Special case for black text - in dark mode, don't use black
        if (textColor == Color.Black && DarkMode.IsEnabled)
        {
          // == also compares known-color identity, so only a setting parsed as the named color
          // Black is swapped. "#000000" stays black in dark mode.
          inputTextBox.ForeColor = DarkMode.DarkForeColor;
        }
        else
        {
          inputTextBox.ForeColor = textColor;
        }
        inputTextBox.BackColor = backColor;
      }
      catch
      {
        // If there's any issue loading preferences, keep defaults
        inputTextBox.Font = new Font("Arial", 10.0F);
        
        // Apply appropriate default colors for dark/light mode
        if (DarkMode.IsEnabled)
        {
          inputTextBox.ForeColor = DarkMode.DarkForeColor;
          inputTextBox.BackColor = DarkMode.DarkTextBoxBackColor;
        }
        else
        {
          inputTextBox.ForeColor = Color.Black;
          inputTextBox.BackColor = Color.White;
        }
      }
    }

    private void SaveFontPreferences()
    {
      try
      {
        // Save font preferences to settings
        var fontConverter = new FontConverter();
        var colorConverter = new ColorConverter();
        
        // Properties.Settings.Default is application-wide, so this becomes the default that
        // LoadFontPreferences and ReloadFontPreferences read for every window.
        Properties.Settings.Default.DefaultMessageFont = fontConverter.ConvertToString(inputTextBox.Font);
        Properties.Settings.Default.DefaultMessageColor = colorConverter.ConvertToString(inputTextBox.ForeColor);
        Properties.Settings.Default.DefaultMessageBackColor = colorConverter.ConvertToString(inputTextBox.BackColor);
        
        // Save to disk
        Properties.Settings.Default.Save();
      }
      catch
      {
        // Silently handle any errors in saving preferences
      }
    }

    // In case incoming messages come to this window
    public void ShowReceivedMessage(string from, string message, DateTime timestamp)
    {
      string formattedTime = timestamp.ToString("h:mm:ss tt");

      AppendSystemMessage($"--- Message received at {formattedTime} ---");
      // Received messages are shown without the receive sound.
      AppendMessage(from, message, false);
    }

    /// <summary>
    /// Appends one chat line: gray timestamp, sender name in the sender color, then the body,
    /// either formatted from HTML or as plain text. Sound and history logging happen only when the
    /// sender isn't the local user. SendMessage logs its own messages.
    /// </summary>
    public void AppendMessage(string sender, string message, bool playSound = true)
    {
      Console.WriteLine($"AppendMessage called with sender='{sender}', message='{message}', playSound={playSound}");
      Console.WriteLine("Message bytes: " + string.Join(",", Encoding.UTF8.GetBytes(message)));
      Console.WriteLine($"Message has {message.Length} characters");
      // The Console writes above run on the calling thread, and again after marshaling to the UI
      // thread.
      if (this.InvokeRequired)
      {
        this.Invoke(new Action(() => AppendMessage(sender, message, playSound)));
        return;
      }

      // Ensure we're at the end of text before appending
      chatRichTextBox.SelectionStart = chatRichTextBox.TextLength;
      chatRichTextBox.SelectionLength = 0;

      string timestamp = DateTime.Now.ToString("h:mm:ss tt");
      
      // Add timestamp
      chatRichTextBox.SelectionColor = Color.Gray;
      chatRichTextBox.AppendText($"[{timestamp}] ");
      
      // Set color based on sender
      chatRichTextBox.SelectionColor = DarkMode.GetMessageSenderColor(sender == Globals.globalUsername);
      chatRichTextBox.AppendText($"{sender}: ");

      // Strip out control and null characters to avoid rendering issues
      string cleaned = message;
      if (!string.IsNullOrEmpty(cleaned))
      {
        // Removes C0 control characters and DEL but keeps tab, LF and CR, so line breaks in a
        // message survive.
        cleaned = Regex.Replace(cleaned, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]+", "");
        // Trim leading and trailing whitespace
        cleaned = cleaned.Trim();
      }

      // Debug the incoming message
      Console.WriteLine("Received message: '" + message + "'");
      Console.WriteLine("Message bytes: " + string.Join(",", Encoding.UTF8.GetBytes(message)));
      Console.WriteLine("Trimmed message: '" + cleaned + "'");
      Console.WriteLine("Trimmed bytes: " + string.Join(",", Encoding.UTF8.GetBytes(cleaned)));
      
      // Check if message contains HTML formatting - use trimmed version for better detection
      bool looksLikeHtml = Regex.IsMatch(cleaned, @"<HTML[^>]*>.*</HTML>", RegexOptions.IgnoreCase | RegexOptions.Singleline) ||
                          (cleaned.IndexOf("<HTML>", StringComparison.OrdinalIgnoreCase) != -1 && 
                           cleaned.IndexOf("</HTML>", StringComparison.OrdinalIgnoreCase) != -1);
      
      // More robust HTML detection at start and end - use trimmed version
      bool startsWithHtml = Regex.IsMatch(cleaned, @"^\s*<HTML", RegexOptions.IgnoreCase);
      bool endsWithHtml = Regex.IsMatch(cleaned, @"</HTML>\s*$", RegexOptions.IgnoreCase);
      
      Console.WriteLine($"HTML detection: starts={startsWithHtml}, ends={endsWithHtml}, looksLikeHtml={looksLikeHtml}");
      Console.WriteLine($"Message length: {message.Length}, Trimmed length: {cleaned.Length}");
      Console.WriteLine("First 20 chars: '" + message.Substring(0, Math.Min(20, message.Length)) + "'");
      Console.WriteLine("Last 20 chars: '" + message.Substring(Math.Max(0, message.Length - 20)) + "'");
      if (cleaned.Length >= 10)
      {
        Console.WriteLine("First 10 chars of trimmed: '" + cleaned.Substring(0, 10) + "'");
        Console.WriteLine("Last 10 chars of trimmed: '" + cleaned.Substring(cleaned.Length - 10) + "'");
      }
      
      if (looksLikeHtml || (startsWithHtml && endsWithHtml))
      {
        Console.WriteLine("Message is HTML formatted, applying formatting");
        ApplyHtmlFormattingToRichTextBox(cleaned);
      }
      else
      {
        Console.WriteLine("Message NOT detected as HTML formatted, displaying as plain text");
        Console.WriteLine($"DEBUG: startsWithHtml={startsWithHtml}, endsWithHtml={endsWithHtml}");
        Console.WriteLine("DEBUG: Expected start='<HTML>', actual start='" + cleaned.Substring(0, Math.Min(6, cleaned.Length)) + "'");
        Console.WriteLine("DEBUG: Expected end='</HTML>', actual end='" + cleaned.Substring(Math.Max(0, cleaned.Length - 7)) + "'");
        // The plain path appends the original message. The cleaned copy only feeds HTML detection.
        chatRichTextBox.SelectionColor = chatRichTextBox.ForeColor;
        chatRichTextBox.AppendText(message);
      }
      chatRichTextBox.AppendText(Environment.NewLine);

      chatRichTextBox.ScrollToCaret();

      // Play appropriate sound while respecting settings
      if (playSound && sender != Globals.globalUsername) // Don't play sound for own messages
      {
        SoundPlayer.PlaySound("message_received", Properties.Settings.Default.ReceiveMessageSound);
      }

      // Log only incoming messages, since AppendMessage for our own messages is already logged in SendMessage
      if (sender != Globals.globalUsername)
      {
        // The raw message is logged, not the cleaned one.
        ChatHistoryManager.LogMessage(buddyName, message, isOutgoing: false);
      }
    }

    public void AppendSystemMessage(string message)
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new Action(() => AppendSystemMessage(message)));
        return;
      }

      // Ensure we're at the end of text before appending
      chatRichTextBox.SelectionStart = chatRichTextBox.TextLength;
      chatRichTextBox.SelectionLength = 0;

      string timestamp = DateTime.Now.ToString("h:mm:ss tt");
      chatRichTextBox.SelectionColor = Color.Gray;
      chatRichTextBox.SelectionFont = new Font(chatRichTextBox.Font, FontStyle.Italic);
      chatRichTextBox.AppendText($"[{timestamp}] *** {message} ***{Environment.NewLine}");
      chatRichTextBox.SelectionFont = new Font(chatRichTextBox.Font, FontStyle.Regular);
      chatRichTextBox.SelectionColor = chatRichTextBox.ForeColor;

      // Ensure scroll to end
      chatRichTextBox.SelectionStart = chatRichTextBox.Text.Length;
      chatRichTextBox.ScrollToCaret();
    }

    private void inputTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Back:
          // If BackSpace is pressed along with Control we want to cancel a word rather than one letter
          if (e.Control)
          {
            // Without suppression the TextBox would also handle the key itself, on top of the word
            // deletion.
            e.Handled = true;
            e.SuppressKeyPress = true;

            DeletePreviousWord();
            // Keeps deleting a word every 50 ms while Ctrl is held, after a first wait of 500 ms,
            // as a held key repeats, so a tap deletes one word. KeyUp of either key stops it.
            ctrlBackspaceTimer.Interval = 500;
            ctrlBackspaceTimer.Start();
          }
          break;

        case Keys.Enter:
          // In "SHIFT+Enter" mode, Shift+Enter sends and plain Enter adds a newline. Any other
          // setting value behaves like Enter mode, the reverse.
          bool useShiftEnter = Properties.Settings.Default.SendMessageKey == "SHIFT+Enter";
          
          if ((useShiftEnter && e.Shift) || (!useShiftEnter && !e.Shift))
          {
            e.Handled = true;
            e.SuppressKeyPress = true;
            SendMessage();
          }
          else if (useShiftEnter && !e.Shift)
          {
            // In SHIFT+Enter mode, regular Enter adds a new line, so don't prevent that
          }
          else if (!useShiftEnter && e.Shift)
          {
            // In Enter mode, Shift+Enter adds a new line, so don't prevent that
          }
          break;
      }
    }

    private void inputTextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Blocks the original ControlChars.BACK sound
      if ((e.KeyChar == (char)Keys.Back) && (Control.ModifierKeys == Keys.Control))
      {
        e.Handled = true;
      }
    }

    private void inputTextBox_KeyUp(object sender, KeyEventArgs e)
    {
      // If BackSpace or Ctrl is released while something is waiting in the Timer we want to cancel it rather than continue deleting
      if ((e.KeyCode == Keys.Back) || (e.KeyCode == Keys.ControlKey))
      {
        ctrlBackspaceTimer.Stop();
      }
    }

    private void CtrlBackspaceTimer_Tick(object sender, EventArgs e)
    {
      // Continue deleting words while holding Control + BackSpace
      if (Control.ModifierKeys == Keys.Control)
      {
        ctrlBackspaceTimer.Interval = 50;
        DeletePreviousWord();
      }
      else
      {
        ctrlBackspaceTimer.Stop();
      }
    }

    private void DeletePreviousWord()
    {
      // Works from SelectionStart only, so any selected text is ignored. Replacing Text resets the
      // caret, so it is put back at the deletion point.
      int currentPosition = inputTextBox.SelectionStart;
      string text = inputTextBox.Text;
      
      if (currentPosition > 0)
      {
        // Find the start of the previous word
        int wordStart = FindPreviousWordStart(text, currentPosition);
        int lengthToDelete = currentPosition - wordStart;
        
        inputTextBox.Text = text.Remove(wordStart, lengthToDelete);
        inputTextBox.SelectionStart = wordStart;
      }
    }

    /// <summary>
    /// Returns where the deletion starts. "hello world" with the caret at 11 returns 5, which
    /// removes " world". "hello world " with the caret at 12 returns 11, which removes only the
    /// space.
    /// </summary>
    private int FindPreviousWordStart(string text, int currentPosition)
    {
      // Start from current position and work backwards
      int position = currentPosition;
      
      // Go back over the word before the current position (until we hit whitespace or beginning of string)
      while (position > 0 && !char.IsWhiteSpace(text[position - 1]))
      {
        position--;
      }
      
      // Then skip any whitespace before it
      while (position > 0 && char.IsWhiteSpace(text[position - 1]))
      {
        position--;
      }
      
      // If we're at the same position we started, delete at least one character
      if (position > 0 && currentPosition == position)
      {
        return FindPreviousWordStart(text, position - 1);
      }
      
      return position;
    }

    private void ApplyHtmlFormattingToRichTextBox(string htmlMessage)
    {
      try
      {
        Console.WriteLine("ApplyHtmlFormattingToRichTextBox called with: " + htmlMessage);
        
        // Extract content between BODY tags
        int bodyStart = htmlMessage.IndexOf("<BODY>", StringComparison.OrdinalIgnoreCase);
        int bodyEnd = htmlMessage.IndexOf("</BODY>", StringComparison.OrdinalIgnoreCase);
        
        Console.WriteLine($"bodyStart: {bodyStart}, bodyEnd: {bodyEnd}");
        
        if (bodyStart != -1 && bodyEnd != -1)
        {
          // 6 is the length of "<BODY>".
          bodyStart += 6; // Skip <BODY> tag
          string content = htmlMessage.Substring(bodyStart, bodyEnd - bodyStart);
          
          Console.WriteLine("Extracted body content: '" + content + "'");
          
          // Parse FONT tags and apply formatting
          ParseHtmlContent(content);
        }
        else
        {
          // If no BODY tags, display as plain text
          Console.WriteLine("No BODY tags found, appending as plain text");
          chatRichTextBox.SelectionColor = chatRichTextBox.ForeColor;
          chatRichTextBox.AppendText(htmlMessage);
        }
      }
      catch (Exception ex)
      {
        // A </BODY> that comes before <BODY> gives Substring a negative length and lands here. The
        // whole raw message is then appended.
        Console.WriteLine("Error parsing HTML message: " + ex.Message);
        // If parsing fails, display as plain text
        chatRichTextBox.SelectionColor = chatRichTextBox.ForeColor;
        chatRichTextBox.AppendText(htmlMessage);
      }
    }

    /// <summary>
    /// Handles FONT tags only, and they don't nest. A segment ends at the first &lt;/FONT&gt; after
    /// its opening tag, and tags inside it are stripped. Text outside FONT tags keeps default
    /// formatting with its tags dropped. Example: a&lt;FONT COLOR="#F00"&gt;b&lt;/FONT&gt;c appends
    /// "a" default, "b" red, "c" default.
    /// </summary>
    private void ParseHtmlContent(string content)
    {
      Console.WriteLine("ParseHtmlContent called with: '" + content + "'");
      
      // Simple HTML parser for FONT tags with COLOR attributes and plain text sections
      int pos = 0;
      while (pos < content.Length)
      {
        // Look for FONT tags first
        int fontStart = content.IndexOf("<FONT", pos, StringComparison.OrdinalIgnoreCase);
        Console.WriteLine($"Looking for FONT tag from index {pos}, found at: {fontStart}");
        
        if (fontStart == -1)
        {
          // No more FONT tags, append remaining plain text (strip HTML tags)
          if (pos < content.Length)
          {
            string remainingText = content.Substring(pos);
            Console.WriteLine("No more FONT tags, appending remaining text: '" + remainingText + "'");
            chatRichTextBox.AppendText(StripHtmlTags(remainingText));
          }
          break;
        }
        
        // Append any plain text before the FONT tag (strip HTML tags)
        if (fontStart > pos)
        {
          string plainText = content.Substring(pos, fontStart - pos);
          chatRichTextBox.AppendText(StripHtmlTags(plainText));
        }
        
        // Find the end of the FONT opening tag
        int fontTagEnd = content.IndexOf(">", fontStart);
        // An opening tag with no closing '>' ends parsing, and the rest of the content isn't
        // shown.
        if (fontTagEnd == -1) break;
        
        // Extract the FONT tag
        string fontTag = content.Substring(fontStart, fontTagEnd - fontStart + 1);
        Console.WriteLine("Processing font tag: '" + fontTag + "'");
        
        // Extract color, background color, and font properties
        Color textColor = ExtractColorFromFont(fontTag);
        Color backgroundColor = ExtractBackColorFromFont(fontTag);
        Font fontProperties = ExtractFontFromTag(fontTag);
        Console.WriteLine($"Extracted colors - text: {textColor}, back: {backgroundColor}");
        
        // Find the closing FONT tag
        int fontEnd = content.IndexOf("</FONT>", fontTagEnd, StringComparison.OrdinalIgnoreCase);
        // With no </FONT>, the rest of the content is one segment. pos then moves past the end and
        // the loop exits.
        if (fontEnd == -1) fontEnd = content.Length;
        
        // Extract content between tags
        string textContent = content.Substring(fontTagEnd + 1, fontEnd - fontTagEnd - 1);
        
        // Apply colors (fall back to the control's colors if no font tag color is specified)
        if (textColor != Color.Empty)
        {
          chatRichTextBox.SelectionColor = textColor;
        }
        else
        {
          chatRichTextBox.SelectionColor = chatRichTextBox.ForeColor;
        }
        
        if (backgroundColor != Color.Empty)
        {
          chatRichTextBox.SelectionBackColor = backgroundColor;
        }
        else
        {
          chatRichTextBox.SelectionBackColor = chatRichTextBox.BackColor;
        }
        
        // Apply font properties if extracted
        if (fontProperties != null)
        {
          chatRichTextBox.SelectionFont = fontProperties;
        }
        else
        {
          chatRichTextBox.SelectionFont = chatRichTextBox.Font;
        }
        
        // Append the text content with formatting
        chatRichTextBox.AppendText(StripHtmlTags(textContent));
        
        // Reset to default colors/fonts for next segment
        chatRichTextBox.SelectionColor = chatRichTextBox.ForeColor;
        chatRichTextBox.SelectionBackColor = chatRichTextBox.BackColor;
        chatRichTextBox.SelectionFont = chatRichTextBox.Font;
        
        // Move to end of FONT tag
        pos = fontEnd + 7; // Skip </FONT>
      }
    }
    
    private string StripHtmlTags(string html)
    {
      // Simple regex to remove HTML tags, then decode the entities that escape the text
      return System.Net.WebUtility.HtmlDecode(Regex.Replace(html, @"<[^>]*>", string.Empty));
    }
    
    /// <summary>
    /// Hex is tried first, 3 to 6 digits. FromHtml expands 3 digits, so #F00 is red. Otherwise a
    /// letters-only value goes to Color.FromName. Color.Empty means no COLOR, and the caller falls
    /// back to the control's ForeColor.
    /// </summary>
    private Color ExtractColorFromFont(string fontTag)
    {
      // Look for COLOR attribute in font tag: COLOR="#RRGGBB" or COLOR="colorname"
      var colorMatch = Regex.Match(fontTag, @"COLOR=""?#?([0-9A-Fa-f]{3,6})""?", RegexOptions.IgnoreCase);
      if (colorMatch.Success)
      {
        string colorValue = colorMatch.Groups[1].Value;
        Console.WriteLine($"Matched COLOR hex: '{colorValue}'");
        return ColorTranslator.FromHtml("#" + colorValue);
      }
      
      // Look for named colors
      var namedColorMatch = Regex.Match(fontTag, @"COLOR=""?([A-Za-z]+)""?", RegexOptions.IgnoreCase);
      if (namedColorMatch.Success)
      {
        string colorName = namedColorMatch.Groups[1].Value;
        Console.WriteLine($"Matched COLOR name: '{colorName}'");
        try
        {
            return Color.FromName(colorName);
        }
        catch
        {
          Console.WriteLine($"Failed to parse color name: '{colorName}'");
        }
      }
      
      Console.WriteLine($"No COLOR match in: '{fontTag}'");
      return Color.Empty; // Will cause text to use default control color
    }

    private Color ExtractBackColorFromFont(string fontTag)
    {
      // Look for BACK attribute in font tag: BACK="#RRGGBB" or BACK="colorname"
      var backColorMatch = Regex.Match(fontTag, @"BACK=""?#?([0-9A-Fa-f]{3,6})""?", RegexOptions.IgnoreCase);
      if (backColorMatch.Success)
      {
        string colorValue = backColorMatch.Groups[1].Value;
        Console.WriteLine($"Matched BACK hex: '{colorValue}'");
        return ColorTranslator.FromHtml("#" + colorValue);
      }
      
      // Look for named colors in BACK attribute
      var namedBackColorMatch = Regex.Match(fontTag, @"BACK=""?([A-Za-z]+)""?", RegexOptions.IgnoreCase);
      if (namedBackColorMatch.Success)
      {
        string colorName = namedBackColorMatch.Groups[1].Value;
        Console.WriteLine($"Matched BACK name: '{colorName}'");
        try
        {
            return Color.FromName(colorName);
        }
        catch
        {
          Console.WriteLine($"Failed to parse back color name: '{colorName}'");
        }
      }
      
      Console.WriteLine($"No BACK match in: '{fontTag}'");
      return Color.Empty; // Will cause background to use default control color
    }
    
    /// <summary>
    /// Always builds a font, Arial 10 unless FACE or SIZE say otherwise. A FONT tag carrying only
    /// COLOR still sets Arial 10 rather than chatRichTextBox.Font. Returns null only when the Font
    /// constructor throws.
    /// </summary>
    private Font ExtractFontFromTag(string fontTag)
    {
      // Extract font family and size from the tag
      string fontFamily = "Arial"; // Default
      int fontSize = 10; // Default
      
      var faceMatch = Regex.Match(fontTag, @"FACE=""?([^""]+)""?", RegexOptions.IgnoreCase);
      if (faceMatch.Success)
      {
        fontFamily = faceMatch.Groups[1].Value;
      }
      
      var sizeMatch = Regex.Match(fontTag, @"SIZE=""?(\d+)""?", RegexOptions.IgnoreCase);
      if (sizeMatch.Success && int.TryParse(sizeMatch.Groups[1].Value, out int htmlSize))
      {
        // Convert HTML size (1-7) to points
        fontSize = ConvertHtmlSizeToPoints(htmlSize);
      }
      
      try
      {
        return new Font(fontFamily, fontSize, FontStyle.Regular);
      }
      catch
      {
        return null; // Invalid font, use default
      }
    }
    
    /// <summary>
    /// Inverse of ConvertPointsToHtmlSize at the top of each band, except that 7 maps to 36pt.
    /// Values outside 1 to 7 give 10pt.
    /// </summary>
    private int ConvertHtmlSizeToPoints(int htmlSize)
    {
      // Convert HTML font size to approximate points
      switch (htmlSize)
      {
        case 1: return 8;
        case 2: return 10;
        case 3: return 12;
        case 4: return 14;
        case 5: return 18;
        case 6: return 24;
        case 7: return 36;
        default: return 10;
      }
    }

    /// <summary>
    /// Parses each entry with ParseHistoryEntry. Formatted display needs both literal HTML tags.
    /// Unparsable lines are shown whole in dark gray. Any error is written to the console and
    /// leaves whatever was already appended.
    /// </summary>
    private void LoadChatHistory()
    {
      try
      {
        List<string> history = ChatHistoryManager.LoadHistory(buddyName);
        if (history.Count > 0)
        {
          // Display a separator before history messages
          chatRichTextBox.SelectionColor = Color.Gray;
          chatRichTextBox.SelectionFont = new Font(chatRichTextBox.Font, FontStyle.Italic);
          chatRichTextBox.AppendText($"--- Chat History ---{Environment.NewLine}");
          
          foreach (string historyEntry in history)
          {
            // Try to parse the history entry to extract just the message content
            // Expected format: [timestamp] >> message or [timestamp] << message
            string timestamp;
            bool isOutgoing;
            string message;
            
            if (ParseHistoryEntry(historyEntry, out timestamp, out isOutgoing, out message))
            {
              // Display with timestamp prefix like normal messages
              chatRichTextBox.SelectionColor = Color.Gray;
              chatRichTextBox.SelectionFont = new Font(chatRichTextBox.Font, FontStyle.Regular);
              chatRichTextBox.AppendText($"[{timestamp}] ");
              
              // Set color based on who sent the message
              string sender = isOutgoing ? Globals.globalUsername : buddyName;
              chatRichTextBox.SelectionColor = DarkMode.GetMessageSenderColor(isOutgoing);
              chatRichTextBox.AppendText($"{sender}: ");

              // Check if the message has HTML formatting and apply it
              string cleanedMessage = message?.Trim() ?? "";
              if (cleanedMessage.IndexOf("<HTML>", StringComparison.OrdinalIgnoreCase) != -1 && 
                  cleanedMessage.IndexOf("</HTML>", StringComparison.OrdinalIgnoreCase) != -1)
              {
                ApplyHtmlFormattingToRichTextBox(cleanedMessage);
              }
              else
              {
                chatRichTextBox.SelectionColor = chatRichTextBox.ForeColor;
                chatRichTextBox.AppendText(message);
              }
              chatRichTextBox.AppendText(Environment.NewLine);
            }
            else
            {
              // Fallback: show entire entry if parsing fails
              chatRichTextBox.SelectionColor = Color.DarkGray;
              chatRichTextBox.SelectionFont = new Font(chatRichTextBox.Font, FontStyle.Regular);
              chatRichTextBox.AppendText($"{historyEntry}{Environment.NewLine}");
            }
          }
          
          // Display a separator after history messages
          chatRichTextBox.SelectionColor = Color.Gray;
          chatRichTextBox.SelectionFont = new Font(chatRichTextBox.Font, FontStyle.Italic);
          chatRichTextBox.AppendText($"--- End History ---{Environment.NewLine}");
          
          // Reset formatting and scroll to bottom
          chatRichTextBox.SelectionColor = chatRichTextBox.ForeColor;
          chatRichTextBox.SelectionFont = chatRichTextBox.Font;
          chatRichTextBox.ScrollToCaret();
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine($"Error loading chat history: {ex.Message}");
      }
    }

    /// <summary>
    /// History goes first, so the "Starting conversation" line separates it from new messages. The
    /// buddy record takes precedence. Without one, the online flag read in the constructor decides.
    /// </summary>
    private void MessageWindowForm_Load(object sender, EventArgs e)
    {
      LoadChatHistory();

      AppendSystemMessage("Starting conversation with " + buddyName);

      var buddyState = GetBuddyInfo(buddyName);
      if (buddyState != null)
      {
        if (!buddyState.Online)
        {
          AppendSystemMessage($"{buddyName} is currently offline. Messages may not be delivered until they return.");
        }
        else if (buddyState.AwayStatus && !string.IsNullOrEmpty(buddyState.AwayMsg))
        {
          string awayText = StripHtmlTags(buddyState.AwayMsg);
          AppendSystemMessage($"{buddyName} is away: {awayText}");
        }
        else if (buddyState.AwayStatus)
        {
          AppendSystemMessage($"{buddyName} is away");
        }
      }
      else if (!buddyIsOnline)
      {
        AppendSystemMessage($"{buddyName} is currently offline. Messages may not be delivered until they return.");
      }
      
      // Initialize status label
      UpdateStatusLabel();
      
      // Set focus to input textbox
      inputTextBox.Focus();
    }

    #region Typing Indicator Implementation

    // Method to find buddy info in BuddyListForm
    private Buddy GetBuddyInfo(string screenname)
    {
      // Use the singleton instance directly
      return BuddyListForm.GetInstance()?.GetBuddyByScreenname(screenname);
    }

    /// <summary>
    /// With the setting off, no notice is sent and the timer isn't restarted. A "typing" notice
    /// goes out once per burst, only for non-empty text. Every change restarts the 3-second window.
    /// </summary>
    private void inputTextBox_TextChanged(object sender, EventArgs e)
    {
      // Only send typing indicator if the setting is enabled
      if (!Properties.Settings.Default.SendTypingNotifications)
      {
        return;
      }

      // If we weren't typing before, send typing indicator
      if (!isTyping && !string.IsNullOrEmpty(inputTextBox.Text))
      {
        isTyping = true;
        SendTypingIndicator(true);
      }
        
      // Reset the typing timer
      typingTimer.Stop();
      typingTimer.Start();
    }

    private void TypingTimer_Tick(object sender, EventArgs e)
    {
      // Stopped first, so each burst produces a single tick.
      typingTimer.Stop();
      
      // User stopped typing for 3 seconds
      if (isTyping)
      {
        isTyping = false;
        SendTypingIndicator(false);
      }
    }

    /// <summary>
    /// Skipped without a token or username. The anonymous object's member names become the JSON
    /// keys: action, from, to, typing, token. Errors are only written to the console.
    /// </summary>
    private void SendTypingIndicator(bool typing)
    {
      // Only send if we're connected and have valid session
      if (string.IsNullOrEmpty(Globals.globalToken) || string.IsNullOrEmpty(Globals.globalUsername))
      {
        return;
      }

      try
      {
        // Create typing indicator message
        var typingMessage = new 
        {
          action = "typing_indicator",
          from = Globals.globalUsername,
          to = buddyName,
          typing = typing,
          token = Globals.globalToken
        };

        WebSocketManager.EnqueueMessage(Newtonsoft.Json.JsonConvert.SerializeObject(typingMessage));
        Console.WriteLine($"Sent typing indicator: {Globals.globalUsername} is {(typing ? "typing" : "not typing")} to {buddyName}");
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error sending typing indicator: " + ex.Message);
      }
    }

    // Method to handle incoming typing indicators
    public void HandleTypingIndicator(string from, bool typing)
    {
      // Only handle typing indicators from the buddy this window is talking to
      if (from.Equals(buddyName, StringComparison.OrdinalIgnoreCase))
      {
        // Matched case-insensitively against the name stored without " (Away)".
        buddyIsTyping = typing;
        UpdateTypingIndicatorDisplay();
      }
    }

    private void InitializeStatusLabel()
    {
      // Initialize the status label - simple implementation
      statusLabel.Text = "";
      statusLabel.ForeColor = DarkMode.IsEnabled ? Color.LightGray : Color.Gray;
      statusLabel.Font = new Font(statusLabel.Font.FontFamily, 8F, FontStyle.Italic);
    }

    private void UpdateTypingIndicatorDisplay()
    {
      // Update window title to show typing status, and the status label on the UI (always
      // update, even for empty string to clear typing indicator)
      if (this.InvokeRequired)
      {
        this.Invoke(new Action(() => { UpdateWindowTitle(); UpdateStatusLabel(); }));
      }
      else
      {
        UpdateWindowTitle();
        UpdateStatusLabel();
      }
    }

    private void UpdateStatusLabel()
    {
      if (buddyIsTyping)
      {
        statusLabel.Text = $"{buddyName} is typing...";
      }
      else
      {
        statusLabel.Text = "";
      }
    }

    #endregion Typing Indicator Implementation

    /// <summary>
    /// Parse chat history entry to extract timestamp, direction indicator, and message
    /// Expected format: [timestamp] >> message or [timestamp] << message
    /// </summary>
    /// <param name="historyEntry">The chat history entry</param>
    /// <param name="timestamp">Output timestamp string</param>
    /// <param name="isOutgoing">Output: true if outgoing message (>>), false if incoming (<<)</param>
    /// <param name="message">Output message content</param>
    /// <returns>True if parsing succeeded, false otherwise</returns>
    private bool ParseHistoryEntry(string historyEntry, out string timestamp, out bool isOutgoing, out string message)
    {
      // Outputs stay null/false on every failure path.
      timestamp = null;
      isOutgoing = false;
      message = null;

      try
      {
        if (string.IsNullOrEmpty(historyEntry))
          return false;

        // Look for the pattern: [timestamp] 
        int bracketEnd = historyEntry.IndexOf(']');
        // Rejects a missing ']' and an empty timestamp "[]".
        if (bracketEnd <= 1 || historyEntry[0] != '[')
          return false;

        timestamp = historyEntry.Substring(1, bracketEnd - 1);
        
        // Get remaining part: "] >> message" or "] << message"
        string remainder = historyEntry.Substring(bracketEnd + 1).TrimStart();
        
        // Look for direction indicator
        if (remainder.StartsWith(">> "))
        {
          // The marker must be followed by a space, so ">>hi" fails. Example: "[3:04:05 PM] >> hi"
          // gives timestamp "3:04:05 PM", outgoing, message "hi".
          isOutgoing = true;
          message = remainder.Substring(3); // Skip ">> "
        }
        else if (remainder.StartsWith("<< "))
        {
          isOutgoing = false;
          message = remainder.Substring(3); // Skip "<< "
        }
        else
        {
          return false; // No proper direction indicator found
        }

        return true;
      }
      catch
      {
        return false;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(MessageWindowForm));
      chatRichTextBox = new RichTextBox();
      inputTextBox = new TextBox();
      sendButton = new Button();
      emojiButton = new Button();
      fontButton = new Button();
      statusLabel = new Label();
      SuspendLayout();
      // 
      // chatRichTextBox
      // 
      chatRichTextBox.Location = new Point(12, 12);
      chatRichTextBox.Name = "chatRichTextBox";
      chatRichTextBox.ReadOnly = true;
      chatRichTextBox.Size = new Size(460, 240);
      chatRichTextBox.TabIndex = 0;
      chatRichTextBox.TabStop = false;
      chatRichTextBox.Text = "";
      // 
      // inputTextBox
      // 
      inputTextBox.AcceptsReturn = true;
      inputTextBox.AutoCompleteMode = AutoCompleteMode.Append;
      inputTextBox.Location = new Point(12, 258);
      inputTextBox.MaxLength = 10000;
      inputTextBox.Multiline = true;
      inputTextBox.Name = "inputTextBox";
      inputTextBox.Size = new Size(460, 60);
      inputTextBox.TabIndex = 1;
      inputTextBox.BorderStyle = BorderStyle.FixedSingle;
      inputTextBox.KeyDown += new KeyEventHandler(inputTextBox_KeyDown);
      // 
      // sendButton
      // 
      sendButton.Location = new Point(397, 324);
      sendButton.Name = "sendButton";
      sendButton.Size = new Size(75, 55);
      sendButton.TabIndex = 2;
      sendButton.Text = "Send";
      sendButton.UseVisualStyleBackColor = true;
      sendButton.Click += new EventHandler(SendButton_Click);
      // 
      // emojiButton
      // 
      emojiButton.Location = new Point(12, 324);
      emojiButton.Name = "emojiButton";
      emojiButton.Size = new Size(60, 25);
      emojiButton.TabIndex = 3;
      emojiButton.Text = "Emoji";
      emojiButton.UseVisualStyleBackColor = true;
      emojiButton.Click += new EventHandler(emojiButton_Click);
      // 
      // fontButton
      // 
      fontButton.Location = new Point(78, 324);
      fontButton.Name = "fontButton";
      fontButton.Size = new Size(60, 25);
      fontButton.TabIndex = 4;
      fontButton.Text = "Font";
      fontButton.UseVisualStyleBackColor = true;
      fontButton.Click += new EventHandler(fontButton_Click);
      // 
      // statusLabel
      // 
      statusLabel.AutoSize = true;
      statusLabel.Location = new Point(12, 361);
      statusLabel.Name = "statusLabel";
      statusLabel.Size = new Size(0, 13);
      statusLabel.TabIndex = 5;
      statusLabel.Text = "";
      // 
      // MessageWindowForm
      // 
      AcceptButton = sendButton;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(484, 386);
      Controls.Add(statusLabel);
      Controls.Add(fontButton);
      Controls.Add(emojiButton);
      Controls.Add(sendButton);
      Controls.Add(inputTextBox);
      Controls.Add(chatRichTextBox);
      FormBorderStyle = FormBorderStyle.FixedSingle;
      Icon = (Icon)resources.GetObject("$this.Icon");
      MaximizeBox = false;
      MinimizeBox = true;
      Name = "MessageWindowForm";
      StartPosition = FormStartPosition.Manual;
      Text = "Instant Message";
      Load += new EventHandler(MessageWindowForm_Load);
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
