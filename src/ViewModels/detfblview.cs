/*
 * Holds one document line as settable properties with defaults. The price, discount and total
 * fields are extended with remise3 and remiseg, lot and dlc data, and material fields: type,
 * manufacturer and location ids with their labels, plus grammagegr, largeurmm and longueurm.
 * Numbers start at 0, most strings start empty, and datedocument and datesaisie take the local
 * time of construction. No value is derived from another, so the totals do not include any of the
 * remise fields unless a caller writes them that way. Changes raise no notifications.
 */
using DevExpress.Mvvm;
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.ViewModels
{
    public class detfblview
    {
        public long id { get; set; } = 0;
        public long documentid { get; set; } = 0;
        public DateTime datedocument { get; set; } = DateTime.Now;
        public DateTime datesaisie { get; set; } = DateTime.Now;
        public long produitid { get; set; } = 0;
        /// <summary>
        /// libelle has no initializer, so a new row holds null here.
        /// </summary>
        public string libelle
        {
            get; set;
        }
        public string code { get; set; } = string.Empty;
        public string reference { get; set; } = string.Empty;
        public string barcode { get; set; } = string.Empty;
        public string description { get; set; } = string.Empty;
        public decimal prixht { get; set; } = 0;
        public decimal prixttc { get; set; } = 0;
        public decimal qte { get; set; } = 0;
        public decimal qtetrans { get; set; } = 0;

        public decimal qtestock { get; set; } = 0;
        public decimal totalht { get; set; } = 0;
        public decimal totalhtnet { get; set; } = 0;

        public decimal remise { get; set; } = 0;
        public decimal remise2 { get; set; } = 0;

        /// <summary>
        /// remise3 and remiseg start at 0 like remise and remise2. No property applies them to any
        /// total.
        /// </summary>
        public decimal remise3 { get; set; } = 0;
        public decimal remiseg { get; set; } = 0;
        public decimal totalttc { get; set; } = 0;
        public decimal totalttcnet { get; set; } = 0;

        public decimal dc { get; set; } = 0;
        public decimal fodec { get; set; } = 0;

        public decimal tva { get; set; } = 0;
        public int ordre { get; set; } = 0;

        /// <summary>
        /// produit2id is nullable but begins at 0, not null.
        /// </summary>
        public long? produit2id { get; set; } = 0;

        public int prodid { get; set; } = 1;

        public bool isnewrow { get; set; } = true;
        public decimal prixttcnet { get; set; } = 0;
        public decimal htachat { get; set; } = 0;
        public decimal ttcachat { get; set; } = 0;
        public string docorigine { get; set; } = string.Empty;
        public string docorigine1 { get; set; } = string.Empty;
        public string docorigine2 { get; set; } = string.Empty;

        public string taillelibelle { get; set; } = string.Empty;
        public string couleurlibelle { get; set; } = string.Empty;


        public string lot { get; set; } = string.Empty;
        /// <summary>
        /// dlc has no initializer, so a new row holds null, unlike datedocument and datesaisie,
        /// which are set to the current time.
        /// </summary>
        public DateTime? dlc { get; set; }
        public decimal poids { get; set; } = 0;

        /// <summary>
        /// These three ids are nullable but start at 0, so an unset row holds 0 rather than null.
        /// </summary>
        public int? typematiereid { get; set; } = 0;
        public int? fabriquantid { get; set; } = 0;
        public int? emplacementid { get; set; } = 0;

        /// <summary>
        /// typematierelibelle starts as null, while emplacementlibelle and fabriquantlibelle start
        /// as empty strings, so code reading these labels meets both cases.
        /// </summary>
        public string? typematierelibelle { get; set; }

        public string? emplacementlibelle { get; set; } = string.Empty;
        public string? fabriquantlibelle { get; set; } = string.Empty;


        public decimal grammagegr { get; set; } = 0;
        public decimal largeurmm { get; set; } = 0;

        public decimal longueurm { get; set; } = 0;

    }
}
