/*
 * Manages cheque books and their cheques. It lists the books (Detcarnetcheques) and the cheques of
 * the selected book's bank branch (Detcheques), and it creates a book together with its run of
 * numbered cheques or deletes one. It also changes a single cheque's status, amount, due date,
 * description, or its link to a supplier payment or an expense. Grid selections arrive through
 * MyCurrentItem and Mycurrentcheque, whose setters copy values into the editable properties that
 * Savecheque later compares with the stored cheque. Writes use short-lived departmentContext
 * instances, mostly raw SQL inside a transaction, while reads go through the shared mycontext.
 * After a cheque changes, the commands reread it and patch its row in the grid captured by
 * Getgridcheque, so that grid must be handed over first.
 */
using DevExpress.Data.Helpers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Hierarchy;
using Galvalia.Model;
using Galvalia.Common;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Mime;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Galvalia.ViewModels;
using DataTable = System.Data.DataTable;
using MessageBox = System.Windows.MessageBox;
using Syncfusion.UI.Xaml.Grid;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using DXMessageBox = DevExpress.Xpf.Core.DXMessageBox;
using Process = System.Diagnostics.Process;

namespace Galvalia.ViewModels
{
    public partial class carnetchequeCollectionViewModel : DevExpress.Mvvm.ViewModelBase
    {

        protected IDocumentManagerService DocumentManagerService { get { return this.GetService<IDocumentManagerService>(); } }
        /// <summary>
        /// Backing store for mycontext. It stays null until the first read of mycontext, and
        /// several methods overwrite it with a new departmentContext to get fresh data.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Stays false until the first ViewLoaded call finishes, so only later loads of the view
        /// refresh the current cheque.
        /// </summary>
        bool _isloaded;
        protected departmentContext mycontext
        {
            // Creates the shared context lazily on first use. Any read after _context was set goes
            // to that same instance until something replaces it.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");

            }
        }
        public carnetcheque carnetchequeInfo = new carnetcheque();

        /// <summary>
        /// Order matters here: the save command is built first, then the book list is loaded, then
        /// New puts the form in new-book mode and empties the cheque list. Exceptions are
        /// swallowed, so a database failure leaves empty lists instead of a failed construction.
        /// </summary>
        public carnetchequeCollectionViewModel()
        {
            try
            {
                // The predicate is SavecarnetchequeCanExecute, so the button is only enabled in
                // new-book mode with a number, a positive count and a bank.
                _savecarnetchequeCommand = new RelayCommand(new Action<object>(ExecuteSavecarnetcheque), new Func<object, bool>(SavecarnetchequeCanExecute));
                remplir_griddet();
                New();
                TileEditcheques = "Chèques";

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Rereads cheque chqid from the database and copies its editable fields onto the matching
        /// row of the cheque grid. A row is updated only when its id also equals Mycurrentcheque's
        /// id, so if the selection moved to another cheque nothing is copied. A chqid of 0 or less,
        /// or a grid not yet captured, makes it do nothing.
        /// </summary>
        public void Refreshcheque(int chqid)
        {
            try
            {
                if (chqid > 0 && mygrid2 != null)
                {
                    // AsNoTracking makes the query return the values stored in the database rather
                    // than an instance the shared context already tracks with older values. If the
                    // cheque no longer exists, the result is null, the copy below throws, and the
                    // catch swallows it.
                    var newtransfert = cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == chqid)).FirstOrDefault();
                    // ItemsSource is cast with "as"; a source of any other type gives null, Where
                    // then throws, and the catch ends the refresh silently.
                    foreach (var itemtransfert in (mygrid2.ItemsSource as ObservableCollection<cheque>).Where(x => x.chequeid == chqid))
                    {
                        if (itemtransfert.chequeid == Mycurrentcheque.chequeid)
                        {
                            itemtransfert.statuschequeid = newtransfert.statuschequeid;
                            itemtransfert.statuscheque = newtransfert.statuscheque;
                            itemtransfert.echeance = newtransfert.echeance;
                            itemtransfert.benificiaire = newtransfert.benificiaire;
                            itemtransfert.description = newtransfert.description;
                            itemtransfert.montant = newtransfert.montant;
                            itemtransfert.description = newtransfert.description;
                            itemtransfert.freglementid = newtransfert.freglementid;

                        }

                    }
                    // Refreshes the grid's view so the copied values are shown and any sort or
                    // filter on those columns is applied again.
                    mygrid2.View.Refresh();
                 
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// The first call only records that the view has loaded. Each later call repeats the
        /// Refreshcheque logic for the current cheque, so changes made elsewhere while the view was
        /// hidden appear when it returns.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (_isloaded)
                {
                    if (Mycurrentcheque != null && mygrid2 != null)
                    {
                        var newtransfert = cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == Mycurrentcheque.chequeid)).FirstOrDefault();
                        foreach (var itemtransfert in (mygrid2.ItemsSource as ObservableCollection<cheque>).Where(x => x.chequeid == Mycurrentcheque.chequeid))
                        {
                            if (itemtransfert.chequeid == Mycurrentcheque.chequeid)
                            {
                                itemtransfert.statuschequeid = newtransfert.statuschequeid;
                                itemtransfert.statuscheque = newtransfert.statuscheque;
                                itemtransfert.echeance = newtransfert.echeance;
                                itemtransfert.benificiaire = newtransfert.benificiaire;
                                itemtransfert.description = newtransfert.description;
                                itemtransfert.montant = newtransfert.montant;
                                itemtransfert.description = newtransfert.description;
                                itemtransfert.freglementid = newtransfert.freglementid;

                            }
                        }
                        mygrid2.View.Refresh();
                    }
                }
                _isloaded = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void updatecheques()
        {

        }

        private void importacomptefrs()
        {

        }

        private void importartfactfrs()
        {

        }

        public void importsoldeclt()
        {

        }

        public void importclt()
        {

        }
        public void importfrs()
        {

        }
        private void importfactfrs()
        {

        }
        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        private int _Mymodeid;
        /// <summary>
        /// Payment mode used by Savecheque. The Mycurrentcheque setter sets it to 2 for any
        /// selected cheque and to 0 when nothing is selected; any other value at save time unlinks
        /// the cheque from its payment or expense.
        /// </summary>
        public int Mymodeid
        {
            get { return _Mymodeid; }
            set
            {
                _Mymodeid = value;
                RaisePropertyChanged("Mymodeid");
            }
        }
        bool _showinfocheque;
        /// <summary>
        /// The setter raises no change notification, so the Mycurrentcheque setter raises
        /// "Showinfocheque" itself after assigning it.
        /// </summary>
        public bool Showinfocheque
        {
            get { return _showinfocheque; }
            set
            {
                _showinfocheque = value;
            }
        }

        private int _Mystatusid;
        /// <summary>
        /// Edited status id. Savecheque compares it with the cheque's stored statuschequeid to
        /// decide whether the status changed, and uses it as the list filter after a save.
        /// </summary>
        public int Mystatusid
        {
            get { return _Mystatusid; }
            set
            {
                _Mystatusid = value;
                RaisePropertyChanged("Mystatusid");
            }
        }

        private int _Myid;
        /// <summary>
        /// Holds -1 in new-book mode and the selected book's agencebid otherwise. Both New and
        /// MyCurrentItem set the field directly and then raise the notification.
        /// </summary>
        public int Myid
        {
            get { return _Myid; }
            set
            {
                _Myid = value;
                RaisePropertyChanged("Myid");
            }
        }

        /// <summary>
        /// Builds a report source from cheques and opens the "suivi_cheques" report. Parameter "1"
        /// queries the database for the selected book's branch, and "2" takes the rows the cheque
        /// grid currently shows. Nothing happens without a selected book; any other parameter still
        /// opens the report with no cheques assigned.
        /// </summary>
        [Command]
        public void Print(object obj)
        {
            try
            {
                MyMasterObjectSource ds = new MyMasterObjectSource();

                if(Selectedcarnetcheque == null) 
                    return;

                switch (obj as string)
                {
                    case "1":
                        // The filter keeps every cheque without a due date and applies only the
                        // bounds that are set. For example, with 1 March to 31 March, a cheque due
                        // 15 March is kept, one due 2 April is dropped, and one with no due date
                        // is kept; with no bounds everything passes.
                        System.Linq.Expressions.Expression<Func<cheque, bool>> exp;

                        if (datedebut != null && datefin != null)
                            exp = x => x.echeance == null || (x.echeance >= datedebut && x.echeance <= datefin);
                        else if (datedebut != null)
                            exp = x => x.echeance == null || x.echeance >= datedebut;
                        else if (datefin != null)
                            exp = x => x.echeance == null || x.echeance <= datefin;
                        else
                            exp = x => true;

                        // Cheques are selected by the book's agencebid, so every book of that
                        // branch is included, and status 4 (the status new cheques are created
                        // with) is left out before the date filter runs.
                        var cheques = new ObservableCollection<cheque>(cheque.GetInfo(mycontext.cheques.Where(x => x.agencebid == Selectedcarnetcheque.agencebid && x.statuschequeid!= 4)).Where(exp));
                        ds.cheques = cheques;
                        // The date parameters are set only when a bound exists; otherwise they
                        // keep whatever MyMasterObjectSource starts with.
                        if (datedebut != null)
                            ds.paramdate = datedebut.Value;
                        if (datefin != null)
                            ds.paramdate2 = datefin.Value;

                        // The title reads Selectedbanque.libelle. With no bank selected this
                        // throws, and the catch shows the message instead of the report.
                        ds.paramstring = "SUIVIE DES CHEQUES " + Selectedbanque.libelle + "   " + Selectedcarnetcheque.numero;
                        break;
                    case "2":
                        string datedebutfinperiode = "";
                        if (datedebut != null)
                            datedebutfinperiode += "Periode DU : " + ((DateTime)datedebut).ToShortDateString();

                        if (datefin != null)
                            datedebutfinperiode += " AU : " + ((DateTime)datedebut).ToShortDateString();

                        // Takes the grid view's records, which are the rows left after the grid's
                        // own filtering and sorting, and casts each one back to cheque. This needs
                        // the cheque grid captured by Getgridcheque.
                        var collection = new ObservableCollection<cheque>(mygrid2.View.Records
                                                              .Select(recordentry => recordentry.Data)
                                                              .Select(x => x as cheque)
                                                              .ToList());
                        ds.cheques = collection;
                        if (datedebut != null)
                            ds.paramdate = datedebut.Value;
                        if (datefin != null)
                            ds.paramdate2 = datefin.Value;
                        ds.paramstring = "SUIVIE DES CHEQUES " + Selectedbanque.libelle + "   " + Selectedcarnetcheque.numero;
                        break;
                }

                mycalcul.ShowReport(ds, "suivi_cheques");

            }
            catch (Exception ex)
            {
                // Report or query errors are shown to the user rather than swallowed, unlike most
                // other commands here.
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void New()
        {
            try
            {
                Selectedcarnetcheque = new carnetcheque();
                ISNEW = true;
                _Myid = -1;
                RaisePropertyChanged("Myid");
                Mynumero = "";
                RaisePropertyChanged("Mynumero");
                TileEdit = "Nouveau";
                remplir_cheque(null);
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Edit(carnetcheque projectionEntity)
        {
        }

        private modereglement _Selectedmode;
        public modereglement Selectedmode
        {
            get { return _Selectedmode; }
            set
            {
                _Selectedmode = value;
                RaisePropertyChanged("Selectedmode");
            }
        }

        private string _Mynumero;
        /// <summary>
        /// Number of the book being edited. In new mode it is filled from the chosen bank, and in
        /// edit mode it comes from the selected book; the save reads it as the book number.
        /// </summary>
        public string Mynumero
        {
            get
            {
                return _Mynumero;
            }

            set
            {
                if (value != _Mynumero)
                {
                    _Mynumero = value;
                }

                // The notification is raised even when the value did not change, so assigning the
                // same number still refreshes any bound control.
                RaisePropertyChanged("Mynumero");
            }
        }

        private statuscheque _Selectedstatus;
        public statuscheque Selectedstatus
        {
            get { return _Selectedstatus; }
            set
            {
                _Selectedstatus = value;
                RaisePropertyChanged("Selectedstatus");
            }
        }
        private agenceb _Selectedbanque;
        /// <summary>
        /// Besides storing the bank, in new-book mode it proposes the next book number for that
        /// branch.
        /// </summary>
        public agenceb Selectedbanque
        {
            get { return _Selectedbanque; }
            set
            {
                _Selectedbanque = value;
                RaisePropertyChanged("Selectedbanque");
                try
                {
                    if (ISNEW && Selectedbanque != null)
                    {
                        // carnetcheque.Getnumber receives only the untracked books of the chosen
                        // branch. Errors are swallowed, and the number then keeps its previous
                        // value.
                        Mynumero = carnetcheque.Getnumber(mycontext.carnetcheques.AsNoTracking().Where(x => x.agencebid == Selectedbanque.agencebid));
                        RaisePropertyChanged("Mynumero");
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        public virtual bool ISADD
        {
            get;
            set;
        } = false;
        public virtual decimal? Mymontant
        {
            get;
            set;
        }
        public virtual string Mydescription
        {
            get;
            set;
        }
        cheque mycurrentcheque;
        public cheque Mycurrentcheque
        {
            get
            {
                return mycurrentcheque;
            }
            set
            {
                if (mycurrentcheque == value)
                {
                    return;
                }
                mycurrentcheque = value;
                this.RaisePropertyChanged<carnetchequeCollectionViewModel, cheque>((x) => x.Mycurrentcheque);
                if(Mycurrentcheque != null) 
                {
                    // Every selected cheque starts in mode 2, so Savecheque sees no mode change
                    // unless the user picks another mode.
                    Mymodeid = 2;
                    Mystatusid = Mycurrentcheque.statuschequeid;
                    dateecheance = Mycurrentcheque.echeance;
                    Mymontant = Mycurrentcheque.montant;
                    // The details panel is shown only when the cheque is linked to a supplier
                    // payment or an expense.
                    if (Mycurrentcheque.freglementid != null || Mycurrentcheque.depenseid != null)
                    {
                     Showinfocheque = true;

                    }
                    else
                    {
                        Showinfocheque = false;
                    }
                    Mydescription = Mycurrentcheque.description;
                    RaisePropertyChanged("Showinfocheque");
                }
                else
                {
                    // With no cheque selected, every edit property is reset, so a later save
                    // compares against empty values only while a cheque is again selected.
                    Mymodeid = 0;
                    Mystatusid = 0;
                    dateecheance = null;
                    Mymontant = null;
                    Showinfocheque = false;
                    Mydescription = "";
                    RaisePropertyChanged("Showinfocheque");

                }
            }
        }

        private carnetcheque myCurrentItem;
        public carnetcheque MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                TileEditcheques = "Chèques : Tous";
                // This branch runs before the equality check, so assigning null resets the form
                // even when the selection was already null. This is how Delete returns the form to
                // new-book mode.
                if (value == null)
                {

                    ISNEW = true;
                    Selectedcarnetcheque = new carnetcheque();
                    _Myid = -1;
                    RaisePropertyChanged("Myid");
                    TileEdit = "Nouveau";
                    SelectedStatus = null;
                    RaisePropertyChanged("SelectedStatus");

                    remplir_cheque(null);
                }
                if (myCurrentItem == value)
                {
                    return;
                }
                myCurrentItem = value;
                this.RaisePropertyChanged<carnetchequeCollectionViewModel, carnetcheque>((x) => x.MyCurrentItem);
                if (myCurrentItem != null)
                {
                    // The edited book is the same instance as the list item, so edits made through
                    // Selectedcarnetcheque change the row shown in the book grid.
                    Selectedcarnetcheque = myCurrentItem;
                    ISNEW = false;
                    _Myid = Selectedcarnetcheque.agencebid;
                    RaisePropertyChanged("Myid");
                    TileEdit = "";
                    // Clearing SelectedStatus drops the status filter, and the following
                    // remplir_cheque reloads every cheque of the book's branch.
                    SelectedStatus = null;
                    RaisePropertyChanged("SelectedStatus");
                    Mynumero = Selectedcarnetcheque.numero;
                    RaisePropertyChanged("Mynumero");
                    remplir_cheque(null);
                }


            }


        }
        public virtual carnetcheque Selectedcarnetcheque
        {
            get;
            set;
        }

        public virtual string TileEdit
        { get; set; }
        public virtual string TileEditcheques
        { get; set; }

        public virtual bool ISNEW
        {
            get;
            set;
        }

        private RelayCommand _savecarnetchequeCommand;
        public RelayCommand SavecarnetchequeCommand
        {
            get { return _savecarnetchequeCommand; }
            set { _savecarnetchequeCommand = value; }
        }
        /// <summary>
        /// Read by MyCanExecutePredicate only.
        /// </summary>
        bool Busy = false;
        public bool CommandEnabled { get; set; }
        /// <summary>
        /// In new mode it refuses a duplicate number at the branch and inserts the book. It then
        /// creates nombre cheques numbered from numerodebut inside one transaction and records the
        /// last number; a clash with any existing cheque number at the branch rolls everything
        /// back. In edit mode the whole book row is overwritten. Errors are shown in a message box.
        /// </summary>
        private void ExecuteSavecarnetcheque(object o)
        {
            carnetcheque carnetchequeinfo = null;
            try
            {
                
                if (ISNEW == true)
                {
                    // The using assigns through the mycontext property, so this context also
                    // becomes the shared one and is disposed at the end of the block.
                    // remplir_griddet at the end creates a fresh context before any further read.
                    using (mycontext = new departmentContext())
                    {
                        // Book numbers need to be unique only per branch; the same number at
                        // another agencebid passes this check.
                        var check = mycontext.carnetcheques.Where(x => x.numero == Mynumero && x.agencebid == Selectedbanque.agencebid).FirstOrDefault();
                        if (check != null)
                        {
                            DXMessageBox.Show("Numero chéquier existe déja");
                            return;
                        }
                        // Every cheque number already used at the branch, across all its books, is
                        // loaded before the transaction. The loop checks each generated number
                        // against this list.
                        List<string> detcheque = mycontext.cheques.Where(x => x.agencebid == Selectedbanque.agencebid).Select(x => x.numero).ToList();
                        // The transaction covers both the book insert and the cheque inserts, so a
                        // clash or failure leaves neither in the database.
                        mycontext.Database.BeginTransaction();
                        mycontext.carnetcheques.Add(new carnetcheque { numero = Mynumero, description = Selectedcarnetcheque.description, agencebid = Selectedbanque.agencebid, numerodebut = Selectedcarnetcheque.numerodebut, nombre = Selectedcarnetcheque.nombre });
                        // The book is saved first so the database generates carnetchequeid, which
                        // the new cheques need.
                        mycontext.SaveChanges();
                        // Reread by number and branch to get the saved book with its generated id.
                        // This relies on the uniqueness checked above.
                        carnetchequeinfo = mycontext.carnetcheques.Where(x => x.numero == Mynumero && x.agencebid == Selectedbanque.agencebid).FirstOrDefault();
                        if (carnetchequeinfo != null && carnetchequeinfo.carnetchequeid > 0)
                        {
                            // Numbering keeps the width of numerodebut. For example, "000120" with
                            // nombre 3 gives length 6 and counter 120, producing "000120",
                            // "000121" and "000122". Text that is not a number makes
                            // Convert.ToInt32 throw, so the transaction is never committed and the
                            // message is shown.
                            var nombre = carnetchequeinfo.numerodebut;
                            var numberlenght = nombre.Length;
                            var numet = nombre;
                            int LeadingZeroStr = Convert.ToInt32(nombre);
                            for (int i = 0, j = carnetchequeinfo.nombre; i < j; i++)
                            {
                                // PadLeft only adds zeros; a counter that outgrows the width is
                                // not cut. For example, start "98" with nombre 3 gives "98", "99"
                                // and "100".
                                numet = LeadingZeroStr.ToString().PadLeft(numberlenght, '0');
                                // The comparison is on exact strings, so "0120" and "120" do not
                                // count as a clash.
                                if (detcheque != null && detcheque.Contains(numet))
                                {
                                    mycontext.Database.RollbackTransaction();
                                    System.Windows.MessageBox.Show("Conflit des cheques !");
                                    return;
                                }
                                // New cheques start in status 4. Delete allows removing a book
                                // only while all its cheques remain in that status, and Print case
                                // "1" leaves them out.
                                mycontext.cheques.Add(new cheque { numero = numet, carnetchequeid = carnetchequeinfo.carnetchequeid, agencebid = carnetchequeinfo.agencebid,statuschequeid=4 });
                                LeadingZeroStr = LeadingZeroStr + 1;
                            }
                            // numerofin receives the last generated number; the book is still
                            // tracked, so the SaveChanges below writes it together with the
                            // cheques.
                            carnetchequeinfo.numerofin = numet;
                            mycontext.SaveChanges();
                        }
                        mycontext.Database.CommitTransaction();
                    }
                }
                else// update
                {
                    using (departmentContext mct = new departmentContext())
                    {
                        // Attach followed by Modified marks every column of the book as changed,
                        // so the update writes all its values, not only the edited ones.
                        mct.carnetcheques.Attach(Selectedcarnetcheque); mct.Entry(Selectedcarnetcheque).State = EntityState.Modified; mct.SaveChanges();

                    }
                }
                // carnetchequeinfo is set only by a successful insert. Then the book list is
                // reloaded and the new book is selected, which loads its branch's cheques.
                if (carnetchequeinfo != null)
                {
                    remplir_griddet();
                    MyCurrentItem = carnetchequeinfo;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True only in new-book mode, with a book, a non-empty number, a positive count and a
        /// chosen bank. In edit mode the save command therefore stays disabled.
        /// </summary>
        private bool SavecarnetchequeCanExecute(object o)
        {
            if (ISNEW == true && Selectedcarnetcheque != null && !string.IsNullOrEmpty(Mynumero) && Selectedcarnetcheque.nombre > 0 && Selectedbanque != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// False when there is no book, the book has no number, or Busy is set.
        /// </summary>
        private bool MyCanExecutePredicate()
        {
            if (Selectedcarnetcheque == null || string.IsNullOrEmpty(Selectedcarnetcheque.numero) || Busy == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        [Command]
        public void Delete()
        {
            try
            {
                if(myCurrentItem == null)
                    return;
                if (MessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                // The check uses carnetchequeid, so it covers only this book's cheques, not the
                // whole branch. A single cheque that has left status 4 blocks the delete.
                if (mycontext.cheques.Where(x => x.carnetchequeid == myCurrentItem.carnetchequeid && x.statuschequeid != 4).FirstOrDefault() != null)
                {
                    MessageBox.Show("Supression Impossible des cheques utilisé dans ce chéquier");
                    return;
                }
                using (departmentContext context = new departmentContext())
                {

                    // The book is read again in the new context, because the grid item is not
                    // tracked by it, and it is removed only if it still exists.
                    var deletecarnetcheques = context.carnetcheques.Where(x => x.carnetchequeid == myCurrentItem.carnetchequeid).FirstOrDefault();
                    if (deletecarnetcheques != null)
                    {
                        context.carnetcheques.Remove(deletecarnetcheques);
                        context.SaveChanges();
                    }
                }
                remplir_griddet();
                remplir_cheque(null);
                // Setting null switches the form to new mode through the MyCurrentItem setter.
                MyCurrentItem = null;
              
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

       /// <summary>
       /// Each reload uses a new context, so the books come from the database rather than from
       /// instances an older context still tracks. A failure keeps the previous list.
       /// </summary>
       private void remplir_griddet()
        {
            try
            {
                mycontext = new departmentContext();
                // The field is replaced directly and the notification is raised by hand, which
                // swaps the grid's source for a new collection.
                _detcarnetcheques = new ObservableCollection<carnetcheque>(carnetcheque.GetInfo(mycontext.carnetcheques));
                RaisePropertyChanged("Detcarnetcheques");
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Refresch()
        {
            try
            {
                mycontext = new departmentContext();
                remplir_griddet();
              
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // Closing removes this view's entry, keyed "carnetchequeCollectionView", from the
                // shared DefaultMenu.
                DevAVDbViewModel.DefaultMenu.RemoveByid("carnetchequeCollectionView");

            }
            catch (Exception ex)
            {
            }
        }

        public virtual DateTime? dateecheance
        {
            get;
            set;
        }
        public virtual DateTime? datedebut
        {
            get;
            set;
        }
        public virtual DateTime? datefin
        {
            get;
            set;
        }
        [Command]
        public void Consulter(Object obj)
        {
            try
            {
                if(Mycurrentcheque != null)
                {
                    if (Mycurrentcheque.freglementid != null)
                    {
                        // The payment is read through the shared context. If no row matches,
                        // freglement is null, building the title throws, and the catch ends the
                        // command silently.
                        var freglement = mycontext.freglements.Where(x => x.freglementid == Mycurrentcheque.freglementid).FirstOrDefault();
                       
                        // A cheque already linked to a payment opens that payment. Otherwise a new
                        // payment window opens with mode 2, the cheque's own bank and this cheque
                        // preselected (set once the window has loaded its own defaults).
                        freglementwindow myview = new freglementwindow(freglement) { Title = string.Format("Reglement Fournisseur {0}", freglement.freglementid) };
                        myview.ShowDialog();
                        // The window is modal, so this reread runs after it closes and shows in
                        // the grid any changes made to the cheque through the payment.
                        Refreshcheque(Mycurrentcheque.chequeid);


                    }
                    else
                    {
                     
                        freglementwindow myview = new freglementwindow(null) { Title = "Nouveau Reglement Fournisseur" };
                        // The ids are copied before the window opens, so the Loaded handler uses
                        // the cheque chosen at click time even if the selection changes.
                        int mychequeid = Mycurrentcheque.chequeid;
                        int mybanqueid = Mycurrentcheque.agencebid;
                        myview.Loaded += (s, e) =>
                        {
                            myview.Mymode0id = 2;
                            myview.Mybanque0id = mybanqueid;
                            // The cheque is looked up in the window's own list. If that list does
                            // not contain it, nothing is preselected.
                            myview.Selectedcheque = myview.Detcheques.Where(x => x.chequeid == mychequeid).FirstOrDefault();
                        };
                        myview.ShowDialog();
                        Refreshcheque(Mycurrentcheque.chequeid);
                    }
                       
                }
            }
            catch (Exception ex)
            {
                
            }
        }
        [Command]
        public void Dechirer(Object obj)
        {
            try
            {
                if (obj == null)
                {

                    if (Mycurrentcheque != null)
                    {
                        using (departmentContext mct = new departmentContext())
                        {
                            try
                            {
                                mct.Database.BeginTransaction();
                                if (Mycurrentcheque.statuschequeid != 5)
                                {
                                    mct.Database.ExecuteSqlRaw("update cheques set statuschequeid=5 where chequeid=" + Mycurrentcheque.chequeid.ToString());
                                }
                                else
                                {
                                    mct.Database.ExecuteSqlRaw("update cheques set statuschequeid=4 where chequeid=" + Mycurrentcheque.chequeid.ToString());

                                }
                                mct.Database.CommitTransaction();
                            }
                            catch (Exception)
                            {
                                // A failed update is rolled back and not reported. The reread
                                // below then shows the unchanged status.
                                mct.Database.RollbackTransaction();
                            }

                        }
                        if (Mycurrentcheque != null)
                        {
                            // Only the status id and status object are copied back; the other
                            // fields of the grid row stay as they were.
                            var upcheque = cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == Mycurrentcheque.chequeid)).FirstOrDefault();
                            foreach (var itemcheque in (mygrid2.ItemsSource as ObservableCollection<cheque>).Where(x => x.chequeid == Mycurrentcheque.chequeid))
                            {
                                if (itemcheque.chequeid == Mycurrentcheque.chequeid)
                                {
                                    itemcheque.statuschequeid = upcheque.statuschequeid;
                                    itemcheque.statuscheque = upcheque.statuscheque;

                                }

                            }
                            mygrid2.View.Refresh();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Utiliser(Object obj)
        {
            try
            {
                if (obj == null)
                {

                    if (Mycurrentcheque != null)
                    {
                        using (departmentContext mct = new departmentContext())
                        {
                            try
                            {
                                mct.Database.BeginTransaction();
                                mct.Database.ExecuteSqlRaw("update cheques set statuschequeid=6 where chequeid=" + Mycurrentcheque.chequeid.ToString());
                                mct.Database.CommitTransaction();
                            }
                            catch (Exception)
                            {
                                mct.Database.RollbackTransaction();
                            }

                        }
                        if (Mycurrentcheque != null)
                        {
                            var upcheque = cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == Mycurrentcheque.chequeid)).FirstOrDefault();
                            foreach (var itemcheque in (mygrid2.ItemsSource as ObservableCollection<cheque>).Where(x => x.chequeid == Mycurrentcheque.chequeid))
                            {
                                if (itemcheque.chequeid == Mycurrentcheque.chequeid)
                                {
                                    itemcheque.statuschequeid = upcheque.statuschequeid;
                                    itemcheque.statuscheque = upcheque.statuscheque;

                                }

                            }
                            mygrid2.View.Refresh();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Echeance(Object obj)
        {
            try
            {
                if (Mycurrentcheque != null)
                {
                    if (Mycurrentcheque.statuschequeid != 2)
                        return;

                    using (departmentContext mct = new departmentContext())
                    {
                        try
                        {
                            // A payment link takes priority over an expense link, and both require
                            // the cheque to belong to a book. A loose cheque changes nothing in
                            // the database.
                            if (Mycurrentcheque.freglementid != null && Mycurrentcheque.carnetchequeid > 0)
                            {

                                mct.Database.BeginTransaction();
                                mct.Database.ExecuteSqlRaw("update freglements set statusreglementid=1 where fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                mct.Database.CommitTransaction();
                            }
                            else if (Mycurrentcheque.depenseid != null && Mycurrentcheque.carnetchequeid > 0)
                            {

                                mct.Database.BeginTransaction();
                                mct.Database.ExecuteSqlRaw("update depenses set statusreglementid=1 where fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                mct.Database.CommitTransaction();
                            }
                        }
                        catch (Exception)
                        {
                            mct.Database.RollbackTransaction();
                        }

                    }

                    if (Mycurrentcheque != null && mygrid2 != null)
                    {
                        var newcheque = cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == Mycurrentcheque.chequeid)).FirstOrDefault();
                        foreach (var itemcheque in (mygrid2.ItemsSource as ObservableCollection<cheque>).Where(x => x.chequeid == Mycurrentcheque.chequeid))
                        {
                            if (itemcheque.chequeid == Mycurrentcheque.chequeid)
                            {
                                itemcheque.statuschequeid = newcheque.statuschequeid;
                                itemcheque.statuscheque = newcheque.statuscheque;

                            }

                        }
                        mygrid2.View.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Savecheque(Object obj)
        {
            try
            {
                if (Mycurrentcheque != null)
                {
                    if (DXMessageBox.Show("Modification chèque", "Voulez vous confirmer la modification ?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    bool upstatus = false;
                    bool upmontant = false;
                    bool supdossier = false;
                    bool upecheance = false;
                    bool updescription = false;
                    // This id is written into the payment's or expense's fchequeid, which keeps
                    // the link to this cheque.
                    string upidref = Mycurrentcheque.chequeid.ToString();
                    upstatus = Mystatusid != Mycurrentcheque.statuschequeid;
                    supdossier = Mymodeid != 2;
                    // The payment or expense then lets the cheque go: its fchequeid is written null.
                    if (supdossier == true)
                    {
                        upidref = "null";
                    }
                    upmontant = Mymontant != Mycurrentcheque.montant;
                    // An amount changed to null or to zero or less aborts the save silently. For
                    // example, 500 changed to 0 writes nothing.
                    if (upmontant == true && (Mymontant == null || Convert.ToDecimal(Mymontant) <= 0)) { return; }
                    if (  dateecheance != Mycurrentcheque.echeance) { upecheance = true; }
                    updescription = Mydescription != Mycurrentcheque.description;
                    if (upecheance == true || upstatus == true || supdossier == true || updescription == true || upmontant == true)
                    {
                        using (departmentContext mctx = new departmentContext())
                        {
                            try
                            {
                                if (upstatus == true)
                                {

                                    // Statuses up to 3 take the payment and expense path below.
                                    // For example, 2 continues, while 5 rewrites only the cheque's
                                    // status and description, reloads the list filtered to 5 and
                                    // returns.
                                    if (Mystatusid <= 3)
                                    {
                                        upstatus = true;
                                    }
                                    else
                                    {
                                        upstatus = false;
                                        mctx.Database.BeginTransaction();
                                        // The {0} placeholder is passed as a parameter by
                                        // ExecuteSqlRaw, so the description text is sent as a
                                        // value and not spliced into the SQL.
                                        mctx.Database.ExecuteSqlRaw("update cheques set statuschequeid=" + Mystatusid.ToString() + ",description={0} where chequeid=" + Mycurrentcheque.chequeid.ToString(), Mydescription ?? "");

                                        mctx.Database.CommitTransaction();
                                        Filtrercheque(Mystatusid);
                                        return;
                                    }
                                }
                                else if (updescription == true && !(upecheance == true || upstatus == true || supdossier == true || upmontant == true))
                                {
                                    mctx.Database.BeginTransaction();
                                    mctx.Database.ExecuteSqlRaw("update cheques set description={0} where chequeid=" + Mycurrentcheque.chequeid.ToString(), Mydescription ?? "");
                                    mctx.Database.CommitTransaction();
                                    Filtrercheque(Mystatusid);
                                }
                                // The payment path has no book check, unlike the expense path
                                // below.
                                if (Mycurrentcheque.freglementid != null)
                                {
                                    mctx.Database.BeginTransaction();
                                    if (upmontant == true)
                                    {
                                        // The payment is read in this context only to learn its
                                        // type and document; its header is rewritten by the SQL
                                        // statements.
                                        var freg = mctx.freglements.Where(x => x.freglementid == Mycurrentcheque.freglementid).FirstOrDefault();

                                        if (freg != null)
                                        {
                                            // For payments of type 4 only the header changes and
                                            // the detail lines are left alone. The montant column
                                            // becomes the new amount plus the payment's own
                                            // montantrs. For example, 800 with a montantrs of 20
                                            // gives montant 820 and montantnet 800.
                                            if (freg.typeid == 4)
                                            {
                                                mctx.Database.ExecuteSqlRaw("update freglements set statusreglementid=" + Mystatusid.ToString() + ",echeance='" + dateecheance.ToString() + "',montantnet=" + Mymontant.ToString() + ",montant=" + Mymontant.ToString() + "+ montantrs,modereglementid=" + Mymodeid.ToString() + ",fchequeid=" + upidref.ToString() + " where freglementid=" + Mycurrentcheque.freglementid.ToString() + " and fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                            }
                                            else
                                            {
                                                // The amount went down. A payment tied to a document
                                                // changes only its header; otherwise the reduction
                                                // diff is taken off the detail lines.
                                                if (Mymontant < Mycurrentcheque.montant)
                                                {
                                                    if (freg.documentid > 0)
                                                    {
                                                        mctx.Database.ExecuteSqlRaw("update freglements set statusreglementid=" + Mystatusid.ToString() + ",echeance='" + dateecheance.ToString() + "',montantnet=" + Mymontant.ToString() + ",montant=" + Mymontant.ToString() + "+ montantrs,modereglementid=" + Mymodeid.ToString() + ",fchequeid=" + upidref.ToString() + " where freglementid=" + Mycurrentcheque.freglementid.ToString() + " and fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                                    }
                                                    else
                                                    {
                                                        // For example, a cheque going from 1000 to 700 gives
                                                        // a diff of 300.
                                                        decimal diff = (decimal)(Mycurrentcheque.montant - Mymontant);
                                                        var fpdets = mctx.freglementdets.Where(x => x.freglementid == Mycurrentcheque.freglementid).OrderBy(x => x.montant);
                                                        // Lines are taken in ascending montant order, and
                                                        // the first one whose net amount (montant minus
                                                        // montantrs) covers the whole diff is chosen. For
                                                        // example, with nets of 100, 250 and 400 and a diff
                                                        // of 300, the 400 line is chosen.
                                                        var fpdet = fpdets.Where(x => (x.montant - x.montantrs) >= diff).FirstOrDefault();
                                                        if (fpdet != null)
                                                        {
                                                            mctx.Database.ExecuteSqlRaw("update freglements set statusreglementid=" + Mystatusid.ToString() + ",echeance='" + dateecheance.ToString() + "',montantnet=" + Mymontant.ToString() + ",montant=" + Mymontant.ToString() + "+ montantrs,modereglementid=" + Mymodeid.ToString() + ",fchequeid=" + upidref.ToString() + " where freglementid=" + Mycurrentcheque.freglementid.ToString() + " and fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                                            // A line whose net equals diff is deleted outright.
                                                            // For example, a net of 300 against a diff of 300
                                                            // removes the line.
                                                            if ((fpdet.montant - fpdet.montantrs) == diff)
                                                            {
                                                                mctx.Database.ExecuteSqlRaw(@"delete from  freglementdets  where freglementdetid=" + fpdet.freglementdetid.ToString());
                                                            }
                                                            else
                                                            {
                                                                // Otherwise the line drops by diff, as the loop
                                                                // below takes the reduction off.
                                                                mctx.Database.ExecuteSqlRaw(@"update freglementdets set montant=montant-" + diff + " where freglementdetid=" + fpdet.freglementdetid.ToString());
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // No single line covers diff, so it is spread across
                                                            // lines in ascending order. For example, with a diff
                                                            // of 300 and nets of 100, 150 and 200, the first two
                                                            // lines are removed, leaving a diff of 50, and the
                                                            // third line drops to 150. If the lines together net
                                                            // less than diff, all of them are removed.
                                                            mctx.Database.ExecuteSqlRaw("update freglements set statusreglementid=" + Mystatusid.ToString() + ",echeance='" + dateecheance.ToString() + "',montantnet=" + Mymontant.ToString() + ",montant=" + Mymontant.ToString() + "+ montantrs,modereglementid=" + Mymodeid.ToString() + ",fchequeid=" + upidref.ToString() + " where freglementid=" + Mycurrentcheque.freglementid.ToString() + " and fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                                            foreach (var itemdet in fpdets)
                                                            {
                                                                if ((itemdet.montant - itemdet.montantrs) < diff)
                                                                {
                                                                    mctx.freglementdets.Remove(itemdet);
                                                                    diff = diff - (itemdet.montant - itemdet.montantrs);
                                                                }
                                                                else
                                                                {
                                                                    itemdet.montant = itemdet.montant - diff;
                                                                    diff = 0;
                                                                    break;
                                                                }

                                                            }
                                                            // The removals and edits above are tracked changes,
                                                            // written here inside the same transaction as the
                                                            // raw header update.
                                                            mctx.SaveChanges();
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The amount went up or stayed equal with upmontant
                                                    // set. For example, going from 700 to 1000 gives a
                                                    // diff of 300 to add.
                                                    decimal diff = ((decimal)Mymontant - (decimal)Mycurrentcheque.montant);
                                                    if (freg.documentid > 0)
                                                    {
                                                        mctx.Database.ExecuteSqlRaw("update freglements set statusreglementid=" + Mystatusid.ToString() + ",echeance='" + dateecheance.ToString() + "',montantnet=" + Mymontant.ToString() + ",montant=" + Mymontant.ToString() + "+ montantrs,modereglementid=" + Mymodeid.ToString() + ",fchequeid=" + upidref.ToString() + " where freglementid=" + Mycurrentcheque.freglementid.ToString() + " and fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                                    }
                                                    else
                                                    {
                                                        mctx.Database.ExecuteSqlRaw("update freglements set statusreglementid=" + Mystatusid.ToString() + ",echeance='" + dateecheance.ToString() + "',montantnet=" + Mymontant.ToString() + ",montant=" + Mymontant.ToString() + "+ montantrs,modereglementid=" + Mymodeid.ToString() + ",fchequeid=" + upidref.ToString() + " where freglementid=" + Mycurrentcheque.freglementid.ToString() + " and fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                                        // The increase goes to the first type-4 detail line
                                                        // by ascending montant. If the payment has none, a
                                                        // new type-4 line carrying just the difference is
                                                        // added.
                                                        var fpdetfirst = mctx.freglementdets.Where(x => x.freglementid == Mycurrentcheque.freglementid).OrderBy(x => x.montant).FirstOrDefault(x => x.typeid == 4);
                                                        if (fpdetfirst != null)
                                                        {
                                                            fpdetfirst.montant = fpdetfirst.montant + diff;
                                                            mctx.SaveChanges();
                                                        }
                                                        else
                                                        {
                                                            mctx.freglementdets.Add(new freglementdet { freglementid = (int)Mycurrentcheque.freglementid, typeid = 4, montant = diff, documentid = 0, documentavid = 0, montantav = 0, montantrs = 0 });
                                                            mctx.SaveChanges();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without an amount change, only the payment's status, due
                                        // date, mode and cheque link are written. Both updates
                                        // match on freglementid and on fchequeid, so a payment no
                                        // longer pointing at this cheque is left untouched.
                                        mctx.Database.ExecuteSqlRaw("update freglements set statusreglementid=" + Mystatusid.ToString() + ",echeance='" + dateecheance.ToString() + "',modereglementid=" + Mymodeid.ToString() + ",fchequeid=" + upidref.ToString() + " where freglementid=" + Mycurrentcheque.freglementid.ToString() + " and fchequeid=" + Mycurrentcheque.chequeid.ToString());

                                    }

                                    // With a payment mode other than 2, the cheque is set to
                                    // status 5 (the same status Dechirer sets) and unlinked from
                                    // the payment, whose fchequeid was written null above.
                                    if (supdossier)
                                    {
                                        mctx.Database.ExecuteSqlRaw("update cheques set statuschequeid=5,freglementid=null,description={0} where chequeid=" + Mycurrentcheque.chequeid.ToString(), Mydescription ?? "");
                                    }
                                    else if (upstatus == true)
                                    {
                                        mctx.Database.ExecuteSqlRaw("update cheques set statuschequeid=" + Mystatusid.ToString() + ",description={0} where chequeid=" + Mycurrentcheque.chequeid.ToString(), Mydescription ?? "");
                                    }
                                    mctx.Database.CommitTransaction();
                                }
                                else if (Mycurrentcheque.depenseid != null && Mycurrentcheque.carnetchequeid > 0)
                                {
                                    mctx.Database.BeginTransaction();
                                    if (supdossier)
                                    {
                                        mctx.Database.ExecuteSqlRaw("update cheques set statuschequeid=5,depenseid=null,description={0} where chequeid=" + Mycurrentcheque.chequeid.ToString(), Mydescription ?? "");
                                    }
                                    else if (upstatus == true)
                                    {
                                        mctx.Database.ExecuteSqlRaw("update cheques set statuschequeid=" + Mystatusid.ToString() + ",description={0} where chequeid=" + Mycurrentcheque.chequeid.ToString(), Mydescription ?? "");
                                    }
                                    // The expense row always receives the edited status, due date,
                                    // mode and amount in one statement, whichever of them changed.
                                    mctx.Database.ExecuteSqlRaw("update depenses set statusreglementid=" + Mystatusid.ToString() + ",echeance='" + dateecheance.ToString() + "',modereglementid=" + Mymodeid.ToString() + ",montant=" + Mymontant.ToString() + ",fchequeid=" + upidref.ToString() + " where depenseid=" + Mycurrentcheque.depenseid.ToString() + " and fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                    mctx.Database.CommitTransaction();


                                }
                                // The list is reloaded showing only cheques in the edited status,
                                // which may hide the other cheques the user was looking at.
                                Filtrercheque(Mystatusid);
                            }
                            catch (Exception)
                            {
                                // The rollback undoes whatever this transaction had written.
                                // Filtrercheque is skipped, so the grid keeps its old values.
                                mctx.Database.RollbackTransaction();
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        [Command]
        public  virtual void loadgrid(object obj)
        {
            try
            {
                if (obj != null && mygrid == null)
                {
                    mygrid = (Syncfusion.UI.Xaml.Grid.SfDataGrid)obj;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public virtual void Getgridcheque(object obj)
        {
            try
            {
                if (obj != null && mygrid2 == null)
                {
                    mygrid2 = (Syncfusion.UI.Xaml.Grid.SfDataGrid)obj;
                    mygrid2.ItemsSourceChanged += Mygrid2_ItemsSourceChanged;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Mygrid2_ItemsSourceChanged(object sender, Syncfusion.UI.Xaml.Grid.GridItemsSourceChangedEventArgs e)
        {
            
        }

        private Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid;

        /// <summary>
        /// Cheque grid that the status commands patch in place. It stays null until Getgridcheque
        /// runs, and most refreshes check for that.
        /// </summary>
        private Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid2;

        [Command]
        public void Payer(Object obj)
        {
            try
            {
                if (Mycurrentcheque != null)
                {
                    if (Mycurrentcheque.statuschequeid != 1)
                        return;

                    using (departmentContext mct = new departmentContext())
                    {
                        try
                        {
                            if (Mycurrentcheque.freglementid != null && Mycurrentcheque.carnetchequeid > 0)
                            {

                                mct.Database.BeginTransaction();
                                mct.Database.ExecuteSqlRaw("update freglements set statusreglementid=2 where fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                mct.Database.CommitTransaction();
                            }
                            else if (Mycurrentcheque.depenseid != null && Mycurrentcheque.carnetchequeid > 0)
                            {

                                mct.Database.BeginTransaction();
                                mct.Database.ExecuteSqlRaw("update depenses set statusreglementid=2 where fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                mct.Database.CommitTransaction();
                            }
                        }
                        catch (Exception)
                        {
                            mct.Database.RollbackTransaction();
                        }

                    }


                    if (Mycurrentcheque != null && mygrid2 != null)
                    {
                        var newcheque = cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == Mycurrentcheque.chequeid)).FirstOrDefault();
                        foreach (var itemcheque in (mygrid2.ItemsSource as ObservableCollection<cheque>).Where(x => x.chequeid == Mycurrentcheque.chequeid))
                        {
                            if (itemcheque.chequeid == Mycurrentcheque.chequeid)
                            {
                                itemcheque.statuschequeid = newcheque.statuschequeid;
                                itemcheque.statuscheque = newcheque.statuscheque;

                            }

                        }
                        mygrid2.View.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Impayer(Object obj)
        {
            try
            {
                if (Mycurrentcheque != null)
                {
                    if (Mycurrentcheque.statuschequeid != 1 && Mycurrentcheque.statuschequeid != 2)
                        return;

                    using (departmentContext mct = new departmentContext())
                    {
                        try
                        {
                            if (Mycurrentcheque.freglementid != null && Mycurrentcheque.carnetchequeid > 0)
                            {

                                mct.Database.BeginTransaction();
                                mct.Database.ExecuteSqlRaw("update freglements set statusreglementid=3 where fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                mct.Database.CommitTransaction();
                            }
                            else if (Mycurrentcheque.depenseid != null && Mycurrentcheque.carnetchequeid > 0)
                            {

                                mct.Database.BeginTransaction();
                                mct.Database.ExecuteSqlRaw("update depenses set statusreglementid=3 where fchequeid=" + Mycurrentcheque.chequeid.ToString());
                                mct.Database.CommitTransaction();
                            }
                        }
                        catch (Exception)
                        {
                            mct.Database.RollbackTransaction();
                        }

                    }

                    if (Mycurrentcheque != null && mygrid2 != null)
                    {
                        var newcheque = cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == Mycurrentcheque.chequeid)).FirstOrDefault();
                        foreach (var itemcheque in (mygrid2.ItemsSource as ObservableCollection<cheque>).Where(x => x.chequeid == Mycurrentcheque.chequeid))
                        {
                            if (itemcheque.chequeid == Mycurrentcheque.chequeid)
                            {
                                itemcheque.statuschequeid = newcheque.statuschequeid;
                                itemcheque.statuscheque = newcheque.statuscheque;

                            }

                        }
                        mygrid2.View.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        object selectedStatus;
        /// <summary>
        /// Selection of the status filter combo, typed as object. Filtrercheque reads it when its
        /// argument gives no selected status, and selecting a book resets it to null.
        /// </summary>
        public object SelectedStatus
        {
            get { return selectedStatus; }
            set
            {
                if (selectedStatus == value)
                    return;
                selectedStatus = value;
                RaisePropertyChanged("SelectedStatus");
            }
        }
        [Command]
        public void remplir_cheque(object obj)
        {
            try
            {
                // The old collection is emptied first, so the grid shows no cheques if the reload
                // fails. With no book selected, the list stays empty.
                _detcheques.Clear();
                if (Selectedcarnetcheque != null)
                {
                    mycontext = new departmentContext();
                    _detcheques = new ObservableCollection<cheque>(cheque.GetInfo( mycontext.cheques.Where(x => x.agencebid == Selectedcarnetcheque.agencebid).OrderBy(x => x.numero)));

                }
                RaisePropertyChanged("Detcheques");
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Reloads the cheques of the selected book's branch (as remplir_cheque does) keeping only
        /// one status: obj is a status id (after a save) or the status combo, whose selected
        /// statuscheque gives it; with no status every cheque of the branch is shown.
        /// </summary>
        public void Filtrercheque(object obj)
        {
            try
            {
                int statusid = 0;
                // An int argument wins; otherwise the combo's selected item is used, falling back
                // to SelectedStatus. For example, an argument of 3 lists only status 3, while an
                // empty combo with SelectedStatus null gives 0 and lists the whole branch.
                if (obj is int id)
                    statusid = id;
                else if (((obj as System.Windows.Controls.Primitives.Selector)?.SelectedItem ?? SelectedStatus) is statuscheque st)
                    statusid = st.statuschequeid;
                // As in remplir_cheque, the old collection is emptied first, so a failed reload
                // leaves the grid empty rather than stale.
                _detcheques.Clear();
                if (Selectedcarnetcheque != null)
                {
                    mycontext = new departmentContext();
                    _detcheques = new ObservableCollection<cheque>(cheque.GetInfo(mycontext.cheques.Where(x => x.agencebid == Selectedcarnetcheque.agencebid && (statusid == 0 || x.statuschequeid == statusid)).OrderBy(x => x.numero)));
                }
                RaisePropertyChanged("Detcheques");
            }
            catch (Exception ex)
            {
            }
        }
        ObservableCollection<statuscheque> _status;
        public ObservableCollection<statuscheque> status
        {
            get
            {
                try
                {
                    _status = new ObservableCollection<statuscheque>(mycontext.statuscheques);
                    return _status;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("status");
            }
        }
        ObservableCollection<modereglement> _mode;
        public ObservableCollection<modereglement> mode
        {
            get
            {
                try
                {
                    _mode = new ObservableCollection<modereglement>(mycontext.modereglements);
                    return _mode;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _mode = value;
                RaisePropertyChanged("mode");
            }
        }
        ObservableCollection<agenceb> _banques;
        public ObservableCollection<agenceb> banques
        {
            get
            {
                try
                {
                    _banques = new ObservableCollection<agenceb>(mycontext.agencebs.AsNoTracking());
                    return _banques;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _banques = value;
                RaisePropertyChanged("banques");
            }
        }
        private ObservableCollection<carnetcheque> _detcarnetcheques = new ObservableCollection<carnetcheque>();
        /// <summary>
        /// Besides this setter, remplir_griddet replaces the field directly and raises the
        /// notification itself.
        /// </summary>
        public ObservableCollection<carnetcheque> Detcarnetcheques
        {
            get
            {
                try
                {

                    return _detcarnetcheques;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _detcarnetcheques = value;
                RaisePropertyChanged("Detcarnetcheques");
            }
        }
        private ObservableCollection<cheque> _detcheques = new ObservableCollection<cheque>();
        /// <summary>
        /// Each reload swaps in a new collection, so the cheque grid's ItemsSource changes. The
        /// status commands then patch that new collection through mygrid2.ItemsSource.
        /// </summary>
        public ObservableCollection<cheque> Detcheques
        {
            get
            {
                try
                {

                    return _detcheques;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _detcheques = value;
                RaisePropertyChanged("Detcheques");
            }
        }

    }
}
