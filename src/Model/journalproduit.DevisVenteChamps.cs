/*
 * Turns quote detail lines into journal rows, one per line, and declares the row's fields. Many
 * fields are marked NotMapped, so Entity Framework leaves them out of the table mapping. The
 * fields without that mark are detid, familleid, sousfamilleid, produitid, produit2id, qte,
 * qtereduction, prixreduction, ht, ttc, totalht, totalhtnet, tva, taxe1 and taxe2.
 * GetProduitcdevis fills the header fields from the quote line and its quote, and leaves the
 * report fields at their defaults.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Globalization;
using System.Windows;
using System.Data;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// This is read once, when the type is first initialized, so later changes to the thread's
        /// culture do not reach it.
        /// </summary>
        private static CultureInfo cul = CultureInfo.CurrentCulture;

        /// <summary>
        /// Builds a deferred query, so nothing runs here. The try/catch only covers building the
        /// expression. Errors raised later, when the caller enumerates the result, are not caught
        /// here.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitcdevis(IQueryable<detcdevis> query, ObservableCollection<client> cc)
        {
            try
            {
                // transfere is true only when the whole quoted quantity has been transferred.
                // ttcnet is the net unit price: totalttcnet divided by qte, rounded to 3 decimals
                // (100 / 3 gives 33.333). Both totalttc and totalttcnet come from the net total,
                // and tva comes from vtva. typeid is always 0 and the labels are fixed to
                // Devis/Vente. tiers is "" when cc is null. Taille and Couleur stay null for lines
                // without a produit2.
                return query.Select(x => new journalproduit
                {
                    detid = x.detcdevisid,

                    produitid = x.produitid,
                    description = x.description,
                    ht = x.ht,
                    qte = x.qte,
                    qtetrans = x.qtetrans,
                    transfere = (x.qte == x.qtetrans),
                    totalht = x.totalht,
                    ttc = x.ttc,
                    ttcnet = x.qte == 0 ? 0 : Math.Round(x.totalttcnet / x.qte, 3),

                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttcnet,
                    tva = x.vtva,
                    date = x.cdevis.cdevisdate,

                    typeid = 0,
                    clientid = x.cdevis.clientid,
                    siteid = x.cdevis.siteid,
                    tiers = cc == null ? "" : cc.Where(v => v.clientid == x.cdevis.clientid).Select(v => v.nom).FirstOrDefault(),

                    docid = x.cdevisid,
                    docnumero = x.cdevis.cdevisnumero,
                    commercial = x.cdevis.employee.name,
                    doclibelle = "Devis",
                    doctype = "Vente",

                    produit2id = x.produit2id,
                    Taille = x.produit2id != null ? x.produit2.taille.taillelibelle : null,
                    Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle : null,
                });
            }
            catch (Exception)
            {
                // Callers get null instead of a query and must check for it before composing or
                // enumerating.
                return null;
            }
        }

        #region Entete des documents

        /// <summary>
        /// For quote rows this is set from qte == qtetrans, not read from storage.
        /// </summary>
        [NotMapped]
        public bool transfere { get; set; }
        /// <summary>
        /// For quote rows this holds detcdevisid, the id of the source detail line.
        /// </summary>
        public long detid { get; set; }

        /// <summary>
        /// The quote projection always writes 0 here.
        /// </summary>
        [NotMapped]
        public int typeid { get; set; }

        public int familleid { get; set; }
        public int sousfamilleid { get; set; }
        public long produitid { get; set; }
        [NotMapped]
        public produit produit { get; set; }
        [NotMapped]
        public produit2 produit2 { get; set; }
        [NotMapped]
        public int? categoryid { get; set; }
        [NotMapped]
        public int? category4id { get; set; }
        /// <summary>
        /// When this is null, the projection does not follow the produit2 navigation, and Taille
        /// and Couleur stay null.
        /// </summary>
        public long? produit2id { get; set; }
        [NotMapped]
        public string Taille { get; set; }
        [NotMapped]
        public string Couleur { get; set; }

        /// <summary>
        /// For quote rows this is copied from the quote header, not from the detail line.
        /// </summary>
        [NotMapped]
        public int siteid { get; set; }
        [NotMapped]
        public string sitelibelle { get; set; }
        [NotMapped]
        public int siterecepteurid { get; set; }
        [NotMapped]
        public string siterecepteurlibelle { get; set; }

        /// <summary>
        /// Taken from the quote header, and also the key used to look up the tiers name in the
        /// client collection.
        /// </summary>
        [NotMapped]
        public long clientid { get; set; }
        [NotMapped]
        public long fournisseurid { get; set; }

        [NotMapped]
        public string produitcode { get; set; }
        [NotMapped]
        public string produitlibelle { get; set; }
        [NotMapped]
        public string reference { get; set; }

        /// <summary>
        /// For quote rows this is the quote's date, cdevisdate.
        /// </summary>
        [NotMapped]
        public DateTime date { get; set; }

        /// <summary>
        /// Holds the quote id (cdevisid). docnumero holds the quote number, and the two together
        /// identify the source document.
        /// </summary>
        [NotMapped]
        public long docid { get; set; }
        [NotMapped]
        public long? sourceid { get; set; }
        [NotMapped]
        public string piecetype { get; set; }
        [NotMapped]
        public string doctype { get; set; }
        /// <summary>
        /// Read from the employee linked to the quote.
        /// </summary>
        [NotMapped]
        public string commercial { get; set; }
        [NotMapped]
        public string description { get; set; }
        [NotMapped]
        public string doclibelle { get; set; }
        /// <summary>
        /// For quote lines this is the name of the first entry in cc with a matching clientid; a
        /// customer missing from cc gives no entry, so the name is left null.
        /// </summary>
        [NotMapped]
        public string tiers { get; set; }
        [NotMapped]
        public long docnumero { get; set; }

        [NotMapped]
        public decimal qtevendu { get; set; }
        [NotMapped]
        public decimal qteretour { get; set; }
        /// <summary>
        /// Also the divisor for ttcnet in GetProduitcdevis; a quote line with qte 0 gets ttcnet 0.
        /// </summary>
        public decimal qte { get; set; }
        public decimal qtereduction { get; set; }
        public decimal prixreduction { get; set; }

        [NotMapped]
        public int taxefamilleid { get; set; }
        /// <summary>
        /// Compared with qte to derive transfere.
        /// </summary>
        [NotMapped]
        public decimal qtetrans { get; set; }
        /// <summary>
        /// Copied straight from the quote line's unit price, with no conversion.
        /// </summary>
        public decimal ht { get; set; }
        public decimal ttc { get; set; }
        public decimal totalht { get; set; }

        [NotMapped]
        public decimal remise { get; set; }
        [NotMapped]
        public decimal vremise { get; set; }

        public decimal totalhtnet { get; set; }
        /// <summary>
        /// For quote rows this is the line's vtva value.
        /// </summary>
        public decimal tva { get; set; }
        public decimal taxe1 { get; set; }
        public decimal taxe2 { get; set; }
        [NotMapped]
        public decimal totalttc { get; set; }
        /// <summary>
        /// The quote projection does not set this, even though its value goes into totalttc.
        /// </summary>
        [NotMapped]
        public decimal totalttcnet { get; set; }

        [NotMapped]
        public decimal valeurht { get; set; }
        [NotMapped]
        public decimal valeurttc { get; set; }
        [NotMapped]
        public decimal valeurtotalht { get; set; }
        [NotMapped]
        public decimal valeurtotalttc { get; set; }

        [NotMapped]
        public decimal margeht { get; set; }
        [NotMapped]
        public decimal margettc { get; set; }
        [NotMapped]
        public decimal totalmargeht { get; set; }
        [NotMapped]
        public decimal totalmargettc { get; set; }

        /// <summary>
        /// The per-unit net price computed in GetProduitcdevis, which is 0 when qte is 0.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        [NotMapped]
        public decimal tauxcommission { get; set; }
        [NotMapped]
        public decimal valcommission { get; set; }
        [NotMapped]
        public string nom { get; set; }

        [NotMapped]
        public decimal totalbrutttc { get; set; }
        
        #endregion

        #region Champs complémentaires pour éditions
        /// <summary>
        /// The fields in this region are not filled by GetProduitcdevis and keep their defaults on
        /// quote rows.
        /// </summary>
        [NotMapped]
        public int week { get; set; }

        [NotMapped]
        public decimal qte2 { get; set; }
        [NotMapped]
        public decimal qtediff { get; set; }
        [NotMapped]
        public decimal qtestock { get; set; }

        [NotMapped]
        public string sousfamillelibelle { get; set; }
        [NotMapped]
        public string famillelibelle { get; set; }
        [NotMapped]
        public string categorylibelle { get; set; }
        [NotMapped]
        public string category4libelle { get; set; }
        [NotMapped]
        public long? frsid { get; set; }
        [NotMapped]
        public string frslibelle { get; set; }

        [NotMapped]//Frs
        public decimal paht { get; set; }
        [NotMapped]
        public decimal remiseachat { get; set; }
        [NotMapped]
        public decimal pattc { get; set; }
        [NotMapped]
        public decimal pvht { get; set; }
        [NotMapped]
        public decimal pvttc { get; set; }
        [NotMapped]
        public decimal tvaachat { get; set; }
        [NotMapped]
        public decimal tvavente { get; set; }
        [NotMapped]
        public decimal dcachat { get; set; }
        [NotMapped]
        public decimal dcvente { get; set; }
        [NotMapped]
        public decimal fodecachat { get; set; }
        [NotMapped]
        public decimal fodecvente { get; set; }

        //Frs
        [NotMapped]
        public decimal totalcoutht { get; set; }
        [NotMapped]
        public decimal totalcoutttc { get; set; }

        /// <summary>
        /// Numbered stock quantities, one per extra slot. The quote projection leaves them all at
        /// 0.
        /// </summary>
        [NotMapped]
        public decimal qtestock2 { get; set; }
        [NotMapped]
        public decimal qtestock3 { get; set; }
        [NotMapped]
        public decimal qtestock4 { get; set; }
        [NotMapped]
        public decimal qtestock5 { get; set; }

        /// <summary>
        /// Numbered transfer quantities, parallel to qtetrans. Quote rows leave them at 0.
        /// </summary>
        [NotMapped]
        public decimal qtetrans2 { get; set; }
        [NotMapped]
        public decimal qtetrans3 { get; set; }
        [NotMapped]
        public decimal qtetrans4 { get; set; }
        [NotMapped]
        public decimal qtetrans5 { get; set; }

        [NotMapped]
        public decimal qtt { get; set; }
        [NotMapped]
        public decimal qtepart { get; set; }

        /// <summary>
        /// Numbered incoming quantities, also left at 0 by the quote projection.
        /// </summary>
        [NotMapped]
        public decimal qteent2 { get; set; }
        [NotMapped]
        public decimal qteent3 { get; set; }
        [NotMapped]
        public decimal qteent4 { get; set; }
        [NotMapped]
        public decimal qteent5 { get; set; }

        /// <summary>
        /// Numbered outgoing quantities, also left at 0 by the quote projection.
        /// </summary>
        [NotMapped]
        public decimal qtesor2 { get; set; }
        [NotMapped]
        public decimal qtesor3 { get; set; }
        [NotMapped]
        public decimal qtesor4 { get; set; }
        [NotMapped]
        public decimal qtesor5 { get; set; }
        #endregion
    }
}
