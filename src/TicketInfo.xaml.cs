/*
 * A user control that exposes four object-typed dependency properties, NumeroTicket, Client,
 * TxRetour and IsRetour, for its XAML to bind to. Each property defaults to null and registers no
 * change callback, so setting a value runs no code in this class. The CLR wrappers discard any
 * exception from SetValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Galvalia
{
    public partial class TicketInfo : UserControl
    {
        public TicketInfo()
        {
            InitializeComponent();
        }

        #region HeaderProperyChange
        /// <summary>
        /// Typed as object, so any value is accepted, and the stored value is returned unchanged
        /// without conversion.
        /// </summary>
        public static readonly DependencyProperty NumeroTicketProperty = DependencyProperty.Register(nameof(NumeroTicket), typeof(object), typeof(TicketInfo), new PropertyMetadata(null));

        public object NumeroTicket
        {
            get => GetValue(NumeroTicketProperty);
            // An exception from SetValue, such as InvalidOperationException when it is called off
            // the control's thread, is swallowed and the old value stays.
            set { try { SetValue(NumeroTicketProperty, value); } catch (System.Exception ex) { } }
        }

        /// <summary>
        /// Same pattern as NumeroTicket: null default, no callback and no coercion.
        /// </summary>
        public static readonly DependencyProperty ClientProperty = DependencyProperty.Register(nameof(Client), typeof(object), typeof(TicketInfo), new PropertyMetadata(null));
        public object Client
        {
            get => GetValue(ClientProperty);
            set
            {
                try
                {
                    SetValue(ClientProperty, value);

                }
                catch (System.Exception ex) { }
            }
        }

        /// <summary>
        /// Bindings set this through SetValue directly, so the wrapper's try block only guards
        /// assignments made from code.
        /// </summary>
        public static readonly DependencyProperty TxRetourProperty = DependencyProperty.Register(nameof(TxRetour), typeof(object), typeof(TicketInfo), new PropertyMetadata(null));
        public object TxRetour
        {
            get => GetValue(TxRetourProperty);
            set
            {
                try
                {
                    SetValue(TxRetourProperty, value);

                }
                catch (System.Exception ex) { }
            }
        }

        /// <summary>
        /// Declared as object rather than bool, so a binding may store any value here.
        /// </summary>
        public static readonly DependencyProperty IsRetourProperty = DependencyProperty.Register(nameof(IsRetour), typeof(object), typeof(TicketInfo), new PropertyMetadata(null));
        public object IsRetour
        {
            // The getter returns the stored value as is, which stays the default null until a
            // value has been set.
            get => GetValue(IsRetourProperty);
            set
            {
                try
                {
                    SetValue(IsRetourProperty, value);

                }
                catch (System.Exception ex) { }
            }
        }
        #endregion



    }
}
