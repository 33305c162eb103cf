/*
 * Record of an anomaly, holding an error code and label, two product ids and a type. The
 * constructor stamps dateoperation with the current time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Galvalia.Model
{
    public class anomalieapi
    {
        public anomalieapi()
        {
            dateoperation = DateTime.Now;
        }
        public long anomalieapiid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public DateTime dateoperation { get; set; }

        // P1/P2
        public long prodid { get; set; }
        public long prod2id { get; set; }
        public int typeid { get; set; }
        public string errorcode { get; set; }
        public string errorlibelle { get; set; }

    }
}
