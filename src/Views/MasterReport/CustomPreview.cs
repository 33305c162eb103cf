/*
 * Shows a FastReport report preview in a maximized WinForms window. The constructor adds a
 * PreviewControl that fills the form, and callers load a report into it through the public field
 * before showing the form.
 */
using FastReport.Preview;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Galvalia.Views.MasterReport
{
    /// <summary>
    /// WinForms host for a FastReport PreviewControl; callers load a report into previewcontrol and
    /// then show the form.
    /// </summary>
    public class CustomPreview : Form
    {
        public PreviewControl previewcontrol;
        private System.ComponentModel.IContainer components;

        public CustomPreview()
        {
            try
            {
                InitializeComponent();
                // The preview control is created in code rather than in InitializeComponent, and
                // DockStyle.Fill makes it take the whole client area of the form.
                previewcontrol = new PreviewControl();
                previewcontrol.Dock = DockStyle.Fill;
                Controls.Add(previewcontrol);
            }
            catch (Exception ex)
            {

                // A construction failure is reported in a DevExpress message box instead of being
                // thrown, so the form may still open without a preview control.
                DXMessageBox.Show(ex.Message);
            }
            
        }

        protected override void Dispose(bool disposing)
        {
            // components is only disposed on an explicit Dispose, not from the finalizer path, and
            // only when it was created.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // CustomPreview
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            MinimizeBox = false;
            Name = "CustomPreview";
            Text = "Aperçu";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ResumeLayout(false);

        }
    }
}
