/*
 * Carries one flat row describing a product in a purchase proposal: codes and labels, family,
 * group and category classification, sale and purchase prices with taxes and discounts, stock
 * flags and levels, proposal quantities and the owning site. It has no behaviour; every member is
 * an auto-property that a query or mapper fills and callers read. Nullable members may be absent
 * in the source row, while the others fall back to zero, false or DateTime.MinValue when not set.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vpropositionachat
    {

        public long produitid { get; set; }
        public string produitcode { get; set; }
        public string produitlibelle { get; set; }
        public string produitlibellecourt { get; set; }


        public int typeproduitid { get; set; }
        public string reference { get; set; }
        public string barcode2 { get; set; }

        public int familleid { get; set; }
        public string famillelibelle { get; set; }
        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }
        /// <summary>
        /// groupeid is nullable, unlike familleid and sousfamilleid, so a product without a group
        /// reads null here rather than 0.
        /// </summary>
        public int? groupeid { get; set; }
        public string groupelibelle { get; set; }
        public bool declinaison { get; set; }
        public int taxefamilleid { get; set; }

        public decimal ht_vente { get; set; }
        public decimal ttc_vente { get; set; }
        public decimal remise_vente { get; set; }
        public decimal tvavente { get; set; }
        public decimal dcvente { get; set; }
        public decimal fodecvente { get; set; }
        public string tarif { get; set; }
        public bool promoactif { get; set; }
        public decimal remiseduau { get; set; }
        /// <summary>
        /// These are the bounds of the discount window. Either may be null, so date comparisons
        /// against them must handle an open start or end.
        /// </summary>
        public DateTime? datedebutremise { get; set; }
        public DateTime? datefinremise { get; set; }


        public bool isfidelite { get; set; }
        public decimal remise_max { get; set; }

        /// <summary>
        /// The supplier and all four category levels are optional; each id is nullable, and the
        /// paired label can be null alongside it.
        /// </summary>
        public long? fournisseurid { get; set; }
        public string fournisseurlibelle { get; set; }
        public int? categoryid { get; set; }
        public string categorylibelle { get; set; }
        public int? category2id { get; set; }
        public string category2libelle { get; set; }
        public int? category3id { get; set; }
        public string category3libelle { get; set; }
        public int? category4id { get; set; }
        public string category4libelle { get; set; }

        public decimal cout_revient { get; set; }
        public decimal dernachat { get; set; }

        public decimal prix_revient { get; set; }
        public decimal ht_achat { get; set; }
        public decimal ttc_achat { get; set; }
        public decimal remise_achat { get; set; }
        public decimal tvaachat { get; set; }
        public decimal fodecachat { get; set; }
        public decimal dcachat { get; set; }



        public string codebalance { get; set; }
        public string typeproduitlibelle { get; set; }
        public bool ispesable { get; set; }
        public string dlcbalance { get; set; }

        public bool isvente { get; set; }
        public bool isachat { get; set; }
        public bool isstock { get; set; }
        public decimal qtestock { get; set; }
        public string unitevente { get; set; }
        public decimal ht_vente2 { get; set; }
        public decimal ttc_vente2 { get; set; }
        public decimal remise_vente2 { get; set; }
        public int? categoriewebid { get; set; }
        /// <summary>
        /// Only these two members are virtual, so a derived type can override them; the rest cannot
        /// be overridden.
        /// </summary>
        public virtual string categorieweblibelle { get; set; }
        public virtual string categoriewebsouslibelle { get; set; }
        public long webid { get; set; }
        public bool isventeweb { get; set; }

        /// <summary>
        /// qtestockmin, qtedemande and qtevalide are decimal, so fractional quantities are kept.
        /// Nothing in this class ties qtevalide to qtedemande or to qtestock.
        /// </summary>
        public decimal qtestockmin { get; set; }
        public decimal qtedemande { get; set; }
        public decimal qtevalide { get; set; }
        public string description { get; set; }
        public string description2 { get; set; }
        /// <summary>
        /// dateproposition and datecreation are non-nullable, so an unset value reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime dateproposition { get; set; }
       
        public DateTime datecreation  { get; set; }


        /// <summary>
        /// siteid is a plain int, so each row belongs to exactly one site; it is 0 when unset.
        /// </summary>
        public int siteid { get; set; }
        public string sitelibelle { get; set; }


        public string libelle { get; set; }
        public string libelle2 { get; set; }



    }
}
