/*
 * Code-behind for a user control whose constructor only loads its XAML and ignores any exception
 * raised while doing so.
 */
using System;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fcommandeblView.xaml
    /// </summary>
    public partial class fcommandeblView : UserControl
    {
        public fcommandeblView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {

            }
        }
    }
}
