/*
 * Backs a screen for listing and editing modalitereglement records. The grid collection is loaded
 * with a no-tracking query through a lazily created, long-lived context. Choosing MyCurrentItem
 * copies its fields into the edit properties and sets ISNEW. Setting MyCurrentItem to null clears
 * the form for a new entry. Save and delete each open their own short-lived context, then reload
 * the list and return the form to new-entry mode. Most failures are swallowed silently; only save
 * and delete show the exception message.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using FastReport.Utils;
using Galvalia;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Drawing.Printing;
using FastReport;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
	public class modalitereglementViewModel : ViewModelBase
  {

        /// <summary>
        /// Context used only for loading the list. Save and delete create their own contexts
        /// instead.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                // The context is created on the first read, so the constructors' first load builds
                // it.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                this._context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }

		   /// <summary>
		   /// Starts as true, and none of the shown methods change it.
		   /// </summary>
		   private bool _isBusy = true;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                if (value == this._isBusy) return;
                this._isBusy = value;
                RaisePropertyChanged(nameof(this.IsBusy));
            }
        }


        public virtual List<string> Listprint
        {
            get;
            set;
        }

        public object Myparent
        {
            get
            {
                // The parent is read from ISupportParentViewModel only while no parent has been
                // cached or set.
                if (_Myparent == null)
                    _Myparent = ((ISupportParentViewModel)this).ParentViewModel;
                return _Myparent;
            }

            set
            {
                if (this._Myparent == value) return;
                this._Myparent = value;
                RaisePropertyChanged(nameof(Myparent));
            }
        }

        private object _Myparent;

        private ObservableCollection<modalitereglement> _Listemodalitereglements = new ObservableCollection<modalitereglement>();

        modalitereglement mySelectedmodalitereglement;

        modalitereglement myCurrentItem;
        SfDataGrid mygrid;
        /// <summary>
        /// Loads the list, then sets MyCurrentItem to null so the form opens in new-entry mode with
        /// an empty Selectedmodalitereglement.
        /// </summary>
        public modalitereglementViewModel()
        {
            try
            {
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception exception)
            {
            }
        }
        /// <summary>
        /// If no row matches the id, current is null and the form falls back to new-entry mode. If
        /// id is zero or negative, the setter is never called, so Selectedmodalitereglement stays
        /// null and Save returns early until Newmodalitereglement runs.
        /// </summary>
        public modalitereglementViewModel(int id)
        {
            try
            {
                remplir_griddet();
                if (id > 0)
                {
                    var current = Listemodalitereglements.Where(x => x.modalitereglementid == id).FirstOrDefault();
                    MyCurrentItem = current;
                }
            }
            catch (Exception exception)
            {
            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        public string Mylibelle { get; set; }
        public string Mylibelle2 { get; set; }
        public string Mydescription { get; set; }
        public bool isbloque { get; set; }

        /// <summary>
        /// This is the object that Save updates when ISNEW is false.
        /// </summary>
        public modalitereglement Selectedmodalitereglement
        {
            get { return mySelectedmodalitereglement; }
            set
            {
                if (mySelectedmodalitereglement == value)
                    return;
                mySelectedmodalitereglement = value;
                RaisePropertyChanged(nameof(Selectedmodalitereglement));
            }
        }

        public postecharge MyCurrentItem2 { get; set; }

        public modalitereglement MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // The reset runs before the equality check, so assigning null twice in a row still
                // clears the fields even though the method then returns.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedmodalitereglement = new modalitereglement();
                    Mylibelle = "";
                    Mydescription = "";
                    Mylibelle2 = "";
                    isbloque = false;
                    Tilemodalitereglement = "Nouveau modalitereglement";
                    RaisePropertyChanged(nameof(Tilemodalitereglement));
                    RaisePropertyChanged(nameof(Mylibelle));
                    RaisePropertyChanged(nameof(Mylibelle2));
                }


                // For a repeated null, this returns before MyCurrentItem is notified, which is why
                // Newmodalitereglement raises it explicitly.
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;

                RaisePropertyChanged(nameof(MyCurrentItem));

                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        // This shares the instance held in the grid list, which was loaded without
                        // tracking, so Save can attach it to a fresh context.
                        Selectedmodalitereglement = MyCurrentItem;
                        Mylibelle = MyCurrentItem.libelle;
                        Mylibelle2 = MyCurrentItem.libelle2;
                       
                        Tilemodalitereglement = Mylibelle;
                        RaisePropertyChanged(nameof(Tilemodalitereglement));
                        RaisePropertyChanged(nameof(Mylibelle2));
                        RaisePropertyChanged(nameof(Mylibelle));
                        RaisePropertyChanged(nameof(Mydescription));
                    }
                    catch (Exception ex)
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
                // Removes the menu or tab entry registered under this view's identifier.
                DevAVDbViewModel.DefaultMenu.RemoveByid("modalitereglementView");
            }
            catch (Exception ex)
            {

            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilemodalitereglement { get; set; }
        public virtual bool ISNEW { get; set; }

        [Command]
        public void Newmodalitereglement(object obj)
        {
            try
            {
                // The setter's null branch clears the fields. If the current item was already
                // null, the setter skips the change notification, so it is raised below.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex)
            {

            }
        }

        [Command]
        public void Deletemodalitereglement(object obj)
        {
            try
            {
                // Nothing is selected, so there is nothing to delete.
                if (myCurrentItem == null)
                    return;

                
                var resultat =DXMessageBox.Show("Confirmation",ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (resultat != MessageBoxResult.Yes)
                    return;

                using (departmentContext _context = new departmentContext())
                {
                    // The row is re-read by id in this context so the removal is tracked here
                    // rather than on the untracked grid instance.
                    var supp = _context.modalitereglements.Where(x => x.modalitereglementid == myCurrentItem.modalitereglementid).FirstOrDefault();
                    if (supp != null)
                    {
                        _context.modalitereglements.Remove(supp);
                        _context.SaveChanges();
                    }
                }
                // The list is reloaded and the form reset, so the deleted item is no longer shown
                // or selected.
                this.remplir_griddet();
                MyCurrentItem = null;

            }
            catch (Exception ex)
            {
                // As with save, a delete failure is shown to the user.
                MessageBox.Show(ex.Message,"",MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [Command]
        public void Savemodalitereglement(object obj)
        {
            try
            {
                // A record without a libelle is never saved, and the user gets no message.
                if (Selectedmodalitereglement == null|| string.IsNullOrEmpty(Mylibelle))
                    return;
                using (departmentContext _context = new departmentContext())
                {

                    // ISNEW is set by the MyCurrentItem setter: true after a null assignment,
                    // false after selecting an existing row.
                    if (ISNEW == true)
                    {
                        // A new entity is built from the edit fields. Selectedmodalitereglement
                        // itself is not inserted.
                        _context.modalitereglements.Add(new modalitereglement { libelle = Mylibelle, libelle2 = Mylibelle2 });
                        _context.SaveChanges();

                    }

                    else
                    {  
                        Selectedmodalitereglement.libelle = Mylibelle;
                        Selectedmodalitereglement.libelle2 = Mylibelle2;
                        // Attaching and then marking the entity Modified makes SaveChanges update
                        // every column of the row with this id, not only libelle and libelle2.
                        _context.modalitereglements.Attach(Selectedmodalitereglement);
                        _context.Entry(Selectedmodalitereglement).State = EntityState.Modified;
                        _context.SaveChanges();
                    }
                }
                // After either an insert or an update, the list is reloaded and the form is
                // cleared for the next entry.
                this.remplir_griddet();
                Newmodalitereglement(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,"",MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }



        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // The grid is kept for printing. A non-grid argument leaves mygrid null.
                    mygrid = (obj as SfDataGrid);
                }
            }
            catch (Exception ex)
            {

            }
        }
        void remplir_griddet()
        {
            try
            {
                // A new collection replaces the field and a change notification follows, so
                // bindings switch to the new instance. If the query throws, the previous list
                // stays.
                _Listemodalitereglements = new ObservableCollection<modalitereglement>(mycontext.modalitereglements.AsNoTracking());
                RaisePropertyChanged(nameof(Listemodalitereglements));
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
                // The shared context is replaced before the list is reloaded, so later loads go
                // through the new instance.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception ex)
            {
            }
        }


        public ObservableCollection<modalitereglement> Listemodalitereglements
        {
            get
            {
                try
                {
                    return _Listemodalitereglements;
                }
                catch (Exception ex)
                {

                }
                return null;
            }

            set
            {

                // A replacement collection is accepted without checks and announced to bindings.
                _Listemodalitereglements = value;
                RaisePropertyChanged(nameof(Listemodalitereglements));
            }

        }
    }
}
