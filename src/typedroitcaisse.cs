/*
 * Holds a typedroitcaisse with its id, code, abbreviation, label and message. GetInfo projects a
 * query into fresh instances copying all five members, so, unlike the other GetInfo projections,
 * no member is left at its default.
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
    public class typedroitcaisse
    {
        public static IQueryable<typedroitcaisse> GetInfo(IQueryable<typedroitcaisse> query)
        {
            try
            {
                // The catch only covers errors raised while composing the deferred query; on such
                // an error the caller receives null, and failures during enumeration are not
                // caught here.
                return query.Select(x => new typedroitcaisse
                {
                    typedroitcaisseid = x.typedroitcaisseid,
                    libelle = x.libelle,
                    code = x.code,
                    abreviation = x.abreviation,
                    message = x.message,

                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        public int typedroitcaisseid { get; set; }
        public string code { get; set; }
        public string abreviation { get; set; }
        public string libelle { get; set; }
        public string message { get; set; }

    }
}
