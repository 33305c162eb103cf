/*
 * Lists defaultconfig records and edits one at a time. Selecting a row makes it
 * Selecteddefaultconfig and sets ISNEW and the title, while New puts a blank object there instead.
 * The save command then inserts or updates that object through its own short-lived
 * departmentContext and shows any error in a message box. It then reloads the list and selects the
 * object again. Instances must come from Create, since the virtual properties get change
 * notification from the DevExpress POCO proxy.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public class defaultconfigCollectionViewModel : CollectionViewModel<Galvalia.Model.defaultconfig, int, IdepartmentContextUnitOfWork>
    {
        public static defaultconfigCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new defaultconfigCollectionViewModel(unitOfWorkFactory));
        }

        public Galvalia.Model.defaultconfig defaultconfigInfo = new Galvalia.Model.defaultconfig();

        protected defaultconfigCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.defaultconfigs)
        {


            var inpc = this as INotifyPropertyChanged;
            if (inpc != null)
                inpc.PropertyChanged += Inpc_PropertyChanged;
            _savedefaultconfigCommand = new RelayCommand(ExecuteSavedefaultconfig, SavedefaultconfigCanExecute);






            ViewLoadedCommand = new DelegateCommand(ExecuteViewLoadedCommand);










        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {



        }
        public ICommand ViewLoadedCommand { get; private set; }
        /// <summary>
        /// Reloads the list when the view loads; any exception from Refresh is caught and
        /// discarded, so loading never shows an error.
        /// </summary>
        private void ExecuteViewLoadedCommand()
        {

            try
            {


                Refresh();



            }
            catch (Exception ex)
            {

            }


        }
        private RelayCommand _savedefaultconfigCommand;
        /// <summary>
        /// Clearing SelectedEntity and then calling UpdateSelectedEntity leaves a fresh blank
        /// defaultconfig in Selecteddefaultconfig with ISNEW true, ready for the save command to
        /// insert.
        /// </summary>
        public override void New()
        {

            this.SelectedEntity = null;



            this.UpdateSelectedEntity();

        }

        /// <summary>
        /// The empty override replaces the base Edit, so a row is edited in place on
        /// Selecteddefaultconfig and written only by the save command.
        /// </summary>
        public override void Edit(defaultconfig projectionEntity)
        {
        }
        bool Busy;


        /// <summary>
        /// Unlike the taille screen, the title is not raised by hand here. UpdateSelectedEntity also
        /// calls this method, so New() with nothing selected still binds a blank setting.
        /// </summary>
        protected override void OnSelectedEntityChanged()
        {
            base.OnSelectedEntityChanged();
            Busy = false;

            if (this.SelectedEntity != null)
            {
                this.Selecteddefaultconfig = this.SelectedEntity;



                ISNEW = false;
                // The title uses the numeric id; for example, record 7 gives "Détails
                // defaultconfig:7".
                TileEdit = "Détails defaultconfig:" + this.SelectedEntity.defaultconfigid.ToString();
            }
            else
            {
                this.Selecteddefaultconfig = new Galvalia.Model.defaultconfig();


                ISNEW = true;
                TileEdit = "defaultconfig:Nouveau";
            }
        }
        public override void UpdateSelectedEntity()
        {
            try
            {
                base.UpdateSelectedEntity();
                OnSelectedEntityChanged();

            }
            catch (Exception er)
            {

            }
        }

        /// <summary>
        /// Bound by the edit form; it is virtual so the POCO proxy raises change notification for
        /// it, as it does for TileEdit and ISNEW.
        /// </summary>
        public virtual defaultconfig Selecteddefaultconfig { get; set; }
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// True while Selecteddefaultconfig is a blank object not yet inserted; it decides between
        /// insert and update on save.
        /// </summary>
        public virtual bool ISNEW { get; set; }





        public RelayCommand SavedefaultconfigCommand
        {
            get
            {
                return _savedefaultconfigCommand;
            }

            set
            {
                _savedefaultconfigCommand = value;
            }
        }
        public bool CommandEnabled { get; set; }

        private void ExecuteSavedefaultconfig(object o)
        {
            try
            {
                if (ISNEW)
                {
                    using (departmentContext mycontext2 = new departmentContext())
                    {

                        // Only paramintname and paramintvalue are copied into a fresh entity, so
                        // the database assigns the key. SaveChanges fills added.defaultconfigid,
                        // which is then copied back so the edited object carries the new key.
                        var added = new Galvalia.Model.defaultconfig
                        {
                            
paramintname=Selecteddefaultconfig.paramintname,
paramintvalue=Selecteddefaultconfig.paramintvalue     };
                        mycontext2.defaultconfigs.Add(added);
                        mycontext2.SaveChanges();
                        Selecteddefaultconfig.defaultconfigid = added.defaultconfigid;
                    }
                }
                else
                {

                    using (departmentContext mycontext2 = new departmentContext())
                    {



                        // Attaching the edited object and marking it Modified makes SaveChanges
                        // update every mapped column of that row by its key, without reading the
                        // row first.
                        mycontext2.defaultconfigs.Attach(Selecteddefaultconfig);
                        mycontext2.Entry(Selecteddefaultconfig).State = EntityState.Modified;

                        mycontext2.SaveChanges();
                    }
                }





            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {

                // Runs after both success and a caught save exception, so the grid always reloads.
                Refresh();
                // Setting the selection runs OnSelectedEntityChanged, which sets ISNEW to false,
                // so a second save of the same object updates rather than inserts.
                this.SelectedEntity = Selecteddefaultconfig;
            }









        }
        /// <summary>
        /// The command needs a selected setting with a paramintname; an empty name "" keeps it
        /// disabled.
        /// </summary>
        private bool SavedefaultconfigCanExecute(object o)
        {

            if (Selecteddefaultconfig == null || string.IsNullOrEmpty(Selecteddefaultconfig.paramintname))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same test as SavedefaultconfigCanExecute, but it also returns false while Busy is true.
        /// </summary>
        bool MyCanExecutePredicate()
        {
            if (Selecteddefaultconfig == null || string.IsNullOrEmpty(Selecteddefaultconfig.paramintname) || Busy)
            {
                return false;
            }
            return true;
        }
    }
}
