/*
 * Shows a grid whose couttotal, coutunitaire and pourcentage columns display totals computed for
 * each row from the nomenclaturedets rows that share that row's nomenclatureid. The Id, Title and
 * State members describe the control as a document for a Syncfusion docking host.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;
using DevExpress.Data;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour planningprodCollectionView.xaml
    /// </summary>
    public partial class planningprodCollectionView : UserControl
    {




        public string Id { get; set; }
        public string Title { get; set; }
        public DockState State => DockState.Document;




        public planningprodCollectionView()
        {

            try
            {
                this.InitializeComponent();
            }
            catch (Exception )
            {

            }

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
        }

        private void gridControl_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            try
            {
                // If the row's nomenclatureid cell is not a boxed long, the cast throws; the catch
                // below discards the exception, and the cell keeps its default text.
                if (e.Column.FieldName.Equals("couttotal"))
                {
                    // Each display-text request runs its own no-tracking query for the row's
                    // nomenclatureid. The rows go through GetfichesuivedetInfo and their cout
                    // values are summed, so a total of 12.5 displays as 12.500.
                    var somme = Galvalia.Model.nomenclaturedet.GetfichesuivedetInfo(mydbinit.mycontext.nomenclaturedets.AsNoTracking().Where(v => v.nomenclatureid == (long)gridControl.GetCellValue(e.RowHandle, "nomenclatureid"))).Sum(v => v.cout);

                    e.DisplayText = somme.ToString("0.000");
                }
                else  if (e.Column.FieldName.Equals("coutunitaire"))
                {
                    var somme = Galvalia.Model.nomenclaturedet.GetfichesuivedetInfo(mydbinit.mycontext.nomenclaturedets.AsNoTracking().Where(v => v.nomenclatureid == (long)gridControl.GetCellValue(e.RowHandle, "nomenclatureid"))).Sum(v => v.coutunitaire);

                    e.DisplayText = somme.ToString("0.000");
                } 
                else  if (e.Column.FieldName.Equals("pourcentage"))
                {
                    // Here the percentages are summed straight from the query, without going
                    // through GetfichesuivedetInfo.
                    var somme = mydbinit.mycontext.nomenclaturedets.AsNoTracking().Where(v => v.nomenclatureid == (long)gridControl.GetCellValue(e.RowHandle, "nomenclatureid")).Sum(v => v.pourcentage);

                    e.DisplayText = somme.ToString("0.000");
                }
            }
            catch (Exception)
            {
            }
        }



    }
}
