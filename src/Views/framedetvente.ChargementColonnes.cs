/*
 * Applies a stored column layout to the sale-detail grid and opens a bulk-edit window for the
 * current line. loadcolumns reads the first master view found for libclassename and copies its
 * per-field visibility, caption and minimum width onto the grid's columns. It then numbers the
 * visible configured columns in stored order, starting just after the left-fixed ones.
 * editdetcolor only acts when the size/colour option is on and the current row is not a new row.
 * Both methods swallow every exception.
 */
#pragma warning disable CA1416 // Valider la compatibilit de plate-forme

using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Linq;
using System;
using System.Collections.Generic;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetvente.xaml
    /// </summary>
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {

        private void editdetcolor()
        {
            try
            {
                if (mydbinit.Istaillecouleur)
                {
                    if (!isnewrow())
                    {
                        var dr = griddet.CurrentItem;

                        if (dr != null)
                        {
                            var Logvente = (Detailvente)dr;
                            List<Detailvente> mylist;
                            // Gathers every line with the same product and colour label, including
                            // the current one. For example, three lines of one product in "rouge"
                            // are all passed to the window together.
                            mylist = Listedets.Where(x => x.produitid == Logvente.produitid && x.couleurlibelle == Logvente.couleurlibelle).ToList();
                            var produi = LookUpproduits.Where(x => x.produitid == Logvente.produitid).FirstOrDefault();
                            editmultiple mec = new editmultiple(Mydocumentdate, 2, Logvente.produitid.Value, Mydocumentid, false, true, Entity.siteid, null, 0, produi, true, new ObservableCollection<object>(mylist));
                            mec.Closed += Me_Closed;
                            mec.iseditcolor = true;

                            mydbinit.Showwindow(mec);

                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        private string libclassename { get; set; }
        private void loadcolumns()
        {
            try
            {
                var myview = mydbinit.GetListMasterview(libclassename, mycontext);
                if (myview == null)
                {
                    return;
                }
                if (!myview.Any())
                {
                    return;
                }


                // Only the first master view is used when several are returned.
                var MyViewid = myview.FirstOrDefault().masterviewid;

                // The query is deferred, so each Where below runs again against the context, once
                // per grid column and once for the ordering loop.
                var viewdet = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);
                // Reordered columns start after the left-fixed ones. With two left-fixed columns,
                // the first configured visible column gets index 2.
                var beginidx = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == FixedStyle.Left));
                var canshow = !mydbinit.verifdroitbyname("showinfoachat");
                foreach (var col in griddet.Columns)
                {
                    // canshow is true when the "showinfoachat" right check returns false. Fields
                    // containing "achat" or "marge" are then hidden and skip the stored settings.
                    if (canshow)
                    {
                        if (col.FieldName.Contains("achat") || col.FieldName.Contains("marge"))
                        {
                            col.Visible = false;
                            continue;
                        }
                    }
                    // Columns fixed to either side keep their own settings.
                    if (col.Fixed != FixedStyle.Left && col.Fixed != FixedStyle.Right)
                    {
                        var configcolonne = viewdet.Where(x => x.libelle == col.FieldName).FirstOrDefault();
                        if (configcolonne != null)
                        {
                            col.Visible = configcolonne.visible;
                            col.Header = configcolonne.caption;
                            col.MinWidth = configcolonne.minlargeur;
                        }
                    }

                }

                // Stored entries with no matching unfixed column are skipped without using an
                // index, so the remaining columns stay contiguous.
                foreach (var cc in viewdet.Where(x => x.visible).OrderBy(x => x.ordree))
                {
                    var col = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();
                    if (col != null)
                    {
                        col.Header = cc.caption;
                        col.VisibleIndex = beginidx;
                        col.ActualVisibleIndex = beginidx;
                        col.MinWidth = cc.minlargeur;
                        col.TabStop = cc.isfocusable;
                        col.ReadOnly = cc.isreadonly;
                        beginidx += 1;
                    }
                }

                griddet.RefreshData();

            }
            catch (Exception)
            {
            }
        }
    }
}
