using DevExpress.Mvvm;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static Galvalia.Ressources.Gestion_Parametre;
using static Syncfusion.XlsIO.ExcelParseOptions;
using TabItem = System.Windows.Controls.TabItem;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour historiqueproduitView.xaml
    /// </summary>
    public partial class historiqueproduitView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged, so WPF bindings can listen for property
        /// changes on this window.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public historiqueproduitView()
        {
            // Builds the controls from the XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
