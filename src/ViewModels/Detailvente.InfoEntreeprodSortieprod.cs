/*
 * Composes LINQ projections that turn the caller's queryable rows of ventreeprod or vsortieprod
 * into Detailvente objects with one shared set of columns, including poids, largeurmm, longueurm
 * and grammagegr. Each method returns a query only when mydbinit.isstockbybobine is true;
 * otherwise it returns null, so callers must check for null before enumerating. Nothing runs here:
 * the returned IQueryable wraps the caller's query and executes only when the caller enumerates
 * it.
 */
using DevExpress.Mvvm;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.X86;
using System.Windows.Controls;
using System.Windows;
using DevExpress.Xpf.Grid;
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using System.Security.Cryptography;
using System.Net.Mail;
using MimeKit;
using MailKit.Security;
using MailKit.Net.Smtp;
using System.Net.Http;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.Web.WebView2.Core;
using System.Net.NetworkInformation;
using Dapper;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {


        /// <summary>
        /// Returns null when isstockbybobine is false, or when an exception is thrown while
        /// composing the projection, in which case the exception is discarded.
        /// </summary>
        public static IQueryable<Detailvente> GetInfoentreeprod(IQueryable<ventreeprod> query)
        {
            IQueryable<Detailvente> src = null;
            try
            {
                // The flag is read at call time, so its value when this method runs decides the
                // result, not its value when the query is later enumerated.
                if (mydbinit.isstockbybobine)
                {

                    // Only the expression tree is built here, so a database or mapping error
                    // surfaces when the caller enumerates the result, outside this try block.
                    src = (from x in query
                           select new Detailvente
                           {
                               // Each column is copied unchanged from the source row, and isnewrow
                               // is set to false for every projected row.
                               id = x.id,
                               datedocument = x.datedocument,
                               datesaisie = x.datesaisie,
                               produitid = x.produitid,
                               libelle = x.libelle,
                               code = x.code,
                               reference = x.reference,
                               barcode = x.barcode,
                               qte = x.qte,
                               qtestock = x.qtestock,
                               description = x.description,
                               isnewrow = false,
                               lot = x.lot,
                               typematiereid = x.typematiereid,
                               fabriquantid = x.fabriquantid,
                               emplacementid = x.emplacementid,
                               fabriquantlibelle = x.fabriquantlibelle,
                               typematierelibelle = x.typematierelibelle,
                               emplacementlibelle = x.emplacementlibelle,
                               sitelibelle = x.sitelibelle,
                               poids = x.poids,
                               largeurmm = x.largeurmm,
                               longueurm = x.longueurm,
                               grammagegr = x.grammagegr

                           });
                }
            }
            catch (Exception ex)
            {


            }
            return src;
        }

        
        /// <summary>
        /// Same member list as GetInfoentreeprod, applied to vsortieprod, so both methods yield
        /// Detailvente rows with the same columns filled.
        /// </summary>
        public static IQueryable<Detailvente> GetInfosortieprod(IQueryable<vsortieprod> query)
        {
            IQueryable<Detailvente> src = null;
            try
            {
                // As in the entry method, a false flag leaves src null and the whole method
                // returns null.
                if (mydbinit.isstockbybobine)
                {

                    src = (from x in query
                           select new Detailvente
                           {
                               id = x.id,
                               datedocument = x.datedocument,
                               datesaisie = x.datesaisie,
                               produitid = x.produitid,
                               libelle = x.libelle,
                               code = x.code,
                               reference = x.reference,
                               barcode = x.barcode,
                               qte = x.qte,
                               qtestock = x.qtestock,
                               description = x.description,
                               isnewrow = false,
                               lot = x.lot,
                               typematiereid = x.typematiereid,
                               fabriquantid = x.fabriquantid,
                               emplacementid = x.emplacementid,
                               fabriquantlibelle = x.fabriquantlibelle,
                               typematierelibelle = x.typematierelibelle,
                               emplacementlibelle = x.emplacementlibelle,
                               sitelibelle = x.sitelibelle,
                               poids = x.poids,
                               largeurmm = x.largeurmm,
                               longueurm = x.longueurm,
                               grammagegr = x.grammagegr
                           });
                }
            }
            catch (Exception ex)
            {


            }
            // A null result means either the flag was off or composing the query failed, and the
            // caller cannot tell these two cases apart.
            return src;
        }
    }
}
