/*
 * Reads a property of this row by name at run time, returning null when the name matches nothing
 * or reading fails.
 */
using DevExpress.Mvvm;
using System;
using System.Data;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        protected Nullable<long> _id;
        protected bool _isnewrow;
        protected Nullable<long> _produitid = default(Nullable<long>);

        public object GetValue(string propertyName)
        {
            try
            {
                // GetType gives the runtime type, so properties on subclasses are found; a null or
                // ambiguous name throws here and ends in null.
                var prop = this.GetType().GetProperty(propertyName);
                if (prop != null)
                    return prop.GetValue(this, null);
                else return null;
            }
            catch (Exception ex) { }
            return null;
        }

    }
}
