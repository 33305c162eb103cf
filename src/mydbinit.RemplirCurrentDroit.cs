/*
 * Builds the list of rights for one user grant profile and merges it with that profile's stored
 * overrides. remplircurrentdroit first fills currenttypedroits with a fixed set of typedroit
 * entries, some of whose defaults come from flags on the userdroit record. When the typedroits
 * table is empty or holds moduleid 0 rows, it seeds or repairs that table. It then calls
 * complementdroit, appends two more rights and left-joins the list with the user's userdroitdet
 * rows. The joined list replaces currenttypedroits and writes two flags back onto the userdroit
 * record, and a copy with every flag cleared goes into initypedroits. Both collections are static
 * state of mydbinit, and mycontext must be usable before the call.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia
{
    public static partial class mydbinit
    {
        /// <summary>
        /// Rebuilds currenttypedroits and initypedroits for the given user grant record. A null
        /// argument returns at once and leaves both collections as they were. Any exception is
        /// shown to the user; a failure partway through can leave currenttypedroits partly filled
        /// while initypedroits still holds the previous user's list.
        /// </summary>
        public static void remplircurrentdroit(Galvalia.Model.userdroit? uudroit = null)
        {
            // Everything below runs inside this try. A database, join or clone error ends the
            // rebuild early and only shows the exception's message, so the caller gets no
            // exception and cannot tell from the return that the rebuild stopped.
            try
            {
                // Without a profile there are no flags to read defaults from, so nothing is built.
                // Calling the method with its default argument therefore does nothing at all.
                if (uudroit is null)
                {
                    return;
                }
                // The list is rebuilt from scratch on each call. Its order is the order rights
                // appear on screen and the order the join below keeps.
                currenttypedroits = new ObservableCollection<Galvalia.Model.typedroit>();

                // decente vente
                var droit = new Galvalia.Model.typedroit() { typedroitid = 100001, moduleid = 1, code = "100001", abreviation = "deletedocvente", libelle = "Supprimer documents vente", message = "", bloque = uudroit.notdeletedocvente, badge = false };
                // Add keeps the object reference, so giving droit a new object on the next line
                // leaves this entry as it is. Every entry in the list is a separate instance,
                // which matters because the join at the end changes these same objects in place.
                currenttypedroits.Add(droit);

                // Ids 100001 to 100042 all carry moduleid 1, a code equal to the id written as
                // text, and an empty message. Id, code and abreviation are copied as they are into
                // typedroits when the table is seeded, so they must stay consistent with each
                // other.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100002, moduleid = 1, code = "100002", abreviation = "deletedocachat", libelle = "Supprimer documents achat", message = "", bloque = uudroit.notdeletedocachat, badge = false };
                currenttypedroits.Add(droit);

                // Like the delete rights above, this takes its default straight from a
                // not-prefixed flag. If notupdatedocvente is true the entry starts blocked, so a
                // user with no stored row for 100003 cannot edit sales documents.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100003, moduleid = 1, code = "100003", abreviation = "updatedocvente", libelle = "Modifier documents vente", message = "", bloque = uudroit.notupdatedocvente, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100004, moduleid = 1, code = "100004", abreviation = "updatedocachat", libelle = "Modifier documents achat", message = "", bloque = uudroit.notupdatedocachat, badge = false };
                // 100004 mirrors 100003 for purchase documents and reads notupdatedocachat with
                // the same sign, so the two can be granted independently.
                currenttypedroits.Add(droit);

                // The flags on userdroit are stored two ways. Fields named "not..." mean blocked
                // and are copied as they are, while "show..." and "update..." fields mean allowed
                // and are negated. A wrong sign here would reverse the default.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100005, moduleid = 1, code = "100005", abreviation = "showmargeht", libelle = "Consulter marges HT", message = "", bloque = !uudroit.showmargeht, badge = false };
                // Worked case: with showmargeht false on the profile, bloque starts true. A stored
                // userdroitdet row for 100005 with bloque false still lifts the block during the
                // join, because a stored row always wins over this default.
                currenttypedroits.Add(droit);

                // Same negation as 100005, but read from showmargettc, so the HT and TTC margin
                // views start from two independent flags.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100006, moduleid = 1, code = "100006", abreviation = "showmargettc", libelle = "Consulter marges TTC", message = "", bloque = !uudroit.showmargettc, badge = false };
                currenttypedroits.Add(droit);

                // The default comes from notdeletereglement, and the same field is overwritten
                // near the end from the joined state of this entry. A second call with the same
                // userdroit object therefore starts from the result of the first call.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100007, moduleid = 1, code = "100007", abreviation = "deletereglementvente", libelle = "Supprimer reglements vente", message = "", bloque = uudroit.notdeletereglement, badge = false };
                currenttypedroits.Add(droit);

                // There is no per-user field for this right, so it defaults to unblocked unless a
                // stored userdroitdet row overrides it in the join below.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100008, moduleid = 1, code = "100008", abreviation = "deletereglementachat", libelle = "Supprimer reglements achat", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // notupdatereglement is rewritten at the end from both 100009 and 100010. Example:
                // if the stored row for 100010 is blocked and the one for 100009 is not, the field
                // becomes true, and a later call with the same object starts both entries blocked.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100009, moduleid = 1, code = "100009", abreviation = "updatereglement", libelle = "Modifier reglements vente", message = "", bloque = uudroit.notupdatereglement, badge = false };
                currenttypedroits.Add(droit);

                // This uses the same notupdatereglement field as id 100009, so sales and purchase
                // settlement edits start with the same default.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100010, moduleid = 1, code = "100010", abreviation = "updatereglementachat", libelle = "Modifier reglements achat", message = "", bloque = uudroit.notupdatereglement, badge = false };
                currenttypedroits.Add(droit);

                // updatesitevente is an allowing flag, so it is negated: a value of true gives
                // bloque false and the user may change the site on a sales document.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100011, moduleid = 1, code = "100011", abreviation = "updatesitevente", libelle = "Modifier Site doc vente", message = "", bloque = !uudroit.updatesitevente, badge = false };
                currenttypedroits.Add(droit);

                // notshowinfoachat is a blocking flag copied without negation. Its sales
                // counterpart, 100019 further down, uses the same sign.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100012, moduleid = 1, code = "100012", abreviation = "showinfoachat", libelle = "Consulter infos achat", message = "", bloque = uudroit.notshowinfoachat, badge = false };
                currenttypedroits.Add(droit);

                // notshowstock and notupdateclient (next entry) are also blocking flags copied as
                // they are. With notupdateclient true, 100014 starts blocked.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100013, moduleid = 1, code = "100013", abreviation = "showstock", libelle = "Consulter stock", message = "", bloque = uudroit.notshowstock, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100014, moduleid = 1, code = "100014", abreviation = "updateclient", libelle = "Modifier client doc vente", message = "", bloque = uudroit.notupdateclient, badge = false };
                currenttypedroits.Add(droit);

                // showallstock and docventebysite are allowing flags, so both are negated. With
                // docventebysite true, bloque for 100016 starts false.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100015, moduleid = 1, code = "100015", abreviation = "showallstock", libelle = "Afficher Stock global", message = "", bloque = !uudroit.showallstock, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100016, moduleid = 1, code = "100016", abreviation = "docventebysite", libelle = "Documents vente par site", message = "", bloque = !uudroit.docventebysite, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100017, moduleid = 1, code = "100017", abreviation = "updatesoldeclient", libelle = "Modifier solde départ client", message = "", bloque = !uudroit.updatesoldeclient, badge = false };
                currenttypedroits.Add(droit);

                // 100018 has no profile field and starts unblocked. 100019 below is the last entry
                // in this block that reads the profile; every entry after it starts unblocked
                // until the join.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100018, moduleid = 1, code = "100018", abreviation = "updatesoldefrs", libelle = "Modifier solde départ Frs", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);
                  
                droit = new Galvalia.Model.typedroit() { typedroitid = 100019, moduleid = 1, code = "100019", abreviation = "showinfovente", libelle = "Consulter infos vente", message = "", bloque = uudroit.notshowinfovente, badge = false };
                currenttypedroits.Add(droit);
   
                
                // The print and transfer-site rights from here to 100025 start unblocked. A user
                // is denied them only through a stored userdroitdet row whose bloque is true.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100020, moduleid = 1, code = "100020", abreviation = "printstock", libelle = "Imprimer Stock", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100021, moduleid = 1, code = "100021", abreviation = "printetiquettestock", libelle = "Imprimer Etiquette Stock", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100022, moduleid = 1, code = "100022", abreviation = "printlisttransfert", libelle = "Imprimer Liste Transfert", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100023, moduleid = 1, code = "100023", abreviation = "printetiquettetransfert", libelle = "Imprimer Etiquette Stock", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

   
                droit = new Galvalia.Model.typedroit() { typedroitid = 100024, moduleid = 1, code = "100024", abreviation = "updatesiteemetteurtransfert", libelle = "Modifier site emetteur transfert", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100025, moduleid = 1, code = "100025", abreviation = "updatesiterecepteurtransfert", libelle = "Modifier site recepteur transfert", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // gestion produit
                droit = new Galvalia.Model.typedroit() { typedroitid = 100026, moduleid = 1, code = "100026", abreviation = "addproduit", libelle = "Ajouter produit", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // The product, promotion and journal entries 100026 to 100042 have no profile
                // field. Both bloque and badge default to false, so their final state depends only
                // on stored rows.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100027, moduleid = 1, code = "100027", abreviation = "updateproduit", libelle = "Modifier produit", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                droit = new Galvalia.Model.typedroit() { typedroitid = 100028, moduleid = 1, code = "100028", abreviation = "deleteproduit", libelle = "Supprimer produit", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // Creating and editing promotions are separate entries, 100029 and 100030, so one
                // can be granted without the other.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100029, moduleid = 1, code = "100029", abreviation = "addpromo", libelle = "Ajouter Promos", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100030, moduleid = 1, code = "100030", abreviation = "updatepromo", libelle = "Modifier Promos", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // badge starts false on every entry in the list. It changes only when a matching
                // stored row supplies another value in the join.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100031, moduleid = 1, code = "100031", abreviation = "journalproduitvente", libelle = "Consulter  journal vente", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100032, moduleid = 1, code = "100032", abreviation = "journalproduitachat", libelle = "Consulter  journal achat", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100033, moduleid = 1, code = "100033", abreviation = "journalproduitstock", libelle = "Consulter  journal stock", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                droit = new Galvalia.Model.typedroit() { typedroitid = 100034, moduleid = 1, code = "100034", abreviation = "journalproduitprod", libelle = "Consulter  journal production", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100035, moduleid = 1, code = "100035", abreviation = "printjournalcaisse", libelle = "Imprimer  journal caisse", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100036, moduleid = 1, code = "100036", abreviation = "exportjournalcaisse", libelle = "Exporter reglements clients", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                droit = new Galvalia.Model.typedroit() { typedroitid = 100037, moduleid = 1, code = "100037", abreviation = "printreglementclient", libelle = "Imprimer reglements clients", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100038, moduleid = 1, code = "100038", abreviation = "exportreglementclient", libelle = "Exporter reglements clients", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100039, moduleid = 1, code = "100039", abreviation = "printjournalproduit", libelle = "Imprimer journal produit", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100040, moduleid = 1, code = "100040", abreviation = "exportjournalproduit", libelle = "Exporter journal produit", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                // 100042 is the last entry in the 1000xx range. The next section switches to the
                // 2000xx range, whose codes are three-digit strings taken from the last digits of
                // the id rather than the full id.
                droit = new Galvalia.Model.typedroit() { typedroitid = 100041, moduleid = 1, code = "100041", abreviation = "printreglementfrs", libelle = "Imprimer reglements Frs", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 100042, moduleid = 1, code = "100042", abreviation = "exportreglementfrs", libelle = "Exporter reglements Frs", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // ================================================================================================================================================================================================

                // gestion des entintés
                droit = new Galvalia.Model.typedroit() { typedroitid = 200013, moduleid = 3, code = "013", abreviation = "aj.client", libelle = "autoriser ajout client", message = "Opération non autorisée", bloque = false, badge = false };
                // Each 2000xx entry carries moduleid 2 or 3 and, apart from the three
                // mandatory-choice entries, the message "Opération non autorisée". The list
                // follows the section headings, not id order, so 200013 comes before 200001 and
                // the ids are unique but not sorted.
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200014, moduleid = 3, code = "014", abreviation = "mod.client", libelle = "autoriser modification client", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200015, moduleid = 3, code = "015", abreviation = "supp.client", libelle = "autoriser suppression client", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200016, moduleid = 3, code = "016", abreviation = "aj.fournisseur", libelle = "autoriser ajout fournisseur", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200017, moduleid = 3, code = "017", abreviation = "mod.fournisseur", libelle = "autoriser modification fournisseur", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200018, moduleid = 3, code = "018", abreviation = "supp.fournisseur", libelle = "autoriser suppression fournisseur", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                
                // 200019 is missing from this run because it is added further down, in the block
                // that starts at 200001, next to the other choice rights.
                droit = new Galvalia.Model.typedroit() { typedroitid = 200020, moduleid = 3, code = "020", abreviation = "aj.vendeur", libelle = "ajout vendeur", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200021, moduleid = 3, code = "021", abreviation = "mod.vendeur", libelle = "modification vendeur", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200022, moduleid = 3, code = "022", abreviation = "supp.vendeur", libelle = "suppression vendeur", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);
             

                // article
                droit = new Galvalia.Model.typedroit() { typedroitid = 200032, moduleid = 2, code = "032", abreviation = "aj.article", libelle = "autoriser ajout article", message = "Opération non autorisée", bloque = false, badge = false };
                // The article rights use moduleid 2 although the blocks around them use 3. The
                // value is copied as it is into typedroits when seeding and into the legacy repair
                // statement.
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200033, moduleid = 2, code = "033", abreviation = "mod.article", libelle = "modification article", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200034, moduleid = 2, code = "034", abreviation = "supp.article", libelle = "suppression article", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                // bon de reception & facture achat
                droit = new Galvalia.Model.typedroit() { typedroitid = 200035, moduleid = 3, code = "035", abreviation = "aj.bon.recep", libelle = "ajout bon de réception", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200036, moduleid = 3, code = "036", abreviation = "mod.bon.recep", libelle = "modification bon de réception", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200037, moduleid = 3, code = "037", abreviation = "supp.bon.recep", libelle = "suppression bon de réception", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                droit = new Galvalia.Model.typedroit() { typedroitid = 200038, moduleid = 3, code = "038", abreviation = "aj.fac.achat", libelle = "ajout fact achat", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200039, moduleid = 3, code = "039", abreviation = "mod.fac.achat", libelle = "modification fact achat", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200040, moduleid = 3, code = "040", abreviation = "supp.fac.achat", libelle = "suppression fact achat", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                // autres
                droit = new Galvalia.Model.typedroit() { typedroitid = 200041, moduleid = 3, code = "041", abreviation = "clot.caisse", libelle = "autoriser cloture de caisse", message = "Opération non autorisée", bloque = false, badge = false };
                // The ids jump from 200043 to 200054 here. 200044 to 200053 are built in the later
                // block, so this is not a gap in the set of rights.
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200042, moduleid = 3, code = "042", abreviation = "cons.stock", libelle = "consultation stock", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200043, moduleid = 3, code = "043", abreviation = "edit.code.barre", libelle = "edition code a barre", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200054, moduleid = 3, code = "054", abreviation = "aj.depense", libelle = "ajout depense", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200055, moduleid = 3, code = "055", abreviation = "mod.depense", libelle = "modification depense", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200056, moduleid = 3, code = "056", abreviation = "supp.depense", libelle = "suppression depense", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200057, moduleid = 3, code = "057", abreviation = "cons.depense", libelle = "consultation depense", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                // bon de transfert
                droit = new Galvalia.Model.typedroit() { typedroitid = 200058, moduleid = 3, code = "058", abreviation = "aj.bontransfert", libelle = "ajout bon transfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200059, moduleid = 3, code = "059", abreviation = "mod.bontransfert", libelle = "modification bon transfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200060, moduleid = 3, code = "060", abreviation = "supp.bontransfert", libelle = "suppression bon transfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200061, moduleid = 3, code = "061", abreviation = "cons.bontransfert", libelle = "consultation bon transfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200062, moduleid = 3, code = "062", abreviation = "valider.bontransfert", libelle = "validation bon transfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // bon de transfert
                droit = new Galvalia.Model.typedroit() { typedroitid = 200073, moduleid = 3, code = "073", abreviation = "aj.demandebontransfert", libelle = "ajouter demande de transfert", message = "Opération non autorisée", bloque = false, badge = false };
                // These are a second group under the same heading: ids 200073 to 200076 cover
                // transfer requests and come before 200063 to 200072 in the list.
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200074, moduleid = 3, code = "074", abreviation = "supp.demandebontransfert", libelle = "supprimer demande de transfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200075, moduleid = 3, code = "075", abreviation = "cons.demandebontransfert", libelle = "consulter demande de transfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200076, moduleid = 3, code = "076", abreviation = "valider.demandebontransfert", libelle = "valider demande de transfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                // ================================================================================================================================================================================================


                // gestion des closes
                droit = new Galvalia.Model.typedroit() { typedroitid = 200001, moduleid = 2, code = "001", abreviation = "supp.ligne", libelle = "autoriser suppression ligne", message = "Opération non autorisée", bloque = false, badge = false };
                // The ids start again at 200001 here. This block comes last among the built-in
                // rights, except for the two appended after the seeding step.
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200002, moduleid = 2, code = "002", abreviation = "vider.tick", libelle = "autoriser de vider une ticket", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // rem.art% and rem.art$ are distinct abreviation strings, so the percent and
                // amount discount rights are seeded and looked up as two separate rows.
                droit = new Galvalia.Model.typedroit() { typedroitid = 200003, moduleid = 2, code = "003", abreviation = "rem.art%", libelle = "autoriser remise article (%)", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200004, moduleid = 2, code = "004", abreviation = "rem.art$", libelle = "autoriser remise article ($)", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200005, moduleid = 2, code = "005", abreviation = "rem.glob%", libelle = "autoriser remise globale(%)", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200006, moduleid = 2, code = "006", abreviation = "rem.glob$", libelle = "autoriser remise globale($)", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200007, moduleid = 2, code = "007", abreviation = "rem.max", libelle = "accorder remise max par article", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200008, moduleid = 2, code = "008", abreviation = "tot.ligne", libelle = "autoriser total ligne", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200009, moduleid = 2, code = "009", abreviation = "tot.tick", libelle = "autoriser total ticket", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200010, moduleid = 2, code = "010", abreviation = "acompte.clt", libelle = "autoriser acompte client", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200011, moduleid = 2, code = "011", abreviation = "comp.acompte", libelle = "autoriser complément acompte client", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200012, moduleid = 2, code = "012", abreviation = "choix.client", libelle = "autoriser choix client", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200019, moduleid = 2, code = "019", abreviation = "choix.vendeur", libelle = "autoriser choix vendeur", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit); 

                // An empty message marks an entry that is a mandatory-choice setting rather than
                // an operation that can be refused.
                droit = new Galvalia.Model.typedroit() { typedroitid = 200023, moduleid = 2, code = "023", abreviation = "vendeur.oblig", libelle = "choix vendeur obligatoire", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200024, moduleid = 2, code = "024", abreviation = "clt.oblig", libelle = "choix client obligatoire", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200025, moduleid = 2, code = "025", abreviation = "fid.oblig", libelle = "choix fidélité obligatoire", message = "", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // From 200026 on, the entries carry the refusal message again, after the three
                // mandatory-choice entries.
                droit = new Galvalia.Model.typedroit() { typedroitid = 200026, moduleid = 2, code = "026", abreviation = "retour.art", libelle = "autoriser retour article", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200027, moduleid = 2, code = "027", abreviation = "nouveau.tick", libelle = "autoriser nouveau ticket", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200028, moduleid = 2, code = "028", abreviation = "imp.tick", libelle = "autoriser impression ticket", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200029, moduleid = 2, code = "029", abreviation = "tick.attente", libelle = "autoriser ticket en attente", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200030, moduleid = 2, code = "030", abreviation = "cons.stat", libelle = "consultation statistiques", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200031, moduleid = 2, code = "031", abreviation = "config", libelle = "autoriser configuration", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

               

                // 200044 to 200053 fill the ids skipped in the earlier block, which keeps every id
                // from 200001 to 200082 present exactly once.
                droit = new Galvalia.Model.typedroit() { typedroitid = 200044, moduleid = 2, code = "044", abreviation = "taux.red.tick.Resto", libelle = "taux réduction ticket resto", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200045, moduleid = 2, code = "045", abreviation = "reg.cheque", libelle = "règlement par chèque", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200046, moduleid = 2, code = "046", abreviation = "reg.avoir", libelle = "règlement par avoir ou bon achat ou contre bon", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200047, moduleid = 2, code = "047", abreviation = "reg.bon.conv", libelle = "règlement par bon de convention", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200048, moduleid = 2, code = "048", abreviation = "reg.tick.resto", libelle = "règlement par ticket resto", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200049, moduleid = 2, code = "049", abreviation = "reg.tick.cadeau", libelle = "règlement par ticket cadeau", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200050, moduleid = 2, code = "050", abreviation = "cons.article", libelle = "consulter article", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200051, moduleid = 2, code = "051", abreviation = "cons.fournisseur", libelle = "consulter fournisseur", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200052, moduleid = 2, code = "052", abreviation = "cons.client", libelle = "consulter client", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);
                     
                // This abreviation contains a dollar sign. Seeding matches abreviations as exact
                // strings, so any change to a character here makes the entry look new to the
                // lookup against typedroits.
                droit = new Galvalia.Model.typedroit() { typedroitid = 200053, moduleid = 2, code = "053", abreviation = "TotalTTC$", libelle = "autoriser Total Ticket($)", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200063, moduleid = 2, code = "063", abreviation = "cons.situationflash", libelle = "consulter situation flash", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200064, moduleid = 2, code = "064", abreviation = "retour.ticket", libelle = "autoriser  retour ticket", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // moduleid switches to 3 for 200065 to 200068 inside this block and goes back to 2
                // at 200069, so grouping by module cannot rely on position in the list.
                droit = new Galvalia.Model.typedroit() { typedroitid = 200065, moduleid = 3, code = "065", abreviation = "config.caisses", libelle = "configuration des caisses", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200066, moduleid = 3, code = "066", abreviation = "gestion.users", libelle = "gestion des utilisateurs", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200067, moduleid = 3, code = "067", abreviation = "gestion.droits", libelle = "gestion des droits", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200068, moduleid = 3, code = "068", abreviation = "gestion.vendeur", libelle = "gestion des vendeurs", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200069, moduleid = 2, code = "069", abreviation = "cons.allticket", libelle = "consulter tous les tickets", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200070, moduleid = 2, code = "070", abreviation = "retour.argent", libelle = "retour argent", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200071, moduleid = 2, code = "071", abreviation = "regl.credit", libelle = "autoriser crédit", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200072, moduleid = 2, code = "072", abreviation = "pointerall.bontransfert", libelle = "autoriser  pointer tous bontransfert", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200077, moduleid = 2, code = "077", abreviation = "retour.sansmvts", libelle = "autoriser  retour sans mvts", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200078, moduleid = 2, code = "078", abreviation = "cons.journeecaisse", libelle = "consultation des journées de caisse", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                droit = new Galvalia.Model.typedroit() { typedroitid = 200079, moduleid = 2, code = "079", abreviation = "cons.etatjourneecaisse", libelle = "consultation etat journée", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200080, moduleid = 2, code = "080", abreviation = "mod.puttc", libelle = "autoriser modification puttc", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                droit = new Galvalia.Model.typedroit() { typedroitid = 200081, moduleid = 2, code = "081", abreviation = "mod.puttcnet", libelle = "autoriser modification puttcnet", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                droit = new Galvalia.Model.typedroit() { typedroitid = 200082, moduleid = 2, code = "082", abreviation = "mod.row.ticket", libelle = "autoriser modification ligne ticket", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // Id 200083 is never built, so a stored userdroitdet row with that id finds no
                // entry and is dropped by the join.
                droit = new Galvalia.Model.typedroit() { typedroitid = 200084, moduleid = 2, code = "084", abreviation = "mod.ticket.acompte", libelle = "autoriser modification ticket", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                // ================================================================================================================================================================================================
                var alldroits = mycontext.typedroits.AsNoTracking().ToList();
                // Rows with moduleid 0 mark the legacy format that the loop below repairs.
                var oldroitsbase = alldroits.Where(x => x.moduleid == 0).ToList();
                // il faut ajouter les nouveaux droits
                if (alldroits == null || alldroits.Any() == false || oldroitsbase.Any())
                {
                    // This uses a separate context from mycontext, so the rows added here are not
                    // tracked by mycontext. The earlier AsNoTracking read is also not refreshed by
                    // them.
                    var drend = new Galvalia.Model.departmentContext();
                    // This inner try keeps a seeding or repair error away from the outer catch.
                    // The user's rights are still joined and published even when typedroits could
                    // not be updated.
                    try
                    {
                        // The loop makes one database query on drend per entry, which is 125
                        // queries with the list as it stands here.
                        foreach (var droitcourant in currenttypedroits)
                        {
                            // Matching is by abreviation, not by id, because legacy rows may carry
                            // different ids. Renaming an abreviation in the list would make it
                            // look new, and it would be inserted a second time.
                            var d1 = drend.typedroits.Where(x => x.abreviation == droitcourant.abreviation).FirstOrDefault();
                            // The lookup reads the database, not drend's pending additions, so an
                            // abreviation that appeared twice in the list would be added twice
                            // before SaveChanges. Each abreviation appears once. A new row takes
                            // the entry's id, module, code, texts and message, but not bloque or
                            // badge, so none of the user's defaults are stored. Rows already
                            // present with a nonzero moduleid are left as they are, and a changed
                            // libelle or message in the list is never written back to them.
                            if (d1 == null)
                            {
                                // il faut acjouter le droits
                                drend.typedroits.Add(new Galvalia.Model.typedroit() { typedroitid = droitcourant.typedroitid, moduleid = droitcourant.moduleid, code = droitcourant.code, abreviation = droitcourant.abreviation, libelle = droitcourant.libelle, message = droitcourant.message });
                            }
                            else
                            {
                                // A legacy row, marked by moduleid 0, is repaired by moving it to
                                // the new id and module. This runs as raw SQL, outside the change
                                // tracker, so it takes effect before SaveChanges. If the target id
                                // already exists, the update can fail, and that failure is
                                // swallowed below.
                                if (d1.moduleid == 0)
                                {
                                    // The values come only from ints in this list and from the
                                    // database, so the concatenation builds a numeric statement. A
                                    // typedroitid of 100005 gives "update typedroits set
                                    // typedroitid=100005,moduleid = 1 where typedroitid ="
                                    // followed by the old id.
                                    drend.Database.ExecuteSqlRaw("update typedroits set typedroitid=" + droitcourant.typedroitid + ",moduleid = " + droitcourant.moduleid + " where typedroitid =" + d1.typedroitid);
                                }
                            }
                        }
                        // The inserts are committed only here, after the loop. A failure on any
                        // single row discards every pending insert, because the catch ignores the
                        // error.
                        drend.SaveChanges();
                    }
                    catch (Exception) { }
                }


                // complementdroit runs on the list as it stands at this point, so the two rights
                // added after this call are not part of whatever it does. A failure inside it is
                // ignored, and the build continues.
                try { complementdroit(uudroit); }
                catch (Exception) { }


                // nouveaux droits 
                int ikey;
                // These two rights are appended after the seeding block. Because of that, they are
                // never inserted into typedroits here, but they still take part in the join with
                // the user's stored rows.
                ikey = 200085;
                // Both appended entries use moduleid 2 and the same refusal message as the other
                // 2000xx rights. Without a stored row they start unblocked. The abreviation
                // contains an accented letter, and it is compared as an exact string wherever it
                // is looked up.
                droit = new Galvalia.Model.typedroit() { typedroitid = ikey, moduleid = 2, code = "085", abreviation = "autorise.stock.négatif", libelle = "autoriser stock négatif", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);

                // ikey is reused for the second id. Neither 200085 nor 200086 appears earlier in
                // the list, so each one matches only its own stored rows in the join.
                ikey = 200086;
                droit = new Galvalia.Model.typedroit() { typedroitid = ikey, moduleid = 2, code = "086", abreviation = "cons.commission.vendeur", libelle = "Consulter commission vendeurs", message = "Opération non autorisée", bloque = false, badge = false };
                currenttypedroits.Add(droit);


                // Only this user's grant rows are read. Without tracking, changes to the joined
                // objects are never written back to them.
                List<Galvalia.Model.userdroitdet> lib1 = mycontext.userdroitdets.AsNoTracking().Where(x => x.userdroitid == uudroit.userdroitid).ToList();

                // Left join of the built-in list against the user's stored rows. Where a stored
                // row exists its bloque and badge win; otherwise the default from the list above
                // is kept. Stored rows whose typedroitid is not in the list are dropped, because
                // only t1 drives the result.
                var lesjointures =
                   from t1 in currenttypedroits
                   join j1 in lib1 on t1.typedroitid equals j1.typedroitid into z1
                   from j2 in z1.DefaultIfEmpty()
                   select new
                   {
                       // The group join yields one output row per matching stored row. If lib1
                       // held two rows with the same typedroitid, that entry would come out twice,
                       // both pointing at one object, and the flags from the later row would be
                       // the ones left on it.
                       mydroit = t1,
                       bloque = j2 == null ? t1.bloque : j2.bloque,
                       badge = j2 == null ? t1.badge : j2.badge,
                   };

                // The typedroit objects from the list are changed in place and then reused, not
                // copied. The new collection therefore holds the same instances that were built
                // above.
                currenttypedroits = new ObservableCollection<Galvalia.Model.typedroit>(lesjointures.Select(x =>
                {
                    // a is the instance built above, not a copy. The lambda runs lazily while
                    // ToList enumerates, and the join is evaluated in the same pass, so each
                    // entry's bloque and badge are fixed on it in list order.
                    var a = x.mydroit;
                    a.bloque = x.bloque;
                    a.badge = x.badge;
                    return a;
                }).ToList());

                // The payment panes read the profile's two flags, so they take the joined grant:
                // edits are refused when sales (100009) or purchase (100010) payment edits are blocked.
                uudroit.notupdatereglement = currenttypedroits.Any(x => (x.typedroitid == 100009 || x.typedroitid == 100010) && x.bloque);
                // notdeletereglement follows 100007 only. 100008 is left out, so blocking deletion
                // of purchase settlements leaves this flag false.
                uudroit.notdeletereglement = currenttypedroits.Any(x => x.typedroitid == 100007 && x.bloque);


                // on clone
                var lesclones = new ObservableCollection<Galvalia.Model.typedroit>(currenttypedroits.Select(objEntity => (Galvalia.Model.typedroit)objEntity.Clone()).ToList());

                // Like lesjointures, this projection is lazy and is evaluated only once, by the
                // ToList that builds initypedroits below.
                var lesdroits = lesclones.Select(t1 => new { mydroit = t1 });

                // initypedroits is the neutral copy: same entries and order as currenttypedroits,
                // but with nothing blocked and no badge.
                initypedroits = new ObservableCollection<Galvalia.Model.typedroit>(lesdroits.Select(x =>
                {
                    // The flags are cleared on the objects Clone returned, in the same order as
                    // currenttypedroits, so position n in both collections names the same right.
                    var a = x.mydroit;
                    a.bloque = false;
                    a.badge = false;
                    return a;
                }).ToList());


            }
            catch (Exception ex) { DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message); }

        }
    }
}
