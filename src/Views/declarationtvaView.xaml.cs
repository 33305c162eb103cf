/*
 * Code-behind for the declarationtva user control, plus two data-only classes in the same
 * namespace. The constructor loads the XAML layout and, if that throws, shows the exception
 * message in a message box instead of letting it propagate, so construction of the control still
 * completes.
 */
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour declarationtvaView.xaml
    /// </summary>
    public partial class declarationtvaView : UserControl
    {
        /// <summary>
        /// Any exception from InitializeComponent is caught here, so the control can be created
        /// with part or all of its XAML content missing, and the only sign is the message box.
        /// </summary>
        public declarationtvaView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }


    }






    /// <summary>
    /// Holds only auto-properties with no initializers, so every list, id and date member is null
    /// until a caller assigns it.
    /// </summary>
    public class filterproduit
    {
        public Nullable<long> produitid { get; set; }
        public string reference { get; set; }
        public System.Collections.Generic.List<int> familleid { get; set; }
        public System.Collections.Generic.List<int> sousfamilleid { get; set; }
        public System.Collections.Generic.List<Nullable<int>> category4id { get; set; }
        public System.Collections.Generic.List<Nullable<int>> categoryid { get; set; }
        public Nullable<long> fournisseurid { get; set; }
        public System.Collections.Generic.List<int> siteid { get; set; }

        public Nullable<System.DateTime> datedebut { get; set; }
        public Nullable<System.DateTime> datefin { get; set; }
    }


    /// <summary>
    /// A row of text labels and decimal amounts with no behaviour; every decimal reads 0 until it
    /// is set.
    /// </summary>
    public class etatstock
    {
        public string produit2code { get; set; }
        public string reference { get; set; }
        public string produitlibelle { get; set; }
        public string couleurlibelle { get; set; }
        public string taillelibelle { get; set; }
        public decimal pvttc { get; set; }
        public decimal valstk { get; set; }
        public decimal achat { get; set; }
        public decimal vente { get; set; }
        public decimal retourachat { get; set; }
        public decimal retourvente { get; set; }
        public decimal entrer { get; set; }
        public decimal sortie { get; set; }
        public decimal stock { get; set; }
        public string sitelibelle { get; set; }
    }

}
