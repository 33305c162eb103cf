/*
 * Holds one stock row keyed by stockbybobineid. The row links an arrival, a product, a
 * manufacturer, a location with rayon, niveau and etage labels, a material type, a quantity,
 * weights, a lot, a dlc, dimensions and a site. It is a plain set of auto-properties filled by a
 * query and read by callers.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vstockbybobine
    {

        public long stockbybobineid { get; set; }

        public long arrivageid { get; set; }
        public string arrivagenumero { get; set; }
        public DateTime datereception { get; set; }

        public long produitid { get; set; }
        public string produitcode { get; set; }
        public string produitlibelle { get; set; }
        public string reference { get; set; }
        public string barcode2 { get; set; }

        /// <summary>
        /// The manufacturer, location and material type ids are nullable, so a row may lack any of
        /// them.
        /// </summary>
        public int? fabriquantid { get; set; }
        public string fabriquantlibelle { get; set; }



        public int? emplacementid { get; set; }
        public string emplacementlibelle { get; set; }
        public int? typematiereid { get; set; }
        public string typematierelibelle { get; set; }


        public decimal qtestock { get; set; }


        public decimal poidstotal { get; set; }
        public decimal poids { get; set; }

        public string lot { get; set; }



        /// <summary>
        /// dlc is nullable and reads null when absent, whereas datereception is non-nullable and
        /// always holds a value.
        /// </summary>
        public DateTime? dlc { get; set; }

        public int siteid { get; set; }
        public string sitelibelle { get; set; }


        public decimal grammagegr { get; set; }

        public decimal largeurmm { get; set; }
        public decimal longueurm { get; set; }
        public string rayonlibelle { get; set; }
        public string niveaulibelle { get; set; }
        public string etagelibelle { get; set; }

        /// <summary>
        /// modereceptionid is non-nullable, so a row with no mode set reads 0.
        /// </summary>
        public int modereceptionid { get; set; }
        public string modereceptionlibelle { get; set; }


    }
}
