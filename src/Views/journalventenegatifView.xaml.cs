/*
 * Code-behind for a view that only loads its XAML and shows any load failure in a message box,
 * plus mvtsproduits, a plain class of settable properties with no behavior.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.Windows.Tools.Controls;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Utils;

namespace Galvalia.Views
{
    public partial class journalventenegatifView : UserControl
    {
        public journalventenegatifView()
        {
            try
            {
                // InitializeComponent builds the controls declared in the XAML, and an exception
                // it raises is shown to the user instead of propagating.
                InitializeComponent();
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }

    /// <summary>
    /// A data holder whose values all come from whoever fills it; time is a string kept apart from
    /// the DateTime date, and docnumero is a decimal.
    /// </summary>
    public class mvtsproduits
    {
        public string produitcode { get; set; }
        public string reference { get; set; }
        public string produitlibelle { get; set; }
        public string couleurlibelle { get; set; }
        public string taillelibelle { get; set; }
        public decimal achat { get; set; }
        public decimal vente { get; set; }
        public decimal entrer { get; set; }
        public decimal sortie { get; set; }
        public decimal docnumero { get; set; }
        public DateTime date { get; set; }
        public string time { get; set; }
        public string intitule { get; set; }
        public int siteid { get; set; }
        public string sitelibelle { get; set; }
    }
}
