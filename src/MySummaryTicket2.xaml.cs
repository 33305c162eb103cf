/*
 * A user control with two object-typed dependency properties, NbrLigne and TotalQte, whose getters
 * cast the stored value to int and decimal. A mouse-down on its SpinEdit broadcasts "setfocus"
 * through the default DevExpress messenger.
 */
using DevExpress.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Galvalia
{
    public partial class MySummaryTicket2 : UserControl
    {

        #region HeaderProperyChange


        public static readonly DependencyProperty NbrLigneProperty = DependencyProperty.Register(nameof(NbrLigne), typeof(object), typeof(MySummaryTicket2), new PropertyMetadata(null));

        public object NbrLigne
        {
            // Reading requires a boxed int to have been set: the null default makes the unboxing
            // throw, as does any other type.
            get => (int)GetValue(NbrLigneProperty);
            set
            {
                try
                {
                    SetValue(NbrLigneProperty, value);

                }
                catch (System.Exception ex) { }
            }
        }

        public static readonly DependencyProperty TotalQteProperty = DependencyProperty.Register(nameof(TotalQte), typeof(object), typeof(MySummaryTicket2), new PropertyMetadata(null));

        public object TotalQte
        {
            // The stored value must be a boxed decimal exactly; a boxed int such as 5 makes this
            // cast throw InvalidCastException.
            get => (decimal)GetValue(TotalQteProperty);
            set
            {
                try
                {
                    // Exceptions from SetValue are discarded, so a failed assignment leaves the
                    // previous value in place silently.
                    SetValue(TotalQteProperty, value);

                }
                catch (System.Exception ex) { }
            }
        }

        private void SpinEdit_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        public MySummaryTicket2()
        {


            try
            {
                InitializeComponent();

         

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SpinEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Sent with no token to every default-messenger recipient registered for string.
                DevExpress.Mvvm.MessengerExtensions.Send(Messenger.Default, "setfocus");
            }
            catch (Exception ex)
            {

            }

        }
    }
}
