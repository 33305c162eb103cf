/*
 * Drives the editing panel for the detail lines of one fichesuiveuse record. It lists the lines,
 * fills a form from the selected line, keeps quantity and percentage in step, and saves, corrects
 * or deletes lines. Selecting a row goes through MyCurrentItem, which copies the line into the
 * form properties, while a null selection resets the form for a new line. Save runs on a
 * background task, checks that the percentages stay within 100, and writes through a short-lived
 * departmentContext, while the line list is read through the long-lived mycontext. After a save,
 * delete or refresh, the grid is unselected and MyCurrentItem is cleared, so the form goes back to
 * new-line mode; grid sorting is passed on to the parent fichesuiveuseViewModel.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using MessageBox = System.Windows.MessageBox;



namespace Galvalia.ViewModels
{

    public class detlotfichesuiveuseViewModel : SingleObjectViewModel<fichesuiveuse, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Created on first use of mycontext and kept for the view model's lifetime. Only the
        /// LookUpfichesuiveusedets getter reads through it, while every write in this class opens
        /// its own departmentContext.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        { get { return _context ?? (_context = new departmentContext()); } set { _context = value; } }

        /// <summary>
        /// Built through ViewModelSource so the [Command] methods get generated commands and the
        /// virtual properties such as TileEdit and ISADD get change notification. A null factory is
        /// passed on and replaced in the constructor.
        /// </summary>
        public static new detlotfichesuiveuseViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {

            return ViewModelSource.Create(() => new detlotfichesuiveuseViewModel(unitOfWorkFactory));
        }
        private bool _showProductsPanel = true;
        private int _TabIndex;
        private bool _detenabled = true;
        /// <summary>
        /// lastphase holds the phase of the last saved line. A fresh new-line form copies it into
        /// MyPhaseid, so before any save it starts at 1.
        /// </summary>
        private System.Nullable<int> myPhaseid = 0;
        private System.Nullable<int> lastphase=1;
        /// <summary>
        /// ShowProductsPanel, TabIndex and Detenabled raise no notification in their setters, so
        /// each writer in this class raises ShowProductsPanel and Detenabled explicitly afterwards.
        /// </summary>
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set
            {

                _showProductsPanel = value;


            }
        }
        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                _TabIndex = value;

            }
        }
        public bool Detenabled
        {
            get { return _detenabled; }
            set
            {

                _detenabled = value;

            }
        }
        /// <summary>
        /// Falls back to the default unit-of-work factory when none is given. The save command's
        /// CanExecute reads SelectedProduct, Myqte, mypourcentage and Busy, and the panel starts
        /// hidden.
        /// </summary>
        protected detlotfichesuiveuseViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fichesuiveuses, x => x.fichesuiveusenumero)
        {
            SavefichesuiveusedetCommand = new RelayCommand(ExecuteSavefichesuiveusedet, SavefichesuiveusedetCanExecute);

            ShowProductsPanel = false;


            Detenabled = true;


            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            this.RaisePropertyChanged(vm => vm.Detenabled);





        }
        [Command]
        public void OpenSearchPanel()
        {

            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);



        }

        [Command]
        public void CloseSearchPanel()
        {

            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);


        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public ICommand GetOrderCommand { get; private set; }
        void ExecuteGetLookUpEditCommand(object obj)
        {
        }
        /// <summary>
        /// Stays null until the view calls Getgridfichesuiveusedet, which is why the other methods
        /// check it before calling UnselectAll.
        /// </summary>
        GridControl gridfichesuiveusedet { get; set; }
        /// <summary>
        /// Receives the grid from the view, hooks its EndSorting, and puts the form in new-line
        /// mode: a blank Selectedfichesuiveusedet, ISADD true, and MyCurrentItem cleared, which
        /// also resets the form fields. A null argument does nothing.
        /// </summary>
        [Command]
        public void Getgridfichesuiveusedet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridfichesuiveusedet = obj as GridControl;
                    gridfichesuiveusedet.EndSorting += Gridfichesuiveusedet_EndSorting;

                    Selectedfichesuiveusedet = new fichesuiveusedet();
                    ISADD = true;
                    if (gridfichesuiveusedet != null)
                    {
                        gridfichesuiveusedet.UnselectAll();
                    }
                    MyCurrentItem = null;





                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends only the first sort column and the name of its order to the parent's
        /// MySortingToPrint. Sorting by priorite descending sends "priorite" and "Descending"; with
        /// no sort it sends "pourcentage" and "Ascending". Any error, including a parent of another
        /// type, is shown in a message box.
        /// </summary>
        private void Gridfichesuiveusedet_EndSorting(object sender, RoutedEventArgs e)
        {
            try
            {
                string myfield = "pourcentage";
                string myfilter = "Ascending";
                if (gridfichesuiveusedet.SortInfo.Count > 0)
                {
                    myfield = gridfichesuiveusedet.SortInfo[0].FieldName;
                    myfilter = gridfichesuiveusedet.SortInfo[0].SortOrder.ToString();
                }
                ParentViewModel = ParentViewModel as fichesuiveuseViewModel;
                (ParentViewModel as fichesuiveuseViewModel).MySortingToPrint(myfield, myfilter);



            }
            catch (Exception d)
            {
                MessageBox.Show(d.Message);
            }


        }
        /// <summary>
        /// Switches the form to correction mode. Edits to Myqte then stop updating the percentage,
        /// and saving rescales the whole sheet instead of updating one line.
        /// </summary>
        private bool _ISCORRECTION;
        public bool ISCORRECTION
        {
            get
            {
                return _ISCORRECTION;
            }
            set
            {
                _ISCORRECTION = value;
                this.RaisePropertyChanged(vm => vm.ISCORRECTION);
            }
        }

        /// <summary>
        /// changep and changeq are set while one of Mypourcentage and Myqte recomputes the other. A
        /// write-back of the derived value that arrives during the notification then stops at the
        /// guard instead of recomputing the first value; each flag is cleared in a finally.
        /// </summary>
        private decimal myqte;
        private bool changep;
        private bool changeq;

        public decimal Myqte
        {
            get
            {
                return myqte;
            }

            // Derives the percentage from the sheet quantity Entity.qte: Entity.qte 200 and Myqte
            // 50 give 50 / 200 * 100 = 25. If Entity.qte is 0 or less, the percentage is 0. Myqte
            // is notified before the correction check, so in correction mode only the quantity
            // changes.
            set
            {
                try
                {
                    if (myqte != value)
                    {
                        myqte = value;

                        this.RaisePropertyChanged(x => x.Myqte);
                        if (ISCORRECTION) return;


                        if (changep) return;
                        changeq = true;
                        if (Entity.qte > 0)
                        {
                            mypourcentage = value / Entity.qte * 100;
                        }
                        else mypourcentage = 0;
                        this.RaisePropertyChanged(x => x.Mypourcentage);

                    }
                }
                finally
                {
                    // Runs on every path, including the early returns, so changeq is false again
                    // after every assignment.
                    changeq = false;
                }
            }

        }

        private decimal myqtereel;

        public decimal Myqtereel
        {
            get
            {
                return myqtereel;
            }

            set
            {
                if (myqtereel != value)
                {
                    myqtereel = value;

                }
                this.RaisePropertyChanged(x => x.Myqtereel);
            }
        }
        private bool stockclient;

        public bool Stockclient
        {
            get
            {
                return stockclient;
            }

            set
            {
                if (stockclient != value)
                {
                    stockclient = value;

                }
                this.RaisePropertyChanged(x => x.Stockclient);
            }
        }
        private decimal mypourcentage;

        public decimal Mypourcentage
        {
            get
            {
                return mypourcentage;
            }

            // The reverse of Myqte: Myqte = Entity.qte * percentage / 100, so Entity.qte 200 and
            // 10 give 20. The field myqte is written directly, so Myqte's own recalculation does
            // not run, and ISCORRECTION is not checked here.
            set
            {
                try
                {
                    if (mypourcentage != value)
                    {
                        {
                            mypourcentage = value;

                            this.RaisePropertyChanged(x => x.Mypourcentage);
                            if (changeq) return;
                            changep = true;


                            myqte = Entity.qte * value / 100;
                            this.RaisePropertyChanged(x => x.Myqte);
                        }

                    }
                }
                finally
                {
                    changep = false;
                }
            }
        }
        private long myProductid;


        public long MyProductid
        {
            get
            {
                return myProductid;
            }

            set
            {
                if (myProductid != value)
                {
                    myProductid = value;

                }
                this.RaisePropertyChanged(x => x.MyProductid);
            }
        }
        private detfbl selecteddetfbl;

        public detfbl Selecteddetfbl
        {
            get
            {
                return selecteddetfbl;
            }

            set
            {
                if ((selecteddetfbl != value))
                {
                    selecteddetfbl = value;

                }
                this.RaisePropertyChanged(x => x.Selecteddetfbl);
            }
        }




        private produit selectedProduct2;

        public produit SelectedProduct2
        {
            get
            {
                return selectedProduct2;
            }

            set
            {
                if ((selectedProduct2 != value))
                {
                    selectedProduct2 = value;

                }
                this.RaisePropertyChanged(x => x.SelectedProduct2);
                // Copies every non-null product to SelectedProduct, and null clears it. Save and
                // its CanExecute read SelectedProduct, so they follow what the form picks here.
                if (value != null) SelectedProduct = value;
                else if (SelectedProduct != value) SelectedProduct = null;
            }
        }
        private produit selectedProduct;

        public produit SelectedProduct
        {
            get
            {
                return selectedProduct;
            }

            set
            {
                if ((selectedProduct != value))
                {
                    selectedProduct = value;

                }
                this.RaisePropertyChanged(x => x.SelectedProduct);
            }
        }
       
        /// <summary>
        /// A value of 0 means no priority was entered; adding a line then computes one.
        /// </summary>
        private int mypriorite;

        public int Mypriorite
        {
            get
            {
                return mypriorite;
            }

            set
            {
                if (mypriorite != value)
                {
                    mypriorite = value;

                }
                this.RaisePropertyChanged(x => x.Mypriorite);
            }
        }
        private phaseproduction selectedPhase;

        public phaseproduction SelectedPhase
        {
            get
            {
                return selectedPhase;
            }

            set
            {
                if ((selectedPhase != value))
                {
                    selectedPhase = value;

                }
                this.RaisePropertyChanged(x => x.SelectedPhase);
            }
        }
        public System.Nullable<int> MyPhaseid
        {
            get
            {
                return myPhaseid;
            }

            set
            {
                if (myPhaseid != value)
                {
                    myPhaseid = value;
                    
                }
                this.RaisePropertyChanged(x => x.MyPhaseid);
            }
        }
        private fichesuiveusedet myCurrentItem;

        public fichesuiveusedet MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {

                try
                {

                    // A null selection first resets the form for a new line: blank detail, ISADD
                    // true, zero real quantity, no client stock, and the phase of the last saved
                    // line. If the percentage was not already 0, the Mypourcentage setter also
                    // sets myqte to 0.
                    if (value == null)
                    {
                        Selectedfichesuiveusedet = new fichesuiveusedet();
                        SelectedProduct2 = null;

                        ISADD = true;
                        TileEdit = "Détails fichesuiveusedet:" + "Nouveau";
                        changep = true;
                        Mypourcentage = 0;
                        
                        ISCORRECTION=false;
                        Myqtereel = 0;
                        Stockclient = false;
                        MyPhaseid = lastphase;
                    }
                    // The reset above runs even when the selection was already null; only the
                    // notification is skipped then.
                    if (myCurrentItem == value)
                        return;
                    myCurrentItem = value;

                    this.RaisePropertyChanged(x => x.MyCurrentItem);
                    if (MyCurrentItem != null)
                    {
                        Selectedfichesuiveusedet = myCurrentItem;
                        // Myqte is not copied from the line. When the percentage differs from the
                        // current one, the Mypourcentage setter recomputes it from Entity.qte.
                        Mypourcentage = Selectedfichesuiveusedet.pourcentage;
                        // Must come before MyProductid and TileEdit, which read SelectedProduct2
                        // and the selectedProduct field it fills. A line whose produit is null
                        // stops the copy here, leaving the later fields unchanged, and the
                        // exception is swallowed.
                        SelectedProduct2 = Selectedfichesuiveusedet.produit;
                        MyProductid = SelectedProduct2.produitid;
                        Myqtereel = Selectedfichesuiveusedet.qtereel;
                        Stockclient = Selectedfichesuiveusedet.stockclient;

                        SelectedPhase = Selectedfichesuiveusedet.phaseproduction;
                        MyPhaseid = Selectedfichesuiveusedet.phaseproductionid;
                        Mypriorite= Selectedfichesuiveusedet.priorite;
                        this.RaisePropertyChanged(x => x.SelectedPhase);

                        ISADD = false;
                        ISCORRECTION = false;
                        TileEdit = "Détails fichesuiveusedet:" + Selectedfichesuiveusedet.fichesuiveusedetid.ToString() + " " + selectedProduct.produitlibelle;


                    }

                }
                catch (Exception f)
                {
                }
            }
        }
        /// <summary>
        /// Raises this class's own PropertyChanged event; the setters in this class notify through
        /// RaisePropertyChanged instead.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Only raises change notification for LookUpfichesuiveusedets. When the bound grid reads
        /// the getter again, it runs a fresh query.
        /// </summary>
        private void remplir_gridfichesuiveusedet()
        {
            try
            {
                this.RaisePropertyChanged(x => x.LookUpfichesuiveusedets);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Only opens the panel, because the form already holds the selected line from
        /// MyCurrentItem.
        /// </summary>
        [Command]
        public void Editfichesuiveusedet()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (Exception d)
            {
                MessageBox.Show(d.Message);
            }
        }
        /// <summary>
        /// Clears the selection so that MyCurrentItem's null path resets the form, then shows the
        /// panel.
        /// </summary>
        [Command]
        public void Addfichesuiveusedet(object arr)
        {
            try
            {
                if (gridfichesuiveusedet != null)
                {
                    gridfichesuiveusedet.UnselectAll();
                }
                MyCurrentItem = null;


                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (Exception d)
            {
                MessageBox.Show(d.Message);
            }
        }


        /// <summary>
        /// The lookup collections come from base helpers keyed by the given property expressions.
        /// Products are shaped by produit.GetProduitInfo3 with a null second argument.
        /// </summary>
        public IEntitiesViewModel<phaseproduction> LookUpPhases => GetLookUpEntitiesViewModel((nomenclaturedetViewModel x) => x.LookUpPhases, x => x.phaseproductions);


        public IEntitiesViewModel<produit> LookUpproduits => GetLookUpProjectionsViewModel((fichesuiveusedetViewModel x) => x.LookUpproduits, x => x.produits,
            query => (produit.GetProduitInfo3(query,null)));

        private void remplirdetfl(object idprod)
        {
        }
        private System.Linq.IQueryable<detfbl> _LookUpdetfbls;
        public System.Linq.IQueryable<detfbl> LookUpdetfbls
        {
            get
            {
                return _LookUpdetfbls;
            }
            set
            {
                _LookUpdetfbls = value;

                this.RaisePropertyChanged(x => x.LookUpdetfbls);
            }
        }
        private System.Linq.IQueryable<fichesuiveusedet> _LookUpfichesuiveusedets;
        public System.Linq.IQueryable<fichesuiveusedet> LookUpfichesuiveusedets
        {
            get
            {
                try
                {
                    // Runs a new query on every read, so any value stored by the setter is
                    // replaced on the next read.
                    _LookUpfichesuiveusedets =fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid));
                    // When the sheet has no lines and has a nomenclatureid, reading this property
                    // also inserts lines copied from the nomenclature with the same produitid and
                    // nomenclatureid, then queries again.
                    if ((_LookUpfichesuiveusedets == null) || (!_LookUpfichesuiveusedets.Any()))
                    {
                        if (Entity.nomenclatureid != null)
                        {
                        nomenclature mynomenclature = mycontext.nomenclatures.AsNoTracking().Where(x => x.produitid == Entity.produitid&&x.nomenclatureid== Entity.nomenclatureid).FirstOrDefault();

                            if (mynomenclature != null)
                            {
                                IQueryable<nomenclaturedet> mydets = mycontext.nomenclaturedets.AsNoTracking().Where(x => x.nomenclatureid == mynomenclature.nomenclatureid);
                                decimal rport;rport = 0;
                                // Scales nomenclature quantities to the sheet: Entity.qte 500 and
                                // a nomenclature qte of 100 give 5, so a component qte of 2
                                // becomes 10. If either quantity is 0 or less, the factor stays 0
                                // and every seeded qte is 0. Percentage, phase and priority are
                                // copied unchanged.
                                if (mynomenclature.qte > 0 && Entity.qte > 0)
                                {
                                    rport = Entity.qte / mynomenclature.qte;
                                }
                                using (departmentContext db = new departmentContext()) try
                                {
                                    // All seeded lines go in one transaction on a separate
                                    // context, so a failure rolls them all back and the sheet
                                    // stays without lines.
                                    db.Database.BeginTransaction();
                                    foreach (nomenclaturedet mydet in mydets)
                                            db.fichesuiveusedets.Add(new fichesuiveusedet
                                            {
                                                fichesuiveuseid = Entity.fichesuiveuseid,
                                                produitid = mydet.produitid,
                                                pourcentage = mydet.pourcentage,
                                                    qte = mydet.qte * rport,
                                                    qtereel = 0,
                                                    qtestock = 0,
                                                phaseproductionid=mydet.phaseproductionid,
                                                    priorite=mydet.priorite
                                            });
                                    db.SaveChanges();
                                    db.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    db.Database.RollbackTransaction();
                                    MessageBox.Show(ex.InnerException.Message) ;

                                }
                                    _LookUpfichesuiveusedets =fichesuiveusedet.GetfichesuivedetInfo(mycontext.fichesuiveusedets.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid));

                                }
                        }
                    }

                    // FirstOrDefault runs the query once more. It returns null instead of an empty
                    // query when there are still no lines, and the catch also returns null on any
                    // error.
                    if (_LookUpfichesuiveusedets.FirstOrDefault() != null) return _LookUpfichesuiveusedets;
                    else return null;
                }
                catch (Exception ex)
                {

                    return null;
                }
            }

            set
            {
                try
                {
                    // Only stored and notified; the next read overwrites it with a new query.
                    _LookUpfichesuiveusedets = value;
                    this.RaisePropertyChanged(x => x.LookUpfichesuiveusedets);
                }
                catch (Exception ex)
                {
                    
                }
            }
        }
        private fichesuiveusedet selectedfichesuiveusedet;

        public fichesuiveusedet Selectedfichesuiveusedet
        {
            get
            {
                return selectedfichesuiveusedet;
            }

            set
            {
                if (selectedfichesuiveusedet == value)
                    return;
                selectedfichesuiveusedet = value;

                this.RaisePropertyChanged(x => x.Selectedfichesuiveusedet);
            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilefichesuiveusedet { get; set; }
        /// <summary>
        /// When ISADD is true, saving inserts a new line; when it is false, saving updates or
        /// corrects Selectedfichesuiveusedet.
        /// </summary>
        public virtual bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }



        public ICommand SavefichesuiveusedetCommand { get; set; }
        /// <summary>
        /// Asks the base class to refresh its lookup collections; any error is ignored.
        /// </summary>
        [Command]
        public void Afficherfichesuiveusedet(object obj)
        {
            try
            {

                RefreshLookUpCollections(true);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// True when no save is running. The save sets it to false so that CanExecute disables the
        /// command until the task ends.
        /// </summary>
        bool Busy = true;
        /// <summary>
        /// Does the work on a pool thread after a 100 ms pause. After the await, it refreshes the
        /// list and clears the selection and SelectedProduct, which puts the form back in new-line
        /// mode and disables Save until a product is chosen again.
        /// </summary>
        async void ExecuteSavefichesuiveusedet(object o)
        {
            Busy = false;
            await Task.Run(() =>
            {
                System.Threading.Thread.Sleep(100);

                try
                {
                    decimal mycout;
                    mycout = 0;
                    // Cost uses pamp when it is not zero, and ht_achat otherwise: pamp 0, ht_achat
                    // 4 and Myqte 25 give 100.
                    if (SelectedProduct.pamp != 0)
                    {
                        mycout = SelectedProduct.pamp * Myqte;
                    }
                    else
                    {
                        mycout = SelectedProduct.ht_achat * Myqte;
                    }
                    ;
                    if (ISADD) 
                    {
                        // Rejects a new line that would take the sheet past 100 percent, so
                        // existing lines summing to 70 allow up to 30. When the list is null (no
                        // lines), the check is skipped.
                        if(LookUpfichesuiveusedets!=null)

                        if ((LookUpfichesuiveusedets.Sum(x=>x.pourcentage)+Mypourcentage)>100)
                        {
                                    MessageBox.Show("Pourcentage non valide");
                                    return;
                                }
                        
                        
                        // When no priority was entered, one is computed as mycalcul.Count over the
                        // current list plus one.
                        int mypriorite=Mypriorite;
                        if (mypriorite==0)
                            mypriorite = mycalcul.Count(LookUpfichesuiveusedets) + 1;

                            using (departmentContext db = new departmentContext())
                            {
                                db.fichesuiveusedets.Add(new fichesuiveusedet
                                {
                                    fichesuiveuseid = Entity.fichesuiveuseid,
                                    produitid = SelectedProduct.produitid,

                                    qte = Myqte,
                                    pourcentage = Mypourcentage,
                                    cout = mycout, 
                                    qtereel = Myqtereel,
                                    stockclient = Stockclient,
                                    phaseproductionid=MyPhaseid
                                    ,
                                    priorite = mypriorite
                                });
                            
                            db.SaveChanges();
                            }
                            // Remembered so the next new-line form starts with this phase.
                            lastphase = MyPhaseid;
                        }
                        
                        
                    else
                    {
                        // On edit, the line's own stored percentage is left out of the sum. A line
                        // at 30 in a sheet totalling 100 can then be set to any value up to 30.
                        if (LookUpfichesuiveusedets != null)

                            if (LookUpfichesuiveusedets.Where(x => !x.fichesuiveusedetid.Equals(Selectedfichesuiveusedet.fichesuiveusedetid)).Sum(x => x.pourcentage) + Mypourcentage > 100)
                                {
                            MessageBox.Show("Pourcentage non valide");
                            return;
                        }

                       if (ISCORRECTION)
                        {

                            if (Selectedfichesuiveusedet.pourcentage <= 0)
                            {
                                MessageBox.Show("Pourcentage non valide");
                                return;
                            }
                        
                            // Back-computes the sheet quantity from this line, using its stored
                            // percentage rather than Mypourcentage: Myqte 30 at 15 percent gives
                            // 30 * 100 / 15 = 200, rounded to a whole number.
                            decimal qteg = decimal.Round(Myqte * 100 / Selectedfichesuiveusedet.pourcentage);
                            if (MessageBox.Show("Vous souhaitez appliquer Correction sur qte global? qtetotal=" + qteg.ToString("0.000"), "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {

                                using (departmentContext db = new departmentContext()) try
                                {
                                    db.Database.BeginTransaction();

                                    // The sheet quantity and every line's qte change in one
                                    // transaction. Each line gets qteg * pourcentage / 100, so 200
                                    // at 40 percent gives 80. The parent is refreshed only after
                                    // the commit.
                                    db.Database.ExecuteSqlRaw("update fichesuiveuses set qte={0} where fichesuiveuseid={1}", qteg, Entity.fichesuiveuseid);

                                    var thisaffs = db.fichesuiveusedets.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid);
                                    if (thisaffs != null)
                                        if (thisaffs.Any())
                                        {
                                            foreach (fichesuiveusedet thisaff in thisaffs)
                                            {
                                                thisaff.qte = qteg * thisaff.pourcentage / 100;
                                                db.fichesuiveusedets.Attach(thisaff);
                                                db.Entry(thisaff).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                            }
                                            db.SaveChanges();
                                        }

                                    db.Database.CommitTransaction();

                                    ParentViewModel = ParentViewModel as fichesuiveuseViewModel;
                                    (ParentViewModel as fichesuiveuseViewModel).myrefresh();
                                }
                                catch (Exception ex)
                                {
                                    db.Database.RollbackTransaction();
                                }

                            }
                        }
                        else
                        {
                            // The form values are copied onto the selected line, which is attached
                            // to a fresh context and marked Modified, so SaveChanges writes all of
                            // its columns.
                            using (departmentContext db = new departmentContext())
                            {
                                Selectedfichesuiveusedet.produit = SelectedProduct;
                                Selectedfichesuiveusedet.produitid = SelectedProduct.produitid;
                                Selectedfichesuiveusedet.stockclient = Stockclient;

                                Selectedfichesuiveusedet.qte = Myqte;
                                Selectedfichesuiveusedet.qtereel = Myqtereel;
                                Selectedfichesuiveusedet.stockclient = Stockclient;
                                Selectedfichesuiveusedet.pourcentage = Mypourcentage;
                                
                                Selectedfichesuiveusedet.cout = mycout;

                                Selectedfichesuiveusedet.priorite = Mypriorite;

                                Selectedfichesuiveusedet.phaseproduction = SelectedPhase;
                                Selectedfichesuiveusedet.phaseproductionid = MyPhaseid;


                                db.fichesuiveusedets.Attach(Selectedfichesuiveusedet);
                                db.Entry(Selectedfichesuiveusedet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                
                                db.SaveChanges();
                            }
                        }
                        // Runs after a correction as well as after an update, so the next new line
                        // starts with this phase.
                        lastphase = MyPhaseid;
                    }
                }
                
                catch (DbException e)
                {
                    MessageBox.Show(e.Message, "Erreur: " + e.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show((ex.InnerException ?? ex).ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally { Busy = true; }
            });

            Busy = true;
            try
            {
                remplir_gridfichesuiveusedet();
                if (gridfichesuiveusedet != null)
                {
                    gridfichesuiveusedet.UnselectAll();
                }
                MyCurrentItem = null;             
                SelectedProduct = null;
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Enables Save only when a product is chosen, quantity and percentage are both above zero,
        /// and no save is running. Myqte 0 keeps it disabled whatever the percentage.
        /// </summary>
        private bool SavefichesuiveusedetCanExecute(object o)
        {
            if (SelectedProduct == null)
                return false;

            if (Myqte<=0 || mypourcentage<=0)
                return false;
            if (!Busy) return false;

            return true;

        }
        /// <summary>
        /// Re-notifies the list and clears the selection, which leaves the form in new-line mode.
        /// </summary>
        [Command]
        public void Refreshfichesuiveusedet(object arr)
        {
            try
            {
                remplir_gridfichesuiveusedet();
                if (gridfichesuiveusedet != null)
                {
                    gridfichesuiveusedet.UnselectAll();
                }
                MyCurrentItem = null;
            }

            catch (Exception d)
            {
                MessageBox.Show(d.Message);
            }

        }
        /// <summary>
        /// Does nothing when no line is selected or the user answers No. The line is looked up
        /// again by id in a fresh context, so a line that is already gone is skipped without a
        /// message.
        /// </summary>
        [Command]
        public void Deletefichesuiveusedet(object arr)
        {
            try
            {
                if (myCurrentItem == null)
                    return;
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (departmentContext db = new departmentContext())
                {
                    var fichesuiveusedets = db.fichesuiveusedets.Where(x=>x.fichesuiveusedetid==myCurrentItem.fichesuiveusedetid).FirstOrDefault();
                    if (fichesuiveusedets != null)
                    {
                        db.fichesuiveusedets.Remove(fichesuiveusedets);
                        db.SaveChanges();
                    }
                }



                // Resets the list and the form the same way a save does.
                remplir_gridfichesuiveusedet();
                if (gridfichesuiveusedet != null)
                {
                    gridfichesuiveusedet.UnselectAll();
                }
                MyCurrentItem = null;



            }
            catch (Exception ed)
            {
                MessageBox.Show(ed.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
    }


}
