/*
 * Defines a transfer-line record that links a bontransfert, two sites, a produit and an optional
 * produit2 variant. Each line also holds quantities (qte, qteenvoi, qterecu, qteecart), unit
 * prices, two discounts, four taxes plus TVA with their values, and lot, date and material
 * details. GetProduitInfo reshapes an IQueryable of these lines into new instances. The
 * mydbinit.Istaillecouleur flag decides whether that projection fills the size and colour labels
 * from produit2 or carries the extra material fields instead. gettaille and getcouleur resolve the
 * same labels for one line at a time against an already loaded produit2 list. detbontransfertsview
 * is a flat row holding names, codes and prices as plain values rather than related objects.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia.Model
{
    public class detbontransfert
    {
        /// <summary>
        /// Both branches build fresh objects with an object initializer, so any property left out
        /// keeps its default. detdemandetransfertid and dtcts are copied in neither branch. The
        /// first branch also leaves fabriquantid, emplacementid, typematiereid, their navigations,
        /// poids, grammagegr, largeurmm and longueurm at null or zero. Only the query shape is
        /// built here; the projection runs when the caller enumerates the result.
        /// </summary>
        public static IQueryable<detbontransfert> GetProduitInfo(IQueryable<detbontransfert> query, IQueryable<produit2> myprod2 = null)
        {
            // The flag is read on every call, so each query picks its branch at the moment it is
            // built. When the flag is true, the size and colour labels are derived from the
            // related produit2 rather than copied.
            if (mydbinit.Istaillecouleur)
            {
                // For a line whose produit2 is null, both labels become empty strings. Otherwise
                // they are read through produit2.taille and produit2.couleur, so a line with
                // produit2id 7 gets the taillelibelle and couleurlibelle of variant 7.
                return query.Select(x => new detbontransfert
                {
                    detbontransfertid = x.detbontransfertid,
                    produitid = x.produitid,
                    produit = x.produit,

                    taxefamilleid = x.taxefamilleid,
                    bontransfertid = x.bontransfertid,
                    bontransfert = x.bontransfert,

                    ht = x.ht,
                    qte = x.qte,
                    qteenvoi = x.qteenvoi,
                    qterecu = x.qterecu,
                    qteecart = x.qteecart,
                    pointer = x.pointer,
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
                    siteid = x.siteid,
                    siterecepteurid = x.siterecepteurid,
                    site = x.site,
                    siterecepteur = x.siterecepteur,
                    date = x.date,
                    description = x.description,
                    largeur = x.largeur,
                    longueur = x.longueur,
                    surface = x.surface,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                    couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                    ordre = x.ordre,
                    prodid = x.prodid,
                    dlc = x.dlc,
                    dateproduction = x.dateproduction,
                    lot = x.lot,
                    modestock = x.modestock,
                    etatbontransfertid=x.etatbontransfertid,
                    journalcaisseid = x.journalcaisseid,
                    journalcaisse = x.journalcaisse,
                    modereceptionid =x.modereceptionid,
                    stockorigineid=x.stockorigineid
                });
            }
            // Without the flag, taillelibelle and couleurlibelle are copied from the source line
            // as they stand instead of being looked up. This branch also carries the fabriquant,
            // emplacement and typematiere pairs and the poids, grammagegr, largeurmm and longueurm
            // values that the first branch omits.
            return query.Select(x => new detbontransfert
            {
                detbontransfertid = x.detbontransfertid,
                produitid = x.produitid,
                produit = x.produit,

                taxefamilleid = x.taxefamilleid,
                bontransfertid = x.bontransfertid,
                bontransfert = x.bontransfert,

                ht = x.ht,
                qte = x.qte,
                qteenvoi = x.qteenvoi,
                qterecu = x.qterecu,
                qteecart = x.qteecart,
                couleurlibelle = x.couleurlibelle,
                produit2id = x.produit2id,
                taillelibelle = x.taillelibelle,
                produit2=x.produit2,
                pointer = x.pointer,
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
                siteid = x.siteid,
                siterecepteurid = x.siterecepteurid,
                site = x.site,
                siterecepteur = x.siterecepteur,
                date = x.date,
                description = x.description,
                largeur = x.largeur,
                longueur = x.longueur,
                surface = x.surface,
                prodid = x.prodid,
                ordre = x.ordre,
                dlc = x.dlc,
                dateproduction = x.dateproduction,
                lot = x.lot,
                modestock = x.modestock,
                etatbontransfertid = x.etatbontransfertid,
               journalcaisseid = x.journalcaisseid,
               journalcaisse = x.journalcaisse,
                stockorigineid = x.stockorigineid,
                fabriquantid = x.fabriquantid,
                fabriquant = x.fabriquant,
                emplacementid = x.emplacementid,
                emplacement = x.emplacement,
                typematiereid = x.typematiereid,
                typematiere = x.typematiere,
                poids = x.poids,
                grammagegr = x.grammagegr,
                largeurmm = x.largeurmm,
                longueurm = x.longueurm,
                modereceptionid = x.modereceptionid,
            });
        }

        /// <summary>
        /// Finds the size label for one produit2 id in an in-memory list. The id arrives as object
        /// and becomes a long through ToString and long.Parse, so a boxed 42 gives 42. A null id
        /// returns an empty string before any parsing. Text that is not an integer throws
        /// FormatException outside the try, so that exception reaches the caller.
        /// </summary>
        public static string gettaille(object produit2, System.Collections.Generic.List<produit2> myqery)
        {
            long myproduit2 = 0;
            if (produit2 == null)
            {
                return "";
            }
            myproduit2 = long.Parse(produit2.ToString());
            string taille = "";
            try
            {
                // When no list entry has the id, FirstOrDefault yields null and reading .taille
                // throws. The empty catch turns that case, a null taille and a null list into the
                // empty result, so "" can mean a null id or a label that was not found.
                taille = myqery.Where(p => p.produit2id == myproduit2).FirstOrDefault().taille.taillelibelle;
            }
            catch (Exception)
            { }

            return taille;

        }
        /// <summary>
        /// Same lookup as gettaille, returning the colour label instead. Parsing, the null check
        /// and the empty-string fallback behave the same way, including FormatException escaping
        /// for non-numeric ids.
        /// </summary>
        public static string getcouleur(object produit2, System.Collections.Generic.List<produit2> myqery)
        {
            long myproduit2 = 0;
            if (produit2 == null)
            {
                return "";
            }
            myproduit2 = long.Parse(produit2.ToString());
            string couleur = "";
            try
            {
                couleur = myqery.Where(p => p.produit2id == myproduit2).FirstOrDefault().couleur.couleurlibelle;
            }
            catch (Exception)
            { }

            return couleur;

        }

        [Key]
        public long detbontransfertid { get; set; }

        public long bontransfertid { get; set; }
        public virtual bontransfert bontransfert { get; set; }

        public long? detdemandetransfertid { get; set; }
        public virtual detdemandetransfert detdemandetransfert { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }

        /// <summary>
        /// A second reference to the site type, kept in its own id and navigation pair beside
        /// siteid/site. Both are non-nullable ints, so every line carries both site ids.
        /// </summary>
        public int siterecepteurid { get; set; }
        public virtual site siterecepteur { get; set; }

        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        public int taxefamilleid { get; set; }


        /// <summary>
        /// DataType(Currency) only gives display and validation hints, and nothing in this class
        /// computes any amount. The relations in the trailing notes hold only if the code that
        /// fills a line keeps them; for example, ht 10 and qte 3 should give totalht 30.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal ht { get; set; }            //prix de vente unitaire

        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }            //prix de vente unitaire
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }           //la quantité vendue
        [DataType(DataType.Currency)]
        public decimal totalht { get; set; }       //ht*qte
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }        //la remise% en pourcentage
        [DataType(DataType.Currency)]
        public decimal remise2 { get; set; }        //la remise2% en pourcentage
        [DataType(DataType.Currency)]
        public decimal totalhtnet { get; set; }    //ht*qte-rem%
        [DataType(DataType.Currency)]
        public decimal taxe1 { get; set; }         //TAXE%1
        [DataType(DataType.Currency)]
        public decimal vtaxe1 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe2 { get; set; }         //TAXE%2
        [DataType(DataType.Currency)]
        public decimal vtaxe2 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe3 { get; set; }         //TAXE%3
        [DataType(DataType.Currency)]
        public decimal vtaxe3 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe4 { get; set; }         //TAXE%4
        [DataType(DataType.Currency)]
        public decimal vtaxe4 { get; set; }
        [DataType(DataType.Currency)]
        public decimal tva { get; set; }           //TVA%
        [DataType(DataType.Currency)]
        public decimal vtva { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }      // totalhtnet+vtaxe1+vtaxe2+vtaxe3+vtva
        [DataType(DataType.Currency)]
        public decimal totalttcnet { get; set; }

        public decimal qteecart { get; set; }
        public decimal qteenvoi { get; set; }
        public decimal qterecu { get; set; }

        /// <summary>
        /// Non-nullable, so a line whose date is never assigned holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime date { get; set; }
        public string description { get; set; }
        public decimal largeur { get; set; }
        public decimal longueur { get; set; }
        public decimal surface { get; set; }
        /// <summary>
        /// Nullable. A line without a variant keeps produit2id null, and both GetProduitInfo and
        /// gettaille/getcouleur turn that into empty size and colour labels.
        /// </summary>
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        /// <summary>
        /// DefaultValue is descriptive metadata and assigns nothing. pointer starts false only
        /// because that is the default for bool.
        /// </summary>
        [DefaultValue(false)]
        public bool pointer { get; set; }
        public int ordre { get; set; }

        /// <summary>
        /// Not stored in a column. It gets a value from the first branch of GetProduitInfo, is
        /// copied as it stands by the second branch, and is otherwise null until a caller sets it,
        /// for example from gettaille.
        /// </summary>
        [NotMapped]
        public string taillelibelle { get; set; }
        /// <summary>
        /// Not stored either. It is filled like taillelibelle, through produit2.couleur or
        /// getcouleur.
        /// </summary>
        [NotMapped]
        public string couleurlibelle { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Nullable, like dateproduction, so a line without these dates holds null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? dlc { get; set; }
        public DateTime? dateproduction { get; set; }
        public string lot { get; set; }
        public int modestock { get; set; }
        public int etatbontransfertid { get; set; }

        /// <summary>
        /// Optional link to a journalcaisse. Both GetProduitInfo branches copy the id and the
        /// navigation together.
        /// </summary>
        public long? journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }

        public int modereceptionid { get; set; }

        public int? fabriquantid { get; set; }
        public virtual fabriquant fabriquant { get; set; }
        public int? emplacementid { get; set; }
        public virtual emplacement emplacement { get; set; }
        public int? typematiereid { get; set; }
        public virtual typematiere typematiere { get; set; }
        public decimal poids { get; set; }
        public decimal grammagegr { get; set; }
        public decimal largeurmm { get; set; }
        public decimal longueurm { get; set; }

        public long stockorigineid { get; set; }

        [NotMapped]
        public ObservableCollection<detbontransfert> dtcts { get; set; }
    }

    /// <summary>
    /// A flat row for transfer lines in which sites, product, size and colour appear as ids plus
    /// plain strings instead of navigation objects. It adds product codes, extra price columns,
    /// couleurcode, produitordree and two stock quantities. It declares no key attribute and no
    /// static helpers, and nothing here fills it from detbontransfert.
    /// </summary>
    public class detbontransfertsview
    {
        public long detbontransfertid { get; set; }
        public long bontransfertid { get; set; }
        public long bontransfertnumero { get; set; }

        public int siteid { get; set; }
        public string site { get; set; }

        public int siterecepteurid { get; set; }
        public string siterecepteur { get; set; }

        public long produitid { get; set; }
        public string produitlibelle { get; set; }
        public decimal ttc_vente { get; set; }
        public decimal ht_vente { get; set; }
        public decimal ht_achat { get; set; }
        public decimal ttc_achat { get; set; }
        public string barcode2 { get; set; }
        public string reference { get; set; }
        public string produitcode { get; set; }


        public int taxefamilleid { get; set; }


        [DataType(DataType.Currency)]
        public decimal ht { get; set; }            //prix de vente unitaire

        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }            //prix de vente unitaire
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }           //la quantité vendue
        [DataType(DataType.Currency)]
        public decimal qteenvoi { get; set; }           //la quantité dans le bon d'envoi
        [DataType(DataType.Currency)]
        public decimal qterecu { get; set; }           //la quantité dans bon de livraison
        [DataType(DataType.Currency)]
        public decimal qteecart { get; set; }           //qteenvoi-qterecu

        [DataType(DataType.Currency)]
        public decimal totalht { get; set; }       //ht*qte
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }        //la remise% en pourcentage
        [DataType(DataType.Currency)]
        public decimal remise2 { get; set; }        //la remise% en pourcentage
        [DataType(DataType.Currency)]
        public decimal totalhtnet { get; set; }    //ht*qte-rem%
        [DataType(DataType.Currency)]
        public decimal taxe1 { get; set; }         //TAXE%1
        [DataType(DataType.Currency)]
        public decimal vtaxe1 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe2 { get; set; }         //TAXE%2
        [DataType(DataType.Currency)]
        public decimal vtaxe2 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe3 { get; set; }         //TAXE%3
        [DataType(DataType.Currency)]
        public decimal vtaxe3 { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe4 { get; set; }         //TAXE%4
        [DataType(DataType.Currency)]
        public decimal vtaxe4 { get; set; }
        [DataType(DataType.Currency)]
        public decimal tva { get; set; }           //TVA%
        [DataType(DataType.Currency)]
        public decimal vtva { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }      // totalhtnet+vtaxe1+vtaxe2+vtaxe3+vtva
        [DataType(DataType.Currency)]
        public decimal totalttcnet { get; set; }


        public DateTime date { get; set; }
        public string description { get; set; }
        public decimal largeur { get; set; }
        public decimal longueur { get; set; }
        public decimal surface { get; set; }
        public long? produit2id { get; set; }

        public int tailleid { get; set; }
        public string taillelibelle { get; set; }
        public int couleurid { get; set; }
        public string couleurlibelle { get; set; }
        public string couleurcode { get; set; }

        public int etatbontransfertid { get; set; }

        public int produitordree { get; set; }

        public long? journalcaisseid { get; set; }
        [DefaultValue(false)]
        public bool pointer { get; set; }
        public int ordre { get; set; }
        public int prodid { get; set; }
        public DateTime? dlc { get; set; }
        public DateTime? dateproduction { get; set; }
        public string lot { get; set; }
        public decimal qtestock { get; set; }
        public decimal qtestock2 { get; set; }


    }
}
