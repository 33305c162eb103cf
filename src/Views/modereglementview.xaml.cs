/*
 * After InitializeComponent loads the markup, prodprintGrid's search helper is replaced by a
 * SearchHelperExt bound to that grid; any exception during these steps is caught and discarded.
 */
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for modereglementView.xaml
    /// </summary>
    public partial class modereglementView : UserControl
    {
        public modereglementView()
        {
            try
            {
                InitializeComponent();
               prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception ex)
            {

            }
        }

  
    }
}
