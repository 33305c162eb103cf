/*
 * Backs a WPF editor for saved grid layouts ("masterview" rows) of one module: the layout header,
 * its column details, its sort rules and its per-user assignments. Choosing a module loads that
 * module's standard layout and splits its column details into a visible list and a hidden list. An
 * SfDataGrid handed in through Getgriddet shows the visible list. Selecting a column builds one
 * MasterViewConfig, and edits to it are written back into the selected grid record. Reads go
 * through one long-lived departmentContext (mycontext), while writes use short-lived contexts,
 * mostly inside explicit transactions. Getgriddet must run before ConfigItem, MoveRowUp,
 * MoveRowDown or SaveDetails, because they all read the stored grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using System.Windows.Media;
using System.Windows.Data;
using System.ComponentModel;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;
using Galvalia.Model;
using Galvalia.Views;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Edits one masterview entity keyed by its int masterviewid; the base class receives the
    /// unit-of-work factory, the masterviews set selector and the key selector in the constructor
    /// below.
    /// </summary>
    public class detailMasterViewModel : SingleObjectViewModel<masterview, int, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        //--------------------------------------------------------- code personnalisé démarré -------------------------------------------------
        
        departmentContext _context;
        /// <summary>
        /// Holds a ChoixColonneWindow reference; the ShowShoixColonne command that would open it
        /// has an empty body.
        /// </summary>
        ChoixColonneWindow window;
        /// <summary>
        /// Keeps the hidden-columns dialog opened by ShowShoixHideColonne so that RemoveColumn can
        /// close it after moving the selection.
        /// </summary>
        HideColonneWindow window2;
        /// <summary>
        /// Module name given at creation; when set, ModulesView offers only that module and
        /// ShowClass is turned off so the module picker is hidden.
        /// </summary>
        string _classname;

        masterviewclasse _selectedModule;
        masterviewuser _EntityMasterViewuser;

        /// <summary>
        /// The constructor is protected, so instances are made here through ViewModelSource.Create,
        /// which builds a DevExpress POCO proxy that adds change notification to the virtual
        /// properties and exposes the [Command] methods as commands. A null factory makes the base
        /// class use the default departmentContextDataModel factory.
        /// </summary>
        public static detailMasterViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, string classename = null, string docid = null)
        {
            return ViewModelSource.Create(() => new detailMasterViewModel(unitOfWorkFactory,classename,docid));
        }
        /// <summary>
        /// Lazily creates a single departmentContext on first use and keeps it for the view model's
        /// lifetime; all lookups and reads use it, while inserts, updates and deletes mostly open
        /// their own context in a using block.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
        }




        /// <summary>
        /// Command bound to the view's load event; it does nothing.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
        }

        /// <summary>
        /// Chooses the save path of ExecuteSaveMasterView: true inserts a new masterview, false
        /// updates EntityMasterView. It also gates the EntityMasterView setter, which applies the
        /// stored colours only when this is false.
        /// </summary>
        public bool isNew { get; set; } = false;

        /// <summary>
        /// Starts a blank layout. EntityMasterView is replaced before isNew becomes true, so the
        /// setter still runs its load branch, but the blank entity has no colour strings and so no
        /// brush is changed there.
        /// </summary>
        public void New()
        {
            try
            {
                EntityMasterView = new masterview();

                this.RaisePropertyChanged(x => x.EntityMasterView);
                isNew = true;
                this.RaisePropertyChanged(x => x.isNew);
                // Default row-selection colours are parsed from hex strings; ExecuteSaveMasterView
                // later stores these brushes back as strings through ToString.
                selectedBrush = new BrushConverter().ConvertFrom("#00C000") as Brush;
                SelectedforegroundBrush = new BrushConverter().ConvertFrom("#000000") as Brush;

               
               
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Template used by createdetails when a new non-standard layout gets its columns: a
        /// non-zero id copies the details of that layout, and 0 copies the module's standard layout
        /// instead.
        /// </summary>
        public virtual int MyTemplateID { get; set; }
        public virtual int MasterviewID { get; set; }
        public virtual masterviewdet EntityMasterViewdet { get; set; }
        /// <summary>
        /// Busy flags for the view; IsSplashshow is raised by createdetails(true) and
        /// IsSplashshowsaved for the duration of ExecuteSaveMasterView.
        /// </summary>
        public virtual bool IsSplashshow { get; set; }
        public virtual bool IsSplashshowsaved { get; set; }
        public virtual bool ShowClass { get; set; }
        /// <summary>
        /// Holds the editable settings of the current column; RemplirMasterConfig clears it and
        /// adds at most one MasterViewConfig, and each added item gets a PropertyChanged handler
        /// that pushes edits into the grid.
        /// </summary>
        ObservableCollection<MasterViewConfig> itemsconfig = new ObservableCollection<MasterViewConfig>();
        /// <summary>
        /// Visible column details in display order; the grid bound through MasterViewDetails shows
        /// this list, and MoveRowUp and MoveRowDown swap entries in it.
        /// </summary>
        ObservableCollection<masterviewdet> itemsdets = new ObservableCollection<masterviewdet>();
        /// <summary>
        /// Hidden column details; RemoveColumn and SaveDetails append to it, and AddColumn takes
        /// items out of it.
        /// </summary>
        ObservableCollection<masterviewdet> itemsdetsnonvisible = new ObservableCollection<masterviewdet>();

        /// <summary>
        /// Each read wraps the shared collection in a new ListCollectionView. Item changes show
        /// through every wrapper, but current item, sorting and filtering are not shared between
        /// reads.
        /// </summary>
        public ListCollectionView MasterViewConfig
        {
            get
            {
                return new ListCollectionView(itemsconfig);
            }
        }
        public ListCollectionView MasterViewDetails
        {
            get
            {
                return new ListCollectionView(itemsdets);
            }
        }
        public ListCollectionView MasterViewDetailsNonVisible
        {
            get
            {
                return new ListCollectionView(itemsdetsnonvisible);
            }
        }

       

        
        int _masterviewid = -1;
        /// <summary>
        /// Constructor order matters: isNew is set to true before SelectedModule is assigned,
        /// because the SelectedModule setter decides isNew again and may load the standard layout
        /// through Afficher.
        /// </summary>
        protected detailMasterViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
                                        string classename = null,
                                        string docid = null) : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(),
                                            x => x.masterviews,
                                            x => x.masterviewid)
        {
            Docid = docid;
            EntityMasterView = new masterview();
            Selected2 = new System.Collections.ObjectModel.ObservableCollection<object>();
            Selected = new System.Collections.ObjectModel.ObservableCollection<masterviewdet>();

            // Hooked before any RemplirMasterConfig call adds items, so every MasterViewConfig
            // created later forwards its edits to ConfigItem.
            itemsconfig.CollectionChanged += Itemsconfig_CollectionChanged;



            ISNEW = true;

            _classname = classename;
            // A caller that names a module locks the editor to it, so the module chooser is
            // hidden; without a name, all visible modules can be chosen.
            if(classename!= null)
            {
                ShowClass = false;
            }
            else
            {
                ShowClass = true;
            }

            isNew = true;
            this.RaisePropertyChanged(x => x.isNew);



            // Runs the SelectedModule setter. When the module has a layout flagged standard, that
            // layout becomes EntityMasterView and its columns are loaded right away. With a null
            // classename the query compares libelle to null.
            SelectedModule = mycontext.masterviewclasses.Where(x => x.libelle == classename).FirstOrDefault();

            // Four fixed filter-row positions with ids 0 to 3; the chosen id (Myfilterpositionid)
            // is stored in filtermulticolumnposition by ExecuteSaveMasterView.
            LSfilterpositions = new List<typefilterposition>() { new typefilterposition() { typefilterpositionid = 0, libelle = "Centre" },
            new typefilterposition() { typefilterpositionid = 1, libelle = "Stretch" },
            new typefilterposition() { typefilterpositionid = 2, libelle = "Droite" },
            new typefilterposition() { typefilterpositionid = 3, libelle = "Gauche" }
            };



        }

        public List<typefilterposition> LSfilterpositions { get; set; }
        public int Myfilterpositionid { get; set; }




        /// <summary>
        /// Subscribes ConfigItem-forwarding handlers on items that are added and unsubscribes them
        /// from items in OldItems. Every item is cast to MasterViewConfig, and any exception raised
        /// here is swallowed without a message.
        /// </summary>
        private void Itemsconfig_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (object item in e.NewItems)
                    {
                        //Added items
                        ((MasterViewConfig)item).PropertyChanged += OnItemconfigPropertyChanged;
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        //Removed items
                        ((MasterViewConfig)item).PropertyChanged -= OnItemconfigPropertyChanged;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Any property change on the config item, whatever the property, rewrites all of the
        /// column's fields into the selected grid record through ConfigItem.
        /// </summary>
        private void OnItemconfigPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                ConfigItem(null);
            }
            catch (Exception ex)
            {

                throw;
            }
        }
        /// <summary>
        /// Copies every field of the MasterViewConfig matching the current column into the grid's
        /// selected record, converting Color, FontFamily and enum values to the strings a
        /// masterviewdet stores. For example, HorizontalAlignment.Right is written as "Right",
        /// which RemplirMasterConfig's switch maps back. The obj argument is not read.
        /// </summary>
        public void ConfigItem(object obj)
        {
            try
            {
                // Nothing is selected yet, so there is no column to update.
                if (MyCurrentItem == null)
                {
                    return;
                }
                // The row is addressed by the grid's SelectedIndex into View.Records, which
                // follows the grid's current order, not by the position of MyCurrentItem in
                // itemsdets.
                int myselectedindex = griddet.SelectedIndex;
                ColorConverter colorConverter = new ColorConverter();
                FontFamilyConverter fc = new FontFamilyConverter();
                // The config is matched to the column by name (Nom equals libelle); if none
                // matches, ctrl is null and the first SetValue throws, which the catch shows as a
                // message.
                var ctrl = itemsconfig.Where(item => item.Nom == MyCurrentItem.libelle).FirstOrDefault();

                // Writing through the view's property access provider updates the record's
                // underlying masterviewdet object, the same instance held in itemsdets.
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "caption", ctrl.Caption);
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "backcolor", colorConverter.ConvertToString(ctrl.BackColor));
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "fontcolor", colorConverter.ConvertToString(ctrl.FontColor));
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "fontfamily", fc.ConvertToString(ctrl.Fontfamily));
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "isgras", ctrl.Gras);
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "largeur", ctrl.Largeur);
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "istotal", ctrl.ISTotal);
                // Alignment, fixed style and column sizer are stored by enum name, matching the
                // string cases parsed in RemplirMasterConfig.
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "alignementhorizontal", ctrl.HorizontalAlignment.ToString());
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "alignementverticale", ctrl.VerticalAlignment.ToString());
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "fixedalignement", ctrl.FixedAlignement.ToString());
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "maxlargeur", ctrl.MaxLargeur);
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "minlargeur", ctrl.MinLargeur);
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "columnSizer", ctrl.ColumnSizer.ToString());
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "visible", ctrl.isvisible);
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "displayformat", ctrl.displayformat);
                // Refresh makes the grid re-read the values just set through the provider.
                griddet.View.Refresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Visible modules from mycontext, reduced to the single module named at creation when
        /// _classname is set; a new collection is built and queried on every read.
        /// </summary>
        public ObservableCollection<masterviewclasse> ModulesView
        {
            get
            {
                ObservableCollection<masterviewclasse> classes=null;
                if (_classname == null)
                {
                    classes = new ObservableCollection<masterviewclasse>(mycontext.masterviewclasses.Where(x => x.isvisible == true));
                }
                else
                {
                    classes = new ObservableCollection<masterviewclasse>(mycontext.masterviewclasses.Where(x => x.isvisible == true&&x.libelle== _classname));
                }
                return classes;
                
            }
        }


        /// <summary>
        /// Layouts whose classename equals the selected module's libelle, or null without a module.
        /// The query runs again on every read, so the SelectedModule setter queries once for Count
        /// and once for the standard layout.
        /// </summary>
        public ObservableCollection<masterview> LookUpmasterviews
        {
            get {
                if (SelectedModule == null)
                {
                    return null;
                }
                return new ObservableCollection<masterview>(mycontext.masterviews.Where(x => x.classename == SelectedModule.libelle));
            }
        }
        /// <summary>
        /// Users assigned to the current layout, read untracked and passed through
        /// masterviewuser.GetmasterviewuserInfo; SaveMasterviewuser also reads it to reject a user
        /// who is already assigned.
        /// </summary>
        public ObservableCollection<masterviewuser> LookUpmasterviewusers
        {
            get
            {
                if (EntityMasterView == null) { return null; }
                return new ObservableCollection<masterviewuser>(masterviewuser.GetmasterviewuserInfo(mycontext.masterviewusers.AsNoTracking().Where(x => x.masterviewid == EntityMasterView.masterviewid)));
            }
        }
        


        /// <summary>
        /// All users, offered as choices for a new assignment.
        /// </summary>
        public ObservableCollection<user>LookUpusers
        {
            get
            {
                return new ObservableCollection<user>(mycontext.users);
            }
        }

        /// <summary>
        /// The notification is raised even when the same module is set again, and a non-null module
        /// always reloads. For example, with layouts A (standard false) and B (standard true), B
        /// becomes EntityMasterView, isNew ends false and Afficher fills both column lists.
        /// </summary>
        public masterviewclasse SelectedModule
        {
            get { return _selectedModule; }
            set
            {
                if (_selectedModule != value)
                {
                    _selectedModule = value;

                }
                this.RaisePropertyChanged(x => x.SelectedModule);

                if (_selectedModule != null)
                {
                    // Both column lists are emptied first, so the previous module's columns do not
                    // stay on screen when the new module has no standard layout.
                    itemsdets.Clear();
                    itemsdetsnonvisible.Clear();

                    this.RaisePropertyChanged(x => x.LookUpmasterviews);
                    isNew = true;
                    // When the module already has layouts, its standard one is loaded. If none is
                    // flagged standard, EntityMasterView is left null and the screen stays new.
                    if (LookUpmasterviews.Count > 0)
                    {
                        // isNew must be false before EntityMasterView is assigned, because only
                        // then does the setter copy MasterviewID, refresh the user list and apply
                        // the stored colours.
                        isNew = false;
                        EntityMasterView = LookUpmasterviews.Where(x => x.standard == true).FirstOrDefault();
                        if (EntityMasterView != null)
                        {
                            MasterviewID = EntityMasterView.masterviewid;


                            Afficher();
                        }
                        else
                        {
                            isNew = true;
                        }
                    }
                    this.RaisePropertyChanged(x => x.isNew);
                }
               
            }
        }
        public user Myselecteduser { get; set; }
        /// <summary>
        /// The user assignment being edited; it is set to a blank masterviewuser for a new entry or
        /// to the selected row by MyCurrentMasteruser. Change notification is raised even when the
        /// value is unchanged.
        /// </summary>
        public masterviewuser EntityMasterViewuser
        {
            get { return _EntityMasterViewuser; }
            set
            {
                if (_EntityMasterViewuser != value)
                {
                    _EntityMasterViewuser = value;
                }
                this.RaisePropertyChanged(x => x.EntityMasterViewuser);
            }
        }
        /// <summary>
        /// Deletes the current layout after a Yes/No confirmation. The row is reloaded by id in a
        /// fresh context, so the on-screen instance never has to be attached. Afterwards both
        /// column lists are cleared and EntityMasterView becomes null, which refreshes the sort and
        /// column lookups.
        /// </summary>
        [Command]
        public void DeleteMasterView()
        {
            try
            {
                if (EntityMasterView == null)
                {
                    return;
                }

                // Only an explicit No cancels the delete.
                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer cette vue", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
                using (var dcxmode = new departmentContext())
                {
                    var ev = dcxmode.masterviews.Where(x => x.masterviewid == EntityMasterView.masterviewid).FirstOrDefault();
                    // A layout no longer in the database is skipped without any message, and the
                    // screen is still cleared below.
                    if(ev != null)
                    {
                        dcxmode.masterviews.Remove(ev);
                        dcxmode.SaveChanges();
                    }
                    
                }
                itemsdets.Clear();
                itemsdetsnonvisible.Clear();
                this.RaisePropertyChanged(x => x.LookUpmasterviews);
                EntityMasterView = null;

            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Deletes the selected user assignment after confirmation, looking it up by
        /// masterviewuserid in a fresh context, then reloads the assignment list; a row that is
        /// already gone is skipped.
        /// </summary>
        [Command]
        public void RemoveMasterViewUser()
        {
            try
            {
                if (EntityMasterViewuser == null)
                {
                    return;
                }

                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer la ligne sélectionnée", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
                using (var dcxmode = new departmentContext())
                {
                    var mselectedmasterviewuser = dcxmode.masterviewusers.Where(x => x.masterviewuserid == EntityMasterViewuser.masterviewuserid).FirstOrDefault();
                    if (mselectedmasterviewuser != null)
                    {
                        dcxmode.masterviewusers.Remove(mselectedmasterviewuser);
                        dcxmode.SaveChanges();
                    }

                   
                }
                this.RaisePropertyChanged(x => x.LookUpmasterviewusers);

            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        masterview entityMasterView;
        bool isloaded = false;
        /// <summary>
        /// Assigning the same instance again returns before any notification. Stored colour strings
        /// are parsed back with BrushConverter, which reads the "#AARRGGBB" text that
        /// SolidColorBrush.ToString writes on save. A null or empty string keeps the brush already
        /// shown, and a string the converter cannot parse throws out of this setter to the caller.
        /// </summary>
        public masterview EntityMasterView
        {
            get { return entityMasterView; }
            set { 
                if (object.ReferenceEquals(entityMasterView, value))
                    return;
                entityMasterView = value;
                // While a layout is new, or when the value is null, the setter skips loading ids,
                // users and colours and only raises the notifications below.
                if (entityMasterView != null && isNew==false)
                {
                    MasterviewID = value.masterviewid; 
                    this.RaisePropertyChanged(x => x.LookUpmasterviewusers);

                    if (entityMasterView.selectedrowcolor != null && entityMasterView.selectedrowcolor != "")
                    {
                        selectedBrush = new BrushConverter().ConvertFrom(value.selectedrowcolor) as Brush;
                        this.RaisePropertyChanged(x => x.SelectedBrush);
                    }
                    if(entityMasterView.selectedcontentrowcolor != null && entityMasterView.selectedcontentrowcolor != "")
                    {
                        SelectedforegroundBrush = new BrushConverter().ConvertFrom(value.selectedcontentrowcolor) as Brush;
                        this.RaisePropertyChanged(x => x.SelectedforegroundBrush);
                    }
                    if (entityMasterView.backcolorsummary != null && entityMasterView.backcolorsummary != "")
                    {
                        SummaryBrush = new BrushConverter().ConvertFrom(entityMasterView.backcolorsummary) as Brush;
                        this.RaisePropertyChanged(x => x.SummaryBrush);
                    }

                }
                // The sorts grid and the "Tri sur" columns follow the chosen layout.
                this.RaisePropertyChanged(x => x.LookUpmasterviewtries);
                this.RaisePropertyChanged(x => x.lookcolumns);
                this.RaisePropertyChanged(x => x.EntityMasterView);
            }
        }
        /// <summary>
        /// Refills both column lists for the current layout. It needs a selected module and a
        /// layout, and otherwise returns without changing anything. Exceptions are swallowed
        /// without a message.
        /// </summary>
        [Command]
        public void Afficher()
        {
            try
            {
                if (SelectedModule == null)
                {
                    return;
                }
                if (entityMasterView == null)
                {
                    return;
                }

                // AsNoTracking returns detached copies, so grid edits do not change mycontext;
                // SaveDetails reloads each row by id and copies the values. The ordered query is
                // deferred and runs once for each of the two filters below.
                var mydetails = masterviewdet.GetMasterviewdetInfo(mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == entityMasterView.masterviewid)).OrderBy(x=>x.ordree);
                itemsdets.Clear();
                itemsdetsnonvisible.Clear();


                // Details are split by their visible flag while keeping ordree order; for example,
                // ordree 1 visible, 2 hidden and 3 visible gives itemsdets [1, 3] and
                // itemsdetsnonvisible [2].
                foreach (var item in mydetails.Where(x => x.visible == true))
                {
                    itemsdets.Add(item);
                }
                foreach (var item in mydetails.Where(x => x.visible == false))
                {
                    itemsdetsnonvisible.Add(item);
                }

                // Loading a layout also resets the user-assignment editor to a blank new entry.
                NewMasterviewuser();

            }
            catch (Exception ex)
            {

            }
        }

        public string TileEdit { get; set; }
        /// <summary>
        /// Insert or update mode of the user-assignment editor, separate from isNew, which governs
        /// the layout itself; true makes SaveMasterviewuser insert.
        /// </summary>
        public bool ISNEW { get; set; } = true;

        /// <summary>
        /// Clears the selected assignment. Setting MyCurrentMasteruser to null replaces the null
        /// EntityMasterViewuser with a blank masterviewuser and turns ISNEW on.
        /// </summary>
        [Command]
        public void NewMasterviewuser()
        {
            try
            {
                EntityMasterViewuser = null;
                MyCurrentMasteruser = null;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        masterviewuser myCurrentMasteruser;
        /// <summary>
        /// A null selection starts a new blank assignment, and a row selection makes that row the
        /// edited entity in update mode. The title reads user.login, so a selected row must have
        /// its user navigation set, otherwise the setter throws.
        /// </summary>
        public masterviewuser MyCurrentMasteruser
        {
            get { return myCurrentMasteruser; }

            set
            {

                myCurrentMasteruser = value;
                if (value == null)
                {
                    ISNEW = true;
                    EntityMasterViewuser = new masterviewuser();
                    TileEdit = "MasterViewUser: Nouveau";
                }
                this.RaisePropertyChanged(x => x.MyCurrentMasteruser);

                if (myCurrentMasteruser != null)
                {
                    EntityMasterViewuser = myCurrentMasteruser;
                    ISNEW = false;
                    TileEdit = "MasterViewUser:" + myCurrentMasteruser.user.login;
                }
            }
        }

        /// <summary>
        /// Selected-row background, summary background and selected-row foreground brushes shown in
        /// the editor; ExecuteSaveMasterView stores them as strings and the EntityMasterView setter
        /// parses them back.
        /// </summary>
        System.Windows.Media.Brush selectedBrush;
        public Brush SelectedBrush
        {
            get { return selectedBrush; }
            set
            {
                selectedBrush = value;
                this.RaisePropertyChanged(x => x.SelectedBrush);
            }
        }

        System.Windows.Media.Brush summaryBrush;
        public Brush SummaryBrush
        {
            get { return summaryBrush; }
            set
            {
                summaryBrush = value;
                this.RaisePropertyChanged(x => x.SummaryBrush);
            }
        }

        System.Windows.Media.Brush selectedforegroundBrush;
        public Brush SelectedforegroundBrush
        {
            get { return selectedforegroundBrush; }
            set
            {
                selectedforegroundBrush = value;
                this.RaisePropertyChanged(x => x.SelectedforegroundBrush);
            }
        }
        /// <summary>
        /// Saves the edited user assignment for the current layout. In insert mode a user already
        /// assigned returns silently; for example, saving user 5 a second time writes nothing and
        /// shows no message. In update mode the edited instance is attached to a fresh context.
        /// </summary>
        [Command]
        public void SaveMasterviewuser()
        {
            try
            {
                if (EntityMasterView == null)
                {
                    return;
                }
                if (EntityMasterViewuser == null)
                {
                    return;
                }
                if (ISNEW == true)
                {
                    // The duplicate check goes to the database through LookUpmasterviewusers, so
                    // it sees assignments saved by other screens too.
                    if (LookUpmasterviewusers.Where(x => x.userid == EntityMasterViewuser.userid).Any())
                    {
                        return;
                    }
                    using (var dcxmode = new departmentContext())
                    {
                        try
                        {
                            dcxmode.Database.BeginTransaction();
                            // A new entity is built rather than the edited one being added, and
                            // classename is copied from the layout so the assignment carries its
                            // module name.
                            var newuser = new masterviewuser { masterviewid = EntityMasterView.masterviewid, 
                                                               userid = EntityMasterViewuser.userid, 
                                                               isaffected = EntityMasterViewuser.isaffected, 
                                                               isdefault = EntityMasterViewuser.isdefault,
                                                               classename = EntityMasterView.classename
                            };
                            dcxmode.masterviewusers.Add(newuser);
                            dcxmode.SaveChanges();
                            dcxmode.Database.CommitTransaction();
                            ISNEW = false;
                        }
                        catch (Exception e)
                        {
                            // After a rollback the method still continues below and refreshes the
                            // list and the module layouts.
                            dcxmode.Database.RollbackTransaction();
                            DXMessageBox.Show("Erreur", e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    using (var dcxmode = new departmentContext())
                    {
                        // Attach followed by Modified issues an update of every column for that
                        // key; the instance came from an untracked query, so the fresh context can
                        // attach it.
                        dcxmode.masterviewusers.Attach(EntityMasterViewuser);
                        dcxmode.Entry(EntityMasterViewuser).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dcxmode.SaveChanges();
                    }
                }
                // The assignment list is reloaded from the database and
                // mydbinit.UpdateListMasterview is called with the module name and mycontext.
                this.RaisePropertyChanged(x => x.LookUpmasterviewusers);
                mydbinit.UpdateListMasterview(EntityMasterView.classename, mycontext);

            }
            catch (Exception e)
            {
                DXMessageBox.Show("Erreur", e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the layout header: it inserts when isNew is true, otherwise it updates. A new
        /// layout then gets its column details through createdetails. The optional drop-down is
        /// closed first so the popup does not stay open during the save.
        /// </summary>
        [Command]
        public void ExecuteSaveMasterView(Syncfusion.Windows.Tools.Controls.DropDownButtonAdv mypopup)
        {
            try
            {
                try
                {
                    if(mypopup != null)
                    {
                        mypopup.IsDropDownOpen = false;
                    }
                    IsSplashshowsaved = true;
                    // A filter position bound to a ComboBoxItemAdv arrives as the item's ToString
                    // text; stripping the type prefix turns, for example,
                    // "Syncfusion.Windows.Tools.Controls.ComboBoxItemAdv: Top" into "Top". A null
                    // EntityMasterView throws here and is handled by the inner catch below.
                    if (EntityMasterView.filterrowposition != null)
                    {
                        EntityMasterView.filterrowposition = EntityMasterView.filterrowposition.Replace("Syncfusion.Windows.Tools.Controls.ComboBoxItemAdv: ", "");
                    }
                    if (isNew == true)
                    {
                        using (var dcxmode = new departmentContext())
                        {
                            masterview nmodel = null;
                            try
                            {
                                dcxmode.Database.BeginTransaction();
                                 // The insert copies the editable fields, takes classename and
                                 // tablename from SelectedModule and stores the brushes as
                                 // strings, so SelectedModule and both selection brushes must be
                                 // set or the insert fails in this try.
                                 nmodel = new masterview
                                {
                                    libelle = EntityMasterView.libelle,
                                    classename = SelectedModule.libelle,
                                    tablename = SelectedModule.tablename,
                                    fontfamily = EntityMasterView.fontfamily,
                                    backcolor = EntityMasterView.backcolor,
                                    fontcolor = EntityMasterView.fontcolor,
                                    fontsize = EntityMasterView.fontsize,
                                    rowheight = EntityMasterView.rowheight,
                                    isgras = EntityMasterView.isgras,
                                    standard = EntityMasterView.standard,
                                    ispublic = EntityMasterView.ispublic,
                                    selectedrowcolor = SelectedBrush.ToString(),
                                    selectedcontentrowcolor = SelectedforegroundBrush.ToString(),
                                    allowfiltercolumn = EntityMasterView.allowfiltercolumn,
                                    allowresizecolumn = EntityMasterView.allowresizecolumn,
                                    allowSorting = EntityMasterView.allowSorting,
                                    filterrowposition = EntityMasterView.filterrowposition,
                                    isdefault = EntityMasterView.isdefault,
                                    showsummary = EntityMasterView.showsummary,
                                    titlesummary = EntityMasterView.titlesummary,
                                    filtermulticolumnposition = Myfilterpositionid
                                };
                                dcxmode.masterviews.Add(nmodel);
                                dcxmode.SaveChanges();
                                dcxmode.Database.CommitTransaction();

                            }
                            catch (Exception ex)
                            {
                                // The early return leaves isNew true, so the next save tries the
                                // insert again.
                                dcxmode.Database.RollbackTransaction();
                                IsSplashshowsaved = false;
                                this.RaisePropertyChanged(x => x.IsSplashshowsaved);
                                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            // The new layout is assigned once its insert has committed. Columns
                            // are then generated for it through createdetails.
                            EntityMasterView = nmodel;
                            
                            // false keeps the splash flag off; a freshly inserted layout has no
                            // details yet, so createdetails takes its first-generation path for
                            // this layout.
                            createdetails(false);
                        }
                        // isNew is still true at this point; it is cleared only at the end of the
                        // outer try.
                        this.RaisePropertyChanged(x => x.isNew);
                        
                    }
                    else
                    {
                        using (var dcxmode = new departmentContext())
                        {
                            try
                            {
                                dcxmode.Database.BeginTransaction();
                                // The update copies the filter position and the brush strings into
                                // the edited entity, then attaches it to a fresh context as fully
                                // modified. A null SummaryBrush leaves the stored summary colour
                                // unchanged.
                                EntityMasterView.filtermulticolumnposition = Myfilterpositionid;
                                EntityMasterView.selectedrowcolor = selectedBrush.ToString();
                                EntityMasterView.selectedcontentrowcolor = selectedforegroundBrush.ToString();

                                if(SummaryBrush != null)
                                {
                                    EntityMasterView.backcolorsummary = SummaryBrush.ToString();
                                }
                                

                                
                                dcxmode.masterviews.Attach(EntityMasterView);
                                dcxmode.Entry(EntityMasterView).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                dcxmode.SaveChanges();

                                dcxmode.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                dcxmode.Database.RollbackTransaction();
                                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            // mydbinit.UpdateListMasterview is called with this context whether
                            // the update committed or rolled back.
                            mydbinit.UpdateListMasterview(EntityMasterView.classename, dcxmode);
                        }
                    }
                    IsSplashshowsaved = false;
                    this.RaisePropertyChanged(x => x.IsSplashshowsaved);

                }
                catch (Exception ex)
                {
                    // Errors caught here hide the busy indicator without showing a message, and
                    // isNew is still cleared after it.
                    IsSplashshowsaved = false;
                    this.RaisePropertyChanged(x => x.IsSplashshowsaved);
                }
                // isNew is cleared after a committed insert or any update attempt, so the next save
                // of this layout updates it instead of inserting another.
                isNew = false;
            }
            catch (Exception e)
            {
                IsSplashshowsaved = false;
                this.RaisePropertyChanged(x => x.IsSplashshowsaved);
                DXMessageBox.Show("Erreur", e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }






        //--------------------------
        // colonnes visibles
        //---------------------------

        public ObservableCollection<masterviewdet> lookcolumns
        {
            get
            {
                // Every column detail of the current layout, read tracked from mycontext; it feeds
                // the column choice when a sort is added and is refreshed when EntityMasterView
                // changes.
                if (EntityMasterView == null) { return null; }
                return new ObservableCollection<masterviewdet>(mycontext.masterviewdets.Where(x => x.masterviewid == EntityMasterView.masterviewid));
            }
        }

        public masterviewdet Myselectedcolumn { get; set; }

        //---------------------------
        // TRIE DE LA MASTER VIEW
        //---------------------------


        public ObservableCollection<masterviewtrie> LookUpmasterviewtries
        {
            get
            {
                // Sort rules of the current layout, read untracked through masterviewtrie.GetInfo
                // and materialized with ToList before being wrapped.
                if (EntityMasterView == null) { return null; }
                return new ObservableCollection<masterviewtrie>(masterviewtrie.GetInfo(mycontext.masterviewtries.AsNoTracking().Where(x => x.masterviewid == EntityMasterView.masterviewid)).ToList());
            }
        }

        public string TileEditTrie { get; set; }
        /// <summary>
        /// Set by the sort editor, but SaveMasterviewtrie always inserts and does not read this
        /// flag.
        /// </summary>
        public bool ISNEWTrie { get; set; } = true;

        /// <summary>
        /// Starts a blank sort rule; clearing MyCurrentMastertrie again sets EntityMasterViewtrie
        /// to a new blank rule and turns ISNEWTrie on.
        /// </summary>
        [Command]
        public void NewMasterviewtrie()
        {
            try
            {
                EntityMasterViewtrie = new masterviewtrie();
                MyCurrentMastertrie = null;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public int Myordree { get; set; }
        masterviewtrie _EntityMasterViewtrie;

        public masterviewtrie EntityMasterViewtrie
        {
            get { return _EntityMasterViewtrie; }
            set
            {
                if (_EntityMasterViewtrie != value)
                {
                    _EntityMasterViewtrie = value;
                }
                this.RaisePropertyChanged(x => x.EntityMasterViewtrie);
            }
        }

        masterviewtrie myCurrentMastertrie;
        /// <summary>
        /// A null selection starts a blank sort rule, and a selected row becomes the edited rule
        /// with its libelle in the title; TileEditTrie and EntityMasterViewtrie are both notified
        /// at the end.
        /// </summary>
        public masterviewtrie MyCurrentMastertrie
        {
            get { return myCurrentMastertrie; }

            set
            {

                myCurrentMastertrie = value;
                if (value == null)
                {
                    ISNEWTrie = true;
                    EntityMasterViewtrie = new masterviewtrie();
                    TileEditTrie = "MasterViewTrie: Nouveau";
                }
                this.RaisePropertyChanged(x => x.MyCurrentMastertrie);

                if (myCurrentMastertrie != null)
                {
                    EntityMasterViewtrie = myCurrentMastertrie;
                    ISNEWTrie = false;
                    TileEditTrie = "MasterViewTrie:" + EntityMasterViewtrie.libelle;
                }
                this.RaisePropertyChanged(x => x.TileEditTrie);
                this.RaisePropertyChanged(x => x.EntityMasterViewtrie);
            }
        }

        private object _Selectedtritype;

        public object Selectedtritype
        {
            get
            {
                return _Selectedtritype;
            }
        }
        /// <summary>
        /// Sort direction text chosen in the view; SaveMasterviewtrie copies it into tritype before
        /// inserting.
        /// </summary>
        public string Mytritype { get; set; }
        /// <summary>
        /// Adds the edited sort rule to the current layout as a new row. A rule for a column that
        /// already has one is ignored without a message; for example, a second sort on the same
        /// libelle is skipped whatever its direction. Even after a rollback the sort list is
        /// refreshed and the editor reset.
        /// </summary>
        [Command]
        public void SaveMasterviewtrie()
        {
            try
            {
                if (EntityMasterView == null)
                {
                    return;
                }
                if (EntityMasterViewtrie == null)
                {
                    return;
                }


                if (LookUpmasterviewtries.Where(x => x.libelle == EntityMasterViewtrie.libelle).Any())
                {
                    return;
                }


                using (var dcxmode = new departmentContext())
                {
                    try
                    {
                        dcxmode.Database.BeginTransaction();
                        // The direction is written onto the edited rule as well as the new row, so
                        // the editor shows the stored value until it is reset.
                        EntityMasterViewtrie.tritype = Mytritype;
                        var newtrie = new masterviewtrie
                        {
                            masterviewid = EntityMasterView.masterviewid,
                            libelle = EntityMasterViewtrie.libelle,
                            tritype = EntityMasterViewtrie.tritype,
                            ordree = EntityMasterViewtrie.ordree
                        };
                        dcxmode.masterviewtries.Add(newtrie);
                        dcxmode.SaveChanges();
                        dcxmode.Database.CommitTransaction();
                        ISNEWTrie = false;
                    }
                    catch (Exception e)
                    {
                        dcxmode.Database.RollbackTransaction();
                        DXMessageBox.Show("Erreur", e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // The sort list is reloaded, mydbinit.UpdateListMasterview is called with
                // mycontext, and the editor is cleared for the next rule.
                this.RaisePropertyChanged(x => x.LookUpmasterviewtries);
                mydbinit.UpdateListMasterview(EntityMasterView.classename, mycontext);
                NewMasterviewtrie();
            }
            catch (Exception e)
            {
                DXMessageBox.Show("Erreur", e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes the edited sort rule after confirmation by looking up masterviewtrieid in a
        /// fresh context; when no row has that id nothing is removed, and the list and editor are
        /// reset either way.
        /// </summary>
        [Command]
        public void RemoveMasterViewTrie()
        {
            try
            {
                if (EntityMasterViewtrie == null)
                {
                    return;
                }

                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer la ligne sélectionnée", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
                using (var dcxmode = new departmentContext())
                {
                    var msmasterviewtrie = dcxmode.masterviewtries.Where(x => x.masterviewtrieid == EntityMasterViewtrie.masterviewtrieid).FirstOrDefault();
                    if (msmasterviewtrie != null)
                    {
                        dcxmode.masterviewtries.Remove(msmasterviewtrie);
                        dcxmode.SaveChanges();
                    }

                }
                this.RaisePropertyChanged(x => x.LookUpmasterviewtries);
                NewMasterviewtrie();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }


        masterviewdet myCurrentItem;

        /// <summary>
        /// Selecting a column builds its MasterViewConfig through RemplirMasterConfig. Setting the
        /// same instance returns at once, and setting null leaves the previous config in
        /// itemsconfig.
        /// </summary>
        public masterviewdet MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);

                if (myCurrentItem != null)
                {
                    EntityMasterViewdet = myCurrentItem;

                    RemplirMasterConfig();
                }
            }
        }

        ObservableCollection<masterviewdet> _selectedtoaddcolumn;
       public ObservableCollection<masterviewdet> SelectedToaddcolumns
        {
            get { return _selectedtoaddcolumn; }
            set
            {
                if (_selectedtoaddcolumn != value)
                {
                    _selectedtoaddcolumn = value;
                }
                this.RaisePropertyChanged(x => x.SelectedToaddcolumns);
            }
        }

        /// <summary>
        /// Selected2 holds the hidden columns chosen for AddColumn, and Selected holds the visible
        /// columns chosen for RemoveColumn; both start empty.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> Selected2 { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<masterviewdet> Selected { get; set; }


        /// <summary>
        /// Moves the selected visible columns to the end of the hidden list, in selection order,
        /// and closes the hidden-columns dialog. For example, with two hidden columns, selecting X
        /// and Y inserts them at positions 2 and 3. Only the in-memory visible flag changes;
        /// SaveDetails writes it.
        /// </summary>
        [Command]
        public void RemoveColumn()
        {
            try
            {
                int myvisibleindex = itemsdetsnonvisible.Count;

                // The loop runs over a copy, so it is unaffected if Selected changes while items
                // are moved between the lists.
                foreach (var item in new ObservableCollection<masterviewdet>(Selected))
                {
                    item.visible = false;
                    itemsdetsnonvisible.Insert(myvisibleindex, item);
                    itemsdets.Remove(item);
                    myvisibleindex++;
                }

                // window2 is set only by ShowShoixHideColonne; without that dialog this throws and
                // the catch shows the message.
                window2.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void ShowShoixColonne()
        {
        }

        /// <summary>
        /// Opens the hidden-columns dialog modally with this view model as its DataContext;
        /// ShowDialog blocks until the dialog closes, and window2 is kept for RemoveColumn.
        /// </summary>
        [Command]
        public void ShowShoixHideColonne()
        {
            try
            {
                window2 = new HideColonneWindow() { DataContext = this };
                window2.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Appends the chosen hidden columns to the end of the visible list, marking them visible;
        /// for example, with five visible columns, adding A and B places them at positions 5 and 6.
        /// A column already visible is skipped.
        /// </summary>
        [Command]
        public void AddColumn()
        {
            try
            {
                int myindex = itemsdets.Count;

                ObservableCollection<object> Selected = new ObservableCollection<object>();
                // The selection is copied before iterating, so the loop is unaffected if Selected2
                // changes while items leave the hidden list.
                Selected = new ObservableCollection<object>(Selected2);
                if (Selected2 == null)
                {
                    return;
                }
                foreach (var tt in Selected)
                {
                    var titem = (masterviewdet)tt;
                    titem.visible = true;
                    if (!itemsdets.Contains(titem))
                    {
                        itemsdets.Insert(myindex, titem);
                        itemsdetsnonvisible.Remove(titem);
                        myindex++;
                    }

                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        SfDataGrid griddet;
        /// <summary>
        /// Stores the visible-columns grid and renumbers ordree from the current record order, so
        /// three records get 0, 1 and 2. If obj is not an SfDataGrid, the failure is swallowed and
        /// no grid is kept.
        /// </summary>
        [Command]
        public void Getgriddet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    griddet = obj as SfDataGrid;
                    if (griddet.View == null) { return; }
                    for (int i = 0; i < griddet.View.Records.Count; i++)
                    {
                        griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[i].Data, "ordree", i);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Swaps the selected row with the row above it, both in the grid's ordree values and in
        /// itemsdets; the first row returns unchanged. It assumes the grid's record order matches
        /// itemsdets.
        /// </summary>
        [Command]
        public void MoveRowUp(object obj)
        {
            try
            {
                masterviewdet myvisibleMasterviewdet = myCurrentItem;
                int myselectedindex = griddet.SelectedIndex;
                if (myselectedindex == 0)
                {
                    return;
                }
                var crow = GridIndexResolver.ResolveToRowIndex(griddet, myCurrentItem);
                masterviewdet myupitem = ((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex - 1].Data as masterviewdet;
                masterviewdet myselecteditem = ((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data as masterviewdet;
                // For a selection at index 2, the row above gets ordree 2 and the selected row
                // gets 1.
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex - 1].Data, "ordree", myselectedindex);
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "ordree", (myselectedindex - 1));

                // Trace with itemsdets [A, B, C] and C selected: B is at 1, removing both leaves
                // [A], inserting C at 1 and B at 2 gives [A, C, B].
                int mydetailsindex1 = itemsdets.IndexOf(myupitem);

                itemsdets.Remove(myupitem);
                itemsdets.Remove(myselecteditem);
                itemsdets.Insert(mydetailsindex1, myselecteditem);
                itemsdets.Insert(mydetailsindex1 + 1, myupitem);

                
                // Removing and reinserting can change the grid's current row, so the moved item is
                // made current again. The MyCurrentItem setter rebuilds the config only if the
                // value really changed.
                griddet.View.MoveCurrentTo(myCurrentItem);
                MyCurrentItem = myvisibleMasterviewdet;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Swaps the selected row with the row below it; the last row returns unchanged, and ordree
        /// values trade places as in MoveRowUp.
        /// </summary>
        [Command]
        public void MoveRowDown(object obj)
        {
            try
            {
                masterviewdet myvisibleMasterviewdet = myCurrentItem;
                int myselectedindex = griddet.SelectedIndex;
                if (myselectedindex >= griddet.View.Records.Count - 1)
                {
                    return;
                }


                masterviewdet mydownitem = (((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex + 1].Data as masterviewdet);
                masterviewdet myselecteditem = ((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data as masterviewdet;
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex + 1].Data, "ordree", myselectedindex);
                griddet.View.GetPropertyAccessProvider().SetValue(((Syncfusion.Data.RecordsListBase)griddet.View.Records)[myselectedindex].Data, "ordree", (myselectedindex + 1));

                // Trace with itemsdets [A, B, C] and B selected: C is at 2, removing both leaves
                // [A], inserting B at 1 and then C at 1 gives [A, C, B].
                int mydetailsindex1 = itemsdets.IndexOf(mydownitem);

                itemsdets.Remove(mydownitem);
                itemsdets.Remove(myselecteditem);
                itemsdets.Insert(mydetailsindex1 - 1, myselecteditem);
                itemsdets.Insert(mydetailsindex1 - 1, mydownitem);
                
                griddet.View.MoveCurrentTo(myCurrentItem);
                MyCurrentItem = myvisibleMasterviewdet;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the single MasterViewConfig for MyCurrentItem from its stored strings. It falls
        /// back to a White background, Black text, Times New Roman and a Normal style. A null
        /// fontstyle and an empty fontfamily are written back into the item itself. A colour string
        /// the converter rejects throws, and the catch shows it after itemsconfig has already been
        /// cleared.
        /// </summary>
        public void RemplirMasterConfig()
        {
            try
            {
                Color maselectedcolor = (Color)ColorConverter.ConvertFromString("White");
                Color mycolor = (Color)ColorConverter.ConvertFromString("Black");
                FontFamilyConverter fc = new FontFamilyConverter();
                FontFamily defaultfontfamily = (FontFamily)fc.ConvertFromString("Times New Roman");

                FontStyleConverter fd = new FontStyleConverter();
                FontStyle defaultfontfontstyle = FontStyles.Normal;
                // Clearing first means ConfigItem finds only the config for the column now
                // selected.
                itemsconfig.Clear();
                if (MyCurrentItem != null)
                {
                    if (MyCurrentItem.fontstyle == null) { MyCurrentItem.fontstyle = "normal"; }
                    if(MyCurrentItem.fontfamily == null || MyCurrentItem.fontfamily == "")
                    {
                        MyCurrentItem.fontfamily = "Times New Roman";
                    }
                    defaultfontfamily = (FontFamily)fc.ConvertFromString(MyCurrentItem.fontfamily);
                    if (MyCurrentItem.backcolor != null)
                    {
                        maselectedcolor = (Color)ColorConverter.ConvertFromString(MyCurrentItem.backcolor);
                    }
                    if (MyCurrentItem.fontcolor != null)
                    {
                        mycolor = (Color)ColorConverter.ConvertFromString(MyCurrentItem.fontcolor);
                    }



                    // An unreadable font style keeps Normal instead of aborting the whole config.
                    try
                    {
                        defaultfontfontstyle = (FontStyle)fd.ConvertFromString(MyCurrentItem.fontstyle);
                    }
                    catch { }

                    // An unrecognized or null alignment keeps the enum's default value, which for
                    // HorizontalAlignment is Left; the vertical default below is Center.
                    HorizontalAlignment myhorizontalalignment = new System.Windows.HorizontalAlignment();
                    switch (MyCurrentItem.alignementhorizontal)
                    {
                        case "Left":
                            myhorizontalalignment = HorizontalAlignment.Left;
                            break;

                        case "Right":
                            myhorizontalalignment = HorizontalAlignment.Right;
                            break;

                        case "Center":
                            myhorizontalalignment = HorizontalAlignment.Center;
                            break;

                        case "Stretch":
                            myhorizontalalignment = HorizontalAlignment.Stretch;
                            break;
                        default:
                            break;
                    }

                    VerticalAlignment myverticalalignment = VerticalAlignment.Center;

                    switch (MyCurrentItem.alignementverticale)
                    {
                        case "Center":
                            myverticalalignment = VerticalAlignment.Center;
                            break;

                        case "Bottom":
                            myverticalalignment = VerticalAlignment.Bottom;
                            break;

                        case "Top":
                            myverticalalignment = VerticalAlignment.Top;
                            break;
                        case "Stretch":
                            myverticalalignment = VerticalAlignment.Stretch;
                            break;

                        default:
                            break;
                    }

                    DevExpress.Xpf.Grid.FixedStyle myfixedalignement = new DevExpress.Xpf.Grid.FixedStyle();

                    switch (MyCurrentItem.fixedalignement)
                    {
                        case "None":
                            myfixedalignement =DevExpress.Xpf.Grid.FixedStyle.None;
                            break;

                        case "Left":
                            myfixedalignement = DevExpress.Xpf.Grid.FixedStyle.Left;
                            break;

                        case "Right":
                            myfixedalignement = DevExpress.Xpf.Grid.FixedStyle.Right;
                            break;
                        default:
                            break;
                    }

                    // Summary type is carried only into the config for decimal columns below;
                    // other columns leave it at its default.
                    DevExpress.Data.SummaryItemType mytype = DevExpress.Data.SummaryItemType.None;
                    switch (MyCurrentItem.typetotalitee)
                    {
                        case "None":
                            mytype = DevExpress.Data.SummaryItemType.None;
                            break;
                        case "Sum":

                            mytype = DevExpress.Data.SummaryItemType.Sum;
                            break;

                        case "Average":
                            mytype = DevExpress.Data.SummaryItemType.Average;
                            break;

                        case "Count":
                            mytype = DevExpress.Data.SummaryItemType.Count;
                            break;

                        case "Max":
                            mytype = DevExpress.Data.SummaryItemType.Max;
                            break;

                        case "Min":
                            mytype = DevExpress.Data.SummaryItemType.Min;
                            break;
                    }

                    Syncfusion.UI.Xaml.Grid.GridLengthUnitType mycolumntype = new Syncfusion.UI.Xaml.Grid.GridLengthUnitType();
                    mycolumntype = Syncfusion.UI.Xaml.Grid.GridLengthUnitType.None;

                    switch (MyCurrentItem.columnSizer)
                    {

                        case "Auto":
                            mycolumntype =  Syncfusion.UI.Xaml.Grid.GridLengthUnitType.Auto;
                            break;
                        case "AutoLastColumnFill":
                            mycolumntype =  Syncfusion.UI.Xaml.Grid.GridLengthUnitType.AutoLastColumnFill;
                            break;
                        case "AutoWithLastColumnFill":
                            mycolumntype =  Syncfusion.UI.Xaml.Grid.GridLengthUnitType.AutoWithLastColumnFill;
                            break;
                        case "None":
                            mycolumntype =  Syncfusion.UI.Xaml.Grid.GridLengthUnitType.None;
                            break;
                        case "SizeToCells":
                            mycolumntype =  Syncfusion.UI.Xaml.Grid.GridLengthUnitType.SizeToCells;
                            break;
                        case "SizeToHeader":
                            mycolumntype =  Syncfusion.UI.Xaml.Grid.GridLengthUnitType.SizeToHeader;
                            break;
                        case "Star":
                            mycolumntype =  Syncfusion.UI.Xaml.Grid.GridLengthUnitType.Star;
                            break;
                    }



                    // A width bound of 0 falls back to the column width; for example, largeur 120
                    // with min 0 and max 300 gives min 120 and max 300.
                    int minwidth = MyCurrentItem.minlargeur;
                    int maxwidth = MyCurrentItem.maxlargeur;
                    if (maxwidth == 0)
                    {
                        maxwidth = MyCurrentItem.largeur;
                    }
                    if (minwidth == 0)
                    {
                        minwidth = MyCurrentItem.largeur;
                    }




                    // Decimal columns, whose coltype is stored by createmasterviewdet as the full
                    // type name, are always right-aligned and also carry the total flag and
                    // summary type.
                    if (MyCurrentItem.coltype == "System.Decimal")
                    {
                        myhorizontalalignment = HorizontalAlignment.Right;
                        itemsconfig.Add(
                        new MasterViewConfig
                        {
                            Nom = MyCurrentItem.libelle,
                            Caption = MyCurrentItem.caption,
                            Largeur = MyCurrentItem.largeur,
                            Fontfamily = defaultfontfamily,
                            Fontsize = MyCurrentItem.fontsize,
                            Gras = MyCurrentItem.isgras,
                            BackColor = maselectedcolor,
                            FontColor = mycolor,
                            Ordree = MyCurrentItem.ordree,
                            ISTotal = MyCurrentItem.istotal,
                            HorizontalAlignment = myhorizontalalignment,
                            VerticalAlignment = myverticalalignment,
                            FixedAlignement = myfixedalignement,
                            SummaryType = mytype,
                            isvisible = MyCurrentItem.visible,
                            ColumnSizer = mycolumntype,
                            MinLargeur = minwidth,
                            MaxLargeur = maxwidth,
                            displayformat = MyCurrentItem.displayformat
                        });
                    }
                    else
                    {
                        // Non-decimal columns keep the parsed alignment and leave ISTotal and
                        // SummaryType at their defaults.
                        itemsconfig.Add(
                       new MasterViewConfig
                       {
                           Nom = MyCurrentItem.libelle,
                           Caption = MyCurrentItem.caption,
                           Largeur = MyCurrentItem.largeur,
                           Fontfamily = defaultfontfamily,
                           Fontsize = MyCurrentItem.fontsize,
                           Gras = MyCurrentItem.isgras,
                           BackColor = maselectedcolor,
                           FontColor = mycolor,
                           Ordree = MyCurrentItem.ordree,
                           HorizontalAlignment = myhorizontalalignment,
                           VerticalAlignment = myverticalalignment,
                           FixedAlignement = myfixedalignement,
                           isvisible = MyCurrentItem.visible,
                           ColumnSizer = mycolumntype,
                           MinLargeur = minwidth,
                           MaxLargeur = maxwidth,
                           displayformat = MyCurrentItem.displayformat

                       });
                    }




                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Persists the visible grid rows and the hidden list in a single transaction: each grid
        /// row is reloaded by id, its displayed fields are copied, and its ordree is set to its
        /// grid index. Rows flagged hidden are moved to the hidden list only after the commit. It
        /// needs Getgriddet to have stored the grid first.
        /// </summary>
        [Command]
        public void SaveDetails()
        {
            try
            {
                if (griddet == null)
                {
                    return;
                }
                if(itemsdets == null)
                {
                    return;
                }
                if(itemsdetsnonvisible == null)
                {
                    return;
                }
                using (var mymodel = new departmentContext())
                {
                    try
                    {
                        mymodel.Database.BeginTransaction();
                        List<masterviewdet> myhiddenrows = new List<masterviewdet>();
                        for (int i = 0; i < griddet.View.Records.Count; i++)
                        {
                            // Grid rows are untracked copies, so each one is loaded again from
                            // this context by masterviewdetid; a missing row makes res null, the
                            // next line throws, and the transaction is rolled back.
                            var myrow = ((Syncfusion.Data.RecordsListBase)griddet.View.Records)[i].Data as masterviewdet;
                            var res = mymodel.masterviewdets.Where(x => x.masterviewdetid == myrow.masterviewdetid).FirstOrDefault();


                            res.caption = myrow.caption;
                            // The saved order is the grid position; for example, grid order [X, Y,
                            // Z] saves ordree 0, 1 and 2.
                            res.ordree = i;
                            res.backcolor = myrow.backcolor;
                            res.fontcolor = myrow.fontcolor;
                            res.fontsize = myrow.fontsize;
                            res.fontfamily = myrow.fontfamily;
                            res.largeur = myrow.largeur;
                            res.alignementhorizontal = myrow.alignementhorizontal;
                            res.alignementverticale = myrow.alignementverticale;
                            res.fixedalignement = myrow.fixedalignement;
                            res.istotal = myrow.istotal;
                            res.columnSizer = myrow.columnSizer;
                            res.minlargeur = myrow.minlargeur;
                            res.maxlargeur = myrow.maxlargeur;
                            res.displayformat = myrow.displayformat;
                            res.visible = myrow.visible;

                            // The row is already tracked by this query, and marking it Modified
                            // makes the update write every column.
                            mymodel.masterviewdets.Attach(res);
                            mymodel.Entry(res).State = Microsoft.EntityFrameworkCore.EntityState.Modified;


                            // A row marked hidden in the grid is collected here and moved to the
                            // hidden list once the save has committed.
                            if (myrow.visible == false)
                            {
                                myhiddenrows.Add(myrow);

                            }




                        }
                        // Columns moved to the hidden list (Masquer des colonnes) are saved hidden.
                        foreach (var myrow in itemsdetsnonvisible)
                        {
                            // Only the visible flag is changed for hidden-list columns; a column
                            // no longer in the database is skipped.
                            var res = mymodel.masterviewdets.Where(x => x.masterviewdetid == myrow.masterviewdetid).FirstOrDefault();
                            if (res != null) res.visible = false;
                        }
                        mymodel.SaveChanges();
                        mymodel.Database.CommitTransaction();
                        // For example, if Y was flagged hidden in the grid, it is appended to the
                        // end of itemsdetsnonvisible and removed from itemsdets.
                        foreach (var myhiddenrow in myhiddenrows)
                        {
                            int myindex = itemsdetsnonvisible.Count;
                            itemsdetsnonvisible.Insert(myindex, myhiddenrow);
                            itemsdets.Remove(myhiddenrow);
                        }
                    }
                    catch (Exception ex)
                    {
                        // After a rollback the method returns before the module layout cache
                        // update below, and the lists keep their on-screen state.
                        mymodel.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;

                    }
                    // The cached module layouts are refreshed once the transaction has committed.
                    mydbinit.UpdateDetMasterview(EntityMasterView.classename, EntityMasterView.masterviewid, mymodel);



                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Fermer()
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Generates or reconciles the column details of the current layout from the module's model
        /// type, then reloads both lists through Afficher. ismiseajoure only controls the busy
        /// flag.
        /// </summary>
        [Command]
        public void createdetails(bool ismiseajoure)
        {
            try
            {
                if (ismiseajoure == true) { IsSplashshow = true; }
                // The model type is looked up first under "Galvalia.Model." and then under
                // "Galvalia." using the module's tablename. If neither name resolves, t stays null
                // and the reflection below throws, which the outer catch reports.
                Type t = Type.GetType("Galvalia.Model." +SelectedModule.tablename);
                if (t == null)
                {
                    t = Type.GetType("Galvalia." + SelectedModule.tablename);
                }
                // Existing details of this layout are read from mycontext; the query is deferred,
                // so the Any() below and each later lookup run their own database query.
                var mydetslist = masterviewdet.GetMasterviewdetInfo(mycontext.masterviewdets).Where(x => x.masterview.masterviewid == EntityMasterView.masterviewid);
                var mydetslistext = mydetslist.Any();
                List<masterviewdet> LsMasterviewdetByTable = new List<masterviewdet>();
                if (mydetslistext==false)
                {
                    // A first-time standard layout is built from reflection: direct properties
                    // become columns first, then each property of a related model type becomes a
                    // column, all hidden and numbered from 1. For example, Id, Name and Client (a
                    // model type with Id and Nom) give Id 1, Name 2, Client.Id 3 and Client.Nom 4.
                    if (EntityMasterView.standard==true)
                    {
                        List<Type> boh = new List<Type>();
                        int currentorder = 1;
                        foreach (var prop1 in t.GetProperties())
                        {
                            Type bh = prop1.PropertyType;
                            // A property whose type name contains "Galvalia.Model" but not
                            // "ObservableCollection" is treated as a related entity and expanded
                            // later; collections and plain types become direct columns.
                            if (bh.ToString().Contains("Galvalia.Model") && !bh.ToString().Contains("ObservableCollection"))
                            {
                                boh.Add(bh);
                            }
                            else
                            {
                                var md = createmasterviewdet(prop1, false,currentorder);
                                currentorder++;
                                LsMasterviewdetByTable.Add(md);
                            }
                        }
                        foreach (Type k in boh)
                        {
                            foreach (var prop in k.GetProperties())
                            {
                                var md = createmasterviewdet(prop, true, currentorder);
                                currentorder++;
                                LsMasterviewdetByTable.Add(md);
                            }
                        }
                        try
                        {
                            // The generated details are added through a fresh context; a failure
                            // is shown and generation stops, but Afficher still runs.
                            using (var ndc = new departmentContext())
                            {
                                foreach (var mymasterviewdet in LsMasterviewdetByTable)
                                {
                                    ndc.masterviewdets.Add(mymasterviewdet);
                                }
                                ndc.SaveChanges();
                            }

                        }
                        catch (Exception ex)
                        {
                            DXMessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        IQueryable<masterviewdet> mydetails = null;
                        // A first-time non-standard layout copies its columns from the chosen
                        // template or, with MyTemplateID 0, from the module's standard layout,
                        // keeping their order, visibility and styling.
                        if (MyTemplateID != 0)
                        {
                            mydetails = masterviewdet.GetMasterviewdetInfo(mycontext.masterviewdets).Where(x => x.masterview.masterviewid == MyTemplateID && x.masterview.classename == SelectedModule.libelle);
                        }
                        else
                        {
                            mydetails = masterviewdet.GetMasterviewdetInfo(mycontext.masterviewdets).Where(x => x.masterview.standard == true && x.masterview.classename == SelectedModule.libelle);
                        }
                        if (mydetails != null)
                        {
                            foreach (var item in mydetails)
                            {
                                var newmd = new masterviewdet
                                {
                                    masterviewid = EntityMasterView.masterviewid,
                                    libelle = item.libelle,
                                    caption = item.caption,
                                    largeur = item.largeur,
                                    fontfamily = item.fontfamily,
                                    fontsize = item.fontsize,
                                    isgras = item.isgras,
                                    fontcolor = item.fontcolor,
                                    backcolor = item.backcolor,
                                    ordree = item.ordree,
                                    coltype = item.coltype,
                                    visible = item.visible,
                                    alignementhorizontal = item.alignementhorizontal,
                                    alignementverticale = item.alignementverticale,
                                    fixedalignement = item.fixedalignement,
                                    fontstyle = item.fontstyle,
                                    isfixed = item.isfixed,
                                    istotal = item.istotal,
                                    typetotalitee = item.typetotalitee
                                };
                                // Copies are added to the long-lived mycontext and saved in one
                                // SaveChanges.
                                mycontext.masterviewdets.Add(newmd);
                            }

                            mycontext.SaveChanges();
                        }
                    }
                }
                else
                {
                    // The layout already has details, so only missing columns are added: direct
                    // ones by property name, related ones by "Type.Property". They are numbered
                    // from 1 among the new columns only, so two missing columns get ordree 1 and
                    // 2.
                    List<Type> boh = new List<Type>();
                    int currentorder = 1;
                    foreach (var prop1 in t.GetProperties())
                    {
                        Type bh = prop1.PropertyType;
                        
                        if (bh.ToString().Contains("Galvalia.Model") && !bh.ToString().Contains("ObservableCollection"))
                        {
                            boh.Add(bh);
                        }
                        else
                        {
                            var mpre = mydetslist.FirstOrDefault(x=>x.libelle==prop1.Name);
                            if(mpre==null)
                            {
                                var md = createmasterviewdet(prop1, false, currentorder);
                                LsMasterviewdetByTable.Add(md);
                                currentorder++;
                            }
                            
                        }
                    }
                    List<int> lldeldet = new List<int>();
                    foreach (Type k in boh)
                    {
                        foreach (var prop in k.GetProperties())
                        {
                            // Related columns are named by the declaring model type, not by the
                            // navigation property, so a Client property's Nom column is
                            // "Client.Nom".
                            string libellecolonne = prop.ReflectedType.Name + "." + prop.Name;

                           
                            var detailsexistants = mydetslist.Where(x => x.libelle == libellecolonne).OrderBy(x => x.masterviewdetid);
                            if(detailsexistants.FirstOrDefault()==null)
                            {
                                var md = createmasterviewdet(prop, true, currentorder);
                                currentorder++;
                                LsMasterviewdetByTable.Add(md);
                            }
                            else
                            {
                                // When a related column appears more than once, every copy with a
                                // null fixedalignement is queued for deletion; for example, with
                                // three copies of which one has a fixedalignement, two are
                                // deleted.
                                if(detailsexistants.Count()>1)
                                {
                                    var idsdoublons = detailsexistants.Where(x=>x.fixedalignement==null).Select(x=>x.masterviewdetid);
                                    if(idsdoublons!=null && idsdoublons.Any())
                                    {
                                        lldeldet.AddRange(idsdoublons.ToList());
                                    }           
                                }
                                
                            }
                            
                        }
                    }
                    try
                    {
                        // A fresh context is opened only when there is something to add or delete,
                        // and both changes go out in one SaveChanges.
                        if(LsMasterviewdetByTable.Count>0 || lldeldet.Count > 0)
                        {
                            using (var ndc = new departmentContext())
                            {
                                if(lldeldet.Count > 0)
                                {
                                    var detailsasupprimer = ndc.masterviewdets.Where(x => lldeldet.Contains(x.masterviewdetid));
                                    ndc.RemoveRange(detailsasupprimer);
                                }
                                
                                foreach (var mymasterviewdet in LsMasterviewdetByTable)
                                {
                                    // Each missing column is added hidden with a width of 100 and
                                    // a White background, copying its name, caption, font, order
                                    // and type from the generated detail.
                                    ndc.masterviewdets.Add(new masterviewdet { masterviewid = EntityMasterView.masterviewid,
                                    libelle = mymasterviewdet.libelle,
                                    caption = mymasterviewdet.caption,
                                    largeur = 100,
                                    fontfamily = mymasterviewdet.fontfamily,
                                    isgras = mymasterviewdet.isgras,
                                    fontcolor = mymasterviewdet.fontcolor,
                                    backcolor = "White",
                                    visible = false,
                                    ordree = mymasterviewdet.ordree,
                                    coltype = mymasterviewdet.coltype
                                    });
                                }
                                ndc.SaveChanges();
                            }

                        }
                        
                    }
                    catch(Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // The lists are reloaded even when a save above failed, and the busy flag is
                // turned off.
                Afficher();
                IsSplashshow = false;
            }
            catch(Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Builds one hidden column detail for the current layout from a property. libelle is the
        /// property name, or "Type.Property" when isFK is true, while caption is always the bare
        /// name. Font settings are copied from the layout, and coltype is the full type name, such
        /// as "System.Decimal", which RemplirMasterConfig tests. After showing an error it returns
        /// null.
        /// </summary>
        private masterviewdet createmasterviewdet(System.Reflection.PropertyInfo prop, bool isFK,int myordree)
        {
            masterviewdet mymasterview = null;
            try
            {
                string mymasterviewtext = prop.Name;
                if (isFK)
                {
                    mymasterviewtext = prop.ReflectedType.Name + "." + prop.Name;
                }
                mymasterview = new masterviewdet
                {
                    masterviewid = EntityMasterView.masterviewid,
                    libelle = mymasterviewtext,
                    caption = prop.Name,
                    largeur = 100,
                    fontfamily = EntityMasterView.fontfamily,
                    isgras = EntityMasterView.isgras,
                    fontcolor = EntityMasterView.fontcolor,
                    backcolor = "White",
                    visible = false,
                    ordree = myordree,
                    coltype = prop.PropertyType.FullName
                };
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            return mymasterview;
        }
    }

}
