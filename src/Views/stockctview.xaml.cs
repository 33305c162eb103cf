using DevExpress.Mvvm;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour stockctview.xaml
    /// </summary>
    public partial class stockctView : UserControl, IDisposable
    {
        public stockctView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ext)
            {
                DXMessageBox.Show(ext.Message);
            }

        }


        public void Dispose()
        {

        }
        private void prodprintGrid_DetailsViewExpanding(object sender, GridDetailsViewExpandingEventArgs e)
        {
            try
            {
                // Cancels expansion when detailstocktc is null or empty, so only rows with detail
                // entries open. A record that is not a stock throws inside the check; the
                // exception is ignored and expansion goes ahead.
                if (((e.Record as stock)).detailstocktc == null || ((e.Record as stock)).detailstocktc.Count==0)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void griddynamique_AutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e)
        {
            try
            {
                // Every generated column except couleurid, couleur and couleurcode is centred and
                // kept at least 60 units wide; those three keep the grid defaults.
                if (e.Column.MappingName != "couleurid" && e.Column.MappingName != "couleur" && e.Column.MappingName != "couleurcode")
                {
                    e.Column.TextAlignment = TextAlignment.Center;
                    e.Column.MinimumWidth = 60d;
                }
            }
            catch (Exception)
            {
            }
        }

        private void GridControl_GroupRowExpanded(object sender, DevExpress.Xpf.Grid.RowEventArgs e)
        {

        }

        private void gridControl_MasterRowExpanded(object sender, DevExpress.Xpf.Grid.RowEventArgs e)
        {
           
        }
    }
}
