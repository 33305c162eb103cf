/*
 * View model for editing one product's type, price and extra barcodes. A code typed in the barcode
 * box is resolved to a product through three lookups. Editing then goes through commands that save
 * the product, print its price label, or add and remove alternate barcodes. Reads go through one
 * lazily created context with untracked queries, while each write opens its own short-lived
 * context. SetControl must be called before a product is selected, because the product setter
 * moves focus to the spinner it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using FastReport;
using Syncfusion.Windows.Shared;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public class editionproduitViewModel : DevExpress.Mvvm.ViewModelBase
    {
        private Galvalia.Model.departmentContext _context;
        private Galvalia.Model.produit _SelectedProduct;
        private Galvalia.Model.produit selectedmyproduit;
        private UpDown _myspin;
        /// <summary>
        /// Created on first use and kept for the view model's lifetime. It serves the read queries,
        /// while writes open their own contexts.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                return this._context ?? (this._context = new Galvalia.Model.departmentContext());
            }
        }
        long? myproduitid = 0;
        private string _mybarcodesimilaire = "";
        private string _myfilter = "";
        TextBox mybarcodeprod;
        public editionproduitViewModel()
        {
        }

        /// <summary>
        /// Rebuilt from the database on every read, so raising its change notification reloads the
        /// list. It holds products not marked hidden and marked for sale, ordered by id.
        /// </summary>
        public ObservableCollection<Galvalia.Model.produit> LookUpproduits
        {
            get { return new ObservableCollection<Galvalia.Model.produit>(Galvalia.Model.produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => !x.ismasque && x.isvente).OrderBy(x => x.produitid), false, 0)); }
        }
        public Galvalia.Model.produit SelectedProduct
        {
            get { return this._SelectedProduct; }
            set
            {
                this._SelectedProduct = value;
                base.RaisePropertyChanged("SelectedProduct");
            }
        }
        public Galvalia.Model.produit Selectedmyproduit
        {
            get
            {
                return this.selectedmyproduit;
            }

            // Assigning a product also copies its type id and clears the typed barcode. It then
            // asks the view to reload the similar-barcode list. Focus moves to the spinner on
            // every assignment, including null, so SetControl must have run first.
            set
            {
                // Reference comparison: re-assigning the same instance does nothing. A freshly
                // loaded copy of the same product still counts as a change.
                if (this.selectedmyproduit == value) return;
                this.selectedmyproduit = value;
                RaisePropertyChanged("Selectedmyproduit");
                if (this.selectedmyproduit != null)
                {
                    Mytypeproduitid = this.selectedmyproduit.typeproduitid;
                    RaisePropertyChanged("Mytypeproduitid");
                    RaisePropertyChanged("LookUpProduitsimilaires");
                    SelectedBarcodeProduit = null;
                    RaisePropertyChanged("SelectedBarcodeProduit");
                }

                _myspin.Focus();
            }
        }
        /// <summary>
        /// Stores the spinner used by the product setter and the barcode box that ValiderProduit
        /// refocuses. The barcode box is focused last so typing starts there. Any exception is
        /// swallowed.
        /// </summary>
        public void SetControl(UpDown myspin, TextBox mybarcode)
        {
            try
            {
                this._myspin = myspin;
                _myspin.Focus();
                mybarcode.Focus();
                mybarcodeprod = mybarcode;
            }
            catch (Exception ex)
            {
            }
        }
        public string SelectedBarcodeProduit { get; set; }
        /// <summary>
        /// A new Command is built on each read, and it is always executable.
        /// </summary>
        public ICommand GetProduitCommand
        {
            get
            {
                return new Command(GetProduit, true);
            }
        }
        /// <summary>
        /// Resolves the typed code in up to three steps. For example, "123" first matches produitid
        /// 123 or produitcode "123". Then the code is compared, in upper and lower case, with
        /// barcode2 or reference. Finally the trimmed code is looked up in the similar-barcode
        /// table and mapped to its product. If nothing matches, a not-found message is shown.
        /// </summary>
        public void GetProduit(object obj)
        {
            try
            {
                if (SelectedBarcodeProduit != null)
                {
                    long myid = 0;
                    // Only an all-digit code reaches the id and product-code lookup; "ABC12" skips
                    // straight to the text lookups.
                    bool myis = long.TryParse(SelectedBarcodeProduit, out myid);
                    Galvalia.Model.produit mypro = null;
                    bool myfound = false;
                    if (myis)
                    {
                        mypro = mycontext.produits.AsNoTracking().Where(x => (x.produitid == myid || x.produitcode == myid.ToString())).FirstOrDefault();
                        if (mypro != null)
                        { myfound = true; }
                    }
                    // The text lookup leaves myfound unchanged. The similar-barcode step below
                    // therefore still runs, and it replaces mypro when it finds a product.
                    if (!myfound)
                    {
                        mypro = mycontext.produits.AsNoTracking().Where(x => x.barcode2 == SelectedBarcodeProduit.ToUpper() ||  x.barcode2 == SelectedBarcodeProduit.ToLower() || x.reference == SelectedBarcodeProduit.ToUpper() || x.reference == SelectedBarcodeProduit.ToLower()).FirstOrDefault();
                    }
                    if (!myfound)
                    {
                        Galvalia.Model.produitsimilaire myprodsimilaire = Galvalia.Model.produitsimilaire.Getproduitsimilaire(mycontext.produitsimilaires.AsNoTracking().Where(x => x.barcode == (SelectedBarcodeProduit.Trim()))).FirstOrDefault();
                        if (myprodsimilaire != null)
                        {
                            mypro = mycontext.produits.AsNoTracking().Where(x => x.produitid == myprodsimilaire.produitid).FirstOrDefault();
                            if (mypro != null)
                            {
                                myfound = true;
                            }
                        }
                    }
                    // Selectedmyproduit already raises these notifications when the instance
                    // changes. Raising them again here also refreshes the view when the same
                    // instance is assigned.
                    if (mypro != null)
                    {
                        Selectedmyproduit = mypro;
                        myproduitid = mypro.produitid;
                        RaisePropertyChanged("myproduitid");
                        RaisePropertyChanged("Selectedmyproduit");
                        Mytypeproduitid = Selectedmyproduit.typeproduitid;
                        RaisePropertyChanged("Mytypeproduitid");
                        RaisePropertyChanged("LookUpProduitsimilaires");
                    }
                    else
                    {

                        DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        public long? Myproduitid
        {
            get { return this.myproduitid; }
            set
            {
                if (this.myproduitid == value) return;
                this.myproduitid = value;
                RaisePropertyChanged("Myproduitid");
            }
        }
        int myproduittypeid;
        public int Mytypeproduitid
        {
            get { return myproduittypeid; }
            set
            {
                if (myproduittypeid == value) return;
                myproduittypeid = value;
                RaisePropertyChanged("Mytypeproduitid");
            }
        }

        Galvalia.Model.typeproduit myselectedtypeproduit;
        public Galvalia.Model.typeproduit Selectedtypeproduit
        {
            get
            {
                return this.myselectedtypeproduit;
            }

            set
            {
                if (this.myselectedtypeproduit == value) return;
                this.myselectedtypeproduit = value;
                RaisePropertyChanged("Selectedtypeproduit");
            }
        }
        ObservableCollection<Galvalia.Model.typeproduit> _lookuptypeproduit;
        /// <summary>
        /// Loaded from the shared context on first read and cached afterwards. If loading throws,
        /// the getter returns null and the next read tries again.
        /// </summary>
        public ObservableCollection<Galvalia.Model.typeproduit> Lookuptypeproduit
        {
            get
            {
                try
                {
                    if (_lookuptypeproduit == null)
                    {
                        _lookuptypeproduit = new ObservableCollection<Galvalia.Model.typeproduit>(mycontext.typeproduits);
                    }
                    return _lookuptypeproduit;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _lookuptypeproduit = value;
                RaisePropertyChanged("Lookuptypeproduit");
            }
        }


        public ICommand TypeChangeCommand
        {
            get
            {
                return new Command(TypeChange, true);
            }
        }
        /// <summary>
        /// Applies the chosen type to the product being edited. Type id 5 marks it weighable and
        /// gives it the unit in mydbinit.myunitebalance, when that unit is set. Any other type
        /// clears the flag and takes mydbinit.myunite. The change stays in memory until
        /// ValiderProduit saves it.
        /// </summary>
        public void TypeChange(object obj)
        {
            try
            {
                if (Selectedtypeproduit == null) return;
                if (Selectedtypeproduit.typeproduitid == 5)
                {
                    Selectedmyproduit.ispesable = true;
                    if (mydbinit.myunitebalance != null)
                    {
                        Selectedmyproduit.unite = mydbinit.myunitebalance;
                        Selectedmyproduit.uniteid = mydbinit.myunitebalance.uniteid;
                    }
                }
                else
                {
                    Selectedmyproduit.ispesable = false;
                    Selectedmyproduit.unite = mydbinit.myunite;
                    Selectedmyproduit.uniteid = mydbinit.myunite.uniteid;
                }
                RaisePropertyChanged("Selectedmyproduit");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public ICommand ValiderProduitCommand
        {
            get
            {
                return new Command(ValiderProduit, true);
            }
        }
        /// <summary>
        /// Saves the edited product. It copies the chosen type onto it, derives the pre-tax price
        /// from the tax-inclusive price, and writes every column through a new context. It then
        /// clears the selection and refreshes the product list.
        /// </summary>
        public void ValiderProduit(object obj)
        {
            try
            {
                if (Selectedmyproduit == null) return;

                // A type must be selected; this line reads its id.
                Selectedmyproduit.typeproduit = Selectedtypeproduit;
                Selectedmyproduit.typeproduitid = Selectedtypeproduit.typeproduitid;


                // Distinct sale-tax priority levels for the product's tax family. Rates that share
                // a level add together, and the levels are removed one after another.
                var myoderby = mycontext.taxeconfigs.Where(item => item.isvente == true && item.taxefamilleid == Selectedmyproduit.taxefamilleid).OrderBy(item => item.priorite).Select(p => p.priorite).Distinct();
                var taxes = mycontext.taxeconfigs.Where(item => item.taxefamilleid == Selectedmyproduit.taxefamilleid);
                decimal attc = Selectedmyproduit.ttc_vente;
                decimal tincl = 0;
                foreach (var ii in myoderby)
                {
                    tincl = 0;
                    foreach (Galvalia.Model.taxeconfig i in taxes.Where(item => item.isvente == true && item.priorite == ii))
                    {
                        tincl += i.taux;
                    }
                    // Example: ttc_vente 132, level 1 at 20%, level 2 at 10%. That gives 132 / 1.2
                    // = 110, then 110 / 1.1 = 100 stored as ht_vente. With no sale taxes, ht_vente
                    // equals ttc_vente.
                    attc = attc / (1 + tincl / 100);
                }
                Selectedmyproduit.ht_vente = attc;

                using (Galvalia.Model.departmentContext myContext = new Galvalia.Model.departmentContext())
                {
                    // The product came from an untracked query, so it is attached to the new
                    // context and marked Modified. SaveChanges then updates all of its columns.
                    myContext.produits.Attach(Selectedmyproduit);
                    myContext.Entry(Selectedmyproduit).State = EntityState.Modified;
                    myContext.SaveChanges();
                }
                // Clearing both fields readies the screen for the next scan, and focus goes back
                // to the barcode box.
                Selectedmyproduit = null;
                SelectedBarcodeProduit = null;
                RaisePropertyChanged("Selectedmyproduit");
                RaisePropertyChanged("SelectedBarcodeProduit");
                RaisePropertyChanged("LookUpproduits");
                mybarcodeprod.Focus();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public ICommand editionprixCommand
        {
            get
            {
                return new Command(editionprix, true);
            }
        }
        /// <summary>
        /// Prints a price label for the selected product. The layout text comes from the
        /// masterreports row named "editionprix". The report gets a one-item list whose master
        /// object holds a fresh copy of the product, registered as "MasterreportDB". One copy goes
        /// to mydbinit.TicketPrinter with no print dialog.
        /// </summary>
        public void editionprix(object obj)
        {
            try
            {
                if (Selectedmyproduit == null) return;
                FastReport.Report myreport = new FastReport.Report();
                Galvalia.Model.MyMasterObjectSource mymasterjobj = new Galvalia.Model.MyMasterObjectSource();
                Galvalia.Model.masterreport myreportmodel = mycontext.masterreports.Where(x => x.libelle == "editionprix").FirstOrDefault();
                List<Galvalia.Model.MyMasterObjectSource> tt = new List<Galvalia.Model.MyMasterObjectSource>();
                var myproduits = mycontext.produits.AsNoTracking().Where(x => x.produitid == Selectedmyproduit.produitid);
                mymasterjobj.produits = new ObservableCollection<Galvalia.Model.produit>(myproduits);
                tt.Add(mymasterjobj);
                myreport.RegisterData(tt, "MasterreportDB");
                myreport.LoadFromString(myreportmodel.texteformat);
                System.Drawing.Printing.PrinterSettings m = new System.Drawing.Printing.PrinterSettings();
                m.PrinterName = mydbinit.TicketPrinter;
                myreport.PrintSettings.Printer = mydbinit.TicketPrinter;
                myreport.PrintSettings.ShowDialog = false;
                myreport.PrintSettings.Copies = 1;
                myreport.Print();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Requeried on each read for the selected product, and null when none is selected. Raising
        /// its name reloads the grid.
        /// </summary>
        public ObservableCollection<Galvalia.Model.produitsimilaire> LookUpProduitsimilaires
        {
            get
            {
                if (Selectedmyproduit == null) return null;
                return new ObservableCollection<Galvalia.Model.produitsimilaire>(Galvalia.Model.produitsimilaire.Getproduitsimilaire(mycontext.produitsimilaires.Where(x=> x.produitid== Selectedmyproduit.produitid)));
            }
        }

        Galvalia.Model.produitsimilaire selectedproduitsimilaire;
        public Galvalia.Model.produitsimilaire Selectedproduitsimilaire
        {
            get
            {
                return this.selectedproduitsimilaire;
            }

            set
            {
                if (this.selectedproduitsimilaire == value) return;
                this.selectedproduitsimilaire = value;
                RaisePropertyChanged("Selectedproduitsimilaire");
            }
        }
        public string Mybarcodesimilaire
        {

            get { return _mybarcodesimilaire; }
            set
            {
                _mybarcodesimilaire = value;
                RaisePropertyChanged("Mybarcodesimilaire");
            }
        }
        public string Myfilter
        {

            get { return _myfilter; }
            set
            {
                _myfilter = value;
                RaisePropertyChanged("Myfilter");
            }
        }
        public ICommand AjouterProduitsimilaireCommand
        {
            get
            {
                return new Command(AjouterProduitsimilaire, true);
            }
        }
        /// <summary>
        /// Links the typed barcode to the selected product. Nothing happens when the barcode is
        /// empty. The barcode is refused if the similar-barcode table already holds it for any
        /// product. The insert uses its own context and transaction.
        /// </summary>
        public void AjouterProduitsimilaire(object obj)
        {
            try
            {
                if (string.IsNullOrEmpty(Mybarcodesimilaire))
                { return; }
                if (mycontext.produitsimilaires.Where(x => x.barcode == Mybarcodesimilaire).Any())
                {
                    DXMessageBox.Show("Code à barre déjà existant");
                    return;
                }
                using (Galvalia.Model.departmentContext mycontext = new Galvalia.Model.departmentContext())
                {
                    mycontext.Database.BeginTransaction();
                    try
                    {
                        mycontext.produitsimilaires.Add(new Galvalia.Model.produitsimilaire() { produitid = Selectedmyproduit.produitid, barcode = Mybarcodesimilaire });
                        mycontext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();
                    }
                    mycontext.Database.CommitTransaction();
                    // The barcode box is cleared so the next one can be typed. The notifications
                    // below update the box and reload the similar-barcode list.
                    Mybarcodesimilaire = null;
                }
                RaisePropertyChanged("LookUpProduitsimilaires");
                RaisePropertyChanged("Mybarcodesimilaire");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }




        public ICommand DeleteProduitsimilaireCommand
        {
            get
            {
                return new Command(DeleteProduitsimilaire, true);
            }
        }
        /// <summary>
        /// Deletes the selected similar barcode after a yes/no confirmation. Any answer other than
        /// Yes stops before the database is touched.
        /// </summary>
        public void DeleteProduitsimilaire(object obj)
        {
            try
            {
                if (Selectedproduitsimilaire == null) return;
                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer la ligne sélectionnée", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                using (Galvalia.Model.departmentContext mycontext = new Galvalia.Model.departmentContext())
                {
                    mycontext.Database.BeginTransaction();
                    try
                    {
                        mycontext.Remove(Selectedproduitsimilaire);
                        mycontext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();
                    }
                    mycontext.Database.CommitTransaction();
                }
                RaisePropertyChanged("LookUpProduitsimilaires");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the current product by its own id, with no tracking. The fresh instance goes
        /// through the Selectedmyproduit setter, which resets the barcode, type id, similar-barcode
        /// list and focus.
        /// </summary>
        public void RefrechEditionProduit(long obj)
        {
            try
            {
                var myproduitid = Selectedmyproduit.produitid;
                Selectedmyproduit = mycontext.produits.AsNoTracking().Where(x => x.produitid == myproduitid).FirstOrDefault();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
