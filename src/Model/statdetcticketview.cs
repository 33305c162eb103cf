/*
 * Flattens one cticket line into a single row for reporting. The row holds document ids and dates,
 * an optional client and employee, product codes and labels, an optional supplier and categories,
 * family, size and color, stock and prices, quantities, totals and rates, purchase costs and the
 * site. It also holds an optional journalcaisseid with two day bounds. There are no methods, so
 * every value arrives already computed from its source.
 */
using System;

namespace Galvalia.Model
{
    public class statdetcticketview
    {

          /// <summary>
          /// id is a long key kept apart from documentid and cticketnumero.
          /// </summary>
          public long id { get; set; }
        public long cticketnumero { get; set; }
        public long documentid { get; set; }
        /// <summary>
        /// clientid and employeeid are nullable, so a line may carry no client or employee id.
        /// </summary>
        public long? clientid { get; set; }
        public string nom { get; set; }
        public long? employeeid { get; set; }
        public string commercial { get; set; }
        public System.DateTime datedocument { get; set; }
        public System.DateTime datesaisie { get; set; }
        public System.DateTime date { get; set; }
        /// <summary>
        /// Three product ids sit side by side, produitid, produit2id and prodid; the class does not
        /// relate them to one another.
        /// </summary>
        public long produitid { get; set; }
        public long produit2id { get; set; }
        public long prodid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string produitcode { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public long? fournisseurid { get; set; }
        public string fournisseurlibelle { get; set; }
        /// <summary>
        /// categoryid and category4id are nullable, while familleid and sousfamilleid below are
        /// plain ints that read 0 when unset.
        /// </summary>
        public int? categoryid { get; set; }
        public string categorylibelle { get; set; }
        public int? category4id { get; set; }
        public string category4libelle { get; set; }

        public int familleid { get; set; }
        public string famillelibelle { get; set; }

        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
        public decimal qtestock { get; set; }
        public decimal prixht { get; set; }

        public decimal prixttc { get; set; }
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        /// <summary>
        /// retour and isnewrow are plain flags; nothing here derives them from quantities or
        /// totals.
        /// </summary>
        public bool retour { get; set; }
        public bool isnewrow { get; set; }
        /// <summary>
        /// Totals, discounts and rates are stored, not computed, so the source must fill them
        /// consistently with the prices and quantities.
        /// </summary>
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public decimal prixttcnet { get; set; }
        /// <summary>
        /// htachat and ttcachat are purchase-side amounts carried alongside the sale prices for the
        /// same line.
        /// </summary>
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public string sitelibelle { get; set; }
        public int siteid { get; set; }
        public string description { get; set; }
        public int ordre { get; set; }
        public int tailleid { get; set; }
        public int couleurid { get; set; }
        public int typeproduitid { get; set; }

      
        /// <summary>
        /// journalcaisseid is nullable while datedebutjournee and datefinjournee are not, so a row
        /// without a journal still holds DateTime values, DateTime.MinValue on a new instance.
        /// </summary>
        public long? journalcaisseid { get; set; }
        public System.DateTime datedebutjournee { get; set; }
        public System.DateTime datefinjournee { get; set; }
    }
}
