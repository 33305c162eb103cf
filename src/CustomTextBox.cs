/*
 * A text box that selects all its content whenever it gains focus or is clicked, so typing
 * replaces the old value.
 */
using System;
using Syncfusion.Windows.Controls.Input;


namespace Galvalia
{
    /// <summary>
    /// personnalisation de textBox : Au cliquer dans le control = selection total du contenu
    /// </summary>
    public class CustomTextBox : SfTextBoxExt
    {
        public CustomTextBox()
        {
            this.GotFocus += CustomTextBox_GotFocus;
            // Handling MouseUp as well means a click inside an already focused box selects
            // everything again; SelectAll failures are swallowed.
            this.MouseUp += CustomTextBox_MouseUp;
        }
        private void CustomTextBox_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.SelectAll();
            }
            catch (Exception)
            {
            }
        }

        private void CustomTextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.SelectAll();
            }
            catch (Exception)
            {
            }
        }
    }
}
