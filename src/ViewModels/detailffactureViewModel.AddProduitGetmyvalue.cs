/*
 * Opens a new product editor tab and, when given a saved product, refreshes the product lookup
 * list. It also provides reflection helpers that read or write a property by name. AddProduit
 * builds a ProduitViewModel with this view model as its parent and adds it as a tab.
 * RefreshProduct either replaces the matching entry in LookUpproduits or appends it, then restores
 * the selection and the current row. Every helper swallows exceptions and returns a fallback value
 * instead.
 */
using System;
using Galvalia.ViewModels;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using Galvalia.Model;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Data;
using System.Net.Http;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel:DevExpress.Mvvm.ViewModelBase
    {
        #region DBOpeartion
        [Command]
        public void AddProduit(object obj)
        {
            try
            {
                ViewModelInitInfo initInfo = new ViewModelInitInfo()
                {
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false

                };
                // The long date string carries no time of day, so this tab key is the same for
                // every call made on the same day.
                string guid = "produitViewNew" + DateTime.Now.ToLongDateString();
                var produitVm = ProduitViewModel.Create(null, initInfo, guid, null, 1, false);
                produitVm.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitView(0) { DataContext = produitVm }, "Nouveau Produit", guid));

            }
            catch (Exception ex)
            {

            }
        }
        public void RefreshProduct(produit produitenregistre)
        {
            try
            {
                if (produitenregistre == null || LookUpproduits == null) return;
                // Reads the product again from the database without change tracking and keeps the
                // first result, or null if none matches.
                produit prd = produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.produitid == produitenregistre.produitid), false, 0).FirstOrDefault();
                // The selection and the current grid row are saved here because both are cleared
                // below once the list entry is replaced, and are then set back.
                produit my = SelectedProduct;
                dynamic mydevcur = MyCurrentItem;
                produit prd2 = LookUpproduits.FirstOrDefault(i => i.produitid == produitenregistre.produitid);
                // The result is -1 when the saved product is not yet in the list, which sends
                // control to the append branch.
                int myindex = LookUpproduits.IndexOf(prd2);
                if (myindex >= 0)
                {

                    LookUpproduits[myindex] = prd;
                    MyCurrentItem = null;
                    SelectedProduct = null;
                    if (my != null)
                    {
                        Myproduitid = my.produitid;
                        RaisePropertyChanged("Myproduitid");
                        // If the selected product is the one just saved, the selection moves to
                        // the reloaded instance; otherwise the old selection is set back as it
                        // was.
                        if (Myproduitid == produitenregistre.produitid)
                        {
                            my = prd;
                        }
                        SelectedProduct = my;
                        // Remplirprix runs only when ISADD is true.
                        if (ISADD)
                        {
                            Remplirprix(null);
                        }
                    }
                    if (mydevcur != null)
                    {
                        MyCurrentItem = mydevcur;
                        RaisePropertyChanged("MyCurrentItem");
                    }

                }
                else
                {
                    // A product that is not in the list is skipped when it is a stock item not
                    // flagged for purchase. Otherwise it is appended, Adddetail runs, and it
                    // becomes the selection.
                    if (!prd.isachat && prd.isstock) return;
                    LookUpproduits.Add(prd);
                    Adddetail();
                    Myproduitid = prd.produitid;
                    RaisePropertyChanged("Myproduitid");
                    SelectedProduct = prd;
                }

            }
            catch (Exception ex)
            {

            }
        }
        [Command]
        public void Refreshdetail()
        {

            try
            {
                // Any exception while rebuilding the detail grid is ignored.
                remplir_griddet();

            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Helper for binding
        /// <summary>
        /// Convert.ToDecimal turns a null value into 0. A missing property or a failed conversion
        /// also returns 0, so an int 3 gives 3m and an unconvertible value gives 0.
        /// </summary>
        decimal getmyvalue(object myObject, string nameproperty)
        {
            try
            {
                var property = myObject.GetType().GetProperty(nameproperty);
                if (property == null) return 0;
                return Convert.ToDecimal(property.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// The value is assigned without conversion. If its type does not match the property, the
        /// exception is swallowed and nothing is set.
        /// </summary>
        void setmyvalue(object myObject, string nameproperty, object myval)
        {
            try
            {
                var property = myObject.GetType().GetProperty(nameproperty);
                if (property == null) return;
                property.SetValue(myObject, myval, null);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// A missing property gives an empty string, but a null value gives null, so callers can
        /// tell the two cases apart.
        /// </summary>
        string getmyvalue2(object myObject, string nameproperty)
        {
            try
            {
                var property = myObject.GetType().GetProperty(nameproperty);
                if (property == null) return "";
                object obj= property.GetValue(myObject, null);
                if (obj == null) return null;
                return obj.ToString();
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Convert.ToDateTime turns a null value into DateTime.MinValue, not null. Null comes back
        /// only for a missing property or a failed conversion.
        /// </summary>
        DateTime? getmyvaluedate(object myObject, string nameproperty)
        {
            try
            {
                var property = myObject.GetType().GetProperty(nameproperty);
                if (property == null) return null;
                
                return Convert.ToDateTime(property.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds fractional values to the nearest even number, so 2.5 becomes 2
        /// and 3.5 becomes 4.
        /// </summary>
        int getmyvalue3(object myObject, string nameproperty)
        {
            try
            {
                var property = myObject.GetType().GetProperty(nameproperty);
                if (property == null) return 0;
                return Convert.ToInt32(property.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// A value outside the long range throws an overflow exception, which is caught and
        /// returned as 0.
        /// </summary>
        long getmyvaluelong(object myObject, string nameproperty)
        {
            try
            {
                var property = myObject.GetType().GetProperty(nameproperty);
                if (property == null) return 0;
                return Convert.ToInt64(property.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Behaves the same as getmyvalue2: a missing property gives "", a null value gives null.
        /// </summary>
        string getmyvaluestring(object myObject, string nameproperty)
        {
            try
            {
                var property = myObject.GetType().GetProperty(nameproperty);
                if (property == null) return "";
                object obj= property.GetValue(myObject, null);
                if (obj == null) return null;
                return obj.ToString();
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        #endregion
    }
}
