/*
 * Handles row actions on a document's detail grid: deleting a detail line, opening the product
 * panel for editing, and reading an integer property by reflection. A deletion asks for
 * confirmation and, when mydbinit.Istaillecouleur is set and the product has produit2s rows, for a
 * second one. It then works in its own short-lived departmentContext, reloads the grid with
 * remplir_griddet and asks the parent cbrViewModel to refresh.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection.Metadata;
using DevExpress.Mvvm.Internal;
using System.Xml.Linq;
using MimeKit;
using FastReport;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
        /// <summary>
        /// Deletes the selected detail line, or, when sizes and colours are managed and the user
        /// also confirms, every detail line of the same product in this document. Any exception is shown to the user
        /// rather than rethrown.
        /// </summary>
        private void Deletedetailcbr()
        {
            try
            {
                if (myCurrentItem == null)
                {
                    return;
                }
                if (DXMessageBox.Show(ViewResources.Confirmation_Caption, ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {

                    return;
                }
                bool stockingredient2 = false;
                if (mydbinit.Istaillecouleur)
                {
                    // The second prompt appears only when SelectedProduct has at least one
                    // produit2s row; otherwise the single selected line is deleted.
                    if (mycalcul.Count(mycontext.produit2s.Where(x => x.produitid == SelectedProduct.produitid)) > 0)
                    {
                        if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            stockingredient2 = true;
                        }
                    }
                }
                using (var dbcontext = new departmentContext())
                {
                    if (stockingredient2)
                    {

                        // myCurrentItem is read through dynamic, so a row object without produitid
                        // or detcbrid fails at runtime and ends in the catch below.
                        long idproduit = (long)((dynamic)myCurrentItem).produitid;
                        // Marks every line of this document with that product for removal; the
                        // single SaveChanges after the loop writes them together.
                        foreach (var element2 in dbcontext.detcbrs.Where(x => x.cbrid == Mydocumentid && x.produitid == idproduit))
                        {
                            dbcontext.detcbrs.Remove(element2);
                        }
                        dbcontext.SaveChanges();
                    }
                    else
                    {
                        long iddetcbr = (long)((dynamic)myCurrentItem).detcbrid;
                        // If the line no longer exists, nothing is saved, but the grid and parent
                        // are still refreshed.
                        detcbr kk = dbcontext.detcbrs.Where(x => x.detcbrid == iddetcbr).FirstOrDefault();
                        if (kk is not null)
                        {
                            dbcontext.detcbrs.Remove(kk);
                            dbcontext.SaveChanges();
                        }
                    }


                }
                // Runs after the context is disposed, so the grid reloads from what was committed.
                remplir_griddet();
                (((ISupportParentViewModel)this).ParentViewModel as cbrViewModel).myrefresh();

                MyCurrentItem = null;
            }
            catch (Exception ff)
            {
                MessageBox.Show(ff.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [Command]
        public void Editdetail()
        {
            try
            {
                if (!ShowProductsPanel)
                {
                    ShowProductsPanel = true;
                    // Raised by name so bindings see the panel open; calling again while it is
                    // already shown does nothing.
                    this.RaisePropertyChanged("ShowProductsPanel");
                }

            }
            catch (Exception ff)
            {

                DXMessageBox.Show(ff.Message);
            }
        }


        /// <summary>
        /// Returns the named public property as an int, or 0 when the property is missing, the
        /// object is null or conversion fails; for example a string value "12" gives 12 and "abc"
        /// gives 0.
        /// </summary>
        private int getmyvalue3(object myObject, string nameproperty)
        {
            try
            {
                var myproduitProperty = myObject.GetType().GetProperty(nameproperty);

                if (myproduitProperty == null)
                {
                    return 0;
                }

                return Convert.ToInt32(myproduitProperty.GetValue(myObject, null));
            }
            catch (Exception)
            {
                return 0;
            }

        }


    }

}
