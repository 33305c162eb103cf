// Stand-in for DevExpress WinForms editors and the scheduler event args (not served by any registry here):
// the few types the program names; a SimpleButton is a plain WinForms button.
using System;

namespace DevExpress.XtraEditors
{
    public class SimpleButtonAppearanceOptions
    {
        public bool UseFont { get; set; }
    }

    public class SimpleButtonAppearance
    {
        public System.Drawing.Font Font { get; set; }
        public SimpleButtonAppearanceOptions Options { get; } = new SimpleButtonAppearanceOptions();
    }

    /// <summary>A WinForms button; AllowFocus false keeps it from taking the focus.</summary>
    public class SimpleButton : System.Windows.Forms.Button
    {
        public SimpleButton() { SetStyle(System.Windows.Forms.ControlStyles.Selectable, true); }
        [System.ComponentModel.DefaultValue(true)]
        public bool AllowFocus
        {
            get => GetStyle(System.Windows.Forms.ControlStyles.Selectable);
            set => SetStyle(System.Windows.Forms.ControlStyles.Selectable, value);
        }
        public SimpleButtonAppearance Appearance { get; } = new SimpleButtonAppearance();
    }
}

namespace DevExpress.XtraScheduler
{
    public class AppointmentFormEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
