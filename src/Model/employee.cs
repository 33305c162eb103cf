/*
 * Defines the employee entity, whose constructor ties each new instance to the current site held
 * in mydbinit. GetclientInfo projects an employee query onto new employee objects that carry
 * contact, status and commission fields. The projection copies only a subset of the columns, so
 * readers of its results must not rely on the rest.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model {

    public class employee {

        /// <summary>
        /// Falls back to null when mydbinit.mysite is unset, which the nullable siteid allows.
        /// </summary>
        public employee() {
            this.siteid = mydbinit.mysite == null ? null : mydbinit.mysite.siteid;
        }

        /// <summary>
        /// Leaves code, fonction and tauxcommission out of the projection, so they come back null
        /// or zero. In the object initializer siteid is assigned after the constructor runs, so the
        /// stored value replaces the current-site default.
        /// </summary>
        public static IQueryable<employee> GetclientInfo(IQueryable<employee> query) {
            return query.Select(x => new employee {
                employeeid = x.employeeid,
                name = x.name,
                matricule = x.matricule,
                nom = x.nom,
                prenom = x.prenom,
                siteid = x.siteid,
                tel = x.tel,
                email = x.email,
                adresse = x.adresse,
                isvendeur = x.isvendeur,
                bloque = x.bloque,
                cin = x.cin,
                isdefault = x.isdefault,
                dateinitialcommission = x.dateinitialcommission,
                datederniercommission = x.datederniercommission,
                qtecommission = x.qtecommission,
                montantcommission = x.montantcommission,
                totalcommission = x.totalcommission,
                totalqtecommission = x.totalqtecommission
            });
        }

        public Int32 employeeid { get; set; }
        public String name { get; set; }
        public String matricule { get; set; }
        public String code { get; set; }
        public String cin { get; set; }
        public String tel { get; set; }
        public String fonction { get; set; }
        /// <summary>
        /// Nullable so an employee can exist without a site.
        /// </summary>
        public Int32? siteid { get; set; }
        public Decimal tauxcommission { get; set; }
        public Boolean bloque { get; set; }
        public Boolean isvendeur { get; set; }
        public String nom { get; set; }
        public String prenom { get; set; }
        public String adresse { get; set; }
        public String email { get; set; }
        public Boolean isdefault { get; set; }
        public DateTime dateinitialcommission { get; set; }
        public Decimal totalqtecommission { get; set; }
        public Decimal totalcommission { get; set; }
        public Decimal montantcommission { get; set; }
        public Decimal qtecommission { get; set; }
        public DateTime datederniercommission { get; set; }
    }
}
