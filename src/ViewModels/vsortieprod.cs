/*
 * Holds one product line with quantity, stock and material data in auto-properties that start with
 * defaults. Numeric fields are 0, most strings are empty, and datedocument and datesaisie read the
 * local time when the object is created. It carries no prices or totals. The material ids, their
 * labels and the grammagegr, largeurmm and longueurm values are stored as given and never derived.
 * modereceptionid and stockorigineid start at 0, and edits raise no notifications.
 */
using DevExpress.Mvvm;
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.ViewModels
{
    public  class vsortieprod
    {
        public long id { get; set; } = 0;
        public long documentid { get; set; } = 0;
        public DateTime datedocument { get; set; } = DateTime.Now;
        public DateTime datesaisie { get; set; } = DateTime.Now;
        public long produitid { get; set; } = 0;
        /// <summary>
        /// libelle has no default, so it is null until assigned.
        /// </summary>
        public string libelle
        {
            get; set;
        }
        public string code { get; set; } = string.Empty;
        public string reference { get; set; } = string.Empty;
        public string barcode { get; set; } = string.Empty;
        public string description { get; set; } = string.Empty;

        public decimal qte { get; set; } = 0;      

        public decimal qtestock { get; set; } = 0;


        public string lot { get; set; } = string.Empty;
        public decimal poids { get; set; } = 0;

        /// <summary>
        /// These ids are declared nullable but start at 0 rather than null.
        /// </summary>
        public int? typematiereid { get; set; } = 0;
        public int? fabriquantid { get; set; } = 0;
        public int? emplacementid { get; set; } = 0;

        /// <summary>
        /// typematierelibelle starts null, while the other label strings begin empty.
        /// </summary>
        public string? typematierelibelle { get; set; }

        public string? emplacementlibelle { get; set; } = string.Empty;
        public string? fabriquantlibelle { get; set; } = string.Empty;
        public string? sitelibelle { get; set; } = string.Empty;


        public decimal grammagegr { get; set; } = 0;
        public decimal largeurmm { get; set; } = 0;

        public decimal longueurm { get; set; } = 0;
        public int modereceptionid { get; set; } = 0;
        public long stockorigineid { get; set; } = 0;
    }
}
