/*
 * Edits one masterreport record in a FastReport designer hosted by the view, keeping the report
 * layout as text in the texteformat column. The view passes its DesignerControl to ViewLoaded,
 * which creates a fresh Report, registers a one-item data source under "MasterreportDB", loads any
 * stored layout for an existing record and hooks the designer's Save command and the global save
 * event. Either save path writes the layout with raw SQL on its own short-lived context and then
 * reloads Entity. SaveCore checks libelle uniqueness and, after a new record's first save, can
 * seed the designer from another record's layout.
 */
using System;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.departmentContextDataModel;
using DevExpress.Xpf.Core;
using System.Windows;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Galvalia.Model;
using System.Windows.Forms;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using FastReport.Design.StandardDesigner;
using FastReport;
using FastReport.Utils;
using FastReport.Design;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Single-record view model over the masterreports set keyed by masterreportid; the record
    /// being edited is the base class Entity.
    /// </summary>
    public class masterreportViewModel : SingleObjectViewModel<
    masterreport, int, IdepartmentContextUnitOfWork>
    {
        #region Fields
        /// <summary>
        /// Created lazily by mycontext and used for lookups and the uniqueness checks; the save
        /// handlers open their own departmentContext instead.
        /// </summary>
        private departmentContext _context;
        private DesignerControl DesignerControl;
        /// <summary>
        /// Stays null until ViewLoaded gets a non-null argument, so CurrentReport users such as
        /// SaveCore's finally block depend on that call having run first.
        /// </summary>
        private Report m_FReport = null;

        private string mydescription;
        private masterreport myCurrentItem;
        

        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
        }

        /// <summary>
        /// Each read wraps items_DSources in a new ListCollectionView, so each binding gets its own
        /// current item and sorting.
        /// </summary>
        public ListCollectionView List_DataSoure
        {
            get { return new ListCollectionView(items_DSources); }
        }

        private ObservableCollection<object> items_DSources = new ObservableCollection<object>();

        #endregion
        /// <summary>
        /// Built through ViewModelSource so [Command] methods become bindable commands; a null
        /// factory falls back to UnitOfWorkSource's default in the constructor.
        /// </summary>
        public static masterreportViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
           ViewModelInitInfo parametre = null,
           string docid = null)
        {
            return ViewModelSource.Create(
            () => new masterreportViewModel(unitOfWorkFactory, parametre, docid));
        }

        /// <summary>
        /// Id of an existing masterreport whose layout is copied into a new record after its first
        /// successful save; 0 means no template.
        /// </summary>
        public int MyTemplateID { get; set; }

        protected masterreportViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
            ViewModelInitInfo parametre = null, string docid = null)
            : base((unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory()), x => x.masterreports, x => x.masterreportid)
        {
            // The parameter is applied before Docid is set.
            OnParameterChanged(parametre);
            this.Docid = docid;
            var t = this.IsNew();
            var Test = Entity;
          
          

        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }


        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
                if (obj != null)
                {
                    DesignerControl = obj as DesignerControl;

                    // A new Report on every load replaces whatever the designer held from an
                    // earlier load.
                    m_FReport = new Report();

                    // Config.DesignerSettings is static, so the handler is removed before it is
                    // added and repeated loads attach it once; it is removed again when the screen
                    // closes and only writes when the saved report is this designer's report.
                    Config.DesignerSettings.CustomSaveReport -= DesignerSettings_CustomSaveReport;
                    Config.DesignerSettings.CustomSaveReport += DesignerSettings_CustomSaveReport;
                    ((DesignerCommand)DesignerControl.cmdSave).CustomAction += cmdSave_CustomAction;


                 
                    // A list holding one MyMasterObjectSource instance exposes that type's
                    // properties to the designer as fields of the "MasterreportDB" source.
                    var PropertiesList = new MyMasterObjectSource();
                    var DataSource = new List<MyMasterObjectSource>
                    {
                        PropertiesList
                    };

                    // Data register
                    this.CurrentReport.RegisterData(DataSource, "MasterreportDB");


                    
                    // A new record has no stored layout, and its designer is given the report only
                    // in SaveCore's finally block after the first save.
                    if (!IsNew())
                    {

                        // A null or empty texteformat leaves the blank report created above.
                        if (Entity.texteformat != null && Entity.texteformat != "" )
                        {
                            
                            this.CurrentReport.LoadFromString(Entity.texteformat);
                        }


                        
                        // Assigned after loading so the designer shows the stored layout, and
                        // RefreshLayout redraws it.
                        DesignerControl.Report = this.CurrentReport;
                       
                        DesignerControl.RefreshLayout();
                    }
                   
                      

                    
                }
            }
            catch (Exception e)
            {

                
            }
        }

        protected Report CurrentReport
        {
            get { return m_FReport; }
        }
        
        /// <summary>
        /// Runs on the designer's Save command: serialises the current report to base64 text,
        /// writes it in a transaction, refreshes the matching mycalcul field and reloads Entity;
        /// any failure ends in a message box.
        /// </summary>
        private void cmdSave_CustomAction(object sender, EventArgs e)
        {
            try
            {

                string r = DesignerControl.Report.SaveToStringBase64();

                using (departmentContext dctx = new departmentContext())
                {
                    // Faire la mise à jours 
                   
                    try
                    {
                        dctx.Database.BeginTransaction();
                        // ExecuteSqlRaw turns {0} and {1} into database parameters, so the base64
                        // text is never spliced into the SQL string.
                        dctx.Database.ExecuteSqlRaw("update masterreports set texteformat={0} where masterreportid={1}", r, this.Entity.masterreportid);
                        dctx.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dctx.Database.RollbackTransaction();
                        // Rethrowing sends the error to the outer catch, which skips the mycalcul
                        // updates and the reload.
                        throw;
                       
                    }

                    // The row is reread by libelle to get an entity carrying the new texteformat;
                    // libelle picks the mycalcul field, e.g. "cbl_entete" goes to myetatcbl, while
                    // "cavoir_entete" and any other value leave mycalcul unchanged.
                    if (Entity.libelle == "cfacture_entete")
                    {
                        mycalcul.myetatcfacture = dctx.masterreports.Where(x => x.libelle == Entity.libelle).FirstOrDefault();
                    }
                    else if (Entity.libelle == "cfacture_groupe")
                    {
                        mycalcul.myetatcfacturegroupe = dctx.masterreports.Where(x => x.libelle == Entity.libelle).FirstOrDefault();
                    }
                    else if (Entity.libelle == "cbl_entete")
                    {
                        mycalcul.myetatcbl = dctx.masterreports.Where(x => x.libelle == Entity.libelle).FirstOrDefault();
                    }
                    else if (Entity.libelle == "cbr_entete")
                    {
                        mycalcul.myetatcbr = dctx.masterreports.Where(x => x.libelle == Entity.libelle).FirstOrDefault();
                    }
                    else if (Entity.libelle == "ccommande_entete")
                    {
                        mycalcul.myetatccommande = dctx.masterreports.Where(x => x.libelle == Entity.libelle).FirstOrDefault();
                    }
                    else if (Entity.libelle == "cdevis_entete")
                    {
                        mycalcul.myetatcdevis = dctx.masterreports.Where(x => x.libelle == Entity.libelle).FirstOrDefault();
                    }
                    else if (Entity.libelle == "cavoir_entete")
                    {

                    }
                    else if (Entity.libelle == "cticket_entete")
                    {
                        mycalcul.myetatcticket = dctx.masterreports.Where(x => x.libelle == Entity.libelle).FirstOrDefault();
                        
                    }

                }
                // Reloading brings Entity's texteformat in line with what was just written.
                this.LoadEntityByKey(this.Entity.masterreportid);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);


            }


        }

        /// <summary>
        /// Handles the save event shared by every designer; the guard below drops reports from
        /// other designers. It writes without a transaction and updates no mycalcul field.
        /// </summary>
        private void DesignerSettings_CustomSaveReport(object sender, OpenSaveReportEventArgs e)
        {
            try
            {
                if (DesignerControl == null || e.Report != DesignerControl.Report)
                    return;
                string r = e.Report.SaveToStringBase64();

                using (departmentContext dctx = new departmentContext())
                {

                    dctx.Database.ExecuteSqlRaw("update masterreports set texteformat={0} where masterreportid={1}", r, this.Entity.masterreportid);
                    
                }
                this.LoadEntityByKey(this.Entity.masterreportid);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);


            }

            
        }

        /// <summary>
        /// The static event holds a delegate to this instance, so unhooking it here lets a closed
        /// screen stop receiving saves.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Config.DesignerSettings.CustomSaveReport -= DesignerSettings_CustomSaveReport;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lookup over the masterreports set built by the base class, identified by this property's
        /// own expression.
        /// </summary>
        public IEntitiesViewModel <masterreport> Lookuptemplate
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(
                    x => x.Lookuptemplate,
                    x => x.masterreports
                    );


            }
        }

        #region Commande

       
        [Command]
        public void Getgriddet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Only stores the control; no report is created and no handlers are attached
                    // here.
                    DesignerControl = obj as DesignerControl;
                    
                    
                }
            }
            catch (Exception e)
            {

                
            }
        }
        #endregion
        public ObservableCollection<reporttype> LookUpReportType
        {
         
            get
            {
                // Each read queries reporttypes again through the shared context and returns a new
                // collection.
                return new ObservableCollection<reporttype>(mycontext.reporttypes);

            }
          
        }

        /// <summary>
        /// Validates libelle, calls the base save, then for a successfully saved new record
        /// attaches the report to the designer, optionally loaded from the MyTemplateID template.
        /// </summary>
        protected override bool SaveCore()
        {

            bool t = false;
            bool isnew = true;

            try
            {
                
                
                if (this.Entity.libelle.ToString() == "")
                {
                    System.Windows.MessageBox.Show("libelle non valide ","erreur");

                }

                // Captured before base.SaveCore, because afterwards the entity is no longer new
                // and the finally block needs the pre-save state.
                isnew = this.IsNew();
                if (isnew == true)
                {
                    // A new record must not reuse any existing libelle and is not saved if it does;
                    // the record itself is excluded when it is edited, where the check only warns.
                    if (mycontext.masterreports.Where(x => x.libelle == Entity.libelle).FirstOrDefault() != null)
                    {
                        System.Windows.MessageBox.Show("Libelle Existe Déja ", "Erreur");
                        return false;
                    }
                    
                }
                else
                {
                    if (mycontext.masterreports.Where(x => (x.libelle == Entity.libelle) && (x.masterreportid != Entity.masterreportid)).FirstOrDefault() != null)
                    {
                        System.Windows.MessageBox.Show("Libelle Existe Déja ", "Erreur");
                    }
                    

                }



                
                // The finally block reads t, so it must hold the base save's result before
                // returning.
                t = base.SaveCore();
                return t;


                

            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);
                return false;
            }
            finally
            {
                // The finally block also runs on the return false paths, but t is false there;
                // e.g. a duplicate libelle on a new record returns false and leaves the designer
                // untouched.
                if ((t == true) && (isnew == true))
                {
                    if (MyTemplateID != 0)
                    { 
                        // The template row is found by id and its texteformat is loaded into the
                        // report that is then given to the designer.
                        this.CurrentReport.LoadFromString(mycontext.masterreports.Where
                        (x => x.masterreportid == MyTemplateID).FirstOrDefault().texteformat);
                    }
                  

                    DesignerControl.Report = this.CurrentReport;
                    

                    DesignerControl.RefreshLayout();
                }
            }
        }
        public void SetDataSource()
        {
           
        }

        public string Mydescription
        {
            get { return mydescription; }
            set
            {
                if (mydescription != value)
                {
                    mydescription = value;

                }
                // Raised on every assignment, even when the value is unchanged.
                this.RaisePropertyChanged(x => x.Mydescription);
            }
        }

      



        /// <summary>
        /// Setting a non-null item copies its description into Mydescription; setting null keeps
        /// the previous description.
        /// </summary>
        public masterreport MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                if (myCurrentItem != null)
                {
                   

                    Mydescription = myCurrentItem.description;

                }
            }
        }

    }
}
