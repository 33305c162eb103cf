/*
 * Configures and drives a client-statement grid screen. Affectcolumns reads a stored view
 * definition and uses it to build the columns, total summaries, sort order and search and filter
 * options of gridControl0, with one column for each visible detail row. The click handlers open
 * the view-definition editor tab, close this screen's tab, print, and open a statement on
 * double-click through showreleve. The automatic allocation handler walks the clients that have
 * unallocated payments. For each one, in its own database transaction, it splits every payment
 * across that client's open invoices from oldest to newest by writing creglementdet lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static Galvalia.mydbinit;
using System.Windows.Media.Media3D;
using Syncfusion.Windows.Controls.Input;
using MimeKit;
using MailKit.Net.Smtp;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for releveclientmultipleView.xaml
    /// </summary>
    public partial class releveclientmultipleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds columns on gridControl0 from the view definition found for classename and viewid,
        /// and does nothing when no definition is found. Columns are appended to those the grid
        /// already holds, in the ordree order of the visible detail rows. Any exception is caught
        /// and discarded, so a failure part-way leaves the grid with only the columns and settings
        /// applied before it.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid,string classename)
        {
            try
            {
                var master = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (master != null)
                {
                    this.gridControl0.View.ShowSearchPanelMode = master.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // Position code 0 centres the search panel, 1 stretches it, 2 right-aligns it,
                    // and any other value, including negatives, left-aligns it.
                    this.gridControl0.View.SearchPanelHorizontalAlignment = (master.filtermulticolumnposition == 0) ? HorizontalAlignment.Center :
                        (master.filtermulticolumnposition == 1) ? HorizontalAlignment.Stretch :
                        (master.filtermulticolumnposition == 2) ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (this.gridControl0.View as TableView).ShowAutoFilterRow = !master.hidefilterrow;
                    this.gridControl0.View.ShowTotalSummary = master.showsummary;
                    (this.gridControl0.View as TableView).AllowResizing = master.allowresizecolumn;
                    var showcrit = master.showcriteria;
                    // Only visible detail rows are read, without change tracking, so the width
                    // defaults written on them below stay in memory and are never saved back to
                    // the database.
                    var detailsmaster = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    var mycol = new ObservableCollection<Column>();
                    var mycol2 = new List<Column>();
                    // The bound Columns collection is replaced by an empty one before the loop,
                    // while the grid columns themselves are added straight to gridControl0.
                    Columns = new ObservableCollection<Column>();
                    foreach (var mydet in detailsmaster)
                    {

                        // A missing or non-positive minimum width becomes 100 before the column is
                        // built. Because of this, the MinWidth fallbacks below never trigger, and
                        // MaxWidth is compared against 100 rather than 0.
                        if (mydet.minlargeur <= 0)
                        {
                            mydet.minlargeur = 100;
                        }
                        // The column kind is chosen by the stored CLR type name: Int64, Decimal,
                        // Boolean and DateTime get dedicated editors and filters, and any other
                        // name falls through to a text column. Every branch uses a star width of
                        // 100, so visible columns share the width equally within their limits.
                        // MaxWidth is the larger of the two stored widths, so a minimum of 120 and
                        // a maximum of 80 give MaxWidth 120.
                        if (mydet.coltype == "System.Int64")
                        {
                            // Whole numbers filter by exact match on their displayed text and are
                            // shown left-aligned like text.
                            this.gridControl0.Columns.Add(new GridColumn
                            {
                                FieldName = mydet.libelle,
                                Header = mydet.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = mydet.minlargeur > 0 ? mydet.minlargeur : 100,
                                MaxWidth = (mydet.maxlargeur > mydet.minlargeur) ? mydet.maxlargeur : mydet.minlargeur,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new TextEditSettings { HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left }
                            });
                        }
                        else if (mydet.coltype == "System.Decimal")
                        {
                            // Decimals filter on the underlying value rather than the text and use
                            // a spin editor. Without a stored display format they show three
                            // decimals with grouped thousands.
                            this.gridControl0.Columns.Add(new GridColumn
                            {
                                FieldName = mydet.libelle,
                                Header = mydet.caption,
                                MinWidth = mydet.minlargeur > 0 ? mydet.minlargeur : 100,
                                MaxWidth = (mydet.maxlargeur > mydet.minlargeur) ? mydet.maxlargeur : mydet.minlargeur,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new SpinEditSettings { DisplayFormat = !string.IsNullOrEmpty(mydet.displayformat) ? mydet.displayformat : "{0:### ### ##0.000}" }
                            });
                        }
                        else if (mydet.coltype == "System.Boolean")
                        {
                            // A two-state check box, so a null value is shown as unchecked.
                            this.gridControl0.Columns.Add(new GridColumn
                            {
                                FieldName = mydet.libelle,
                                Header = mydet.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                MinWidth = mydet.minlargeur > 0 ? mydet.minlargeur : 100,
                                MaxWidth = (mydet.maxlargeur > mydet.minlargeur) ? mydet.maxlargeur : mydet.minlargeur,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new CheckEditSettings { IsThreeState = false,NullValue=false }

                            });
                        }
                        else if (mydet.coltype == "System.DateTime")
                        {


                            // Dates filter on their displayed text and default to day/month/year
                            // display when no format is stored. No auto-filter clause is set here,
                            // so the grid's default applies.
                            this.gridControl0.Columns.Add(new GridColumn
                            {
                                FieldName = mydet.libelle,
                                Header = mydet.caption,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = mydet.minlargeur > 0 ? mydet.minlargeur : 100,
                                MaxWidth = (mydet.maxlargeur > mydet.minlargeur) ? mydet.maxlargeur : mydet.minlargeur,
                                EditSettings = new DateEditSettings { DisplayFormat = !string.IsNullOrEmpty(mydet.displayformat) ? mydet.displayformat : "dd/MM/yyyy" },
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                            });
                        }
                        else
                        {
                            // Any other type becomes a text column whose auto-filter row matches
                            // with Like, and the editor itself is capped at the same maximum width
                            // as the column.
                            this.gridControl0.Columns.Add(new GridColumn
                            {
                                FieldName = mydet.libelle,

                                Header = mydet.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Like,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = mydet.minlargeur > 0 ? mydet.minlargeur : 100,
                                MaxWidth = (mydet.maxlargeur > mydet.minlargeur) ? mydet.maxlargeur : mydet.minlargeur,
                                Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new TextEditSettings { MaxWidth = (mydet.maxlargeur > mydet.minlargeur) ? mydet.maxlargeur : mydet.minlargeur, HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left },
                            });


                        }
                    }
                    // Refreshing after all columns exist shows the bound rows against the new
                    // column set.
                    gridControl0.RefreshData();
                    if (master.showsummary)
                    {
                        // The count summary sits under the first visible non-total column in
                        // ordree order. If every visible column is a total, no count is added.
                        var tete = detailsmaster.Where(x => x.istotal == false).FirstOrDefault();
                        if (tete != null)
                        {
                            this.gridControl0.TotalSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Count, FieldName = tete.libelle, DisplayFormat = "{0}" });
                        }
                        // Each total column gets a sum, using its own display format or the same
                        // three-decimal default as decimal columns.
                        foreach (var item in detailsmaster.Where(x => x.istotal == true))
                        {
                            this.gridControl0.TotalSummary.Add(new GridSummaryItem { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = item.libelle, DisplayFormat = !string.IsNullOrEmpty(item.displayformat) ? item.displayformat : "{0:### ### ##0.000}" });
                        }
                    }




                    // Stored sorting applies only when the definition allows sorting and has a
                    // sort list. Existing sorts are cleared first, so the stored list replaces
                    // them instead of extending them.
                    if (master.allowSorting)
                    {
                        var mysort = master.masterviewtrie;
                        if (mysort != null)
                        {
                            this.gridControl0.ClearSorting();
                            foreach (var mycolumn in mysort.OrderBy(x => x.ordree))
                            {
                                // Only the exact string "Ascending" sorts ascending; any other
                                // value, including null or a different casing, sorts descending.
                                GridSortInfo sortColumn1 = new GridSortInfo(mycolumn.libelle, mycolumn.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);


                                this.gridControl0.SortInfo.Add(sortColumn1);
                            }
                        }
                    }
                    // The grid's first column is pinned to the left so it stays visible during
                    // horizontal scrolling.
                    if (this.gridControl0.Columns.Count > 0)
                    {
                        this.gridControl0.Columns[0].Fixed = FixedStyle.Left;
                    }

                }
            }
            catch (Exception vErr)
            {

            }
        }

        /// <summary>
        /// Opens the view-definition editor for this screen in a new tab. Its view model receives
        /// this control as parent, the fixed id names the tab, and errors are discarded.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string uniqueId = "EditMasterreleveclientmultipleView";

                var ctx = Galvalia.ViewModels.detailMasterViewModel.Create(null, "releveclientmultipleView", uniqueId);
                ctx.ParentViewModel = this;
                var tabItem = new Galvalia.TabItem(new Views.EditMasterView(null) { DataContext = ctx }, "MasterViewreleveclient", uniqueId, null);
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(tabItem);
            }
            catch (Exception vErr)
            {

            }
        }

        private void gridControl0_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The automatic allocation button is shown only when isroot is set. Hidden rather than
        /// Collapsed keeps its space in the layout.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btaffect.Visibility = (Galvalia.mydbinit.isroot) ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Closes this screen by removing the menu entry registered under the id
        /// "releveclientmultipleView"; errors are discarded.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("releveclientmultipleView");

            }
            catch (Exception vErr)
            {

            }
        }

        /// <summary>
        /// Double-clicking the grid calls showreleve, and any error it throws is discarded.
        /// </summary>
        private void gridControl0_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                showreleve();
            }
            catch (Exception vErr)
            {

            }
        }

        /// <summary>
        /// Allocates open payments to open invoices after a yes/no confirmation. Nothing is done on
        /// "No". Errors are not reported; they only close the progress dialog.
        /// </summary>
        private void baffect_Click(object sender, RoutedEventArgs e)
        {
            ProgressDialog? p = null;
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous Continuer affectation Automatique ?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {


                    // Candidate clients have a positive diff1 and a positive unallocated amount,
                    // read without tracking from the shared context.
                    var _clients = mycontext.verifsoldeclt.AsNoTracking().Where(x => x.diff1 > 0 && x.nonaffecte > 0).ToList();
                    p = new ProgressDialog();
                    // The progress range is ten units per client and advances by ten per client.
                    // With 3 clients, for example, it shows 10, 20 and 30 out of a maximum of 30.
                    p.SetProgressProprity(1, _clients.Count * 10);
                    p.Show();
                    int i = 0;
                    foreach (var clt in _clients)
                    {
                        i = i + 1;
                        p.UpdateProgress(i * 10);
                        // Candidate payments have more than 0.0001 left to allocate and a zero
                        // montantav. A client with none is skipped without opening a context.
                        var _creglement = mycontext.vcreglementgraffect.AsNoTracking().Where(x => x.clientid == clt.clientid && x.diff > 0.0001m && x.montantav == 0).ToList();
                        if(_creglement != null && _creglement.Any())
                        {
                            // Each client gets its own context and transaction, so a failure
                            // discards only that client's allocation lines while earlier clients
                            // stay committed.
                            using (var mycontexty=new Galvalia.Model.departmentContext())
                            {
                                try
                                {
                                    mycontexty.Database.BeginTransaction();
                                    foreach (var creg in _creglement)
                                    {
                                        var diff = creg.diff;
                                        // Open invoices are re-queried inside the transaction for
                                        // every payment, after the previous payment's lines were
                                        // saved. They are ordered by oldest document date, with
                                        // the document number breaking ties.
                                        var _facture = mycontexty.vcfacturegraffect.Where(x => x.clientid == clt.clientid && x.resteapayer > 0.0001m).OrderBy(x => x.documentdate).ThenBy(x => x.documentnumero).ToList();
                                        foreach (var fac in _facture)
                                        {
                                             decimal aaffecter= 0;
                                            // The payment's remainder fills each invoice in turn.
                                            // For example, a remainder of 500 against invoices
                                            // owing 300 and 400 writes 300 to the first, leaves
                                            // 200, writes 200 to the second and stops at 0.
                                            if (fac.resteapayer >= diff)
                                            {
                                                aaffecter = diff;
                                                diff = diff - aaffecter;
                                            }
                                            else
                                            {
                                                aaffecter = fac.resteapayer;
                                                diff = diff - aaffecter;
                                            }
                                            // Each written line records the client, payment,
                                            // invoice and amount with typeid 0.
                                            if (aaffecter > 0 && fac.resteapayer >= aaffecter)
                                            {
                                                mycontexty.creglementdets.Add(new Galvalia.Model.creglementdet { clientid = clt.clientid, creglementid = creg.creglementid, documentid = fac.documentid, montant = aaffecter,typeid=0});
                                            }
                                            // Stops once the payment is used up. If the invoices
                                            // run out first, the leftover stays unallocated.
                                            if (diff <= 0)
                                            {
                                                break;
                                            }
                                        }
                                        // Saving after each payment puts its lines in the database
                                        // inside the transaction before the next payment's invoice
                                        // query runs.
                                        mycontexty.SaveChanges();
                                    }
                                    mycontexty.SaveChanges();
                                    // Commits only after every payment of this client has been
                                    // processed.
                                    mycontexty.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    // Rolling back discards every line written for this client.
                                    // The exception is not rethrown, and the progress dialog is
                                    // closed.
                                    mycontexty.Database.RollbackTransaction();
                                    if (p != null)
                                    {
                                        p.Close();
                                    }
                                }
                            }
                          

                        }
                        


                    }
                    // Closes the progress dialog once every client has been processed.
                    if (p != null)
                    {
                        p.Close();
                    }
                }
            }
            catch (Exception vErr)
            {
                // Any failure outside a client transaction, including in the confirmation or the
                // client query, only closes the progress dialog if it was opened.
                if (p != null)
                {
                    p.Close();
                }
            }
        }

        /// <summary>
        /// Passes "4" to MyPrint, and any error from printing is discarded.
        /// </summary>
        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint("4");
            }
            catch (Exception vErr)
            {

            }
        }
    }
}
