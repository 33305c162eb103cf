/*
 * Resolves a table name to the name of the parent document it belongs to, and declares two plain
 * data holders nested in the view model. The resolver is a single exact-match string switch where
 * a header table and its line table share one parent, so both resolve to the same value. Any
 * unlisted name yields null. Actionitem pairs an Id with a Name, and newolditem carries one key
 * with libelle, old and new text, modeaction, a visibility flag and an ordering number. None of
 * these members holds shared state or needs calls in any order.
 */
using DevExpress.Mvvm;
using Galvalia;
using Galvalia.Model;
using Microsoft.Xaml.Behaviors;
using System;
using System.Dynamic;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class journaltransactionsviewModel : ViewModelBase
    {


        /// <summary>
        /// Maps an audit record's table name to the parent document type it belongs to. Both a line
        /// table and its header table map to the same parent, so "detcfactures" and "cfactures"
        /// both give "cfacture". Returns null for any name not listed.
        /// </summary>
        public string parentdetailtablename(String tablename)
        {
            // A null tablename does not throw: a switch on a string sends null to the default
            // branch, which returns null.
            try
            {
                // Each listed case overwrites this value and the default branch returns directly,
                // so callers get either a parent name or null.
                string returntable = "";

                // Matching is exact and case-sensitive, so "CFactures" or "cfactures " with a
                // trailing space falls to default and returns null.
                switch (tablename)
                {

                    // Payment line tables resolve to the same parent as their headers,
                    // "creglements" and "freglements", which are listed further down.
                    case "creglementdets":
                        returntable = "creglement";
                        break;


                    case "freglementdets":
                        returntable = "freglement";
                        break;



                    case "detcfactures":
                        returntable = "cfacture";
                        break;

                    case "detffactures":
                        returntable = "ffacture";
                        break;

                    // The line key "detfcs" does not follow the det-plus-header naming, yet it
                    // resolves to "fcommande", the same value as "fcommandes".
                    case "detfcs":
                        returntable = "fcommande";
                        break;

                    // Customer order lines ("detccs") map to "ccommande", the same parent as the
                    // customer order header.
                    case "detccs":
                        returntable = "ccommande";
                        break;

                    case "detcdeviss":
                        returntable = "cdevis";
                        break;

                    case "detfdeviss":
                        returntable = "fdevis";
                        break;

                    case "detfavoirs":
                        returntable = "favoir";
                        break;

                    case "detcavoirs":
                        returntable = "cavoir";
                        break;

                    case "detcbrs":
                        returntable = "cbr";
                        break;

                    case "creglements":
                        returntable = "creglement";
                        break;

                    case "freglements":
                        returntable = "freglement";
                        break;


                    case "cfactures":
                        returntable = "cfacture";
                        break;

                    case "ffactures":
                        returntable = "ffacture";
                        break;

                    case "fournisseurs":
                        returntable = "fournisseur";
                        break;

                    case "clients":
                        returntable = "client";
                        break;

                    case "produits":
                        returntable = "produit";
                        break;

                    case "fcommandes":
                        returntable = "fcommande";
                        break;

                    case "ccommandes":
                        returntable = "ccommande";
                        break;

                    case "cdeviss":
                        returntable = "cdevis";
                        break;

                    case "fdeviss":
                        returntable = "fdevis";
                        break;

                    case "favoirs":
                        returntable = "favoir";
                        break;

                    case "cavoirs":
                        returntable = "cavoir";
                        break;

                    case "cbrs":
                        returntable = "cbr";
                        break;

                    // Header and line keys are listed in pairs here, and each pair resolves to one
                    // parent; for example, "fbrs" and "detfbrs" both give "fbr".
                    case "fbrs":
                        returntable = "fbr";
                        break;

                    case "detfbrs":
                        returntable = "fbr";
                        break;


                    case "fbls":
                        returntable = "fbl";
                        break;

                    case "detfbls":
                        returntable = "fbl";
                        break;

                    case "cbls":
                        returntable = "cbl";
                        break;

                    case "detcbls":
                        returntable = "cbl";
                        break;

                    case "bonsorties":
                        returntable = "bonsortie";
                        break;

                    case "detbonsorties":
                        returntable = "bonsortie";
                        break;

                    // This key has no trailing "s", unlike the other header keys; the plural
                    // "bonentrees" is matched as well.
                    case "bonentree":
                    case "bonentrees":
                        returntable = "bonentree";
                        break;

                    case "detbonentrees":
                        returntable = "bonentree";
                        break;

                    case "inventaires":
                        returntable = "inventaire";
                        break;

                    case "detinventaires":
                        returntable = "inventaire";
                        break;

                    // Only the header form is listed for "depenses" and "stocks", so no line key
                    // in this switch resolves to "depense" or "stock".
                    case "depenses":
                        returntable = "depense";
                        break;
                    case "stocks":
                        returntable = "stock";
                        break;
                    default:
                        return null;
                }
                return returntable;
            }
            catch (Exception) { }
            // This is reached only when the try block throws; the exception is dropped and
            // reported as null, the same result as an unknown name.
            return null;
        }
        /// <summary>
        /// A plain Id and Name pair with no behavior. Outside this view model it is referred to as
        /// journaltransactionsviewModel.Actionitem.
        /// </summary>
        public class Actionitem
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }
        /// <summary>
        /// Carries one entry's key, libelle, olddata, newdata and modeaction with no logic of its
        /// own. Until set, the strings are null, visible is false and ordre is 0.
        /// </summary>
        public class newolditem
        {
            public string key { get; set; }
            public string libelle { get; set; }
            public string olddata { get; set; }
            public string newdata { get; set; }
            public string modeaction { get; set; }
            public bool visible { get; set; }
            public int ordre { get; set; }
        }
    }
}
