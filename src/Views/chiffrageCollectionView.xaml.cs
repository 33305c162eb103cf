/*
 * Code-behind for a WPF user control: the constructor builds the XAML-defined content and shows
 * any failure in a DevExpress message box instead of throwing.
 */
using System;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;



namespace Galvalia.Views
{
	/// <summary>
	/// Logique d'interaction pour chiffrageCollectionView.xaml
	/// </summary>
	public partial class chiffrageCollectionView : UserControl
	{
		public chiffrageCollectionView()
		{
			// The exception is not rethrown, so construction still succeeds even when the XAML
			// content was only partly built or not built at all.
			try
			{
				this.InitializeComponent();
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
            }


        }

        private void chiffrageCollectionView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {


        }

        public string Title { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
        
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
        
        }

    }
}
