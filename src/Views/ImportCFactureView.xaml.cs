/*
 * Hosts a WPF user control and defines two selectable row models: TestData for a single line and
 * ParentTestData for a header that holds a collection of TestData lines. Both models implement
 * INotifyPropertyChanged, but only their selection flags raise change notifications. Their other
 * properties are plain auto-properties, so a binding reads them without being told of later
 * changes. Setting a header's IsSelected pushes the same value onto each line in DetData, so
 * selecting a header selects all of its lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ImportCFactureView.xaml
    /// </summary>
    public partial class importcfactureView : UserControl
    {
        public importcfactureView()
        {

            // Any exception while loading the markup is shown in a message box instead of
            // propagating, so construction still completes and the caller receives the control.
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
    /// One line of a document, carrying identifiers, codes, a date and decimal amounts; only
    /// IsSelected notifies listeners when it changes.
    /// </summary>
    public class TestData : INotifyPropertyChanged
    {
        
        public long id { get; set; }
        public long numero { get; set; }
        public long produitid { get; set; }
        public string? produitcode { get; set; }
        public string? reference { get; set; }
        public string? produitlibelle { get; set; }
        public long clientid { get; set; }
        public long fournisseurid { get; set; }
        public string? clientcode { get; set; }
        public string? fournisseurcode { get; set; }
        public string? raison { get; set; }
        public DateTime date { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        public decimal ht { get; set; }
        public decimal ttc { get; set; }
        public decimal qte { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal totalfodec { get; set; }
        public decimal totaldc { get; set; }
        public decimal totaltva { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }    
        public int taxefamilleid { get; set; }
        
        
        
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // When the new value equals the current one, both the assignment and the
                // notification are skipped, so setting the same value again raises no event.
                if (isSelected != value)
                    isSelected = value;
                else return;
                RaisePropertyChanged("IsSelected");
            }
        }

        private void RaisePropertyChanged(string fieldName)
        {
            // Returns early when nobody has subscribed, since invoking a null event would throw.
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>
    /// Header of a document with its own codes, dates and totals, holding its lines in DetData and
    /// a separate list of ids in DetDataid.
    /// </summary>
    public class ParentTestData : INotifyPropertyChanged
    {

        public long id { get; set; }
        public long numero { get; set; }
        public string? numerofacture { get; set; }
        public string? numerocommande { get; set; }
        public string? numeroexo { get; set; }
        public string? clientcode { get; set; }
        public string? clientadresse { get; set; }
        public string? clientmf { get; set; }
        public string? fournisseurcode { get; set; }
        public long fournisseurid { get; set; }
        public long clientid { get; set; }
        public string? raison { get; set; }
        public DateTime date { get; set; }
        public DateTime datecommande { get; set; }
        public DateTime dateexo { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal totalfodec { get; set; }
        public decimal totaldc { get; set; }
        public decimal totaltva { get; set; }
        public decimal totalttc { get; set; }
        public decimal droittimbre { get; set; }
        public ObservableCollection<TestData> DetData { get; set; }
        public List<long> DetDataid { get; set; }
        private bool isSelected;
        private bool _IsdetSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                    isSelected = value;
                else return;
                // The header notifies before the cascade, so listeners see the header change ahead
                // of its lines.
                RaisePropertyChanged("IsSelected");
                // DetData is not initialized here and may be null, in which case the cascade is
                // skipped. Each line's setter runs its own equality check. Example: switching the
                // header from false to true with lines [false, true] raises one event on the
                // header and one on the first line only.
                if (DetData != null)
                foreach (var item in this.DetData)
                {
                    item.IsSelected = value;
                }
            }
        }
        /// <summary>
        /// Independent flag: setting it changes neither IsSelected nor any line.
        /// </summary>
        public bool IsdetSelected
        {
            get { return _IsdetSelected; }
            set
            {
                if (_IsdetSelected != value)
                    _IsdetSelected = value;
                else return;
                RaisePropertyChanged("IsdetSelected");
            }
        }

        private void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
