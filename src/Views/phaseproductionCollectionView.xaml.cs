/*
 * Code-behind for a user control that lists phaseproduction rows in a grid. A TableGridEditor
 * built over that grid and the view name receives the save, delete and close button clicks, which
 * forward to its Save, DeleteCurrent and Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// List of the phaseproductions table, edited in place through TableGridEditor.
    /// </summary>
    public partial class phaseproductionCollectionView : UserControl
    {
        private TableGridEditor<phaseproduction> editor;

        public phaseproductionCollectionView()
        {
            try
            {
                InitializeComponent();
                // The editor is created only after InitializeComponent has built gridControl. If
                // either call throws, the exception is swallowed and editor stays null.
                editor = new TableGridEditor<phaseproduction>(gridControl, "phaseproductionCollectionView");
            }
            catch (Exception ex)
            {

            }
        }

        private void btsave_Click(object sender, RoutedEventArgs e) => editor.Save();

        private void btdelete_Click(object sender, RoutedEventArgs e) => editor.DeleteCurrent();

        private void btclose_Click(object sender, RoutedEventArgs e) => editor.Close();
    }
}
