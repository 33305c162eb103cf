/*
 * Two static projections map query rows to Detailvente line items: one from detfavoirview rows,
 * one from detbontransfert rows with their product, fabriquant, typematiere and emplacement data.
 * Each returns a deferred IQueryable. No rows are read until the caller enumerates it, so callers
 * can still filter or page first. Every projected item has isnewrow set to false.
 */
#pragma warning disable CS8618, CS0108
using System;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Linq.Expressions;
using Galvalia.Model;
using System.Windows;
using DevExpress.Mvvm.POCO;
using System.Diagnostics.CodeAnalysis;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// Copies the view's columns one-to-one and derives two fields: remiseg, the overall
        /// discount percentage, and docorigine, a display label. The modeid argument does not take
        /// part in the projection.
        /// </summary>
        public static IQueryable<Detailvente> GetInfofavoir(IQueryable<detfavoirview> query, int modeid = 0)
        {
            // remiseg is 0 unless totalht is positive, which avoids dividing by zero. For example,
            // totalht 200 and totalhtnet 150 give (1 − 150/200) × 100 = 25. docorigine prefixes
            // "BR " to a non-empty docorigine1 and is an empty string when docorigine1 is null or
            // empty.
            return query.Select(x => new Detailvente
            {


                id = x.id,
                produitid = x.produitid,
                libelle = x.libelle,
                code = x.code,
                reference = x.reference,
                barcode = x.barcode,
                prixht = x.prixht,
                prixttc = x.prixttc,
                qte = x.qte,
                qtestock = x.qtestock,
                qtetrans = x.qtetrans,
                totalht = x.totalht,
                totalhtnet = x.totalhtnet,
                remise = x.remise,
                remise2 = x.remise2,
                remise3 = x.remise3,
                remiseg = x.totalht > 0 ? (1 - x.totalhtnet / x.totalht) * 100 : 0,
                totalttc = x.totalttc,
                totalttcnet = x.totalttcnet,
                dc = x.dc,
                fodec = x.fodec,
                tva = x.tva,
                description = x.description,
                ordre = x.ordre,
                produit2id = x.produit2id,
                prodid = x.prodid,
                prixttcnet = x.prixttcnet,
                taillelibelle = x.taillelibelle,
                couleurlibelle = x.couleurlibelle,
                isnewrow = false,
                docorigine1 = x.docorigine1,
                docorigine2 =  x.docorigine2,
                docorigine3 =  x.docorigine3,
                docorigine =  !string.IsNullOrEmpty(x.docorigine1) ?  String.Concat("BR ", x.docorigine1) : "",




            });
        }
        /// <summary>
        /// Takes names, codes, reference and barcode2 from the related produit. The taxe1 and taxe2
        /// columns go into dc and fodec.
        /// </summary>
        public static IQueryable<Detailvente> GetInfodettransfert(IQueryable<Galvalia.Model.detbontransfert> query)
        {
            // res2 stays null and is returned as null if building the projection throws.
            IQueryable<Detailvente> res2 = null;
            try
            {
                // Select only builds an expression tree here. Translation and execution happen
                // when the result is enumerated, outside this try block. Missing fabriquant,
                // typematiere or emplacement rows yield an empty label instead of a null access.
                res2 = query.Select(x => new Detailvente
                {


                    id = x.detbontransfertid,
                    produitid = x.produitid,
                    libelle = x.produit.produitlibelle,
                    code = x.produit.produitcode,
                    reference = x.produit.reference,
                    barcode = x.produit.barcode2,
                    prixht = x.ht,
                    prixttc = x.ttc,
                    qte = x.qte,
                    totalht = x.totalht,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttc,
                    totalttcnet = x.totalttcnet,
                    dc = x.taxe1,
                    fodec = x.taxe2,
                    tva = x.tva,
                    description = x.description,
                    ordre = x.ordre,
                    produit2id = x.produit2id,
                    prodid = x.prodid,
                    isnewrow = false,
                    lot = x.lot,
                    dlc = x.dlc,
                    typematiereid = x.typematiereid,
                    fabriquantid = x.fabriquantid,
                    emplacementid = x.emplacementid,

                    fabriquantlibelle = x.fabriquant != null ? x.fabriquant.libelle : "",
                    typematierelibelle = x.typematiere != null ? x.typematiere.libelle : "",
                    emplacementlibelle = x.emplacement != null ? x.emplacement.libelle : "",
                    poids = x.poids,
                    largeurmm = x.largeurmm,
                    longueurm = x.longueurm,
                    grammagegr = x.grammagegr,


                }) ;
            }
            catch (Exception es)
            {

            }

            return res2;
        }



    }
}
