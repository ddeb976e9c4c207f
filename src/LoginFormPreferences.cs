using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using RetroInstantMessenger.Properties;

namespace RetroInstantMessenger
{
    /// <summary>
    /// Provides methods for saving and retrieving user login preferences.
    /// </summary>
    /// <remarks>This class stores user preferences such as usernames, passwords, and auto-login settings
    /// using the application's settings storage. All methods operate on the most recent user preferences saved to
    /// application settings.</remarks>
    public static class LoginFormPreferences
    {
        /// <summary>
        /// Saves the specified user credentials and preferences to persistent storage.
        /// </summary>
        /// <remarks>The saved username and password can be retrieved later to restore the user's login state. This method is useful for enabling auto-login functionality or remembering user credentials between application sessions.</remarks>
        /// <param name="screenName">The username to save in the user preferences. If the username does not already exist in the saved list, it will be added.</param>
        /// <param name="password">The password to save for the specified user. This value will be stored as the last password used.</param>
        /// <param name="autoLogin">A value indicating whether automatic login should be enabled for the specified user. Set to <see langword="true"/> to enable auto-login; otherwise, <see langword="false"/>.</param>
        public static void SavePreferences(string screenName, string password, bool autoLogin)
        {
            Settings settings = Settings.Default;

            // The setting is null until the first save. Assigning it back below makes it non-null
            // from then on.
            StringCollection usernames = settings.Usernames ?? new StringCollection();
            // The comparison is case-sensitive, so names differing only in case are both kept.
            if (!usernames.Contains(screenName))
            {
                usernames.Add(screenName);
            }
            settings.Usernames = usernames;
            settings.Password = ProtectPassword(password);
            settings.AutoLogin = autoLogin;
            settings.LastUsername = screenName;
            // Until Save runs, the changes exist only in memory.
            settings.Save();
        }

        /// <summary>
        /// Retrieves the current collection of stored usernames.
        /// </summary>
        /// <returns>A <see cref="StringCollection"/> containing the most recently saved usernames. Returns an empty collection
        /// if no usernames are stored.</returns>
        public static StringCollection GetUsernames()
        {
            return Settings.Default.Usernames ?? new StringCollection();
        }

        /// <summary>
        /// Retrieves the most recently saved password for the specified screen name.
        /// </summary>
        /// <param name="screenName">The screen name for which to retrieve the password. Must match the most recently saved screen name.</param>
        /// <returns>The most recently saved password associated with the specified screen name. Returns an empty string if the
        /// screen name does not match the last saved value.</returns>
        public static string GetPassword(string screenName)
        {
            // There is one password slot, overwritten by each save. Any name other than the last
            // one saved gets an empty string.
            if (Settings.Default.LastUsername != screenName)
            {
                return string.Empty;
            }

            return UnprotectPassword(Settings.Default.Password);
        }

        private static string ProtectPassword(string password)
        {
            // Null or empty passwords are stored as they are, and UnprotectPassword passes them
            // straight back.
            if (string.IsNullOrEmpty(password))
            {
                return password;
            }

            // CurrentUser scope ties the data to the signed-in Windows user, with no extra
            // entropy. The bytes are Base64-encoded because the setting holds a string.
            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        private static string UnprotectPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return stored;
            }

            try
            {
                // Only the same Windows user can reverse the protection. If the text is not valid
                // Base64 or cannot be unprotected, the stored text is returned unchanged rather
                // than throwing.
                byte[] plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        /// <summary>
        /// Determines whether automatic login is enabled for the specified user.
        /// </summary>
        /// <remarks>Auto-login is only applicable if the provided screen name matches the most recently used username stored in settings.</remarks>
        /// <param name="screenName">The username to check for automatic login. This must match the last username used.</param>
        /// <returns>true if the specified user is the last username used and automatic login is enabled; otherwise, false.</returns>
        public static bool GetAutoLogin(string screenName)
        {
            // Auto sign-in is reported only for the last saved name.
            return Settings.Default.LastUsername == screenName && Settings.Default.AutoLogin;
        }
    }
}
