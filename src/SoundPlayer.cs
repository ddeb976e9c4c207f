/*
 * Plays a themed WAV notification unless notifications are muted in settings or the theme is
 * "None". The file is looked up under the application's base directory, and a missing file is only
 * logged to the console.
 */
namespace RetroInstantMessenger;

public static class SoundPlayer
{
    public static void PlaySound(string soundType, string theme)
    {
        // The mute check runs first, so a muted user gets the log line even when the theme is
        // "None".
        if (Properties.Settings.Default.MuteNotifications)
        {
            Console.WriteLine($"Sound muted: {soundType} ({theme})");
            return;
        }
        
        if (theme != "None" && ShouldPlaySound(soundType))
        {
            // For soundType "Receive" and theme "Classic" this resolves to
            // <base>\sound\Receive\Classic_Receive.wav.
            var soundPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound", soundType, $"{theme}_{soundType}.wav");
            if (File.Exists(soundPath))
            {
                using var player = new System.Media.SoundPlayer(soundPath);
                player.Play();
            }
            else
            {
                Console.WriteLine($"Sound file not found: {soundPath}");
            }
        }
    }
        
    private static bool ShouldPlaySound(string soundType)
    {
        var buddyListForm = BuddyListForm.GetInstance();
        // Sounds play whether or not the user is away.
        if (buddyListForm?.IsAway == true)
        {
            return true;
        }
        return true;
    }
}
