/*
 * Adds static helpers to produit that work on a product query passed in by the caller. One trims
 * each product to a chosen set of fields, one proposes the next scale code for weighed products,
 * and one proposes the next product code. The code generator picks a rule from a pattern, taken
 * from the company settings or from the caller. It finds the highest existing matching code,
 * increments its numeric tail and keeps its width. Getcode also reads mydbinit.mysociete and can
 * show a message box.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Xpf.Core;

namespace Galvalia.Model
{
    public partial class produit
    {

        public static IQueryable<produit> GetProduitInfo2(IQueryable<produit> query)
        {
            try
            {
                // Each row becomes a new produit holding only the listed columns and navigation
                // values, and every other field keeps its default. Select is deferred, so the data
                // source is only queried when the caller enumerates the result.
                var result = query.Select(x => new produit
                {
                    produitid = x.produitid,
                    produitlibelle = x.produitlibelle,
                    produitcode = x.produitcode,
                    reference = x.reference,

                    categoryid = x.categoryid,
                    category = x.category,
                    typeproduitid = x.typeproduitid,
                    familleid = x.familleid,
                    sousfamilleid = x.sousfamilleid,

                    typeproduit = x.typeproduit,
                    famille = x.famille,
                    sousfamille = x.sousfamille,

                    ht_vente = x.ht_vente,
                    ttc_vente = x.ttc_vente,
                    remise_vente = x.remise_vente,
                    ht_achat = x.ht_achat,
                    ttc_achat = x.ttc_achat,
                    description = x.description,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,

                    barcode2 = x.barcode2,
                    tvaachat = x.tvaachat,
                    tvavente = x.tvavente,
                    fodecachat = x.fodecachat,
                    fodecvente = x.fodecvente,
                    dcachat = x.dcachat,
                    dcvente = x.dcvente,
                    pamp = x.pamp,
                    dernachat = x.dernachat,
                    nomchimique = x.nomchimique,
                    prix_revient = x.prix_revient,
                });
                return result;
            }
            catch (Exception e)
            {
                // Callers get null instead of an exception if building the projection fails, so
                // they must check for null.
                return null;
            }

        }

        /// <summary>
        /// Returns the next five-digit scale code, one above the highest codebalance among weighed
        /// products of type 5, or "00001" when there is none or the stored value is not numeric.
        /// </summary>
        public static string GetCodeBalance(IQueryable<produit> query)
        {
            string Codebalance = "00001";
            if (Codebalance == null || Codebalance == "")
            {
                Codebalance = "00001";
            }

            try
            {
                // Max runs over the filtered codebalance values only, so products that are not
                // weighed or of another type never raise the result.
                var codebalanceprc = query.Where(x => x.ispesable == true && x.typeproduitid == 5).Select(x => x.codebalance).Max();

                if (codebalanceprc != null)
                {
                    // A highest value of "00042" gives 43, formatted as "00043". The format pads
                    // to at least five digits, so 100000 stays "100000".
                    Codebalance = (Convert.ToInt64(codebalanceprc) + 1).ToString("00000");

                }
            }
            catch (Exception a)
            {
                // Any failure, including a conversion error on a non-numeric codebalance, falls
                // back to the first code.
                return "00001";
            }

            return Codebalance;
        }

        /// <summary>
        /// Returns a proposed next produitcode, or null when the sousfamille or marque rule builds
        /// a code that already exists. The optional ids and labels are only read by the branch
        /// whose pattern they belong to.
        /// </summary>
        public static string Getcode(IQueryable<produit> query, string debutproduitcode2 = "", int saisonid = 0, int familleid = 0, string saisonlib = "", string famillelib = "", int sousfamilleid = 0, string sousfamillelib = "", int marqueid = 0, string marquelib = "")
        {
            string debutproduitcode = mydbinit.mysociete.debutproduitcode;
            // A non-empty caller pattern wins over the company setting and also selects the first
            // branch below.
            if (!string.IsNullOrEmpty(debutproduitcode2)) { debutproduitcode = debutproduitcode2; }
            if (debutproduitcode == null || debutproduitcode == "")
            {
                debutproduitcode = "1000000001";
            }

            try
            {

                // Branches are tried in order, and each keyword branch also needs its id above
                // zero. For example, a "saisonfamille" setting with saisonid 0 falls through to
                // the global rule in the last branch.
                if (!string.IsNullOrEmpty(debutproduitcode2))
                {
                    // Only codes with the same length and first character as the pattern are
                    // compared. Because they are equally long, descending string order matches
                    // numeric order for all-digit codes.
                    var maxproduitcode = query.Where(x => x.produitcode.Length == debutproduitcode2.Length && x.produitcode.Substring(0, 1) == debutproduitcode2.Substring(0, 1)).Select(x => new produit { produitcode = x.produitcode }).OrderByDescending(x => x.produitcode).FirstOrDefault();
                    if (maxproduitcode != null)
                    {
                        // The new code is the numeric successor of the highest match, for example
                        // "2000000015" gives "2000000016". Leading zeros are kept, as in the
                        // padded branches. If nothing matches, the pattern itself is returned
                        // as the code.
                        var numproduitcode = Convert.ToInt64(maxproduitcode.produitcode) + 1;

                        debutproduitcode = numproduitcode.ToString().PadLeft(maxproduitcode.produitcode.Length, '0');
                    }
                }
                else if (debutproduitcode != null && debutproduitcode.StartsWith("saisonfamille") && saisonid > 0)
                {
                    // The prefix is the season label followed by the family label, for example
                    // "ETE" + "PAN" = "ETEPAN".
                    var productcode = saisonlib + famillelib;
                    var maxproduitcode = query.Select(x => new produit { produitcode = x.produitcode, typeproduitid = x.typeproduitid, category4id = x.category4id, familleid = x.familleid }).Where(x => x.category4id == saisonid && x.familleid == familleid && x.produitcode.StartsWith(productcode)).OrderByDescending(x => x.produitcode).FirstOrDefault();
                    if (maxproduitcode != null)
                    {
                        // The prefix is removed with Replace, and the length of what remains fixes
                        // the padding. "ETEPAN0041" leaves "0041" (width 4), which gives 42 and
                        // "ETEPAN0042".
                        int longueurnumerique = maxproduitcode.produitcode.Replace(productcode, "").Length;
                        // Récupérer la partie numérique et incrémenter

                        var numproduitcode = Convert.ToInt64(maxproduitcode.produitcode.Replace(productcode, "")) + 1;

                        debutproduitcode = productcode + numproduitcode.ToString().PadLeft(longueurnumerique, '0');
                    }
                    else
                    {
                        // With no match, only the keyword in the setting is replaced, so
                        // "saisonfamille0001" becomes "ETEPAN0001". The rest of the setting acts
                        // as the first sequence number.
                        debutproduitcode = debutproduitcode.Replace("saisonfamille", productcode);
                    }


                }
                else if (debutproduitcode != null && debutproduitcode.StartsWith("saisonsousfamille") && saisonid > 0)
                {
                    var productcode = saisonlib + famillelib;
                    // Same increment-and-pad steps as the saisonfamille branch. Only the filter
                    // columns and the placeholder word differ.
                    var maxproduitcode = query.Select(x => new produit { produitcode = x.produitcode, typeproduitid = x.typeproduitid, category4id = x.category4id, sousfamilleid = x.sousfamilleid }).Where(x => x.category4id == saisonid && x.sousfamilleid == familleid && x.produitcode.StartsWith(productcode)).OrderByDescending(x => x.produitcode).FirstOrDefault();
                    if (maxproduitcode != null)
                    {
                        int longueurnumerique = maxproduitcode.produitcode.Replace(productcode, "").Length;
                        // Récupérer la partie numérique et incrémenter

                        var numproduitcode = Convert.ToInt64(maxproduitcode.produitcode.Replace(productcode, "")) + 1;

                        debutproduitcode = productcode + numproduitcode.ToString().PadLeft(longueurnumerique, '0');
                    }
                    else
                    {
                        debutproduitcode = debutproduitcode.Replace("saisonsousfamille", productcode);
                    }

                }
                else if (debutproduitcode != null && debutproduitcode.StartsWith("famillesousfamille") && familleid > 0)
                {
                    var productcode = famillelib + sousfamillelib;
                    // Codes are matched on both family and subfamily ids as well as the combined
                    // label prefix.
                    var maxproduitcode = query.Select(x => new produit { produitcode = x.produitcode, typeproduitid = x.typeproduitid, familleid = x.familleid, sousfamilleid = x.sousfamilleid }).Where(x => x.familleid == familleid && x.sousfamilleid == sousfamilleid && x.produitcode.StartsWith(productcode)).OrderByDescending(x => x.produitcode).FirstOrDefault();
                    if (maxproduitcode != null)
                    {

                        int longueurnumerique = maxproduitcode.produitcode.Replace(productcode, "").Length;
                        // Récupérer la partie numérique et incrémenter

                        var numproduitcode = Convert.ToInt64(maxproduitcode.produitcode.Replace(productcode, "")) + 1;

                        debutproduitcode = productcode + numproduitcode.ToString().PadLeft(longueurnumerique, '0');
                    }
                    else
                    {
                        debutproduitcode = debutproduitcode.Replace("famillesousfamille", productcode);
                    }

                }
                else if (debutproduitcode != null && debutproduitcode.StartsWith("sousfamille") && sousfamilleid > 0)
                {
                    // The expected code length is the setting's length after substitution:
                    // "sousfamille0000" with label "CHA" gives "CHA0000", length 7.
                    var lggart = debutproduitcode.Replace("sousfamille", sousfamillelib).Length;
                    // This rule matches codes by label prefix and exact length only, not by the
                    // product's sousfamilleid.
                    var maxproduitcode = query.Select(x => new produit { produitcode = x.produitcode, typeproduitid = x.typeproduitid, sousfamilleid = x.sousfamilleid }).Where(x => x.produitcode.StartsWith(sousfamillelib) && x.produitcode.Length == lggart).OrderByDescending(x => x.produitcode).FirstOrDefault();
                    if (maxproduitcode != null)
                    {
                        int longueurnumerique = maxproduitcode.produitcode.Replace(sousfamillelib, "").Length;
                        // Récupérer la partie numérique et incrémenter

                        var numproduitcode = Convert.ToInt64(maxproduitcode.produitcode.Replace(sousfamillelib, "")) + 1;

                        debutproduitcode = sousfamillelib + numproduitcode.ToString().PadLeft(longueurnumerique, '0');
                    }
                    else
                    {
                        debutproduitcode = debutproduitcode.Replace("sousfamille", sousfamillelib);
                    }


                    // The built code is looked up once more. A hit means the proposed code is
                    // already taken.
                    var maxproduitcode2 = query.Select(x => new produit { produitcode = x.produitcode, typeproduitid = x.typeproduitid }).Where(x => x.produitcode == debutproduitcode).FirstOrDefault();

                    if (maxproduitcode2 != null)
                    {
                        DXMessageBox.Show("Attention", "Code existe déja");

                        // The user is warned first, then null is returned, and callers must treat
                        // null as no code.
                        return null;
                    }

                }
                else if (debutproduitcode != null && debutproduitcode.StartsWith("marque") && marqueid > 0)
                {
                    // Same length-and-prefix rule as the sousfamille branch, with marquelib as the
                    // prefix.
                    var lggart = debutproduitcode.Replace("marque", marquelib).Length;
                    var maxproduitcode = query.Select(x => new produit { produitcode = x.produitcode, typeproduitid = x.typeproduitid, sousfamilleid = x.sousfamilleid }).Where(x => x.produitcode.StartsWith(marquelib) && x.produitcode.Length == lggart).OrderByDescending(x => x.produitcode).FirstOrDefault();
                    if (maxproduitcode != null)
                    {
                        int longueurnumerique = maxproduitcode.produitcode.Replace(marquelib, "").Length;
                        // Récupérer la partie numérique et incrémenter

                        var numproduitcode = Convert.ToInt64(maxproduitcode.produitcode.Replace(marquelib, "")) + 1;

                        debutproduitcode = marquelib + numproduitcode.ToString().PadLeft(longueurnumerique, '0');
                    }
                    else
                    {
                        debutproduitcode = debutproduitcode.Replace("marque", marquelib);
                    }


                    // The same existence check as the sousfamille branch, with the same warning
                    // and null result.
                    var maxproduitcode2 = query.Select(x => new produit { produitcode = x.produitcode, typeproduitid = x.typeproduitid }).Where(x => x.produitcode == debutproduitcode).FirstOrDefault();

                    if (maxproduitcode2 != null)
                    {
                        DXMessageBox.Show("Attention", "Code existe déja");

                        return null;
                    }

                }
                else
                {
                    // Fallback rule: take the highest code of all products by string order. With
                    // no products, the pattern is returned unchanged.
                    var maxproduitcode = query.Select(x => new produit { produitcode = x.produitcode, typeproduitid = x.typeproduitid }).OrderByDescending(x => x.produitcode).FirstOrDefault();

                    if (maxproduitcode != null)
                    {
                        string input = maxproduitcode.produitcode;

                        // An all-digit code is incremented without padding, so "0099" gives "100".
                        if (input.All(char.IsDigit))
                        {
                            var numproduitcode = Convert.ToInt64(input) + 1;

                            debutproduitcode = numproduitcode.ToString();
                        }
                        else
                        {
                            // Récupérer la partie non numérique
                            string nonNumericPart = new string(input.TakeWhile(c => !char.IsDigit(c)).ToArray());

                            // Récupérer la partie numérique et incrémenter
                            string numericPart = new string(input.SkipWhile(c => !char.IsDigit(c)).ToArray());
                            // A code with no digits starts its sequence at 1, so "ABC" gives
                            // "ABC1". "ART0099" splits into "ART" and "0099" and gives "ART0100".
                            long numeric = 0;
                            if (!String.IsNullOrEmpty(numericPart))
                            {
                                numeric = Convert.ToInt64(numericPart);
                            }
                            numeric++;

                            // Convertir le numérique incrémenté en chaîne de caractères
                            string numericIncremented = numericPart == "" ? numeric.ToString() : numeric.ToString().PadLeft(numericPart.Length, '0');

                            // Recomposer la nouvelle partie numérique avec la partie non numérique
                            debutproduitcode = nonNumericPart + numericIncremented;


                        }
                    }

                }





            }
            catch (Exception ed)
            {

                // Conversion and query errors are rethrown with their stack trace, unlike the
                // other two helpers, which return a fallback.
                throw;
            }
            // The result is the built code or, when no earlier branch changed it, the starting
            // pattern itself.
            return debutproduitcode;
        }
    }
}
