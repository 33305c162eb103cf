/*
 * Holds a company profile in one row: legal and contact identity, bank details, product code
 * prefixes and images stored as byte arrays. It also holds the decimal amounts droittimbre and
 * tauxrs, a currency, a default site, application update settings, server and mail account
 * settings, and demo and licence state. The currency appears twice, as free text in devise and as
 * an optional link through deviseid.
 */
using System;

namespace Galvalia.Model
{
   public class societe
    {

        public int societeid { get; set; }
        public string raison { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public string activite { get; set; }
        public string adresse { get; set; }
        public string adresse2 { get; set; }
        public string ville { get; set; }
        public string tel { get; set; }
        public string fax { get; set; }
        public string email { get; set; }
        public string codepostal { get; set; }
        public string type_societe { get; set; }
        public string numerocnss { get; set; }
        public string rc { get; set; }
        public string mf { get; set; }
        public string banque { get; set; }
        public string agence { get; set; }
        public string rib { get; set; }
        public string iban { get; set; }
        public string tel_banque { get; set; }
        /// <summary>
        /// Two separate product code prefixes are kept as text; this class does not check their
        /// length or content.
        /// </summary>
        public string debutproduitcode { get; set; }
        public string debutproduitcode2 { get; set; }
        /// <summary>
        /// Images are raw bytes with no format recorded here; each stays null until set.
        /// </summary>
        public byte[] logo { get; set; }
        public bool bloque { get; set; }
        public decimal droittimbre { get; set; }
        public decimal tauxrs { get; set; }
        public byte[] imageback { get; set; }
        public byte[] entete { get; set; }
        public byte[] entete2 { get; set; }
        public byte[] piedpage { get; set; }
        public byte[] cachet { get; set; }
        public string devise { get; set; }
        /// <summary>
        /// deviseid is nullable, so mydevise may be absent while the devise text is still filled.
        /// </summary>
        public int? deviseid { get; set; }
        public virtual devise mydevise { get; set; }
        /// <summary>
        /// siteid is nullable, so a company need not point at a site.
        /// </summary>
        public int? siteid { get; set; }
        public virtual site site { get; set; }
        public bool appupdate { get; set; }
        public string appurl { get; set; }
        public string appversion { get; set; }
        public string servusername { get; set; }
        public string servpassword { get; set; }
        public string emailadresse { get; set; }
        public string emailname { get; set; }
        public string emailhost { get; set; }
        /// <summary>
        /// emailport is an int with no range check; it reads 0 until set.
        /// </summary>
        public int emailport { get; set; }
        public string emailusername { get; set; }
        public string emailpassword { get; set; }
        public bool isdemo { get; set; }
        /// <summary>
        /// debutdemo is a non-nullable DateTime, so a new instance holds DateTime.MinValue even
        /// when isdemo is false.
        /// </summary>
        public DateTime debutdemo { get; set; }
        public bool licenseexpired { get; set; }
        public int periodeessai { get; set; }
        public string motsecurite { get; set; }

    }
}
