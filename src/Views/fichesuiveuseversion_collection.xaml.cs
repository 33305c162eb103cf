/*
 * Code-behind for a collection view that only builds its XAML content; any exception thrown during
 * construction is caught and discarded without a message.
 */
using System;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fichesuiveuseversionCollectionView.xaml
    /// </summary>
    public partial class fichesuiveuseversionCollectionView : UserControl
    {
        public fichesuiveuseversionCollectionView()
        {
            try
            {


                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }

        

        
    }
}
