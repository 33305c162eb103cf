/*
 * Backs a grid of production-planning rows (vdetplanningprod) whose qte columns are edited in
 * place. ValidateCell checks each new quantity against a limit read from the database. When the
 * quantity passes, it is written at once to the matching detplanningprods record through a
 * short-lived departmentContext. Rows with valide set or a fichesuiveuseid value are locked:
 * ShowingEditor cancels their editors and the Enter-key handler skips them. Most handlers discard
 * exceptions, but ValidateCell turns any exception into a rejected cell.
 */
using DevExpress.Xpf.Grid;
using DevExpress.XtraEditors.DXErrorProvider;
using Galvalia.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for planningprodView.xaml
    /// </summary>
    public partial class planningprodView : UserControl
    {
        private bool _firsttime = true;

        public planningprodView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception )
            {

            }
        }

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // Only columns whose field name starts with "qte" are checked here; edits to other
                // columns are left as the grid judged them.
                if (e.Column.FieldName.StartsWith("qte"))
                {
                    // A row of another type makes this cast throw, which the catch below turns
                    // into an invalid cell.
                    var rr = (vdetplanningprod)e.Row;
                    // The cast throws when the cell is empty, and the catch below then marks the
                    // cell invalid, so the edit is neither accepted nor saved.
                    decimal b = (decimal)e.Value;
                    decimal c = 0;
                    using (departmentContext d = new departmentContext())
                    {
                        // The upper limit is the qtereste of the first suiviecmdprods entry
                        // sharing this row's detccid, or the row's own qte when no such entry
                        // exists.
                        var f = d.suiviecmdprods.Where(x => x.detccid == rr.detccid).FirstOrDefault();
                        if (f != null)
                            c = f.qtereste;
                        else
                            c = rr.qte;
                    }
                    // The value must lie in (0, c]: with c = 10, entries 10 and 0.5 pass while 0,
                    // -1 and 10.01 fail.
                    e.IsValid = b <= c && b > 0;
                    if (!e.IsValid)
                    {
                        e.ErrorType = ErrorType.Critical;
                        e.ErrorContent = "Qte non valide";
                    }
                    else
                    {
                        // An accepted value is stored during validation, in its own context, not
                        // when the row is later committed; if no detplanningprods record matches,
                        // nothing is written but the cell still counts as valid.
                        using (departmentContext h = new departmentContext())
                        {
                            var i = h.detplanningprods.Where(x => x.detplanningprodid == rr.detplanningprodid).FirstOrDefault();
                            if (i != null)
                            {
                                i.qte = b;
                                h.detplanningprods.Update(i);
                                h.SaveChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception )
            {
                // Failures from the cast, the lookups or SaveChanges all end here and reject the
                // edit with the same message as an out-of-range quantity.
                e.IsValid = false;
                e.ErrorType = ErrorType.Critical;
                e.ErrorContent = "Qte non valide";
            }
        }

        private void gridcontrolcommande_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter && gridcontrolcommande.SelectedItem != null)
                {
                    // If the selected item is not a vdetplanningprod, ff is null and reading
                    // valide throws into the outer catch.
                    var ff = gridcontrolcommande.SelectedItem as vdetplanningprod;
                    if (ff.valide || ff.fichesuiveuseid.HasValue)
                        return;
                    using (departmentContext c = new departmentContext())
                    {
                        try
                        {
                            var d = c.detplanningprods.Where(x => x.detplanningprodid == ff.detplanningprodid).FirstOrDefault();
                            if (d != null)
                            {
                                // No property is changed before Update, so SaveChanges writes back
                                // the values just read for that record.
                                c.detplanningprods.Update(d);
                                c.SaveChanges();
                            }
                        }
                        catch (Exception )
                        {

                        }
                    }
                }
            }
            catch (Exception )
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void gridcontrolcommande_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window closes only when this control is a Window's direct content; if the
                // control is nested inside another element, the click does nothing.
                if (this.Parent is Window)
                {
                    var a = this.Parent as Window;
                    if (a != null)
                        a.Close();
                }
            }
            catch (Exception )
            {

            }
        }

        private void TableViewcommande_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
                // The lock is judged from the grid's selected item, not from the row carried in
                // the event arguments.
                if (gridcontrolcommande.SelectedItem != null)
                {
                    var a = gridcontrolcommande.SelectedItem as vdetplanningprod;
                    if (a.valide || a.fichesuiveuseid.HasValue)
                        e.Cancel = true;
                }
            }
            catch (Exception )
            {

            }
        }
    }
}
