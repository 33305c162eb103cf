using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class nomenclaturesfCollectionView : UserControl
    {

        /// <summary>
        /// Any exception from loading the XAML is dropped silently.
        /// </summary>
        public nomenclaturesfCollectionView()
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
        /// Named in the XAML event attribute, so removing it breaks the build.
        /// </summary>
        private void gridControl_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {

        }

        /// <summary>
        /// The list shares its layout name with the PF formulas, so its tab is closed by its own
        /// menu id.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("nomenclaturesfCollectionView");
        }
    }
}
