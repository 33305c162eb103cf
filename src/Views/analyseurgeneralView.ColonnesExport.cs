/*
 * Configures the analysis grid from a stored view definition, opens an export window, toggles the
 * second indicator selector, and computes the percentage totals. Affectcolumns reads the master
 * view and its visible detail rows, sets the search panel, filter row, summary and resizing
 * options, and then adds one GridColumn per detail according to its type string. Totals whose
 * format ends in "%" are added as Custom summaries; for the fields pmargettc and pmargevttc these
 * are computed in gridControl_CustomSummary. That handler accumulates into the fields totvente,
 * totcout and totmarge, which both percentage calculations share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class analyseurgeneralView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds the grid for view viewid of classename; if no view is found, the grid is left
        /// as it was. Every exception is swallowed, so a failure partway through leaves the grid
        /// with whatever columns and settings were already applied.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                var partview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (partview != null)
                {
                    if (partview.allowfiltermulticolumn)
                        gridControl.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Always;
                    else
                        gridControl.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // Maps the stored position code: 0 gives Center, 1 gives Stretch, 2 gives
                    // Right, and any other value, such as 5, gives Left.
                    gridControl.View.SearchPanelHorizontalAlignment = partview.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center : partview.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch : (partview.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left);
                    (gridControl.View as TableView).ShowAutoFilterRow = (!partview.hidefilterrow);
                    (gridControl.View as TableView).ShowTotalSummary = partview.showsummary;
                    (gridControl.View as TableView).AllowResizing = partview.allowresizecolumn;
                    // Only visible details are used, in ascending ordree order; they are loaded
                    // without tracking, so the default width written into minlargeur below stays
                    // in memory and is not saved by the context.
                    var viewdetails = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    // Columns is replaced by an empty collection, and nothing in this method adds
                    // to it.
                    Columns = new ObservableCollection<Column>();
                    gridControl.Columns.Clear();
                    // Each flag is true when the right check for that name returns false; either
                    // flag hides the decimal columns below.
                    bool showinfoachat = !mydbinit.verifdroitbyname("showinfoachat");
                    bool showinfovente = !mydbinit.verifdroitbyname("showinfovente");
                    foreach (var col in viewdetails)
                    {
                        // A zero or negative minimum width becomes 100; MaxWidth is then
                        // maxlargeur only when it exceeds the minimum, so min 80 with max 50 pins
                        // the column at 80.
                        if (col.minlargeur <= 0)
                            col.minlargeur = 100;
                        // Integer columns filter by exact match on their displayed text.
                        if (col.coltype == "System.Int64")
                        {
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new TextEditSettings { HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default }
                            });
                        }
                        else
                        if (col.coltype == "System.Decimal")
                        {
                            // Decimal columns are skipped when either flag is set, unless the
                            // field name contains "qte" (case-sensitive): "qtevendue" is kept,
                            // "prixvente" is dropped.
                            if ((showinfoachat || showinfovente) && !col.libelle.Contains("qte"))
                                continue;
                            // Decimals filter on the underlying value and, with no stored format,
                            // show three decimals with space-separated thousands.
                            gridControl.Columns.Add(new GridColumn { FieldName = col.libelle, Header = col.caption, AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals, ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value, MinWidth = col.minlargeur > 0 ? col.minlargeur : 100, MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, Width = new GridColumnWidth(100, GridColumnUnitType.Star), ShowCriteriaInAutoFilterRow = true, AllowConditionalFormattingMenu = true, EditSettings = new SpinEditSettings { DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}" } });
                        }
                        else if (col.coltype == "System.Boolean")
                        {
                            // Booleans use a two-state check box, and a null value is shown as
                            // unchecked.
                            gridControl.Columns.Add(new GridColumn
                            {
                                FieldName = col.libelle,
                                Header = col.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                MinWidth = col.minlargeur > 0 ? col.minlargeur : 100,
                                MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur,
                                Width = new GridColumnWidth(100, GridColumnUnitType.Star),
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                EditSettings = new CheckEditSettings { IsThreeState = false, NullValue = false }
                            });

                        }
                        else if (col.coltype == "System.DateTime")
                        {
                            // No AutoFilterCriteria is set for dates, so the grid's default
                            // applies; the display falls back to day/month/year.
                            gridControl.Columns.Add(new GridColumn { FieldName = col.libelle, Header = col.caption, ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText, MinWidth = col.minlargeur > 0 ? col.minlargeur : 100, MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, Width = new GridColumnWidth(100, GridColumnUnitType.Star), ShowCriteriaInAutoFilterRow = true, AllowConditionalFormattingMenu = true, EditSettings = new DateEditSettings { DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy" } });
                        }
                        else
                        {
                            // Every other type filters by prefix, and its editor is capped at the
                            // same maximum width as the column.
                            gridControl.Columns.Add(new GridColumn { FieldName = col.libelle, Header = col.caption, AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith, ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText, MinWidth = col.minlargeur > 0 ? col.minlargeur : 100, MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, Width = new GridColumnWidth(100, GridColumnUnitType.Star), ShowCriteriaInAutoFilterRow = true, AllowConditionalFormattingMenu = true, EditSettings = new TextEditSettings { MaxWidth = col.maxlargeur > col.minlargeur ? col.maxlargeur : col.minlargeur, HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default } });

                        }
                    }
                    gridControl.RefreshData();
                    // Previous total items are cleared first, so calling this again does not stack
                    // summaries.
                    if (partview.showsummary)
                    {
                        if (gridControl.TotalSummary != null)
                            gridControl.TotalSummary.Clear();
                        // A row count is attached to the first detail that is not a total and
                        // shown as a plain number; with no such detail, no count appears.
                        var firstSummableDetail = viewdetails.Where(x => x.istotal == false).FirstOrDefault();
                        if (firstSummableDetail != null)
                            gridControl.TotalSummary.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = firstSummableDetail.libelle,
                                DisplayFormat = "{0}"
                            });
                        // Totals come from all visible details, including decimal fields that were
                        // skipped above.
                        foreach (var col in viewdetails.Where(x => x.istotal == true))
                        {
                            // A format ending in "%" marks a ratio that cannot be summed, so it
                            // becomes a Custom item filled in by gridControl_CustomSummary; all
                            // other totals are plain sums.
                            if (!string.IsNullOrEmpty(col.displayformat) && col.displayformat.EndsWith("%"))
                                gridControl.TotalSummary.Add(new GridSummaryItem
                                {
                                    SummaryType = DevExpress.Data.SummaryItemType.Custom,
                                    FieldName = col.libelle,
                                    DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}"
                                });
                            else
                                gridControl.TotalSummary.Add(new GridSummaryItem
                                {
                                    SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                    FieldName = col.libelle,
                                    DisplayFormat = !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}"
                                });
                        }


                    }
                    // Sorting is applied only when the view allows it and has sort entries; the
                    // existing sort is cleared so that entries are not appended to it.
                    if (partview.allowSorting)
                    {
                        var trie = partview.masterviewtrie;
                        if (trie != null)
                        {
                            gridControl.ClearSorting();
                            foreach (var item in trie.OrderBy(x => x.ordree))
                            {
                                // Only the exact text "Ascending" sorts ascending; any other
                                // value, including "ascending", sorts descending.
                                var ss = new GridSortInfo(item.libelle, item.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                gridControl.SortInfo.Add(ss);
                            }
                        }
                    }
                    if (gridControl.Columns.Count > 0)
                    {
                        // Pins the first column to the left so that it stays in view during
                        // horizontal scrolling.
                        gridControl.Columns[0].Fixed = FixedStyle.Left;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the export window with the visible columns' field names and headers; any failure
        /// is shown to the user in a message box.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win1 = new exportinfo("analyseurgeneral");
                var newgrid = gridControl;
                // Columns are read from the member named TableView, in its visible order, so
                // hidden columns are not offered for export.
                var metadata = TableView.VisibleColumns;
                var infotagher = new List<exportdata>();
                foreach (GridColumn t in metadata)
                {
                    infotagher.Add(new exportdata
                    {
                        colonne = t.FieldName,
                        libelle = t.Header.ToString(),
                    });
                }
                win1.gridControl2.ItemsSource = infotagher;
                // The window receives the live grid itself, which keeps its current filter, sort
                // and columns.
                win1.gridcontrolfinal = newgrid;
                // Opened non-modally, so this view stays usable while the export window is open.
                win1.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        private void comboindicateur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

        }

        private void comboindicateur_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // A null selection counts as indicator 1; a value that is not an indicateurstat
                // makes the cast yield null, and the resulting exception is swallowed, leaving
                // visibility unchanged.
                var myselected = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                // Indicators 1 and 6 show the second selector and its label; every other indicator
                // collapses both.
                if (myselected == 1 || myselected == 6)
                {
                    comboindicateur2.Visibility = System.Windows.Visibility.Visible;
                    lbgroupe.Visibility = System.Windows.Visibility.Visible;

                }
                else
                {
                    comboindicateur2.Visibility = System.Windows.Visibility.Collapsed;
                    lbgroupe.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// The grid calls this handler in three phases for each Custom item: Start, then Calculate
        /// once per row, then Finalize. The shared fields are reset at Start, so one item's sums
        /// never carry into the next.
        /// </summary>
        private void gridControl_CustomSummary(object sender, DevExpress.Data.CustomSummaryEventArgs e)
        {
            try
            {
                if (e.Item is GridSummaryItem gsi && (gsi).FieldName == "pmargettc")
                {
                    if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Start)
                    {
                        totvente = decimal.Zero;
                        totcout = decimal.Zero;
                        totmarge = decimal.Zero;
                    }
                    if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Calculate)
                    {
                        // Rows must be synthesevente; any other row type throws, the exception is
                        // swallowed, and that row adds nothing to the totals.
                        var row = (synthesevente)e.Row;
                        totvente += row.totalttcnet;
                        totcout += row.coutttc;
                        totmarge += row.margettc;
                    }
                    if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Finalize)
                    {
                        // Margin as a percentage of cost: margin 50 on cost 200 gives 25; a zero
                        // total cost gives 0 instead of dividing by zero.
                        e.TotalValue = totcout != 0 ? (totmarge / totcout) * 100 : 0;
                    }
                }
                else
                if (e.Item is GridSummaryItem gsi2 && (gsi2).FieldName == "pmargevttc")
                {
                    if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Start)
                    {
                        totvente = decimal.Zero;
                        totcout = decimal.Zero;
                        totmarge = decimal.Zero;
                    }
                    if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Calculate)
                    {
                        var row = (synthesevente)e.Row;
                        totvente += row.totalttcnet;
                        totcout += row.coutttc;
                        totmarge += row.margettc;
                    }
                    if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Finalize)
                    {
                        // Margin as a percentage of net sales: margin 50 on sales 250 gives 20;
                        // zero sales gives 0.
                        e.TotalValue = totvente != 0 ? (totmarge / totvente) * 100 : 0;
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
    }

}
