/*
 * A WPF dialog that lists unconfirmed terminal data headers with a positive total quantity,
 * optionally narrowed by site and date range, and shows the detail lines of whatever headers are
 * selected in the master grid. Afficher loads the headers and also fills a product lookup list,
 * taken from either the size/color variant view or the plain product view depending on
 * mydbinit.Istaillecouleur. Each selection change in the master grid calls AfficherDetails. That
 * method loads the detail rows for every selected header and copies product fields onto each row
 * whose barcode matches an entry in that lookup. The constructor runs Afficher, so the lookup is
 * filled before any selection can occur. The transfer button ends the dialog with true only when
 * detail rows are loaded, and the close button ends it with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;


namespace Galvalia.Views
{
    public partial class terminaldataView : Window, INotifyPropertyChanged
    {


        #region full properties

        /// <summary>
        /// Created on the first read of mycontext and then reused by every query in the window.
        /// Assigning mycontext replaces it and raises a change notification.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get { if (_context == null) { _context = new departmentContext(); } return _context; }

            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        private List<object> _Selectedtickets;
        private terminaldata mySelectedbl;

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public long Mysiteid { get; set; }
        public long Mysite2id { get; set; }
        public long Mydocid { get; set; }
        public inventaire Entity { get; set; }
        private ObservableCollection<detcticket> list_detcticket = new ObservableCollection<detcticket>();
        private ObservableCollection<terminaldata> _Selected = new ObservableCollection<terminaldata>();
        private ObservableCollection<detterminaldata> _detailbls = new ObservableCollection<detterminaldata>();
        private ObservableCollection<terminaldata> _Listebls = new ObservableCollection<terminaldata>();
        /// <summary>
        /// Holds anonymous-typed product rows as dynamic so AfficherDetails can read their members
        /// by name. Only rows from the variant view carry produit2id, produit2code, taillelibelle
        /// and couleurlibelle.
        /// </summary>
        private List<dynamic> lookupproduits = new List<dynamic>();

        /// <summary>
        /// Site ids are stored before Afficher runs because the header query filters on Mysiteid.
        /// The default siteid of 0 disables that filter. Any exception during construction is
        /// caught here, so the window can still open with an empty grid.
        /// </summary>
        public terminaldataView(long docid, long cltid, inventaire _Entity = null, int siteid = 0,int site2id = 0)
        {
            try
            {
                InitializeComponent();
                base.DataContext = this;
                this.Mydocid = docid;
               this.Mysiteid = siteid;
                Mysite2id = site2id;
                this.Entity = _Entity;
                Afficher(null);
            }
            catch (Exception ex)
            {

            }

        }
        public List<object> Selectedtickets
        {
            get
            {
                return _Selectedtickets;
            }
            set
            {
                _Selectedtickets = value;
                RaisePropertyChanged("Selectedtickets");
            }
        }
        public ObservableCollection<terminaldata> Selected
        {
            get
            {
                try { return _Selected; } catch (Exception ex)
                {
                }
                return null;
            }

            set { _Selected = value; RaisePropertyChanged("Selected"); }
        }
        public ObservableCollection<detterminaldata> Detailbls
        {
            get
            {
                return _detailbls;
            }
            set
            {

                // The change notification is raised even when the same collection is assigned
                // again.
                if (_detailbls != value)
                {
                    _detailbls = value;
                }
                RaisePropertyChanged("Detailbls");
            }
        }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
        /// <summary>
        /// A header qualifies when confirmer is false and totalqte is above 0. When Mysiteid is
        /// positive, its siteid must also match. The date part of terminaldatadate must lie within
        /// datedebut..datefin inclusive, and each bound applies only when set. For example, with
        /// datedebut set and datefin null, every qualifying header on or after that day is listed.
        /// </summary>
        public void Afficher(object obj)
        {
            try
            {
                DateTime? vdatedeb = datedebut == null ? null : datedebut;
                DateTime? vdatefin = datefin == null ? null : datefin;
                // Rows are ordered by date and then by id, so headers on the same day keep a
                // stable order. AsNoTracking keeps these read-only rows out of the context's
                // change tracker.
                _Listebls = new ObservableCollection<terminaldata>(terminaldata.GetInfo(from x in mycontext.terminaldatas.AsNoTracking()
                                                                                           where x.confirmer == false && (Mysiteid > 0 ? x.siteid == Mysiteid : true) && (x.totalqte > 0) && (vdatedeb != null ? x.terminaldatadate.Date >= vdatedeb.Value : true) && (vdatefin != null ? x.terminaldatadate.Date <= vdatefin.Value : true)
                                    orderby x.terminaldatadate, x.terminaldataid
                                       select x).ToList());
                // The field is assigned directly instead of through the Listebls setter, so the
                // notification is raised by hand before the grid is rebound.
                RaisePropertyChanged("Listebls");
                gridControl.ItemsSource = Listebls;
              // The lookup source must match the matching rules in AfficherDetails, which read
              // variant-only members when this flag is set.
              if(mydbinit.Istaillecouleur){
                    lookupproduits = (from x in mycontext.produitctviews.AsNoTracking()
                                      select new
                                      { produitid = x.produitid, produit2id=x.produit2id, produitcode = x.produitcode, produit2code = x.produit2code, barcode2 = x.barcode2, reference = x.reference, produitlibelle = x.produitlibelle, taillelibelle=x.taillelibelle, couleurlibelle = x.couleurlibelle, ht_vente = x.ht_vente, ttc_vente = x.ttc_vente, ht_achat = x.ht_achat, ttc_achat = x.ttc_achat, dcvente = x.dcvente, fodecvente = x.fodecvente, tvavente = x.tvavente, dcachat = x.dcachat, fodecachat = x.fodecachat, tvaachat = x.tvaachat, remise_achat = x.remise_achat, taxefamilleid = x.taxefamilleid }).ToList<object>();
                }
                else
                {
                    lookupproduits = (from x in mycontext.produitsviews.AsNoTracking()
                                      select new
                                      { produitid = x.produitid,  produitcode = x.produitcode,  barcode2 = x.barcode2, reference = x.reference, produitlibelle = x.produitlibelle,  ht_vente = x.ht_vente, ttc_vente = x.ttc_vente, ht_achat = x.ht_achat, ttc_achat = x.ttc_achat, dcvente = x.dcvente, fodecvente = x.fodecvente, tvavente = x.tvavente, dcachat = x.dcachat, fodecachat = x.fodecachat, tvaachat = x.tvaachat, remise_achat = x.remise_achat, taxefamilleid = x.taxefamilleid }).ToList<object>();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }




        }
        public terminaldata Selectedbl
        {
            get
            {
                return mySelectedbl;


            }
            set
            {
                if (mySelectedbl == value)
                    return;
                mySelectedbl = value;
                RaisePropertyChanged("Selectedbl");
            }
        }
        public ObservableCollection<terminaldata> Listebls
        {
            get
            {


                try { return _Listebls; } catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                try
                {
                    _Listebls = value;
                    RaisePropertyChanged("Listebls");
                }
                catch (Exception ex)
                {
                }
            }
        }

        public void AfficherDetails()
        {
            try
            {
                // The old rows are cleared and the grid rebound first, so the detail grid is empty
                // even when an early return follows.
                _detailbls.Clear();
                griddet.ItemsSource = Detailbls;
                Tilebl = "";
                RaisePropertyChanged("Tilebl");
                // The master grid allows several selected headers, and the detail lines of all of
                // them are merged into one list.
                var Selectedbls = this.gridControl.SelectedItems;
                if (Selectedbls == null)
                    return;
                Selected = new ObservableCollection<terminaldata>();
                foreach (var item in Selectedbls)
                {
                    Selected.Add(item as terminaldata);
                }
                if (Selected == null || Selected.Count == 0)
                {
                    return;
                }


                var distcticket = Selected.Select(x => x.terminaldataid).ToList();

                // Loads every detail row whose terminaldataid is among the selected header ids.
                // This creates a new collection, which is why the grid has to be rebound
                // afterwards.
                _detailbls = new ObservableCollection<detterminaldata>((mycontext.detterminaldatas.Where(x => true && distcticket.Any(s => s == x.terminaldataid))).ToList());

                foreach (var dd in _detailbls)
                {
                    if (mydbinit.Istaillecouleur)
                    {
                        // The first lookup row wins where the detail barcode equals barcode2, the
                        // text form of produit2id, or produit2code. The size and color labels are
                        // copied with the ids. A row with no match keeps its product fields
                        // unchanged.
                        var vproduit = lookupproduits.Where(x => ((x.barcode2 == dd.barcode.ToString()   || x.produit2id.ToString() == dd.barcode || x.produit2code == dd.barcode))).FirstOrDefault();

                        if (vproduit != null)
                        {
                            dd.produitid = vproduit.produitid;

                            dd.produit2id = vproduit.produit2id;

                            dd.produitcode = vproduit.produitcode;

                            dd.reference = vproduit.reference;

                            dd.produitlibelle = vproduit.produitlibelle;
                            dd.taillelibelle = vproduit.taillelibelle;
                            dd.couleurlibelle = vproduit.couleurlibelle;



                        }

                    } else
                    {
                        // In plain mode the barcode is compared with barcode2, the text form of
                        // produitid, or produitcode, and only the id, code, reference and label
                        // are copied.
                        var vproduit = lookupproduits.Where(x => ((x.barcode2 == dd.barcode || x.produitid.ToString() == dd.barcode || x.produitcode == dd.barcode))).FirstOrDefault();

                        if (vproduit != null)
                        {
                            dd.produitid = vproduit.produitid;

                            dd.produitcode = vproduit.produitcode;

                            dd.reference = vproduit.reference;

                            dd.produitlibelle = vproduit.produitlibelle;



                        }
                    }
                  
                }
                // _detailbls now refers to the collection built above, so both the notification
                // and the ItemsSource reassignment are needed for the detail grid to show it.
                RaisePropertyChanged("Detailbls");
                griddet.ItemsSource = Detailbls;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        public string Tilebls { get; set; }
        public string Tilebl { get; set; }
        #endregion
        #region events 

        /// <summary>
        /// Enter moves focus to the next cell instead of doing its default action, and the key is
        /// marked handled.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    var view = sender as TableView;
                    view.MoveNextCell();
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);
            } catch (Exception ex)
            {
            }
        }
        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {


        }

       
        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {

        }





        private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        private void gridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {


        }

        /// <summary>
        /// Every selection change reloads the details from the database, including a change that
        /// leaves the grid with nothing selected.
        /// </summary>
        private void gridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
                AfficherDetails();
            } catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A true result tells the caller that at least one detail line was loaded. With no lines
        /// the dialog returns false.
        /// </summary>
        private void btransfert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Detailbls.Count > 0)
                {
                    DialogResult = true;
                } else
                {
                    DialogResult = false;
                }
                    Close();
            } catch (Exception ex)
            {
            }
        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// When the size/color mode is off, the size and color columns are hidden, because the
        /// plain product lookup never fills those labels. Each column is checked for null in case
        /// the grid does not define it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mydbinit.Istaillecouleur== false){
                    var columtaille = griddet.Columns["couleurlibelle"];
                    if(columtaille != null)
                    {
                        columtaille.Visible = false;

                    }
                    var columcouleur = griddet.Columns["taillelibelle"];
                    if (columcouleur != null)
                    {
                        columcouleur.Visible = false;

                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Always ends the dialog with a false result, whatever is selected.
        /// </summary>
        private void bclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                    DialogResult = false;
           
                    Close();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
