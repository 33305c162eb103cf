using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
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

        private void Window_Closed(object sender, EventArgs e)
        {

        }

    }
}
