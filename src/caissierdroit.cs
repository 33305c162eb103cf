/*
 * Holds a caissierdroit with an id, label, description and blocked flag; GetInfo projects a query
 * into fresh instances carrying those four values.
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
    public class caissierdroit
    {
        public static IQueryable<caissierdroit> GetInfo(IQueryable<caissierdroit> query)
        {
            try
            {
                // Select only builds a deferred query, so the catch covers errors while composing
                // it, not those thrown later when it is enumerated; on such an error the caller
                // gets null.
                return query.Select(x => new caissierdroit
                {
                    caissierdroitid = x.caissierdroitid,
                    libelle = x.libelle,
                    description = x.description,
                    bloque = x.bloque
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        public int caissierdroitid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public bool bloque { get; set; }


    }
}
