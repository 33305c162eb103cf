/*
 * Persisted entity keyed by nomenclatureid that links to a produit and an optional client, plus
 * unmapped fields that live only in memory. GetnomenclatureInfo takes an existing query and
 * returns a projected query of new nomenclature objects. It copies the stored columns and fills
 * derived ones: the production unit, a PF or SF label, and a floor of 1 on the unit quantity. The
 * projection is deferred, so nothing runs until the caller enumerates the result.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Collections.ObjectModel;

namespace Galvalia.Model
{
    /* nomenclature */
    public class nomenclature
    {
        [Key]
        public int nomenclatureid { get; set; }
        /// <summary>
        /// New instances start with a unit quantity of 1 and type 0, which the projection shows as
        /// PF, and both dates set to the local current time.
        /// </summary>
        public nomenclature()
        {
            qteunitaire = 1;
            typeprodid = 0;
            datecreation = DateTime.Now;
            nomenclaturedate = DateTime.Now;
        }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public decimal qte { get; set; }
        public decimal coutunitaire { get; set; }
        public decimal couttotal { get; set; }
        public string libelle { get; set; }
        [DefaultValue(false)]
        public bool isbloque { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime nomenclaturedate { get; set; }
        public string description { get; set; }
        public string modeoperatoire { get; set; }
        public string ph { get; set; }

        /// <summary>
        /// These are not stored as columns; in this code they get values only inside the
        /// GetnomenclatureInfo projection.
        /// </summary>
        [NotMapped]
        public ObservableCollection<nomenclaturedet> NomenclaturedetsItems { get; set; }
        [NotMapped]
        public string uniteproduction { get; set; }
         [NotMapped]
        public decimal coutump { get; set; }
        [NotMapped]
        public decimal coutuemb { get; set; }
        [NotMapped]
        public decimal frais { get; set; }
        [NotMapped]
        public decimal coututotal { get; set; }
         
        /// <summary>
        /// The projection reads zero or negative values as 1, so a stored 0 comes back as 1.
        /// </summary>
        public decimal qteunitaire { get; set; }
        /// <summary>
        /// The projection labels 0 as PF and every other value as SF, so a value of 2 gives SF.
        /// </summary>
        public int typeprodid { get; set; }
        [NotMapped]
        public string typeproduction { get; set; }
        public long? clientid { get; set; }
        public virtual client client { get; set; }

        public static IQueryable<nomenclature> GetnomenclatureInfo(IQueryable<nomenclature> query)
        {
            IQueryable<nomenclature> objets = null;
            try
            {
                // Select only builds the expression here; uniteproduction and frais are read
                // through the produit navigation.
                objets = (query).Select(x =>
                           new nomenclature
                           {
                               nomenclatureid = x.nomenclatureid,
                               produitid = x.produitid,
                               produit = x.produit,
                              clientid = x.clientid,
                              client = x.client,
                              qte = x.qte,
                               libelle = x.libelle,
                               coutunitaire = x.coutunitaire,
                               couttotal = x.couttotal,
                               NomenclaturedetsItems = x.NomenclaturedetsItems,
                               uniteproduction = x.produit.unite.uniteproduction,
                               description = x.description,
                               ph = x.ph,
                               modeoperatoire = x.modeoperatoire,
                               frais = x.produit.frais,
                               coutump = x.coutump,
                               coutuemb = x.coutuemb,
                               coututotal = x.coututotal,
                               qteunitaire = x.qteunitaire > 0 ? x.qteunitaire : 1,
                               typeprodid = x.typeprodid,
                               typeproduction = x.typeprodid == 0 ? "PF" : "SF",
                               isbloque = x.isbloque
                           }
                          );
            }
            catch (Exception)
            {
                // A null query makes Select throw ArgumentNullException, which is caught here, so
                // callers can receive null instead of a query.
                return null;
            }
            return objets;
        }
    }
}
