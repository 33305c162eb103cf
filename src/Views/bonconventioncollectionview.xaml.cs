/*
 * Code-behind for a user control whose constructor loads its XAML layout and discards any
 * exception raised while doing so. The click handler has an empty body and Title is a plain
 * auto-property, so the control's behaviour comes from its markup and bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Core;
using Syncfusion.Windows.Tools.Controls;
using DevExpress.Xpf.Editors;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for bonconventionCollectionView.xaml
    /// </summary>
    public partial class bonconventionCollectionView : UserControl
    {
       
        public bonconventionCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            { }
        }
       
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }
            

      
        public string Title { get; set; }
       
    }
}
