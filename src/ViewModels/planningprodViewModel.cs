/*
 * Edits one production plan header (planningprod) and its ordered detail lines, which are shown as
 * vdetplanningprod rows. The base SingleObjectViewModel loads and saves the header through the
 * unit of work. load() fills detplanningprods from a no-tracking query ordered by priorite, and
 * almost every command calls it again afterwards so the grid shows what the database holds.
 * Closing, confirming, deleting and reordering write through a fresh departmentContext inside a
 * transaction, apart from the unit of work. test() derives isenable and issave from Docid and the
 * valide flag. The row moves need the GridControl handed over by Getgridcommande beforehand.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using System.Data.Common;
using System.Data;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Galvalia.Localization;

namespace Galvalia.ViewModels {
    /// <summary>
    /// The entity collection is x.planningprods and the key is planningprodid, a long, which
    /// LoadEntityByKey uses in myrefresh.
    /// </summary>
    public class planningprodViewModel : SingleObjectViewModel<planningprod, long, IdepartmentContextUnitOfWork>
    {

        public WindowState WindowState { get; set; }

        [Command]
        public void Print()
        {

        }
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which turns the [Command]
        /// methods into bindable commands. Call this rather than the protected constructor.
        /// </summary>
        public static planningprodViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new planningprodViewModel(unitOfWorkFactory, parametre, docid));
        }

        /// <summary>
        /// Each command that changes lines replaces this whole collection through load() instead of
        /// editing it in place. The only in-place edit is the Move in MoveRowUp and MoveRowDown.
        /// </summary>
        private ObservableCollection<vdetplanningprod> _detplanningprods;
        public ObservableCollection<vdetplanningprod> detplanningprods
        {
            get { return _detplanningprods; }
            set { _detplanningprods = value; this.RaisePropertyChanged(vm => vm.detplanningprods); }
        }


        /// <summary>
        /// isenable and issave are plain auto-properties with no notification of their own. Each
        /// place that sets them raises PropertyChanged by hand afterwards.
        /// </summary>
        public bool isenable { get; set; }
        public bool issave { get; set; }
        private bool _MyRead;
        public bool MyRead
        {
            get { return _MyRead; }
            set { _MyRead = value; this.RaisePropertyChanged(vm => vm.MyRead); }
        }
        private bool _Mystate = true;
        /// <summary>
        /// Setting Mystate also writes the backing field of MyRead, so the two always hold opposite
        /// values. For example, Mystate true gives MyRead false.
        /// </summary>
        public bool Mystate
        {
            get { return _Mystate; }
            set { _Mystate = value; this.RaisePropertyChanged(vm => vm.Mystate); _MyRead = !Mystate; this.RaisePropertyChanged(vm => vm.MyRead); }
        }
       
        /// <summary>
        /// The parameter is applied before Docid is set and before Entity is read. test() then runs
        /// as the last step, so its values win over the valide check just above it.
        /// </summary>
        protected planningprodViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
          : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.planningprods, x => x.planningprodid)
        {
            this.OnParameterChanged(parametre);
            this.Docid = docid;
            if (this.Entity.valide)
            {
                this.isenable = false;
                this.RaisePropertyChanged(vm => vm.isenable);

            }

            
            test();
        }
        /// <summary>
        /// If the query throws, the exception is swallowed and the previous collection stays bound.
        /// </summary>
        public void load()
        {
            try
            {
                // AsNoTracking means the rows are detached snapshots. Edits to them are not saved
                // by any context.
                this.detplanningprods = new ObservableCollection<vdetplanningprod>(mycontext.vdetplanningprods.AsNoTracking().Where(x => x.planningprodid == this.Entity.planningprodid).OrderBy(x => x.priorite));
                this.RaisePropertyChanged(x => x.detplanningprods);


            }
            catch (Exception)
            {

            }

        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        /// <summary>
        /// When Docid is "-1", both flags are false whatever the entity says. Otherwise issave is
        /// true and isenable is the inverse of valide. For example, Docid "12" with valide false
        /// gives isenable true and issave true.
        /// </summary>
        public void test()
        {

            if (this.Docid == "-1")
            {
                this.isenable = false;
                this.issave = false;
            }
            else
            {
                this.issave = true;
                if (this.Entity.valide)
                {
                    this.isenable = false;

                }
                else
                {
                    this.isenable = true;


                }
            }
            this.RaisePropertyChanged(vm => vm.isenable);
            this.RaisePropertyChanged(vm => vm.issave);
            

            
        }
        /// <summary>
        /// Reloads the header by its current key and replaces Docid with that key as text. test()
        /// then judges the saved record rather than the Docid passed in at construction. Errors are
        /// ignored.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                this.LoadEntityByKey(this.Entity.planningprodid);
                Docid = this.Entity.planningprodid.ToString();
                this.test();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// IsNew() drives Mystate, and through it MyRead. A new record is therefore editable, and a
        /// loaded one sets MyRead to true.
        /// </summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            Mystate = IsNew();
            this.RaisePropertyChanged(vm => vm.Mystate);
            if (this.Entity != null)
            {
                Repository.HasPrimaryKey(this.Entity);
            }
        }
        /// <summary>
        /// Assigning null and then the same object back, followed by RaisePropertiesChanged, makes
        /// bound views read every property again even though the reference is unchanged.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            planningprod tmp = this.Entity;
            this.Entity = null;
            this.Entity = tmp;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// When the base save throws, the exception is swallowed and false is returned. After a
        /// successful save, myrefresh reloads the entity and recomputes isenable and issave.
        /// </summary>
        protected override bool SaveCore()
        {
            bool success = false;
            try
            {
                bool isnew = IsNew();
                success = base.SaveCore();
                this.myrefresh();
            }
            catch (Exception)
            {

            }
          

            return success;
        }
        [Command]
        public void Cloturer()
        {
            try
            {
                if (this.Entity.planningprodid.ToString() == null) { return; }
                if (DXMessageBox.Show("Confirmation", "Voulez vous cloturer le planning", MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                if (this.Entity.planningprodid.ToString() != null)
                {

                    // The flag is set on the bound entity before the write and put back if the
                    // database update below throws.
                    bool oldvalide = this.Entity.valide;
                    // The entity is saved with Update on a new context, not through the unit of
                    // work. It is therefore written as a whole, with the new flag.
                    this.Entity.valide = true;
                    using (var db = new departmentContext())
                    {
                        try
                        {
                            // The plan header is saved first and its detail lines in a second
                            // SaveChanges, both in one transaction so a failure undoes both.
                            db.Database.BeginTransaction();
                            db.planningprods.Update(this.Entity);
                            db.SaveChanges();
                            // The lines are loaded with tracking in this context, so setting
                            // valide and calling Update marks each one for the second SaveChanges.
                            foreach (var x in db.detplanningprods.Where(x1 => x1.planningprodid == this.Entity.planningprodid).ToList())
                            {
                                x.valide = true;
                                db.detplanningprods.Update(x);
                                
                                
                            }
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            if (db.Database.CurrentTransaction != null) { db.Database.RollbackTransaction(); }
                            this.Entity.valide = oldvalide;
                            throw;
                        }


                    }
                    // After a successful close, editing is switched off and the lines are reloaded
                    // to show their new valide state.
                    isenable = false;
                    this.RaisePropertyChanged(x => x.isenable);
                    this.load();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Myconfirmation()
        {
            try
            {
                Console.WriteLine(this.Entity.planningprodid);
                if (this.Entity.planningprodid.ToString() == null) { return; }
                // The dialog text comes from ViewResources.Command_Edit. Answering No leaves the
                // entity untouched.
                if (DXMessageBox.Show("Confirmation", ViewResources.Command_Edit, MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }

                if (this.Entity.planningprodid.ToString() != null)
                {

                    bool oldconfirme = this.Entity.confirme;
                    this.Entity.confirme = true;
                    using (var db = new departmentContext())
                    {
                        try
                        {
                            db.Database.BeginTransaction();
                            db.planningprods.Update(this.Entity);
                            db.SaveChanges();
                            // Each line here is saved on its own, inside the transaction, so a
                            // failure undoes every line.
                            foreach (var x in db.detplanningprods.Where(x1 => x1.planningprodid == this.Entity.planningprodid).ToList())
                            {
                                x.confirme = true;
                                db.detplanningprods.Update(x);
                                db.SaveChanges();
                            }
                            db.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            if (db.Database.CurrentTransaction != null) { db.Database.RollbackTransaction(); }
                            this.Entity.confirme = oldconfirme;
                            throw;
                        }


                    }
                    this.load();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
       
        [Command]
        public void Deletedet(vdetplanningprod projectionEntity)
        {
            try
            {
                if (projectionEntity == null) { return; }
                if (projectionEntity.valide) { DXMessageBox.Show("Ligne validé !");return; }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                using (var db = new departmentContext())
                {
                    try
                    {
                        // The row is looked up by id in this context, because projectionEntity is
                        // a detached view row and cannot be removed directly.
                        var pp = db.detplanningprods.Where(x => x.detplanningprodid == projectionEntity.detplanningprodid).FirstOrDefault();
                        if (pp != null)
                        {
                            db.Database.BeginTransaction();
                            // Rows in fichesuiveuses that point at this line have their link
                            // cleared before the line is deleted, so no fiche still refers to it.
                            // EF Core turns the {0} placeholder into a parameter.
                            db.Database.ExecuteSqlRaw("update fichesuiveuses set detplanningprodid=null where detplanningprodid={0}", projectionEntity.detplanningprodid);
                            db.detplanningprods.Remove(pp);
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                        }
                    }
                    catch (Exception)
                    {

                        db.Database.RollbackTransaction();
                    }
                }
                this.load();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Getgridcommande(Object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridcontrolcommande = obj as GridControl;
                }
                this.load();
            }
            catch (Exception)
            {

            }
        }
        [Command]
        public void MoveRowUp(vdetplanningprod projectionEntity)
        {
            try
            {
                if (projectionEntity == null) { return; }
                int currentIndex = detplanningprods.IndexOf(projectionEntity);
                // An index of 0 means the row is already first. An index of -1 means the row is
                // not in the current collection, for instance after a reload. Either way nothing
                // changes.
                if (currentIndex <= 0) { return; }
                int newrow = currentIndex - 1;
                detplanningprods.Move(currentIndex, currentIndex - 1);
                // reorder() saves the new order and reloads the collection. The grid calls below
                // then address the reloaded rows by position.
                reorder();
                gridcontrolcommande.UnselectAll();
                gridcontrolcommande.View.FocusedRowHandle = newrow;
                gridcontrolcommande.SelectItem(newrow);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Writes priorite 0, 1, 2 and so on in the current collection order. For example, A, C, B
        /// become 0, 1, 2. On failure all updates are rolled back silently. load() runs in both
        /// cases, so the grid returns to the stored order.
        /// </summary>
        private void reorder()
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {
                        int i = 0;
                        db.Database.BeginTransaction();

                        foreach (var itemid in detplanningprods)
                        {
                            db.Database.ExecuteSqlRaw("update detplanningprods set priorite={0} where detplanningprodid={1} ",
                                i, itemid.detplanningprodid);
                            i = i + 1;
                        }
                        db.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {

                        db.Database.RollbackTransaction();
                    }
                }
                this.load();
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Set only by Getgridcommande. It stays null until the view calls that command.
        /// </summary>
        private GridControl gridcontrolcommande;
        [Command]
        public void MoveRowDown(vdetplanningprod projectionEntity)
        {
            try
            {
                if (projectionEntity == null) { return; }
                int currentIndex = detplanningprods.IndexOf(projectionEntity);

                // The last row (index Count - 1) and a row that is not found both stop here. For
                // example, with 3 rows only indexes 0 and 1 can move down.
                if (currentIndex < 0 || currentIndex >= detplanningprods.Count - 1) { return; }
                int newrow = currentIndex + 1;
                detplanningprods.Move(currentIndex, currentIndex + 1);

                reorder();
                gridcontrolcommande.UnselectAll();
                gridcontrolcommande.View.FocusedRowHandle = newrow;
                gridcontrolcommande.SelectItem(newrow);
            }
            catch (Exception)
            {


            }


        }
        [Command]
        public void AddOrdreFabr(Object arg)
        {

            try
            {
               
                if (arg == null) { return; }
                var rr = arg as vdetplanningprod;
                if (rr.valide) { return; }
                if (rr.fichesuiveuseid != null) { return; }
                var selecteditem = rr.detccid;
                // Looks for a sheet that already points at this line by detplanningprodid. This
                // decides between creating a new sheet and opening the existing one.
                var fichesuiveuse= mycontext.fichesuiveuses.AsNoTracking().Where(x=> x.detplanningprodid!=null && x.detplanningprodid == rr.detplanningprodid).FirstOrDefault();
               
                if (fichesuiveuse == null)
                {
                    var documentInfo = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Own,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    var documentName = "fichesuiveuseView";
                    var wdd = new Window() { Title = "Nouveau Fiche Suiveuse" };
                    // New sheet: it is prefilled from the line. Both the planned quantity and the
                    // actual quantity start at the line's qte.
                    var vm = fichesuiveuseViewModel.Create(null, documentInfo, documentName, rr.clientid, selecteditem);
                    vm.ParentViewModel = this;
                    vm.Myclientid = rr.clientid;
                    vm.Mydetccid = selecteditem;
                    vm.Myproduitid = rr.produitid;
                    vm.Mydetplanningid = rr.detplanningprodid;
                    vm.Myqte = rr.qte;
                    vm.Myqtereel = rr.qte;
                    DevAVDbViewModel.DefaultMenu.RemoveByid(documentName);
                    wdd.Content = new Galvalia.Views.fichesuiveuseView() { DataContext = vm };
                    // Both windows are modal, and closing them reloads the lines so any new link
                    // to a sheet appears.
                    wdd.Closed += Wdd_Closed;
                    wdd.WindowState = WindowState.Maximized;
                    wdd.ShowDialog();

                }
                else
                {
                    // Existing sheet: PrimaryKey makes the view model load that record. The window
                    // title shows its number.
                    var documentInfo = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Own,
                        PrimaryKey = fichesuiveuse.fichesuiveuseid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    var documentName = string.Format("fichesuiveuse {0}", fichesuiveuse.fichesuiveuseid);
                    var vm = fichesuiveuseViewModel.Create(null, documentInfo, documentName, rr.clientid, selecteditem, rr.detplanningprodid);
                    vm.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.RemoveByid(documentName);
                    var wdd = new Window() { Title = string.Format("Fiche Suiveuse {0}", fichesuiveuse.fichesuiveusenumero) };
                    wdd.Content = new Galvalia.Views.fichesuiveuseView() { DataContext = vm };
                    wdd.Closed += Wdd_Closed;
                    wdd.WindowState = WindowState.Maximized;
                    wdd.ShowDialog();

                }


            }
            catch (Exception)
            {

            }
            
            
        }

        private void Wdd_Closed(object sender, EventArgs e)
        {
            try
            {
                this.load();
            }
            catch (Exception)
            {

            }
        }

        [Command]
        public void Addemployee(Object arg)
        {
            try
            {
                if (arg == null) { return; }
                var rr = arg as vdetplanningprod;
                if (rr.valide) { return; }
                var wd=new Views.Production.employeeView();
                wd.detplanningprodid = rr.detplanningprodid;
                wd.description = rr.emplist;
                wd.ShowDialog();
            }
            catch (Exception)
            {

            }
        }
        [Command]
        public void Opendetplanning()
        {
            try
            {
                var ff = new Views.Production.detplanningprodView();
                ff.planningid = this.Entity.planningprodid;
                ff.observation = this.Entity.observation;
                ff.dateplan=this.Entity.planningproddate;
                ff.Closed += DetplanningprodView_Closed;
                ff.ShowDialog();
                
            }
            catch (Exception ex)
            {
               DXMessageBox.Show(ex.Message);
            }
        }

        private void DetplanningprodView_Closed(object sender, EventArgs e)
        {
            try
            {
                this.load();
            }
            catch (Exception)
            {

            }
        }
        [Command]
        public void MyPrint(Object obj)
        {
            try
            {
                var myc = new Model.MyMasterObjectSource();
                // ToList copies only the references. vdetplanningprod is a reference type, because
                // it is used with "as". The emplist values written below therefore also change the
                // rows bound to the grid.
                var details = new ObservableCollection<vdetplanningprod>(this.detplanningprods.ToList());
                var psp = new ObservableCollection<planningprod>();
                psp.Add(this.Entity);
                foreach (var item in details)
                {
                    item.emplist = "";
                    // For each line, the assigned employees are fetched and their names joined,
                    // each followed by " \n". For example, two employees X and Y give "X \nY \n".
                    var employee = Model.planningprodemp.GetInfo(mycontext.planningprodemps.AsNoTracking().Where(x => x.detplanningprodid == item.detplanningprodid)).ToList();
                    foreach (var item1 in employee)
                    {
                        item.emplist = item.emplist + item1.employee.name + " \n";
                    }
                }
                myc.planningprods = psp;
                myc.vdetplanningprods = details;
                mycalcul.ShowReport(myc, "planningproduction");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
