using System.Configuration;

namespace RetroInstantMessenger.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono's settings provider writes each setting still at its default as an empty value,
            // which the next start then reads in place of the default. Assigning every setting its
            // own value before a save makes it write the real one.
            SettingsSaving += (sender, e) =>
            {
                foreach (SettingsProperty property in Properties)
                {
                    this[property.Name] = this[property.Name];
                }
            };
        }
    }
}
