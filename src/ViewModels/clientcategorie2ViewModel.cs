/*
 * Lets the user browse, add, edit and delete clientcategorie2 records through Entity Framework
 * Core. remplir_griddet loads every row untracked into Listeclientcategorie2. Setting
 * MyCurrentItem copies a row into the editable fields Mylibelle, Mydescription, Mycode and
 * isbloque; setting it to null clears them and sets ISNEW. Savegroupe and Deletegroupe each write
 * through their own short-lived departmentContext, then reload the list and return to a blank
 * entry. After a save, a parent clientViewModel is told the new row's id, and the shared mycontext
 * is used only for reads.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpf.Grid;
using System.Runtime.CompilerServices;
using Galvalia.Model;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Interop;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid.Native;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Threading;
using DevExpress.Mvvm.POCO;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Core;
using Syncfusion.Data;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class clientcategorie2ViewModel: DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Created lazily on first read and reused for the list load and the in-use check in
        /// Deletegroupe; Refresch replaces it with a new instance.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ??= new departmentContext(); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }

        private departmentContext _context;

        private bool _isBusy = true;
        /// <summary>
        /// Starts true; the setter raises a change only when the value actually differs.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        public virtual List<string> Listprint
        {
            get;
            set;
        }
        /// <summary>
        /// Resolved once from ISupportParentViewModel.ParentViewModel on first read and then
        /// cached; typed dynamic so Savegroupe can call MyPropertyChanged on it without a
        /// compile-time type.
        /// </summary>
        public dynamic Myparent
        {
            get 
            { 
                if (_Myparent == null) 
                { 
                    _Myparent = ((DevExpress.Mvvm.ISupportParentViewModel)this).ParentViewModel; 
                }
                return _Myparent; 
            }
            
            set 
            { 
                if (value == _Myparent) 
                    return; 
                _Myparent = value; 
                RaisePropertyChanged("Myparent");
            }
        }
        private dynamic _Myparent;

        private clientcategorie2 mySelectedclientcategorie2;
        /// <summary>
        /// Loads the list, then sets MyCurrentItem to null so the form opens as a blank new entry;
        /// any exception is swallowed and leaves an empty list.
        /// </summary>
        public clientcategorie2ViewModel()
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
        /// With id &gt; 0 the matching row is selected, or the form is reset if FirstOrDefault
        /// finds none. With id &lt;= 0, MyCurrentItem is never assigned, so ISNEW stays false and
        /// Selectedclientcategorie2 stays null, and Savegroupe returns early until Newgroupe or a
        /// selection runs.
        /// </summary>
        public clientcategorie2ViewModel(int id)
        {
            try
            {


                remplir_griddet();
                if (id > 0)
                {
                    var item = Listeclientcategorie2.Where(x => x.clientcategorie2id == id).FirstOrDefault();
                    MyCurrentItem = item;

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
        private ObservableCollection<Model.clientcategorie2> _Listeclientcategorie2s = new();
        
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
        }
        
        /// <summary>
        /// These plain auto-properties raise no events themselves, so MyCurrentItem raises their
        /// change notifications by hand after assigning them.
        /// </summary>
        public long Mycode { get; set; }
        public string Mylibelle { get; set; }
        public string Mylibellecourt { get; set; }
        public string Mydescription { get; set; }
        public bool isbloque { get; set; }
        public clientcategorie2 Selectedclientcategorie2
        {
            get { return mySelectedclientcategorie2; }
            set
            {
                if (mySelectedclientcategorie2 == value) return;

                mySelectedclientcategorie2 = value;
                RaisePropertyChanged("Selectedclientcategorie2");
            }
        }
        private clientcategorie2 myCurrentItem;

        public clientcategorie2 MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // This reset runs before the equality check, so assigning null always clears the
                // fields, even when the current item is already null.
                if (value == null)
                {

                    ISNEW = true;
                    Selectedclientcategorie2 = new clientcategorie2();
                    Mylibelle = "";
                    Mydescription = "";
                    Mylibellecourt = "";
                    Mycode= 0;                   
                    isbloque = false;
                    RaisePropertyChanged("isbloque");
                    Tilegroupe = "Nouveau categorie";
                    RaisePropertyChanged("Tilegroupe");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mylibellecourt");
                    RaisePropertyChanged("Mydescription");
                    RaisePropertyChanged("Mycode");

                    
                }
                // For null-to-null this returns here, so MyCurrentItem itself is not re-raised;
                // Newgroupe raises it separately.
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        

                        Selectedclientcategorie2 = MyCurrentItem;
                        // Mylibellecourt is not copied from the item, so it keeps whatever value
                        // it had, although its change event is still raised below.
                        Mylibelle = MyCurrentItem.libelle;
                        Mydescription = myCurrentItem.description;
                        isbloque = MyCurrentItem.bloque;
                        RaisePropertyChanged("isbloque");
                        Mycode = MyCurrentItem.code;
                        Tilegroupe = "Détail Zone  " + Mylibelle;
                        RaisePropertyChanged("Tilegroupe");
                        RaisePropertyChanged("Mylibellecourt");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydescription");
                        RaisePropertyChanged("Mycode");

                    }
                    catch
                    {

                    }

                }

            }
        }

        [Command]
        public void MyClose()
        {
            try
            {
                // Removes this view's menu entry, found by the id
                // "clientcategorie2CollectionView", from the shared default menu.
                DevAVDbViewModel.DefaultMenu.RemoveByid("clientcategorie2CollectionView");
            }
            catch
            {

            }

        }
        public virtual string TileEdit
        {
            get;
            set;
        }
        public virtual string Tilegroupe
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
        public void Newgroupe(Object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch
            {

            }

        }
        [Command]
        public void Deletegroupe(Object obj)
        {
            try
            {
                if (myCurrentItem == null)
                    return;

                
                var result = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                    return;
                // Refuses the delete when any client references this category. The check runs on
                // the shared read context before a separate context is opened for the removal.
                var item_test = mycontext.clients.Where(x => x.clientcategorie2id == MyCurrentItem.clientcategorie2id).FirstOrDefault();
                if (item_test != null)
                {
                    DXMessageBox.Show("Suppression Impossible Zone utilisée");
                    return;
                }
                using departmentContext context = new();
                // The row is looked up again by id in the fresh context, because list items come
                // from AsNoTracking and are not tracked by any context.
                var item = context.clientcategorie2s.Where(x => x.clientcategorie2id == myCurrentItem.clientcategorie2id).FirstOrDefault();
                if (item != null)
                {
                    context.clientcategorie2s.Remove(item);
                    context.SaveChanges();
                }


                // The list is rebuilt from mycontext, and the form is then reset to new-entry
                // mode.
                remplir_griddet();

                MyCurrentItem = null;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }
        [Command]
        public void Savegroupe(Object obj)
        {
            try
            {
                // A blank Mylibelle aborts silently. Selectedclientcategorie2 is non-null in both
                // modes after any MyCurrentItem assignment, since the null branch creates an empty
                // instance.
                if (Selectedclientcategorie2 == null || string.IsNullOrEmpty(Mylibelle))
                    return;

                using departmentContext context = new();
                // Insert builds a fresh entity from the edit fields. The placeholder in
                // Selectedclientcategorie2 is not used.
                if (ISNEW)
                {
                    context.clientcategorie2s.Add(
                        
                    new Model.clientcategorie2
                    {
                        libelle = Mylibelle,
                        description = Mydescription, 
                        bloque = isbloque,
                        code = Mycode
                    });
                    context.SaveChanges();
                }
                else
                {
                    // Selectedclientcategorie2 is the untracked list item itself. It is attached
                    // to the new context and marked Modified, so all of its columns are written
                    // back.
                    Selectedclientcategorie2.libelle = Mylibelle;
                    Selectedclientcategorie2.description = Mydescription;
                    Selectedclientcategorie2.bloque = isbloque;
                    Selectedclientcategorie2.code = Mycode;
                    context.clientcategorie2s.Attach(Selectedclientcategorie2);
                    context.Entry(Selectedclientcategorie2).State = EntityState.Modified;
                    context.SaveChanges();


                }
                remplir_griddet();
                // Only a clientViewModel parent is notified. res is 0 after an update and after an
                // insert whose row cannot be found again.
                if (Myparent is clientViewModel)
                {
                    int res = 0;
                    if (ISNEW)
                    {
                        // The inserted row's id is recovered by matching libelle in the reloaded
                        // list. If two rows share that libelle, the first in list order wins, e.g.
                        // with ids 3 and 7 both named "A", res becomes 3.
                        var new_item = Listeclientcategorie2.Where(x => x.libelle == Mylibelle).FirstOrDefault();
                        if (new_item != null)
                            res = new_item.clientcategorie2id;
                            
                    }
                    Myparent.MyPropertyChanged("clientcategorie2CollectionView", res);
                }
                // Both insert and update end with the form reset to a blank new entry.
                Newgroupe(null);

            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public void Getgridprint(Object obj)
        {
            try
            {
                if (obj != null)
                    mygrid = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
            }
            catch (System.Exception)
            {

            }
        }

        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid;

        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.clientcategorie2> Listeclientcategorie2
        {
            get
            {
                try
                {
                    return _Listeclientcategorie2s;
                }
                catch (System.Exception)
                {
                }
                return null;
            }
            set
            {
                _Listeclientcategorie2s = value;
                RaisePropertyChanged("Listeclientcategorie2");
            }
        }

        [Command]
        public void Refresch()
        {
            try
            {
              
                // Replacing the read context before reloading makes the list reflect the current
                // database state rather than anything cached by the old context.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (System.Exception)
            {
            }
        }
        private void remplir_griddet()
        {
            try
            {
             
                // Assigns a new collection instead of clearing the old one, so the explicit
                // Listeclientcategorie2 notification is what makes bindings switch to it. On
                // failure the previous collection stays in place.
                _Listeclientcategorie2s = new ObservableCollection<clientcategorie2>(mycontext.clientcategorie2s.AsNoTracking());
                RaisePropertyChanged("Listeclientcategorie2");
            }
            catch (System.Exception)
            {

            }
        }

    }
}
