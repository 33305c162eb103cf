/*
 * Customizations of the Syncfusion multi-column drop-down for searching clients and products. The
 * two control subclasses change how the drop-down grid searches or filters its rows. The two
 * trigger actions, attached from XAML, reapply a filter to the drop-down grid: one keeps the
 * current selection across a filter refresh, and the other installs a product-name filter that
 * reads its search text from a detailventeViewModel.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.Xaml.Behaviors;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia
{
    public class CustomMultiColumnControl2: SfMultiColumnDropDownControl
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // This runs after base initialization so the drop-down grid already exists. Any
            // exception is swallowed, and the control then keeps its default search helper.
            try
            {
                GetDropDownGrid().SearchHelper = new SearchHelperExt(GetDropDownGrid()) ;
            }
            catch (Exception ex)
            {

                 
            }


        }
    }

    public class CustomMultiColumnControl : SfMultiColumnDropDownControl//Clients
    {
        protected override bool FilterRecord(object item)
        {

                 
            // SearchText is split on spaces, and a record passes when any token appears in the
            // clientid text or in nom. So "12 sud" matches client id 120 or a name containing sud,
            // and the match is case-sensitive. An empty search gives one empty token, which every
            // string contains, so all rows show. An item that is not a client, or any other
            // exception, hides the row.
            try
            {
                var _item = (item as  client);
                var ss = SearchText.Split(' ');
                return ss.Where(x => _item.clientid.ToString().Contains (x)).FirstOrDefault() != null ||
                                    ss.Where(x => _item.nom.ToString().Contains(x)).FirstOrDefault() != null ;
            }
            catch (Exception ex)
            {

                return false;
            }
        }
    }

   
    public class TextBoxFilterAction : TargetedTriggerAction<SfMultiColumnDropDownControl>
    {
        protected override void Invoke(object parameter)
        {

            SfDataGrid dataGrid = this.Target.GetDropDownGrid();
            if (dataGrid == null || dataGrid.View == null)
                return;

            // The selection is copied first because it is cleared below. The copy is then
            // reassigned as SelectedItems after the filter refresh.
            ObservableCollection<object> items = new ObservableCollection<object> ();
            foreach (var item in dataGrid.SelectedItems.ToList())
            {
                items.Add(item);
            }


            if (dataGrid.View.Filter != null)
                dataGrid.View.RefreshFilter();

            dataGrid.ClearSelections(false);
            dataGrid.SelectedItems = items;
           



        }
    }


    public class MultiColumnDropDownFilterAction : TriggerAction<SfMultiColumnDropDownControl>//Produits
    {
        protected override void Invoke(object parameter)
        {

            if (AssociatedObject == null) return;

            var vm = (AssociatedObject.DataContext as detailventeViewModel);
            if (vm == null) return;
            // SearchText is cleared first, so the newly installed filter lets every product
            // through at first, since every name contains the empty string.
            vm.SearchText = string.Empty;
            var dataGrid = AssociatedObject.GetDropDownGrid();





            if (dataGrid != null)
            {
                // The predicate reads vm.SearchText each time it runs, so later text changes take
                // effect on the next RefreshFilter without reinstalling it.
                dataGrid.View.Filter = SearchTextFilter;
                dataGrid.View.RefreshFilter();

            }

        }
        /// <summary>
        /// A case-insensitive substring match on produitlibelle. When there is no associated
        /// control or no detailventeViewModel, every item is kept.
        /// </summary>
        private bool SearchTextFilter(object item)
        {
            if (AssociatedObject == null) return true;
            var vm = (AssociatedObject.DataContext as detailventeViewModel);
            if (vm == null) return true;
            ;
            return (item as produit).produitlibelle.ToLower().Contains(vm.SearchText.ToLower());
        }
    }
}
