/*
 * Edits one transport delivery record (a cblt entity) through the DevExpress single-object view
 * model, which loads, tracks and saves Entity through the department unit of work. Header fields
 * are mirrored into properties such as Myclientid, Mymodeid, Myetatid and Mysiteid, and their
 * setters write back into Entity. SaveCore copies the chosen lookups into Entity and numbers new
 * records. Detail lines live in Listedets, which remplirgriddet loads from detcbltviews.
 * addrowdet, editrowdet, deleterowdet and Rorder change those lines through their own short-lived
 * departmentContext, then reload the grid and the entity. getproduitbyid prices a draft
 * Detailvente from promotions, tariffs and the selected mode's tax flags, and EditOrder loads the
 * detail, note and attachment tabs once each, on request.
 */
using DevExpress.Data.Async.Helpers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.DataModel;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Data;
using Galvalia.Views;
using MimeKit.Encodings;
using System.Data.SqlTypes;
using Syncfusion.Windows.Controls.Grid;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The base class supplies Entity, Repository, IsNew, SaveCore and LoadEntityByKey for cblt
    /// rows keyed by long. This class adds header mirroring, pricing and detail-line persistence on
    /// top of them.
    /// </summary>
    public class cbltViewModel : SingleObjectViewModel<cblt, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Inside this class the name WindowState refers both to this property and to its enum
        /// type. C# resolves WindowState.Maximized to the enum member.
        /// </summary>
        public WindowState WindowState { get; set; }


        /// <summary>
        /// Build instances through this factory rather than the constructor. ViewModelSource.Create
        /// makes a runtime POCO subclass, and that subclass is what makes the virtual TileEdit
        /// raise notifications and turns [Command] methods into bindable commands.
        /// </summary>
        public static new cbltViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new cbltViewModel(unitOfWorkFactory, parametre, docid));
        }
        /// <summary>
        /// The field initializer runs before the constructor body, so Mysiteid starts as the
        /// current site's id before any entity is loaded.
        /// </summary>
        int _Mysiteid = mydbinit.mysite.siteid;
        /// <summary>
        /// When no factory is given, the shared UnitOfWorkSource factory is used. The repository is
        /// the cblts set, and cbltnumero is handed to the base as the entity's display value.
        /// </summary>
        protected cbltViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) :
            base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cblts, x => x.cbltnumero)
        {
            // The override only forwards to the base, so this passes the init info straight to the
            // base view model.
            OnParameterChanged(parametre);

            // CreateDocument passes the tab key here, for example "cbltViewNew" followed by the
            // current long date string.
            Docid = docid;
        }
        #region Commands
        #region cloner
        /// <summary>
        /// Opens the cloning window modally for the current record. Its Closed handler runs
        /// myrefreshTab, so the entity and the detail frame are reloaded once the dialog ends.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                // The dialog receives only the record id, under the key "cblt". A null Entity
                // throws here, and the catch shows the message.
                var dd = new Galvalia.Views.clonageView(new System.Collections.Generic.Dictionary<string, object> { { "cblt", Entity.cbltid } });
                dd.WindowState = WindowState.Maximized; dd.Closed += (sender, e) =>
                    {
                        myrefreshTab();
                    };
                dd.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        #endregion
        #region Listedet
        #endregion
        #region myrefreshlist

        #endregion
        #region navigation
        /// <summary>
        /// The first Loaded event only sets this flag and returns. The detail frame is navigated on
        /// each later Loaded event.
        /// </summary>
        private bool _isloaded;
        public override void OnLoaded()
        {
            base.OnLoaded();
            try
            {
                if (!_isloaded)
                {
                    _isloaded = true;
                    return;
                }
                var navigationService = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                // These parameters tell detailventeView which document to show; typeid is 20 here,
                // while myrefreshTab sends 2.
                var parametres = new Dictionary<string, object> { { "typeid", 20 }, { "documentid", Entity.cbltid }, { "clientid", Entity.clientid }, { "date", Entity.cbltdate }, { "siteid", Entity.siteid } };
                var di = Selectedmode;
                // Selectedmode is reused only when it matches the entity's mode. For example, if
                // Selectedmode has id 3 and Entity.modepieceid is 5, mode 5 is read from the
                // shared mydbinit context.
                if (di == null || di.modepieceid != Entity.modepieceid) di = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                parametres.Add("Mymode", di);
                navigationService.Navigate("detailventeView", parametres, this);

            }
            catch (Exception)
            {
            }

        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        #endregion
        #region refsh
        /// <summary>
        /// OnEntitySaved announces the record as saved and not new, so that listeners refresh.
        /// LoadEntityByKey then re-reads Entity, which runs OnEntityChanged again and re-mirrors
        /// the header properties.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                base.OnEntitySaved(Entity.cbltid, Entity, false);
                base.LoadEntityByKey(Entity.cbltid);
            }
            catch (Exception)
            {
            }
        }
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Switches the view back to the first tab before reloading, then re-navigates the detail
        /// frame with the freshly loaded entity values.
        /// </summary>
        public void myrefreshTab()
        {
            SelectedIndex = 0;
            RaisePropertyChanged(x => x.SelectedIndex);

            myrefresh();
            var navigationService = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
            var parametres = new Dictionary<string, object> { { "typeid", 2 }, { "documentid", Entity.cbltid }, { "clientid", Entity.clientid }, { "date", Entity.cbltdate }, { "siteid", Entity.siteid } };
            var sk = Selectedmode;
            if (sk == null || sk.modepieceid != Entity.modepieceid) sk = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
            parametres.Add("Mymode", sk);
            navigationService.Navigate("detailventeView", parametres, this);
        }
        #endregion
        #region fct
        /// <summary>
        /// Window or tab title. It is virtual so the POCO proxy can notify, and OnEntityChanged
        /// also raises the change explicitly.
        /// </summary>
        public virtual string TileEdit { get; set; }

        /// <summary>
        /// Runs whenever the base sets Entity. It sets the title, asks EditOrder for the detail
        /// tab, and copies the client, mode, state and site ids into the mirror properties.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();


                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    if (IsNew())
                    {
                        TileEdit = "Nouveau BL Transport";
                    }
                    else
                    {
                        // cbltnumero is the number SaveCore assigned when the record was first
                        // saved.
                        TileEdit = "BL Transport N° " + Entity.cbltnumero.ToString();

                    }

                    RaisePropertyChanged(vm => vm.TileEdit);
                    // This fills the detail grid only on the first successful call, because
                    // Loadeddetail stays true afterwards. It also does nothing until ViewLoaded
                    // has set Loadedcommande, unless saisiegridrow is on.
                    EditOrder(0);
                    // Order matters here. The Myclientid setter sets Selectedclient, which on a
                    // new record may already move Entity.modepieceid to the client's default mode.
                    // The following Mymodeid assignment then reads that value back, so the
                    // client's default wins.
                    Myclientid = Entity.clientid;
                    RaisePropertyChanged(vm => vm.Myclientid);
                    Mymodeid = Entity.modepieceid;
                    RaisePropertyChanged(vm => vm.Mymodeid);
                    Myetatid = Entity.etatblid;
                    RaisePropertyChanged(vm => vm.Myetatid);

                    // The Mysiteid setter writes Entity.siteid back only when the value is above
                    // zero.
                    Mysiteid = Entity.siteid;
                }
                else
                {
                    // Reached when Entity is null or has no primary key.
                    TileEdit = "Nouveau BL Client";
                    RaisePropertyChanged(vm => vm.TileEdit);


                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Setting Entity to null and back makes the base rerun its entity-change handling.
        /// RaisePropertiesChanged then refreshes every binding.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            cblt entityTemp = Entity;
            Entity = null;
            Entity = entityTemp;

            this.RaisePropertiesChanged();
        }

        #region LookUps
        /// <summary>
        /// The first expression names the property that the lookup view model is kept under. The
        /// second selects the devises set from the unit of work.
        /// </summary>
        public IEntitiesViewModel<devise> Lookupdevises { get { return this.GetLookUpEntitiesViewModel<cbltViewModel, devise, int>(x => x.Lookupdevises, x => x.devises, null); } }
        public devise Selecteddevise
        {
            get { return selecteddevise; }
            set
            {
                if (selecteddevise == value) return;
                selecteddevise = value;
                RaisePropertyChanged(x => x.Selecteddevise);
            }
        }

        #endregion
        #region save
        /// <summary>
        /// Copies every non-null selection into Entity before the base saves it. When no devise is
        /// selected and the client has a deviseid, the client's devise is stored.
        /// </summary>
        protected override bool SaveCore()
        {

            try
            {
                if (Selectedclient != null) Entity.clientid = Selectedclient.clientid;
                if (Selectedetat != null) Entity.etatblid = Selectedetat.etatblid;
                if (Selectedmode != null) Entity.modepieceid = Selectedmode.modepieceid;
                if (Selecteddevise == null)
                {
                    if (Selectedclient != null && Selectedclient.deviseid.HasValue) Entity.deviseid = Selectedclient.deviseid;
                }
                // Only a new record gets its site, its user and a fresh number. Later saves keep
                // the values already stored.
                if (IsNew())
                {
                    Entity.siteid = mydbinit.mysite.siteid;
                    Entity.userid = mydbinit.userid;
                    // The number is derived from the untracked cblts set and the year of cbltdate,
                    // so numbering depends on the document date rather than the current date.
                    Entity.cbltnumero = cblt.Getnumber(mycontext.cblts.AsNoTracking(), Entity.cbltdate.Year);
                   
                }
                // An exception shows its message and returns false, so the base treats the save as
                // not done.
                return base.SaveCore();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;
            }

        }
        #endregion
        /// <summary>
        /// Called when the view has loaded. Loadedcommande opens the gate in EditOrder, and an
        /// existing record gets its detail grid immediately.
        /// </summary>
        [Command]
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
            {
            }
            // Setting the flag again after the try keeps the gate open for new records and after
            // an exception, so later EditOrder calls can run.
            Loadedcommande = true;  
        }
        /// <summary>
        /// Per-tab flags that EditOrder reads. Once a flag is true, EditOrder no longer loads that
        /// tab, while Loadedcommande gates every EditOrder call.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        bool Loadedreglement { get; set; }
        bool Loadednote { get; set; }
        public bool Loadedpiece { get; set; }
        /// <summary>
        /// Same steps as myrefresh: announce the save, then reload the entity by key.
        /// </summary>
        public void reload()
        {
            try
            {
                base.OnEntitySaved(Entity.cbltid, Entity, false);
                base.LoadEntityByKey(Entity.cbltid);
            }
            catch (Exception)
            {
            }
        }

        #region Navigation
        /// <summary>
        /// The parameter is the tab index as a boxed int. 0 fills the detail grid, 4 navigates the
        /// attachment frame, 5 navigates the note frame, and any other index does nothing. A value
        /// that is not a boxed int makes the cast throw, and the catch ends the call.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {

                // Nothing loads until ViewLoaded has run, unless the global saisiegridrow switch
                // is on.
                if (!Loadedcommande && !mydbinit.saisiegridrow) return;

                if (parameter != null)
                {


                    var index = (int)parameter;
                    if (index == 0)
                    {
                        if (!Loadeddetail)
                        {
                            // The flag stays false for a new or missing entity, so the tab loads
                            // on a later call once the record exists.
                            if (this == null || Entity == null || IsNew()) return;
                            remplirgriddet();
                            Loadeddetail = true;
                        }

                    }
                    else if (index == 3)
                    {

                    }
                    else if (index == 5)
                    {
                        if (!Loadednote)
                        {
                            if (this == null || Entity == null || IsNew()) return;
                            var navigationService2 = this.GetService<INavigationService>("dxFrameNavigationnote");
                            // Notes are linked by typeid 2 and the document id, and the client id
                            // is passed along.
                            navigationService2.Navigate("noteView", new Dictionary<string, object> { { "typeid", 2 }, { "documentid", Entity.cbltid }, { "clientid", Entity.clientid } }, this);
                            Loadednote = true;
                        }

                    }
                    else if (index == 4)
                    {
                        if (!Loadedpiece)
                        {
                            if (this == null || Entity == null || IsNew()) return;
                            var navigationService0 = this.GetService<INavigationService>("dxFrameNavigationpiece");
                            // Attachments use the same typeid, document and client parameters as
                            // the note frame.
                            navigationService0.Navigate("piecejointeView", new Dictionary<string, object> { { "typeid", 2 }, { "documentid", Entity.cbltid }, { "clientid", Entity.clientid } }, this);
                            Loadedpiece = true;
                        }


                    }
                }



            }
            catch (Exception)
            {
            }
        }

        [Command]
        public virtual void Transfert(object parameter)
        {
            try
            {

                // New records return before the entity is read.
                if (IsNew()) return;
                var rr = Entity.transfere;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion mydoc

        #endregion mydoc
        #region verifchampobligatoire
        #endregion
        #region entete
        #region MyEtatid
        /// <summary>
        /// The client's balance, copied from the client row when Myclientid changes. It is shown
        /// only and never written to Entity.
        /// </summary>
        private decimal _MySolde;
        public decimal MySolde
        {
            get { return _MySolde; }
            set
            {
                if (_MySolde == value)
                    return;
                _MySolde = value;
                RaisePropertyChanged(x => x.MySolde);
            }
        }
        /// <summary>
        /// The client's echeance value, filled in the same place as MySolde and not stored on the
        /// document.
        /// </summary>
        private decimal _MyEcheance;
        public decimal MyEcheance
        {
            get { return _MyEcheance; }
            set
            {
                if (_MyEcheance == value)
                    return;
                _MyEcheance = value;
                RaisePropertyChanged(x => x.MyEcheance);
            }
        }

        /// <summary>
        /// Mirror of Entity.etatblid. Entity must be loaded before this is set, because the setter
        /// writes into it.
        /// </summary>
        public int Myetatid
        {
            get { return myetatid; }
            set
            {
                if (myetatid == value)
                    return;
                myetatid = value;
                RaisePropertyChanged(x => x.Myetatid);
                Entity.etatblid = Myetatid;
            }
        }

        private int myetatid;
        #endregion
        #region Mymodeid
        /// <summary>
        /// Mirror of Entity.modepieceid. getproduitbyid also uses it to find the mode when
        /// Selectedmode is null.
        /// </summary>
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;
            }
        }
        private int mymodeid;
        #endregion

        #region Myclientid
        /// <summary>
        /// Mirror of Entity.clientid. A positive id also loads that client without tracking, sets
        /// Selectedclient and copies its balance values. Zero or a negative id clears
        /// Selectedclient but leaves MySolde and MyEcheance as they were.
        /// </summary>
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;
                try
                {
                    if (Myclientid > 0)
                    {
                        // The read goes through this view model's own context, so the client
                        // object is not attached to the unit of work that saves Entity.
                        var client = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        if (client != null)
                        {
                            Selectedclient = client;
                            MySolde = client.solde; RaisePropertyChanged(x => x.MySolde);
                            MyEcheance = client.echeance; RaisePropertyChanged(x => x.MyEcheance);
                        }
                    }
                    else
                    {
                        Selectedclient = null;
                    }

                }
                catch (Exception)
                {
                }
            }
        }
        private long myclientid;

        /// <summary>
        /// Receives rows from a DevExpress async data source. Each row arrives wrapped in a
        /// thread-safe proxy whose OriginalRow holds the client entity. A non-null value of any
        /// other type makes the cast throw.
        /// </summary>
        public object Selectedclient2
        {
            get { return selectedclient2; }
            set
            {
                if (selectedclient2 != value)
                {
                    selectedclient2 = value;

                }

                // The change is raised even when the value did not change.
                RaisePropertyChanged(x => x.Selectedclient2);
                if (value != null)
                {
                    var obj = (ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (obj.OriginalRow != null)
                    {
                        Selectedclient = (Galvalia.Model.client)(((ReadonlyThreadSafeProxyForObjectFromAnotherThread)value).OriginalRow);
                    }
                    else
                    {
                        Selectedclient = null;
                    }
                }
                else
                {
                    // value is null in this branch, so this clears Selectedclient whenever one is
                    // set.
                    if (Selectedclient != value) { Selectedclient = null; }
                }


            }
        }

        #endregion
        #region Selectedclient
        /// <summary>
        /// The current client. getproduitbyid reads its remise, tarifid and plafonremise values,
        /// and for a new record its default modepieceid is pushed into Mymodeid and Entity.
        /// </summary>
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value) return;
                selectedclient = value;
                RaisePropertyChanged(x => x.Selectedclient);
                if (IsNew() && Selectedclient != null)
                {
                    if (Selectedclient.modepieceid.HasValue) { Mymodeid = Selectedclient.modepieceid.Value; RaisePropertyChanged(x => x.Mymodeid); }

                }


            }
        }
        #endregion
        #region Selectedmode
        /// <summary>
        /// The chosen mode. Its istva and istaxe flags decide how getproduitbyid builds the TTC
        /// price, and SaveCore copies its id into Entity.
        /// </summary>
        public modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value) return;
                selectedmode = value;
                RaisePropertyChanged(x => x.Selectedmode);
            }
        }
        #endregion
        #region Selectedetat
        /// <summary>
        /// The chosen state, copied into Entity.etatblid by SaveCore when not null.
        /// </summary>
        public etatbl Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value) return;
                selectedetat = value;
                RaisePropertyChanged(x => x.Selectedetat);
            }
        }
        #endregion
        #region LookUp
        /// <summary>
        /// Lookup sources for the mode, state and client pickers, each kept under the property
        /// named in its first expression.
        /// </summary>
        public IEntitiesViewModel<modepiece> Lookupmode { get { return this.GetLookUpEntitiesViewModel<cbltViewModel, modepiece, int>(x => x.Lookupmode, x => x.modepieces, null); } }
        public IEntitiesViewModel<etatbl> Lookupetat { get { return this.GetLookUpEntitiesViewModel<cbltViewModel, etatbl, int>(x => x.Lookupetat, x => x.etatbls, null); } }
        public IEntitiesViewModel<client> LookUpclients { get { return this.GetLookUpEntitiesViewModel<cbltViewModel, client, long>(x => x.LookUpclients, x => x.clients, null); } }
        /// <summary>
        /// Opens a new tab for a product, client or transport delivery, with this view model as the
        /// parent. The tab key is a prefix plus the current long date string, which has no time of
        /// day. Any other argument does nothing.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                var cle = "produitViewNew";
                ViewModelInitInfo cc = new ViewModelInitInfo { UnitOfWorkPolicy = default, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                switch (arg)
                {
                    case "produit":
                        cc = new ViewModelInitInfo { UnitOfWorkPolicy = default, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        cle = "produitViewNew" + DateTime.Now.ToLongDateString();
                        var prdd = ProduitViewModel.Create(null, cc, cle);
                        prdd.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView(0) { DataContext = prdd }, "Nouveau Produit", cle));
                        break;

                    case "client":
                        cc = new ViewModelInitInfo { UnitOfWorkPolicy = default, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        cle = "clientViewNew" + DateTime.Now.ToLongDateString();
                        var clt = clientViewModel.Create(null, cc, cle);
                        clt.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.clientView(0, null) { DataContext = clt }, "Nouveau Client", cle));

                        break;
                    case "cblt":
                        // This tab is closed first, then a blank document of the same kind opens
                        // in a new tab.
                        MyClose();
                        cc = new ViewModelInitInfo { UnitOfWorkPolicy = default, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        cle = "cbltViewNew" + DateTime.Now.ToLongDateString();
                        var blt = cbltViewModel.Create(null, cc, cle);
                        blt.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.cbltView(blt) { DataContext = blt }, "Nouveau BL Transport", cle));

                        break;


                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// "etat_bl" prints with prices and "etat_blsansprix" passes true to print without them.
        /// Other values print nothing, and a null argument throws at ToString, which shows the
        /// message.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity != null)
                {
                    switch (obj.ToString())
                    {
                        case "etat_bl":
                            mycalcul.PrintMycblt(Entity, false);
                            break;
                        case "etat_blsansprix":
                            mycalcul.PrintMycblt(Entity, true);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        devise selecteddevise;
        object selectedclient2;
        client selectedclient;
        modepiece selectedmode;
        etatbl selectedetat;

        /// <summary>
        /// A lazily created context owned by this view model and separate from the base unit of
        /// work. Client reads, numbering, stock, tariffs, sites, products and detail views go
        /// through it.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();
                }
                return _context;
            }
            set { _context = value; RaisePropertyChanged(x => x.mycontext); }
        }


        /// <summary>
        /// Opens the mail window for this record with typeid 7, a title and subject that include
        /// cbltnumero, and the client id. Rr_Closed reloads the entity when the window closes.
        /// </summary>
        [Command]
        public void SendEmail()
        {
            try
            {

                masteremail aa = new masteremail();
                var vm = new Galvalia.Views.masteremailViewModel(aa);
                Dictionary<string, object> ddict = new System.Collections.Generic.Dictionary<string, object>();
                ddict.Add("documentid", Entity.cbltid);
                ddict.Add("Mytitle", "Envoi Email BL Transport N° : " + Entity.cbltnumero);
                ddict.Add("typeid", 7);
                ddict.Add("Myobjet", "BLT N° : " + Entity.cbltnumero);
                ddict.Add("clientid", Entity.clientid);
                vm.getparams(ddict);
                aa.DataContext = vm; aa.Closed += Rr_Closed;
                aa.ShowDialog();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Shows a product's sales history. It returns without a window when prid is null or the
        /// product is not in LookUpproduits.
        /// </summary>
        [Command]
        public void ShowMyJournal(long? prid = null)
        {
            try
            {
                if (!prid.HasValue) return;
                var rr = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault(); if (rr == null) return;
                var vm = new Views.historiqueproduitView();
                Dictionary<string, object> ddict = new System.Collections.Generic.Dictionary<string, object>();
                ddict.Add("documentid", Entity.cbltid);
                ddict.Add("typeid", 7);
                ddict.Add("Mytitle", "Historique Vente : " + rr.produitlibelle);
                ddict.Add("prodid", prid);
                ddict.Add("clientid", Myclientid);
                vm.getparams(ddict);
                vm.ShowDialog();

            }
            catch (Exception)
            {
            }
        }
        public bool Nochangemodestock { get; set; }
        #region Myproduitid
        /// <summary>
        /// The id of the last product resolved by getproduitbyid or setproduitbycode, or null when
        /// none matched.
        /// </summary>
        long? _Myproduitid;
        public long? Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid == value)
                    return;
                _Myproduitid = value;
                RaisePropertyChanged(x => x.Myproduitid);
            }
        }

        /// <summary>
        /// The getter recomputes the value from IsNew on every read and overwrites the backing
        /// field. A set therefore raises a change only when it differs from the last read.
        /// </summary>
        public bool Isedit
        {
            get
            {
                _Isedit = (!IsNew());
                return _Isedit;
            }
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                RaisePropertyChanged(x => x.Isedit);
            }
        }
        bool _Isedit;

        /// <summary>
        /// Runs after the editmultiple dialog closes. It reloads the entity, then the detail grid.
        /// </summary>
        private void Me_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();

                remplirgriddet();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Written only by VerifPromo, which resets it to false on entry. getproduitbyid reads it
        /// after the promotion step.
        /// </summary>
        bool iscurentpromo;




        #endregion
        #region mysiteid

        /// <summary>
        /// The site used for stock lookups and for the siteid of new detail lines. A positive value
        /// is also written into Entity.siteid.
        /// </summary>
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;

                RaisePropertyChanged(x => x.Mysiteid);
                if (_Mysiteid > 0) { Entity.siteid = Mysiteid; }

            }
        }
        /// <summary>
        /// Returns qtestock plus qtestock2 of the first stock row for the product at the current
        /// site, optionally narrowed by produit2id. For example, 10 and 2.5 give 12.5. No row or an
        /// error gives 0.
        /// </summary>
        decimal getstockbyid(long id, long? id2 = null)
        {
            try
            {
                var rr = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2 != null ? x.produit2id == id2 : true)).FirstOrDefault();
                if (rr != null)
                {
                    return (rr.qtestock + rr.qtestock2);
                }
                else { return 0; }
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// The client's sous-famille discount is tried before the famille discount, and 0 is
        /// returned when neither row exists. For example, rows for both the sous-famille at 7 and
        /// the famille at 4 return 7.
        /// </summary>
        decimal getremisebyfamille(produitsview prr)
        {
            try
            {


                var rr2 = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid == Myclientid).FirstOrDefault(); if (rr2 != null) { return rr2.remise; }
                rr2 = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault(); if (rr2 != null) { return rr2.remise; }

            }
            catch (Exception)
            {
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// First looks for the product's row whose qte1 to qte2 range contains the quantity, then
        /// for the row with the highest qte1 not above it. For example, rows 1–9 at 5 and 10–49 at
        /// 8 with quantity 60 give 8.
        /// </summary>
        decimal Verifremisebyinterval(produitsview SelectedProduct, decimal Myqte)
        {
            try
            {
                if (SelectedProduct == null) { return 0; }
                var rr = mydbinit.mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte && x.qte2 >= Myqte).FirstOrDefault(); if (rr != null) { return rr.remise; }
                var rr2 = mydbinit.mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte).OrderByDescending(x => x.qte1).FirstOrDefault(); if (rr2 != null) { return rr2.remise; }


            }
            catch (Exception)
            {
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// The product's own active promotion comes first. Otherwise the active promotion codes are
        /// scanned: a public code applies to everything, and any other code applies when its modeid
        /// 0 lines match the product's groupe, famille or sous-famille. The first match in the list
        /// wins, and none returns 0.
        /// </summary>
        decimal VerifPromo(produitsview SelectedProduct)
        {
            decimal rt = 0;
            iscurentpromo = false;
            try
            {
                if (SelectedProduct == null) { return rt; }

                if (SelectedProduct.promoactif && SelectedProduct.promoactif && SelectedProduct.remiseduau > 0 && (!SelectedProduct.datedebutremise.HasValue || SelectedProduct.datedebutremise <= DateTime.Now) && (!SelectedProduct.datefinremise.HasValue || SelectedProduct.datefinremise >= DateTime.Now))
                {
                    // iscurentpromo is reset on each call and set here, so a product with a
                    // promotion skips the tariff branch when its discount is above zero.
                    rt = SelectedProduct.remiseduau; iscurentpromo = true; return rt;
                }
                // A null start or end date leaves that side of the promotion period open.
                var promosactives = mydbinit.mycontext.codepromos.AsNoTracking().Where(x => x.promoactif == true && x.remiseduau > 0 && (x.datedebut == null || x.datedebut <= DateTime.Now) && (x.datefin == null || x.datefin >= DateTime.Now)).ToList();
                foreach (var pp in promosactives)
                {
                    if (pp.promopublic) { rt = pp.remiseduau; iscurentpromo = true; break; }
                    // This query runs again each time FirstOrDefault is called below, up to three
                    // times per code.
                    var rr = mydbinit.mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid == 0);
                    if (SelectedProduct.groupeid != null) { if (rr.Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault() != null) { rt = pp.remiseduau; iscurentpromo = true; break; } }
                    if (rr.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault() != null) { rt = pp.remiseduau; iscurentpromo = true; break; }
                    if (rr.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault() != null) { rt = pp.remiseduau; iscurentpromo = true; break; }
                }

                return rt;
            }
            catch (Exception)
            {
                return rt;
            }

        }
        private site selectedsite;

        public site Selectedsite
        {
            get { return selectedsite; }
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;
                RaisePropertyChanged(x => x.Selectedsite);
            }
        }

        public bool Showmodestock { get; set; }

        /// <summary>
        /// Loaded once from the sites table, and only after Entity exists. Before that it returns
        /// null.
        /// </summary>
        List<site> _Lookupsite;
        public List<site> Lookupsite
        {
            get
            {
                if (Entity != null && _Lookupsite == null)
                {
                    _Lookupsite = mycontext.sites.ToList();

                }
                return _Lookupsite;

            }
            set
            {
                if (_Lookupsite == value)
                    return;
                _Lookupsite = value;
                RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        /// <summary>
        /// Set by getproduitbyid. addrowdet's merge check matches existing lines on this product
        /// rather than on the line passed to it.
        /// </summary>
        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills the draft line vv for product id. Prices start from the product, then a promotion,
        /// a tariff rule and the mode's tax flags may adjust them, and totals are computed for a
        /// quantity of 1. For example, ht 100, remise 10, dc 1, fodec 1 and tva 19 give totalhtnet
        /// 90 and totalttcnet 90 × 1.02 × 1.19 = 109.242.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {
            try
            {
                if (vv == null) { return; }

                var rr = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                if (rr != null)
                {
                    // In this mode, pricing is done in the editmultiple dialog instead, and
                    // Me_Closed reloads once it closes. The client's remise is written onto the
                    // cached LookUpproduits item before the dialog opens.
                    if (mydbinit.Istaillecouleur)
                    {

                        rr.remiseduau = Selectedclient.remise;
                        var ss = new editmultiple(Entity.cbltdate, 7, rr.produitid, Entity.cbltid, false, false, Mysiteid, null, 0, rr);


                        ss.Closed += Me_Closed; ss.ShowDialog(); return;

                    }
                    SelectedProduct = rr; decimal prht = 0; decimal prremise = 0; decimal prttc = 0; int? tarifid = null;
                    // The default discount adds the client's and the product's discounts, for
                    // example 5 + 3 = 8.
                    prht = rr.ht_vente; prttc = rr.ttc_vente; prremise = Selectedclient.remise + rr.remise_vente;
                    if (mydbinit.ispromotion)
                    {
                        // When promotions are enabled and one matches, this replaces the client
                        // plus product discount computed above.
                        var promoremise = VerifPromo(rr);
                        if (promoremise > 0) { prremise = promoremise; vv.ispromo = true; }
                    }
                    // Tariff rules are skipped only when a promotion was found with a positive
                    // discount. The branches are tried in order, so modemultitarif takes
                    // precedence over ismultitarif, which takes precedence over remisebyinterval.
                    if (!(iscurentpromo && prremise > 0))
                    {
                        if (mydbinit.modemultitarif == 2)
                        {
                            // The family discount replaces the default discount even when it is 0.
                            prremise = getremisebyfamille(rr);
                        }
                        else if (mydbinit.modemultitarif == 1)
                        {
                            // With a client price list, that list's row replaces ht, remise and
                            // ttc. Without one, the client's own row for the product does. When no
                            // row exists, the defaults stay.
                            tarifid = Selectedclient.tarifid;
                            if (tarifid.HasValue)
                            {
                                var rstardet = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == tarifid && x.produitid == id).FirstOrDefault();
                                if (rstardet != null) { prht = rstardet.ht; prremise = rstardet.remise; prttc = rstardet.ttc; }
                            }
                            else
                            {
                                var rstardetclient = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == Myclientid && x.produitid == id).FirstOrDefault();
                                if (rstardetclient != null) { prht = rstardetclient.ht; prremise = rstardetclient.remise; prttc = rstardetclient.ttc; }
                            }
                        }
                        else if (mydbinit.ismultitarif)
                        {
                            tarifid = Selectedclient.tarifid;
                            // Price list ids above 1 switch to the product's second price set and
                            // second discount.
                            if (tarifid.HasValue && tarifid > 1)
                            {
                                prht = SelectedProduct.ht_vente2; prttc = SelectedProduct.ttc_vente2; prremise = Selectedclient.remise + SelectedProduct.remise_vente2;
                            }
                        }
                        else if (mydbinit.remisebyinterval)
                        {
                            // Uses the interval discount for a quantity of 1, the quantity every
                            // new draft line starts with.
                            prremise = Verifremisebyinterval(rr, 1);
                        }
                    }

                    vv.dc = rr.dcvente;
                    vv.fodec = rr.fodecvente;
                    vv.tva = rr.tvavente;
                    if (Selectedmode == null)
                    {
                        // When no mode is selected, it is looked up from Mymodeid so that the tax
                        // flags below can be read.
                        var modetrouve = mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                        if (modetrouve != null) { this.Selectedmode = modetrouve; }
                        else { this.Selectedmode = null; }
                    }
                    bool tva = Selectedmode != null && Selectedmode.istva;
                    bool taxe = Selectedmode != null && Selectedmode.istaxe;
                    // With both flags, TTC equals HT and every tax is zeroed. With istva only, TTC
                    // carries dc and fodec and tva becomes 0, and with istaxe only, TTC carries
                    // tva and dc and fodec become 0. For example, HT 100, dc 1, fodec 1 and tva 19
                    // give 100, 102 and 119.
                    if (tva && taxe) { prttc = prht; vv.tva = 0; vv.dc = 0; vv.fodec = 0; }
                    else if (tva) { prttc = prht * (1 + (rr.fodecvente + rr.dcvente) / 100); vv.tva = 0; }
                    else if (taxe) { prttc = prht * (1 + (rr.tvavente / 100)); vv.fodec = 0; vv.dc = 0; }
                    Myproduitid = rr.produitid;
                    vv.produitid = Myproduitid ?? null;
                    vv.libelle = rr.produitlibelle;
                    vv.code = rr.produitcode;
                    vv.reference = rr.reference;

                    vv.prixht = prht;
                    vv.remise = prremise;
                    vv.remise2 = 0;
                    vv.prixttc = prttc;
                    vv.taxefamilleid = rr.taxefamilleid;
                    vv.qte = 1;
                    vv.totalht = prht;
                    vv.totalhtnet = prht * (1 - (prremise / 100));
                    vv.totalttc = prttc;
                    // Net TTC applies the discount, then dc plus fodec, then tva, using the line's
                    // tax rates after the mode adjustments above.
                    vv.totalttcnet = prht * (1 - (prremise / 100)) * (1 + ((vv.dc + vv.fodec) / 100)) * (1 + vv.tva / 100);
                    vv.prixttcnet = vv.totalttcnet;
                    // Purchase cost uses cout_revient for product type 3. Otherwise it uses
                    // dernachat when above 0, else ht_achat less remise_achat, and then dc plus
                    // fodec are applied. For example, ht_achat 50 with remise_achat 10 gives 45,
                    // then 45.9 with 2 percent of taxes.
                    var htachat = (rr.typeproduitid == 3 ? (rr.cout_revient) : (rr.dernachat > 0 ? rr.dernachat : (rr.ht_achat * (1 - (rr.remise_achat / 100))))) * (1 + (vv.dc + vv.fodec) / 100);

                    // The TTC purchase cost adds tva on top, so 45.9 with tva 19 gives 54.621.
                    var ttcachat = rr.typeproduitid == 3 ? rr.cout_revient * (1 + (vv.dc + vv.fodec) / 100) * (1 + (vv.tva) / 100) : (rr.dernachat > 0 ? rr.dernachat : (rr.ht_achat * (1 - (rr.remise_achat / 100)))) * (1 + (vv.dc + vv.fodec) / 100) * (1 + (vv.tva) / 100);
                    vv.htachat = htachat;
                    vv.ttcachat = ttcachat;
                    // Stock for the current site, with no produit2id filter.
                    vv.qtestock = getstockbyid(rr.produitid);
                    vv.qtestockmin = rr.qtestockmin;
                }
                else
                {
                    // When no product matches, the draft line is reset to an empty line with zero
                    // amounts.
                    SelectedProduct = null;
                    Myproduitid = null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0; vv.fodec = 0; vv.tva = 0;
                    vv.prixht = 0;
                    vv.remise = 0; vv.remise2 = 0;
                    vv.prixttc = 0;
                    vv.taxefamilleid = 0;
                    vv.totalht = 0;
                    vv.totalhtnet = 0;
                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;
                    vv.qtestockmin = 0;
                    vv.prixttcnet = 0;
                }
            }
            catch (Exception)
            {

            }
        }
        #region setproduitbycode
        /// <summary>
        /// Matches the code against produitcode, reference or barcode2 without regard to case, or
        /// against the product id when the code parses as a long. For example, "00123" also matches
        /// id 123. The first match in code order wins, and only Myproduitid is set.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {

                if (string.IsNullOrEmpty(code))
                { Myproduitid = null; return; }
                bool resultat = long.TryParse(code, out long result);
                var rr = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() || (x.reference != null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower()) || (resultat && x.produitid == result)).FirstOrDefault();
                if (rr != null) { Myproduitid = rr.produitid; } else { Myproduitid = null; }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region LookUpproduits
        /// <summary>
        /// Loaded once from produitsviews, keeping isachat rows ordered by produitcode, and then
        /// kept in memory. Later Where calls in this class search this cached list until
        /// remplirproduit replaces it.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits { get { if (_LookUpproduits == null) { _LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat == true).OrderBy(v => v.produitcode)); }; return _LookUpproduits; }
            set
            {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        private ObservableCollection<produitsview> _LookUpproduits;
        #endregion
        /// <summary>
        /// Replaces the cached product list with a fresh query.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat == true).OrderBy(v => v.produitcode));
                RaisePropertyChanged(x => x.LookUpproduits);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region details
        #region deleterowdet
        /// <summary>
        /// Deletes a detail line in its own context and transaction. When prodidparent is positive,
        /// it also deletes every line of this document whose produitid equals it. ExecuteSqlRaw
        /// sends the {0}-style placeholders as parameters, and any failure rolls back.
        /// </summary>
        public void deleterowdet(long id, long prodidparent = 0)
        {
            try
            {

                using (var ctx = new departmentContext())
                {
                    try
                    {
                        ctx.Database.BeginTransaction();
                        if (prodidparent > 0) { ctx.Database.ExecuteSqlRaw("delete from detcblts where cbltid={0} and (detcbltid={1} or produitid={2})", Entity.cbltid, id, prodidparent); }
                        else { ctx.Database.ExecuteSqlRaw("delete from detcblts where cbltid={0} and detcbltid={1}", Entity.cbltid, id); }

                        ctx.SaveChanges();
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        ctx.Database.RollbackTransaction();
                    }
                }
                // The grid and the entity are reloaded even when the delete rolled back.
                remplirgriddet(); myrefresh();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region addrowdet
        /// <summary>
        /// Validates the draft line, merges it into an existing line when quantity grouping
        /// applies, and otherwise inserts a new detcblt row. The grid and the entity are then
        /// reloaded.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                if (mydbinit.modestockmin == 1)
                {
                    // For example, stock 5, quantity 3 and minimum 4 leave 2, which is below the
                    // minimum. Mode 1 asks for confirmation, mode 2 refuses, and any other mode
                    // does not check.
                    if (rr.qtestock - rr.qte < rr.qtestockmin)
                    {
                        if (DXMessageBox.Show("Confirmation", "Vous avez atteint le stock min de cet article, Voulez vous continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

                    }
                }
                else if (mydbinit.modestockmin == 2)
                {
                    if (rr.qtestock - rr.qte < rr.qtestockmin) { DXMessageBox.Show(string.Format("Stock non Disponible")); return; }
                }
                // Discount caps apply only to non-promotion lines with a discount between 0 and
                // 100, and a cap of 0 means no limit. The product, client and user caps are
                // checked in that order. For example, a remise of 15 against remise_max 10 is
                // refused.
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    var produitligne = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if (produitligne.remise_max > 0 && produitligne.remise_max < rr.remise) { DXMessageBox.Show("Attention ,Plafon Remise = " + produitligne.remise_max.ToString("0.###")); return; }
                    if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    { DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###")); return; }
                    if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    { DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###")); return; }

                }
                // When grouping is on and moderegroupeqte is not 2, an already saved line for the
                // same product takes the added quantity. For example, quantity 2 at prixht 10 with
                // remise 10 plus 3 gives quantity 5, totalht 50 and totalhtnet 45, which
                // editrowdet then saves.
                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 2)
                {
                    var detailsarticles = _Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id.HasValue).FirstOrDefault();
                    if (detailsarticles != null)
                    {
                        if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes) { remplirgriddet(); return; }

                        detailsarticles.qte = detailsarticles.qte + rr.qte;
                        detailsarticles.totalht = detailsarticles.qte * detailsarticles.prixht;
                        detailsarticles.totalhtnet = detailsarticles.totalht * (1 - detailsarticles.remise / 100) * (1 - detailsarticles.remise2 / 100);
                        detailsarticles.totalttc = detailsarticles.prixttc * detailsarticles.qte;
                        detailsarticles.totalttcnet = detailsarticles.totalttc * (1 - detailsarticles.remise / 100) * (1 - detailsarticles.remise2 / 100);
                        detailsarticles.prixttcnet = detailsarticles.prixttc * (1 - detailsarticles.remise / 100) * (1 - detailsarticles.remise2 / 100);


                        editrowdet(detailsarticles); remplirgriddet(); return;
                    }
                }
                using (var ctx = new departmentContext())
                {
                    try
                    {

                        // Tax amounts are taken from the net HT. tva applies on top of dc and
                        // fodec, so 90 with dc 1, fodec 1 and tva 19 gives a tva amount of 90 ×
                        // 1.02 × 0.19 = 17.442, with dc and fodec amounts of 0.9 each.
                        decimal mytva = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100)) * (rr.tva / 100);
                        decimal mydc = rr.totalhtnet * (rr.dc / 100);
                        decimal myfodec = rr.totalhtnet * (rr.fodec / 100);
                        // Listedets is ordered by descending ordre, so its first item carries the
                        // highest order. The new line gets that order plus 1, or 1 when the list
                        // is empty.
                        var promax = Listedets.FirstOrDefault();
                        int mordr = 1; if (promax != null) { mordr = promax.ordre + 1; }
                        // A draft line without a produitid throws here, and the catch shows the
                        // message instead of inserting.
                        ctx.detcblts.Add(new detcblt { cbltid = Entity.cbltid, produitid = rr.produitid.Value, produit2id = rr.produit2id, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = mytva, taxe1 = rr.dc, vtaxe1 = mydc, taxe2 = rr.fodec, vtaxe2 = myfodec, siteid = Mysiteid, date = Entity.cbltdate, description = rr.description, ordre = mordr, prodid = rr.prodid, ttcachat = rr.ttcachat, htachat = rr.htachat });
                        ctx.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                remplirgriddet(); myrefresh();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region editrowdet

        /// <summary>
        /// Saves an edited line after applying the same discount caps as addrowdet, without the
        /// stock check. The row is found by line id and document, its amounts and tax values are
        /// overwritten, and then only the entity is reloaded, not Listedets.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    var produitligne = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if (produitligne.remise_max > 0 && produitligne.remise_max < rr.remise) { DXMessageBox.Show("Attention ,Plafon Remise = " + produitligne.remise_max.ToString("0.###")); return; }
                    if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    { DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###")); return; }
                    if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    { DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###")); return; }

                }
                using (var ctx = new departmentContext())
                {
                    try
                    {

                        decimal mytva = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100)) * (rr.tva / 100);
                        decimal mydc = rr.totalhtnet * (rr.dc / 100);
                        decimal myfodec = rr.totalhtnet * (rr.fodec / 100);
                        var dt = ctx.detcblts.Where(x => x.detcbltid == rr.id && x.cbltid == Entity.cbltid).FirstOrDefault();
                        if (dt != null)
                        {
                            dt.vtva = mytva;
                            dt.vtaxe1 = mydc;
                            dt.vtaxe2 = myfodec;
                            dt.qte = rr.qte;
                            dt.ht = rr.prixht;
                            dt.ttc = rr.prixttc;
                            dt.totalht = rr.totalht;
                            dt.totalhtnet = rr.totalhtnet;

                            dt.totalttc = rr.totalttc;
                            dt.totalttcnet = rr.totalttcnet;
                            dt.ttcnet = rr.prixttcnet;
                            dt.remise = rr.remise;
                            dt.remise2 = rr.remise2;
                            dt.description = rr.description;

                            // Marking the entry Modified makes SaveChanges update every column of
                            // the row.
                            ctx.detcblts.Attach(dt);
                            ctx.Entry(dt).State = EntityState.Modified;
                            ctx.SaveChanges();
                        }

                    }
                    catch (Exception)
                    {
                    }
                }

                myrefresh();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #endregion
        #region details LookUp
        /// <summary>
        /// Renumbers ordre in one transaction following the grid order. The first line gets Count
        /// and the last gets 1, so 3 lines become 3, 2 and 1, which keeps the descending display
        /// order.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                if (!Listedets.Any()) { return; }
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        int j = Listedets.Count;
                        ctx.Database.BeginTransaction();

                        foreach (Detailvente i in Listedets)
                        {
                            ctx.Database.ExecuteSqlRaw("update detcblts set ordre={0} where detcbltid={1} ", j, i.id); j -= 1;
                        }

                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        ctx.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #region Listedets
        /// <summary>
        /// The detail grid source. It stays null until remplirgriddet first runs, and every reload
        /// replaces the whole collection.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
        {
            get
            {
                return _Listedets;
            }

            set
            {
                if (_Listedets == value) return;
                _Listedets = value;
                RaisePropertyChanged(x => x.Listedets);
            }
        }

        private ObservableCollection<Detailvente> _Listedets;
        #endregion
        #region remplirgrid
        /// <summary>
        /// Clears the grid first, so that a new record or a failed query leaves it empty. It then
        /// loads this document's detail view rows by descending ordre and converts them through
        /// GetInfocblt using the global display mode.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew()) { return; }
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocblt(mycontext.detcbltviews.AsNoTracking().Where(x => x.documentid == Entity.cbltid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #endregion

        #endregion
        #endregion
        #endregion
    }


}
