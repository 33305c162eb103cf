/*
 * Detail view of a bordereau. Three print buttons pass "1", "2" or "3" to Myprint on the
 * bordereauViewModel set as DataContext. Edits to the montantbordereau column are checked as they
 * are validated. A value that parses as a non-negative decimal is written at once to the
 * creglements table with raw SQL inside a transaction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Model;

using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for bordereauview.xaml
    /// </summary>
    public partial class bordereauView : UserControl
    {
        public bordereauView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { }
        }

        private void btprint01_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.bordereauViewModel gg = DataContext as Galvalia.ViewModels.bordereauViewModel;
                if (gg != null) gg.Myprint("1");
            }
            catch (Exception ex) { }
        }

        private void btprint02_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.bordereauViewModel gg = DataContext as Galvalia.ViewModels.bordereauViewModel;
                if (gg != null) gg.Myprint("2");
            }
            catch (Exception ex) { }
        }

        private void btprint03_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.bordereauViewModel gg = DataContext as Galvalia.ViewModels.bordereauViewModel;
                if (gg != null) gg.Myprint("3");
            }
            catch (Exception ex) { }
        }




        //method to save montant bordereau
        private void validermontant(creglement rr, decimal ccvalue)
        {
            // Each save opens its own context and disposes it at the end, so the update does not
            // depend on any other context's state.
            using (departmentContext mycontext = new departmentContext())
            {
                try
                {
                    mycontext.Database.BeginTransaction();
                    // ExecuteSqlRaw sends {0} and {1} as SQL parameters, and only the row whose
                    // creglementid matches is updated.
                    mycontext.Database.ExecuteSqlRaw("update creglements set montantbordereau={0} where creglementid={1}", ccvalue, rr.creglementid);
                    mycontext.Database.CommitTransaction();
                }
                catch (Exception ex) { mycontext.Database.RollbackTransaction(); throw; }
            }
        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // Cells in other columns are accepted without checks.
                if (e.Column.FieldName != "montantbordereau") return;
                bool IsOk = false;
                try
                {
                    creglement row = (creglement)e.Row;
                    if (row != null && e.Column.FieldName == "montantbordereau")
                    {
                        if (e.Value != null)
                        {
                            decimal valentier; IsOk = decimal.TryParse(e.Value.ToString(), out valentier);
                            // For example, "12.5" parses and is accepted, "-3" parses but is
                            // rejected as negative, and "abc" fails parsing; parsing follows the
                            // current culture.
                            e.IsValid = IsOk && valentier >= 0;
                            decimal cvalue = Convert.ToDecimal(e.Value);
                            // The database is written during validation itself, only for a value
                            // that passed both checks.
                            if (e.IsValid) validermontant(row, cvalue);
                        }
                        else e.IsValid = false;
                    }

                }
                catch (Exception ex) { e.IsValid = false; }
            }
            catch (Exception ex) { }
        }
    }
}
