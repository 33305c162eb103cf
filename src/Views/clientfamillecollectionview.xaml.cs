/*
 * Code-behind for a user control that only loads its XAML layout. Its event handlers have empty
 * bodies, so any behaviour of the control lives in the markup and its bindings.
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

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for clientfamilleCollectionView.xaml
    /// </summary>
    public partial class clientfamilleCollectionView : UserControl
    {
       
        public clientfamilleCollectionView()
        {
            // An exception raised while loading the markup is caught and discarded, so the
            // constructor still returns a control to its caller.
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            { }
        }
        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }
        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
