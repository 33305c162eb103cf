/*
 * Lays out a 4x4 grid of NumpadButton controls, each given a KeyValue such as a digit, "{Tab}" or
 * "{Left}"; the constructor only builds that layout.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Galvalia
{
    public partial class FormScreenKeyboard : UserControl
    {
        private const int WM_ACTIVATE = 6;
        private const int WA_INACTIVE = 0;

        [DllImport("user32.dll", EntryPoint = "SetActiveWindow")]
        private static extern nint SetActiveWindow(nint handle);

        public FormScreenKeyboard()
        {
            InitializeComponent();
        }
    }
}
