/*
 * Shows a sale's totals and margins in a window. The constructor copies eight values from whatever
 * object it is given into editors, reading them through dynamic binding: net and TTC sale totals,
 * purchase totals, margin amounts and the pmarge values. A close button shuts the window, and
 * Enter moves keyboard focus to the next control.
 */
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for infosmarge.xaml
    /// </summary>
    public partial class infosmarge : Window
    {
        private object MyDataContext;
        Detailvente rr;
        bool isadd = true;
        public infosmarge(object Entity)
        {
            try
            {
                InitializeComponent();
                // Each property is looked up by name at run time. If the object lacks one, the
                // exception is caught and every assignment after it is skipped, so those editors
                // stay empty.
                txttotalhtnet.EditValue = ((dynamic)Entity).totalnetht;
                txttotalttcnet.EditValue = ((dynamic)Entity).totalttc;
                txttotalachatht.EditValue = ((dynamic)Entity).totalhtachat;
                txttotalachatttc.EditValue = ((dynamic)Entity).totalttcachat;
                txttotalmargeht.EditValue = ((dynamic)Entity).margeht;
                txttotalmargettc.EditValue = ((dynamic)Entity).margettc;
                pmargeht.EditValue = ((dynamic)Entity).pmargeht;
                pmargettc.EditValue = ((dynamic)Entity).pmargettc;
            }
            catch (Exception Ex)
            {

            }
        }
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception Ex)
            {

            }
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Vérifiez si la touche Entrée est pressée
                if (e.Key == Key.Enter)
                {
                    // Effectuez le tabbing au prochain élément focusable
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    // The cast gives null when nothing has focus or focus is on a non-UIElement,
                    // and then no move is attempted.
                    UIElement focusedElement = Keyboard.FocusedElement as UIElement;
                    if (focusedElement != null)
                    {
                        focusedElement.MoveFocus(tRequest);
                    }
                    // Set even when focus could not move, so the Enter press does not go on to
                    // KeyDown handlers.
                    e.Handled = true; // Marquez l'événement comme traité
                }
            }
            catch (Exception Ex)
            {

            }
        }

    }
}
