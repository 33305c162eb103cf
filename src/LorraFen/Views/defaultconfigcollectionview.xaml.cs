/*
 * Code-behind for defaultconfigCollectionView; the constructor loads the control's XAML tree and
 * discards any exception from that load, so the control is still created.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour defaultconfigCollectionView.xaml
    /// </summary>
    public partial class defaultconfigCollectionView : UserControl
    {
        public defaultconfigCollectionView()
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
