/*
 * Holds one bordereaulivraison line that ties a delivery slip to a client, a document (typepiece,
 * numeropiece), several decimal amounts and an optional employee. GetblInfo rebuilds a query's
 * lines as new instances and adds the client's clientcategorie2 label as clientzone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class detbordereaulivraison
    {

            /// <summary>
            /// Stamps datecreation with the local DateTime.Now on every construction, including the
            /// objects that GetblInfo creates. There, the object initializer runs after this
            /// constructor, so the copied x.datecreation replaces the stamp. Date is not set here
            /// and stays DateTime.MinValue until assigned.
            /// </summary>
            public detbordereaulivraison()
            {
            datecreation = DateTime.Now;
        }
        public static IQueryable<detbordereaulivraison> GetblInfo(IQueryable<detbordereaulivraison> query)
        {
            // clientzone is not stored, so this projection is where it gets a value, read through
            // client.clientcategorie2.libelle. Every other property is copied unchanged.
            return query.Select(x => new detbordereaulivraison
            {
                detbordereaulivraisonid = x.detbordereaulivraisonid,
                bordereaulivraison = x.bordereaulivraison,
                bordereaulivraisonid = x.bordereaulivraisonid,
                client = x.client,
                clientid = x.clientid,
                typepiece = x.typepiece,
                numeropiece = x.numeropiece,
                cheque = x.cheque,
                espece = x.espece,
                traite = x.traite,
                ins = x.ins,
                datecreation = x.datecreation,
                nbrcolis = x.nbrcolis,
                totalttc = x.totalttc,
                description = x.description,
                clientzone = x.client.clientcategorie2.libelle,
                employeeid =x.employeeid,
                employee =x.employee,
                ordree=x.ordree,
                Date=x.Date,
            });
        }
        public long detbordereaulivraisonid { get; set; }


        public long bordereaulivraisonid { get; set; }
        public bordereaulivraison bordereaulivraison { get; set; }
        public DateTime datecreation { get; set; }
        public string typepiece { get; set; }
        public long numeropiece { get; set; }
        public long clientid { get; set; }
        public client client { get; set; }
        [DataType(DataType.Currency)]
        public decimal nbrcolis { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal espece { get; set; }
        [DataType(DataType.Currency)]
        public decimal cheque { get; set; }
        [DataType(DataType.Currency)]
        public decimal traite { get; set; }
        [DataType(DataType.Currency)]
        public decimal ins { get; set; }
        public string description { get; set; }
        [NotMapped]
        public string clientzone { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int ordree { get; set; }
        public DateTime Date { get; set; }
    }

}
