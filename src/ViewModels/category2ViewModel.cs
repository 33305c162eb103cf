/*
 * Backs a screen that lists category2 rows in a grid and edits one row at a time through separate
 * buffer properties. remplir_griddet fills the grid collection with an untracked copy of the
 * categories2 table. Setting MyCurrentItem to a row copies its values into Mylibelle,
 * Mylibellecourt, Mydescription and isbloque, and setting it to null switches to new-entry mode
 * with empty fields. Savecategory2 writes the buffers back through a short-lived context,
 * inserting when ISNEW is set and otherwise updating the selected row, then reloads and returns to
 * a blank entry. Deletecategory2 refuses rows that a produit still references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Security.Cryptography;
using System.Data;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Mvvm.UI.Interactivity;


namespace Galvalia.ViewModels
{
    public class category2ViewModel : ViewModelBase
    {
        #region Declarations
        /// <summary>
        /// Shared context for the grid load and the delete check, created on first read of
        /// mycontext and swapped out by Refresch.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null) _context = new departmentContext();

                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }

        /// <summary>
        /// Resolved lazily from ParentViewModel on the first read; while no parent is set, each
        /// read tries again.
        /// </summary>
        private dynamic _Myparent;
        public  object Myparent
        {
            get
            {
                if (_Myparent == null)
                {
                    _Myparent = ((ISupportParentViewModel)this).ParentViewModel;

                }
                return this._Myparent;

            }
            set
            {
                if (_Myparent == value) return;

                _Myparent = value; RaisePropertyChanged(nameof(Myparent));
            }
        }


        /// <summary>
        /// Starts as true.
        /// </summary>
        public bool IsBusy { get { return _isBusy; } set { if (value == _isBusy) return; _isBusy = value; RaisePropertyChanged(nameof(IsBusy)); } }
        bool _isBusy = true;

        #endregion
        #region Constructor



        /// <summary>
        /// Grid source behind Listedets, replaced by a new collection on each reload rather than
        /// cleared; if loading fails it stays empty.
        /// </summary>
        ObservableCollection<category2> _Listecategorie2s = new ObservableCollection<category2>();
       

        /// <summary>
        /// Loads the grid, then puts the screen in new-entry mode with blank fields and ISNEW set.
        /// </summary>
        public category2ViewModel()
        {
            try
            {
                remplir_griddet();
                // myCurrentItem is already null here, but the setter handles null before its
                // equality check, so the reset still runs.
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Opens on the loaded row with this category2id; if none matches, FirstOrDefault gives
        /// null and the screen starts in new-entry mode.
        /// </summary>
        public category2ViewModel(int id)
        {
            try
            {
                remplir_griddet();
                // For id 0 or below nothing is assigned: ISNEW keeps its default false and
                // Selectedcategory2 stays null, so Savecategory2 returns early until a row is
                // selected or Newcategory2 runs.
                if (id > 0)
                {
                    var r = Listedets.Where(x => x.category2id == id).FirstOrDefault();
                    MyCurrentItem = r;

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
        #endregion

        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Edit buffers bound to the form; as plain auto-properties they only notify when the
        /// MyCurrentItem setter raises their names.
        /// </summary>
        public String Mylibelle { get; set; }
        public String Mylibellecourt { get; set; }
        public String Mydescription { get; set; }
        public bool isbloque { get; set; }
        /// <summary>
        /// Entity that Savecategory2 updates in edit mode; in new-entry mode it holds an empty
        /// category2 so Save's null check passes.
        /// </summary>
        private category2 mySelectedcategory2;
        public category2 Selectedcategory2
        {
            get
            {

                return mySelectedcategory2;

            }
            set
            {
                if (mySelectedcategory2 == value) return;

                mySelectedcategory2 = value; RaisePropertyChanged(nameof(Selectedcategory2));
            }
        }
        private category2 myCurrentItem;
        public category2 MyCurrentItem
        {
            get
            {

                return myCurrentItem;

            }
            set
            {
                // Null means new entry: fields and title are reset, and this happens even when the
                // current item was already null.
                if (value == null)
                {
                    ISNEW = true;

                    Selectedcategory2 = new category2();


                    Mylibelle = "";

                    Mydescription = "";
                    Mylibellecourt = "";
                    isbloque = false;

                    Tilecategory2 = "Nouveau categorie";
                    RaisePropertyChanged(nameof(Tilecategory2));
                    RaisePropertyChanged(nameof(Mylibelle));
                    RaisePropertyChanged(nameof(Mylibellecourt));
                    RaisePropertyChanged(nameof(Mydescription));
                    RaisePropertyChanged(nameof(isbloque));

                }
                if (myCurrentItem == value) return;

                myCurrentItem = value; RaisePropertyChanged(nameof(MyCurrentItem));
                // Copies the row's values into the buffers, so typing in the form leaves the grid
                // row unchanged until Savecategory2 writes them into it.
                if (myCurrentItem != null)
                {
                    try 
                    { 
                        ISNEW = false;
                    Selectedcategory2 = MyCurrentItem;
                    Mylibelle = MyCurrentItem.category2libelle;
                    Mydescription = myCurrentItem.description;
                        Mylibellecourt = MyCurrentItem.libellecourt;
                        isbloque = MyCurrentItem.bloque;
                        Tilecategory2 = "Détail categorie  " + this.Mylibelle; RaisePropertyChanged(nameof(Tilecategory2));
                    RaisePropertyChanged(nameof(Mylibellecourt));
                    RaisePropertyChanged(nameof(Mylibelle));
                    RaisePropertyChanged(nameof(Mydescription));
                        RaisePropertyChanged(nameof(isbloque));
                    }
                    catch (Exception ex)
                    {


                    }
                }
            }
        }

       
        /// <summary>
        /// These are plain auto-properties, so the setter above raises Tilecategory2 itself.
        /// </summary>
        public virtual string TileEdit { get; set; }
        public virtual string Tilecategory2 { get; set; }
        public virtual List<string> Listprint { get; set; }
        public virtual bool ISNEW { get; set; }

        #region Commands ******************************************************************

        [Command]
        public void Newcategory2(object obj)
        {
            try
            {
               
                 // Goes through the null branch of the MyCurrentItem setter, which clears the
                 // buffers and sets Selectedcategory2 to a fresh category2.
                 MyCurrentItem = null;
                 ISNEW = true;
            
                RaisePropertyChanged(nameof(MyCurrentItem));
      }
            catch (Exception ex)
            {


            }
               

        }
        /// <summary>
        /// Deletion order: confirmation, then a check for products that use the row, then removal,
        /// reload and reset to a blank entry.
        /// </summary>
        [Command]
        public void Deletecategory2(object obj)
        {
            try
            {
                if (myCurrentItem == null)
                {

                    return;
                }
                var result = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result != MessageBoxResult.Yes)
                {

                    return;
                }

                // Any produit with this category2id blocks deletion.
                var exist = (mycontext.produits.Where(x => x.category2id == this.MyCurrentItem.category2id)).FirstOrDefault();
                if ((exist != null))
                {
                    DXMessageBox.Show("Suppression Impossible Ligne utilisée");

                    return;
                }
                using (var context = new departmentContext())
                {



                    // The row is fetched again by id in its own context because grid rows are
                    // loaded untracked; if it no longer exists, nothing is removed and the grid is
                    // still reloaded.
                    var ligne = context.categories2.Where(x => x.category2id == this.myCurrentItem.category2id).FirstOrDefault();
                    if (ligne != null)
                    {
                        context.categories2.Remove(ligne);
                        context.SaveChanges();
                    }

                }

                remplir_griddet();
                MyCurrentItem = null;



            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [Command]
        public void Savecategory2(object obj)
        {
            try
            {
                // Saving needs a selected or placeholder entity and non-empty libelle and
                // libellecourt; otherwise it returns with no message.
                if (Selectedcategory2 == null)
                {
                    return;

                }
                if (string.IsNullOrEmpty(this.Mylibelle) || string.IsNullOrEmpty(this.Mylibellecourt))
                {
                    return;


                }

                using (var context = new departmentContext())
                {

                    if (this.ISNEW)
                    {
                        // Insert mode builds a new entity from the buffers alone; the placeholder
                        // in Selectedcategory2 is not saved.
                        context.categories2.Add(new category2()
                        {
                            category2libelle =this.Mylibelle,
                            description = this.Mydescription,
                            libellecourt=this.Mylibellecourt,
                            bloque=this.isbloque
                            
                        });
                        context.SaveChanges();
                    }
                    else
                    { Selectedcategory2.category2libelle = this.Mylibelle;
                            Selectedcategory2.description = this.Mydescription;
                        Selectedcategory2.libellecourt = this.Mylibellecourt;
                        Selectedcategory2.bloque = this.isbloque;
                        // Attaching and marking the entity Modified makes SaveChanges update all
                        // its mapped columns from the grid object changed above.
                        context.categories2.Attach(Selectedcategory2);
                        context.Entry(Selectedcategory2).State = EntityState.Modified;
                        context.SaveChanges();

                    }
                }
              
                // Read before the reload: the grid then makes its first row current, which sets ISNEW and Mylibelle from it.
                bool isnew = ISNEW; string libelle = Mylibelle;
                remplir_griddet();
                // Opened from a product: the product's Marque lookup gets the saved row (0 after an edit), as the other category screens do.
                if (Myparent is ProduitViewModel)
                    ((dynamic)Myparent).MyPropertyChanged("category2", isnew ? Listedets.Where(x => x.category2libelle == libelle).Select(x => x.category2id).FirstOrDefault() : 0);
                // Leaves the form blank and in insert mode after each successful save.
                Newcategory2(null);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                // Reloading after a failure replaces grid rows whose values were changed in place
                // before SaveChanges with the database values.
                remplir_griddet();
            }

                
           
        }
        /// <summary>
        /// Stores the grid passed as command parameter; a parameter that is not an SfDataGrid
        /// leaves mygrid null.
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
        private SfDataGrid? mygrid;
        private void remplir_griddet()
        {
            try
            {
                // Each call queries the whole table; AsNoTracking keeps the shared context from
                // tracking these rows, so Save and Delete attach or refetch them in their own
                // contexts.
                _Listecategorie2s = new ObservableCollection<category2>(mycontext.categories2.AsNoTracking());

                RaisePropertyChanged(nameof(Listedets));
            }
            catch (Exception ex)
            {


            }
               
           
        }
        [Command]
        public void Refresch()
        {
            try
            {
                // A new shared context is set before reloading, and its setter raises the change
                // notification.
                mycontext = new();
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
                // Asks the shared DefaultMenu to remove the entry whose id is category2View.
                DevAVDbViewModel.DefaultMenu.RemoveByid("category2View");

            }
            catch (Exception ex)
            {

            }
        }
        #endregion


        #region Authorisation

        #endregion
        #region proprietes

        /// <summary>
        /// Assigning a new collection here replaces the grid source and notifies the binding.
        /// </summary>
        public ObservableCollection<category2> Listedets
        {
            get
            {
                try
                {
                    return _Listecategorie2s;
                }
                catch (Exception ex)
                {

                }
                return null;


            }
            set
            {
                _Listecategorie2s = value; RaisePropertyChanged(nameof(Listedets));
            }
        }

        #endregion
    }
}
