/*
 * Lets a user browse, create, edit and delete category records, backed by departmentContext.
 * remplir_griddet loads all categories untracked into Listedets. Choosing MyCurrentItem copies its
 * fields into the editable Mylibelle, Mylibellecourt, Mydescription and isbloque properties and
 * sets ISNEW, which decides whether Savecategory inserts or updates. Saves and deletes each open
 * their own short-lived context, then reload the list. When the parent view model is a
 * ProduitViewModel, a save reports the category id back to it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Xpf.Core;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class categoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared context used for reads (list loading, product-usage check); writes use separate
        /// contexts.
        /// </summary>
        private departmentContext _context;
        private dynamic _Myparent;
        /// <summary>
        /// Created lazily on first read. Refresch assigns a fresh one so later reads see current
        /// database state.
        /// </summary>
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
        /// <summary>
        /// Cached from ISupportParentViewModel.ParentViewModel on first non-null read; while no
        /// parent is set, each read asks again. Being dynamic, members called on it are resolved at
        /// run time.
        /// </summary>
        public dynamic Myparent { get { if (_Myparent == null) _Myparent = ((ISupportParentViewModel)this).ParentViewModel; return _Myparent; } set { if (value == _Myparent) return; _Myparent = value;RaisePropertyChanged("Myparent"); } }

        /// <summary>
        /// Starts as true.
        /// </summary>
        private bool _isBusy=true;
        private category mySelectedcategory;
        private category myCurrentItem;

       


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
        /// Grid handed in through Getgridprint; null until that command runs with an SfDataGrid.
        /// </summary>
        private Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid;
        public virtual List<string> Listprint { get; set; }

        /// <summary>
        /// Loads the list, then clears the form into new-category mode through the MyCurrentItem
        /// setter.
        /// </summary>
        public categoryViewModel()
        {
            try
            {
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// With a positive id, opens that category for editing. If no loaded category has the id,
        /// FirstOrDefault yields null and the form opens in new mode. With id 0 or less,
        /// MyCurrentItem is never assigned.
        /// </summary>
        public categoryViewModel(int id)
        {
            try
            {
                remplir_griddet();
                if (id > 0)
                {
                    var categorys = Listedets.Where(x => x.categoryid == id).FirstOrDefault();
                    MyCurrentItem = categorys;
                }
            }
            catch (Exception ex)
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

        



        /// <summary>
        /// Plain auto-properties: the form fields raise change notifications only from the
        /// MyCurrentItem setter.
        /// </summary>
        public string Mylibelle { get; set; }

        public string Mylibellecourt { get; set; }

        public string Mydescription { get; set; }
        public bool isbloque { get; set; }

        public category Selectedcategory
        {
            get
            {
                return mySelectedcategory;
            }
            set
            {
                if (mySelectedcategory == value)
                    return;
                mySelectedcategory = value;
                RaisePropertyChanged("Selectedcategory");
            }
        }
        /// <summary>
        /// Selecting an item fills the form and switches to edit mode. Null switches to new mode.
        /// </summary>
        public category MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // Runs before the equality check, so assigning null always clears the form, even
                // when nothing was selected. Newcategory relies on this.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedcategory = new category();
                    Mylibelle = "";
                    Mydescription = "";
                    Mylibellecourt = "";
                    isbloque = false;
                    Tilecategory = "Nouveau categorie";
                    RaisePropertyChanged("Tilecategory");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mylibellecourt");
                    RaisePropertyChanged("Mydescription");
                    RaisePropertyChanged("isbloque");
                }
                // From here on, the value is the same item, or null with the form already cleared.
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW=false;
                        // Selectedcategory is the same untracked instance held in Listedets. An
                        // edit saves that object itself.
                        Selectedcategory = MyCurrentItem;
                        Mylibelle = MyCurrentItem.categorylibelle;
                        Mydescription = myCurrentItem.description;
                        Mylibellecourt = MyCurrentItem.libellecourt;
                        isbloque = MyCurrentItem.bloque;
                        // For a category labelled "Fer", the title becomes "Détail categorie  Fer"
                        // (two spaces).
                        Tilecategory = "Détail categorie  "+Mylibelle;
                        RaisePropertyChanged("Tilecategory");
                        RaisePropertyChanged("Mylibellecourt");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydescription");
                        RaisePropertyChanged("isbloque");
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilecategory { get; set; }
        public virtual bool ISNEW { get; set; }

        /// <summary>
        /// Clears the form into new mode. MyCurrentItem is raised again even if it was already
        /// null.
        /// </summary>
        [Command]
        public void Newcategory(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                RaisePropertyChanged("MyCurrentItem");
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Deletes the current category after a Yes answer, but refuses if any product still
        /// references its id.
        /// </summary>
        [Command]
        public void Deletecategory(object obj)
        {
            try
            {
                if (myCurrentItem == null)
                    return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                    // Only existence matters here: one matching product is enough to block the
                    // delete.
                    var pd = mycontext.produits.Where(x => x.categoryid == MyCurrentItem.categoryid).FirstOrDefault();

                    if (pd != null)
                    {
                        DXMessageBox.Show("Suppression Impossible catégorie utilisée");
                        return;
                    }

                    // A separate context (shadowing the property) does the removal. The row is
                    // looked up again by id, so an already-deleted row is silently skipped.
                    using (var mycontext = new departmentContext())
                    {
                        var d = mycontext.categories.Where(x => x.categoryid == myCurrentItem.categoryid).FirstOrDefault();
                        if (d != null)
                        {
                            mycontext.categories.Remove(d);
                            mycontext.SaveChanges();
                        }

                    }
                    remplir_griddet();
                    MyCurrentItem = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [Command]
        public void Savecategory(object obj)
        {
            try
            {
                // Label and short label are required. The new-mode branch of MyCurrentItem sets
                // Selectedcategory to an empty category, so a new item passes the null check.
                if (Selectedcategory == null || string.IsNullOrEmpty(Mylibelle) || string.IsNullOrEmpty(Mylibellecourt))
                    return;
                using (var mycontext=new departmentContext())
                {
                    // New mode builds a fresh entity from the form fields. Selectedcategory is not
                    // inserted.
                    if (ISNEW)
                    {
                        
                        mycontext.categories.Add(new category { categorylibelle = Mylibelle, description = Mydescription, libellecourt = Mylibellecourt, bloque=isbloque });
                        mycontext.SaveChanges();
                    }
                    else
                    {
                        // These writes change the object shown in the list even if SaveChanges
                        // later fails.
                        Selectedcategory.categorylibelle = Mylibelle;
                        Selectedcategory.description = Mydescription;
                        Selectedcategory.libellecourt = Mylibellecourt;
                        Selectedcategory.bloque = isbloque;
                        // The entity came from an AsNoTracking query. Attaching it and marking it
                        // Modified makes SaveChanges update all its columns by key.
                        mycontext.categories.Attach(Selectedcategory);
                        mycontext.Entry(Selectedcategory).State = EntityState.Modified;
                        mycontext.SaveChanges();
                    }
                }

                // Read before the reload: the grid then makes its first row current, which sets ISNEW and Mylibelle from it.
                bool isnew = ISNEW; string libelle = Mylibelle;
                remplir_griddet();
                // Only a ProduitViewModel parent is notified. Other parents get nothing.
                if (Myparent is ProduitViewModel)
                {

                    int _id = 0;
                    if (isnew)
                    {
                        // The new id is found by label in the reloaded list. If two categories
                        // share that label, the first one listed wins. If none matches, 0 is sent.
                        var pdc = Listedets.Where(x => x.categorylibelle == libelle).FirstOrDefault();
                        if(pdc!=null)
                        {
                            _id=pdc.categoryid;
                        }
                    }
                    // For an edit, 0 is sent as the id.
                    Myparent.MyPropertyChanged("category", _id);
                }
                // Resetting to a blank new item happens only after the parent has been told.
                Newcategory(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// Receives the grid as a command parameter. A parameter that is not an SfDataGrid stores
        /// null.
        /// </summary>
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                    mygrid = obj as SfDataGrid;


            }
            catch (Exception ex)
            {

            }
        }
        
        
        
        /// <summary>
        /// Replaces the whole collection rather than editing it, then raises Listedets. If the
        /// query throws, the previous list stays.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
              // AsNoTracking keeps the shared context from caching entities, so later reloads
              // return fresh rows.
              _Listecategories = new ObservableCollection<category>(mycontext.categories.AsNoTracking());
                RaisePropertyChanged("Listedets");

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Swaps in a new shared context before reloading.
        /// </summary>
        [Command]
        public void Refresch()
        {
            try
            {
                mycontext = new departmentContext();
                remplir_griddet();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Calls DevAVDbViewModel.DefaultMenu.RemoveByid with "categoryView". Failures are ignored.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("categoryView");
                 

            }
            catch (Exception ex)
            {

            }
        }

         /// <summary>
         /// Backing field is also assigned directly by remplir_griddet, which raises the Listedets
         /// notification itself.
         /// </summary>
         private ObservableCollection<category> _Listecategories = new ObservableCollection<category>();
        public ObservableCollection<category> Listedets
        {
            get
            {
                try
                {

                    return _Listecategories;
                }
                catch (Exception ex)
                {


                }
                return null;
            }
            set
            {
                _Listecategories = value;
                RaisePropertyChanged("Listedets");



            }
        }

    }
}
