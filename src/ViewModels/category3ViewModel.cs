/*
 * Backs an edit form and grid for category3 records stored through departmentContext.
 * remplir_griddet loads every row untracked into Listedets, and setting MyCurrentItem copies a
 * row, or blank values for null, into the Mylibelle, Mylibellecourt, Mydescription and isbloque
 * form properties and sets ISNEW. The save, delete and refresh commands each reload the list
 * afterwards. When the parent view model is a ProduitViewModel, saving reports the category id
 * back to it through a dynamic MyPropertyChanged call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System.Windows;
using DevExpress.Mvvm.Native;
using Galvalia.Localization;
#pragma warning disable CA1416

namespace Galvalia.ViewModels
{
    public class category3ViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Setting MyCurrentItem to null after the load runs its null branch, so the form opens in
        /// new-record mode with an empty Selectedcategory3.
        /// </summary>
        public category3ViewModel()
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
        /// If id is zero or less, MyCurrentItem is never set, so ISNEW stays false and
        /// Selectedcategory3 stays null until another item is chosen or Newcategory3 runs.
        /// </summary>
        public category3ViewModel(int id)
        {
            try
            {
                remplir_griddet();
                if (id > 0)
                {
                    // Looks the id up in the freshly loaded list. No match gives null, which puts
                    // the form into new-record mode just like the parameterless constructor.
                    category3 tr = Listedets.Where(x => x.category3id == id).FirstOrDefault();
                    MyCurrentItem = tr;

                }



            }
            catch (Exception)
            {

            }


        }
        #endregion




        #region fields
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                // Created lazily on first use and kept for the view model's lifetime. Refresch
                // swaps it for a new instance.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }




        private dynamic _Myparent;
        /// <summary>
        /// Stored as dynamic so that Savecategory3 can call MyPropertyChanged on whatever parent is
        /// set.
        /// </summary>
        public object Myparent
        {
            get
            {
                if (_Myparent == null)
                {
                    // Falls back to the framework's ParentViewModel only while no parent has been
                    // cached or assigned.
                    _Myparent = ParentViewModel;
                }
                return _Myparent;
            }
            set
            {
                if (value == _Myparent) return;
                _Myparent = value;
                RaisePropertyChanged(nameof(Myparent));
            }
        }


        private category3 mySelectedcategory3;
        private category3 myCurrentItem;
        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid;
        bool _isBusy = true;
        public bool IsBusy { get { return _isBusy; } set { if (value == _isBusy) return; _isBusy = value; RaisePropertyChanged(nameof(IsBusy)); } }

        #endregion
        #region Properties
        public virtual List<string> Listprint { get; set; }

        private ObservableCollection<category3> _Listecategories3 = new ObservableCollection<category3>();

        #endregion

        #region overload
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        private void Inpc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


        }
        #endregion
        #region Local Methods
        public string Mylibelle { get; set; }
        public string Mylibellecourt { get; set; }
        public string Mydescription { get; set; }

        public bool isbloque { get; set; }
        public category3 Selectedcategory3
        {
            get => mySelectedcategory3;
            set
            {
                if (ReferenceEquals(mySelectedcategory3, value)) return;
                mySelectedcategory3 = value;
                RaisePropertyChanged(nameof(Selectedcategory3));
            }
        }



        /// <summary>
        /// Selecting a row fills the edit properties from it, and null switches to new-record mode.
        /// Those edit properties are plain auto-properties, so each change is raised here by hand.
        /// </summary>
        public category3 MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {

                if (value == null)
                {
                      
                     ISNEW = true;
                     Selectedcategory3 = new category3();
                     Mylibelle = "";
                     Mydescription = "";
                     Mylibellecourt = "";
                     this.isbloque = false;
                     Tilecategory3 = "Nouveau Categorie3";

                      RaisePropertyChanged(nameof(Tilecategory3));
                      RaisePropertyChanged(nameof(Mylibelle));
                      RaisePropertyChanged(nameof(Mylibellecourt));
                      RaisePropertyChanged(nameof(Mydescription));
                      RaisePropertyChanged(nameof(isbloque));



                }
                // When both old and new values are null, the method returns here, so the
                // MyCurrentItem change itself is not raised. Newcategory3 raises it explicitly for
                // that reason.
                if (ReferenceEquals(myCurrentItem, value)) return;

                myCurrentItem = value;
                RaisePropertyChanged(nameof(MyCurrentItem));
                if (myCurrentItem != null)
                {
                  
                    try
                    {
                        ISNEW = false;
                        // Selectedcategory3 is the same instance as the grid row. Savecategory3
                        // later writes the edited values into it and attaches it for the update.
                        Selectedcategory3 = MyCurrentItem;
                        Mylibelle = MyCurrentItem.category3libelle;
                        Mydescription = myCurrentItem.description;
                        Mylibellecourt = MyCurrentItem.libellecourt;
                        this.isbloque = MyCurrentItem.bloque;
                        Tilecategory3 = "Détail categorie3  " + Mylibelle;


                        RaisePropertyChanged(nameof(Tilecategory3));
                        RaisePropertyChanged(nameof(Mylibellecourt));
                        RaisePropertyChanged(nameof(Mylibelle));
                        RaisePropertyChanged(nameof(Mydescription));
                        RaisePropertyChanged(nameof(isbloque));

                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilecategory3 { get; set; }

        public virtual bool ISNEW { get; set; }
        /// <summary>
        /// Switches to new-record mode. The explicit raise refreshes the binding even when
        /// MyCurrentItem was already null and the setter returned early.
        /// </summary>
        [Command]
        public void Newcategory3(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;

                RaisePropertyChanged(nameof(MyCurrentItem));
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Asks for confirmation first. Deletion is refused while any produit still references this
        /// category3id.
        /// </summary>
        [Command]
        public void Deletecategory3(object obj)
        {
            try
            {
                if (myCurrentItem == null) return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row,
                       MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

                // The lookup uses the shared context. The delete below uses a short-lived context,
                // so the removal and its SaveChanges stay out of the long-lived one.
                produit produitlie = mycontext.produits.Where(x => x.category3id == MyCurrentItem.category3id).FirstOrDefault();
                if (produitlie != null)
                {
                    DXMessageBox.Show("Suppression Impossible Ligne utilisée");
                    return;
                }

                using (departmentContext context = new departmentContext())
                {
                    category3 categorieasupprimer = context.categories3.Where(x => x.category3id == myCurrentItem.category3id).FirstOrDefault();
                    if (categorieasupprimer != null)
                    {
                        context.categories3.Remove(categorieasupprimer);

                        context.SaveChanges();
                    }
                }
                // Reloads the grid and resets the form, so the deleted row is no longer selected.
                remplir_griddet();
                MyCurrentItem = null;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);


            }
        }

        /// <summary>
        /// Both libellé fields are required, and the method returns silently when either is empty
        /// or nothing is selected.
        /// </summary>
        [Command]
        public void Savecategory3(object obj)
        {
            try
            {
                if (Selectedcategory3 == null || string.IsNullOrEmpty(Mylibelle) || string.IsNullOrEmpty(Mylibellecourt)) return;

                using (departmentContext context = new departmentContext())
                {


                    if (ISNEW)
                    {
                        // Inserts a new entity built from the form values. The id is assigned by
                        // the store and is read back only after the reload below.
                        context.categories3.Add(new category3() { category3libelle = Mylibelle, description = this.Mydescription, libellecourt = Mylibellecourt, bloque = isbloque });

                        context.SaveChanges();
                    }
                    else
                    {


                        // The selected row was loaded with AsNoTracking, so the edited values are
                        // written into it and the row is attached to a fresh context.
                        Selectedcategory3.category3libelle = Mylibelle;
                        Selectedcategory3.description = Mydescription;
                        Selectedcategory3.libellecourt = Mylibellecourt;

                        Selectedcategory3.bloque = isbloque;
                        context.categories3.Attach(Selectedcategory3);
                        // Marking the entity Modified makes SaveChanges update every mapped
                        // column, not only the ones that changed.
                        context.Entry(Selectedcategory3).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        context.SaveChanges();
                    }

                }
                // Read before the reload: the grid then makes its first row current, which sets ISNEW and Mylibelle from it.
                bool isnew = ISNEW; string libelle = Mylibelle;
                remplir_griddet();

                if (Myparent is ProduitViewModel)
                {
                    // An edit sends 0 as the id. A new record is found again by its libellé, and
                    // the first match wins: with two rows both named "A", the id of whichever
                    // comes first in the reloaded list is sent.
                    int idcategory3 = 0;
                    if (isnew)
                    {
                        category3 nouvellecategorie = Listedets.Where(x => x.category3libelle == libelle).FirstOrDefault();
                        if(nouvellecategorie!=null)
                        {
                            idcategory3 = nouvellecategorie.category3id;
                        }
                    }

                   ((dynamic)Myparent).MyPropertyChanged("category3", idcategory3);
                }
                 // Leaves the form blank and in new-record mode after every successful save.
                 Newcategory3(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Keeps a reference to the grid passed as the command parameter. Anything that is not an
        /// SfDataGrid stores null.
        /// </summary>
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as SfDataGrid;
                   
                }
            }
            catch (Exception)
            {
                
            }

        }
        private void remplir_griddet()
        {
            try
            {
                // Builds a new collection rather than refilling the old one, and raises Listedets
                // so bindings switch to it. AsNoTracking keeps these rows out of the long-lived
                // context's change tracker.
                _Listecategories3 = new ObservableCollection<category3>(mycontext.categories3.AsNoTracking());
                RaisePropertyChanged(nameof(Listedets));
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

                // A new context drops any state cached by the previous one before the reload.
                mycontext = new departmentContext();
                remplir_griddet();
                
            }
            catch (Exception)
            {


            }
        }

        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // Closes the view by removing its menu entry under the id "category3View".
                DevAVDbViewModel.DefaultMenu.RemoveByid("category3View");
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// The setter replaces the backing collection that remplir_griddet also assigns.
        /// </summary>
        public ObservableCollection<category3> Listedets
        {
            get
            {
                try
                {
                    return _Listecategories3;
                }
                catch (Exception)
                {


                }
                return null;


            }
            set
            {
                _Listecategories3 = value;
                RaisePropertyChanged(nameof(Listedets));
            }
        }


        #endregion
    }
}
