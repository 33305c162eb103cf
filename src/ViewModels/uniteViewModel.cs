/*
 * Lists the unite records from departmentContext in a grid and edits the selected one, or a new
 * one, through a separate set of form properties. Setting MyCurrentItem copies a record into those
 * properties, or clears them and sets ISNEW for a new record. Saveunite then inserts or updates
 * through a short-lived context, reloads the list, tells a parent ProduitViewModel and returns the
 * form to new mode. A lazily created context is kept for reads and is replaced by Refresch, while
 * deletes and saves each open their own context.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using static DevExpress.Mvvm.POCO.POCOViewModelExtensions;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using System.Collections.ObjectModel;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class uniteViewModel : ViewModelBase
    {
        private departmentContext _context;
        /// <summary>
        /// Created on first read and reused by remplir_griddet and by the product-usage check in
        /// Deleteunite, until Refresch assigns a new one.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }

        /// <summary>
        /// Starts true, and no code here sets it to false.
        /// </summary>
        private bool _isBusy = true;

        private object _Myparent = null;
        /// <summary>
        /// While no value has been stored, the getter falls back to ParentViewModel and caches it,
        /// so a later null assignment makes the next read fall back again.
        /// </summary>
        public object Myparent
        {
            get
            {
                if (_Myparent == null)
                    _Myparent = this.ParentViewModel;
                return _Myparent;
            }
            set
            {
                if (_Myparent == value)
                    return;
                _Myparent = value;
                RaisePropertyChanged("Myparent");
            }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Starts empty so Listeunites is not null before the first load, and remplir_griddet
        /// replaces the instance rather than filling it.
        /// </summary>
        private ObservableCollection<unite> _Listeunites = new ObservableCollection<unite>();
        /// <summary>
        /// Setting MyCurrentItem to null here opens the form in new-record mode with cleared
        /// fields.
        /// </summary>
        public uniteViewModel()
        {

            try
            {
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// A positive id with no matching row gives null, which puts the form in new-record mode.
        /// An id of zero or less leaves Selectedunite null, so Saveunite does nothing until a row
        /// is chosen or Newunite runs.
        /// </summary>
        public uniteViewModel(int id)
        {

            try
            {
                remplir_griddet();

                if (id > 0)
                {
                    var mycurrentrow = Listeunites.Where(x => x.uniteid == id).FirstOrDefault();

                    MyCurrentItem = mycurrentrow;

                }
            }
            catch (Exception)
            {

            }
        }
        protected override void OnParameterChanged(object parameter)
        {

            base.OnParameterChanged(parameter);
        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }


        public virtual List<string> Listprint { get; set; }

       




        /// <summary>
        /// The form fields are plain auto-properties, so MyCurrentItem raises their change
        /// notifications itself after assigning them.
        /// </summary>
        public string Myunitestockage
        {
            get;
            set;
        }


        public string Myuniteachat
        {
            get;
            set;
        }
        public string Myunitevente
        {
            get;
            set;
        }
        public string Myuniteproduction
        {
            get;
            set;
        }
        
        public decimal Mycoefachat
        {
            get;
            set;
        }

        public decimal Mycoefvente
        {
            get;
            set;
        }
        public string Mydescription
        {
            get;
            set;
        }


        public bool isbloque
        {
            get;
            set;
        }

        unite mySelectedunite;
        /// <summary>
        /// This is the entity that Saveunite writes back. For an existing row it is the same
        /// instance as MyCurrentItem, taken from the untracked list.
        /// </summary>
        public unite Selectedunite
        {
            get { return mySelectedunite; }
            set
            {
                if (mySelectedunite == value)
                    return;
                mySelectedunite = value;
                RaisePropertyChanged("Selectedunite");
            }
        }

        unite myCurrentItem ;
        public unite MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {


                // This branch runs before the equality check, so assigning null clears the form
                // and sets ISNEW even when the current item is already null.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedunite = new unite();
                    Myunitestockage = "";
                    Mydescription = "";
                    Myuniteachat = "";
                    Myunitevente = "";
                    Myuniteproduction = "";
                    Mycoefachat = 0M;
                    Mycoefvente = 0M;
                    isbloque = false;
                    RaisePropertyChanged("isbloque");

                    Tileunite = "Nouveau unite";
                    RaisePropertyChanged("Tileunite");

                    RaisePropertyChanged("Myunitestockage");
                      RaisePropertyChanged("Myuniteachat");
                    RaisePropertyChanged("Myunitevente");
                    RaisePropertyChanged("Myuniteproduction");
                    RaisePropertyChanged("Mycoefachat");
                    RaisePropertyChanged("Mycoefvente");
                    RaisePropertyChanged("Mydescription");
                    
                    
                    



                }

                if (myCurrentItem == value)
                    return;

                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");


                // Values are copied out of the entity, so edits stay in the form properties until
                // Saveunite writes them back onto Selectedunite.
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;

                        Selectedunite = MyCurrentItem;
                        Myunitestockage = MyCurrentItem.unitestockage;
                        Mydescription = myCurrentItem.description;
                        Myuniteachat = MyCurrentItem.uniteachat;
                        Myunitevente = MyCurrentItem.unitevente;
                        Myuniteproduction= MyCurrentItem.uniteproduction;
                        Mycoefachat = MyCurrentItem.coefachat;
                        Mycoefvente = MyCurrentItem.coefvente;
                        isbloque = MyCurrentItem.bloque;
                        RaisePropertyChanged("isbloque");
                        Tileunite = "Détail Unité  " + Myunitestockage;
                        RaisePropertyChanged("Tileunite");

                        RaisePropertyChanged("Myunitestockage");
                        RaisePropertyChanged("Myuniteachat");
                        RaisePropertyChanged("Myunitevente");
                        RaisePropertyChanged("Myuniteproduction");
                        RaisePropertyChanged("Mycoefachat");
                        RaisePropertyChanged("Mycoefvente");
                        RaisePropertyChanged("Mydescription");


                    }
                    catch (Exception)
                    {


                    }
                }
            }
        }



        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyClose()
        {
            try
            {
                

                // Closing removes the "uniteView" entry from the shared DevAVDbViewModel menu and
                // does nothing to the data.
                DevAVDbViewModel.DefaultMenu.RemoveByid("uniteView");




            }
            catch (Exception)
            {

            }
        }


        public virtual string TileEdit { get; set; }

        public virtual string Tileunite { get; set; }

        public virtual bool ISNEW { get; set; } = false;


        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Newunite(object obj)
        {

            try
            {
               

                // When the item is already null the setter returns before raising MyCurrentItem,
                // so the explicit raise below makes sure bound views still hear of the change.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);




            }
            catch (Exception)
            {

            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Deleteunite(object obj)
        {

            try
            {
                if (myCurrentItem == null)
                    return;
                var rep = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (rep != MessageBoxResult.Yes)
                    return;

                // If any produit has this uniteid, deletion is refused. This check runs on the
                // shared context.
                if (mycontext.produits.Where(x => x.uniteid == MyCurrentItem.uniteid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Unité utilisée");
                    return;
                }


                // The list items were loaded with AsNoTracking, so the row is fetched again by id
                // in a fresh context before it is removed.
                using (departmentContext mycontext = new departmentContext())
                {

                    var unite = mycontext.unites.Where(x => x.uniteid == myCurrentItem.uniteid).FirstOrDefault();
                    if (unite != null)
                    {
                        mycontext.unites.Remove(unite);
                        mycontext.SaveChanges();
                    }





                }

                // The list is reloaded so the deleted row disappears, and the form then returns to
                // new-record mode.
                remplir_griddet();

                MyCurrentItem = null;


            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Saveunite(object obj)
        {

            try
            {
                // Selectedunite is null when the view model was built with an id of zero or less
                // and nothing has been selected since.
                if (Selectedunite == null)
                    return;

                // The storage unit name is required, and an empty one makes the save return
                // without any message.
                if ( string.IsNullOrEmpty(Myunitestockage))

                    return;

                    using (departmentContext mycontext = new departmentContext())
                {


                    // ISNEW, set by the MyCurrentItem setter, decides between an insert and an
                    // update.
                    if (ISNEW == true)
                    {
                        mycontext.unites.Add(new unite
                        {
                            unitestockage = Myunitestockage,
                            description = Mydescription,
                            uniteproduction= Myuniteproduction,
                            uniteachat = Myuniteachat,
                            unitevente = Myunitevente,
                            coefachat = Mycoefachat,
                            coefvente = Mycoefvente,
                            bloque = isbloque

                        });



                        mycontext.SaveChanges();
                    }
                    else
                    {

                        // The edited values are written onto the untracked instance. Attaching it
                        // and marking it Modified makes SaveChanges update every column of that
                        // row by its key.
                        Selectedunite.unitestockage = Myunitestockage;
                        Selectedunite.description = Mydescription;
                        Selectedunite.uniteachat = Myuniteachat;
                        Selectedunite.unitevente = Myunitevente;
                        Selectedunite.uniteproduction=Myuniteproduction;
                        Selectedunite.bloque = isbloque;
                        Selectedunite.coefachat = Mycoefachat;
                        Selectedunite.coefvente = Mycoefvente;
                        mycontext.unites.Attach(Selectedunite);



                        mycontext.Entry(Selectedunite).State = EntityState.Modified;
                        mycontext.SaveChanges();
                    }


                }

                // After the reload, Selectedunite and MyCurrentItem point to instances that are no
                // longer in Listeunites.
                remplir_griddet();
                dynamic Myvm;

                // The parent is only told when it is a ProduitViewModel. For a new record the id
                // is found by matching the storage name in the reloaded list, taking the first
                // match if names repeat. For an update, id stays 0.
                if (Myparent is ProduitViewModel)
                {

                    Int32 id = 0;
                    if (ISNEW == true)
                    {
                        var rows = Listeunites.Where(x => x.unitestockage == Myunitestockage).FirstOrDefault();
                        if (rows != null)
                        {
                            id = rows.uniteid;
                        }
                    }

                    // Dynamic dispatch: ProduitViewModel must expose MyPropertyChanged(string,
                    // int). Otherwise the catch below shows the runtime error.
                    Myvm = Myparent;
                    Myvm.MyPropertyChanged("unite", id);




                }


                // Returns the form to new-record mode after each successful save, so the next save
                // inserts unless a row is selected.
                Newunite(null);



            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Getgridprint(object obj)
        {

            try
            {
                // An object that is not an SfDataGrid sets mygrid to null, and a null argument
                // leaves the previous grid in place.
                if (obj != null)

                    mygrid = obj as SfDataGrid;

            }
            catch (Exception)
            {


            }
        }
        SfDataGrid mygrid;

        private void remplir_griddet()
        {
            try
            {

               

                // All units are read without tracking. If the read throws, the error is swallowed
                // and the previous list stays.
                _Listeunites = new ObservableCollection<unite>(mycontext.unites.AsNoTracking());


                RaisePropertyChanged("Listeunites");

            }
            catch (Exception)
            {

            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Refresch()
        {

            try
            {


                // Swapping the shared context drops its tracked entities, so the next usage check
                // and reload start from a fresh context.
                mycontext = new departmentContext();



                remplir_griddet();
            }
            catch (Exception)
            {

            }
        }



        public ObservableCollection<unite> Listeunites
        {
            get
            {
                try
                {
                    return _Listeunites;
                }

                catch (Exception)
                {
                    return null;

                }

            }
            // Assigning a new collection raises the notification, so bound grids switch to the new
            // instance.
            set
            {
                _Listeunites = value;
                RaisePropertyChanged("Listeunites");
            }
        }
    }
}
