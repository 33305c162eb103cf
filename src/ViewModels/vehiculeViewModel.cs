/*
 * Edits vehicule records on a single form screen: the full list is held for a grid, and one record
 * at a time is shown in form fields for create, update and delete. Setting MyCurrentItem chooses
 * the mode: null clears the fields and marks the form as new, while a record copies its values
 * into the fields. Each save or delete runs in its own short-lived context and then reloads the
 * list from the shared, lazily created mycontext.
 */
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Net.Http;
using Galvalia.Model;
using FastReport;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using System.Net.Http.Json;
using System.Text.Json;
using System.Net.Http.Headers;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Syncfusion.UI.Xaml.Grid;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class vehiculeViewModel : ViewModelBase
    {
        Galvalia.Model.departmentContext _context;
        private SfDataGrid mygrid;
        /// <summary>
        /// Created on first read and kept until Refresch replaces it, so reloads after a Refresch
        /// see fresh data.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                return _context ??= new Galvalia.Model.departmentContext();
            }

            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        private bool _isBusy = true;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public virtual List<string> Listprint { get; set; }

        private dynamic _Myparent;
        /// <summary>
        /// Resolved lazily from the DevExpress parent view model the first time it is read, unless
        /// it was assigned earlier.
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
                if (value == _Myparent) return;
                _Myparent = value;
                RaisePropertyChanged("Myparent");
            }
        }
        private ObservableCollection<vehicule> _Listevehicules = new ObservableCollection<vehicule>();
        public vehiculeViewModel()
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
        /// Loads the list and then selects the vehicule with this id. An id of 0 or less, or an id
        /// that is not found, leaves the form in new mode.
        /// </summary>
        public vehiculeViewModel(int id)
        {
            try
            {
                remplir_griddet();
                if (id > 0)
                {
                    var x = Listevehicules.Where(z => z.vehiculeid == id).FirstOrDefault();
                    MyCurrentItem = x;
                }
                else
                {
                    MyCurrentItem = null;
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
        public string Mylibelle { get; set; }
        public string Mymatricule { get; set; }
        public string Mydescription { get; set; }
        public bool isbloque { get; set; }
        private vehicule mySelectedvehicule;
        public vehicule Selectedvehicule
        {
            get { return mySelectedvehicule; }
            set
            {
                if (mySelectedvehicule == value) return;
                mySelectedvehicule = value;
                RaisePropertyChanged("Selectedvehicule");
            }
        }
        public postecharge MyCurrentItem2 { get; set; }

        private vehicule myCurrentItem;
        /// <summary>
        /// A null value always resets the form fields, even when the current item is already null,
        /// and then returns early because nothing changed. A non-null value copies libelle and
        /// matricule into the form and uses libelle as the title.
        /// </summary>
        public vehicule MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (value == null)
                {
                    ISNEW = true;
                    Selectedvehicule = new vehicule();
                    Mylibelle = "";
                    Mydescription = "";
                    Mymatricule = "";
                    isbloque = false;
                    Tilevehicule = "Nouveau vehicule";
                    RaisePropertyChanged("Tilevehicule");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mymatricule");
                    RaisePropertyChanged("Mydescription");
                }
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        // Selectedvehicule refers to the same list object, so Savevehicule edits
                        // that instance in place.
                        Selectedvehicule = MyCurrentItem;
                        Mylibelle = MyCurrentItem.libelle;
                        Mymatricule = MyCurrentItem.matricule;
                        Tilevehicule = Mylibelle;
                        RaisePropertyChanged("Tilevehicule");
                        RaisePropertyChanged("Mymatricule");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydescription");
                    }
                    catch (Exception)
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
                // Closes the screen by removing the menu entry with this id from the shared
                // default menu.
                DevAVDbViewModel.DefaultMenu.RemoveByid("vehiculeView");
            }
            catch (Exception)
            {
            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilevehicule { get; set; }

        public virtual bool ISNEW { get; set; }
        [Command]
        public void Newvehicule(object obj)
        {
            try
            {
                // Assigning null runs the reset in the setter. MyCurrentItem is raised here as
                // well because the setter skips raising when the value is already null.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception)
            {
            }
        }
        [Command]
        public void Deletevehicule(object obj)
        {
            try
            {
                if (myCurrentItem == null) return;

                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

                using (var ctx = new Galvalia.Model.departmentContext())
                {
                    // The row is looked up again by id in a fresh context because the list items
                    // are loaded without tracking. A row that has already vanished is skipped
                    // silently.
                    var v = ctx.vehicules.Where(x => x.vehiculeid == myCurrentItem.vehiculeid).FirstOrDefault();
                    if (v != null)
                    {
                        ctx.vehicules.Remove(v);
                        ctx.SaveChanges();
                    }
                }
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public void Savevehicule(object obj)
        {
            try
            {
                // Saving needs a non-empty libelle and matricule. Selectedvehicule is normally
                // set, since even the null reset assigns a blank vehicule.
                if (Selectedvehicule == null || string.IsNullOrEmpty(Mylibelle) || string.IsNullOrEmpty(Mymatricule))
                {
                    return;
                }
                using (var ctx = new Galvalia.Model.departmentContext())
                {
                    if (ISNEW)
                    {
                        // In new mode a fresh entity is built only from the two form fields.
                        vehicule v = new vehicule { libelle = Mylibelle, matricule = Mymatricule };
                        ctx.vehicules.Add(v);
                        ctx.SaveChanges();
                    }
                    else
                    {
                        Selectedvehicule.libelle = Mylibelle;
                        Selectedvehicule.matricule = Mymatricule;

                        // The edited item came from a no-tracking query, so it is attached and
                        // marked Modified. This makes SaveChanges write all its columns instead of
                        // only detected changes.
                        ctx.vehicules.Attach(Selectedvehicule);
                        ctx.Entry(Selectedvehicule).State = EntityState.Modified;

                        ctx.SaveChanges();

                    }
                }
                remplir_griddet();
                // After a successful save the list is reloaded and the form returns to new mode.
                Newvehicule(null);
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                // Keeps the Syncfusion grid passed from the view. Any other type of argument
                // stores null.
                if (obj != null) { mygrid = obj as SfDataGrid; }

            }
            catch (Exception)
            {
            }
        }
        private void remplir_griddet()
        {
            try
            {
                // Loads every vehicule without change tracking into a new collection. The whole
                // collection is replaced and Listevehicules is raised, so bound grids rebind
                // instead of receiving item-level changes.
                _Listevehicules = new ObservableCollection<vehicule>(mycontext.vehicules.AsNoTracking());
                RaisePropertyChanged("Listevehicules");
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
                // Discards the cached context so the reload below reads current database state.
                mycontext = new Galvalia.Model.departmentContext();
                remplir_griddet();
            }
            catch (Exception)
            {
            }
        }
        public ObservableCollection<vehicule> Listevehicules
        {
            get
            {
                try
                {
                    return _Listevehicules;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Listevehicules = value;
                RaisePropertyChanged("Listevehicules");
            }
        }

    }
}
