/*
 * Shows a filterable list of interventions in a DevExpress grid and narrows it by date range,
 * selected states and an optional grouping in which a side list picks one client or one month. The
 * constructor picks the saved grid view and a start date from the current user's rights, then
 * calls Valider. Valider calls filterintervention, which builds an expression tree and assigns it
 * to FilterExpression, then sets grid column visibility and rebuilds the Tilefiltre summary text.
 * RemplirGroupe fills Listeclients from the database for the chosen grouping and sets
 * Selectedclient, whose setter runs Valider again. OnLoaded applies the user's default grouping
 * once, and loadgrid must receive the GridControl before column visibility or list printing can
 * use it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model over intervention entities keyed by long, working through the
    /// departmentContext unit of work; it implements IDisposable so Dispose can release mycontext.
    /// </summary>
    public class interventionCollectionViewModel : CollectionViewModel<intervention, long, IdepartmentContextUnitOfWork>, IDisposable
    {
        #region Méthode Factory

        /// <summary>
        /// Builds the instance through ViewModelSource so the DevExpress POCO runtime subclass is
        /// generated and the [Command] methods become bindable commands; a null factory is passed
        /// on, and the constructor then uses UnitOfWorkSource's default.
        /// </summary>
        public static interventionCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new interventionCollectionViewModel(unitOfWorkFactory));
        }

        #endregion
        private ObservableCollection<user> _myusers;
        /// <summary>
        /// Set on the first OnLoaded so the default grouping from user rights is applied only once
        /// per instance.
        /// </summary>
        bool _isloaded = false;
        /// <summary>
        /// Current group value; its id is a client id for "Client" grouping or a yyyyMM number such
        /// as 202403 for "Mois" grouping.
        /// </summary>
        private mygroupeproduit mySelectedclient;
        private typefacture _SelectedTypefacture;
        private ObservableCollection<typefacture> _ListeTypes;
        private ObservableCollection<etatficheprod> _etats;
     
        /// <summary>
        /// Starts as an empty list rather than null, so FirstOrDefault calls on Listeclients work
        /// before any grouping has filled it.
        /// </summary>
        private
            ObservableCollection<mygroupeproduit> _Listeclients = new ObservableCollection<mygroupeproduit>();
        private int _Myviewid;
        private masterview _Selectedview;
        private List<masterview> _view;
        /// <summary>
        /// Stays true until loadgrid has run, so the Myviewid assignments made in the constructor
        /// do not send the "Myviewrefrech" message.
        /// </summary>
        private bool _is_first = true;
        private bool disposedValue;
        /// <summary>
        /// Initialized to true and not reassigned in this class; it gates the view-list reload in
        /// Refresh and the message sent by the Myviewid setter.
        /// </summary>
        private bool refrechcolumns = true;
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// The base receives the interventions set as the entity source and intervention.GetInfo as
        /// the projection applied to each query.
        /// </summary>
        protected interventionCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.interventions, query => intervention.GetInfo(query))
        {
            // Classename must be set before Lookupviews is read, because that getter queries the
            // saved views by this name and creates them when none exist.
            Classename = "interventionCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // A view flagged isdefault wins; only when there is none does the standard view supply
            // the id. Each read of Lookupviews queries the database again, so this branch can
            // query twice.
            var mydefaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (mydefaultview != null)
            {
                Myviewid = mydefaultview.masterviewid;
            }
            else
            {
                var mystandardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (mystandardview != null)
                {
                    Myviewid = mystandardview.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Myreculid is a look-back in days. For example, 30 sets datedebut to now minus 30
            // days, with the time of day kept, though the filters compare only dates. Zero or a
            // negative value starts the range at 1 January of the current year.
            Myafficheid = mydbinit.CurrentUser.userdroit.modeblid;
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                this.RaisePropertyChanged(x => x.datedebut);
            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                this.RaisePropertyChanged(x => x.datedebut);
            }

            // Applies the initial filter; IsGroup is still false here, so only the state and date
            // predicates take part.
            Valider();

        }


        /// <summary>
        /// An exception from the base runtime initialization is caught and discarded, so the view
        /// model is still usable afterwards.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            try
            {
                base.OnInitializeInRuntime();

            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<intervention> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }

        /// <summary>
        /// Grouping mode as plain text: "Tous", "Client", "Utilisateur", "Intervenant" or "Mois".
        /// Valider, filterintervention and loadgrid compare it by exact string.
        /// </summary>
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
     
  
        public int TypefilterIndex { get; set; }
       

    
        /// <summary>
        /// Loaded once from mycontext without change tracking; if the query throws, null is
        /// returned and _myusers stays null, so the next read tries again.
        /// </summary>
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    if (_myusers == null)
                    {
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());
                    }


                    return _myusers;
                }
                catch (Exception ex)
                {

                }


                return null;
            }
            set
            {
                _myusers = value;
                this.RaisePropertyChanged(x => x.myusers);
            }
        }

        /// <summary>
        /// Receives either a string or a combo box item whose ToString text is the item type name,
        /// a non-breaking space, a colon and the label. The Replace keeps only the label, so that
        /// text becomes "Mois".
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj)
        {
            try
            {
                if (obj == null)
                {
                    TypeGroupe = "Tous";
                }
                else
                {
                    TypeGroupe = obj.ToString();
                }


                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                // Turning grouping off leaves Listeclients as it was and only refilters without a
                // group predicate.
                if (obj == null || TypeGroupe == "Tous")
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
                else
                {
                    // Only the "Client" and "Mois" cases fill the list; any other mode keeps this
                    // empty list, so Selectedclient is not reset here.
                    Listeclients = new ObservableCollection<mygroupeproduit>();
                    switch (TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                    {
                        case "Client":
                            // Collects the distinct client ids of the interventions in the current
                            // date range, where a null bound is skipped, and then loads those
                            // clients ordered by solde, largest first.
                            var distclt = mycontext.interventions.AsNoTracking()
                                .Where(x => true && (datedebut.HasValue ? x.interventiondate.Date >= datedebut : true) && (datefin.HasValue ? x.interventiondate.Date <= datefin : true))
                                .Select(x => x.clientid).Distinct().ToList();

                            if (distclt != null)
                            {
                                var results = (from e in mycontext.clients.AsNoTracking().Where(x => distclt.Contains(x.clientid)) orderby e.solde descending select e);
                              
                                _Listeclients = new ObservableCollection<mygroupeproduit>();
                                foreach (var mygroup in results)
                                {
                                    _Listeclients.Add(new mygroupeproduit()
                                    {
                                        id = mygroup.clientid,
                                        libelle = mygroup.nom,
                                    });
                                }

                            }
                            else
                            {
                                _Listeclients.Clear();
                            }
                            this.RaisePropertyChanged(x => x.Listeclients);
                            // Goes through the setter, which runs Valider when the value is
                            // non-null and different; Valider then runs again after the switch.
                            Selectedclient = Listeclients.FirstOrDefault();

                            break;
                        case "Mois":
                            // Groups the interventions in the date range by year and month. The id
                            // joins the year with the two-digit month as a string before
                            // converting it, so year 2024 and month 3 give "202403", which is
                            // 202403. The label uses the current culture's month name.
                            var dist = mycontext.interventions.AsNoTracking()
                                .Where(x => true && (datedebut.HasValue ? x.interventiondate.Date >= datedebut : true) && (datefin.HasValue ? x.interventiondate.Date <= datefin : true))
                                .GroupBy(x => new { Year = x.interventiondate.Year, Month = x.interventiondate.Month })
                                .Select(x => new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year + x.Key.Month.ToString("00")) })
                                .ToList();


                            if (dist != null)
                            {
                                // Because the ids are numeric yyyyMM values, ordering by id sorts
                                // the months chronologically.
                                _Listeclients = new ObservableCollection<mygroupeproduit>(dist.Select(x => new mygroupeproduit()
                                {
                                    id = x.id,
                                    libelle = x.moisannee
                                }).OrderBy(x => x.id));
                            }
                            else
                            {
                                _Listeclients.Clear();
                            }

                            this.RaisePropertyChanged(x => x.Listeclients);
                            // Prefers the current month's entry, built with the same yyyyMM rule,
                            // and otherwise falls back to the earliest month in the list.
                            var mydefault = Listeclients.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (mydefault != null)
                            {
                                Selectedclient = mydefault;
                            }
                            else
                            {
                                Selectedclient = Listeclients.FirstOrDefault();
                            }

                            break;
                    }

                    // IsGroup becomes true even when the list is empty; filterintervention then
                    // returns early because Selectedclient is null, so the previous
                    // FilterExpression stays in place.
                    IsGroup = true;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// On the first load, the user's modeblid value picks the grouping: 1 means no grouping, 0
        /// means client, 2 means user, 3 means intervenant and 4 means month. Any other value
        /// leaves TypeGroupe null, which RemplirGroupe treats as "Tous". On later loads the
        /// selection held before base.OnLoaded is restored.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                try
                {

                    base.OnLoaded();
                    var curselectedclient = Selectedclient;
                    if (!_isloaded)
                    {
                        // Discards the captured selection on the first load, so the entry chosen
                        // by RemplirGroupe is not overwritten below.
                        curselectedclient = null;
                    }

                    if (!_isloaded)
                    {

                        _isloaded = true;

                        if (Myafficheid == 1)
                        {
                            IsGroup = false;
                            TypeGroupe = "Tous";
                        }
                        else if (Myafficheid == 0)
                        {
                            //Client
                            this.IsGroup = true;
                            TypeGroupe = "Client";
                        }
                        else if (Myafficheid == 2)
                        {
                            //User
                            this.IsGroup = true;
                            TypeGroupe = "Utilisateur";
                        }
                        else if (Myafficheid == 3)
                        {
                            //Intervenant
                            this.IsGroup = true;
                            TypeGroupe = "Intervenant";
                        }
                        else if (Myafficheid == 4)
                        {
                            //Mois
                            this.IsGroup = true;
                            TypeGroupe = "Mois";
                        }

                        this.RaisePropertyChanged(x => x.TypeGroupe);


                        RemplirGroupe(TypeGroupe);

                        Valider();
                    }

                    if (curselectedclient != null)
                    {
                        // When this is the same object as the current value, the setter returns at
                        // once and no refilter happens.
                        Selectedclient = curselectedclient;

                    }

                    // Covers a grouping whose list was rebuilt without a selection by taking its
                    // first entry, which again triggers Valider through the setter.
                    if (IsGroup && Selectedclient == null)
                    {
                        Selectedclient = Listeclients.FirstOrDefault();
                    }

                }
                catch (Exception ex)
                {

                }

              

            }
            catch (Exception ex)
            {

            }



        }
        public ObservableCollection<mygroupeproduit> Listeclients
        {
            get
            {
                try
                {
                    return _Listeclients;
                }
                catch (Exception ex)
                {

                }


                return null;
            }
            set
            {
                _Listeclients = value;
                this.RaisePropertyChanged(x => x.Listeclients);
            }
        }

        /// <summary>
        /// The equality check is by reference for mygroupeproduit. Setting null skips the refilter
        /// but still raises the change notification.
        /// </summary>
        public mygroupeproduit Selectedclient
        {
            get => mySelectedclient;
            set
            {
                if (mySelectedclient == value)
                    return;
                mySelectedclient = value;
                if (mySelectedclient != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }


        /// <summary>
        /// Only the libelle of this value appears in the Tilefiltre text; filterintervention does
        /// not read it.
        /// </summary>
        public typefacture SelectedTypefacture
        {
            get => _SelectedTypefacture;
            set
            {
                if (_SelectedTypefacture == value)
                    return;
                _SelectedTypefacture = value;


                if (_SelectedTypefacture!=null)
                {
                    Valider();

                }
               
                this.RaisePropertyChanged(x => x.SelectedTypefacture);
            }
        }

        /// <summary>
        /// Loaded once from typefactures, with a "Tous" entry of id 0 appended after the database
        /// rows.
        /// </summary>
        public ObservableCollection<typefacture> ListeTypes
        {
            get
            {
                try
                {
                    if (_ListeTypes == null)
                    {
                        _ListeTypes = new ObservableCollection<typefacture>(mycontext.typefactures);
                        _ListeTypes.Add(new typefacture() { typefactureid = 0, libelle = "Tous" ,description=""});
                    }

                    return _ListeTypes;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _ListeTypes = value;
                this.RaisePropertyChanged(x => x.ListeTypes);
            }
        }


        /// <summary>
        /// Loaded once; its Count is compared with the number of selected states to decide whether
        /// a state filter applies.
        /// </summary>
        public ObservableCollection<etatficheprod> etats
        {
            get
            {
                try
                {
                    if (_etats == null)
                    {
                        _etats = new ObservableCollection<etatficheprod>(mycontext.etatficheprods);
                    }

                    return _etats;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _etats = value;
                this.RaisePropertyChanged(x => x.etats);
            }
        }

        public string Tileclient { get; set; }


        /// <summary>
        /// The key combines a prefix with today's long date, so every new-intervention tab opened
        /// on the same day gets the same key. The view receives null as the entity and this view
        /// model as its owner.
        /// </summary>
        public override void New()
        {
            try
            {
                string key = "interventionViewNew" + DateTime.Now.ToLongDateString();

                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.interventionView(null, key, this), "Nouveau Intervention", key));



            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// The tab key uses interventionid, while the tab title shows interventionnumero.
        /// </summary>
        public override void Edit(intervention projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    string key = String.Format("intervention {0}", projectionEntity.interventionid);
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.interventionView(projectionEntity, key, this), String.Format("Intervention {0}", projectionEntity.interventionnumero), key));

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Nothing is deleted for a null entity or one flagged transfere. The delete goes ahead
        /// unless the user answers No.
        /// </summary>
        public override void Delete(intervention projectionEntity)
        {
            try
            {

                if (projectionEntity == null)
                {
                    return;
                }
                if (projectionEntity.transfere)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                // The deletion uses its own short-lived context. Remove attaches the untracked
                // entity in the Deleted state, and SaveChanges issues the delete by key.
                using (var myc = new departmentContext())
                {

                    try
                    {
                        myc.interventions.Remove(projectionEntity);
                        myc.SaveChanges();

                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                        return;
                    }


                }

                // Runs only when the removal and save inside succeeded; a failure is shown and
                // stops the delete above.
                OnEntityDeleted(projectionEntity.interventionid, projectionEntity);
                // Reloads the collection so the grid no longer shows the removed row.
                LoadEntities(true);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// After the base refresh, reloads the view list for this class and assigns the saved id
        /// back. The Myviewid setter then sends "Myviewrefrech" once loadgrid has run.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            if (refrechcolumns)
            {
                int myid = Myviewid;

                _view = mydbinit.GetListMasterview("interventionCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = myid;
                this.RaisePropertyChanged(x => x.Myviewid);
            }

        }
        public GridControl grid_detail { get; set; }
        /// <summary>
        /// The setter raises the change and may send the message even when the value is unchanged.
        /// </summary>
        public int Myviewid
        {
            get => _Myviewid;
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }


            }
        }

        public masterview Selectedview
        {
            get => _Selectedview;
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }

        /// <summary>
        /// Every read queries the database. When no views exist and no masterviewclasse row matches
        /// Classename, a separate context creates that row and a public "Standard" view, and the
        /// list is queried again. An existing class row with no views yields an empty list. Errors
        /// while creating the rows are discarded.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview(Classename, mycontext);
                    if (!_view.Any())
                    {
                        //On doit en principe ajouter la liste et la vue standard
                        var clview = mycontext.masterviewclasses.AsNoTracking()
                                     .Where(x => x.libelle == Classename).FirstOrDefault();
                        if (clview == null)
                        {
                            try
                            {
                                using (var db = new departmentContext())
                                {
                                    db.masterviewclasses.Add(new masterviewclasse()
                                    {
                                        libelle = Classename,
                                        tablename = "intervention",
                                        titre = "Interventions",
                                        isvisible = true

                                    });


                                    db.masterviews.Add(new masterview()
                                    {
                                        classename = Classename,
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true

                                    });

                                    db.SaveChanges();
                                }


                            }
                            catch (Exception ex)
                            {

                            }
                            _view = mydbinit.GetListMasterview(Classename, mycontext);

                        }

                    }

                    return _view;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        /// <summary>
        /// Clears both dates, the status and state selections and their tile texts. indexstatus 0
        /// is the "Tous" status in FilterStatus. The grouping and Selectedclient are kept, and
        /// Listeclients is not rebuilt for the wider range.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = null;
                datefin = null;
                Tilestatus = "";
                if (Selectedetats != null)
                {
                    Selectedetats.Clear();
                }

                Tileetat = "";
                indexstatus = 0;
                Valider();
            }
            catch (Exception ex)
            {

                
            }
        }
        /// <summary>
        /// Rebuilds the group list for the new date range. RemplirGroupe calls Valider itself, so
        /// the grid is refiltered too.
        /// </summary>
        [Command]
        public void ValiderDate()
        {
            try
            {
                RemplirGroupe(TypeGroupe);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Sets ISOPEN to false before filtering. It hides the grid column that would repeat the
        /// grouping value; for example, "Client" grouping hides client.nom and "Intervenant" hides
        /// employee.name.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterintervention();
                if (grid_detail != null)
                {
                    if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Intervenant";
                    }
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                    {
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                    }
                   

                }

                // Tileclient, MycurrentFilterDate and Tileetat were just set by
                // filterintervention; Tilestatus keeps the text from the last FilterStatus call.
                if (SelectedTypefacture!=null)
                {
                    Tilefiltre = "Filtre    Type : " + SelectedTypefacture.libelle + " " + Tileclient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;

                }
                else
                {
                    Tilefiltre = "Filtre     " + Tileclient + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;

                }
              

                this.RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// A null argument is ignored. A value that Convert.ToInt32 cannot parse throws, and the
        /// catch discards it. Values other than 0 to 3 store the index but keep the previous status
        /// text.
        /// </summary>
        [Command]
        public void FilterStatus(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;

                }

                indexstatus = Convert.ToInt32(obj);

                switch (obj.ToString())
                {

                    case "0":
                        Tilestatus = "Status : Tous";
                        break;
                    case "1":
                        Tilestatus = "Status : Soldée";
                        break;
                    case "2":
                        Tilestatus = "Status : Acompte";
                        break;
                    case "3":
                        Tilestatus = "Status : Non Soldée";
                        break;
                }

                this.RaisePropertyChanged(x => x.Tilestatus);
                Valider();

            }
            catch (Exception ex)
            {

            }

        }



        /// <summary>
        /// Builds one predicate from the state, date and group parts and hands it to
        /// FilterExpression. It is called only from Valider, which then uses the tile texts it
        /// sets.
        /// </summary>
        private void filterintervention()
        {
            try
            {
                // With grouping on but no selection, this returns before touching FilterExpression
                // or the tile texts.
                if (IsGroup && Selectedclient == null)
                {
                    return;
                }

                Expression<Func<intervention, bool>> mydr = null;
                Expression<Func<intervention, bool>> myfilter = null;
                Expression<Func<intervention, bool>> stat_exp = null;
                MycurrentFilterDate = "";

                var myculture = CultureInfo.CurrentCulture;



                List<int> distetatid = new();
                if (Selectedetats != null)
                {
                    foreach (etatficheprod m in Selectedetats)
                    {
                        distetatid.Add(m.etatficheprodid);
                    }
                }

                bool isetat = true;
                // The state filter applies only to a partial selection. For example, 3 of 5 states
                // selected adds a filter, while 0 or 5 of 5 adds none.
                if (distetatid.Count == 0 || distetatid.Count == etats.Count)
                {
                    isetat = false;
                }

                if (isetat)
                {
                    Tileetat = "Etat :";
                    foreach (var cl in etats.Where(x => distetatid.Contains(x.etatficheprodid)))
                    {
                        Tileetat += " " + cl.libelle;
                    }

                    this.RaisePropertyChanged(x => x.Tileetat);

                }
                else
                {

                    Tileetat = "";
                    this.RaisePropertyChanged(x => x.Tileetat);
                }
                // Always assigned, so myfilter below is at least this predicate. With isetat
                // false, it is a constant true.
                stat_exp = m => isetat ? distetatid.Contains(m.etatficheprodid) : true;



                // Both bounds are inclusive, and times are dropped on both sides. These lambdas
                // read the datedebut and datefin properties rather than copies, so their values
                // are taken when the expression is evaluated.
                if (datedebut.HasValue && datefin.HasValue)
                {
                    mydr = m => (m.interventiondate.Date >= Convert.ToDateTime(datedebut).Date && m.interventiondate.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else if (datedebut.HasValue)
                {
                    mydr = m => m.interventiondate.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else if (datefin.HasValue)
                {
                    mydr = m => ( m.interventiondate.Date <= Convert.ToDateTime(datefin).Date);
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                myfilter = null;

                if (stat_exp != null && mydr != null)
                {
                    myfilter = And(mydr, stat_exp);
                }
                else if (stat_exp != null)
                {
                    myfilter = stat_exp;
                }
                else if (mydr != null)
                {
                    myfilter = mydr;
                }





                // "Intervenant" has no case here, so that grouping adds no predicate and leaves
                // Tileclient empty.
                Expression<Func<intervention, bool>> cmyfilter = null;
                Tileclient = "";
                if (IsGroup)
                {
                    switch (TypeGroupe)
                    {
                        case "Client":
                            Tileclient = "client :" + Selectedclient.libelle;
                            cmyfilter = m => m.clientid == Selectedclient.id;
                            myfilter = And(myfilter, cmyfilter);
                            break;
                        case "Utilisateur":
                            Tileclient = "User :" + Selectedclient.libelle;
                            // A positive id matches that user. An id of zero or less matches
                            // interventions that have no user.
                            cmyfilter = m => (Selectedclient.id > 0 ? m.userid == Selectedclient.id : m.userid == null);
                            myfilter = And(myfilter, cmyfilter);
                            break;
                        case "Mois":
                            // Splits the yyyyMM id back into parts: 202403 becomes year 2024 and
                            // month 3. These locals are fixed now, unlike the Selectedclient reads
                            // in the other cases.
                            string mydate = Selectedclient.id.ToString();
                            int annee = 222;
                            int mois = 44;




                            annee = Convert.ToInt32(mydate.Substring(0, 4));
                            mois = Convert.ToInt32(mydate.Substring(4, 2));
                            Tileclient = "Mois :" + Selectedclient.libelle;
                            cmyfilter = m => (m.interventiondate.Year == annee && m.interventiondate.Month == mois);
                            myfilter = And(myfilter, cmyfilter);
                            break;
                    }

                }
                this.RaisePropertyChanged(x => x.Tileclient);
                // Assigning FilterExpression passes the combined predicate to the base collection.
                FilterExpression = myfilter;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }

        /// <summary>
        /// After the base assigns the loaded entities, the grid's ItemsSource is set to them
        /// directly.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<intervention> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnFilterExpressionChanged()
        {
            base.OnFilterExpressionChanged();

        }
        /// <summary>
        /// Takes the GridControl only on the first call with a non-null argument, then lays out its
        /// columns for the saved view. Clearing _is_first afterwards lets later Myviewid changes
        /// send "Myviewrefrech".
        /// </summary>
        [Command]

        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
                        if (grid_detail != null)
                        {
                            if (grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault() != null)
                            {
                                grid_detail.Columns.Where(x => x.FieldName == "client.nom").FirstOrDefault().Visible = TypeGroupe != "Client";
                            }

                            if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                            {
                                grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                            }

                        }
                    }

                }


                _is_first = false;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// "0" prints the selected intervention. "1" prints the selected rows when more than one is
        /// selected, and otherwise all visible rows. The title is built from the date range, for
        /// example "Periode DU : d1 AU : d2", and a missing start date leaves only " AU : d2".
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                string mytilelib = "";

                switch (obj)
                {
                    case "0":
                        if (SelectedEntity != null)
                        {
                            mycalcul.PrintMyintervention(SelectedEntity.interventionid, false);

                        }
                        break;
                    case "1":
                        if (datedebut.HasValue)
                        {
                            mytilelib = mytilelib + "Periode DU : " + datedebut.Value.ToShortDateString();
                        }
                        if (datefin.HasValue)
                        {
                            mytilelib = mytilelib + " AU : " + datefin.Value.ToShortDateString();
                        }


                        if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                        {
                            mycalcul.Printlistintervention(new ObservableCollection<intervention>((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => (x as intervention)).ToList()), mytilelib);

                        }
                        else
                        {
                            mycalcul.Printlistintervention(new ObservableCollection<intervention>((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => (x as intervention)).ToList()), mytilelib);

                        }
                        break;
                }




            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// disposedValue makes repeated calls harmless. Only a call with disposing true disposes
        /// mycontext and sets it to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    mycontext?.Dispose();
                    mycontext = null;

                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Ne changez pas ce code. Placez le code de nettoyage dans la méthode 'Dispose(bool disposing)'
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
