/*
 * Hosts a movable dialog whose data context is a view model built from a type id, a reglement id
 * and the window itself; a button closes it and a left-button press drags it.
 */
using Galvalia.Model;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementaffect.xaml
    /// </summary>
    public partial class creglementaffect : Window
    {
        public creglementaffect(int typeid, long reglementid)
        {
            InitializeComponent();
            // The window hands itself to the view model, so the view model holds a reference to
            // this window.
            this.DataContext = new creglementaffectViewModel(typeid, reglementid, this);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so both the changed button and its
            // pressed state are checked first.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void buttonbuscar_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonbuscar_LostFocus(object sender, RoutedEventArgs e)
        {

        }
        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
