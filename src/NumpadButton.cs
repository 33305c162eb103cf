/*
 * A WinForms DevExpress button that replays its KeyValue as keystrokes into the focused control
 * instead of handling one window message itself.
 */
using DevExpress.XtraEditors;
using SimpleButton = DevExpress.XtraEditors.SimpleButton;
using System;
using System.ComponentModel;

namespace Galvalia
{
    public class NumpadButton : SimpleButton
    {
        /// <summary>
        /// Browsable(true) lists this property in the designer's property grid.
        /// </summary>
        [Browsable(true)]
        public string KeyValue { set; get; }

        int WM_KEYDOWN = 0x202;
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
       
            try
            {

                // When the message number equals the WM_KEYDOWN field, the message is consumed and
                // the base handler does not run. SendWait waits until the keystrokes are
                // processed, and KeyValue uses SendKeys syntax, so + ^ % ~ and braces have special
                // meaning.
                if (m.Msg == WM_KEYDOWN)
                {
                    System.Windows.Forms.SendKeys.SendWait(this.KeyValue);
                }
                else
                {
                    base.WndProc(ref m);
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
