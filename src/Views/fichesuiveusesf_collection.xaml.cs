/*
 * Code-behind for a collection view that only builds its content from XAML. An exception thrown
 * during construction is caught and discarded, so the view may appear partly built.
 */
using System;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fichesuiveusesfCollectionView.xaml
    /// </summary>
    public partial class fichesuiveusesfCollectionView : UserControl
    {
        public fichesuiveusesfCollectionView()
        {
            try
            {
               

                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The body is empty, so grid cells keep the look set in XAML or the grid's defaults.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {

        }

        
    }
}
