/*
 * Code-behind for a user control with a details grid. It exposes Id, Title and a fixed Dock State,
 * and cancels a row's details view when the row has no detailstocktc collection.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour stockdetailtcview.xaml
    /// </summary>
    public partial class stockdetailtcView : UserControl
    {
        public stockdetailtcView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }

        }
        public string Id { get; set; }
        public string Title { get; set; }
        public DockState State
        {
            get { return DockState.Dock; }
        }
        private void prodprintGrid_DetailsViewExpanding(object sender, GridDetailsViewExpandingEventArgs e)
        {
            try
            {
                // Only a null collection cancels; an empty one still expands, unlike stockctView,
                // which also checks Count. Non-stock records throw and are ignored.
                if (((e.Record as stock)).detailstocktc == null)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void griddynamique_ItemsSourceChanged(object sender, GridItemsSourceChangedEventArgs e)
        {

        }

    }
}
