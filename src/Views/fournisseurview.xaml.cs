/*
 * Code-behind for a user control that loads its XAML and, given a positive mode id, collapses the
 * save-and-new, new and save-and-close buttons. It exposes Id, Title and a State fixed to
 * DockState.Document. Entering a new lookup value closes that lookup's popup. The close button
 * shuts the hosting window only when the control is that window's direct content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.LookUp;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fournisseurView.xaml
    /// </summary>
    public partial class fournisseurView : UserControl
    {
        public fournisseurView(int modeid=0)
        {
            try
            {
                // This static setting affects every DevExpress grid in the application, and it is
                // set before InitializeComponent builds this view's grids.
                DevExpress.Xpf.Grid.DataControlBase.AllowInfiniteGridSize = true;
                InitializeComponent();
                // The default of 0, or any negative id, keeps all three buttons visible.
                if (modeid > 0)
                {
                    btsavenew.Visibility = Visibility.Collapsed;
                    buttonnew.Visibility = Visibility.Collapsed;
                    btsaveclose.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public DockState State
        {
            get { return DockState.Document; }

        }

        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            
        }

        private void LookUpEdit_ProcessNewValue(DependencyObject sender, ProcessNewValueEventArgs e)
        {
            ((LookUpEdit)sender).ClosePopup();
        }

        private void DXTabControl_SelectionChanged_1(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_2(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parent is the logical parent, so nothing closes when the control sits inside
                // another element of the window.
                if (this.Parent is Window)
                {
                    Window myWindow = this.Parent as Window;
                    if (myWindow != null)
                        myWindow.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }
    }

}
