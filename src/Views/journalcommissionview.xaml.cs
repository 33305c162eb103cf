/*
 * Loads the XAML and gives prodprintGrid a SearchHelperExt in place of its default search helper;
 * a failure in either step is reported in a message box.
 */
using Dapper;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class journalcommissionView : UserControl
    {
        public journalcommissionView()
        {
            try
            {
                InitializeComponent();
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
    }
}
