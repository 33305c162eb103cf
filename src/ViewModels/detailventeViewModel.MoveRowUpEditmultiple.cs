/*
 * Row commands for the sale-detail grid. MoveRowUp moves the selected line one place up in
 * Listedets, calls Rorder on it and refocuses the grid on it. Addct and Editct open an
 * editmultiple dialog for the selected product and document, with Editmultiple_Closed handling its
 * close. Each command returns early when MyCurrentItem is null and shows any exception in a
 * message box.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.Views;
using MahApps.Metro.Controls;
using System;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel:ViewModelBase
    {
        [Command]
        public void MoveRowUp(object obj)
        {
            try
            {
                if (MyCurrentItem == null) { return; }
                var currentIndex = Listedets.IndexOf(MyCurrentItem);


                // Index 0 is already the top row, and -1 means the item is not in Listedets, so
                // both leave the list unchanged.
                if (currentIndex <= 0)
                {
                    return;
                }
              
                // For example, the item at index 3 moves to 2 and the former index-2 item shifts
                // to 3.
                Listedets.Move(currentIndex, currentIndex - 1);
                Rorder(MyCurrentItem);
                // Clearing first leaves only the moved row selected at its new index.
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = currentIndex - 1;
                this.griddet.SelectItem(currentIndex - 1);
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }
        [Command]
        public void Addct(object obj)
        {
            try
            {
                if (MyCurrentItem == null) { return; }
                // The dialog opens only when ISADD is false.
                if (ISADD == false)
                {
                    editmultiple fenetremultiple = new editmultiple(Mydate, Mytypeid, SelectedProduct.produitid, Mydocumentid, false, false, 0, null, 0, null, false, null);

                    // Subscribing before the modal ShowDialog call ensures the handler runs when
                    // the window closes.
                    fenetremultiple.Closed += Editmultiple_Closed;

                    fenetremultiple.ShowDialog();
                }


            }


            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }
        [Command]
        public void Editct(object obj)
        {
            try
            {
                if (MyCurrentItem == null) { return; }

                // Same arguments as Addct, but without the ISADD check.
                editmultiple fenetremultiple = new editmultiple(Mydate, Mytypeid, SelectedProduct.produitid, Mydocumentid, false, false, 0, null, 0, null, false, null);

                fenetremultiple.Closed += Editmultiple_Closed;

                fenetremultiple.ShowDialog();
               
            }
          

            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

     
    }
}
