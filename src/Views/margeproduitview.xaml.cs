/*
 * Hosts a user control that builds its view model with the argument 2 and sets it as the data
 * context. Once the control is loaded, it selects the combo box entry given by
 * mydbinit.Modecalculemarge. The other classes only hold properties and have no behaviour; the
 * daily and payment-mode ones store dateoperation as a DateTime, while the monthly ones and
 * cavente store it as a string.
 */
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour margeproduitView.xaml
    /// </summary>
    public partial class margeproduitView : UserControl
    {
        public margeproduitView()
        {
            try
            {
              
                var viewModel = new venterubriqueViewModel(2); // Initialiser le ViewModel pour le cas 2
                // The data context is set before InitializeComponent, so XAML bindings find the
                // view model as soon as they are created.
                this.DataContext=viewModel;
               
                InitializeComponent();
            
            }
            catch(Exception ex)
            {
                // An exception from the view model constructor or from InitializeComponent is
                // reported only through this message box.
                DXMessageBox.Show(ex.Message);
            }
        }
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                // The stored mode is used directly as an index, so it must match the order of the
                // combo box items. If reading or assigning it throws, the selection stays as it
                // was.
                comboBox1.SelectedIndex = mydbinit.Modecalculemarge;
              
            }
            catch(Exception ex)
            {
                return;
            }
        }
    }
    public class rapportjournalier
    {
        public decimal value { get; set; }
        public string typeop { get; set; }
        public string tab { get; set; }
        public long site { get; set; }
        public DateTime dateoperation { get; set; }
        public rapportjournalier() { }
      
    }
    public class reglementmode
    {
        public decimal value { get; set; }
        public String typeop { get; set; }
        public String tab { get; set; }
        public long site { get; set; }
        public DateTime dateoperation { get; set; }
        public long modereglementid { get; set; }
        public string libelle { get; set; }
        public reglementmode() { }

    }
    public class reglementmodemensuel
    {
        public decimal value { get; set; }
        public string typeop { get; set; }
        public string tab { get; set; }
        public long site { get; set; }
        /// <summary>
        /// The date is held as a string here rather than the DateTime used by reglementmode.
        /// </summary>
        public string dateoperation { get; set; }
        public long modereglementid { get; set; }
        public string libelle { get; set; }
        public reglementmodemensuel() { }

    }
    public class cavente
    {
        /// <summary>
        /// Every property is nullable, so readers must handle a missing client, zone, commercial or
        /// amount.
        /// </summary>
        public string? clientcode { get; set; }
        public string? nom { get; set; }
        public long? clientid { get; set; }
        public long? zoneclient { get; set; }
        public string? dateoperation { get; set; }
        public long? commercial { get; set; }
        public string? tab { get; set; }
        public string? typeop { get; set; }
        public decimal? value { get; set; }
        public cavente() { }
    }
    public class rapportmensuel
    {
        public decimal value { get; set; }
        public string typeop { get; set; }
        public string tab { get; set; }
        public long site { get; set; }
        public string dateoperation { get; set; }
       
        public rapportmensuel() { }

    }
}
