/*
 * Defines flat row shapes for document detail lines, plus one query projection that turns
 * stock-lot rows into Detailvente objects. Only vstockfbllot has behaviour. Its static GetInfo
 * takes an IQueryable of these rows and maps each row, field by field, onto a new Detailvente,
 * deriving a global discount percentage along the way. The other six classes are plain property
 * bags with no methods. They share most members with vstockfbllot but differ in a few, such as
 * which docorigine slots, remise columns, lot data or extra descriptions they carry. No state is
 * shared between the types.
 */
using Galvalia.Models;
using System;
using System.Linq;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Row shape read by GetInfo. Besides the columns common to the other detail shapes, it carries
    /// lot, dlc, qtenet, documentnumero, fournisseurlibelle and codesimilaire, and it has no
    /// docorigine3 member.
    /// </summary>
    public class vstockfbllot
    {
        /// <summary>
        /// Builds the mapping lazily: it only calls Select on the incoming IQueryable, so nothing
        /// is read until the caller enumerates the result. Filters or ordering the caller composes
        /// on the returned query run through the same query provider. An empty source yields an
        /// empty sequence, and a null query makes Queryable.Select throw ArgumentNullException.
        /// </summary>
        public static IQueryable<Detailvente> GetInfo(IQueryable<vstockfbllot> query)
        {
            // Most members are copied one to one, with three exceptions: remiseg is recomputed
            // instead of read from x.remiseg, isnewrow is forced to false, and libelletiers takes
            // fournisseurlibelle. The formula is (1 - totalhtnet / totalht) * 100, so totalht 200
            // and totalhtnet 150 give (1 - 0.75) * 100 = 25. A totalhtnet of 120 against a totalht
            // of 100 gives -20. The totalht > 0 test returns 0 for zero or negative totals instead
            // of dividing, since decimal division by zero throws when evaluated in memory.
            return query.Select(x => new Detailvente()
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
                totalttcnet =x.totalttcnet,
                dc = x.dc,
                fodec = x.fodec,
                tva = x.tva,
                description=x.description,
                ordre =x.ordre,
                produit2id =x.produit2id,
                prodid=x.prodid,
                prixttcnet=x.prixttcnet,
                taillelibelle =x.taillelibelle,
                couleurlibelle = x.couleurlibelle,
                isnewrow=false,
                codesimilaire = x.codesimilaire,
                lot = x.lot,
                dlc = x.dlc,
                qtenet = x.qtenet,
                documentid = x.documentid,
                datedocument = x.datedocument,
                documentnumero=x.documentnumero,
                libelletiers=x.fournisseurlibelle            
            });
        }
        /// <summary>
        /// Copied straight to Detailvente.id; documentid beside it is copied separately.
        /// </summary>
        public long id { get; set; }
        public long documentid { get; set; }
        /// <summary>
        /// datedocument is projected by GetInfo but datesaisie is not, so the resulting Detailvente
        /// receives only the document date.
        /// </summary>
        public DateTime datedocument { get; set; }
        public DateTime datesaisie { get; set; }
        public long produitid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public string description { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        /// <summary>
        /// qte, qtestock and qtetrans are passed through unchanged; GetInfo does no quantity
        /// arithmetic with them.
        /// </summary>
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qtestock { get; set; }
        /// <summary>
        /// Divisor in GetInfo's remiseg formula, so only a positive value produces a computed
        /// percentage; zero or a negative total yields 0.
        /// </summary>
        public decimal totalht { get; set; }
        /// <summary>
        /// Compared against totalht to derive remiseg; when both totals are equal the projected
        /// remiseg is 0.
        /// </summary>
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal remise3 { get; set; }
        /// <summary>
        /// GetInfo never reads this value. The Detailvente it builds gets a remiseg recomputed from
        /// totalht and totalhtnet, so whatever is stored here has no effect on that projection.
        /// </summary>
        public decimal remiseg { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public int ordre { get; set; }
        /// <summary>
        /// Nullable, and copied as is, so a null here stays null in the projected row.
        /// </summary>
        public long? produit2id { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Ignored by GetInfo, which always writes false to the projected isnewrow regardless of
        /// this value.
        /// </summary>
        public bool isnewrow { get; set; }
        public decimal prixttcnet { get; set; }
        /// <summary>
        /// htachat and ttcachat are not mapped by GetInfo and do not reach the Detailvente result.
        /// </summary>
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        /// <summary>
        /// The docorigine strings, like datesaisie, are left out of the GetInfo projection.
        /// </summary>
        public string docorigine { get; set; }
        public string docorigine1 { get; set; }
        public string docorigine2 { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
        public int codesimilaire { get; set; }
        /// <summary>
        /// lot, dlc and qtenet are copied to Detailvente unchanged; dlc is nullable, so rows
        /// without that date pass null through.
        /// </summary>
        public string lot { get; set; }
        public DateTime? dlc { get; set; }
        public decimal qtenet { get; set; }
        /// <summary>
        /// A long copied unchanged alongside documentid and datedocument.
        /// </summary>
        public long documentnumero { get; set; }
        /// <summary>
        /// Becomes libelletiers in the projection, the only member whose name changes on the way.
        /// </summary>
        public string fournisseurlibelle { get; set; }
    }
    /// <summary>
    /// Property bag with no behaviour. It holds the common detail columns and adds docorigine3;
    /// unlike vstockfbllot it has no lot, dlc, qtenet, documentnumero or fournisseurlibelle members
    /// and no mapping method.
    /// </summary>
    public class detbonentreeview
    {
     public long id { get; set; }
        public long documentid { get; set; }
        public DateTime datedocument { get; set; }
        public DateTime datesaisie { get; set; }
        public long produitid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public string description { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qtestock { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal remise3 { get; set; }
        public decimal remiseg { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public int ordre { get; set; }
        public long? produit2id { get; set; }
        public int prodid { get; set; }
        public bool isnewrow { get; set; }
        public decimal prixttcnet { get; set; }
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public string docorigine { get; set; }
        public string docorigine1 { get; set; }
        public string docorigine2 { get; set; }
        /// <summary>
        /// The third origin slot, present in this class and the next three but absent from
        /// vstockfbllot.
        /// </summary>
        public string docorigine3 { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
    }
    /// <summary>
    /// Same member list as detbonentreeview, name for name and type for type; the two are separate
    /// classes, so a change to one does not carry over to the other.
    /// </summary>
    public class detbonsortieview
    {
        public long id { get; set; }
        public long documentid { get; set; }
        public DateTime datedocument { get; set; }
        public DateTime datesaisie { get; set; }
        public long produitid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public string description { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qtestock { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal remise3 { get; set; }
        public decimal remiseg { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public int ordre { get; set; }
        public long? produit2id { get; set; }
        public int prodid { get; set; }
        public bool isnewrow { get; set; }
        public decimal prixttcnet { get; set; }
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public string docorigine { get; set; }
        public string docorigine1 { get; set; }
        public string docorigine2 { get; set; }
        public string docorigine3 { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
    }
    /// <summary>
    /// Also matches detbonentreeview member for member, including remise3, remiseg and docorigine3.
    /// </summary>
    public class detffactureview
    {
        public long id { get; set; }
        public long documentid { get; set; }
        public DateTime datedocument { get; set; }
        public DateTime datesaisie { get; set; }
        public long produitid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public string description { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qtestock { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal remise3 { get; set; }
        public decimal remiseg { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public int ordre { get; set; }
        public long? produit2id { get; set; }
        public int prodid { get; set; }
        public bool isnewrow { get; set; }
        public decimal prixttcnet { get; set; }
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public string docorigine { get; set; }
        public string docorigine1 { get; set; }
        public string docorigine2 { get; set; }
        public string docorigine3 { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
    }
    /// <summary>
    /// Again identical in members to detbonentreeview, with the same remise3, remiseg and
    /// docorigine3 columns.
    /// </summary>
    public class detfavoirview
    {
        public long id { get; set; }
        public long documentid { get; set; }
        public DateTime datedocument { get; set; }
        public DateTime datesaisie { get; set; }
        public long produitid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public string description { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qtestock { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal remise3 { get; set; }
        public decimal remiseg { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public int ordre { get; set; }
        public long? produit2id { get; set; }
        public int prodid { get; set; }
        public bool isnewrow { get; set; }
        public decimal prixttcnet { get; set; }
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public string docorigine { get; set; }
        public string docorigine1 { get; set; }
        public string docorigine2 { get; set; }
        public string docorigine3 { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
    }
    /// <summary>
    /// Differs from the four shapes above: it has no remise3 or remiseg, and it adds a further
    /// origin slot, docorigine4.
    /// </summary>
    public class detcavoirview
    {
        public long id { get; set; }
        public long documentid { get; set; }
        public DateTime datedocument { get; set; }
        public DateTime datesaisie { get; set; }
        public long produitid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public string description { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qtestock { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public int ordre { get; set; }
        public long? produit2id { get; set; }
        public int prodid { get; set; }
        public bool isnewrow { get; set; }
        public decimal prixttcnet { get; set; }
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public string docorigine { get; set; }
        public string docorigine1 { get; set; }
        public string docorigine2 { get; set; }
        public string docorigine3 { get; set; }
        /// <summary>
        /// docorigine4 appears only in this class and detcfactureview.
        /// </summary>
        public string docorigine4 { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
    }
    /// <summary>
    /// Matches detcavoirview member for member, plus descriptiontechniqque placed between
    /// description and prixht.
    /// </summary>
    public class detcfactureview
    {
        public long id { get; set; }
        public long documentid { get; set; }
        public DateTime datedocument { get; set; }
        public DateTime datesaisie { get; set; }
        public long produitid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Spelled as it stands; anything that binds to this property by name must use this exact
        /// spelling.
        /// </summary>
        public string descriptiontechniqque { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        public decimal qtestock { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public int ordre { get; set; }
        public long? produit2id { get; set; }
        public int prodid { get; set; }
        public bool isnewrow { get; set; }
        public decimal prixttcnet { get; set; }
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public string docorigine { get; set; }
        public string docorigine1 { get; set; }
        public string docorigine2 { get; set; }
        public string docorigine3 { get; set; }
        /// <summary>
        /// Same extra origin slot as in detcavoirview, so both shapes carry five docorigine
        /// strings.
        /// </summary>
        public string docorigine4 { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
    }
}
