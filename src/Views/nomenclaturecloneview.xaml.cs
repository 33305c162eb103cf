/*
 * Code-behind for a user control that only builds its XAML-defined content and shows any
 * construction error in a standard message box.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour nomenclaturecloneView.xaml
    /// </summary>
    public partial class nomenclaturecloneView : UserControl
    {
        public nomenclaturecloneView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {

                // The exception goes no further than this message box.
                MessageBox.Show(e.Message.ToString());
            }
        }
    }



}
