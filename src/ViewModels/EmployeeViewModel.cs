/*
 * Edits and saves one employee record through the DevExpress single-object view model base, with a
 * flag for cashier mode. Before each save it stamps a fixed site id on the entity, shows any save
 * error in a message box and closes only when the save succeeds. It also exposes department
 * lookups from the unit of work and access-level choices from a separate, lazily created
 * departmentContext. Two handlers store a PasswordBox passed from the view.
 */
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;

namespace Galvalia.ViewModels
{
    public class EmployeeViewModel : SingleObjectViewModel<employee, int, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing field for mycontext, created on first read.
        /// </summary>
        private departmentContext _context;

        private PasswordBox mypasswoedbox;

        private userdroit _selectedniveau;
        public static EmployeeViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, bool iscaissier = false)
        {
            return ViewModelSource.Create(() => new EmployeeViewModel(unitOfWorkFactory, iscaissier));
        }
        public bool IsCaissier { get; set; }

        protected departmentContext mycontext
        {
            get
            {
                // Built once and reused, and kept apart from the unit of work that the base uses
                // for saving, so changes made through it are not part of the employee save.
                return _context ??= new departmentContext();
            }
        }

        /// <summary>
        /// A null factory falls back to the default source; the base binds the employees set, keyed
        /// by employeeid.
        /// </summary>
        protected EmployeeViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, bool iscaissier = false)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.employees, x => x.employeeid)
        {
            IsCaissier = iscaissier;
            // Raised here as well as set, so a view that is already bound to the POCO proxy sees
            // the initial cashier flag.
            this.RaisePropertyChanged(x => x.IsCaissier);
        }
        [Command]
        public void SaveEmpAndClose()
        {
            try
            {
                // SaveCore reports failure as false rather than throwing, so a failed save leaves
                // the view open.
                if (SaveCore())
                    Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Any exception from the base save is shown to the user and reported as false;
        /// SaveEmpAndClose closes only after a successful save.
        /// </summary>
        protected override bool SaveCore()
        {
            bool success = false;
            try
            {
                // Overwrites siteid with 100 before every save, whatever the entity held.
                Entity.siteid = 100;
                success = base.SaveCore();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            return success;
        }
        public void ViewLoaded()
        {
            try
            {
                // Nothing is set up until an entity has been loaded.
                if (Entity is null) return;
                if (SelectedNiveau == null)
                {
                    SelectedNiveau = new userdroit();
                }


            }
            catch (Exception)
            {

            }
        }
        public void Getpasswd(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // The as cast leaves the field null when the argument is not a PasswordBox.
                    mypasswoedbox = obj as PasswordBox;
                }
            }
            catch (Exception)
            {

            }
        }
        public void PasswdChange(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mypasswoedbox = obj as PasswordBox;
                }
            }
            catch (Exception)
            {

            }
        }


        public IEntitiesViewModel<department> LookUpdepartments
        {
            get { return GetLookUpEntitiesViewModel(x => x.LookUpdepartments, x => x.departments); }
        }
        public ObservableCollection<userdroit> LookUpDroits
        {
            // Each read queries the separate context and copies the results into a new collection.
            get { return new ObservableCollection<userdroit>(mycontext.userdroits); }
        }

        public userdroit SelectedNiveau
        {
            get
            {
                return _selectedniveau;
            }
            set
            {
                // The comparison is by reference, so the same instance raises no change notice.
                if (_selectedniveau == value)
                {
                    return;
                }
                _selectedniveau = value;
                this.RaisePropertyChanged(x => x.SelectedNiveau);
            }
        }
    }
}
