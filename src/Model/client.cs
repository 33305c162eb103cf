/*
 * client entity with contact, banking, balance, fidelity and location fields, plus static helpers
 * used when listing and creating clients. The constructor sets dates to now and default ids, and
 * takes the site and tauxrs from mydbinit. Getnumcardfid proposes the next barcode and GetCode the
 * next clientcode. Each takes the highest existing value and adds one, falling back to a fixed
 * seed when none exists. GetclientInfo projects clients into new instances and, depending on two
 * mydbinit settings, keeps only the current site's clients plus those flagged isventecomptoir.
 */
using Galvalia.Model;
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class client
    {
        /// <summary>
        /// siteid stays null when no current site is set, but mysociete must be non-null because
        /// tauxrs is read from it. clientfamilleid defaults to 100 and fidelite to true.
        /// </summary>
        public client()
        {
            datemodification = DateTime.Now;
            datecreation = DateTime.Now;
            datesoldeinitial = DateTime.Now;
            datenaissance = DateTime.Now;
            modepieceid = 1;
            clientfamilleid = 100;
            siteid = mydbinit.mysite != null ? mydbinit.mysite.siteid : null;
            fidelite = true;
            modalitereglementid = 1;
            tauxrs = mydbinit.mysociete.tauxrs;
        }

        /// <summary>
        /// Next barcode value, at least 13 characters long after right padding with zeros.
        /// </summary>
        public static string Getnumcardfid(IQueryable<client> query)
        {
            // Seed used when no client has a barcode: the current site id followed by 001, or just
            // 001 without a site. Site 2 gives 2001, which is padded at the end to 2001000000000.
            String result = mydbinit.mysite?.siteid+"001";
            try
            {


                // Takes the highest barcode by string order, which matches numeric order only
                // among barcodes of the same length.
                var x = query.Where(x=>x.barcode!=null && x.barcode!="").OrderByDescending(x => x.barcode).FirstOrDefault();
                if (x != null)
                {
                    // Adds one to the numeric value, e.g. 2001000000004 becomes 2001000000005. A
                    // barcode with non-digit characters makes Convert.ToInt64 throw, and the catch
                    // rethrows that exception unchanged.
                    result = (Convert.ToInt64(x.barcode) + 1).ToString();
                }
                
            }
            catch (Exception e)
            {
                throw;
            }
            // PadRight only lengthens, so a value already 13 characters or longer is returned as
            // is.
            return result.PadRight(13, '0');
        }
        
        /// <summary>
        /// Copies stored fields, navigations and the unmapped totals into new instances.
        /// employeecode comes from the employee (null without one) and clientzone from
        /// clientcategorie2.code (0 without one). Fields not listed, such as bloque, iban and
        /// webid, are not copied from the rows.
        /// </summary>
        public static IQueryable<client> GetclientInfo(IQueryable<client> query,bool iscaisse=false) {
            // The trailing Where keeps every row unless mydbinit.siteclientobligatoire and
            // CurrentUserdroit.docventebysite are both true. In that case only isventecomptoir
            // clients and clients of the current site remain.
            return query.Select(x => new client
            {
                clientid = x.clientid,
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
                plafonsolde = x.plafonsolde,
                plafonecheance = x.plafonecheance,
                impaye = x.impaye,
                clientfamilleid = x.clientfamilleid,
                clientfamille = x.clientfamille,
                clientcategorieid = x.clientcategorieid,
                clientcategorie = x.clientcategorie,
                clientcategorie2id = x.clientcategorie2id,
                clientcategorie2 = x.clientcategorie2,
                deviseid = x.deviseid,
                devise = x.devise,
                employeeid = x.employeeid,
                employee = x.employee,
                anciencode = x.anciencode,
                soldeinitial = x.soldeinitial,
                datesoldeinitial = x.datesoldeinitial,
                employeecode = x.employee != null ? x.employee.code : null,
                clientzone = x.clientcategorie2 != null ? x.clientcategorie2.code : 0,
                ville = x.ville,
                clientcode = x.clientcode,
                plafonremise = x.plafonremise,
                tarifid = x.tarifid,
                tarif = x.tarif,
                anciensolde = x.anciensolde,
                cajournalier = x.cajournalier,
                isventecomptoir = x.isventecomptoir,
                pointfideliteinitial = x.pointfideliteinitial,
                bloquercredit = x.bloquercredit,
                soldefidelite = x.soldefidelite,
                pointfidelite = x.pointfidelite,
                cumulfidelite = x.cumulfidelite,
                barcode = x.barcode,
                datenaissance = x.datenaissance,
                datemodification = x.datemodification,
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
                libellecontact3 = x.libellecontact3,
                remarque = x.remarque,
                isconvention = x.isconvention,
                siteid = x.siteid,
                site = x.site,
                modalitereglementid = x.modalitereglementid,
                modalitereglement = x.modalitereglement,
                tauxrs = x.tauxrs,
                prospectid = x.prospectid,
                prospect = x.prospect,
                latitude = x.latitude,
                longitude = x.longitude,
                adresselocalisation = x.adresselocalisation,
                cin = x.cin
            }).Where(x => mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite ? x.isventecomptoir || x.siteid == mydbinit.mysite.siteid : true);
        }
        /// <summary>
        /// Returns the next clientcode. With an employee, codes continue that employee's own
        /// series. Without one, the highest code overall, or within siteid when it is positive, is
        /// incremented while keeping its letter prefix and width.
        /// </summary>
        public static string GetCode(IQueryable<client> query , employee emp, int siteid = 0)
        {
            client x;
            if (emp != null)
            {
                // Takes the employee's highest clientcode by string order; that code must be all
                // digits, or Convert.ToInt64 below throws.
                x = query.Where(x=>x.employeeid==emp.employeeid).OrderByDescending(x => x.clientcode).FirstOrDefault();
                if (x != null)
                {
                    var xc = Convert.ToInt64(x.clientcode) + 1;
                    return xc.ToString();
                }
                // First code for the employee: its code followed by 0001, e.g. employee code 12
                // gives 120001.
                return emp.code + "0001";
            }
            else
            {
                client xa = null;
                // Ordering by length first makes C100 rank above C99, which a plain string sort
                // would not do.
                if (siteid > 0)
                    xa =
                        query.Where(x => x.clientcode != null && x.siteid == siteid).OrderByDescending(x => (x.clientcode.Length))
                            .ThenByDescending(x => x.clientcode)
                            .FirstOrDefault();
                else
                {
                    xa =
                        query.Where(x => x.clientcode != null).OrderByDescending(x => (x.clientcode.Length))
                            .ThenByDescending(x => x.clientcode)
                            .FirstOrDefault();
                }
                    
                
                // An empty code falls through to the seed just like having no client at all.
                if (xa != null && xa.clientcode != "")
                {

                    // Digits are collected from anywhere in the code, and letters below likewise,
                    // so A1B2 yields digits 12 and prefix AB.
                    String num = new string(xa.clientcode.Where(Char.IsDigit).ToArray());
                    // All digits: plain increment, e.g. 4110009 gives 4110010.
                    if (num.Length == xa.clientcode.Length)
                    {
                        var xc = Convert.ToInt64(xa.clientcode) + 1;
                        return xc.ToString();
                        
                    }
                    else
                    {
                        // Builds the letter prefix plus the incremented number left-padded to the
                        // remaining width. CL0099 gives prefix CL, number 100 and width 4, so
                        // CL0100; A1B2 gives AB13.
                        String prefix = new string(xa.clientcode.Where(Char.IsLetter).ToArray());

                        var lg = xa.clientcode.Length - prefix.Length;
                        // A code with no digits counts as 0, so the next number is 1.
                        decimal nummm = (num.Length > 0 ? Decimal.Parse(num) : 0) + 1;
                        return prefix + (nummm.ToString()).PadLeft(lg, '0');

                    }

                }
                else
                {
                    // Seed when no usable code exists: 4110001.
                    return("411" +  "0001");

                }
            }
        }
        
        /// <summary>
        /// Integer code, separate from the text clientcode that GetCode generates.
        /// </summary>
        public int code { get; set; }
        

        
        public long clientid { get; set; }
        [System.ComponentModel.DataAnnotations.Required] public string nom { get; set; }
        public string rc { get; set; }
        public string mf { get; set; }
        public string adressefacturation { get; set; }
        public string adresselivraison { get; set; }
        [System.ComponentModel.DataAnnotations.Phone] public string tel { get; set; }
        [System.ComponentModel.DataAnnotations.Phone] public string tel2 { get; set; }
        [System.ComponentModel.DataAnnotations.Phone] public string fax { get; set; }
        [System.ComponentModel.DataAnnotations.EmailAddress] public string email { get; set; }
        [System.ComponentModel.DefaultValue(0)] public decimal remise { get; set; }
        [System.ComponentModel.DefaultValue(0)] public Decimal solde { get; set; }
        [System.ComponentModel.DefaultValue(0)] public Decimal echeance { get; set; }
        [System.ComponentModel.DefaultValue(0)] public decimal impaye { get; set; }
        [System.ComponentModel.DefaultValue(0)] public Decimal plafonecheance { get; set; }
        [System.ComponentModel.DefaultValue(0)] public Decimal plafonsolde { get; set; }
        /// <summary>
        /// Values come from Getnumcardfid, which compares them as text and increments them as
        /// numbers.
        /// </summary>
        public string barcode { get; set; }
        public string agence { get; set; }
        public string telbancaire { get; set; }
        public string adressebancaire { get; set; }
        public string rib { get; set; }
        public string iban { get; set; }
        [System.ComponentModel.DefaultValue(false)] public bool bloque { get; set; }
        [System.ComponentModel.DefaultValue(false)] public bool autofacturation { get; set; }
        [System.ComponentModel.DefaultValue(false)] public bool fidelite { get; set; }
        public int clientfamilleid { get; set; }
        public int? clientcategorieid { get; set; }
        public int? clientcategorie2id { get; set; }
        public virtual Galvalia.Model.clientfamille clientfamille { get; set; }
        public virtual Galvalia.Model.clientcategorie clientcategorie { get; set; }
        public virtual Galvalia.Model.clientcategorie2 clientcategorie2 { get; set; }
        
        
        public int? modepieceid { get; set; }
        public virtual modepiece modepiece { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime datemodification { get; set; }

        public int? deviseid { get; set; }
        public virtual devise devise { get; set; }

        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }

        public string anciencode { get; set; }
        public string libellecontact1 { get; set; }
        public string libellecontact2 { get; set; }
        public string libellecontact3 { get; set; }
        public string remarque { get; set; }
        [System.ComponentModel.DefaultValue(0)] public Decimal soldeinitial { get; set; }
        public DateTime datesoldeinitial { get; set; }
        /// <summary>
        /// Filled by GetclientInfo from the employee's code.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public string employeecode { get; set; }
        /// <summary>
        /// Filled by GetclientInfo from clientcategorie2.code.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public long clientzone { get; set; }
        public string ville { get; set; }
        /// <summary>
        /// Generated by GetCode; it may carry a letter prefix.
        /// </summary>
        public string clientcode { get; set; }
        [System.ComponentModel.DefaultValue(0)] public decimal plafonremise { get; set; }

        public int? tarifid { get; set; }
        public virtual Galvalia.Model.tarif tarif { get; set; }
        [System.ComponentModel.DefaultValue(false)]public bool isventecomptoir { get; set; }

        /// <summary>
        /// NotMapped values like this one are not stored in the database and exist only in memory.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal anciensolde { get; set; }
        
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal cajournalier { get; set; }
        [System.ComponentModel.DefaultValue(0)] public decimal pointfideliteinitial { get; set; }
        public bool bloquercredit { get; set; }
        
       
        [System.ComponentModel.DefaultValue(0)] public decimal cumulfidelite { get; set; }
        [System.ComponentModel.DefaultValue(0)] public decimal pointfidelite { get; set; }
        public Decimal soldefidelite { get; set; }
        public DateTime datenaissance { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal ca { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal totbl { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal totfacture { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal totreglement { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal totbr { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal totavoir { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal ristourne { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal soldeactuel { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal debutsolde { get; set; }
        public bool isconvention { get; set; }
        /// <summary>
        /// Null when the client was created with no current site; GetclientInfo's site filter then
        /// excludes such a client unless isventecomptoir is set.
        /// </summary>
        public int? siteid { get; set; }
        public virtual site site { get; set; }

        public long? prospectid { get; set; }
        public virtual prospect prospect { get; set; }

        public long webid { get; set; }
        public int? modalitereglementid { get; set; }
        public virtual modalitereglement modalitereglement { get; set; }

        public decimal tauxrs { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string adresselocalisation { get; set; }
        public string cin { get; set; }
    }
}
