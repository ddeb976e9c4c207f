using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RetroInstantMessenger
{
    /// <summary>
    /// Each setter saves the application settings immediately, so a value set here survives a crash
    /// or forced exit without any separate save step.
    /// </summary>
    public static class ChatHistoryManager
    {
        /// <summary>
        /// Null or empty means "not yet resolved"; the getter fills it from settings on first read.
        /// </summary>
        private static string _historyDirectory;
        public static string HistoryDirectory 
        { 
            get
            {
                // Resolution runs on every read while the cache is empty, so assigning an empty
                // value makes the next read fall back to the Documents default again.
                if (string.IsNullOrEmpty(_historyDirectory))
                {
                    _historyDirectory = Properties.Settings.Default.ChatHistoryDirectory;
                    
                    // Check if the current history directory is in Program Files (which causes permission issues)
                    bool isProgramFilesPath = false;
                    if (!string.IsNullOrEmpty(_historyDirectory))
                    {
                        string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                        
                        // Windows paths are case-insensitive, so both Program Files roots are
                        // matched by prefix ignoring case. A root the system lacks (empty, as
                        // under Mono) matches no folder.
                        if ((programFiles.Length > 0 && _historyDirectory.StartsWith(programFiles, StringComparison.OrdinalIgnoreCase)) ||
                            (programFilesX86.Length > 0 && _historyDirectory.StartsWith(programFilesX86, StringComparison.OrdinalIgnoreCase)))
                        {
                            isProgramFilesPath = true;
                        }
                    }
                    
                    // If no history directory is set, or if it's in Program Files, use the safe default
                    if (string.IsNullOrEmpty(_historyDirectory) || isProgramFilesPath)
                    {
                        // Set a safe default path in Documents folder
                        string defaultPath = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                            "RetroIM History");
                        
                        // If we're migrating from Program Files, move existing history
                        if (isProgramFilesPath && Directory.Exists(_historyDirectory))
                        {
                            // MoveHistoryDirectory catches its own errors and shows them in a
                            // message box; either way the Documents path is adopted below, so
                            // files that failed to move stay in the old folder.
                            try
                            {
                                MoveHistoryDirectory(_historyDirectory, defaultPath);
                            }
                            catch
                            {
                                // If migration fails, just use the new path anyway
                            }
                        }
                        
                        // Saving the default means later launches skip the Program Files check and
                        // the migration.
                        _historyDirectory = defaultPath;
                        Properties.Settings.Default.ChatHistoryDirectory = _historyDirectory;
                        Properties.Settings.Default.Save();
                    }
                }
                return _historyDirectory;
            }
            // The new path is saved before any files are moved, so it stays in effect even if the
            // move fails. Assigning the current value does nothing.
            set
            {
                if (_historyDirectory != value)
                {
                    var oldPath = _historyDirectory;
                    _historyDirectory = value;
                    Properties.Settings.Default.ChatHistoryDirectory = value;
                    Properties.Settings.Default.Save();
                    
                    // Move existing history files to new location
                    if (!string.IsNullOrEmpty(oldPath) && Directory.Exists(oldPath) && oldPath != value)
                    {
                        MoveHistoryDirectory(oldPath, value);
                    }
                }
            }
        }

        /// <summary>
        /// The stored int is cast without a range check; a value outside the enum matches neither
        /// the DontKeep nor the ClearOnRestart tests below, so it behaves like Keep.
        /// </summary>
        public static ChatHistoryMode HistoryMode 
        { 
            get => (ChatHistoryMode)Properties.Settings.Default.ChatHistoryMode;
            set
            {
                Properties.Settings.Default.ChatHistoryMode = (int)value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Stored as given; LoadHistory returns nothing when this is zero or negative.
        /// </summary>
        public static int HistoryMessageCount 
        { 
            get => Properties.Settings.Default.ChatHistoryMessageCount;
            set
            {
                Properties.Settings.Default.ChatHistoryMessageCount = value; // Allow actual value
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Only "24hour" selects the 24-hour clock; any other value gives 12-hour time with AM/PM.
        /// </summary>
        public static string TimeFormat 
        { 
            get => Properties.Settings.Default.ChatHistoryTimeFormat;
            set
            {
                Properties.Settings.Default.ChatHistoryTimeFormat = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Only the strings handled in GetFormattedTimestamp are recognised; anything else falls
        /// back to month/day/year.
        /// </summary>
        public static string DateFormat 
        { 
            get => Properties.Settings.Default.ChatHistoryDateFormat;
            set
            {
                Properties.Settings.Default.ChatHistoryDateFormat = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Initializes the chat history directory and creates it if it doesn't exist.
        /// Also handles startup behavior for ClearOnRestart mode.
        /// </summary>
        public static void Initialize()
        {
            // Reading HistoryDirectory here runs the first-read resolution and any Program Files
            // migration before the folder is created or cleared.
            if (!Directory.Exists(HistoryDirectory))
            {
                Directory.CreateDirectory(HistoryDirectory);
            }
            
            // Handle ClearOnRestart mode: clear history on startup, then switch to Keep mode
            if (HistoryMode == ChatHistoryMode.ClearOnRestart)
            {
                // The clear happens on one start only; ClearOnRestart has to be chosen again for
                // another clear.
                ClearAllHistory();
                HistoryMode = ChatHistoryMode.Keep; // Switch to Keep after clearing
            }
        }

        /// <summary>
        /// Logs a chat message to the history file for the specified buddy
        /// </summary>
        public static void LogMessage(string buddyName, string formattedMessage, bool isOutgoing)
        {
            // Don't log if history mode is DontKeep
            if (HistoryMode == ChatHistoryMode.DontKeep)
                return;

            // Errors are written to the console and not rethrown, so a failed write drops that
            // entry without the caller knowing.
            try
            {
                string fileName = SanitizeFileName(buddyName);
                string historyFile = Path.Combine(HistoryDirectory, fileName + ".txt");
                
                // Format the history entry with proper date formatting
                string timestamp = GetFormattedTimestamp();
                string messageDirection = isOutgoing ? ">> " : "<< ";
                // With default settings an outgoing entry looks like "[MM/dd/yyyy h:mm:ss tt] >>
                // text"; "<< " marks incoming messages.
                string historyEntry = $"[{timestamp}] {messageDirection}{formattedMessage}";
                
                // Ensure directory exists
                if (!Directory.Exists(HistoryDirectory))
                {
                    Directory.CreateDirectory(HistoryDirectory);
                }
                
                // Append to file
                File.AppendAllText(historyFile, historyEntry + Environment.NewLine, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error logging message to history: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the chat history for a specific buddy
        /// </summary>
        public static List<string> LoadHistory(string buddyName)
        {
            var history = new List<string>();
            
            // If history mode is DontKeep, return empty list
            if (HistoryMode == ChatHistoryMode.DontKeep)
                return history;

            try
            {
                string fileName = SanitizeFileName(buddyName);
                string historyFile = Path.Combine(HistoryDirectory, fileName + ".txt");
                
                if (!File.Exists(historyFile))
                    return history;

                var lines = File.ReadAllLines(historyFile, Encoding.UTF8);
                
                // Get the last N messages based on setting
                int messagesToLoad = Math.Min(HistoryMessageCount, lines.Length);
                // Counts file lines, not messages: an entry whose text contains line breaks uses
                // several lines. Example: a limit of 50 with 120 lines skips 70 and returns the
                // last 50; with 10 lines all 10 are returned.
                if (messagesToLoad > 0)
                {
                    history = lines.Skip(lines.Length - messagesToLoad).ToList();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading chat history: " + ex.Message);
            }

            return history;
        }

        /// <summary>
        /// Clears all chat history files
        /// </summary>
        public static void ClearAllHistory()
        {
            // Only top-level *.txt files are deleted. If one delete fails, the loop stops there
            // and files already deleted stay deleted.
            try
            {
                if (Directory.Exists(HistoryDirectory))
                {
                    var files = Directory.GetFiles(HistoryDirectory, "*.txt");
                    foreach (var file in files)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error clearing chat history: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears history for a specific buddy
        /// </summary>
        public static void ClearBuddyHistory(string buddyName)
        {
            // Uses the same name sanitising as LogMessage so it targets the same file, and it runs
            // whatever the history mode is.
            try
            {
                string fileName = SanitizeFileName(buddyName);
                string historyFile = Path.Combine(HistoryDirectory, fileName + ".txt");
                
                if (File.Exists(historyFile))
                {
                    File.Delete(historyFile);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error clearing buddy history: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves the history directory to a new location
        /// </summary>
        private static void MoveHistoryDirectory(string oldPath, string newPath)
        {
            // Only top-level *.txt files are moved; other files and subfolders stay in the old
            // location.
            try
            {
                if (!Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                }

                if (Directory.Exists(oldPath))
                {
                    var files = Directory.GetFiles(oldPath, "*.txt");
                    foreach (var file in files)
                    {
                        string fileName = Path.GetFileName(file);
                        string newFile = Path.Combine(newPath, fileName);
                        
                        // If target file exists, merge by appending
                        if (File.Exists(newFile))
                        {
                            // When the target already exists, the old file's text is added after
                            // the target's text and the old file is left in place, which then
                            // keeps the old folder from being removed below.
                            string existingContent = File.ReadAllText(file, Encoding.UTF8);
                            File.AppendAllText(newFile, existingContent, Encoding.UTF8);
                        }
                        else
                        {
                            // Reached only when the target file does not exist, since File.Move
                            // will not overwrite an existing file.
                            File.Move(file, newFile);
                        }
                    }

                    // Clean up old directory if empty
                    var remainingFiles = Directory.GetFiles(oldPath);
                    var remainingDirs = Directory.GetDirectories(oldPath);
                    // The old folder is deleted only when nothing at all is left in it, so
                    // unrelated files there are never removed.
                    if (remainingFiles.Length == 0 && remainingDirs.Length == 0)
                    {
                        Directory.Delete(oldPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so callers carry on with the new
                // path.
                System.Windows.Forms.MessageBox.Show(
                    "Error moving chat history directory: " + ex.Message,
                    "Chat History",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Gets the current timestamp formatted according to user preferences
        /// </summary>
        private static string GetFormattedTimestamp()
        {
            var now = DateTime.Now;
            string timeFormat = TimeFormat;
            string dateFormat = DateFormat;
            
            // Convert date format setting to .NET format
            string dotNetDateFormat;
            // The settings write month as lowercase "mm", which .NET reads as minutes, so each
            // pattern is mapped to "MM". Example: "dd/mm/yyyy" becomes "dd/MM/yyyy".
            switch (dateFormat)
            {
                case "dd/mm/yyyy":
                    dotNetDateFormat = "dd/MM/yyyy";
                    break;
                case "yyyy/mm/dd":
                    dotNetDateFormat = "yyyy/MM/dd";
                    break;
                case "yyyy/dd/mm":
                    dotNetDateFormat = "yyyy/dd/MM";
                    break;
                default: // mm/dd/yyyy
                    dotNetDateFormat = "MM/dd/yyyy";
                    break;
            }
            
            // Convert time format setting to .NET format
            string dotNetTimeFormat = timeFormat == "24hour" ? "HH:mm:ss" : "h:mm:ss tt";
            
            // Formats with the current culture: "/" becomes the culture's date separator and "tt"
            // its AM/PM designator, so the text varies by machine.
            return now.ToString(dotNetDateFormat + " " + dotNetTimeFormat);
        }

        /// <summary>
        /// Sanitizes a filename by removing invalid characters
        /// </summary>
        private static string SanitizeFileName(string fileName)
        {
            // Each invalid character becomes '_'. Example: "bob:home" gives "bob_home". Names that
            // differ only in invalid characters share one file. A null name throws here; every
            // caller catches it.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char c in invalidChars)
            {
                fileName = fileName.Replace(c, '_');
            }
            return fileName;
        }

        /// <summary>
        /// Gets the total size of all history files in bytes
        /// </summary>
        public static long GetHistorySize()
        {
            // Only top-level *.txt files are counted. On error, the sizes summed so far are
            // returned.
            long totalSize = 0;
            try
            {
                if (Directory.Exists(HistoryDirectory))
                {
                    var files = Directory.GetFiles(HistoryDirectory, "*.txt");
                    foreach (var file in files)
                    {
                        var fileInfo = new FileInfo(file);
                        totalSize += fileInfo.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error calculating history size: " + ex.Message);
            }
            return totalSize;
        }

        /// <summary>
        /// Gets the number of history files
        /// </summary>
        public static int GetHistoryFileCount()
        {
            // Returns 0 when the folder is missing or cannot be read.
            try
            {
                if (Directory.Exists(HistoryDirectory))
                {
                    return Directory.GetFiles(HistoryDirectory, "*.txt").Length;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error counting history files: " + ex.Message);
            }
            return 0;
        }
    }
}
