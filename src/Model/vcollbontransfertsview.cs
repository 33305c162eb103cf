/*
 * Holds one flat row of a transfer voucher listing: siteid and siterecepteurid with their labels,
 * number, dates, totals, vehicle and driver, state with label and colour, reception mode and
 * transfer type. GetbtInfo narrows a query of these rows using settings from mydbinit. It first
 * applies an optional reception-mode filter and then a site rule.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vcollbontransfertsview
    {
        /// <summary>
        /// The catch is empty, so when composing the query throws, control falls through to the
        /// final return and the method yields null.
        /// </summary>
        public static IQueryable<vcollbontransfertsview> GetbtInfo(IQueryable<vcollbontransfertsview> query, int modereceptionid=0)
        {
            try
            {
                // In bobine stock mode the reception mode is filtered first and the site rule below
                // still applies; with the default 0, only rows whose modereceptionid is 0 are
                // kept.
                if (mydbinit.isstockbybobine)
                {
                    // isstockbybobine is read once, here at call time, to decide whether this
                    // filter is added at all.
                    query =
                     query.Where(x =>
                        x.modereceptionid == modereceptionid
                    );
                }

                // The flags and mysite.siteid sit inside the expression, so the provider reads
                // them when the query runs. Example: with both flags true and mysite.siteid 3, a
                // row with siteid 5 and siterecepteurid 3 is kept, and one with 5 and 7 is
                // dropped. If either flag is false, the condition is true and every row passes.
                return
                    query.Where(x =>
                        mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite ? (x.siteid == mydbinit.mysite.siteid || x.siterecepteurid == mydbinit.mysite.siteid) : true
                );
            }
            catch (Exception ex)
            { }
            return null;
        }
        public long bontransfertid { get; set; }

        public int siteid { get; set; }

        public string site { get; set; }
        public int siterecepteurid { get; set; }
        public string siterecepteur { get; set; }

        public long bontransfertnumero { get; set; }

        public string numerointerne { get; set; }

        public bool confirmer { get; set; }

        public DateTime datecreation { get; set; }

        public DateTime bontransfertdate { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalbrutht { get; set; }

        [DataType(DataType.Currency)]
        public decimal remise { get; set; }

        [DataType(DataType.Currency)]
        public decimal vremise { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalnetht { get; set; }

        [DataType(DataType.Currency)]
        public decimal totaltva { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }


        [DataType(DataType.Currency)]
        public decimal acompte { get; set; }

        [DataType(DataType.Currency)]
        public decimal netapayer { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalqte { get; set; }



        public string trajet { get; set; }
        public string description { get; set; }

        public DateTime datedebut { get; set; }

        public DateTime datefin { get; set; }


        /// <summary>
        /// The vehicle and driver ids are nullable, so a voucher may have neither; their labels are
        /// nullable strings to match.
        /// </summary>
        public int? vehiculeid { get; set; }

        public string? vehicule { get; set; }
        public string matricule { get; set; }


        public int? chauffeurid { get; set; }

        public string? chauffeur { get; set; }


        public int etatbontransfertid { get; set; }

        public string etatlibelle { get; set; }

        public string etatcouleur { get; set; }

        public string libelleprint { get; set; }
        public string libellelivraison { get; set; }

        public int modereceptionid { get; set; }

        public int typetransfertid { get; set; }
        public string typelibelle { get; set; }





    }


}
