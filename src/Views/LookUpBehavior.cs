/*
 * Behavior for a DevExpress LookUpEdit that holds a data source in a dependency property. It
 * copies that source into the editor's ItemsSource each time the popup opens. The editor therefore
 * lists whatever the property holds at opening time, not what it held when it was bound.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Windows;
namespace Galvalia.Views
{
    public partial class LookUpBehavior : Behavior<LookUpEdit>
    {
        
        /// <summary>
        /// Registered as Mydatasource with no metadata, so the source is null until set, and an
        /// unset source gives the editor a null ItemsSource.
        /// </summary>
        public static readonly DependencyProperty MydataProperty =
       DependencyProperty.Register("Mydatasource", typeof(object), typeof(LookUpBehavior));
        protected override void OnAttached()
        {
            base.OnAttached();
            // Subscribing here and unsubscribing in OnDetaching ties the handler to the editor
            // only while the behavior is attached.
            AssociatedObject.PopupOpened += AssociatedObject_PopupOpened;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PopupOpened -= AssociatedObject_PopupOpened;     
        }

        /// <summary>
        /// The drop-down lists Mydatasource: it is given to the LookUpEdit each time its popup opens.
        /// </summary>
        private void AssociatedObject_PopupOpened(object sender, RoutedEventArgs e)
        {
            AssociatedObject.ItemsSource = Mydatasource;
        }
      
        public object Mydatasource
        {
            get
            {
                return  GetValue(MydataProperty);
            }
            set
            {
                // Any exception from SetValue is discarded, so the caller sees no error.
                try
                {
                    SetValue(MydataProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
    
    }
}
