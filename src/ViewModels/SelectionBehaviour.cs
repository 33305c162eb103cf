/*
 * Keeps a bindable copy of the current item of a nested details grid inside an SfDataGrid. On
 * attach it waits for the host grid's Loaded event, then takes the grid of the first details view
 * definition and listens to its selection changes, writing the originating nested grid's
 * CurrentItem into DetailCurrentItem. ViewCurrentItem is a second dependency property that
 * View_CurrentChanged fills from the host grid's view.
 */
namespace Galvalia.ViewModels
{
    using Syncfusion.UI.Xaml.Grid;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using Syncfusion.Data;

    public class SelectionBehaviour : Behavior<SfDataGrid>
    {
        /// <summary>
        /// The field has a different name, but the property is registered as "DetailCurrentItem",
        /// which is the name bindings use and the one the wrapper below reads and writes; its
        /// default is null.
        /// </summary>
        public static readonly DependencyProperty FirstNestedCurrentItemProperty =
              DependencyProperty.Register("DetailCurrentItem", typeof(object), typeof(SelectionBehaviour), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewCurrentItemProperty =
              DependencyProperty.Register("ViewCurrentItem", typeof(object), typeof(SelectionBehaviour), new PropertyMetadata(null));

        public object DetailCurrentItem
        {
            get { return GetValue(FirstNestedCurrentItemProperty); }
            set { SetValue(FirstNestedCurrentItemProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        /// <summary>
        /// Requires at least one entry in DetailsViewDefinition, and the first one must be a
        /// GridViewDefinition: an empty list throws on the index, and any other definition type
        /// makes the as-cast null, so reading DataGrid throws.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Handle the selection change event of the details view
            var firstDetailsViewGrid = (AssociatedObject.DetailsViewDefinition[0] as GridViewDefinition).DataGrid;

            firstDetailsViewGrid.SelectionChanged += FirstDetailsViewDataGridSelectionChanged;

            firstDetailsViewGrid.CurrentCellBeginEdit += DataGrid_CurrentCellBeginEdit;
        }

        private void DataGrid_CurrentCellBeginEdit(object sender, CurrentCellBeginEditEventArgs e)
        {
        }

        private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {

                var myselecteditem = (AssociatedObject.DetailsViewDefinition[0] as GridViewDefinition).DataGrid.SelectedItem;

            }
            catch (Exception ex)
            {


            }
        }

        public object ViewCurrentItem
        {
            get { return GetValue(ViewCurrentItemProperty); }
            set { SetValue(ViewCurrentItemProperty, value); }
        }


        private void View_CurrentChanged(object sender, EventArgs e)
        {
            ViewCurrentItem = this.AssociatedObject.View.CurrentItem;
        }
        private void FirstDetailsViewDataGridSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // OriginalSender is read instead of sender so that the value comes from the nested
            // grid whose selection actually changed.
            DetailCurrentItem = (((GridEventArgs)e).OriginalSender as SfDataGrid).CurrentItem;

            var s = (((GridEventArgs)e).OriginalSender as SfDataGrid).CurrentItem;

            var selectedCells = (((GridEventArgs)e).OriginalSender as SfDataGrid).GetSelectedCells();
            // With no selected cells the handler ends here, after DetailCurrentItem has already
            // been updated.
            if (selectedCells.Count == 0)
                return;

            var u = selectedCells[0];

               (((GridEventArgs)e).OriginalSender as SfDataGrid).View.GetPropertyAccessProvider().GetValue(u.RowData,u.Column.MappingName);

      

        }
    }

}
