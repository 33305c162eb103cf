/*
 * Edits commission modes and the discount ranges attached to each one. The mode list is loaded
 * into Listemodecommissions. Assigning MyCurrentItem copies the chosen mode into the entry
 * properties and reloads its ranges through remplir_det. The commands save or delete a mode, or
 * add or delete a range, and then reload the affected list. Reads go through the shared, lazily
 * created mycontext, mostly untracked, while each write opens its own short-lived
 * departmentContext. Most failures are swallowed silently; the save and delete commands show the
 * exception message instead.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
namespace Galvalia.ViewModels
{
    public class modecommissionViewModel : ViewModelBase

    {
        private departmentContext _context;
        /// <summary>
        /// Created on first read. Refresch replaces it, so later reads such as the list, range and
        /// product queries run against the new context.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
		private dynamic _Myparent ;
		public object Myparent
		{
            // When nothing has been assigned, the first read falls back to the parent view model
            // supplied through ISupportParentViewModel and caches it in the field.
            get { if (_Myparent == null) { _Myparent = ((ISupportParentViewModel)this).ParentViewModel; } return _Myparent; }
            set { if (_Myparent == value) return; _Myparent = value; RaisePropertyChanged("Myparent"); ; }        }
		private ObservableCollection<detmodecommission> _Detcommissions;
		public ObservableCollection<detmodecommission> Detcommissions
		{
            get { return _Detcommissions; }
            set { _Detcommissions = value; RaisePropertyChanged("Detcommissions");	}        }
		
		
		private modecommission mySelectedmodecommission;
        private System.Windows.Media.Color selectedColor;

        private bool _isBusy = true;
        /// <summary>
        /// Starts true. The setter raises a change notification only when the value actually
        /// differs.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (value == _isBusy)
                    return;

                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        private modecommission myCurrentItem;
        private detmodecommission myCurrentdetItem;
        private SfDataGrid mygrid;
        /// <summary>
        /// Starts as an empty collection, so the bound list is never null even if the first load in
        /// remplir_griddet throws and is swallowed.
        /// </summary>
        private ObservableCollection<modecommission> _Listemodecommissions = new ObservableCollection<modecommission>();

        #region Constructors
        /// <summary>
        /// Loads the mode list, then assigning null puts the form into new-entry state: ISNEW
        /// becomes true, Selectedmodecommission becomes a blank mode and the range list is reloaded
        /// for that blank mode's id.
        /// </summary>
        public modecommissionViewModel()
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
        /// If the id is not found in the loaded list, FirstOrDefault returns null and the form
        /// enters new-entry state. If id is zero or negative, MyCurrentItem is never assigned, so
        /// ISNEW keeps its default false, Selectedmodecommission stays null and Detcommissions is
        /// never filled.
        /// </summary>
        public modecommissionViewModel(int id)
        {
            try
            {
                remplir_griddet();
                if (id > 0)
                {
                    MyCurrentItem = Listemodecommissions.Where(x => x.modecommissionid == id).FirstOrDefault();
                }
            }
            catch (Exception)
            {
            }
        }
		#endregion

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
		/// <summary>
		/// These entry properties do not raise notifications themselves. Any code that assigns them
		/// must call RaisePropertyChanged with the property name so the view updates.
		/// </summary>
		public string Mylibelle{get ; set;}
		
		public decimal Myremise1{get ; set;}
		
		public decimal Myremise2{get ; set;}
		
		public decimal Mycommission{get ; set;}
		
		public string Mydescription{get ; set;}
		
		public string Mycouleurcode{get ; set;}
		
		  

		public modecommission Selectedmodecommission
        {
            get => mySelectedmodecommission;
            set { if (mySelectedmodecommission == value) { return; } mySelectedmodecommission = value; RaisePropertyChanged("Selectedmodecommission"); ; }
        }

        public System.Windows.Media.Color SelectedColor
        {
            get => selectedColor;

            set
            {
                selectedColor = value;
                this.RaisePropertyChanged(x => x.SelectedColor);
            }
        }

        /// <summary>
        /// Selectedmodecommission is set to the same object as the list item, not a copy. Saving an
        /// edit therefore also changes the item shown in the list.
        /// </summary>
        public modecommission MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // This branch runs on every null assignment, even when the value is already null,
                // so the form is always cleared. The equality check below then returns before
                // MyCurrentItem raises its own notification.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedmodecommission = new modecommission();
                    Mylibelle = "";
                    Mydescription = "";
                    Tilemodecommission = "Nouveau modecommission";
                    RaisePropertyChanged("Tilemodecommission");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mydescription");
                    RaisePropertyChanged("Mycouleurcode");
                    remplir_det();
                }
                if (myCurrentItem == value) { return; }
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                    try
                    {
                        ISNEW = false;
                        Selectedmodecommission = MyCurrentItem;
                        Mylibelle = MyCurrentItem.libelle;
                        Mydescription = MyCurrentItem.description;
                        this.RaisePropertyChanged(x => x.SelectedColor);
                        remplir_det();
                        Tilemodecommission = "Détail modecommission  " + Mylibelle;
                        RaisePropertyChanged("Tilemodecommission");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydescription");
                        RaisePropertyChanged("Mycouleurcode");
                    }
                    catch (Exception)
                    { }

            }
        }
        /// <summary>
        /// Selecting a range copies its bounds and commission into the entry fields. Assigning null
        /// leaves whatever values the fields already hold.
        /// </summary>
        public detmodecommission MyCurrentdetItem
        {
            get
            {
                return myCurrentdetItem;
            }
            set
            {
                if (myCurrentdetItem == value) { return; }
                myCurrentdetItem = value;
                RaisePropertyChanged("MyCurrentdetItem");
                if (myCurrentdetItem != null)
                    try
                    {
                        Myremise1 = MyCurrentdetItem.remise1;
                        Myremise2 = MyCurrentdetItem.remise2;
                        Mycommission = MyCurrentdetItem.commission;
                        RaisePropertyChanged("Myremise1");
                        RaisePropertyChanged("Myremise2");
                        RaisePropertyChanged("Mycommission");
                    }
                    catch (Exception)
                    { }

            }
        }

        [Command]
        public void MyClose()
        {
            try
            {
                // Closes the view by removing its entry, identified by the id string, from the
                // shared default menu.
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("modecommissionView");
            }
            catch (Exception)
            { }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilemodecommission { get; set; }
        public virtual bool ISNEW { get; set; }

        /// <summary>
        /// The extra notification is needed because the MyCurrentItem setter returns early without
        /// notifying when the value is already null, so the view's selection might not clear
        /// otherwise.
        /// </summary>
        [Command]
        public void Newmodecommission(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception)
            {
            }
        }
        [Command]
        public void Deletemodecommission(object obj)
        {
            try
            {
                if (myCurrentItem == null) { return; }
                // A mode still referenced by any product cannot be deleted. The check runs before
                // the confirmation prompt, so a mode that is in use never asks the user.
                var _produit = mycontext.produits.AsNoTracking().Where(x => x.modecommissionid == MyCurrentItem.modecommissionid).FirstOrDefault();
                if (_produit != null)
                {
                    DXMessageBox.Show("Suppression impossible ,Mode Utilisé");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                { return; }
                // The row is re-read by id in a fresh context because the selected object came
                // from an untracked query and cannot be removed directly.
                using (departmentContext context = new departmentContext())
                {
                    var _modecommissions= context.modecommissions.Where(x => x.modecommissionid == myCurrentItem.modecommissionid).FirstOrDefault();
                    if (_modecommissions != null)
                    {
                        context.modecommissions.Remove(_modecommissions);
                        context.SaveChanges();
                    }
                }
                // Reloads the list so the deleted mode disappears, then returns the form to
                // new-entry state.
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        [Command]
        public void Savemodecommission(object obj)
        {
            try
            {
            
                // The colour text is refreshed from the picker before validation. A missing
                // selection or an empty label ends the save without any message.
                Mycouleurcode= SelectedColor.ToString();
                if (Selectedmodecommission == null || string.IsNullOrEmpty(Mylibelle) || string.IsNullOrEmpty(Mycouleurcode)) { return; }
                using (departmentContext context = new departmentContext())
                {
                          
                    if (ISNEW)
                    {
                        // The new row is built from the entry fields rather than
                        // Selectedmodecommission. Once saved it becomes the selected mode, so
                        // later saves and ranges use its id.
                        var _nouveau = new modecommission { libelle = Mylibelle, description = Mydescription };
                        context.modecommissions.Add(_nouveau);
                        context.SaveChanges();
                        ISNEW = false;
                        Selectedmodecommission = _nouveau;
                    }
                    else
                    {
                        // Selectedmodecommission came from an untracked query, so it is attached
                        // to the fresh context and marked Modified. SaveChanges then writes an
                        // update for the whole row rather than inserting it.
                        Selectedmodecommission.libelle = Mylibelle;
                        Selectedmodecommission.description = Mydescription;
                        context.modecommissions.Attach(Selectedmodecommission); context.Entry(Selectedmodecommission).State = EntityState.Modified;
                        context.SaveChanges();
                    }
                }
                // The list is rebuilt with new objects, so MyCurrentItem keeps pointing at the old
                // instance until something is selected again.
                remplir_griddet();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }
        [Command]
        public void Addcommission(object obj)
        {
            try
            {
                if (Selectedmodecommission == null) { return; }
                // The lower bound must be strictly less than the upper bound. For example, 5 to 5
                // or 8 to 3 is rejected.
                if (Myremise2 <= Myremise1) 
                { 
                    DXMessageBox.Show("interval non valide");
                    return; 
                }
                // The bounds count as inclusive. A new range is rejected if its start lies inside
                // an existing range, its end lies inside one, or an existing start lies inside the
                // new range. With an existing 0–10 range, 10–20 is rejected because 10 falls
                // within 0–10, while 11–20 is accepted. A new 0–30 range is caught by the third
                // clause if an existing 5–10 range lies inside it.
                var _test = mycontext.detmodecommissions.Where(x =>x.modecommissionid==Selectedmodecommission.modecommissionid 
                && ((Myremise1 >= x.remise1 && Myremise1 <= x.remise2) ||(Myremise2 >= x.remise1 && Myremise2 <= x.remise2)
                || (x.remise1 >= Myremise1 && x.remise1 <= Myremise2))).FirstOrDefault();
                if (_test != null) 
                { 
                    DXMessageBox.Show("interval non valide");
                    return; 
                }
                using (departmentContext context = new departmentContext())
                {
                    // The new row takes its mode id from Selectedmodecommission, so a mode that
                    // has never been saved gets ranges under its default id.
                    context.detmodecommissions.Add(new detmodecommission
                    {
                        modecommissionid = Selectedmodecommission.modecommissionid,
                        remise1 = Myremise1,
                        remise2 = Myremise2,
                        commission = Mycommission
                    });
                    context.SaveChanges();
                }
                // Reloading the ranges also resets the three entry fields to zero, ready for the
                // next range.
                remplir_det();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }
        [Command]
        public void Deletecommission(object obj)
        {
            try
            {
                // Needs a selected range and a Yes answer. The row is then re-read by id in a
                // fresh context and removed.
                if (MyCurrentdetItem == null) { return; }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                { return; }
                using (departmentContext context = new departmentContext())
                {
                    var _detmodecommissions = context.detmodecommissions.Where(x => x.detmodecommissionid == MyCurrentdetItem.detmodecommissionid).FirstOrDefault();
                    if (_detmodecommissions != null)
                    {
                        context.detmodecommissions.Remove(_detmodecommissions);
                        context.SaveChanges();
                    }
                }
                remplir_det();
                // The reloaded collection holds new objects, so the old selection is cleared
                // explicitly.
                MyCurrentdetItem = null;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        [Command]
        public void Getgridprint(object obj)
        { 
          try
            {
                if (obj != null)
                {
                    // The `as` cast leaves mygrid null if the parameter is not an SfDataGrid.
                    mygrid = obj as SfDataGrid;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Replaces the range collection with untracked rows for the selected mode, sorted by
        /// ascending lower bound. With no selected mode, it sets an empty collection. It writes the
        /// field directly and then raises Detcommissions by name.
        /// </summary>
        private void remplir_det()
        {
            try
            {
            if (Selectedmodecommission != null)
            {
            _Detcommissions = new ObservableCollection<detmodecommission>(mycontext.detmodecommissions.AsNoTracking().Where(x => x.modecommissionid == Selectedmodecommission.modecommissionid).OrderBy(x => x.remise1));
            }
            else
            {
                _Detcommissions = new ObservableCollection<detmodecommission>();
            }
            RaisePropertyChanged("Detcommissions");
            // Zeroing the entry fields here means every reload, whether from selection, adding or
            // deleting, starts range entry from blank values.
            Myremise1 = 0;
            Myremise2 = 0;
            Mycommission = 0;
            RaisePropertyChanged("Myremise1");
            RaisePropertyChanged("Myremise2");
            RaisePropertyChanged("Mycommission");
            



          }
          catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reads every mode, untracked and in no particular order, from the shared context and
        /// replaces the field before notifying the view.
        /// </summary>
        private void remplir_griddet()
        {
          try
            {
                _Listemodecommissions = new ObservableCollection<modecommission>(mycontext.modecommissions.AsNoTracking());
                RaisePropertyChanged("Listemodecommissions");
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
                // The new context must be assigned before reloading so that the mode list comes
                // from the fresh context.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Assigning a collection replaces the field and notifies the view. remplir_griddet
        /// bypasses this setter and raises the same notification itself.
        /// </summary>
        public ObservableCollection<modecommission> Listemodecommissions
        {
            get { try { return _Listemodecommissions; } catch (Exception) { } return null; }
            set { _Listemodecommissions = value; RaisePropertyChanged("Listemodecommissions"); }
        }
        public virtual List<string> Listprint { get; set; }
    }
}
