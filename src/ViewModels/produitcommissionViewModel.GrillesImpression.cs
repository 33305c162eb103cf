/*
 * Part of a view model that keeps two grid controls handed over by the view, sets up a grid's
 * search panel, filter row, totals, sorting and frozen column from a stored view definition read
 * through mycontext, and sends the visible rows of one grid to a report with period, employee and
 * client headings. loadgrid and loadgrid2 must have run before MyPrint, which reads mygrid or
 * mygrid2 depending on Myselectedindex. MyClose disposes mycontext, so Affectcolumns, which
 * queries it, has to be called before that.
 */
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using FastReport;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class produitcommissionViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Keeps only the first grid passed in; later calls leave mygrid unchanged. An argument
        /// that is not a GridControl makes the cast throw, and the message is shown.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null && mygrid == null)
                {
                    mygrid = (GridControl)obj;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same capture for the second grid, which MyPrint uses when Myselectedindex is above zero.
        /// </summary>
        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (obj != null && mygrid2 == null)
                {
                    mygrid2 = (GridControl)obj;
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Filled by Affectcolumns from the visible detail rows and replaced as a whole on each
        /// call.
        /// </summary>
        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// Changes nothing when GetMasterview returns null; any exception inside is caught and
        /// dropped without a message.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {
                masterview mymasterview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (mymasterview != null)
                {

                    griddata.View.ShowSearchPanelMode = (mymasterview.allowfiltermulticolumn == true ? DevExpress.Xpf.Grid.ShowSearchPanelMode.HotKey : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never);
                    // Position code 0 gives Center, 1 Stretch, 2 Right, and any other value Left.
                    griddata.View.SearchPanelHorizontalAlignment = mymasterview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : mymasterview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : mymasterview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (griddata.View as TableView).ShowAutoFilterRow = !mymasterview.hidefilterrow;
                    (griddata.View as TableView).ShowTotalSummary = mymasterview.showsummary;
                    var showcriteria = mymasterview.showcriteria;
                    // Only visible detail rows of this view, ordered by ordree, so column order
                    // follows ordree; AsNoTracking keeps these read-only rows out of the context's
                    // change tracker.
                    var gg = mycontext.masterviewdets
                        .AsNoTracking()
                        .Where(x => x.masterviewid == viewid && x.visible == true)
                        .OrderBy(x => x.ordree).ToList();

                    List<Column> colonnes = new List<Column>();
                    foreach (var i in gg)
                    {
                        // coltype is matched against exact .NET type names, so a value such as
                        // "System.Int32" falls through to the String branch.
                        if (i.coltype == "System.Int64")
                        {
                            colonnes.Add(new Column(i.libelle, i.caption, FieldTypes.Int, i.displayformat,
                                i.largeur, i.minlargeur, i.maxlargeur, i.istotal, showcriteria));
                        }
                        else if (i.coltype == "System.Decimal")
                        {
                            // A null or empty displayformat falls back to a three-decimal grouped
                            // number format.
                            colonnes.Add(new Column(i.libelle, i.caption, FieldTypes.Decimal, !string.IsNullOrEmpty(i.displayformat) ? i.displayformat : "{0:### ### ##0.000}",
                                i.largeur, i.minlargeur, i.maxlargeur, i.istotal, showcriteria));
                        }
                        else if (i.coltype == "System.Boolean")
                        {
                            // Boolean columns never get a total or criteria, whatever istotal and
                            // showcriteria say.
                            colonnes.Add(new Column(i.libelle, i.caption, FieldTypes.Bool, i.displayformat,
                                 i.largeur, i.minlargeur, i.maxlargeur, false, false));
                        }
                        else if (i.coltype == "System.DateTime")
                        {
                            // Date columns never get a total; an empty format falls back to
                            // dd/MM/yyyy.
                            colonnes.Add(new Column(i.libelle, i.caption, FieldTypes.Date, !string.IsNullOrEmpty(i.displayformat) ? i.displayformat : "dd/MM/yyyy",
                                 i.largeur, i.minlargeur, i.maxlargeur, false, showcriteria));
                        }
                        else
                        {
                            colonnes.Add(new Column(i.libelle, i.caption, FieldTypes.String, i.displayformat,
                                  i.largeur, i.minlargeur, i.maxlargeur, i.istotal, showcriteria));
                        }

                    }
                    this.Columns = colonnes;
                    if (mymasterview.showsummary == true)
                    {
                        // The count goes on the first non-total column: for columns A (total), B,
                        // C (total), B gets the count and A and C get sums shown with their Mask.
                        // If every column is a total, no count item is added.
                        var firstnoresult = colonnes.Where(x => x.Istotal == false).FirstOrDefault();
                        if (firstnoresult != null)
                        {
                            var groupItem1 = new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = firstnoresult.FieldName,
                                DisplayFormat = "{0}"
                            };
                            // Items are added to the grid's existing TotalSummary collection,
                            // which is not cleared first.
                            griddata.TotalSummary.Add(groupItem1);
                        }

                        foreach (var i in colonnes.Where(x => x.Istotal == true))
                        {
                            var groupItem2 = new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = i.FieldName,
                                DisplayFormat = i.Mask
                            };
                            griddata.TotalSummary.Add(groupItem2);
                        }
                    }
                    if (mymasterview.allowSorting)
                    {
                        var listsorting = mymasterview.masterviewtrie;
                        if (listsorting != null)
                        {
                            // Existing sorting is cleared only when the view has a sort list.
                            griddata.ClearSorting();
                            foreach (var mesorting in listsorting.OrderBy(x => x.ordree))
                            {
                                // Any tritype other than exactly "Ascending" sorts descending.
                                var criteria = new GridSortInfo(mesorting.libelle,
                                     ((mesorting.tritype == "Ascending") ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending));
                                griddata.SortInfo.Add(criteria);
                            }
                        }

                    }
                    // Uses the grid's own Columns collection, not the Columns property, to freeze
                    // the first column on the left.
                    if (griddata.Columns.Count > 0)
                    {
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }




        #endregion

        #region Commands
        [Command]
        public void MyPrint()
        {
            try
            {
                string param = "";
                var ds = new MyMasterObjectSource();
                List<journalproduit> selectedrows;
                // An index of zero or below prints the first grid, anything higher the second;
                // items that are not journalproduit become null through the as cast.
                if (this.Myselectedindex <= 0)
                {
                    selectedrows = (mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as journalproduit).ToList();

                }
                else
                {
                    selectedrows = (mygrid2.VisibleItems as ObservableCollection<object>).Select(x => x as journalproduit).ToList();
                }
                var myjournalproduit = new ObservableCollection<journalproduit>(selectedrows);
                // With datedebut set and datefin null the text reads "Periode DU : " plus the
                // culture's short date, then " AU : " plus the dotted placeholder.
                if (datedebut != null)
                    param += "Periode DU : " + ((DateTime)datedebut).ToShortDateString();
                else
                    param += "Periode DU : " + ".................";

                if (datefin != null)
                    param += " AU : " + ((DateTime)datefin).ToShortDateString();
                else
                    param += " AU : " + ".................";

                ds.journalproduits = myjournalproduit;
                var myempl = new ObservableCollection<employee>();
                // The employee list holds the selected employee or stays empty; the commercial
                // heading is written only in this case.
                if (Selectedemployee != null)
                {
                    myempl.Add(Selectedemployee);
                    ds.paramstring2 = "Commercial : " + Selectedemployee.name;
                }
                if (Selectedclient != null)
                {
                    // Appended to whatever paramstring2 already holds, so with no employee
                    // selected the heading starts with the two spaces and the client name.
                    ds.paramstring2 += "  Client : " + Selectedclient.nom;
                }
                ds.employees = myempl;
                ds.paramstring = param;
                // The data source goes to mycalcul under the report name "produitcommission".
                mycalcul.ShowReport(ds, "produitcommission");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // Removes the menu entry for this view and then disposes the context; exceptions
                // here are caught and ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid("produitcommissionView");
                mycontext.Dispose();

            }
            catch (Exception ex)
            {
            }
        }


        #endregion


    }
}
