/*
 * Looks up the master view for a class name and returns its visible detail rows, sorted ascending
 * by their ordering field.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class journaltransactionsviewModel : ViewModelBase
    {
        private List<Galvalia.Model.masterviewdet> getcolvisible(string classname)
        {
            try
            {
                // When several master views share the class name, only the first match is used.
                var master = mycontext.masterviews.Where(x => x.classename == classname).FirstOrDefault();
                return mycontext.masterviewdets.Where(x => x.masterviewid == master.masterviewid && x.visible == true).OrderBy(x => x.ordree).ToList();
            }
            catch (Exception ex)
            {
                // Any exception from either query gives null rather than an empty list, so callers
                // must check for null.
                return null;
            }
        }

    }
}
