/*
 * Builds the lines of a supplier return document, the fbr passed to the constructor, from that
 * supplier's earlier receipt notes and invoices. afficher queries the matching purchase lines, and
 * remplirdata copies them into itemDetailvente. The user selects rows in an SfDataGrid,
 * onSelectionChanged keeps them, and Ajouter_ArticleRetour moves them into itemDetailretour; it
 * can also use per size and colour quantities typed into a grid that remplir_declinaisons builds.
 * Property-change handlers on both lists recompute a row's totals when it changes and reject
 * return quantities larger than what was bought. save then writes each line with a positive return
 * quantity as a detfbr row, in one transaction on a fresh context.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Data;

namespace Galvalia.ViewModels
{
    public class mvtsachatViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for mycontext, which creates a departmentContext on first read and reuses
        /// it for every query this view model makes. save opens its own context instead.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }


        public string Titel2 { get; set; }

        /// <summary>
        /// Each read wraps itemDetailvente in a new ListCollectionView, so sorting or grouping
        /// applied to one returned view is not carried over to the next read.
        /// </summary>
        public ListCollectionView ViewDetailvente
        {
            get
            {
                return new ListCollectionView(itemDetailvente);
            }
        }

        public ListCollectionView ViewDetailRetour
        {
            get
            {
                return new ListCollectionView(itemDetailretour);
            }
        }
        public ListCollectionView ViewDocumentInfo
        {
            get
            {
                return new ListCollectionView(itemDocumentInfo);
            }
        }




        public virtual DateTime? StartDate { get; set; }
        public virtual DateTime? DueDate { get; set; }



        /// <summary>
        /// The return document being filled. Its fournisseurid scopes every query here, and its
        /// fbrid and siteid are stamped on each saved line.
        /// </summary>
        private fbr _cbr { get; set; }

        /// <summary>
        /// Re-entrancy guards for the two total handlers. Each is set while its handler writes
        /// totals, so any PropertyChanged raised by those writes returns at once instead of
        /// recomputing again.
        /// </summary>
        bool IsLockedPrix = false;
        bool IsLockedPrix2 = false;
        /// <summary>
        /// Candidate purchase lines loaded by afficher. Their ids, assigned in remplirdata, are
        /// what the handlers and Ajouter_ArticleRetour match on.
        /// </summary>
        private ObservableCollection<MyDetailsInfodet> itemDetailvente = new ObservableCollection<MyDetailsInfodet>();
        /// <summary>
        /// Lines chosen for return. save reads this list, and the second handler keeps its totals
        /// current.
        /// </summary>
        private ObservableCollection<MyDetailsInfodet> itemDetailretour = new ObservableCollection<MyDetailsInfodet>();
        /// <summary>
        /// Documents of the selected type for this supplier, offered for picking as
        /// Selecteddocumentinfo.
        /// </summary>
        private ObservableCollection<MyDocument> itemDocumentInfo = new ObservableCollection<MyDocument>();

        public string Title { get; set; }
        /// <summary>
        /// Lets Getgridclinaisons capture the host panel only once.
        /// </summary>
        bool isfirst = true;
        public mvtsachatViewModel(fbr mycbr)
        {
            try
            {
                // Both dates default to today, so afficher uses its date-range branch until the
                // user clears one of them.
                StartDate = DateTime.Now;
                DueDate = DateTime.Now;
                Titel2 = "Articles Achetés";

                RaisePropertyChanged("QteDoc");
                _cbr = mycbr;
                // The handlers are subscribed before any row is added, so every row later added to
                // either list gets its PropertyChanged handler attached.
                itemDetailvente.CollectionChanged += ItemDocumentInfodet_CollectionChanged;
                itemDetailretour.CollectionChanged += itemDetailretour_CollectionChanged;
                // The ids are what SelectedTypedocument and afficher test: 1 means receipt notes
                // (fbl) and 2 means invoices (ffacture).
                MyTypedocument = new ObservableCollection<TypeDocument>()
                {
                     new TypeDocument()
                     {
                         id=1,
                         libelle="Bon de Reception"
                     },
                     new TypeDocument()
                     {
                         id=2,
                         libelle="Facture"
                     },



                };
                // If no supplier matches, FirstOrDefault returns null and reading nom throws. The
                // catch then shows the message and Title stays unset.
                Title = "Bon de retour N :" + mycbr.fbrnumero.ToString() + "  Fournisseur :" + mycontext.fournisseurs.Where(x => x.fournisseurid == mycbr.fournisseurid).FirstOrDefault().nom;
                RaisePropertyChanged("Title");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }




        /// <summary>
        /// Keeps OnItemitemDetailretourPropertyChanged attached to rows while they are in
        /// itemDetailretour and detaches it from removed rows reported in OldItems.
        /// </summary>
        void itemDetailretour_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (MyDetailsInfodet newItem in e.NewItems)
                        newItem.PropertyChanged += OnItemitemDetailretourPropertyChanged;
                }
                if (e.OldItems != null)
                {
                    foreach (MyDetailsInfodet oldItem in e.OldItems)
                        oldItem.PropertyChanged -= OnItemitemDetailretourPropertyChanged;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// Same attach and detach bookkeeping for itemDetailvente and
        /// OnItemDocumentInfodetPropertyChanged.
        /// </summary>
        void ItemDocumentInfodet_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (MyDetailsInfodet newItem in e.NewItems)
                        newItem.PropertyChanged += OnItemDocumentInfodetPropertyChanged;
                }
                if (e.OldItems != null)
                {
                    foreach (MyDetailsInfodet oldItem in e.OldItems)
                        oldItem.PropertyChanged -= OnItemDocumentInfodetPropertyChanged;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the totals of the itemDetailvente row whose id equals MyCurrentItem's id,
        /// whatever property or row raised the event. It returns at once while locked or when no
        /// row is current.
        /// </summary>
        void OnItemDocumentInfodetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix)
                    return;
                if (MyCurrentItem == null)
                    return;
                decimal calcul = 0;
                decimal myqte = 0;
                decimal myprixht = 0;
                // If no row carries that id, myde is null and the next line throws. The catch
                // below then reports the error.
                var myde = itemDetailvente.Where(item => item.id == MyCurrentItem.id).FirstOrDefault();

                myqte = myde.qtearetour;
                // The amount already returned plus the amount requested must not exceed the amount
                // bought. For example, with qte 10 and qteretour 4, typing 7 gives 11 > 10, so
                // qtearetour is reset to 0 and the totals are left as they were.
                if (myqte + MyCurrentItem.qteretour > MyCurrentItem.qte)
                {
                    myde.qtearetour = 0;
                    return;
                }

                // The lock is taken only after the quantity check, so the reset above is not
                // guarded.
                IsLockedPrix = true;

                // Discounts compound and so do the taxes. For example, 2 units at ht 100 with
                // remise 10 and remise2 5 give totalht 200, then 180, then totalhtnet 171. With
                // taxe1 and taxe2 at 0 and tva 19, totalttcnet is 171 × 1.19 = 203.49.
                myprixht = myde.ht;
                myde.totalht = myqte * myprixht;
                myde.totalhtnet = myde.totalht * (1 - myde.remise / 100);
                myde.totalhtnet = myde.totalhtnet * (1 - myde.remise2 / 100);
                calcul = myde.totalhtnet;
                calcul = calcul * (1 + myde.taxe1 / 100) * (1 + myde.taxe2 / 100) * (1 + myde.tva / 100);
                myde.totalttcnet = calcul;

                IsLockedPrix = false;
            }
            catch (Exception ex)
            {
                // The lock is cleared on failure too, so one exception does not switch the handler
                // off for good.
                IsLockedPrix = false;
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// Same rule and formula as the itemDetailvente handler, applied to the itemDetailretour
        /// row matching MyCurrentItemretour. This version works in locals and writes totalht,
        /// totalhtnet and totalttcnet together at the end.
        /// </summary>
        void OnItemitemDetailretourPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix2)
                    return;
                if (MyCurrentItemretour == null)
                    return;
                decimal calcul = 0;
                decimal myqte = 0;
                decimal myprixht = 0;
                decimal totalht = 0;
                decimal totalhtnet = 0;
                decimal myrem1;
                decimal myrem2;

                var myde = itemDetailretour.Where(item => item.id == MyCurrentItemretour.id).FirstOrDefault();

                myqte = myde.qtearetour;
                // Uses the same bound: qtearetour plus qteretour may not exceed qte, otherwise
                // qtearetour is set back to 0.
                if (myqte + MyCurrentItemretour.qteretour > MyCurrentItemretour.qte)
                {
                    myde.qtearetour = 0;
                    return;
                }

                IsLockedPrix2 = true;

                myprixht = myde.ht;
                totalht = myqte * myprixht;
                myrem1 = myde.remise;
                myrem2 = myde.remise2;

                totalhtnet = totalht * (1 - myrem1 / 100);
                totalhtnet = totalhtnet * (1 - myrem2 / 100);
                calcul = totalhtnet;

                calcul = calcul * (1 + myde.taxe1 / 100) *
                    (1 + myde.taxe2 / 100) *
                    (1 + myde.tva / 100);
                myde.totalht = totalht;
                myde.totalhtnet = totalhtnet;
                myde.totalttcnet = calcul;
                IsLockedPrix2 = false;
            }
            catch (Exception ex)
            {
                IsLockedPrix2 = false;
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        public ObservableCollection<TypeDocument> MyTypedocument
        {
            get { return _mytypedoc; }
            set { _mytypedoc = value; RaisePropertyChanged("MyTypedocument"); }
        }

        private ObservableCollection<TypeDocument> _mytypedoc;
        public TypeDocument _selectedTypedoc;


        /// <summary>
        /// Changing the type empties itemDocumentInfo and refills it with every receipt note (id 1)
        /// or, for any other id, every invoice of this supplier, as id, number and date. Setting
        /// null leaves the list as it was. Setting the same value skips the query.
        /// </summary>
        public TypeDocument SelectedTypedocument
        {
            get { return _selectedTypedoc; }
            set
            {
                if (_selectedTypedoc == value)
                    return;
                _selectedTypedoc = value;
                RaisePropertyChanged("SelectedTypedocument");
                if (_selectedTypedoc != null)
                {
                    itemDocumentInfo.Clear();
                    if (_selectedTypedoc.id == 1)
                    {
                        foreach (var item in mycontext.fbls.Where(x => x.fournisseurid == _cbr.fournisseurid))
                        {
                            itemDocumentInfo.Add(new MyDocument()
                            {
                                id = item.fblid,
                                numero = item.fblnumero,
                                date = item.fbldate
                            });
                        }
                    }
                    else
                    {
                        foreach (var item in mycontext.ffactures.Where(x => x.fournisseurid == _cbr.fournisseurid))
                        {
                            itemDocumentInfo.Add(new MyDocument()
                            {
                                id = item.ffactureid,
                                numero = item.ffacturenumero,
                                date = item.ffacturedate
                            });
                        }
                    }


                }
            }
        }
        public MyDocument _selecteddocumentinfo;
        /// <summary>
        /// When set, afficher loads the lines of this one document instead of filtering by dates.
        /// </summary>
        public MyDocument Selecteddocumentinfo
        {
            get { return _selecteddocumentinfo; }
            set
            {
                if (_selecteddocumentinfo == value)
                    return;
                _selecteddocumentinfo = value;
                RaisePropertyChanged("Selecteddocumentinfo");
            }
        }

        /// <summary>
        /// Holds the grid's own SelectedItems collection, assigned by onSelectionChanged.
        /// Ajouter_ArticleRetour and save do nothing while it is null.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Object> Selecteddocumentinfodet { get; set; }


        public MyDetailsInfodet myCurrentItem;
        /// <summary>
        /// The row whose totals OnItemDocumentInfodetPropertyChanged recomputes.
        /// </summary>
        public MyDetailsInfodet MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");

            }
        }


        /// <summary>
        /// Stores a reference to the grid's live SelectedItems collection, so later selection
        /// changes show up in Selecteddocumentinfodet without another call.
        /// </summary>
        [Command]
        public void onSelectionChanged(Syncfusion.UI.Xaml.Grid.SfDataGrid obj)
        {

            if (obj != null)
            {
                var myitem = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                Selecteddocumentinfodet = myitem.SelectedItems;
            }

        }





        /// <summary>
        /// Clears itemDetailvente and reloads it, building a filter for receipt lines, for invoice
        /// lines or for both, depending on the selected document, the type and which dates are set.
        /// </summary>
        [Command]
        public void afficher()
        {

            try
            {
                Expression<Func<detfbl, bool>> myexpredetbl = null;
                Expression<Func<detffacture, bool>> myexpredetffact = null;


                itemDetailvente.Clear();
                // With no document chosen, lines are filtered by supplier and date. When no type
                // is selected, both kinds of line are loaded.
                if (Selecteddocumentinfo == null)
                {
                    // Both dates are set: the comparison is inclusive by calendar day, so a start
                    // on the 1st and a due on the 5th keep lines dated the 1st through the 5th at
                    // any time of day. Only lines not fully returned (qteretour < qte) are kept,
                    // and for receipt lines qte must also exceed qtetrans.
                    if (StartDate != null && DueDate != null)
                    {
                        if ((SelectedTypedocument == null || SelectedTypedocument.id == 1))
                        {
                            myexpredetbl = m => m.fbl.fournisseurid == _cbr.fournisseurid
                                && m.fbl.fbldate.Date >= Convert.ToDateTime(StartDate).Date
                                && m.fbl.fbldate.Date <= Convert.ToDateTime(DueDate).Date
                                && m.qteretour < m.qte
                                && m.qte > m.qtetrans;
                        }

                        if (SelectedTypedocument == null || SelectedTypedocument.id == 2)
                        {
                            myexpredetffact = m => m.ffacture.fournisseurid == _cbr.fournisseurid
                                && m.ffacture.ffacturedate.Date >= Convert.ToDateTime(StartDate).Date
                                && m.ffacture.ffacturedate.Date <= Convert.ToDateTime(DueDate).Date
                                && m.qteretour < m.qte;
                        }



                    }
                    else if (StartDate != null)
                    {
                        // Only a start date is set: receipt lines must also have fbl.transfere
                        // false, a condition the both-dates branch does not apply.
                        if ((SelectedTypedocument == null || SelectedTypedocument.id == 1))
                        {
                            myexpredetbl = m => m.fbl.fournisseurid == _cbr.fournisseurid
                                && m.fbl.fbldate.Date >= Convert.ToDateTime(StartDate).Date
                                && m.fbl.transfere == false
                                && m.qteretour < m.qte
                                && m.qte > m.qtetrans;
                        }

                        if ((SelectedTypedocument == null || SelectedTypedocument.id == 2))
                        {
                            myexpredetffact = m => m.ffacture.fournisseurid == _cbr.fournisseurid
                                && m.ffacture.ffacturedate.Date >= Convert.ToDateTime(StartDate).Date
                                && m.qteretour < m.qte;
                        }


                    }
                    else if (DueDate != null)
                    {
                        // Only a due date is set: the same rules apply with an upper bound instead
                        // of a lower one.
                        if ((SelectedTypedocument == null || SelectedTypedocument.id == 1))
                        {
                            myexpredetbl = m => m.fbl.fournisseurid == _cbr.fournisseurid
                                && m.fbl.fbldate.Date <= Convert.ToDateTime(DueDate).Date
                                && m.fbl.transfere == false
                                && m.qteretour < m.qte
                                && m.qte > m.qtetrans;
                        }
                        if ((SelectedTypedocument == null || SelectedTypedocument.id == 2))
                        {
                            myexpredetffact = m => m.ffacture.fournisseurid == _cbr.fournisseurid
                                && m.ffacture.ffacturedate.Date <= Convert.ToDateTime(DueDate).Date
                                && m.qteretour < m.qte;
                        }
                    }


                    else
                    {
                        // With no dates and no document, the method returns and leaves
                        // itemDetailvente empty.
                        return;
                    }

                }
                else
                {
                    // The chosen document's id is matched against fblid for type 1 or against
                    // ffactureid for type 2. With no type set, both filters run with that same id.
                    if (SelectedTypedocument == null || SelectedTypedocument.id == 1)
                    {
                        myexpredetbl = m => m.fblid == Selecteddocumentinfo.id
                            && m.qteretour < m.qte
                            && m.qte > m.qtetrans;
                    }
                    if (SelectedTypedocument == null || SelectedTypedocument.id == 2)
                    {
                        myexpredetffact = m => m.ffactureid == Selecteddocumentinfo.id
                            && m.qteretour < m.qte;
                    }
                }

                // Each filter that was built runs and appends its rows. Receipt lines come first,
                // then invoice lines, so with no type selected the list holds both.
                if (myexpredetbl != null)
                {
                    var producttosearch = detfbl.GetProduitInfo(mycontext.detfbls.Where(myexpredetbl));
                    remplirdata(producttosearch, "detfbl");
                }
                if (myexpredetffact != null)
                {
                    var producttosearch = detffacture.GetProduitInfo(mycontext.detffactures.Where(myexpredetffact));
                    remplirdata(producttosearch, "detffacture");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }


        }


        /// <summary>
        /// Copies each row of the dynamic query result into itemDetailvente. A document value of
        /// "detfbl" marks receipt lines, and any other value is treated as invoice lines.
        /// </summary>
        private void remplirdata(dynamic mydetfact, string document)
        {

            try
            {
                // Numbering starts one above what mycalcul.Count returns for itemDetailvente and
                // rises by one per row. The later invoice pass therefore continues the ids of the
                // receipt pass.
                int myid = mycalcul.Count(itemDetailvente) + 1;
                foreach (var item in mydetfact)
                {
                    var myprodid = (long)item.produitid;
                    var myprod = mycontext.produits.Where(x => x.produitid == myprodid).FirstOrDefault();



                    long? mydetblid = null;
                    long? mydetfactid = null;
                    int taxefamilleid = (int)item.taxefamilleid;
                    string mydocument = null;
                    long myprodid3;
                    long mydocn;
                    // Receipt rows carry detblid and the label "BL", while invoice rows carry
                    // detfactid and "Facture". The other id stays null, and save copies both ids
                    // onto detfbr.
                    if (document == "detfbl")
                    {
                        mydocument = "BL";
                        mydetblid = (long)item.detfblid;



                        myprodid3 = item.fblid;
                        mydocn = item.fbl.fblnumero;

                    }
                    else
                    {
                        mydocument = "Facture";
                        mydetfactid = (long)item.detffactureid;

                        myprodid3 = item.ffactureid;
                        mydocn = item.ffacture.ffacturenumero;
                    }

                    var match = "";
                    Galvalia.Model.produit2 mydecl = null;
                    // Rows with a size/colour variant get link "Taille/Couleur" and their produit2
                    // entity, which AfficherTailleCouleur later collects.
                    if (item.produit2id != null)
                    {
                        match = "Taille/Couleur";
                        long prod2id = item.produit2id;
                        mydecl = mycontext.produit2s.Where(x => x.produit2id == prod2id).FirstOrDefault();
                    }
                    // qtearetour starts at 0, so nothing counts as returned until the user enters
                    // a quantity or Ajouter_ArticleRetour supplies the remainder.
                    itemDetailvente.Add(new MyDetailsInfodet()
                    {
                        id = myid,
                        document = mydocument,
                        documentid = myprodid3,
                        documentnumero = mydocn,
                        Date = item.date,
                        detblid = mydetblid,
                        detfactid = mydetfactid,
                        produitid = (long)item.produitid,
                        taxefamilleid = taxefamilleid,
                        produitcode = item.produit.produitcode,
                        produitlibelle = item.produit.produitlibelle,
                        reference = item.produit.reference,
                        ht = item.ht,
                        ttc = item.ttc,
                        qte = (decimal)item.qte,
                        qteretour = (decimal)item.qteretour,
                        qtearetour = 0,
                        totalht = (decimal)item.totalht,
                        remise = (decimal)item.remise,
                        remise2 = (decimal)item.remise2,
                        taxe1 = (decimal)item.taxe1,
                        taxe2 = (decimal)item.taxe2,
                        taxe3 = (decimal)item.taxe3,
                        taxe4 = (decimal)item.taxe4,
                        vtaxe1 = (decimal)item.vtaxe1,
                        vtaxe2 = (decimal)item.vtaxe2,
                        vtaxe3 = (decimal)item.vtaxe3,
                        vtaxe4 = (decimal)item.vtaxe4,
                        tva = (decimal)item.tva,
                        vtva = (decimal)item.vtva,
                        totalhtnet = item.totalhtnet,
                        totalttcnet = item.totalttcnet,
                        produit2id = (long?)item.produit2id,
                        produit2 = mydecl,
                        link = match
                    });
                    myid += 1;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public MyDetailsInfodet myCurrentItemretour;
        public MyDetailsInfodet MyCurrentItemretour
        {
            get { return myCurrentItemretour; }
            set
            {
                if (myCurrentItemretour == value)
                    return;
                myCurrentItemretour = value;
                RaisePropertyChanged("MyCurrentItemretour");

            }
        }

        /// <summary>
        /// Removes the current return row. Its handler is detached through
        /// itemDetailretour_CollectionChanged, and any exception is ignored.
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
            catch (Exception ex)
            {
            }


        }
        /// <summary>
        /// Empties the whole return list, but only while some return row is current.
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
            catch (Exception ex)
            {
            }


        }
        /// <summary>
        /// With istaillecouleur false, copies the grid selection into the return list. Otherwise it
        /// reads the quantities typed in the size/colour grid for the product chosen in
        /// AfficherTailleCouleur. In both cases it then closes the panel.
        /// </summary>
        [Command]
        public void Ajouter_ArticleRetour(bool istaillecouleur)
        {
            try
            {
                if (istaillecouleur == false)
                {
                    // Nothing is added when nothing is selected in the grid.
                    if (Selecteddocumentinfodet == null)
                        return;
                    foreach (var item in Selecteddocumentinfodet)
                    {
                        MyDetailsInfodet myitem = item as MyDetailsInfodet;
                        // A row whose id is already in the return list is not added twice.
                        var exist = itemDetailretour.Where(x => x.id == myitem.id).FirstOrDefault();
                        if (exist == null)
                        {
                            // Rows with no quantity entered default to the remaining quantity, so
                            // qte 10 with qteretour 4 gives 6. The same object is added, so it
                            // sits in both lists and both handlers are attached to it.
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
                    // mydata2 holds one ExpandoObject per colour, built by remplir_declinaisons.
                    // Each has the keys couleurid, couleur and couleurcode, plus one key per size
                    // id holding the quantity typed.
                    var mydeclns = Galvalia.Model.produit2.GetProduit2Info(mycontext.produit2s.Where(x => x.produitid == CurrentproduitId));
                    foreach (var texpando in mydata2)
                    {

                        ExpandoObject itemObject = (ExpandoObject)texpando;
                        var miteitm = (IDictionary<string, object>)itemObject;

                        int myrowid = (int)miteitm["couleurid"];

                        foreach (KeyValuePair<string, object> myrec in miteitm)
                        {
                            if (myrec.Key != "couleur"
                                && myrec.Key != "couleurid"
                                && myrec.Key != "couleurcode"
                                )
                            {
                                // Every other key is a size id. A non-numeric key makes
                                // Convert.ToInt32 throw, which the outer catch reports.
                                int tailleid = Convert.ToInt32(myrec.Key);
                                // Cells holding "0" or an empty string are skipped.
                                if ((myrec.Value.ToString() != "0") && (myrec.Value.ToString() != ""))
                                {
                                    var SelectedProductct = mydeclns.Where(x => x.couleurid == myrowid && x.tailleid == tailleid).FirstOrDefault();
                                    // The sale line is located by variant, product, document kind
                                    // and document id, all captured earlier by
                                    // AfficherTailleCouleur.
                                    var mydet = itemDetailvente.Where(x => x.produit2id == SelectedProductct.produit2id && x.produitid == CurrentproduitId && x.document == CurrentDocuemnt && x.documentid == CurrentDocuemntId).FirstOrDefault();

                                    var mycalcul = Convert.ToDecimal(myrec.Value.ToString());
                                    if (mydet != null)
                                        if (itemDetailretour.Where(x => x.id == mydet.id).FirstOrDefault() == null)
                                        {
                                            // A quantity above what is still returnable shows the
                                            // message and returns from the whole method. The panel
                                            // then stays open, and rows already added during this
                                            // loop remain.
                                            if ((mycalcul + mydet.qteretour > mydet.qte))
                                            {
                                                DXMessageBox.Show("La quantité saisie est supérieure à la  quantité vendues");
                                                return;
                                            }
                                            // Worked example: 3 units at ht 50 with remise 10 and
                                            // remise2 0 give 150 × 0.9 = 135. The gross total then
                                            // multiplies by (1+taxe1/100), (1+taxe2/100) and
                                            // (1+tva/100).
                                            var totalnet = mycalcul * mydet.ht * (1 - mydet.remise / 100) * (1 - mydet.remise2 / 100);
                                            // A new object is created here, unlike in the
                                            // selection mode, so the sale row's own qtearetour is
                                            // left untouched.
                                            itemDetailretour.Add(new MyDetailsInfodet()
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
                                                qtearetour = mycalcul,
                                                totalht = mycalcul * mydet.ht,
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
                                                totalttcnet = totalnet * (1 + mydet.taxe1 / 100) * (1 + mydet.taxe2 / 100) * (1 + mydet.tva / 100),
                                                produit2id = mydet.produit2id,
                                                produit2 = mydet.produit2
                                            }


                                                );
                                        }
                                }
                            }
                        }
                    }
                }
                // After either mode succeeds, the panel flag is cleared and the view is taken out
                // of the host panel.
                OpenTailleCouleur = false;
                RaisePropertyChanged("OpenTailleCouleur");
                if (myStackPanel != null)
                    if (mytaillecouleurdec != null)
                    {
                        myStackPanel.Children.Remove(mytaillecouleurdec);
                    }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Set by AfficherTailleCouleur and read by the size/colour mode of Ajouter_ArticleRetour
        /// to find the matching sale lines.
        /// </summary>
        long CurrentDocuemntId { get; set; }
        string CurrentDocuemnt { get; set; }
        long CurrentproduitId { get; set; }
        /// <summary>
        /// obj is the clicked sale row. The method records its product and document, replaces any
        /// panel already shown and builds the size/colour grid for that product within that
        /// document.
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
                    if (myStackPanel != null)
                        if (mytaillecouleurdec != null)
                        {
                            // Removing the earlier view first means only one size/colour panel is
                            // in the host at a time.
                            myStackPanel.Children.Remove(mytaillecouleurdec);
                        }

                    produit selectedProduct = mycontext.produits.Where(x => x.produitid == myitem.produitid).FirstOrDefault();
                    // Collects the variants of every loaded sale line that has the same product
                    // and document as the clicked row.
                    ObservableCollection<produit2> distinctprod2 = new ObservableCollection<produit2>(
                        itemDetailvente.Where(
                            x =>
                            x.produitid == selectedProduct.produitid
                            && x.document == myitem.document
                            && x.documentid == myitem.documentid).Select(x => x.produit2));
                    TitleArticle = "Article :" + myitem.produitlibelle + "    Document :" + myitem.document + "  N°:" + myitem.documentnumero.ToString();
                    RaisePropertyChanged("TitleArticle");
                    remplir_declinaisons(distinctprod2);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Bound flag for the size/colour panel. It is an auto-property, so each change is
        /// announced with an explicit RaisePropertyChanged.
        /// </summary>
        public bool OpenTailleCouleur { get; set; }

        /// <summary>
        /// Hides and removes the size/colour panel without reading any quantities.
        /// </summary>
        [Command]
        public void CloseTailleCouleur(object obj)
        {
            try
            {
                OpenTailleCouleur = false;
                RaisePropertyChanged("OpenTailleCouleur");
                if (myStackPanel != null)
                    if (mytaillecouleurdec != null)
                    {
                        myStackPanel.Children.Remove(mytaillecouleurdec);
                    }
            }
            catch (Exception ex)
            {
            }

        }

        Galvalia.Views.retourtaillecouleur mytaillecouleurdec = null;
        StackPanel myStackPanel = null;


        /// <summary>
        /// Captures the host StackPanel from the first non-null argument, and later calls are
        /// ignored. If that argument is not a StackPanel, myStackPanel stays null and no later call
        /// replaces it.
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
        /// Rows of the size/colour grid, one per colour. mydata shows the purchased quantity per
        /// size, and mydata2 holds the quantities the user enters, starting at 0.
        /// </summary>
        public ObservableCollection<object> mydata { get; set; }
        public ObservableCollection<object> mydata2 { get; set; }
        public string TitleArticle { get; set; }
        /// <summary>
        /// Width for the grid, recomputed by remplir_declinaisons.
        /// </summary>
        public double gridwidth { get; set; }
        public IQueryable<taille> LookUptailles { get; set; }
        /// <summary>
        /// Pivots the given variants into colour rows and size columns, then shows a new
        /// retourtaillecouleur view bound to this view model in the host panel.
        /// </summary>
        public void remplir_declinaisons(ObservableCollection<produit2> list_produit2)
        {
            try
            {
                gridwidth = 20;
                mydata = new ObservableCollection<object>();
                mydata2 = new ObservableCollection<object>();
                DbSet<couleur> mycouleurs = (mycontext.couleurs);

                LookUptailles = mycontext.tailles;

                if (list_produit2 != null && list_produit2.Any())
                {
                    // Size columns follow the variants' ordree, and colour rows follow produit2id.
                    var taillenum = list_produit2.OrderBy(p => p.ordree).Select(p => p.tailleid).Distinct();
                    var couleurnum = list_produit2.OrderBy(p => p.produit2id).Select(p => p.couleurid).Distinct();
                    // The lookups are built from the full couleurs and tailles tables.
                    // ToDictionary throws if a table repeats an id, and the silent catch below
                    // then swallows that.
                    Dictionary<int, string> colorLookup = mycouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    Dictionary<int, string> size = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    Dictionary<int, string> colorcode = mycouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);


                    foreach (var item in couleurnum)
                    {
                        dynamic myobj = new ExpandoObject();
                        dynamic mygg = new ExpandoObject();
                        var dictionary = myobj as IDictionary<string, object>;
                        var dictionary2 = (IDictionary<string, object>)mygg;
                        dictionary["couleurid"] = item;
                        // A colour missing from the table shows as "inconnu", and its couleurcode
                        // key is then left out.
                        if (colorLookup.ContainsKey(item))
                            dictionary["couleur"] = colorLookup[item];
                        else
                            dictionary["couleur"] = "inconnu";

                        if (colorcode.ContainsKey(item))
                            dictionary["couleurcode"] = colorcode[item];


                        dictionary2["couleurid"] = item;
                        if (colorLookup.ContainsKey(item))
                            dictionary2["couleur"] = colorLookup[item];
                        else
                            dictionary2["couleur"] = "inconnu";
                        if (colorcode.ContainsKey(item))
                            dictionary2["couleurcode"] = colorcode[item];


                        foreach (var item2 in taillenum)
                        {
                            // A cell exists only for size/colour pairs that are real variants.
                            // Absent pairs have no key, so Ajouter_ArticleRetour never reads them.
                            if (list_produit2.Where(p => p.tailleid == item2 && p.couleurid == item).FirstOrDefault() != null)
                            {


                                long myproduit2id = list_produit2.Where(p => p.tailleid == item2 && p.couleurid == item).FirstOrDefault().produit2id;
                                // The display cell shows the qte of the first sale line with that
                                // variant, rounded by Math.Round's default to-even rule: 2.6
                                // becomes 3 and 2.5 becomes 2.
                                var mydetmvt = itemDetailvente.Where(x => x.produit2id == myproduit2id).FirstOrDefault().qte;
                                dictionary[item2.ToString()] = Math.Round(mydetmvt);
                                dictionary2[item2.ToString()] = 0;
                            }
                            // The width grows by 10 per size for every colour row, so 2 colours
                            // and 3 sizes give 20 + 60 = 80.
                            gridwidth = gridwidth + 10;
                        }



                        mydata.Add(myobj as ExpandoObject);
                        mydata2.Add(mygg as ExpandoObject);

                    }
                }
                RaisePropertyChanged("gridwidth");
                // When there is more than one colour row, the row whose couleurid is -1 is dropped
                // from both lists. Its index is read from mydata before removal so that mydata2
                // stays aligned.
                if (mydata.Count > 1)
                {
                    ExpandoObject myexp = null;
                    foreach (var item in mydata)
                    {
                        IDictionary<string, object> myrow = (ExpandoObject)item;

                        if (myrow.Contains(new KeyValuePair<string, object>("couleurid", -1)))
                        {
                            myexp = myrow as ExpandoObject;
                            break;
                        }

                    }
                    if (myexp != null)
                    {
                        mydata2.RemoveAt(mydata.IndexOf(myexp));
                        mydata.Remove(myexp);
                    }

                }
                // A new view is built on each call, given the size table and this view model as
                // its DataContext.
                mytaillecouleurdec = new Galvalia.Views.retourtaillecouleur(LookUptailles)
                {
                    DataContext = this
                };
                mytaillecouleurdec.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                mytaillecouleurdec.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;


                // Requires myStackPanel from Getgridclinaisons. If it is null, this throws and the
                // empty catch hides it, so no panel appears.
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
        /// mymvts is the window that is closed once the return lines are committed.
        /// </summary>
        [Command]
        public void save(Galvalia.Views.mvtsvente mymvts)
        {
            try
            {


                // Nothing is saved unless a grid selection exists, even if the return list has
                // rows.
                if (Selecteddocumentinfodet == null)
                    return;
                // Uses a separate context and an explicit transaction. All detfbr rows go in one
                // SaveChanges and are committed together, and on any failure they are rolled back
                // and the window stays open.
                using (departmentContext mydepartmentcontext = new departmentContext())
                {
                    try
                    {
                        IsBusy = true;
                        mydepartmentcontext.Database.BeginTransaction();

                        // Rows whose return quantity is 0 or less are not written.
                        foreach (var item in itemDetailretour.Where(x => x.qtearetour > 0))
                        {
                            // The tax amounts cascade. With totalhtnet 171 and tva 19 (other taxes
                            // 0), vtva is 32.49. With taxe1 10 instead, vtaxe1 is 17.1 and tva
                            // applies to 188.1.
                            item.vtaxe1 = item.totalhtnet * item.taxe1 / 100;
                            item.vtaxe2 = item.totalhtnet * (1 + item.taxe1 / 100) * item.taxe2 / 100;
                            item.vtva = item.totalhtnet *
                                (1 + item.taxe1 / 100) *
                                (1 + item.taxe2 / 100) *
                                item.tva / 100;

                            // qte on the saved line is the returned quantity. detfblid and
                            // detffactureid link it back to the originating purchase line, and
                            // totalttc is copied as the row holds it.
                            mydepartmentcontext.detfbrs.Add(new detfbr()
                            {
                                fbrid = _cbr.fbrid,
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
                                detfblid = item.detblid,
                                detffactureid = item.detfactid,
                                produit2id = item.produit2id
                            });

                        }
                        mydepartmentcontext.SaveChanges();
                        mydepartmentcontext.Database.CommitTransaction();
                        IsBusy = false;
                        RaisePropertyChanged("IsBusy");
                        // The window closes only after the commit has succeeded.
                        mymvts.Close();
                    }
                    catch (Exception ex)
                    {
                        mydepartmentcontext.Database.RollbackTransaction();
                        DXMessageBox.Show("Erreur", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
