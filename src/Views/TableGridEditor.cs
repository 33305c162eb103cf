using System;
using System.Windows;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Edits one table of the context in place for a list screen that has no view model: the grid
    /// shows the context's tracked rows, so rows added, changed or removed in it are written by Save.
    /// </summary>
    public class TableGridEditor<T> where T : class
    {
        private readonly departmentContext mycontext = new departmentContext();
        private readonly GridControl gridControl;
        private readonly string tabid;

        public TableGridEditor(GridControl gridControl, string tabid)
        {
            this.gridControl = gridControl;
            this.tabid = tabid;
            mycontext.Set<T>().Load();
            gridControl.ItemsSource = mycontext.Set<T>().Local.ToObservableCollection();
        }

        public void Save()
        {
            try
            {
                mycontext.SaveChanges();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException?.Message ?? ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void DeleteCurrent()
        {
            try
            {
                if (gridControl.CurrentItem is T row && MessageBox.Show(Localization.ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    mycontext.Set<T>().Remove(row);
                    mycontext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException?.Message ?? ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void Close()
        {
            try
            {
                ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(tabid);
                mycontext.Dispose();
            }
            catch (Exception)
            {

            }
        }
    }
}
