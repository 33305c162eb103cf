/*
 * Builds the lines of a return record (the cbr passed to the constructor, titled "Bon de retour")
 * from earlier sales to the same client. afficher loads sale lines that still have quantity to
 * return, from delivery notes (detcbl) or invoices (detcfacture), into itemDetailvente. Rows reach
 * itemDetailretour either from the grid selection or, for size/colour products, through a
 * colour-by-taille grid whose typed quantities live in mydata2. PropertyChanged handlers on both
 * lists recompute a line's totals when a value changes, and lock flags stop their own writes from
 * re-entering them. save writes each return line with a positive quantity as a detcbr row in one
 * transaction on a separate context, then closes the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using System.Windows.Controls;
using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using System.Net.Http.Json;
using Galvalia.Views;
using Galvalia.Model;
using System.Net.Http.Headers;
using System.Collections;
using System.Windows.Data;
using System.Security.Policy;
using Syncfusion.XlsIO;

using Syncfusion.UI.Xaml.Grid;
namespace Galvalia.ViewModels
{
    public class mvtsventeViewModel : DevExpress.Mvvm.ViewModelBase
    {
        #region ' Propriétés déclaration '

        /// <summary>
        /// Backing field for mycontext, created on first read and then reused, so every query here
        /// except save shares one context and its tracked entities.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        /// <summary>
        /// Re-entrancy flags: the total handlers write properties on the same row they react to,
        /// and while a flag is true the matching handler returns at once. IsLockedPrix serves the
        /// sale list, IsLockedPrix2 the return list.
        /// </summary>
        private bool IsLockedPrix = false;
        private bool IsLockedPrix2 = false;
        private ObservableCollection<TypeDocument> _mytypedoc;
        public string QteDoc { get; set; }



        public TypeDocument _selectedTypedoc;
        public MyDocument _selecteddocumentinfo;
        /// <summary>
        /// Backing fields of MyCurrentItem and MyCurrentItemretour; the total handlers use these,
        /// not the event sender, to find the row to recompute.
        /// </summary>
        public MyDetailsInfodet myCurrentItem, myCurrentItemretour;

        /// <summary>
        /// Sale lines loaded by afficher; each row's id is a running number from remplirdata and is
        /// the key used to match rows across both lists.
        /// </summary>
        ObservableCollection<MyDetailsInfodet> itemDetailvente = new ObservableCollection<MyDetailsInfodet>();

        /// <summary>
        /// Each read wraps the same collection in a new ListCollectionView, so view state such as
        /// sorting does not carry over between reads, while adds and removes on the collection
        /// still reach the grid.
        /// </summary>
        public ListCollectionView ViewDetailvente
        {
            get { return new ListCollectionView(itemDetailvente); }
        }

        /// <summary>
        /// Lines chosen for return; save writes only those whose qtearetour is above zero.
        /// </summary>
        ObservableCollection<MyDetailsInfodet> itemDetailretour = new ObservableCollection<MyDetailsInfodet>();

        public ListCollectionView ViewDetailRetour
        {
            get { return new ListCollectionView(itemDetailretour); }
        }
        /// <summary>
        /// Filled by SelectedTypedocument with the client's delivery notes or invoices, so one
        /// document can be picked for afficher.
        /// </summary>
        ObservableCollection<MyDocument> itemDocumentInfo = new ObservableCollection<MyDocument>();

        public ListCollectionView ViewDocumentInfo
        {
            get { return new ListCollectionView(itemDocumentInfo); }
        }
        /// <summary>
        /// Optional date bounds for afficher; either may be null, and with both null and no
        /// document chosen afficher loads nothing.
        /// </summary>
        public virtual DateTime? StartDate { get; set; }
        public virtual DateTime? DueDate { get; set; }
        /// <summary>
        /// The record being built; its clientid scopes every query, and its cbrid, siteid and
        /// cbrnumero feed the saved lines and the title.
        /// </summary>
        private cbr _cbr { get; set; }
        public string Title { get; set; }
        public string Titel2 { get; set; }

        #endregion
        #region ' Functions '
        /// <summary>
        /// Lets Getgridclinaisons capture the StackPanel only once.
        /// </summary>
        bool isfirst = true;
        public mvtsventeViewModel(cbr mycbr)
        {
            try
            {
                // Both bounds start at today, so a first afficher call shows only documents dated
                // today.
                StartDate = DateTime.Now;
                DueDate = DateTime.Now;
                Titel2 = "Articles Vendus";
                RaisePropertyChanged("QteDoc");
                _cbr = mycbr;

                // Hooking the collections before any row exists ensures every row added later gets
                // its PropertyChanged handler.
                itemDetailvente.CollectionChanged += ItemDocumentInfodet_CollectionChanged;
                itemDetailretour.CollectionChanged += itemDetailretour_CollectionChanged;

                // Ids 1 and 2 are the values SelectedTypedocument and afficher test to choose
                // delivery notes or invoices.
                MyTypedocument = new ObservableCollection<TypeDocument>();
                MyTypedocument.Add(new TypeDocument { id = 1, libelle = "Bon de Livraison" });
                MyTypedocument.Add(new TypeDocument { id = 2, libelle = "Facture" });
                // If no client matches the cbr's clientid, FirstOrDefault yields null and reading
                // nom throws; the catch then shows the message and Title stays unset.
                Title = "Bon de retour N :" + mycbr.cbrnumero.ToString() + "  Client :" + mycontext.clients.Where(x => x.clientid == mycbr.clientid).FirstOrDefault().nom;
                RaisePropertyChanged("Title");
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Erreur", ex.Message);
            }

        }

        /// <summary>
        /// Keeps one PropertyChanged subscription per row of the return list: added rows are hooked
        /// and removed rows unhooked, so editing a row reruns the return totals.
        /// </summary>
        private void itemDetailretour_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (MyDetailsInfodet item in e.NewItems)
                    {
                        item.PropertyChanged += OnItemitemDetailretourPropertyChanged;
                    }
                }

                if (e.OldItems != null)
                {

                    foreach (MyDetailsInfodet item in e.OldItems)
                    {
                        item.PropertyChanged -= OnItemitemDetailretourPropertyChanged;
                    }
                }
            }

            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Erreur", ex.Message);
            }

        }

        /// <summary>
        /// Same bookkeeping for the sale list, wiring its rows to
        /// OnItemDocumentInfodetPropertyChanged.
        /// </summary>
        private void ItemDocumentInfodet_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (MyDetailsInfodet item in e.NewItems)
                    {
                        item.PropertyChanged += OnItemDocumentInfodetPropertyChanged;
                    }
                }

                if (e.OldItems != null)
                {

                    foreach (MyDetailsInfodet item in e.OldItems)
                    {
                        item.PropertyChanged -= OnItemDocumentInfodetPropertyChanged;
                    }
                }
            }

            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Erreur", ex.Message);
            }

        }

        /// <summary>
        /// Recomputes the sale row that matches MyCurrentItem by id, whatever property changed,
        /// from its qtearetour, unit price ht, two discounts and three taxes.
        /// </summary>
        private void OnItemDocumentInfodetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix)
                    return;
                if (MyCurrentItem == null)
                    return;

                decimal Total = 0;

                decimal Prix = 0;
                decimal Montant = 0;



                // det is null when MyCurrentItem is not in the sale list; the next line then
                // throws and the catch reports it.
                MyDetailsInfodet det = itemDetailvente.Where(item => item.id == MyCurrentItem.id).FirstOrDefault();

                Montant = det.qtearetour;
                // Rejects a quantity above what remains returnable: with qte 5 and qteretour 2, a
                // qtearetour of 4 is reset to 0 while 3 is accepted.
                if (Montant + MyCurrentItem.qteretour > MyCurrentItem.qte)
                {
                    det.qtearetour = 0;
                    return;
                }
                // Taken before the writes below, so any PropertyChanged they raise on det returns
                // at the lock instead of re-entering.
                IsLockedPrix = true;


                // Example: ht 10 and qtearetour 3 give totalht 30; remise 10 gives 27 and remise2
                // 5 gives 25.65; with taxe1 and taxe2 at 0 and tva 19, totalttcnet is 30.5235.
                // Discounts and taxes are percentages applied one after another.
                Prix = det.ht;
                det.totalht = Montant * Prix;





                det.totalhtnet = (det.totalht * (1 - (det.remise / 100)));
                det.totalhtnet = det.totalhtnet * (1 - (det.remise2 / 100));
                Total = det.totalhtnet;

                Total = Total * (1 + (det.taxe1 / 100)) * (1 + (det.taxe2 / 100)) * (1 + (det.tva / 100));

                det.totalttcnet = Total;
                IsLockedPrix = false;


            }
            catch (Exception ex)
            {
                // Releasing the lock here keeps one failure from silencing the handler for good.
                IsLockedPrix = false;
                DevExpress.Xpf.Core.DXMessageBox.Show("Erreur", ex.Message);
            }



        }

        /// <summary>
        /// Return-list counterpart of the sale handler, keyed on MyCurrentItemretour; it computes
        /// into locals and writes totalht, totalhtnet, ttc and totalttcnet together at the end,
        /// with the same lock pattern.
        /// </summary>
        private void OnItemitemDetailretourPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix2)
                    return;
                if (MyCurrentItemretour == null)
                    return;

                decimal Total = 0;

                decimal Prix = 0;
                decimal Montant = 0;
                decimal ht = 0;
                decimal remise = 0, remise2 = 0;

                MyDetailsInfodet det = itemDetailretour.Where(item => item.id == MyCurrentItemretour.id).FirstOrDefault();
                Montant = det.qtearetour;
                // Same cap as the sale handler: sold qte minus already returned qteretour bounds
                // qtearetour, and a larger value is reset to 0.
                if (Montant + MyCurrentItemretour.qteretour > MyCurrentItemretour.qte)
                {
                    det.qtearetour = 0;
                    return;
                }
                IsLockedPrix2= true;


                Prix = det.ht;
                decimal totalht = Montant * Prix;





                remise = det.remise;
                remise2 = det.remise2;


                // remise then remise2 compound: 100 with 10 and 5 gives 90 then 85.5, not 85.
                ht = totalht * (1 - (remise / 100));
                ht = ht * (1 - (remise2 / 100));
                Total = ht;
                decimal haatethni = det.ttc;
                // Taxes compound in the order taxe1, taxe2, tva; taxe3 and taxe4 do not enter the
                // total.
                Total = Total * (1 + (det.taxe1 / 100)) * (1 + (det.taxe2 / 100)) * (1 + (det.tva / 100));





                det.totalht = totalht;
                det.totalhtnet = ht;
                // ttc keeps the sold line's unit price including tax.
                det.ttc = haatethni;
                det.totalttcnet = Total;

                IsLockedPrix2 = false;

            }
            catch (Exception ex)
            {
                IsLockedPrix2 = false;
                DevExpress.Xpf.Core.DXMessageBox.Show("Erreur", ex.Message);
            }



        }

        public ObservableCollection<TypeDocument> MyTypedocument
        {
            get

            { return _mytypedoc; }

            set
            {
                _mytypedoc = value;
                RaisePropertyChanged("MyTypedocument");
            }


        }
        /// <summary>
        /// Choosing a type reloads itemDocumentInfo with the client's delivery notes when id is 1
        /// and with invoices for any other id; re-selecting the same type does nothing, and
        /// Selecteddocumentinfo keeps its value.
        /// </summary>
        public TypeDocument SelectedTypedocument
        {
            get
            {
                return

                _selectedTypedoc;
            }
            set
            {
                if (_selectedTypedoc == value)
                    return;

                _selectedTypedoc = value;

                RaisePropertyChanged("SelectedTypedocument");
                // Setting null leaves the previous document list in place.
                if (_selectedTypedoc != null)
                {
                    this.itemDocumentInfo.Clear();

                    if (_selectedTypedoc.id == 1)
                    {
                        foreach (cbl item in mycontext.cbls.Where(x => x.clientid == _cbr.clientid))
                        {
                            itemDocumentInfo.Add(new MyDocument { id = item.cblid, numero = item.cblnumero, date = item.cbldate });
                        }
                    }

                    else
                    {
                        foreach (cfacture item in mycontext.cfactures.Where(x => x.clientid == _cbr.clientid))
                        {
                            itemDocumentInfo.Add(new MyDocument { id = item.cfactureid, numero = item.cfacturenumero, date = item.cfacturedate });
                        }
                    }
                }
            }
        }
        public MyDocument Selecteddocumentinfo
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
                RaisePropertyChanged("Selecteddocumentinfo");
            }
        }
        /// <summary>
        /// Set by onSelectionChanged; Ajouter_ArticleRetour (selection path) and save both return
        /// early while it is null.
        /// </summary>
        public ObservableCollection<object> Selecteddocumentinfodet { get; set; }
        /// <summary>
        /// Grid's current sale row; OnItemDocumentInfodetPropertyChanged recomputes this row.
        /// </summary>
        public MyDetailsInfodet MyCurrentItem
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

        /// <summary>
        /// Stores the grid's SelectedItems collection itself, not a copy, so later reads see the
        /// selection as it stands at that moment.
        /// </summary>
        [Command]
        public void onSelectionChanged(Syncfusion.UI.Xaml.Grid.SfDataGrid obj)
        {
            if (obj != null)
            {
                var d = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                Selecteddocumentinfodet = d.SelectedItems;
            }
        }
        /// <summary>
        /// Reloads the sale lines: it clears itemDetailvente, builds one filter for delivery-note
        /// lines and one for invoice lines, and loads each filter that was set. A null
        /// SelectedTypedocument sets both.
        /// </summary>
        [Command]
        public void afficher()
        {
            try
            {
                System.Linq.Expressions.Expression<Func<detcbl, bool>> myfilterbl = null;
                System.Linq.Expressions.Expression<Func<detcfacture, bool>> myfilterfact = null;

                // Cleared first, so even the early return when both dates are null leaves the list
                // empty.
                itemDetailvente.Clear();

                // Without a chosen document the date bounds drive the filters; a chosen document
                // overrides the dates.
                if (Selecteddocumentinfo == null)
                {
                    // Both bounds are inclusive at day level. Every branch keeps only lines with
                    // qteretour below qte, that is, something still to return; delivery-note lines
                    // also need qte above qtetrans.
                    if (StartDate != null && DueDate != null)
                    {
                        if (SelectedTypedocument == null || SelectedTypedocument.id == 1)

                        {
                            myfilterbl = m => m.cbl.clientid == _cbr.clientid && m.cbl.cbldate.Date >= Convert.ToDateTime(StartDate).Date && m.cbl.cbldate.Date <= Convert.ToDateTime(DueDate).Date
                            && m.qteretour < m.qte && m.qte > m.qtetrans;
                        }
                        if (SelectedTypedocument == null || SelectedTypedocument.id == 2)

                        {
                            myfilterfact = m => m.cfacture.clientid == _cbr.clientid && m.cfacture.cfacturedate.Date >= Convert.ToDateTime(StartDate).Date && m.cfacture.cfacturedate.Date <= Convert.ToDateTime(DueDate).Date
                            && m.qteretour < m.qte;
                        }
                    }

                    else if (StartDate != null)
                    {
                        // With one bound only, delivery-note lines also need their note's
                        // transfere flag false; the two-bound branch has no such test.
                        if (SelectedTypedocument == null || SelectedTypedocument.id == 1)

                        {
                            myfilterbl = m => m.cbl.clientid == _cbr.clientid && m.cbl.cbldate.Date >= Convert.ToDateTime(StartDate).Date && m.cbl.transfere == false
                                   && m.qteretour < m.qte && m.qte > m.qtetrans;
                        }

                        if (SelectedTypedocument == null || SelectedTypedocument.id == 2)

                        {
                            myfilterfact = m => m.cfacture.clientid == _cbr.clientid && m.cfacture.cfacturedate.Date >= Convert.ToDateTime(StartDate).Date
                            && m.qteretour < m.qte;
                        }

                    }
                    else if (DueDate != null)
                    {
                        if (SelectedTypedocument == null || SelectedTypedocument.id == 1)

                        {
                            myfilterbl = m => m.cbl.clientid == _cbr.clientid && m.cbl.cbldate.Date <= Convert.ToDateTime(DueDate).Date && m.cbl.transfere == false
                            && m.qteretour < m.qte && m.qte > m.qtetrans;
                        }
                        if (SelectedTypedocument == null || SelectedTypedocument.id == 2)

                        {
                            myfilterfact = m => m.cfacture.clientid == _cbr.clientid && m.cfacture.cfacturedate.Date <= Convert.ToDateTime(DueDate).Date
                            && m.qteretour < m.qte;
                        }
                    }
                    else
                        return;
                }
                else
                {
                    // The chosen document's id is matched against cblid or cfactureid; when no
                    // type is selected, the same id is tried in both tables.
                    if (SelectedTypedocument == null || SelectedTypedocument.id == 1)

                    {
                        myfilterbl = m => m.cblid == Selecteddocumentinfo.id && m.qteretour < m.qte && m.qte > m.qtetrans;
                    }
                    if (SelectedTypedocument == null || SelectedTypedocument.id == 2)

                    {
                        myfilterfact = m => m.cfactureid == Selecteddocumentinfo.id && m.qteretour < m.qte;
                    }

                }


                // Delivery-note rows are added before invoice rows, and remplirdata continues the
                // id numbering across both calls.
                if (myfilterbl != null)
                {
                    var myqry = detcbl.GetProduitInfo(mycontext.detcbls.Where(myfilterbl));
                    remplirdata(myqry, "detcbl");
                }

                if (myfilterfact != null)
                {
                    var myqry = detcfacture.GetProduitInfo(mycontext.detcfactures.Where(myfilterfact));
                    remplirdata(myqry, "detcfacture");
                }

            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Erreur", ex.Message);
            }

        }






        /// <summary>
        /// Appends one MyDetailsInfodet per projected row. mydetfact is dynamic, so members bind at
        /// run time; document picks whether the detcbl or detcfacture link, id and number are read,
        /// and sets the row's document to "BL" or "Facture".
        /// </summary>
        void remplirdata(dynamic mydetfact, string document)
        {

            try
            {
                // Ids start one past mycalcul.Count(itemDetailvente) and rise by one per row; both
                // lists and the return handlers match rows by this id.
                int i = mycalcul.Count(itemDetailvente) + 1;

                foreach (var item in mydetfact)
                {
                    long myprodid = item.produitid;
                    produit myproduit = mycontext.produits.Where(x => x.produitid == myprodid).FirstOrDefault();

                    long? detcblid = null;
                    long? detcfactureid = null;

                    long mydoc;
                    int taxefamilleid = item.taxefamilleid;
                    long mynumero;
                    string link = null;

                    if (document == "detcbl")
                    {
                        link = "BL";
                        detcblid = (long)item.detcblid;
                        mydoc = item.cblid;
                        mynumero = item.cbl.cblnumero;

                    }
                    else
                    {
                        link = "Facture";
                        detcfactureid = (long)item.detcfactureid;
                        mydoc = item.cfactureid;
                        mynumero = item.cfacture.cfacturenumero;


                    }
                    string mycoul = "";
                    produit2 mypro2 = null;
                    // Only rows with a produit2id get the produit2 entity and the "Taille/Couleur"
                    // link text; other rows keep an empty link.
                    if (item.produit2id != null)
                    {
                        mycoul = "Taille/Couleur";
                        var produit2id = (long)item.produit2id;

                        mypro2 = mycontext.produit2s.Where(x => x.produit2id == produit2id).FirstOrDefault();
                    }
                    // qtearetour starts at 0: nothing counts as returned until the user sets it or
                    // Ajouter_ArticleRetour fills it.
                    itemDetailvente.Add(new MyDetailsInfodet
                    {
                        id = i,
                        document = link,
                        documentid = mydoc,
                        documentnumero = mynumero,
                        Date = item.date,
                        detblid = detcblid,
                        detfactid = detcfactureid,

                        produitid = item.produitid,
                        taxefamilleid = taxefamilleid,
                        produitcode = item.produit.produitcode,
                        produitlibelle = item.produit.produitlibelle,
                        reference = item.produit.reference,
                        ht = item.ht,
                        ttc = item.ttc,
                        qte = item.qte,
                        qteretour = item.qteretour,
                        qtearetour = 0,
                        totalht = item.totalht,
                        remise = item.remise,
                        remise2 = item.remise2,
                        taxe1 = item.taxe1,
                        taxe2 = item.taxe2,
                        taxe3 = item.taxe3,
                        taxe4 = item.taxe4,
                        vtaxe1 = item.vtaxe1,
                        vtaxe2 = item.vtaxe2,
                        vtaxe3 = item.vtaxe3,
                        vtaxe4 = item.vtaxe4,
                        tva = item.tva,
                        vtva = item.vtva,
                        totalhtnet = item.totalhtnet,
                        totalttcnet = item.totalttcnet,
                        produit2id = item.produit2id,
                        produit2 = mypro2,
                        link = mycoul
                    });
                    i += 1;
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// Return grid's current row; read by the return total handler and both delete commands.
        /// </summary>
        public MyDetailsInfodet MyCurrentItemretour
        {
            get
            {
                return myCurrentItemretour;
            }
            set
            {
                if (myCurrentItemretour == value)
                    return;

                myCurrentItemretour = value;
                RaisePropertyChanged("MyCurrentItemretour");
            }
        }

        /// <summary>
        /// Removes the current return row; itemDetailretour_CollectionChanged then drops that row's
        /// subscription. Failures are ignored silently.
        /// </summary>
        [Command]
        public void deleteArticleretour()
        {
            try
            {
                if (MyCurrentItemretour != null)
                {
                    itemDetailretour.Remove(MyCurrentItemretour);
                }

            }
            catch (Exception) { }



        }
        /// <summary>
        /// Empties the whole return list, but only while some return row is current; with none
        /// selected it does nothing.
        /// </summary>
        [Command]
        public void deleteallArticleretour()
        {
            try
            {
                if (MyCurrentItemretour != null)
                {
                    itemDetailretour.Clear();
                }

            }
            catch (Exception) { }



        }

       


       
        /// <summary>
        /// Context recorded by AfficherTailleCouleur (document type, document id, product) so
        /// Ajouter_ArticleRetour can match taille/couleur cells to sale rows of that same document
        /// and product.
        /// </summary>
        private long CurrentDocuemntId { get; set; }
        private string CurrentDocuemnt { get; set; }
        private long CurrentproduitId { get; set; }
      
        /// <summary>
        /// Moves lines into the return list. With istaillecouleur false it takes the grid's
        /// selected sale rows; with true it reads the quantities typed into the taille/couleur grid
        /// (mydata2). Both paths end by closing the taille/couleur panel.
        /// </summary>
        [Command]
        public void Ajouter_ArticleRetour(bool istaillecouleur)
        {
            try
            {
                if (!istaillecouleur)
                {
                    if (Selecteddocumentinfodet == null)
                        return;




                    // Selected rows are added as the same objects, so a row in both lists carries
                    // both lists' handlers and edits to its qtearetour show in each grid.
                    foreach (var item in Selecteddocumentinfodet)
                    {
                        MyDetailsInfodet myitem = item as MyDetailsInfodet;

                        // Rows already present with the same id are skipped, so adding twice does
                        // not duplicate a line.
                        if (itemDetailretour.Where(x => x.id == myitem.id).FirstOrDefault() == null)
                        {
                            // A row with no quantity yet defaults to the whole remainder: qte 5
                            // with qteretour 2 gives qtearetour 3.
                            if (myitem.qtearetour <= 0)
                            {
                                myitem.qtearetour = myitem.qte - myitem.qteretour;
                            }
                            itemDetailretour.Add(myitem);
                        }
                    }
                }
                else
                {

                    // All declinations of the recorded product; each grid cell is resolved to one
                    // of them by couleurid and tailleid.
                    var declinaes = produit2.GetProduit2Info(mycontext.produit2s.Where(x => x.produitid == CurrentproduitId));

                    // Each mydata2 row is one colour; its keys other than couleur, couleurid and
                    // couleurcode are taille ids as strings, holding the typed quantity. Cells
                    // holding 0 or an empty value are skipped.
                    foreach (dynamic item in mydata2)
                    {
                        ExpandoObject x = item;

                        IDictionary<string, object> eoColl = x;

                        int colid = (int)eoColl["couleurid"];
                        foreach (KeyValuePair<string, object> kvp in eoColl)
                        {
                            if (kvp.Key != "couleur" && kvp.Key != "couleurid" && kvp.Key != "couleurcode")
                            {
                                int tailleid = Convert.ToInt32(kvp.Key);
                                if (kvp.Value.ToString() != "0" && kvp.Value.ToString() != "")
                                {
                                    var SelectedProductct = declinaes.Where(x => x.couleurid == colid && x.tailleid == tailleid).FirstOrDefault();
                                    // Finds the sale row of this declination in the recorded
                                    // document; a cell with no such row, or whose row is already
                                    // in the return list, adds nothing.
                                    var mydet = itemDetailvente.Where(x => x.produit2id == SelectedProductct.produit2id &&
                                        x.produitid == CurrentproduitId && x.document == CurrentDocuemnt && 
                                        x.documentid==CurrentDocuemntId).FirstOrDefault();

                                    var quantite = Convert.ToDecimal(kvp.Value.ToString());

                                    if (mydet != null)
                                        if (itemDetailretour.Where(x => x.id == mydet.id).FirstOrDefault() == null)
                                        {
                                            // Too large a quantity ends the whole command at once:
                                            // rows added from earlier cells stay in the list and
                                            // the panel is left open.
                                            if (quantite + mydet.qteretour > mydet.qte)
                                            {
                                                DevExpress.Xpf.Core.DXMessageBox.Show("La quantité saisie est supérieure à la  quantité vendues");
                                                return;
                                            }
                                            // Example: quantite 2, ht 50, remise 10 and remise2 0
                                            // give totalnet 90; with taxe1 and taxe2 at 0 and tva
                                            // 19, totalttcnet is 107.1.
                                            var totalnet = quantite * mydet.ht * (1 - (mydet.remise / 100)) * (1 - (mydet.remise2 / 100));
                                            // Unlike the selection path, a new object is added
                                            // here, so the sale row's own qtearetour and totals
                                            // stay as they were.
                                            itemDetailretour.Add(new MyDetailsInfodet
                                            {
                                                id = mydet.id,
                                                document = mydet.document,
                                                documentid = mydet.documentid,
                                                documentnumero = mydet.documentnumero,
                                                Date = mydet.Date,
                                                detblid = mydet.detblid,
                                                detfactid = mydet.detfactid,

                                                produitid = mydet.produitid,
                                                taxefamilleid = mydet.taxefamilleid,
                                                produitcode = mydet.produitcode,
                                                produitlibelle = mydet.produitlibelle,
                                                reference = mydet.reference,
                                                ht = mydet.ht,
                                                ttc = mydet.ttc,
                                                qte = mydet.qte,
                                                qteretour = mydet.qteretour,
                                                qtearetour = quantite,
                                                totalht = quantite * mydet.ht,
                                                remise = mydet.remise,
                                                remise2 = mydet.remise2,
                                                taxe1 = mydet.taxe1,
                                                taxe2 = mydet.taxe2,
                                                taxe3 = mydet.taxe3,
                                                taxe4 = mydet.taxe4,
                                                vtaxe1 = mydet.vtaxe1,
                                                vtaxe2 = mydet.vtaxe2,
                                                vtaxe3 = mydet.vtaxe3,
                                                vtaxe4 = mydet.vtaxe4,
                                                tva = mydet.tva,
                                                vtva = mydet.vtva,
                                                totalhtnet = totalnet,
                                                totalttcnet = totalnet * (1 + (mydet.taxe1 / 100)) * (1 + (mydet.taxe2 / 100)) * (1 + (mydet.tva / 100)),
                                                produit2id = mydet.produit2id,
                                                produit2 = mydet.produit2
                                            });
                                        }
                                }

                            }
                        }
                    }

                }

                // OpenTailleCouleur is an auto-property, so the change is raised by hand for the
                // view to see it.
                OpenTailleCouleur = false;
                RaisePropertyChanged("OpenTailleCouleur");
                if (myStackPanel != null && mytaillecouleurdec != null)
                    myStackPanel.Children.Remove(mytaillecouleurdec);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }





        }

        /// <summary>
        /// Opens the taille/couleur panel for one sale row: it records the row's document and
        /// product for Ajouter_ArticleRetour, removes any panel control still shown, and passes
        /// remplir_declinaisons the produit2 of each sale row of that product in that document.
        /// </summary>
        [Command]
        public void AfficherTailleCouleur(object obj)
        {
            try
            {
                if (obj != null)
                {

                    MyDetailsInfodet myitem = obj as MyDetailsInfodet;
                    CurrentDocuemnt = myitem.document;
                    CurrentDocuemntId = myitem.documentid;
                    CurrentproduitId = myitem.produitid;


                    if (myStackPanel != null && mytaillecouleurdec != null)
                        myStackPanel.Children.Remove(mytaillecouleurdec);


                    var selectedProduct = mycontext.produits.Where(x => x.produitid == myitem.produitid).FirstOrDefault();
                    var list_produit2 = new ObservableCollection<produit2>(itemDetailvente.Where(x => x.produitid == selectedProduct.produitid
                    && x.document == myitem.document && x.documentid == myitem.documentid).Select(x => x.produit2));


                    TitleArticle = "Article :" + myitem.produitlibelle + "    Document :" + myitem.document + "  N°:" + myitem.documentnumero.ToString();
                    RaisePropertyChanged("TitleArticle");
                    remplir_declinaisons(list_produit2);
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }


        }



        public bool OpenTailleCouleur { get; set; }

        /// <summary>
        /// Hides the panel and removes its control; any error is swallowed.
        /// </summary>
        [Command]
        public void CloseTailleCouleur(object obj)
        {
            try
            {
                OpenTailleCouleur = false;
                RaisePropertyChanged("OpenTailleCouleur");
                if (myStackPanel != null && mytaillecouleurdec != null)
                    myStackPanel.Children.Remove(mytaillecouleurdec);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Receives the StackPanel that hosts the taille/couleur control. Only the first non-null
        /// call counts; later calls return at isfirst.
        /// </summary>
        [Command]
        public void Getgridclinaisons(object obj)
        {

            if (!isfirst)
                return;
            if (obj != null)
            {
                myStackPanel = obj as StackPanel;


                isfirst = false;
            }

        }





        /// <summary>
        /// Parallel tables, one row per colour in the same order: mydata holds sold quantities per
        /// taille, mydata2 the quantities to return, all starting at 0.
        /// </summary>
        public ObservableCollection<object> mydata { get; set; }

        public ObservableCollection<object> mydata2 { get; set; }
        public string TitleArticle { get; set; }
        /// <summary>
        /// Width hint for the grid: 10 plus 10 per colour and taille pair visited.
        /// </summary>
        public double gridwidth { get; set; }


        private Views.retourtaillecouleur mytaillecouleurdec;
        private StackPanel myStackPanel;
        public IQueryable<taille> LookUptailles { get; set; }
        /// <summary>
        /// Builds the two colour-by-taille tables for the given declinations and shows a new
        /// retourtaillecouleur control in myStackPanel. Getgridclinaisons must have supplied the
        /// panel first; otherwise adding the control throws and the empty catch leaves the panel
        /// closed.
        /// </summary>
        public void remplir_declinaisons(ObservableCollection<produit2> list_produit2)
        {
            try
            {
                gridwidth = 10;
                mydata = new ObservableCollection<object>();
                mydata2 = new ObservableCollection<object>();
                var colors = mycontext.couleurs;
                LookUptailles = mycontext.tailles;

                if (list_produit2 != null)
                {
                    if (list_produit2.Any())
                    {

                        // Taille columns are taken in ordree order and colour rows in produit2id
                        // order.
                        var mytaillelist = list_produit2.OrderBy(p => p.ordree).Select(p => p.tailleid).Distinct();
                        var mycoullist = list_produit2.OrderBy(p => p.produit2id).Select(p => p.couleurid).Distinct();
                        // Lookups from colour and taille ids to labels and codes; a colour without
                        // a label is shown as "inconnu", and one without a code gets no
                        // couleurcode key.
                        Dictionary<int, string> mycoul = colors.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                        Dictionary<int, string> mitail = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                        Dictionary<int, string> mycode = colors.ToDictionary(s => s.couleurid, s => s.couleurcode);

                        foreach (var x in mycoullist)
                        {

                            var expdo = new ExpandoObject();
                            var expdo2 = new ExpandoObject();

                            IDictionary<string, object> eoColl = expdo;
                            IDictionary<string, object> eoColl2 = expdo2;

                            eoColl["couleurid"] = x;
                            if (mycoul.ContainsKey(x))
                                eoColl["couleur"] = mycoul[x];
                            else
                                eoColl["couleur"] = "inconnu";
                            if (mycode.ContainsKey(x))
                                eoColl["couleurcode"] = mycode[x];

                            eoColl2["couleurid"] = x;
                            if (mycoul.ContainsKey(x))
                                eoColl2["couleur"] = mycoul[x];
                            else
                                eoColl2["couleur"] = "inconnu";
                            if (mycode.ContainsKey(x))
                                eoColl2["couleurcode"] = mycode[x];

                            foreach (var y in mytaillelist)
                            {

                                // A cell exists only for combinations present in list_produit2;
                                // other taille keys are left out of both rows.
                                if (list_produit2.Where(p => p.tailleid == y && p.couleurid == x).FirstOrDefault() != null)
                                {
                                    var myproduit2id = list_produit2.Where(p => p.tailleid == y && p.couleurid == x).FirstOrDefault().produit2id;

                                    // The shown quantity is the qte of the first row in
                                    // itemDetailvente with this produit2id, rounded to whole
                                    // units: 3.6 shows as 4.
                                    var qte = itemDetailvente.Where(x => x.produit2id == myproduit2id).FirstOrDefault().qte;
                                    eoColl[y.ToString()] = decimal.Round(qte,0);
                                    eoColl2[y.ToString()] = 0;
                                }

                                // Counted for every taille, whether or not the cell exists: 2
                                // colours and 3 tailles give 10 + 60 = 70.
                                gridwidth += 10;
                            }


                            mydata.Add(expdo);
                            mydata2.Add(expdo2);
                        }

                    }
                }


                RaisePropertyChanged("gridwidth");
                // When more than one colour is listed, the row whose couleurid is -1 is dropped
                // from both tables; its index is read from mydata before removal so the matching
                // mydata2 row goes too.
                if (mydata.Count > 1)
                {
                    dynamic deleteditem = null;
                    foreach (dynamic data in mydata)
                    {

                        dynamic x = data;
                        IDictionary<string, Object> eoColl = x as IDictionary<string, Object>;
                        if (eoColl.Contains(new KeyValuePair<string, object>("couleurid", -1)))
                        {
                            deleteditem = x as ExpandoObject;
                            break;

                        }
                    }

                    if (deleteditem != null)
                    {
                        mydata2.RemoveAt(mydata.IndexOf(deleteditem));
                        mydata.Remove(deleteditem);
                    }


                }





                // A new control is built on each call with this view model as DataContext; mydata
                // and mydata2 raise no change notification, so the control reads them when it
                // binds.
                mytaillecouleurdec = new Views.retourtaillecouleur(LookUptailles);
                mytaillecouleurdec.DataContext = this;
                mytaillecouleurdec.VerticalAlignment = VerticalAlignment.Stretch;
                mytaillecouleurdec.HorizontalAlignment = HorizontalAlignment.Stretch;
                myStackPanel.Children.Add(mytaillecouleurdec);
                OpenTailleCouleur = true;

                RaisePropertyChanged("OpenTailleCouleur");
            }
            catch (Exception ex)
            {
            }

        }




        public bool IsBusy { get; set; }
        /// <summary>
        /// Persists the return: each return row with qtearetour above zero becomes a detcbr of
        /// _cbr, written on a separate context inside a transaction, and the window closes on
        /// success.
        /// </summary>
        [Command]
        public void save(Views.mvtsvente mymvts)
        {
            try
            {
                // Saving needs a selection collection from onSelectionChanged even when every row
                // came from the taille/couleur grid.
                if (Selecteddocumentinfodet == null)
                    return;

                using (var db = new departmentContext())

                {


                    try
                    {
                        IsBusy = true;
                        db.Database.BeginTransaction();
                        // Rows left at zero are not written.
                        var myretourarticles = itemDetailretour.Where(x => x.qtearetour > 0);

                        foreach (var item in myretourarticles)
                        {

                            // Tax amounts cascade like the totals: with totalhtnet 100, taxe1 1,
                            // taxe2 0 and tva 19, vtaxe1 is 1, vtaxe2 0 and vtva 100 × 1.01 × 1 ×
                            // 0.19 = 19.19.
                            item.vtaxe1 = item.totalhtnet * item.taxe1 / 100;
                            item.vtaxe2 = item.totalhtnet * (1 + item.taxe1 / 100) * item.taxe2 / 100;
                            item.vtva = item.totalhtnet * (1 + item.taxe1 / 100) * (1 + (item.taxe2 / 100)) * item.tva / 100;



                            // Each line keeps the detcblid or detcfactureid of the sale line it
                            // returns (the other stays null); qte is the returned quantity, not
                            // the sold one.
                            db.detcbrs.Add(new detcbr
                            {

                                cbrid = _cbr.cbrid,
                                produitid = item.produitid,
                                taxefamilleid = item.taxefamilleid,
                                qte = item.qtearetour,
                                ht = item.ht,
                                ttc = item.ttc,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                remise = item.remise,
                                remise2 = item.remise2,
                                tva = item.tva,
                                vtva = item.vtva,
                                taxe1 = item.taxe1,
                                vtaxe1 = item.vtaxe1,
                                taxe2 = item.taxe2,
                                vtaxe2 = item.vtaxe2,
                                taxe3 = item.taxe3,
                                vtaxe3 = item.vtaxe3,
                                taxe4 = item.taxe4,
                                vtaxe4 = item.vtaxe4,
                                siteid = _cbr.siteid,
                                date = DateTime.Now,
                                detcblid = item.detblid,
                                detcfactureid = item.detfactid,
                                produit2id=item.produit2id

                            });
                        }


                        // Nothing is committed unless SaveChanges succeeds; on any failure the
                        // catch rolls back, shows the message and leaves the window open with both
                        // lists intact.
                        db.SaveChanges();
                        db.Database.CommitTransaction();
                        IsBusy = false;
                        RaisePropertyChanged("IsBusy");
                        mymvts.Close();

                    }
                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                        IsBusy = false;
                        RaisePropertyChanged("IsBusy");
                        DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);

                    }

                }


            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        #endregion




    }
}
