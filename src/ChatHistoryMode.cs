namespace RetroInstantMessenger
{
    /// <summary>
    /// Stored in settings as the index of SetupForm's chatHistoryModeComboBox, so the order matters.
    /// </summary>
    public enum ChatHistoryMode
    {
        Keep = 0,
        ClearOnRestart = 1,
        DontKeep = 2
    }
}
