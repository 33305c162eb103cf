/*
 * Edits one fdevis record through a DevExpress single-object view model, and lets the user print
 * it, clone it, turn it into an fcommande and open its detail, piecejointe and note frames. Each
 * time Entity is replaced, OnEntityChanged copies the record's ids into the My* properties, and
 * the setters of most of them write back to the entity. SaveCore copies the non-null Selected*
 * picks onto the entity and numbers new records. The field ancienmodeid keeps the modepieceid seen
 * at the previous load; when a reload shows a different one, recalculdet rewrites the tax columns
 * of the record's detfdeviss rows in raw SQL and myrefresh reloads the record. Child frames are
 * opened lazily by EditOrder, which does nothing until ViewLoaded has run.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The base gets the fdeviss repository and fdevisnumero as the entity's display value, and it
    /// persists through the IdepartmentContextUnitOfWork. The line recalculation and the order
    /// transfer instead open their own departmentContext and transaction.
    /// </summary>
    public class fdevisViewModel : SingleObjectViewModel<fdevis, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Holds the modepieceid from the last completed load. It starts at 0, and the &gt; 0
        /// guards stop the first load from counting as a mode change.
        /// </summary>
        private int ancienmodeid;
        private int mymodeid;
        private int myetatid;
        private long myfournisseurid;
        /// <summary>
        /// Raw row object from the async supplier lookup; its setter unwraps it into
        /// Selectedfournisseur.
        /// </summary>
        private object selectedfournisseur2;
        /// <summary>
        /// Picks made in the lookups. SaveCore copies each non-null one onto the entity, so a null
        /// pick leaves the stored id unchanged.
        /// </summary>
        private fournisseur selectedfournisseur;
        private modepiece selectedmode;
        private etatdevis selectedetat;
        private int? mymodalitereglementid;

        public WindowState WindowState { get; set; }

        [Command()]
        public void Print()
        {
        }

        /// <summary>
        /// Passes the current record and the literal "demande_de_prix" to mycalcul.PrintMyfdevis. A
        /// null Entity does nothing, and any exception is shown in a message box instead of
        /// reaching the command.
        /// </summary>
        [Command()]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity != null)
                {
                    mycalcul.PrintMyfdevis(Entity, "demande_de_prix");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO subclass, which turns the [Command]
        /// methods into bindable commands and adds notification to virtual properties such as
        /// TileEdit, so build instances through this method. Callers in this class pass the tab key
        /// under which they register the view as docid.
        /// </summary>
        public static fdevisViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork>? unitOfWorkFactory = null, ViewModelInitInfo? parametre = null,
            string? docid = null)
        {
            return ViewModelSource.Create(() => new fdevisViewModel(unitOfWorkFactory, parametre, docid));
        }

        /// <summary>
        /// With no factory given, the shared UnitOfWorkSource factory is used. The init info is
        /// handed to OnParameterChanged before Docid is set.
        /// </summary>
        protected fdevisViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork>? unitOfWorkFactory = null, ViewModelInitInfo? parametre = null,
            string? docid = null)
            : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource
                .GetUnitOfWorkFactory(), x => x.fdeviss, x => x.fdevisnumero)
        {
            OnParameterChanged(parametre);
            Docid = docid;
            // True only when mydbinit.heightrow2 is positive; the value is computed once, at
            // construction.
            Mywidhrow2 = mydbinit.heightrow2 > 0;
        }

        public bool Mywidhrow2 { get; set; }

        /// <summary>
        /// Opens clonageView modally and maximized, passing this record's fdevisid under the key
        /// "fdevis". ShowDialog blocks until the window closes. The Closed handler then runs
        /// myrefreshTab, so the record and its detail frame are reloaded from the database.
        /// Exceptions, including one from a null Entity, are shown in a DXMessageBox.
        /// </summary>
        [Command()]
        public void Cloner(object obj)
        {
            try
            {
                  Galvalia.Views.clonageView? WF = new Galvalia.Views.clonageView(new Dictionary<string, object>(){
                  {"fdevis" , Entity.fdevisid}
                  });
                  WF.WindowState = WindowState.Maximized;
                  WF.Closed += ( sender ,  e) =>
                  {
                      myrefreshTab();
                  };
                  WF.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }

        /// <summary>
        /// This is a plain auto-property with no notification of its own, so myrefreshTab raises
        /// the change by hand after setting it.
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Resets SelectedIndex to 0, reloads the record through myrefresh, then navigates the
        /// detail frame to detailffactureView. Unlike EditOrder, it ignores Loadeddetail, so the
        /// frame is rebuilt every time. The keys are read from Entity after the reload, so they
        /// hold the stored values.
        /// </summary>
        public void myrefreshTab()
        {

            SelectedIndex = 0;
            this.RaisePropertyChanged(x => x.SelectedIndex);
            this.myrefresh();
            var childmode = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
            Dictionary<string, object> keyValuePairs = new();
            // The same key set, with the same typeid value, that EditOrder sends when its
            // parameter is 0.
            keyValuePairs.Add("typeid", 12);
            keyValuePairs.Add("documentid", this.Entity.fdevisid);
            keyValuePairs.Add("fournisseurid", this.Entity.fournisseurid);
            keyValuePairs.Add("date", this.Entity.fdevisdate);
            keyValuePairs.Add("siteid", this.Entity.siteid);
            childmode.Navigate("detailffactureView", keyValuePairs, this);
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// Sets ancienmodeid to the current Mymodeid before reloading, so the OnEntityChanged run
        /// that follows LoadEntityByKey sees no mode change. This is what keeps recalculdet, which
        /// ends by calling this method, from starting again. Every exception is swallowed, so a
        /// failed reload leaves the form as it was.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                this.ancienmodeid = this.Mymodeid;
                this.OnEntitySaved(Entity.fdevisid, Entity, false);
                this.LoadEntityByKey(Entity.fdevisid);
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Tab title. It is virtual so the POCO proxy can notify, and OnEntityChanged also raises
        /// it explicitly.
        /// </summary>
        public virtual string TileEdit { get; set; }

        /// <summary>
        /// Rewrites the tax columns of this record's detfdeviss rows after modepieceid has changed.
        /// It picks one of four formulas from the istaxe and istva flags of the new modepiece. Each
        /// branch works with raw SQL in its own departmentContext and transaction, so the tracked
        /// entities are stale until the final myrefresh. When ancienmodeid is 0 or equal to
        /// Mymodeid, or the modepiece row is missing, nothing is rewritten, but myrefresh still
        /// runs.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                // recalcul
                if (ancienmodeid > 0 && ancienmodeid != this.Mymodeid)
                {
                    // The modepiece is looked up by Entity.modepieceid, which the Mymodeid setter
                    // keeps equal to Mymodeid.
                    var modepiece = mycontext.modepieces.Where(x => x.modepieceid == this.Entity.modepieceid).FirstOrDefault();
                    if (modepiece != null)
                    {
                        //cas taxe and tva
                        if (modepiece.istaxe && modepiece.istva)
                        {
                            using (var mydatacontext = new departmentContext())
                            {
                                try
                                {
                                    mydatacontext.Database.BeginTransaction();
                                    mydatacontext.Database.ExecuteSqlRaw("update detfdeviss set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where fdevisid={0}",
                                        this.Entity.fdevisid);
                                    mydatacontext.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    mydatacontext.Database.RollbackTransaction();
                                }
                            }
                            ;
                        }

                        //cas taxe
                        else if (modepiece.istaxe)
                        {
                            decimal taxe1 = 0;
                            decimal taxe2 = 0;
                            decimal tva = 0;
                            decimal totalhtnet = 0;
                            decimal vtaxe1 = 0;
                            decimal vtaxe2 = 0;
                            decimal vtva = 0;
                            decimal ttc = 0;
                            decimal totalttc = 0;

                            using (var mydatacontext = new departmentContext())
                            {
                                try
                                {
                                    // The lines are read into a list before the loop, since each
                                    // iteration also runs commands on the same context; the line
                                    // set is read from the database and not from the entities
                                    // tracked by this view model.
                                    var myproduit = mydatacontext.detfdeviss.Where(x => x.fdevisid == this.Entity.fdevisid).ToList();
                                    mydatacontext.Database.BeginTransaction();
                                    foreach (var myitem in myproduit)
                                    {
                                        // The product row supplies the purchase rates and is read
                                        // untracked, since only its values are used. If no product
                                        // matches, myitemdetail is null, reading its rate throws,
                                        // and the whole transaction is rolled back.
                                        var myitemdetail = mydatacontext.produits.AsNoTracking().Where(x => x.produitid == myitem.produitid).FirstOrDefault();
                                        taxe1 = 0;
                                        taxe2 = 0;
                                        tva = 0;
                                        // totalhtnet starts as the line's net HT and, after the
                                        // multiplication below, holds the net TTC that goes into
                                        // totalttcnet.
                                        totalhtnet = myitem.totalhtnet;
                                        vtaxe1 = 0;
                                        tva = myitemdetail.tvaachat;
                                        vtva = totalhtnet * tva / 100;
                                        totalhtnet = totalhtnet * (1 + tva / 100);
                                        totalttc = myitem.totalht + vtva;
                                        ttc = myitem.ht * (1 + tva / 100);
                                        // ExecuteSqlRaw passes each value as a parameter in
                                        // argument order, so the arguments must follow the
                                        // {0}..{9} placeholders, with detfdevisid last.
                                        mydatacontext.Database.ExecuteSqlRaw("update detfdeviss set taxe1={0},taxe2={1},tva={2},vtaxe1={3}"
                                        + ",vtaxe2={4},vtva={5}"
                                        + ",ttc={6},totalttc={7},totalttcnet={8}"
                                        + " where detfdevisid={9}",
                                            taxe1, taxe2, tva, vtaxe1, vtaxe2, vtva, ttc, totalttc, totalhtnet, myitem.detfdevisid);
                                    }

                                    // A single commit covers every line, so the lines either all
                                    // change or none do. A failure is rolled back and its message
                                    // is shown to the user.
                                    mydatacontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    mydatacontext.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                            ;
                        }
                        //cas tva
                        else if (modepiece.istva)
                        {
                            decimal fodac = 0;
                            decimal dac = 0;
                            decimal totalhtnet = 0;
                            decimal ttc = 0;
                            decimal totalttc = 0;
                            decimal vfodac = 0;
                            decimal vdac = 0;

                            using (var mydatacontext = new departmentContext())
                            {
                                try
                                {
                                    var myproduit = mydatacontext.detfdeviss.Where(x => x.fdevisid == this.Entity.fdevisid).ToList();
                                    mydatacontext.Database.BeginTransaction();
                                    foreach (var myitem in myproduit)
                                    {
                                        var myitemdetail = mydatacontext.produits.AsNoTracking().Where(x => x.produitid == myitem.produitid).FirstOrDefault();
                                        fodac = myitemdetail.fodecachat;
                                        dac = myitemdetail.dcachat;
                                        vfodac = myitem.totalhtnet * dac / 100;
                                        totalhtnet = myitem.totalhtnet;
                                        vdac = totalhtnet * fodac / 100;
                                        totalhtnet = totalhtnet * (1 + fodac / 100 + dac / 100);
                                        totalttc = myitem.totalht + vfodac + vdac;
                                        ttc = myitem.ht * (1 + dac / 100 + fodac / 100);
                                        mydatacontext.Database.ExecuteSqlRaw("update detfdeviss set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0"
                                        + ",ttc={4},totalttc={5},totalttcnet={6}"
                                        + " where detfdevisid={7}",
                                            dac, fodac, vfodac, vdac, ttc, totalttc, totalhtnet, myitem.detfdevisid);
                                    }

                                    // One commit covers every line. A failure is rolled back
                                    // without a message.
                                    mydatacontext.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    mydatacontext.Database.RollbackTransaction();
                                }
                            }
                            ;
                        }

                        // cas tout
                        else
                        {
                            decimal foda = 0;
                            decimal da = 0;
                            decimal tva = 0;
                            decimal vfodac = 0;
                            decimal vdac = 0;
                            decimal totalhtnet = 0;
                            decimal vtva = 0;
                            decimal totalttc = 0;
                            decimal ttc = 0;
                            using (var mydatacontext = new departmentContext())
                            {
                                try
                                {
                                    var myproduit = mydatacontext.detfdeviss.Where(x => x.fdevisid == this.Entity.fdevisid).ToList();
                                    mydatacontext.Database.BeginTransaction();
                                    foreach (var myitem in myproduit)
                                    {
                                        var myitemdetail = mydatacontext.produits.AsNoTracking().Where(x => x.produitid == myitem.produitid).FirstOrDefault();
                                        foda = myitemdetail.fodecachat;
                                        da = myitemdetail.dcachat;
                                        vfodac = myitem.totalhtnet * da / 100;
                                        totalhtnet = myitem.totalhtnet;
                                        vdac = totalhtnet * foda / 100;
                                        totalhtnet = totalhtnet * (1 + foda / 100 + da / 100);
                                        tva = myitemdetail.tvaachat;
                                        vtva = totalhtnet * tva / 100;
                                        totalhtnet = totalhtnet * (1 + tva / 100);
                                        totalttc = myitem.totalht + vfodac + vdac + vtva;
                                        ttc = myitem.ht * (1 + da / 100 + foda / 100) * (1 + tva / 100);

                                        mydatacontext.Database.ExecuteSqlRaw("update detfdeviss set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5}"
                                            + ",ttc={6},totalttc={7},totalttcnet={8}"
                                            + " where detfdevisid={9}",
                                            da, foda, tva, vfodac, vdac, vtva, ttc, totalttc, totalhtnet, myitem.detfdevisid);
                                    }

                                    mydatacontext.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    mydatacontext.Database.RollbackTransaction();
                                }
                            }
                            ;
                        }
                    }
                }

                // Runs whether or not a branch ran. It reloads the record and syncs ancienmodeid,
                // so the same mode change is not processed twice.
                this.myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs when Entity is replaced, for example by LoadEntityByKey in myrefresh. For a record
        /// with a key, it sets the tab title and copies fournisseurid, modepieceid,
        /// modalitereglementid and etatdevisid into the My* properties. If modepieceid differs from
        /// ancienmodeid, it recalculates the lines and clears Loadeddetail, so the EditOrder(0)
        /// call after it reopens the detail frame with the new figures. Without a key, only the
        /// title for a new record is set. Exceptions are shown in a message box.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    this.Myfournisseurid = Entity.fournisseurid;
                    this.RaisePropertyChanged(vm => vm.Myfournisseurid);
                    if (IsNew())
                    {
                        TileEdit = "Nouveau Demande Prix";
                    }
                    else
                    {
                        TileEdit = "Demande Prix N° " + Entity.fdevisnumero;
                    }

                    this.RaisePropertyChanged(vm => vm.TileEdit);
                    
                    // Setting Mymodeid from the entity writes the same value back through its
                    // setter and leaves ancienmodeid alone, so the check below still compares
                    // against the previous load.
                    this.Mymodeid = Entity.modepieceid;
                    this.RaisePropertyChanged(vm => vm.Mymodeid);
                    this.Mymodalitereglementid = Entity.modalitereglementid;
                    this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);
                    if (this.ancienmodeid > 0 && this.ancienmodeid != this.Mymodeid)
                    {
                        // recalculdet ends in myrefresh, which reloads and runs this method again.
                        // By then ancienmodeid equals Mymodeid, so the nested run does not
                        // recalculate.
                        this.recalculdet();
                        this.Loadeddetail = false;
                    }

                    this.EditOrder(0);
                    // Recorded after the check, so the next reload is compared with this load's
                    // mode.
                    this.ancienmodeid = this.Mymodeid;
                    this.Myetatid = Entity.etatdevisid;
                    this.RaisePropertyChanged(vm => vm.Myetatid);
                }
                else
                {
                    TileEdit = "Nouveau Demande Prix";
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears and then reassigns the same Entity so that anything bound to it sees a change,
        /// then raises notification for every property of this view model.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var entity = this.Entity;
            Entity = null;
            Entity = entity;
            this.RaisePropertiesChanged();

        }

        /// <summary>
        /// Copies each non-null lookup pick onto the entity. For a new record it also fills site,
        /// user and number, then lets the base persist the record. fdevisnumero comes from
        /// fdevis.Getnumber over untracked fdeviss for the year of fdevisdate, so the number is
        /// chosen just before the insert.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (Selectedfournisseur != null)
                {
                    Entity.fournisseurid = this.Selectedfournisseur.fournisseurid;
                }

                if (Selectedetat != null)
                {
                    Entity.etatdevisid = this.Selectedetat.etatdevisid;
                }

                if (Selectedmode != null)
                {
                    Entity.modepieceid = this.Selectedmode.modepieceid;
                }

                if (this.IsNew())
                {
                    Entity.siteid = mydbinit.mysite.siteid;
                    Entity.userid = mydbinit.userid;
                    Entity.fdevisnumero = fdevis.Getnumber(mycontext.fdeviss.AsNoTracking(), Entity.fdevisdate.Year);

                }
                return base.SaveCore();
            }
            catch (Exception ex)
            {

                // Any failure, including one from the numbering step, is shown to the user and
                // reported to the base class as a false result.
                DXMessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the gate that EditOrder checks. For a stored record, Loadedcommande is set first
        /// so the EditOrder(0) call here is accepted and the detail frame loads with the view. New
        /// records skip that call, and the flag is set again afterwards so later calls work even if
        /// that one threw.
        /// </summary>
        [Command()]
        public void ViewLoaded()
        {
            try
            {
                if (!IsNew())
                {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch (Exception)
            { }

            Loadedcommande = true;
        }

        /// <summary>
        /// True once the detail frame has been navigated. OnEntityChanged resets it after a
        /// recalculation so the frame is reloaded.
        /// </summary>
        public bool Loadeddetail { get; set; } = false;

        /// <summary>
        /// Gate for EditOrder: until ViewLoaded sets it, every EditOrder call returns at once.
        /// </summary>
        public bool Loadedcommande { get; set; } = false;

        /// <summary>
        /// Only the string "commande" acts: it turns this stored record, if it is not yet flagged
        /// transfere, into an fcommande through createcommande. New records, transferred records,
        /// null and non-string parameters do nothing.
        /// </summary>
        [Command()]
        public virtual void Transfert(object parameter)
        {
            try
            {
                if (this.IsNew() || this.Entity.transfere) return;
                if (parameter != null)
                {
                    if (parameter is not string) return;
                    var mypara = parameter as string;
                    if (mypara == "commande")
                    {
                        createcommande();
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies this record into a new fcommande with its lines and marks the stored source as
        /// transfere, all in one transaction on a separate departmentContext, then opens the new
        /// order in a tab. The order number is taken before the transaction starts.
        /// </summary>
        private void createcommande()
        {
            try
            {
                long fcommandeid = 0;
                // Numbered by the current year, whereas SaveCore numbers the record by the year of
                // its own fdevisdate.
                long mynumero = fcommande.Getnumber(mycontext.fcommandes.AsNoTracking(), DateTime.Now.Year);
                IQueryable<detfdevis> myCCdetail;
                // A deferred query over mycontext, shaped by detfdevis.GetProduitInfo. It is only
                // enumerated in the loop below, while the transaction on mydatacontext is open.
                myCCdetail = detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid == Entity.fdevisid));
             
                
                using (var mydatacontext = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        mydatacontext.Database.BeginTransaction();
                        // The header copies the record's totals, sets etatcommandeid to 1 and
                        // fills netapayer from totalttc. Both dates are today's date, not the
                        // record's date.
                        fcommande myorder = new fcommande()
                        {
                            fcommandenumero = mynumero,
                            fcommandedate = DateTime.Now.Date,
                            datecreation = DateTime.Now.Date,
                            fournisseurid = Entity.fournisseurid,
                            etatcommandeid = 1,
                            modepieceid = Entity.modepieceid,
                            fdevisid = Entity.fdevisid,
                            siteid = Entity.siteid,
                            totalbrutht = Entity.totalbrutht,
                            totalnetht = Entity.totalnetht,
                            remise = Entity.remise,
                            totalqte = Entity.totalqte,
                            vremise = Entity.vremise,
                            totalttc = Entity.totalttc,
                            totaltva = Entity.totaltva,
                            netapayer = Entity.totalttc,
                            description = Entity.description
                        };

                        mydatacontext.fcommandes.Add(myorder);
                        // Saved before the lines so that the database assigns myorder.fcommandeid,
                        // which every detfc line refers to. The transaction keeps this insert
                        // uncommitted until the lines and the source flag are saved too.
                        mydatacontext.SaveChanges();
                        fcommandeid = myorder.fcommandeid;
                    // Each order line keeps its detfdevisid as a link back to its source line, and
                    // takes the order date and the record's siteid.
                    foreach (var item in myCCdetail)
                    {
                        mydatacontext.detfcs.Add(new detfc()
                        {
                            fcommandeid = myorder.fcommandeid,
                            produitid = item.produitid,
                            taxefamilleid = item.taxefamilleid,
                            qte = item.qte,
                                ht = item.ht,
                                ttc = item.ttc,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                            totalttc = item.totalttc,
                            totalttcnet = item.totalttcnet,
                                    remise=item.remise,
                                    remise2=item.remise2,
                                    tva=item.tva,
                                    vtva=item.vtva,
                                    taxe1=item.taxe1,
                                    vtaxe1=item.vtaxe1,
                                    taxe2=item.taxe2,
                                    vtaxe2=item.vtaxe2,
                                    taxe3=item.taxe3,
                                    vtaxe3=item.vtaxe3,
                                    taxe4=item.taxe4,
                                    vtaxe4=item.vtaxe4,
                            detfdevisid = item.detfdevisid,
                            siteid = Entity.siteid,
                            date = myorder.fcommandedate
                        });
                    }
                    // The flag is set on a row loaded through mydatacontext, so it is saved by the
                    // same SaveChanges and commit as the order.
                    fdevis mysource = mydatacontext.fdeviss.Where(x => x.fdevisid == Entity.fdevisid).FirstOrDefault();
                    if (mysource != null)
                    {
                        mysource.transfere = true;
                    }
                    mydatacontext.SaveChanges();
                        mydatacontext.Database.CommitTransaction();
                        // The stored request is flagged in the transaction above; the loaded
                        // entity is flagged here to match.
                        Entity.transfere = true;
                    }
                    catch (Exception ex)
                    {
                        mydatacontext.Database.RollbackTransaction();
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }

                // fcommandeid is set as soon as the header's first SaveChanges returns. The tab
                // key joins "Bon de commande" and that id. A new fcommandeViewModel and
                // fcommandeView are opened only when DocumentManagerService has no document under
                // that key.
                if (fcommandeid > 0)
                {
                    var key = string.Format("Bon de commande{0}", fcommandeid);
                    var documentViewModel = DocumentManagerService.FindDocumentById(key);
                    if (documentViewModel == null)
                    {
                        var parametre = new ViewModelInitInfo
                        { UnitOfWorkFactory = this.UnitOfWorkFactory, PrimaryKey = fcommandeid, UnitOfWorkPolicy = UnitOfWorkPolicy.ReadWrite, IsSharedTreeRoot = false };
                        var mvm = fcommandeViewModel.Create(this.UnitOfWorkFactory, parametre, key);
                        mvm.ParentViewModel = this;
                        Galvalia.Views.fcommandeView view = new Galvalia.Views.fcommandeView();
                        view.DataContext = mvm;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(view, string.Format("Commande Achat {0}", fcommandeid), key, null));
                    }
                }
            }
            catch (DbException ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Erreur: " + ex.HResult, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// True once the piecejointeView or noteView frame has been navigated, so later EditOrder
        /// calls for the same parameter skip it.
        /// </summary>
        public bool Loadedpiece { get; set; } = false;
        bool Loadednote { get; set; } = false;
        /// <summary>
        /// Fills a child frame the first time it is asked for: parameter 0 navigates
        /// detailffactureView, 3 navigates piecejointeView and 4 navigates noteView. Nothing
        /// happens before ViewLoaded, for a null or new entity, or for other values. The parameter
        /// must be a boxed int; any other type throws on the cast and, like every failure here, is
        /// swallowed.
        /// </summary>
        [Command()]
        public virtual void EditOrder(object parameter)
        {
            try
            {

                if (!Loadedcommande) return;
                if (parameter != null)
                {
                    var mypara = (int)parameter;
                    if (mypara == 0)
                    {
                        if (this.Loadeddetail == false)
                        {
                            if (this == null || this.Entity == null || IsNew()) return;
                            var child = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                            Dictionary<string, object> keyValuePairs = new();
                            keyValuePairs.Add("typeid", 12);
                            keyValuePairs.Add("documentid", this.Entity.fdevisid);
                            keyValuePairs.Add("fournisseurid", this.Entity.fournisseurid);
                            keyValuePairs.Add("date", this.Entity.fdevisdate);
                            keyValuePairs.Add("siteid", this.Entity.siteid);
                            child.Navigate("detailffactureView", keyValuePairs, this);
                            this.Loadeddetail = true;
                        }
                    }

                    if (mypara == 3)
                    {
                        if (this.Loadedpiece == false)
                        {
                            if (this == null || this.Entity == null || IsNew()) return;
                            // Sends only typeid, documentid and fournisseurid, without the date
                            // and siteid that parameter 0 sends.
                            var child = this.GetService<INavigationService>("dxFrameNavigationpiece");
                            Dictionary<string, object> keyValuePairs = new();
                            keyValuePairs.Add("typeid", 12);
                            keyValuePairs.Add("documentid", this.Entity.fdevisid);
                            keyValuePairs.Add("fournisseurid", this.Entity.fournisseurid);
                            child.Navigate("piecejointeView", keyValuePairs, this);
                            this.Loadedpiece = true;
                        }
                    }

                    if (mypara == 4)
                    {
                        if (this.Loadednote == false)
                        {
                            if (this == null || this.Entity == null || IsNew()) return;
                            var child = this.GetService<INavigationService>("dxFrameNavigationnote");
                            Dictionary<string, object> keyValuePairs = new();
                            keyValuePairs.Add("typeid", 12);
                            keyValuePairs.Add("documentid", this.Entity.fdevisid);
                            keyValuePairs.Add("fournisseurid", this.Entity.fournisseurid);
                            child.Navigate("noteView", keyValuePairs, this);
                            this.Loadednote = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Cache behind Lookupmodalitereglements, filled on first read.
        /// </summary>
        private List<modalitereglement> _Lookupmodalitereglements;

        /// <summary>
        /// Each real change is written through to Entity.modepieceid, so a mode picked here is
        /// saved with the record. The old id stays in ancienmodeid until the next load, which is
        /// how the change is noticed after saving. An equal value returns early with no
        /// notification. Entity must be non-null when the value changes.
        /// </summary>
        public int Mymodeid
        {
            get
            {
                return mymodeid;
            }
            set
            {
                if (mymodeid == value) return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = this.Mymodeid;

            }
        }

        /// <summary>
        /// Same pattern as Mymodeid, writing to Entity.etatdevisid. If Selectedetat is also set,
        /// SaveCore overwrites this value with its id.
        /// </summary>
        public int Myetatid
        {
            get
            {
                return myetatid;
            }
            set
            {
                if (myetatid == value) return;
                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                Entity.etatdevisid = this.Myetatid;

            }
        }

        /// <summary>
        /// Mirror of Entity.fournisseurid, set by OnEntityChanged. Unlike Mymodeid, it does not
        /// write back; the supplier that is saved comes from Selectedfournisseur in SaveCore.
        /// </summary>
        public long Myfournisseurid
        {
            get
            {
                return myfournisseurid;
            }
            set
            {
                if (myfournisseurid == value) return;
                myfournisseurid = value;
                this.RaisePropertyChanged(x => x.Myfournisseurid);
            }
        }

        /// <summary>
        /// A non-null value must be a ReadonlyThreadSafeProxyForObjectFromAnotherThread, whose
        /// OriginalRow is the fournisseur put into Selectedfournisseur. Notification is raised even
        /// when the value is unchanged. A null value clears Selectedfournisseur, and SaveCore then
        /// keeps the stored fournisseurid.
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
                    DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread? mymodel = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (mymodel.OriginalRow != null)
                    {
                        this.Selectedfournisseur = (fournisseur)mymodel.OriginalRow;
                    }
                    else
                    {
                        this.Selectedfournisseur = null;
                    }
                }
                else
                {
                    if (this.Selectedfournisseur != value)
                    {
                        this.Selectedfournisseur = null;
                    }
                }
            }

        }
        public fournisseur Selectedfournisseur
        {
            get
            {
                return selectedfournisseur;
            }
            set
            {
                if (selectedfournisseur == value) return;
                selectedfournisseur = value;
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        /// <summary>
        /// Selectedmode and Selectedetat only store and notify; their ids reach the entity only in
        /// SaveCore.
        /// </summary>
        public modepiece Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set
            {
                if (selectedmode == value) return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
            }
        }

        public etatdevis Selectedetat
        {
            get
            {
                return selectedetat;
            }
            set
            {
                if (selectedetat == value) return;
                selectedetat = value;
                this.RaisePropertyChanged(x => x.Selectedetat);
            }
        }
        /// <summary>
        /// Each real change, null included, is written through to Entity.modalitereglementid.
        /// </summary>
        public int? Mymodalitereglementid
        {
            get
            {
                return mymodalitereglementid;
            }
            set
            {
                if (mymodalitereglementid == value) return;
                mymodalitereglementid = value;
                this.RaisePropertyChanged(x => x.Mymodalitereglementid);
                Entity.modalitereglementid = this.Mymodalitereglementid;
            }
        }

        /// <summary>
        /// Loaded from mycontext without tracking on first read and then cached, so later table
        /// changes are seen only if the setter replaces the list.
        /// </summary>
        public List<modalitereglement> Lookupmodalitereglements
        {
            get
            {
                if (_Lookupmodalitereglements == null)
                {
                    _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();
                }

                return _Lookupmodalitereglements;
            }
            set
            {
                if (_Lookupmodalitereglements == value) return;
                _Lookupmodalitereglements = value;
                this.RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }

        /// <summary>
        /// The first selector names this property, which the base uses to find an existing lookup;
        /// the second picks the repository whose rows are listed.
        /// </summary>
        public IEntitiesViewModel<modepiece> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modepieces);
            }
        }

        public IEntitiesViewModel<etatdevis> Lookupetat
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupetat, x => x.etatdeviss);
            }
        }

        public IEntitiesViewModel<fournisseur> LookUpfournisseurs
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.LookUpfournisseurs, x => x.fournisseurs);

            }
        }

        //partie creation document dans devav galvalia
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null) return;
                var mymodel = arg as FindCommandParametersConverter.FindCommandParameters;
                if (mymodel.Myid == 0) return;
                switch (mymodel.Mymodel)
                {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, mymodel.Myid, null);
                        break;

                    case "fournisseur":
                    DocumentManagerService.ShowExistingEntityDocument<fournisseur, long>(this, mymodel.Myid, null);
                        break;

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a new blank produit, fournisseur or fdevis form in a tab of the main menu, each
        /// with a ReadWrite init info and this view model as ParentViewModel. The tab key is a
        /// prefix plus today's long date string. For "fdevis" this form is closed first with
        /// MyClose, and Create then uses the default factory. Non-string arguments return without
        /// effect.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                var mytype = "produitViewNew";
                ViewModelInitInfo? parametre = new ViewModelInitInfo
                { UnitOfWorkPolicy = UnitOfWorkPolicy.ReadWrite, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
               
                if (arg is not string) return;
                switch (arg.ToString())
                {
                    case "produit":
                        parametre = new ViewModelInitInfo
                        { UnitOfWorkPolicy = UnitOfWorkPolicy.ReadWrite, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        mytype = "produitViewNew" + DateTime.Now.ToLongDateString();
                        var mvm = ProduitViewModel.Create(null, parametre, mytype, null, 1, false);
                        mvm.ParentViewModel = this;
                        Galvalia.Views.produitView view = new Galvalia.Views.produitView(0);
                        view.DataContext = mvm;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(view, "Nouveau Produit", mytype, null));

                        break;

                    case "fournisseur":
                        parametre = new ViewModelInitInfo
                        { UnitOfWorkPolicy = UnitOfWorkPolicy.ReadWrite, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        mytype = "fournisseurViewNew" + DateTime.Now.ToLongDateString();
                        var mvm1 = fournisseurViewModel.Create(null, parametre, mytype);
                    mvm1.ParentViewModel = this;
                        Galvalia.Views.fournisseurView view1 = new Galvalia.Views.fournisseurView(0);
                        view1.DataContext = mvm1;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(view1, "Nouveau Fournisseur", mytype, null));

                        break;

                    case "fdevis":

                        // Runs before the new form is built, so this tab is closed even though the
                        // new view model names this one as its parent.
                        MyClose();
                        parametre = new ViewModelInitInfo
                        { UnitOfWorkPolicy = UnitOfWorkPolicy.ReadWrite, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        mytype = "fdevisViewNew" + DateTime.Now.ToLongDateString();
                        var mvm2 = Create(null, parametre, mytype);
                    mvm2.ParentViewModel = this;
                        Galvalia.Views.fdevisView view2 = new Galvalia.Views.fdevisView();
                        view2.DataContext = mvm2;
                       
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(view2, "Nouveau Devis Achat", mytype, null));


                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

    }


}
