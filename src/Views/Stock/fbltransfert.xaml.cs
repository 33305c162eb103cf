/*
 * Converts the product lines of a source document into a stock transfer from the current site to a
 * receiving site. The document type picks the source table, and each line's transfer quantity
 * starts at its full quantity. When the window loads, remplirdata fills the grid with the source
 * lines as journalproduit rows. The validate button calls createtransfert, which checks the
 * receiving site and keeps the lines with a positive transfer quantity. It then writes a
 * bontransfert header and its detail rows in one transaction, opens the new transfer in a tab and
 * closes the window.
 */
#pragma warning disable CS8981
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Linq;
using Galvalia.Model;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;

namespace Galvalia.Views.Stock
{
    /// <summary>
    /// Interaction logic for fbltransfert.xaml
    /// </summary>
    public partial class fbltransfert : Window, INotifyPropertyChanged
    {
        private departmentContext _context;
        public departmentContext mycontext
        {
            get
            {
                // Created on first access and reused after that, so the site lookup and the
                // source-line queries share one context.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property so that bindings on this window, which is
        /// its own DataContext, refresh.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The id of the source document whose lines are loaded: an fblid when Mytypeid is 15, or
        /// an ffactureid when it is 16.
        /// </summary>
        public long Mydocumentid { get; set; }
        public int Mytypeid { get; set; }
        /// <summary>
        /// The receiving site. Zero or less means none has been chosen, and it may not equal
        /// Mysiteid.
        /// </summary>
        public int Mysite2id { get; set; }

        public virtual DateTime Mydate { get; set; }
        
        /// <summary>
        /// The constructor only stores the type, document id and current date. No data is read
        /// until Window_Loaded calls remplirdata.
        /// </summary>
        public fbltransfert(int typeid,long documentid)
        {
            try
            {
                InitializeComponent();

                // The window binds to itself, so properties such as Lookupsite and Mydate come
                // from this instance.
                DataContext = this;
                // The sending site is the current site held by mydbinit.mysite.
                Mysiteid = mydbinit.mysite.siteid;
                RaisePropertyChanged("Mysiteid");
                Mytypeid = typeid;
                // One timestamp serves as the header's start, end and document date and as the
                // date of every detail line.
                Mydate = DateTime.Now;
                RaisePropertyChanged("Mydate"); 
                
                Mydocumentid = documentid;
            }
            catch (Exception ex)
            {
            }
        }

        private void createtransfert()
        {

            try
            {
                // A receiving site must be chosen before anything is written.
                if (Mysite2id <= 0)
                {
                    DXMessageBox.Show("Recepeteur non valide");
                    return;
                }
                else
                {
                    // A transfer from a site to itself is refused.
                    if (Mysite2id == Mysiteid)
                    {
                        DXMessageBox.Show("Site recepteur non Valide");
                        return;
                    }
                }

                // Only lines whose transfer quantity is above zero go into the transfer. Lines set
                // to 0 in the grid are skipped.
                var lsdata = from d1 in detjournalproduits
                             where d1.qtetrans > 0
                             select d1;

                // If no line has a positive transfer quantity, nothing is created and the window
                // stays open.
                if (lsdata == null || lsdata.Any() == false)
                {
                    return;
                }


                long newid = 0;
                long mynumero = 0;

                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        

                        // The header and all detail rows are saved under one transaction, so a
                        // failure while adding details also rolls back the header.
                        context.Database.BeginTransaction();

                        // The transfer number comes from bontransfert.Getnumber, which is given
                        // the existing transfers, the year of Mydate and the sending site.
                        var result = context.bontransferts.Add(new bontransfert() { siteid = Mysiteid, siterecepteurid = Mysite2id, datedebut= Mydate, datefin = Mydate, bontransfertdate = Mydate, 
                            bontransfertnumero = bontransfert.Getnumber(context.bontransferts, Mydate.Year, Mysiteid)});
                        // The header is saved first so that its generated bontransfertid is known
                        // before the detail rows are built.
                        context.SaveChanges();

                        newid = result.Entity.bontransfertid;
                        mynumero = result.Entity.bontransfertnumero;
                        int cpt = 1;
                        foreach (var item in lsdata)
                        {
                            
                            // The grid row's price is replaced by the product's current sale
                            // price, so the transfer is valued at sale prices and not at the
                            // source document's price.
                            item.ht = item.produit.ht_vente;
                            item.ttc = item.produit.ttc_vente;

                            decimal qte = item.qtetrans;
                            decimal myht = item.produit.ht_vente;
                            decimal mytva = item.produit.tvavente;
                            decimal dc = item.produit.dcvente;
                            decimal fodec = item.produit.fodecvente;

                            // The percentages used below are the product's rates (tvavente,
                            // dcvente, fodecvente), the same ones stored on the detail.
                            decimal vtaxe1 = myht * qte * (dc / 100);
                            // Because item.ht was just set to ht_vente, it equals myht. Example:
                            // ht 100, qte 2, dc 1 and fodec 1 give vtaxe1 = 2 and vtaxe2 = 2.
                            decimal vtaxe2 = item.ht * qte * (fodec / 100);
                            // VAT is charged on the amount after both taxes. With ht 100, qte 2,
                            // dc 1, fodec 1 and tva 19, this is 200 × 1.02 × 0.19 = 38.76.
                            decimal vtva = item.ht * qte * (1 + (dc + fodec) / 100) * (mytva / 100);
                            decimal totalht = item.ht * qte;

                            // No discount is applied (remise is 0), so the net total equals the
                            // gross total.
                            decimal totalhtnet = item.ht * qte;
                            // With the same example, totalttc = 200 × 1.02 × 1.19 = 242.76, which
                            // is also stored as totalttcnet.
                            decimal totalttc = item.ht * qte * (1 + (dc + fodec) / 100) * (1 + mytva / 100);
                           
                            context.detbontransferts.Add(new detbontransfert
                            {
                                bontransfertid = result.Entity.bontransfertid,
                                siteid = Mysiteid,
                                siterecepteurid = Mysite2id,
                                date = Mydate,
                                qte = item.qtetrans,
                                produitid = item.produitid,
                                produit2id = item.produit2id,
                                taxefamilleid = item.produit.taxefamilleid,
                                ht = myht,
                                ttc = item.ttc,
                                tva = mytva,
                                taxe1 = dc,
                                taxe2 = fodec,
                                vtva = vtva,
                                vtaxe1 = vtaxe1,
                                vtaxe2 = vtaxe2,
                                remise = 0,
                                
                                totalht = totalht,
                                totalhtnet = totalhtnet,

                                totalttc = totalttc,
                                totalttcnet = totalttc,
                                ordre = cpt


                            });
                            cpt = cpt + 1;
                        }

                        // A single SaveChanges writes every detail row added in the loop.
                        context.SaveChanges();

                        context.Database.CommitTransaction();


                        
                    }
                    catch (Exception ex)
                    {

                        // Undoes both the header and the detail inserts, then reports the error.
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }




                // A tab is opened only when a header id was obtained. Close below runs in every
                // case that reaches this point, including after an error message from the save.
                if (newid > 0)
                {
                    // This string is both the docid passed to the view model and the tab's key.
                    string myparameter = string.Format("Bon Transfert {0}", newid);
                    // The detail view model loads the new transfer by its primary key, with its
                    // own unit of work.
                    ViewModelInitInfo serv = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = newid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false




                    };

                    var model = bontransfertViewModel.Create(null,serv, docid: myparameter, 0, 0);
                    model.ParentViewModel = this;
                    bontransfertwindowView nw = new bontransfertwindowView(model);
                    nw.DataContext = model;
                    // The tab caption shows the transfer number, while its key uses the database
                    // id.
                    TabItem result = new TabItem(nw, string.Format("Bon Transfert N° {0}", mynumero), myparameter, null);
                    DevAVDbViewModel.DefaultMenu.Showdetail(result);
                }
                Close();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The sending site. The setter raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        private int _Mysiteid;
        public Int32 Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;
                RaisePropertyChanged("Mysiteid");
            }
        }


        private ObservableCollection<site> _Lookupsite;
        public ObservableCollection<site> Lookupsite
        {
            get
            {
                try
                {
                    if (_Lookupsite == null)
                    {
                        // The sites offered as receivers are those with istransfert set. They are
                        // read untracked and only once, on first access.
                        _Lookupsite = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x=>x.istransfert == true ).ToList());
                    }
                    return _Lookupsite;
                }
                catch (Exception ex)
                {

                }			
			    // Reached only when the query fails, so the lookup binds to null.
			    return null;
		    }
            set
            {
                _Lookupsite = value;
                RaisePropertyChanged("Lookupsite");
            }
		}



        /// <summary>
        /// The grid rows that createtransfert reads. They are set by remplirdata.
        /// </summary>
        private ObservableCollection<journalproduit> _detjournalproduits;
        public ObservableCollection<journalproduit> detjournalproduits
        {
            get
            {
                try
                {
                    return _detjournalproduits;

                }
                catch (Exception ex)
                {


                }
                return null;

            }
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged("detjournalproduits");
            }
        }

        private void remplirdata()
        {

            try
            {
                // Type 15 reads the lines of the fbl document and type 16 the lines of the
                // ffacture document. For any other type the collection is left as it was.
                if (Mytypeid == 15)
                {
                    // detfbl.GetProduitInfo supplies each line's product, size label and colour
                    // label. These are copied into journalproduit rows, with qtetrans defaulting
                    // to the full quantity.
                    var lstrealimentations = detfbl.GetProduitInfo(mycontext.detfbls.AsNoTracking().Where(x => x.fblid == Mydocumentid))
                                              .Select(l1 => new journalproduit()
                                              {
                                                  produitid = l1.produitid,
                                                  produit = l1.produit,
                                                  produit2id = l1.produit2id,
                                                  qte = l1.qte,
                                                  qtetrans = l1.qte,
                                                  ht = l1.ht,
                                                  totalhtnet = l1.totalhtnet,
                                                  Taille = l1.taillelibelle,
                                                  Couleur = l1.couleurlibelle,

                                              });
                    _detjournalproduits = new ObservableCollection<journalproduit>(lstrealimentations);
                    RaisePropertyChanged("detjournalproduits");
                }
                else if (Mytypeid == 16)
                {
                    var lstrealimentations = detffacture.GetProduitInfo(mycontext.detffactures.AsNoTracking().Where(x => x.ffactureid == Mydocumentid))
                                              .Select(l1 => new journalproduit()
                                              {
                                                  produitid = l1.produitid,
                                                  produit = l1.produit,
                                                  produit2id = l1.produit2id,
                                                  qte = l1.qte,
                                                  qtetrans = l1.qte,
                                                  ht = l1.ht,
                                                  totalhtnet = l1.totalhtnet,
                                                  Taille = l1.taillelibelle,
                                                  Couleur = l1.couleurlibelle,

                                              });
                    _detjournalproduits = new ObservableCollection<journalproduit>( lstrealimentations);
                    RaisePropertyChanged("detjournalproduits");
                }

                // The grid is also given the collection directly, besides the property-change
                // notification.
                griddet3.ItemsSource = detjournalproduits;
            }
            catch (Exception ex)
            {
            }
        }


            private void bvalider_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // createtransfert reports its own errors, so this catch only guards the click
                // handler itself.
                createtransfert();

            }
            catch (Exception ex)
            {


            }


        }


        private void bclose_Click(object sender, RoutedEventArgs e)
        {
        }
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The lines are loaded here, after the constructor has set Mytypeid and
                // Mydocumentid.
                remplirdata();

                // The size and colour columns are hidden when mydbinit.Istaillecouleur is false.
                if (mydbinit.Istaillecouleur == false)
                {
                    griddet3.Columns["Taille"].Visible = false;
                    griddet3.Columns["Couleur"].Visible = false;
                }

            }
            catch (Exception ex)
            {


            }
        }





        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
        }
    }
}
