/*
 * Links a caissierdroit to a typedroitcaisse through their ids and references, with actif, badge
 * and visible flags. GetInfo projects a query into new instances copying the ids, both references,
 * actif and badge.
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
    public class caissierdroitdet
    {

        public static IQueryable<caissierdroitdet> GetInfo(IQueryable<caissierdroitdet> query)
        {
            try
            {
                // visible is not copied, so every projected instance has it false whatever the
                // source holds. Errors are caught only while building the deferred query; failures
                // during enumeration reach the caller.
                return query.Select(x => new caissierdroitdet
                {
                    caissierdroitdetid = x.caissierdroitdetid,
                    caissierdroitid = x.caissierdroitid,
                    caissierdroit = x.caissierdroit,
                    typedroitcaisseid = x.typedroitcaisseid,
                    typedroitcaisse = x.typedroitcaisse,
                    actif = x.actif,
                    badge = x.badge
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        public int caissierdroitdetid { get; set; }
        public int caissierdroitid { get; set; }
        public caissierdroit caissierdroit { get; set; }

        public int typedroitcaisseid { get; set; }
        public typedroitcaisse typedroitcaisse { get; set; }

        public bool actif { get; set; }
        public bool badge { get; set; }
        public bool visible { get; set; }


    }
}
