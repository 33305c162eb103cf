/*
 * Opens a discount popup for one ticket line. The constructor keeps the line, its ticket and the
 * ticket's lines on the window and hands the same objects to the MyPopupRemiseViewModel that the
 * markup supplies as DataContext. The spin editor myspin2 is then focused with its text selected,
 * so a value can be typed at once. Any failure during setup is shown in a message box instead of
 * reaching the caller.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galvalia.Model;
using wpf = System.Windows.Controls;
using Syncfusion.Windows.Shared;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using wpfa = System.Windows.Controls;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for MyPopupRemise.xaml
    /// </summary>
    public partial class MyPopupRemise : ThemedWindow
    {

        public cticket MyCurrentTicket { set; get; }
        public detcticket MyCurrentArticle { set; get; }
        public IQueryable<detcticket> Mydetctickets { set; get; }
         [Obsolete]
        public MyPopupRemise(detcticket MyCurrentItem, cticket MyCurrentCtickt, IQueryable<detcticket> mydetctickets)
        {
            try
            {
                InitializeComponent();
                // The view model comes from the markup, so this cast only works after
                // InitializeComponent; if the markup sets no MyPopupRemiseViewModel the cast gives
                // null, the first assignment to it throws, and the message box shows the error.
                var entryDirectoryViewModel = (this.DataContext as Galvalia.ViewModels.MyPopupRemiseViewModel);
                this.DataContext = entryDirectoryViewModel;
                this.MyCurrentArticle = MyCurrentItem;
                this.MyCurrentTicket = MyCurrentCtickt;
                this.Mydetctickets = mydetctickets;
                entryDirectoryViewModel.MyCurrentArticle = MyCurrentItem;
                entryDirectoryViewModel.MyCurrentTicket = MyCurrentCtickt;
                entryDirectoryViewModel.Mydetctickets = mydetctickets;
                entryDirectoryViewModel.CopyMyCurrentArticle = MyCurrentItem;
                myspin2.Focus();
                myspin2.FocusedBorderBrush = Brushes.BlueViolet;
                myspin2.TextSelectionOnFocus = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SimpleButton_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void Bremart_Click(object sender, RoutedEventArgs e)
        {

        }

        private void myspin2_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }
    }
}
