/*
 * Code-behind for tailleCollectionView; its constructor loads the paired XAML and drops any
 * exception, so creating the control never throws from that load.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour tailleCollectionView.xaml
    /// </summary>
    public partial class tailleCollectionView : UserControl
    {
        public tailleCollectionView()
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
