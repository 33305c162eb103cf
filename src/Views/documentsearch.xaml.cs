/*
 * Loads the search view's markup and lets its button close the view.
 */
using Galvalia.ViewModels;

namespace Galvalia.Views;
public partial class documentsearch
{
    public documentsearch()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        this.Close();
    }
}
