/*
 * Turns a text value read from an imported row into the numeric id of the lookup record whose
 * label matches it, picking which in-memory collection to search from a table name. Each case of
 * the switch follows the same pattern on one collection: it compares the item with one label
 * property, ignoring case, and the first match wins. A found record yields its id. A known table
 * with no match yields 0. An unrecognised table name, or any exception, yields -1, and an
 * exception's message is shown to the user first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Controls.Primitives;
using System.Net.Http;
using System.Text.Json;
using Galvalia.Model;
using DevExpress.Xpf.Editors;
using Syncfusion.XlsIO;
using DevExpress.Data;
using DevExpress.Mvvm.Collections;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour importxlsView.xaml
    /// </summary>
    public partial class importxlsView : Window
    {
        /// <summary>
        /// tablename is matched exactly and case-sensitively against the case labels, so "Groupe"
        /// or "groupe " reaches default and returns -1. item, by contrast, is compared ignoring
        /// case; calling ToString on a string returns the same text.
        /// </summary>
        private long get_id_etrange(string tablename, string item)
        {
            // The try wraps every lookup. A null item throws at item.ToString(), and a null label
            // on any record throws at its ToLower(); both land in the catch, which returns -1
            // instead of letting the exception reach the caller.
            try
            {
                switch (tablename)
                {
                    case "groupe":
                        // Both sides are lowered with the current culture before the equality
                        // test. So "Boissons" in the sheet matches a groupe whose groupelibelle is
                        // "BOISSONS", and its groupeid is returned. Spaces are not trimmed, so
                        // "Boissons " matches nothing and gives 0.
                        var resultgroupe = allgroupe.Where(x => x.groupelibelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        // FirstOrDefault gives null when no label matches, the only way this
                        // branch returns 0. If several records share the label in any casing, the
                        // one earliest in allgroupe wins.
                        if (resultgroupe != null)
                            return resultgroupe.groupeid;
                        else
                            return 0;
                        
                    case "fournisseur":
                       
                        // Suppliers are matched on their nom property rather than on a libelle
                        // field.
                        var resultfornisseur = allfournisseur.Where(x => x.nom.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultfornisseur != null)
                            return resultfornisseur.fournisseurid;
                        else
                            return 0;
                       
                    case "site":
                        // Sites are matched on a property called libelle. So are promo codes,
                        // tariffs, commission modes, currencies, piece modes and the client and
                        // supplier category tables below.
                        var resultsite = allsite.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultsite != null)
                            return resultsite.siteid;
                        else
                            return 0;
                       
                    case "codepromo":
                        var resultcodepromo = allcodepromo.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultcodepromo != null)
                            return resultcodepromo.codepromoid;
                        else
                            return 0;
                       
                    case "tarif":
                        var resulttarif = alltarif.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resulttarif != null)
                            return resulttarif.tarifid;
                        else
                            return 0;
                       
                    case "modecommission":

                        var resultmodecommission = allmodecommission.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultmodecommission != null)
                            return resultmodecommission.modecommissionid;
                        else
                            return 0;
                       
                    case "category3":
                        // Each category level compares its own level-specific label and returns
                        // that level's id. A label held only in allcategory3 resolves under
                        // "category3" but gives 0 under "category" or "category2".
                        var resultcategory3 = allcategory3.Where(x => x.category3libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultcategory3 != null)
                            return resultcategory3.category3id;
                        else
                            return 0;
                       
                    case "category4":
                        var resultcategory4 = allcategory4.Where(x => x.category4libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultcategory4 != null)
                            return resultcategory4.category4id;
                        else
                            return 0;
                       
                    case "category2":
                        var resultcategory2 = allcategory2.Where(x => x.category2libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultcategory2 != null)
                            return resultcategory2.category2id;
                        else
                            return 0;
                       
                    case "category":
                        var resultcategory = allcategory.Where(x => x.categorylibelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultcategory != null)
                            return resultcategory.categoryid;
                        else
                            return 0;
                       
                    case "sousfamille":

                        // Sub-families use sousfamillelibelle, a separate collection from the
                        // families searched under "famille".
                        var resultsousfamille = allsousfamille.Where(x => x.sousfamillelibelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultsousfamille != null)
                            return resultsousfamille.sousfamilleid;
                        else
                            return 0;
                       
                    case "taxefamille":

                        // Tax families are matched on taxefamillelibelle and return taxefamilleid,
                        // independently of the product family tables.
                        var resultTaxefamille = alltaxefamille.Where(x => x.taxefamillelibelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultTaxefamille != null)
                            return resultTaxefamille.taxefamilleid;
                        else
                            return 0;
                       
                    case "unite":
                        // Units are matched on unitestockage, so the cell must hold that exact
                        // storage-unit text, in any casing, for an id other than 0.
                        var resultunite = allunite.Where(x => x.unitestockage.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultunite != null)
                            return resultunite.uniteid;
                        else
                            return 0;
                       
                    case "typeproduit":
                        // Product types compare typeproduitlibelle and return typeproduitid.
                        var resultTypeproduit = alltypeproduit.Where(x => x.typeproduitlibelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultTypeproduit != null)
                            return resultTypeproduit.typeproduitid;
                        else
                            return 0;
                       
                    case "famille":
                        var resultfamille = allfamille.Where(x => x.famillelibelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultfamille != null)
                            return resultfamille.familleid;
                        else
                            return 0;
                       
                    case "fournisseurcategorie2":
                        // "fournisseurcategorie2" and "fournisseurcategorie" search separate
                        // collections. Because case labels must match exactly, neither table name
                        // ever reaches the other branch.
                        var resultFourniseurcat2 = allfournisseurcategorie2.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultFourniseurcat2 != null)
                            return resultFourniseurcat2.fournisseurcategorie2id;
                        else
                            return 0;
                       
                    case "fournisseurcategorie":
                        var resultFourniseurcat = allfournisseurcategorie.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultFourniseurcat != null)
                            return resultFourniseurcat.fournisseurcategorieid;
                        else
                            return 0;
                       
                    case "fournisseurfamille":

                        // Supplier families are matched on fournisseurfamillelibelle, not on a
                        // libelle field like the supplier categories above.
                        var resultFournisseurfamille = allfournisseurfamille.Where(x => x.fournisseurfamillelibelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultFournisseurfamille != null)
                            return resultFournisseurfamille.fournisseurfamilleid;
                        else
                            return 0;
                       
                    case "employee":
                        // Employees are matched on name, so two employees whose names differ only
                        // in case both match, and the first in allemployee is returned.
                        var resultemployee = allemployee.Where(x => x.name.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultemployee != null)
                            return resultemployee.employeeid;
                        else
                            return 0;
                       
                    case "devise":
                        var resultdevise = alldevise.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultdevise != null)
                            return resultdevise.deviseid;
                        else
                            return 0;
                       
                    case "modepiece":
                        var resultmodepiece = allmodepiece.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultmodepiece != null)
                            return resultmodepiece.modepieceid;
                        else
                            return 0;
                       
                    case "clientfamille":
                        // Client families, like the client categories after them, compare libelle
                        // and return their own id field.
                        var resultclientfamille = allclientfamille.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultclientfamille != null)
                            return resultclientfamille.clientfamilleid;
                        else
                            return 0;
                       
                    case "clientcategorie2":
                        var resultclientcat2 = allclientcategorie2.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultclientcat2 != null)
                            return resultclientcat2.clientcategorie2id;
                        else
                            return 0;
                       
                    case "clientcategorie":
                        // The last named case. Like every named case, it returns before leaving
                        // the switch, whether or not a record was found.
                        var resultclientcat = allclientcategorie.Where(x => x.libelle.ToLower() == item.ToString().ToLower()).FirstOrDefault();
                        if (resultclientcat != null)
                            return resultclientcat.clientcategorieid;
                        else
                            return 0;
                        
                    // Any table name not listed above breaks out of the switch without returning.
                    // Control then falls through to the -1 at the end, with no message shown.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception's message text is displayed, not its type or stack. A dialog
                // appears for each call that throws, so a column with many failing cells produces
                // one dialog per cell.
                DXMessageBox.Show(ex.Message);

            }
            // Reached only from the default branch or after the catch, since every named case
            // returns inside the switch. -1 therefore means an unknown table or a failed lookup,
            // as distinct from 0, a known table with no matching label.
            return -1;
        }
    }
}
