using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using Dapper;
using System.Windows;
using System.Windows.Threading;

namespace Galvalia.Views.Journal
{
    /// <summary>
    /// Interaction logic for journaltransactionbytableView.xaml
    /// </summary>
    public partial class journaltransactionbytableView : Window
    {
        /// <summary>
        /// One row of the journal grid, holding a field's value before and after a change to a
        /// record.
        /// </summary>
        public class newolditem
        {
            public string key { get; set; }
            public string libelle { get; set; }
            public string olddata { get; set; }
            public string newdata { get; set; }
            public string modeaction { get; set; }
            public bool visible { get; set; }
            /// <summary>
            /// Sort position of the row among the field rows shown in the journal.
            /// </summary>
            public int ordre {  get; set; }
        }

        /// <summary>
        /// The row added under a field that holds the id of another record (clientid, produitid,
        /// modereglementid, ...): that record's label before and after the change, read from the
        /// current data, so the journal shows who or what the id stands for. A deleted row gives
        /// only the old label, an inserted row only the new one. Fields that are not such an id,
        /// or whose record or label is not found, add nothing.
        /// </summary>
        public List<newolditem> addeditem(string action, newolditem item)
        {
            var lines = new List<newolditem>();
            try
            {
                if (item == null || item.key == null || item.key.Length <= 2 || !item.key.EndsWith("id")) return lines;
                var name = item.key.Substring(0, item.key.Length - 2);
                var entityType = mycontext.Model.GetEntityTypes().FirstOrDefault(t => t.ClrType.Name == name && t.FindPrimaryKey() != null
                    && t.FindPrimaryKey().Properties.Count == 1 && t.FindPrimaryKey().Properties[0].Name == item.key);
                if (entityType == null) return lines;
                var labelproperty = new[] { "libelle", "nom", name + "libelle", name + "name", "login", "designation" }
                    .Select(x => entityType.ClrType.GetProperty(x)).FirstOrDefault(x => x != null && x.PropertyType == typeof(string));
                if (labelproperty == null) return lines;
                var keytype = entityType.FindPrimaryKey().Properties[0].ClrType;
                keytype = Nullable.GetUnderlyingType(keytype) ?? keytype;
                Func<string, string> label = value =>
                {
                    if (string.IsNullOrEmpty(value)) return null;
                    var row = mycontext.Find(entityType.ClrType, Convert.ChangeType(value, keytype, System.Globalization.CultureInfo.InvariantCulture));
                    return row == null ? null : (string)labelproperty.GetValue(row);
                };
                lines.Add(new newolditem
                {
                    key = name,
                    libelle = name,
                    olddata = action == "I" ? "" : label(item.olddata),
                    newdata = action == "D" ? "" : label(item.newdata),
                    modeaction = action,
                    visible = item.visible
                });
            }
            catch (Exception)
            {
            }
            return lines;
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

    }
}
