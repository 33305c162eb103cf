using System.Diagnostics;

namespace Galvalia
{
    /// <summary>
    /// Opens the Windows on-screen keyboard (osk.exe) for the touch screens, as the keyboard
    /// buttons that start it directly do.
    /// </summary>
    public static class KeyboardManager
    {
        public static void LaunchOnScreenKeyboard()
        {
            Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
        }
    }
}
