/*
 * Defines a flat holder of auto-properties for one line tied to a ficheprodchiffrageid. It pairs a
 * produitid with a component produitcmpid, each with codes and labels, plus the component's
 * family, frs and marque data. It also carries chiffrage identifiers, quantities, unit prices,
 * totals, site, dates and three libelle fields. It has no logic, and the DataAnnotations usings
 * add no attribute to any property, so all of them are plain.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vdetficheprodchiffrage
    {
        public long detficheprodchiffrageid { get; set; }
        public long ficheprodchiffrageid { get; set; }
        public long ficheprodnumero { get; set; }
        /// <summary>
        /// composantchiffrageid is nullable and may hold null, while produitcmpid below is a
        /// required long that reads 0 when unset.
        /// </summary>
        public long? composantchiffrageid { get; set; }
        public int priorite { get; set; }
        public long produitid { get; set; }
        public string produitlibelle { get; set; }
        public string produitcode { get; set; }
        public string reference { get; set; }
        public long produitcmpid { get; set; }
        public string produitcmplibelle { get; set; }
        public string produitcmpcode { get; set; }
        public string produitcmpreference { get; set; }
        /// <summary>
        /// frscmpid and marquecmpid are nullable, so either can hold null, while famillecmpid and
        /// sousfamillecmpid are plain ints that read 0 when unset.
        /// </summary>
        public long? frscmpid { get; set; }
        public string frscmplibelle { get; set; }
        public int? marquecmpid { get; set; }
        public string marquecmplibelle { get; set; }
        public int famillecmpid { get; set; }
        public string famillecmplibelle { get; set; }
        public int sousfamillecmpid { get; set; }
        public string sousfamillecmplibelle { get; set; }

        public long detchiffrageid { get; set; }
        public long chiffrageid { get; set; }
        public long chiffragenumero { get; set; }
        /// <summary>
        /// Quantities are decimals, so fractional amounts are kept exactly; qtepf, qtechiffre and
        /// the qte* figures below are stored as given, with no computed relation between them in
        /// this class.
        /// </summary>
        public decimal qtepf { get; set; }
        public decimal qtechiffre { get; set; }
        public int etatficheprodid { get; set; }
        public string etatproductionlibelle { get; set; }
        public decimal prixuht { get; set; }
        public decimal coutht { get; set; }
        public decimal prixuvht { get; set; }
        public decimal prixuvttc { get; set; }
        public decimal totalvht { get; set; }
        public decimal totalvttc { get; set; }
        public decimal qtestock { get; set; }
        public decimal qtedemande { get; set; }
        public decimal qtereserve { get; set; }
        public decimal qteprod { get; set; }
        public decimal qtepropose { get; set; }
        public decimal qtemanque { get; set; }
        public int siteid { get; set; }
        public string sitelibelle { get; set; }

        /// <summary>
        /// These three dates are non-nullable, so any one not supplied reads as DateTime.MinValue.
        /// </summary>
        public DateTime ficheproddate { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime datesortie { get; set; }
        public string affairelibelle { get; set; }

        public string libelle { get; set; }
        public string libelle2 { get; set; }
        public string libelle3 { get; set; }
        public int versionnumero { get; set; }


    }
}
