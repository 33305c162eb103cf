/*
 * Edits the discount of a ticket line in a window that builds its own view model through
 * MyPopupRemiseViewModel.Create. The line, its ticket and the ticket's lines are stored both here
 * and on the view model, and the spin editor gets focus with its text selected. Pressing the
 * button hands the editor to the view model's Valider. Errors in setup or validation are shown in
 * a DevExpress message box.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Syncfusion.Windows.Shared;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Windows;
using wpfa = System.Windows.Controls;
using wpf = System.Windows.Controls;
using DevExpress.Data;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for MyRemiseEditor.xaml
    /// </summary>
    public partial class MyRemiseEditor : Window
    {

        public cticket MyCurrentTicket { set; get; }
        public detcticket MyCurrentArticle { set; get; }
        public IQueryable<detcticket> Mydetctickets { set; get; }
        [Obsolete]
        public MyRemiseEditor(detcticket MyCurrentItem, cticket MyCurrentCtickt, IQueryable<detcticket> mydetctickets)
        {
            try
            {
                // The view model is created and set as DataContext before InitializeComponent, so
                // the markup's bindings resolve against it while the elements are built.
                var entryDirectoryViewModel = MyPopupRemiseViewModel.Create();
                this.DataContext = entryDirectoryViewModel;
                InitializeComponent();
               this.MyCurrentArticle = MyCurrentItem;
                this.MyCurrentTicket = MyCurrentCtickt;
                this.Mydetctickets = mydetctickets;
                entryDirectoryViewModel.MyCurrentArticle = MyCurrentItem;
                entryDirectoryViewModel.MyCurrentTicket = MyCurrentCtickt;
                entryDirectoryViewModel.Mydetctickets = mydetctickets;
                entryDirectoryViewModel.CopyMyCurrentArticle = MyCurrentItem;
                myspin2.FocusedBorderBrush = Brushes.BlueViolet;
                myspin2.TextSelectionOnFocus = true;
                myspin2.Focus();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewmodel = (this.DataContext as MyPopupRemiseViewModel);

                // The editor control itself is passed, not a number read from it here, so Valider
                // works directly with the control.
                viewmodel.Valider( myspin2);

            }
            catch (Exception exc)
            {
                DXMessageBox.Show(exc.Message);
            }
        }
    }
}
