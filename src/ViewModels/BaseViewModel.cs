/*
 * Holds the view-model layer for two grid screens and the column settings they share.
 * MasterViewConfig is a bindable bag of per-column display settings grouped by category.
 * masterviewclasseCollectionViewModel edits one masterviewclasse record at a time and saves it
 * through a short-lived departmentContext. echantillonCollectionViewModel lists echantillon rows,
 * opens each record in its own tab, and picks which saved master view lays out the grid's columns.
 * That layout is applied when the view passes its grid to loadgrid, and later view changes are
 * announced over the default messenger.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Collections.Generic;
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using Galvalia.departmentContextDataModel;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.POCO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.EntityFrameworkCore;
using System.Xml.Linq;
using Galvalia.Common;
using Galvalia.Views;
using System.Reflection.Metadata;
using Microsoft.Data.SqlClient;
using System.Data;
using Galvalia.Model;
using MailKit;
using System.CodeDom;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Describes how one grid column is shown: name, caption, format, size, font, colours,
    /// alignment, pinning and summary. Each property raises PropertyChanged with its own name, so
    /// bound editors see every change, and CategoryAttribute groups the properties under headings
    /// in a property grid.
    /// </summary>
    public class MasterViewConfig : INotifyPropertyChanged
    {
        #region Change event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns without doing anything when no handler is attached, so setters can call it
        /// before any binding exists.
        /// </summary>
        void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        #endregion
        string _noncol, _header, _format;
        System.Windows.Media.FontFamily _fontfamily;
        System.Windows.Media.Color _fontcolor, _backcolor;
        /// <summary>
        /// Widths start at 100 and font size at 12, so a new column config is usable before any
        /// setting is applied.
        /// </summary>
        int _ordree, _largeur = 100, _maxlargeur = 100, _minlargeur=100;
        bool _isgras, _istotal;
        DevExpress.Data.SummaryItemType _summaryitemtype;
        bool _isfixed;
        System.Windows.HorizontalAlignment _horizontalalignment;
        System.Windows.VerticalAlignment _verticalalignment;
        DevExpress.Xpf.Grid.FixedStyle _fixedalignment;
        decimal _fontsize = 12;
        Syncfusion.UI.Xaml.Grid.GridLengthUnitType _columnSizer;
        bool _isenabled,_visible;


        /// <summary>
        /// In every setter the comparison only guards the field write; PropertyChanged is raised on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        [CategoryAttribute("Général")]
        public string Nom { get { return _noncol; } set { if (_noncol != value) _noncol = value; RaisePropertyChanged("Nom"); } }

        [CategoryAttribute("DisplayFormat")]
        public string displayformat { get { return _format; } set { if (_format != value) _format = value; RaisePropertyChanged("displayformat"); } }

        [CategoryAttribute("Général")]
        public string Caption { get { return _header; } set { if (_header != value) _header = value; RaisePropertyChanged("Caption"); } }

        [CategoryAttribute("Général")]
        public bool isenabled { get { return _isenabled; } set { if (_isenabled != value) _isenabled = value; RaisePropertyChanged("isenabled"); } }

        [CategoryAttribute("Général")]
        public bool isvisible { get { return _visible; } set { if (_visible != value) _visible = value; RaisePropertyChanged("isvisible"); } }


        [CategoryAttribute("Général")]
        public int Ordree { get { return _ordree; } set { if (_ordree != value) _ordree = value; RaisePropertyChanged("Ordree"); } }

        [CategoryAttribute("Dimension")]
        public int Largeur { get { return _largeur; } set { if (_largeur != value) _largeur = value; RaisePropertyChanged("Largeur"); } }

        [CategoryAttribute("Dimension")]
        public int MaxLargeur { get { return _maxlargeur; } set { if (_maxlargeur != value) _maxlargeur = value; RaisePropertyChanged("MaxLargeur"); } }

        [CategoryAttribute("Dimension")]
        public int MinLargeur { get { return _minlargeur; } set { if (_minlargeur != value) _minlargeur = value; RaisePropertyChanged("MinLargeur"); } }

        [CategoryAttribute("Dimension")]
        public Syncfusion.UI.Xaml.Grid.GridLengthUnitType ColumnSizer { get { return _columnSizer; } set { if (_columnSizer != value) _columnSizer = value; RaisePropertyChanged("ColumnSizer"); } }

        [CategoryAttribute("Apparence")]
        public System.Windows.Media.FontFamily Fontfamily { get { return _fontfamily; } set { if (_fontfamily != value) _fontfamily = value; RaisePropertyChanged("Fontfamily"); } }

        [CategoryAttribute("Apparence")]
        public decimal Fontsize { get { return _fontsize; } set { if (_fontsize != value) _fontsize = value; RaisePropertyChanged("Fontsize"); } }

        [CategoryAttribute("Apparence")]
        public bool Gras { get { return _isgras; } set { if (_isgras != value) _isgras = value; RaisePropertyChanged("Gras"); } }

        [CategoryAttribute("Apparence")]
        public System.Windows.Media.Color FontColor { get { return _fontcolor; } set { if (_fontcolor != value) _fontcolor = value; RaisePropertyChanged("FontColor"); } }

        [CategoryAttribute("Apparence")]
        public System.Windows.Media.Color BackColor { get { return _backcolor; } set { if (_backcolor != value) _backcolor = value; RaisePropertyChanged("BackColor"); } }

        [CategoryAttribute("Général")]
        public bool ISTotal { get { return _istotal; } set { if (_istotal != value) _istotal = value; RaisePropertyChanged("ISTotal"); } }

        [CategoryAttribute("Général")]
        public bool ISFixed { get { return _isfixed; } set { if (_isfixed != value) _isfixed = value; RaisePropertyChanged("ISFixed"); } }
        /// <summary>
        /// Has no CategoryAttribute, so a property grid files it outside the named groups, unlike
        /// its neighbours.
        /// </summary>
        public DevExpress.Xpf.Grid.FixedStyle FixedAlignement { get { return _fixedalignment; } set { if (_fixedalignment != value) _fixedalignment = value; RaisePropertyChanged("FixedAlignement"); } }
        [CategoryAttribute("Apparence")]
        public System.Windows.HorizontalAlignment HorizontalAlignment { get { return _horizontalalignment; } set { if (_horizontalalignment != value) _horizontalalignment = value; RaisePropertyChanged("HorizontalAlignment"); } }
        [CategoryAttribute("Apparence")]
        public System.Windows.VerticalAlignment VerticalAlignment { get { return _verticalalignment; } set { if (_verticalalignment != value) _verticalalignment = value; RaisePropertyChanged("VerticalAlignment"); } }
        [CategoryAttribute("Général")]
        public DevExpress.Data.SummaryItemType SummaryType { get { return _summaryitemtype; } set { if (_summaryitemtype != value) _summaryitemtype = value; RaisePropertyChanged("SummaryType"); } }

    }

    /// <summary>
    /// Edits masterviewclasse records in a single form. Selectedclasse is the object bound to the
    /// form, ISNEW decides between insert and update, and SaveModeCommand performs the write.
    /// </summary>
    public class masterviewclasseCollectionViewModel : CollectionViewModel<masterviewclasse, int, IdepartmentContextUnitOfWork>
    {
        RelayCommand _savemodeCommand;
        bool Busy = false;
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO subclass, which is what gives the
        /// virtual properties below their change notifications; create instances through this
        /// method rather than the constructor.
        /// </summary>
        public static masterviewclasseCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new masterviewclasseCollectionViewModel(unitOfWorkFactory));
        }
        public agenceb agencebInfo = new agenceb();
        /// <summary>
        /// A null factory falls back to the application-wide UnitOfWorkSource factory, and the
        /// lambda selects the masterviewclasses set as the listed collection.
        /// </summary>
        protected masterviewclasseCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.masterviewclasses)
        {
            // Subscribes only when the runtime instance implements INotifyPropertyChanged; the
            // handler body is empty.
            if (this is INotifyPropertyChanged tmp)
                tmp.PropertyChanged += Inpc_PropertyChanged;
            // Save availability is re-evaluated through SavemodeCanExecute, which needs a selected
            // record with a non-empty libelle.
            this._savemodeCommand = new RelayCommand(ExecuteSavemode, SavemodeCanExecute);
            this.ViewLoadedCommand = new DelegateCommand(this.ExecuteViewLoadedCommand);
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        public ICommand ViewLoadedCommand { get; private set; }
        /// <summary>
        /// Reloads the list, then runs OnSelectedEntityChanged so that Selectedclasse, ISNEW and
        /// TileEdit are set before the form is first shown. Any exception is swallowed and leaves
        /// those properties unset.
        /// </summary>
        private void ExecuteViewLoadedCommand()
        {
            try
            {
                Refresh();
                OnSelectedEntityChanged();
            }
            catch (Exception) { }
        }
        #region Traitement de la liste
        /// <summary>
        /// Clearing SelectedEntity is the case that OnSelectedEntityChanged turns into a blank
        /// masterviewclasse with ISNEW true.
        /// </summary>
        public override void New()
        {
            SelectedEntity = null;
            UpdateSelectedEntity();
        }
        /// <summary>
        /// Left empty and without a base call, so any base edit behaviour does not run; records are
        /// edited only through the inline form.
        /// </summary>
        public override void Edit(masterviewclasse projectionEntity)
        {

        }
        /// <summary>
        /// Maps the grid selection onto the form. With a row selected, Selectedclasse is that same
        /// entity object and the title shows its titre, so titre "Ventes" gives "Détails Master
        /// View Classe:Ventes". With no row selected, a new empty entity is created and ISNEW is
        /// set, which makes the next save an insert.
        /// </summary>
        protected override void OnSelectedEntityChanged()
        {
            base.OnSelectedEntityChanged();
            Busy = false;
            if (SelectedEntity != null)
            {
                Selectedclasse = SelectedEntity;
                ISNEW = false;
                TileEdit = "Détails Master View Classe:" + SelectedEntity.titre;
            }
            else
            {
                Selectedclasse = new masterviewclasse();
                ISNEW = true;
                TileEdit = "Master View Classe:Nouveau";
            }
        }
        /// <summary>
        /// Errors from the base refresh of the selected row are swallowed, so a failed reload
        /// leaves the previous values in place.
        /// </summary>
        public override void UpdateSelectedEntity()
        {
            try
            {
                base.UpdateSelectedEntity();
            }
            catch (Exception) { }
        }
        #endregion
        #region Propriété du viewmodel
        public virtual masterviewclasse Selectedclasse { get; set; }
        public virtual string TileEdit { get; set; }
        public virtual bool ISNEW { get; set; }
        public RelayCommand SaveModeCommand { get { return _savemodeCommand; } set { _savemodeCommand = value; } }
        public bool CommandEnabled { get; set; }
        #endregion
        #region Methodes du viewModel
        /// <summary>
        /// Inserts or updates Selectedclasse in its own departmentContext, which is disposed after
        /// SaveChanges. On insert, only libelle, titre, tablename and isvisible are copied into a
        /// fresh entity, and Selectedclasse is then replaced by the saved instance. On update, the
        /// entity is attached and marked Modified, so EF Core writes every mapped column, not only
        /// the edited ones. Errors are shown in a message box, and the finally block always reloads
        /// the list and reselects Selectedclasse.
        /// </summary>
        private void ExecuteSavemode(object o)
        {
            try
            {
                if (ISNEW)
                {
                    using (var context = new departmentContext())
                    {
                        var added = new Model.masterviewclasse
                        {
                            libelle = Selectedclasse.libelle,
                            titre = Selectedclasse.titre,
                            tablename = Selectedclasse.tablename,
                            isvisible=Selectedclasse.isvisible
                        };
                        // ISNEW is not cleared here; it changes only when the reselection in
                        // finally triggers OnSelectedEntityChanged with a non-null entity.
                        context.masterviewclasses.Add(added);
                        context.SaveChanges();
                        Selectedclasse = added;
                    }
                }
                else
                {
                    using (var context = new departmentContext())
                    {
                        //on attache le model
                        context.masterviewclasses.Attach(Selectedclasse);
                        //on met l'entité en état d'être sauvagarder
                        context.Entry(this.Selectedclasse).State = EntityState.Modified;
                        context.SaveChanges();
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                this.Refresh();
                this.SelectedEntity = Selectedclasse;
            }

        }
        private bool SavemodeCanExecute(object o)
        {
            if (this.Selectedclasse == null) return false;
            if (string.IsNullOrEmpty(this.Selectedclasse.libelle)) return false;
            return true;
        }
        /// <summary>
        /// Applies the same checks as SavemodeCanExecute and also returns false while Busy is set.
        /// </summary>
        bool MyCanExecutePredicate()
        {
            if (this.Selectedclasse == null) return false;
            if (string.IsNullOrEmpty(this.Selectedclasse.libelle) || Busy) return false;
            return true;
        }
        /// <summary>
        /// Exposed by the POCO view model as a command. It broadcasts the string "closeparametres"
        /// on the default messenger, so any receiver registered for string messages can close the
        /// settings screen.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Fermer()
        {
            try
            {
                DevExpress.Mvvm.Messenger.Default.Send("closeparametres");
            }
            catch (Exception exp) { }
        }
        #endregion
    }
    /// <summary>
    /// Lists echantillon rows, projected through echantillon.GetProduitInfo, and opens each record
    /// in a detail tab. It also picks the master view whose column layout is applied to the grid.
    /// </summary>
    public class echantillonCollectionViewModel : CollectionViewModel<echantillon, long, IdepartmentContextUnitOfWork>
    {
        departmentContext _context;


        /// <summary>
        /// Created lazily on first use and then reused by every Lookupviews read, so all view
        /// lookups share one context.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            { return _context ?? (_context = new departmentContext()); }
            set
            { _context = value; }
        }
        bool _isloaded = false;


        int _Myviewid;
        masterview _Selectedview;
        List<Model.masterview> _view;

        public static echantillonCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new echantillonCollectionViewModel(unitOfWorkFactory));
        }


        bool Busy = false;
        /// <summary>
        /// Stays true until loadgrid has run; while it is true, changing Myviewid does not
        /// broadcast a column refresh.
        /// </summary>
        bool _is_first = true;

        bool refrechcolumns = true;
        /// <summary>
        /// Column layout choice: the first view flagged isdefault wins, otherwise the first flagged
        /// standard; if neither exists Myviewid stays 0. Because _is_first is still true here,
        /// setting Myviewid sends no refresh message.
        /// </summary>
        protected echantillonCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.echantillons,query => Model.echantillon.GetProduitInfo(query))
        {
            Classename = "echantillonCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            var _defaultview = this.Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (_defaultview != null)
            {
                Myviewid = _defaultview.masterviewid;
            }
            else
            {
                var _standardview = this.Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (_standardview != null)
                {
                    Myviewid = _standardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
        }
        #region Traitement de la liste
        /// <summary>
        /// Opens an empty echantillonViewModel in a new tab. Its individual unit of work keeps the
        /// new record's changes apart from this list until that tab saves them.
        /// </summary>
        public override void New()
        {
            try
            {
                var Info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The tab id is the fixed prefix followed by the current day's long date string.
                string id = "echantillonViewNew" + DateTime.Now.ToLongDateString();
                var ViewModel = Galvalia.ViewModels.echantillonViewModel.Create(null, Info, id);
                ViewModel.ParentViewModel = this;
                var page = new TabItem(new Galvalia.Views.echantillonView() { DataContext = ViewModel }, "Nouveau Echantillon", id, null);
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.Adddetail(page);
            }
            catch (Exception exp)
            {
                DXMessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// A null row does nothing. Otherwise the tab id is built from the key, so id 42 gives
        /// "Echantillon 42", while the caption uses libelle. Unlike New, this calls Showdetail
        /// rather than Adddetail.
        /// </summary>
        public override void Edit(echantillon projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    var Info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.echantillonid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string id = string.Format("Echantillon {0}", projectionEntity.echantillonid);
                    var ViewModel = Galvalia.ViewModels.echantillonViewModel.Create(null, Info, id);
                    ViewModel.ParentViewModel = this;
                    var page = new TabItem(new Galvalia.Views.echantillonView() { DataContext = ViewModel }, string.Format("Echantillon {0}", projectionEntity.libelle), id, null);
                    Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(page);
                }
            }
            catch (Exception exp)
            {
                DXMessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation and returns on No, which with YesNo buttons means only Yes goes
        /// on. Remove is called on the row in a fresh context, where EF Core attaches it and marks
        /// it deleted before SaveChanges. The inner catch absorbs save errors, so OnEntityDeleted
        /// and the list reload that follow still run.
        /// </summary>
        public override void Delete(echantillon projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;
                var confirmation = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (confirmation == MessageBoxResult.No) return;
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.echantillons.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception exp) { DXMessageBox.Show(exp.Message); }
                }
                OnEntityDeleted(projectionEntity.echantillonid, projectionEntity);
                LoadEntities(true);
            }
            catch (Exception exp)
            {
                DXMessageBox.Show(exp.Message);
            }

        }
        #endregion

        /// <summary>
        /// Set once by loadgrid from the view's control; later calls with a grid do not replace it.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }
        #region My show methode pour l'ouverture de la fiche :
        /// <summary>
        /// Every set raises PropertyChanged. Once the grid has loaded and refrechcolumns is true,
        /// it also sends "Myviewrefrech" so listeners can rebuild the columns for the newly chosen
        /// view.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                {

                    DevExpress.Mvvm.Messenger.Default.Send("Myviewrefrech");
                }

            }
        }
        public Model.masterview Selectedview
        {
            get { return _Selectedview; }
            set { _Selectedview = value; this.RaisePropertyChanged(x => x.Selectedview); }
        }
        /// <summary>
        /// Each read queries the master views registered under "echantillonCollectionView" through
        /// the shared context, so the constructor may query twice. A failure returns null, which
        /// the constructor's ?. operators turn into "no view chosen". The setter stores into _view,
        /// but the next read overwrites it.
        /// </summary>
        public List<Model.masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("echantillonCollectionView", mycontext);
                    return _view;
                }
                catch (Exception exp) { }
                return null;
            }
            set { _view = value; this.RaisePropertyChanged(x => x.Lookupviews); }
        }
        #endregion
        #region Command
        /// <summary>
        /// Called from the view with its GridControl. The first non-null grid is stored and gets
        /// the columns of the current Myviewid and Classename. Clearing _is_first afterwards lets
        /// later Myviewid changes broadcast refreshes, and it is cleared even when obj is null.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                this.MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {
                    grid_detail = ((DevExpress.Xpf.Grid.GridControl)obj);
                    Affectcolumns(grid_detail,Myviewid,Classename);
                }
                _is_first = false;
            }
            catch (Exception exp) { DXMessageBox.Show(exp.Message); }
        }
        #endregion
        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override void OnSelectedEntityChanged()
        {
            base.OnSelectedEntityChanged();
        }
        /// <summary>
        /// Errors from the base refresh of the selected row are swallowed, as in the
        /// masterviewclasse list.
        /// </summary>
        public override void UpdateSelectedEntity()
        {
            try
            {
                base.UpdateSelectedEntity();
            }
            catch (Exception ex) { }
        }
    }
}
