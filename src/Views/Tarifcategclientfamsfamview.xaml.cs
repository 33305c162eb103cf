/*
 * Edits the discount rows (tarifclientdet) of one client category, each tied to a family and
 * optionally a sub-family, and lists the products those rows cover. The control is its own
 * DataContext. Setting Mycategorieid reloads Listedets through remplirgriddet. The family and
 * sub-family selections rebuild Listedetaffect2s and the product list through remplirproduit2.
 * Moving the current tariff row rebuilds the product list through remplirproduit, applying that
 * row's discount. Reads use the shared, lazily created mycontext with AsNoTracking, while each
 * write opens its own departmentContext and then reloads the tariff grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Windows.Forms;
using System.Windows.Threading;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for Tarifcategclientfamsfamview.xaml
    /// </summary>
    ///
    public partial class tarifcategclientfamsfamView : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region NotifyPropertyChanged

        /// <summary>
        /// Shared context for the read-only queries; it is created on first use and kept for the
        /// control's lifetime.
        /// </summary>
        private departmentContext _context = null;
        protected departmentContext mycontext
        {
            get
            {
                return _context ??= new departmentContext();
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
            // If there are any subscribers to the event, raise it
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region selection af



        /// <summary>
        /// Families picked in the family grid, held as objects and cast to famille when read.
        /// </summary>
        private List<object> _SelectedItems;
        public virtual List<object> SelectedItems
        {
            get
            {
                return _SelectedItems;
            }

            set
            {
                // Assigning the same list instance again does nothing, so none of the reloads
                // below run.
                if (_SelectedItems == value)
                    return;

                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
                ((DevExpress.Xpf.Grid.DataControlBase)griddetfam).CurrentItem = null;

                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    // Each selected object is cast to famille to collect its id, e.g. families 3
                    // and 5 give [3, 5], which restricts the sub-family list to those two
                    // families.
                    List<int> ls = SelectedItems.Select(x => x as famille).ToList().Select(x => x.familleid).ToList();
                    Listedetaffect2s = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking().Where(x => ls.Contains(x.familleid)));
                }
                else
                {
                    // With no family selected, the sub-family list is emptied rather than filled
                    // with every sub-family.
                    Listedetaffect2s = new ObservableCollection<sousfamille>();
                }
                remplirproduit2();
            }
        }

        private List<object> _SelectedItem2s;
        public virtual List<object> SelectedItem2s
        {
            get
            {
                return _SelectedItem2s;
            }

            set
            {
                if (_SelectedItem2s == value)
                    return;

                _SelectedItem2s = value;
                RaisePropertyChanged("SelectedItem2s");
                // A change in the sub-family selection only narrows the product list; the selected
                // families are left unchanged.
                remplirproduit2();
            }
        }

        /// <summary>
        /// DataContext is set to the control itself so that the XAML bindings resolve to its own
        /// properties; Mycategorieid stays 0 here, so remplirgriddet leaves Listedets empty.
        /// </summary>
        public tarifcategclientfamsfamView()
        {
            try
            {
                this.InitializeComponent();

                this.DataContext = this;
                remplirgriddet();
            }
            catch (Exception ex)
            {

            };
        }

        /// <summary>
        /// The explicit remplirgriddet call is needed because the Mycategorieid setter returns
        /// early when the value does not change, which is the case for the default 0.
        /// </summary>
        public tarifcategclientfamsfamView(int categorieid = 0)
        {
            try
            {
                this.InitializeComponent();

                this.DataContext = this;
                Mycategorieid = categorieid;
                remplirgriddet();
            }
            catch (Exception ex)
            {

            };
        }

        /// <summary>
        /// Lazily loads every family on first read; later reads reuse the same collection until it
        /// is replaced through the setter.
        /// </summary>
        private ObservableCollection<famille> _Listedetaffects;
        public ObservableCollection<famille> Listedetaffects
        {
            get
            {
                if (_Listedetaffects == null)
                {
                    _Listedetaffects = new ObservableCollection<famille>((from x in mycontext.familles.AsNoTracking()
                                                                                select x));
                }
                return _Listedetaffects;
            }

            set
            {
                if (_Listedetaffects == value)
                    return;

                _Listedetaffects = value;
                RaisePropertyChanged("Listedetaffects");
            }
        }

        private ObservableCollection<sousfamille> _Listedetaffect2s;
        public ObservableCollection<sousfamille> Listedetaffect2s
        {
            get
            {
                return _Listedetaffect2s;
            }

            set
            {
                if (_Listedetaffect2s == value)
                    return;

                _Listedetaffect2s = value;
                RaisePropertyChanged("Listedetaffect2s");
            }
        }

        private ObservableCollection<tarifclientdet> _Listedets;
        public ObservableCollection<tarifclientdet> Listedets
        {
            get
            {
                return _Listedets;
            }

            set
            {
                if (_Listedets == value)
                    return;

                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }
        private ObservableCollection<produit> _Listedet1s;
        public ObservableCollection<produit> Listedet1s
        {
            get
            {
                return _Listedet1s;
            }

            set
            {
                if (_Listedet1s == value)
                    return;

                _Listedet1s = value;
                RaisePropertyChanged("Listedet1s");
            }
        }
        /// <summary>
        /// Rebuilds Listedet1s from the family and sub-family selections, keeping only products
        /// with isvente true and ismasque false.
        /// </summary>
        public void remplirproduit2()
        {
            try
            {
                List<int> Listdistfam = new List<int>();
                List<int> Listdistsfam = new List<int>();

                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    List<int> ls = SelectedItems.Select(x => x as famille).ToList().Select(x => x.familleid).ToList();
                    Listdistfam = ls;
                }

                if (SelectedItem2s != null && SelectedItem2s.Count > 0)
                {
                    List<int> ls = SelectedItem2s.Select(x => x as sousfamille).ToList().Select(x => x.sousfamilleid).ToList();
                   Listdistsfam = ls;
                }

                // The sub-family filter applies only when at least one sub-family is selected. For
                // example, families [3, 5] with sub-families [12] keep products of family 3 or 5
                // whose sousfamilleid is 12, and with no sub-family selected every product of
                // families 3 and 5 is kept.
                if (Listdistfam.Count > 0)
                {
                    Listedet1s = new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true && x.ismasque == false
                                                                    && Listdistfam.Contains(x.familleid)
                                                                      && ((Listdistsfam.Count > 0) ? Listdistsfam.Contains(x.sousfamilleid): true))));
                }
                else
                {
                    Listedet1s = new ObservableCollection<produit>();
                }
            }
            catch (Exception ex)
            {

            };
        }
        /// <summary>
        /// Tariff row last made current in griddetfam; griddetfam_CurrentItemChanged sets it and
        /// remplirproduit reads it for its family and sub-family filter.
        /// </summary>
        public tarifclientdet MycurrentItem { get; set; }
        /// <summary>
        /// Lists the products covered by the current tariff row and shows each one's price after
        /// that row's discount.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                if (((DevExpress.Xpf.Grid.DataControlBase)this.griddetfam).CurrentItem != null)
                {
                    tarifclientdet cr= ((DevExpress.Xpf.Grid.DataControlBase)this.griddetfam).CurrentItem as tarifclientdet;
                    // A row with a sousfamilleid restricts the list to that sub-family; a row
                    // without one takes every sub-family of its family.
                    Listedet1s = new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true && x.ismasque == false 
                                                                    && x.familleid== MycurrentItem.familleid 
                                                                      && ((MycurrentItem.sousfamilleid!=null)? x.sousfamilleid == MycurrentItem.sousfamilleid: true))));

                    foreach (var item in Listedet1s)
                    {
                        item.remisefamille = cr.remise;
                        // The net price is ttc_vente reduced by the percentage held in remise,
                        // e.g. 200 with a remise of 15 gives 200 × 0.85 = 170.
                        item.prixnet = item.ttc_vente * (1 - (item.remisefamille / 100));
                    }
                }
                else
                {
                    Listedet1s = new ObservableCollection<produit>();
                }
            }
            catch (Exception ex)
            {

            };
        }
        /// <summary>
        /// Reloads the tariff rows of the current category and selects the last one in the grid.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                // A category id of 0 or below yields an empty list instead of a query.
                if(Mycategorieid > 0)
                {
                    Listedets = new ObservableCollection<tarifclientdet>(tarifclientdet.GetProduitInfo(mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientcategorieid == Mycategorieid )));
                }
                else
                {
                    Listedets = new ObservableCollection<tarifclientdet>();
                }

                // Selecting the last row gives the grid a row to show after each reload, including
                // after an add or a delete.
                if (Listedets != null && Listedets.Any())
                {
                    ((DevExpress.Xpf.Grid.DataControlBase)this.griddetfam).SelectedItem = Listedets.LastOrDefault();
                }
            }
            catch (Exception ex)
            {

            };
        }

        #endregion
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {
        }

        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {
        }

        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next cell and is marked handled, so the grid does not apply
                // its own Enter behaviour.
                if (e.Key == Key.Enter)
                {
                    ((DevExpress.Xpf.Grid.TableView)sender).MoveNextCell();
                    e.Handled = true;
                }

                // Forwards the same event arguments to the control's own OnPreviewKeyDown, for
                // every key.
                base.OnPreviewKeyDown(e);
            }

            catch (Exception ex)
            {

            };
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
        /// Keeps MycurrentItem in step with the grid before remplirproduit reads it; a current item
        /// that is not a tarifclientdet leaves MycurrentItem null.
        /// </summary>
        private void griddetfam_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                if (((DevExpress.Xpf.Grid.DataControlBase)this.griddetfam).CurrentItem != null)
                {
                    MycurrentItem =((DevExpress.Xpf.Grid.DataControlBase)this.griddetfam).CurrentItem as tarifclientdet;
                }
                else
                {
                    MycurrentItem = null;
                }
                remplirproduit();
            }
            catch (Exception ex)
            {

            };
        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Deletes the current tariff row from the database, looking it up again by
        /// tarifclientdetid in a fresh context, because the rows on screen were loaded without
        /// tracking.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = ((DevExpress.Xpf.Grid.DataControlBase)griddetfam).CurrentItem as tarifclientdet;
                // With no current row the handler returns before opening any context.
                if (((DevExpress.Xpf.Grid.DataControlBase)griddetfam).CurrentItem == null) { return; }
                using (
                departmentContext context = new departmentContext())
                {
                    try
                    {
                        tarifclientdet tarifasupprimer = context.tarifclientdets.Where(x => x.tarifclientdetid == item.tarifclientdetid).FirstOrDefault();
                        if(tarifasupprimer != null)
                        {
                            context.tarifclientdets.Remove(tarifasupprimer);
                            context.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    { }
                }
               // Runs whether or not the delete succeeded, so the grid always reflects what is
               // stored.
               remplirgriddet();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Validates edits to the remise cell and writes an accepted value straight to the
        /// database, so no separate save step exists for cell edits.
        /// </summary>
        private void Viewfam_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                // Cells other than remise are not validated here and keep their default validity.
                if (e.Column.FieldName != "remise")
                {
                    return;
                }
                bool isInt = false;
                try
                {
                   tarifclientdet  rr = (tarifclientdet)e.Row;
                    if (e.Column.FieldName== "remise")
                    {
                        if (e.Value != null)
                        {
                            decimal price;
                            // The value is parsed with the current culture and must be zero or
                            // more, e.g. "12.5" passes while "-3" and "abc" mark the cell invalid.
                            isInt = decimal.TryParse(e.Value.ToString(), out price);
                            e.IsValid = isInt && price >= 0;
                            if (!e.IsValid) { return; }

                            decimal rt=Convert.ToDecimal(e.Value);

                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                 // The stored row is found by category, family and sub-family
                                 // rather than by its id; if no row matches, nothing is written
                                 // and the cell stays valid.
                                 tarifclientdet tarifexistant = context.tarifclientdets.Where(x => x.clientcategorieid == Mycategorieid && x.familleid == rr.familleid && x.sousfamilleid == rr.sousfamilleid).FirstOrDefault();
                                    if (tarifexistant != null)
                                    {
                                        // The update runs in an explicit transaction, so a failure
                                        // in SaveChanges can be rolled back in the catch below.
                                        context.Database.BeginTransaction();
                                        tarifexistant.remise = rt;
                                        context.tarifclientdets.Attach(tarifexistant);
                                        context.Entry(tarifexistant).State = EntityState.Modified;
                                        context.SaveChanges();


                                        context.Database.CommitTransaction();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A database failure marks the cell invalid and shows the
                                    // exception message as its error.
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                    context.Database.RollbackTransaction();
                                }
                            }
                            return;
                        }

                        // Reached only when the value is null, which marks the cell invalid.
                        e.IsValid = false;
                    }
                }
                catch (Exception ex) { }
            }
            catch (Exception ex1) { };
        }

        /// <summary>
        /// Discount percentage given to the rows created by btaddrowClick; the setter raises
        /// PropertyChanged even when the value is unchanged.
        /// </summary>
        private decimal _Myremise;
        public decimal Myremise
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
        /// Creates or replaces the discount rows of the current category for the selected families,
        /// and for the selected sub-families when there are any, all with the remise in Myremise.
        /// </summary>
        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A category must be chosen first, because every new row stores Mycategorieid.
                if (Mycategorieid <= 0) { return; }

                List<int> Listdistfam = new List<int>();
                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    List<int> ls = SelectedItems.Select(x => x as famille).ToList().Select(x => x.familleid).ToList();
                    Listdistfam = ls;
                }

                if (Listdistfam.Count > 0)
                {
                    using (departmentContext context = new departmentContext())
                    {
                        try
                        {
                            context.Database.BeginTransaction();
                            // Every change below belongs to one transaction, so an exception rolls
                            // back the rows already saved by the per-sub-family SaveChanges calls.
                            foreach (var item in Listdistfam)
                            {
                                // When sub-families are selected, each one is paired with each
                                // selected family, and no family-level row is written for that
                                // family.
                                if (SelectedItem2s != null && SelectedItem2s.Count > 0)
                                {
                                    List<sousfamille> ss2 = SelectedItem2s.Select(x => x as sousfamille).ToList();

                                    foreach (var detpaye in ss2)
                                    {
                                        // An existing row for the same category, family and
                                        // sub-family is removed before its replacement is added,
                                        // so each combination keeps a single row.
                                        var ddr = context.tarifclientdets.Where(x => x.clientcategorieid == Mycategorieid && x.familleid == item && x.sousfamilleid == detpaye.sousfamilleid);

                                        if (ddr != null && ddr.Any())
                                        {
                                            context.tarifclientdets.RemoveRange(ddr);
                                        }
                                        context.tarifclientdets.Add(new tarifclientdet() { clientcategorieid = Mycategorieid, familleid = item, sousfamilleid = detpaye.sousfamilleid, remise = Myremise});

                                        context.SaveChanges();
                                    }
                                    continue;
                                }

                                // Without a sub-family selection, every row of the category and
                                // family is removed, including any sub-family rows, and one
                                // family-level row with no sousfamilleid replaces them. For
                                // example, category 4, family 3 and Myremise 10 leave a single row
                                // (4, 3, 10).
                                var tarifsexistants = context.tarifclientdets.Where(x => x.clientcategorieid == Mycategorieid && x.familleid == item);

                                if (tarifsexistants != null && tarifsexistants.Any())
                                {
                                    context.tarifclientdets.RemoveRange(tarifsexistants);

                                    context.tarifclientdets.Add(new tarifclientdet() { clientcategorieid = Mycategorieid, familleid = item, remise = Myremise });
                                }
                                else
                                {
                                    context.tarifclientdets.Add(new tarifclientdet() { clientcategorieid = Mycategorieid, familleid = item, remise = Myremise });
                                }

                            }
                            // Saves the family-level rows, which are only added to the context
                            // inside the loop.
                            context.SaveChanges();
                            context.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {

                            // The check guards against calling RollbackTransaction when no
                            // transaction was started.
                            if (context.Database.CurrentTransaction != null)
                                context.Database.RollbackTransaction();
                            System.Windows.MessageBox.Show("Les remises n'ont pas été enregistrées : " + ex.Message, "Remise/Categorieclient", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        // Clearing the family selection empties the sub-family and product lists
                        // through the SelectedItems setter before the tariff grid is reloaded.
                        SelectedItems=null;
                        remplirgriddet();
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Client category whose discount rows are shown; a new value reloads the tariff grid, and
        /// setting the current value again does nothing.
        /// </summary>
        private int _Mycategorieid;
        public int Mycategorieid
        {
            get
            {
                return _Mycategorieid;
            }
            set
            {
                if (_Mycategorieid != value)
                {
                    _Mycategorieid = value;
                }
                else
                {
                    return;
                }

                RaisePropertyChanged("Mycategorieid");
                try
                {
                    remplirgriddet();
                }
                catch (Exception ex)
                { }
            }
        }

        /// <summary>
        /// Lazily loads all client categories for the category lookup; a query failure is caught,
        /// so the getter can return null.
        /// </summary>
        private List<clientcategorie> _LookUpcategories;
        public List<clientcategorie> LookUpcategories
        {
            get
            {
                try
                {
                    {
                        if (_LookUpcategories == null)
                        {
                            _LookUpcategories = new List<clientcategorie>((from x in mycontext.clientcategories.AsNoTracking()
                                                                                 select x));
                        }
                    }
                }
                catch (Exception ex)
                { }
                return _LookUpcategories;
            }

            set
            {
                if (_LookUpcategories == value)
                    return;

                _LookUpcategories = value;
                RaisePropertyChanged("LookUpcategories");
            }
        }

        /// <summary>
        /// Hosts clientcategorieView in a new window and reloads the category list once that window
        /// closes.
        /// </summary>
        private void btnewcategorie_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                clientcategorieView gt = new clientcategorieView();

                System.Windows.Window myw12 = new System.Windows.Window();
                myw12.Content = gt;

                myw12.Title = "Categories Client";

                myw12.Closed += Wpp_Closed;
                mydbinit.Showwindow(myw12);
            }
            catch (Exception ex)
            { };
        }

        /// <summary>
        /// Replaces LookUpcategories with a fresh query so the lookup picks up categories added or
        /// changed in the closed window; the setter raises PropertyChanged for the bindings.
        /// </summary>
        private void Wpp_Closed(object? sender, EventArgs e)
        {
            try
            {
                LookUpcategories = new List<clientcategorie>((from x in mycontext.clientcategories.AsNoTracking()
                                                                     select x));
            }
            catch (Exception ex)
            { };
        }
    }
}
