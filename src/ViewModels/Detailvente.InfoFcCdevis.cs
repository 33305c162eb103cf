/*
 * Builds Detailvente rows from two kinds of view rows by projecting each query with Select.
 * Nothing runs until the caller enumerates or further composes the returned IQueryable. Both
 * methods copy the shared columns one to one and set isnewrow to false on every row. They differ
 * in which extra columns they carry.
 */
namespace Galvalia.ViewModels;

using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

public partial class Detailvente : BindableBase {

    public static IQueryable<Detailvente> GetInfofc(IQueryable<detfcview> query, int modeid = 0) {
        // Properties not assigned here, such as qtestock, htachat and ttcachat, keep their default
        // values. docorigine is built from docorigine1: a value of 42 gives "DEV 42", and a null
        // gives an empty string rather than null.
        return query.Select(x => new Detailvente() {
            id = x.id,
            produitid = x.produitid,
            libelle = x.libelle,
            code = x.code,

            reference = x.reference,
            barcode = x.barcode,



            prixht = x.prixht,
            prixttc = x.prixttc,



            qte = x.qte,
            qtetrans = x.qtetrans,


            totalht = x.totalht,
            totalhtnet = x.totalhtnet,
            remise = x.remise,
            remise2 = x.remise2,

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
            docorigine = x.docorigine1 != null ? "DEV " + x.docorigine1 : ""



        });
    }

    public static IQueryable<Detailvente> GetInfocdevis(IQueryable<detcdevisview> query, int modeid = 0) {
        // Unlike GetInfofc, this projection also carries the stock quantity, the technical
        // description and the purchase prices. It leaves docorigine and docorigine1 at their
        // defaults.
        return query.Select(x => new Detailvente() {
            id = x.id,
            produitid = x.produitid,
            libelle = x.libelle,
            code = x.code,

            reference = x.reference,
            barcode = x.barcode,



            prixht = x.prixht,
            prixttc = x.prixttc,



            qte = x.qte,
            qtetrans = x.qtetrans,
            qtestock = x.qtestock,

            totalht = x.totalht,
            totalhtnet = x.totalhtnet,
            remise = x.remise,
            remise2 = x.remise2,

            totalttc = x.totalttc,
            totalttcnet = x.totalttcnet,

            dc = x.dc,
            fodec = x.fodec,
            tva = x.tva,

            description = x.description,
            descriptiontechnique = x.descriptiontechnique,
            ordre = x.ordre,
            produit2id = x.produit2id,


            prodid = x.prodid,
            prixttcnet = x.prixttcnet,


            taillelibelle = x.taillelibelle,
            couleurlibelle = x.couleurlibelle,

            htachat = x.htachat,
            ttcachat = x.ttcachat,


            isnewrow = false
        });
    }


}
