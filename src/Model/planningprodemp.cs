/*
 * Assigns an employee to a detplanningprod line with an observation. GetInfo projects a query of
 * these assignments into new objects that carry both keys, both references and the observation.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class planningprodemp
    {
        public planningprodemp()
        {
           
        }

        public static IQueryable<planningprodemp> GetInfo(IQueryable<planningprodemp> query)
        {
           

            try
            {

                // Only a null query, or another error raised while building the projection,
                // reaches the catch and yields null. Errors raised during enumeration reach the
                // caller.
                return query
                    .Select(x => new planningprodemp
                    {
                        planningprodempid = x.planningprodempid,
                        detplanningprodid = x.detplanningprodid,
                        detplanningprod = x.detplanningprod,
                        employeeid = x.employeeid,
                        employee = x.employee,
                        observation = x.observation


                    });


            }
            catch (Exception)
            {

                return null;
            }


        }
        public long planningprodempid { get; set; }

        public long detplanningprodid { get; set; }

        public detplanningprod detplanningprod { get; set; }


        public int employeeid { get; set; }

        public employee employee { get; set; }

        public string observation { get; set; }


    }
}
