/*
 * Builds a French caption for one journal transaction entry and picks the grid columns used to
 * show its field values. The caller passes an action code, the name of the table the entry
 * touched, and the entry's key/old/new value triples. Most table branches read one identifying
 * value straight from those triples. The detail-line branches instead read the parent's id, load
 * the parent row through mycontext and use the parent's number. The caption is stored in the
 * shared actionname member and announced with RaisePropertyChanged, and the column list picked by
 * getcolvisible is returned to the caller.
 */
using DevExpress.Mvvm.UI.Native;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.ViewModels
{
    public partial class journaltransactionsviewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Returns the visible-column list for the table's view, or null when the table is unknown,
        /// a lookup or conversion throws, or mycalcul.Count gives zero for the list. The caption is
        /// delivered through actionname rather than the return value, so callers that show the
        /// caption must bind to or read that member after this call.
        /// </summary>
        public List<Galvalia.Model.masterviewdet> mastername(string action, string tablename, List<newolditem> newolditems)
        {
            // Every failure inside the switch is swallowed, and the method falls through to the
            // final return null. A missing key is one example: Find yields null and dereferencing
            // it throws. A database error is another. When the exception happens before actionname
            // is assigned, that member keeps whatever caption an earlier call left in it.
            try
            {
                // Prefix placed in front of every caption, chosen from the action code below.
                string actionnamediplay = "";
                // Parent id, used only by the detail-line branches, which parse it from the
                // triples before querying the parent table.
                long id = 0;
                // Starts as an empty list, not null, so branches that never call getcolvisible
                // still pass a list to mycalcul.Count.
                List<masterviewdet> colvisible = new List<masterviewdet>();

                // Only the exact strings "I" and "U" are recognised; any other code, including
                // null, an empty string or a lowercase letter, is captioned as a deletion.
                if (action == "I") { actionnamediplay = "Ajout ligne "; }
                else if (action == "U") { actionnamediplay = "Modification ligne "; }
                else actionnamediplay = "Suppression ligne ";
                // Stays empty when a detail branch cannot find its parent row, so the caption then
                // ends right after its label, for example "Suppression ligne detail client facture
                // N° ".
                string refdesc = "";

                // Table names are matched by exact, case-sensitive string comparison; a name with
                // different casing falls to the default branch.
                switch (tablename)
                {
                    // reglements client
                    case ("creglements"):
                        // For an insert the value is read from newdata, and for an update or
                        // deletion from olddata. List.Find returns the first triple whose key
                        // matches, so with duplicate keys the earlier one wins.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "creglementid").newdata ; else refdesc = newolditems.Find(x => x.key == "creglementid").olddata;                        
                        // Example: action "U" with olddata "42" for creglementid gives
                        // "Modification ligne Reglement id 42".
                        actionname = actionnamediplay + "Reglement id " +  refdesc;
                        // The string is the view name whose column settings getcolvisible looks up
                        // for this table.
                        colvisible = getcolvisible("creglementCollectionView");
                        break;
                    case ("creglementdets"):
                        // Detail rows carry their parent's id. Convert.ToInt64 throws on text that
                        // is not a whole number or is outside the long range, and that exception
                        // sends the method to return null.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "creglementid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "creglementid").olddata);
                        // FirstOrDefault yields null when no parent row has this id, for example
                        // when the parent was deleted afterwards.
                        var c = mycontext.creglements.Where(x => x.creglementid == id).FirstOrDefault();
                        // For this table the parent's own id is used as the reference, so a found
                        // row gives the same digits that were parsed above.
                        if (c != null) refdesc = c.creglementid.ToString();
                        // This branch does not call getcolvisible, so colvisible is still the
                        // empty list from the start of the method when it reaches mycalcul.Count.
                        actionname = actionnamediplay + "detail reglement id " + refdesc;                      
                        break;
                    // reglements fournisseur
                    case ("freglements"):
                        // Same pattern as client payments, keyed on freglementid; the caption
                        // wording is identical, so only the column set tells client and supplier
                        // payments apart.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "freglementid").newdata; else refdesc = newolditems.Find(x => x.key == "freglementid").olddata;
                        actionname = actionnamediplay + "Reglement id " + refdesc;
                        colvisible = getcolvisible("freglementCollectionView");
                        break;
                    // Supplier payment lines resolve their parent payment by freglementid.
                    case ("freglementdets"):
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "freglementid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "freglementid").olddata);
                        var f = mycontext.freglements.Where(x => x.freglementid == id).FirstOrDefault();
                        if (f != null) refdesc = f.freglementid.ToString();
                        // Like the client payment-line branch, no column view is chosen here, so
                        // colvisible stays empty.
                        actionname = actionnamediplay + "detail reglement id " + refdesc;                        
                        break;
                    // client factures
                    case ("cfactures"):
                        // Example: an insert whose cfacturenumero newdata is "F-100" gives "Ajout
                        // ligne client facture N°F-100", with no space after N°.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "cfacturenumero").newdata; else refdesc = newolditems.Find(x => x.key == "cfacturenumero").olddata;
                        actionname = actionnamediplay + "client facture N°" + refdesc;
                        colvisible = getcolvisible("cfactureCollectionView");
                        break;
                    case ("detcfactures"):
                        // Invoice lines carry only cfactureid, so the readable invoice number has
                        // to come from the parent row.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "cfactureid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "cfactureid").olddata);
                        var cf = mycontext.cfactures.Where(x => x.cfactureid == id).FirstOrDefault();
                        // The caption shows the parent's cfacturenumero, not the numeric id parsed
                        // above.
                        if (cf != null) refdesc = cf.cfacturenumero.ToString();
                        actionname = actionnamediplay + "detail client facture N° " + refdesc;
                        // Line tables use their own detail view, so their columns differ from the
                        // parent table's collection view.
                        colvisible = getcolvisible("detailcfactureView");
                        break;
                    // fourn factures
                    case ("ffactures"):
                        // Supplier invoices are identified by ffacturenumero from the triples.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "ffacturenumero").newdata; else refdesc = newolditems.Find(x => x.key == "ffacturenumero").olddata;
                        actionname = actionnamediplay + "fournisseur facture N° " + refdesc;
                        colvisible = getcolvisible("ffactureCollectionView");
                        break;
                    case ("detffactures"):
                        // Supplier invoice lines resolve their parent through ffactureid and show
                        // its ffacturenumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "ffactureid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "ffactureid").olddata);
                        var ff = mycontext.ffactures.Where(x => x.ffactureid == id).FirstOrDefault();
                        if (ff != null) refdesc = ff.ffacturenumero.ToString();
                        actionname = actionnamediplay + "detail fournisseur facture N° " + refdesc;
                        colvisible = getcolvisible("detailffactureView");
                        break;
                    //fournisseurs
                    case ("fournisseurs"):
                        // Suppliers are identified by their name ("nom") instead of a number.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "nom").newdata; else refdesc = newolditems.Find(x => x.key == "nom").olddata;
                        actionname = actionnamediplay + "fournisseur " + refdesc;
                        colvisible = getcolvisible("fournisseurCollectionView");
                        break;
                    case ("clients"):
                        // Clients use the same "nom" key as suppliers; only the caption label and
                        // view name differ.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "nom").newdata ; else refdesc = newolditems.Find(x => x.key == "nom").olddata;                       
                        actionname = actionnamediplay + "client " + refdesc;
                        colvisible = getcolvisible("clientCollectionView");
                        break;
                    case ("produits"):
                        // Products are identified by produitlibelle.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "produitlibelle").newdata ; else refdesc = newolditems.Find(x => x.key == "produitlibelle").olddata;                        
                        actionname = actionnamediplay + "Produit libelle " + refdesc;
                        colvisible = getcolvisible("produitCollectionView");
                        break;

                    //supplier orders
                    case ("fcommandes"):
                        // Supplier orders are identified by fcommandenumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "fcommandenumero").newdata ; else refdesc = newolditems.Find(x => x.key == "fcommandenumero").olddata;                        
                        actionname = actionnamediplay + "fournisseur commande N° " + refdesc; ;
                        colvisible = getcolvisible("fcommandeCollectionView");
                        break;
                    case ("detfcs"):
                        // Supplier order lines resolve their parent order through fcommandeid and
                        // show its fcommandenumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "fcommandeid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "fcommandeid").olddata);
                        var fcs = mycontext.fcommandes.Where(x => x.fcommandeid == id).FirstOrDefault();
                        if (fcs != null) refdesc = fcs.fcommandenumero.ToString();
                        actionname = actionnamediplay + "detail fournisseur commande N° " + refdesc;
                        colvisible = getcolvisible("detailfcommandeView");
                        break;

                    //customer orders
                    case ("ccommandes"):
                        // Customer orders are identified by ccommandenumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "ccommandenumero").newdata ; else refdesc = newolditems.Find(x => x.key == "ccommandenumero").olddata;                        
                        actionname = actionnamediplay + "client commande N° " + refdesc ; ;
                        colvisible = getcolvisible("ccommandeCollectionView");
                        break;
                    case ("detccs"):
                        // Customer order lines resolve their parent order through ccommandeid and
                        // show its ccommandenumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "ccommandeid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "ccommandeid").olddata);
                        var ccs = mycontext.ccommandes.Where(x => x.ccommandeid == id).FirstOrDefault();
                        if (ccs != null) refdesc = ccs.ccommandenumero.ToString();
                        actionname = actionnamediplay + "detail client commande N° " + refdesc;
                        colvisible = getcolvisible("detailccommandeView");
                        break;

                    // client Devis
                    case ("cdeviss"):
                        // Client quotes are identified by cdevisnumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "cdevisnumero").newdata; else refdesc = newolditems.Find(x => x.key == "cdevisnumero").olddata;                       
                        actionname = actionnamediplay + "client devis N° " + refdesc ; ;
                        colvisible = getcolvisible("cdevisCollectionView");
                        break;
                    case ("detcdeviss"):
                        // Client quote lines resolve their parent quote through cdevisid and show
                        // its cdevisnumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "cdevisid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "cdevisid").olddata);
                        var cdevis = mycontext.cdeviss.Where(x => x.cdevisid == id).FirstOrDefault();
                        if (cdevis != null) refdesc = cdevis.cdevisnumero.ToString();
                        actionname = actionnamediplay + "detail client devise N° " + refdesc;
                        colvisible = getcolvisible("detailcdevisView");
                        break;

                    // fourn Devis
                    case ("fdeviss"):
                        // Supplier quotes are identified by fdevisnumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "fdevisnumero").newdata ; else refdesc = newolditems.Find(x => x.key == "fdevisnumero").olddata;                     
                        actionname = actionnamediplay + "fournissuer devis N° " + refdesc ; ;
                        colvisible = getcolvisible("fdevisCollectionView");
                        break;
                    case ("detfdeviss"):
                        // Supplier quote lines resolve their parent quote through fdevisid and
                        // show its fdevisnumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "fdevisid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "fdevisid").olddata);
                        var fdevis = mycontext.fdeviss.Where(x => x.fdevisid == id).FirstOrDefault();
                        if (fdevis != null) refdesc = fdevis.fdevisnumero.ToString();
                        actionname = actionnamediplay + "detail fournisseur devis N° " + refdesc;
                        colvisible = getcolvisible("detailfdevisView");
                        break;

                    // fourn avoirs
                    case ("favoirs"):
                        // Supplier credit notes are identified by favoirnumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "favoirnumero").newdata ; else refdesc = newolditems.Find(x => x.key == "favoirnumero").olddata;                       
                        actionname = actionnamediplay + "fournisseur avoir N° " + refdesc ;
                        colvisible = getcolvisible("favoirCollectionView");
                        break;
                    case ("detfavoirs"):
                        // Supplier credit note lines resolve their parent through favoirid and
                        // show its favoirnumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "favoirid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "favoirid").olddata);
                        var favoir = mycontext.favoirs.Where(x => x.favoirid == id).FirstOrDefault();
                        if (favoir != null) refdesc = favoir.favoirnumero.ToString();
                        actionname = actionnamediplay + "detail fournisseur avoir N° " + refdesc;
                        colvisible = getcolvisible("detailfavoirView");
                        break;

                    //client avoir
                    case ("cavoirs"):
                       // Client credit notes are identified by cavoirnumero.
                       if (action == "I") refdesc = newolditems.Find(x => x.key == "cavoirnumero").newdata; else refdesc = newolditems.Find(x => x.key == "cavoirnumero").olddata;                        
                        actionname = actionnamediplay + "client avoir N° " + refdesc;
                        colvisible = getcolvisible("cavoirCollectionView");
                        break;
                    case ("detcavoirs"):
                        // Client credit note lines resolve their parent through cavoirid and show
                        // its cavoirnumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "cavoirid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "cavoirid").olddata);
                        var cavoir = mycontext.cavoirs.Where(x => x.cavoirid == id).FirstOrDefault();
                        if (cavoir != null) refdesc = cavoir.cavoirnumero.ToString();
                        actionname = actionnamediplay + "detail client avoir N° " + refdesc;
                        colvisible = getcolvisible("detailcavoirView");
                        break;

                    //client bon retour
                    case ("cbrs"):
                        // Client return notes are identified by cbrnumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "cbrnumero").newdata; else refdesc = newolditems.Find(x => x.key == "cbrnumero").olddata;
                        actionname = actionnamediplay + "client Bon Retour N° " + refdesc;
                        colvisible = getcolvisible("cbrCollectionView");
                        break;
                    case ("detcbrs"):
                        // Client return note lines resolve their parent through cbrid and show its
                        // cbrnumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "cbrid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "cbrid").olddata);
                        var cbr = mycontext.cbrs.Where(x => x.cbrid == id).FirstOrDefault();
                        if (cbr != null) refdesc = cbr.cbrnumero.ToString();
                        actionname = actionnamediplay + "detail client Bon Retour N° " + refdesc;
                        colvisible = getcolvisible("detailcbrView");
                        break;

                    //fourn bon retour
                    case ("fbrs"):
                        // Supplier return notes are identified by fbrnumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "fbrnumero").newdata ; else refdesc = newolditems.Find(x => x.key == "fbrnumero").olddata;                       
                        actionname = actionnamediplay + "fournisseur Bon Retour N° " + refdesc;
                        colvisible = getcolvisible("fbrCollectionView");
                        break;
                    case ("detfbrs"):
                        // Supplier return note lines resolve their parent through fbrid and show
                        // its fbrnumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "fbrid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "fbrid").olddata);
                        var fbr = mycontext.fbrs.Where(x => x.fbrid == id).FirstOrDefault();
                        if (fbr != null) refdesc = fbr.fbrnumero.ToString();
                        actionname = actionnamediplay + "detail fournisseur Bon Retour N° " + refdesc;
                        colvisible = getcolvisible("detailfbrView");
                        break;

                    //fourn Bon Livraison
                    case ("fbls"):
                        // Supplier delivery notes are identified by fblnumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "fblnumero").newdata ; else refdesc = newolditems.Find(x => x.key == "fblnumero").olddata;                       
                        actionname = actionnamediplay + "fournisseur Bon Livraison N°" + refdesc ; ;
                        colvisible = getcolvisible("fblCollectionView");
                        break;
                    case ("detfbls"):
                        // Supplier delivery note lines resolve their parent through fblid and show
                        // its fblnumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "fblid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "fblid").olddata);
                        var fbl = mycontext.fbls.Where(x => x.fblid == id).FirstOrDefault();
                        if (fbl != null) refdesc = fbl.fblnumero.ToString();
                        actionname = actionnamediplay + "detail fournisseur Bon Livraision N° " + refdesc;
                        colvisible = getcolvisible("detailfblView");
                        break;

                    //client Bon Livraison
                    case ("cbls"):
                         // Client delivery notes are identified by cblnumero.
                         if (action == "I") refdesc = newolditems.Find(x => x.key == "cblnumero").newdata ; else refdesc = newolditems.Find(x => x.key == "cblnumero").olddata;                       
                        actionname = actionnamediplay + "client Bon Livraison N° " + refdesc ; ;
                        colvisible = getcolvisible("cblCollectionView");
                        break;
                    case ("detcbls"):
                        // Client delivery note lines resolve their parent through cblid and show
                        // its cblnumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "cblid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "cblid").olddata);
                        var cbl = mycontext.cbls.Where(x => x.cblid == id).FirstOrDefault();
                        if (cbl != null) refdesc = cbl.cblnumero.ToString();
                        actionname = actionnamediplay + "detail client Bon Livraison N°" + refdesc;
                        colvisible = getcolvisible("detailcblView");
                        break;

                    // Bon Sortie
                    case ("bonsorties"):
                        // Exit slips are identified by bonsortienumero.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "bonsortienumero").newdata ; else refdesc = newolditems.Find(x => x.key == "bonsortienumero").olddata;
                        actionname = actionnamediplay + "Bon Sortie N° " + refdesc;
                        colvisible = getcolvisible("bonsortieCollectionView");
                        break;
                    case ("detbonsorties"):
                        // Exit slip lines resolve their parent through bonsortieid and show its
                        // bonsortienumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "bonsortieid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "bonsortieid").olddata);
                        var bonsortie = mycontext.bonsorties.Where(x => x.bonsortieid == id).FirstOrDefault();
                        if (bonsortie != null) refdesc = bonsortie.bonsortienumero.ToString();
                        actionname = actionnamediplay + "detail Bon Sortie N°" + refdesc;
                        colvisible = getcolvisible("detailbonsortieView");
                        break;

                    // Bon Entree
                    case ("bonentree"):
                    // Both the singular and plural table names fall into this one branch and
                    // produce the same caption and columns.
                    case ("bonentrees"):
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "bonentreenumero").newdata ; else refdesc = newolditems.Find(x => x.key == "bonentreenumero").olddata;                       
                        actionname = actionnamediplay + "Bon Entree N° " + refdesc;
                        colvisible = getcolvisible("bonentreeCollectionView");
                        break;
                    case ("detbonentrees"):
                       // Entry slip lines resolve their parent through bonentreeid; their caption
                       // uses the short label "BE".
                       if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "bonentreeid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "bonentreeid").olddata);
                        var bonentree = mycontext.bonentrees.Where(x => x.bonentreeid == id).FirstOrDefault();
                        if (bonentree != null) refdesc = bonentree.bonentreenumero.ToString();
                        actionname = actionnamediplay + "detail BE N°" + refdesc;
                        colvisible = getcolvisible("detailbonentreeView");
                        break;

                    // inventaire
                    case ("inventaires"):
                        // The value is converted with ToString before assignment. If the key is
                        // missing, or the chosen newdata or olddata is null, that call throws and
                        // the method returns null.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "inventairenumero").newdata.ToString() ; else refdesc = newolditems.Find(x => x.key == "inventairenumero").olddata.ToString();                        
                        // This header branch uses the same "detail inventaire N° " label as the
                        // line branch, so the caption alone does not show whether a header or a
                        // line changed.
                        actionname = actionnamediplay + "detail inventaire N° " + refdesc;
                        colvisible = getcolvisible("InventaireView");
                        break;
                    case ("detinventaires"):
                        // Inventory lines resolve their parent inventory through inventaireid and
                        // show its inventairenumero.
                        if (action == "I") id = Convert.ToInt64(newolditems.Find(x => x.key == "inventaireid").newdata); else id = Convert.ToInt64(newolditems.Find(x => x.key == "inventaireid").olddata);
                        var inventaire = mycontext.inventaires.Where(x => x.inventaireid == id).FirstOrDefault();
                        if (inventaire != null) refdesc = inventaire.inventairenumero.ToString();
                        actionname = actionnamediplay + "detail inventaire N° " + refdesc;
                        // Both inventory branches ask for "InventaireView", so header and line
                        // entries get the same column set.
                        colvisible = getcolvisible("InventaireView");
                        break;

                    //depense
                    case ("depenses"):
                        // This case sets refdesc, the caption and the columns.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "libelle").newdata; else refdesc = newolditems.Find(x => x.key == "libelle").olddata;
                        // Expenses are identified by their libelle text.
                        actionname = actionnamediplay + "depense " + refdesc;
                        colvisible = getcolvisible("depenseCollectionView");
                        break;

                    //stocks
                    case ("stocks"):
                        // Stock rows are identified by their stockid value read straight from the
                        // triples, with no database lookup.
                        if (action == "I") refdesc = newolditems.Find(x => x.key == "stockid").newdata ; else refdesc = newolditems.Find(x => x.key == "stockid").olddata ;                       
                        actionname = actionnamediplay + "Stock id " + refdesc ;
                        // The stock columns come from the "stockfrsView" view settings.
                        colvisible = getcolvisible("stockfrsView");
                        break;
                    default:
                        // An unrecognised table returns at once, before the notification below, so
                        // actionname is neither changed nor announced.
                        return null;


                }
                // Runs only after a branch has set actionname without throwing, so bound views
                // refresh to the new caption before the columns are returned.
                RaisePropertyChanged("actionname");
                // The list is returned only when mycalcul.Count reports a non-zero result for it;
                // otherwise control reaches the final return null.
                if (mycalcul.Count(colvisible) != 0) return colvisible;

            }
            catch (Exception)
            {
            }
            // Shared null result for three paths: an exception caught above, a zero result from
            // mycalcul.Count, or a table name with no matching branch.
            return null;
        }
    }
}
