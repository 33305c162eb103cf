/*
 * Edits one line of a costing. The line is an assembled product built from component rows, each
 * with a quantity and unit costs. From these rows the window also derives a production sheet, a
 * shortage list and purchase proposals. The window is its own DataContext, and the fields
 * chiffrageid, detchiffrageid and Myproduitid identify the current line for the queries;
 * detchiffrageid <= 0 together with ISADD means the line is not stored yet. Reads use the lazily
 * created mycontext without tracking, while writes open a separate departmentContext, most of them
 * inside an explicit transaction, and then reload the grid from the database through remplirgrid.
 * In add mode the first write creates the product and the detail line before anything that
 * references them, and restores the in-memory ids if the transaction fails; the currentcalc flag
 * keeps the price editors' handlers quiet while values are loaded or recomputed.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for chiffragecomposantView.xaml
    /// </summary>
    public partial class chiffragecomposantView : Window, INotifyPropertyChanged
    {
        #region Declaration
        /// <summary>
        /// The costing view model passed in; only its Entity is read here, as the costing record
        /// and as the source handed to the clone window.
        /// </summary>
        private chiffrageViewModel Myfichemodel;
        /// <summary>
        /// Id of the assembled product this line builds; null while adding a line whose product
        /// does not exist yet, which makes the first save insert a new product.
        /// </summary>
        public long? Myproduitid { get; set; }
        public decimal Myqte { get; set; }
        /// <summary>
        /// Row focused in the component grid, kept in step by gridControl_CurrentItemChanged; the
        /// move and delete buttons act on it.
        /// </summary>
        public composantchiffrage MyCurrentItem { get; set; }
        /// <summary>
        /// Component product picked in the lookup; its sale prices are copied into a new component
        /// row and its cost fields feed the suggested unit price.
        /// </summary>
        public produit Selectedcomposant { get; set; }
        /// <summary>
        /// Id of the picked component; btadd_Click does nothing while it is zero or less.
        /// </summary>
        public long Mycomposantid { get; set; }
        public bool ISNEWARTICLE { get; set; }
        public bool ISARTICLE { get; set; }
        /// <summary>
        /// True while the detail line is not in the database; the first successful write clears it,
        /// and the production-sheet actions return at once while it is set.
        /// </summary>
        public bool ISADD { get; set; }
        /// <summary>
        /// Product record behind Myproduitid; its sale tax rates (dcvente, fodecvente, tvavente)
        /// drive the sale price conversions and its tax fields are copied into a new detail line.
        /// </summary>
        private produit myprod;
        /// <summary>
        /// Id of the detail line being edited; zero or less means no line is stored yet, and the
        /// component, sheet and shortage queries all filter on it.
        /// </summary>
        private long detchiffrageid;
        /// <summary>
        /// Id of the costing the line belongs to, set once by the constructor.
        /// </summary>
        private long chiffrageid;

        /// <summary>
        /// Last detail row read without tracking; used to fill the cost, quantity and number
        /// editors.
        /// </summary>
        private detchiffrage detrow;
        /// <summary>
        /// Shortage rows of the production sheet, filled by remplirgridmanque and read by
        /// btachat_Click.
        /// </summary>
        public ObservableCollection<vdetficheprodchiffrage> Listemanques { get; set; }
        public ObservableCollection<vdetficheprodchiffrage> Listedetprods { get; set; }
        /// <summary>
        /// Component rows of the current line in priorite order; reorder numbers them by their
        /// position in this collection.
        /// </summary>
        public ObservableCollection<composantchiffrage> Listecomposants { get; set; }
        public ObservableCollection<detchiffrage> Listedetchiffrages { get; set; }
        /// <summary>
        /// Products offered in the component lookup; the reference-cell edit also searches it.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits { get; set; }
        public ObservableCollection<produit> LookUppfs { get; set; }
        #endregion
        #region Event Handling    
        /// <summary>
        /// Re-entrancy guard: while true the price editors' change handlers return at once, so
        /// loading values, or one handler writing another editor, does not start a chain of
        /// recalculations.
        /// </summary>
        private bool currentcalc;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for bindings; used by the mycontext and Etatficheprods setters.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
           
        }
        /// <summary>
        /// Costing record from the view model; supplies the number in the title, the site id for
        /// production sheets, and the business name and number for purchase proposals.
        /// </summary>
        private chiffrage Mychiffrage { get; set; }
        #region Constructors

        /// <summary>
        /// Fills the window for a stored line (_detid &gt; 0) or prepares a new one, then loads the
        /// component lookup and the grid. For a new line the number is newordre when positive, else
        /// the value already in the reference editor, else one more than the highest ordre of the
        /// costing: with lines numbered up to 4 it proposes 5, and with no lines it proposes 1. Any
        /// exception is swallowed, so a partly filled window can remain.
        /// </summary>
        private void loadinit(long _detid, int newordre=0)
        {
            try
            {
                detchiffrageid = _detid;
                // A positive id means an existing line is opened for editing; anything else
                // prepares an add.
                if (detchiffrageid > 0)
                {
                    ISADD = false;
                    // Suppresses the price handlers while the cost editors are filled below;
                    // cleared again at the end of the method.
                    this.currentcalc = true;
                    
                    // Existing line: load its stored row without tracking, then its product, and
                    // show the product label, the line number and the stored HT and TTC costs.
                    detrow = mydbinit.mycontext.detchiffrages.AsNoTracking().Where(x=>x.chiffrageid==chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                    this.Myproduitid = detrow.produitid;
                    this.myprod = mydbinit.mycontext.produits.AsNoTracking().Where(x => x.produitid == this.Myproduitid).FirstOrDefault();
                    this.txtpf.Text = myprod.produitlibelle;
                    this.txtreference.EditValue = myprod.ordre;
                    this.txtcout.Value = detrow.htachat;
                    this.txtcoutttc.Value = detrow.ttcachat;
                    Title = "Chiffrage N° " + Mychiffrage.chiffragenumero.ToString() + "  Armoire N° " + detrow.ordre.ToString();
                }
                else
                {

                    // Add mode: nothing is written yet; the product and detail line are created by
                    // the first add, copy or save.
                    ISADD = true;

                    int ordreligne = newordre > 0 ? newordre : (int)this.txtreference.Value; 
                     if(ordreligne<=0)
                    {
                        var dorw = mycontext.detchiffrages.AsNoTracking().Where(x=>x.chiffrageid==chiffrageid).OrderByDescending(x=>x.ordre).FirstOrDefault();
                        if(dorw != null)
                        {
                            ordreligne = dorw.ordre + 1;
                        }
                        else
                            ordreligne = 1;
                    }
                    this.txtreference.EditValue = ordreligne;
                    
                }
                // The lookup lists products that are not hidden, have typeproduitid 1 and are not
                // the line's own product, so an assembly cannot list itself as a component.
                this.LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo3(mydbinit.mycontext.produits.Where(x=>x.ismasque==false && x.typeproduitid==1 && x.produitid!=Myproduitid),null));
                this.lookproduct.ItemsSource = LookUpproduits;
                this.lookproduct.DisplayMember = "produitlibelle";
                                this.lookproduct.ValueMember = "produitid";
                // remplirgrid relies on detchiffrageid, Myproduitid and chiffrageid set above; for
                // a new line it binds an empty grid.
                remplirgrid();
              currentcalc = false;
            }
            catch(Exception ex)
            {

            }

        }
        /// <summary>
        /// Order matters: the controls must exist before loadinit writes them, and chiffrageid and
        /// Mychiffrage must be set before loadinit queries by costing id and builds the title.
        /// </summary>
        public chiffragecomposantView(chiffrageViewModel myfiche, long docid, long _detid)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                this.Myfichemodel = myfiche;
                this.chiffrageid = docid;
                this.Mychiffrage = myfiche.Entity;
                loadinit(_detid);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                this.currentcalc = false;
            }
        }
        /// <summary>
        /// Appends copies of the given component rows to the current line in one transaction, first
        /// creating the product and the detail line when in add mode, as btadd_Click does. Each
        /// copy keeps the quantity, prices and costs of its source and gets consecutive priorite
        /// values after the highest existing one: with a highest of 3, three copies get 4, 5 and 6.
        /// Returns without change on a null detail or an empty list; detch itself is only checked
        /// for null.
        /// </summary>
        public void Copyproduit(detchiffrage detch, ObservableCollection<composantchiffrage> lscomposant)
        {

            try
            {
                if (detch == null)
                    return;
                if (lscomposant == null || lscomposant.Count == 0)
                    return;
                try
                {
                        // Line quantity from the editor, with zero or less treated as 1; used only
                        // when a new detail line is created.
                        qtepf = this.txtqtepf.Value;
                        if (qtepf <= 0)
                            qtepf = 1;
                        // Saves the in-memory ids and mode so the catch can restore them if the
                        // transaction rolls back; otherwise the window would point at a product or
                        // line that was never committed.
                        var oldprodid = Myproduitid;
                        var oldprod = myprod;
                        var olddetid = detchiffrageid;
                        var oldisadd = ISADD;
                        using (var dbcontext = new departmentContext())
                        {
                            try
                            {
                                dbcontext.Database.BeginTransaction();
                                if (ISADD)
                                {
                                    // No product yet: create the assembled product with a code
                                    // from produit.Getcode, the label from the text box,
                                    // typeproduitid 3, and the tax family and sale rates of
                                    // mydbinit.mytaxefamille.
                                    if (Myproduitid == null)
                                    {
                                        var _code = produit.Getcode(dbcontext.produits.AsNoTracking(),  "", 0, 0, "", "", 0, "", 0, "");
                                        var fsa = dbcontext.produits.Add(new produit()
                                        {

                                            taxefamilleid = mydbinit.mytaxefamille.taxefamilleid,
                                            produitlibelle = txtpf.Text,
                                            produitcode = _code,
                                            typeproduitid = 3,
                                            tvavente = mydbinit.mytaxefamille.tvavente,
                                            dcvente = mydbinit.mytaxefamille.dcvente,

                                            fodecvente = mydbinit.mytaxefamille.fodecvente,

                                        });
                                        // SaveChanges inside the open transaction assigns the
                                        // generated id, which the detail line and component rows
                                        // need before the commit.
                                        dbcontext.SaveChanges();
                                        if (fsa != null)
                                        {
                                            this.Myproduitid = fsa.Entity.produitid;
                                            this.myprod = dbcontext.produits.Where(x => x.produitid == Myproduitid).FirstOrDefault();

                                        }
                                        else
                                        {
                                            DXMessageBox.Show("produit non Valide !");
                                            return;
                                        }

                                    }
                                    // No stored line yet: number it one past the highest ordre of
                                    // this costing, or 1 if it has none, and create it with the
                                    // product's tax family and sale rates.
                                    if (detchiffrageid <= 0)
                                    {
                                        var ordreligne = 0;
                                        var dorw = dbcontext.detchiffrages.Where(x => x.chiffrageid == chiffrageid).OrderByDescending(x => x.ordre).FirstOrDefault();
                                        if (dorw != null)
                                        {
                                            ordreligne = dorw.ordre + 1;
                                        }
                                        else
                                            ordreligne = 1;
                                        var dt = dbcontext.detchiffrages.Add(new detchiffrage()
                                        {
                                            taxefamilleid = myprod.taxefamilleid,
                                            qte = qtepf,
                                            tva = myprod.tvavente,
                                            taxe1 = myprod.dcvente,
                                            taxe2 = myprod.fodecvente,
                                            chiffrageid = chiffrageid,
                                            produitid = myprod.produitid,
                                            ordre=ordreligne
                                        });
                                        dbcontext.SaveChanges();
                                        if (dt != null)
                                            detchiffrageid = dt.Entity.detchiffrageid;
                                        else
                                        {
                                            DXMessageBox.Show("Ajout non Valide !");
                                            return;
                                        }

                                    }
                                    // From here on the window is editing a stored line.
                                    this.ISADD = false;
                                }
                                var nbre = 0;
                                // Highest priorite on the line, ties broken by the smallest id;
                                // the copies continue after it so they sort below the existing
                                // rows.
                                var last = dbcontext.composantchiffrages.Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).OrderByDescending(x => x.priorite).ThenBy(x => x.composantchiffrageid).FirstOrDefault();
                                if (last != null)
                                    nbre = last.priorite + 1;
                                // Copies carry the current line and product ids, not those of
                                // their source rows.
                                foreach(var item in lscomposant)
                                {



                                    dbcontext.composantchiffrages.Add(new composantchiffrage()
                                    {
                                        chiffrageid = this.chiffrageid,
                                        detchiffrageid = detchiffrageid,
                                        produitid = Myproduitid.Value,
                                        produitcmpid = item.produitcmpid,
                                        qte = item.qte,
                                        prixuht = item.prixuht,
                                        coutht = item.coutht,
                                        couthtnet = item.couthtnet,
                                        prixuvht = item.prixuvht,
                                        prixuvttc= item.prixuvttc,
                                        priorite = nbre
                                    });
                                    nbre++;
                                }
                            
                            // One SaveChanges for all copies, then commit, so a failure on any
                            // copy also rolls back the product and detail line created above.
                            dbcontext.SaveChanges();
                                dbcontext.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // Rollback path: restore the saved state so the window still
                                // describes what is in the database, then show the error.
                                this.Myproduitid = oldprodid;
                                this.myprod = oldprod;
                                this.detchiffrageid = olddetid;
                                this.ISADD = oldisadd;
                                dbcontext.Database.RollbackTransaction();
                                DXMessageBox.Show(ex.Message);
                                return;
                            }
                        }
                        // Reload from the database and reset the entry row for the next component.
                        remplirgrid();
                        this.lookproduct.SelectedIndex = -1;
                        this.txtqte.Value = 0.0m;
                        this.txtprixht.Value = 0.0m;
                }
                catch (Exception ex)
                {
                   
                }


            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Clears the price-handler guard on every exit path.
                this.currentcalc = false;
            }
        }
        /// <summary>
        /// Makes prr the assembled product of the line: stores it, shows its label, cout_revient as
        /// HT cost and ttc_achat as TTC cost, and sets the line quantity to 1. The guard flag keeps
        /// these assignments from recomputing sale prices. Does nothing on null.
        /// </summary>
        public void Setproduit(produit prr)
        {
            try
            {   if (prr == null)
                return;

            this.currentcalc = true;
                myprod = prr;
                
                    this.Myproduitid = prr.produitid;
                    this.txtpf.Text = myprod.produitlibelle;
                    this.txtcout.Value = myprod.cout_revient;
                    this.txtcoutttc.Value = myprod.ttc_achat;

                    this.txtqtepf.Value = 1;
                


            }
            catch (Exception ex)
            {


            }
            finally
            {
                this.currentcalc = false;
            }
        }
   
            /// <summary>
            /// Reloads the component grid for the current line from the database and refreshes the
            /// cost, quantity and number editors from the stored detail row. With no stored line it
            /// binds an empty collection. Each call replaces Listecomposants with a new collection;
            /// MyCurrentItem follows through the grid's current-item event.
            /// </summary>
            private void remplirgrid()
        {

            try
            {
                if (detchiffrageid <= 0)
                {
                    this.Listecomposants = new ObservableCollection<composantchiffrage>();
                    this.gridControl.ItemsSource = this.Listecomposants;
                    return;
                }
                this.Listecomposants = new ObservableCollection<composantchiffrage>(composantchiffrage.GetInfo(mydbinit.mycontext.composantchiffrages.AsNoTracking().Where(x => x.produitid == Myproduitid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid)).OrderBy(x => x.priorite));
                this.gridControl.ItemsSource = this.Listecomposants;


                // Editor values come from the stored row, so unsaved values in these editors are
                // overwritten by every reload.
                detrow = mycontext.detchiffrages.AsNoTracking().Where(x => x.produitid == Myproduitid && x.detchiffrageid == detchiffrageid && x.chiffrageid == chiffrageid).FirstOrDefault();
                if (detrow != null)
                {
                    this.txtcout.Value = detrow.htachat;
                    this.txtcoutttc.Value = detrow.ttcachat;
                    this.txtqtepf.Value = detrow.qte;
                    this.txtreference.EditValue = detrow.ordre;
                }
                // More than one row with priorite zero or below triggers reorder, which stores 0,
                // 1, 2, … in grid order and calls back into this method; afterwards at most one
                // row has priorite 0, so the next pass does not reorder again.
                if (Listecomposants.Any() && Listecomposants.Where(x => x.priorite <= 0).Count() > 1)
                {
                    reorder();
                }


            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Loads the production-sheet rows of this line from vdetficheprodchiffrages in priorite
        /// order, then shows the sheet's state label. Does nothing until the line is stored.
        /// </summary>
        private void remplirgridprod()
        {

            try
            {
                if (detchiffrageid <= 0)
                {
                    return;
                }
                this.Listedetprods = new ObservableCollection<vdetficheprodchiffrage>(mycontext.vdetficheprodchiffrages.AsNoTracking().Where(x => x.produitid == Myproduitid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).OrderBy(x => x.priorite));
                this.gridprod.ItemsSource = this.Listedetprods;

                reloadetatprod();
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Loads the sheet rows that count as shortages: qtemanque and qtedemande above zero and
        /// stock below the missing quantity. Example: qtedemande 10, qtemanque 4, qtestock 1
        /// qualifies; with qtestock 4 it does not.
        /// </summary>
        private void remplirgridmanque()
        {

            try
            {
                if (detchiffrageid <= 0)
                {
               
                    return;
                }
                this.Listemanques = new ObservableCollection<vdetficheprodchiffrage>(mycontext.vdetficheprodchiffrages.AsNoTracking().Where(x => x.produitid == Myproduitid && x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid 
                && x.qtemanque>0 && x.qtedemande > 0 && x.qtestock < x.qtemanque).OrderBy(x => x.priorite));
                this.gridmanque.ItemsSource = this.Listemanques;

               
            }
            catch (Exception ex)
            {

            }

        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Writes one edited cell of the component grid straight to the database, then reloads the
        /// grid when the value was accepted. Only the four columns named in the filter below are
        /// handled; others are left to the grid. Bad input sets e.IsValid to false so the grid
        /// keeps the cell in edit, while a failing update is rolled back without a message.
        /// </summary>
        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {

            try
            {
                if (e.Column.FieldName != "qte" && e.Column.FieldName != "produitcmp.reference" && e.Column.FieldName != "qteteste" && e.Column.FieldName != "prixuht")
                {
                    return;
                }
                bool recident = false;
                try
                {
                    // The in-memory row is updated alongside the database so the grid shows the
                    // new cost before the reload.
                    composantchiffrage rr = (composantchiffrage)e.Row;
              
                    if (e.Column.FieldName == "qte")
                    {
                        if (e.CellValue != null)
                        {
                            decimal _qte;
                            // IsValid needs a parsable value greater than 0. A rejected value is
                            // not written.
                            recident = Decimal.TryParse(e.Value.ToString(), out _qte);
                            e.IsValid = (recident && _qte > 0);
                            if (!e.IsValid)
                                return;
                            // coutht follows the quantity: qte 3 at prixuht 12.5 stores coutht
                            // 37.5.
                            var qte = Convert.ToDecimal(e.Value);

                            // ExecuteSqlRaw passes {0}, {1} and {2} as parameters, not as text
                            // pasted into the statement.
                            var _sql = "update composantchiffrages set qte={0},coutht={1} where composantchiffrageid={2}";

                            using (var dbcontext = new departmentContext())
                            {
                                try
                                {
                                    dbcontext.Database.BeginTransaction();
                                    dbcontext.Database.ExecuteSqlRaw(_sql, qte, qte * rr.prixuht, rr.composantchiffrageid);
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                }
                                rr.coutht = (qte * rr.prixuht);
                            }

                        }
                        else
                            e.IsValid = false;

                    }
                    else if (e.Column.FieldName == "produitcmp.reference")
                    {
                        if (e.CellValue != null)
                        {
                            // Reference edit: accepted when non-empty; the component is then
                            // swapped for the lookup product whose reference matches
                            // case-insensitively, other than the current component, and its cost
                            // is recalculated.
                            recident = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = (recident && e.Value.ToString().Length > 0);

                            var compid = rr.produitcmpid;
                            var reftext = e.Value.ToString().ToLower();
                            var pf = LookUpproduits.Where(x => x.produitid != compid && x.reference != null && x.reference.ToLower() == reftext).FirstOrDefault();

                            // With no matching product nothing is written, though a non-empty
                            // value still counts as valid and the grid is reloaded.
                            if (pf != null)
                            {
                                using (var dbcontext = new departmentContext())
                                {
                                    try
                                    {
                                        decimal cout = 0.0m;
                                        // Cost by mode: 0 uses pamp, 1 uses dernachat, each only
                                        // when positive; otherwise, and in any other mode,
                                        // ht_achat less remise_achat percent. Purchase duties
                                        // fodecachat + dcachat are then added as a percentage.
                                        // Example: pamp 100 with duties 1 and 1 gives 102; with
                                        // pamp 0, ht_achat 200 and remise_achat 10 it gives 200 ×
                                        // 0.9 × 1.02 = 183.6.
                                        if (mydbinit.modecout == 0) // pmp
                                        {
                                            cout = pf.pamp > 0 ? pf.pamp * (1 + ((pf.fodecachat + pf.dcachat) / 100)) :
                                                (pf.ht_achat * (1 - pf.remise_achat / 100) * (1 + (pf.fodecachat + pf.dcachat) / 100));
                                        }
                                        else if (mydbinit.modecout == 1) //dernier achat
                                        {
                                            cout = pf.dernachat > 0 ? pf.dernachat * (1 + ((pf.fodecachat + pf.dcachat) / 100)) :
                                                (pf.ht_achat * (1 - pf.remise_achat / 100) * (1 + (pf.fodecachat + pf.dcachat) / 100));

                                        }
                                        else
                                            cout = pf.ht_achat * (1 - pf.remise_achat / 100) * (1 + (pf.fodecachat + pf.dcachat) / 100);




                                        // Rounded to 3 decimals before it is stored and multiplied
                                        // by the quantity.
                                        cout = decimal.Round(cout, 3);
                                        var entity = dbcontext.composantchiffrages.Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid && x.composantchiffrageid == rr.composantchiffrageid).FirstOrDefault();
                                        if (entity != null)
                                        {
                                            // The transaction begins only once the row is found;
                                            // when it is missing nothing is written.
                                            dbcontext.Database.BeginTransaction();
                                            entity.produitcmpid = pf.produitid;
                                            entity.prixuht = cout;
                                            // Sale prices follow the new component's ht_vente and
                                            // ttc_vente; coutht is the new cost times the row's
                                            // stored quantity.
                                            entity.prixuvht = pf.ht_vente;
                                            entity.prixuvttc = pf.ttc_vente;
                                            entity.coutht = cout * (entity.qte);
                                            dbcontext.composantchiffrages.Attach(entity);
                                            dbcontext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                            dbcontext.SaveChanges();
                                            dbcontext.Database.CommitTransaction();
                                            // The in-memory row only gets the new component id;
                                            // prices appear after the reload below.
                                            rr.produitcmpid = pf.produitid;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        dbcontext.Database.RollbackTransaction();
                                    }
                                }
                            }

                        }
                        else
                            e.IsValid = false;
                    } else if (e.Column.FieldName == "qtevalide")
                    {
                        if (e.CellValue != null)
                        {
                            decimal _qte;
                            recident = Decimal.TryParse(e.CellValue.ToString(), out _qte);
                            e.IsValid = (recident && _qte > 0);
                            var qte = Convert.ToDecimal(e.Value);
                            var _sql = "update composantchiffrages set qtevalide={0} where composantchiffrageid={1}";

                            using (var dbcontext = new departmentContext())
                            {
                                try
                                {
                                    dbcontext.Database.BeginTransaction();
                                    dbcontext.Database.ExecuteSqlRaw(_sql, qte, rr.composantchiffrageid);
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                }
                                rr.coutht = (qte * rr.prixuht);
                            }

                        }
                        else
                            e.IsValid = false;
                    }
                    else if (e.Column.FieldName == "qteteste")
                    {
                        // qteteste is stored in its own column; the value must parse and be
                        // greater than zero.
                        if (e.CellValue != null)
                        {
                            decimal _qte;
                            recident = Decimal.TryParse(e.Value.ToString(), out _qte);
                            e.IsValid = (recident && _qte > 0);
                            if (!e.IsValid)
                                return;
                            var qte = Convert.ToDecimal(e.Value);
                            var _sql = "update composantchiffrages set qteteste={0} where composantchiffrageid={1}";

                            using (var dbcontext = new departmentContext())
                            {
                                try
                                {
                                    dbcontext.Database.BeginTransaction();
                                    dbcontext.Database.ExecuteSqlRaw(_sql, qte, rr.composantchiffrageid);
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                }
                                rr.coutht = (qte * rr.prixuht);
                            }

                        }
                        else
                            e.IsValid = false;
                    }
                    else if (e.Column.FieldName == "prixuht")
                    {
                        // Unit price: must parse and be positive; coutht is rewritten as price ×
                        // quantity, e.g. 4.25 × 8 = 34. This update also filters on chiffrageid.
                        if (e.CellValue != null)
                        {
                            decimal _prix;
                            recident = Decimal.TryParse(e.Value.ToString(), out _prix);
                            e.IsValid = (recident && _prix > 0);
                            if (!e.IsValid)
                                return;

                            decimal prix = Convert.ToDecimal(e.Value);
                            var coutht = prix * rr.qte;
                            var _sql = "update composantchiffrages set prixuht={0},coutht={1} where composantchiffrageid={2} and  chiffrageid={3}";

                            using (var dbcontext = new departmentContext())
                            {
                                try
                                {
                                    dbcontext.Database.BeginTransaction();
                                    dbcontext.Database.ExecuteSqlRaw(_sql, prix, coutht, rr.composantchiffrageid, chiffrageid);
                                    dbcontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbcontext.Database.RollbackTransaction();
                                }
                                rr.coutht = (prix * rr.qte);
                            }

                        }
                        else
                            e.IsValid = false;
                    }
                    // Reload after any accepted edit so derived values and order come from the
                    // database.
                    if (e.IsValid)
                    {
                        remplirgrid();
                       
                       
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
   
        
        #endregion

        #region private routine
        /// <summary>
        /// Window-level keys: Enter moves focus to the next control like Tab; Delete removes the
        /// focused component row; Escape clears the entry row and opens the lookup; F2 opens the
        /// product search.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if(e.Key==Key.Enter)
                {
                    var request = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(request);
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.Delete)
                {
                    var _composant = this.gridControl.CurrentItem as composantchiffrage;
                    // Delete does nothing unless a component row is current in the grid.
                    if (_composant == null)
                        return;
                    e.Handled = true;
                    int idx = this.TableView.FocusedRowHandle;

                    // Deletion is refused once a production sheet exists for this line, because
                    // its rows hold the composantchiffrageid of these components.
                    var fiche=mycontext.ficheprodchiffrages.AsNoTracking().Where(x=>x.detchiffrageid==detchiffrageid).FirstOrDefault();
                    if(fiche != null)
                    {
                        DXMessageBox.Show("Suppression impossible production en cours ");
                        return;
                    }
                    using (var dbcontext = new departmentContext())
                    {
                        try
                        {
                            dbcontext.Database.BeginTransaction();
                            dbcontext.Database.ExecuteSqlRaw("delete from composantchiffrages  where composantchiffrageid={0} ", _composant.composantchiffrageid);
                            dbcontext.Database.CommitTransaction();
                            remplirgrid();
                            // After the reload, focus returns to the same row position in the
                            // grid.
                            if (idx >= 0)
                                this.TableView.FocusedRowHandle = idx;
                        }
                        catch (Exception ex)
                        {
                            dbcontext.Database.RollbackTransaction();
                        }
                    }
                
                        return;
                }
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    focusnewrow();
                    this.lookproduct.IsPopupOpen = true;
                    return;
                }
                if(e.Key==Key.F2)
                {
                    e.Handled = true;
                    Search();
                    return;
                }

            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// For an existing line the entry row is reset and the component lookup focused when the
        /// window opens; a new line does nothing here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ISADD)
                    focusnewrow();
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Writes each row's position in Listecomposants (0, 1, 2, …) as its priorite in one
        /// transaction, then reloads. The up and down buttons reorder by moving rows in the
        /// collection before calling this. On failure the transaction is rolled back, the error is
        /// shown and the grid is not reloaded.
        /// </summary>
        private void reorder()
        {
            try
            {

                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        int i = 0;
                        dbcontext.Database.BeginTransaction();

                        foreach (var m in Listecomposants)
                        {

                            dbcontext.Database.ExecuteSqlRaw("update composantchiffrages set priorite={0} where composantchiffrageid={1} ", i, m.composantchiffrageid);
                            i++;
                        }
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        dbcontext.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
                remplirgrid();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Moves the current row one place up: a row at index 2 moves to 1, reorder stores
        /// priorites 0..n-1 in the new order, and focus follows to index 1. Does nothing for the
        /// first row or when no row is current.
        /// </summary>
        private void btup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null)
                    return;
                var index = Listecomposants.IndexOf(MyCurrentItem);
                if (index <= 0)
                    return;
                var newidx = index -1;
               
                Listecomposants.Move(index, index -1);
                reorder();
                gridControl.UnselectAll();
                gridControl.View.FocusedRowHandle = newidx;
                gridControl.SelectItem(newidx);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Mirror of btup_Click one place down; does nothing for the last row or when no row is
        /// current.
        /// </summary>
        private void btdown_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                if (MyCurrentItem == null)
                    return;
                var index = Listecomposants.IndexOf(MyCurrentItem);
                if (index < 0 || index >= Listecomposants.Count - 1)
                    return;
                var newidx = index + 1;

                Listecomposants.Move(index, index + 1);
                reorder();
                gridControl.UnselectAll();
                gridControl.View.FocusedRowHandle = newidx;
                gridControl.SelectItem(newidx);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// After confirmation, writes the line's cost, margin and sale prices into the assembled
        /// product, and writes each component's unit cost back into its product as ht_achat and
        /// prix_revient with remise_achat 0. ttc_achat adds purchase duties and VAT: prixuht 100,
        /// duties 2 and tvaachat 19 give 100 × 1.02 × 1.19 = 121.38. Does nothing when the cost is
        /// zero or less.
        /// </summary>
        private void btsavecout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtcout.Value <= 0)
                    return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer Cout dans fiche produit" , MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                var ht=txtcout.Value;
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        dbcontext.Database.BeginTransaction();
                        // Assembled product first, then every component product, all in the one
                        // transaction; an error rolls all of them back without a message.
                        dbcontext.Database.ExecuteSqlRaw("update  produits set cout_revient={0},prix_revient={1},pmarge={2},ht_vente={3},ttc_vente={4}  where produitid={5} ", ht, ht, this.txtmarge.Value, this.txtventeht.Value, this.txtventettc.Value, Myproduitid);
                        //update composantchiffrage produit
                        foreach (var m in Listecomposants)
                        {
                            var ttcachat = m.prixuht * (1 + (m.produitcmp.dcachat + m.produitcmp.fodecachat) / 100) * (1 + (m.produitcmp.tvaachat / 100));
                            dbcontext.Database.ExecuteSqlRaw("update  produits set ht_achat={0},remise_achat=0,prix_revient={1},ttc_achat={2} where produitid={3} ", m.prixuht, m.prixuht, ttcachat, m.produitcmpid);

                        }


                        dbcontext.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        dbcontext.Database.RollbackTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }

    #endregion

        /// <summary>
        /// Shared context for reads, created on first use and kept for the window's life; the
        /// queries through it in this class use AsNoTracking.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }
        private departmentContext _context;
        /// <summary>
        /// Line quantity taken from txtqtepf when saving, with zero or less replaced by 1.
        /// </summary>
        private decimal qtepf { get; set; }
        /// <summary>
        /// Adds the picked component to the line. Requires a product label, a positive quantity and
        /// a picked component, and refuses a component already on a stored line. In add mode the
        /// first call creates the product and the detail line in the same transaction, so a failure
        /// leaves no component without its line. The new row gets the next priorite and coutht =
        /// unit price × quantity, e.g. 12.5 × 4 = 50.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (string.IsNullOrEmpty(this.txtpf.Text))
                {
                    DXMessageBox.Show("Libelle Produit Vide !");
                    return;
                }
                if (this.txtqte.Value <= 0)
                {
                    DXMessageBox.Show("Qte non valide");
                    return;
                }

                if (Mycomposantid <= 0)
                    return;
                if (Selectedcomposant == null)
                    return;
                var totalht = this.txtprixht.Value * this.txtqte.Value;

                qtepf = this.txtqtepf.Value;
                if (qtepf <= 0)
                    qtepf = 1;
                // The duplicate check runs only on a stored line; a line in creation has no rows
                // to clash with.
                if(detchiffrageid>0)
                {
                    var existart = mycontext.composantchiffrages.AsNoTracking().Where(x => x.chiffrageid==chiffrageid && x.detchiffrageid == detchiffrageid
                    && x.produitcmpid==Mycomposantid
                    ).FirstOrDefault();
                    if (existart != null)
                    {
                        DXMessageBox.Show("Composant existe déja");
                        return;
                    }

                }
                var oldprodid = Myproduitid;
                var oldprod = myprod;
                var olddetid = detchiffrageid;
                var oldisadd = ISADD;
                using (var dbcontext = new departmentContext())
                {
                    try
                    {   
                        var nbre = 0;
                        // Next priorite: one past the highest on the line, 0 for the first row.
                        var last= dbcontext.composantchiffrages.Where(x => x.chiffrageid==chiffrageid && x.detchiffrageid==detchiffrageid).OrderByDescending(x => x.priorite).ThenBy(x => x.composantchiffrageid).FirstOrDefault();
                        if(last != null)
                        nbre = last.priorite + 1;
                        // Line number from the reference editor; for a line not yet stored, 0 or
                        // less means one past the highest existing number, and an explicit number
                        // already used in the costing is refused before any write.
                        int ordreligne = (int)this.txtreference.Value;
                        if (ISADD && detchiffrageid <= 0)
                        {
                            if (ordreligne <= 0)
                            {
                                var dorw = dbcontext.detchiffrages.Where(x => x.chiffrageid == chiffrageid).OrderByDescending(x => x.ordre).FirstOrDefault();
                                if (dorw != null)
                                {
                                    ordreligne = dorw.ordre + 1;
                                }
                                else
                                    ordreligne = 1;

                            }
                            else
                            {
                                var rr = dbcontext.detchiffrages.Where(x => x.chiffrageid == chiffrageid && x.ordre == ordreligne).FirstOrDefault();
                                if (rr != null)
                                {
                                    DXMessageBox.Show("Numero existe déja");
                                    return;
                                }
                            }
                        }

                        // All writes from here share one transaction; the checks above run outside
                        // it.
                        dbcontext.Database.BeginTransaction();
                        if (ISADD)
                        {
                            if (detchiffrageid <= 0 && ordreligne <= 0)
                            {
                                ordreligne = mycalcul.Count(dbcontext.detchiffrages.Where(x => x.chiffrageid == chiffrageid))+ 1;

                            }
                            // No product yet: create it as in Copyproduit, also storing the
                            // reference editor's text as its reference.
                            if (Myproduitid == null)
                            {
                                var _code = produit.Getcode(dbcontext.produits.AsNoTracking(),  "", 0, 0, "", "", 0, "", 0, "");

                                var fsa = dbcontext.produits.Add(new produit()
                                {

                                    taxefamilleid = mydbinit.mytaxefamille.taxefamilleid,
                                    produitlibelle = txtpf.Text,
                                    reference=txtreference.Text,
                                    produitcode = _code,
                                    typeproduitid = 3,
                                    tvavente = mydbinit.mytaxefamille.tvavente,
                                    dcvente = mydbinit.mytaxefamille.dcvente,

                                    fodecvente = mydbinit.mytaxefamille.fodecvente,

                                });
                                dbcontext.SaveChanges();
                                if (fsa != null)
                                {
                                    this.Myproduitid = fsa.Entity.produitid;
                                    this.myprod = dbcontext.produits.Where(x => x.produitid == Myproduitid).FirstOrDefault();

                                }
                                else
                                {
                                    DXMessageBox.Show("produit non Valide !");
                                    return;
                                }

                            }
                            // No stored line yet: create it with the product's tax family, sale
                            // rates, quantity qtepf and the number chosen above.
                            if (detchiffrageid <= 0)
                            {
                                var dt = dbcontext.detchiffrages.Add(new detchiffrage()
                                {
                                    taxefamilleid = myprod.taxefamilleid,
                                    qte = qtepf,
                                    tva = myprod.tvavente,
                                    taxe1 = myprod.dcvente,
                                    taxe2 = myprod.fodecvente,
                                    chiffrageid = chiffrageid,
                                    produitid = myprod.produitid,
                                    ordre = ordreligne
                                });
                                dbcontext.SaveChanges();
                                if (dt != null)
                                    detchiffrageid = dt.Entity.detchiffrageid;
                                else
                                {
                                    DXMessageBox.Show("Ajout non Valide !");
                                    return;
                                }

                            }
                            this.ISADD = false;
                        }

                        
                        dbcontext.composantchiffrages.Add(new composantchiffrage()
                        {
                            chiffrageid = this.chiffrageid,
                            detchiffrageid = detchiffrageid,
                            produitid = Myproduitid.Value,
                            produitcmpid = Mycomposantid,
                            qte = this.txtqte.Value,
                            prixuht = txtprixht.Value,
                            coutht = totalht,
                            prixuvht= Selectedcomposant.ht_vente,
                            prixuvttc=Selectedcomposant.ttc_vente,
                            priorite=nbre
                        });
                        // Product, line and component commit together; the catch restores the
                        // window state as it was before.
                        dbcontext.SaveChanges();
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        this.Myproduitid = oldprodid;
                        this.myprod = oldprod;
                        this.detchiffrageid = olddetid;
                        this.ISADD = oldisadd;
                        dbcontext.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
                // Clears the entry row; the finally block reopens the lookup popup so the next
                // component can be picked at once, also after errors.
                remplirgrid();
                this.lookproduct.SelectedIndex = -1;
                this.txtqte.Value = 0.0m;
                this.lookproduct.Focus();
            }
            catch (Exception ex)
            {
                this.lookproduct.Focus();
            }
            finally
            {
                this.lookproduct.IsPopupOpen = true;
            }
        }
        /// <summary>
        /// Resets the entry row (no component, quantity 0) and focuses the component lookup.
        /// </summary>
        private void focusnewrow()
        {
            try
            {
                this.lookproduct.SelectedIndex = -1;
                this.txtqte.Value=0.0m;
                this.lookproduct.Focus();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Deletes the current component after confirmation; refused when a production sheet exists
        /// for the line.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (MyCurrentItem == null)
                    return;

                var fiche = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (fiche != null)
                {
                    DXMessageBox.Show("Suppression impossible production en cours ");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        dbcontext.Database.BeginTransaction();
                        dbcontext.Database.ExecuteSqlRaw("delete from composantchiffrages  where composantchiffrageid={0} ", MyCurrentItem.composantchiffrageid);
                        dbcontext.Database.CommitTransaction();
                        remplirgrid();
                    }
                    catch (Exception ex)
                    {
                        dbcontext.Database.RollbackTransaction();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void gridControl_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Tracks the grid's current row in MyCurrentItem, null when there is none or it is not a
        /// component row.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
                {
                if (this.gridControl.CurrentItem != null)
                {
                    this.MyCurrentItem = this.gridControl.CurrentItem as composantchiffrage;
                }
                else
                    this.MyCurrentItem = null;
            }
            catch(Exception ex)
            {
              
            }
        }

        /// <summary>
        /// Suggests a unit price for the picked component with the same cost-mode rule as the
        /// reference edit: mode 0 pamp, mode 1 dernachat, each only when positive, else ht_achat
        /// net of remise_achat, then plus fodecachat + dcachat percent, rounded to 3 decimals.
        /// Reads Selectedcomposant, so that property must already reflect the new selection.
        /// </summary>
        private void lookproduct_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {

                if (this.lookproduct.SelectedIndex < 0)
                    return;
                if (this.lookproduct.SelectedItem != null)
                {

                    decimal cout = 0.0m;
                    if (mydbinit.modecout == 0) //pmp
                    {
                        cout = Selectedcomposant.pamp > 0 ? Selectedcomposant.pamp * (1 + ((Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100)) :
                            (Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100) * (1 + (Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100));
                    }
                    else if (mydbinit.modecout == 1) //dernier achat
                    {
                        cout = Selectedcomposant.dernachat > 0 ? Selectedcomposant.dernachat * (1 + ((Selectedcomposant.fodecachat+Selectedcomposant.dcachat) / 100)) :
                            (Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100) * (1 + (Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100));

                    }
                    else
                        cout = Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100) * (1 + (Selectedcomposant.fodecachat + Selectedcomposant.dcachat) / 100);


                  

                    cout = decimal.Round(cout, 3);
                    this.txtprixht.Value = cout;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// HT sale = cost × (1 + margin/100), then TTC = HT × (1 + (dcvente + fodecvente)/100) × (1
        /// + tvavente/100). Example: cost 100 and margin 25 give 125; with taxes 1 and VAT 19, TTC
        /// is 125 × 1.01 × 1.19 = 150.2375. The guard keeps the HT and TTC handlers from
        /// recomputing in return. With myprod null the TTC step throws and the catch clears the
        /// guard.
        /// </summary>
        private void txtcout_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                txtventeht.Value = txtcout.Value * (1 + txtmarge.Value / 100);
                txtventettc.Value = txtventeht.Value * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + (myprod.tvavente / 100));
                currentcalc = false;

            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// Same computation as txtcout_EditValueChanged, started from a changed margin.
        /// </summary>
        private void txtmarge_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                txtventeht.Value = txtcout.Value * (1 + txtmarge.Value / 100);
                txtventettc.Value = txtventeht.Value * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + (myprod.tvavente / 100));
                currentcalc = false;

            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// From a typed HT sale price: recompute TTC and derive the margin as (HT − cost)/cost ×
        /// 100, so HT 125 over cost 100 gives 25. With a cost of 0 the margin is set to 0 instead
        /// of dividing by zero.
        /// </summary>
        private void txtventeht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                txtventettc.Value = txtventeht.Value * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + (myprod.tvavente / 100));
                var _m = txtcout.Value>0?((txtventeht.Value-txtcout.Value)/txtcout.Value*100):0;
                txtmarge.Value = _m;


                currentcalc = false;

            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }
        /// <summary>
        /// Inverse of the TTC formula: HT = TTC / ((1 + (dcvente + fodecvente)/100) × (1 +
        /// tvavente/100)), so 150.2375 / (1.01 × 1.19) = 125; the margin is then derived as in the
        /// HT handler.
        /// </summary>
        private void txtventettc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc)
                    return;
                currentcalc = true;
                
                txtventeht.Value= txtventettc.Value/((1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + (myprod.tvavente / 100)));
                var _m = txtcout.Value>0?((txtventeht.Value-txtcout.Value) / txtcout.Value * 100):0;
                txtmarge.Value = _m;


                currentcalc = false;

            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }
        /// <summary>
        /// Prints the composition of the line with the current sale prices and cost; differs from
        /// btprintcmp2_Click only in the last argument, false here.
        /// </summary>
        private void btprintcmp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.Printcompositionchiffrage(myprod, Listecomposants, 0, this.txtventeht.Value, this.txtventettc.Value, this.txtcout.Value,null, this.detchiffrageid,this.chiffrageid,false);
            }
            catch (Exception ex)
            {

            }
        }

        private void lookpf_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

        }

        private void txtqte_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void txtqtepf_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Opens the product assignment dialog, passing this window, only while the line is not
        /// stored; once the line exists this button does nothing.
        /// </summary>
        private void btaddprod_Click(object sender, RoutedEventArgs e)
        {
            try

            {
                if (detchiffrageid > 0)
                    return;
                var wpp = new affectpfchiffrageeView(this);
                    wpp.ShowDialog();
                return;



            }
            catch (Exception ex)
            {

            }


        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// After confirmation, recomputes every component's unit cost from its product with the
        /// cost-mode rule and stores prixuht and coutht, both rounded to 3 decimals: cost 102 at
        /// quantity 3 stores 306. All rows are updated in one transaction, so on error none are.
        /// The grid is then reloaded.
        /// </summary>
        private void btupdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez Vous mettre à jour les prixs des composants", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                using (var dbcontext = new departmentContext())
                {
                    try
                    
                    {
                        // The rows are read through this context only to compute values; the
                        // updates themselves go through raw SQL.
                        var ls=composantchiffrage.GetInfo( dbcontext.composantchiffrages.Where(x=>x.produitid==Myproduitid && x.chiffrageid==chiffrageid && x.detchiffrageid==detchiffrageid)).OrderBy(x=>x.priorite).ToList();
                        if(ls.Any())
                        {
                            dbcontext.Database.BeginTransaction();
                            foreach(var m in ls)
                            {
                        decimal cout = 0.0m;
                        if (mydbinit.modecout == 0) //pmp
                        {
                            cout = m.produitcmp.pamp > 0 ? m.produitcmp.pamp * (1 + ((m.produitcmp.fodecachat + m.produitcmp.dcachat) / 100)) :
                                (m.produitcmp.ht_achat * (1 - m.produitcmp.remise_achat / 100) * (1 + (m.produitcmp.fodecachat + m.produitcmp.dcachat) / 100));
                        }
                        else if (mydbinit.modecout == 1) //dernier achat
                        {
                            cout = m.produitcmp.dernachat > 0 ? m.produitcmp.dernachat * (1 + ((m.produitcmp.fodecachat + m.produitcmp.dcachat) / 100)) :
                                (m.produitcmp.ht_achat * (1 - m.produitcmp.remise_achat / 100) * (1 + (m.produitcmp.fodecachat + m.produitcmp.dcachat) / 100));

                        }
                        else
                            cout = m.produitcmp.ht_achat * (1 - m.produitcmp.remise_achat / 100) * (1 + (m.produitcmp.fodecachat + m.produitcmp.dcachat) / 100);




                        cout = decimal.Round(cout, 3);
                        var totalht = decimal.Round(cout * m.qte, 3);

                                dbcontext.Database.ExecuteSqlRaw("update composantchiffrages set prixuht={0},coutht={1} where composantchiffrageid={2}", cout, totalht, m.composantchiffrageid);

                            }
                            dbcontext.Database.CommitTransaction();
                        }

                    }
                    catch (Exception ex)
                    {
                        dbcontext.Database.RollbackTransaction();
                    }
                }
                remplirgrid();

            }
            catch (Exception ex)
            {

            }
        }

        #region btcopyprod_Click
        /// <summary>
        /// Opens the clone dialog modally with the costing record and this window.
        /// </summary>
        private void btcopyprod_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                var wpp = new clonechiffrageView(Myfichemodel.Entity, this);
                wpp.Closed += Wpp_Closed;
                wpp.ShowDialog();


            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        private void Wpp_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hands the exporter the component grid and a list of its visible columns, each as field
        /// name and header text.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var wpp = new exportinfo("composantchiffrage");
                var s1 = this.gridControl;
                var coll = TableView.VisibleColumns;

                List<exportdata> lscol = new List<exportdata>();
                foreach (var m in coll)
                {
                    lscol.Add(new exportdata()
                    {
                        colonne = m.FieldName,
                        libelle = m.Header.ToString()
                    });
                }
                wpp.gridControl2.ItemsSource = lscol;
                wpp.gridcontrolfinal = s1;
                wpp.Show();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Grid-level copy of the Delete, Escape and F2 handling in Window_KeyDown; Enter is not
        /// handled here.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var __view = (DevExpress.Xpf.Grid.GridControl)sender;

                if (e.Key == Key.Delete)
                {

                    var _composant = this.gridControl.CurrentItem as composantchiffrage;
                    if (_composant == null)
                        return;
                    e.Handled = true;
                    int idx = this.TableView.FocusedRowHandle;

                    var fiche = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.detchiffrageid == detchiffrageid).FirstOrDefault();
                    if (fiche != null)
                    {
                        DXMessageBox.Show("Suppression impossible production en cours ");
                        return;
                    }
                    using (var dbcontext = new departmentContext())
                    {
                        try
                        {
                            dbcontext.Database.BeginTransaction();
                            dbcontext.Database.ExecuteSqlRaw("delete from composantchiffrages  where composantchiffrageid={0} ", _composant.composantchiffrageid);
                            dbcontext.Database.CommitTransaction();
                            remplirgrid();

                            if (idx >= 0)
                                this.TableView.FocusedRowHandle = idx;

                        }
                        catch (Exception ex)
                        {
                            dbcontext.Database.RollbackTransaction();
                        }

                    }
                    return;
                }
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    focusnewrow();
                    this.lookproduct.IsPopupOpen = true;
                    return;
                }
                if (e.Key == Key.F2)
                {
                    e.Handled = true;
                    Search();
                    return;
                }

            }
            catch (Exception ex)
            {

            }
        }
        private long? Ancienprodid { get; set; }
        private composantchiffrage AncienSelect { get; set; }


        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
             

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Edition_Closed(object sender, EventArgs e)
        {
            try
            {

            }
            finally
            {
                AncienSelect = null;
            }
        }

        private void btconfimer_Click(object sender, RoutedEventArgs e)
        {

        }

        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
        }

        private void TableView_RowEditStarted(object sender, DevExpress.Xpf.Grid.RowEditStartedEventArgs e)
        {

        }

        /// <summary>
        /// Rows whose etatchiffrageid is 2 cannot be edited: the grid edit is cancelled before it
        /// starts.
        /// </summary>
        private void TableView_RowEditStarting(object sender, DevExpress.Xpf.Grid.RowEditStartingEventArgs e)
        {
            try
            {
                var r = (composantchiffrage)e.Row;
                if (r != null)
                {

                    if (r.etatchiffrageid == 2)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Prints the production sheet of the line, creating it first from the current components
        /// when none exists. Does nothing in add mode.
        /// </summary>
        private void printficheprod()
        {
            try
            {
                if (ISADD)
                    return;
                var fiche=  mycontext.ficheprodchiffrages.AsNoTracking().Where(x=>x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if(fiche != null)
                {
                    mycalcul.Printficheprodchiffrage(fiche,"ficheprodchiffrage");
                    return;
                }
                else
                {
                    createficheprod();
                    // Re-read after creation; createficheprod swallows its errors, so when it
                    // fails there is still no sheet and nothing is printed.
                    fiche = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                    if (fiche != null)
                    {
                        mycalcul.Printficheprodchiffrage(fiche, "ficheprodchiffrage");
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }

        private void btprintfichprod_Click(object sender, RoutedEventArgs e)
        {
            try

            {
                printficheprod();

            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Same as btprintcmp_Click with the last argument true.
        /// </summary>
        private void btprintcmp2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mycalcul.Printcompositionchiffrage(myprod, Listecomposants, 0, this.txtventeht.Value, this.txtventettc.Value, this.txtcout.Value, null, this.detchiffrageid,this.chiffrageid, true);
            }
            catch (Exception ex)
            {

            }
        }

        private void btcreerprod_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Switches to the production-sheet tab; the tab's selection handler creates and loads the
        /// sheet.
        /// </summary>
        private void btficheprod_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ISADD)
                    return;
                dxtab1.SelectedIndex = 1;
            }
            catch (Exception ex)
            {

            }
        }

        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        #region createfiche
        /// <summary>
        /// Creates the production sheet of the line in one transaction: a header numbered by
        /// ficheprodchiffrage.Getnumber for the current year, state 1, the line quantity and the
        /// costing's site, then one detail row per component in Listecomposants carrying its
        /// quantity as qtechiffre, its prices and its priorite. It copies the in-memory list, so
        /// the grid must be current when it runs. Errors roll back and are swallowed.
        /// </summary>
        private void createficheprod()
        {
            try
            {
            
             
                ficheprodchiffrage _entity = null;
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        // The number is read before the transaction begins.
                        long idd = ficheprodchiffrage.Getnumber(dbcontext.ficheprodchiffrages, DateTime.Now.Year);
                        dbcontext.Database.BeginTransaction();
                        var fA = dbcontext.ficheprodchiffrages.Add(new ficheprodchiffrage()
                        {
                            chiffrageid = chiffrageid,
                            detchiffrageid = detchiffrageid,
                            produitid = Myproduitid.Value,
                            qte = txtqtepf.Value,
                            etatficheprodid = 1,
                            siteid=Mychiffrage.siteid,
                            ficheprodnumero=idd
                        });

                        dbcontext.SaveChanges();
                        if (fA != null)
                        {
                            _entity = fA.Entity;


                            foreach(var m in this.Listecomposants)
                            {
                                dbcontext.detficheprodchiffrages.Add(new detficheprodchiffrage()
                                {
                                    ficheprodchiffrageid = _entity.ficheprodchiffrageid,
                                    chiffrageid = chiffrageid,
                                    detchiffrageid = detchiffrageid,
                                    composantchiffrageid = m.composantchiffrageid,
                                    produitid = m.produitid,
                                    produitcmpid = m.produitcmpid,
                                    qtechiffre=m.qte,
                                    prixuht = m.prixuht,
                                    prixuvht = m.prixuvht,
                                    prixuvttc = m.prixuvttc,
                                    priorite=m.priorite,
                                    siteid=Mychiffrage.siteid
                                });
                            }


                            dbcontext.SaveChanges();
                        }



                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        dbcontext.Database.RollbackTransaction();

                    }
                }

            

            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Tab 0 reloads the components; tabs 1 and 2 create the production sheet on first visit,
        /// then load the sheet rows or the shortages. Ignored while the line is not stored.
        /// </summary>
        private void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
                if (ISADD)
                    return;
                var ss = dxtab1.SelectedIndex;
                if (ss <= 0)
                {
                    remplirgrid();
                }else if(ss==1)
                {
                    var isexist = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                    if (isexist == null)
                    {
                        createficheprod();
                    }
                    remplirgridprod();
                }
                else if (ss == 2)
                {
                    var isexist = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                    if (isexist != null)
                    {
                        remplirgridmanque();
                    }
                    else
                    {
                        createficheprod();
                        remplirgridmanque();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btprintprod_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                printficheprod();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Prints the exit request from an existing production sheet; nothing happens when there is
        /// no sheet or in add mode.
        /// </summary>
        private void btprintordre2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(ISADD)
                    return;
                var fiche = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (fiche != null)
                {
                    mycalcul.Printficheprodchiffrage(fiche, "demandesortiechiffrage");
                   
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btexportprod_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                var wpp = new exportinfo("ficheprodchiffrage");
                var s1 = this.gridprod;
                var coll = this.TableViewprod.VisibleColumns;

                List<exportdata> lscol = new List<exportdata>();
                foreach (var m in coll)
                {
                    lscol.Add(new exportdata()
                    {
                        colonne = m.FieldName,
                        libelle = m.Header.ToString()
                    });
                }
                wpp.gridControl2.ItemsSource = lscol;
                wpp.gridcontrolfinal = s1;
                wpp.Show();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints the shortage list, only when a sheet exists and the line is stored.
        /// </summary>
        private void btprintmanque_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ISADD)
                    return;
                var fiche = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (fiche != null)
                {
                    mycalcul.Printficheprodchiffrage(fiche, "listemanquechiffrage");
                }
            }catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// After confirmation, turns each shortage row into a purchase proposal for the missing
        /// quantity, unless a proposal for the same component and sheet row already exists, so
        /// running it twice adds nothing new. The description names the assembled product's code
        /// and label, and the costing's business name and number are copied. Requires a stored line
        /// and an existing sheet.
        /// </summary>
        private void btachat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ISADD)
                    return;
                var isexist = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (isexist != null)
                {
                    try
                    {
                        if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer proposition achat", MessageBoxButton.YesNo) == MessageBoxResult.No)
                            return;

                        using (var dbcontext = new departmentContext())
                        {
                            try
                            {
                                dbcontext.Database.BeginTransaction();

                                // Works from the list loaded on the shortage tab, or loaded here if
                                // that tab has not been opened.
                                if (this.Listemanques == null)
                                    remplirgridmanque();
                                foreach (var item in this.Listemanques)
                                {
                                    // Duplicate key: component product plus sheet row.
                                    var detche = dbcontext.propositionachats.Where(x => x.produitid == item.produitcmpid && x.detficheprodchiffrageid == item.detficheprodchiffrageid).FirstOrDefault();
                                    if (detche == null)
                                    {
                                        var dsc = "Armoire " + myprod.produitcode + "  " + myprod.produitlibelle;
                                        dbcontext.propositionachats.Add(new propositionachat()
                                        {
                                            produitid = item.produitcmpid,
                                            qtedemande = item.qtemanque,

                                            description = dsc,
                                            detficheprodchiffrageid = item.detficheprodchiffrageid,
                                            affairelibelle= Mychiffrage.nomaffaire,
                                            chiffragenumero= Mychiffrage.chiffragenumero
                                        });
                                    }

                                }
                                // One SaveChanges for all new proposals, then commit; an error
                                // rolls them all back without a message.
                                dbcontext.SaveChanges();
                                dbcontext.Database.CommitTransaction();

                            }
                            catch (Exception ex)
                            {
                                dbcontext.Database.RollbackTransaction();
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }catch(Exception ex)
            {

            }
        }

        private void btexportmanque_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                var wpp = new exportinfo("listemanque");
                var s1 = this.gridmanque;
                var coll = this.TableViewmanque.VisibleColumns;

                List<exportdata> lscol = new List<exportdata>();
                foreach (var m in coll)
                {
                    lscol.Add(new exportdata()
                    {
                        colonne = m.FieldName,
                        libelle = m.Header.ToString()
                    });
                }
                wpp.gridControl2.ItemsSource = lscol;
                wpp.gridcontrolfinal = s1;
                wpp.Show();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void btupdateqteprod_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Remembers the lookup's search text across popups: hooks the inner editor of the search
        /// box and, if an earlier search was typed, puts it back.
        /// </summary>
        private void lookproduct_PopupOpened(object sender, RoutedEventArgs e)
        {
            try
            {

                var searchControl =  (sender as DevExpress.Xpf.Grid.LookUp.LookUpEdit).GetGridControl().View.SearchControl as DevExpress.Xpf.Grid.GridSearchControl;
                (DevExpress.Xpf.Core.Native.LayoutHelper.FindElementByName(searchControl, "PART_Editor") as TextBox).TextChanged += Tb_TextChanged;
                if (!string.IsNullOrEmpty(lastsearchtxt))
                    searchControl.SearchText = lastsearchtxt;
            }
            catch (Exception ex)
            {

            }
        }

        private string lastsearchtxt { get; set; }
        private void Tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var txt = (sender as System.Windows.Controls.TextBox).Text;
                // Keeps the last non-empty text, ignoring the placeholder "Search", so clearing
                // the box does not lose the remembered search.
                this.lastsearchtxt = (txt != null && !string.IsNullOrEmpty(txt)) && txt != "Search" ? txt : lastsearchtxt;
            }
            catch (Exception ex)
            {

            }
        }

        private void lookproduct_PopupClosed(object sender, DevExpress.Xpf.Editors.ClosePopupEventArgs e)
        {

        }

        #region Search
        /// <summary>
        /// Opens the product finder; its Closed handler applies the chosen product.
        /// </summary>
        private void Search()
        {
            try
            {

                var produit = new produitfindView();
                produit.Closed += Produitfind_Closed;
                mydbinit.Showwindow(produit);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Produitfind_Closed(object sender, EventArgs e)
        {
            try

            {
                var view = sender as produitfindView;
               

                // A null dialog result counts as false, so closing the finder without choosing
                // changes nothing.
                if (view.DialogResult.GetValueOrDefault())
                {
                    setproduct(view.SelectedProduct);
                  
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Selects a product in the component lookup from either a long id or any object with a
        /// produitid member, read through dynamic. When a value is set, focus moves to the price
        /// editor; otherwise the lookup is focused and reopened.
        /// </summary>
        public void setproduct(object prodselected)
        {
            try
            {
                if (prodselected is long)
                {
                    this.lookproduct.EditValue = prodselected.ToString();
                }
                else this.lookproduct.EditValue = ((dynamic)prodselected).produitid.ToString();
                if (this.lookproduct.EditValue != null)
                {
                    this.txtprixht.Focus();
                }
                else
                {
                    this.lookproduct.Focus();
                    this.lookproduct.IsPopupOpen = true;
                }
                return;
            }
            catch (Exception ex)
            {

            }


        }

        #endregion

        private void btsearch_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void btsearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Search();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Production-sheet states, read from the database on first use and cached.
        /// </summary>
        public List<etatficheprod> Etatficheprods
        {
            get
            {
                if (_Etatficheprods == null)
                {
                    _Etatficheprods = mycontext.etatficheprods.AsNoTracking().ToList();
                }
                return _Etatficheprods;
            }
            set
            {
                if (_Etatficheprods == value) return;
                _Etatficheprods = value;
                RaisePropertyChanged("Etatficheprods");
            }
        }

        private List<etatficheprod> _Etatficheprods;

        /// <summary>
        /// Shows the label of the current sheet's state; leaves the text unchanged when there is no
        /// sheet or no matching state.
        /// </summary>
        private void reloadetatprod()
        {

            try
            {
                var ficheprod=  mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if(ficheprod != null)
                {
                    var etat=  Etatficheprods.Where(x=>x.etatficheprodid==ficheprod.etatficheprodid).FirstOrDefault();
                    if(etat != null)
                    {
                        this.txtetatprod.Text = etat.libelle;
                    }
                   
                }

            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// After confirmation, sets the sheet back to state 1, the state a new sheet is created
        /// with, then refreshes the label. No explicit transaction; nothing is written without a
        /// sheet or in add mode.
        /// </summary>
        private void btcancelprod_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (ISADD)
                    return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous annuler production", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                var fiche = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (fiche != null)
                {
                    using (var dbcontext = new departmentContext())
                    {
                        var ffit = dbcontext.ficheprodchiffrages.Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                        if (ffit != null)
                        {
                            ffit.etatficheprodid = 1;
                            dbcontext.ficheprodchiffrages.Attach(ffit);
                            dbcontext.Entry(ffit).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dbcontext.SaveChanges();
                        }
                    }

                }
                reloadetatprod();

            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// After confirmation, sets the sheet to state 2 and refreshes the label; nothing is
        /// written without a sheet or in add mode.
        /// </summary>
        private void btlancerprod_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (ISADD)
                    return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous valider production ", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                var fiche = mycontext.ficheprodchiffrages.AsNoTracking().Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                if (fiche != null)
                {
                    using (var dbcontext = new departmentContext())
                    {
                        var ffit = dbcontext.ficheprodchiffrages.Where(x => x.chiffrageid == chiffrageid && x.detchiffrageid == detchiffrageid).FirstOrDefault();
                        if (ffit != null)
                        {
                            ffit.etatficheprodid = 2;
                            dbcontext.ficheprodchiffrages.Attach(ffit);
                            dbcontext.Entry(ffit).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dbcontext.SaveChanges();
                        }
                    }

                }
                reloadetatprod();

            }
            catch(Exception ex)
            {

            }
        }
        /// <summary>
        /// Saves the line header: in add mode it creates the product and the detail line; for a
        /// stored line it updates the product's label, reference and costs and the line's quantity,
        /// totals and number. The number must be unique within the costing, excluding the line
        /// itself when editing, and 0 or less means one past the highest. Then the window closes or
        /// is reset for the next line.
        /// </summary>
        private void validechiffrage(bool clodeaftersave=false)
        {
            try
            {
                if (ISADD)
                {
                    if (string.IsNullOrEmpty(this.txtpf.Text))
                    {
                        DXMessageBox.Show("Libelle Produit Vide !");
                        return;
                    }
                }
                else if (string.IsNullOrEmpty(this.txtpf.Text))
                {
                    DXMessageBox.Show("Libelle Produit Vide !");
                    return;
                }

                // The cost editor value is saved as both prix_revient and cout_revient of the
                // product.
                var _total = this.txtcout.Value;


                qtepf = this.txtqtepf.Value;
                if (qtepf <= 0)
                    qtepf = 1;
                int ordreligne = (int)this.txtreference.Value;
                var oldprodid = Myproduitid;
                var oldprod = myprod;
                var olddetid = detchiffrageid;
                var oldisadd = ISADD;
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        if (ordreligne <= 0)
                        {
                            var dorw = dbcontext.detchiffrages.Where(x => x.chiffrageid == chiffrageid).OrderByDescending(x => x.ordre).FirstOrDefault();
                            if (dorw != null)
                            {
                                ordreligne = dorw.ordre + 1;
                            }
                            else
                                ordreligne = 1;

                        }

                        // Uniqueness check before any write: in add mode any line with this number
                        // clashes; when editing, only another line does.
                        if (ISADD)
                        {
                            if (dbcontext.detchiffrages.Where(x => x.chiffrageid == chiffrageid && x.ordre ==ordreligne).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("Numero existe déja");
                                return;
                            }
                        }
                        else if (dbcontext.detchiffrages.Where(x => x.chiffrageid == chiffrageid && x.ordre == ordreligne && x.detchiffrageid != detchiffrageid).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Numero existe déja");
                            return;
                        }


                        // From here on every write shares one transaction; the checks above run
                        // outside it.
                        dbcontext.Database.BeginTransaction();
                        if (ISADD)
                        {
                            if (detchiffrageid <= 0 && ordreligne <= 0)
                            {
                                ordreligne = mycalcul.Count(dbcontext.detchiffrages.Where(x => x.chiffrageid == chiffrageid))+1;

                            }
                            // No product yet: create it with the label, the reference editor's
                            // text, a new code, typeproduitid 3 and the default tax family rates.
                            if (Myproduitid == null)
                            {
                                var _code = produit.Getcode(dbcontext.produits.AsNoTracking(), "", 0, 0, "", "", 0, "", 0, "");

                                var fsa = dbcontext.produits.Add(new produit()
                                {

                                    taxefamilleid = mydbinit.mytaxefamille.taxefamilleid,
                                    produitlibelle = txtpf.Text,
                                    reference=this.txtreference.Text,
                                    produitcode = _code,
                                    typeproduitid = 3,
                                    tvavente = mydbinit.mytaxefamille.tvavente,
                                    dcvente = mydbinit.mytaxefamille.dcvente,

                                    fodecvente = mydbinit.mytaxefamille.fodecvente,

                                });
                                dbcontext.SaveChanges();
                                if (fsa != null)
                                {
                                    this.Myproduitid = fsa.Entity.produitid;
                                    this.myprod = dbcontext.produits.Where(x => x.produitid == Myproduitid).FirstOrDefault();

                                }
                                else
                                {
                                    DXMessageBox.Show("produit non Valide !");
                                    return;
                                }

                            }
                            // No stored line yet: create it with the product's tax family, sale
                            // rates, the quantity and the chosen number.
                            if (detchiffrageid <= 0)
                            {
                                var dt = dbcontext.detchiffrages.Add(new detchiffrage()
                                {
                                    taxefamilleid = myprod.taxefamilleid,
                                    qte = qtepf,
                                    tva = myprod.tvavente,
                                    taxe1 = myprod.dcvente,
                                    taxe2 = myprod.fodecvente,
                                    chiffrageid = chiffrageid,
                                    produitid = myprod.produitid,
                                    ordre=ordreligne
                                });
                                dbcontext.SaveChanges();
                                if (dt != null)
                                    detchiffrageid = dt.Entity.detchiffrageid;
                                else
                                {
                                    DXMessageBox.Show("Ajout non Valide !");
                                    return;
                                }

                            }
                            this.ISADD = false;
                        }
                        else
                        {
                            // Stored line: update the product through raw SQL on the same
                            // connection and transaction as the tracked detail row below.
                            dbcontext.Database.ExecuteSqlRaw("update  produits set produitlibelle={0},reference={1}, prix_revient={2},cout_revient={3} where produitid={4} ", txtpf.Text, txtreference.Text, _total, _total, Myproduitid);
                            var rr = dbcontext.detchiffrages.Where(x => x.detchiffrageid == detchiffrageid && x.produitid == Myproduitid && x.chiffrageid == chiffrageid).FirstOrDefault();
                            if(rr != null)
                            {
                                rr.qte = qtepf;
                                // Totals from the stored unit costs and the new quantity, rounded
                                // to 3: htachat 100 × qte 2 gives totalht 200, and with remise 10
                                // totalhtnet is 180; the TTC totals follow the same pattern.
                                rr.totalht = decimal.Round(rr.htachat * (qtepf), 3);
                                rr.totalhtnet = decimal.Round(rr.totalht * (1 - rr.remise / 100), 3);

                                rr.totalttc = decimal.Round(rr.ttcachat * (qtepf), 3);
                                rr.totalttcnet = decimal.Round(rr.totalttc * (1 - rr.remise / 100), 3);
                                rr.ordre = ordreligne;
                                dbcontext.detchiffrages.Attach(rr);
                                dbcontext.Entry(rr).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                            }
                          
                            dbcontext.SaveChanges();
                        }
                        // Product and line changes commit together; the catch restores the saved
                        // ids and mode and shows the error.
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        this.Myproduitid = oldprodid;
                        this.myprod = oldprod;
                        this.detchiffrageid = olddetid;
                        this.ISADD = oldisadd;
                        dbcontext.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
       



                // Save and new reloads with ordreligne + 1, so the next cabinet number is offered
                // straight away. loadinit(0, …) clears the detail id, so the next save creates a
                // new line.
                if (clodeaftersave)
                {
                    this.Close();
                }
                else
                {
                    // Clearing Myproduitid makes the next line's first save create a new product.
                    this.Myproduitid = null;
                    this.myprod = null;
                    this.txtpf.Text = "";
                    loadinit(0,ordreligne+1);
                }
            }
            catch (Exception ex)
            {
               
            }
        }
        /// <summary>
        /// Save and stay on the window for a new line.
        /// </summary>
        private void btSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                validechiffrage();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Save and close the window.
        /// </summary>
        private void btSaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                validechiffrage(true);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
