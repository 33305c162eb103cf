/*
 * Holds a prospect's contact details, three contact names, a remark and blocked and confirmed
 * flags. It is stamped at creation with dates and with the user and employee from mydbinit.
 * GetprospectInfo projects a query into new instances with the employee and user attached, and
 * GetCode derives the next prospectcode from the codes already stored.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Galvalia.Model
{
    public class prospect
    {
        public prospect()
        {
            datemodification = DateTime.Now;
            datecreation = DateTime.Now;
            userid = mydbinit.userid;
            employeeid = mydbinit.CurrentUser.employeeid;
        }
        public long prospectid { get; set; }
        /// <summary>
        /// libelle is required while every other text field is nullable. The Phone and EmailAddress
        /// attributes only check format when validation runs.
        /// </summary>
        [Required]
        public string libelle { get; set; }
        public string? prospectcode { get; set; }
        public string? adresse { get; set; }
        [Phone]
        public string? tel { get; set; }
        [Phone]
        public string? tel2 { get; set; }
        [Phone]
        public string? fax { get; set; }
        [EmailAddress]
        public string? email { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }
        [DefaultValue(false)]
        public bool confirme { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime datemodification { get; set; }
        public int? employeeid { get; set; }
        public virtual employee? employee { get; set; }

        public string? libellecontact1 { get; set; }
        public string? libellecontact2 { get; set; }
        public string? libellecontact3 { get; set; }
        public string? remarque { get; set; }
        public string? ville { get; set; }
        public int userid { get; set; }
        public virtual user user { get; set; }

        public static IQueryable<prospect> GetprospectInfo(System.Linq.IQueryable<prospect> query)
        {
            return query.Select(x => new prospect
            {
                prospectid = x.prospectid,
                libelle = x.libelle,
                adresse = x.adresse,
                tel = x.tel,
                tel2 = x.tel2,
                fax = x.fax,
                email = x.email,
                bloque = x.bloque,
                datecreation = x.datecreation,
                employeeid = x.employeeid,
                employee = x.employee,
                ville = x.ville,
                prospectcode = x.prospectcode,
                datemodification = x.datemodification,
                libellecontact1 = x.libellecontact1,
                libellecontact2 = x.libellecontact2,
                libellecontact3 = x.libellecontact3,
                remarque = x.remarque,
                confirme = x.confirme,
                userid = x.userid,
                user = x.user
            });
        }

        /// <summary>
        /// Loads all non-null codes into memory and picks the longest one, taking the highest by
        /// string order among codes of equal length. So P0010 wins over P0009, and P100 wins over
        /// P99.
        /// </summary>
        public static string GetCode(IQueryable<prospect> query)
        {
            try
            { 
                var code = query.Where(x=>x.prospectcode!=null).ToList().OrderByDescending(x => x.prospectcode.Length)
                    .ThenByDescending(x => x.prospectcode).FirstOrDefault();
                // If no code is found, the top code is empty, or any exception occurs, the result
                // is P0001.
                if (code != null && code.prospectcode!="")
                { 
                    // An all-digit code is incremented as a long, so 0042 gives 43 and loses its
                    // zeros. Otherwise the letters are kept together and the digits become one
                    // number padded to the old digit count: P0009 gives P plus 10 padded to 4
                    // digits, i.e. P0010, and A1B2 gives AB13.
                    string num = new String(code.prospectcode.Where(Char.IsDigit).ToArray());
                    if (num.Length == code.prospectcode.Length)
                    {
                        return (Convert.ToInt64(code.prospectcode) + 1).ToString();
                    }
                    else
                    {
                        string str = new String(code.prospectcode.Where(Char.IsLetter).ToArray());
                        int strlengh = code.prospectcode.Length - str.Length;
                        return str + (int.Parse(num) + 1).ToString().PadLeft(strlengh, '0');
                    }
                }
                else { return "P" + "0001"; }
            }
            catch (Exception) { return "P" + "0001"; }
          
        }
    }
}
