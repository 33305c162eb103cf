/*
 * Represents one line of a costing: a product with its quantities, prices, discounts, taxes,
 * weights and 3D-print machine and cost parameters. Properties without NotMapped are stored
 * columns, and the virtual properties link to related records. NotMapped properties are stored
 * nowhere and only get values from code such as GetProduitInfo. GetProduitInfo turns a query over
 * these lines into fresh instances with derived display values added. Callers pass in an already
 * filtered query and enumerate what comes back.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class detchiffrage
    {
        /// <summary>
        /// Only adds a Select to the query, so nothing runs until the caller enumerates the result.
        /// Properties not named in the initializer keep their defaults in the results: zero for the
        /// marge fields and tauxrisque, null for client and libellecomposition.
        /// </summary>
        public static IQueryable<detchiffrage> GetProduitInfo(IQueryable<detchiffrage> query)
        {
            // The catch only covers building the projection. Because execution is deferred, errors
            // raised during enumeration surface at the caller, not here.
            try
            {
                // ht and ttc are filled from the purchase columns htachat and ttcachat, not from
                // their own columns. ttcnet is the unit net TTC price, for example totalttcnet 120
                // with qte 4 gives 30; when qte is 0 it is 0 rather than a division by zero.
                // qtereste is qte minus qtetrans, for example 10 - 3 = 7, and goes negative if
                // more was transferred than ordered. taillelibelle and couleurlibelle fall back to
                // "" when produit2 or its label is null.
                return query.Select(x => new detchiffrage
                {
                    detchiffrageid = x.detchiffrageid,
                    produitid = x.produitid,
                    produit = x.produit,
                    chiffrageid = x.chiffrageid,
                    chiffrage = x.chiffrage,
                    ht = x.htachat,
                    qte = x.qte,
                    qtetrans = x.qtetrans,
                    totalht = x.totalht,
                    totalhtnet = x.totalhtnet,
                    ttc = x.ttcachat,
                    remise = x.remise,
                    remise2 = x.remise2,
                    totalttc = x.totalttc,
                    totalttcnet = x.totalttcnet,
                    vtotalht = x.totalht,
                    vtotalhtnet = x.totalhtnet,
                    vtotalttc = x.totalttc,
                    vtotalttcnet = x.totalttcnet,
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
                    description = x.description,
                    descriptiontechnique = x.descriptiontechnique,
                    poidbrut = x.poidbrut,
                    poidnet = x.poidnet,
                    date = x.date,
                    ordre = x.ordre,
                    taxefamilleid = x.taxefamilleid,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    prodid = x.prodid,
                    ttcnet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                    qtereste = x.qte - x.qtetrans,
                    taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle ?? "":"",
                    couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle ?? "" : "",
                    unite = mydbinit.getunite(x.produit.uniteid),
                    htachat = x.htachat,
                    ttcachat = x.ttcachat,
                    dernierhtnet = x.dernierhtnet,
                    uniteventeid=x.uniteventeid,
                    unitevente=x.unitevente,
                    etatchiffrageid=x.etatchiffrageid,
                    typeprint3d=x.typeprint3d,
                    coutmachineh=x.coutmachineh,
                    cure=x.cure,
                    coutmachinecureh=x.coutmachinecureh,
                    fraisgeneral=x.fraisgeneral,
                    fraismo = x.fraismo,
                    fraisfixe = x.fraisfixe,
                    fraisautre = x.fraisautre,
                    fraisconsommable=x.fraisconsommable,
                    prixubuildtak =x.prixubuildtak,
                    prixubuse =x.prixubuse,
                    prixutank =x.prixutank,
                    fraiswash =x.fraiswash,
                    fraisformauto =x.fraisformauto,
                    tempsprintcuremn =x.tempsprintcuremn,
                    tempsprinth =x.tempsprinth,
                    machinecureid=x.machinecureid,
                    machinecure=x.machinecure,
                    machineid=x.machineid,
                    machine=x.machine,
                });
            }
            catch (Exception ex)
            {
                // On failure the caller gets null instead of a query, so the result must be
                // null-checked before use.
                return null;
            }
        }
        /// <summary>
        /// Primary key of the line; chiffrageid ties it to its parent costing.
        /// </summary>
        [Key]
        public long detchiffrageid { get; set; }
        public long chiffrageid { get; set; }
        public virtual chiffrage chiffrage { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        /// <summary>
        /// Both machine links are nullable and point to the same machine type: one for the main
        /// machine, one for the cure step.
        /// </summary>
        public int? machineid { get; set; }
        public virtual machine machine { get; set; }
        public int? machinecureid { get; set; }
        public virtual machine machinecure { get; set; }
        public int taxefamilleid { get; set; }
        /// <summary>
        /// The Currency data type is only a display and formatting hint and is also put on qte,
        /// which is a quantity; it does not change storage.
        /// </summary>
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
        /// Subtracted from qte to derive qtereste in GetProduitInfo.
        /// </summary>
        public decimal qtetrans { get; set; }
        public string description { get; set; }
        public string descriptiontechnique { get; set; }
        public decimal poidbrut { get; set; }
        public decimal poidnet { get; set; }
        /// <summary>
        /// Filled only by the projection, from the result of mydbinit.getunite for the product's
        /// uniteid.
        /// </summary>
        [NotMapped]
        public string unite { get; set; }
        public DateTime date { get; set; }
        [NotMapped]
        public client client { get; set; }
        public int ordre { get; set; }
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Derived values that exist only on instances built by GetProduitInfo; entities loaded
        /// directly leave them at zero or null.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        [NotMapped]
        public decimal qtereste { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        /// <summary>
        /// The projection copies these purchase prices both to themselves and to ht and ttc.
        /// </summary>
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        /// <summary>
        /// None of the margin fields is computed in this class, so they stay zero unless calling
        /// code fills them.
        /// </summary>
        [NotMapped]
        public decimal margeht { get; set; }
        [NotMapped]
        public decimal margettc { get; set; }
        [NotMapped]
        public decimal margeuht { get; set; }
        [NotMapped]
        public decimal margeuttc { get; set; }
        [NotMapped]
        public decimal pmargeht { get; set; }
        [NotMapped]
        public decimal pmargettc { get; set; }
        [NotMapped]
        public decimal dernierhtnet { get; set; }

        public int? uniteventeid { get; set; }
        public virtual unitevente unitevente { get; set; }
        public virtual int etatchiffrageid { get; set; }
        /// <summary>
        /// Print time and cure time are kept as separate decimals next to the hourly costs of the
        /// main and cure machines.
        /// </summary>
        public decimal tempsprinth { get; set; }
        public decimal tempsprintcuremn { get; set; }
        public int typeprint3d { get; set; }
        public decimal coutmachineh { get; set; }
        /// <summary>
        /// Flags whether a cure step applies; machinecureid and coutmachinecureh hold that step's
        /// machine and cost.
        /// </summary>
        public bool cure { get; set; }
        public decimal coutmachinecureh { get; set; }
        public decimal fraisgeneral { get; set; }
        public decimal fraismo { get; set; }
        public decimal fraisfixe { get; set; }
        public decimal fraisautre { get; set; }
        public decimal fraisconsommable { get; set; }
        public decimal prixutank { get; set; }
        public decimal fraiswash { get; set; }
        public decimal fraisformauto { get; set; }
        public decimal prixubuildtak { get; set; }
        public decimal prixubuse { get; set; }
        /// <summary>
        /// Stored, but left out of the GetProduitInfo projection, so projected instances always
        /// show 0 here.
        /// </summary>
        public decimal tauxrisque { get; set; }

        /// <summary>
        /// Never set in this class.
        /// </summary>
        [NotMapped]
        public string libellecomposition { get; set; }
        /// <summary>
        /// The v totals are copies of the stored totals taken at projection time; changing them
        /// does not touch the stored columns.
        /// </summary>
        [NotMapped]
        public decimal vtotalhtnet { get; set; }
        [NotMapped]
        public decimal vtotalttcnet { get; set; }
        [NotMapped]
        public decimal vtotalht { get; set; }
        [NotMapped]
        public decimal vtotalttc { get; set; }
    }
}
