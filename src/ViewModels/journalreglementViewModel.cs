/*
 * Holds the state behind a payment journal screen. It keeps a date range, a fixed list of seven
 * document-type entries, the current document type and id, and grid selection state. Setparams
 * loads the document type and id from a dictionary. onSelectionChanged is bound as a command; it
 * sums quantity and net totals over an SfDataGrid's selected rows and then announces the three
 * totals. The entity context is created lazily on the first read of mycontext.
 */
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;

namespace Galvalia.ViewModels
{
    public partial class journalreglementViewModel : ViewModelBase
    {
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        Model.departmentContext _context;
        protected Model.departmentContext mycontext
        {
            get
            {
                // The context is built on first read and reused after that. Setting mycontext to
                // null makes the next read build a fresh one.
                return _context ?? (_context = new Model.departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        long _mydocumentid;
        public long Mydocumentid
        {
            get
            {
                return _mydocumentid;
            }
            set
            {
                _mydocumentid = value;
                RaisePropertyChanged("Mydocumentid");
            }
        }
        string _mytypedocument;
        public string MyTypedocument
        {
            get
            {
                return _mytypedocument;
            }
            set
            {
                _mytypedocument = value;
                RaisePropertyChanged("MyTypedocument");
            }
        }
        ObservableCollection<TypeReglementDoc> _mytypedoc;
        public ObservableCollection<TypeReglementDoc> MyTypedoc
        {
            get
            {
                return _mytypedoc;
            }
            set
            {
                _mytypedoc = value;
                RaisePropertyChanged("MyTypedoc");
            }
        }

        ObservableCollection<MyDocumentInfo> itemDocumentInfo = new ObservableCollection<MyDocumentInfo>();
        ObservableCollection<MyDocumentInfo> _ViewDocumentInfo;
        public ObservableCollection<MyDocumentInfo> ViewDocumentInfo
        {
            get
            {
                return _ViewDocumentInfo;
            }
            set
            {
                _ViewDocumentInfo = value;
                RaisePropertyChanged("ViewDocumentInfo");
            }
        }
        public ListCollectionView ViewDocumentInfodet
        {
            get
            {
                // Each read wraps the current itemReglementInfo collection in a new view.
                // Replacing that collection raises a notification only for itemReglementInfo, so
                // bindings to this property are not told of the change.
                return new ListCollectionView(itemReglementInfo);
            }
        }
        ObservableCollection<MyDocumentReglementInfo> _itemReglement = new ObservableCollection<MyDocumentReglementInfo>();
        public ObservableCollection<MyDocumentReglementInfo> itemReglementInfo
        {
            get
            {
                return _itemReglement;
            }
            set
            {
                _itemReglement = value;
                RaisePropertyChanged("itemReglementInfo");
            }
        }
         
        /// <summary>
        /// Each entry's key becomes MyTypedocument and its value becomes Mydocumentid, so with
        /// several entries the last one wins. An empty dictionary leaves both unchanged. A value
        /// that is not a boxed long, such as a boxed int, fails the unboxing cast. The message box
        /// then shows the error, and entries handled before it stay applied.
        /// </summary>
        public void Setparams(Dictionary<string, object> parametres)
        {
            try
            {
                foreach (var item in parametres)
                {
                    this.MyTypedocument = item.Key;
                    this.Mydocumentid = (long)item.Value;
                }
            }
            catch (Exception excp)
            {
                DXMessageBox.Show(excp.Message);
            }
        }

        public journalreglementViewModel()
        {
            try
            {
                MyTypedoc = new ObservableCollection<TypeReglementDoc>();
                // The typeid values repeat between the sale and purchase entries: ids 1 and 5
                // share 0, ids 3 and 6 share 2, and ids 4 and 7 share 3. Only id tells these
                // entries apart.
                MyTypedoc.Add(new TypeReglementDoc() { id = 1, libelle = "Facture Vente",typeid=0 });
                MyTypedoc.Add(new TypeReglementDoc() { id = 2, libelle = "Ticket",typeid=1 });
                MyTypedoc.Add(new TypeReglementDoc() { id = 3, libelle = "Bon de Livraison", typeid = 2 });
                MyTypedoc.Add(new TypeReglementDoc() { id = 4, libelle = "Bon de commande", typeid = 3 });

                MyTypedoc.Add(new TypeReglementDoc() { id = 5, libelle = "Facture Achat", typeid = 0 });
                MyTypedoc.Add(new TypeReglementDoc() { id = 6, libelle = "Bon de Reception", typeid = 2 });
                MyTypedoc.Add(new TypeReglementDoc() { id = 7, libelle = "Commande Achat", typeid = 3 });

                // Both bounds start at the current date and time, so they include the time of day.
                this.datedebut = System.DateTime.Now;
                this.datefin = System.DateTime.Now;
            }
            catch (Exception excp)
            {
                DXMessageBox.Show(excp.Message);
            }
            
        }

         
         
        public string TileDocument { get; set; }
        public bool ShowClient { get; set; }
        public ObservableCollection<object> _selecteddocumentinfo;
        public ObservableCollection<object> Selecteddocumentinfo
        {
            get
            {
                return _selecteddocumentinfo;
            }
            set
            {
                // Assigning the same collection instance returns early. Any new instance clears
                // TileDocument, which is a plain auto-property and raises no notification of its
                // own.
                if (_selecteddocumentinfo == value)
                    return;
                _selecteddocumentinfo = value;
                TileDocument = "";
                RaisePropertyChanged("Selecteddocumentinfo");

            }
        }
        /// <summary>
        /// These totals raise no change notification when set. onSelectionChanged announces
        /// TotalQte, TotalHT and TotalTTC by hand after summing them.
        /// </summary>
        public decimal Resteapaye { get; set; }
        public decimal TotalHT { get; set; }
        public decimal TotalTTC { get; set; }
        public decimal TotalQte { get; set; }
        public ObservableCollection<object> Selecteddocumentinfodet { get; set; }
        public MyDocumentInfodet myCurrentItem;
        public MyDocumentInfodet MyCurrentItem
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
                RaisePropertyChanged("MyCurrentItem");
            }
        }

        ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
        public TypeReglementDoc _selectedTypeDoc;
        Model.client _SelectedClient;
        ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        Model.fournisseur _SelectedFournisseur;

        /// <summary>
        /// Exposed as a command. A null grid leaves the totals untouched. Otherwise the totals
        /// restart at zero and add each selected row. For example, two rows with qte 2 and 3 and
        /// totalhtnet 10 and 15 give TotalQte 5 and TotalHT 25. A selected item that is not a
        /// MyDocumentInfodet becomes null through the as cast, so reading qte throws. The empty
        /// catch then leaves partial sums without notifications.
        /// </summary>
        [Command]
        public void onSelectionChanged(SfDataGrid obj)
        {
            if (obj != null)
            {
                try
                {
                    TotalQte = 0;
                    TotalHT = 0;
                    TotalTTC = 0;
                    var aa = obj;
                    // This stores a reference to the grid's own SelectedItems collection, and no
                    // change notification is raised for it.
                    Selecteddocumentinfodet = aa.SelectedItems;
                    foreach(var ii in Selecteddocumentinfodet)
                    {
                        MyDocumentInfodet item = ii as MyDocumentInfodet;
                        TotalQte += item.qte;
                        TotalHT += item.totalhtnet;
                        TotalTTC += item.totalttcnet;
                    }
                    RaisePropertyChanged("TotalQte");
                    RaisePropertyChanged("TotalHT");
                    RaisePropertyChanged("TotalTTC");
                }
                catch (Exception)
                {
                       
                } 
            }
        }

        [Command]
        public void MyPrint(Object obj)
        {
            
        } 
    }
}
