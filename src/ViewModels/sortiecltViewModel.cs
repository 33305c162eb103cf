/*
 * View model for one client's stock exits. It lists the rows, edits one row through a set of form
 * fields, and saves, deletes and prints them. OnParameterChanged receives the client id, then
 * loads that client's product lookup and the exit list, and resets the form to new-entry mode.
 * Selecting a row through MyCurrentItem copies it into the form fields, and Savesortieclt either
 * inserts a new row or updates the selected one. Save and delete each use their own short-lived
 * context and then reload the list through remplir_griddet, which reads through the shared
 * mycontext. Print needs Getgridprint to have captured the grid first.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class sortiecltViewModel : ViewModelBase
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // The context is created on first read and kept for every later query until Refresch
            // replaces it.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        private bool _isBusy = true;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Assigning the same value again raises no notification.
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        private ObservableCollection<produitclt> _LookUpproduits;
        private long _Myproduitid;
        private ObservableCollection<sortieclt> _Listesortieclts = new ObservableCollection<sortieclt>();

        public sortiecltViewModel()
        {
            try
            {
                // Myclientid is still 0 here, so this first load only finds rows whose clientid is
                // 0. The client's own rows are loaded in OnParameterChanged.
                remplir_griddet();
            }
            catch (Exception)
            {


            }

        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                // Only a long parameter is used as the client id; any other parameter changes
                // nothing.
                if (parameter != null && parameter is long)
                {
                    Myclientid = (long)parameter;
                    // The product lookup reads through mydbinit.mycontext, not through this view
                    // model's mycontext, and is limited to the client's products.
                    _LookUpproduits = new ObservableCollection<produitclt>(produitclt.GetProduitInfo(mydbinit.mycontext.produitclts.AsNoTracking().Where(x => x.clientid == Myclientid)));
                    

                    // The backing field was assigned directly, so the notification the setter
                    // would raise is raised here.
                    RaisePropertyChanged("LookUpproduits");
                    remplir_griddet();
                    
                    // Puts the form into new-entry mode for the newly chosen client.
                    Newsortieclt(null);
                }
            }
            catch (Exception)
            {

                throw;
            }


        }
        public ObservableCollection<produitclt> LookUpproduits
        {
            get
            {
                try
                {
                    return _LookUpproduits;
                }

                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _LookUpproduits = value;

                RaisePropertyChanged("LookUpproduits");
            }

        }
        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        public decimal Myqte { get; set; }
        public decimal Myqtetheo { get; set; }
        public decimal Myecart { get; set; }
        
        public int Mytypeid { get; set; }
        public long Myclientid { get; set; }

        public long? Myfournisseurid { get; set; }
        public long Mydocumentid { get; set; }
        
        public string Mylibelle { get; set; }
        public string Mydescription { get; set; }
        public DateTime Mydate { get; set; }
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public long Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid != value)
                {
                    _Myproduitid = value;
                }
                RaisePropertyChanged("Myproduitid");

            }
        }

        sortieclt mySelectedsortieclt;
        public sortieclt Selectedsortieclt
        {
            get { return mySelectedsortieclt; }
            set
            {
                if (mySelectedsortieclt == value) return;
                mySelectedsortieclt = value;

                // Selectedsortieclt is the object that Savesortieclt edits and Printsortie prints.
                this.RaisePropertyChanged(x => x.Selectedsortieclt);
            }
        }
        produitclt selectedProduct;
        public produitclt SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                // As with Myproduitid, the notification is raised even when the same product is
                // assigned again.
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                }
                RaisePropertyChanged("SelectedProduct");

            }
        }
        sortieclt myCurrentItem;

        public sortieclt MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // Null means new-entry mode: the form is cleared and Selectedsortieclt becomes a
                // fresh, unsaved sortieclt. This branch runs even when the current item is already
                // null, so every call to Newsortieclt resets the form.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedsortieclt = new sortieclt();
                    SelectedProduct = null;
                    Mylibelle = "";
                    Mydescription = "";
                    Myqte = 0;
                    Myqtetheo = 0;
                    Myecart = 0;
                    Tilesortieclt = "Nouveau Sortie";
                   

                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged(x => x.Mydate);
                    this.RaisePropertyChanged(x => x.Mydescription);
                }

                // When null is assigned twice, the setter returns here without raising
                // MyCurrentItem. This is why Newsortieclt raises that notification itself.
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        // The selected row is the same instance held in Listesortieclts, so a save
                        // changes that object in the list as well.
                        Selectedsortieclt = MyCurrentItem;
                        Mydescription = myCurrentItem.description;
                        Myqte = myCurrentItem.qte;
                        Myqtetheo = myCurrentItem.qtetheo;
                        Myecart = myCurrentItem.ecart;
                       
                        SelectedProduct = myCurrentItem.produitclt;

                        if (SelectedProduct != null)
                        {
                            Myproduitid = SelectedProduct.produitcltid;
                            Tilesortieclt = "Détail Sortie  " + SelectedProduct.libelle;
                        }
                        else
                        {
                            // A row with no loaded product leaves Myproduitid at 0 and gives a
                            // title without a product name.
                            Myproduitid = 0;
                            Tilesortieclt = "Détail Sortie  ";
                        }

                        Mydate = MyCurrentItem.date;
                        this.RaisePropertyChanged(x => x.Mydate);

                        this.RaisePropertyChanged(x => x.Myqte);
                        this.RaisePropertyChanged(x => x.Myqtetheo);
                        this.RaisePropertyChanged(x => x.Myecart);
                        this.RaisePropertyChanged(x => x.Mydescription);

                    }
                    catch (Exception)
                    {

                    }

                }
            }
        }

        public virtual string TileEdit { get; set; }
        public virtual string Tilesortieclt { get; set; }
        public virtual bool ISNEW { get; set; }

        [Command]
        public void Newsortieclt(object obj)
        {
            try
            {
                // Assigning null runs the reset branch of the MyCurrentItem setter.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);



            }
            catch (Exception)
            {

            }

        }

        [Command]
        public void Deletesortieclt(object obj)
        {
            try
            {
                // Nothing is deleted unless a row is selected.
                if (myCurrentItem == null) return;

                MessageBoxResult result = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result != MessageBoxResult.Yes) return;
                using (departmentContext mydb = new departmentContext())
                {

                    // The rows in the list come from no-tracking queries, so the row is fetched
                    // again by id in this context before it is removed. If no row has that id,
                    // nothing is removed.
                    var item = mydb.sortieclts.Where(x => x.sortiecltid == MyCurrentItem.sortiecltid).FirstOrDefault();
                    if (item != null)
                    {
                        mydb.sortieclts.Remove(item);
                        mydb.SaveChanges();

                    }

                }
                // The list is reloaded and the form reset only after the delete is saved. Any
                // exception, including one from SaveChanges, is shown in a message box instead.
                remplir_griddet();
                MyCurrentItem = null;

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }

        [Command]
        public void Savesortieclt(object obj)
        {
            try
            {
                // The quantity must be greater than zero. Mydate is a non-nullable DateTime, so
                // the date test can never stop the save.
                if (Selectedsortieclt == null || Myqte <= 0 || Mydate == null)  return;

                using (departmentContext mydb = new departmentContext())

                {
                    if (ISNEW)
                    {
                        // A new exit takes its theoretical quantity from the entered quantity with
                        // zero gap, for example quantity 5 gives qtetheo 5 and ecart 0.
                        // SelectedProduct must be set here, otherwise the exception is shown in a
                        // message box and nothing is saved.
                        mydb.sortieclts.Add(new sortieclt() { clientid =Myclientid ,qte=Myqte,description=Mydescription,date=Mydate,produitcltid=SelectedProduct.produitcltid,qtetheo=Myqte,ecart=0 });
                        mydb.SaveChanges();
                    }
                    else
                    {
                        // Only the quantity, description and date are copied back. qtetheo, ecart
                        // and the product keep the values the row already had.
                        Selectedsortieclt.qte = Myqte;
                        Selectedsortieclt.description = Mydescription;
                        Selectedsortieclt.date = Mydate;
                        // The entity was loaded without tracking, so it is attached to this
                        // context. Marking it Modified makes SaveChanges write all of its columns.
                        mydb.sortieclts.Attach(Selectedsortieclt);
                        mydb.Entry(Selectedsortieclt).State = EntityState.Modified;
                        mydb.SaveChanges();
                    }
                    
                }
                // After an insert or update, the list is reloaded and the form returns to
                // new-entry mode.
                remplir_griddet();
                Newsortieclt(null);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        public virtual List<string> Listprint { get; set; }

        [Command]
        public void Getgridprint(object obj)
        {
            try
            {

                if (obj != null)
                {

                    // The command parameter is kept as the grid that Print reads its rows from. A
                    // parameter that is not an SfDataGrid leaves mygrid null.
                    mygrid = obj as SfDataGrid;

                }



            }
            catch (Exception)
            {


            }
        }

        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        SfDataGrid mygrid;
        /// <summary>
        /// Reloads Listesortieclts for Myclientid, filtered by whichever date bounds are set. Any
        /// exception is swallowed, and the list then keeps its previous contents.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
                System.Linq.Expressions.Expression<Func<sortieclt, bool>> wh = null;

                // Only the date parts are compared, so both bounds are inclusive whole days. With
                // datedebut and datefin on the same day, a row timed late on that day still
                // matches.
                if (datedebut != null && datefin != null)
                    wh = m => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
                else if (datedebut != null)
                    wh = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
                else if (datefin != null)
                    wh = m => m.date.Date <= Convert.ToDateTime(datefin).Date;

                if (wh != null)
                {
                    // A new collection replaces the old one, so the view is notified through the
                    // Listesortieclts property rather than by changes to the collection.
                    _Listesortieclts = new ObservableCollection<sortieclt>(sortieclt.GetProduitInfo(mycontext.sortieclts.AsNoTracking().Where(x=>x.clientid ==Myclientid).Where(wh)));
                }
                else
                {
                    _Listesortieclts = new ObservableCollection<sortieclt>(sortieclt.GetProduitInfo(mycontext.sortieclts.AsNoTracking().Where(x => x.clientid == Myclientid)));

                }

                RaisePropertyChanged("Listesortieclts");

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
                // The setter replaces the shared context and raises mycontext before the list is
                // read again through it.
                mycontext = new departmentContext();
                remplir_griddet();

            }
            catch (Exception)
            {


            }



        }

        [Command]
        public void MyClose(object obj)
        { }

        [Command]
        public void Valider()
        {
            try
            {
                // Reloads the list using the current datedebut and datefin values.
                remplir_griddet();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Print(string obj)
        {
            try
            {
                // The title gets the client's name, if found, and then each date bound that is
                // set, in short date format.
                string mytitle = "Sortie Stock Client :";
                var mycl = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (mycl != null)
                {
                    mytitle = mytitle + " " + mycl.nom;


                }
                if (datedebut != null)
                {
                    mytitle = mytitle + " DU : " + ((DateTime)datedebut).ToShortDateString();


                }
                if (datefin != null)
                {
                    mytitle = mytitle + " AU : " + ((DateTime)datefin).ToShortDateString();


                }
                
                
                // The rows come from the grid's view records rather than from Listesortieclts, so
                // the printed list follows what the grid currently shows. If Getgridprint has not
                // run, mygrid is null and the error is shown in a message box.
                mycalcul.PrintMysortiecltliste(new ObservableCollection<sortieclt>(mygrid.View.Records.Select(recordentry => recordentry.Data).Select(x => x as sortieclt).ToList()), mytitle);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }


        }

        [Command]
        public void Printsortie(string obj)
        {
            try
            {
                string mytitle = "Sortie Stock Client :";
                var mycl = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (mycl != null)
                {
                    mytitle = mytitle + " " + mycl.nom;


                }
               
                // Prints only Selectedsortieclt, wrapped in a one-item collection. In new-entry
                // mode this is the blank unsaved sortieclt.
                mycalcul.PrintMysortieclt(new ObservableCollection<sortieclt>() { Selectedsortieclt }, mytitle);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }


        }


        public ObservableCollection<sortieclt> Listesortieclts
        {
            get
            {
                try
                {
                    return _Listesortieclts;
                }

                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                // The setter replaces the whole collection and raises the notification itself;
                // remplir_griddet assigns the field directly and raises it in the same way.
                _Listesortieclts = value;

                RaisePropertyChanged("Listesortieclts");
            }

        }

    }
}
