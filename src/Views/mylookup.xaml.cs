/*
 * Holds the settings of a lookup editor as dependency properties of a user control so that a
 * parent view can bind them: View_name, Table_name, DisplayMember, ValueMember, the edit value,
 * the selected item, and the ShowaddPanel and Lookenabled flags. ColumnsList sits beside them as
 * an ordinary property. Each dependency property's CLR wrapper reads through GetValue and writes
 * through SetValue inside a try block that discards any exception. Construction likewise discards
 * a failure of InitializeComponent. The handler for the editor's ProcessNewValue event closes the
 * sender's popup.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour mylookup.xaml
    /// </summary>

    public partial class mylookup : UserControl
    {
        
        /// <summary>
        /// ColumnsList is a plain auto-property, not a dependency property, so it cannot be the
        /// target of a binding and raises no change notification. It starts null, and being virtual
        /// lets a subclass replace it.
        /// </summary>
        public virtual Dictionary<string, Dictionary<string, string>> ColumnsList
        {
            get;
            set;
        }

        /// <summary>
        /// View_name and Table_name are registered without metadata, so both read null until set.
        /// </summary>
        public static readonly DependencyProperty View_nameProperty =
      DependencyProperty.Register("View_name", typeof(string), typeof(mylookup));

        public static readonly DependencyProperty Table_nameProperty =
       DependencyProperty.Register("Table_name", typeof(string), typeof(mylookup));

        /// <summary>
        /// The field is named lookupProperty but the registered name is Selectedlookup, matching
        /// the wrapper below, so a lookup by property name must use Selectedlookup.
        /// </summary>
        public static readonly DependencyProperty lookupProperty =
       DependencyProperty.Register("Selectedlookup", typeof(object), typeof(mylookup));
        /// <summary>
        /// DisplayMember and ValueMember also have no metadata and read null until set.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberProperty =
       DependencyProperty.Register("DisplayMember", typeof(string), typeof(mylookup));
        public static readonly DependencyProperty ValueMemberProperty =
       DependencyProperty.Register("ValueMember", typeof(string), typeof(mylookup));


        /// <summary>
        /// The default is the boxed int 0, not null, so an unset LookEditValue reads as 0. Because
        /// the property type is object, keys of any type can still be stored.
        /// </summary>
        public static readonly DependencyProperty LookEditValueProperty =
       DependencyProperty.Register("LookEditValue", typeof(object), typeof(mylookup), new PropertyMetadata(0));

        public static readonly DependencyProperty LookSelectedItemProperty =
      DependencyProperty.Register("LookSelectedItem", typeof(object), typeof(mylookup));
        /// <summary>
        /// ShowaddPanel has no metadata and so defaults to false, while Lookenabled is given an
        /// explicit default of true.
        /// </summary>
        public static readonly DependencyProperty ShowaddPanelProperty =
 DependencyProperty.Register("ShowaddPanel", typeof(bool), typeof(mylookup));
        public static readonly DependencyProperty LookenabledProperty =
DependencyProperty.Register("Lookenabled", typeof(bool), typeof(mylookup),new PropertyMetadata(true));

        /// <summary>
        /// Bindings, styles and XAML attributes call SetValue on the dependency property directly,
        /// so the try blocks in these wrappers only cover assignments made from code.
        /// </summary>
        public string View_name
        {
            get
            {
                // The cast cannot meet a non-string value, because the property system only stores
                // values of the registered type, and a null simply casts to null.
                return (string)GetValue(View_nameProperty);
            }
            set
            {
                try
                {
                    SetValue(View_nameProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
        public string Table_name
        {
            get
            {
                return (string)GetValue(Table_nameProperty);
            }
            set
            {
                try
                {
                    SetValue(Table_nameProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// This wrapper reads and writes the property registered as Selectedlookup through the
        /// lookupProperty field.
        /// </summary>
        public object Selectedlookup
        {
            get
            {
                return GetValue(lookupProperty);
            }
            set
            {
                try
                {
                    SetValue(lookupProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
        public string DisplayMember
        {
            get
            {
                return (string)GetValue(DisplayMemberProperty);
            }
            set
            {
                try
                {
                    SetValue(DisplayMemberProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
        public string ValueMember
        {
            get
            {
                return (string)GetValue(ValueMemberProperty);
            }
            set
            {
                try
                {
                    SetValue(ValueMemberProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
        public object LookEditValue
        {
            get
            {
                // Starting at 0 means that if GetValue throws, the getter returns 0, the same
                // value an unset property yields from its metadata default.
                object result = 0;
                try
                {
                  result=  GetValue(LookEditValueProperty);
                }
                catch (Exception)
                {
                }
                return result;
            }
            set
            {
                try
                {
                    SetValue(LookEditValueProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// LookSelectedItem has no metadata, so it reads null until an item is stored.
        /// </summary>
        public object LookSelectedItem
        {
            get
            {
                return GetValue(LookSelectedItemProperty);
            }
            set
            {
                try
                {
                    SetValue(LookSelectedItemProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
        public bool ShowaddPanel
        {
            get
            {
                // Unboxing is safe because a bool dependency property always holds a bool; false
                // is returned until set.
                return (bool)(GetValue(ShowaddPanelProperty));
            }
            set
            {
                try
                {
                    // Assigning a value the property system rejects makes SetValue throw, and that
                    // exception is discarded here.
                    SetValue(ShowaddPanelProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }

        public bool Lookenabled
        {
            get
            {
                // This returns true until the property is set, from the PropertyMetadata default.
                return (bool)(GetValue(LookenabledProperty));
            }
            set
            {
                try
                {
                    SetValue(LookenabledProperty, value);
                }
                catch (Exception)
                {
                }
            }
        }
        public mylookup()
        {
            // If InitializeComponent throws, the exception is swallowed with no message, and the
            // control may be left without its XAML content while the properties above still work.
            try
            {
                InitializeComponent();
            }
            catch (Exception )
            {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void lookuser_EditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            try
            {
              
            }
            catch (Exception )
            {
            }
        }

        private void lookuser_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
               
            }
            catch (Exception)
            {

            }
        }
        private void lookuser_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_PopupOpened(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {

            }
        }

        private void lookuser_PopupContentSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void lookuser_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
               
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {

            }
        }

        private void lookuser_MouseEnter(object sender, MouseEventArgs e)
        {
          
        }

        private void lookuser_MouseLeave(object sender, MouseEventArgs e)
        {
          
        }

        private void lookuser_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_PreviewDragLeave(object sender, DragEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_PopupClosed(object sender, ClosePopupEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_PopupClosing(object sender, ClosePopupEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
            }
            catch (Exception )
            {

            }
        }

        private void lookuser_EditorActivated(object sender, RoutedEventArgs e)
        {

            try
            {   
            }
            catch (Exception )
            {

            }
        }

        /// <summary>
        /// Sender is cast to LookUpEdit, so this handler must be attached to a LookUpEdit; any
        /// other sender raises InvalidCastException, which is not caught here. Closing the popup
        /// once the editor raises ProcessNewValue ends the drop-down as soon as a typed entry is
        /// handed over for processing.
        /// </summary>
        private void lookuser_ProcessNewValue(DependencyObject sender, ProcessNewValueEventArgs e)
        {
            ((LookUpEdit)sender).ClosePopup();
        }
    }
}
