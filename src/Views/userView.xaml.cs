/*
 * Lets a user with a signed-in id of 1 or less view and edit one user's grants on groups of links
 * and on single links, in three grids spread over tabs. On load it reads the userViewModel from
 * DataContext and takes the edited user's id into Myuserid. It then calls initlink, which seeds
 * that user's userbackgrlinks and userbacklinks rows when none exist and, for the signed-in user,
 * rewrites the shared DefaultMenu flags. Finally it calls loadinfo(0), which fills a grid from
 * DefaultMenu with each isactif ANDed with the stored accorde. Cell edits pass through the
 * ValidateCell handlers and are stored by savegrlink or savelink; all reads go through the single
 * lazily created mycontext.
 */
#nullable disable

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views.users;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour userView.xaml
    /// </summary>
    public partial class userView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Creates a departmentContext the first time it is read and hands back that same instance
        /// on every later read, so all queries in this control share one context. The savegrlink,
        /// savelink and initlink methods write through their own short-lived contexts instead.
        /// </summary>
        protected departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set { _context = value; RaisePropertyChanged("mycontext"); } }
        departmentContext _context;
        /// <summary>
        /// Set only in UserControl_Loaded from DataContext. While it is null, loadinfo and
        /// btsave_Click return without doing anything.
        /// </summary>
        userViewModel MyDataContext;
        /// <summary>
        /// Backing fields for the three bound lists: links of the selected group (gridControl2),
        /// all links (gridControl3) and groups (gridControl).
        /// </summary>
        ObservableCollection<backlink> _Listelinks;
        ObservableCollection<backlink> _Listealllinks;
        ObservableCollection<backgrlink> _Listegroupes;

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        /// <summary>
        /// Any exception from InitializeComponent is swallowed. If that happens, the named controls
        /// can be null, and the handlers below then fail inside their own catch blocks.
        /// </summary>
        public userView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The setter skips a reference-equal value, so it raises no notification for that case.
        /// loadlinkbygroupeid always assigns a new collection, so each of its loads notifies, and
        /// it also sets the grid's ItemsSource directly.
        /// </summary>
        public ObservableCollection<backlink> Listelinks
        {
            get { return _Listelinks; }
            set
            {
                if (_Listelinks == value)
                {
                    return;
                }

                _Listelinks = value;
                RaisePropertyChanged("Listelinks");
            }
        }

        public ObservableCollection<backlink> Listealllinks
        {
            get { return _Listealllinks; }
            set
            {
                if (_Listealllinks == value)
                {
                    return;
                }

                _Listealllinks = value;
                RaisePropertyChanged("Listealllinks");
            }
        }

        public ObservableCollection<backgrlink> Listegroupes
        {
            get { return _Listegroupes; }
            set
            {
                if (_Listegroupes == value)
                {
                    return;
                }

                _Listegroupes = value;
                RaisePropertyChanged("Listegroupes");
            }
        }

        /// <summary>
        /// Fills gridControl2 with the links of one group for Myuserid. A null group gives an empty
        /// list and a plain header. Otherwise the group's active links with niveauid below 2 are
        /// read, and any link that has a stored user row gets isactif = isactif &amp;&amp; accorde.
        /// For example, an active link whose user row has accorde false shows as unticked, while a
        /// link with no row keeps its own isactif.
        /// </summary>
        void loadlinkbygroupeid(backgrlink gr)
        {
            try
            {
                if (gr == null)
                {
                    Listelinks = new ObservableCollection<backlink>();
                    gridControl2.ItemsSource = Listelinks;
                    grboxlinks.Header = "Liens";
                    return;
                }
                // The user's rows for this group are materialized once, so the lookup inside the
                // loop runs in memory rather than as one query per link.
                var df = mycontext.userbacklinks.AsNoTracking().Where(x => x.userid == Myuserid && x.backgrlinkid == gr.backgrlinkid).ToList();
                // AsNoTracking means mycontext does not track these entities, so the isactif
                // changes made in the loop stay in the displayed objects only.
                Listelinks = new ObservableCollection<backlink>(mycontext.backlinks.AsNoTracking().Where(x => x.niveauid < 2 && x.backgrlinkid == gr.backgrlinkid && x.isactif).OrderBy(x=>x.ordre));
                foreach (var dd in Listelinks)
                {
                    // If several user rows share a backlinkid, only the first one found is used.
                    var df2 = df.Where(x => x.backlinkid == dd.backlinkid).FirstOrDefault();
                    if (df2 != null)
                    {
                        dd.isactif = dd.isactif && df2.accorde;
                    }
                }

                gridControl2.ItemsSource = Listelinks;
                // For example, a group with caption "Ventes" gives the header "Liens   Ventes".
                grboxlinks.Header = "Liens   "+gr.caption;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Id of the user whose grants are shown and saved, which is not necessarily the signed-in
        /// mydbinit.CurrentUser. It is set in UserControl_Loaded, and every user-row query and save
        /// filters on it.
        /// </summary>
        public int Myuserid { get; set; }

        /// <summary>
        /// Rebuilds the list for one tab: indextab 0 fills the groups grid, and any other value
        /// fills the all-links grid. In both cases the stored accorde narrows isactif, and the
        /// method ends by loading the userdroit tab. It does nothing when there is no view model,
        /// no entity, or a new entity, since a new entity has no saved id to look rows up by.
        /// </summary>
        public void loadinfo(int indextab)
        {
            try
            {
                if (MyDataContext == null)
                {
                    return;
                }
                if (MyDataContext.Entity == null)
                {
                    return;
                }
                if (MyDataContext.IsNew())
                {
                    return;
                }
                // Editing of the isactif column is switched on only when the signed-in user's id
                // is 1 or less; other ids keep the grid's own setting.
                if (mydbinit.CurrentUser.userid <= 1)
                {
                    gridControl.Columns["isactif"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                    gridControl2.Columns["isactif"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                    gridControl3.Columns["isactif"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                }
                if (indextab == 0)
                {
                    // Only DefaultMenu groups with niveauid below 2 that are active are listed.
                    // Each one passes through Clone, and the loop below assigns to the objects
                    // Clone returns.
                    var vv = DevAVDbViewModel.DefaultMenu.Myinitgroupe.Where(x => x.niveauid < 2 && x.isactif).Select((objEntity) => (backgrlink)objEntity.Clone()).ToList();
                    Listegroupes = new ObservableCollection<backgrlink>(vv);
                    // The user's stored group rows go through userbackgrlink.GetInfo and are
                    // materialized once for the in-memory lookup in the loop.
                    var df = userbackgrlink.GetInfo(mycontext.userbackgrlinks.AsNoTracking().Where(x=>x.userid==Myuserid)).ToList();
                    foreach (var dd in Listegroupes)
                    {
                        var df2 = df.Where(x => x.backgrlinkid == dd.backgrlinkid).FirstOrDefault();
                        if (df2 != null)
                        {
                            dd.isactif = dd.isactif && df2.accorde;
                            // A stored row also replaces ordre with the user's own value. For
                            // example, a group with menu ordre 5 and user row ordre 2 shows 2, and
                            // savegrlink later writes that 2 into any new row it creates.
                            dd.ordre = df2.ordre;
                        }
                    }

                    gridControl.ItemsSource = Listegroupes;
                }
                else
                {
                    // Sorting by backgrlinkid and then ordre keeps each group's links together, in
                    // menu order, in gridControl3.
                    var lk = DevAVDbViewModel.DefaultMenu.Myinitlink.Where(x => x.niveauid < 2 && x.isactif).OrderBy(x=>x.backgrlinkid).ThenBy(x=>x.ordre).ToList();
                    var df = mycontext.userbacklinks.AsNoTracking().Where(x => x.userid == Myuserid).ToList();
                    var vv = lk.Select((objEntity) => (backlink)objEntity.Clone()).ToList();
                    Listealllinks = new ObservableCollection<backlink>(vv);
                    foreach (var dd in Listealllinks)
                    {
                        // Group caption is taken from the group of the same id in the default
                        // menu.
                        var dg = DevAVDbViewModel.DefaultMenu.Myinitgroupe.FirstOrDefault(x => x.backgrlinkid == dd.backgrlinkid);
                        if (dg != null)
                        {
                            dd.captiongroupe = dg.caption;
                        }
                        // The same AND rule applies here: a stored accorde of false clears the
                        // tick, and a link with no user row keeps the menu's isactif.
                        var df2 = df.Where(x => x.backlinkid == dd.backlinkid).FirstOrDefault();
                        if (df2 != null)
                        {
                            dd.isactif = dd.isactif && df2.accorde;
                        }

                    }
                    gridControl3.ItemsSource = Listealllinks;                   
                }
                // This runs after either tab is built, so each tab change builds a fresh
                // userdroitView. The key embeds the id, for example "userdroit 7" for userdroitid
                // 7. When no userdroit matches, the tab's visibility is left as it was.
                var df1 = mycontext.userdroits.Where(x => x.userdroitid == MyDataContext.Entity.userdroitid).FirstOrDefault();
                if (df1 != null)
                {
                    tabdroit.Visibility = Visibility.Visible;
                    string keypa = $"userdroit {df1.userdroitid}";
                    Framedroit.Content = new userdroitView(df1, keypa, null);
                }
            }
            catch (Exception exa)
            {
                // Unlike the other handlers, which swallow errors silently, this one shows the
                // full exception text.
                DXMessageBox.Show(exa.ToString());
            }
        }

        /// <summary>
        /// Validates and saves edits in the groups grid, and only when the signed-in id is 1 or
        /// less. For niveauid, only integers 0 to 2 are valid: "5" is rejected by the range check,
        /// and "abc" fails TryParse and then throws in Convert.ToInt32, so the inner catch marks it
        /// invalid. A caption must be non-empty. For isactif, e.CellValue must parse as a bool,
        /// while the row receives Convert.ToBoolean(e.Value).
        /// </summary>
        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUser.userid > 1)
                {
                    return;
                }
                if (e.Column.FieldName == "libelle")
                {
                    return;
                }
                var err = false;
                try
                {
                    // A row that is not a backgrlink throws here, and the inner catch then marks
                    // the cell invalid.
                    backgrlink rr = (backgrlink)e.Row;
                    if (e.Column.FieldName == "niveauid")
                    {
                        if (e.CellValue != null)
                        {
                            err = int.TryParse(Convert.ToString(e.Value), out _);
                            e.IsValid = err && Convert.ToInt32(e.Value) >= 0 && Convert.ToInt32(e.Value) < 3;
                            var niveau = Convert.ToInt32(e.Value);
                            rr.niveauid = niveau;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "caption")
                    {
                        if (e.Value != null)
                        {
                            err = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = err;
                            rr.caption = (e.Value.ToString());
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "isactif")
                    {
                        if (e.CellValue != null)
                        {
                            err = bool.TryParse(e.CellValue.ToString(), out _);
                            e.IsValid = err;
                            bool bb = Convert.ToBoolean(e.Value);
                            rr.isactif = bb;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    // Columns other than the three handled above leave e.IsValid as the grid
                    // passed it in. Only a valid cell reaches savegrlink.
                    if (e.IsValid)
                    {
                        savegrlink(rr);
                    }
                }
                catch (Exception)
                {
                    e.IsValid = false;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Insert-or-update of the user's row for one group, using its own context. For an existing
        /// row only accorde is changed, taken from rr.isactif. The other fields on rr reach the
        /// database only when a new row is created. Errors while saving are shown as a message, and
        /// errors outside that are swallowed.
        /// </summary>
        void savegrlink(backgrlink rr)
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        var df1 = context.userbackgrlinks.Where(x => x.userid == Myuserid && x.backgrlinkid == rr.backgrlinkid).FirstOrDefault();
                        if (df1 != null)
                        {
                            df1.accorde = rr.isactif;
                            // Setting the state to Modified makes EF Core write every column of
                            // the row, not just accorde.
                            context.userbackgrlinks.Attach(df1);
                            context.Entry(df1).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        }
                        else
                        {
                            // The new row takes its ordre from rr, which is the user's stored
                            // ordre when one was loaded and otherwise the value from the menu.
                            context.userbackgrlinks.Add(new userbackgrlink
                            {
                                userid = Myuserid,
                                backgrlinkid = rr.backgrlinkid,
                                libelle = rr.libelle,
                                caption = rr.caption,
                                description = rr.description,
                                ordre = rr.ordre,
                                accorde = rr.isactif
                            });
                        }

                        context.SaveChanges();
                    }
                    catch (Exception es) { DXMessageBox.Show(es.Message); }
                }
            }

            catch (Exception) { }
        }
       
        /// <summary>
        /// Same insert-or-update as savegrlink, but for one link's userbacklinks row. A new row
        /// also records the link's backgrlinkid, so loadlinkbygroupeid can find it by group.
        /// </summary>
        void savelink(backlink rr)
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        var df1 = context.userbacklinks.Where(x => x.userid == Myuserid && x.backlinkid == rr.backlinkid).FirstOrDefault();
                        if (df1 != null)
                        {
                            df1.accorde = rr.isactif;
                            context.userbacklinks.Attach(df1);
                            context.Entry(df1).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        }
                        else
                        {
                            context.userbacklinks.Add(new userbacklink
                            {
                                userid = Myuserid,
                                backgrlinkid = rr.backgrlinkid,
                                backlinkid = rr.backlinkid,
                                libelle = rr.libelle,
                                caption = rr.caption,
                                description = rr.description,
                                ordre = rr.ordre,
                                accorde = rr.isactif
                            });
                        }

                        context.SaveChanges();
                    }
                    catch (Exception es) { DXMessageBox.Show(es.Message); }
                }
            }

            catch (Exception) { }
        }


        private void TableView_ShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUser.userid > 1)
                {
                    return;
                }
            }
            catch (Exception) { }
        }

        private void TableView_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Does two separate things. First, if Myuserid has no userbackgrlinks rows, it seeds group
        /// and link rows in one transaction. Each accorde is the menu isactif, ANDed with isvisible
        /// from the userlinks row with the same libelle when one exists. Second, when Myuserid is
        /// the signed-in user, it rewrites isactif and caption on the shared DefaultMenu groups and
        /// links.
        /// </summary>
        void initlink()
        {
            try 
            {
                var dff = mycontext.userbackgrlinks.AsNoTracking().Where(x => x.userid == Myuserid);
                // Seeding depends only on group rows. A user who has any group row is never
                // seeded, even when that user has no userbacklinks rows.
                if(dff == null || !dff.Any())
                {
                    // This stays a query, so each FirstOrDefault in the loop below runs against
                    // the database through mycontext.
                    var lks = mycontext.userlinks.AsNoTracking().Where(x => x.userid == Myuserid && x.isgroupe == true);
                    using (var ctx = new departmentContext())
                    {
                        try
                        {
                            ctx.Database.BeginTransaction();
                            // Groups are renumbered by menu order, so menu ordre values 10, 20 and
                            // 30 become user ordre 1, 2 and 3.
                            var ordre = 1;
                            foreach (var gr in DevAVDbViewModel.DefaultMenu.Myinitgroupe.OrderBy(x => x.ordre))
                            {
                                var ii = lks.FirstOrDefault(x => x.libelle == gr.libelle);
                                if (ii!=null)
                                {
                                    // For example, an active menu group whose userlinks row has
                                    // isvisible false is seeded with accorde false.
                                    var isactifgr = gr.isactif && ii.isvisible;
                                    ctx.userbackgrlinks.Add(new userbackgrlink { backgrlinkid = gr.backgrlinkid, userid = Myuserid, libelle = gr.libelle, caption = gr.caption, description = gr.description, accorde = isactifgr, ordre = ordre });
                                }
                                else
                                {
                                    ctx.userbackgrlinks.Add(new userbackgrlink { backgrlinkid = gr.backgrlinkid, userid = Myuserid, libelle = gr.libelle, caption = gr.caption, description = gr.description, accorde = gr.isactif, ordre = ordre });
                                }
                                ordre ++;
                            }
                            
                            // Group rows are written first, but they still belong to the open
                            // transaction and only become permanent at the commit after the link
                            // rows.
                            ctx.SaveChanges();
                            // Link numbering restarts at 1 and then runs across all links in
                            // backlinks ordre rather than per group. The post-increment gives the
                            // first link 1.
                            ordre = 1;
                            // Every backlink with niveauid below 2 gets a row whether it is active
                            // or not; an inactive one is stored with accorde false.
                            var lks1 = ctx.backlinks.Where(x => x.niveauid < 2).OrderBy(x => x.ordre).ToList();
                            var lks2 = ctx.userlinks.Where(x => x.userid == Myuserid && x.isgroupe == false);
                            foreach (var lk in lks1)
                            {
                                var ii = lks2.FirstOrDefault(x => x.libelle == lk.libelle);
                                if (ii != null)
                                {
                                    var isactiflk = lk.isactif && ii.isvisible;
                                    ctx.userbacklinks.Add(new userbacklink { backlinkid = lk.backlinkid, backgrlinkid = lk.backgrlinkid, userid = Myuserid, libelle = lk.libelle, caption = lk.caption, description = lk.description, accorde =isactiflk, ordre =ordre++ });
                                }
                                else
                                {
                                    ctx.userbacklinks.Add(new userbacklink { backlinkid = lk.backlinkid, backgrlinkid = lk.backgrlinkid, userid = Myuserid, libelle = lk.libelle, caption = lk.caption, description = lk.description, accorde = lk.isactif, ordre = ordre++ });
                                }

                            }
                            ctx.SaveChanges();
                            ctx.Database.CommitTransaction();
                        }
                        catch (Exception) 
                        { 
                            // The rollback drops the group rows as well, so the user is left
                            // without rows and the next load tries seeding again. The exception is
                            // not shown.
                            ctx.Database.RollbackTransaction();
                        }
                    }
                }
                // When this user is the signed-in one, the shared default menu itself is changed to
                // match this user, so every screen reading DefaultMenu sees these flags.
                if (Myuserid != mydbinit.CurrentUser.userid)
                {
                    return;
                }
                var dff1 = mycontext.userbackgrlinks.AsNoTracking().Where(x => x.userid == Myuserid);
                // The group rows are materialized for in-memory lookup. The link query dff2 stays
                // a query, so each lookup at the link level hits the database.
                var df = new ObservableCollection<userbackgrlink>(dff1);
                var dff2 = mycontext.userbacklinks.AsNoTracking().Where(x => x.userid == Myuserid);
                var dlk = dff2.Any();
                var isactif = false;
                foreach (var ii in DevAVDbViewModel.DefaultMenu.Myinitgroupe)
                {
                    // Here Myuserid equals the signed-in id. User 1 keeps entries with niveauid up
                    // to 1, and any other user keeps only niveauid below 1. For example, an active
                    // group with niveauid 1 stays active for user 1 but becomes inactive for user
                    // 5.
                    if (Myuserid == 1)
                    {
                        isactif = ii.isactif && !(ii.niveauid > 1);
                    }
                    else
                    {
                        isactif = ii.isactif && ii.niveauid < 1;
                    }
                    // The level rule is applied before the stored row, so groups without a stored
                    // row still lose their flag when the level rule rejects them.
                    ii.isactif = isactif;
                    // Stored rows are matched by libelle, not by id. A match narrows isactif by
                    // accorde and replaces caption with the stored one.
                    var df2 = df.Where(x => x.libelle == ii.libelle).FirstOrDefault();
                    if (df2 != null)
                    {
                        ii.isactif = isactif && df2.accorde;
                        ii.caption = df2.caption;
                    }
                    // Links are re-evaluated only under groups that remain active; links of the
                    // other groups keep their current flags.
                    if (ii.isactif)
                    {
                        foreach (var lk in DevAVDbViewModel.DefaultMenu.Myinitlink.Where(x => x.backgrlinkid == ii.backgrlinkid))
                        {
                            if (Myuserid == 1)
                            {
                                isactif = lk.isactif && !(lk.niveauid > 1);
                            }
                            else
                            {
                                isactif = lk.isactif && lk.niveauid < 1;
                            }
                            lk.isactif = isactif;

                            var dgg = dff2.FirstOrDefault(x => x.libelle == lk.libelle);
                            if (dgg != null)
                            {
                                lk.isactif = isactif && dgg.accorde;
                                lk.caption = dgg.caption;
                            }
                        }
                    }

                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves nothing itself. For an existing entity it switches back to the first tab and
        /// rebuilds the groups grid from the stored grants.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    return;
                }
                if (!MyDataContext.IsNew())
                {
                    mytab.SelectedIndex = 0;
                    loadinfo(0);
                }
            }
            catch(Exception) { }
        }
        /// <summary>
        /// The group row selected in gridControl, or null when there is none; it decides which
        /// links gridControl2 shows.
        /// </summary>
        public backgrlink Mycurrentitem { get; set; }
        private void gridControl_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                {
                    // The as cast yields null for an item that is not a backgrlink, and
                    // loadlinkbygroupeid handles that null like no selection.
                    Mycurrentitem = gridControl.CurrentItem as backgrlink;
                    loadlinkbygroupeid(Mycurrentitem);
                }
                else
                {
                    Mycurrentitem = null;
                    loadlinkbygroupeid(null);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same rules as TableView_ValidateCell, applied to link rows of the selected group and
        /// saved through savelink.
        /// </summary>
        private void TableView2_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUser.userid > 1)
                {
                    return;
                }
                if (e.Column.FieldName == "libelle")
                {
                    return;
                }
                var err = false;
                try
                {
                    // A row that is not a backlink throws here and is marked invalid by the inner
                    // catch.
                    backlink rr = (backlink)e.Row;
                    if (e.Column.FieldName == "niveauid")
                    {
                        if (e.CellValue != null)
                        {
                            err = int.TryParse(Convert.ToString(e.Value), out _);
                            e.IsValid = err && Convert.ToInt32(e.Value) >= 0 && Convert.ToInt32(e.Value) < 3;
                            var niveau = Convert.ToInt32(e.Value);
                            rr.niveauid = niveau;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "caption")
                    {
                        if (e.Value != null)
                        {
                            err = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = err;
                            rr.caption = (e.Value.ToString());
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "isactif")
                    {
                        if (e.CellValue != null)
                        {
                            err = bool.TryParse(e.CellValue.ToString(), out _);
                            e.IsValid = err;
                            bool bb = Convert.ToBoolean(e.Value);
                            rr.isactif = bb;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.IsValid)
                    {
                        savelink(rr);
                    }
                }
                catch (Exception)
                {
                    e.IsValid = false;
                }
            }
            catch (Exception) { }
        }

        private void TableView2_ShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUser.userid > 1)
                {
                    return;
                }
            }
            catch (Exception) { }
        }

        private void TableView2_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {

        }
        /// <summary>
        /// Same validation for the all-links grid, which also saves through savelink, so it writes
        /// to the same userbacklinks rows as gridControl2.
        /// </summary>
        private void TableView3_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUser.userid > 1)
                {
                    return;
                }
                if (e.Column.FieldName == "libelle")
                {
                    return;
                }
                var err = false;
                try
                {
                    backlink rr = (backlink)e.Row;
                    if (e.Column.FieldName == "niveauid")
                    {
                        if (e.CellValue != null)
                        {
                            err = int.TryParse(Convert.ToString(e.Value), out _);
                            e.IsValid = err && Convert.ToInt32(e.Value) >= 0 && Convert.ToInt32(e.Value) < 3;
                            var niveau = Convert.ToInt32(e.Value);
                            rr.niveauid = niveau;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "caption")
                    {
                        if (e.Value != null)
                        {
                            err = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = err;
                            rr.caption = (e.Value.ToString());
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "isactif")
                    {
                        if (e.CellValue != null)
                        {
                            err = bool.TryParse(e.CellValue.ToString(), out _);
                            e.IsValid = err;
                            bool bb = Convert.ToBoolean(e.Value);
                            rr.isactif = bb;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.IsValid)
                    {
                        savelink(rr);
                    }
                }
                catch (Exception)
                {
                    e.IsValid = false;
                }
            }
            catch (Exception) { }
        }

        private void TableView3_ShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUser.userid > 1)
                {
                    return;
                }
            }
            catch (Exception) { }
        }

        private void TableView3_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each tab change rebuilds the list for the newly selected tab and reloads the userdroit
        /// view.
        /// </summary>
        private void mytab_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
                loadinfo(e.NewSelectedIndex);
            }
            catch (Exception) { }
        }

        private void gridControl_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The order of steps matters here. The view model must be read before anything else, and
        /// Myuserid must be set before initlink and loadinfo because every query filters on it.
        /// initlink must run before loadinfo so that seeded rows and the adjusted DefaultMenu are
        /// what the grids read.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext = (base.DataContext as userViewModel);
                if (MyDataContext == null)
                {
                    return;
                }
                // For signed-in ids above 1, the account fields are locked, matching the
                // ValidateCell handlers, which save nothing for those ids.
                if (mydbinit.CurrentUser.userid > 1)
                {
                    txtlogin.IsReadOnly = true;
                    txtremise.IsReadOnly = true;
                    lookagence.IsEnabled = false;
                    lookcommercial.IsEnabled = false;
                    lookuserrole.IsEnabled = false;
                    txtbloque.IsEnabled = false;
                }
                if (!MyDataContext.IsNew())
                {
                    Myuserid = MyDataContext.Entity.userid;
               
                       initlink();
                   
                    mytab.SelectedIndex = 0;
                    loadinfo(0);
                }
            }
            catch (Exception) { }
        }
    }
}
