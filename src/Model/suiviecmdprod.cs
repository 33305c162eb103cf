/*
 * Two flat rows with the same detccid-level fields. suiviecmdprod adds numeroproduction,
 * fichesuiveuseid, dateproduction and numerolot, while suiviecmdprod2 leaves them out. Both carry
 * qte, qteprod, qteplanning and qtereste as decimals as loaded; no relation among them is computed
 * here.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{
    public class suiviecmdprod2
    {
        public long detccid { get; set; }
        public Int32 ccommandeid { get; set; }
        public Int32 numero { get; set; }
        public DateTime date { get; set; }
        public long produitid { get; set; }
        public string produitlibelle { get; set; }
        public string produitcode { get; set; }
        public decimal qte { get; set; }
        public decimal qteprod { get; set; }
        public decimal qteplanning { get; set; }
        public decimal qtereste { get; set; }
        public long clientid { get; set; }
        public string nomclient { get; set; }
        public string codeclient { get; set; }
        public string description { get; set; }
        public Int32 colorid { get; set; }
        /// <summary>
        /// heuredebut and heurefin are NotMapped, so they are not read from the mapped source and
        /// stay DateTime.MinValue until calling code assigns them.
        /// </summary>
        [NotMapped]
        public DateTime heuredebut { get; set; }
        [NotMapped]
        public DateTime heurefin { get; set; }
        public string etatlibelle { get;  set; }
    }
    public class suiviecmdprod
    {
        public long detccid { get; set; }
        public Int32 ccommandeid { get; set; }
        public Int32 numero { get; set; }
        public DateTime date { get; set; }
        public long produitid { get; set; }
        public string produitlibelle { get; set; }
        public string produitcode { get; set; }
        public decimal qte { get; set; }
        public decimal qteprod { get; set; }
        public decimal qteplanning { get; set; }
        public decimal qtereste { get; set; }
        /// <summary>
        /// These three are nullable, so they can be absent on a row; readers must check HasValue
        /// before using them.
        /// </summary>
        public int? numeroproduction { get; set; }
        public int? fichesuiveuseid { get; set; }
        public long clientid { get; set; }
        public string nomclient { get; set; }
        public string codeclient { get; set; }
        public DateTime? dateproduction { get; set; }
        public string numerolot { get; set; }
        public string description { get; set; }
        /// <summary>
        /// colorid is a non-nullable Int32, so every row holds some value, zero when nothing else
        /// is set.
        /// </summary>
        public Int32 colorid { get; set; }
        [NotMapped]
        public DateTime heuredebut { get; set; }
        [NotMapped]
        public DateTime heurefin { get; set; }
        public string etatlibelle { get; set; }
    }
}
