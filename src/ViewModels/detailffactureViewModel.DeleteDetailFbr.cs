/*
 * Deletes invoice detail lines after the user confirms, then reloads the grid and clears the
 * current row. When size/colour mode is on and the selected product has produit2s entries, a
 * second prompt can widen the delete to every line of that product in the document. The deletes
 * run on a new departmentContext that is disposed afterwards. Errors are shown in a message box.
 */
using System;
using System.Linq;
using DevExpress.Mvvm;
using Galvalia.Model;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Views;
using System.Media;
using DevExpress.Mvvm.Native;
using System.ComponentModel.Design;
using System.Net.Http.Json;
using DevExpress.Data;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
        private void Deletedetailfbr()
        {
            try
            {
                if (myCurrentItem == null) return;
                // Any answer other than Yes, including closing the box, stops here and changes
                // nothing.
                if (DXMessageBox.Show(ViewResources.Confirmation_Caption, ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { return; }
                // This stays false unless the second prompt gets a Yes, so by default only the one
                // row is deleted.
                bool qte = false;
                if (mydbinit.Istaillecouleur)
                {
                    // This count is based on SelectedProduct, not on the current row, and it runs
                    // on the shared mycontext.
                    if (mycalcul.Count(mycontext.produit2s.Where(x => x.produitid == SelectedProduct.produitid)) != 0)
                    {
                        if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) { qte = true; }

                    }
                }
                using  (departmentContext mycontext = new departmentContext()) { 
                if (qte == true)
                {
                    // This removes every detfbrs row of this document with this produitid.
                    foreach (var dr in mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid && x.produitid == getmyvaluelong(myCurrentItem, "produitid")))
                    {
                        mycontext.detfbrs.Remove(dr);
                    }
                    mycontext.SaveChanges();
                }
                else
                {
                    // The row is found by its detfbrid key, and nothing is saved if it no longer
                    // exists.
                    var dr = mycontext.detfbrs.Where(x => x.detfbrid == getmyvaluelong(myCurrentItem, "detfbrid")).FirstOrDefault();
                    
                    if (dr != null)
                    {  
                        mycontext.detfbrs.Remove(dr);
                        mycontext.SaveChanges();
                    }
                }
                }
                // The grid reloads even when no row was removed.
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
