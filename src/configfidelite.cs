/*
 * Holds one configfidelite setting: a purchase amount and point counts, a reduction value, flags,
 * and the site it belongs to. GetInfo projects a query into fresh instances but copies only seven
 * of the members.
 */
using System;
using System.Data;
using System.Windows;
using Galvalia.Model;
using System.Linq;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;


using MailKit.Net.Smtp;

using MimeKit;


using DevExpress.Data.Filtering;
using Syncfusion.Windows.Shared;
using System.Windows.Media.Animation;
using System.Linq.Expressions;



namespace Galvalia
{
    public class configfidelite
    {
        public static IQueryable<configfidelite> GetInfo(IQueryable<configfidelite> query)
        {
            try
            {
                // siteid, site and the four inclue_ flags are left out, so projected instances
                // report siteid 0, a null site and every inclue_ flag false. The catch only sees
                // errors raised while building this deferred query.
                return query.Select(x => new configfidelite
                {
                    configfideliteid = x.configfideliteid,
                    montant_achat = x.montant_achat,
                    nbrpoints = x.nbrpoints,
                    nbrpoints_reduction = x.nbrpoints_reduction,
                    valeur_reduction = x.valeur_reduction,
                    isremise = x.isremise,
                    bloque = x.bloque
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        public int configfideliteid { get; set; }
        public int nbrpoints { get; set; }
        public decimal montant_achat { get; set; }
        public int nbrpoints_reduction { get; set; }
        public decimal valeur_reduction { get; set; }
        public bool isremise { get; set; }
        public bool bloque { get; set; }
        /// <summary>
        /// siteid and site form a foreign key and reference pair; GetInfo fills neither.
        /// </summary>
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public bool inclue_remiseclient { get; set; }
        public bool inclue_tarifclient { get; set; }
        public bool inclue_promo { get; set; }
        public bool inclue_remise { get; set; }
    }
}
