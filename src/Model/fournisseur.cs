/*
 * Models a supplier with identity, contact, banking, balance and classification columns. Its
 * NotMapped totals are kept on the object and not stored. The constructor fills dates and default
 * foreign keys, and takes the withholding rate from the shared mydbinit.mysociete when that is
 * set. GetfournisseurInfo projects a supplier query into new objects. GetCode derives the next
 * supplier code from the highest existing fournisseurcode.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class fournisseur
    {
        public fournisseur()
        {
            datemodification = System.DateTime.Now;
            datecreation = DateTime.Now;
            datesoldeinitial = DateTime.Now;
            fournisseurfamilleid = 100;
            modepieceid = 1;
            modalitereglementid = 1;

            // When mydbinit.mysociete is null the rate falls back to 0.
            tauxrs = mydbinit.mysociete != null ? mydbinit.mysociete.tauxrs : 0;
        }

        /// <summary>
        /// Only the members listed are read from the source rows. Among those left out are
        /// plafonecheance, plafonsolde, barcode, iban, bloque, autofacturation, fidelite, both
        /// category ids and datemodification.
        /// </summary>
        public static IQueryable<fournisseur> GetfournisseurInfo(IQueryable<fournisseur> query)
        {
            var BuisnessQuery = from x in query
                                select new fournisseur
                                {
                                    fournisseurid = x.fournisseurid,
                                    code = x.code,
                                    nom = x.nom,
                                    rc = x.rc,
                                    mf = x.mf,
                                    adressefacturation = x.adressefacturation,
                                    adresselivraison = x.adresselivraison,
                                    tel = x.tel,
                                    tel2 = x.tel2,
                                    fax = x.fax,
                                    rib = x.rib,
                                    email = x.email,
                                    agence = x.agence,
                                    modepieceid = x.modepieceid,
                                    modepiece = x.modepiece,
                                    datecreation = x.datecreation,
                                    remise = x.remise,
                                    solde = x.solde,
                                    echeance = x.echeance,
                                    impaye = x.impaye,
                                    deviseid = x.deviseid,
                                    devise = x.devise,
                                    anciencode = x.anciencode,
                                    fournisseurcode = x.fournisseurcode,
                                    ville = x.ville,
                                    soldeinitial = x.soldeinitial,
                                    datesoldeinitial = x.datesoldeinitial,

                                    fournisseurfamilleid = x.fournisseurfamilleid,
                                    fournisseurfamille = x.fournisseurfamille,

                                    ca = x.ca,
                                    totbl = x.totbl,
                                    totavoir = x.totavoir,
                                    totbr = x.totbr,
                                    totfacture = x.totfacture,
                                    totreglement = x.totreglement,

                                    ristourne = x.ristourne,

                                    soldeactuel = x.soldeactuel,
                                    debutsolde = x.debutsolde,

                                    libellecontact1 = x.libellecontact1,
                                    libellecontact2 = x.libellecontact2,
                                    remarque = x.remarque,

                                    modalitereglementid = x.modalitereglementid,
                                    modalitereglement = x.modalitereglement,
                                    tauxrs = x.tauxrs,
                                    libellecontact3 = x.libellecontact3
                                };
            return BuisnessQuery;
        }

        /// <summary>
        /// Returns the next supplier code as a string. For an empty query it returns "4010001". For
        /// an all-digit top code such as "4010007" it returns "4010008". For a mixed code it keeps
        /// the letters as a prefix and increments the digits at the original width: with "F009" and
        /// "F010" present, the top is "F010", which gives prefix "F", width 3 and "F011".
        /// </summary>
        public static string GetCode(IQueryable<fournisseur> query)
        {
            string prefixcode = "401";

            // Sorting by length first makes a longer code win over a shorter one that sorts higher
            // as text. For example, "40110" ranks above "4019". Within one length, the text order
            // picks the top code.
            var myunit = query.OrderByDescending(x => x.fournisseurcode.Length).ThenByDescending(x => x.fournisseurcode).FirstOrDefault();

            if (myunit != null)
            {
                string cleaned = new string(myunit.fournisseurcode.Where(c => char.IsDigit(c)).ToArray());
                long mycode = 0;

                if (cleaned.Length == myunit.fournisseurcode.Length)
                {
                    // Parsing as a number drops leading zeros, so "0042" yields "43".
                    mycode = Convert.ToInt64(myunit.fournisseurcode) + 1;
                    return mycode.ToString();
                }
                else
                {
                    string prefix = new string(myunit.fournisseurcode.Where(c => char.IsLetter(c)).ToArray());

                    // The width counts every non-letter character, and only digits are kept. So
                    // "F-009" gives width 4 and "F0010". PadLeft never truncates, so "F999"
                    // becomes "F1000".
                    int digit = myunit.fournisseurcode.Length - prefix.Length;
                    // Letters and digits are pulled out separately, so interleaved letters are
                    // regrouped in front.
                    string newcode = prefix + ((cleaned.Length > 0 ? Decimal.Parse(cleaned) : 0) + 1).ToString().PadLeft(digit, '0');
                    return newcode;

                }
            }
            else
            {
                // An empty query starts numbering at the "401" prefix followed by "0001".
                return prefixcode + "0001";
            }


        }

        public Int64 fournisseurid { get; set; }

        [Required]
        public string nom { get; set; }
        public string rc { get; set; }
        public string mf { get; set; }

        public string ville { get; set; }

        public string adressefacturation { get; set; }
        public string adresselivraison { get; set; }
        [Phone]
        public string tel { get; set; }
        [Phone]
        public string tel2 { get; set; }
        [Phone]
        public string fax { get; set; }
        [EmailAddress]
        public string email { get; set; }
        [DefaultValue(0)]
        public decimal remise { get; set; }

        [DefaultValue(0)]
        public decimal solde { get; set; }

        [DefaultValue(0)]
        public decimal echeance { get; set; }

        [DefaultValue(0)]
        public decimal impaye { get; set; }

        [DefaultValue(0)]
        public decimal plafonecheance { get; set; }
        [DefaultValue(0)]
        public decimal plafonsolde { get; set; }
        public string barcode { get; set; }
        public string agence { get; set; }
        public string telbancaire { get; set; }
        public string adressebancaire { get; set; }
        public string rib { get; set; }
        public string iban { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }

        [DefaultValue(false)]
        public bool autofacturation { get; set; }

        [DefaultValue(false)]
        public bool fidelite { get; set; }

        public int fournisseurfamilleid { get; set; }

        public int? fournisseurcategorieid { get; set; }

        public int? fournisseurcategorie2id { get; set; }

        public int? deviseid { get; set; }

        public virtual devise devise { get; set; }

        public virtual fournisseurfamille fournisseurfamille { get; set; }

        public virtual fournisseurcategorie fournisseurcategorie { get; set; }

        public virtual fournisseurcategorie2 fournisseurcategorie2 { get; set; }
        public int? modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }

        public DateTime datecreation { get; set; }

        public DateTime datemodification { get; set; }
        public Int32 code { get; set; }
        public string anciencode { get; set; }
        /// <summary>
        /// GetCode works only on this string column. The integer code property plays no part in it.
        /// </summary>
        public string fournisseurcode { get; set; }


        public string libellecontact1 { get; set; }

        public string libellecontact2 { get; set; }

        public string libellecontact3 { get; set; }


        public string remarque { get; set; }

        [DefaultValue(0)]
        public decimal soldeinitial { get; set; }

        public DateTime datesoldeinitial { get; set; }

        //not mapped
        [NotMapped]
        public decimal ca { get; set; }
        /// <summary>
        /// These totals have no column. GetfournisseurInfo copies them across, and any other value
        /// must be assigned by the caller.
        /// </summary>
        [NotMapped]
        public decimal totbl { get; set; }
        [NotMapped]
        public decimal totfacture { get; set; }
        [NotMapped]
        public decimal totreglement { get; set; }

        [NotMapped]
        public decimal totbr { get; set; }
        [NotMapped]
        public decimal totavoir { get; set; }
        [NotMapped]
        public decimal ristourne { get; set; }

        [NotMapped]
        public decimal soldeactuel { get; set; }
        [NotMapped]
        public decimal debutsolde { get; set; }

        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }
        public decimal tauxrs { get; set; }






    }
}
