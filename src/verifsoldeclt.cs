/*
 * Holds one client's balance check as plain auto-properties with no logic. It carries identity and
 * contact details; discount, tariff, family, zone and employee references with their labels; and
 * decimal totals, remainders, balances, turnover and differences. Nothing here computes or
 * validates a value, so each figure is whatever the code filling the object sets. Unset decimals
 * stay 0, while strings and nullable ids stay null.
 */
using System;

namespace Galvalia
{
    public class verifsoldeclt
    {
      public  long clientid { get; set; }
        public string clientcode { get; set; }
        public string nom { get; set; }
        public decimal solde { get; set; }
        public decimal echeance { get; set; }
        public decimal impaye { get; set; }
        public DateTime datesoldeinitial { get; set; }
        public decimal soldeinitial { get; set; }
        public string tel { get; set; }
        public string adressefacturation { get; set; }
        public string adresselivraison { get; set; }
        public string mf { get; set; }
        public string rc { get; set; }
        public string tel2 { get; set; }
        public string email { get; set; }
     

        public decimal remise { get; set; }
        /// <summary>
        /// The tariff, zone and employee ids are nullable and may be absent, while familleid is a
        /// plain int that stays 0 when unset.
        /// </summary>
        public int? tarifid { get; set; }
        public string tariflibelle { get; set; }
        public int familleid { get; set; }
        public string famillelibelle { get; set; }

        public int? zoneid { get; set; }
        public string zonelibelle { get; set; }
        public int? employeeid { get; set; }
        public string employeelibelle { get; set; }

        public decimal totalreglement { get; set; }
        public decimal totalristourne { get; set; }
        public decimal totaldepense { get; set; }

        public decimal totalfacture { get; set; }
        public decimal totalbl { get; set; }
        public decimal totalavoir { get; set; }
        public decimal totalbr { get; set; }

        public decimal restefacture { get; set; }
        public decimal restebl { get; set; }
        public decimal resteavoir { get; set; }
        public decimal restebr { get; set; }

        /// <summary>
        /// Numbered and unnumbered variants such as soldetheo1, soldetheo2 and soldetheo are
        /// independent properties, and no code here links the combined value to its parts.
        /// </summary>
        public decimal soldetheo1 { get; set; }
        public decimal soldetheo2 { get; set; }
        public decimal soldetheo { get; set; }
        public decimal soldenet1 { get; set; }
        public decimal soldenet2 { get; set; }
        public decimal soldenet { get; set; }

        public decimal restefactnonsolde { get; set; }
        public decimal resteblnonsolde { get; set; }
        public decimal restenonsolde { get; set; }

        public decimal ca1 { get; set; }
        public decimal ca2 { get; set; }
        public decimal ca { get; set; }

        public decimal nonaffecte { get; set; }
        public decimal acomptesursolde { get; set; }
        public decimal diff1 { get; set; }
        public decimal diff2 { get; set; }
        public decimal diff { get; set; }


    }

}
