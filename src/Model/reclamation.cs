/*
 * Holds a reclamation raised by a user, with a label, an observation, a priority and a validation
 * state. GetInfo projects a query into new instances with the user attached.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class reclamation
    {
        /// <summary>
        /// Stamps the current time and takes the user from mydbinit.CurrentUser, so a current user
        /// must exist before construction.
        /// </summary>
        public reclamation() {         date = DateTime.Now;
            userid = mydbinit.CurrentUser.userid; }
        public long reclamationid { get; set; }
        public int userid { get; set; }
        public virtual user user { get; set; }
        public string libelle { get; set; }
        public DateTime date { get; set; }
        public string observation { get; set; }
        public string priorite { get; set; }
        /// <summary>
        /// datevalidation is not nullable, so an unvalidated record still carries a date,
        /// DateTime.MinValue unless something sets it.
        /// </summary>
        public DateTime datevalidation { get; set; }
        public bool valide { get; set; }

        public static IQueryable<reclamation> GetInfo(IQueryable<reclamation> query)
        {
            try
            {
                return query.
           Select(x=> new reclamation 
           { 
               reclamationid=x.reclamationid,
               userid=x.userid, 
               user=x.user,
               libelle=x.libelle,
               date=x.date,
               observation=x.observation,
               priorite=x.priorite, 
               datevalidation=x.datevalidation,
               valide=x.valide
           });
            }
            catch (Exception) { return null; }
        }
    }
}
