/*
 * Window for editing one client's discount rows (tarifclientdet) by product family and subfamily.
 * The constructor stores the client, binds the window to itself and loads the client's rows into
 * griddetfam. Choosing families reloads the subfamilies of those families, and choosing families
 * or subfamilies refreshes the list of matching products. Moving the current row in griddetfam
 * shows that row's products instead. Reads go through one lazily created context, mycontext, with
 * no change tracking. The add and delete buttons each open a fresh context, write to the database
 * and then reload the rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for tarifclientfamsfamView.xaml
    /// </summary>
    public partial class tarifclientfamsfamView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first access and reused by every read for the lifetime of the window. Reads
        /// use AsNoTracking, so entities loaded through it cannot be deleted or saved through it.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private List<Object> _SelectedItems;
        /// <summary>
        /// Families selected in the family list, held as objects. Each item is cast to famille to
        /// read its familleid.
        /// </summary>
        public virtual List<Object> SelectedItems
        {
            get
            {
                return _SelectedItems;
            }
            set
            {
                // Only a new list reference triggers a reload; assigning a different list with the
                // same families still reloads.
                if (object.ReferenceEquals(_SelectedItems, value))
                {
                    return;
                }
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");




                // Drops the grid's current row, so the product list is rebuilt from the selection
                // rather than from a discount row.
                griddetfam.CurrentItem = null;

                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    // For example, selected families 3 and 7 give dd = [3, 7], and only
                    // subfamilies whose familleid is 3 or 7 are loaded.
                    List<int> dd = (SelectedItems.Select(x => x as Galvalia.Model.famille).ToList()).Select(x => x.familleid).ToList();
                    var listesousfamilles = mycontext.sousfamilles.AsNoTracking().Where(x => dd.Contains(x.familleid));
                    Listedetaffect2s = new ObservableCollection<Galvalia.Model.sousfamille>(listesousfamilles);
                }
                else
                {
                    // An empty or null selection yields an empty collection rather than null, so
                    // bound lists simply show nothing.
                    Listedetaffect2s = new ObservableCollection<Galvalia.Model.sousfamille>();
                }

                // SelectedItem2s is not reset here, so any subfamilies still selected keep
                // filtering the products.
                remplirproduit2();
            }
        }


        private List<Object> _SelectedItem2s;
        /// <summary>
        /// Subfamily selection; changing it only refreshes the product list.
        /// </summary>
        public virtual List<Object> SelectedItem2s
        {
            get
            {
                return _SelectedItem2s;
            }
            set
            {
                if (object.ReferenceEquals(_SelectedItem2s, value))
                {
                    return;
                }
                _SelectedItem2s = value;
                RaisePropertyChanged("SelectedItem2s");

                remplirproduit2();
            }
        }

        /// <summary>
        /// Client passed to the constructor. Its clientid scopes every read and write of discount
        /// rows, and its nom goes into the title.
        /// </summary>
        private Galvalia.Model.client Myclient { get; set; }

        public tarifclientfamsfamView(Galvalia.Model.client clt)
        {
            try
            {
                Myclient = clt;
                // Must run before remplirgriddet, which selects a row in griddetfam.
                InitializeComponent();
                this.DataContext = this;
                this.Title = "Client  " + Myclient.nom + "    ## Remise Famille-SousFamille ##";
                remplirgriddet();
            }
            catch (Exception ex)
            {
            }
        }

        private ObservableCollection<Galvalia.Model.famille> _Listedetaffects;
        /// <summary>
        /// Every family is loaded on the first read, usually by the binding, and kept afterwards.
        /// </summary>
        public ObservableCollection<Galvalia.Model.famille> Listedetaffects
        {
            get
            {
                if (_Listedetaffects == null)
                {
                    _Listedetaffects = new ObservableCollection<Galvalia.Model.famille>(mycontext.familles.AsNoTracking());
                }
                return _Listedetaffects;
            }
            set
            {
                if (object.ReferenceEquals(_Listedetaffects, value))
                {
                    return;
                }
                _Listedetaffects = value;
                RaisePropertyChanged("Listedetaffects");
            }
        }

        private ObservableCollection<Galvalia.Model.sousfamille> _Listedetaffect2s;
        public ObservableCollection<Galvalia.Model.sousfamille> Listedetaffect2s
        {
            get
            {
                return _Listedetaffect2s;
            }
            set
            {
                if (object.ReferenceEquals(_Listedetaffect2s, value))
                {
                    return;
                }
                _Listedetaffect2s = value;
                RaisePropertyChanged("Listedetaffect2s");
            }
        }


        private ObservableCollection<Galvalia.Model.tarifclientdet> _Listedets;
        public ObservableCollection<Galvalia.Model.tarifclientdet> Listedets
        {
            get
            {
                return _Listedets;
            }
            set
            {
                if (object.ReferenceEquals(_Listedets, value))
                {
                    return;
                }
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }

        private ObservableCollection<Galvalia.Model.produit> _Listedet1s;
        public ObservableCollection<Galvalia.Model.produit> Listedet1s
        {
            get
            {
                return _Listedet1s;
            }
            set
            {
                if (object.ReferenceEquals(_Listedet1s, value))
                {
                    return;
                }
                _Listedet1s = value;
                RaisePropertyChanged("Listedet1s");
            }
        }

        /// <summary>
        /// Lists saleable (isvente) and visible (ismasque false) products from the selected
        /// families. If any subfamilies are selected, it also keeps only those subfamilies. For
        /// example, families [3] with no subfamily give every such product of family 3, while
        /// adding subfamily 12 keeps only sousfamilleid 12. With no family selected the list is
        /// empty even when subfamilies are selected.
        /// </summary>
        public void remplirproduit2()
        {
            try
            {
                List<Int32> Listdistfam = new List<int>(); ;
                List<Int32> Listdistsfam = new List<int>(); ;

                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    List<int> dd = (SelectedItems.Select(x => x as Galvalia.Model.famille).ToList()).Select(x => x.familleid).ToList();
                    Listdistfam = dd;
                }
                if (SelectedItem2s != null && SelectedItem2s.Count > 0)
                {
                    List<int> dd = (SelectedItem2s.Select(x => x as Galvalia.Model.sousfamille).ToList()).Select(x => x.sousfamilleid).ToList();
                    Listdistsfam = dd;
                }

                // When false, the subfamily test in the query below reduces to true, so no
                // subfamily filter applies.
                bool filtresfam = Listdistsfam.Count > 0;

                if (Listdistfam.Count > 0)
                {
                    // The query result goes through produit.GetProduitInfo before being wrapped
                    // for binding.
                    Listedet1s = new ObservableCollection<Galvalia.Model.produit>(Galvalia.Model.produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true
                && x.ismasque == false
                && Listdistfam.Contains(x.familleid) && (filtresfam ? Listdistsfam.Contains(x.sousfamilleid) : true))));
                }
                else
                {
                    Listedet1s = new ObservableCollection<Galvalia.Model.produit>();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Row last made current in griddetfam, set by griddetfam_CurrentItemChanged and read by
        /// remplirproduit.
        /// </summary>
        public tarifclientdet MycurrentItem { get; set; }
        /// <summary>
        /// Shows the products covered by the current discount row: saleable, visible products of
        /// the row's family. If the row has a sousfamilleid, only that subfamily counts. For
        /// example, a row with familleid 5 and no subfamily lists all such products of family 5.
        /// With no current row the list is emptied.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                if (this.griddetfam.CurrentItem != null)
                {
                    Listedet1s = new ObservableCollection<Galvalia.Model.produit>(Galvalia.Model.produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true
            && x.ismasque == false
            && x.familleid == MycurrentItem.familleid
                && (MycurrentItem.sousfamilleid != null ? x.sousfamilleid == MycurrentItem.sousfamilleid : true))));
                }
                else
                {
                    Listedet1s = new ObservableCollection<Galvalia.Model.produit>();
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Reloads all discount rows of the client from the database. It runs at start-up, after a
        /// delete and after an add.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
           
            Listedets = new ObservableCollection< Galvalia.Model.tarifclientdet>();
          
            Listedets = new ObservableCollection<Galvalia.Model.tarifclientdet>(Galvalia.Model.tarifclientdet.GetProduitInfo(mycontext.tarifclientdets.AsNoTracking().Where(x=>x.clientid == Myclient.clientid)));

                if (Listedets != null && Listedets.Any())
                {
                    // The last loaded row becomes the grid's selected row.
                    this.griddetfam.SelectedItem = Listedets.LastOrDefault();
                }
            }
            catch (Exception)
            {
            }
        }






        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {

        }

        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {

        }

        /// <summary>
        /// Enter moves to the next cell and is marked handled; other keys pass through unchanged.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    ((TableView)sender).MoveNextCell();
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
        /// Keeps MycurrentItem in step with the grid and then rebuilds the product list for that
        /// row. An item that is not a tarifclientdet gives null.
        /// </summary>
        private void griddetfam_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                if (this.griddetfam.CurrentItem != null)
                {
                    MycurrentItem = this.griddetfam.CurrentItem as tarifclientdet;
                }
                else
                {
                    MycurrentItem = null;
                }

                remplirproduit();

            }
            catch (Exception ex)
            {

            }
        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes the current row. Because the bound row was read without tracking, it is looked
        /// up again by tarifclientdetid in a new context, removed and saved. If the row no longer
        /// exists nothing is removed, but the grid is still reloaded.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddetfam.CurrentItem == null)
                {
                    return;
                }
                var verif = griddetfam.CurrentItem as tarifclientdet;

                using (var ctx = new departmentContext())
                {
                    try
                    {
                        var aa = ctx.tarifclientdets.Where(x => x.tarifclientdetid == verif.tarifclientdetid).FirstOrDefault();

                        if (aa != null)
                        {
                            ctx.tarifclientdets.Remove(aa);
                            ctx.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                remplirgriddet();

            }
            catch (Exception ex)
            {

            }

        }

        private void Viewfam_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {

        }

        private decimal _Myremise;
        /// <summary>
        /// Discount entered by the user. It is written unchanged into every row created by
        /// btaddrowClick.
        /// </summary>
        public Decimal Myremise
        {
            get
            {
                return _Myremise;
            }
            set
            {
                _Myremise = value;
                RaisePropertyChanged("Myremise");
            }
        }

        /// <summary>
        /// Writes a discount of Myremise for the selected families, and does nothing when no family
        /// is selected. Each family is paired with every selected subfamily, whichever family that
        /// subfamily belongs to. For example, families [3, 7] with subfamily 12 give rows (3, 12)
        /// and (7, 12). Without subfamilies each family gets one family-level row.
        /// </summary>
        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                List<int> dd = new List<int>();
                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    dd = (SelectedItems.Select(x => x as Galvalia.Model.famille).ToList()).Select(x => x.familleid).ToList();
                }
   

                if (dd.Count > 0)
                {

                    using (var ctx = new departmentContext())
                    {
                        try
                        {
                            // All removals and additions below are sent by a single SaveChanges
                            // and committed together. On any exception the transaction is rolled
                            // back and the message box reports it, so no partial set is stored.
                            ctx.Database.BeginTransaction();
                  
                            foreach (var item in dd)
                            {
                                if (SelectedItem2s != null && SelectedItem2s.Count > 0)
                                {
                                    foreach (var item2 in (SelectedItem2s.Select(x => x as Galvalia.Model.sousfamille).ToList()))
                                    {
                                        // Any existing row for the same client, family and
                                        // subfamily is removed before the new one is added, so
                                        // each pair keeps one row.
                                        var tarifsexistants = ctx.tarifclientdets.Where(x => x.clientid == Myclient.clientid && x.familleid == item && x.sousfamilleid == item2.sousfamilleid);

                                        if (tarifsexistants != null && tarifsexistants.Any())
                                        {
                                            ctx.tarifclientdets.RemoveRange(tarifsexistants);
                                        }
                                        ctx.tarifclientdets.Add(new tarifclientdet()
                                        {
                                             clientid = Myclient.clientid,
                                             familleid = item,
                                             sousfamilleid = item2.sousfamilleid,
                                             remise = Myremise
                                              
                                        });

                                    }
                                }
                                else
                                {
                                    // A family-level save removes all of the client's rows for
                                    // that family, including rows tied to a subfamily.
                                    var tarifsexistants = ctx.tarifclientdets.Where(x => x.clientid == Myclient.clientid && x.familleid == item);
                                    if (tarifsexistants != null && tarifsexistants.Any())
                                    {
                                        ctx.tarifclientdets.RemoveRange(tarifsexistants);
                                  
                                        // Both branches add the same family-level row; they differ
                                        // only in whether old rows are removed first.
                                        ctx.tarifclientdets.Add(new tarifclientdet()
                                        {
                                             clientid = Myclient.clientid,
                                             familleid = item,
                                             remise = Myremise

                                        });
                                    }
                                    else
                                    {
                                        ctx.tarifclientdets.Add(new tarifclientdet()
                                        {
                                             clientid = Myclient.clientid,
                                             familleid = item,
                                             remise = Myremise
                                        });
                                    }
                                     
                                }

                            }


                            ctx.SaveChanges();
                            ctx.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            if (ctx.Database.CurrentTransaction != null)
                                ctx.Database.RollbackTransaction();
                            MessageBox.Show("Les remises n'ont pas été enregistrées : " + ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // Runs whether or not the save succeeded. Clearing the family selection
                        // rebuilds the subfamily and product lists, then the rows are reloaded.
                        this.SelectedItems = null;
                        remplirgriddet();
                    }




                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
