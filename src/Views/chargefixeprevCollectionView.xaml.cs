/*
 * Shows chargefixeprev rows in gridControl. Once the XAML has loaded, the constructor hands that
 * grid and the view's name to one TableGridEditor, and the save, delete and close buttons each
 * forward to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// List of the chargefixeprevs table, edited in place through TableGridEditor.
    /// </summary>
    public partial class chargefixeprevCollectionView : UserControl
    {
        private TableGridEditor<chargefixeprev> editor;

        public chargefixeprevCollectionView()
        {
            try
            {
                InitializeComponent();
                // Built after InitializeComponent, because gridControl is only assigned once the
                // XAML has been loaded.
                editor = new TableGridEditor<chargefixeprev>(gridControl, "chargefixeprevCollectionView");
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
