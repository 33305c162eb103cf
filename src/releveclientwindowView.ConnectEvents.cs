/*
 * Connects this window's controls to their handler methods once the window is built, and builds
 * the three-button popup shown by the print button. The constructor must load the XAML before the
 * wiring runs, and each handler is attached only once.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Grid;
using Galvalia.Views;
using Microsoft.Web.WebView2.Wpf;
using Syncfusion.Windows.Shared;
using System.Diagnostics.Eventing.Reader;
using System.Net.Mail;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour releveclientwindowView.xaml, 
    /// </summary> 
    
    public partial class releveclientwindowView : Window
    {
       
    
        /// <summary>
        /// InitializeComponent must run first because the XAML-named controls wired below are null
        /// until it has loaded them.
        /// </summary>
        public releveclientwindowView()
        {
            InitializeComponent();
            ConnectEvents();
            
        }

        /// <summary>
        /// Call only once: a second call would attach every handler again, so each event would run
        /// its handler twice.
        /// </summary>
        private void ConnectEvents()
        {
            KeyDown += Window_KeyDown;

            txtcode.KeyDown += txtcode_KeyDown;
            txtcode.DefaultButtonClick += btsearch_Click;
            txtcode.EditValueChanged += TextEdit_EditValueChanged;

            combomode.SelectedIndexChanged += combomode_SelectedIndexChanged;

            btaddrow.Click += Button_Click;
            btprint.Click += btprint_Click;
            buttonnew.Click += buttonnew_Click;
            btexport.Click += btexport_Click;
            btaffect.Click += btaffect_Click;
            btaffectretenue.Click += btaffectretenue_Click;

            gridControl0.MouseDoubleClick += gridControl0_MouseDoubleClick;

            // Built in code rather than XAML, and stacked vertically so the three print choices
            // appear one under another.
            var printPanel = new StackPanel { Orientation = Orientation.Vertical };

            var btprint1 = new DevExpress.Xpf.Core.SimpleButton { Content = "Impression 1" };
            btprint1.Click += btprint1_Click;
            printPanel.Children.Add(btprint1);

            var btprint2 = new DevExpress.Xpf.Core.SimpleButton { Content = "Impression 2" };
            btprint2.Click += btprint2_Click;
            printPanel.Children.Add(btprint2);

            var btprint3 = new DevExpress.Xpf.Core.SimpleButton { Content = "Impression 3" };
            btprint3.Click += btprint3_Click;
            printPanel.Children.Add(btprint3);

            // The panel becomes btprint's popup, while btprint's own Click still goes to
            // btprint_Click.
            btprint.PopupContent = printPanel;
        }
         
       
    }

}
