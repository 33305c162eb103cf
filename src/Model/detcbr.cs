/*
 * Defines an Entity Framework entity for line rows that link to a cbr header and a produit, and
 * optionally to a produit2, detcbl or detcfacture row. It also has static helpers that turn
 * queries of these rows into new instances filled with derived values. Both GetProduitInfo
 * overloads copy the stored columns through a Select and compute per-unit net values, margins and
 * margin percentages. The second overload also fills cblid and cfactureid through getdocid.
 * gettaille and getcouleur look up label text in an already loaded produit2 list and return an
 * empty string when the id is null or the lookup fails.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    /// <summary>
    /// Each instance is one line row. taillelibelle, couleurlibelle, the margin fields, ttcnet,
    /// remiseglobal, cblid and cfactureid are NotMapped, so they get values only from the
    /// projections below.
    /// </summary>
    public class detcbr
    {
        /// <summary>
        /// Returns a deferred projection, so nothing runs until the caller enumerates the result.
        /// Example: qte 4, totalhtnet 100 and htachat 20 give margeht 100 - 80 = 20, margeuht 25 -
        /// 20 = 5 and pmargeht (5 / 20) * 100 = 25.
        /// </summary>
        public static IQueryable<Model.detcbr> GetProduitInfo(IQueryable<Model.detcbr> query)
        {
            // Every quotient checks qte for zero and uses 0 in that case. The percentage margins
            // are 100 when the purchase price is zero or negative. remiseglobal is the share of
            // totalht removed to reach totalhtnet: 200 and 150 give (1 - 0.75) * 100 = 25, and it
            // is 0 when totalht is not positive. The taille and couleur labels are empty when no
            // produit2 is linked.
            return query.Select(x => new Model.detcbr
            {
                detcbrid = x.detcbrid,
                produitid = x.produitid,
                produit = x.produit,
                cbrid = x.cbrid,
                cbr = x.cbr,
                ht = x.ht,
                qte = x.qte,
                qtetrans = x.qtetrans,
                totalht = x.totalht,
                totalhtnet = x.totalhtnet,
                ttc = x.ttc,
                remise = x.remise,
                remise2 = x.remise2,
                totalttc = x.totalttc,
                totalttcnet = x.totalttcnet,
                taxe1 = x.taxe1,
                taxe2 = x.taxe2,
                taxe3 = x.taxe3,
                taxe4 = x.taxe4,
                tva = x.tva,
                vtaxe1 = x.vtaxe1,
                vtaxe2 = x.vtaxe2,
                vtaxe3 = x.vtaxe3,
                vtaxe4 = x.vtaxe4,
                vtva = x.vtva,
                detcblid = x.detcblid,
                detcbl = x.detcbl,
                siteid=x.siteid,
                site=x.site,
                date=x.date,
                description=x.description,
                largeur=x.largeur,
                longueur=x.longueur,
                surface=x.surface,
                ordre=x.ordre,
                produit2id=x.produit2id,
                produit2=x.produit2,
                taxefamilleid=x.taxefamilleid ,
                prodid=x.prodid,
                ttcnet = Math.Round(x.qte != 0 ? x.totalttcnet / x.qte : 0, 3),
                taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                htachat = x.htachat,
                ttcachat = x.ttcachat,
                margeht = Math.Round(x.totalhtnet - (x.htachat * x.qte), 3),
                margettc = Math.Round(x.totalttcnet - (x.ttcachat * x.qte), 3),
                margeuht = Math.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0) - (x.htachat), 3),
                margeuttc = Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0) - (x.ttcachat), 3),
                pmargeht = Math.Round((x.htachat > 0 ? (((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat)/ x.htachat) * 100 : 100), 3),
                pmargettc = Math.Round((x.ttcachat > 0 ? (((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat) / x.ttcachat) * 100 : 100), 3),
                lotvente = x.lotvente,
                remiseglobal = x.totalht>0? (Convert.ToDecimal(1) - (x.totalhtnet / x.totalht)) * 100:0,
                modestock = x.modestock
            });
        }
        /// <summary>
        /// Builds the same projection as the other overload without ttcnet, remiseglobal and
        /// modestock, and reads cblid and cfactureid from the linked detcbl and detcfacture rows
        /// through getdocid.
        /// </summary>
        public static IQueryable<detcbr> GetProduitInfo(IQueryable<detcbr> query, IQueryable<produit2> myprod2)
        {
            // Runs the produit2 query at once through GetProduit2Info and buffers its rows in a
            // list.
            List<produit2> myproduit2 = Model.produit2.GetProduit2Info(myprod2).ToList();
            // Uses the same fallbacks as the first overload. With qte 0 the unit value is 0, so
            // htachat 10 gives pmargeht (0 - 10) / 10 * 100 = -100.
            return query.Select(x => new Model.detcbr
            {
                detcbrid = x.detcbrid,
                produitid = x.produitid,
                produit = x.produit,
                cbrid = x.cbrid,
                cbr = x.cbr,
                ht = x.ht,
                qte = x.qte,
                qtetrans = x.qtetrans,
                totalht = x.totalht,
                totalhtnet = x.totalhtnet,
                ttc = x.ttc,
                remise = x.remise,
                remise2 = x.remise2,
                totalttc = x.totalttc,
                totalttcnet = x.totalttcnet,
                taxe1 = x.taxe1,
                taxe2 = x.taxe2,
                taxe3 = x.taxe3,
                taxe4 = x.taxe4,
                tva = x.tva,
                vtaxe1 = x.vtaxe1,
                vtaxe2 = x.vtaxe2,
                vtaxe3 = x.vtaxe3,
                vtaxe4 = x.vtaxe4,
                vtva = x.vtva,
                detcblid = x.detcblid,
                detcbl = x.detcbl,
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                description = x.description,
                largeur = x.largeur,
                longueur = x.longueur,
                surface = x.surface,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                cblid = getdocid(x.detcbl,true),
                cfactureid = getdocid(x.detcfacture, false),
                ordre = x.ordre,
                taxefamilleid = x.taxefamilleid,
                prodid = x.prodid,
                htachat = x.htachat,
                ttcachat = x.ttcachat,
                margeht =Math.Round(x.totalhtnet - (x.htachat * x.qte),3),
                margettc = Math.Round(x.totalttcnet  - (x.ttcachat * x.qte),3),
                margeuht = Math.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0) - (x.htachat),3),
                margeuttc = Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0)  - (x.ttcachat),3),
                pmargeht = Math.Round(x.htachat > 0 ? (((x.qte != 0 ? x.totalhtnet / x.qte : 0)  - x.htachat) / x.htachat) * 100 : 100,3),
                pmargettc = Math.Round(x.ttcachat  > 0 ? (((x.qte != 0 ? x.totalttcnet / x.qte : 0)  - x.ttcachat) / x.ttcachat) * 100 : 100,3),
                lotvente=x.lotvente,
            });
        }
        /// <summary>
        /// Reads a header id from a line object: cblid when isbl is true, cfactureid otherwise. A
        /// null object gives null, and any exception inside the try also leaves the result null.
        /// </summary>
        public static long? getdocid(Object myentety,bool isbl)
        {
            long? myid = null;
            try
            {
                if (myentety!=null)
                {
                if (isbl)
                {
                   // The as cast yields null for an object of another type, and the exception that
                   // follows from reading its id is caught below, so the method returns null.
                   detcbl mydt= myentety as detcbl;
                    myid = mydt.cblid;
                }
                else
                {
                    detcfacture mydt = myentety as detcfacture;
                    myid = mydt.cfactureid;
                }
                }
            }
            catch (Exception e)
            {

               
            }
            return myid;
        }

        /// <summary>
        /// Finds the taille label for a produit2 id in a list that is already loaded. The id is
        /// parsed from the object's string form before the try, so a non-numeric value throws to
        /// the caller.
        /// </summary>
        public static string gettaille(Object produit2, List<produit2> myqery)
        {

            long myproduit2 = 0;
            if (produit2 == null) return "";
            myproduit2 = long.Parse(produit2.ToString());
            string mytaille = "";
            try
            {
                // FirstOrDefault gives null when no row matches, and the catch turns that case, or
                // a missing taille, into an empty label.
                mytaille = myqery.Where(p => p.produit2id == myproduit2).FirstOrDefault().taille.taillelibelle;
            }
            catch (Exception ex)
            {

            }
            return mytaille;
        }
        /// <summary>
        /// Works like gettaille but returns the couleur label, with the same handling of null ids,
        /// parsing and rows that don't match.
        /// </summary>
        public static string getcouleur(object produit2, List<produit2> myqery)
        {
            long myproduit2 = 0;
            if (produit2 == null) return "";
            myproduit2 = long.Parse(produit2.ToString());
            string mycouleur = "";
            try
            {
                mycouleur = myqery.Where(p => p.produit2id == myproduit2).FirstOrDefault().couleur.couleurlibelle;
            }
            catch (Exception)
            {

            }
            return mycouleur;
        }

		[Key]
		public long detcbrid { get; set; }
        public long cbrid { get; set; }
        public virtual cbr cbr { get; set; }

        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        public int taxefamilleid { get; set; }
        [DataType(DataType.Currency)]
        public decimal ht { get; set; }
        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }
        /// <summary>
        /// Divisor for every per-unit value in the projections; a zero quantity makes those values
        /// 0.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalht { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise2 { get; set; }
        /// <summary>
        /// Net total that margeht, margeuht, pmargeht and remiseglobal are measured against.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal totalhtnet { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe1 { get; set; }

        [DataType(DataType.Currency)]
        public decimal vtaxe1 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe2 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe2 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe3 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe3 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe4 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe4 { get; set; }

        [DataType(DataType.Currency)]
        public decimal tva { get; set; }

        [DataType(DataType.Currency)]
        public decimal vtva { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        /// <summary>
        /// Basis for ttcnet and the margins computed from ttc values.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal totalttcnet { get; set; }

        /// <summary>
        /// Nullable, so a line may have no detcbl row, and getdocid then yields a null cblid.
        /// </summary>
        public long? detcblid { get; set; }
        public virtual detcbl detcbl { get; set; }
        public decimal qtetrans { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }

        public DateTime date { get; set; }

        public string description { get; set; }
        public decimal largeur { get; set; }
        public decimal longueur { get; set; }
        public decimal surface { get; set; }

        /// <summary>
        /// Not mapped and not set by either projection.
        /// </summary>
        [NotMapped]
        public string client { get; set; }

        public int ordre { get; set; }

        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }


        /// <summary>
        /// Nullable link, so a line may have no detcfacture row, and getdocid then yields a null
        /// cfactureid.
        /// </summary>
        public long? detcfactureid { get; set; }
        public virtual detcfacture detcfacture { get; set; }

        [NotMapped]
        public string taillelibelle { get; set; }

        [NotMapped]
        public string couleurlibelle { get; set; }

        [NotMapped]
        public long? cblid { get; set; }

        [NotMapped]
        public long? cfactureid { get; set; }

        public int prodid { get; set; }

        /// <summary>
        /// Set only by the first overload, as totalttcnet / qte rounded to three decimals.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; } 
        /// <summary>
        /// Unit purchase price. The margins subtract htachat * qte and ttcachat * qte from the net
        /// totals.
        /// </summary>
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }

        [NotMapped]
        public decimal margeht { get; set; }

        [NotMapped]
        public decimal margettc { get; set; }

        [NotMapped]
        public decimal margeuht { get; set; }

        [NotMapped]
        public decimal margeuttc { get; set; }

        /// <summary>
        /// Percentage of htachat, or 100 when htachat is not above zero; pmargettc applies the same
        /// rule to ttcachat.
        /// </summary>
        [NotMapped]
        public decimal pmargeht { get; set; }

        [NotMapped]
        public decimal pmargettc { get; set; }

        /// <summary>
        /// Not mapped and not filled by either projection.
        /// </summary>
        [NotMapped]
        public System.Collections.ObjectModel.ObservableCollection<detcbr> dtcts { get; set; }

        public string lotvente { get; set; }

        public int modestock { get; set; }

        /// <summary>
        /// Filled only by the first overload, and left unrounded while the margins are rounded to
        /// three decimals.
        /// </summary>
        [NotMapped]
        public decimal remiseglobal { get; set; }

        /// <summary>
        /// Empty parameterless constructor used by the new expressions in both projections.
        /// </summary>
        public detcbr()
		{

		}
	}
}
