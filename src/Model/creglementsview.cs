/*
 * Holds one creglement in flattened form, where most linked records appear twice: as an id and as
 * a text field, such as modereglementid with modereglement or agencebid with agence. It declares
 * no methods, and its only behaviour is the initializers on ismultiple, nbrmultiple and
 * retenuevalide.
 */
using System;

namespace Galvalia.Model
{
    public class creglementsview
    {
        public long creglementid { get; set; }
        public long clientid { get; set; }
        public string client { get; set; }
        public int siteid { get; set; }
        public string site { get; set; }
        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime echeance { get; set; }
        public decimal montant { get; set; }
        public decimal montantnet { get; set; }
        public decimal cours { get; set; }
        public decimal montantrs { get; set; }
        public decimal tauxrs { get; set; }
        public int modereglementid { get; set; }
        public string modereglement { get; set; }
        public int statusreglementid { get; set; }
        public string statusreglement { get; set; }
        public int agencebid { get; set; }
        public string agence { get; set; }
        /// <summary>
        /// Nullable, unlike the int and long ids above it, so a row can carry no devise. The same
        /// holds for bordereauid, cpointageid, employeeid, userid and journalcaisseid further down.
        /// </summary>
        public int? deviseid { get; set; }
        public long documentid { get; set; }
        public long documentavid { get; set; }
        public decimal montantav { get; set; }
        public int typeid { get; set; }
        public string numero { get; set; }
        public string description { get; set; }
        public string raisonreglement { get; set; }
        public string agencereglement { get; set; }
        public string identitereglement { get; set; }
        public string telreglement { get; set; }
        public string observation { get; set; }
        /// <summary>
        /// These initializers set the same values C# would give by default. A new instance
        /// therefore starts with ismultiple false, nbrmultiple zero and retenuevalide false either
        /// way.
        /// </summary>
        public bool ismultiple { get; set; } = false;
        public int nbrmultiple { get; set; } = 0;
        public long multipleid { get; set; }
        public bool retenuevalide { get; set; } = false;
        public long? bordereauid { get; set; }
        public string bordereau { get; set; }
        public long? cpointageid { get; set; }

        public string cpointage { get; set; }
        public string agencebord { get; set; }
        public int? employeeid { get; set; }
        public string employee { get; set; }
        public int? userid { get; set; }
        public string user { get; set; }
        public decimal nonaffecte { get; set; }

        public decimal rendu { get; set; }
        public decimal montantrecu { get; set; }
        public decimal montantecart { get; set; }
        /// <summary>
        /// Declared decimal, although it is named like the integer ids.
        /// </summary>
        public decimal typeacompteid { get; set; }
        public long? journalcaisseid { get; set; }
        /// <summary>
        /// The only member that holds a linked object rather than a plain value. It is virtual,
        /// like the navigation properties of the entity classes.
        /// </summary>
        public virtual journalcaisse journalcaisse { get; set; }
        public bool iscomplement { get; set; }
        public long? bonconventionid { get; set; }
        public long? typechequecadeauid { get; set; }
    }
}
