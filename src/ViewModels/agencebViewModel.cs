/*
 * Backs a create, edit and delete screen for agenceb records. remplir_griddet loads every agenceb
 * without change tracking into Listeagencebs. Choosing a row through MyCurrentItem copies its
 * fields into the flat My* properties and bloque, which the form edits. Saveagenceb and
 * Deleteagenceb each open a short-lived departmentContext to write, then reload the list and fall
 * back to the blank new-record state. The long-lived mycontext is only read from, and ISNEW
 * decides whether a save inserts or updates.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using System.Windows;

namespace Galvalia.ViewModels
{
    public class agencebViewModel : ViewModelBase
    {
        /// <summary>
        /// Creates a departmentContext on first read; Refresch replaces it through the setter,
        /// which also raises its notification.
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
        private dynamic _Myparent;
        /// <summary>
        /// Until a value is assigned, this falls back to the ParentViewModel exposed through
        /// ISupportParentViewModel; assigning the same reference again raises nothing.
        /// </summary>
        public object Myparent
        {
            get
            {
                if (_Myparent == null)

                {
                    _Myparent = ((ISupportParentViewModel)this).ParentViewModel;
                }

                return _Myparent;
            }
            set
            {
                if (value == _Myparent)
                {
                    return;
                }

                _Myparent = value;
                this.RaisePropertyChanged("Myparent");
            }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == this._isBusy)
                {
                    return;
                }

                _isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }
        private bool _isBusy = true;
        public virtual List<string> Listprint { get; set; }
        /// <summary>
        /// Loads the list, then assigning null puts the form into the blank new-record state; any
        /// failure is swallowed, leaving whatever list was already there.
        /// </summary>
        public agencebViewModel()
        {
            try
            {
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception e)
            {
            }
        }
        public agencebViewModel(int id)
        {
            try
            {
                remplir_griddet();
                // An id of zero or less skips selection, so the setter never runs and the form
                // keeps default values with no title; an id missing from the list gives null from
                // FirstOrDefault, which does run the setter and opens a blank new record.
                if (id > 0)
                {
                    var Sitem = Listeagencebs.Where(x => x.agencebid == id).FirstOrDefault();
                    MyCurrentItem = Sitem;
                }
            }
            catch (Exception e)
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
        public string Mylibelle { get; set; }
        public string Myadresse { get; set; }
        public string Myrib { get; set; }
        public decimal Mysoldedepart { get; set; }
        public DateTime Mydatedepart { get; set; }
        public string Mydescription { get; set; }
        public bool bloque { get; set; }

        /// <summary>
        /// Starts empty so the grid has a collection before the first load; remplir_griddet
        /// replaces the instance rather than refilling it.
        /// </summary>
        private ObservableCollection<agenceb> _Listeagencebs = new ObservableCollection<agenceb>();
        private agenceb mySelectedagenceb;
        public agenceb Selectedagenceb
        {
            get { return mySelectedagenceb; }
            set
            {
                if (mySelectedagenceb == value) return;
                mySelectedagenceb = value;
                RaisePropertyChanged("Selectedagenceb");
            }
        }
        private agenceb myCurrentItem;
        public agenceb MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // A null value always resets the form, even when the current item is already null:
                // a fresh agenceb becomes Selectedagenceb, text fields are cleared, Mysoldedepart
                // is 0 and Mydatedepart is the current time.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedagenceb = new agenceb();
                    Mylibelle = "";
                    Mydescription = "";
                    Myadresse = "";
                    Myrib = "";
                    Mydatedepart=DateTime.Now;
                    Mysoldedepart = 0;
                    bloque = false;
                    Tileagenceb = "Nouveau Agence";
                    RaisePropertyChanged("Tileagenceb");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Myadresse");
                    RaisePropertyChanged("Myrib");
                    RaisePropertyChanged("Mysoldedepart");
                    RaisePropertyChanged("Mydatedepart");
                    RaisePropertyChanged("bloque");
                    RaisePropertyChanged("Mydescription");

                }
                // For null to null the fields have already been reset above, so this early return
                // only skips the MyCurrentItem notification.
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                // The My* properties are plain auto-properties, so each one is announced by hand
                // after copying. Selectedagenceb becomes the very instance shown in the grid,
                // which is what an edit later writes into and attaches.
                if (myCurrentItem != null)
                {
                    try
                    {
                       
                        ISNEW = false;
                        Selectedagenceb = MyCurrentItem;
                        Mylibelle = MyCurrentItem.libelle;
                        Mydescription = myCurrentItem.description;
                        Myadresse = MyCurrentItem.adresse;
                        Myrib = MyCurrentItem.rib;
                        Mysoldedepart = MyCurrentItem.soldedepart;
                        Mydatedepart = MyCurrentItem.datedepart;
                        bloque = MyCurrentItem.bloque;
                        Tileagenceb = "Détail Unité  " + Mylibelle;
                        RaisePropertyChanged("Tileagenceb");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Myadresse");
                        RaisePropertyChanged("Myrib");
                        RaisePropertyChanged("Mysoldedepart");
                        RaisePropertyChanged("Mydatedepart");
                        RaisePropertyChanged("bloque");
                        RaisePropertyChanged("Mydescription");

                    }
                    catch (Exception e)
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
                // Closes the screen by removing its menu entry keyed agencebCollectionView.
                DevAVDbViewModel.DefaultMenu.RemoveByid("agencebCollectionView");

            }
            catch (Exception e)
            {
            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tileagenceb { get; set; }
        public virtual bool ISNEW { get; set; }
        [Command]
        public void Newagenceb(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                // The setter stays silent when the item was already null, so this explicit
                // notification refreshes the view in that case too.
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception e)
            {
            }
        }

        [Command]
        public void Deleteagenceb(object obj)
        {
            try
            {
                // The usage check reads through the long-lived mycontext; a single matching
                // creglement, freglement or depense blocks deletion with a message before any
                // confirmation is asked.
                if (myCurrentItem == null) return;
                if (mycontext.creglements.Where(x => x.agencebid == myCurrentItem.agencebid).FirstOrDefault() != null || mycontext.freglements.Where(x => x.agencebid == myCurrentItem.agencebid).FirstOrDefault() != null
                    || mycontext.depenses.Where(x => x.agencebid == myCurrentItem.agencebid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Agence utilisé");
                    return;
                }
                var res = DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res != MessageBoxResult.Yes) { return; }

                // The row is reloaded by agencebid in a fresh context; if it is already gone,
                // nothing is written and the screen still reloads.
                using (var context = new departmentContext())
                {
                    agenceb? myitem = context.agencebs.Where(x => x.agencebid == myCurrentItem.agencebid).FirstOrDefault();
                    if (myitem != null)
                    {
                        context.agencebs.Remove(myitem);
                        context.SaveChanges();
                    }
                }
                // Reloading before clearing the selection keeps the deleted row out of the grid.
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception e)
            {
                 System.Windows.MessageBox.Show( e.Message, "", MessageBoxButton.OK,MessageBoxImage.Error);
            }
        }

        [Command]
        public void Saveagenceb(object obj)
        {
            try
            {

                // A null Selectedagenceb or an empty Mylibelle aborts without any message.
                if (Selectedagenceb == null || string.IsNullOrEmpty(Mylibelle))
                {
                    return;
                }
                using (var context = new departmentContext())
                {

                    if (ISNEW)
                    {

                        // An insert builds a new agenceb from the form values and leaves
                        // Selectedagenceb untouched.
                        context.agencebs.Add(new agenceb()
                        {
                            libelle=Mylibelle,
                            description = Mydescription,
                            adresse = Myadresse,
                            rib=Myrib,
                            soldedepart=Mysoldedepart,
                            datedepart=Mydatedepart,
                            bloque=bloque
                        });
                        context.SaveChanges();
                    }
                    else
                    {
                        // An edit writes straight into the grid row instance. Because it came from
                        // an AsNoTracking query, this new context can Attach it, and marking it
                        // Modified makes SaveChanges update every column.
                        Selectedagenceb.libelle = Mylibelle;
                        Selectedagenceb.description = Mydescription;
                        Selectedagenceb.adresse= Myadresse;
                        Selectedagenceb.rib = Myrib;
                        Selectedagenceb.bloque = bloque;
                        Selectedagenceb.soldedepart = Mysoldedepart;
                        Selectedagenceb.datedepart = Mydatedepart;
                        context.agencebs.Attach(Selectedagenceb);
                        context.Entry(Selectedagenceb).State = EntityState.Modified;
                        context.SaveChanges();

                    }

                }
                // After a successful save the list is reloaded and the form returns to a blank new
                // record.
                remplir_griddet();
                Newagenceb(null);


            }
            catch (Exception e)
            {
                 System.Windows.MessageBox.Show( e.Message, "", MessageBoxButton.OK,MessageBoxImage.Error);
                // Reloading here discards values already copied into the grid row before the save
                // failed.
                remplir_griddet();
            }

        }

        /// <summary>
        /// Grid handed over from the view by Getgridprint.
        /// </summary>
        SfDataGrid mygrid = null;

        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // A non-grid argument makes the as-cast store null; a null argument keeps the
                    // previous grid.
                    mygrid = obj as SfDataGrid;
                }
            }
            catch (Exception e)
            {
            }

        }
        private void remplir_griddet()
        {
            try
            {
                // The field is assigned directly, so the notification is raised by hand; if the
                // query throws, the previous list stays.
                _Listeagencebs = new ObservableCollection<agenceb>(mycontext.agencebs.AsNoTracking());
                RaisePropertyChanged("Listeagencebs");
            }
            catch (Exception e)
            {
            }
        }

        [Command]
        public void Refresch()
        {
            try
            {
                // Replacing mycontext through its setter raises a notification, and the list is
                // then reloaded from the new context.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Setting it replaces the whole collection and notifies; the getter only returns the
        /// field.
        /// </summary>
        public ObservableCollection<agenceb> Listeagencebs
        {
            get
            {
                try
                {
                    return _Listeagencebs;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _Listeagencebs = value;
                RaisePropertyChanged("Listeagencebs");
            }
        }
    }
}
