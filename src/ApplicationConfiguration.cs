using System.Windows.Forms;

namespace RetroInstantMessenger
{
    /// <summary>
    /// The .NET Framework has no generated ApplicationConfiguration; this does the part of it that
    /// exists there.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
