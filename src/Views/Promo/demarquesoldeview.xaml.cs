/*
 * Edits the fields numbered 2 to 5 of one codesoldepromo record. The constructor copies the
 * record's datedebut2 to datedebut5 into bindable properties on the window and its remise2actif to
 * remise5actif flags into four check boxes. Each check box turns its matching date editor on or
 * off. On the add button the dates are checked as a strictly rising chain between the record's
 * datedebut and datefin. If they pass, the row is reloaded in a new departmentContext, overwritten
 * with the edited values and saved, and the window closes. Cancel closes without writing anything.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using Dapper;
using DevExpress.Xpf.Editors;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views.Promo
{
    /// <summary>
    /// Logique d'interaction pour demarquesoldeview.xaml
    /// </summary>
    public partial class demarquesoldeView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the property is first read.
        /// </summary>
        private departmentContext _context;

        /// <summary>
        /// Creates a departmentContext on first read and reuses it afterwards; assigning a new one
        /// replaces it and raises PropertyChanged so bindings on it refresh.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return this._context ?? (this._context = new departmentContext()); }

            set { _context = value; RaisePropertyChanged("mycontext"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public int Mypromoid { get; set; }
        public int Mymodeprintid { get; set; }
        public codesoldepromo Entity { get; set; }

        List<int> lssiteid;

        /// <summary>
        /// Takes the record to edit. Any exception during setup is swallowed, so the window can
        /// open with empty values instead of failing.
        /// </summary>
        public demarquesoldeView(codesoldepromo _Entity)
        {
            try
            {
                InitializeComponent();
                this.Entity = _Entity;

                // Dates are assigned before InitializeComponent's bindings read them only if no
                // notification is needed; here DataContext is set once they are assigned.
                datedebut2= this.Entity.datedebut2;
                datedebut3 = this.Entity.datedebut3;
                datedebut4= this.Entity.datedebut4;
                datedebut5 = this.Entity.datedebut5;
                DataContext = this;

                // The flags go straight to the controls instead of through bindings, and the save
                // reads them back from the same controls.
                this.chk2.IsChecked = this.Entity.remise2actif;
                this.chk3.IsChecked = this.Entity.remise3actif;
                this.chk4.IsChecked = this.Entity.remise4actif;
                this.chk5.IsChecked = this.Entity.remise5actif;



            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Plain auto-properties with no change notification, so the editors show only the values
        /// present when DataContext is assigned; the save reads the dates from these properties.
        /// </summary>
        public virtual DateTime? datedebut2 { get; set; }
        public virtual DateTime? datedebut3 { get; set; }
        public virtual DateTime? datedebut4 { get; set; }
        public virtual DateTime? datedebut5 { get; set; }

        /// <summary>
        /// Validation stops at the first failing rule, shows its message and leaves the window
        /// open. Each start must be strictly later than the one before: with datedebut on day 1,
        /// datedebut2 on day 10 and datedebut3 on day 20 both pass, but datedebut3 on day 10 is
        /// rejected because an equal date counts as invalid.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                if (chk2.IsChecked.GetValueOrDefault() && !datedebut2.HasValue)
                {
                    DXMessageBox.Show("Debut 2 ème demarque non Valide");
                    return;
                }

                if (chk2.IsChecked.GetValueOrDefault() && datedebut2.HasValue && datedebut2.Value <= Entity.datedebut)
                {
                    DXMessageBox.Show("Debut 2 ème demarque non Valide");
                    return;
                }

                // Stage 3 also needs datedebut2 to have a value, even when stage 2 is unchecked;
                // stages 4 and 5 chain to their previous date in the same way.
                if (chk3.IsChecked.GetValueOrDefault() && (!datedebut2.HasValue || !datedebut3.HasValue || datedebut3.Value <= datedebut2.Value))
                {
                    DXMessageBox.Show("Debut 3 ème demarque non Valide");
                    return;
                }
                if (chk4.IsChecked.GetValueOrDefault() && (!datedebut3.HasValue || !datedebut4.HasValue || datedebut4.Value <= datedebut3.Value))
                {
                    DXMessageBox.Show("Debut 4 ème demarque non Valide");
                    return;
                }

                if (chk5.IsChecked.GetValueOrDefault() && (!datedebut4.HasValue || !datedebut5.HasValue || datedebut5.Value <= datedebut4.Value))
                {
                    DXMessageBox.Show("Debut 5 ème demarque non Valide");
                    return;
                }
                // Second rule for stage 5: besides following datedebut4, it must start strictly
                // before the record's datefin.
                if (chk5.IsChecked.GetValueOrDefault() && (!datedebut5.HasValue || datedebut5.Value >= Entity.datefin))
                {
                    DXMessageBox.Show("Debut 5 ème demarque non Valide");
                    return;
                }
                // A separate context is opened for each save, so nothing is shared with mycontext.
                using (var context = new departmentContext())
                {

                    try
                    {
                        // Reloads the stored row by key, so the edited fields are written onto the
                        // values currently in the database.
                        var ent = context.codesoldepromos.Where(x => x.codesoldepromoid == Entity.codesoldepromoid).FirstOrDefault();
                        if (Entity != null)
                        {
                            ent.datedebut2 = datedebut2;
                            ent.datedebut3 = datedebut3;
                            ent.datedebut4 = datedebut4;
                            ent.datedebut5 = datedebut5;
                            ent.remise2actif = chk2.IsChecked.GetValueOrDefault();
                            ent.remise3actif = chk3.IsChecked.GetValueOrDefault();
                            ent.remise4actif = chk4.IsChecked.GetValueOrDefault();
                            ent.remise5actif = chk5.IsChecked.GetValueOrDefault();

                            // Marking the whole entry Modified makes SaveChanges write every
                            // column of the reloaded row, not only the eight edited ones.
                            context.codesoldepromos.Attach(ent);
                            context.Entry(ent).State = EntityState.Modified;
                            context.SaveChanges();
                        }


                    }
                    catch (Exception ex)
                    {
                        // A database error is shown, and the return keeps the window open with the
                        // edits still in place.
                        DXMessageBox.Show(ex.Message);
                        return;
                    }


                }
                // The window closes after a successful save; on a save error it stays open
                // after the error is shown.
                Close();

            }
            catch (Exception)
            {

            }
            // Also reached when the outer catch swallows an exception, so such errors close the
            // window without any message.
            Close();

        }
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Combosite_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// The date editor is enabled only while its check box is ticked; unticking keeps the date
        /// value, and that value is still saved.
        /// </summary>
        private void chk2_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (chk2.IsChecked.GetValueOrDefault())
                    mydatedebut2.IsEnabled = true;
                else
                    mydatedebut2.IsEnabled = false;
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Same rule as for chk2, applied to the third date editor.
        /// </summary>
        private void chk3_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (chk3.IsChecked.GetValueOrDefault())
                    mydatedebut3.IsEnabled = true;
                else
                    mydatedebut3.IsEnabled = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same rule as for chk2, applied to the fourth date editor.
        /// </summary>
        private void chk4_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (chk4.IsChecked.GetValueOrDefault())
                    mydatedebut4.IsEnabled = true;
                else
                    mydatedebut4.IsEnabled = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same rule as for chk2, applied to the fifth date editor.
        /// </summary>
        private void chk5_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (chk5.IsChecked.GetValueOrDefault())
                    mydatedebut5.IsEnabled = true;
                else
                    mydatedebut5.IsEnabled = false;
            }
            catch (Exception)
            {

            }
        }
    }
}
