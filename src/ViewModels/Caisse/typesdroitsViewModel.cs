/*
 * Backs an editor for typedroit rows. The list is re-queried on every read. Choosing an item makes
 * it the edit target and sets a title, and the save command writes that item back as modified in a
 * transaction of its own. The list is served by a lazily created context that lives as long as the
 * view model, while each save opens and disposes a separate context. After a successful save,
 * raising the list's change notification makes bound views read fresh rows. The close command only
 * sends a string message through the default messenger.
 */
using DevExpress.Mvvm;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Shared;
using System;
using Galvalia.Model;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Syncfusion.UI.Xaml.Grid;
namespace Galvalia.ViewModels.Caisse
{
    public class typesdroitsViewModel : ViewModelBase
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            // Created on first access and kept afterwards, so every list read shares this one
            // context.
            get { return _context ?? (_context = new departmentContext()); }
        }

        public typesdroitsViewModel()
        {
            
        }
        public ObservableCollection<typedroit> Lookuptypesdroits
        {
            get
            {
                // A new collection is built from a fresh query on each get, so raising
                // "Lookuptypesdroits" reloads from the database.
                return new ObservableCollection<typedroit>(mycontext.typedroits);
            }
        }



        public virtual typedroit Selectedtype
        {
            get;
            set;
        }
        public virtual string TileEdit
        {
            get;
            set;
        }

        private typedroit myCurrentItem;
        public typedroit MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // Assigning the same instance again returns early, so no notifications fire.
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                // A null selection clears MyCurrentItem but leaves Selectedtype and TileEdit on
                // the previous item.
                if (myCurrentItem != null)
                {
                    Selectedtype = myCurrentItem;
                    TileEdit = "Droit :" +myCurrentItem.libelle;
                    RaisePropertyChanged("Selectedtype");
                    RaisePropertyChanged("TileEdit");
                }
            }
        }
        public ICommand SaveCommand
        {
            get => new Syncfusion.Windows.Shared.DelegateCommand<object>(ExecuteSave, SaveuserCanExecute);
        }
        private bool SaveuserCanExecute(object context)
        {
            return true;
        }

        private void ExecuteSave(object o)
        {
            try
            {
                if(Selectedtype==null)
                {
                    return;
                }
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // The entity was loaded by the long-lived context, so it is attached to
                        // this short-lived one and marked Modified so SaveChanges updates all of
                        // its columns.
                        context.typedroits.Attach(Selectedtype);
                        context.Entry(Selectedtype).State = EntityState.Modified;
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // A failed save is rolled back and the error is passed on to be shown; the
                        // list is not refreshed.
                        context.Database.RollbackTransaction();
                        throw;
                    }
                }
                RaisePropertyChanged("Lookuptypesdroits");

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            
        }
        public ICommand FermerCommand
        {
            // Reuses SaveuserCanExecute, so closing is always enabled.
            get => new Syncfusion.Windows.Shared.DelegateCommand<object>(Fermer, SaveuserCanExecute);
        }
        public void Fermer(object obj)
        {
            try
            {

                DevExpress.Mvvm.Messenger.Default.Send<string>("closeparametres");
            }
            catch (Exception)
            {
            }
        }
    }
}
