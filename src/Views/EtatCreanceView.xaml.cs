/*
 * Code-behind for a user control that only builds its XAML-defined content. The constructor runs
 * InitializeComponent inside a try block whose catch is empty, so an exception while loading the
 * markup is dropped and the control is still returned, possibly only partly built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using FastReport;
using Window = System.Windows.Window;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;
using Galvalia.Views;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour EtatCreanceView.xaml
    /// </summary>
    public partial class EtatCreanceView : UserControl
    {
        public EtatCreanceView()
        {
            try
            {
            InitializeComponent();
            }
            catch (Exception ex)
            {


            }
        }
        private void BtnAfficher_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
