/*
 * Defines a DynamicColumns attached property that turns a list of Syncfusion GridColumn objects,
 * such as one bound from a view model, into the column set of an SfDataGrid. Each time a new list
 * is assigned, the change callback clears the grid's columns and adds the list's columns in order.
 * Assigning null leaves the grid with no columns.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;
using System.Collections.Generic;

namespace Galvalia
{
    public class GDCAttachedProperty
   {
       public static readonly DependencyProperty  DynamicColumnsProperty =
                            DependencyProperty.RegisterAttached("DynamicColumns",
                                                                typeof(List<GridColumn>),
                                                                typeof(GDCAttachedProperty),
                                                                new FrameworkPropertyMetadata(null,
                                                                 new PropertyChangedCallback(OnDynamicColumnsChanged)));
 
        public static void SetDynamicColumns(UIElement element, List<GridColumn> value)
        {
             element.SetValue(DynamicColumnsProperty, value);
        }
   
        public static List<GridColumn> GetDynamicColumns(UIElement element)
        {
            return (List<GridColumn>)element.GetValue(DynamicColumnsProperty);
        }
        
        /// <summary>
        /// Runs only when the property gets a different value, so adding items to the list already
        /// assigned does not rebuild the columns; a new list instance must be set.
        /// </summary>
        static void OnDynamicColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {  
            var sfgrid = d as SfDataGrid;

            if (sfgrid.Columns.Count > 0)
                sfgrid.Columns.Clear();
            if (args.NewValue == null)
                return;
            foreach (GridColumn column in (List<GridColumn>)args.NewValue)
                sfgrid.Columns.Add(column);

        }
   }
}
