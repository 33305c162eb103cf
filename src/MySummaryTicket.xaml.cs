/*
 * A user control that exposes two object-typed dependency properties, ViewSummary and Summary, for
 * its XAML bindings, and whose wrappers discard any exception from SetValue. A mouse-down on its
 * SpinEdit broadcasts the string "setfocus" through the default DevExpress messenger. Any receiver
 * registered for string messages can then react.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Galvalia
{
    public partial class MySummaryTicket : UserControl
    {

        #region HeaderProperyChange
        /// <summary>
        /// Registered under the name ViewSummary, so bindings address it as ViewSummary even though
        /// the field is called ViewtotalProperty.
        /// </summary>
        public static readonly DependencyProperty ViewtotalProperty = DependencyProperty.Register(nameof(ViewSummary), typeof(object), typeof(MySummaryTicket), new PropertyMetadata(null));

        public object ViewSummary
        {
            get => GetValue(ViewtotalProperty);
            // WPF bindings write through SetValue directly, so this wrapper and its try block only
            // run when code assigns the property.
            set
            {
                try
                {
                    SetValue(ViewtotalProperty, value);

                }
                catch (System.Exception ex) { }
            }
        }

       
        private bool ISRestVisible { get; set; }

        public static readonly DependencyProperty SummaryProperty = DependencyProperty.Register(nameof(Summary), typeof(object), typeof(MySummaryTicket), new PropertyMetadata(null));
        public object Summary
        {
            get => GetValue(SummaryProperty);
            set
            {
                try
                {
                    SetValue(SummaryProperty, value);
                 

                }
                catch (System.Exception ex) { }
            }
        }

        private void SpinEdit_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        public MySummaryTicket()
        {

            try
            {
                // If InitializeComponent throws, the message is shown and the control stays partly
                // built.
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
                // Sent with no token, so it reaches every default-messenger recipient registered
                // for string.
                DevExpress.Mvvm.MessengerExtensions.Send(Messenger.Default, "setfocus");
            }
            catch(Exception ex)
            {

            }
          
        }
    }
}
