/*
 * Backs a WPF detail-lines control for a document, built from the caller's control, data context,
 * document entity and a numeric type. The constructor picks a class name string from the type and
 * reads the site id from the entity. verifaddindoc and getisdobonsortie then check the entity, the
 * type and the detail lines to decide whether lines may be added and whether any line has an
 * origin reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Galvalia.Model;
using System.ComponentModel;
using System.Media;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Mvvm.Native;
using System.Collections.ObjectModel;
using Microsoft.CSharp.RuntimeBinder;

namespace Galvalia.Views
{
    public partial class framedetachat : UserControl,INotifyPropertyChanged
    {
        private departmentContext _context;
        private dynamic MyDataContext;
        private UserControl MyUserControl;
        private bool _isLoading = false;
        protected departmentContext mycontext
        {
            // Creates the context on the first read and reuses it afterwards; only the setter
            // raises PropertyChanged.
            get => (_context = _context ?? new departmentContext());
            set { _context = value; RaisePropertyChanged(nameof(mycontext)); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private client _selectedclient = null;
        private long? _Myproduitid;
        private ObservableCollection<produitsview> _LookUpproduits;
        private bool iscurentpromo = false;
        private modepiece selectedmode;
        private int mymodeid = 0;
        private long myclientid = 0;
        private long myfournisseurid = 0;
        private produitsview _SelectedProduct;
        private int Mytypeid { get; set; }
        private dynamic Entity {get; set; }
        private bool currentcalcrow0 = false;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private Window wdd;
        private ObservableCollection<Detailvente> _Listedets;
        private bool isgridloaded = false;
        /// <summary>
        /// Starts as the global site id; the constructor then assigns Mysiteid from the entity's
        /// siteid.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        private List<LayoutItem> layoutItems = new List<LayoutItem>();
        public framedetachat(UserControl _uu, object myDataContext,int _typeid,object _entity)
        {
            // Any exception here ends construction silently, including a binder error from the
            // dynamic entity, so every step after the failing line is skipped.
            try { 
            InitializeComponent();
            this.DataContext = this;
            MyDataContext = myDataContext;
            MyUserControl = _uu;
            Mytypeid = _typeid;
            Entity = _entity;
            // Types 4, 5 and 6 have no case, so libclassename keeps its prior value for them.
            switch (Mytypeid)
            {
                case 0:
                    libclassename = "fdeviswindowView";
                    break;
                case 1:
                    libclassename = "fcommandewindowView";
                    break;
                case 2:
                    libclassename = "fblwindowView";
                    break;
                case 3:
                    libclassename = "ffacturewindowView";
                    break;
                case 7:
                    libclassename = "bonsortiewindowView";
                    break;
                case 8:
                    libclassename = "bonentreewindowView";
                    break;
            }
            Loaded += UserControl_Loaded;
            Mysiteid = Entity.siteid;
            }
            catch (Exception)
            {
            }
        }
        public bool IsLoading
            {
                get => _isLoading; 
                set { _isLoading = value; RaisePropertyChanged(nameof(IsLoading)); }
            }

        /// <summary>
        /// Returns the first refusal message that matches, or an empty string when adding is
        /// allowed. For example, type 2 with transfere true returns "Document transferé" before the
        /// payment rule is checked.
        /// </summary>
        private string verifaddindoc()
        {
            try
            {
                if (!(Isedit)) { return "Document Vide"; }
                if (Mytypeid < 3 && Entity.transfere) { return "Document transferé"; }
                // Only types below 7 are checked, so types 7 and 8 skip this rule. All three
                // conditions must hold: the user right, acompte above 0 and totalqte above 0.
                if (Mytypeid < 7 && mydbinit.CurrentUserdroit.notupdatedocregle && Entity.acompte > 0 && Entity.totalqte > 0) {return "Operation Réfusé,Reglement affecté ! "; }
            }
            catch (Exception) { return "Ajout non autorisé";}
            return "";
        }
        private string _Mytxtjournal;
        private string _Mytxtjournal2;

        bool istextboxcreate = false;
        private bool getisdobonsortie()
        {
            try
            {
                if (Listedets == null || !(Isedit)) { return false; }
                // A line counts when docorigine1 or docorigine4 is neither null nor empty.
                var onefinded = Listedets.Where(x => (x.docorigine1 != null && x.docorigine1 != "") || (x.docorigine4 != null && x.docorigine4 != "")).FirstOrDefault();
                // Reads totalqte from the caller's data context entity, not from Entity. One
                // origin-linked line with totalqte 0 still returns false.
                return (onefinded != null) && (MyDataContext.Entity.totalqte > 0);
            }
            catch (Exception)
            {
                return false;

            }
        }
    }
}
