/*
 * Code-behind for a grid user control that loads its XAML. It then enables DevExpress
 * infinite-size grid layout; initialization exceptions are silently caught.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for nomenclatureessaiView.xaml
    /// </summary>
    public partial class nomenclatureessaiView : UserControl
    {
        public nomenclatureessaiView()
        {
            try
            {
                InitializeComponent();
                // This static setting applies to every DevExpress grid in the process, not only
                // this view. It is reached only if InitializeComponent did not throw.
                DataControlBase.AllowInfiniteGridSize = true;
            }
            catch (Exception ex)
            {
            }
        }
    }

}
