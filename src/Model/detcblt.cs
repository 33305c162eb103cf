/*
 * Describes one stored line row linked to a cblt header, a produit, an optional produit2, an
 * optional detcc and a site, with quantities, prices, two discounts, four taxes plus tva, and
 * purchase costs. The NotMapped members are not columns: only the two static projection methods
 * fill them, copying the stored members and deriving display text and margins in one Select. Both
 * methods only compose a query, so nothing runs until the caller enumerates the returned
 * IQueryable. They differ only in that GetInfodet fills client and leaves prodid at 0, while
 * GetProduitInfo fills prodid and leaves client null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class detcblt
    {

        /// <summary>
        /// Primary key of the line; the cblt, produit, produit2, detcc and site links each pair an
        /// id with a virtual navigation property.
        /// </summary>
        [Key]
        public long detcbltid { get; set; }

        public long cbltid { get; set; }
        public virtual cblt cblt { get; set; }

        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        public int taxefamilleid { get; set; }

        [DataType(DataType.Currency)]
        public decimal ht { get; set; }
        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalht { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise2 { get; set; }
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
        [DataType(DataType.Currency)]
        public decimal totalttcnet { get; set; }
        /// <summary>
        /// Nullable, so a line may exist without a detcc link.
        /// </summary>
        public long? detccid { get; set; }
        public virtual detcc detcc { get; set; }
        public decimal qtetrans { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public string description { get; set; }
        public decimal largeur { get; set; }
        public decimal longueur { get; set; }
        public decimal surface { get; set; }
        public decimal qteretour { get; set; }
        [NotMapped]
        public string client { get; set; }
        [NotMapped]
        public string txtsurface { get; set; }
        public int ordre { get; set; }
        /// <summary>
        /// Nullable; both projections check produit2 against null before reading its taille and
        /// couleur labels, giving "" when it is absent.
        /// </summary>
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        [NotMapped]
        public string unite { get; set; }
        /// <summary>
        /// Neither projection assigns this collection, so it is null in their results.
        /// </summary>
        [NotMapped]
        public ObservableCollection<detcbl> dtcts { get; set; }
        /// <summary>
        /// Net price per unit, computed as totalttcnet / qte, or 0 when qte is 0; for example, 120
        /// over a qte of 4 gives 30.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        /// <summary>
        /// Total margin, computed as totalhtnet minus htachat times qte; for example, 100 - 20 * 4
        /// = 20. margettc uses the ttc totals in the same way.
        /// </summary>
        [NotMapped]
        public decimal margeht { get; set; }
        [NotMapped]
        public decimal margettc { get; set; }
        /// <summary>
        /// Margin per unit, computed as totalhtnet / qte minus htachat; for example, 100 / 4 - 20 =
        /// 5. When qte is 0 the unit price counts as 0, so the result is -htachat.
        /// </summary>
        [NotMapped]

        public decimal margeuht { get; set; }
        [NotMapped]

        public decimal margeuttc { get; set; }
        /// <summary>
        /// Margin as a percentage of htachat; for example, 5 / 20 * 100 = 25. When htachat is not
        /// above 0 it is fixed at 100, which avoids dividing by zero. When qte is 0 and htachat is
        /// positive it comes out as -100.
        /// </summary>
        [NotMapped]

        public decimal pmargeht { get; set; }
        [NotMapped]

        public decimal pmargettc { get; set; }

        /// <summary>
        /// Projects each row into a new detcblt that copies the stored members and navigations,
        /// adds the client name from cblt.client.nom and fills the derived NotMapped values. prodid
        /// is not copied, so it stays 0 here.
        /// </summary>
        public static IQueryable<detcblt> GetInfodet(IQueryable<detcblt> query)
        {
            // txtsurface is set only when both largeur and longueur are above 0, for example
            // "1.5X2" for 1.5 and 2, since "#.###" drops trailing zeros; otherwise it is "". unite
            // is the value mydbinit.getunite returns for the produit's uniteid.
            return query.Select(x => new detcblt
            {
                detcbltid = x.detcbltid,
                produitid = x.produitid,
                produit = x.produit,
                taxefamilleid = x.taxefamilleid,
                cbltid = x.cbltid,
                cblt = x.cblt,
                client = x.cblt.client.nom,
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
                detccid = x.detccid,
                detcc = x.detcc,
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                description = x.description,
                largeur = x.largeur,
                longueur = x.longueur,
                surface = x.surface,
                qteretour = x.qteretour,
                txtsurface = x.largeur > 0 && x.longueur > 0 ? String.Concat(x.largeur.ToString("#.###"), "X", x.longueur.ToString("#.###")) : "",
                ordre=x.ordre,
                produit2id=x.produit2id,
                produit2=x.produit2,
                ttcnet=x.qte != 0 ? x.totalttcnet/x.qte : 0m,
                taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                unite=mydbinit.getunite(x.produit.uniteid),
                htachat=x.htachat,
                ttcachat = x.ttcachat,

                margeht = x.totalhtnet-(x.htachat * x.qte),
                margettc = x.totalttcnet - (x.ttcachat * x.qte),

                margeuht = (x.qte != 0 ? x.totalhtnet / x.qte : 0m) - x.htachat,
                margeuttc = (x.qte != 0 ? x.totalttcnet / x.qte : 0m) - x.ttcachat,

                pmargeht = x.htachat > 0 ? (((x.qte != 0 ? x.totalhtnet / x.qte : 0m) - x.htachat) / x.htachat) * 100 : 100,
                pmargettc = x.ttcachat > 0 ? (((x.qte != 0 ? x.totalttcnet / x.qte : 0m) - x.ttcachat) / x.ttcachat) * 100 : 100
                
            });
        }
       
        /// <summary>
        /// Same projection as GetInfodet, except that it copies prodid and does not set client,
        /// which stays null. The margin, unit price and label rules are identical, so a change to
        /// one formula has to be made in both methods to keep their results in agreement.
        /// </summary>
        public static IQueryable<detcblt> GetProduitInfo(IQueryable<detcblt> query)
        {
            return query.Select(x => new detcblt
            {
                detcbltid = x.detcbltid,
                produitid = x.produitid,
                produit = x.produit,
                taxefamilleid = x.taxefamilleid,
                cbltid = x.cbltid,
                cblt = x.cblt,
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
                detccid = x.detccid,
                detcc = x.detcc,
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                description = x.description,
                largeur = x.largeur,
                longueur = x.longueur,
                surface = x.surface,
                qteretour = x.qteretour,
                txtsurface = x.largeur > 0 && x.longueur > 0 ? String.Concat(x.largeur.ToString("#.###"), "X", x.longueur.ToString("#.###")) : "",
                ordre = x.ordre,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                prodid = x.prodid,
                ttcnet = x.qte != 0 ? x.totalttcnet / x.qte : 0m,
                taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                unite = mydbinit.getunite(x.produit.uniteid),
                htachat = x.htachat,
                ttcachat = x.ttcachat,
                margeht = x.totalhtnet - (x.htachat * x.qte),
                margettc = x.totalttcnet - (x.ttcachat * x.qte),
                margeuht = (x.qte != 0 ? x.totalhtnet / x.qte : 0m) - x.htachat,
                margeuttc = (x.qte != 0 ? x.totalttcnet / x.qte : 0m) - x.ttcachat,
                pmargeht = x.htachat > 0 ? (((x.qte != 0 ? x.totalhtnet / x.qte : 0m) - x.htachat) / x.htachat) * 100 : 100,
                pmargettc = x.ttcachat > 0 ? (((x.qte != 0 ? x.totalttcnet / x.qte : 0m) - x.ttcachat) / x.ttcachat) * 100 : 100
                
            });
        }

       
    }
}
