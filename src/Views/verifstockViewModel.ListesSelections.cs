/*
 * View model state for the stock check screen: the journalproduit rows shown in the grid, two
 * parent lists with their selected items, and the select-all flags. Each notifying property stores
 * its value and then raises PropertyChanged under its own name. The select-all setters also push
 * the new flag down to every item of their list, so Data and Databr must be assigned before those
 * flags are set.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using Galvalia.Properties;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;

namespace Galvalia.Views
{
    public partial class verifstockViewModel:ViewModelBase
    {
        public ObservableCollection<journalproduit> detjournalproduits
        {
            get
            {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception)
                {


                }
                return null;


            }
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged(nameof(detjournalproduits));



            }
        }
        /// <summary>
        /// These are plain auto-properties, so assigning a new collection raises no change
        /// notification, and bindings only see it if it is set before they bind.
        /// </summary>
        public ObservableCollection<ParentTestData> Data { get; set; }
        public ObservableCollection<ParentTestData> Databr { get; set; }

        public ObservableCollection<TestData> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged(nameof(SelectedItems));
            }
        }

        public ObservableCollection<TestData> SelectedbrItems
        {
            get { return _SelectedbrItems; }
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged(nameof(SelectedbrItems));
            }
        }


        public bool SelectAllItems
        {
            get
            {
                return selectAllItems;
            }
            set
            {
                selectAllItems = value;
                RaisePropertyChanged(nameof(SelectAllItems));
                // Each parent item's IsSelected is overwritten, so items ticked one by one lose
                // their own state whenever this flag is set.
                foreach (var item in Data)
                {
                    item.IsSelected = value;
                }
            }
        }

        public bool SelectbrAllItems
        {
            get
            {
                return selectbrAllItems;
            }
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged(nameof(SelectbrAllItems));
                foreach (var item in Databr)
                {
                    item.IsSelected = value;
                }
            }
        }
        //Fact


        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get { return _SelectedfactItems; }
            set
            {
                // This follows the same store-then-notify pattern as the other selection lists,
                // here holding parent-level items.
                _SelectedfactItems = value;
                RaisePropertyChanged(nameof(SelectedfactItems));
            }
        }
    }
}
