/*
 * Backs a WPF screen that lists, adds, edits and deletes one client's stock entries, loaded
 * through Entity Framework Core. A long navigation parameter sets the client id, fills the product
 * lookup, loads the list and clears the form. Setting MyCurrentItem, whether to an entry or to
 * null, copies that entry's values into the flat editing properties, or blanks them for a new
 * entry. Save and delete each open their own short-lived context, then reload the list and reset
 * the form. The list can be narrowed by an optional date range and printed from the grid captured
 * by Getgridprint.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;
using System.Linq;
using Galvalia.Localization;

namespace Galvalia.ViewModels {
    public class entreecltViewModel : DevExpress.Mvvm.ViewModelBase {
        departmentContext _context;
        protected DevExpress.Mvvm.IDocumentManagerService DocumentManagerService { get { return this.GetService<DevExpress.Mvvm.IDocumentManagerService>( ); } }
        protected departmentContext mycontext {
            get {
                // Creates the shared context on first use; the list query and Print both read
                // through it, and Refresch swaps in a new one.
                return _context ?? ( _context = new departmentContext( ) );
            }
            set {
                _context = value;
                this.RaisePropertyChanged( "mycontext" );
            }
        }

        public bool IsBusy {
            get => _isBusy;
            set {
                if( value == _isBusy ) {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged( "IsBusy" );
            }
        }

        /// <summary>
        /// Starts true, so a busy state is reported from construction on.
        /// </summary>
        private bool _isBusy = true;
        ObservableCollection<produitclt> _LookUpproduits;

        /// <summary>
        /// Starts as an empty collection so the grid has something to bind to before the first
        /// load.
        /// </summary>
        ObservableCollection<entreeclt> _Listeentreeclts = new ObservableCollection<entreeclt>( );
        public entreecltViewModel() {
            try {
                // Myclientid is still 0 here, so this first load returns only entries whose
                // clientid is 0.
                remplir_griddet();
            } catch( Exception ) {
            }
        }
        protected override void OnParameterChanged( object parameter ) {
            base.OnParameterChanged( parameter );
            try {
                // Any parameter that is not a boxed long is ignored, leaving client, lookup and
                // list untouched.
                if( parameter != null && parameter is long ) {
                    Myclientid = (long)parameter;
                    // Products come from a different context (mydbinit.mycontext) than the list,
                    // filtered to the same client id.
                    _LookUpproduits = new ObservableCollection<produitclt>( produitclt.GetProduitInfo(
                        mydbinit.mycontext.produitclts.AsNoTracking( )
                        .Where( x => x.clientid == Myclientid ) ) );
                    this.RaisePropertyChanged( "LookUpproduits" );
                    remplir_griddet();
                    // Clears the form so it opens in new-entry mode for the newly chosen client.
                    Newentreeclt( null );
                }
            } catch( Exception ) {
                throw;
            }
        }

        public ObservableCollection<produitclt> LookUpproduits {
            get {
                try {
                    return _LookUpproduits;
                } catch( Exception ) {
                }
                return null;
            }
            set {
                _LookUpproduits = value;
                this.RaisePropertyChanged( "LookUpproduits" );
            }
        }
        void Inpc_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e ) {
        }

        public decimal Myqte {
            get; set;
        }
        public decimal Myqtetheo {
            get; set;
        }
       
        public decimal Myecart {
            get; set;
        }
        public int Mytypeid {
            get; set;
        }
        public long Myclientid {
            get; set;
        }
        public long? Myfournisseurid {
            get; set;
        }
        public long Mydocumentid {
            get; set;
        }
        public string Mylibelle {
            get; set;
        }
        public string Mydescription {
            get; set;
        }
        public DateTime Mydate {
            get; set;
        }
        public long Myproduitid {
            get => _Myproduitid;

            set {
                if( _Myproduitid != value ) {
                    _Myproduitid = value;
                }
                // Raises the change even when the value is the same, so bindings refresh on every
                // assignment.
                this.RaisePropertyChanged( "Myproduitid" );
            }
        }
        public entreeclt Selectedentreeclt {
            get => mySelectedentreeclt;
            set {
                // Assigning the same reference again raises nothing.
                if( mySelectedentreeclt == value ) {
                    return;
                }
                mySelectedentreeclt = value;

                this.RaisePropertyChanged( x => x.Selectedentreeclt );
            }
        }
        public produitclt SelectedProduct {
            get => selectedProduct;
            set {
                // Unlike Selectedentreeclt, this raises the change even when the same product is
                // assigned again.
                if( selectedProduct != value ) {
                    selectedProduct = value;
                }
                this.RaisePropertyChanged( "SelectedProduct" );
            }
        }
        protected entreeclt mySelectedentreeclt, myCurrentItem;
        protected produitclt selectedProduct;
        long _Myproduitid;
        public entreeclt MyCurrentItem {
            get => myCurrentItem;
            set {
                // The reset runs before the equality check, so assigning null clears the form even
                // when the current item is already null.
                if( value == null ) {
                    ISNEW = true;
                    Selectedentreeclt = new entreeclt( );
                    SelectedProduct = null;
                    Mylibelle = "";
                    Mydescription = "";
                    Myqte = 0;
                    Myqtetheo = 0;
                    Myecart = 0;
                    this.Tileentreeclt = "Nouveau Entree";
                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged( x => x.Mydate );
                    this.RaisePropertyChanged( x => x.Mydescription );
                }
                // When both are null the method stops here without raising MyCurrentItem, which is
                // why Newentreeclt raises it itself.
                if( myCurrentItem == value ) {
                    return;
                }
                myCurrentItem = value;
                this.RaisePropertyChanged( x => x.MyCurrentItem );
                // Loading an existing entry copies its fields into the editing properties. Myqte,
                // Myqtetheo, Myecart and Mydescription are plain auto-properties, hence the
                // explicit change notices below.
                if( myCurrentItem != null ) {
                    try {
                        ISNEW = false;
                        Selectedentreeclt = MyCurrentItem;
                        Mydescription = myCurrentItem.description;
                        this.Myqte = myCurrentItem.qte;
                        this.Myqtetheo = myCurrentItem.qtetheo;
                        this.Myecart = myCurrentItem.ecart;
                        SelectedProduct = myCurrentItem.produitclt;

                        if( SelectedProduct != null ) {
                            Myproduitid = SelectedProduct.produitcltid;
                            Tileentreeclt = "Détail Entree  " + SelectedProduct.libelle;
                        }
                        else {
                            // An entry with no product gets product id 0 and a title with no
                            // product name.
                            Myproduitid = 0;
                            Tileentreeclt = "Détail Entree  ";

                        }
                        Mydate = MyCurrentItem.date;

                        this.RaisePropertyChanged( x => x.Mydate );
                        this.RaisePropertyChanged( x => x.Myqte );
                        this.RaisePropertyChanged( x => x.Myqtetheo );
                        this.RaisePropertyChanged( x => x.Myecart );
                        this.RaisePropertyChanged( x => x.Mydescription );
                    } catch( Exception ) {
                    }
                }
            }
        }

        public virtual string TileEdit {
            get; set;
        }
        public virtual string Tileentreeclt {
            get; set;
        }

        public virtual bool ISNEW {
            get; set;
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Newentreeclt(object obj) {

            try {

                // Routes through the setter's null branch, which resets every editing field and
                // sets ISNEW.
                MyCurrentItem = null;
                ISNEW = true;

                // Needed because the setter skips its own notice when MyCurrentItem was already
                // null.
                this.RaisePropertyChanged( x => x.MyCurrentItem );
            } catch( Exception ) {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Deleteentreeclt(object obj) {
            try {
                // Does nothing and asks nothing when no entry is selected.
                if( myCurrentItem == null )
                    return;
                MessageBoxResult result = DXMessageBox.Show( ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question );
                if( result != MessageBoxResult.Yes ) {
                    return;
                }
                using( departmentContext dc = new departmentContext( ) ) {
                    // Loads a tracked copy by id in a fresh context, because list rows come from
                    // an AsNoTracking query and are not tracked by any context.
                    var F = dc.entreeclts.Where( x => x.entreecltid == myCurrentItem.entreecltid ).FirstOrDefault( );
                    if( F != null ) {
                        dc.entreeclts.Remove( F );
                        dc.SaveChanges( );
                    }
                }
                // Reloads so the removed row leaves the grid, then clears the form.
                remplir_griddet();
                MyCurrentItem = null;
            } catch( Exception exp ) {
                MessageBox.Show( exp.Message, "", MessageBoxButton.OK, MessageBoxImage.Error );
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Saveentreeclt(object obj) {
            try {
                // A quantity of zero or below leaves the method without saving or showing a
                // message.
                if( Selectedentreeclt == null || Myqte <= 0 || Mydate == null ) {
                    return;
                }

                using( departmentContext dc = new departmentContext( ) ) {
                    if( ISNEW ) {
                        // A new entry takes the entered quantity as its expected quantity too, so
                        // it always starts with a gap of 0; SelectedProduct must be set here or
                        // the product id read throws and the error is shown in a message box.
                        dc.entreeclts.Add( new entreeclt {
                            clientid = Myclientid,
                            qte = Myqte,
                            qtetheo = Myqte,
                            ecart = 0,
                            description = Mydescription,
                            date = Mydate,
                            produitcltid = SelectedProduct.produitcltid
                        } );
                        dc.SaveChanges( );
                    }
                    else {
                        // Edits the grid's own object in place. The gap is actual minus expected:
                        // with qtetheo 10 and qte 8, ecart becomes -2.
                        Selectedentreeclt.qte = Myqte;
                        Selectedentreeclt.ecart = Myqte - Myqtetheo;
                        Selectedentreeclt.description = Mydescription;
                        Selectedentreeclt.date = Mydate;
                        // The row came from a no-tracking query, so it is attached to this context
                        // and marked Modified, and every mapped column is written back.
                        dc.entreeclts.Attach( Selectedentreeclt );
                        dc.Entry( Selectedentreeclt ).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dc.SaveChanges( );

                    }
                }
                remplir_griddet();
                // Reloads the list and resets the form to new-entry mode after either path.
                Newentreeclt( null );
            } catch( Exception exp ) {
                MessageBox.Show( exp.Message, "", MessageBoxButton.OK, MessageBoxImage.Error );
            }
        }
        SfDataGrid mygrid;
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Getgridprint(object obj) {

            try {
                if( obj != null ) {
                    // Keeps the grid passed as the command parameter. Print reads its view, so
                    // this must run before printing; a parameter that is not an SfDataGrid leaves
                    // the field null.
                    mygrid = obj as SfDataGrid;
                }
            } catch( Exception ) {
            }
        }
        public virtual DateTime? datedebut {
            get; set;
        }
        public virtual DateTime? datefin {
            get; set;
        }
        private void remplir_griddet() {

            try {
                // Stays null when neither date is set, and then only the client filter applies.
                Expression<Func<entreeclt, bool>> predicate = null;
                if( datedebut != null ) {
                    if( datefin != null ) {
                        // Compares calendar dates only, so both ends are inclusive. With datedebut
                        // 3 January at 14:00 and datefin 5 January, every entry dated 3, 4 or 5
                        // January at any hour is kept.
                        predicate = m => m.date.Date >= Convert.ToDateTime( datedebut ).Date && m.date.Date <= Convert.ToDateTime( datefin ).Date;
                    }
                    else {
                        predicate = m => m.date.Date >= Convert.ToDateTime( datedebut ).Date;
                    }
                }
                else if( datefin != null ) {
                    predicate = m => m.date.Date <= Convert.ToDateTime( datefin ).Date;
                }
                if( predicate != null ) {
                    // The collection constructor runs the query at once, so it uses the date and
                    // client values as they are at call time.
                    _Listeentreeclts = new ObservableCollection<entreeclt>( entreeclt.GetProduitInfo(
                        mycontext.entreeclts.AsNoTracking( )
                        .Where( x => x.clientid == Myclientid ).Where( predicate ) ) );
                }
                else {
                    _Listeentreeclts = new ObservableCollection<entreeclt>( entreeclt.GetProduitInfo(
                         mycontext.entreeclts.AsNoTracking( )
                        .Where( x => x.clientid == Myclientid ) ) );
                }
                // A new collection instance replaces the old one, so the change notice is what
                // makes the grid rebind.
                this.RaisePropertyChanged( "Listeentreeclts" );
            } catch( Exception ) {
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Refresch() {
            try {
                // A fresh context makes the next query run without any state held by the previous
                // one; the setter also raises mycontext.
                mycontext = new departmentContext( );
                remplir_griddet();
            }
            catch( Exception ) {
            }

        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyClose(object obj) {
            try {
                // Marks the active document to be destroyed rather than kept, then closes it.
                DocumentManagerService.ActiveDocument.DestroyOnClose = true;
                DocumentManagerService.ActiveDocument.Close( true );
            } catch( Exception ) {
            }

        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Valider() {
            try {
                // Reruns the list query, so edits to datedebut or datefin take effect.
                remplir_griddet();
            } catch( Exception exp ) {
                DevExpress.Xpf.Core.DXMessageBox.Show( exp.Message );
            }
        }
       
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Print(string obj)
        {
            try
            {
                // The print title gets the client's name when found, then each bound that is set,
                // formatted as a short date.
                string site = "Entree Stock Client :";
                var current = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (current != null)
                    site += " " + current.nom;
                if (datedebut != null)
                    site += " DU : " + datedebut.Value.ToShortDateString();
                if (datefin != null)
                    site += " AU : " + datefin.Value.ToShortDateString();               
                // Prints the records as the grid's view currently holds them, so the grid's own
                // filtering and sorting carry into the printout. Without a grid from Getgridprint
                // this throws, and the message is shown.
                mycalcul.PrintMyentreecltliste(new ObservableCollection<entreeclt>(mygrid.View.Records.Select(recordentry => recordentry.Data).Select(x => x as entreeclt).ToList()), site);

            }
            catch (Exception exp)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(exp.Message);
            }


        }
        public virtual List<string> Listprint { get; set; }
        public ObservableCollection<entreeclt> Listeentreeclts {
            get {
                try {
                    return _Listeentreeclts;
                } catch( Exception ) {
                }
                return null;
            }
            set {
                // Assigning a new list replaces the bound collection and notifies the grid.
                _Listeentreeclts = value;
                this.RaisePropertyChanged( "Listeentreeclts" );
            }
        }

    }
}
