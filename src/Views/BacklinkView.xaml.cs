/*
 * A window for viewing and editing groups (backgrlink) and links (backlink). The lists come from
 * in-memory collections on DevAVDbViewModel.DefaultMenu, and their isactif, niveauid and ordre
 * values are overlaid from the database rows whose libelle matches. Switching tabs calls loadinfo,
 * which fills Listegroupes for tab 0 and Listealllinks for any other tab. Moving the current row
 * in the group grid calls loadlinkbygroupeid, which fills Listelinks with that group's links. The
 * ValidateCell handlers check each cell edit, copy it onto the row object and, when it is valid,
 * write it back at once through savegrlink or savelink.
 */
using Galvalia.Services;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using SR = System.Reflection;
using DevExpress.Xpf.Core.ConditionalFormatting;
using System.Collections.ObjectModel;

namespace Galvalia.Views
{

    public partial class backlinkView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read goes through the
        /// property.
        /// </summary>
        protected departmentContext _context;
        /// <summary>
        /// The getter creates one context on first use and reuses it for every later read, so all
        /// untracked queries in this window share it. The save methods do not use it; they open
        /// their own.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return this._context ?? (this._context = new departmentContext());
            }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Checks for subscribers first, so raising a change with no listener does nothing. Each
        /// list setter passes its own property name so XAML bindings refresh.
        /// </summary>
        private void RaisePropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Because the window is its own DataContext, XAML bindings can reach Listegroupes,
        /// Listelinks and Listealllinks directly. If InitializeComponent throws, the exception is
        /// discarded and DataContext is never set.
        /// </summary>
        public backlinkView()
        {
            try
            {
                this.InitializeComponent();
                this.DataContext = this;
            }
            catch (Exception es)
            {

            }
        }
        private ObservableCollection<backlink> _Listelinks;
        /// <summary>
        /// Like the other list properties, the setter raises nothing when the same instance is
        /// assigned again. loadlinkbygroupeid always assigns a new collection here, so its updates
        /// are always announced.
        /// </summary>
        public ObservableCollection<backlink> Listelinks
        {
            get { return _Listelinks; }
            set { if (_Listelinks == value) return; _Listelinks = value; this.RaisePropertyChanged("Listelinks"); }
        }
        private ObservableCollection<backlink> _Listealllinks;
        /// <summary>
        /// Holds the links of every group. It is filled only when loadinfo runs with a tab index
        /// other than 0.
        /// </summary>
        public ObservableCollection<backlink> Listealllinks
        {
            get { return _Listealllinks; }
            set { if (_Listealllinks == value) return; _Listealllinks = value; this.RaisePropertyChanged("Listealllinks"); }
        }
        private ObservableCollection<backgrlink> _Listegroupes;
        /// <summary>
        /// loadinfo assigns whatever DefaultMenu.Myinitgroupe returns, not a copy. If the same
        /// instance comes back on a later load, the equality check skips the change notification.
        /// </summary>
        public ObservableCollection<backgrlink> Listegroupes
        {
            get { return _Listegroupes; }
            set { if (_Listegroupes == value) return; _Listegroupes = value; this.RaisePropertyChanged("Listegroupes"); }
        }
        /// <summary>
        /// Rebuilds Listelinks for one group and sets the group box header. A null group clears the
        /// list and resets the header to the plain label.
        /// </summary>
        private void loadlinkbygroupeid(backgrlink gr)
        {
            try
            {
                if (gr == null)
                {
                    this.Listelinks = new ObservableCollection<backlink>();
                    grboxlinks.Header = "Liens";
                    return;
                }
                // Database rows for the group are fetched without tracking, because they serve
                // only as the source of values for the overlay below.
                List<backlink> temp = this.mycontext.backlinks.AsNoTracking().Where(x =>x.backgrlinkid==gr.backgrlinkid).ToList();
                // The links come from DefaultMenu.Myinitlink, filtered to the same group id and
                // sorted by their current ordre before the database values are copied in.
                this.Listelinks = new ObservableCollection<backlink>((from r in DevAVDbViewModel.DefaultMenu.Myinitlink.Where(x => x.backgrlinkid == gr.backgrlinkid) orderby r.ordre select r).ToList());
                foreach (var ss in Listelinks)
                {
                    // Rows are matched by libelle, not by id. When several rows match, the first
                    // one wins, and a link with no matching row keeps its in-memory isactif,
                    // niveauid and ordre.
                    var rs = temp.Where(x=>x.libelle==ss.libelle).FirstOrDefault();
                    if (rs != null)
                    {
                        ss.isactif = rs.isactif;
                        ss.niveauid = rs.niveauid;
                        ss.ordre = rs.ordre;
                    }
                }
                // For example, a group whose caption is "Ventes" shows the header "Liens
                // Ventes".
                grboxlinks.Header = "Liens   "+gr.caption;
            }
            catch (Exception es)
            {

            }
        }
        /// <summary>
        /// Loads the list for the given tab. Index 0 loads the groups and any other index loads
        /// every link, and both paths overlay isactif, niveauid and ordre from database rows
        /// matched by libelle. Unlike the other methods, a failure here shows the full exception
        /// text in a message box.
        /// </summary>
        public void loadinfo(int indextab)
        {
            try
            {
                if (indextab == 0)
                {
                    this.Listegroupes = DevAVDbViewModel.DefaultMenu.Myinitgroupe;

                    // backgrlink.GetInfo is applied to the untracked group set before the results
                    // are turned into a list. The overlay uses whatever it returns.
                    List<backgrlink> temp = Galvalia.Model.backgrlink.GetInfo(this.mycontext.backgrlinks.AsNoTracking()).ToList();
                    foreach (var ss in Listegroupes)
                    {
                        // A match is by libelle, and the first one wins. A group with no database
                        // row keeps its in-memory values.
                        var rs = temp.Where(x => x.libelle == ss.libelle).FirstOrDefault();
                        if (rs != null)
                        {
                            ss.isactif = rs.isactif;
                            ss.niveauid = rs.niveauid;
                            ss.ordre = rs.ordre;
                        }
                    }

                }
                else
                {
                    var mygrp = DevAVDbViewModel.DefaultMenu.Myinitgroupe;
                    List<backlink> temp = this.mycontext.backlinks.AsNoTracking().ToList();
                    // Sorting by group id and then by ordre keeps each group's links together in
                    // their menu order.
                    this.Listealllinks = new ObservableCollection<backlink>((from r in DevAVDbViewModel.DefaultMenu.Myinitlink orderby r.backgrlinkid, r.ordre select r).ToList());
                    foreach(var ss in Listealllinks)
                    {
                        // captiongroupe comes from the first group with the same backgrlinkid. A
                        // link whose group is not found keeps the captiongroupe it already had.
                        var rs = mygrp.Where(x => x.backgrlinkid == ss.backgrlinkid).FirstOrDefault();
                        if (rs != null)
                            ss.captiongroupe = rs.caption;
                        // This lookup searches every database link, not just those of the link's
                        // group. Two links that share a libelle across groups both take their
                        // values from the first matching row.
                        var rs1 = temp.Where(x => x.libelle == ss.libelle).FirstOrDefault();
                        if (rs1 != null)
                        {
                            ss.isactif = rs1.isactif;
                            ss.niveauid = rs1.niveauid;
                            ss.ordre = rs1.ordre;
                        }
                    }
                }
            }
            catch (Exception es)
            {
                DXMessageBox.Show(es.ToString());
            }
        }

        /// <summary>
        /// Handles edits to group (backgrlink) rows. Each editable column is checked, the new value
        /// is copied onto the row object, and a valid edit is saved immediately through savegrlink.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // Edits to libelle return before any check or save, so they are never written to
                // the database.
                if (e.Column.FieldName == "libelle")
                    return;
                Boolean myres = false;
                try
                {
                    // If the row is not a backgrlink, this cast throws and the inner catch marks
                    // the cell invalid.
                    backgrlink rowobjet = (backgrlink)((GridRowValidationEventArgs)e).Row;
                    if (e.Column.FieldName == "niveauid")
                    {
                        if ((e.CellValue != null))
                        {
                            int ss = 0;
                            myres = Int32.TryParse(Convert.ToString(e.Value), out ss);
                            // Accepts only 0, 1 or 2: "2" passes, while "3" or "-1" fail. For
                            // "abc", TryParse fails, Convert.ToInt32 on the next line throws, and
                            // the inner catch marks the cell invalid.
                            e.IsValid = (((myres) && (ss >= 0)) && (ss < 3));
                            int niveauid = Convert.ToInt32(e.Value);
                            rowobjet.niveauid = niveauid;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.Column.FieldName == "caption")
                    {
                        if ((e.Value != null))
                        {
                            // Null or empty text is rejected. Any other text is accepted,
                            // including text made only of spaces.
                            myres = !(string.IsNullOrEmpty(e.Value.ToString()));
                            e.IsValid = myres;
                            rowobjet.caption = e.Value.ToString();
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.Column.FieldName == "isactif")
                    {
                        if ((e.CellValue != null))
                        {
                            bool pp = false;
                            // The check parses the text of CellValue, which passes for "True" or
                            // "false" in any letter case. The row then receives Convert.ToBoolean
                            // of e.Value.
                            myres = bool.TryParse(e.CellValue.ToString(), out pp);
                            e.IsValid = myres;
                            var isactif = Convert.ToBoolean(e.Value);
                            rowobjet.isactif = isactif;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    // Saving happens inside validation, so every accepted edit reaches the
                    // database without any separate save step.
                    if (e.IsValid)
                    {
                        this.savegrlink(rowobjet);
                    }

                }
                catch (Exception es)
                {
                    // Any exception while checking or copying, such as a failed cast or
                    // conversion, turns into a rejected cell instead of propagating to the grid.
                    e.IsValid = false;
                }
            }
            catch (Exception es)
            {

            }
        }
        /// <summary>
        /// Writes a group's isactif, caption and niveauid back to its database row, found by
        /// backgrlinkid; ordre and libelle are not copied. Each call opens and disposes its own
        /// context, separate from mycontext, and a failure inside is shown as its message.
        /// </summary>
        private void savegrlink(backgrlink rr)
        {
            try
            {
                using (departmentContext mycontext = new departmentContext())
                {
                    backgrlink newx;
                    try
                    {
                        // The row is loaded tracked by this short-lived context, and then its
                        // three fields are overwritten from the edited object.
                        newx = mycontext.backgrlinks.Where(x => x.backgrlinkid == rr.backgrlinkid).FirstOrDefault();
                        newx.isactif = rr.isactif;
                        newx.caption = rr.caption;
                        newx.niveauid = rr.niveauid;
                        mycontext.backgrlinks.Attach(newx);
                        // Marking the entry Modified makes SaveChanges update every mapped column
                        // of the row, not only the three that were copied.
                        mycontext.Entry(newx).State = EntityState.Modified;
                        mycontext.SaveChanges();
                    }
                    catch (Exception es)
                    {
                        DXMessageBox.Show(es.Message);
                    }
                }

            }
            catch (Exception es)
            {

            }
        }
        /// <summary>
        /// Does the same as savegrlink for a single link, finding its database row by backlinkid
        /// and copying isactif, caption and niveauid.
        /// </summary>
        private void savelink(backlink rr)
        {
            try
            {
                using (departmentContext mycontext = new departmentContext())
                {
                    backlink newx;
                    try
                    {
                        newx = mycontext.backlinks.Where(x => x.backlinkid == rr.backlinkid).FirstOrDefault();
                        newx.isactif = rr.isactif;
                        newx.caption = rr.caption;
                        newx.niveauid = rr.niveauid;
                        mycontext.backlinks.Attach(newx);
                        // Setting the state to Modified sends every mapped column of the link row
                        // in the UPDATE.
                        mycontext.Entry(newx).State = EntityState.Modified;
                        mycontext.SaveChanges();
                    }
                    catch (Exception es)
                    {
                        DXMessageBox.Show(es.Message);
                    }
                }

            }
            catch (Exception es)
            {

            }
        }

        /// <summary>
        /// Returns early for the libelle column and does nothing else in any case, so this handler
        /// never cancels an editor.
        /// </summary>
        private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "libelle")
                    return;
            }
            catch(Exception es)
            {

            }
        }

        /// <summary>
        /// Has no body; values are checked and saved in TableView_ValidateCell instead.
        /// </summary>
        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Has no body; edits are already saved as each cell passes validation.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// The group currently selected in the group grid. It is a plain auto-property with no
        /// change notification, so bindings to it do not refresh when it changes.
        /// </summary>
        public backgrlink Mycurrentitem { get; set; }
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (this.gridControl.CurrentItem != null)
                {
                    // The as cast leaves Mycurrentitem null when the current item is not a
                    // backgrlink, and loadlinkbygroupeid then clears the link list.
                    Mycurrentitem = this.gridControl.CurrentItem as Model.backgrlink;
                    this.loadlinkbygroupeid(Mycurrentitem);

                }
                else
                {
                    // With no current row, the link list is emptied and the header falls back to
                    // the plain label.
                    Mycurrentitem=null;
                    this.loadlinkbygroupeid(null);
                }
            }
            catch(Exception es)
            {

            }
        }

        /// <summary>
        /// Runs the same column checks as TableView_ValidateCell, but on link (backlink) rows, and
        /// saves valid edits through savelink.
        /// </summary>
        private void TableView2_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "libelle")
                    return;
                Boolean myres = false;
                try
                {
                    // A row that is not a backlink makes this cast throw, and the inner catch then
                    // rejects the cell.
                    backlink rowobjet = (backlink)((GridRowValidationEventArgs)e).Row;
                    if (e.Column.FieldName == "niveauid")
                    {
                        if ((e.CellValue != null))
                        {
                            int ss = 0;
                            myres = Int32.TryParse(Convert.ToString(e.Value), out ss);
                            // The same 0 to 2 range applies to links: "1" passes and "5" is
                            // rejected.
                            e.IsValid = (((myres) && (ss >= 0)) && (ss < 3));
                            int niveauid = Convert.ToInt32(e.Value);
                            rowobjet.niveauid = niveauid;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.Column.FieldName == "caption")
                    {
                        if ((e.Value != null))
                        {
                            myres = !(string.IsNullOrEmpty(e.Value.ToString()));
                            e.IsValid = myres;
                            rowobjet.caption = e.Value.ToString();
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.Column.FieldName == "isactif")
                    {
                        if ((e.CellValue != null))
                        {
                            bool pp = false;
                            myres = bool.TryParse(e.CellValue.ToString(), out pp);
                            e.IsValid = myres;
                            var isactif = Convert.ToBoolean(e.Value);
                            rowobjet.isactif = isactif;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    // A valid link edit is written immediately by savelink with its own context.
                    if (e.IsValid)
                    {
                        this.savelink(rowobjet);
                    }

                }
                catch (Exception es)
                {
                    e.IsValid = false;
                }
            }
            catch (Exception es)
            {

            }
        }

        /// <summary>
        /// Like TableView_ShowingEditor, it only returns early for libelle and never cancels an
        /// editor.
        /// </summary>
        private void TableView2_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "libelle")
                    return;
            }
            catch (Exception es)
            {

            }
        }

        /// <summary>
        /// Has no body; link edits are handled in TableView2_ValidateCell.
        /// </summary>
        private void TableView2_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Identical to TableView2_ValidateCell. Both handle backlink rows, apply the same column
        /// rules, and save through savelink.
        /// </summary>
        private void TableView3_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "libelle")
                    return;
                Boolean myres = false;
                try
                {
                    // A row of any other type makes this cast throw, and the inner catch then
                    // rejects the cell.
                    backlink rowobjet = (backlink)((GridRowValidationEventArgs)e).Row;
                    if (e.Column.FieldName == "niveauid")
                    {
                        if ((e.CellValue != null))
                        {
                            int ss = 0;
                            myres = Int32.TryParse(Convert.ToString(e.Value), out ss);
                            e.IsValid = (((myres) && (ss >= 0)) && (ss < 3));
                            int niveauid = Convert.ToInt32(e.Value);
                            rowobjet.niveauid = niveauid;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.Column.FieldName == "caption")
                    {
                        if ((e.Value != null))
                        {
                            myres = !(string.IsNullOrEmpty(e.Value.ToString()));
                            e.IsValid = myres;
                            rowobjet.caption = e.Value.ToString();
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.Column.FieldName == "isactif")
                    {
                        if ((e.CellValue != null))
                        {
                            bool pp = false;
                            myres = bool.TryParse(e.CellValue.ToString(), out pp);
                            e.IsValid = myres;
                            var isactif = Convert.ToBoolean(e.Value);
                            rowobjet.isactif = isactif;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.IsValid)
                    {
                        // Each accepted edit on this grid is saved immediately, as on the other
                        // link grid.
                        this.savelink(rowobjet);
                    }

                }
                catch (Exception es)
                {
                    e.IsValid = false;
                }
            }
            catch (Exception es)
            {

            }
        }

        /// <summary>
        /// Returns early for libelle and otherwise does nothing, so the editor opens normally.
        /// </summary>
        private void TableView3_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "libelle")
                    return;
            }
            catch (Exception es)
            {

            }
        }

        /// <summary>
        /// Has no body; link edits are handled in TableView3_ValidateCell.
        /// </summary>
        private void TableView3_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Passes the new tab index straight to loadinfo: 0 reloads the groups and any other index
        /// reloads the full link list. loadinfo shows its own errors, so this catch only covers the
        /// call itself.
        /// </summary>
        private void mytab_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                loadinfo(e.NewSelectedIndex);
            }
            catch(Exception es)
            {

            }
        }

        /// <summary>
        /// Has no body; the current row is followed through gridControl_CurrentItemChanged instead.
        /// </summary>
        private void gridControl_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
