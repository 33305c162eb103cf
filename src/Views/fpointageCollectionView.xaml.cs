/*
 * Code-behind for a user control that only builds its XAML content. An exception raised while
 * InitializeComponent loads the markup is caught and dropped, and the control is still
 * constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia;
using Galvalia.Model;
using Galvalia.ViewModels;
using UserControl = System.Windows.Controls.UserControl;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fpointageCollectionView.xaml
    /// </summary>
    public partial class fpointageCollectionView : UserControl
    {
        public fpointageCollectionView()
        {
            try
            {
            InitializeComponent();
            }
            catch (Exception ex)
            {


            }

        }
    }
}
