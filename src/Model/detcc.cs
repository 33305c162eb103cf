/*
 * Defines the detcc entity that Entity Framework Core maps to a table, linked to a ccommande, a
 * produit and a site, and optionally to a detcdevis and a produit2. It also defines a static
 * projection that fills the class's NotMapped fields. GetProduitInfo does not query the database
 * itself. It adds a Select to the query it is given, which copies the stored columns into a new
 * detcc and derives the remaining quantity, unit net price, document labels and margin figures
 * from them. Nothing runs until the caller enumerates the returned query.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class detcc
    {
        /// <summary>
        /// Composes a projection over any detcc query, so filters and ordering can be applied
        /// before or after it. Values read through navigations such as x.ccommande.client.nom and
        /// x.detcdevis.cdevis.cdevisnumero come from the projection itself, without Include on the
        /// caller's side.
        /// </summary>
        public static IQueryable<detcc> GetProduitInfo(IQueryable<detcc> query)
        {
           
            // Every division here is guarded by qte != 0, and each derived decimal is rounded to 3
            // places. taillelibelle and couleurlibelle fall back to an empty string when there is
            // no produit2. docnumero is "Commande:" followed by the ccommande number, and doctype
            // is always "BL".
            return query.Select(x => new detcc()
            {
                detccid = x.detccid,
                produitid = x.produitid,
                produit = x.produit,
                taxefamilleid = x.taxefamilleid,
                ccommandeid = x.ccommandeid,
                ccommande = x.ccommande,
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
                detcdevisid = x.detcdevisid,
                detcdevis = x.detcdevis,
                cdevisnumero = (x.detcdevis.cdevis.cdevisnumero).ToString(),
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                description = x.description,
                descriptiontechnique = x.descriptiontechnique,
                ordre = x.ordre,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                prodid = x.prodid,
                qtereste = x.qte - x.qtetrans,
                docnumero = "Commande:" + (x.ccommande.ccommandenumero).ToString(),
                raison = x.ccommande.client.nom,
                doctype = "BL",
                ttcnet = Math.Round(x.qte != 0 ? x.totalttcnet / x.qte : 0, 3),
                taillelibelle = ((x.produit2 != null)?x.produit2.taille.taillelibelle :""),
                couleurlibelle = ((x.produit2 != null) ? x.produit2.couleur.couleurlibelle:""),
                unite = mydbinit.getunite(x.produit.uniteid),
                htachat = x.htachat,
                ttcachat = x.ttcachat,
                margeht = Math.Round(x.totalhtnet - (x.htachat * x.qte), 3),
                margettc = Math.Round(x.totalttcnet - (x.ttcachat * x.qte), 3),
                margeuht = Math.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat, 3),
                margeuttc = Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat, 3),
                pmargeht = Math.Round(((x.htachat > 0 ? (((x.qte != 0 ? x.totalhtnet/x.qte : 0) - x.htachat) / x.htachat) * 100 : 100)), 3),
                pmargettc = Math.Round(((x.ttcachat > 0 ? (((x.qte != 0 ? x.totalttcnet/x.qte : 0) - x.ttcachat) / x.ttcachat) * 100 : 100)), 3),
                uniteventeid = x.uniteventeid,
                unitevente = x.unitevente,
                qtedemande = x.qtedemande,
                qteprod = x.qteprod,
                lotvente = x.lotvente,
                nbrunite = x.nbrunite,
                qtebyunite = x.qtebyunite,
                modestock = x.modestock,
                qteplanning = x.qteplanning,
            });

        }


        /// <summary>
        /// Primary key for the row.
        /// </summary>
        [Key]
        public long detccid { get; set; }
        public long ccommandeid { get; set; }
        public virtual ccommande ccommande { get; set; }
        public long produitid  { get; set; }
        public virtual produit produit  { get; set; }
        public int taxefamilleid { get; set; }
        [DataType(DataType.Currency)]
        public decimal ht { get; set; }
        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }
        [DataType(DataType.Currency)]
        public decimal qtedemande { get; set; }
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
        /// Nullable, so a line may exist without a detcdevis. cdevisnumero in the projection is
        /// read through this navigation.
        /// </summary>
        public long? detcdevisid { get; set; }
        public virtual detcdevis detcdevis { get; set; }
        /// <summary>
        /// Amount already transferred. The projection subtracts it from qte to get qtereste.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal qtetrans { get; set; }
        public decimal qteprod { get; set; }
        public decimal qteplanning { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public string description { get; set; }
        public string descriptiontechnique { get; set; }
        public int ordre { get; set; }
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// NotMapped fields below have no column, so they are empty or zero on entities loaded
        /// directly. They carry values only when filled, for example by GetProduitInfo.
        /// </summary>
        [NotMapped]
        public string cdevisnumero { get; set; }
        /// <summary>
        /// Computed as qte - qtetrans, for example 10 - 4 = 6. It is negative if more was
        /// transferred than ordered.
        /// </summary>
        [NotMapped]
        public decimal qtereste { get; set; }
        [NotMapped]
        public string docnumero { get; set; }
        [NotMapped]
        public string doctype { get; set; }
        /// <summary>
        /// totalttcnet divided by qte, rounded to 3 places. For example, 119 / 10 gives 11.9. It is
        /// 0 when qte is 0.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        [NotMapped]
        public string unite { get; set; }
        /// <summary>
        /// Unit purchase price. The margin fields multiply it by qte or subtract it from a unit
        /// price.
        /// </summary>
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        /// <summary>
        /// totalhtnet - htachat * qte. For example, 100 - 6 * 10 gives 40. margettc uses the TTC
        /// columns the same way.
        /// </summary>
        [NotMapped]
        public decimal margeht { get; set; }
        [NotMapped]
        public decimal margettc { get; set; }
        /// <summary>
        /// Unit net price minus htachat. For example, 100 / 10 - 6 gives 4. When qte is 0 the unit
        /// price is taken as 0, so the result is -htachat.
        /// </summary>
        [NotMapped]
        public decimal margeuht { get; set; }
        [NotMapped]
        public decimal margeuttc { get; set; }
        /// <summary>
        /// Unit margin as a percent of htachat. For example, (10 - 6) / 6 * 100 gives 66.667. It is
        /// fixed at 100 when htachat is 0 or below, and -100 when qte is 0 with a positive htachat.
        /// pmargettc follows the same rule with ttcachat.
        /// </summary>
        [NotMapped]
        public decimal pmargeht { get; set; }
        [NotMapped]
        public decimal pmargettc { get; set; }
        [NotMapped]
        public ObservableCollection<detcc> dtcts { get; set; }

        public int? uniteventeid { get; set; }
        public virtual unitevente unitevente { get; set; }
        public string lotvente { get; set; }
        public decimal nbrunite { get; set; }
        public decimal qtebyunite { get; set; }
        /// <summary>
        /// Filled by the projection from the nom of the ccommande's client.
        /// </summary>
        [NotMapped]
        public string raison
        {
            get;
            set;
        }
        public int modestock { get; set; }
        public long webid { get; set; }
    }
}
