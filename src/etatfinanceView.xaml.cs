/*
 * Code-behind for a financial statement view that only loads its XAML layout; it exposes no
 * members of its own and handles no events here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using WinForms = System.Windows.Forms;

using Syncfusion.Windows.Tools.Controls;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Timers;
using System.Xml.Serialization;

using Syncfusion.XlsIO;
using Galvalia.Properties;
using DevExpress.Xpf.Core;
using FastReport;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour etatfinanceView.xaml
    /// </summary>
    public partial class etatfinanceView : System.Windows.Controls.UserControl
    {



        public etatfinanceView()
        {
            try
            {

                // If loading the markup throws, the exception is caught and discarded, so
                // construction still completes with whatever parts were loaded.
                InitializeComponent();

            }
            catch (Exception e)
            {

            }
        }


    }


   
}
