/*
 * Holds the bindable list and selection state for the view, with each setter storing its backing
 * field and then raising change notification under the property's own name. The two select-all
 * flags also push their new value onto the IsSelected of every parent row in Data or Databr. Data
 * and Databr must be assigned before either flag is set.
 */
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace Galvalia.Views
{
    public partial class reassortViewModel : DevExpress.Mvvm.ViewModelBase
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

                RaisePropertyChanged("detjournalproduits");
            }
        }
        /// <summary>
        /// Data holds the parent rows driven by SelectAllItems, and Databr holds those driven by
        /// SelectbrAllItems.
        /// </summary>
        public ObservableCollection<ParentTestData> Data { get; set; }
        public ObservableCollection<ParentTestData> Databr { get; set; }

        public ObservableCollection<TestData> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }


        public ObservableCollection<TestData> SelectedbrItems
        {
            get { return _SelectedbrItems; }
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged("SelectedbrItems");
            }
        }
        public bool SelectAllItems
        {
            get { return selectAllItems; }
            set
            {
                selectAllItems = value;

                // The flag is announced before the loop, then each row is overwritten. For
                // example, setting true selects all rows in Data, including rows that were
                // deselected one by one before.
                RaisePropertyChanged("SelectAllItems");
                foreach (var obj in Data)
                {
                    obj.IsSelected = value;
                }
            }
        }
        public bool SelectbrAllItems
        {
            get { return selectbrAllItems; }
            set
            {
                selectbrAllItems = value;

                RaisePropertyChanged("SelectbrAllItems");
                // This mirrors SelectAllItems, but only for the rows in Databr.
                foreach (var obj in Databr)
                {
                    obj.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other two selection lists, this one holds parent rows rather than TestData
        /// items.
        /// </summary>
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get { return _SelectedfactItems; }
            set
            {
                _SelectedfactItems = value;
                RaisePropertyChanged("SelectedfactItems");
            }
        }
    }
}
