/*
 * Edits a single bordereau record and the creglement lines attached to it through their
 * bordereauid. The int properties Mymodeid, Myagencebid and Mystatusid mirror the entity's mode,
 * agency and status keys: OnEntityChanged fills them from a saved entity, and their setters write
 * changes back into Entity. The grid reaches the view model through loadgrid2, which triggers the
 * first Remplirbord query of the attached lines, while Filtrer and Inserer detach or add lines and
 * Remplirbord refreshes the list. SaveCore checks that numeroimp is not already used, numbers new
 * records, saves through the base class and then pushes Mystatusid onto every attached line with
 * raw SQL. Myprint builds a report source from the saved bordereau and the lines currently loaded.
 */
using System;
using System.Linq.Expressions;
using System.Linq;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using Galvalia.Views;
using System.Collections.ObjectModel;
using System.Windows;
using Galvalia.ViewModels;
using System.IO;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Single-record editor over the bordereaus set of the unit of work, keyed by bordereauid.
    /// </summary>
    public class bordereauViewModel : SingleObjectViewModel<bordereau, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {

        bool _isloaded;
        bool _isopen;

        creglement _Selectedbord;
        ObservableCollection<Object> _Selectedbords;
        Model.modereglement selectedmode;


        int mymodeid;
        /// <summary>
        /// Setting an equal value returns early, so the notification and the write to
        /// Entity.modereglementid happen only on a real change; Entity must already be non-null
        /// when a new value arrives.
        /// </summary>
        public int Mymodeid { get=>mymodeid;
            set {
                if (mymodeid == value) { return; }
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modereglementid = Mymodeid;
            } }
        int myagencebid;
        public int Myagencebid
        {
            get => myagencebid;
            set
            {
                if (myagencebid == value) { return; }
                myagencebid = value;
                this.RaisePropertyChanged(x => x.Myagencebid);
                // Keeps the entity's agency key in step with the bound id, so a save without
                // Selectedagence still uses this value.
                Entity.agencebid = Myagencebid;
            }
        }
        int mystatusid;
        public int Mystatusid
        {
            get => mystatusid;
            set
            {
                if (mystatusid == value) { return; }
                mystatusid = value;
                this.RaisePropertyChanged(x => x.Mystatusid);
                // Writes the bound status into the entity; the same value is also sent to the
                // attached lines after each save.
                Entity.statusreglementid = Mystatusid;
            }
        }
        Model.agenceb selectedagence;
        Model.agenceb selectedstatus;

        public System.Windows.WindowState WindowState { get; set; }
        /// <summary>
        /// Goes through ViewModelSource.Create so the DevExpress POCO proxy is built, which is what
        /// turns the [Command] methods into bindable commands.
        /// </summary>
        public static bordereauViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new bordereauViewModel(unitOfWorkFactory, parametre, docid));
        }

        protected bordereauViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bordereaus, x => x.bordereauid)
        {
            // The init parameters are applied before Docid is stored.
            OnParameterChanged(parametre);
            this.Docid = docid;
        }

        public override void OnLoaded()
        {
            base.OnLoaded();
            try
            {
                if (!_isloaded)
                {
                    _isloaded = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public GridControl grid_detail2 { get; set; }
        /// <summary>
        /// The grid is kept only the first time a non-null object arrives; later calls with another
        /// grid are ignored because grid_detail2 is already set. An object that is not a
        /// GridControl makes the cast throw, and the message is shown.
        /// </summary>
        [Command]
        public virtual void loadgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (grid_detail2 == null)
                    {
                        this.grid_detail2 = (GridControl)obj;
                        // First grid load is what fills the line list.
                        Remplirbord(null);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        bool _is_first=true;

        public bool ISOPEN
        {
            get
            {
                return this._isopen;
            }
            set
            {
                this._isopen = value;
                this.RaisePropertyChanged(x => x.ISOPEN);

            }
        }

        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                if (this.Entity != null)
                {
                    // Only a saved entity with a primary key copies its keys into the mirror
                    // properties; a new entity leaves them at their previous values.
                    if (this.Repository.HasPrimaryKey(this.Entity))
                    {

                        // The setter returns early when the value is unchanged, so the explicit
                        // RaisePropertyChanged that follows makes sure bindings refresh either
                        // way.
                        Mymodeid = Entity.modereglementid;
                        this.RaisePropertyChanged(vm => vm.Mymodeid);
                        Myagencebid = Entity.agencebid;
                

                        this.RaisePropertyChanged(vm => vm.Myagencebid);
                        // A null status maps to 0. If Mystatusid was already 0 the setter returns
                        // early and the entity keeps null; if it held, say, 3, the setter writes 0
                        // back into Entity.statusreglementid.
                        Mystatusid = Entity.statusreglementid.HasValue? (int)Entity.statusreglementid:0 ;

                        this.RaisePropertyChanged(vm => vm.Mystatusid);


                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }




        ObservableCollection<creglement> _BordereauDets = new ObservableCollection<creglement>();
        protected override bool SaveCore()
        {
            bool result = false;

            try
            {
                var he = this.IsNew();
                if (this.IsNew())
                {
                    // For a new record, any existing bordereau with the same non-empty numeroimp
                    // blocks the save; an empty numeroimp skips the check.
                    if (!string.IsNullOrEmpty(Entity.numeroimp))
                    {
                        var myex = mycontext.bordereaus.AsNoTracking().Where(x => x.numeroimp == Entity.numeroimp).FirstOrDefault();
                        if (myex != null)
                        {
                            DXMessageBox.Show("Numero existe Déja");
                            return false;
                        }
                    }
                    // Site and running number are assigned only on first save; the number comes
                    // from bordereau.Getnumber over all bordereaus and the year of Entity.date.
                    Entity.siteid = mydbinit.mysite.siteid;
                    var bordereaux = mycontext.bordereaus.AsNoTracking();

                    Entity.numero = bordereau.Getnumber(bordereaux, Entity.date.Year);
                }
                else
                {
                    if (!string.IsNullOrEmpty(Entity.numeroimp)) {
                        // For an existing record the check excludes its own row, so saving without
                        // changing numeroimp still passes.
                        var myex = mycontext.bordereaus.AsNoTracking().Where(x => x.bordereauid != Entity.bordereauid && x.numeroimp==Entity.numeroimp ).FirstOrDefault();
                        if (myex != null)
                        {
                            DXMessageBox.Show("Numero existe Déja");
                            return false;
                        }
                    }
                }
                    // A picked mode or agency object overrides whatever key the mirror ids wrote
                    // into the entity.
                    if (Selectedmode != null)
                {
                    Entity.modereglementid = Selectedmode.modereglementid;

                }
                if (Selectedagence != null)
                {
                    Entity.agencebid = Selectedagence.agencebid;

                }

                // The base save runs first, so the line update below targets the bordereauid as it
                // stands after the save.
                result = base.SaveCore();




                // A separate context handles the line update. It runs after the base save,
                // whatever that save returned.
                using (var db = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        // The {0} and {1} placeholders are sent as parameters by ExecuteSqlRaw.
                        // Every line of this bordereau gets the current status; for example,
                        // Mystatusid 3 sets all its creglements to status 3.
                        db.Database.ExecuteSqlRaw("update creglements  set statusreglementid={0} where bordereauid={1}", Mystatusid, Entity.bordereauid);
                        db.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        // A failed line update is rolled back, and the method still returns the
                        // result of the base save.
                        db.Database.RollbackTransaction();

                    }

                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Remplirbord replaces the backing field directly and raises the notification itself,
        /// without going through this setter.
        /// </summary>
        public ObservableCollection<creglement> BordereauDets
        {
            get
            {
                try
                {

                    return _BordereauDets;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                if (_BordereauDets == value) { return; }
                _BordereauDets = value;
                this.RaisePropertyChanged(x => x.BordereauDets);
            }
        }
        [Command]
        public void Filtrer(object obj)
        {
            try
            {
                if (this.grid_detail2 != null)
                {
                    if (this.grid_detail2.SelectedItems != null)
                    {
                        // The 'as' cast gives null when SelectedItems is not an
                        // ObservableCollection<Object>, which leaves Selectedbords null and falls
                        // back to the single Selectedbord.
                        Selectedbords = this.grid_detail2.SelectedItems as ObservableCollection<Object>;
                    }
                }
                if (Selectedbord == null && Selectedbords == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", "Voulez Vous Supprimer les lignes selectionnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (var db = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        // A multi-selection takes precedence over Selectedbord. All updates share
                        // one transaction, so an error on any row rolls back every row.
                        if (Selectedbords != null)
                        {
                            foreach (var item in Selectedbords)
                            {
                                var myitem = item as creglement;
                                // Detaching clears bordereauid and resets the line's status to 1.
                                db.Database.ExecuteSqlRaw("update creglements  set bordereauid=null,statusreglementid=1 where creglementid={0}", myitem.creglementid);

                            }
                        }
                        else
                        {
                            db.Database.ExecuteSqlRaw("update creglements  set bordereauid=null,statusreglementid=1 where creglementid={0}", Selectedbord.creglementid);

                        }
                        db.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        db.Database.RollbackTransaction();

                    }
                }

                // Reloads the list so detached lines disappear from the grid.
                Remplirbord(null);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Inserer(object obj)
        {
            try
            {
                // An unsaved bordereau has no id to attach lines to, so nothing opens.
                if (this.IsNew())
                {
                    return;
                }

                // The search window gets the current mode, bordereau id, agency and status, plus
                // false as its last argument.
                var Frm = new creglementsearch(Mymodeid,Entity.bordereauid,Entity.agencebid,Mystatusid,false);
                // Setting this view model as parent gives the search window a way back to it.
                Frm.DataContext.SetParentViewModel(this);
                mydbinit.Showwindow(Frm);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        [Command]
        public void Remplirbord(object obj)
        {

            try
            {
                // Reads the lines whose bordereauid matches the entity without tracking, shapes
                // them through creglement.GetfichesuivedetInfo and replaces the whole collection.
                this._BordereauDets = new ObservableCollection<creglement>(creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.bordereauid== Entity.bordereauid)));
                this.RaisePropertyChanged(x => x.BordereauDets);
                // Reload runs after the line list has been rebuilt.
                Reload();
            }
            catch (Exception ex)
            {


                MessageBox.Show(ex.Message);

            }
        }

        public Model.modereglement Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set
            {

                // The notification is raised only when the reference actually changes.
                if (selectedmode == value)
                {
                    return;
                }
                else
                {
                    selectedmode = value;
                }

                this.RaisePropertyChanged(x => x.Selectedmode);
            }
        }

        public creglement Selectedbord
        {
            get
            {
                return _Selectedbord;
            }
            set
            {

                if (_Selectedbord == value)
                {
                    return;
                }
                else
                {
                    _Selectedbord = value;
                }

                this.RaisePropertyChanged(x => x.Selectedbord);
            }
        }
        public ObservableCollection<Object> Selectedbords
        {
            get
            {
                return _Selectedbords;
            }
            set
            {

                if (_Selectedbords == value)
                {
                    return;
                }
                else
                {
                    _Selectedbords = value;
                }

                this.RaisePropertyChanged(x => x.Selectedbords);
            }
        }

        public Model.agenceb Selectedagence
        {
            get
            {
                return selectedagence;
            }
            set
            {

                // Unlike Selectedmode, the notification is raised on every set, even when the
                // value is the same.
                if (selectedagence != value)
                {
                    selectedagence = value;
                }
                else
                {
                }

                this.RaisePropertyChanged(x => x.Selectedagence);
            }
        }

        public Model.agenceb Selectedstatus
        {
            get
            {
                return selectedagence;
            }
            set
            {

                if (selectedstatus != value)
                {
                    selectedstatus = value;

                }

                this.RaisePropertyChanged(x => x.Selectedstatus);
            }
        }

        public IEntitiesViewModel<Model.agenceb> Lookupagences
        {
            get
            {
                // The agency, status and mode lists behind the combo boxes all come from their
                // unit-of-work sets with no filter, because the last argument is null.
                return GetLookUpEntitiesViewModel(x => x.Lookupagences, x6 => x6.agencebs, null);
            }
        }
        public IEntitiesViewModel<Model.statusreglement> Lookupstatus
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupstatus, x6 => x6.statusreglements, null);
            }
        }
        public IEntitiesViewModel<Model.modereglement> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupmode, x6 => x6.modereglements, null);
            }
        }

        [Command]
        public void CreateDocument(object arg)
        {
            try
            {
                var mykey = "bordereauViewNew";

                // The current document is closed before the new one is opened.
                MyClose();


                ViewModelInitInfo mypara = new ViewModelInitInfo() { UnitOfWorkPolicy = default(UnitOfWorkPolicy), UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                // The key uses the long date string, so it changes only from one day to the next.
                mykey = "bordereauViewNew" + DateTime.Now.ToLongDateString();

                var mydoc = bordereauViewModel.Create(null, mypara, mykey);
                // The new document takes this one's parent.
                mydoc.ParentViewModel = ParentViewModel;
                // Opens the fresh editor as a tab titled "Nouveau Bordereau" under the generated
                // key.
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new bordereauView() { DataContext = mydoc }, "Nouveau Bordereau", mykey, null));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        [Command]
        public void Myprint(object obj)
        {
            try
            {
                MyMasterObjectSource mymaster = new MyMasterObjectSource();
                // Copies the lines as loaded on screen, so unsaved grid changes are printed but
                // lines added since the last refresh are not.
                ObservableCollection<creglement> mypaiedets = new ObservableCollection<creglement>(this.BordereauDets);
                ObservableCollection<bordereau> mypai = new ObservableCollection<bordereau>();
                // Fills the agency navigation property from the lookup list so the report has the
                // agency object and not just its key.
                Entity.agenceb = Lookupagences.Entities.Where(x => x.agencebid == Entity.agencebid).FirstOrDefault() ;
                // Re-reads the saved bordereau through bordereau.GetInfo; if no row matches, mybor
                // is null and the next steps throw, which ends in the message box.
                var mybords = bordereau.GetInfo(mycontext.bordereaus.AsNoTracking().Where(x => x.bordereauid == Entity.bordereauid));

                var mybor = mybords.FirstOrDefault();
                mypai.Add(mybor);
                mymaster.bordereaus = mypai;
                mymaster.creglements = mypaiedets;
                // The amount is rounded to three decimals before it is turned into words, e.g.
                // 1234.5678 becomes 1234.568.
                mymaster.Totalenlettre = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(mybor.montantreel, 3));
                // "1" picks the bordereau report, "2" bordereauencaissement and any other value
                // bordereauescompte; a null argument throws and ends in the message box.
                if (obj.ToString() == "1")
                {
                    mycalcul.ShowReport(mymaster, "bordereau");
                }
                else if(obj.ToString() == "2") {
                    mycalcul.ShowReport(mymaster, "bordereauencaissement");

                }
                else
                {
                    mycalcul.ShowReport(mymaster, "bordereauescompte");
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
     }
}
