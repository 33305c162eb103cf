/*
 * Lets a user list, create, edit and delete web categories from a grid, with top-level categories
 * (parentid 0) offered as parents. The control is its own DataContext, so XAML bindings read its
 * properties and are refreshed by RaisePropertyChanged. Choosing a grid row goes through
 * MyCurrentItem, which copies the row into Selectedcurrentcategory, Selectedcategory and the label
 * fields, while a null row switches the form to new-entry mode. Save and delete each open a
 * short-lived departmentContext for the write, then remplir_griddet reloads both lists through the
 * long-lived mycontext. The close button removes the view from the default menu and disposes that
 * context.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour categorywebview.xaml
    /// </summary>
    public partial class categorywebView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Long-lived context used for reads and lookups; it is created lazily by mycontext and
        /// disposed when the view is closed.
        /// </summary>
        private departmentContext _context;

        public departmentContext mycontext
        {
            get
            {
                // Creates the context on first access, so any getter that queries it, even one run
                // during construction, opens it as needed.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Also raised by hand for the auto-properties such as Mylibelle, MySouslibelle and
        /// Tilecategory, which raise nothing themselves.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Label shown in txtlibelle; Savecategory returns without saving when it is null or empty.
        /// </summary>
        public string Mylibelle { get; set; }
        public string MySouslibelle { get; set; }

        public categorywebView()
        {
            try
            {
                InitializeComponent();
                // Binding to itself lets the XAML reach the lookup collections and selection
                // properties directly.
                this.DataContext = this;
                // Loads the grid list and the parent lookup before first display.
                remplir_griddet();
            }
            catch (Exception ex)
            {                
            }
        }
        private ObservableCollection<categorieweb> _LookUpcategoriewebsParent;
        public ObservableCollection<categorieweb> LookUpcategoriewebsParent
        {
            get
            {
                try
                {
                    // Loads only top-level categories (parentid 0), passed through
                    // categorieweb.GetInfo; remplir_griddet later replaces this list through the
                    // setter.
                    if (_LookUpcategoriewebsParent == null)
                        _LookUpcategoriewebsParent = new ObservableCollection<categorieweb>(categorieweb.GetInfo(mycontext.categoriewebs.Where(x => x.parentid == 0)).ToList());

                    return _LookUpcategoriewebsParent;
                }
                catch (Exception mye)
                {
                }
                // Reached only when the query throws, so bindings then receive no parent list.
                return null;
            }
            set
            {

                _LookUpcategoriewebsParent = value;
                RaisePropertyChanged("LookUpcategoriewebsParent");
            }
        }

        /// <summary>
        /// Full category list for the grid, filled by remplir_griddet with untracked entities.
        /// </summary>
        private ObservableCollection<categorieweb> _LookUpcategoriewebs;
        public ObservableCollection<categorieweb> LookUpcategoriewebs
        {
            get
            {
                try
                {
                    return _LookUpcategoriewebs;
                }
                catch (Exception mye)
                {
                }
                return null;
            }
            set
            {
                _LookUpcategoriewebs = value;
                RaisePropertyChanged("LookUpcategoriewebs");
            }
        }

        public string Id { get; set; }
        public string Title { get; set; }
        categorieweb mySelectedcategory;
        /// <summary>
        /// Parent chosen for the current row; setting it also decides whether txtlibelle can be
        /// edited.
        /// </summary>
        public categorieweb Selectedcategory
        {
            get
            {
                return mySelectedcategory;
            }
            set
            {
                // Reference comparison, so assigning the same object again leaves the label and
                // its read-only state unchanged.
                if (mySelectedcategory == value)
                {
                    return;
                }
                mySelectedcategory = value;
                txtlibelle.IsReadOnly = false;
                // A stored parent (id above 0) fixes the label to the parent's libelle and locks
                // it, while null or a new parent (id 0) clears the label and keeps it editable.
                // Example: a parent with id 5 and libelle "A" gives Mylibelle "A" with txtlibelle
                // read-only.
                if (mySelectedcategory != null && mySelectedcategory.categoriewebid>0)
                {
                    Mylibelle = mySelectedcategory.libelle;
                    RaisePropertyChanged("Mylibelle");

                    txtlibelle.IsReadOnly = true;
                }
                else
                {                    
                    Mylibelle = null;
                    RaisePropertyChanged("Mylibelle"); 
                    txtlibelle.IsReadOnly = false;
                }

                RaisePropertyChanged("Selectedcategory");
            }
        }


        categorieweb _mySelectedcurrentcategory;
        /// <summary>
        /// Category being edited; Savecategory writes libelle and souslibelle into this same
        /// instance before attaching it.
        /// </summary>
        public categorieweb Selectedcurrentcategory
        {
            get
            {
                return _mySelectedcurrentcategory;
            }
            set
            {

                if (_mySelectedcurrentcategory == value)
                {
                    return;
                }
                _mySelectedcurrentcategory = value;

                RaisePropertyChanged("Selectedcurrentcategory");
            }
        }

        categorieweb myCurrentItem;
        /// <summary>
        /// Current grid row, which drives the whole edit form.
        /// </summary>
        public categorieweb MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // Null means new-entry mode: empty categories with id 0 for both selections, blank
                // labels, and an editable parent lookup.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedcategory = new categorieweb();
                    Selectedcurrentcategory = new categorieweb();
                    looksousfamille.IsReadOnly = false;

                    Mylibelle = "";
                    MySouslibelle = "";
                    Tilecategory = "Nouveau categorie";
                    RaisePropertyChanged("Tilecategory");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("MySouslibelle");
                    RaisePropertyChanged("Selectedcategory");
                    RaisePropertyChanged("Selectedcurrentcategory");
                }
                // After a null this returns only if the row was already null; otherwise the null
                // is stored and raised, and the non-null branch below is skipped.
                if (myCurrentItem == value)
                {
                    return;
                }
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        Selectedcurrentcategory = MyCurrentItem;
                        // Looks up the row's parent among top-level categories; a top-level row
                        // (parentid 0) finds none, so Selectedcategory becomes null and the label
                        // stays editable.
                        Selectedcategory = LookUpcategoriewebsParent.Where(x => x.categoriewebid == myCurrentItem.parentid).FirstOrDefault();
                        
                        // Order matters: the Selectedcategory setter has already written the
                        // parent's libelle, and this overwrites it with the row's own libelle.
                        Mylibelle = MyCurrentItem.libelle;
                        MySouslibelle = MyCurrentItem.souslibelle;
                        Tilecategory = "Détail categorie  " + Mylibelle +" "+MySouslibelle;
                        RaisePropertyChanged("Tilecategory");
                        RaisePropertyChanged("MySouslibelle");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Selectedcategory");
                        RaisePropertyChanged("Selectedcurrentcategory");
                        // The parent is locked for an existing row, matching the update path in
                        // Savecategory, which never changes parentid.
                        looksousfamille.IsReadOnly =true;
                    }
                    catch (Exception mye)
                    {
                    }
                }
            }
        }

        public virtual string TileEdit { get; set; }
        public virtual string Tilecategory { get; set; }

        /// <summary>
        /// True while the form holds an unsaved new category; Savecategory uses it to choose insert
        /// or update.
        /// </summary>
        public virtual bool ISNEW { get; set; }

        /// <summary>
        /// Bound as a command and also called by Button_Click_1 and at the end of each save;
        /// setting MyCurrentItem to null does the actual reset to new-entry mode.
        /// </summary>
        [Command]
        public void Newcategory(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                
                RaisePropertyChanged("MyCurrentItem");
                txtlibelle.IsReadOnly = false;
                looksousfamille.IsReadOnly = false;
            }
            catch (Exception mye)
            {
            }
        }

        [Command]
        public void Deletecategory(object obj)
        {
            try
            {
                if (myCurrentItem == null)
                    return;
                // Continues only when the user answers Yes.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
                // Deletion is refused while any product or subcategory still references this category id.
                if (mycontext.produits.Where(x => x.categoriewebid== MyCurrentItem.categoriewebid).FirstOrDefault() !=null
                    || mycontext.categoriewebs.AsNoTracking().Any(x => x.parentid == MyCurrentItem.categoriewebid))
                {
                    DXMessageBox.Show("Suppression Impossible catégorie utilisée");
                    return;
                }

                // A separate short-lived context performs the delete, re-reading the row by id;
                // nothing is removed if the row no longer exists.
                using (var _context = new departmentContext())
                {
                    var _instance =_context.categoriewebs.Where(x => x.categoriewebid == myCurrentItem.categoriewebid).FirstOrDefault();
                    if (_instance != null)
                    {
                        _context.categoriewebs.Remove(_instance);
                        _context.SaveChanges();
                    }
                }
                // Reloads, then clears the selection, which puts the form back in new-entry mode.
                remplir_griddet();
                MyCurrentItem = null;
                
                    
            }
            catch (Exception ex)
            {
                // Errors from the checks, the query or SaveChanges are shown to the user.
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }
        
        /// <summary>
        /// Inserts or updates depending on ISNEW, then reloads the lists and resets the form.
        /// </summary>
        public void Savecategory(object obj)
        {
            try
            {
                // Needs a current category object and a non-empty label; after Newcategory the
                // object exists as an empty category, so only the label decides.
                if (Selectedcurrentcategory == null || string.IsNullOrEmpty(Mylibelle))
                    return;
                // Parent picked in the lookup; when present, its libelle replaces the typed label.
                var _selectlook = looksousfamille.SelectedItem as categorieweb;


                using (var _context = new departmentContext())
                {
                    if (ISNEW)
                    {                        
                        // A new category takes the parent's libelle and id, or the typed label
                        // with parentid 0 to become top-level. Example: parent id 3 "Tools" with
                        // sub-label "Drills" saves libelle "Tools", souslibelle "Drills", parentid
                        // 3.
                        _context.categoriewebs.Add(new categorieweb() { libelle= _selectlook!=null?_selectlook.libelle:Mylibelle,souslibelle= MySouslibelle, parentid=_selectlook==null?0:_selectlook.categoriewebid});                      
                        _context.SaveChanges();                        
                        ISNEW = false;
                    }
                    else
                    {
                        Selectedcurrentcategory.libelle = _selectlook != null ? _selectlook.libelle : Mylibelle;
                        Selectedcurrentcategory.souslibelle = MySouslibelle;
                        // Attaching and marking the entity Modified makes SaveChanges write all
                        // its columns through this new context.
                        _context.categoriewebs.Attach(Selectedcurrentcategory);
                        _context.Entry(Selectedcurrentcategory).State = EntityState.Modified;
                        _context.SaveChanges();

                    }
                }
                remplir_griddet();
                // Clears the form for the next entry.
                Newcategory(null);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        
        void remplir_griddet()
        {
            try
            {
                // Untracked queries make each reload read from the database instead of returning
                // instances the long-lived context already holds, so writes from the short-lived
                // contexts show up.
                LookUpcategoriewebs = new ObservableCollection<categorieweb>(mycontext.categoriewebs.AsNoTracking());
                RaisePropertyChanged("LookUpcategoriewebs");
                // Assigning through the setter replaces the lazily loaded parent list with a fresh
                // query result.
                LookUpcategoriewebsParent = new ObservableCollection<categorieweb>(categorieweb.GetInfo(mycontext.categoriewebs.AsNoTracking().Where(x => x.parentid == 0)).ToList());

                RaisePropertyChanged("LookUpcategoriewebsParent");
            }
            catch (Exception ec)
            {                
            }
        }
        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Savecategory(null);

            }
            catch (Exception ex)
            {
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Newcategory(null);
            }
            catch (Exception ex)
            {
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                Deletecategory(null);
            }
            catch (Exception ex)
            {
                // Shown only for errors escaping Deletecategory, which reports its own failures
                // inside its try.
                DXMessageBoxMAJ.Show("Erreur Supprission");
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes this view's menu entry by its name, then disposes the long-lived
                // context.
                DevAVDbViewModel.DefaultMenu.RemoveByid("categorywebView");
                mycontext.Dispose();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
