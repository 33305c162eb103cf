/*
 * Seeds the backconfigs settings table through Entity Framework Core. initbackconfig, a private
 * static member of the partial class mydbinit, checks for any row and, on an empty table, adds one
 * backconfig per setting and commits them together. Each row pairs a key (libelle) and a caption
 * with the setting's value as text. It also carries a value kind in typevalueid and typeaffichage,
 * a page given by pageid and pagelibelle, and a place on that page in ordreaffichage. Values come
 * from mydbinit's static fields, from report names held by mycalcul, and from the printer and
 * barcode strings.
 */
using DevExpress.Mvvm.Native;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Galvalia;


public static partial class mydbinit
{
    /// <summary>
    /// Fills the backconfigs table with one row per setting, but only when the table holds no rows
    /// at all. Each row's value is taken from the matching static field at the moment this runs, so
    /// those fields must already hold their defaults before this method is called.
    /// </summary>
    private static void initbackconfig()
    {
        // Any exception is caught and discarded, including one from SaveChanges. The caller gets
        // no signal, so a failed seed looks the same as a table that was already filled.
        try
        {
            // The context is created and disposed here. The rows below are only tracked by it
            // until SaveChanges, so nothing reaches the database unless that call completes.
            using (var mycontext = new departmentContext())
            {
                // Seeding runs only on an empty table; it is all or nothing. A table holding even
                // one row is left as it is, so settings added to this list later never reach a
                // database that was already seeded. AsNoTracking skips change tracking, because
                // this query only counts rows.
                if (!mycontext.backconfigs.AsNoTracking().Any())
                {
                    // Each row pairs libelle with the name of its static field, and the field's
                    // value goes into value as a string. Code that reads the table back must parse
                    // that string into the field's type. typevalueid and typeaffichage hold the
                    // same number in every row here, and pageid and pagelibelle together choose
                    // the settings page the row appears on.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "ischequier", caption = "Cheques avec carnet", value = ISchequier.ToString(), typevalueid= 2,typeaffichage =2,pageid=1,pagelibelle="Géneral",ordreaffichage=1 });
                    // Its value is read from showstock, the field that also feeds the showstock
                    // row on the Stock page, so both rows start with the same text. Its caption
                    // repeats the libelle, as for most rows below; only a few rows, such as
                    // ischequier and showstock, carry a readable caption.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "ShowSummarystandard", caption = "ShowSummarystandard", value = showstock.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1,pagelibelle= "Géneral", ordreaffichage = 2});
                    // Showpopup keeps its capital S in the key, so its stored libelle and its
                    // field share one spelling, unlike several lower-case keys further down.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "Showpopup", caption = "Showpopup", value = Showpopup.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 3 });
                    // Rows on this page follow one pattern: libelle and caption both hold the
                    // setting's key, value holds the field's text, and ordreaffichage rises by one
                    // per row, except where a number is reused.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showfrs", caption = "showfrs", value = showfrs.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 4 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showref", caption = "showref", value = showref.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 5 });
                    // Rows with 1 in typevalueid and typeaffichage hold values written with
                    // ToString. For culture-sensitive types, ToString uses the current culture, so
                    // the stored text can depend on the machine that runs the seed.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "typefactureid", caption = "typefactureid", value = typefactureid.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 6 });
                    // typecommandeid and typecommande2id, in the next row, both take order 7, and
                    // typeproduitid follows at 8, so the two command type rows have no fixed order
                    // between them.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "typecommandeid", caption = "typecommandeid", value = typecommandeid.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 7 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "typecommande2id", caption = "typecommande2id", value = typecommande2id.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 7 });
                    // If one of these kind 1 fields is an enum, ToString stores the member name
                    // rather than its number, so code that reads the row back must parse a name. A
                    // plain integer field gives its digits, for example 3 stored as "3".
                    mycontext.backconfigs.Add(new backconfig() { libelle = "typeproduitid", caption = "typeproduitid", value = typeproduitid.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 8 });
                    // Rows with 0 keep their value as free text. Calling ToString on a null field
                    // would throw at this point, and the catch below would then drop the whole
                    // seed.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "starturlimage", caption = "starturlimage", value = starturlimage.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 9 });
                    // usecodecommercial through showcoutttc form an unbroken run of kind 2 rows
                    // numbered 10 to 21, with no ties.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "usecodecommercial", caption = "usecodecommercial", value = usecodecommercial.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 10 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showimporttk", caption = "showimporttk", value = showimporttk.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 11 });
                    // isbalance is seeded here on Géneral and again on the Balance page, with the
                    // same libelle and the same Isbalance field. The table therefore holds two
                    // isbalance rows that start equal but are separate records, and a lookup by
                    // libelle alone meets both.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isbalance", caption = "isbalance", value = Isbalance.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 12 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "sequencefacturebysite", caption = "sequencefacturebysite", value = sequencefacturebysite.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 13 });
                    // A libelle written here only reaches databases seeded after the change.
                    // Tables that were already filled keep whatever keys they were seeded with, so
                    // changing a key on this list leaves those tables on the old one.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isbonificationcontrol", caption = "isbonificationcontrol", value = isbonificationcontrol.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 14 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "selectbarcode", caption = "selectbarcode", value = selectbarcode.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 15 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "codeclientaleatoire", caption = "codeclientaleatoire", value = codeclientaleatoire.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 16 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "transfertreglementauto", caption = "transfertreglementauto", value = transfertreglementauto.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 17 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "remisebyinterval", caption = "remisebyinterval", value = remisebyinterval.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 18 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "issoldepromo", caption = "issoldepromo", value = issoldepromo.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 19 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "useproductbysite", caption = "useproductbysite", value = useproductbysite.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 20 });
                    // The key is stored in lower case while the field is Showcoutttc, so readers
                    // must ask for "showcoutttc" as written here unless their comparison ignores
                    // case. The same holds for ischequier, isbalance, istaillecouleur,
                    // showqteunitaire and showqtereel, whose fields are spelled with capitals.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showcoutttc", caption = "showcoutttc", value = Showcoutttc.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 21 });
                    // lookprod_searchcolumns is a kind 0 row among the kind 2 rows, so the field's
                    // text is stored as it stands, whatever it holds.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "lookprod_searchcolumns", caption = "lookprod_searchcolumns", value = lookprod_searchcolumns.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 22 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "transfertprixvente", caption = "transfertprixvente", value = transfertprixvente.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 23 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "acceptprix0", caption = "acceptprix0", value = acceptprix0.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 24 });
                    // bonusdescription is another kind 0 text row. It shares order 25 with
                    // Showlastprod in the next row, and the numbering then runs on from 26.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "bonusdescription", caption = "bonusdescription", value = bonusdescription.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 25});
                    mycontext.backconfigs.Add(new backconfig() { libelle = "Showlastprod", caption = "Showlastprod", value = Showlastprod.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 25 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "Showsuspension", caption = "Showsuspension", value = Showsuspension.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 26 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isnotebl", caption = "isnotebl", value = isnotebl.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 27 });
                    // prixventefixe and prixrevientttc are kind 2 rows numbered 28 and 29,
                    // directly before the four kind 1 mode settings.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "prixventefixe", caption = "prixventefixe", value = prixventefixe.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 28 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "prixrevientttc", caption = "prixrevientttc", value = prixrevientttc.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 29 });
                    // The four mode settings, modeemballage to modemarge, are kind 1 rows numbered
                    // 30 to 33. Modecalculemarge at the end of the page is also kind 1 but stands
                    // apart at 53.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modeemballage", caption = "modeemballage", value = modeemballage.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 30 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modecout", caption = "modecout", value = modecout.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 31 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modegroupebl", caption = "modegroupebl", value = modegroupebl.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 32 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modemarge", caption = "modemarge", value = modemarge.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 33 });
                    // showdocnumero to controlprixvente run as kind 2 rows from 34 to 45. The
                    // istaillecouleur row is written twice with order 39, so the numbering carries
                    // on from 40 after the pair.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showdocnumero", caption = "showdocnumero", value = showdocnumero.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 34 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "ispromotion", caption = "ispromotion", value = ispromotion.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 35 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isjournalnegatif", caption = "isjournalnegatif", value = isjournalnegatif.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 36 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showartparfrs", caption = "showartparfrs", value = showartparfrs.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 37 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "ismultitarif", caption = "ismultitarif", value = ismultitarif.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 38 });
                    // This row and the next are identical, with the same libelle istaillecouleur,
                    // the same field Istaillecouleur and the same order 39, so the table gets two
                    // istaillecouleur rows on Géneral. Code that reads the key with a
                    // single-result query such as Single would throw, while FirstOrDefault would
                    // return one of them.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "istaillecouleur", caption = "istaillecouleur", value = Istaillecouleur.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 39 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "istaillecouleur", caption = "istaillecouleur", value = Istaillecouleur.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 39 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "issaveprint", caption = "issaveprint", value = issaveprint.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 40 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "ignoreticket", caption = "ignoreticket", value = ignoreticket.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 41 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showrsbl", caption = "showrsbl", value = showrsbl.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 42 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showmarge", caption = "showmarge", value = showmarge.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 43 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isregroupeqte", caption = "isregroupeqte", value = isregroupeqte.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 44 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "controlprixvente", caption = "controlprixvente", value = controlprixvente.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 45 });
                    // Five rows, isdateoperation through prixarrondi, all take order 46, so
                    // ordreaffichage does not fix their places relative to each other on the page.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isdateoperation", caption = "isdateoperation", value = isdateoperation.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 46 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "controledupliquelibelle", caption = "controledupliquelibelle", value = controledupliquelibelle.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 46 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isupperlibelle", caption = "isupperlibelle", value = isupperlibelle.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 46 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isdernierprixclt", caption = "isdernierprixclt", value = isdernierprixclt.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 46 });
                    // prixarrondi is added here at 46 and again below at 52, both from the same
                    // field. The table therefore holds two prixarrondi rows that start with the
                    // same text but are separate records.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "prixarrondi", caption = "prixarrondi", value = prixarrondi.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 46 });
                    // heightrow2, maxdetailwidh and maxdetailwidh2 are kind 1 rows numbered 47 to
                    // 49, and their keys must be looked up with the spelling written here.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "heightrow2", caption = "heightrow2", value = heightrow2.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 47 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "maxdetailwidh", caption = "maxdetailwidh", value = maxdetailwidh.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 48 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "maxdetailwidh2", caption = "maxdetailwidh2", value = maxdetailwidh2.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 49 });
                    // cfacturefictif and IScontrolretenue are kind 2 rows at 50 and 51; the second
                    // key keeps the upper-case IS prefix of its field.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "cfacturefictif", caption = "cfacturefictif", value = cfacturefictif.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 50 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "IScontrolretenue", caption = "IScontrolretenue", value = IScontrolretenue.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 51 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "prixarrondi", caption = "prixarrondi", value = prixarrondi.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 52 });

                    // This is the last row of the Géneral page. Rows that share an ordreaffichage
                    // number have no defined order among themselves on screen, unless the reader
                    // adds a second sort key.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "Modecalculemarge", caption = "Modecalculemarge", value = Modecalculemarge.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Géneral", ordreaffichage = 53 });
                    

                    // front stock
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showstock", caption = "Afficher Stock", value = showstock.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 2, pagelibelle = "Stock", ordreaffichage =1 });
                    // The Stock page rows use pageid 2, and ordreaffichage starts again at 1. The
                    // order number counts within one page only, not across the whole table.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showstockinart", caption = "showstockinart", value = showstockinart.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 2, pagelibelle = "Stock", ordreaffichage = 2 });
                    // ismultisite, showsite and showsitevente are kind 2 rows numbered 3 to 5,
                    // between showstockinart and the two kind 1 stock modes.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "ismultisite", caption = "ismultisite", value = ismultisite.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 2, pagelibelle = "Stock", ordreaffichage = 3 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showsite", caption = "showsite", value = showsite.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 2, pagelibelle = "Stock", ordreaffichage = 4 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showsitevente", caption = "showsitevente", value = showsitevente.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 2, pagelibelle = "Stock", ordreaffichage =5 });
                    // modestockdn and modestockmin are the only kind 1 rows of the Stock page and
                    // close it at 6 and 7.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modestockdn", caption = "modestockdn", value = modestockdn.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 2, pagelibelle = "Stock", ordreaffichage = 6 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modestockmin", caption = "modestockmin", value = modestockmin.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 2, pagelibelle = "Stock", ordreaffichage = 7 });

                    // front production
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isproduction", caption = "isproduction", value = isproduction.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 1 });
                    // The Production page rows use pageid 3. A row's page comes from both pageid
                    // and pagelibelle, so code that groups rows by one of them gets its pages from
                    // that field alone.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etapefabricationstatique", caption = "etapefabricationstatique", value = etapefabricationstatique.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 2 });
                    // sousfamillempid and famillempid carry pageid 1, the Géneral id, with
                    // pagelibelle "Production" and orders 3 and 4. Grouping by pageid places them
                    // on Géneral beside Showpopup and showfrs, which also hold 3 and 4. Grouping
                    // by pagelibelle keeps them on Production, between etapefabricationstatique
                    // and lotachatobligatoire.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "sousfamillempid", caption = "sousfamillempid", value = sousfamillempid.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Production", ordreaffichage = 3 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "famillempid", caption = "famillempid", value = famillempid.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 1, pagelibelle = "Production", ordreaffichage = 4 });
                    // From lotachatobligatoire on, the Production rows return to pageid 3 and
                    // continue numbering at 5, leaving 3 and 4 to the two rows above.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "lotachatobligatoire", caption = "lotachatobligatoire", value = lotachatobligatoire.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 5 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "lotventeobligatoire", caption = "lotventeobligatoire", value = lotventeobligatoire.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 6 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "composantprodrepetitif", caption = "composantprodrepetitif", value = composantprodrepetitif.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage =7 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "lotprodauto", caption = "lotprodauto", value = lotprodauto.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 8 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "lotprodobligatoire", caption = "lotprodobligatoire", value = lotprodobligatoire.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 9 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "mpgroupebynomchimique", caption = "mpgroupebynomchimique", value = mpgroupebynomchimique.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 10 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "useunitevente", caption = "useunitevente", value = useunitevente.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 11 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "usetarifunitevente", caption = "usetarifunitevente", value = usetarifunitevente.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 12 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "cmdprodobligatoire", caption = "cmdprodobligatoire", value = cmdprodobligatoire.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 13 });
                    // modeformatlotprod at 14 is the first kind 1 row on Production, and
                    // reculfichesuiveuse at 19 is the other. libellefichesuiveuse at 16 is the
                    // page's only kind 0 text row.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modeformatlotprod", caption = "modeformatlotprod", value = modeformatlotprod.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 3, pagelibelle = "Production", ordreaffichage = 14 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isproductionmelange", caption = "isproductionmelange", value = isproductionmelange.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 15 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "libellefichesuiveuse", caption = "libellefichesuiveuse", value = libellefichesuiveuse.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 3, pagelibelle = "Production", ordreaffichage = 16 });
                    // showqteunitaire and showqtereel read fields spelled ShowQteunitaire and
                    // ShowQtereel, while the stored keys are all lower case.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showqteunitaire", caption = "showqteunitaire", value = ShowQteunitaire.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 17 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "showqtereel", caption = "showqtereel", value = ShowQtereel.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 3, pagelibelle = "Production", ordreaffichage = 18 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "reculfichesuiveuse", caption = "reculfichesuiveuse", value = reculfichesuiveuse.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 3, pagelibelle = "Production", ordreaffichage = 19 });

                    //balance
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isbalance", caption = "isbalance", value = Isbalance.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 4, pagelibelle = "Balance", ordreaffichage = 1 });
                    // The Balance page rows use pageid 4. formatticketbalance holds a number,
                    // while exporterformatticketbalance holds a flag.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "formatticketbalance", caption = "formatticketbalance", value = Formatticketbalance.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 4, pagelibelle = "Balance", ordreaffichage = 2 });
                    // The key exporterformatticketbalance drops the underscore of its field
                    // Exporter_Formatticketbalance, and formatticketbalance drops the capital of
                    // Formatticketbalance, so these stored keys cannot be found from the field
                    // names alone.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "exporterformatticketbalance", caption = "exporterformatticketbalance", value = Exporter_Formatticketbalance.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 4, pagelibelle = "Balance", ordreaffichage = 3 });
                    // The two path settings are stored as plain text, with no check that the path
                    // exists. Code that uses them must handle a path that is missing or empty.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "cheminbalance", caption = "cheminbalance", value = cheminbalance.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 4, pagelibelle = "Balance", ordreaffichage = 4 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "cheminimportbalance", caption = "cheminimportbalance", value = cheminimportbalance.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 4, pagelibelle = "Balance", ordreaffichage = 5 });

                    //import                                                                                                                                                                                      
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isbaseimport", caption = "isbaseimport", value = isbaseimport.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 5, pagelibelle = "Import",ordreaffichage = 1 });
                    // ipimport, portimport and baseimport are kind 0 rows, so the port is stored
                    // and shown as text like the address and base name, whatever the field's type.
                    // Reading it as a number is left to the code that uses it.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "ipimport", caption = "ipimport", value = ipimport.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 5, pagelibelle = "Import", ordreaffichage = 2  });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "portimport", caption = "portimport", value = portimport.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 5, pagelibelle = "Import", ordreaffichage = 3 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "baseimport", caption = "baseimport", value = baseimport.ToString(), typevalueid = 0, typeaffichage = 0, pageid = 5, pagelibelle = "Import", ordreaffichage = 4 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "importachatauto", caption = "importachatauto", value = importachatauto.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 5, pagelibelle = "Import", ordreaffichage = 5 });
                    // 3 appears in typevalueid only for these three import limits. The value is
                    // still stored as the text ToString gives, and parsing it back depends on the
                    // same culture rules as the other non-text rows.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "maxcbl", caption = "maxcbl", value = maxcbl.ToString(), typevalueid = 3, typeaffichage = 3, pageid = 5, pagelibelle = "Import", ordreaffichage = 6 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "maxcfacture", caption = "maxcfacture", value = maxcfacture.ToString(), typevalueid = 3, typeaffichage = 3, pageid = 5, pagelibelle = "Import", ordreaffichage = 7 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "mincfacture", caption = "mincfacture", value = mincfacture.ToString(), typevalueid = 3, typeaffichage = 3, pageid = 5, pagelibelle = "Import", ordreaffichage = 8 });

                    //impression
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modeprint", caption = "modeprint", value = modeprint.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 6, pagelibelle = "Impression", ordreaffichage = 0 });
                    // These report rows copy names from mycalcul instead of the static fields of
                    // this class. The value is taken as it stands, with no ToString call, so
                    // mycalcul must hold those names before this runs.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_cfacture", caption = "etat_cfacture", value = mycalcul.mynameetatcfacture, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 1 });
                    // The modeprint row above starts this page at order 0, so numbering on
                    // Impression runs from 0 rather than 1. printcfactgroupe and printarabe read
                    // fields with an ISPrint prefix that the stored keys drop.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "printcfactgroupe", caption = "printcfactgroupe", value = ISPrintcfactgroupe.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 6, pagelibelle = "Impression", ordreaffichage = 2 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "printarabe", caption = "printarabe", value = ISPrintarabe.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 6, pagelibelle = "Impression", ordreaffichage = 3 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "isprintblafterreglement", caption = "isprintblafterreglement", value = isprintblafterreglement.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 6, pagelibelle = "Impression", ordreaffichage = 4 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_cbl", caption = "etat_cbl", value = mycalcul.mynameetatcbl, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 5 });
                    // etat_cblsansprix reads mynameetatcfacture, the same member as etat_cfacture,
                    // so both rows start with the same report name. It shares order 6 with
                    // etat_ccommande in the next row.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_cblsansprix", caption = "etat_cblsansprix", value = mycalcul.mynameetatcfacture, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 6 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_ccommande", caption = "etat_ccommande", value = mycalcul.mynameetatccommande, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 6 });
                    // etat_cdevis to etat_cticket continue the client report rows at 7 to 10. Each
                    // takes the mycalcul member whose name ends with the same suffix as its key.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_cdevis", caption = "etat_cdevis", value = mycalcul.mynameetatcdevis, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 7 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_cavoir", caption = "etat_cavoir", value = mycalcul.mynameetatcavoir, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 8 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_cbr", caption = "etat_cbr", value = mycalcul.mynameetatcbr, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 9 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_cticket", caption = "etat_cticket", value = mycalcul.mynameetatcticket, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 10 });
                    // From etat_fcommande on, each f-prefixed report row takes the matching
                    // mynameetatf member of mycalcul, numbered 11 to 16; etat_bonsortie closes the
                    // report rows at 17.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_fcommande", caption = "etat_fcommande", value = mycalcul.mynameetatfcommande, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 11 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_fbl", caption = "etat_fbl", value = mycalcul.mynameetatfbl, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 12 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_ffacture", caption = "etat_ffacture", value = mycalcul.mynameetatffacture, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage =13 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_fdevis", caption = "etat_fdevis", value = mycalcul.mynameetatfdevis, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 14 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_favoir", caption = "etat_favoir", value = mycalcul.mynameetatfavoir, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 15 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_fbr", caption = "etat_fbr", value = mycalcul.mynameetatfbr, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 16 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "etat_bonsortie", caption = "etat_bonsortie", value = mycalcul.mynameetatbonsortie, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 17 });
                    // TicketPrinter and the barcode values below are passed straight through, with
                    // no ToString call. Whatever string they hold when this runs, null included,
                    // is what gets stored.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "ticketprinter", caption = "ticketprinter", value = TicketPrinter, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 18 });
                    // typeimpressionid and modeprintremise are the kind 1 rows of this page
                    // besides modeprint, numbered 19 and 20 after the ticketprinter row.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "typeimpressionid", caption = "typeimpressionid", value = typeimpressionid.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 6, pagelibelle = "Impression", ordreaffichage = 19 });
                    mycontext.backconfigs.Add(new backconfig() { libelle = "modeprintremise", caption = "modeprintremise", value = modeprintremise.ToString(), typevalueid = 1, typeaffichage = 1, pageid = 6, pagelibelle = "Impression", ordreaffichage = 20 });
                    // The barcode rows draw on the my-prefixed fields, not on fields named after
                    // each libelle. Renaming either side means changing this mapping by hand.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "barcodesolde", caption = "barcodesolde", value = mybarcodesolde, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 21 });
                    // barcodemodele takes mybarcodemodele1, whose trailing 1 is not part of the
                    // stored key.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "barcodemodele", caption = "barcodemodele", value = mybarcodemodele1, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 22 });
                    // barcodeprinter reuses order 21 from barcodesolde, and printderniervente
                    // below reuses 22 from barcodemodele, so the last four rows form two tied
                    // pairs.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "barcodeprinter", caption = "barcodeprinter", value = mybarcodeprinter, typevalueid = 0, typeaffichage = 0, pageid = 6, pagelibelle = "Impression", ordreaffichage = 21 });
                    // printderniervente is the last row added before the single save, and the only
                    // kind 2 row among the barcode settings.
                    mycontext.backconfigs.Add(new backconfig() { libelle = "printderniervente", caption = "printderniervente", value = printderniervente.ToString(), typevalueid = 2, typeaffichage = 2, pageid = 6, pagelibelle = "Impression", ordreaffichage = 22 });


                    // Every row added above is written by this single call. On a relational
                    // provider, EF Core wraps SaveChanges in one transaction by default, so a
                    // failure leaves the table empty, and the check above will try to seed again
                    // on the next run.
                    mycontext.SaveChanges();

                }
            }
        }
        catch (Exception)
        { }

    }

}
