using DevExpress.Xpo.DB;
using Galvalia.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Syncfusion.Windows.Shared;
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using WpfGrid = Syncfusion.UI.Xaml.Grid.SfDataGrid;
using DevExpress.Data.Async.Helpers;
using DevExpress.Xpo;
using Object = System.Object;
using System.Xml.Serialization;
using System.Net.Http;
using System.Windows.Media.Effects;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour dispatchingView.xaml
    /// </summary>
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
    }

    #region ViewModel

    /// <summary>
    /// Holds one inventory difference row: a product, its variant (colour and size labels) and a
    /// site, with the quantity gap recorded for that combination.
    /// </summary>
    public class DonneesInventaire
    {
        public long produitid { get; set; }
        /// <summary>
        /// Kept alongside produitid so a row can identify the variant-level product as well as the
        /// base product.
        /// </summary>
        public long produit2id { get; set; }
        public string reference { get; set; }
        public string libelle { get; set; }
        public string couleurlibelle { get; set; }
        public string taillelibelle { get; set; }
        public string sitelibelle { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities and negative gaps keep their exact value.
        /// </summary>
        public decimal qteecart { get; set; }
    }
    #endregion
}
