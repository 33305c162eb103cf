/*
 * Backs the supplier-payment (freglement) grid. It loads the payments, narrows them by payment
 * date, due date, status, payment mode and an optional side list (supplier, user or month), opens
 * the edit dialog, deletes payments along with their linked rows, and prints lists. The view must
 * hand over the GridControl through loadgrid before any filter takes effect, because
 * filterfreglement returns while grid_detail is null. After that, RemplirGroupe fills the side
 * list, picking an item triggers Valider, Valider calls filterfreglement, and the combined
 * expression lands in FilterExpression. Lookups share mycontext, while deletes use a separate
 * departmentContext.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;

using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;

using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using MessageBox = DevExpress.Xpf.Core.DXMessageBox;
using Microsoft.EntityFrameworkCore.Query.Internal;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore.Internal;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model keyed by the long freglementid. Rows come from the freglements set of
    /// the unit of work, and the grid shows the base class's Entities, narrowed by
    /// FilterExpression.
    /// </summary>
    public class freglementCollectionViewModel : CollectionViewModel<freglement, long, IdepartmentContextUnitOfWork>
    {
        bool _isloaded;
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Instances are built through ViewModelSource, so the POCO proxy can add change
        /// notification to virtual properties and generate commands. The constructor is protected
        /// so every instance goes through this method. A null factory falls back to
        /// UnitOfWorkSource in the constructor.
        /// </summary>
        public static freglementCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new freglementCollectionViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// Items of the side list, whatever the group type. Their id holds a supplier id, a user id
        /// or a yyyymm month key, depending on TypeGroupe.
        /// </summary>
        ObservableCollection<mygroupeproduit> _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
        mygroupeproduit mySelectedfournisseur;
        ObservableCollection<statusreglement> _status;
        ObservableCollection<modereglement> _modes;
        /// <summary>
        /// Both stay null until the view binds selections to them. filterfreglement treats null the
        /// same as an empty selection.
        /// </summary>
        ObservableCollection<object> selectedstatus = null;
        ObservableCollection<object> selectedmode = null;
        /// <summary>
        /// Stays true until loadgrid has run. While it is true, setting Myviewid does not broadcast
        /// the column-refresh message.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the view-list reload in Refresh and the Myviewrefrech message sent from the
        /// Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;

        protected freglementCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.freglements, freglement.GetfichesuivedetInfo)
        {
            // Classename names the saved grid layouts, and loadgrid passes it to Affectcolumns.
            Classename = "freglementCollectionView";
            this.RaisePropertyChanged(p => p.Classename);

            // Picks the starting layout: first the view flagged isdefault, otherwise the one
            // flagged standard. If neither exists, or Lookupviews returned null, Myviewid stays 0.
            var myviewdefault = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (myviewdefault != null)
            {
                Myviewid = myviewdefault.masterviewid;
            }
            else
            {


                var mystandardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (mystandardview != null)
                {
                    Myviewid = mystandardview.masterviewid;
                    RaisePropertyChanged(x => x.Myviewid);
                }
            }

            // The setter sets IsAll to false and runs Valider, so the filter is first evaluated
            // here, before the date defaults below are set.
            IsFournisseur = true;
            RaisePropertyChanged(x => x.IsFournisseur);
            // Myreculid is a number of days to look back, taken from the current user's rights.
            // For example, 30 sets datedebut to now minus 30 days, while 0 or less starts the
            // range on January 1st of the current year. The time of day kept by DateTime.Now does
            // not matter, because the filter compares only .Date.
            Myreculid = mydbinit.CurrentUser.userdroit.reculachatid;
            if (Myreculid > 0)
            {
                datedebut = DateTime.Now.AddDays(-Myreculid);
                RaisePropertyChanged(x => x.datedebut);

            }
            else
            {
                datedebut = new DateTime(DateTime.Now.Year, 1, 1);
                RaisePropertyChanged(x => x.datedebut);
            }

            // At construction the grid is not attached yet, so filterfreglement returns at once
            // and only the caption text is rebuilt. The real filter is applied once loadgrid has
            // stored the grid and a later Valider runs.
            Valider();


        }



        /// <summary>
        /// Rebuilds the side list for the current TypeGroupe so its entries match the new date
        /// bounds. RemplirGroupe then ends with Valider, which reapplies the grid filter.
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
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns a pair: Key holds the document number text and Value holds a D or N marker,
        /// which only invoice documents set. When myid is positive, a single document of kind
        /// typeid is read. Otherwise every positive documentid in the payment's freglementdet lines
        /// is gathered and their numbers are joined with spaces. A typeid other than 0, 2 or 3
        /// leaves both texts empty.
        /// </summary>
        KeyValuePair<string, string> Getdocnumero(long myid, int typeid, long freglementid)
        {
            string numerosjoints = "";
            KeyValuePair<string, string> mydocnumero = new KeyValuePair<string, string>();

            try
            {
                string mydocnumerox = "";
                string moddocsens = "";
                if (myid > 0)
                {
                    switch (typeid)
                    {
                        case 0://factire
                            ffacture myfact = mycontext.ffactures.Where(x => x.ffactureid == myid).AsNoTracking().FirstOrDefault();
                            if (myfact != null)
                            {

                                // numerointerne wins when it is filled. Otherwise the numeric
                                // invoice number is used as text.
                                mydocnumerox = string.IsNullOrEmpty(myfact.numerointerne) ? myfact.ffacturenumero.ToString() : myfact.numerointerne;
                                // typefactureid 1 gives "D" and any other value gives "N". A null
                                // typefactureid keeps the previous marker, which here is still
                                // empty.
                                moddocsens = myfact.typefactureid.HasValue ? myfact.typefactureid == 1 ? "D" : "N" : moddocsens;
                            }
                            break;
                        case 2://bl                   
                            fbl mybl = mycontext.fbls.Where(x => x.fblid == myid).AsNoTracking().FirstOrDefault();
                            if (mybl != null)
                            {
                                mydocnumerox = string.IsNullOrEmpty(mybl.numerointerne) ? mybl.fblnumero.ToString() : mybl.numerointerne;

                            }
                            break;
                        case 3://comande
                            mydocnumerox = mycontext.fcommandes.Where(x => x.fcommandeid == myid).AsNoTracking().FirstOrDefault().fcommandenumero.ToString();
                            break;

                    }
                }
                else
                {
                    // Example: a payment whose detail lines point at invoices 12 and 15 gives Key
                    // "12 15". Lines with documentid 0 or less are left out by the documentid > 0
                    // condition.
                    List<long> distid = mycontext.freglementdets.Where(x => x.freglementid == freglementid && x.documentid > 0).Select(v => v.documentid).ToList();
                    switch (typeid)
                    {
                        case 0://factire
                            foreach (ffacture x in mycontext.ffactures.Where(x => distid.Contains(x.ffactureid)).AsNoTracking())
                            {
                                // Adds a separator before every number except the first, so the
                                // result has no leading or trailing space.
                                if (numerosjoints != "")
                                {
                                    numerosjoints = numerosjoints + " ";
                                }

                                numerosjoints = numerosjoints + x.ffacturenumero.ToString();
                                // With several invoices the marker ends up with the value from the
                                // last invoice read that has a typefactureid.
                                moddocsens = x.typefactureid.HasValue ? x.typefactureid == 1 ? "D" : "N" : moddocsens;
                            }
                            break;
                        case 2://bl

                            foreach (fbl x in mycontext.fbls.Where(x => distid.Contains(x.fblid)).AsNoTracking())
                            {
                                if (numerosjoints != "")
                                {
                                    numerosjoints = numerosjoints + " ";
                                }

                                numerosjoints = numerosjoints + x.fblnumero.ToString();
                            }
                            break;
                        case 3://comande
                            foreach (fcommande x in mycontext.fcommandes.Where(x => distid.Contains(x.fcommandeid)).AsNoTracking())
                            {
                                if (numerosjoints != "")
                                {
                                    numerosjoints = numerosjoints + " ";
                                }

                                numerosjoints = numerosjoints + x.fcommandenumero.ToString();
                            }
                            break;
                    }
                    mydocnumerox = numerosjoints;
                }

                // Any exception inside the try skips this line, so the caller gets the default
                // pair with null Key and null Value.
                mydocnumero = new KeyValuePair<string, string>(mydocnumerox, moddocsens);
            }
            catch (Exception ex)
            {


            }

            return mydocnumero;

        }


        /// <summary>
        /// After the base class assigns its Entities, the collection is pushed into the grid's
        /// ItemsSource. Before loadgrid runs, grid_detail is null and nothing is pushed.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<freglement> getSelectedEntityCallback)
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






        protected override void OnEntitiesLoaded(IdepartmentContextUnitOfWork unitOfWork, IEnumerable<freglement> entities)
        {
            base.OnEntitiesLoaded(unitOfWork, entities);
        }


        /// <summary>
        /// Exceptions thrown by the base load are swallowed, so a failed load leaves the view open
        /// without a message.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Always the opposite of IsFournisseur, and kept in step by its setter.
        /// </summary>
        public bool IsAll { get; set; }
        bool _isFournisseur { get; set; }
        /// <summary>
        /// Every assignment, even of the same value, reruns Valider and then raises change notices
        /// for both flags.
        /// </summary>
        public bool IsFournisseur
        {
            get
            {
                return _isFournisseur;
            }
            set
            {
                _isFournisseur = value;
                if (_isFournisseur)
                {
                    IsAll = false;
                }
                else
                {
                    IsAll = true;
                }
                Valider();

                RaisePropertyChanged(x => x.IsFournisseur);
                RaisePropertyChanged(x => x.IsAll);
            }
        }

        public ObservableCollection<mygroupeproduit> Listefournisseurs
        {
            get
            {
                try
                {

                    return _Listefournisseurs;

                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _Listefournisseurs = value;

                RaisePropertyChanged(x => x.Listefournisseurs);


            }
        }

        /// <summary>
        /// Assigning a value that compares equal to the current one does nothing. A non-null new
        /// item reruns Valider at once. Assigning null only clears the selection and leaves the
        /// current filter in place until the next Valider.
        /// </summary>
        public mygroupeproduit Selectedfournisseur
        {
            get
            {
                return mySelectedfournisseur;
            }
            set
            {
                if (mySelectedfournisseur == value)
                    return;
                mySelectedfournisseur = value;
                if (mySelectedfournisseur != null)
                    Valider();
                RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        /// <summary>
        /// Loaded from mycontext on first read and cached afterwards. filterfreglement compares the
        /// selection's size with this list's Count, so the list must be loaded for that comparison.
        /// If the query throws, the getter returns null.
        /// </summary>
        public ObservableCollection<statusreglement> status
        {
            get
            {
                try
                {
                    if (_status == null)
                        _status = new ObservableCollection<statusreglement>(mycontext.statusreglements);
                    return _status;

                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _status = value;

                RaisePropertyChanged(x => x.status);


            }
        }
        /// <summary>
        /// Same lazy loading and caching as status, used for the mode captions and the "all modes
        /// selected" check.
        /// </summary>
        public ObservableCollection<modereglement> modes
        {
            get
            {
                try
                {
                    if (_modes == null)
                        _modes = new ObservableCollection<modereglement>(mycontext.modereglements);
                    return _modes;

                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _modes = value;

                RaisePropertyChanged(x => x.modes);


            }
        }


        /// <summary>
        /// Setting the selection does not refilter by itself. filterfreglement reads it on the next
        /// Valider unless an explicit list is passed in.
        /// </summary>
        public ObservableCollection<object> Selectedstatus
        {
            get
            {
                return selectedstatus;
            }
            set
            {
                if (selectedstatus == value)
                    return;
                selectedstatus = value;

                RaisePropertyChanged(x => x.Selectedstatus);
            }
        }

        public ObservableCollection<object> Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;

                RaisePropertyChanged(x => x.Selectedmode);
            }
        }
        /// <summary>
        /// Clears both date ranges, so no date bound remains, unlike the constructor's default
        /// start date. It empties the Selectedetats and Selectedmode collections in place, blanks
        /// the captions, then reruns Valider. Any exception is swallowed.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                datedebut = null;
                datefin = null;
                datedebut2 = null;
                datefin2 = null;
                Tilestatus = "";
                if (Selectedetats != null)
                    Selectedetats.Clear();
                if (Selectedmode != null)
                    Selectedmode.Clear();
                Tileetat = "";
                RaisePropertyChanged(x => x.Tilestatus);
                RaisePropertyChanged(x => x.Tileetat);
                RaisePropertyChanged(x => x.datedebut);
                RaisePropertyChanged(x => x.datefin);
                RaisePropertyChanged(x => x.datedebut2);
                RaisePropertyChanged(x => x.datefin2);
                Valider();


            }
            catch (Exception)
            {
            }
        }
        public string TileFournisseur { get; set; }
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
        }
        /// <summary>
        /// Handler for the dialogs opened by New and Edit. It reloads the list and, through
        /// Refresh, the saved views once the window has closed.
        /// </summary>
        private void Cc_Closed(object sender, EventArgs e)
        {
            try
            {
                Refresh();

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// ShowDialog blocks until the window closes, after which Cc_Closed refreshes the grid so
        /// the new payment appears. Errors while opening the window are shown in a message box.
        /// </summary>
        public override void New()
        {
            try
            {
                freglementwindow myfichier = new freglementwindow(null) { Title = "Nouveau Reglement Fournisseur" };
                myfichier.Closed += Cc_Closed;
                myfichier.ShowDialog();

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same modal flow as New, for an existing payment. A null row does nothing.
        /// </summary>
        public override void Edit(freglement projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    freglementwindow myfichier = new freglementwindow(projectionEntity) { Title = string.Format("Reglement Fournisseur {0}", projectionEntity.freglementid) };

                    myfichier.Closed += Cc_Closed;
                    myfichier.ShowDialog();

                }


            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes one payment or several. The user first needs the deletereglementachat right and
        /// must confirm. In the same transaction, the linked cheques are unlinked and the fretenues
        /// rows removed, so no cheque or retenue still points at a deleted payment. On any failure
        /// the transaction is rolled back, the error is shown and the list is not reloaded.
        /// </summary>
        public override void Delete(freglement projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                    return;
                if (!mydbinit.verifdroitbyname("deletereglementachat"))
                {
                    MessageBox.Show("Suppression non autorisé");
                    return;
                }
                List<long> distid = new List<long>();
                // With more than one selected row, the grid selection decides what is deleted and
                // projectionEntity only provides the id for the later notification. With one or
                // zero selected rows, only projectionEntity is deleted.
                if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                {
                    List<freglement> mydistfact = ((grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as freglement)).ToList();
                    distid = mydistfact.Select(x => x.freglementid).ToList();

                }
                else
                {
                    distid.Add(projectionEntity.freglementid);

                }


                string xtitle = Localization.ViewResources.Confirmation_Delete_row;
                if (distid.Count > 1)
                    xtitle = "Voulez vous supprimer les lignes selectionnées";
                if (MessageBox.Show("Confirmation", xtitle, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // A separate context so the delete and its transaction do not touch the entities
                // tracked by mycontext.
                using (departmentContext dorvis = new departmentContext())
                {
                    try
                    {


                        if (distid.Count == 1)
                        {

                            // Single delete: the cheque link and the retenues are cleared through
                            // raw SQL with a parameterised id, then the entity is removed through
                            // EF. All of it commits together.
                            dorvis.Database.BeginTransaction();
                            if (projectionEntity.fchequeid != null)
                            {

                                dorvis.Database.ExecuteSqlRaw("update cheques set freglementid=null where chequeid={0}", projectionEntity.fchequeid.Value);

                            }
                            dorvis.Database.ExecuteSqlRaw("delete from  fretenues  where freglementid={0}", projectionEntity.freglementid);
                            dorvis.freglements.Remove(projectionEntity);
                            dorvis.SaveChanges();
                            dorvis.Database.CommitTransaction();


                        }
                        else
                        {

                            // Multi delete: the payments, their retenues and the cheques pointing
                            // at them are loaded first, and the transaction opens only after these
                            // reads.
                            List<freglement> mydel = dorvis.freglements.Where(x => distid.Any(vv => vv == x.freglementid)).ToList();
                            List<fretenue> myretenues = dorvis.fretenues.Where(x => distid.Any(vv => vv == x.freglementid)).ToList();
                            List<cheque> mycheck = dorvis.cheques.Where(x => x.freglementid != null && distid.Any(vv => vv == x.freglementid)).ToList();
                            dorvis.Database.BeginTransaction();
                            foreach (cheque x in mycheck)
                            {
                                x.freglementid = null;
                                dorvis.cheques.Attach(x);
                                dorvis.Entry(x).State = EntityState.Modified;
                            }
                            // The cheque updates are saved before the removals are queued, so the
                            // null freglementid reaches the database ahead of the deletes within
                            // the same transaction.
                            dorvis.SaveChanges();
                            dorvis.fretenues.RemoveRange(myretenues);
                            dorvis.freglements.RemoveRange(mydel);
                            dorvis.SaveChanges();
                            dorvis.Database.CommitTransaction();

                        }



                    }
                    catch (Exception ex)
                    {

                        // Undoes whatever part of the delete already ran in the transaction before
                        // the error is reported.
                        dorvis.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                        return;

                    }

                }

                // The row is reported as deleted and the list reloads once the delete has committed.
                OnEntityDeleted(projectionEntity.freglementid, projectionEntity);
                LoadEntities(true);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// After the base refresh, the view list is reloaded while Myviewid is kept. Assigning it
        /// back raises a notice and, once the grid is loaded, sends Myviewrefrech so the view can
        /// reapply its columns.
        /// </summary>
        public override void Refresh()
        {

            base.Refresh();
            if (refrechcolumns)
            {
                int oldid = Myviewid;
                _view = mydbinit.GetListMasterview("freglementCollectionView", mycontext);
                RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = oldid;
                RaisePropertyChanged(x => x.Myviewid);
            }
        }
        /// <summary>
        /// Set once by loadgrid from the view. Filtering, column toggling, deleting and printing
        /// all read it, and filterfreglement returns while it is null.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }

        /// <summary>
        /// Besides the change notice, the setter broadcasts the "Myviewrefrech" string through the
        /// default Messenger. This happens only after loadgrid has cleared _is_first and while
        /// refrechcolumns is true, so constructor assignments send nothing.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;

                RaisePropertyChanged(x => x.Myviewid);

                if (!_is_first)

                    if (refrechcolumns)
                    {

                        DevExpress.Mvvm.Messenger.Default.Send("Myviewrefrech");
                    }
            }
        }

        int _Myviewid;

        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;

                RaisePropertyChanged(x => x.Selectedview);
            }
        }
        masterview _Selectedview;

        /// <summary>
        /// The getter re-queries the saved views on every read and caches the result in _view. If
        /// the query throws, it returns null, which the constructor's null-conditional calls allow
        /// for.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("freglementCollectionView", mycontext);
                    return _view;
                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _view = value;

                RaisePropertyChanged(x => x.Lookupviews);


            }
        }
        List<masterview> _view;

        /// <summary>
        /// Closes the ISOPEN panel, reapplies the filter, sets which group columns show, and
        /// rebuilds the Tilefiltre caption from the partial captions filterfreglement just
        /// produced. Every caller that changes a filter input ends here.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                RaisePropertyChanged(x => x.ISOPEN);

                filterfreglement();
                if (grid_detail != null)
                {

                    // Each of the three columns is hidden when TypeGroupe equals the text it is
                    // compared with, and shown otherwise. A column missing from the current layout
                    // is skipped.
                    if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "fournisseur";
                    if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                    if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                        grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";


                }



                // Concatenates the supplier, date, mode and status captions. Empty parts leave
                // only their spacing behind.
                Tilefiltre = "Filtre     " + TileFournisseur + "    " + MycurrentFilterDate + "   " + Tileetat + "         " + Tilestatus;
                RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);

            }

        }

        /// <summary>
        /// Virtual so the POCO proxy made by ViewModelSource raises change notices for the due-date
        /// range that the view binds to.
        /// </summary>
        public virtual DateTime? datedebut2 { get; set; }
        public virtual DateTime? datefin2 { get; set; }
        /// <summary>
        /// Users are read once without tracking and cached. RemplirGroupe filters this in-memory
        /// list for the user group.
        /// </summary>
        public ObservableCollection<user> myusers
        {
            get
            {
                try
                {
                    if (_myusers == null)
                        _myusers = new ObservableCollection<user>(mycontext.users.AsNoTracking());


                }
                catch (System.Exception)
                {
                }
                return _myusers;
            }
            set
            {
                _myusers = value;
                RaisePropertyChanged(x => x.myusers);
            }
        }
        private ObservableCollection<user> _myusers;
        /// <summary>
        /// Sets TypeGroupe from the chosen combo item and rebuilds the side list. Null or "Tous"
        /// turns grouping off. "Fournisseur", "Utilisateur" and "Mois" each build their list from
        /// payments inside the current date and due-date bounds and preselect one entry. Any other
        /// text leaves an empty list. Every path ends in Valider.
        /// </summary>
        [Command]
        public void RemplirGroupe(Object obj)
        {
            try
            {
                if (obj == null)
                    TypeGroupe = "Tous";
                else
                    TypeGroupe = obj.ToString();
                // A ComboBoxEditItem's ToString carries this prefix, so it is stripped to keep
                // only the item's text. The switch below strips it again from obj itself.
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                if (obj == null || TypeGroupe == "Tous")
                {
                    IsGroup = false;
                    RaisePropertyChanged(x => x.IsGroup);
                    Valider();

                }
                else
                {
                    // Assigned through the setter so the view sees an empty list at once. Each
                    // case then rebuilds the backing field directly and raises the change notice
                    // itself.
                    Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                    switch (obj.ToString().Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                    {
                        case "Fournisseur":
                            // Distinct supplier ids of payments whose date and due date fall
                            // within the bounds that are set. An unset bound reduces to true and
                            // does not restrict.
                            List<long> distclt = mycontext.freglements.AsNoTracking().Where(x => true &&
                            (datedebut.HasValue ? x.date.Date >= datedebut : true) &&
                            (datefin.HasValue ? x.date.Date <= datefin : true)
                            && (datedebut2.HasValue ? x.echeance.Date >= datedebut2 : true) &&
                            (datefin2.HasValue ? x.echeance.Date <= datefin2 : true)
                            ).Select(x => x.fournisseurid).Distinct().ToList();

                            if (distclt != null)
                            {
                                // Suppliers are ordered by balance, highest first, so the
                                // preselected first entry is the supplier with the largest solde.
                                IOrderedQueryable<fournisseur> mdatadistinct = mycontext.fournisseurs.AsNoTracking().Where(x => distclt.Contains(x.fournisseurid)).OrderByDescending(x => x.solde);
                                _Listefournisseurs = new ObservableCollection<mygroupeproduit>();
                                foreach (fournisseur x in mdatadistinct)
                                {
                                    _Listefournisseurs.Add(new mygroupeproduit() { id = x.fournisseurid, libelle = x.nom });
                                }
                            }
                            else
                                _Listefournisseurs.Clear();
                            RaisePropertyChanged(x => x.Listefournisseurs);
                            // Selecting a non-null entry already runs Valider, so the filter runs
                            // again at the end of the method. With no suppliers the selection
                            // becomes null and no supplier filter applies.
                            Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                            break;
                        case "Utilisateur":
                            // Distinct non-null user ids of payments within the bounds. The query
                            // stays unexecuted until Contains is evaluated against each user
                            // below.
                            IQueryable<int?> mydata = mycontext.freglements.AsNoTracking().Where(x =>
                            x.userid != null && (datedebut.HasValue ? x.date.Date >= datedebut : true) &&
                            (datefin.HasValue ? x.date.Date <= datefin : true)
                            && (datedebut2.HasValue ? x.echeance.Date >= datedebut2 : true) &&
                            (datefin2.HasValue ? x.echeance.Date <= datefin2 : true)
                            ).Select(x => x.userid).Distinct();
                            if (mydata != null)
                            {
                                // The current user is always offered, even with no payments in
                                // range, and the list is ordered by user id.
                                _Listefournisseurs = new ObservableCollection<mygroupeproduit>(myusers.Where(x => x.userid == mydbinit.userid || mydata.Contains(x.userid)).Select(x => new mygroupeproduit() { id = x.userid, libelle = x.login }).OrderBy(x => x.id));
                            }
                            else
                                _Listefournisseurs.Clear();
                            RaisePropertyChanged(x => x.Listefournisseurs);
                            // Preselects the current user. If that user is not in the list, the
                            // selection becomes null and the grid ends up unfiltered by user.
                            Selectedfournisseur = Listefournisseurs.Where(x => x.id == mydbinit.userid).FirstOrDefault();
                            break;
                        case "Mois":
                            // Payments within the bounds, grouped by calendar year and month of
                            // the payment date.
                            var cc = mycontext.freglements.AsNoTracking().Where(x => true &&
                            (datedebut.HasValue ? x.date.Date >= datedebut : true) &&
                            (datefin.HasValue ? x.date.Date <= datefin : true)
                            && (datedebut2.HasValue ? x.echeance.Date >= datedebut2 : true) &&
                            (datefin2.HasValue ? x.echeance.Date <= datefin2 : true)
                            );

                            var ch = cc.GroupBy(x => new { x.date.Year, x.date.Month });
                            // The id is the year followed by the two-digit month: 2024 + "03"
                            // concatenates to "202403", which converts to 202403. The label is the
                            // current culture's month name followed by the year. Ordering by id
                            // therefore sorts the months chronologically.
                            var mdatadistinct1 = ch.Select(x => new { moisannee = DateTimeFormatInfo.CurrentInfo.GetMonthName(x.Key.Month) + " " + x.Key.Year, id = Convert.ToInt32(x.Key.Year + x.Key.Month.ToString("00")) }).ToList();
                            if (mdatadistinct1 != null)
                            {
                                _Listefournisseurs = new ObservableCollection<mygroupeproduit>(mdatadistinct1.Select(x => new mygroupeproduit() { id = x.id, libelle = x.moisannee }).OrderBy(x => x.id));
                            }
                            else
                                _Listefournisseurs.Clear();
                            RaisePropertyChanged(x => x.Listefournisseurs);
                            // Prefers the current month's key, for example 202403 in March 2024,
                            // and falls back to the earliest month in the list.
                            var ss = Listefournisseurs.Where(x => x.id == Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00"))).FirstOrDefault();
                            if (ss != null)
                                Selectedfournisseur = ss;
                            else
                                Selectedfournisseur = Listefournisseurs.FirstOrDefault();
                            break;
                    }
                    // Set for any value other than "Tous", even an unrecognised one.
                    // filterfreglement then finds no matching case and adds no group condition.
                    IsGroup = true;
                    RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the grid filter as one expression. It combines status and mode, the payment-date
        /// range, the due-date range and the side-list selection, and rebuilds the status, mode,
        /// date and supplier captions along the way. Lists passed as arguments replace the bound
        /// selections for status and mode.
        /// </summary>
        public void filterfreglement(ObservableCollection<object> ALLitemsmodes = null, ObservableCollection<object> ALLitemsstatus = null)
        {
            try
            {


                if (grid_detail == null)
                    return;

                Expression<Func<freglement, bool>> anexpr1 = null;
                Expression<Func<freglement, bool>> anexpr2 = null;
                Expression<Func<freglement, bool>> anexpr3 = null;

                MycurrentFilterDate = "";
                CultureInfo info = System.Globalization.CultureInfo.CurrentCulture;
                var diststatusid = new List<int>();
                // When a list is passed, it is used even if empty. Only null falls back to
                // Selectedstatus.
                if (ALLitemsstatus != null)
                {
                    foreach (statusreglement x in ALLitemsstatus)
                    {
                        diststatusid.Add(x.statusreglementid);
                    }
                }
                else
                {
                    if (Selectedstatus != null)
                        foreach (statusreglement x in Selectedstatus)
                        {
                            diststatusid.Add(x.statusreglementid);
                        }

                }



                bool isstatus = true;
                // Selecting none or every status means no status condition. For example, with 3
                // statuses, choosing all 3 clears both the condition and the caption, while
                // choosing 2 of them filters to those 2 and lists their labels.
                if (diststatusid.Count == 0 || diststatusid.Count == status.Count)
                    isstatus = false;
                if (isstatus)
                {
                    Tilestatus = "status :";
                    foreach (statusreglement x in status.Where(x => diststatusid.Contains(x.statusreglementid)))
                    {
                        Tilestatus = Tilestatus + " " + x.libelle;
                    }
                    RaisePropertyChanged(x => x.Tilestatus);
                }
                else
                {
                    Tilestatus = "";
                    RaisePropertyChanged(x => x.Tilestatus);

                }

                var distmodeid = new List<int>();
                if (ALLitemsmodes != null)
                {
                    foreach (modereglement x in ALLitemsmodes)
                    {
                        distmodeid.Add(x.modereglementid);
                    }
                }
                else
                {
                    if (Selectedmode != null)

                        foreach (modereglement x in Selectedmode)
                        {
                            distmodeid.Add(x.modereglementid);
                        }
                }




                bool ismode = true;
                // Same rule as for statuses: an empty selection or all modes selected adds no mode
                // condition.
                if (distmodeid.Count == 0 || distmodeid.Count == modes.Count)
                    ismode = false;
                if (ismode)
                {
                    Tileetat = "Mode :";
                    foreach (modereglement x in modes.Where(x => distmodeid.Contains(x.modereglementid)))
                    {
                        Tileetat = Tileetat + " " + x.libelle;
                    }
                    RaisePropertyChanged(x => x.Tileetat);
                }
                else
                {
                    Tileetat = "";
                    RaisePropertyChanged(x => x.Tileetat);

                }
                // Assigned on every call, even when both parts reduce to true. This guarantees
                // minitexpr is never null below, so the group step can pass it to And.
                anexpr2 = m => (isstatus ? diststatusid.Contains(m.statusreglementid) : true) && (ismode ? distmodeid.Contains(m.modereglementid) : true);

                // Bounds are inclusive and compare only the date part. A range from the 1st to the
                // 31st keeps payments dated on both the 1st and the 31st, at any time of day.
                if (datedebut.HasValue && datefin.HasValue)
                {
                    anexpr1 = m => m.date.Date >= Convert.ToDateTime(datedebut).Date && m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                else
                if (datedebut.HasValue)
                {
                    anexpr1 = m => m.date.Date >= Convert.ToDateTime(datedebut).Date;
                    MycurrentFilterDate = "Date  DU :" + Convert.ToDateTime(datedebut).ToShortDateString();
                }
                else
                if (datefin.HasValue)
                {
                    anexpr1 = m => m.date.Date <= Convert.ToDateTime(datefin).Date;
                    MycurrentFilterDate = "Date  AU :" + Convert.ToDateTime(datefin).ToShortDateString();
                }
                // When both payment dates and due dates are set, the due-date condition is
                // combined with the payment-date one; both ranges end up in the filter and in
                // the caption.
                if (datedebut2.HasValue && datefin2.HasValue)
                {
                    anexpr3 = m => m.echeance.Date >= Convert.ToDateTime(datedebut2).Date && m.echeance.Date <= Convert.ToDateTime(datefin2).Date;
                    MycurrentFilterDate = MycurrentFilterDate + "  Echéance  DU :" + Convert.ToDateTime(datedebut2).ToShortDateString() + " AU :" + Convert.ToDateTime(datefin2).ToShortDateString();
                }
                else
                if (datedebut2.HasValue)
                {
                    anexpr3 = m => m.echeance.Date >= Convert.ToDateTime(datedebut2).Date;
                    MycurrentFilterDate = MycurrentFilterDate + "  Echéance  DU :" + Convert.ToDateTime(datedebut2).ToShortDateString();
                }
                else
                if (datefin2.HasValue)
                {
                    anexpr3 = m => m.echeance.Date <= Convert.ToDateTime(datefin2).Date;
                    MycurrentFilterDate = MycurrentFilterDate + "  Echéance  AU :" + Convert.ToDateTime(datefin2).ToShortDateString();
                }
                // The due-date condition is joined to the payment-date one with And, or stands
                // alone when no payment date is set.
                if (anexpr3 != null)
                {
                    if (anexpr1 != null)
                        anexpr1 = And(anexpr1, anexpr3);
                    else
                        anexpr1 = anexpr3;
                }


                Expression<Func<freglement, bool>> minitexpr = null;
                if (anexpr2 != null && anexpr1 != null)

                    minitexpr = And(anexpr1, anexpr2);
                else
                if (anexpr2 != null)
                    minitexpr = anexpr2;
                else
                if (anexpr1 != null)
                    minitexpr = anexpr1;

                Expression<Func<freglement, bool>> exprfan3 = null;

                TileFournisseur = "";
                // The group filter narrows the grid to the item chosen in the side list, and it
                // needs Selectedfournisseur to be set. If the list is empty, no group filter is
                // applied.
                if (IsGroup && Selectedfournisseur != null)
                    switch (TypeGroupe)
                    {

                        // Keeps only the chosen supplier's payments and names it in
                        // TileFournisseur.
                        case "Fournisseur":
                            TileFournisseur = "Fournisseur :" + Selectedfournisseur.libelle;
                            exprfan3 = m => m.fournisseurid == Selectedfournisseur.id; 
                            minitexpr = And(minitexpr, exprfan3);
                            break;
                        case "Utilisateur":
                            TileFournisseur = "User :" + Selectedfournisseur.libelle;
                            // A positive id matches payments by that user. An id of 0 or less
                            // matches payments that have no user.
                            exprfan3 = m => Selectedfournisseur.id > 0 ? m.userid == Selectedfournisseur.id : m.userid == null;
                            minitexpr = And(minitexpr, exprfan3);
                            break;
                        case "Mois":
                            int annee = 222;
                            int mois = 44;
                            // Splits the yyyymm key back apart: 202403 gives "2024" and "03", so
                            // annee is 2024 and mois is 3. The condition uses the year and month
                            // of the payment date.
                            string zz = Selectedfournisseur.id.ToString();
                            annee = Convert.ToInt32(zz.Substring(0, 4));
                            mois = Convert.ToInt32(zz.Substring(4, 2));
                            TileFournisseur = "Mois :" + Selectedfournisseur.libelle;
                            exprfan3 = m => m.date.Year == annee && m.date.Month == mois;
                            minitexpr = And(minitexpr, exprfan3);
                            break;
                    }

                RaisePropertyChanged(x => x.TileFournisseur);

                // The finished expression goes to the base collection view model's
                // FilterExpression property.
                FilterExpression = minitexpr;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// RemplirGroupe sets it to "Tous", "Fournisseur", "Utilisateur", "Mois" or whatever other
        /// item text was chosen. filterfreglement and the column toggles compare against it.
        /// </summary>
        public string TypeGroupe { get; set; }
        /// <summary>
        /// True when a side-list grouping is active. Grouping applies only when Selectedfournisseur
        /// is non-null as well.
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Receives the GridControl from the view once. The first non-null grid is stored, its
        /// columns are laid out for the current saved view and the group columns are toggled. Later
        /// calls keep the stored grid.
        /// </summary>
        [Command]
        public virtual void loadgrid(Object obj)
        {
            try
            {
                MyfirstSorting = true;

                if (obj != null)
                    if (grid_detail == null)
                    {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                        // Applies the saved layout chosen by Myviewid to the grid, using
                        // Classename to find the layouts.
                        Affectcolumns(grid_detail, Myviewid, Classename);
                        if (grid_detail != null)
                        {


                            if (grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "fournisseur.nom").FirstOrDefault().Visible = TypeGroupe != "fournisseur";
                            if (grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "employee.name").FirstOrDefault().Visible = TypeGroupe != "Commercial";
                            if (grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault() != null)
                                grid_detail.Columns.Where(x => x.FieldName == "user.login").FirstOrDefault().Visible = TypeGroupe != "Utilisateur";
                        }
                    }
                // Cleared on every call, with or without a grid, so from then on Myviewid changes
                // send the refresh message.
                _is_first = false;
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Prints what the grid currently shows. "0" prints the payment list, "2" prints the
        /// detailed list and "1" prints the withholdings. Without the printreglementfrs right it
        /// returns with no message. The title carries whichever payment-date bounds are set.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printreglementfrs"))
                {
                    return;
                }

                string xtitle = "";
                switch (obj)
                {
                    case "0":// liste des reglement ou 
                        xtitle = "Reglements Fournisseur ";
                        if (datedebut != null)
                            xtitle = xtitle + "  Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            xtitle = xtitle + " AU : " + datefin.Value.ToShortDateString();
                        // VisibleItems reflects the grid's current filtering and sorting, so the
                        // printout matches what is on screen.
                        var dist = ((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as freglement)).ToList();
                        mycalcul.Printlistefreglement(new ObservableCollection<freglement>(dist), xtitle);
                        break;
                    case "2":// liste des reglement detail ou 
                        xtitle = "Reglements Fournisseur ";
                        if (datedebut != null)
                            xtitle = xtitle + "  Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            xtitle = xtitle + " AU : " + datefin.Value.ToShortDateString();
                        var dist1 = ((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as freglement)).ToList();
                        ObservableCollection<freglement> mydist = new ObservableCollection<freglement>(dist1);


                        // When enabled, each printed payment gets its document numbers and D/N
                        // marker from Getdocnumero. The values are written onto the grid's own
                        // entity objects, not onto copies. This costs one query per payment, plus
                        // one more per payment whose documentid is 0 or less.
                        if (mydbinit.showdocnumero)
                        {
                            foreach (freglement x in mydist)
                            {
                                var xmydoc = Getdocnumero(x.documentid, x.typeid, x.freglementid);
                                x.documentnumero = xmydoc.Key;
                                x.docnd = xmydoc.Value;

                            }
                        }
                        mycalcul.Printlistefreglement(mydist, xtitle, true);
                        break;
                    case "1":
                        xtitle = "Liste Retenues Fournisseur";
                        if (datedebut != null)
                            xtitle = xtitle + "  Periode DU : " + datedebut.Value.ToShortDateString();
                        if (datefin != null)
                            xtitle = xtitle + " AU : " + datefin.Value.ToShortDateString();
                        var dist12 = ((grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as freglement)).ToList();


                        // Only payments with a positive withheld amount are kept, taken in
                        // payment-date order. GetInfoRetenue builds each printed row, and a null
                        // result is skipped.
                        var mydist1 = dist12.OrderBy(x => x.date);


                        ObservableCollection<freglement> myretui = new ObservableCollection<freglement>();
                        foreach (freglement x in mydist1.Where(x => x.montantrs > 0))
                        {

                            freglement retenue = freglement.GetInfoRetenue(x);
                            if (retenue != null)
                            {
                                myretui.Add(retenue);
                            }

                        }

                        mycalcul.Printretenuefreglement(myretui, xtitle);


                        break;


                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);

            }
        }

    }
}
