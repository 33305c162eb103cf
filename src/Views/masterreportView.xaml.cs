/*
 * Code-behind for a user control that loads its XAML layout and carries an Id, a Title and a
 * docking state that always reads as a document.
 */
using System;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Syncfusion.Windows.Tools.Controls;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core.Native;
using Galvalia.Model;
using FastReport;
using FastReport.Utils;
using System.CodeDom.Compiler;
using System.Windows.Interop;
using System.Security.Policy;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour masterreportView.xaml
    /// </summary>
    public partial class masterreportView : UserControl
    {
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Expression-bodied with no setter, so unlike Id and Title this can't be assigned.
        /// </summary>
        public DockState State => DockState.Document;
      
        public masterreportView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and construction then completes.
                MessageBox.Show(ex.Message);
            }



        }
    }
}
