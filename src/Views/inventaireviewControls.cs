using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Galvalia.Controls
{
    /// <summary>
    /// Button column of the stocktaking screen (cntrl:ButtonBodyView in inventaireview.xaml). Its
    /// DataContext is the screen's inventaireViewModel; each button runs one of its commands.
    /// Built in code: it has no XAML of its own.
    /// </summary>
    public class ButtonBodyView : UserControl
    {
        public ButtonBodyView()
        {
            var panel = new StackPanel { Orientation = Orientation.Vertical };
            panel.Children.Add(NewButton("Enregistrer", "SaveCommand", null));
            panel.Children.Add(NewButton("Confirmer", "ConfirmerCommand", null));
            panel.Children.Add(NewButton("Imprimer", "PrintCommand", "0"));
            panel.Children.Add(NewButton("Fermer", "MyCloseCommand", null));
            Content = panel;
        }

        private static Button NewButton(string caption, string command, object parameter)
        {
            var button = new Button { Content = caption, Margin = new Thickness(2), CommandParameter = parameter };
            button.SetBinding(Button.CommandProperty, new Binding(command));
            return button;
        }
    }
}

namespace Galvalia.Views
{
    /// <summary>
    /// Header band of the stocktaking screen (local:HeaderView in inventaireview.xaml): number,
    /// opening date, site, total quantity and description of the inventaire being edited (the
    /// Entity of the screen's view model, its DataContext). Built in code: it has no XAML of its own.
    /// </summary>
    public class HeaderView : UserControl
    {
        public HeaderView()
        {
            var panel = new WrapPanel { Orientation = Orientation.Horizontal };
            AddField(panel, "N°", "Entity.inventairenumero", null);
            AddField(panel, "Date", "Entity.dateouverture", "{0:d}");
            AddField(panel, "Site", "Entity.site.libelle", null);
            AddField(panel, "Total qté", "Entity.totalqte", "{0:N3}");
            AddField(panel, "Description", "Entity.description", null);
            Content = panel;
        }

        private static void AddField(Panel panel, string caption, string path, string format)
        {
            panel.Children.Add(new TextBlock { Text = caption, Margin = new Thickness(6, 2, 2, 2), FontWeight = FontWeights.Bold });
            var value = new TextBlock { Margin = new Thickness(2, 2, 12, 2) };
            value.SetBinding(TextBlock.TextProperty, new Binding(path) { StringFormat = format, Mode = BindingMode.OneWay });
            panel.Children.Add(value);
        }
    }
}
