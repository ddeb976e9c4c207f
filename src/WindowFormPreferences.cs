using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RetroInstantMessenger
{
    /// <summary>
    /// Window positions are kept in the registry as DWORD values "name_X" and "name_Y".
    /// </summary>
    public static class WindowFormPreferences
    {
        private const string KeyPath = @"SOFTWARE\RetroInstantMessenger\WindowPositions";

        public static void SaveWindowPosition(string name, Form form)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name + "_X", form.Location.X, RegistryValueKind.DWord);
                key.SetValue(name + "_Y", form.Location.Y, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Leaves StartPosition at CenterScreen when nothing is saved under the name, which the
        /// callers take to mean "fall back".
        /// </summary>
        public static void LoadWindowPosition(string name, Form form)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                var x = key?.GetValue(name + "_X");
                var y = key?.GetValue(name + "_Y");
                if (x != null && y != null)
                {
                    form.StartPosition = FormStartPosition.Manual;
                    form.Location = new Point((int)x, (int)y);
                }
                else
                {
                    form.StartPosition = FormStartPosition.CenterScreen;
                }
            }
        }

        public static bool IsFormVisible(Form form)
        {
            return Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(form.Bounds));
        }
    }
}
