/*
 * Builds, for one journal entry describing an insert, update or delete, a header for the detail
 * grid that names the action and the affected record, and chooses which columns that grid should
 * show. mastername turns the action code into a French label, then switches on the journal table
 * name. Master tables take a number, name or id straight from the entry's key/value pairs. Detail
 * tables parse the parent id, look the parent row up in mycontext and show its number instead. The
 * header is written to griddet before getcolvisible supplies the column list, so the header can
 * change even when null is returned.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views.Journal
{
    /// <summary>
    /// Logique d'interaction pour journaltransactionbytableView.xaml
    /// </summary>
    /// 
    public partial class journaltransactionbytableView
    {
        /// <summary>
        /// Returns the columns to show for one journal line and sets griddet.Header as a side
        /// effect. It returns null for an unknown table name, when getcolvisible gives no columns,
        /// or when any step throws.
        /// </summary>
        List<masterviewdet> mastername(string action, string tablename, List<newolditem> newolditems)
        {
            // The Find and Convert calls below assume that the expected key exists and holds a
            // number. No error is logged or shown, because the exception is caught and discarded.
            // A malformed entry therefore looks to the caller exactly like an unknown table.
            try
            {
                // Every header begins with this label, and each label ends with a space so the
                // table wording can follow directly. For example, "Modification ligne " + "client
                // facture N°" + "1203" gives "Modification ligne client facture N°1203".
                string libelleheader = "";
                // Only the detail-table cases use this. It first holds the parent id parsed from
                // the entry, and is then overwritten with the parent's document number when the
                // parent row is found. Master-table cases leave it at 0.
                long ref1 = 0;
                // This starts as an empty list rather than null. Cases that never assign it can
                // then still reach the count check at the end without a separate null test.
                List<masterviewdet> listactvisible = new();
                // Only "I" and "U" are matched. Every other action code, including null or an
                // empty string, is labelled as a deletion.
                if (action == "I")
                {
                    libelleheader = "Ajout ligne ";
                }
                else if (action == "U")
                {
                    // An update keeps old and new values, but every case below builds the header
                    // from olddata when the action is not "I". A record whose number or name was
                    // changed therefore appears under its former value.
                    libelleheader = "Modification ligne ";
                }
                else
                {
                    // Deletions share the update path below, so their reference is always read
                    // from olddata.
                    libelleheader = "Suppression ligne ";                   

                }
                // This stays empty when the parent row is not found, so the header then ends with
                // its label and no number.
                string refstr = "";
                // The table names are the raw names written to the journal and must match them
                // exactly. Any name not listed returns null before the header is set.
                switch (tablename)
                {
                    // This is for client payments. The key read is the payment id, not a number
                    // column, so the header shows the raw id from the entry. Key names are
                    // compared with ==, which is exact and case-sensitive.
                    case "creglements":
                        // An insert has only new values and the other actions read the old ones,
                        // so each case takes the reference from newdata on "I" and from olddata
                        // otherwise.
                        if (action == "I")
                        {
                            // Find returns null when the key is missing, so reading newdata or
                            // olddata then throws and the method returns null through the catch.
                            refstr = newolditems.Find(x => x.key == "creglementid").newdata;
                        }
                        else
                        {
                            // This is used for both updates and deletions. For an update that
                            // changed the id, this is the id before the change.
                            refstr = newolditems.Find(x => x.key == "creglementid").olddata;
                        }

                        // For example, deleting a payment whose creglementid is "42" gives
                        // "Suppression ligne Reglement id 42".
                        griddet.Header = libelleheader + "Reglement id " + refstr;
                        // This asks for the column set saved for the client payment list screen,
                        // so the detail grid follows that screen's column choice.
                        listactvisible = getcolvisible("creglementCollectionView");
                        break;
                    // This is for client payment detail lines. The entry carries creglementid only
                    // as a link to the parent payment, so the string is converted to a number and
                    // checked against the payments table.
                    case "creglementdets":
                        // Detail tables store only the parent id. The parent row is loaded so the
                        // header can show the parent's document number instead.
                        if (action == "I")
                        {
                            // Convert.ToInt64 gives 0 for a null string and throws on text that is
                            // not a number. With 0 the parent lookup normally finds nothing and
                            // refstr stays empty.
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "creglementid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "creglementid").olddata);
                        }
                        // For payments the header shows the parent id itself, so the lookup only
                        // checks that the parent still exists. A deleted parent leaves the number
                        // blank.
                        creglement selcreg = mycontext.creglements.Where(x => x.creglementid == ref1).FirstOrDefault();
                        if (selcreg != null)
                        {

                            // The lookup matched on this same id, so this assignment leaves ref1
                            // unchanged. For example, "42" parses to 42, the parent with id 42 is
                            // found, and refstr becomes "42".
                            ref1 = selcreg.creglementid;
                            refstr = ref1.ToString();
                        }
                        // No column list is set here, so this case ends with an empty list and the
                        // method returns null after the header is written.
                        griddet.Header = libelleheader + "detail reglement id " + refstr;
                        break;

                    // Supplier payments mirror the client payment case, with freglementid as both
                    // the key and the header value. The header text "Reglement id " is identical
                    // in both cases, so only the chosen column set tells them apart.
                    case "freglements":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "freglementid").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "freglementid").olddata;
                        }

                        // For example, inserting a supplier payment with freglementid "7" gives
                        // "Ajout ligne Reglement id 7".
                        griddet.Header = libelleheader + "Reglement id " + refstr;
                        listactvisible = getcolvisible("freglementCollectionView");
                        break;
                    // This is for supplier payment detail lines. It follows the client detail
                    // pattern: the parent id is parsed, and the parent is only checked for
                    // existence.
                    case "freglementdets":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "freglementid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "freglementid").olddata);
                        }
                        // A found parent only confirms the parsed id. A missing one leaves refstr
                        // empty, so the header ends with "detail reglement id " and no number.
                        freglement selfreg = mycontext.freglements.Where(x => x.freglementid == ref1).FirstOrDefault();
                        if (selfreg != null)
                        {

                            ref1 = selfreg.freglementid;
                            refstr = ref1.ToString();
                        }
                        // This is the same as the client payment detail: the header is set but no
                        // columns are chosen, so null is returned.
                        griddet.Header = libelleheader + "detail reglement id " + refstr;
                        break;
                    // This is for client invoices. The header uses cfacturenumero, the number
                    // column, rather than the row id that the payment cases show.
                    case "cfactures":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "cfacturenumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "cfacturenumero").olddata;
                        }

                        // This label has no space after "N°", so invoice number 1203 reads "client
                        // facture N°1203". The detail-line label below adds a space.
                        griddet.Header = libelleheader + "client facture N°" + refstr;
                        listactvisible = getcolvisible("cfactureCollectionView");
                        break;
                    // This is for client invoice lines. They link to their invoice through
                    // cfactureid, so the number shown has to be fetched from the invoice row
                    // itself.
                    case "detcfactures":
                        if (action == "I")
                        {
                            // For example, a newdata value of "57" becomes 57. Text such as "57a"
                            // throws a FormatException, which ends in the catch and the null
                            // return.
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cfactureid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cfactureid").olddata);
                        }
                        // The parent may be missing, for example after a deletion in the same
                        // journal. In that case ref1 keeps the id and refstr stays empty.
                        cfacture selfac = mycontext.cfactures.Where(x => x.cfactureid == ref1).FirstOrDefault();
                        if (selfac != null)
                        {

                            // ref1 is reused to hold the invoice number instead of the id. For
                            // example, id 57 might become number 1203 and the header shows 1203.
                            ref1 = selfac.cfacturenumero;
                            refstr = ref1.ToString();


                        }
                        griddet.Header = libelleheader + "detail client facture N° " + refstr;
                        // The view name passed to getcolvisible picks the saved column set for the
                        // matching screen, so it has to match the names that getcolvisible uses.
                        listactvisible = getcolvisible("detailcfactureView");
                        break;

                    // This is for supplier invoices. It is the same as client invoices but uses
                    // the ffacturenumero key.
                    case "ffactures":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "ffacturenumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "ffacturenumero").olddata;
                        }

                        // For example, an update of supplier invoice number 88 gives "Modification
                        // ligne fournisseur facture N° 88", using the old number.
                        griddet.Header = libelleheader + "fournisseur facture N° " + refstr;
                        listactvisible = getcolvisible("ffactureCollectionView");
                        break;
                    // This is for supplier invoice lines. The ffactureid link is parsed and then
                    // replaced by the supplier invoice number when the invoice exists.
                    case "detffactures":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "ffactureid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "ffactureid").olddata);
                        }
                        // If no invoice has this id, FirstOrDefault gives null and the header
                        // keeps an empty number.
                        ffacture selffac = mycontext.ffactures.Where(x => x.ffactureid == ref1).FirstOrDefault();
                        if (selffac != null)
                        {

                            // ffacturenumero is stored into the long ref1, so this line compiles
                            // only while that property keeps a type with an implicit conversion to
                            // long. The same holds for every numero assignment in the detail
                            // cases.
                            ref1 = selffac.ffacturenumero;
                            refstr = ref1.ToString();


                        }
                        griddet.Header = libelleheader + "detail fournisseur facture N° " + refstr;
                        listactvisible = getcolvisible("detailffactureView");
                        break;
                    // Suppliers have no document number, so the header uses the name held under
                    // the nom key. Clients below use the same key name.
                    case "fournisseurs":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "nom").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "nom").olddata;
                        }

                        // For example, deleting a supplier gives "Suppression ligne fournisseur "
                        // followed by the stored name, or by nothing if the name is an empty
                        // string.
                        griddet.Header = libelleheader + "fournisseur " + refstr;
                        listactvisible = getcolvisible("fournisseurCollectionView");
                        break;
                    // This is for clients. It takes the nom key the same way as suppliers and uses
                    // the client list's column set.
                    case "clients":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "nom").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "nom").olddata;
                        }

                        griddet.Header = libelleheader + "client " + refstr;
                        listactvisible = getcolvisible("clientCollectionView");
                        break;
                    // Products have no number, so the header uses the produitlibelle text.
                    case "produits":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "produitlibelle").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "produitlibelle").olddata;
                        }

                        // A product label containing spaces is appended as it is. The header
                        // therefore runs straight on from "Produit libelle ".
                        griddet.Header = libelleheader + "Produit libelle " + refstr;
                        listactvisible = getcolvisible("produitCollectionView");
                        break;
                    // This is for supplier orders, identified by fcommandenumero.
                    case "fcommandes":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "fcommandenumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "fcommandenumero").olddata;
                        }

                        griddet.Header = libelleheader + "fournisseur commande N° " + refstr;
                        listactvisible = getcolvisible("fcommandeCollectionView");
                        break;
                    // The journal name here is the short detfcs rather than a name built from
                    // fcommandes. The case label has to match the stored name exactly, or the
                    // default returns null.
                    case "detfcs":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "fcommandeid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "fcommandeid").olddata);
                        }
                        // The parent order is looked up by fcommandeid. When found, its
                        // fcommandenumero replaces the id in ref1 and in the header.
                        fcommande selfc = mycontext.fcommandes.Where(x => x.fcommandeid == ref1).FirstOrDefault();
                        if (selfc != null)
                        {

                            ref1 = selfc.fcommandenumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail fournisseur commande N° " + refstr;
                        listactvisible = getcolvisible("detailfcommandeView");
                        break;

                    // This is for client orders. It uses ccommandenumero and the client order
                    // list's columns.
                    case "ccommandes":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "ccommandenumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "ccommandenumero").olddata;
                        }

                        griddet.Header = libelleheader + "client commande N° " + refstr;
                        listactvisible = getcolvisible("ccommandeCollectionView");
                        break;
                    // This is for client order lines, stored under the short name detccs. They
                    // link through ccommandeid.
                    case "detccs":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "ccommandeid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "ccommandeid").olddata);
                        }
                        // A missing parent order leaves ref1 holding the parsed id and refstr
                        // empty.
                        ccommande selcc = mycontext.ccommandes.Where(x => x.ccommandeid == ref1).FirstOrDefault();
                        if (selcc != null)
                        {

                            ref1 = selcc.ccommandenumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail client commande N° " + refstr;
                        listactvisible = getcolvisible("detailccommandeView");
                        break;
                    // The table name is cdeviss, with a second s added after devis. A case label
                    // written as cdevis would never match.
                    case "cdeviss":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "cdevisnumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "cdevisnumero").olddata;
                        }

                        griddet.Header = libelleheader + "client devis N° " + refstr;
                        listactvisible = getcolvisible("cdevisCollectionView");
                        break;
                    // This is for client quote lines. They link through cdevisid and show the
                    // parent quote's cdevisnumero.
                    case "detcdeviss":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cdevisid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cdevisid").olddata);
                        }
                        // For example, cdevisid 12 pointing at a quote numbered 305 makes the
                        // header end in "N° 305".
                        cdevis selcd = mycontext.cdeviss.Where(x => x.cdevisid == ref1).FirstOrDefault();
                        if (selcd != null)
                        {
                            ref1 = selcd.cdevisnumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail client devise N° " + refstr;
                        listactvisible = getcolvisible("detailcdevisView");
                        break;
                    // This is for supplier quotes, read from fdevisnumero. Like cdeviss, the table
                    // name carries the extra s.
                    case "fdeviss":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "fdevisnumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "fdevisnumero").olddata;
                        }

                        griddet.Header = libelleheader + "fournissuer devis N° " + refstr;
                        listactvisible = getcolvisible("fdevisCollectionView");
                        break;
                    case "detfdeviss":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "fdevisid").newdata);
                            // On insert the number is read straight from the parent row with no
                            // null check. If the parent is missing, the exception sends the method
                            // to the null return.
                            string str1 = mycontext.fdeviss.Where(x => x.fdevisid == ref1).FirstOrDefault().fdevisnumero.ToString();
                            refstr = str1;
                        }
                        else
                        {
                            // On update or delete only the id is parsed here. The number then
                            // comes solely from the shared lookup that follows.
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "fdevisid").olddata);
                        }
                        // The later lookup runs on both paths and, when the parent is found,
                        // overwrites the value set just above with the same number.
                        fdevis selfd = mycontext.fdeviss.Where(x => x.fdevisid == ref1).FirstOrDefault();
                        if (selfd != null)
                        {
                            ref1 = selfd.fdevisnumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail fournisseur devis N° " + refstr;
                        listactvisible = getcolvisible("detailfdevisView");
                        break;

                    // This is for supplier credit notes, identified by favoirnumero.
                    case "favoirs":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "favoirnumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "favoirnumero").olddata;
                        }

                        griddet.Header = libelleheader + "fournisseur avoir N° " + refstr;
                        listactvisible = getcolvisible("favoirCollectionView");
                        break;
                    // This is for supplier credit note lines. They link through favoirid, and the
                    // parent favoirnumero is used when the parent exists.
                    case "detfavoirs":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "favoirid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "favoirid").olddata);
                        }
                        favoir selfa = mycontext.favoirs.Where(x => x.favoirid == ref1).FirstOrDefault();
                        if (selfa != null)
                        {
                            ref1 = selfa.favoirnumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail fournisseur avoir N° " + refstr;
                        listactvisible = getcolvisible("detailfavoirView");
                        break;
                    // This is for client credit notes, identified by cavoirnumero.
                    case "cavoirs":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "cavoirnumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "cavoirnumero").olddata;
                        }

                        griddet.Header = libelleheader + "client avoir N° " + refstr;
                        listactvisible = getcolvisible("cavoirCollectionView");
                        break;
                    // This is for client credit note lines. The cavoirid link is parsed and
                    // replaced by cavoirnumero when the parent is found.
                    case "detcavoirs":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cavoirid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cavoirid").olddata);
                        }
                        cavoir selca = mycontext.cavoirs.Where(x => x.cavoirid == ref1).FirstOrDefault();
                        if (selca != null)
                        {
                            ref1 = selca.cavoirnumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail client avoir N° " + refstr;
                        listactvisible = getcolvisible("detailcavoirView");
                        break;
                    // This is for client return slips, identified by cbrnumero.
                    case "cbrs":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "cbrnumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "cbrnumero").olddata;
                        }

                        griddet.Header = libelleheader + "client Bon Retour N° " + refstr;
                        listactvisible = getcolvisible("cbrCollectionView");
                        break;
                    case "detcbrs":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cbrid").newdata);
                            // As with supplier quote details, an insert reads the parent number
                            // without a null check, and the shared lookup below then runs with
                            // ref1 still holding the parent id.
                            long numcbr = mycontext.cbrs.Where(x => x.cbrid == ref1).FirstOrDefault().cbrnumero;
                            refstr = numcbr.ToString();
                        }
                        else
                        {
                            // On update or delete no number is read here. The header number comes
                            // only from the shared lookup.
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cbrid").olddata);
                        }
                        // On both paths ref1 holds the parent id, so this lookup compares it
                        // against cbrid.
                        cbr selcr = mycontext.cbrs.Where(x => x.cbrid == ref1).FirstOrDefault();
                        if (selcr != null)
                        {
                            // When the return slip exists, this sets the same number that the
                            // insert branch already read. The header is therefore identical on
                            // both paths.
                            ref1 = selcr.cbrnumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail client Bon Retour N° " + refstr;
                        listactvisible = getcolvisible("detailcbrView");
                        break;
                    // This is for supplier return slips, identified by fbrnumero.
                    case "fbrs":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "fbrnumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "fbrnumero").olddata;
                        }

                        griddet.Header = libelleheader + "fournisseur Bon Retour N° " + refstr;
                        listactvisible = getcolvisible("fbrCollectionView");
                        break;
                    // This is for supplier return slip lines. They link through fbrid and show
                    // fbrnumero when the parent is found.
                    case "detfbrs":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "fbrid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "fbrid").olddata);
                        }
                        fbr selfr = mycontext.fbrs.Where(x => x.fbrid == ref1).FirstOrDefault();
                        if (selfr != null)
                        {
                            ref1 = selfr.fbrnumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail fournisseur Bon Retour N° " + refstr;
                        listactvisible = getcolvisible("detailfbrView");
                        break;
                    // This is for supplier delivery notes. The label has no space after "N°", so
                    // number 64 reads "N°64".
                    case "fbls":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "fblnumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "fblnumero").olddata;
                        }

                        griddet.Header = libelleheader + "fournisseur Bon Livraison N°" + refstr;
                        listactvisible = getcolvisible("fblCollectionView");
                        break;
                    // This is for supplier delivery note lines. They link through fblid to the
                    // parent's fblnumero.
                    case "detfbls":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "fblid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "fblid").olddata);
                        }
                        fbl selfbl = mycontext.fbls.Where(x => x.fblid == ref1).FirstOrDefault();
                        if (selfbl != null)
                        {
                            ref1 = selfbl.fblnumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail fournisseur Bon Livraision N° " + refstr;
                        listactvisible = getcolvisible("detailfblView");
                        break;
                    // This is for client delivery notes, identified by cblnumero.
                    case "cbls":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "cblnumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "cblnumero").olddata;
                        }

                        griddet.Header = libelleheader + "client Bon Livraison N° " + refstr;
                        listactvisible = getcolvisible("cblCollectionView");
                        break;
                    // This is for client delivery note lines. They link through cblid, and the
                    // label again has no space before the number.
                    case "detcbls":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cblid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "cblid").olddata);
                        }
                        cbl selbl = mycontext.cbls.Where(x => x.cblid == ref1).FirstOrDefault();
                        if (selbl != null)
                        {
                            ref1 = selbl.cblnumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail client Bon Livraison N°" + refstr;
                        listactvisible = getcolvisible("detailcblView");
                        break;
                    // This is for exit slips, identified by bonsortienumero.
                    case "bonsorties":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "bonsortienumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "bonsortienumero").olddata;
                        }

                        griddet.Header = libelleheader + "Bon Sortie N° " + refstr;
                        listactvisible = getcolvisible("bonsortieCollectionView");
                        break;
                    // This is for exit slip lines. They link through bonsortieid, and a missing
                    // parent leaves the header as "detail Bon Sortie N°" with nothing after it.
                    case "detbonsorties":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "bonsortieid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "bonsortieid").olddata);
                        }
                        bonsortie selbs = mycontext.bonsorties.Where(x => x.bonsortieid == ref1).FirstOrDefault();
                        if (selbs != null)
                        {
                            ref1 = selbs.bonsortienumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail Bon Sortie N°" + refstr;
                         listactvisible = getcolvisible("detailbonsortieView");
                        break;
                    // The singular and plural journal names fall into the same case, so an entry
                    // recorded under either name is handled identically.
                    case "bonentree":
                    case "bonentrees":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "bonentreenumero").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "bonentreenumero").olddata;
                        }

                        griddet.Header = libelleheader + "Bon Sortie N° " + refstr;
                        listactvisible = getcolvisible("bonentreeCollectionView");
                        break;
                    // This is for entry slip lines. They link through bonentreeid and show
                    // bonentreenumero when the parent row still exists.
                    case "detbonentrees":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "bonentreeid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "bonentreeid").olddata);
                        }
                        bonentree selbe = mycontext.bonentrees.Where(x => x.bonentreeid == ref1).FirstOrDefault();
                        if (selbe != null)
                        {
                            ref1 = selbe.bonentreenumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail BE N°" + refstr;
                        listactvisible = getcolvisible("detailbonentreeView");
                        break;
                    // This is for inventories, identified by inventairenumero.
                    case "inventaires":
                        if (action == "I")
                        {
                            // The journal values are already strings, so ToString only matters as
                            // a point where a null value throws.
                            refstr = newolditems.Find(x => x.key == "inventairenumero").newdata.ToString();
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "inventairenumero").olddata.ToString();
                        }

                        griddet.Header = libelleheader + "detail inventaire N° " + refstr;
                        // Inventory headers and inventory detail lines both use the same
                        // InventaireView column set.
                        listactvisible = getcolvisible("InventaireView");
                        break;
                    // This is for inventory lines. They link through inventaireid to the parent's
                    // inventairenumero.
                    case "detinventaires":
                        if (action == "I")
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "inventaireid").newdata);
                        }
                        else
                        {
                            ref1 = Convert.ToInt64(newolditems.Find(x => x.key == "inventaireid").olddata);
                        }
                        // For example, inventaireid 3 whose inventory is numbered 20 gives a
                        // header ending "detail inventaire N° 20".
                        inventaire selinventaire = mycontext.inventaires.Where(x => x.inventaireid == ref1).FirstOrDefault();
                        if (selinventaire != null)
                        {
                            ref1 = selinventaire.inventairenumero;
                            refstr = ref1.ToString();
                        }
                        griddet.Header = libelleheader + "detail inventaire N° " + refstr;
                        listactvisible = getcolvisible("InventaireView");
                        break;
                    // Expenses are identified by their libelle text. The lookup still runs even
                    // though no header is built, so an entry without a libelle key ends in the
                    // catch and returns null.
                    case "depenses":
                        if (action == "I")
                        {
                            refstr = newolditems.Find(x => x.key == "libelle").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "libelle").olddata;
                        }

                        // This case sets no header, so the grid keeps whatever header an earlier
                        // call left there.
                        listactvisible = getcolvisible("depenseCollectionView");
                        break;
                    // This is for stock rows. The stockid key is read as a string and placed in
                    // the header unchanged.
                    case "stocks":
                        if (action == "I")
                        {
                            // For stocks the row id is shown in the header, because no document
                            // number is read.
                            refstr = newolditems.Find(x => x.key == "stockid").newdata;
                        }
                        else
                        {
                            refstr = newolditems.Find(x => x.key == "stockid").olddata;
                        }
                        // For example, a deleted stock row with stockid "310" gives "Suppression
                        // ligne Stock id 310".
                        griddet.Header = libelleheader + "Stock id " + refstr;
                        listactvisible = getcolvisible("stockfrsView");
                        break;
                    // Returning here skips the empty-list check, so an unknown table gives null
                    // just like a table that has no visible columns.
                    default:
                        return null;
                }
                // Returns null rather than an empty list, so callers only need to test for null to
                // know whether there are columns to show.
                if (mycalcul.Count(listactvisible) > 0)
                {
                    return listactvisible;
                }
                else
                {
                    // This is reached for the payment detail cases and for any table whose column
                    // set comes back with a count of zero.
                    return null;
                }

            }
            catch (Exception ex)
            {

            }
            // This is reached only after an exception is caught. The header may already be set at
            // that point, so the caller sees a partly updated grid with a null column list.
            return null;

        }
    }
}
