/*
 * Row that can point at a client, clientcategorie, famille, sousfamille or produit, each optional,
 * and carries ht, ttc, remise and ttcnet figures plus a unitevente. The constructor stamps siteid
 * from the shared mydbinit.mysite, so that state must be loaded first. GetProduitInfo composes a
 * Select that copies every property, related objects included, without running the query.
 */
using System;
using System.Linq;
using Galvalia.Model;
using DevExpress.Mvvm.POCO;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{
    public class tarifclientdet
    {
        public tarifclientdet()
        {
            this.siteid = mydbinit.mysite.siteid;
        }
        [Key]
        public long tarifclientdetid { get; set; }
        /// <summary>
        /// All five target ids are nullable, and nothing in this class requires any of them or
        /// checks how many are set.
        /// </summary>
        public long? clientid { get; set; }
        public virtual client client { get; set; }
        public Int32 siteid { get; set; }
        public virtual site site { get; set; }
        public int? familleid { get; set; }
        public virtual famille famille { get; set; }
        public int? sousfamilleid { get; set; }
        public virtual sousfamille sousfamille { get; set; }
        public long? produitid { get; set; }
        public virtual produit produit { get; set; }

        public int? clientcategorieid { get; set; }
        public virtual clientcategorie clientcategorie { get; set; }

        /// <summary>
        /// DataType(Currency) only describes the value for display and validation; it does not
        /// round or change the stored decimal.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal ht { get; set; }
        [DataType(DataType.Currency)]
        public decimal ttc{ get; set; }
        public decimal remise { get; set; }
        /// <summary>
        /// ttcnet is stored as given; nothing here derives it from ttc and remise.
        /// </summary>
        public decimal ttcnet { get; set; }
        public int? uniteventeid { get; set; }
        public virtual unitevente unitevente { get; set; }
        public static IQueryable<tarifclientdet> GetProduitInfo(IQueryable<tarifclientdet> query)
        {
            var q = query.Select(x => new tarifclientdet
            {
                tarifclientdetid = x.tarifclientdetid,
                produitid = x.produitid,
                produit = x.produit,
                familleid = x.familleid,
                famille = x.famille,
                sousfamilleid = x.sousfamilleid,
                sousfamille = x.sousfamille,
                clientid = x.clientid,
                client = x.client,
                clientcategorieid = x.clientcategorieid,
                clientcategorie = x.clientcategorie,
                ht = x.ht,
                ttc = x.ttc,
                remise = x.remise,
                ttcnet = x.ttcnet,
                siteid = x.siteid,
                site = x.site,
                uniteventeid=x.uniteventeid,
                unitevente=x.unitevente,
            });
            return q;
        }
    }
}
