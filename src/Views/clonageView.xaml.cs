/*
 * A WPF window for cloning documents that is its own data context, exposing bindable properties
 * that raise PropertyChanged through one shared helper. The constructor fills the list of eight
 * clonable document types, then reads an optional dictionary that can override the site ids and
 * name the source document type and id, and finally selects the first ComboAV entry. A grid
 * selection handler recomputes the quantity, net HT and net TTC totals from the selected detail
 * rows and notifies the view. A departmentContext is created lazily on the first read of
 * mycontext.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

using Galvalia.Model;
using Galvalia.ViewModels;

using Syncfusion.UI.Xaml.Grid;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour clonageView.xaml
    /// </summary>
    public partial class clonageView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Creates a departmentContext on the first read if none was set, so later reads return
        /// that same instance until the setter replaces it.
        /// </summary>
        protected departmentContext mycontext
        {
            set { _context = value;RaisePropertyChanged("mycontext"); }
            get { return _context ?? (_context = new departmentContext()); }
        }
        departmentContext _context;

        public long Myclientid
        {
            get { return _Myclientid; }
            set { _Myclientid = value;RaisePropertyChanged("Myclientid"); }
        }
        private long _Myclientid;
        
        public long Mydocumentid{
            get { return _mydocumentid; }
            set { _mydocumentid = value;RaisePropertyChanged("Mydocumentid"); }
        }
 
        private long _mydocumentid;
        
        public string MyTypedocument
        {
            get { return _mytypedocument; }
            set { _mytypedocument = value;RaisePropertyChanged("MyTypedocument"); }
        }
       
        private string _mytypedocument;
        
        public string comboAVitem { get; set; }
       
        /// <summary>
        /// Assigning the same reference again is skipped, so no notification is raised for it.
        /// </summary>
        public clonageView.cltfrs frsclt
        {
            get { return myfrsclt; }
            set
            {
                if (myfrsclt == value) return;
                myfrsclt = value;
                RaisePropertyChanged("frsclt");
            }
        }
        /// <summary>
        /// Uses the same reference check as frsclt before raising its notification.
        /// </summary>
        public ObservableCollection<TypeDocumentclon> typecol
        {
            get { return mytypecol; }
            set
            {
                if (mytypecol == value) return;
                mytypecol = value;
                RaisePropertyChanged("typecol");
            }
        }
      
        /// <summary>
        /// Unlike frsclt and typecol, this setter raises a notification even when the same list is
        /// assigned again.
        /// </summary>
        public List<clonageView.cltfrs> lstfrsclt { get { return _lstfrsclt; } set { _lstfrsclt = value;RaisePropertyChanged("lstfrsclt"); } }
        private clonageView.cltfrs myfrsclt;
 
        private ObservableCollection<TypeDocumentclon> mytypecol;
        private List<clonageView.cltfrs> _lstfrsclt;

        public ObservableCollection<Galvalia.ViewModels.TypeDocumentclon> MyTypeclon
        {
            get { return _mytypeclon; }
            set{_mytypeclon=value;RaisePropertyChanged("MyTypeclon");}
        }
        private ObservableCollection<Galvalia.ViewModels.TypeDocumentclon> _mytypeclon;
        
        public ObservableCollection<Galvalia.ViewModels.MyDocumentInfo> ViewDocumentInfo
        {
            get { return _ViewDocumentInfo; }
            set{_ViewDocumentInfo=value;RaisePropertyChanged("ViewDocumentInfo");}
        }

        /// <summary>
        /// Each read wraps itemDocumentInfodet in a fresh ListCollectionView, so sorting or
        /// filtering set on one view is not kept by the next read, and no change notification is
        /// raised for this property.
        /// </summary>
        public ListCollectionView ViewDocumentInfodet
        {
            get
            {
                return new ListCollectionView(itemDocumentInfodet);
            }
        }
       
        private ObservableCollection<Galvalia.ViewModels.MyDocumentInfo> _ViewDocumentInfo;
       
        public ObservableCollection<object> _selecteddocumentinfo ;
        public string TileDocument { get; set; }
        public bool ShowClient { get; set; }
        public bool Showregroupement { get; set; }
        public ObservableCollection<object> Selecteddocumentinfo
        {
            get
            {
                return _selecteddocumentinfo;
            }
            set
            {
                // Reassigning the same collection is ignored; a new one clears TileDocument, which
                // as an auto-property raises no notification of its own.
                if (_selecteddocumentinfo == value) return;
                _selecteddocumentinfo = value;
                TileDocument = "";
                RaisePropertyChanged("Selecteddocumentinfo");
            }
        }
        /// <summary>
        /// Plain auto-properties: onSelectionChanged raises their notifications itself after
        /// summing.
        /// </summary>
        public decimal TotalQte { get; set; }
        public decimal TotalHT { get; set; }
        public decimal TotalTTC { get; set; }

        public ObservableCollection<object> Selecteddocumentinfodet { get; set; }

        private ObservableCollection<Galvalia.ViewModels.MyDocumentInfo> itemDocumentInfo = new ObservableCollection<Galvalia.ViewModels.MyDocumentInfo>();
 
       
        public Galvalia.Model.MyDocumentInfodet myCurrentItem;
        public Galvalia.Model.MyDocumentInfodet MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }
        
        public Galvalia.ViewModels.TypeDocumentclon _selectedTypeClon;
        private ObservableCollection<Galvalia.Model.MyDocumentInfodet> _itemDocumentInfodet = new ObservableCollection<Galvalia.Model.MyDocumentInfodet>();
        private bool _Ischecked;
        
        /// <summary>
        /// A null grid leaves the totals untouched. Example: two selected rows with qte 3 and 5
        /// give TotalQte 8, and TotalHT and TotalTTC add up totalhtnet and totalttcnet the same
        /// way.
        /// </summary>
        [Command]
        public void onSelectionChanged(SfDataGrid obj)
        {
            if (obj != null)
            {
                try
                {
                    // All three totals are reset on every selection change, then summed from
                    // the selected rows.
                    TotalQte = 0;TotalHT = 0; TotalTTC=0;
                    var temp = obj;
                    // Stores the grid's SelectedItems reference in Selecteddocumentinfodet, which
                    // raises no change notification.
                    Selecteddocumentinfodet = temp.SelectedItems;
                    foreach (var x in Selecteddocumentinfodet)
                    {
                        // A selected row that is not a MyDocumentInfodet gives null, and reading
                        // qte then throws. The empty catch below swallows this, so the totals keep
                        // their partial sums and no change notification is raised.
                        var selectedrow=x as Model.MyDocumentInfodet;
                        TotalQte += selectedrow.qte;
                        TotalHT += selectedrow.totalhtnet;
                        TotalTTC += selectedrow.totalttcnet;
                    }
                    // Notifications are raised only after the loop completes, so the view receives
                    // the three totals together.
                    RaisePropertyChanged("TotalQte");
                    RaisePropertyChanged("TotalHT");
                    RaisePropertyChanged("TotalTTC");
                }
                catch (System.Exception)
                {
                }
            }
        }
        
        private List<Galvalia.Model.MyDocumentInfodet> _lstMyDocumentInfodet;
        /// <summary>
        /// Source for ViewDocumentInfodet; replacing it raises a notification under this name only,
        /// not under ViewDocumentInfodet.
        /// </summary>
        public ObservableCollection<Galvalia.Model.MyDocumentInfodet> itemDocumentInfodet
        {
            get { return _itemDocumentInfodet; }
            set { _itemDocumentInfodet = value;RaisePropertyChanged("itemDocumentInfodet"); }
        }
        public int Mysiteid { get; set; }
        public int Mysite2id { get; set; }

        public bool IsBusy { get; set; }

        /// <summary>
        /// dc may be null; the siteid and site2id keys must hold boxed int values and any other key
        /// a boxed long, since the unboxing casts throw otherwise and the catch below shows the
        /// message.
        /// </summary>
        public clonageView(Dictionary<string,object> dc)
        {
            try
            {
                // InitializeComponent must run first so that named elements such as ComboAV exist
                // before they are used.
                InitializeComponent();
                // The window is its own data context, so XAML bindings resolve against the
                // properties declared here.
                this.DataContext = this;
                // Default site id, which a siteid entry in dc overrides.
                Mysiteid = mydbinit.mysite.siteid;

                // Type ids run from 1 to 8, and the list is rebuilt for each window.
                MyTypeclon = new ObservableCollection<TypeDocumentclon>();
                MyTypeclon.Add(new TypeDocumentclon() {id = 1, libelle = "Facture" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 2, libelle = "Bon de Livraison" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 3, libelle = "Devis" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 4, libelle = "Bon de commande" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 5, libelle = "Bon Transfert" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 6, libelle = "BL Transport" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 7, libelle = "Retour" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 8, libelle = "Avoir" });
                
                RaisePropertyChanged("MyTypeclon");
                
                if (dc != null)
                {
                    foreach (var c in dc)
                    {
                        if (c.Key == "siteid")
                        {
                            Mysiteid = (int) c.Value;
                        }
                        else if (c.Key == "site2id")
                        {
                            Mysite2id = (int)c.Value;
                        }
                        else
                        {
                            // Any other key names the source document type, and its value is the
                            // document id; with several such keys, the last one enumerated wins.
                            MyTypedocument = c.Key;
                            Mydocumentid = (long)c.Value;
                        }
                    }
                }
                // comboAVitem is an auto-property, so its notification is raised by hand after the
                // first ComboAV entry is selected.
                ComboAV.SelectedIndex = 0;
                comboAVitem = "Vente";
                RaisePropertyChanged("comboAVitem");

                
            }
            catch (Exception e)
            {
                // Any failure during construction is reported in a message box, and the
                // constructor still completes, leaving whatever state was set before the failure.
                DXMessageBox.Show(e.Message);
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // The handler is checked for null, so raising with no subscribers does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Closes the window; this handler writes no state back.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Mywindow_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
