/*
 * Turns a query of detfblview rows into a query of Detailvente line items and can optionally merge
 * them into one line per product. A static flag, mydbinit.isstockbybobine, picks which projection
 * runs: the two differ only in whether the material-type, manufacturer and location ids are
 * copied. Every projected line gets isnewrow = false and a derived overall discount percentage,
 * remiseg. When modeid is 1, the projected query is then grouped by product. The result is a
 * composed query, not loaded data, so the caller decides when it runs.
 */
using System;
using System.Linq;
using DevExpress.Mvvm;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {

        /// <summary>
        /// modeid 0, the default, returns one Detailvente per source row; 1 returns one per
        /// produitid; any other value behaves like 0.
        /// </summary>
        public static IQueryable<Detailvente> GetInfofbl(IQueryable<detfblview> query, int modeid = 0)
        {

            // Stays null only if building a projection throws, since the catch below leaves it
            // unchanged.
            IQueryable<Detailvente>? res = null;

            // Select on an IQueryable only builds the expression, so this block does not read any
            // rows.
            try
            {

                // The flag is read when the method is called, so the chosen projection is fixed
                // for the query that is returned.
                if (mydbinit.isstockbybobine)
                {

                    // This projection also copies typematiereid, fabriquantid and emplacementid.
                    // remiseg is the overall discount percentage: totalht 200 and totalhtnet 150
                    // give (1 - 0.75) * 100 = 25. A totalht of zero or below gives 0 and skips the
                    // division.
                    res = query.Select(x => new Detailvente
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
                        remiseg = x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht)) * 100 : 0,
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
                        lot = x.lot,
                        dlc = x.dlc,
                        typematiereid = x.typematiereid,
                        fabriquantid = x.fabriquantid,
                        emplacementid = x.emplacementid,
                        fabriquantlibelle = x.fabriquantlibelle,
                        typematierelibelle = x.typematierelibelle,
                        emplacementlibelle = x.emplacementlibelle,
                        poids = x.poids,
                        largeurmm = x.largeurmm,
                        longueurm = x.longueurm,
                        grammagegr = x.grammagegr
                    });
                }
                else
                {

                    // Same as the projection above, except that typematiereid, fabriquantid and
                    // emplacementid are not assigned. The descriptive libelle fields for type,
                    // manufacturer and location are still copied.
                    res = query.Select(x => new Detailvente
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
                        remiseg = x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht)) * 100 : 0,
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
                        lot = x.lot,
                        dlc = x.dlc,
                        fabriquantlibelle = x.fabriquantlibelle,
                        typematierelibelle = x.typematierelibelle,
                        emplacementlibelle = x.emplacementlibelle,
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

            // Grouping is added on top of whichever projection was chosen above.
            if (modeid == 1)
            {

                // Quantities and HT/TTC totals are summed across the group. Each of the other
                // copied fields comes from the group's first element. For example, two rows for
                // product 5 with qte 2 and 3 become one row with qte 5, and their prixht is the
                // first row's. Grouped lines do not set remise3, remiseg, lot, dlc, the size and
                // colour labels, the material fields, or the weight and dimension fields.
                res = res.GroupBy(x => x.produitid).Select(x => new Detailvente
                {

                    id = x.FirstOrDefault().id,
                    produitid = x.Key,
                    libelle = x.FirstOrDefault().libelle,
                    code = x.FirstOrDefault().code,
                    reference = x.FirstOrDefault().reference,
                    barcode = x.FirstOrDefault().barcode,
                    prixht = x.FirstOrDefault().prixht,
                    prixttc = x.FirstOrDefault().prixttc,
                    qte = x.Sum(y => y.qte),
                    qtestock = x.Sum(y => y.qtestock),
                    qtetrans = x.Sum(y => y.qtetrans),
                    totalht = x.Sum(y => y.totalht),
                    totalhtnet = x.Sum(y => y.totalhtnet),
                    remise = x.FirstOrDefault().remise,
                    remise2 = x.FirstOrDefault().remise2,
                    totalttc = x.Sum(y => y.totalttc),
                    totalttcnet = x.Sum(y => y.totalttcnet),
                    dc = x.FirstOrDefault().dc,
                    fodec = x.FirstOrDefault().fodec,
                    tva = x.FirstOrDefault().tva,
                    description = x.FirstOrDefault().description,
                    ordre = x.FirstOrDefault().ordre,
                    prixttcnet = x.FirstOrDefault().prixttcnet,
                    isnewrow = false
                });

            }

            // Callers receive a query that has not run yet. Nothing is read from the source until
            // they enumerate it.
            return res;
        }
    }
}
