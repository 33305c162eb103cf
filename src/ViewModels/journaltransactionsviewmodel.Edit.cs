/*
 * Opens the record behind a selected journal entry, which is a logged action on some table. The
 * Edit command takes the grid row as a loggedaction and uses its parent key when it has one, else
 * its own key. It builds one ViewModelInitInfo with that key. A switch on the logged table name
 * then loads the matching header row from mycontext to build a tab title, creates the document's
 * view model with this view model as parent, and opens it as a tab through
 * DevAVDbViewModel.DefaultMenu. Payment entries open a window instead. Any exception is caught and
 * only its message is shown.
 */
using System;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class journaltransactionsviewModel : ViewModelBase 
    {

        /// <summary>
        /// The DevExpress Command attribute turns this method into a bindable command on the POCO
        /// view model, so the journal grid can invoke it with the selected row as the parameter.
        /// </summary>
        [Command]
        public void Edit(object projectionEntity)
        {
            // The whole body runs inside one try, so no exception reaches the command caller. A
            // bad key, an unknown row or a failed view construction ends the command with a
            // message box, and nothing opens.
            try
            {
                // With no selected row the command does nothing.
                if (projectionEntity != null)
                {
                    // The "as" cast yields null for any object that is not a loggedaction. Reading
                    // modeaction on the next line then throws, and the catch reports it.
                    Model.loggedaction logaction = projectionEntity as Model.loggedaction;
                    // Entries whose modeaction is "D" are skipped entirely, so no tab or window
                    // opens for them.
                    if(logaction.modeaction !="D")
                    {
                        var t = Type.GetType("Galvalia.Model." + parentdetailtablename(logaction.tablename));
                        // This default instance is always replaced by one of the two branches
                        // below, and each branch sets the same policy and a different primary key.
                        DevExpress.Mvvm.ViewModel.ViewModelInitInfo paraminfopr = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo();
                        string keyid = "";
                        // When the logged row has a parent key, the parent document is opened
                        // instead of the row itself. That is how a line entry such as
                        // "detcfactures" leads to its invoice header.
                        if (logaction.parentkeyid != null)
                        {
                            // Example: an entry with tablename "detcfactures", keyid "57" and
                            // parentkeyid "12" gets PrimaryKey 12. Convert.ToInt64 throws on a
                            // non-numeric key, and the catch then shows the error.
                            paraminfopr = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseExisting, PrimaryKey = Convert.ToInt64(logaction.parentkeyid), UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            // String.Format with only the key string returns that text. keyid
                            // stays a string because the Create methods and the title lambdas
                            // below take it as text and convert it again.
                            keyid = string.Format(logaction.parentkeyid); 
                        }
                        else
                        {
                            // Without a parent key, the entry's own keyid is the record to open,
                            // as for a header row such as "cfactures" or a master record such as
                            // "clients".
                            paraminfopr = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseExisting, PrimaryKey = Convert.ToInt64(logaction.keyid), UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            keyid = string.Format(logaction.keyid);                            
                        }

                        
                        // Each table name maps to one kind of screen. Header and detail names (for
                        // example "cfactures" and "detcfactures") open the same view, because
                        // keyid already points at the header in both cases. Any table name not
                        // listed here falls through, and nothing opens.
                        switch (logaction.tablename)
                        {
                            // For a sales invoice header, keyid is the invoice's own id.
                            case "cfactures":
                                // The row is read only to build the tab title. FirstOrDefault
                                // returns null when no invoice has this id, and the next line then
                                // throws into the catch.
                                var cfact = mycontext.cfactures.Where(x => x.cfactureid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecfact = string.Format("Facture Vente N° {0}", cfact.cfacturenumero);
                                // The view model is created from the shared init info and the key
                                // text. It loads the record itself and is not handed the row read
                                // above.
                                cfactureViewModel cfactctx = cfactureViewModel.Create(null, paraminfopr, keyid);
                                // Setting the parent links the opened document back to this
                                // journal view model.
                                cfactctx.ParentViewModel = this;
                                // Showdetail receives a TabItem that wraps a new view bound to the
                                // view model, with the same text passed as both its header and its
                                // title.
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cfactureView { DataContext = cfactctx }, titlecfact, titlecfact, null));
                                break;
                            // For a sales invoice line, keyid already holds the parent invoice id
                            // from parentkeyid, so the same invoice screen opens.
                            case "detcfactures":
                                var cfactd = mycontext.cfactures.Where(x => x.cfactureid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecfactd = string.Format("Facture Vente N° {0}", cfactd.cfacturenumero);
                                cfactureViewModel cfactctxd = cfactureViewModel.Create(null, paraminfopr, keyid);
                                cfactctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cfactureView { DataContext = cfactctxd }, titlecfactd, titlecfactd, null));
                                break;
                            // Purchase invoices follow the same lookup, create, parent and show
                            // steps against the ffactures table.
                            case "ffactures":
                                var ffact = mycontext.ffactures.Where(x => x.ffactureid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titleffact = string.Format("Facture Achat N° {0}", ffact.ffacturenumero);
                                ffactureViewModel ffactctx = ffactureViewModel.Create(null, paraminfopr, keyid);
                                ffactctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ffactureView { DataContext = ffactctx }, titleffact, titleffact, null));
                                break;
                            // A purchase invoice line opens its parent purchase invoice, whose id
                            // came from parentkeyid.
                            case "detffactures":
                                var ffactd = mycontext.ffactures.Where(x => x.ffactureid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titleffactd = string.Format("Facture Achat N° {0}", ffactd.ffacturenumero);
                                ffactureViewModel ffactctxd = ffactureViewModel.Create(null, paraminfopr, keyid);
                                ffactctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ffactureView { DataContext = ffactctxd }, titleffactd, titleffactd, null));
                                break;
                            // Purchase orders are looked up by fcommandeid to take their number
                            // for the title.
                            case "fcommandes":
                                var fcm = mycontext.fcommandes.Where(x => x.fcommandeid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefcm = string.Format("Commande Achat {0}", fcm.fcommandenumero);
                                fcommandeViewModel fcmctx = fcommandeViewModel.Create(null, paraminfopr, keyid);
                                fcmctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fcommandeView { DataContext = fcmctx }, titlefcm, titlefcm, null));
                                break;
                            // Purchase order lines are logged as "detfcs" and open their parent
                            // order.
                            case "detfcs":
                                var fcd = mycontext.fcommandes.Where(x => x.fcommandeid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefcd = string.Format("Commande Achat {0}", fcd.fcommandenumero);
                                fcommandeViewModel fcmctxd = fcommandeViewModel.Create(null, paraminfopr, keyid);
                                fcmctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fcommandeView { DataContext = fcmctxd }, titlefcd, titlefcd, null));
                                break;
                            // This Create overload takes a fourth argument, passed as null here.
                            // The order is then opened like the other documents.
                            case "ccommandes":
                                var ccmd = mycontext.ccommandes.Where(x => x.ccommandeid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titledcmd = string.Format("Commande Achat {0}", ccmd.ccommandenumero);
                                ccommandeViewModel ccmdctx = ccommandeViewModel.Create(null, paraminfopr, keyid, null);
                                ccmdctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ccommandeView { DataContext = ccmdctx }, titledcmd, titledcmd, null));
                                break;
                            // Lines of this order type are logged as "detccs" and resolve to the
                            // parent order through keyid.
                            case "detccs":
                                
                                var cdc = mycontext.ccommandes.Where(x => x.ccommandeid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titledc = string.Format("Commande Achat {0}", cdc.ccommandenumero);
                                ccommandeViewModel cdcctx = ccommandeViewModel.Create(null, paraminfopr, keyid, null);
                                cdcctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ccommandeView { DataContext = cdcctx }, titledc, titledc, null));
                                break;
                            // Sales quotes are read from cdeviss by cdevisid for the title.
                            case "cdeviss":
                                var cdev = mycontext.cdeviss.Where(x => x.cdevisid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecdev = string.Format("Devis vente {0}", cdev.cdevisnumero);
                                cdevisViewModel cdevctx = cdevisViewModel.Create(null, paraminfopr, keyid);
                                cdevctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cdevisView { DataContext = cdevctx }, titlecdev, titlecdev, null));
                                break;
                            // A sales quote line opens the quote whose id came from parentkeyid.
                            case "detcdeviss":
                                var cdevd = mycontext.cdeviss.Where(x => x.cdevisid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecdevd = string.Format("Devis vente {0}", cdevd.cdevisnumero);
                                cdevisViewModel cdevctxd = cdevisViewModel.Create(null, paraminfopr, keyid);
                                cdevctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cdevisView { DataContext = cdevctxd }, titlecdevd, titlecdevd, null));
                                break;
                            // Quotes in the fdeviss table use fdevisid and open in fdevisView.
                            case "fdeviss":
                                var fdev = mycontext.fdeviss.Where(x => x.fdevisid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefdev = string.Format("Devis vente {0}", fdev.fdevisnumero);
                                fdevisViewModel fdevctx = fdevisViewModel.Create(null, paraminfopr, keyid);
                                fdevctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fdevisView { DataContext = fdevctx }, titlefdev, titlefdev, null));
                                break;
                            // A line of an fdeviss quote opens the quote itself.
                            case "detfdeviss":
                                var fdevd = mycontext.fdeviss.Where(x => x.fdevisid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefdevd = string.Format("Devis vente {0}", fdevd.fdevisnumero);
                                fdevisViewModel fdevctxd = fdevisViewModel.Create(null, paraminfopr, keyid);
                                fdevctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fdevisView { DataContext = fdevctxd }, titlefdevd, titlefdevd, null));
                                break;
                            // Purchase credit notes are found by favoirid, and their favoirnumero
                            // becomes part of the tab title.
                            case "favoirs":
                                var favo = mycontext.favoirs.Where(x => x.favoirid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefavo = string.Format("Avoir Achat {0}", favo.favoirnumero);
                                favoirViewModel favoctx = favoirViewModel.Create(null, paraminfopr, keyid);
                                favoctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.favoirView { DataContext = favoctx }, titlefavo, titlefavo, null));
                                break;
                            // A purchase credit note line opens its parent credit note.
                            case "detfavoirs":
                                var favod = mycontext.favoirs.Where(x => x.favoirid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefavod = string.Format("Avoir Achat {0}", favod.favoirnumero);
                                favoirViewModel favoctxd = favoirViewModel.Create(null, paraminfopr, keyid);
                                favoctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.favoirView { DataContext = favoctxd }, titlefavod, titlefavod, null));
                                break;
                            // Sales credit notes are read from cavoirs and open in cavoirView.
                            case "cavoirs":
                                var cavo = mycontext.cavoirs.Where(x => x.cavoirid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecavo = string.Format("Avoir Vente {0}", cavo.cavoirnumero);
                                cavoirViewModel cavoctx = cavoirViewModel.Create(null, paraminfopr, keyid);
                                cavoctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cavoirView { DataContext = cavoctx }, titlecavo, titlecavo, null));
                                break;
                            // A sales credit note line opens its parent credit note through keyid.
                            case "detcavoirs":
                                var cavod = mycontext.cavoirs.Where(x => x.cavoirid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecavod = string.Format("Avoir Vente {0}", cavod.cavoirnumero);
                                cavoirViewModel cavoctxd = cavoirViewModel.Create(null, paraminfopr, keyid);
                                cavoctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cavoirView { DataContext = cavoctxd }, titlecavod, titlecavod, null));
                                break;
                            // Sales payments do not open as a tab. They open in a creglementwindow
                            // shown through mydbinit.Showwindow.
                            case "creglements":
                                // The title shows the raw key rather than a document number.
                                string titlecreg = string.Format("Reglement Vente {0}", keyid);
                                var creg = mycontext.creglements.Where(x => x.creglementid == Convert.ToInt64(keyid)).FirstOrDefault();
                                // A payment deleted since has no row: creglementwindow(null) would open a new one.
                                if (creg != null) mydbinit.Showwindow(new Views.creglementwindow(creg) { Title = titlecreg });
                                break;
                            // A sales payment detail opens the parent payment, since keyid came
                            // from parentkeyid, in the same kind of window.
                            case "creglementdets":
                                string titlecregd = string.Format("Reglement Vente {0}", keyid);
                                var cregd = mycontext.creglements.Where(x => x.creglementid == Convert.ToInt64(keyid)).FirstOrDefault();
                                if (cregd != null) mydbinit.Showwindow(new Views.creglementwindow(cregd) { Title = titlecregd });
                                break;
                            // Payments from the freglements table open in a freglementwindow
                            // through WPF's ShowDialog. The call returns only after that window
                            // closes, so the command waits until then.
                            case "freglements":
                                string titlefreg = string.Format("Reglement Vente {0}", keyid);
                                var freg = mycontext.freglements.Where(x => x.freglementid == Convert.ToInt64(keyid)).FirstOrDefault();
                                // A payment deleted since has no row: freglementwindow(null) would open a new one.
                                if (freg != null) new Views.freglementwindow(freg) { Title = titlefreg }.ShowDialog();
                                break;
                            // A freglements detail entry opens its parent payment modally, the
                            // same way.
                            case "freglementdets":
                                string titlefregd = string.Format("Reglement Vente {0}", keyid);
                                var fregd = mycontext.freglements.Where(x => x.freglementid == Convert.ToInt64(keyid)).FirstOrDefault();
                                // A payment deleted since has no row: freglementwindow(null) would open a new one.
                                if (fregd != null) new Views.freglementwindow(fregd) { Title = titlefregd }.ShowDialog();
                                break;
                            // A supplier record opens in fournisseurView, which takes the constant
                            // 0 as its constructor argument. The supplier's nom builds the title.
                            case "fournisseurs":
                                var frs = mycontext.fournisseurs.Where(x => x.fournisseurid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefrs = string.Format("Fournisseur {0}", frs.nom);
                                fournisseurViewModel frsctx = fournisseurViewModel.Create(null, paraminfopr, keyid);
                                frsctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fournisseurView(0) { DataContext = frsctx }, titlefrs, titlefrs, null));
                                break;
                            // A client record opens in clientView, whose constructor receives 0
                            // and null here. The client's nom builds the title.
                            case "clients":
                                var cl = mycontext.clients.Where(x => x.clientid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecl = string.Format("Client {0}", cl.nom);
                                clientViewModel clctx = clientViewModel.Create(null, paraminfopr, keyid);
                                clctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.clientView(0, null) { DataContext = clctx }, titlecl, titlecl, null));
                                break;
                            // ProduitViewModel.Create takes three more arguments after the key,
                            // passed here as null, 1 and false. The title comes from
                            // produitlibelle.
                            case "produits":
                                var pr = mycontext.produits.Where(x => x.produitid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlepr = string.Format("Produit {0}", pr.produitlibelle);
                                ProduitViewModel prctx = ProduitViewModel.Create(null, paraminfopr, keyid, null, 1, false);
                                prctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.produitView(0) { DataContext = prctx }, titlepr, titlepr, null));
                                break;
                            // Entries from the cbrs table open in cbrView, titled with cbrnumero.
                            case "cbrs":
                                var cbr2 = mycontext.cbrs.Where(x => x.cbrid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecbr2 = string.Format("BR Vente {0}", cbr2.cbrnumero);
                                cbrViewModel cbr2ctx = cbrViewModel.Create(null, paraminfopr, keyid);
                                cbr2ctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cbrView { DataContext = cbr2ctx }, titlecbr2, titlecbr2, null));
                                break;
                            // A cbrs detail entry opens its header, because keyid holds the parent
                            // id.
                            case "detcbrs":
                                var cbr2d = mycontext.cbrs.Where(x => x.cbrid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecbr2d = string.Format("BR Vente {0}", cbr2d.cbrnumero);
                                cbrViewModel cbr2ctxd = cbrViewModel.Create(null, paraminfopr, keyid);
                                cbr2ctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cbrView { DataContext = cbr2ctxd }, titlecbr2d, titlecbr2d, null));
                                break;
                            // Entries from the fbrs table open in fbrView, titled with fbrnumero.
                            case "fbrs":
                                var fbr2 = mycontext.fbrs.Where(x => x.fbrid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefbr2 = string.Format("BR Achat {0}", fbr2.fbrnumero);
                                fbrViewModel fbr2ctx = fbrViewModel.Create(null, paraminfopr, keyid);
                                fbr2ctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fbrView { DataContext = fbr2ctx }, titlefbr2, titlefbr2, null));
                                break;
                            // An fbrs detail entry opens its header through the parent key.
                            case "detfbrs":
                                var fbr2d = mycontext.fbrs.Where(x => x.fbrid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefbr2d = string.Format("BR Achat {0}", fbr2d.fbrnumero);
                                fbrViewModel fbr2ctxd = fbrViewModel.Create(null, paraminfopr, keyid);
                                fbr2ctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fbrView { DataContext = fbr2ctxd }, titlefbr2d, titlefbr2d, null));
                                break;
                            // Entries from the fbls table are looked up by fblid and open in
                            // fblView.
                            case "fbls":
                                var fbl = mycontext.fbls.Where(x => x.fblid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefbl = string.Format("BL Achat {0}", fbl.fblnumero);
                                fblViewModel fblctx = fblViewModel.Create(null, paraminfopr, keyid);
                                fblctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fblView { DataContext = fblctx }, titlefbl, titlefbl, null));
                                break;
                            // An fbls detail entry opens the fbls header it belongs to.
                            case "detfbls":
                                var fbld = mycontext.fbls.Where(x => x.fblid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlefbld = string.Format("BL Achat {0}", fbld.fblnumero);
                                fblViewModel fblctxd = fblViewModel.Create(null, paraminfopr, keyid);
                                fblctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fblView { DataContext = fblctxd }, titlefbld, titlefbld, null));
                                break;
                            // cblViewModel.Create takes an extra long argument, passed here as 0L.
                            case "cbls":
                                var cbl = mycontext.cbls.Where(x => x.cblid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecbl = string.Format("BL Vente {0}", cbl.cblnumero);
                                cblViewModel cblctx = cblViewModel.Create(null, paraminfopr, keyid, 0L);
                                cblctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cblView { DataContext = cblctx }, titlecbl, titlecbl, null));
                                break;
                            // A cbls detail entry opens its header, with the same 0L extra
                            // argument.
                            case "detcbls":
                                var cbld = mycontext.cbls.Where(x => x.cblid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlecbld = string.Format("BL Vente {0}", cbld.cblnumero);
                                cblViewModel cblctxd = cblViewModel.Create(null, paraminfopr, keyid, 0L);
                                cblctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cblView { DataContext = cblctxd }, titlecbld, titlecbld, null));
                                break;
                            // bonsortieViewModel.Create takes two extra long arguments, both
                            // passed here as 0L.
                            case "bonsorties":

                                var bs = mycontext.bonsorties.Where(x => x.bonsortieid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlebs = string.Format("BS {0}", bs.bonsortienumero);
                                bonsortieViewModel bsctx = bonsortieViewModel.Create(null, paraminfopr, keyid, 0L, 0L);
                                bsctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.bonsortieView { DataContext = bsctx }, titlebs, titlebs, null));
                                break;
                            // A detbonsorties entry opens its parent bonsorties record with the
                            // same constant arguments.
                            case "detbonsorties":
                                var bsd = mycontext.bonsorties.Where(x => x.bonsortieid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlebsd = string.Format("BS {0}", bsd.bonsortienumero);
                                bonsortieViewModel bsctxd = bonsortieViewModel.Create(null, paraminfopr, keyid, 0L, 0L);
                                bsctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.bonsortieView { DataContext = bsctxd }, titlebsd, titlebsd, null));
                                break;
                            // Entries from bonentrees are read by bonentreeid and open in
                            // bonentreeView.
                            case "bonentrees":
                                var be = mycontext.bonentrees.Where(x => x.bonentreeid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlebe = string.Format("BE {0}", be.bonentreenumero);
                                bonentreeViewModel bectx = bonentreeViewModel.Create(null, paraminfopr, keyid);
                                bectx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.bonentreeView { DataContext = bectx }, titlebe, titlebe, null));
                                break;
                            // A detbonentrees entry opens its parent bonentrees record.
                            case "detbonentrees":
                                var bed = mycontext.bonentrees.Where(x => x.bonentreeid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titlebed = string.Format("BE {0}", bed.bonentreenumero);
                                bonentreeViewModel bedctx = bonentreeViewModel.Create(null, paraminfopr, keyid);
                                bedctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.bonentreeView { DataContext = bedctx }, titlebed, titlebed, null));
                                break;
                            // Inventory records open in InventaireView, titled with
                            // inventairenumero.
                            case "inventaires":
                                var det = mycontext.inventaires.Where(x => x.inventaireid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titledet = string.Format("Inventaire {0}", det.inventairenumero);
                                inventaireViewModel detctx = inventaireViewModel.Create(null, paraminfopr, keyid);
                                detctx.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.InventaireView { DataContext = detctx }, titledet, titledet, null));
                                break;
                            // An inventory line opens the inventory it belongs to. keyid came from
                            // parentkeyid.
                            case "detinventaires":
                                var detd = mycontext.inventaires.Where(x => x.inventaireid == Convert.ToInt64(keyid)).FirstOrDefault();
                                string titledetd = string.Format("Inventaire {0}", detd.inventairenumero);
                                inventaireViewModel detctxd = inventaireViewModel.Create(null, paraminfopr, keyid);
                                detctxd.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.InventaireView { DataContext = detctxd }, titledetd, titledetd, null));
                                break;
                        }
                    }                    

                }
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the user, and the command ends normally.
                DXMessageBox.Show(ex.Message);
            }


        }

    }
}
