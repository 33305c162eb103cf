/*
 * Code-behind for a UserControl whose data and actions belong to a
 * reclamationcltCollectionViewModel set as its DataContext. The view passes a client id to that
 * model and provides docking and cell-appearance hooks.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Syncfusion.Windows.Tools.Controls;
using System.Windows.Controls;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using Syncfusion.PivotAnalysis.Base;
using Microsoft.Win32;
using System.Windows.Shell;
using System.Net.Mail;
using System.Net.Http;
using System.Net.NetworkInformation;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for reclamationcltCollectionView.xaml
    /// </summary>
    public partial class reclamationcltCollectionView : UserControl
    {
        
        public reclamationcltCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// DataContext is cast with as, so if it is not a reclamationcltCollectionViewModel the
        /// call throws NullReferenceException, which is then shown in a message box.
        /// </summary>
        public void setcci(long ccid)
        {
            try
            {
                (DataContext as Galvalia.ViewModels.reclamationcltCollectionViewModel).setccid(ccid);

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Always reports Dock.
        /// </summary>
        public DockState State
        {
            get { return DockState.Dock; }
        }

        private void prodprintGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
            

        }

        /// <summary>
        /// Uses the value produced by the grid's conditional-formatting rule as the cell's
        /// appearance, and marks the event handled.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
    }
}
