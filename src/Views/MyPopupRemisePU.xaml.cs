/*
 * Edits a unit price for a ticket line, reusing MyPopupRemiseViewModel from the discount editor.
 * The constructor that takes a line stores the line, its ticket and the ticket's lines on the
 * window and the view model, sets the title and Mytype, and preloads the spin editor with the
 * line's net unit price. The parameterless constructor preloads the editor with the view model's
 * MyRemise instead. The button sends the editor to Valider or ValiderPU, depending on whether
 * Mytype is set. Setup and validation errors are shown in a DevExpress message box.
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
    /// Interaction logic for MyPrixEditor.xaml
    /// </summary>
    public partial class MyPrixEditor : Window
    {

        public cticket MyCurrentTicket { set; get; }
        public detcticket MyCurrentArticle { set; get; }
        public IQueryable<detcticket> Mydetctickets { set; get; }
        [Obsolete]
        public MyPrixEditor(detcticket MyCurrentItem, cticket MyCurrentCtickt, IQueryable<detcticket> mydetctickets)
        {

            try
            {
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
                entryDirectoryViewModel.mytitle = "Modifier Prix Unitaire";
                // Setting Mytype here is what later sends Button_Click to Valider rather than
                // ValiderPU.
                entryDirectoryViewModel.Mytype = "puttcnet";
                myspin2.FocusedBorderBrush = Brushes.BlueViolet;
                myspin2.TextSelectionOnFocus = true;
                myspin2.Focus();
                if (MyCurrentItem != null)
                {
                    // The net unit price is the line's net total divided by its quantity. For
                    // example, totalttcnet 30 with qte 3 shows 10.
                    myspin2.Value = Convert.ToDouble(MyCurrentItem.totalttcnet / MyCurrentItem.qte);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public MyPrixEditor()
        {

            try
            {
                var entryDirectoryViewModel = MyPopupRemiseViewModel.Create();
                this.DataContext = entryDirectoryViewModel;
                InitializeComponent();
                // No line is given here and Mytype is not set. This window therefore starts from
                // the view model's MyRemise, and its button goes to ValiderPU unless Mytype is set
                // elsewhere.
                myspin2.Value = Convert.ToDouble(entryDirectoryViewModel.MyRemise);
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
                if (viewmodel.Mytype != null)
                {viewmodel.Valider(myspin2);
                
                }
                else
                {
                viewmodel.ValiderPU(myspin2);

                }
            }
            catch (Exception exc)
            {
                DXMessageBox.Show(exc.Message);
            }
        }
    }
}
