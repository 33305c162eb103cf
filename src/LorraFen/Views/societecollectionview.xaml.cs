/*
 * Code-behind for societeCollectionView; the constructor loads the paired XAML without catching
 * errors, so a load failure propagates to whoever creates the control.
 */
using DevExpress.Xpf.Bars;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour societeCollectionView.xaml
    /// </summary>
    public partial class societeCollectionView : UserControl
    {
        public societeCollectionView()
        {
            InitializeComponent();
            BarButtonItem barButtonItem1 = new BarButtonItem();
        }
    }
}
