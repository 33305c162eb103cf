/*
 * Builds a sales document detail panel entirely in code: a row of inputs for reference, code,
 * product lookup and description, a toolbar row of buttons and two text blocks, and a grid with a
 * table view, stacked vertically. The constructor stores the host control, an outside data
 * context, a document type number and the document entity, then maps the type number to a view
 * class name and hooks the Loaded event. Two checks read the entity and the detail lines: one
 * returns a refusal message before lines are added, the other tells whether any line came from an
 * origin document.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using Galvalia.Model;
using Galvalia.ViewModels;
using Syncfusion.Data;
using DevExpress.Xpf.LayoutControl;
using System.Net.Http.Json;
using Microsoft.VisualBasic;



namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour frameDetventegrid.xaml
    /// </summary>
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {
    
        private departmentContext _context;
        protected departmentContext mycontext
        {
        // Creates the context on first read, so later reads share one instance until the setter
        // replaces it.
        get => _context ?? (_context = new departmentContext());
        set
        {
            _context = value;
            RaisePropertyChanged("mycontext");
        }
        }
  
        /// <summary>
        /// Declared dynamic, so members such as Entity.totalqte are resolved only at run time.
        /// </summary>
        dynamic MyDataContext;
        UserControl MyUserControl;
    
        public event PropertyChangedEventHandler? PropertyChanged;

        internal DevExpress.Xpf.LayoutControl.LayoutGroup dynamicInputPanel;
        internal DevExpress.Xpf.Core.SimpleButton btsearch;
        internal DevExpress.Xpf.LayoutControl.LayoutItem lb_reference;
        internal DevExpress.Xpf.Editors.TextEdit txtreference;
        internal DevExpress.Xpf.LayoutControl.LayoutItem lb_code;
        internal DevExpress.Xpf.Editors.TextEdit txtcode;
        internal DevExpress.Xpf.LayoutControl.LayoutItem lb_libelle;
        internal DevExpress.Xpf.Grid.LookUp.LookUpEdit lookproduct;
        internal DevExpress.Xpf.LayoutControl.LayoutItem lb_description;
        internal DevExpress.Xpf.Editors.ButtonEdit txtdescription;
        internal DevExpress.Xpf.LayoutControl.LayoutGroup lgjournal;
        internal DevExpress.Xpf.Core.SimpleButton btconfig;
        internal DevExpress.Xpf.Core.SimpleButton btdelete;
        internal DevExpress.Xpf.Core.SimpleButton btup;
        internal DevExpress.Xpf.Core.SimpleButton btdownrow;
        internal DevExpress.Xpf.Core.SimpleButton btaddrow0;
        internal System.Windows.Controls.TextBlock txtjournal;
        internal System.Windows.Controls.TextBlock txtjournal2;
        internal DevExpress.Xpf.Core.SimpleButton btshowjournal;
        internal DevExpress.Xpf.Grid.GridControl griddet;
        internal DevExpress.Xpf.Grid.TableView gridview;
        internal DevExpress.Xpf.Bars.BarButtonItem brupcolor;

        /// <summary>
        /// The three groups are added to the vertical root in order, so the input row sits above
        /// the toolbar and the grid sits at the bottom; the color item goes into the grid's row
        /// cell context menu.
        /// </summary>
        private void InitializeComponent()
        {
            DevExpress.Xpf.LayoutControl.LayoutControl root = new DevExpress.Xpf.LayoutControl.LayoutControl();
            root.Orientation = System.Windows.Controls.Orientation.Vertical;

            dynamicInputPanel = new DevExpress.Xpf.LayoutControl.LayoutGroup();
            dynamicInputPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            btsearch = new DevExpress.Xpf.Core.SimpleButton();
            dynamicInputPanel.Children.Add(btsearch);

            txtreference = new DevExpress.Xpf.Editors.TextEdit();
            lb_reference = new DevExpress.Xpf.LayoutControl.LayoutItem();
            lb_reference.Label = "Référence";
            lb_reference.Content = txtreference;
            dynamicInputPanel.Children.Add(lb_reference);

            txtcode = new DevExpress.Xpf.Editors.TextEdit();
            lb_code = new DevExpress.Xpf.LayoutControl.LayoutItem();
            lb_code.Label = "Code";
            lb_code.Content = txtcode;
            dynamicInputPanel.Children.Add(lb_code);

            lookproduct = new DevExpress.Xpf.Grid.LookUp.LookUpEdit();
            lb_libelle = new DevExpress.Xpf.LayoutControl.LayoutItem();
            lb_libelle.Label = "Libellé";
            lb_libelle.Content = lookproduct;
            dynamicInputPanel.Children.Add(lb_libelle);

            txtdescription = new DevExpress.Xpf.Editors.ButtonEdit();
            lb_description = new DevExpress.Xpf.LayoutControl.LayoutItem();
            lb_description.Label = "Description";
            lb_description.Content = txtdescription;
            dynamicInputPanel.Children.Add(lb_description);

            root.Children.Add(dynamicInputPanel);

            lgjournal = new DevExpress.Xpf.LayoutControl.LayoutGroup();
            lgjournal.Orientation = System.Windows.Controls.Orientation.Horizontal;
            btconfig = new DevExpress.Xpf.Core.SimpleButton();
            lgjournal.Children.Add(btconfig);
            btdelete = new DevExpress.Xpf.Core.SimpleButton();
            lgjournal.Children.Add(btdelete);
            btup = new DevExpress.Xpf.Core.SimpleButton();
            lgjournal.Children.Add(btup);
            btdownrow = new DevExpress.Xpf.Core.SimpleButton();
            lgjournal.Children.Add(btdownrow);
            btaddrow0 = new DevExpress.Xpf.Core.SimpleButton();
            lgjournal.Children.Add(btaddrow0);
            txtjournal = new System.Windows.Controls.TextBlock();
            lgjournal.Children.Add(txtjournal);
            txtjournal2 = new System.Windows.Controls.TextBlock();
            lgjournal.Children.Add(txtjournal2);
            btshowjournal = new DevExpress.Xpf.Core.SimpleButton();
            lgjournal.Children.Add(btshowjournal);

            root.Children.Add(lgjournal);

            gridview = new DevExpress.Xpf.Grid.TableView();
            brupcolor = new DevExpress.Xpf.Bars.BarButtonItem();
            gridview.RowCellMenuCustomizations.Add(brupcolor);
            griddet = new DevExpress.Xpf.Grid.GridControl();
            griddet.View = gridview;

            root.Children.Add(griddet);

            Content = root;
        }

        void RaisePropertyChanged(string propertyName)
        {
            
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
            
        }
        public framedetvente(UserControl _uu, object myDataContext,int _typeid,object _entity)
        {
           
            try
            {
                InitializeComponent();
            // Pointing DataContext at the control itself makes bindings resolve against this
            // class's properties, not against the passed data context.
            this.DataContext = this;    
            MyDataContext = myDataContext;
                MyUserControl = _uu;
                Mytypeid = _typeid;
                Entity = _entity;
                // Each type number picks one view class name, for example 3 gives
                // "cfacturewindowView"; a number outside 0 to 6 leaves libclassename unchanged.
                switch (Mytypeid)
                {
                    case 0://sales 
                        libclassename = "cdeviswindowView"; break;
                        
                    case 1:
                        libclassename = "ccommandewindowView";break;
                        
                    case 2:
                        libclassename = "cblwindowView"; break;
                        
                    case 3:
                        libclassename = "cfacturewindowView";break;
                        
                    case 4:
                        libclassename = "cticketwindowView";break;
                    case 5:
                        libclassename = "cbrwindowView"; break;
                    case 6:
                        libclassename = "cavoirwindowView"; break;
                        


                }
                Loaded += UserControl_Loaded;
                // Entity is dynamic, so a missing siteid member throws at run time and the catch
                // below absorbs it.
                Mysiteid = Entity.siteid;
            }
            catch (Exception t)
            {

            }
           


        }

        private int Mytypeid { get; set; }
        private dynamic Entity { get; set; }
        public bool IsLoading { get { return _isLoading; } set { _isLoading = value; RaisePropertyChanged("IsLoading"); } }

       /// <summary>
       /// Returns the first matching refusal message, in the order empty document, transferred,
       /// then payment already assigned; an empty string means lines may be added, and any
       /// exception while reading the entity gives "Ajout non autorisé".
       /// </summary>
       private string  verifaddindoc()
        {
            
            try
            {
                if (!Isedit == true)
                {

                    return "Document Vide";
                }
                // Types 3 and 6, the invoice and credit note names in the constructor's switch,
                // are exempt from the transferred check.
                if (Mytypeid != 3 && Mytypeid != 6 && Entity.transfere)
                {
                    return "Document transferé";
                }
                // Refuses only when the user right is set and the document has both a positive
                // deposit and a positive total quantity.
                if ( mydbinit.CurrentUserdroit.notupdatedocregle == true && Entity.acompte > 0 && Entity.totalqte > 0)
                {
                    return "Operation Réfusé,Reglement affecté ! ";
                }
            }
            catch (Exception y)
            {

                return "Ajout non autorisé";
            }

            return "";
        }

        private bool _Showtarif1 =true;
        private bool _Showtarif2 = true;
        /// <summary>
        /// Starts from the current site and is replaced by the entity's site in the constructor.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
       
        private List<LayoutItem> layoutItems = new List<LayoutItem>();
        private bool _isLoading;
        private client _selectedclient;
        private long? _Myproduitid;

        private ObservableCollection<produitsview> _LookUpproduits;

      
        
        private bool iscurentpromo;

        modepiece selectedmode;
        int mymodeid ;
        long myclientid ;
        produitsview _SelectedProduct;

        bool currentcalcrow0;
        /// <summary>
        /// True only in edit mode when some line has a non-empty docorigine1 or docorigine4 and the
        /// data context's entity has a total quantity above zero; any exception gives false.
        /// </summary>
        bool getisdocbl()
        {
            try
            {
                Detailvente detailvente;
                if (Listedets != null && Isedit == true)
                {
                    detailvente = Listedets.Where(x => (x.docorigine1 != null && x.docorigine1 != "") || (x.docorigine4 != null && x.docorigine4 != "")).FirstOrDefault();
                    return detailvente != null && MyDataContext.Entity.totalqte > 0;


                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {

                return false;
            }

        }

        Window wdd;

        private ObservableCollection<Detailvente> _Listedets;

        private bool isgridloaded;
        private bool istextboxcreate;
        private string _Mytxtjournal;
        private string _Mytxtjournal2;
    }
}
