/*
 * Lets a user maintain emplacement rows and the three lookup tables they are built from
 * (rayonemplacement, niveauemplacement and etageemplacement) through DevExpress grids in a tabbed
 * layout. The control is its own DataContext. Its Listedet lists feed the bindings and raise
 * PropertyChanged when they are replaced, and each is reloaded untracked from one shared, lazily
 * created context. Adds and deletes each open a fresh departmentContext, save, and then call the
 * matching remplir_ method to reload. Cell edits are saved while the grid validates them and are
 * copied onto the row object in place. Emplacements are generated from every combination of the
 * selected lookup items, and a lookup row cannot be deleted while an emplacement refers to it.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class emplacementView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first list load asks for a context.
        /// </summary>
        departmentContext _context;
        /// <summary>
        /// Creates one departmentContext on first read and reuses it for the life of the control;
        /// only the remplir_ list loads read through it. The click and validation handlers declare
        /// a local variable also named mycontext. That local hides this property, so each write
        /// gets its own short-lived context that is disposed at the end of its using block.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        /// <summary>
        /// Raised for the list and selection properties so that bindings, which resolve against
        /// this control because it is its own DataContext, pick up lists that have been replaced.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it passes this control as sender,
        /// and the name must match the property name exactly for a binding to refresh.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public emplacement Entity { get; set; }
        /// <summary>
        /// Builds the visual tree, binds to itself and preloads all four lists. Any exception is
        /// swallowed, so the control is still created. A list that failed to load stays null, and
        /// its getter tries to load it again on the next read.
        /// </summary>
        public emplacementView()
        {
            try
            {
                this.InitializeComponent();
                // Set after InitializeComponent so the bindings declared in XAML resolve against
                // the Listedet and Selected properties of this control.
                this.DataContext = this;
                // Each load fills an independent list. A binding that reads a list before its load
                // runs triggers that load through the list's getter instead.
                remplir_det();
                remplir_detrayon();
                remplir_detniveau();
                remplir_detetage();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Fills Listedets with the emplacement rows, passing them through emplacement.Getinfo
        /// before ToList materialises them. Assigning through the setter raises PropertyChanged,
        /// and because ToList always builds a new list, every successful reload notifies. On any
        /// error the previous list is kept and nothing is reported.
        /// </summary>
        void remplir_det()
        {
            try
            {
                // AsNoTracking keeps these rows out of the long-lived context's change tracker, so
                // each reload returns current database values instead of instances cached from an
                // earlier query.
                Listedets = emplacement.Getinfo(mycontext.emplacements.AsNoTracking()).ToList();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Deletes the focused emplacement after a Yes/No confirmation. The delete is refused while
        /// any stockbybobines row still points at the emplacement. A refused delete returns before
        /// the reload; a completed one reloads the list. Database errors are shown in an error
        /// message box.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CurrentItem is null or of another type when no emplacement row is focused. In
                // that case the method returns silently.
                var MyCurrentItem = griddet.CurrentItem as emplacement;
                if (MyCurrentItem == null) { return; }
                // Only an explicit No cancels; any other result continues to the delete.
                var result = DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No) { return; }
                // A local context separate from the shared one. It is disposed when the block
                // ends, including on the early return after a refused delete.
                using (var mycontext = new departmentContext())
                {
                    // One matching stockbybobines row is enough to block the delete. For example,
                    // an emplacement with id 7 stays while any stock row has emplacementid 7.
                    var mystk = mycontext.stockbybobines.Where(x => x.emplacementid == MyCurrentItem.emplacementid).FirstOrDefault();
                    if (mystk != null) {

                        DXMessageBox.Show("Suppression impossible,Emplacement utilisé");
                        return;
                    }
                    // The grid row came from an untracked query, so the entity is looked up again
                    // by id in this context. That gives Remove an instance this context tracks.
                    var item = mycontext.emplacements.Where(x => x.emplacementid == MyCurrentItem.emplacementid).FirstOrDefault();
                    // If the row no longer exists, nothing is deleted and no message appears, but
                    // the list is still reloaded.
                    if (item != null)
                    {
                        mycontext.emplacements.Remove(item);
                        mycontext.SaveChanges();
                    }
                }
                // Reloads the list so the deleted row leaves the grid. A new list instance always
                // notifies the binding.
                remplir_det();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        /// <summary>
        /// Generates one emplacement for every combination of the selected rayonemplacement,
        /// niveauemplacement and etageemplacement items. It skips combinations already stored and
        /// saves the rest in one SaveChanges. Afterwards the emplacement list is reloaded and all
        /// three selections are cleared. For example, two rayons, three niveaux and one etage
        /// produce six combinations.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selections are List<object>, and the typed foreach variable casts each
                // element. An element of another type throws InvalidCastException, which lands in
                // the outer catch before anything is saved.
                List<rayonemplacement> rayons = new List<rayonemplacement>();
                if (Selectedrayons != null)
                    foreach (rayonemplacement ray in Selectedrayons)
                    {
                        rayons.Add(ray);
                    }
                List<niveauemplacement> niveaus = new List<niveauemplacement>();
                if (Selectedniveaus != null)
                    foreach (niveauemplacement ray in Selectedniveaus)
                    {
                        niveaus.Add(ray);
                    }
                List<etageemplacement> etages = new List<etageemplacement>();
                if (Selectedetages != null)
                    foreach (etageemplacement ray in Selectedetages)
                    {
                        etages.Add(ray);
                    }
                // Each of the three selections needs at least one item. If any of them is empty or
                // null, nothing is generated and a message asks for all three.
                if (!rayons.Any() ||  !niveaus.Any() ||! etages.Any()) { DXMessageBox.Show("Veuillez selectionner Rayons,niveaux et Etages"); return; }

                // The combinations are built in memory first. A failure while building them, such
                // as in the number conversion below, therefore happens before any database write.
                List<emplacement> emplacements = new List<emplacement>() { };
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        // Sorting by numero on each axis makes the list run rayon first, then
                        // niveau, then etage, in ascending order. The order in which items were
                        // picked has no effect.
                        foreach (var ray in rayons.OrderBy(x => x.numero))
                        {
                            foreach (var n in niveaus.OrderBy(x => x.numero))
                            {
                                foreach (var etage in etages.OrderBy(x => x.numero))
                                {
                                    // The number is the three numero values written one after
                                    // another as digits and read back as an integer. For example,
                                    // rayon numero 1, niveau numero 2 and etage numero 3 give the
                                    // text "123", so numero is 123. A result beyond the Int32
                                    // range makes Convert.ToInt32 throw, and the inner catch
                                    // reports it before SaveChanges is reached.
                                    int numero = Convert.ToInt32(string.Format("{0}{1}{2}", ray.numero, n.numero, etage.numero));
                                    // libelle and code receive the same text: the three libelle
                                    // values joined with hyphens. For example, "R1", "N2" and "E3"
                                    // give "R1-N2-E3".
                                    emplacements.Add(new emplacement
                                    {
                                        rayonemplacementid = ray.rayonemplacementid,
                                        niveauemplacementid = n.niveauemplacementid,
                                        etageemplacementid = etage.etageemplacementid,
                                        libelle = string.Format("{0}-{1}-{2}", ray.libelle, n.libelle, etage.libelle),
                                        code = string.Format("{0}-{1}-{2}", ray.libelle, n.libelle, etage.libelle),
                                        numero=numero
                                    });
                                }
                            }
                        }
                        // Existence is judged only by the three foreign keys, so running the same
                        // selection twice adds nothing the second time.
                        foreach (var dd in emplacements)
                        {
                            // Each check is its own database query, so a selection of many items
                            // makes one round trip per combination before the single save.
                            if (mycontext.emplacements.Where(x => x.rayonemplacementid == dd.rayonemplacementid && x.niveauemplacementid == dd.niveauemplacementid && x.etageemplacementid == dd.etageemplacementid).FirstOrDefault() == null)
                            {
                                mycontext.emplacements.Add(new emplacement
                                {
                                    code = dd.code,
                                    libelle = dd.libelle,
                                    rayonemplacementid = dd.rayonemplacementid,
                                    niveauemplacementid = dd.niveauemplacementid,
                                    etageemplacementid = dd.etageemplacementid,
                                    numero=dd.numero
                                });
                            }
                        }

                        // One SaveChanges inserts the whole batch. EF Core wraps it in a
                        // transaction, so a failure leaves none of the new rows behind.
                        mycontext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // After the error is shown, execution continues, so the list is still
                        // reloaded and the selections are still cleared.
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // The reload comes first so the new rows appear. Clearing the selections then goes
                // through their setters so bound editors drop their picked items; a selection that
                // is already null raises no notification.
                remplir_det();
                Selectedrayons = null;
                Selectedniveaus = null;
                Selectedetages = null;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Closes the view. If the control is the direct content of a Window, that window is
        /// closed. Otherwise the entry with id "emplacementView" is removed from
        /// DevAVDbViewModel.DefaultMenu. Any error is ignored.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parent is a Window only when this control is that window's direct content.
                // Inside any other container the menu branch runs.
                if (this.Parent is Window)
                {
                    Window win = this.Parent as Window;
                    if (win != null)
                    {
                        win.Close();
                    }
                }
                else DevAVDbViewModel.DefaultMenu.RemoveByid("emplacementView");

            }
            catch (Exception)
            {
            }
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// Reloads all etageemplacement rows untracked through the shared context. It assigns them
        /// through Listedetetages so bindings refresh, and errors leave the old list in place.
        /// </summary>
        void remplir_detetage()
        {
            try
            {
                Listedetetages = mycontext.etageemplacements.AsNoTracking().ToList();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Null until the first successful load; the getter treats null as the signal to load.
        /// </summary>
        private List<etageemplacement> _Listedetetages;
        /// <summary>
        /// Loads on demand. Reading the property while the field is null calls remplir_detetage,
        /// which assigns through the setter and so raises PropertyChanged from inside the getter
        /// before the new list is returned. If that load fails, null is returned and the next read
        /// tries again.
        /// </summary>
        public List<etageemplacement> Listedetetages
        {
            get
            {
                try
                {
                    if (_Listedetetages == null)
                    {
                        remplir_detetage();
                    }
                }
                catch (Exception)
                {

                }
                return _Listedetetages;
            }
            set
            {
                // The comparison is by reference. A reload always builds a new list with ToList,
                // so it always notifies, while assigning the same instance again does nothing.
                if (_Listedetetages != value)
                {
                    _Listedetetages = value;
                    RaisePropertyChanged("Listedetetages");
                }
            }
        }
        /// <summary>
        /// Same pattern as remplir_detetage, applied to niveauemplacement rows and feeding
        /// Listedetniveaus.
        /// </summary>
        void remplir_detniveau()
        {
            try
            {
                Listedetniveaus = mycontext.niveauemplacements.AsNoTracking().ToList();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Null until loaded; the Listedetniveaus getter loads when it finds null.
        /// </summary>
        private List<niveauemplacement> _Listedetniveaus;
        /// <summary>
        /// Lazy in the same way as Listedetetages. A null field triggers remplir_detniveau, and a
        /// failed load returns null so the next read retries.
        /// </summary>
        public List<niveauemplacement> Listedetniveaus
        {
            get
            {
                try
                {
                    if (_Listedetniveaus == null)
                    {
                        remplir_detniveau();
                    }
                }
                catch (Exception)
                {

                }
                return _Listedetniveaus;
            }
            set
            {
                // Notifies only for a different list instance, which every reload supplies.
                if (_Listedetniveaus != value)
                {
                    _Listedetniveaus = value;
                    RaisePropertyChanged("Listedetniveaus");
                }
            }
        }
        /// <summary>
        /// Same pattern for rayonemplacement rows, feeding Listedetrayons.
        /// </summary>
        void remplir_detrayon()
        {
            try
            {
                Listedetrayons = mycontext.rayonemplacements.AsNoTracking().ToList();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Holds the rayonemplacement items picked for generation. It is typed as
        /// List&lt;object&gt;, so btadd_Click casts each element when it reads them.
        /// </summary>
        private List<object> _Selectedrayons;
        /// <summary>
        /// A plain property with change notification and no lazy load. It stays null until a
        /// binding or btadd_Click sets it, and btadd_Click sets it back to null after each
        /// generation.
        /// </summary>
        public List<object> Selectedrayons
        {
            get
            {
                return _Selectedrayons;
            }
            set
            {
                if (_Selectedrayons != value)
                {
                    _Selectedrayons = value;
                    RaisePropertyChanged("Selectedrayons");
                }
            }
        }
        /// <summary>
        /// Picked niveauemplacement items. btadd_Click casts them and resets this property to null
        /// after each generation.
        /// </summary>
        private List<object> _Selectedniveaus;
        /// <summary>
        /// Same behaviour as Selectedrayons, with no lazy load.
        /// </summary>
        public List<object> Selectedniveaus
        {
            get
            {
                return _Selectedniveaus;
            }
            set
            {
                if (_Selectedniveaus != value)
                {
                    _Selectedniveaus = value;
                    RaisePropertyChanged("Selectedniveaus");
                }
            }
        }
        /// <summary>
        /// Picked etageemplacement items, handled the same way as the other two selections.
        /// </summary>
        private List<object> _Selectedetages;
        /// <summary>
        /// Same behaviour as Selectedrayons, with no lazy load.
        /// </summary>
        public List<object> Selectedetages
        {
            get
            {
                return _Selectedetages;
            }
            set
            {
                if (_Selectedetages != value)
                {
                    _Selectedetages = value;
                    RaisePropertyChanged("Selectedetages");
                }
            }
        }
        /// <summary>
        /// Null until loaded; the Listedetrayons getter loads when it finds null.
        /// </summary>
        private List<rayonemplacement> _Listedetrayons;
        /// <summary>
        /// Lazy in the same way as the other lists. A null field triggers remplir_detrayon, and a
        /// failed load returns null so the next read retries.
        /// </summary>
        public List<rayonemplacement> Listedetrayons
        {
            get
            {
                try
                {
                    if (_Listedetrayons == null)
                    {
                        remplir_detrayon();
                    }
                }
                catch (Exception)
                {

                }
                return _Listedetrayons;
            }
            set
            {
                if (_Listedetrayons != value)
                {
                    _Listedetrayons = value;
                    RaisePropertyChanged("Listedetrayons");
                }
            }
        }
        /// <summary>
        /// Null until the first load of emplacements; Listedets triggers remplir_det when it finds
        /// null.
        /// </summary>
        private List<emplacement> _Listedets;
        /// <summary>
        /// Lazy like the other lists. After a cell save, TableViewdet_ValidateCell updates the row
        /// objects of this list in place instead of reloading it.
        /// </summary>
        public List<emplacement> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                    {
                        remplir_det();
                    }
                }
                catch (Exception)
                {

                }
                return _Listedets;
            }
            set
            {
                if (_Listedets != value)
                {
                    _Listedets = value;
                    RaisePropertyChanged("Listedets");
                }
            }
        }

        /// <summary>
        /// Saves a cell edit in the emplacement grid straight to the database while the grid
        /// validates it. libelle and code must be non-empty and unique without regard to case;
        /// description may be empty. On success the grid's row object gets the new value. On a
        /// database failure the cell is marked invalid and the message shown. Edits to other
        /// columns are neither checked nor saved here.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                var isValid = false;
                try
                {
                    // The event row is cast to emplacement. If it is not one, the catch below
                    // swallows the exception and the edit is neither saved nor marked invalid.
                    var rr = (emplacement)e.Row;
                    // Only the three column names below have a branch, and the match is exact and
                    // case-sensitive.
                    if (e.Column.FieldName == "libelle")
                    {
                        if (e.Value != null)
                        {
                            // isValid is true for text of at least one character, so text of
                            // spaces alone passes.
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            // Null or empty text is rejected and nothing is saved.
                            e.IsValid = isValid ? e.Value.ToString().Length > 0 : false;
                            if (!e.IsValid) return;
                            // The new text is compared without regard to case but stored with the
                            // casing the user typed.
                            var reftext = e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    // The row's own id is excluded. Changing only the case of a
                                    // row's own libelle, for example "a-b-c" to "A-B-C", therefore
                                    // passes, while the same text on any other row is refused.
                                    var xx = mycontext.emplacements.Where(x => x.libelle.ToLower() == reftext.ToLower() && x.emplacementid != rr.emplacementid).FirstOrDefault();
                                    if (xx != null)
                                    {
                                        // A duplicate name is refused and the row is not saved.
                                        // The cell is marked invalid.
                                        DXMessageBox.Show("Libelle existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }
                                    // Reloads the row by id in this context. If it no longer
                                    // exists, nothing is saved and the cell is not marked invalid.
                                    var custt = mycontext.emplacements.Where(x => x.emplacementid == rr.emplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        // The explicit transaction lets the catch below roll back
                                        // when SaveChanges or the commit fails after the
                                        // transaction has begun.
                                        mycontext.Database.BeginTransaction();
                                        custt.libelle = reftext;
                                        mycontext.emplacements.Attach(custt);
                                        // Setting the state to Modified marks every property as
                                        // changed, so the UPDATE writes all columns of the row,
                                        // not only libelle.
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // Copies the saved value onto the grid's row object so the
                                        // grid shows it without a reload. This runs only after the
                                        // commit has succeeded.
                                        rr.libelle = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure in the duplicate query or the lookup happens
                                    // before BeginTransaction, so the rollback runs only when a
                                    // transaction is actually open.
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    // Any database error marks the cell invalid, in addition to
                                    // showing the message.
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                    else if (e.Column.FieldName == "code")
                    {
                        // The code column follows the same rules as libelle: non-empty, unique
                        // without regard to case among the other emplacement rows, and saved with
                        // the typed casing.
                        if (e.Value != null)
                        {
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = isValid ? e.Value.ToString().Length > 0 : false;
                            if (!e.IsValid) return;
                            var reftext = e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    // Same self-excluding check as for libelle. For example, code
                                    // "X1" on row 3 is refused when row 4 already has "x1".
                                    var xx = mycontext.emplacements.Where(x => x.code.ToLower() == reftext.ToLower() && x.emplacementid != rr.emplacementid).FirstOrDefault();
                                    if (xx != null)
                                    {
                                        DXMessageBox.Show("Code existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }
                                    var custt = mycontext.emplacements.Where(x => x.emplacementid == rr.emplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        // One transaction per cell edit, rolled back in the catch
                                        // if the save or the commit throws.
                                        mycontext.Database.BeginTransaction();
                                        custt.code = reftext;
                                        mycontext.emplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // The grid row receives the code only after the commit.
                                        rr.code = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        // description has no uniqueness rule and accepts empty text; only a null
                        // value marks the cell invalid.
                        if (e.Value != null)
                        {
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            // Empty text is stored as "". For example, clearing the cell writes ""
                            // to the description column.
                            var reftext = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    var custt = mycontext.emplacements.Where(x => x.emplacementid == rr.emplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        mycontext.Database.BeginTransaction();
                                        custt.description = reftext;
                                        mycontext.emplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // The grid row is updated only after the commit, as in the
                                        // other branches.
                                        rr.description = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ee) { }
        }

        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // Reloads the list behind the tab that was just selected, so a tab shows current
                // database rows each time it is opened. Index 0, and -1 when nothing is selected,
                // reloads emplacements; 1 reloads rayonemplacement, 2 niveauemplacement and 3
                // etageemplacement; any other index does nothing.
                if (tab1.SelectedIndex <= 0) { remplir_det(); }
                else if (tab1.SelectedIndex == 1) {
                    remplir_detrayon();
                }
                else if (tab1.SelectedIndex == 2) {
                    remplir_detniveau();
                }
                else if (tab1.SelectedIndex == 3) {
                    remplir_detetage();
                }
            }
            catch (Exception ex)
            {
            }
        }

        //segment emplacement

        private void btaddrayon_Click(object sender, RoutedEventArgs e)
        {
            // Adds a rayonemplacement from the two text boxes. The libelle must be non-empty and
            // unused without regard to case, and numero is one above the current highest.
            // Afterwards the boxes are cleared and the list is reloaded.
            try
            {
                // Only null or empty text is refused; text of spaces alone passes.
                if (string.IsNullOrEmpty(txtlibellerayon.Text))
                { DXMessageBox.Show("Erreur,Libelle non valide"); return; }
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        // The duplicate check ignores case. A duplicate returns from the whole
                        // method, so the text boxes keep their contents and the list is not
                        // reloaded.
                        var chech = mycontext.rayonemplacements.Where(x => x.libelle.ToLower() == txtlibellerayon.Text.ToLower()).FirstOrDefault();
                        if (chech != null) { DXMessageBox.Show("Libelle existe déja"); return; }
                        // The highest numero decides the next one. Existing numeros 1, 2 and 5
                        // give 6, and an empty table gives 1. Gaps left by deletions are not
                        // refilled.
                        var rr = mycontext.rayonemplacements.OrderByDescending(x=>x.numero).FirstOrDefault();
                        int num = 1;
                        if (rr != null)
                        {
                            num = rr.numero + 1;
                        }
                        var ssid = mycontext.rayonemplacements.Add(new rayonemplacement
                        {
                            libelle = txtlibellerayon.Text,
                            description=txtdescriptionrayon.Text,
                            numero=num
                        });
                        // The new row is written here. Its numero is what btadd_Click later joins
                        // into generated emplacement numbers.
                        mycontext.SaveChanges();
                        var MyVarid = ssid.Entity;
                    }
                    catch (Exception ex)
                    {
                        // After a failed save the message is shown and execution continues,
                        // clearing both text boxes and reloading the list.
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Reached after a successful save or a caught save error, but not after the
                // duplicate return.
                txtlibellerayon.Text = "";
                txtdescriptionrayon.Text = "";
                remplir_detrayon();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Deletes the focused rayonemplacement after confirmation. The delete is refused while any
        /// emplacement still uses its id, so those emplacements must be deleted first.
        /// </summary>
        private void btdeleterayon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var MyCurrentItem = griddetrayon.CurrentItem as rayonemplacement;
                if (MyCurrentItem == null) { return; }
                var result = DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No) { return; }
                using (var mycontext = new departmentContext())
                {
                    // One emplacement with this rayonemplacementid is enough to block the delete.
                    var mystk = mycontext.emplacements.Where(x => x.rayonemplacementid == MyCurrentItem.rayonemplacementid).FirstOrDefault();
                    if (mystk != null) {

                        DXMessageBox.Show("Suppression impossible,Rayon utilisé");
                        return;
                    }

                    // Looked up again in this context because the grid row came from an untracked
                    // query.
                    var item = mycontext.rayonemplacements.Where(x => x.rayonemplacementid == MyCurrentItem.rayonemplacementid).FirstOrDefault();
                    if (item != null)
                    {
                        mycontext.rayonemplacements.Remove(item);
                        mycontext.SaveChanges();
                    }
                }
                // Reloads the rayon list. A refused delete returns earlier and skips this.
                remplir_detrayon();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// Saves cell edits in the rayonemplacement grid. libelle must be non-empty and unique
        /// without regard to case, numero is checked for a positive whole number, and description
        /// may be empty. Each save runs in its own context and transaction, and the grid's row
        /// object is updated after the commit.
        /// </summary>
        private void TableViewdetrayon_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                var isValid = false;
                try
                {
                    // A row of another type throws here, and the outer catch swallows the
                    // exception.
                    var rr = (rayonemplacement)e.Row;
                    if (e.Column.FieldName == "libelle")
                    {
                        if (e.Value != null)
                        {
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = isValid ? e.Value.ToString().Length > 0 : false;
                            if (!e.IsValid) return;
                            var reftext = e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    // The row's own id is excluded, so only another
                                    // rayonemplacement with the same text, in any case, blocks the
                                    // rename.
                                    var xx = mycontext.rayonemplacements.Where(x => x.libelle.ToLower() == reftext.ToLower() && x.rayonemplacementid != rr.rayonemplacementid).FirstOrDefault();
                                    if (xx != null)
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }
                                    var custt = mycontext.rayonemplacements.Where(x => x.rayonemplacementid == rr.rayonemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        // One transaction per edit; the catch rolls it back when
                                        // the save or the commit fails.
                                        mycontext.Database.BeginTransaction();
                                        custt.libelle = reftext;
                                        mycontext.rayonemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // The grid row shows the new libelle only after the
                                        // commit.
                                        rr.libelle = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                    else if (e.Column.FieldName == "numero")
                    {
                        if (e.Value != null)
                        {
                            // e.IsValid is true only when the text parses as an int above zero.
                            // "3" is valid, while "0", "-2" and "abc" are marked invalid.
                            var isnum = int.TryParse(e.Value.ToString(), out int num);
                            e.IsValid = isnum ? num > 0 : false;
                            // The stored value comes from Convert.ToInt32 on the raw cell value.
                            // If that conversion throws, the exception reaches the outer catch,
                            // which ignores it, so nothing is saved.
                            var reftext = Convert.ToInt32(e.Value);
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    var custt = mycontext.rayonemplacements.Where(x => x.rayonemplacementid == rr.rayonemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        mycontext.Database.BeginTransaction();
                                        // Only this row changes. numero values already built into
                                        // emplacement rows from the old number are not recomputed.
                                        custt.numero = reftext;
                                        mycontext.rayonemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        rr.numero = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        if (e.Value != null)
                        {
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            // Empty text is stored as "". There is no uniqueness rule for
                            // description.
                            var reftext = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    var custt = mycontext.rayonemplacements.Where(x => x.rayonemplacementid == rr.rayonemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        mycontext.Database.BeginTransaction();
                                        custt.description = reftext;
                                        mycontext.rayonemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // Updated on the grid row only after the commit.
                                        rr.description = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ee) { }
        }
        private void btaddetage_Click(object sender, RoutedEventArgs e)
        {
            // Adds an etageemplacement the same way btaddrayon_Click adds a rayonemplacement: a
            // non-empty libelle that is unused without regard to case, and a numero one above the
            // current highest, or 1 for an empty table.
            try
            {
                // Only null or empty text is refused.
                if (string.IsNullOrEmpty(txtlibelleetage.Text))
                { DXMessageBox.Show("Erreur,Libelle non valide"); return; }
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        // A duplicate returns from the whole method, leaving the text boxes filled
                        // and the list unchanged.
                        var chech = mycontext.etageemplacements.Where(x => x.libelle.ToLower() == txtlibelleetage.Text.ToLower()).FirstOrDefault();
                        if (chech != null) { DXMessageBox.Show("Libelle existe déja"); return; }
                        // For example, existing numeros 2 and 4 give 5.
                        var rr = mycontext.etageemplacements.OrderByDescending(x => x.numero).FirstOrDefault();
                        int num = 1;
                        if (rr != null)
                        {
                            num = rr.numero + 1;
                        }
                        var ssid = mycontext.etageemplacements.Add(new etageemplacement
                        {
                            libelle = txtlibelleetage.Text,
                            description = txtdescriptionetage.Text,
                            numero = num
                        });
                        mycontext.SaveChanges();
                        var MyVarid = ssid.Entity;
                    }
                    catch (Exception ex)
                    {
                        // Execution continues after the message, so the boxes are cleared and the
                        // list is reloaded.
                        DXMessageBox.Show(ex.Message);
                    }
                }
                txtlibelleetage.Text = "";
                txtdescriptionetage.Text = "";
                // The reload assigns a new list, so the etage grid binding refreshes.
                remplir_detetage();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Deletes the focused etageemplacement after confirmation. The delete is refused while any
        /// emplacement uses its id.
        /// </summary>
        private void btdeleteetage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var MyCurrentItem = griddetetage.CurrentItem as etageemplacement;
                if (MyCurrentItem == null) { return; }
                var result = DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No) { return; }
                using (var mycontext = new departmentContext())
                {
                    // A single emplacement with this etageemplacementid blocks the delete.
                    var mystk = mycontext.emplacements.Where(x => x.etageemplacementid == MyCurrentItem.etageemplacementid).FirstOrDefault();
                    if (mystk != null) {

                        DXMessageBox.Show("Suppression impossible,etage utilisé");
                        return;
                    }

                    // Looked up again by id so that Remove receives an entity this context tracks.
                    var item = mycontext.etageemplacements.Where(x => x.etageemplacementid == MyCurrentItem.etageemplacementid).FirstOrDefault();
                    if (item != null)
                    {
                        mycontext.etageemplacements.Remove(item);
                        mycontext.SaveChanges();
                    }
                }
                // Reloads only after a completed or skipped delete, not after a refusal.
                remplir_detetage();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// Saves cell edits in the etageemplacement grid with the same rules as
        /// TableViewdetrayon_ValidateCell: a unique non-empty libelle, a numero checked for being
        /// positive, and a description that may be empty.
        /// </summary>
        private void TableViewdetetage_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                var isValid = false;
                try
                {
                    var rr = (etageemplacement)e.Row;
                    if (e.Column.FieldName == "libelle")
                    {
                        if (e.Value != null)
                        {
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = isValid ? e.Value.ToString().Length > 0 : false;
                            if (!e.IsValid) return;
                            var reftext = e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    // The row's own id is excluded, so a change of case on its own
                                    // libelle passes.
                                    var xx = mycontext.etageemplacements.Where(x => x.libelle.ToLower() == reftext.ToLower() && x.etageemplacementid != rr.etageemplacementid).FirstOrDefault();
                                    if (xx != null)
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }
                                    var custt = mycontext.etageemplacements.Where(x => x.etageemplacementid == rr.etageemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        // The transaction is open only between here and the
                                        // commit. The catch rolls it back if the save or the
                                        // commit throws.
                                        mycontext.Database.BeginTransaction();
                                        custt.libelle = reftext;
                                        mycontext.etageemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // The grid row gets the new libelle after the commit.
                                        rr.libelle = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                    else if (e.Column.FieldName == "numero")
                    {
                        if (e.Value != null)
                        {
                            // The cell is valid only for an int above zero, for example "2"; "0"
                            // and "x" are marked invalid.
                            var isnum = int.TryParse(e.Value.ToString(), out int num);
                            e.IsValid = isnum ? num > 0 : false;
                            // Converted from the raw cell value. A conversion error lands in the
                            // outer catch and nothing is saved.
                            var reftext = Convert.ToInt32(e.Value);
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    var custt = mycontext.etageemplacements.Where(x => x.etageemplacementid == rr.etageemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        mycontext.Database.BeginTransaction();
                                        // Emplacement numeros built from the old etage number keep
                                        // their old value.
                                        custt.numero = reftext;
                                        mycontext.etageemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        rr.numero = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        if (e.Value != null)
                        {
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            // An empty description is stored as "".
                            var reftext = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    var custt = mycontext.etageemplacements.Where(x => x.etageemplacementid == rr.etageemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        mycontext.Database.BeginTransaction();
                                        custt.description = reftext;
                                        mycontext.etageemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // The grid row is updated after the commit.
                                        rr.description = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ee) { }
        }
        private void btaddniveau_Click(object sender, RoutedEventArgs e)
        {
            // Adds a niveauemplacement the same way as the other two add handlers: a non-empty
            // libelle that is unused without regard to case, and a numero one above the highest,
            // or 1 for an empty table.
            try
            {
                if (string.IsNullOrEmpty(txtlibelleniveau.Text))
                { DXMessageBox.Show("Erreur,Libelle non valide"); return; }
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        // A duplicate returns from the whole method, so the text boxes keep their
                        // contents and the list is not reloaded.
                        var chech = mycontext.niveauemplacements.Where(x => x.libelle.ToLower() == txtlibelleniveau.Text.ToLower()).FirstOrDefault();
                        if (chech != null) { DXMessageBox.Show("Libelle existe déja"); return; }
                        // For example, existing numeros 1 and 3 give 4, and an empty table gives
                        // 1.
                        var rr = mycontext.niveauemplacements.OrderByDescending(x => x.numero).FirstOrDefault();
                        int num = 1;
                        if (rr != null)
                        {
                            num = rr.numero + 1;
                        }
                        var ssid = mycontext.niveauemplacements.Add(new niveauemplacement
                        {
                            libelle = txtlibelleniveau.Text,
                            description = txtdescriptionniveau.Text,
                            numero = num
                        });
                        mycontext.SaveChanges();
                        var MyVarid = ssid.Entity;
                    }
                    catch (Exception ex)
                    {
                        // After the message, execution continues to clear the boxes and reload the
                        // list.
                        DXMessageBox.Show(ex.Message);
                    }
                }
                txtlibelleniveau.Text = "";
                txtdescriptionniveau.Text = "";
                // Reloading assigns a new list and notifies the niveau grid binding.
                remplir_detniveau();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Deletes the focused niveauemplacement after confirmation. The delete is refused while
        /// any emplacement uses its id.
        /// </summary>
        private void btdeleteniveau_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var MyCurrentItem = griddetniveau.CurrentItem as niveauemplacement;
                if (MyCurrentItem == null) { return; }
                var result = DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No) { return; }
                using (var mycontext = new departmentContext())
                {
                    // A single emplacement with this niveauemplacementid blocks the delete.
                    var mystk = mycontext.emplacements.Where(x => x.niveauemplacementid == MyCurrentItem.niveauemplacementid).FirstOrDefault();
                    if (mystk != null) {

                        DXMessageBox.Show("Suppression impossible,niveau utilisé");
                        return;
                    }
                    // Looked up again in this context so that Remove works on a tracked instance.
                    var item = mycontext.niveauemplacements.Where(x => x.niveauemplacementid == MyCurrentItem.niveauemplacementid).FirstOrDefault();
                    if (item != null)
                    {
                        mycontext.niveauemplacements.Remove(item);
                        mycontext.SaveChanges();
                    }
                }
                // Reached only when the delete was not refused.
                remplir_detniveau();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// Saves cell edits in the niveauemplacement grid with the same rules as the rayon and
        /// etage handlers: a unique non-empty libelle, a numero checked for being positive, and a
        /// description that may be empty.
        /// </summary>
        private void TableViewdetniveau_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                var isValid = false;
                try
                {
                    var rr = (niveauemplacement)e.Row;
                    if (e.Column.FieldName == "libelle")
                    {
                        if (e.Value != null)
                        {
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = isValid ? e.Value.ToString().Length > 0 : false;
                            if (!e.IsValid) return;
                            var reftext = e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    // The row's own id is excluded, so only another
                                    // niveauemplacement with the same text, in any case, blocks
                                    // the rename.
                                    var xx = mycontext.niveauemplacements.Where(x => x.libelle.ToLower() == reftext.ToLower() && x.niveauemplacementid != rr.niveauemplacementid).FirstOrDefault();
                                    if (xx != null)
                                    {
                                        DXMessageBox.Show("Libelle existe déja");
                                        e.IsValid = false;
                                        e.Handled = true;
                                        return;
                                    }
                                    var custt = mycontext.niveauemplacements.Where(x => x.niveauemplacementid == rr.niveauemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        // One transaction per edit, rolled back in the catch if
                                        // the save or the commit fails.
                                        mycontext.Database.BeginTransaction();
                                        custt.libelle = reftext;
                                        mycontext.niveauemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // The grid row gets the new libelle only after the commit.
                                        rr.libelle = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                    else if (e.Column.FieldName == "numero")
                    {
                        if (e.Value != null)
                        {
                            // The cell is valid only for an int above zero, for example "4"; "0",
                            // "-1" and text are marked invalid.
                            var isnum = int.TryParse(e.Value.ToString(), out int num);
                            e.IsValid = isnum ? num > 0 : false;
                            // Converted from the raw cell value. A conversion error reaches the
                            // outer catch and nothing is saved.
                            var reftext = Convert.ToInt32(e.Value);
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    var custt = mycontext.niveauemplacements.Where(x => x.niveauemplacementid == rr.niveauemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        mycontext.Database.BeginTransaction();
                                        // Emplacement numeros built from the old niveau number are
                                        // not recomputed.
                                        custt.numero = reftext;
                                        mycontext.niveauemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        rr.numero = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        if (e.Value != null)
                        {
                            isValid = !string.IsNullOrEmpty(e.Value.ToString());
                            // An empty description is stored as "", with no uniqueness rule.
                            var reftext = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var mycontext = new departmentContext())
                            {
                                try
                                {
                                    var custt = mycontext.niveauemplacements.Where(x => x.niveauemplacementid == rr.niveauemplacementid).FirstOrDefault();
                                    if (custt != null)
                                    {
                                        mycontext.Database.BeginTransaction();
                                        custt.description = reftext;
                                        mycontext.niveauemplacements.Attach(custt);
                                        mycontext.Entry(custt).State = EntityState.Modified;
                                        mycontext.SaveChanges();
                                        mycontext.Database.CommitTransaction();
                                        // The grid row is updated only after the commit.
                                        rr.description = reftext;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (mycontext.Database.CurrentTransaction != null)
                                        mycontext.Database.RollbackTransaction();
                                    e.IsValid = false;
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        }
                        else { e.IsValid = false; }
                    }
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ee) { }
        }
    }
}
