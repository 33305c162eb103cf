/*
 * Edits one fpointage record and the freglement rows linked to it through fpointageid. Once
 * loadgrid2 hands over the detail grid, Remplirbord reloads the linked rows with an untracked
 * query and sets the record's montant to the sum of their montantnet. Saving stamps new records
 * with the site and a yearly number and applies the chosen payment mode. After a successful base
 * save, it writes Mystatusid onto every linked row with raw SQL in a separate context. Filtrer
 * unlinks the selected rows after confirmation and reloads, Inserer opens a freglementsearch
 * dialog parented to this view model, and CreateDocument opens a new record in a fresh tab.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;
using DevExpress.Mvvm.DataModel;
using Galvalia.departmentContextDataModel;
using DevExpress.Xpf.Grid;
using System.Windows;
using System;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Galvalia.ViewModels
{
    public class fpointageViewModel : SingleObjectViewModel<fpointage, System.Int64, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Set to true on the first OnLoaded call and never reset.
        /// </summary>
        private bool _isloaded;
        /// <summary>
        /// Protected so callers go through Create. When no factory is passed, it falls back to
        /// UnitOfWorkSource.GetUnitOfWorkFactory(), and the init info is applied before Docid is
        /// stored.
        /// </summary>
        protected fpointageViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = default(ViewModelInitInfo), string docid = null)
         : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fpointages, x => x.fpointageid)
        {
            OnParameterChanged(parametre);
            this.Docid = docid;
        }

        public System.Windows.WindowState WindowState { get; set; }

        bool _isopen;
        private bool _is_first = true;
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

        /// <summary>
        /// Kept from the first loadgrid2 call; Filtrer reads its SelectedItems.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail2 { get; set; }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void loadgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (grid_detail2 == null)
                    {
                        grid_detail2 = (DevExpress.Xpf.Grid.GridControl)obj;
                        Remplirbord(null);

                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public bool ISOPEN
        {
            set
            {
                _isopen = value;
                this.RaisePropertyChanged(x => x.ISOPEN);
            }
            get
            {
                return _isopen;
            }
        }

        /// <summary>
        /// Only saved entities (those with a primary key) copy their mode and status into Mymodeid
        /// and Mystatusid, whose setters write back to Entity when the value changes.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                if (Entity != null)
                {
                    if (Repository.HasPrimaryKey(Entity))
                    {
                        Mymodeid = Entity.modereglementid;
                        this.RaisePropertyChanged(vm => vm.Mymodeid);

                        // A null status becomes 0. If mystatusid is already 0, the setter does
                        // nothing, so Entity.statusreglementid stays null.
                        Mystatusid = (Entity.statusreglementid.HasValue ? Entity.statusreglementid.Value : 0);
                        this.RaisePropertyChanged(vm => vm.Mystatusid);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs the base save first so a new record has its fpointageid before the linked rows are
        /// updated. The result returned is the base save's result, whatever happens to the row
        /// update.
        /// </summary>
        protected override bool SaveCore()
        {
            bool res = false;
            try
            {
                bool isnew = IsNew();
                if (isnew)
                {
                    Entity.siteid = mydbinit.mysite.siteid;
                    // The number is derived from the year of Entity.date over an untracked query
                    // of all fpointages.
                    Entity.numero = fpointage.Getnumber(mycontext.fpointages.AsNoTracking(), Entity.date.Year);
                    
                }
                // Without a selected mode, modereglementid keeps whatever Mymodeid last wrote.
                if (Selectedmode != null)
                {
                    Entity.modereglementid = Selectedmode.modereglementid;
                }
                res = base.SaveCore();

                // Uses a separate context and transaction. A failed update is rolled back with no
                // message, and res stays true.
                if (res)
                using(var mycontextj= new departmentContext())
                {
                    try
                    {
                        mycontextj.Database.BeginTransaction();
                        // ExecuteSqlRaw turns the {0} and {1} placeholders into parameters, so
                        // Mystatusid and the key are not spliced into the text.
                        mycontextj.Database.ExecuteSqlRaw("update freglements  set statusreglementid={0} where fpointageid={1}", Mystatusid, Entity.fpointageid);
                        mycontextj.Database.CommitTransaction();

                    }catch (Exception ex)
                    {
                        mycontextj.Database.RollbackTransaction();

                    }
                    
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return res;
        }

        /// <summary>
        /// Replaced wholesale by Remplirbord, which assigns the field directly and raises the
        /// change itself.
        /// </summary>
        private List<freglement>? _fpointageDets = new List<freglement>();
        public List<freglement>? fpointageDets
        {
            get
            {
                try
                {
                    return _fpointageDets;
                }
                catch (Exception ex)
                {

                }
                return null;
            }

            set
            {
                if (_fpointageDets == value) return;
                _fpointageDets = value;
                this.RaisePropertyChanged(x => x.fpointageDets);
            }
        }

        [Command]
        public void Filtrer(object obj)
        {
            try
            {
                if (grid_detail2 != null)
                {
                    if (grid_detail2.SelectedItems != null)
                        Selectedbords = grid_detail2.SelectedItems as ObservableCollection<object>;
                }


                // An empty but non-null selection passes this check: the confirmation still shows,
                // the loop updates nothing, and the commit changes nothing.
                if (Selectedbord == null && Selectedbords == null) return;
                if (DXMessageBox.Show("Confirmation", "Voulez Vous Supprimer les lignes selectionnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.Database.BeginTransaction();

                        if (Selectedbords != null)
                        {
                            foreach (object obje in Selectedbords)
                            {
                                freglement a = obje as freglement;
                                mycontext.Database.ExecuteSqlRaw("update freglements  set fpointageid=null,statusreglementid=1 where freglementid={0}", a.freglementid);

                            }


                        }
                        else
                        {
                            mycontext.Database.ExecuteSqlRaw("update freglements  set fpointageid=null,statusreglementid=1 where freglementid={0}", Selectedbord.freglementid);

                        }

                        mycontext.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();

                    }

                }



                this.Remplirbord(null);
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
                // Unsaved records have no fpointageid to link rows to, so no dialog opens for
                // them.
                if (IsNew()) return;
                // Passes the current mode id, this record's key and the current status id to the
                // dialog.
                var w = new freglementsearch(Mymodeid, Entity.fpointageid, 0, Mystatusid, true);
                w.DataContext.SetParentViewModel(this);
                w.ShowDialog();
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
                _fpointageDets = freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => x.fpointageid == Entity.fpointageid)).ToList();
                this.RaisePropertyChanged(x => x.fpointageDets);
                Entity.montant = _fpointageDets.Sum(x => x.montantnet);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        private modereglement selectedmode;

        /// <summary>
        /// Read by SaveCore only; choosing a mode here changes nothing on Entity until save.
        /// </summary>
        public modereglement Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value) return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
            }
        }

        private freglement? _Selectedbord;

        public freglement? Selectedbord
        {
            get { return _Selectedbord; }
            set
            {
                if (_Selectedbord == value) return;
                _Selectedbord = value;
                this.RaisePropertyChanged(x => x.Selectedbord);
            }
        }

        private ObservableCollection<object>? _Selectedbords;

        public ObservableCollection<object>? Selectedbords
        {
            get { return _Selectedbords; }
            set
            {
                if (_Selectedbords == value) return;
                _Selectedbords = value;
                this.RaisePropertyChanged(x => x.Selectedbords);
            }
        }

        int mymodeid;

        /// <summary>
        /// Writes through to Entity.modereglementid only when the value actually changes.
        /// </summary>
        public int Mymodeid
        {
            set
            {
                if (mymodeid != value)
                {
                    mymodeid = value;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.Entity.modereglementid = this.Mymodeid;
                }
            }
            get { return mymodeid; }
        }

        int mystatusid;

        /// <summary>
        /// Writes through to Entity.statusreglementid only when the value changes; SaveCore later
        /// pushes the same value onto the linked rows.
        /// </summary>
        public int Mystatusid
        {
            set
            {
                if (mystatusid != value)
                {
                    mystatusid = value;
                    this.RaisePropertyChanged(x => x.Mystatusid);
                    this.Entity.statusreglementid = this.Mystatusid;
                }
            }
            get { return mystatusid; }
        }

        private agenceb selectedagence;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public agenceb Selectedagence
        {
            get { return selectedagence; }
            set
            {
                if (selectedagence != value)
                {
                    selectedagence = value;
                }
                this.RaisePropertyChanged(x => x.Selectedagence);
            }
        }

        private agenceb selectedstatus;

        /// <summary>
        /// Holds an agenceb despite its name and raises PropertyChanged on every assignment.
        /// </summary>
        public agenceb Selectedstatus
        {
            get { return selectedstatus; }
            set
            {
                if (selectedstatus != value)
                {
                    selectedstatus = value;
                }
                this.RaisePropertyChanged(x => x.Selectedstatus);
            }
        }

        /// <summary>
        /// Each lookup comes from GetLookUpEntitiesViewModel over its matching collection: agencebs
        /// here, statusreglements and modereglements below.
        /// </summary>
        public IEntitiesViewModel<agenceb> Lookupagences
        {
            get { return GetLookUpEntitiesViewModel(x => x.Lookupagences, x => x.agencebs); }
        }

        public IEntitiesViewModel<statusreglement> Lookupstatus
        {
            get { return GetLookUpEntitiesViewModel(x => x.Lookupstatus, x => x.statusreglements); }
        }

        public IEntitiesViewModel<modereglement> Lookupmode
        {
            get { return GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modereglements); }
        }

        [Command]
        public void CreateDocument(object arg)
        {
            try
            {
                string myid = "fpointageViewNew";
                MyClose();
                var vmInitInfo = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Never,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                // ToLongDateString has no time part, so two new tabs opened on the same day get
                // the same id.
                myid = "fpointageViewNew" + DateTime.Now.ToLongDateString();
                fpointageViewModel mymodel = fpointageViewModel.Create(null, vmInitInfo, myid);
                // The new view model shares this one's parent, so it keeps the same hierarchy
                // although this view has been closed.
                mymodel.ParentViewModel = this.ParentViewModel;


                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.fpointageView() { DataContext = mymodel }, "Nouveau fpointage", myid, null));

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Goes through ViewModelSource.Create so the POCO proxy is built, which generates the
        /// commands and the property change support these members rely on.
        /// </summary>
        public static fpointageViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = default(ViewModelInitInfo), string docid = null)
        {
            return ViewModelSource.Create(() => new fpointageViewModel(unitOfWorkFactory, parametre, docid));
        }

        [Command]
        public void Myprint(object obj)
        {
        }
    }
}
