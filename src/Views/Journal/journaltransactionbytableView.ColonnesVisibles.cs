/*
 * Looks up the stored view entry for a class name, then returns that entry's visible column rows
 * sorted by their ordree value.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;

namespace Galvalia.Views.Journal
{
    public partial class journaltransactionbytableView : Window
    {
        private List<masterviewdet> getcolvisible(string classname)
        {
            var db = new departmentContext();
            try
            {
                var master = db.masterviews.Where(x => x.classename == classname).FirstOrDefault();
                // The master row's id links the detail rows, and only rows flagged visible are
                // kept.
                return db.masterviewdets.Where(x => x.masterviewid == master.masterviewid
                    && x.visible == true
                    ).OrderBy(x => x.ordree).ToList();
            }
            catch (Exception)
            {
                // Any exception in either query returns null rather than an empty list, so callers
                // must check for null.
                return null;
            }
        }
    }
}
