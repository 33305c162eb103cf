/*
 * Shows the component products of one chiffrage, with one row per product, and lets the user
 * narrow the list by selected fournisseur and category2 items before printing or exporting it. The
 * constructor takes a single read-only snapshot of the chiffrage's composantchiffrage rows. It
 * derives the distinct product ids from them and fills the two filter lists with only the
 * suppliers and category2 entries those components use. remplirproduit queries produitsviews for
 * those products under the current selections, joins the rows with per-product totals from the
 * snapshot and replaces Listedets. Each new selection list assigned to SelectedItems or
 * SelectedItem2s reruns that query, and the print and export buttons read the grid's visible rows
 * and columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for mpchiffrageView.xaml
    /// </summary>
    public partial class mpchiffrageView : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first read and then reused, so the constructor and every remplirproduit call
        /// share one departmentContext unless the setter replaces it.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        private departmentContext _context;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Holds the selected supplier filter items from the binding; remplirproduit casts each
        /// item to fournisseur.
        /// </summary>
        List<object> _SelectedItems;

        public virtual List<object> SelectedItems
        {
            get => _SelectedItems;
            set
            {
                // The comparison is by reference, so assigning the same list instance does not
                // refilter, while a new list with equal contents does.
                if (_SelectedItems == value)
                    return;
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
                // Every new selection list triggers a fresh database query through remplirproduit.
                remplirproduit();

            }
        }

        List<object> _SelectedItem2s;

        public virtual List<object> SelectedItem2s
        {
            get => _SelectedItem2s;
            set
            {
                if (_SelectedItem2s == value)
                    return;
                _SelectedItem2s = value;
                RaisePropertyChanged("SelectedItem2s");
                remplirproduit();
            }
        }

        /// <summary>
        /// Distinct produitcmpid values taken from Listecomposants; every product query is limited
        /// to these ids.
        /// </summary>
        private List<long> distprodid { get; set; }
        private List<composantchiffrage> Listecomposants { get; set; }
        private chiffrage Mychiffrage { get; set; }

        public mpchiffrageView(chiffrage chiff)
        {
            try
            {
                Mychiffrage = chiff;
                InitializeComponent();
                // Makes the window its own binding source, so the XAML binds directly to
                // Listefrss, Listemarques, Listedets and the selection properties.
                DataContext = this;
                Title = "Liste des Composants  Chiffrage N° " + Mychiffrage.chiffragenumero.ToString();
                // AsNoTracking loads a detached snapshot only once; the per-product totals in
                // remplirproduit come from this list, so later database changes to components are
                // not seen until the window is reopened.
                Listecomposants = composantchiffrage.GetInfo(mycontext.composantchiffrages.AsNoTracking()
                  .Where(x=>x.chiffrageid== Mychiffrage.chiffrageid))
                  .ToList();
                distprodid = Listecomposants.Select(x => x.produitcmpid).Distinct().ToList();

                // Null supplier ids are skipped. If no component has a supplier, Listefrss stays
                // null rather than becoming an empty collection.
                var disfrss = Listecomposants.Where(x => x.produitcmp.fournisseurid != null).Select(x => x.produitcmp.fournisseurid).Distinct().ToList();
                if (disfrss != null && disfrss.Any())
                {
                    Listefrss = new ObservableCollection<fournisseur>(mycontext.fournisseurs.AsNoTracking().Where(x => disfrss.Contains(x.fournisseurid)));
                }
                var distmarq = Listecomposants.Where(x => x.produitcmp.category2id != null).Select(x => x.produitcmp.category2id).Distinct().ToList();
                if (distmarq != null && distmarq.Any())

                {
                    Listemarques = new ObservableCollection<category2>(mycontext.categories2.AsNoTracking().Where(x => distmarq.Contains(x.category2id)));
                }
                // With no selections yet, the first fill lists every product used by the
                // chiffrage.
                remplirproduit();
            }
            catch (Exception es)
            {
                // Any failure while loading is reported as a message, and the window still opens
                // with whatever was filled before the error.
                DXMessageBox.Show(es.Message);
            }
        }

        ObservableCollection<fournisseur> _Listefrss;
        public ObservableCollection<fournisseur> Listefrss
        {
            get
            {
                return _Listefrss;
            }
            set
            {
                if (_Listefrss == value)
                    return;
                _Listefrss = value;
                RaisePropertyChanged("Listefrss");
            }
        }
        ObservableCollection<category2> _Listemarques;
        public ObservableCollection<category2> Listemarques
        {
            get
            {
                return _Listemarques;
            }
            set
            {
                if (_Listemarques == value)
                    return;
                _Listemarques = value;
                RaisePropertyChanged("Listemarques");
            }
        }
        ObservableCollection<produitsview> _Listedets;
        public ObservableCollection<produitsview> Listedets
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
        public void remplirproduit()
        {
            try
            {
          // Empty lists mean "no filter" for the matching condition in the query below.
          List<long> Listdistfam = new List<long>();

          List<int> Listdistsfam = new List<int>();

                if (SelectedItems != null && SelectedItems.Count>0)
                {
                    // Each selected item must be a fournisseur; any other item becomes null after
                    // the as-cast and the id access throws, which the empty catch absorbs, leaving
                    // Listedets unchanged.
                    var dd=(from x in (from x in SelectedItems select x as fournisseur).ToList() select x.fournisseurid).ToList();

               
                    Listdistfam = dd;
                }
                if (SelectedItem2s != null && SelectedItem2s.Count>0)
                {
                    Listdistsfam = (from x in (from x in SelectedItem2s select x as category2).ToList() select x.category2id).ToList();
                }

                // Each ternary becomes true when its id list is empty, which switches that filter
                // off; when a list is non-empty, rows with a null id are excluded. Example:
                // selected suppliers 3 and 7 and no category2 selection give the chiffrage's
                // products whose fournisseurid is 3 or 7, ordered by supplier, then category2id,
                // then code.
                var req = (from l1 in mycontext.produitsviews.AsNoTracking()
                           where distprodid.Contains(l1.produitid) & (Listdistfam != null && Listdistfam.Any() ? l1.fournisseurid != null && Listdistfam.Contains((long)(l1.fournisseurid)) : true) & (Listdistsfam != null && Listdistsfam.Any() ? l1.category2id != null && Listdistsfam.Contains((int)(l1.category2id)) : true)
                           orderby l1.fournisseurid, l1.category2id, l1.produitcode
                           select l1).ToList();

                // Totals per product come from the in-memory snapshot. Example: two components of
                // product 12 with qtetotal 2 and 3 and couttotal 10 and 15 give qte 5 and cout 25,
                // while prixuht is taken from whichever component comes first in the group.
                var req2 = from l1 in Listecomposants
                           group l1 by l1.produitcmpid into g
                           select new { produitid = g.Key, qte = g.Sum(v => v.qtetotal), prixuht = g.FirstOrDefault().prixuht, cout = g.Sum(v => v.couttotal) };

                // Inner join, so a product appears only if it passed the filters and also has
                // components; rows keep the order of req.
                var rq = from l1 in req
                         join l2 in req2 on l1.produitid equals l2.produitid

                         select new produitsview
                         {
                             produitid = l1.produitid,
                             produitcode = l1.produitcode,
                             reference = l1.reference,
                             produitlibelle = l1.produitlibelle,
                             barcode2=l1.barcode2,
                             fournisseurid = l1.fournisseurid,
                             fournisseur = l1.fournisseur,
                             category2id = l1.category2id,
                             category2libelle=l1.category2libelle,
                             category3id = l1.category3id,
                             category3libelle = l1.category3libelle,
                             category4id = l1.category4id,
                             category4libelle = l1.category4libelle,
                             familleid = l1.familleid,
                             famillelibelle = l1.famillelibelle,
                             sousfamilleid = l1.sousfamilleid,
                             sousfamillelibelle = l1.sousfamillelibelle,
                             qtestock = l2.qte,
                             cout_revient = l2.prixuht,
                             prix_revient = l2.cout,
                         };
                // A new collection replaces the old one, and the property setter raises the change
                // notification that rebinds the grid.
                Listedets = new ObservableCollection<produitsview>(rq);
            }
            catch (Exception)
            {
            }
        }
        public void remplirgriddet()
        {
            try
            {
                // Clears the grid by binding an empty collection.
                Listedets = new ObservableCollection<produitsview>();
            }
            catch (Exception)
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

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next cell instead of doing its default action, and marking
                // the event handled stops further processing of the key.
                if (e.Key == Key.Enter)
                {
                    ((TableView)sender).MoveNextCell();
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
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

        private void griddetfam_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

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

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reruns the query using the current supplier and category2 selections.
                remplirproduit();
            }
            catch (Exception)
            {

            }
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only rows currently visible in the grid are printed, in the grid's order; if
                // VisibleItems is not an ObservableCollection<object>, the cast gives null and the
                // empty catch means nothing is printed.
                var dt = griddetprod.VisibleItems as ObservableCollection<object>;
                var mylist=dt.Select(x=>x as produitsview).ToList();
                // The two print buttons differ only in the final boolean passed to
                // Printmpchiffragegroupe.
                mycalcul.Printmpchiffragegroupe(new ObservableCollection<produitsview>(mylist), Mychiffrage, false);
            }
            catch (Exception)
            {

            }
        }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dt = griddetprod.VisibleItems as ObservableCollection<object>;
                var mylist = dt.Select(x => x as produitsview).ToList();
                mycalcul.Printmpchiffragegroupe(new ObservableCollection<produitsview>(mylist), Mychiffrage, true);
            }
            catch (Exception)
            {

            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var frm = new exportinfo("mpchiffrage");
                var gridexp = griddetprod;
                // Only visible columns are offered for export, each described by its field name
                // and header text.
                var cls = Viewprod.VisibleColumns;
                var listexport = new List<exportdata>();
                foreach (var item in cls)
                {
                    // A column with a null Header throws here, and the catch shows the message
                    // instead of opening the export form.
                    listexport.Add(new exportdata { colonne = item.FieldName, libelle = item.Header.ToString() });
                }
                frm.gridControl2.ItemsSource = listexport;
                frm.gridcontrolfinal = gridexp;
                // Show opens the export form without blocking, and the form keeps a reference to
                // the live grid.
                frm.Show();
            }
            catch (Exception es)
            {
                DXMessageBox.Show(es.Message);
            }

        }



    }
}
