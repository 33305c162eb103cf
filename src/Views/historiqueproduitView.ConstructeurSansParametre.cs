/*
 * Gives the window a parameterless constructor that only builds its interface from the XAML
 * markup.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TabItem = System.Windows.Controls.TabItem;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour historiqueproduitView.xaml
    /// </summary>
    public partial class historiqueproduitView : Window, INotifyPropertyChanged
    {

        public historiqueproduitView()
        {
            // InitializeComponent loads the XAML and connects its named elements, so code that
            // uses those elements must run after this call.
            InitializeComponent();
        }
    }
}
