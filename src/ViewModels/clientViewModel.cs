/*
 * Edits one client record in a DevExpress MVVM screen: it validates the record, saves it through
 * an Entity Framework unit of work and then hands the saved client to the till. Wrapper properties
 * for site, tariff, payment terms, opening balance and id mirror fields of Entity. OnEntityChanged
 * copies the entity's values into these wrappers, and each wrapper's setter writes changes back to
 * Entity. Every save command goes through the overridden SaveCore, which applies the name, site
 * and client-code rules before the base save and refreshes MyID afterwards. Side panels are filled
 * lazily by EditOrder once ViewLoaded has set Loadedcommande, and settings and user rights are
 * read from the static mydbinit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.POCO;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using Galvalia.Views;
using Label = System.Windows.Controls.Label;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Works on a client entity keyed by a long id. The work is split between the base unit of
    /// work, which does the saving, and the separate mycontext, which serves lookups and uniqueness
    /// queries.
    /// </summary>
    public class clientViewModel : SingleObjectViewModel<client, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Nullable because the entity's payment-terms column is nullable; null clears the payment
        /// terms on the client.
        /// </summary>
        int? mymodalitereglementid;
        List<modalitereglement> _Lookupmodalitereglements;
        site selectedsite;
        List<site> _Lookupsite;
        ObservableCollection<tarif> _LookUptarifs;
        int _Mytarifid;
        /// <summary>
        /// Starts as the site of the running installation, so a record that never gets a site from
        /// its entity still has one for SaveCore to copy.
        /// </summary>
        int _Mysiteid = mydbinit.mysite.siteid;
        decimal _Mysoldeinitial;
        long _MyID;
        client selectedclient;
        employee selectedemployee;
        devise selecteddevise;
        public System.Windows.WindowState WindowState { get; set; }
        [Command]
        public void Print()
        {
        }

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress runtime proxy, which turns the [Command]
        /// methods into bindable commands. The constructor is protected so that callers go through
        /// this factory.
        /// </summary>
        public static clientViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new clientViewModel(unitOfWorkFactory, parametre, docid));
        }
        /// <summary>
        /// The base gets the client repository and uses nom as the display property; without a
        /// factory argument it falls back to the application's default unit-of-work factory.
        /// </summary>
        protected clientViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.clients, x => x.nom)
        {
            // A separate context that every lookup list and duplicate check in this class queries,
            // apart from the unit of work that performs the save.
            mycontext = new departmentContext();
            // Passes the init info, such as the primary key and the unit-of-work policy, to the
            // base so that it loads or creates the entity.
            OnParameterChanged(parametre);
            Docid = docid;
            // True unless the login is exactly "Admin" or the user holds the updatesoldeclient
            // right. For example, another login without that right gets true.
            IsnotAdmin= (mydbinit.CurrentUser.login != "Admin" && !mydbinit.CurrentUserdroit.updatesoldeclient);
            this.RaisePropertyChanged(x => x.IsnotAdmin);
        }
        /// <summary>
        /// Till-side save: it checks rights and the loyalty card, saves through SaveCore, then
        /// makes the till receive the client and closes the window captured in ViewLoaded. Every
        /// early return leaves the record unsaved and shows no error, apart from the card messages.
        /// </summary>
        [Command]
        public void Savecaisse(object obj)
        {
            try
            {
                // The client named "Passager" can only be saved when mydbinit.isroot is set; for
                // anyone else the command just returns.
                if (Entity.nom == "Passager" && !mydbinit.isroot)
                {
                    return;
                }


                try
                {

                    // A loyalty client without a card number gets one generated from the existing
                    // clients, which are read without change tracking.
                    if (Entity.fidelite && string.IsNullOrEmpty(Entity.barcode))
                    {
                        Entity.barcode = client.Getnumcardfid(mycontext.clients.AsNoTracking());
                    }
                    var x = Entity.clientid;
                    // A record counts as new when the base says so or when its id is zero or
                    // negative.
                    if (IsNew() || Entity.clientid <= 0)
                    {
                        // Creating a client needs till right "013" and updating one needs "014";
                        // when verifdroitcaisse returns false, nothing is saved.
                        if (!mydbinit.verifdroitcaisse("013"))
                        {
                            return;
                        }
                        // A new client gets its code before validation. Later steps may replace it
                        // with an employee-based code.
                        Entity.clientcode = client.GetCode(mycontext.clients, null);
                       
                    }
                    else
                    {
                        if (!mydbinit.verifdroitcaisse("014"))
                        {
                            return;
                        }
                    }
                    // With loyalty mode on, a loyalty client must end up with a card number. That
                    // can only fail if the generator above returned an empty value.
                    if (mydbinit.isfidelite && Entity.fidelite && string.IsNullOrEmpty(Entity.barcode))
                    {
                        DXMessageBox.Show("N° Carte Fidelite obligatoire ");
                        return;
                    }

                    if (IsNew() || Entity.clientid <= 0)
                    {
                        // For a new client, any existing row with the same card number blocks the
                        // save. An existing client is compared only against other rows, so its own
                        // card does not count as a duplicate.
                        if (mydbinit.isfidelite && (!string.IsNullOrEmpty(Entity.barcode) && !string.IsNullOrEmpty(Entity.barcode) && mycontext.clients.AsNoTracking().Where(x => x.barcode == Entity.barcode).FirstOrDefault() != null))
                        {
                            DXMessageBox.Show("Attention", "N° Carte Fidelite existe déja");
                            return;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Entity.barcode))
                        {
                            if (mycontext.clients.AsNoTracking().Where(x => x.clientid != Entity.clientid && x.barcode == Entity.barcode).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("Attention", "N° Carte Fidelite existe déja");
                                return;
                            }

                        }
                    }
                    if (IsNew() || Entity.clientid <= 0)
                    {
                        if (mydbinit.isfidelite && (!string.IsNullOrEmpty(Entity.barcode) && !string.IsNullOrEmpty(Entity.barcode) && mycontext.clients.AsNoTracking().Where(x => x.barcode == Entity.barcode).FirstOrDefault() != null))
                        {
                            DXMessageBox.Show("Attention", "N° Carte Fidelite existe déja");
                            return;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Entity.barcode))
                        {
                            if (mycontext.clients.AsNoTracking().Where(x => x.clientid != Entity.clientid && x.barcode == Entity.barcode).FirstOrDefault() != null)
                            {
                                DXMessageBox.Show("Attention", "N° Carte Fidelite existe déja");
                                return;
                            }

                        }
                    }


                    // A chosen Selectedclient overrides the entity's id before the save.
                    if (Selectedclient != null) Entity.clientid = Selectedclient.clientid;

                    // This goes through the overridden SaveCore, so the name, site and code checks
                    // apply and a refused client is not saved. When the screen was opened from the
                    // client list, the till receives the client straight away.
                    if (!SaveCore()) return;
                    if (ParentViewModel is clientlistViewModel)
                    {
                        caisseViewModel.DefaultCaisse.ReceptClient(Entity.clientid);
                        caisseViewModel.DefaultCaisse.ShowCaisse();
                    }

                    // After the first save, a new client under usecodeclient with an employee
                    // chosen gets a salesperson-based code.
                    if (IsNew() && mydbinit.usecodeclient && Selectedemployee != null)
                    {
                        Entity.clientcode = client.GetCode(mycontext.clients, Selectedemployee);
                    }
                }
                catch (Exception)
                {
                }



                // The result decides whether MyID is refreshed, whether the till receives the
                // client and whether the captured window is closed. Exceptions from either block
                // are swallowed, leaving sv false or the method ended.
                bool sv = SaveCore();
                if (sv)
                {
                    MyID = Entity.clientid;
                    this.RaisePropertyChanged(x => x.MyID);

                }
                if (sv)
                {
                    caisseViewModel.DefaultCaisse.ReceptClient(Entity.clientid);
                    caisseViewModel.DefaultCaisse.ShowCaisse();
                    if (mywindow != null)
                    {
                        mywindow.Close();
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Fills the client from a prospect and links it through prospectid: libelle becomes nom
        /// and adresse becomes adressefacturation. Nothing happens while Entity is null.
        /// </summary>
        public void setechantillon(prospect prost)
        {
            try
            {
                if (Entity != null)
                {
                    Entity.prospectid = prost.prospectid;
                    Entity.nom = prost.libelle;
                    Entity.tel = prost.tel;
                    Entity.tel2 = prost.tel2;
                    Entity.employeeid = prost.employeeid;
                    Entity.email = prost.email;
                    Entity.ville = prost.ville;
                    Entity.adressefacturation = prost.adresse;
                    // Raising Entity makes bindings re-read all of the copied fields at once.
                    this.RaisePropertyChanged(x => x.Entity);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Opens the family tariff-discount dialog modally for this client. It does nothing for a
        /// client not yet saved.
        /// </summary>
        [Command]
        public void Showremisefamille(object obj)
        {
            try
            {
                if (IsNew()) return;
                var tarifclients = new tarifclientfamsfamView(Entity);
                tarifclients.ShowDialog();


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Payment terms selected in the view. The setter copies the value onto
        /// Entity.modalitereglementid, after the change notification.
        /// </summary>
        public int? Mymodalitereglementid
        {
            get { return mymodalitereglementid; }
            set
            {
                if (mymodalitereglementid == value)
                    return;
                mymodalitereglementid = value;
                this.RaisePropertyChanged(x => x.Mymodalitereglementid);
                Entity.modalitereglementid = Mymodalitereglementid;
            }
        }
        /// <summary>
        /// Loaded once on first read, without change tracking. Assigning null makes the next read
        /// query the table again.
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
                if (_Lookupmodalitereglements == value)
                    return;
                _Lookupmodalitereglements = value;
                this.RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }

        /// <summary>
        /// Site selected in the view. A value of 0 or below clears Entity.siteid and a positive
        /// value is written through: 0 gives null, 3 gives 3.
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
                    return;
                _Mysiteid = value;
                this.RaisePropertyChanged(x => x.Mysiteid);
                if (_Mysiteid > 0)
                {
                    Entity.siteid = Mysiteid;
                }
                else
                {
                    Entity.siteid = null;
                }
            }
        }

        public site Selectedsite
        {
            get { return selectedsite; }
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;
                this.RaisePropertyChanged(x => x.Selectedsite);
            }
        }
        /// <summary>
        /// Returns null until an Entity exists; after that it loads the sites once and keeps them.
        /// </summary>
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
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        /// <summary>
        /// Tariffs listed in ascending priorite order, loaded on first read.
        /// </summary>
        public ObservableCollection<tarif> LookUptarifs
        {
            get
            {
                if (_LookUptarifs == null)
                {
                    _LookUptarifs = new ObservableCollection<tarif>(mycontext.tarifs.OrderBy(x => x.priorite));
                }
                return _LookUptarifs;
            }
            set
            {
                if (_LookUptarifs == value)
                    return;
                _LookUptarifs = value;
                this.RaisePropertyChanged(x => x.LookUptarifs);
            }
        }

        /// <summary>
        /// Same mapping as Mysiteid: 0 or below sets Entity.tarifid to null, and a positive id is
        /// written through.
        /// </summary>
        public int Mytarifid
        {
            get
            {
                return _Mytarifid;
            }

            set
            {
                if (_Mytarifid == value)
                    return;
                _Mytarifid = value;
                this.RaisePropertyChanged(x => x.Mytarifid);
                if (Mytarifid > 0)
                {
                    Entity.tarifid = Mytarifid;
                }
                else
                {
                    Entity.tarifid = null;
                }
            }
        }

        public bool IsnotAdmin { get; set; }

        /// <summary>
        /// Loadedtarif is not read by the code shown here.
        /// </summary>
        public bool Loadedtarif
        {
            get;
            set;
        }
        /// <summary>
        /// Gate for EditOrder: while false, every EditOrder call returns without doing anything.
        /// </summary>
        public bool Loadedcommande
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the other wrappers, this setter writes Entity.soldeinitial and raises Entity on
        /// every assignment, even when the value has not changed.
        /// </summary>
        public decimal Mysoldeinitial
        {
            get
            {
                return _Mysoldeinitial;
            }

            set
            {
                if (_Mysoldeinitial != value)
                {
                    _Mysoldeinitial = value;
                }
                this.RaisePropertyChanged(x => x._Mysoldeinitial);
                Entity.soldeinitial = Mysoldeinitial;
                this.RaisePropertyChanged(x => x.Entity);
            }
        }

        /// <summary>
        /// Raises its change notification on every assignment, including when the value is
        /// unchanged.
        /// </summary>
        public long MyID
        {
            get
            {
                return _MyID;
            }

            set
            {
                if (_MyID != value)
                {
                    _MyID = value;
                }
                this.RaisePropertyChanged(x => x.MyID);
            }
        }


        /// <summary>
        /// When set, both Savecaisse and SaveCore copy its clientid onto the entity before saving.
        /// </summary>
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value)
                {
                    return;
                }
                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }
        /// <summary>
        /// Employee choices for Selectedemployee, which the code-generation branches use to build a
        /// salesperson-based client code.
        /// </summary>
        public IEntitiesViewModel<employee> Lookupemployees => GetLookUpEntitiesViewModel<cblViewModel, employee, int>(x => x.Lookupemployees, x => x.employees);

        public employee Selectedemployee
        {
            get
            {
                return selectedemployee;
            }
            set
            {
                if (selectedemployee == value)
                {
                    return;
                }

                selectedemployee = value;
                this.RaisePropertyChanged(x => x.Selectedemployee);

            }
        }

        public devise Selecteddevise
        {
            get
            {
                return selecteddevise;
            }
            set
            {
                if (selecteddevise == value)
                {
                    return;
                }

                selecteddevise = value;
                this.RaisePropertyChanged(x => x.Selecteddevise);

            }
        }

        public IEntitiesViewModel<devise> Lookupdevises => GetLookUpEntitiesViewModel<fournisseurViewModel, devise, int>(x => x.Lookupdevises, x => x.devises);
        [Command]
        public void Getgridtotal(object obj)
        {

        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }
        /// <summary>
        /// Runs after the base has loaded or replaced Entity. It pushes the entity's values into
        /// the wrappers only when the entity has a primary key.
        /// </summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();

            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {

                // Each wrapper setter writes back to Entity, so assigning the entity's own values
                // here leaves the record as it was. A missing tarifid or siteid becomes 0, which
                // the setters turn back into null.
                Mysoldeinitial = Entity.soldeinitial;
                this.RaisePropertyChanged(vm => vm.Mysoldeinitial);

                // MyID is copied only for records that already exist, so a new record keeps its
                // previous MyID.
                if (!IsNew())
                {
                    MyID = Entity.clientid;
                }
                Mytarifid = Entity.tarifid.HasValue ? Entity.tarifid.Value : 0;
                Mysiteid = Entity.siteid.HasValue ? Entity.siteid.Value : 0;
                this.RaisePropertyChanged(vm => vm.Mysiteid);

                Mymodalitereglementid = Entity.modalitereglementid;
                this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);
                this.RaisePropertyChanged(x => x.Entity);
            }
        }

        /// <summary>
        /// Sets Entity to null and back, then raises every property, so that all bindings re-read
        /// the record after a child view model reports a change.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var ent = Entity;
            Entity = null;
            Entity = ent;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Saves the record, then calls CreateDocument("client"), which closes this tab and opens
        /// an empty client tab. Exceptions are shown in a message box.
        /// </summary>
        [Command]
        public void SaveNew()
        {
            try
            {
                SaveCore();
                CreateDocument("client");
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Closes the screen only when SaveCore reports success.
        /// </summary>
        [Command]
        public void SaveClose()
        {
            try
            {
                if (SaveCore())
                    MyClose();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Checks in order: the name must not be empty, the site is filled in or required, and the
        /// client code is checked or generated. Only then does the base save run. Any exception
        /// makes it return false. On success it copies the saved id into MyID.
        /// </summary>
        protected override bool SaveCore()
        {
            bool ok = false;
            try
            {
                if (string.IsNullOrEmpty(Entity.nom))
                {
                    DXMessageBox.Show("Raison Vide !!");
                    return false;
                }
                // A record without a site takes the screen's site when that value is positive.
                if (!Entity.siteid.HasValue && Mysiteid > 0) Entity.siteid = Mysiteid;
                // When a site is mandatory, a Mysiteid of 0 or below refuses the save, even if
                // Entity.siteid already holds a value.
                if (mydbinit.siteclientobligatoire && Mysiteid <= 0 )
                {
                    DXMessageBox.Show("Site Obligatoire");
                    return false;
                }

                if (Selectedclient != null) Entity.clientid = Selectedclient.clientid;
                // Under codeclientaleatoire the code is typed by the user, so it must be non-empty
                // and unique. A new record is compared with every row; an existing record is
                // compared only with other rows.
                if (mydbinit.codeclientaleatoire)
                {
                    if (string.IsNullOrEmpty(Entity.clientcode))
                    {
                        DXMessageBox.Show("Code Vide !!");
                        return false;
                    }
                    if (IsNew())
                    {
                        if (mycontext.clients.AsNoTracking().FirstOrDefault(x => x.clientcode == Entity.clientcode) != null)
                        {
                            DXMessageBox.Show("Code existe déja !!");
                            return false;
                        }
                    }
                    else
                    {
                        if (mycontext.clients.AsNoTracking().FirstOrDefault(x => x.clientid != Entity.clientid && x.clientcode == Entity.clientcode) != null)
                        {
                            DXMessageBox.Show("Code existe déja !!");
                            return false;
                        }
                    }
                }
                else
                {

                    // Otherwise a new client under usecodeclient gets a generated code. The
                    // employee-based form is used when usecodecommercial is on and an employee is
                    // chosen; the site-based form when a site is mandatory; the plain form in all
                    // other cases.
                    if (IsNew() && mydbinit.usecodeclient)
                    {
                        if( mydbinit.usecodecommercial && Selectedemployee != null)
                            Entity.clientcode = client.GetCode(mycontext.clients, Selectedemployee);
                        else if (mydbinit.siteclientobligatoire)
                            Entity.clientcode = client.GetCode(mycontext.clients, null, Mysiteid);
                        else
                            Entity.clientcode = client.GetCode(mycontext.clients, null);
                    }

                 }
                ok = base.SaveCore();


            }
            catch (Exception)
            {

            }
            // MyID is updated only after a successful save, because only then does Entity.clientid
            // hold the stored id.
            if (ok)
            {
                MyID = Entity.clientid;
                this.RaisePropertyChanged(x => x.MyID);

            }
            return ok;
        }

        /// <summary>
        /// Called when the view loads. For an existing client it publishes the id and opens the
        /// EditOrder gate. EditOrder(0) matches no case, so it only passes that gate. It also keeps
        /// the host window so that Savecaisse can close it later.
        /// </summary>
        [Command]
        public void ViewLoaded(object _mywindow)
        {
            try
            {
                if (!IsNew() && Entity != null)
                {
                    MyID = Entity.clientid;
                    this.RaisePropertyChanged(x => x.MyID);
                    Loadedcommande = true;
                    EditOrder(0);
                    Loadedcommande = true;
                }

                if (_mywindow != null)
                {
                    mywindow = _mywindow as Window;

                }

            }
            catch (Exception)
            {


            }
            // The gate is also opened for new clients and after an exception, so every later
            // EditOrder call gets past the first check.
            Loadedcommande = true;
        }
        public bool Loadeddetail { get; set; }
        bool Loadednote { get; set; }
        bool Loadedstock { get; set; }

        public bool Loadedpiece { get; set; }
        /// <summary>
        /// Stores the frame the view passed in, then asks EditOrder to fill it; EditOrder picks the
        /// content by the frame's name.
        /// </summary>
        [Command]
        public void LoadFram(object obj)
        {
            try
            {
                if (obj != null)
                {
                    myfram = obj as Frame;
                    EditOrder(1);
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        Window mywindow;
        Frame myfram;
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande) return;
                if (parameter != null)
                {
                    Loadedcommande = true;
                    int mycase = (int)parameter;
                    switch (mycase)
                    {
                        case 1:
                            // The tariff and stock panels need a saved client, because they are
                            // keyed on its id.
                            if (this == null || Entity == null || IsNew()) return;
                            if (myfram != null)
                            {
                                // The child shares the current unit of work and opens this
                                // client's tariff details through PrimaryKey.
                                var parametre = new ViewModelInitInfo()
                                {
                                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseCurrent,
                                    PrimaryKey = Entity.clientid,
                                    UnitOfWorkFactory = null,
                                    IsSharedTreeRoot = false
                                };
                                // The frame name chooses the content: "FrameWithinGrid" gets the
                                // tariff detail view, whose view model points back here, and
                                // "dxFramestock" gets the stock view for this client. Any other
                                // name leaves the frame empty.
                                if (myfram.Name == "FrameWithinGrid")
                                {
                                    var ctx = tarifclientdetViewModel.Create(null, parametre);
                                    ctx.ParentViewModel = this;
                                    var tarifView = new tarifclientdetView() { DataContext = ctx };
                                    if (myfram != null)
                                    {
                                        myfram.Navigate(tarifView);
                                        Loadeddetail = true;
                                    }

                                }
                                else if (myfram.Name == "dxFramestock")
                                {
                                    var detail = new produitcltView(Entity);
                                    if (myfram != null)
                                    {
                                        myfram.Navigate(detail);
                                        Loadeddetail = true;
                                    }

                                }
                            }
                            break;
                        case 2:
                            this.GetService<INavigationService>("dxFramestock").Navigate("produitcltView", new Dictionary<string, object> { { "client", Entity } }, this);
                            Loadedstock = true;
                            break;
                        case 3:
                            // Notes and attachments load only once per screen, guarded by
                            // Loadednote and Loadedpiece. Both pass typeid 22 with the client id
                            // as the document id and the client id.
                            if (!Loadednote)
                            {
                                if (this == null || Entity == null || IsNew()) return;
                                this.GetService<INavigationService>("dxFrameNavigationnote").Navigate("noteView", new Dictionary<string, object> { { "typeid", 22 }, { "documentid", Entity.clientid }, { "clientid", Entity.clientid } }, this);
                                Loadednote = true;
                            }
                            break;
                        case 4:
                            if (!Loadedpiece)
                            {
                                if (this == null || Entity == null || IsNew()) return;
                                this.GetService<INavigationService>("dxFrameNavigationpiece").Navigate("piecejointeView", new Dictionary<string, object> { { "typeid", 22 }, { "documentid", Entity.clientid }, { "clientid", Entity.clientid } }, this);
                                Loadedpiece = true;
                            }
                            break;

                    }

                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Opens a screen from a find-command argument. A null argument or Myid 0 does nothing. An
        /// argument of another type becomes null and its exception is swallowed. Only the zone
        /// screen receives Myid, through its constructor.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null) return;
                var tf = arg as FindCommandParametersConverter.FindCommandParameters;
                if (tf.Myid == 0) return;
                switch (tf.Mymodel)
                {
                    case "clientfamille":
                        var dgrclf = DocumentManagerService.CreateDocument("clientfamilleCollectionView", null, this);
                        dgrclf.Title = "Famille Client";
                        dgrclf.DestroyOnClose = true;
                        dgrclf.Show();
                        break;
                    case "clientcategorie":
                        var dgrcat = DocumentManagerService.CreateDocument("clientcategorieCollectionView", null, this);
                        dgrcat.Title = "Categorie Client";
                        dgrcat.DestroyOnClose = true;
                        dgrcat.Show();
                        break;
                    case "clientcategorie2":
                        string myname = "clientcategorie2CollectionView";
                        var ctx = new clientcategorie2ViewModel(tf.Myid);
                        ctx.SetParentViewModel(this);
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientcategorie2CollectionView() { DataContext = ctx }, "Zone Client", myname, null));
                        break;

                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Opens a screen by key: "client" closes this tab and opens a new-client tab with docid
        /// "clientViewNew". The family and zone screens open as tabs with this view model as their
        /// parent, and the category screen opens as a document. Any other key does nothing.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string myname = "clientViewNew";
                ViewModelInitInfo parametre = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseCurrent,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                switch (arg)
                {
                    case "client":
                        MyClose();
                        // The new view model shares the current unit of work and has no primary
                        // key, so it starts on an empty record.
                        var ctx = Create(null, parametre, myname);
                        ctx.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView(0) { DataContext = ctx }, "Nouveau Client", myname, null));

                        break;
                    case "famille":
                        myname = "clientfamilleCollectionView";
                        var ctx1 = new clientfamilleViewModel();
                        ctx1.SetParentViewModel(this);
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientfamilleCollectionView() { DataContext = ctx1 }, "Famille Client", myname, null));
                        break;
                    case "clientcategorie":
                        var dgrcat = DocumentManagerService.CreateDocument("clientcategorieCollectionView", null, this);
                        dgrcat.Title = "Categorie Client";
                        dgrcat.DestroyOnClose = true;
                        dgrcat.Show();
                        break;
                    case "clientcategorie2":
                        myname = "clientcategorie2CollectionView";
                        var myctx = new clientcategorie2ViewModel();
                        myctx.SetParentViewModel(this);
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientcategorie2CollectionView() { DataContext = myctx }, "Zone Client", myname, null));
                        break;

                }

            }
            catch (Exception)
            {


            }
        }
        modepiece selectedmode;
        /// <summary>
        /// Mode selection backed by the Lookupmode list below.
        /// </summary>
        public modepiece Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set
            {
                if (selectedmode == value)
                {
                    return;
                }
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);

            }
        }
        /// <summary>
        /// These lookups are reloaded by RefreshLookUpCollections in MyPropertyChanged after a
        /// family or category screen saves.
        /// </summary>
        public IEntitiesViewModel<modepiece> Lookupmode => GetLookUpEntitiesViewModel<clientViewModel, modepiece, int>(x => x.Lookupmode, x => x.modepieces);
        public IEntitiesViewModel<clientcategorie> Lookupclientcategories => GetLookUpEntitiesViewModel<clientViewModel, clientcategorie, int>(x => x.Lookupclientcategories, x => x.clientcategories);
        public IEntitiesViewModel<clientcategorie2> Lookupclientcategorie2s => GetLookUpEntitiesViewModel<clientViewModel, clientcategorie2, int>(x => x.Lookupclientcategorie2s, x => x.clientcategorie2s);
        public IEntitiesViewModel<clientfamille> LookUpclientfamilles => GetLookUpEntitiesViewModel<clientViewModel, clientfamille, int>(x => x.LookUpclientfamilles, x => x.clientfamilles);
        /// <summary>
        /// Called by the family and category screens opened from this card once they have saved:
        /// the lookups are reloaded and a positive id (the row just saved) is set on the client.
        /// </summary>
        public void MyPropertyChanged(string obj, int idlook = 0)
        {
            try
            {
                // A null key is ignored. Any other key reloads the lookups, even one that matches
                // no case below.
                if (obj == null) return;
                RefreshLookUpCollections(true);
                if (idlook > 0 && Entity != null)
                {
                    // Only the family and zone screens set a field. For example,
                    // "clientfamilleCollectionView" with idlook 12 sets clientfamilleid to 12,
                    // while the category screen only refreshes the lookups.
                    switch (obj)
                    {
                        case "clientfamilleCollectionView":
                            Entity.clientfamilleid = idlook;
                            break;
                        case "clientcategorie2CollectionView":
                            Entity.clientcategorie2id = idlook;
                            break;
                    }
                    this.RaisePropertyChanged(x => x.Entity);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
