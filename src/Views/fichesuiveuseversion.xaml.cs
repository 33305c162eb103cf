/*
 * Code-behind for a view whose only work is building its XAML content. Unlike the collection
 * views, a failure here is shown to the user rather than silently discarded.
 */
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using System;
using System.Windows;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fichesuiveuseversionView.xaml
    /// </summary>
    public partial class fichesuiveuseversionView : System.Windows.Controls.UserControl
    {
        public fichesuiveuseversionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Only the exception message is displayed, and construction then goes on, so the
                // view may be shown partly built.
                MessageBox.Show(ex.Message);
            }

        }
    }
}
