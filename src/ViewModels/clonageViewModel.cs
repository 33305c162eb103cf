/*
 * Backs a screen that lists document detail lines, totals the selected ones and prints them as a
 * journal. The constructor fills the list of document types the user can pick from and sets the
 * period end to the current time. Setparams reads the site and the target document from a
 * parameter dictionary. onSelectionChanged sums quantity and net amounts over the rows selected in
 * a grid. MyPrint packs the detail lines and a period header into a report source. The detail
 * lines in itemDocumentInfodet are shared: ViewDocumentInfodet wraps them and MyPrint copies them,
 * so both see whatever collection that property holds at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;


using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Net.Http.Json;
using Galvalia.Model;
using System.Windows.Threading;
using System.Net.Http.Headers;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Grid;

namespace Galvalia.ViewModels
{
    public partial class clonageViewModel : ViewModelBase
    {
        public Window mywindow;
        ObservableCollection<MyDocumentInfo> itemDocumentInfo = new ObservableCollection<MyDocumentInfo>();
        /// <summary>
        /// Backing store for itemDocumentInfodet, which starts out empty rather than null, so
        /// ViewDocumentInfodet and MyPrint have a collection to wrap or copy before any lines are
        /// loaded.
        /// </summary>
        ObservableCollection<MyDocumentInfodet> _itemDocumentInfodet = new ObservableCollection<MyDocumentInfodet>();

        LookUpEdit lookupdocument = new LookUpEdit();
        private CheckEdit chckregroupe { get; set; } = new CheckEdit();
        public GridControl griddoc { get; set; } = new GridControl();
        ComboBoxEdit ComboAV = new ComboBoxEdit();

        /// <summary>
        /// Any exception while building the type list is shown in a message box instead of being
        /// thrown, so the view model is still created, possibly with a partly filled list.
        /// </summary>
        public clonageViewModel()
        {
            try
            {
                // The ids run from 1 to 8 in the order the entries are added, and each entry pairs
                // one id with its label.
                MyTypeclon = new ObservableCollection<TypeDocumentclon>();
                MyTypeclon.Add(new TypeDocumentclon() { id = 1, libelle = "Facture" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 2, libelle = "Bon de Livraison" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 3, libelle = "Devis" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 4, libelle = "Bon de commande" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 5, libelle = "Bon Transfert" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 6, libelle = "BL Transport" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 7, libelle = "Retour" });
                MyTypeclon.Add(new TypeDocumentclon() { id = 8, libelle = "Avoir" });
                this.RaisePropertiesChanged("MyTypeclon");
                // datefin starts at the current moment, so a print made without changing it shows
                // today as the end of the period.
                datefin = DateTime.Now;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public TypeDocumentclon _selectedTypeClon;
        /// <summary>
        /// The context is created on the first read and then reused; assigning null makes the next
        /// read create a new one.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Galvalia.Model.departmentContext()); }
            set
            {
                _context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }
        private Model.departmentContext _context;
        private long _mydocumentid;
        public long Mydocumentid
        {
            get { return _mydocumentid; }
            set
            {
                _mydocumentid = value;
                this.RaisePropertyChanged("Mydocumentid");
            }
        }
        private String _mytypedocument;
        public String MyTypedocument
        {
            get { return _mytypedocument; }
            set
            {
                _mytypedocument = value;
                this.RaisePropertyChanged("MyTypedocument");
            }
        }
        public string comboAVitem { get; set; }

        private cltfrs myfrsclt;



        public cltfrs frsclt
        {
            get
            {
                return myfrsclt;
            }
            set
            {
                // Assigning the same reference returns early, so no change notification is raised
                // for it.
                if (myfrsclt == value)
                    return;
                myfrsclt = value;
                RaisePropertyChanged("frsclt");
            }
        }

        private ObservableCollection<TypeDocumentclon> mytypecol;



        public ObservableCollection<TypeDocumentclon> typecol
        {
            get
            {
                return mytypecol;
            }
            set
            {
                if (mytypecol == value)
                    return;
                mytypecol = value;
                RaisePropertyChanged("typecol");
            }
        }

        private ObservableCollection<cltfrs> _lstfrsclt;
        public ObservableCollection<cltfrs> lstfrsclt
        {
            get { return _lstfrsclt; }
            set
            {
                _lstfrsclt = value;
                this.RaisePropertyChanged("lstfrsclt");
            }
        }
        private ObservableCollection<TypeDocumentclon> _mytypeclon;
        public ObservableCollection<TypeDocumentclon> MyTypeclon
        {
            get { return _mytypeclon; }
            set
            {
                _mytypeclon = value;
                this.RaisePropertyChanged("MyTypeclon");
            }
        }

        private ObservableCollection<MyDocumentInfo> _ViewDocumentInfo;
        public ObservableCollection<MyDocumentInfo> ViewDocumentInfo
        {
            get { return _ViewDocumentInfo; }
            set
            {
                _ViewDocumentInfo = value;
                this.RaisePropertyChanged("ViewDocumentInfo");
            }
        }

        /// <summary>
        /// Each read builds a new view over the current itemDocumentInfodet, so sorting, filtering
        /// or the current position set on one view are gone on the next read. Replacing
        /// itemDocumentInfodet raises a notification only for that property, not for this one.
        /// </summary>
        public ListCollectionView ViewDocumentInfodet
        {
            get
            {
                return new ListCollectionView(itemDocumentInfodet);
            }
        }



        public ObservableCollection<MyDocumentInfodet> itemDocumentInfodet
        {
            get { return _itemDocumentInfodet; }
            set
            {
                _itemDocumentInfodet = value;
                this.RaisePropertyChanged("itemDocumentInfodet");
            }
        }


        /// <summary>
        /// Mysiteid first takes the current site's id and is overridden only if a "siteid" key is
        /// present. Any key other than "siteid" or "site2id" is taken as the document type, with
        /// its value as the document id. With several such keys, the one enumerated last wins.
        /// Values are unboxed with exact casts, so an int stored under a document key throws; the
        /// message box shows the error and the remaining entries are skipped.
        /// </summary>
        public void Setparams(Dictionary<string, object> parametres)
        {
            try
            {
                Mysiteid = mydbinit.mysite.siteid;
                foreach (KeyValuePair<string, object> entry in parametres)
                {
                    if (entry.Key == "siteid")
                    {
                        Mysiteid = (int)entry.Value;
                    }
                    else if (entry.Key == "site2id")
                    {
                        Mysite2id = (int)entry.Value;
                    }
                    else
                    {
                        MyTypedocument = entry.Key;
                        Mydocumentid = (long)entry.Value;
                    }

                }
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public String TileDocument { get; set; }
        public bool ShowClient { get; set; }

        public bool Showregroupement { get; set; }

        public ObservableCollection<object> _selecteddocumentinfo;
        public ObservableCollection<object> Selecteddocumentinfo
        {
            get
            {
                return _selecteddocumentinfo;

            }
            set
            {
                if (_selecteddocumentinfo == value)
                    return;
                _selecteddocumentinfo = value;
                // TileDocument is cleared here but raises no notification of its own.
                TileDocument = "";

                this.RaisePropertyChanged("Selecteddocumentinfo");

            }
        }

        public decimal TotalQte { get; set; }
        public decimal TotalHT { get; set; }
        public decimal TotalTTC { get; set; }
        public ObservableCollection<object> Selecteddocumentinfodet { get; set; }
        List<MyDocumentInfodet> _lstMyDocumentInfodet;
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
                this.RaisePropertyChanged("MyCurrentItem");
            }
        }
        /// <summary>
        /// A null grid leaves the previous totals as they were. Otherwise the totals restart from
        /// zero and cover only the rows selected now.
        /// </summary>
        [Command]
        public void onSelectionChanged(Syncfusion.UI.Xaml.Grid.SfDataGrid obj)
        {
            if (obj != null)
            {
                try
                {
                    TotalQte = 0;
                    TotalHT = 0;
                    TotalTTC = 0;

                    // This keeps a reference to the grid's own selection collection rather than a
                    // copy.
                    Selecteddocumentinfodet = obj.SelectedItems;

                    foreach (object item in Selecteddocumentinfodet)
                    {
                        // A selected row that is not a MyDocumentInfodet gives null here, the next
                        // line throws, and the empty catch leaves the totals partly summed with no
                        // notifications raised.
                        MyDocumentInfodet doci = item as MyDocumentInfodet;

                        // Quantity and the lines' net amounts before and after tax are summed.
                        // Example: selected lines with qte 2, 3.5 and 1 give TotalQte 6.5.
                        TotalQte += doci.qte;
                        TotalHT += doci.totalhtnet;
                        TotalTTC += doci.totalttcnet;
                    }
                    // The totals are plain auto-properties, so the view only sees them change
                    // through these explicit notifications after the loop.
                    this.RaisePropertyChanged("TotalQte");
                    this.RaisePropertyChanged("TotalHT");
                    this.RaisePropertyChanged("TotalTTC");
                }
                catch (Exception ex)
                {

                }
            }

        }


        /// <summary>
        /// The report gets a new collection holding the same detail items, taken at the time of the
        /// click. Any exception, such as a null SelectedTypeClon, is swallowed and nothing is
        /// printed.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                String param = "";

                var myenvoye = new MyMasterObjectSource();

                ObservableCollection<MyDocumentInfodet> mydetinv = new ObservableCollection<MyDocumentInfodet>(itemDocumentInfodet);

                // The header is built by plain concatenation. For example, with type "Devis", no
                // start date and an end date set, it reads "Journal DevisPeriode DU :
                // ................. AU : " followed by the short form of the end date. A missing
                // date on either side prints as dots.
                param = "Journal " + SelectedTypeClon.libelle;
                if (datedebut.HasValue)
                    param = param + "Periode DU : " + datedebut.Value.ToShortDateString();
                else
                    param = param + "Periode DU : .................";

                if (datefin.HasValue)
                    param = param + " AU : " + datefin.Value.ToShortDateString();
                else
                    param = param + " AU : .................";

                myenvoye.MyDocumentInfodets = mydetinv;
                myenvoye.paramstring = param;

                // The filled source and the report name "journaldocument" go to
                // mycalcul.ShowReport, which renders the journal.
                mycalcul.ShowReport(myenvoye, "journaldocument");

            }
            catch (Exception ex)
            {

            }
        }







        /// <summary>
        /// Set by Setparams, which defaults it to the current site's id when no "siteid" entry is
        /// given.
        /// </summary>
        public int Mysiteid { get; set; }
        /// <summary>
        /// Changes only when Setparams receives a "site2id" entry; otherwise it keeps its previous
        /// value, which starts at 0.
        /// </summary>
        public int Mysite2id { get; set; }
        private bool _Ischecked;
        /// <summary>
        /// A plain auto-property: changing it raises no notification, so a binding sees only the
        /// value present when it reads.
        /// </summary>
        public bool IsBusy { get; set; }
    }
}
