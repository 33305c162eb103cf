/*
 * Holds a numbered record with an agency, a count, and start and end numbers kept as text.
 * Getnumber proposes the next three-digit number, and GetInfo returns a query that copies every
 * mapped field.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows;


namespace Galvalia.Model
{
    public class carnetcheque
    {


        public int carnetchequeid { get; set; }
        [Required]
        public string numero { get; set; }
        public string description { get; set; }
        public virtual agenceb agenceb { get; set; }

        public int agencebid { get; set; }
        public int nombre { get; set; }
        public string numerodebut {get; set; }

        public string numerofin { get; set; }

        


        /// <summary>
        /// Orders by numero as text and parses the top value. Example: a top value of "041" gives
        /// 42, formatted as "042". No rows, or a top value that is not an integer, gives "001".
        /// Values above 999 keep all their digits.
        /// </summary>
        public static string Getnumber(IQueryable<carnetcheque> query)
        {
            try
            {
                var bc = query.OrderByDescending(x => x.numero).FirstOrDefault();
                if (bc != null)
                {
                    var numnext = System.Convert.ToInt32(bc.numero) + 1;
                    return numnext.ToString("000");
                }
                else
                {
                    return "001";
                }

            }
            catch (Exception ex)
            {
                return "001";

            }

        }


        /// <summary>
        /// Nothing runs until the query is enumerated; null comes back only if building the query
        /// throws.
        /// </summary>
        public static IQueryable<carnetcheque> GetInfo(IQueryable<carnetcheque> query)
        {
            try
            {
                return query.Select(x => new carnetcheque
                {
                    carnetchequeid = x.carnetchequeid,
                    numero = x.numero,
                    description = x.description,
                    agencebid = x.agencebid,
                    agenceb = x.agenceb,
                    numerodebut = x.numerodebut,
                    numerofin = x.numerofin,
                    nombre = x.nombre,


                });
            }
            catch (Exception ex)
            {
                return null;

            }
        }
    }
}
