/*
 * Links an employee to a fichesuiveuse with an optional date. GetpersonnelfichesuiveuseInfo
 * projects a query of these links into new objects that carry both keys, both references and the
 * date.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class personnelfichesuiveuse
    {
        public static IQueryable<personnelfichesuiveuse> GetpersonnelfichesuiveuseInfo(IQueryable<personnelfichesuiveuse> query)
        {

          

            try
            {
                // Select only builds the query. The catch covers a null query, where Select throws
                // ArgumentNullException and null is returned. It does not cover errors raised when
                // the caller enumerates the result.
                return query.Select(x => new personnelfichesuiveuse
                {
                    personnelfichesuiveuseid =x.personnelfichesuiveuseid,
                    fichesuiveuseid =x.fichesuiveuseid,
                    fichesuiveuse =x.fichesuiveuse,
                    employeeid = x.employeeid,
                    employee = x.employee,
                    date = x.date
                    

                });
            }
            catch (Exception)
            {

                return null;
            }


          


           
        }
        public long personnelfichesuiveuseid { get; set; }

        public long fichesuiveuseid { get; set; }
        public fichesuiveuse fichesuiveuse { get; set; }

     
        public int employeeid { get; set; }
        public employee employee { get; set; }

        public DateTime? date { get; set; }


    }
}
