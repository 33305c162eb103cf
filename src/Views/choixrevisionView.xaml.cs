/*
 * Shows a window for picking a pricing version (chiffrage) of the current devis and building a
 * revision from its lines. The constructor resolves Myaffaireid, then remplirproduit loads every
 * chiffrage of the same client that shares that affaire. Moving the current row in gridchiffrage
 * calls remplirgridprod, which loads that chiffrage's detail lines into Listedets and calcultotal,
 * which fills the summary editors. Editing the margin, HT or TTC editor rewrites the prices of
 * every line, and editing a price cell recalculates one line and then the totals. The shared
 * currentcalc flag stops the editor handlers from reacting to values written by code, and
 * btcopy_Click passes the lines to the view model's Addrevision.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour choixrevisionView.xaml
    /// </summary>
    public partial class choixrevisionView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first read, and the same instance serves every later query. All queries here
        /// use AsNoTracking, so the loaded rows are not tracked by this context.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        private departmentContext _context;
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The devis view model given to the constructor: it supplies the client and devis number
        /// and receives the lines in btcopy_Click.
        /// </summary>
        private cdevisViewModel? Mymodel;
        private void RaisePropertyChanged(string propertyName) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); } }
        ObservableCollection<detchiffrage> _Listedets;
        ObservableCollection<chiffrage> _Listechiffrages;

        /// <summary>
        /// Re-entry guard: it is true while code writes the summary editors, so their
        /// EditValueChanged handlers return at once instead of rewriting every line.
        /// </summary>
        bool currentcalc = false;
        /// <summary>
        /// Myaffaireid must be set before remplirproduit runs, because the chiffrage filter reads
        /// it.
        /// </summary>
        public choixrevisionView(cdevisViewModel wcompo)
        {
            try
            {
               
                Mymodel = wcompo;
                InitializeComponent();
                DataContext = this;
              
                
                Title = "Revision Devis N° " + wcompo.Entity.cdevisnumero.ToString();
                 // Loads the chiffrage the devis points to, only to read its affaire link.
                 chiffrage? celevel = mycontext.chiffrages.AsNoTracking().Where(x => x.chiffrageid == Mymodel.Entity.chiffrageid).FirstOrDefault();
                if (celevel != null)
                {
                    // Takes the affaire id if it is positive and the chiffrage's own id otherwise,
                    // so the root and its revisions share one key. Example: root 40 with affaireid
                    // 0 gives 40, and revision 41 with affaireid 40 also gives 40.
                    Myaffaireid =celevel.affaireid > 0 ?  celevel.affaireid : celevel.chiffrageid;
                }
             
                // Fallback when no chiffrage was found or the resolved id is not positive.
                if (Myaffaireid <= 0) { Myaffaireid = wcompo.Entity.affaireid; }
                
                remplirproduit();

            }
            catch (Exception ex)
            {


            }
        }

        private List<long> distprodid { get; set; }

        /// <summary>
        /// The setter skips a reassignment of the same reference and notifies bindings only on a
        /// real change.
        /// </summary>
        public ObservableCollection<detchiffrage> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets == value) return;
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }
        public ObservableCollection<chiffrage> Listechiffrages
        {
            get { return _Listechiffrages; }
            set
            {
                if (_Listechiffrages == value) return;
                _Listechiffrages = value;
                RaisePropertyChanged("Listechiffrages");
            }
        }
        public void remplirproduit()
        {
            try
            {

                // Keeps rows of the devis client that either belong to the affaire or are the
                // affaire root itself, in version order. The rows come from chiffrage.GetInfo over
                // an untracked query.
                Listechiffrages = new ObservableCollection<chiffrage>(chiffrage.GetInfo(mycontext.chiffrages.AsNoTracking()).Where(x => x.clientid == (long?)Mymodel.Entity.clientid && (x.affaireid == Myaffaireid || x.chiffrageid == Myaffaireid)).OrderBy(x => x.versionnumero));
            }
            catch (Exception ex)
            {

            }

        }

        private chiffrage? Selectedchiffrage { get; set; }
        /// <summary>
        /// Reads the current chiffrage straight from gridchiffrage. With no current row it sets an
        /// empty collection, so calcultotal sums to zero and the summary editors are cleared.
        /// </summary>
        public void remplirgridprod()
        {
            try
            {
                Selectedchiffrage = gridchiffrage.CurrentItem as chiffrage;
                if (Selectedchiffrage != null)
                    Listedets = new ObservableCollection<detchiffrage>(detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking()).Where(x => x.chiffrageid == Selectedchiffrage.chiffrageid));
                else
                    Listedets = new ObservableCollection<detchiffrage>();
                // Totals are recomputed on every reload, so the editors always match the lines
                // shown.
                calcultotal();
            }
            catch (Exception ex)
            {

            }
        }

        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {


        }

        private void TableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {



        }


        /// <summary>
        /// Enter moves to the next grid cell, and the key is marked handled so nothing else acts on
        /// it. The window's own preview handler is then still called.
        /// </summary>
        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TableView view = (TableView)sender;
                    view.MoveNextCell();
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {

            }

        }

        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {


        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {


        }

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {


        }

        /// <summary>
        /// Copies the current row into Selectedchiffrage and reloads the lines, and remplirgridprod
        /// reads the same row again from gridchiffrage.
        /// </summary>
        private void gridprodfam_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

            try
            {
                if (gridchiffrage.CurrentItem != null)
                {
                    chiffrage? r = gridchiffrage.CurrentItem as chiffrage;
                    Selectedchiffrage = r;
                }
                else
                {
                    Selectedchiffrage = null;

                }
                remplirgridprod();

            }
            catch (Exception ex)
            {

            }

        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {


        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Viewfam_ValidateCell(object sender, GridCellValidationEventArgs e)
        {

        }

        /// <summary>
        /// Reloads the chiffrage list from the database.
        /// </summary>
        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                remplirproduit();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Applies the same checks as btmarge_Click: sale HT must be above cost and the margin
        /// positive. Example: cost 200 and HT 200 is refused. Addrevision is called only when lines
        /// are loaded, but the window closes whenever a chiffrage row is current.
        /// </summary>
        private void btcopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                if (txtventeht.Value <= txtcout.Value)
                {
                    DXMessageBox.Show("Prix non valide");


                    return;
                }
                if (txtmarge.Value <= 0)
                {
                    DXMessageBox.Show("Marge non valide");


                    return;
                }


                   if (gridchiffrage.CurrentItem != null)
                {
                    chiffrage? r = gridchiffrage.CurrentItem as chiffrage;
                    Selectedchiffrage = r;
                    if (Listedets != null && Listedets.Any())
                    {
                        // Sends the lines as they are in memory, including any recalculated
                        // prices, together with the id of the chosen chiffrage.
                        Mymodel.Addrevision(Listedets.ToList(), Selectedchiffrage.chiffrageid);
                    }
                    Close();

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Affaire key resolved in the constructor and used by remplirproduit to group the
        /// versions.
        /// </summary>
        private long Myaffaireid { get; set; }

        /// <summary>
        /// Enter in this box reloads the chiffrage list.
        /// </summary>
        private void txtnumero_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    remplirproduit();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A new selection reloads the chiffrage list.
        /// </summary>
        private void combochiffrage_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                 remplirproduit();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Rate applied as a percent on top of HT prices: 19 gives a multiplier of 1.19.
        /// </summary>
        private decimal tvavente { get; set; } = 19;
        /// <summary>
        /// Applies the margin editor's value to every line with the same formulas as
        /// txtmarge_EditValueChanged, after the same checks as btcopy_Click.
        /// </summary>
        private void btmarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtventeht.Value <= txtcout.Value)
                {
                    DXMessageBox.Show("Prix non valide");


                    return;
                }
                if (txtmarge.Value <= 0)
                {
                    DXMessageBox.Show("Marge non valide");


                    return;
                }
                decimal mpmargeht = txtmarge.Value;
                foreach (var ccitem in Listedets)
                {

                    ccitem.pmargeht = txtmarge.Value;
                    // Unit HT comes from the purchase price. Example: htachat 100 at margin 25
                    // gives ht 125, and qte 2 gives vtotalht 250.
                    ccitem.ht = ccitem.htachat * (1 + mpmargeht / 100);
                    ccitem.vtotalht = ccitem.ht * ccitem.qte;
                    ccitem.vtotalhtnet = ccitem.vtotalht;
                    // Example continued: vtva = 250 × 19 / 100 = 47.5 and ttc = 125 × 1.19 =
                    // 148.75, so vtotalttc = 297.5.
                    ccitem.vtva = ccitem.vtotalhtnet * tvavente / 100;
                    ccitem.ttc = ccitem.ht * (1 + tvavente / 100);
                    ccitem.vtotalttc = ccitem.ttc * ccitem.qte;
                    ccitem.vtotalttcnet = ccitem.vtotalttc;
                    // The discount is reset, so the net totals equal the gross totals set just
                    // above.
                    ccitem.remise = 0;
                }
                // The line objects were changed in place, so the grid is redrawn to show the new
                // values.
                gridprod.RefreshData();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Sums the loaded lines into the summary editors. Cost comes from totalhtnet and
        /// totalttcnet, and sale from vtotalht and vtotalttcnet. currentcalc is raised so that
        /// writing the editors does not trigger the handlers that rewrite every line.
        /// </summary>
        private void calcultotal()
        {

            try
            {
                currentcalc = true;
                var mym1 = Listedets.Sum(x => x.totalhtnet);

                var mym2 = Listedets.Sum(x => x.totalttcnet);
                var mym3 = Listedets.Sum(x => x.vtotalht);
                var mym4 = Listedets.Sum(x => x.vtotalhtnet);
                var mym5 = Listedets.Sum(x => x.vtotalttc);
                var mym6 = Listedets.Sum(x => x.vtotalttcnet);
                txtcout.Value = mym1;
                txtcoutttc.Value = mym2;
                txtventeht.Value = mym3;
                txtventettc.Value = mym6;
                // Margin is the percent above cost. Example: cost 200 and sale 250 give 25. A cost
                // of zero or less gives 0 instead of dividing by zero.
                decimal mm1 = txtcout.Value > 0 ? (txtventeht.Value - txtcout.Value) / txtcout.Value * 100 : 0;
                txtmarge.Value = mm1;
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Cleared in finally, so an exception during summing cannot leave the editors
                // locked.
                currentcalc = false;
            }

        }
        /// <summary>
        /// When the user edits the margin, new HT and TTC targets are set from the cost, and the
        /// margin is then spread to every line.
        /// </summary>
        private void txtmarge_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
               
                // Skips changes written by calcultotal or by the other editor handlers.
                if (currentcalc) return;
                currentcalc = true;

                 // Example: cost 200 at margin 25 gives HT 250 and TTC 250 × 1.19 = 297.5. Because
                 // currentcalc is set, these writes do not re-enter their own handlers.
                 txtventeht.Value = txtcout.Value * (1 + txtmarge.Value / 100);
                txtventettc.Value = txtventeht.Value * (1 + tvavente / 100);
                decimal mpmargeht = txtmarge.Value;
                foreach (var ccitem in Listedets)
                {

                    ccitem.pmargeht = txtmarge.Value;
                    ccitem.ht = ccitem.htachat * (1 + mpmargeht / 100);
                    ccitem.vtotalht = ccitem.ht * ccitem.qte;
                    ccitem.vtotalhtnet = ccitem.vtotalht;
                    ccitem.ttc = ccitem.ht * (1 + tvavente / 100);
                    ccitem.vtva = ccitem.vtotalhtnet * tvavente / 100;
                    ccitem.vtotalttc = ccitem.ttc * ccitem.qte;
                    ccitem.vtotalttcnet = ccitem.vtotalttc;
                    ccitem.remise = 0;
                }
                gridprod.RefreshData();
                // Cleared on both the normal path and the exception path, because this handler
                // does not use finally.
                currentcalc = false;
            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// When the user edits the sale HT, TTC and the margin are derived from it, and every line
        /// is then repriced at that margin.
        /// </summary>
        private void txtventeht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
               
                if (currentcalc) return;
                currentcalc = true;

                txtventettc.Value = txtventeht.Value * (1 + tvavente / 100);
                // Same margin formula as calcultotal. Example: cost 200 and HT 230 give 15.
                decimal mm1 = txtcout.Value > 0 ? (txtventeht.Value - txtcout.Value) / txtcout.Value * 100 : 0;
                txtmarge.Value = mm1;
                decimal mpmargeht = mm1;
                foreach (var ccitem in Listedets)
                {

                    ccitem.pmargeht = txtmarge.Value;
                    ccitem.ht = ccitem.htachat * (1 + mpmargeht / 100);
                    ccitem.vtotalht = ccitem.ht * ccitem.qte;
                    ccitem.vtotalhtnet = ccitem.vtotalht;
                    ccitem.ttc = ccitem.ht * (1 + tvavente / 100);
                    ccitem.vtva = ccitem.vtotalhtnet * tvavente / 100;
                    ccitem.vtotalttc = ccitem.ttc * ccitem.qte;
                    ccitem.vtotalttcnet = ccitem.vtotalttc;
                    ccitem.remise = 0;
                }
                gridprod.RefreshData();
                currentcalc = false;


            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }
        /// <summary>
        /// When the user edits the sale TTC, HT is taken back out of it, and the rest follows as in
        /// the HT handler.
        /// </summary>
        private void txtventettc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
               
                if (currentcalc) return;
                currentcalc = true;

                // Example: TTC 297.5 / 1.19 = 250 HT, which against a cost of 200 gives a margin
                // of 25.
                txtventeht.Value = txtventettc.Value / (1 + tvavente / 100);
                decimal mm1 = txtcout.Value > 0 ? (txtventeht.Value - txtcout.Value) / txtcout.Value * 100 : 0;
                txtmarge.Value = mm1;
                decimal mpmargeht = mm1;
                foreach (var ccitem in Listedets)
                {

                    ccitem.pmargeht = txtmarge.Value;
                    ccitem.ht = ccitem.htachat * (1 + mpmargeht / 100);
                    ccitem.vtotalht = ccitem.ht * ccitem.qte;
                    ccitem.vtotalhtnet = ccitem.vtotalht;
                    ccitem.ttc = ccitem.ht * (1 + tvavente / 100);
                    ccitem.vtva = ccitem.vtotalhtnet * tvavente / 100;
                    ccitem.vtotalttc = ccitem.ttc * ccitem.qte;
                    ccitem.vtotalttcnet = ccitem.vtotalttc;
                    ccitem.remise = 0;
                }
                gridprod.RefreshData();
                currentcalc = false;


            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// Any change of current row reloads the detail lines and the totals.
        /// </summary>
        private void griddetfam_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                remplirgridprod();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recalculates one detail line when one of its price cells is edited, keeping unit, total,
        /// TTC, tax and margin consistent with the edited field.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // Only these five columns take part. Any other column is left to the grid's
                // default validation.
                if (e.Column.FieldName != "pmargeht" && e.Column.FieldName != "ht" && e.Column.FieldName != "ttc" && e.Column.FieldName != "vtotalhtnet" && e.Column.FieldName != "vtotalttcnet") return;
                bool lred = false;
                try
                {
                    var celart = (detchiffrage)e.Row;
                    // Margin branch: zero is accepted here, while the other branches require a
                    // value above zero.
                    if (e.Column.FieldName == "pmargeht")
                    {


                        // In every branch a null CellValue marks the cell invalid and leaves the
                        // line untouched.
                        if (e.CellValue != null)
                        {
                            decimal mm;
                            lred = decimal.TryParse(e.Value.ToString(), out mm);
                            e.IsValid = (lred && mm >= 0);
                            decimal localprix = System.Convert.ToDecimal(e.Value);
                            // Example: htachat 100 at margin 25 gives ht 125. vtotalttc is then
                            // taken from vtotalht, which equals ttc × qte.
                            celart.ht = (System.Convert.ToDecimal(celart.htachat) * (1 + localprix / 100));
                            celart.ttc = celart.ht * (1 + tvavente / 100);
                            celart.vtotalht = celart.ht * celart.qte;
                            celart.vtotalhtnet = celart.vtotalht;
                            celart.vtotalttc = celart.vtotalht * (1 + tvavente / 100);
                            celart.vtotalttcnet = celart.vtotalttc;
                            celart.vtva = celart.vtotalhtnet * tvavente / 100;
                            celart.remise = 0;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }
                    }
                    else if (e.Column.FieldName == "ht")
                    {
                        if (e.CellValue != null)
                        {
                            decimal mm;
                            lred = decimal.TryParse(e.Value.ToString(), out mm);
                            // In this branch the new value is the unit HT itself. Totals and TTC
                            // are derived from it, and the margin is computed back from it.
                            e.IsValid = (lred && mm > 0);
                            decimal localprix = System.Convert.ToDecimal(e.Value);
                            celart.ht = localprix;
                            celart.vtotalht = celart.ht * celart.qte;
                            celart.vtotalhtnet = celart.vtotalht;
                            celart.ttc = celart.ht * (1 + tvavente / 100);
                            celart.vtotalttc = celart.ttc * celart.qte;
                            celart.vtotalttcnet = celart.vtotalttc;
                            celart.vtva = celart.vtotalhtnet * tvavente / 100;
                            celart.remise = 0;
                            // Example: htachat 100 and ht 125 give 25. A purchase price of zero
                            // gives 0 instead of dividing by zero.
                            decimal mpmargeht = celart.htachat > 0 ? (celart.ht - celart.htachat) / celart.htachat * 100 : 0;
                            celart.pmargeht = mpmargeht;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }
                    }
                    else if (e.Column.FieldName == "vtotalhtnet")
                    {
                        if (e.CellValue != null)
                        {
                            decimal mm;
                            lred = decimal.TryParse(e.Value.ToString(), out mm);
                            e.IsValid = (lred && mm > 0);
                            decimal localprix = System.Convert.ToDecimal(e.Value);
                            // The unit price is the edited total divided by quantity. Example: 250
                            // / 2 gives 125. A qte of 0 throws DivideByZeroException, which the
                            // inner catch absorbs, so the totals are not updated.
                            celart.ht = localprix / celart.qte;
                            celart.vtotalht = localprix;
                            celart.vtotalhtnet = celart.vtotalht;
                            celart.ttc = celart.ht * (1 + tvavente / 100);
                            celart.vtotalttc = celart.ttc * celart.qte;
                            celart.vtotalttcnet = celart.vtotalttc;
                            celart.vtva = celart.vtotalhtnet * tvavente / 100;
                            celart.remise = 0;
                            decimal mpmargeht = celart.htachat > 0 ? (celart.ht - celart.htachat) / celart.htachat * 100 : 0;
                            celart.pmargeht = mpmargeht;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }
                    }
                    else if (e.Column.FieldName == "ttc")
                    {
                        if (e.CellValue != null)
                        {
                            decimal mm;
                            lred = decimal.TryParse(e.Value.ToString(), out mm);
                            e.IsValid = (lred && mm > 0);
                            decimal localprix = System.Convert.ToDecimal(e.Value);
                            // The edited value is a unit TTC. Multiplying it by qte gives the line
                            // TTC totals, and HT is then backed out of the unit price.
                            decimal localprixtot = localprix * celart.qte;
                            celart.vtotalttc = localprixtot;
                            celart.vtotalttcnet = localprixtot;
                            celart.remise = 0;
                            // Example: unit TTC 148.75 / 1.19 gives ht 125.
                            celart.ht = localprix / (1 + tvavente / 100);
                            celart.vtotalht = celart.ht * celart.qte;
                            celart.vtotalhtnet = celart.vtotalht;
                            celart.vtva = celart.vtotalhtnet * tvavente / 100;
                            decimal mpmargeht = celart.htachat > 0 ? (celart.ht - celart.htachat) / celart.htachat * 100 : 0;
                            celart.pmargeht = mpmargeht;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }

                    }
                    else if (e.Column.FieldName == "vtotalttcnet")
                    {
                        if (e.CellValue != null)
                        {
                            decimal mm;
                            lred = decimal.TryParse(e.Value.ToString(), out mm);
                            e.IsValid = (lred && mm > 0);
                            decimal localprix = System.Convert.ToDecimal(e.Value);
                            // The edited total TTC is divided by qte to get unit TTC. Example:
                            // 297.5 / 2 gives 148.75 and then ht 125. A qte of 0 throws, as in the
                            // vtotalhtnet branch.
                            decimal localprixtot = localprix / celart.qte;
                            celart.ttc = localprixtot;
                            celart.remise = 0;
                            celart.ht = localprixtot / (1 + tvavente / 100);
                            celart.vtotalht = celart.ht * celart.qte;
                            celart.vtotalhtnet = celart.vtotalht;
                            celart.vtva = celart.vtotalhtnet * tvavente / 100;
                            decimal mpmargeht = celart.htachat > 0 ? (celart.ht - celart.htachat) / celart.htachat * 100 : 0;
                            celart.pmargeht = mpmargeht;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }
                    }

                    // Summary editors are refreshed only for an accepted edit, and currentcalc
                    // keeps that refresh from repricing every line.
                    if (e.IsValid)
                    {
                        calcultotal();
                    }


                }
                catch (Exception ex)
                {

                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
