/*
 * Refreshes the sale-detail view model after changes and sets the discount rate Myremise.
 * Refreshparent reloads the detail grid, then asks the parent view model, chosen by Mytypeid, to
 * refresh. RefreshProduct reads a saved product again and swaps it into LookUpproduits while
 * keeping the selection. The discount comes from quantity tiers (Verifremisebyinterval) or from
 * active promotions (VerifPromo). Reflection helpers read and write properties by name, and the
 * methods here catch their own exceptions, returning 0, null or "" where a value is expected.
 */
using System;
using System.Linq;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;
using static System.ComponentModel.Design.ObjectSelectorEditor;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.Native;
namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
        void Refreshparent()
        {
            try
            {
                // The grid is reloaded before the parent refresh, so the detail lines are current
                // first.
                remplir_griddet();
                // Declared dynamic so myrefresh binds at run time on whichever parent type
                // matched, with no shared interface needed. If Mytypeid matches no case, or the
                // parent is not of that case's type, thehandler stays null, the call below throws,
                // and the empty catch ends the method.
                dynamic thehandler = null;
                switch (Mytypeid)
                {
                    case 0:
                        {
                            thehandler = ((ISupportParentViewModel)this).ParentViewModel as cdevisViewModel;
                            break;
                        }
                    case 1:
                        {
                            thehandler = ((ISupportParentViewModel)this).ParentViewModel as ccommandeViewModel;
                            break;
                        }
                    case 2:
                        {
                            thehandler = ((ISupportParentViewModel)this).ParentViewModel as cblViewModel;
                            break;
                        }
                    // Code 20 is listed among the others; case order has no effect in a switch.
                    case 20:
                        {
                            thehandler = ((ISupportParentViewModel)this).ParentViewModel as cbltViewModel;
                            break;
                        }
                    case 3:
                        {
                            thehandler = ((ISupportParentViewModel)this).ParentViewModel as cfactureViewModel;
                            break;
                        }
                    case 4:
                        {
                            thehandler = ((ISupportParentViewModel)this).ParentViewModel as cticketViewModel;
                            break;
                        }
                    case 5:
                        {
                            thehandler = ((ISupportParentViewModel)this).ParentViewModel as cbrViewModel;
                            break;
                        }
                    case 6:
                        {
                            thehandler = ((ISupportParentViewModel)this).ParentViewModel as cavoirViewModel;
                            break;
                        }
                }

                thehandler.myrefresh();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Reads the product again without change tracking and puts it back in LookUpproduits at
        /// the same index, or appends it when it is not listed yet. A null argument or a null list
        /// ends the method with nothing changed.
        /// </summary>
        public void RefreshProduct(produit produitenregistre)
        {
            try
            {
                if (produitenregistre == null)
                {
                    return;
                }

                if (LookUpproduits == null)
                {
                    return;
                }
                // If the product no longer exists in the database, newprodd is null and that null
                // goes into the list.
                produit newprodd = produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.produitid == produitenregistre.produitid), false).FirstOrDefault();
                produit oldselectedproduit = this.SelectedProduct;
                object oldcurmyselectedProduct = MyCurrentItem;

                // IndexOf gives -1 when no lookup entry has this produitid (oldpro null), which
                // selects the append branch.
                var oldpro = LookUpproduits.FirstOrDefault(i => i.produitid == produitenregistre.produitid);
                int myind = LookUpproduits.IndexOf(oldpro);
                if (myind >= 0)
                {
                    LookUpproduits[myind] = newprodd;
                    // Both values are cleared before being restored, so the later assignments are
                    // a real change of value even when the same object is put back.
                    this.MyCurrentItem = null;
                    this.SelectedProduct = null;
                    if (oldselectedproduit != null)
                    {
                        Myproduitid = oldselectedproduit.produitid;
                        RaisePropertyChanged(nameof(Myproduitid));
                        // If the refreshed product is the selected one, the selection moves to the
                        // new instance, so it matches the element now in the list.
                        if (Myproduitid == produitenregistre.produitid)
                        {
                            oldselectedproduit = newprodd;
                        }
                        this.SelectedProduct = oldselectedproduit;
                        // In add mode, prices are recalculated from the refreshed product data.
                        if (this.ISADD)
                        {
                            Remplirprix(null);
                        }
                    }
                    if (oldcurmyselectedProduct != null)
                    {
                        this.MyCurrentItem = oldcurmyselectedProduct;
                        RaisePropertyChanged(nameof(MyCurrentItem));
                    }
                }
                else
                {
                    // A product not yet listed is taken as newly created. It is appended, a new
                    // detail line is started with Adddetail, and only then is it selected.
                    LookUpproduits.Add(newprodd);
                    this.Adddetail();
                    Myproduitid = newprodd.produitid;
                    RaisePropertyChanged(nameof(Myproduitid));
                    this.SelectedProduct = newprodd;
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// The DevExpress Command attribute exposes this method to the view as a bindable command.
        /// </summary>
        [Command]

        public void Refreshdetail()
        {
            try
            {
                remplir_griddet();
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Looks up a public property by name with reflection. A missing property, a null object or
        /// a value that cannot become decimal gives 0. A property holding null also gives 0,
        /// because Convert.ToDecimal(null) is 0.
        /// </summary>
        decimal getmyvalue(object? myObject, string nameproperty)
        {
            try
            {
                System.Reflection.PropertyInfo propertyInfo = myObject.GetType().GetProperty(nameproperty);
                if (propertyInfo == null)
                {
                    return 0;
                }

                return Convert.ToDecimal(propertyInfo.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }


        }




        /// <summary>
        /// When the runtime type differs from the property type, the value goes through
        /// Convert.ChangeType, so int 5 written to a decimal property becomes 5m. A null myval
        /// makes GetType throw, so nothing is written. Any conversion failure is swallowed, and the
        /// property keeps its old value.
        /// </summary>
        void setmyvalue(object? myObject, string nameproperty, object myval)
        {
            try
            {
                System.Reflection.PropertyInfo propertyInfo = myObject.GetType().GetProperty(nameproperty);
                if (propertyInfo == null)
                {
                    return;
                }

                var mytypep = propertyInfo.PropertyType;
                if (myval.GetType() != propertyInfo.PropertyType)
                {
                    propertyInfo.SetValue(myObject, Convert.ChangeType(myval, propertyInfo.PropertyType), null);


                }
                else
                {
                    propertyInfo.SetValue(myObject, myval, null);

                }

            }
            catch (Exception ex)
            {

            }


        }

        /// <summary>
        /// Separates two cases: a missing property or an error gives "", while a property that
        /// holds null gives null.
        /// </summary>
        string? getmyvaluestring(object? myObject, string nameproperty)
        {
            try
            {
                System.Reflection.PropertyInfo propertyInfo = myObject.GetType().GetProperty(nameproperty);
                if (propertyInfo == null)
                {
                    return "";
                }
                object valeurpropriete = propertyInfo.GetValue(myObject, null);
                if (valeurpropriete == null)
                {
                    return null;
                }
                else
                {
                    return (valeurpropriete.ToString());
                }

            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// A property holding null gives DateTime.MinValue, not null, since
        /// Convert.ToDateTime(null) returns that. The method returns null only when the property is
        /// missing or the conversion fails.
        /// </summary>
        DateTime? getmyvaluedate(object? myObject, string nameproperty)
        {
            try
            {
                System.Reflection.PropertyInfo propertyInfo = myObject.GetType().GetProperty(nameproperty);
                if (propertyInfo == null)
                {
                    return null;
                }

                return Convert.ToDateTime(propertyInfo.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return null;
            }


        }
        /// <summary>
        /// Convert.ToInt32 rounds fractional values to the nearest even integer: 2.5 gives 2 and
        /// 3.5 gives 4. Overflow or a failed conversion gives 0.
        /// </summary>
        int getmyvalueint(object? myObject, string nameproperty)
        {
            try
            {
                System.Reflection.PropertyInfo propertyInfo = myObject.GetType().GetProperty(nameproperty);
                if (propertyInfo == null)
                {
                    return 0;
                }

                return Convert.ToInt32(propertyInfo.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        long getmyvaluelong(object? myObject, string nameproperty)
        {
            try
            {
                System.Reflection.PropertyInfo propertyInfo = myObject.GetType().GetProperty(nameproperty);
                if (propertyInfo == null)
                {
                    return 0;
                }

                return Convert.ToInt64(propertyInfo.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Sets Myremise from the quantity tiers of the selected product. It first tries a tier
        /// whose range qte1..qte2 contains Myqte. Failing that, it takes the tier with the highest
        /// qte1 not above Myqte. Example tiers: 1–9 at 0, 10–49 at 5, 100–199 at 10. A quantity of
        /// 70 falls in no range, so the fallback picks qte1 = 10 and sets 5. A quantity below every
        /// qte1 leaves Myremise unchanged.
        /// </summary>
        void Verifremisebyinterval()
        {
            try
            {
                if (this.SelectedProduct == null)
                {
                    return;
                }

                tarifproduitdet? mytariteByInter;

                {
                    // With no ordering, overlapping ranges give whichever matching row the
                    // database returns first.
                    mytariteByInter = mycontext.tarifproduitdets.AsNoTracking().Where(x => (x.produitid == this.SelectedProduct.produitid && x.qte1 <= this.Myqte) && (x.qte2 >= this.Myqte)).FirstOrDefault();
                    if (mytariteByInter != null)
                    {
                        this.Myremise = mytariteByInter.remise;
                    }
                    else
                    {

                        var tarifpalier = mycontext.tarifproduitdets.AsNoTracking().Where(x => (x.produitid == this.SelectedProduct.produitid && x.qte1 <= this.Myqte)).OrderByDescending(x => x.qte1).FirstOrDefault();
                        if (tarifpalier != null)
                        {
                            this.Myremise = tarifpalier.remise;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }
        decimal Myhtachat { get; set; }
        decimal Myttcachat { get; set; }
        /// <summary>
        /// Applies the first applicable promotion to Myremise and sets iscurentpromo. The product's
        /// own promotion is checked first, then promo codes. A null date bound counts as
        /// open-ended. If nothing matches, Myremise and iscurentpromo keep their previous values.
        /// </summary>
        void VerifPromo()
        {
            try
            {
                if (this.SelectedProduct == null)
                {
                    return;
                }
                if (this.SelectedProduct.promoactif && this.SelectedProduct.promoactif && this.SelectedProduct.remiseduau > 0 && (this.SelectedProduct.datedebutremise == null || this.SelectedProduct.datedebutremise <= DateTime.Now) && (this.SelectedProduct.datefinremise == null || this.SelectedProduct.datefinremise >= DateTime.Now))
                {
                    this.Myremise = this.SelectedProduct.remiseduau;
                    iscurentpromo = true;
                    return;
                }

                // Promotion order is the database order, with no sort. The loop stops at the first
                // promotion that applies, so a later one with a bigger discount is never
                // considered.
                var myprms = mycontext.codepromos.AsNoTracking().Where(x => x.promoactif && x.remiseduau > 0 && (x.datedebut == null || x.datedebut <= DateTime.Now) && (x.datefin == null || x.datefin >= DateTime.Now)).ToList();
                foreach (var pp in myprms)
                {
                    // A public promotion applies to every product without checking its detail
                    // rows.
                    if (pp.promopublic)
                    {
                        this.Myremise = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                    else
                    {
                        // Only detail rows with modeid 0 are considered. The query is deferred, so
                        // each Where below runs its own database query.
                        var detailspromo = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid == 0);

                        {

                            // Matching goes from group, to family, to sub-family, and the first
                            // level that matches applies the promotion's discount.
                            if (SelectedProduct.groupeid != null && detailspromo.Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault() != null)
                            {
                                this.Myremise = pp.remiseduau;
                                iscurentpromo = true;
                                break;
                            }
                            else if (detailspromo.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault() != null)
                            {
                                this.Myremise = pp.remiseduau;
                                iscurentpromo = true;
                                break;
                            }
                            else if (detailspromo.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault() != null)
                            {
                                this.Myremise = pp.remiseduau;
                                iscurentpromo = true;
                                break;
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }

        }
    }
}
