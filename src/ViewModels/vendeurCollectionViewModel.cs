/*
 * vendeurCollectionViewModel drives an edit form for employees, the sellers. It starts in
 * new-entry mode, switches to edit mode when an employee is chosen, and saves edits inside an
 * explicit transaction after a register permission check. Lookup lists are re-queried through one
 * lazily created context on every read. Commands are Syncfusion DelegateCommands built anew on
 * each property read, and closing removes the view's tab from the shared menu.
 */
using System;
using System.Windows.Input;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using Syncfusion.Windows.Shared;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using System.Windows;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using System.Windows.Media.Animation;
using DevExpress.Mvvm.Native;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Editors;
namespace Galvalia.ViewModels
{
    public class vendeurCollectionViewModel : ViewModelBase
    {
        departmentContext _context;
        protected departmentContext mycontext => _context ?? (_context = new departmentContext());

        public bool IsCaissier { get; set; }
        /// <summary>
        /// New(null) puts the form into new-entry mode before the view is shown, so
        /// Selectedempolyee is never null at first binding.
        /// </summary>
        public vendeurCollectionViewModel()
        {
            IsCaissier = true;
            RaisePropertyChanged("IsCaissier");
            New(null);
        }
        /// <summary>
        /// A new collection and a fresh query are built on every read, so raising the property name
        /// reloads the data.
        /// </summary>
        public ObservableCollection<site> Lookupsites
        {
            get
            {
                return new ObservableCollection<site>(mycontext.sites);
            }
        }
        public ObservableCollection<userdroit> Lookupniveaux
        {
            get
            {
                return new ObservableCollection<userdroit>(mycontext.userdroits);
            }
        }

      

        public ObservableCollection<employee> Lookupemployes
        {
            get
            {
                // Only unblocked employees are offered. Raising "Lookupemployes" after a save
                // makes bindings run this query again.
                return new ObservableCollection<employee>(mycontext.employees.Where(x => x.bloque == false));
            }
        }
        public virtual employee Selectedempolyee { get; set; }
        public virtual ObservableCollection<site> SelectedSites { get; set; }
        public virtual bool ISNEW { get; set; }


        public virtual string TileEdit { get; set; }
        /// <summary>
        /// Resets the form to a blank employee with no sites selected and new-entry flags. Each
        /// value is raised by hand so bindings update.
        /// </summary>
        public void New(object obj)
        {

            try
            {
                Selectedempolyee = new employee();
                ISNEW = true; RaisePropertyChanged("ISNEW");
                RaisePropertyChanged("Selectedempolyee");
                TileEdit = "Nouveau Vendeur";
                RaisePropertyChanged("TileEdit");
                SelectedSites = new ObservableCollection<site>();
                RaisePropertyChanged("SelectedSites");
            }
            catch (Exception ex)
            { DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        employee myCurrentItem;
        /// <summary>
        /// Choosing an employee clears SelectedSites and edits that same instance, so form changes
        /// go straight onto it. Choosing null only clears the sites and keeps the previous
        /// Selectedempolyee.
        /// </summary>
        public employee MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                
                SelectedSites = new ObservableCollection<site>();
                RaisePropertyChanged("SelectedSites");
                if (myCurrentItem != null)
                {
                    Selectedempolyee = myCurrentItem;
                    ISNEW = false;
                    RaisePropertyChanged("Selectedempolyee");
                    // TileEdit is raised without being changed, so it keeps the text last set by
                    // New.
                    RaisePropertyChanged("TileEdit");
                }

            }
        }


        /// <summary>
        /// Each read returns a new command object. Raising the property name makes bindings fetch a
        /// new one and evaluate CanExecute again.
        /// </summary>
        public ICommand NewCommand
        {
            get
            {
                return new Syncfusion.Windows.Shared.DelegateCommand<object>(New, FuncToEvaluate);
            }
        }
        private bool FuncToEvaluate(object context)
        {
            return true;
        }
        public ICommand SaveCommand
        {
            get
            {
                return new Syncfusion.Windows.Shared.DelegateCommand<object>(ExecuteSave, SaveuserCanExecute);
            }
        }
        /// <summary>
        /// Editing needs register right "021" and a new entry needs "020". When the check fails,
        /// the method returns before ISNEW and the lookup list are touched.
        /// </summary>
        void ExecuteSave(object o)
        {
            try
            {
                if (ISNEW)
                {
                    if (!mydbinit.verifdroitcaisse("020"))
                        return;
                    using (departmentContext db = new departmentContext())
                    {
                    }
                    
                }
                else
                {
                    if (!mydbinit.verifdroitcaisse("021"))
                        return;
                    using (departmentContext db = new departmentContext())
                    {


                        try
                        {
                            db.Database.BeginTransaction();
                            // Attach plus Modified makes SaveChanges write every column of the
                            // detached employee, not only the fields that changed.
                            db.employees.Attach(Selectedempolyee);
                            db.Entry(Selectedempolyee).State = EntityState.Modified;
                            db.SaveChanges();
                            db.Database.CommitTransaction();

                        }
                        catch (Exception ex)
                        { db.Database.RollbackTransaction(); throw; }
                    }



                }
                // Reached after either branch completes; after a rollback the inner catch rethrows
                // and the exception is shown below.
                ISNEW = false;
                RaisePropertyChanged("ISNEW");
                RaisePropertyChanged("Lookupemployes");
            }
            catch (Exception ex)
            { DXMessageBox.Show(ex.Message); }
        }
        public string myconfirmation
        {
            get { return _myconfirmation; }
            set { _myconfirmation = value; RaisePropertyChanged("myconfirmation"); }
        }
        public string myconfirmationdallas
        {
            get { return _myconfirmationdallss; }
            set { _myconfirmationdallss = value; RaisePropertyChanged("myconfirmationdallas"); }
        }
        /// <summary>
        /// Save is allowed only for a present employee whose name is non-empty; whitespace-only
        /// names pass.
        /// </summary>
        private bool SaveuserCanExecute(object o)
        {
            if (Selectedempolyee == null || string.IsNullOrEmpty(Selectedempolyee.name))
                return false;
            return true;
        }
        private string _myconfirmation;
        private string _myconfirmationdallss;
        public ICommand EntetyChangedCommand
        {
            get
            {
                return new Syncfusion.Windows.Shared.DelegateCommand<object>(EntetyChanged, FuncToEvaluate);
            }
        }
        /// <summary>
        /// Raising "SaveCommand" is how SaveuserCanExecute gets evaluated again after the form data
        /// changes.
        /// </summary>
        public void EntetyChanged(object obj)
        {
            try
            {



                RaisePropertyChanged("SaveCommand");




            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public ICommand MyCloseCommand
        {
            get
            {
                return new Syncfusion.Windows.Shared.DelegateCommand<object>(MyClose, FuncToEvaluate);
            }
        }
        /// <summary>
        /// Resolved from the service container on each access.
        /// </summary>
        protected IDocumentManagerService DocumentManagerService { get { return GetService<IDocumentManagerService>(); } }
        /// <summary>
        /// Removes this view's entry from the shared menu by its id string. A failure leaves the
        /// tab open without any message.
        /// </summary>
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("vendeurCollectionView");
            }
            catch (Exception ex)
            {

            }
        }
    }
}
