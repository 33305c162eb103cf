/*
 * Shows stock grouped by supplier. On construction it picks the saved grid layout for
 * "stockfrsView", taking the default view or else the standard one. It then builds the supplier
 * list from the suppliers that appear in stock and fills the stock list for the selected supplier.
 * The view hands its grids in through the loadgrid and loadgrid2 commands, which keep them in
 * fields, and Print reads the displayed rows of the first grid. All queries go through one lazily
 * created departmentContext, which Refresch replaces. Most commands swallow exceptions silently,
 * while ConfigMasterView and Print show the error message instead.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using System.Data.Common;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Controls;
using Syncfusion.Data;
using System.Printing;
using Galvalia.Model;

namespace Galvalia.ViewModels
{
    public class stockfrsViewModel : ViewModelBase
    {

        /// <summary>
        /// Backing field for mycontext; it stays null until the first read, so no context is opened
        /// before something asks for data.
        /// </summary>
        departmentContext? _context = null;

        protected DevExpress.Mvvm.IDocumentManagerService DocumentManagerService
        {
            get { return this.GetService<DevExpress.Mvvm.IDocumentManagerService>(); }
        }
        protected departmentContext mycontext
        {
            // Creates the context on first use and reuses it afterwards; the setter swaps in a new
            // one without disposing the old.
            get { return _context ??= new departmentContext(); }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        int _Myviewid;

        masterview? _Selectedview;

        /// <summary>
        /// The busy flag starts true and is only changed through IsBusy.
        /// </summary>
        bool _isBusy = true;
        /// <summary>
        /// While this is true, setting Myviewid does not broadcast the layout-refresh message, so
        /// the constructor's choice of view sends nothing.
        /// </summary>
        bool _is_first = true;

        bool refrechcolumns = true;

        private ObservableCollection<fournisseur> _Listefournisseurs = new ObservableCollection<fournisseur>();
        private ObservableCollection<stock> _Listestocks = new ObservableCollection<stock>();

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Skips the notification when the value is unchanged.
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public stockfrsViewModel()
        {
            try
            {
                // Every read of Lookupviews queries the database again through mydbinit, so this
                // search and the standard-view search below each make their own call. A null
                // list from the getter leaves Myviewid at 0.
                var viewdef = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();

                if (viewdef != null)
                {
                    // A view flagged as default wins over the standard one; the first match in
                    // list order is used if several carry the flag.
                    Myviewid = viewdef.masterviewid;
                }
                else
                {
                    var viewstanndard = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (viewstanndard != null)
                    {
                        Myviewid = viewstanndard.masterviewid;

                        RaisePropertyChanged(nameof(Myviewid));
                    }
                }

                // Reduces the stock rows to distinct supplier ids, then loads only those
                // suppliers. With stock from suppliers 3, 3 and 7, the list holds suppliers 3 and
                // 7, and suppliers without stock never appear.
                var distfrs = stock.GetstockInfofrs(mycontext.stocks).Select(x => x.fournisseur.fournisseurid).Distinct();
                if (distfrs != null)
                {
                    _Listefournisseurs = new ObservableCollection<fournisseur>(mycontext.fournisseurs.Where(x => distfrs.Contains(x.fournisseurid)));
                }
                else
                    _Listefournisseurs.Clear();

                RaisePropertyChanged(nameof(Listefournisseurs));

                // No supplier is selected yet at this point, so this call empties the stock list
                // and notifies the grid.
                remplir_griddet();

            }
            catch (Exception)
            {


            }
        }


        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged(nameof(Myviewid));
                // Other views listen for the "Myviewrefrech" string to reload their columns; it is
                // sent only when both flags allow it.
                if ((!_is_first) && (refrechcolumns))
                    Messenger.Default.Send<String>("Myviewrefrech");


            }
        }

        public masterview? Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;

                RaisePropertyChanged(nameof(Selectedview));
            }
        }

        List<masterview> _view = new List<masterview>();
        public List<masterview> Lookupviews
        {
            get
            {
                // The getter queries on every read, so a list assigned through the setter is
                // replaced by fresh database data the next time it is read.
                try
                {
                    _view = mydbinit.GetListMasterview("stockfrsView", mycontext);
                    return _view;
                }
                catch (Exception)
                {


                }
                // A failed query yields null rather than an empty list, which is why callers read
                // it with ?. .
                return null;

            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);

            }
        }
        public virtual List<string> Listprint { get; set; }
        private void Inpc_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
        }

        // propriétés publiques pour la liaison aux contrôles de l'interface utilisateur
        public int Mytypeid { get; set; }
        public long? Myclientid { get; set; }
        public long? Myfournisseurid { get; set; }
        public long Mydocumentid { get; set; }
        public string Mylibelle { get; set; }
        public string Mydescription { get; set; }
        public DateTime Mydate { get; set; }


        stock? _Selectedstock;
        public stock? Selectedstock
        {
            get { return _Selectedstock; }
            set
            {
                // Reference comparison: reassigning the same stock object raises nothing.
                if (_Selectedstock == value) return;
                _Selectedstock = value;
                RaisePropertyChanged(nameof(Selectedstock));
            }
        }
        fournisseur? mySelectedfournisseur;
        public fournisseur? Selectedfournisseur
        {
            get { return mySelectedfournisseur; }
            set
            {
                if (mySelectedfournisseur == value) return;
                mySelectedfournisseur = value;
                RaisePropertyChanged(nameof(Selectedfournisseur));
            }
        }
        fournisseur? myCurrentItem;
        public fournisseur? MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // A null value switches to new-supplier mode. This runs before the equality check,
                // so the blank supplier, empty fields and current date are reset even when the
                // item was already null.
                if (value == null)
                {

                    ISNEW = true;
                    Selectedfournisseur = new fournisseur();
                    Mylibelle = "";
                    Mydescription = "";
                    Tilefournisseur = "Nouveau fournisseur";
                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged(x => x.Mydate);
                    this.RaisePropertyChanged(x => x.Mylibelle);
                    this.RaisePropertyChanged(x => x.Mydescription);

                }
                // When the item is unchanged, MyCurrentItem itself raises no notification; that
                // case is covered by Newfournisseur raising it explicitly.
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (myCurrentItem != null)
                {
                    try
                    {

                        ISNEW = false;

                        // Selecting a supplier does not reload its stock; Editfrs or Refresch must
                        // run for Listestocks to follow the selection.
                        Selectedfournisseur = MyCurrentItem;

                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        public virtual string TileEdit
        {
            get;
            set;
        }
        public virtual string Tilefournisseur
        {
            get;
            set;
        }
        public virtual bool ISNEW
        {
            get;
            set;
        }


        [Command]
        public void Newfournisseur(object obj)
        {
            try
            {
                // Goes through the setter so the new-supplier reset runs; the explicit
                // notification below reaches the view even if the item was already null.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception)
            {

            }
        }
        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid2;
        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // The command parameter is expected to be the grid; any other object leaves
                    // the field null because of the as cast.
                    mygrid2 = obj as SfDataGrid;

                }
            }
            catch (Exception)
            {


            }
        }
        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid;
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Print reads its rows from this grid, so this command must have run with the
                    // grid before printing.
                    mygrid = obj as SfDataGrid;

                }
            }
            catch (Exception)
            {


            }
        }

        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                // The class name builds both identifiers: "stockfrsView" gives the view name
                // "EditMasterViewstockfrsView" and the tab id "MasterViewstockfrsView".
                var viewname = "EditMasterView" + classename;
                var vm = detailMasterViewModel.Create(null, classename, viewname);

                // The parent link lets the editor reach this view model after changing a layout.
                vm.ParentViewModel = this;
                TabItem mytb = new TabItem(new Galvalia.Views.EditMasterView(null) { DataContext = vm }, "MasterView" + classename, viewname, null);

                DevAVDbViewModel.DefaultMenu.Showdetail(mytb);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        void remplir_griddet()
        {
            try
            {
                if (Selectedfournisseur != null)
                {
                    // Filters stock by the supplier of each row's product and lets
                    // stock.GetstockInfo shape the rows before wrapping them in a new collection.
                    // A new collection is assigned rather than refilled, so the notification below
                    // is what rebinds the grid.
                    _Listestocks = new ObservableCollection<stock>(stock.GetstockInfo(mycontext.stocks.Where(x => x.produit.fournisseurid == Selectedfournisseur.fournisseurid)));
                }
                else
                    _Listestocks.Clear();


                RaisePropertyChanged(nameof(Listestocks));

            }
            catch (Exception)
            {

            }

        }

        [Command]
        public void Refresch()
        {


            try
            {


                // A fresh context discards entities cached by the previous one, so edits made
                // elsewhere are picked up. Only the stock list is reloaded; the supplier list
                // keeps what the constructor built.
                mycontext = new departmentContext();



                remplir_griddet();
            }
            catch (Exception)
            {

            }
        }

        [Command]
        public void Editfrs(object obj)
        {
            try
            {
                // Reloads the stock rows for whichever supplier is currently selected.
                remplir_griddet();
            }
            catch (Exception)
            {

            }
        }

        [Command]
        public void Edit(object obj)
        {
        }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // Closes the tab registered under the same "stockfrsView" key used to look up the
                // saved layouts.
                DevAVDbViewModel.DefaultMenu.RemoveByid("stockfrsView");
            }
            catch (Exception)
            {
            }
        }

        public ObservableCollection<fournisseur> Listefournisseurs
        {
            get
            {
                try
                {
                    return _Listefournisseurs;
                }
                catch (Exception)
                {


                }
                return null;

            }
            set
            {
                _Listefournisseurs = value;
                RaisePropertyChanged(nameof(Listefournisseurs));

            }
        }

        public ObservableCollection<stock> Listestocks
        {
            get
            {
                try
                {
                    return _Listestocks;
                }
                catch (Exception)
                {


                }
                return null;

            }
            set
            {
                _Listestocks = value;
                RaisePropertyChanged(nameof(Listestocks));

            }
        }

        [Command]
        public void Print(string obj)
        {
            try
            {
                // Printing needs a supplier, because its name goes into the title.
                if (Selectedfournisseur == null) return;

                string mytitle = "";
                // The parameter chooses the report: "0" full stock, "1" stock without values, "2"
                // preparation stock. Any other value prints with an empty title.
                switch (obj)
                {
                    case "0":
                        {
                            mytitle = "Stock/Fournisseur : " + Selectedfournisseur.nom;


                            break;
                        }
                    case "1":
                        {
                            mytitle = "Stock Non Valorisé/Fournisseur : " + Selectedfournisseur.nom;


                            break;
                        }

                    case "2":
                        {
                            mytitle = "Stock Préparatoire/Fournisseur : " + Selectedfournisseur.nom;


                            break;
                        }
                    default:
                        break;
                }

                // Takes the rows as the grid currently shows them, after its sorting and
                // filtering, rather than Listestocks. Rows that are not stock become null entries.
                // If loadgrid never ran, mygrid is null and the exception ends in the message box
                // below.
                ObservableCollection<stock> mystockitem = new ObservableCollection<stock>(mygrid.View.Records.Select(recordentry => recordentry.Data).Select(x => x as stock).ToList());

                // The raw parameter is passed on so the printing side can pick the matching
                // layout.
                mycalcul.PrintMystockfrsliste(mystockitem, mytitle, obj.ToString());






            }
            catch (Exception ex)
            {


                DXMessageBox.Show(ex.Message);
            }

        }

    }
}
