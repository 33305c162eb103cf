/*
 * Flat row that carries identifiers and labels (indicateur, produit, famille, category, taille,
 * couleur, site) together with a date and many decimal quantities, prices, totals and margins. It
 * has no logic or notification: each value, including every margin and percentage, is exactly what
 * the filling code assigned, and unset decimals stay 0.
 */
using System;
using System.Windows;
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;


using MailKit.Net.Smtp;

using MimeKit;


using DevExpress.Data.Filtering;
using Syncfusion.Windows.Shared;
using System.Windows.Media.Animation;

namespace Galvalia
{
    public class synthesevente
    { 
        /// <summary>
        /// indicateurid and indicateur2id, and produitid and produit2id, are separate 64-bit
        /// fields; nothing here ties one of a pair to the other.
        /// </summary>
        public long indicateurid { get; set; }
        public long produit2id { get; set; }
        public long produitid { get; set; }
        public int largeurmm { get; set; }
        public int grammagegr { get; set; }
        public string indicateurlibelle { get; set; }
        public string produitlibelle { get; set; }
        public long indicateur2id { get; set; }
        public string indicateur2libelle { get; set; }
        public string fournisseurlibelle { get; set; }
        public string famillelibelle { get; set; }
        public string sousfamillelibelle { get; set; }
        public string categorylibelle { get; set; }
        public string category4libelle { get; set; }
        public string category2libelle { get; set; }
        public string category3libelle { get; set; }
        public string reference { get; set; }
        public string code { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
        /// <summary>
        /// siteid, tailleid and couleurid are 32-bit while the produit and indicateur ids are
        /// 64-bit, so values move between them only through explicit conversion.
        /// </summary>
        public Int32 siteid { get; set; }
        public string sitelibelle { get; set; }

        public Int32 tailleid { get; set; }
        public Int32 couleurid { get; set; }

        public string barcode2 { get; set; }
        /// <summary>
        /// date is a non-nullable DateTime, so an unassigned row reports DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime date { get; set; }

        /// <summary>
        /// None of these quantities is derived from another; for example, qtedispo is not computed
        /// here from qtestock and qtetrans.
        /// </summary>
        public decimal qte { get; set; }
        public decimal qteprod { get; set; }
        public decimal poids { get; set; }
        public decimal poidsprod { get; set; }
        public decimal qteachat { get; set; }
        public decimal qtediff { get; set; }
        public decimal qteretachat { get; set; }
        public decimal qteinv { get; set; }
        public decimal qteexcep { get; set; }
        public decimal qtedispo { get; set; }
        public decimal qtestock { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qtedepot { get; set; }
        public decimal remise { get; set; }
        public decimal prixttc { get; set; }
        public decimal prixttcnet { get; set; }
        public decimal prixht { get; set; }
        public decimal prixhtnet { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal prixttcachat { get; set; }
        public decimal prixttcnetachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal totalttcnetachat { get; set; }
      

        /// <summary>
        /// pourcentage and the marge and pmarge fields are stored values; nothing here recomputes
        /// them when a price or total changes, so they fall out of step if one side is edited
        /// alone.
        /// </summary>
        public decimal pourcentage { get; set; }
        public decimal margettc { get; set; }
        public decimal margeht { get; set; }


        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }

        public decimal pmargevht { get; set; }
        public decimal pmargevttc { get; set; }

        public decimal prixhtachat { get; set; }
        public decimal prixhtnetachat { get; set; }
        public decimal totalhtachat { get; set; }
        public decimal totalhtnetachat { get; set; }
        public decimal remiseachat { get; set; }
        public decimal coutht { get; set; }
        public decimal coutttc { get; set; }
        /// <summary>
        /// pattc, pvttc, pvsolde, paht and pvht sit beside the other price fields without any link
        /// to them.
        /// </summary>
        public decimal pattc { get; set; }
        public decimal pvttc { get; set; }
        public decimal pvsolde { get; set; }
        public decimal paht { get; set; }
        public decimal pvht { get; set; }

    }
}
