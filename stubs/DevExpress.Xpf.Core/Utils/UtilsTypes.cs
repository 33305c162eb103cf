// Stand-in for DevExpress Utils (not served by any registry here): the plain settings types that the program's
// WinForms look-up host passes to its editors (shortcuts, appearances, tool tips, alignments); no drawing.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public class KeyShortcut
    {
        public static readonly KeyShortcut Empty = new KeyShortcut(Keys.None);
        public KeyShortcut(Keys key) { Key = key; }
        public Keys Key { get; private set; }
        public bool IsExist => Key != Keys.None;
        public override string ToString() => Key == Keys.None ? string.Empty : Key.ToString();
    }

    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum ToolTipAnchor { Default, Object, Cursor }
    public enum ToolTipIconType { None, Application, Error, Exclamation, Hand, Information, Question, Warning, Default }

    public class TextOptions
    {
        public VertAlignment VAlignment { get; set; }
    }

    public class AppearanceObject
    {
        public AppearanceObject() { TextOptions = new TextOptions(); }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public TextOptions TextOptions { get; private set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class SuperToolTip
    {
        public string Text { get; set; }
    }
}
