/*
 * Builds and maintains the detail lines of a stock-count ("inventaire") document: it adds or
 * accumulates counted quantities per product variant, recomputes each line's movement quantity
 * since it was counted, and prints the lines in four report layouts. Writes go through short-lived
 * departmentContext instances inside explicit transactions, while lookups and movement sums read
 * from the shared mycontext. After each write, remplirgrid reloads the grid. loadgrid must run
 * first, because it captures the GridControl that Print reads and sets the flags the view binds
 * to. The remaining properties hold selection state that the dialogs and the add logic share.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Galvalia.Common;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Galvalia.Views;
using System.Threading;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public partial class inventaireViewModel : SingleObjectViewModel<inventaire, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Recomputes qteav on every loaded line from the document lines of that product dated
        /// strictly after the line's dateaffectaion. It writes all lines in one transaction, so
        /// either every line is updated or none is.
        /// </summary>
        public void Miseajour(object obj)
        {
            try
            {
                // Validated documents are left untouched, and no prompt appears.
                if (!Entity.validee)
                {
                   if ( DXMessageBox.Show("Confirmation", "Déclencher mise a jour ?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Writes use this separate context, while the movement sums below are read
                        // from mycontext with AsNoTracking, so those reads do not join this
                        // transaction.
                        using (var myc = new departmentContext())
                        {
                            decimal QteVenteApardate = 0;
                           decimal QteAcHPaApardate = 0;
                            decimal QteBonSortieApardate = 0;
                            decimal QteRetourApardate = 0;
                            decimal StockFinal = 0;
                            try
                            {
                              
                                // The transaction is opened inside the try, so a failure anywhere
                                // from here on, the progress dialog included, reaches the rollback
                                // below.
                                myc.Database.BeginTransaction();
                                pb = new ProgressDialog();
                                // The progress range is 1 to the number of lines, and Index is
                                // advanced once per line before each report.
                                pb.SetProgressProprity(1, LookUpdetinventaires.Count(), false);
                                pb.Show();
                                int Index = 1;
                                foreach (var i in LookUpdetinventaires)
                                {
                                    // Each sum subtracts returned quantity from the line quantity,
                                    // and only rows dated after the moment the line was counted
                                    // are included.
                                    QteAcHPaApardate = mycontext.detfbls.AsNoTracking().Where(x => x.date > i.dateaffectaion && x.produitid == i.produitid).Sum(x => x.qte - x.qteretour);

                                    QteVenteApardate = mycontext.detcbls.AsNoTracking().Where(x => x.date > i.dateaffectaion && x.produitid == i.produitid).Sum(x => x.qte - x.qteretour);
                                    QteBonSortieApardate = mycontext.detbonsorties.AsNoTracking().Where(x => x.date > i.dateaffectaion && x.produitid == i.produitid).Sum(x => x.qte);

                                    decimal QteRetourClientApardate = mycontext.detctickets.AsNoTracking().Where(x => x.date > i.dateaffectaion && x.produitid == i.produitid).Sum(x => x.qte);

                                    QteRetourApardate = QteRetourClientApardate;

                                    // Purchases, issue slips and sales are added and ticket
                                    // returns subtracted, e.g. 10 + 2 + 3 - 1 = 14.
                                    StockFinal = QteAcHPaApardate + QteBonSortieApardate + QteVenteApardate - QteRetourApardate;
                                    i.qteav = StockFinal;

                                    // The line comes from the grid collection and is not tracked
                                    // by myc, so it is attached and marked Modified, which writes
                                    // all of its columns.
                                    myc.detinventaires.Attach(i);
                                    myc.Entry<detinventaire>(i).State = EntityState.Modified;
                                    // Saving per line only sends the statements; nothing is
                                    // permanent until the commit after the loop.
                                    myc.SaveChanges();
                                    Index += 1;

                                    pb.UpdateProgress(Index);
                                }
                                myc.Database.CommitTransaction();
                            }
                            catch (Exception err)
                            {
                                // After the rollback the error is shown, and the grid is refilled
                                // from the saved values.
                                myc.Database.RollbackTransaction();
                                DXMessageBox.Show(err.Message);
                            }
                        }
                        // Runs after a commit or a rollback alike, so the grid always shows what
                        // the database now holds.
                        remplirgrid();
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Set by loadgrid from the command parameter and read by Print to get the rows currently
        /// visible.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }

        /// <summary>
        /// Load command of the view. Only the first non-null GridControl passed in is kept. Any
        /// exception is swallowed, and Loadedcommande ends up true either way.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                    }
                }
                _is_first = false;
                IsNew = base.IsNew();
                this.RaisePropertyChanged(x => x.IsNew);
                IsValider = !Entity.validee;
                this.RaisePropertyChanged(x => x.IsValider);
                // An existing document gets its lines, its grouping type, the group list and the
                // selected group restored from the entity's stored typegroupe and groupeid.
                if (!base.IsNew())
                {
                    Loadedcommande = true;
                    remplirgrid();
                    TypeGroupe = Entity.typegroupe;
                    RemplirGroupe(TypeGroupe);
                    SelectedGroupe = ProduitGroupe.Where(x => x.id == Entity.groupeid).FirstOrDefault();
                    MytypeGroupeid = Entity.groupeid;

                }
               
               
                // The view refresh is deferred until the dispatcher is idle, and the action then
                // runs on a thread-pool thread (see UiLoaded).
                if (_is_Refresh)
                {
                    LaunchThisWhenUiLoaded(() =>
                    {
                       
                        // refrechcolumns is false during the refresh so that the Myviewid setter
                        // sends no "Myviewrefrech" message.
                        refrechcolumns = false;
                        Refresh();
                        refrechcolumns = true;
                       
                        
                    });

                }

            }
            catch (Exception e)
            {


            }
            Loadedcommande = true;
        }

        #region currentview

        /// <summary>
        /// Reloads the list of saved views for this class. The current view id is kept across the
        /// reload.
        /// </summary>
        public virtual void Refresh()
        {
            try
            {

               
                {

                    // The id is captured before _view is replaced and then assigned again, so the
                    // selection is reapplied against the new list.
                    var id = Myviewid;
                    _view = mydbinit.GetListMasterview(Classename, mydbinit.mycontext);
                    this.RaisePropertyChanged(x => x.Lookupviews);
                  
                    Myviewid = id;
                    this.RaisePropertyChanged(x => x.Myviewid);
                 
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion

      
        /// <summary>
        /// obj selects the report. "0" and "1" print every visible line in the non-valued and
        /// valued layouts. "2" and "3" print only lines whose ecart is not zero. Any other value
        /// prints nothing.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                if (Entity != null)
                {
                    // Uses the grid's VisibleItems rather than the loaded collection, so the
                    // current grid filtering and sorting carry into the report.
                    var listdetail = ((((DevExpress.Xpf.Grid.DataControlBase)this.grid_detail).VisibleItems) as ObservableCollection<object>).Select(x => x as detinventaire).ToList();
                    if (listdetail == null || !listdetail.Any())
                    {
                        return;
                    }
                    ObservableCollection<detinventaire> alllist = new ObservableCollection<detinventaire>(listdetail);
                    MyMasterObjectSource ms = new MyMasterObjectSource();
                    // The report source also receives the document's site and the document itself,
                    // each as a one-row collection.
                    ms.sites=new ObservableCollection<site>(mycontext.sites.Where(x => x.siteid == Entity.siteid).ToList());
                    ms.inventaires = new ObservableCollection<inventaire>(mycontext.inventaires.Where(x => x.inventaireid == Entity.inventaireid).ToList());
                     if(obj.ToString() == "0")
                    {
                        ms.detinventaires = alllist;
                        mycalcul.ShowReport(ms, "inventairenonvalorise"); }
                    else if (obj.ToString() == "1")
                    {
                        ms.detinventaires = alllist;
                        mycalcul.ShowReport(ms, "inventaire");
                    }
                    else if (obj.ToString()=="2")
                    {
                        alllist =new ObservableCollection<detinventaire>(alllist.Where(x=>x.ecart!=0m).ToList());
                        ms.detinventaires = alllist;
                        mycalcul.ShowReport(ms, "ecartinventairevalorise");
                    }
                    else if (obj.ToString() == "3")
                    {
                        alllist = new ObservableCollection<detinventaire>(alllist.Where(x => x.ecart != 0m).ToList());
                        ms.detinventaires = alllist;
                        mycalcul.ShowReport(ms, "ecartinventairenonvalorise");
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

       
        /// <summary>
        /// Stores one pending action. A later call replaces an action that has not yet run.
        /// </summary>
        public void LaunchThisWhenUiLoaded(Action toExec)
        {
            try
            {
                ActionToExecuteWhenUiLoaded = toExec;
                // This DispatcherTimer constructor starts the timer, and ContextIdle priority
                // makes it fire only after higher-priority dispatcher work such as layout and
                // rendering is done.
                dispatchTimer = new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ContextIdle, UiLoaded, Application.Current.Dispatcher);
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Timer tick handler. It stops the timer so the tick fires once, then awaits the stored
        /// action on a thread-pool thread. Exceptions are swallowed.
        /// </summary>
        protected async void UiLoaded(object sender, EventArgs e)
        {
            try
            {
                ((DispatcherTimer)sender).Stop(); // Forget the event for now
                if (ActionToExecuteWhenUiLoaded != null)
                {
                    // Run the current action on another Thread.
                    await Task.Run(ActionToExecuteWhenUiLoaded);
                }
            }
            catch (Exception ex)
            {
            }

        }
        public bool Loadeddetail { get; set; }
        public bool Loadecommandebl { get; set; }
        public bool Loadedcommande { get; set; }

        /// <summary>
        /// The site is copied into the entity only while the document is new, so an existing
        /// document keeps its stored siteid.
        /// </summary>
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }

            set
            {
                if (_Mysiteid == value)
                {
                    return;
                }

                _Mysiteid = value;

                this.RaisePropertyChanged(x => x.Mysiteid);
                if (base.IsNew())
                {
                    Entity.siteid = Mysiteid;

                }

            }
        }
        public long? Myfournisseurid
        {
            get
            {
                return myfournisseurid;
            }

            set
            {
                if (myfournisseurid == value)
                {
                    return;
                }

                myfournisseurid = value;

                this.RaisePropertyChanged(x => x.Myfournisseurid);

            }
        }
        /// <summary>
        /// The value is expected to be a DevExpress thread-safe proxy row. It is unwrapped to its
        /// original fournisseur, a null value clears Selectedfournisseur, and change notification
        /// is raised even when the value is unchanged.
        /// </summary>
        public object Selectedfournisseur2
        {
            get
            {
                return selectedfournisseur2;
            }
            set
            {
                if (selectedfournisseur2 != value)
                {
                    selectedfournisseur2 = value;
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur2);
                if (value != null)
                {
                    // Any other non-null type makes this cast throw.
                    var proxy = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    var original = proxy.OriginalRow;
                    if (original != null)
                        Selectedfournisseur = (fournisseur)original;
                    else
                    {
                        Selectedfournisseur = null;
                    }
                }
                else
                {
                    if (Selectedfournisseur != value)
                    {
                        Selectedfournisseur=null;
                    }
                }
            }
        }
        public long Myproduitid
        { 
            get
            {
                return myproduitid;
            }
            set
            {
                if (myproduitid == value)
                {
                    return;
                }
                myproduitid = value;

                this.RaisePropertyChanged(x => x.Myproduitid);
            }
        }
        public produit2 Selectedproduit2
        {
            get { return selectedproduit2; }
            set
            {
                if (selectedproduit2 == value)
                {
                    return;
                }

                selectedproduit2 = value;
                this.RaisePropertyChanged(x => x.Selectedproduit2);
            }
        }
        public produit Selectedproduit
        {
            get { return selectedproduit; }
            set
            {
                if (selectedproduit == value)
                {
                    return;
                }

                selectedproduit = value;
                this.RaisePropertyChanged(x => x.Selectedproduit);
            }
        }
        public fournisseur Selectedfournisseur
        {
            get { return selectedfournisseur; }
            set
            {
                if (selectedfournisseur == value)
                {
                    return;
                }

                selectedfournisseur = value;
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        public site Selectedsite1
        {
            get { return selectedsite1; }
            set
            {
                if (selectedsite1 == value)
                {
                    return;
                }

                selectedsite1 = value;
                this.RaisePropertyChanged(x => x.Selectedsite1);
            }
        }

        public virtual DateTime? dlc { get; set; }
        
        public virtual DateTime? dateproduction { get; set; }
        /// <summary>
        /// Unlike the neighbouring setters, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public string Mylot
        {
            get { return mylot; }
            set
            {
                if (mylot != value)
                {
                    mylot = value;
                }
                this.RaisePropertyChanged(x => x.Mylot);
            }
        }
        public decimal Myqte
        {
            get
            {
                return myqte;
            }
            set
            {
                if (myqte == value)
                {
                    return;
                }

                myqte = value;

                this.RaisePropertyChanged(x => x.Myqte);
            }
        }
        public IEntitiesViewModel<fournisseur> LookUpfournisseurs
        {
            get
            {
                return GetLookUpEntitiesViewModel((inventaireViewModel x) => x.LookUpfournisseurs, x => x.fournisseurs, null);
            }
        }
        /// <summary>
        /// Built only while the backing field is null, so later group changes take effect only
        /// after the field is reset through the setter.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits
        {
            get {
                if (_LookUpproduits == null)
                {
                    // Default filter: stocked products, further limited to typeproduitid 1 when
                    // lotachatobligatoire is on.
                    Expression<Func<produit, bool>> filtre = m => (mydbinit.lotachatobligatoire ? m.typeproduitid == 1 : true)&& m.isstock==true;
                    // With a group selected and a type other than "Tous", the filter is replaced
                    // entirely, dropping the lotachatobligatoire condition. An unmatched type
                    // string keeps the default filter.
                    if (SelectedGroupe != null && TypeGroupe != "Tous")
                    {
                        switch (TypeGroupe)
                        {
                            case "Famille":
                                filtre = m => m.isstock == true && m.familleid == SelectedGroupe.id;
                                break;
                            case "Sous Famille":
                                filtre = m => m.isstock == true && m.sousfamilleid == SelectedGroupe.id;
                                break;
                            case "Categorie":
                                filtre = m => m.isstock == true && m.categoryid == SelectedGroupe.id;
                                break;
                            case "Type Produit":
                                filtre = m => m.isstock == true && m.typeproduitid == SelectedGroupe.id;
                                break;
                            case "Fournisseur":
                                filtre = m => m.isstock == true && m.fournisseurid == SelectedGroupe.id;
                                break;

                        }
                    }

                    // The filter is applied in the database query, and the result then passes
                    // through produit.GetProduitInfo2.
                    _LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits.AsNoTracking().Where(filtre)));

                }


                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                {
                    return;
                }

                _LookUpproduits = value;

                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        public List<site> Lookupsite
        {
            get
            {
                // The site list is loaded once and only after an entity exists, so before that the
                // getter returns null.
                if (Entity != null && _Lookupsite == null)
                {
                    _Lookupsite = mycontext.sites.ToList();
                }

                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value)
                {
                    return;
                }

                _Lookupsite = value;

                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }

        /// <summary>
        /// Opens the product search dialog modally, with this view model as its parent. Nothing
        /// happens for an unsaved document or when Istaillecouleur is set.
        /// </summary>
        [Command]
        public void Showproduct()
        {
            try
            {
                if (base.IsNew())
                {
                    return;
                }
                if (mydbinit.Istaillecouleur) { return; }
                Inventairesearch view = new Inventairesearch(Entity);
                ((FrameworkElement)view).DataContext.SetParentViewModel(this);
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds a counted quantity (Myqte) for one product variant to the document. If the variant
        /// already has a line, the count is added to that line's stockreel. The finally block
        /// always clears the barcode filter and Selectedproduit, even on the early returns.
        /// </summary>
        public void Addproduit2(produit2 prod2, decimal qte=0)
        {
            try
            {
                if (base.IsNew())
                {
                    return;
                }
                // An empty barcode filter means nothing was scanned, so the call does nothing
                // apart from the clearing in finally.
                if (string.IsNullOrEmpty(Mybarcodefilter))
                {
                    return;
                }
                bool AddNew = true;
                bool IsExist = false;
                var article = prod2;

                if (article != null)
                {
                    IsExist = true;
                }
                if (!IsExist)
                {
                    DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
                    Mybarcodefilter = null;
                    this.RaisePropertyChanged(x => x.Mybarcodefilter);
                    return;
                }
                else
                {
                    // Only an existing line for the same produit2id in the loaded collection
                    // switches to the update path.
                    if (LookUpdetinventaires != null && mycalcul.Count(LookUpdetinventaires.Where(x => x.produit2id == article.produit2id)) > 0)
                    {
                        AddNew = false;
                    }
                }

                decimal stk = 0;

                // Current time with milliseconds dropped. It is stored as dateaffectaion, the
                // cutoff later used by Miseajour.
                DateTime dateactuelle = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                // Selectedproduit must be set here; if it is null, the outer catch shows the error
                // and nothing is written.
                stk = getstockactuel(Selectedproduit.produitid, Mysiteid, dateactuelle, article.produit2id, Selectedproduit);
                using (var dbContext = new departmentContext())
                {
                    try
                    {
                        dbContext.Database.BeginTransaction();
                        if (AddNew)
                        {
                            dbContext.detinventaires.Add(new detinventaire
                            {
                                produitid = article.produitid,
                                produit2id = article.produit2id,
                                stockactuelle = stk,
                                stockreel = Myqte,
                                ecart = Myqte - stk,
                                siteid = Entity.siteid,
                                pointer = true,
                                validee = false,
                                inventaireid = Entity.inventaireid,
                                dateaffectaion = dateactuelle,
                                qteav=0
                            });
                        }
                        else
                        {
                            // The line is looked up in the database by document, product and
                            // variant. If it is not found there, a new line is inserted instead.
                            var mybase = dbContext.detinventaires.Where(x => x.inventaireid == Entity.inventaireid && x.produitid == article.produitid && x.produit2id == article.produit2id).FirstOrDefault();
                            if (mybase != null)
                            {
                                mybase.stockactuelle = stk;
                                // Counts accumulate, e.g. stockreel 3 plus Myqte 2 gives 5, and
                                // with a theoretical stock of 4 the ecart is 1.
                                mybase.stockreel = Myqte + mybase.stockreel;
                                mybase.ecart = mybase.stockreel - stk;
                                mybase.siteid = Entity.siteid;
                                mybase.dateaffectaion = dateactuelle;

                                dbContext.detinventaires.Attach(mybase);
                                dbContext.Entry<detinventaire>(mybase).State = EntityState.Modified;
                            }
                            else
                            {
                                dbContext.detinventaires.Add(new detinventaire
                                {
                                    produitid = article.produitid,
                                    produit2id = article.produit2id,
                                    stockactuelle = stk,
                                    stockreel = Myqte,
                                    ecart = Myqte - stk,
                                    siteid = Entity.siteid,
                                    pointer = true,
                                    validee = false,
                                    inventaireid = Entity.inventaireid,
                                    dateaffectaion = dateactuelle,
                                    qteav = 0
                                });
                            }

                        }
                        dbContext.SaveChanges();
                        dbContext.Database.CommitTransaction();
                        // The quantity is reset to 1 only after a successful commit, ready for the
                        // next scan.
                        Myqte = 1;
                    }
                    catch (Exception er)
                    {
                        dbContext.Database.RollbackTransaction();
                        DXMessageBox.Show(er.Message);
                    }
                }
                remplirgrid();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            finally {
               
                // Runs on every exit path, including after "Article Inexistant" has set the filter
                // to null, so the filter always ends up empty.
                Mybarcodefilter = "";
                this.RaisePropertyChanged(x => x.Mybarcodefilter);
                Selectedproduit = null;
                this.RaisePropertyChanged(x => x.Selectedproduit);
                
            }
        }
       
    }
}
