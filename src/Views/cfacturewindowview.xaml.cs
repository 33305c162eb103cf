/*
 * Code-behind for the cfacture editing control. It keeps the cfactureViewModel given to its
 * constructor, hosts a framedetvente detail frame in framedet, maps keyboard shortcuts, and opens
 * modal or hosted windows for history, discounts, margin, payments, notes, client info, linked
 * documents and the journal. When those windows close, it either refreshes the view model or
 * refreshes it and rebuilds the detail frame. The closing action marks the invoice as declared.
 * When mydbinit.isbaseexport is set, it first copies the invoice, its lines and any missing
 * client, product, family and sub-family rows into a second context inside one transaction. Most
 * handlers catch and discard exceptions, so failures end the action without a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Windows.Input;
using System.Transactions;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using Galvalia.Model;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.ViewModel;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cfacturewindowView.xaml
    /// </summary>
    public partial class cfacturewindowView : UserControl
    {


        /// <summary>
        /// View model supplied by the constructor; nearly every handler reads Isedit and Entity
        /// from it. Only the F5 and F1 shortcuts go through the control's DataContext instead.
        /// </summary>
        private cfactureViewModel MyDataContext;
        /// <summary>
        /// Progress dialog created only on the export path of btcompta_Click and closed in that
        /// method's finally block.
        /// </summary>
        private ProgressDialog pb;

        /// <summary>
        /// If InitializeComponent throws, the exception is swallowed and MyDataContext stays null;
        /// later handlers that dereference it then end in their own catch blocks.
        /// </summary>
        public cfacturewindowView(cfactureViewModel MyDataContext)
        {
            try
            {
                InitializeComponent();
                this.MyDataContext = MyDataContext;
            }
            catch (Exception)
            {
                return;
            }
        }

        private void btnHistorique_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A client must be selected before history can be shown; the guard also keeps the
                // null-conditional reads below from producing an empty client.
                if (this.MyDataContext == null || this.MyDataContext.Selectedclient == null)
                {
                    DXMessageBox.Show("Aucun client selectionné");
                    return;
                }
                // The window title joins the client name, or "(client)" when the name is null,
                // with the current balance formatted to three decimals; a null client id is passed
                // as 0.
                var mydat = new ResumeClientWindow(this.MyDataContext?.Myclientid ?? 0, $"{this.MyDataContext?.Selectedclient.nom??"(client)"}   /// (Solde Actuel={this.MyDataContext?.Selectedclient.solde.ToString("# ##0.000")??"0"})");
                var myview = new Window();
                myview.Content = mydat;
                myview.WindowState = WindowState.Maximized;
                myview.Title = "Historique Client";
                mydbinit.Showwindow(myview);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Sends focus to the new-row position of the detail grid when the frame hosts a
        /// framedetvente; otherwise it focuses the frame itself so keyboard input still lands
        /// inside the control.
        /// </summary>
        private void focucednewrow()
        {
            try
            {
                if (this.framedet.Content is framedetvente)
                    (this.framedet.Content as framedetvente).focucednewrow();
                else
                    this.framedet.Focus();
            }
            catch (Exception)
            {
                return;
            }
        }
        private void loadframe()
        {
            try
            {
                // Builds a fresh detail frame over the current Entity, passing this view and the
                // constant 3, which the other child windows in this file also receive. Focus then
                // moves to the new row so typing can start at once.
                this.framedet.Content = new framedetvente(this, MyDataContext, 3, MyDataContext.Entity);
                focucednewrow();
            }
            catch (Exception)
            {
                return;
            }
        }
        private void reloadframe()
        {
            try
            {
                // The view model is refreshed before the frame is rebuilt, so the new
                // framedetvente sees the reloaded Entity rather than the stale one.
                MyDataContext.myrefresh();
                this.framedet.Content = new framedetvente(this, MyDataContext, 3, MyDataContext.Entity);
                focucednewrow();
            }
            catch (Exception)
            {
                return;
            }

        }

        /// <summary>
        /// Closed handler for the discount windows, whose changes alter line totals, so the frame
        /// is rebuilt and not just refreshed.
        /// </summary>
        private void refreshallafter_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception)
            {
                return;
            }
        }
        #region keypress
        /// <summary>
        /// Handles keys before the focused child control does. Enter moves focus forward, Ctrl+P
        /// prints, F2 is swallowed, F5 saves and F1 creates a new document.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Enter acts like Tab by moving focus to the next element. The key is marked
                    // handled so the focused editor does not also process it.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // While a document is open only Ctrl+P is consumed, for printing; other Ctrl
                    // combinations are left to the focused control.
                    if (MyDataContext.Isedit)
                    {
                        // The physical state of P is tested because e.Key holds the key that
                        // raised this event, which may be Ctrl itself while P is already down.
                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            e.Handled = true;
                            MyDataContext.MyPrint("cfacture");
                        }
                    }

                }
                else if (e.Key == Key.F2)
                {
                    // While a document is open, F2 is only marked handled, which keeps it from
                    // reaching the focused control; nothing else is done.
                    if (MyDataContext.Isedit)
                    {
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.F5)
                {
                    // F5 and F1 cast DataContext to cfactureViewModel. If the cast yields null,
                    // the call throws and the outer catch ends the handler.
                    if (this.DataContext == null)
                        return;
                    (this.DataContext as cfactureViewModel).Save();
                }
                else if (e.Key == Key.F1)
                {
                    if (this.DataContext == null)
                        return;
                    (this.DataContext as cfactureViewModel).CreateDocument("cfacture");
                }




            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion

        private long? Ancienprodid { get; set; } = null;
        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// With no document open, focus goes to the client lookup so one can be chosen; with a
        /// document open, the detail frame is built.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MyDataContext.Isedit)
                    this.lookclient.Focus();
                else
                    loadframe();
                // When stock mode is on, the two stock labels take the libelle of the lowest and
                // the highest typestockid. For example, ids 1 and 2 put the label of 1 in stkd and
                // of 2 in stkn; a single row puts the same label in both.
                if (mydbinit.modestock > 0)
                {
                    var  mytypestock = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);
                    if(mytypestock.Any())
                    {
                        this.stkd.Content = mytypestock.FirstOrDefault().libelle;
                        this.stkn.Content = mytypestock.LastOrDefault().libelle;
                    }
                }
                
            }
            catch (Exception)
            {
                return;
            }
        }

        private void linkjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the transaction journal for this invoice row and its detail rows, keyed by
                // the invoice id as a string.
                var MyWindow = new Views.Journal.journaltransactionbytableView() { tablename = "cfactures", detailname = "detcfactures", keyid = MyDataContext.Entity.cfactureid.ToString(), Title = " Journal Transaction Facture N° " + MyDataContext.Entity.cfacturenumero.ToString() };
                MyWindow.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }

        private void PART_code_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Closes the invoice after these checks, in order: a document is open, totalttc is
        /// positive, it is not already declared, and its typefactureid matches
        /// mydbinit.typefactureid when that is set. Only the amount check shows a message; the
        /// others return silently, as does a No answer to the confirmation.
        /// </summary>
        private void btcompta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return;
                if (MyDataContext.Entity.totalttc <= 0)
                {
                    DXMessageBox.Show("Montant non valide");
                    return;
                }
                if (MyDataContext.Entity.declare == true)
                    return;
                if (mydbinit.typefactureid > 0 && MyDataContext.Entity.typefactureid != mydbinit.typefactureid)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", $"Voulez vous Cloturer cette facture ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // The ids and context are copied to locals; the export queries and the final raw
                // update read them.
                var docid = MyDataContext.Entity.cfactureid;
                var cltid = MyDataContext.Entity.clientid;
                var mycontext = MyDataContext.mycontext;
                // ==================================================================
                if (mydbinit.isbaseexport)
                {

                    // The progress range runs from 1 to the number of detail lines; inc counts
                    // lines copied so far and is pushed to the dialog at the start of each invoice
                    // row.
                    pb = new ProgressDialog();
                    var inc = 0;
                    // Source rows are read from the view model's context without tracking, except
                    // the client. Families and sub-families are loaded in full; products are
                    // limited to those used by the lines.
                    var tiers_cfacture = mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == docid).ToList();
                    var tiers_detcfacture = mycontext.detcfactures.AsNoTracking().Where(x => x.cfactureid == docid).ToList();
                    var tiers_client = mycontext.clients.Where(x => x.clientid == cltid).ToList();
                    var distprodid = tiers_detcfacture.Select(x=> x.produitid).Distinct().ToList();
                    var tiers_produit = mycontext.produits.AsNoTracking().Where(x => distprodid.Any(vv=>vv==x.produitid)).ToList();
                    var tiers_famille = mycontext.familles.AsNoTracking().ToList();
                    var tiers_sousfamille = mycontext.sousfamilles.AsNoTracking().ToList();
                    pb.SetProgressProprity(1, tiers_detcfacture.Count, false);
                    pb.Show();
                    // Every insert into the export context runs in one transaction. If any step
                    // throws, the rollback discards them all and the method returns before the
                    // source invoice is flagged, so declare is only set after a complete copy.
                    using (var cexport = new departmentContext(true))
                    {
                        try
                        {
                            cexport.Database.BeginTransaction();
                            foreach (var ff in tiers_cfacture)
                            {
                                pb.UpdateProgress(inc);
                                // The client is added only when the export database has no row
                                // with that clientid. It is saved at once so the invoice inserted
                                // next finds its client.
                                if ( cexport.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() == null )
                                {
                                    var dd = tiers_client.FirstOrDefault(x => x.clientid == ff.clientid);
                                    if (dd != null)
                                    {
                                        cexport.clients.Add(new Galvalia.Model.client()
                                        {
                                            clientid = dd.clientid,
                                            clientcode = dd.clientcode,
                                            nom = dd.nom,
                                            mf = dd.mf,
                                            rc = dd.rc,
                                            tel = dd.tel,
                                            adressefacturation = dd.adressefacturation,
                                            adresselivraison = dd.adresselivraison,
                                            fax = dd.fax,
                                            modepieceid = dd.modepieceid
                                        });
                                        cexport.SaveChanges();
                                    }
                                }
                                // Only the listed header fields are copied. siteid is replaced by
                                // the current site and etatfactureid is forced to 3, while declare
                                // keeps the source value, which the earlier guard shows is not
                                // true.
                                cexport.cfactures.Add(new Galvalia.Model.cfacture()
                                {
                                    cfactureid = ff.cfactureid,
                                    clientid = ff.clientid,
                                    cfacturenumero = ff.cfacturenumero,
                                    cfacturedate = ff.cfacturedate,
                                    totalbrutht = ff.totalbrutht,
                                    siteid = mydbinit.mysite.siteid,
                                    droittimbre = ff.droittimbre,
                                    declare = ff.declare,
                                    etatfactureid = 3,
                                    modepieceid = ff.modepieceid,
                                    raison = ff.raison,

                                });
                                // The header is saved before its lines are added so the lines can
                                // reference an existing cfactureid.
                                cexport.SaveChanges();
                                foreach (var dd in tiers_detcfacture.Where(x => x.cfactureid == ff.cfactureid))
                                {
                                    // A missing product is inserted together with its family and
                                    // sub-family when those are absent too. Parents go first, each
                                    // saved immediately, so the product's foreign keys resolve.
                                    if (cexport.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                    {
                                        var produitorigine = tiers_produit.FirstOrDefault(x => x.produitid == dd.produitid);
                                        if (produitorigine != null)
                                        {
                                            if ( cexport.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
                                            {
                                                var z = tiers_famille.FirstOrDefault(x => x.familleid == produitorigine.familleid);
                                                if (z != null)
                                                {
                                                    // z came from the source context without tracking;
                                                    // Add makes the export context track it as a new row
                                                    // that keeps its existing key.
                                                    cexport.familles.Add(z);
                                                    cexport.SaveChanges();
                                                }
                                            }
                                            if (cexport.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                            {
                                                var z = tiers_sousfamille.FirstOrDefault(x => x.sousfamilleid == produitorigine.sousfamilleid);
                                                if (z != null)
                                                {
                                                    cexport.sousfamilles.Add(z);
                                                    cexport.SaveChanges();
                                                }
                                            }
                                            cexport.produits.Add(new Galvalia.Model.produit()
                                            {
                                                produitid = produitorigine.produitid,
                                                produitcode = produitorigine.produitcode,
                                                produitlibelle = produitorigine.produitlibelle,
                                                produitlibellecourt = produitorigine.produitlibellecourt,
                                                typeproduitid = produitorigine.typeproduitid,
                                                familleid = produitorigine.familleid,
                                                sousfamilleid = produitorigine.sousfamilleid,
                                                reference = produitorigine.reference,
                                                uniteid = produitorigine.uniteid,
                                                ht_achat = produitorigine.ht_achat,
                                                ttc_achat = produitorigine.ttc_achat,
                                                ht_vente = produitorigine.ht_vente,
                                                ht_vente2 = produitorigine.ht_vente2,
                                                ttc_vente = produitorigine.ttc_vente,
                                                ttc_vente2 = produitorigine.ttc_vente2,
                                                fodecachat = produitorigine.fodecachat,
                                                dcachat = produitorigine.dcachat,
                                                fodecvente = produitorigine.fodecvente,
                                                dcvente = produitorigine.dcvente,
                                                tvaachat = produitorigine.tvaachat,
                                                tvavente = produitorigine.tvavente,
                                                taxefamilleid = produitorigine.taxefamilleid,
                                                barcode2 = produitorigine.barcode2,
                                            });
                                            cexport.SaveChanges();
                                        }
                                    }
                                    // The tax amounts are recalculated from totalhtnet rather than
                                    // copied. With decimal values totalhtnet 100, taxe1 1, taxe2 0
                                    // and tva 19, this gives vtaxe1 1, vtaxe2 0 and vtva 100 ×
                                    // 1.01 × 0.19 = 19.19, so VAT is applied on the net amount
                                    // plus both taxes.
                                    cexport.detcfactures.Add(new Galvalia.Model.detcfacture()
                                    {
                                        cfactureid = ff.cfactureid,
                                        siteid = mydbinit.mysite.siteid,
                                        produitid = dd.produitid,
                                        description = dd.description,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        qte = dd.qte,
                                        remise = dd.remise,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = (dd.totalhtnet) * dd.taxe1 / 100,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = (dd.totalhtnet) * dd.taxe2 / 100,
                                        tva = dd.tva,
                                        vtva = (dd.totalhtnet) * (1 + (dd.taxe1 + dd.taxe2) / 100) * (dd.tva/100),
                                        taxefamilleid = dd.taxefamilleid,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet,
                                    });
                                    // Lines are only added here; they are written by the
                                    // SaveChanges after the loop.
                                    inc++;
                                }
                                cexport.SaveChanges();
                            }
                            cexport.Database.CommitTransaction();

                        }
                        catch (Exception)
                        {
                            cexport.Database.RollbackTransaction();
                            return;
                        }
                    }
                    // The source invoice is flagged in a separate context and transaction. The id
                    // goes through the {0} placeholder, which ExecuteSqlRaw sends as a parameter.
                    using (var cexport = new departmentContext())
                    {
                        try
                        {
                            cexport.Database.BeginTransaction();
                            cexport.Database.ExecuteSqlRaw("update cfactures set declare=true,etatfactureid=3 where cfactureid={0}", docid);
                            cexport.SaveChanges();
                            cexport.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            cexport.Database.RollbackTransaction();
                            return;
                        }
                    }
                }
                else
                {
                    // Without an export base, closing only sets declare and etatfactureid on the
                    // source invoice.
                    using (var cexport = new departmentContext())
                    {
                        try
                        {
                            cexport.Database.BeginTransaction();
                            cexport.Database.ExecuteSqlRaw("update cfactures set declare=true,etatfactureid=3 where cfactureid={0}", docid);
                            cexport.SaveChanges();
                            cexport.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            cexport.Database.RollbackTransaction();
                            return;
                        }
                    }
                }
                // Reloads the view model so the screen shows the declared state. Every failure
                // path above returns first and skips this.
                MyDataContext.reload();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns in the rollback branches, so a
                // progress dialog that was opened is always closed.
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }

        private void mybuttonadd_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the detail frame without first refreshing the view model, unlike reloadframe.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.loadframe();
            }
            catch (Exception)
            {
                return;
            }
        }


        private void txtmarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The margin window needs the "showinfoachat" right; without it the click does
                // nothing and shows no message.
                if (!mydbinit.verifdroitbyname("showinfoachat"))
                    return;
                var myview = new infosmarge(MyDataContext.Entity);
                myview.Closed += Cmpp_Closed;
                try
                {
                    // The first MetroWindow, when there is one, becomes the owner so the dialog
                    // stays above the main window. A failure here is ignored and the dialog opens
                    // unowned.
                    var win = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        myview.Owner = win;
                    }
                }
                catch (Exception)
                {
                }
                myview.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns an empty string when lines may be added, otherwise a refusal text. With the
        /// notupdatedocregle right, a document that has a positive acompte and a positive totalqte
        /// is locked.
        /// </summary>
        private string verifaddindoc()
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return "Document Vide";
                if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                    return "Operation Réfusé,Reglement affecté ! ";
            }
            catch (Exception)
            {
                return "Ajout non autorisé";
            }
            return "";
        }
        /// <summary>
        /// Same contract as verifaddindoc, with the "updatedocvente" right added. Checks run in
        /// order, so "Document Vide" wins over a missing right. Any exception also gives a refusal
        /// text.
        /// </summary>
        private string verifupdatedoc()
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return "Document Vide";
                if (!mydbinit.verifdroitbyname("updatedocvente"))
                    return "Modification non autorisé";
                if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                    return "Operation Réfusé,Reglement affecté ! ";
            }
            catch (Exception)
            {
                return "Modification non autorisé";
            }
            return "";

        }
        private void txtremiseexcep_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // On an accounting database, discount edits are refused silently unless
                // autoriserupdatedbcompta allows them.
                if (mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta)
                    return;
                var messreturn = verifupdatedoc();
                if (messreturn != null && messreturn.Length > 0)
                {
                    DXMessageBox.Show(messreturn);
                    return;
                }
                // Opens the exceptional-discount editor for this invoice; on close the frame is
                // rebuilt from refreshed data.
                var myview = new editremiseexcepView(MyDataContext.Entity, MyDataContext.Entity.cfactureid, 3);
                myview.Closed += refreshallafter_Closed;
                myview.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }

        private void txtremise_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta)
                    return;
                var messreturn = verifupdatedoc();
                if (messreturn != null && messreturn.Length > 0)
                {
                    DXMessageBox.Show(messreturn);
                    return;
                }
                // The current totals, discount values and stamp duty are taken before the dialog
                // opens; they seed the discount dialog through the dictionary below.
                var z = MyDataContext.Entity.cfacturenumero;
                var initmyTotalNet = MyDataContext.Entity.totalttc;
                var initmyTotalNetht = MyDataContext.Entity.totalnetht;
                var premise = MyDataContext.Entity.remise;
                var vpremise = MyDataContext.Entity.vremise;
                var initmyTotalbrutht = MyDataContext.Entity.totalbrutht;
                decimal initmyTotalbrutNet;
                initmyTotalbrutNet = 0;
                var TIMBRE = MyDataContext.Entity.droittimbre;
                // When premise is positive, the amount before the discount is rebuilt from the sum
                // of the line totalttc values; otherwise the invoice net TTC already is that
                // amount.
                if (premise > 0)
                {
                    initmyTotalbrutNet = this.MyDataContext.Listedets.Sum(x => x.totalttc);
                }
                else
                    initmyTotalbrutNet = initmyTotalNet;
                // The stamp duty is in the net TTC but not in the line totals, so it is taken out
                // of the net: lines 1,000, net 901 and stamp 1 give a discount of 100; with no
                // global discount the discount is zero.
                var vvremise = initmyTotalbrutNet - initmyTotalNet + (premise > 0 ? TIMBRE : 0);
                var typeid = 3;
                var info = new masterremise();
                var vm = new masterremiseViewModel(info);
                // getparams receives the values under fixed string keys, so renaming a key here
                // changes what the discount view model reads. typeid is 3, matching the constant
                // given to the other child windows.
                var mydic = new Dictionary<string, object> { { "documentid", MyDataContext.Entity.cfactureid }, { "Mytitle", " Facture Vente N° : " + MyDataContext.Entity.cfacturenumero.ToString() }, { "Myinitnet", MyDataContext.Entity.totalttc }, { "Myinitbrutnet", initmyTotalbrutNet }, { "Myinithtnet", initmyTotalNetht }, { "Myinitpremise", premise }, { "Myinitvremise", vpremise }, { "Myvremisettc", vvremise }, { "typeid", typeid }, { "Myinittimbre", TIMBRE }, { "Myinitht", initmyTotalbrutht } };
                vm.getparams(mydic);
                info.DataContext = vm;
                // Closing the discount dialog rebuilds the detail frame so the new totals and line
                // values are shown.
                info.Closed += refreshallafter_Closed;
                info.ShowDialog();

            }
            catch (Exception)
            {
                return;
            }
        }


        private void linkcomplement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The complement window gets the view model, the constant 3 and the invoice id;
                // closing it only refreshes the view model.
                var myview = new complementcfacture(this.MyDataContext, 3, MyDataContext.Entity.cfactureid);
                myview.Closed += Cmpp_Closed;
                myview.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// Shared Closed handler for the margin, complement and note windows: it refreshes the view
        /// model but keeps the current detail frame.
        /// </summary>
        private void Cmpp_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
            }
            catch (Exception)
            {
                return;
            }
        }
        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Payments can only be entered on an open document. The window receives the amount
                // due, id, client, total TTC, tauxrs and the entity itself.
                if (!MyDataContext.Isedit)
                    return;
                var myview = new reglementwindow(0, MyDataContext.Entity.netapayer, MyDataContext.Entity.cfactureid, MyDataContext.Entity.clientid, MyDataContext.Entity.totalttc, MyDataContext.Entity.tauxrs, MyDataContext.Entity);
                myview.Closed += Creg_Closed;
                myview.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// Refreshes the view model after the payment window closes so the amounts due shown
        /// reflect new payments.
        /// </summary>
        private void Creg_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
            }
            catch (Exception)
            {
                return;
            }
        }
        private void linkbc_Click(object sender, RoutedEventArgs e)
        {
        }


        private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints with the "blfacture" report key; btprint2 uses "Retenue", and Ctrl+P uses
                // "cfacture".
                MyDataContext.MyPrint("blfacture");
            }
            catch (Exception)
            {
                return;
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("Retenue");
            }
            catch (Exception)
            {
                return;
            }
        }

        private void btfonction3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes "avoir" to Transfert; the conversion itself happens in the view model.
                MyDataContext.Transfert("avoir");
            }
            catch (Exception)
            {
                return;
            }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Calls Cloner with a null argument to duplicate the current document through the
                // view model.
                MyDataContext.Cloner(null);
            }
            catch (Exception)
            {
                return;
            }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.SendEmail();
            }
            catch (Exception)
            {
                return;
            }
        }

        private void bteditprod_Click(object sender, RoutedEventArgs e)
        {

        }

        private void linkbl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Linking delivery notes follows the same accounting-database rule as the discount
                // edits and needs an open document.
                if (mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta)
                    return;
                if (!MyDataContext.Isedit)
                    return;

                // The window is shown through mydbinit.Showwindow; when it closes, the view model
                // is refreshed and the frame rebuilt.
                var mypredoc = new cblfacturewindow(MyDataContext.Entity.cfactureid, MyDataContext.Entity.clientid, MyDataContext.Entity);
                mypredoc.Closed += Cblfact_Closed;
                mydbinit.Showwindow(mypredoc);
            }
            catch (Exception)
            {
                return;
            }
        }
        private void linktk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds init info keyed by the invoice id and passes it to
                // cfacturationblViewModel.Create before the ticket view opens.
                var invm = new ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = default(UnitOfWorkPolicy),
                    PrimaryKey = MyDataContext.Entity.cfactureid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                var mytitle = string.Format("cticketfacture {0}", MyDataContext.Entity.cfactureid);
                cfacturationblViewModel.Create(null, invm);
                // Opens the ticket view modally for this invoice and client; its close rebuilds
                // the detail frame through Cblfact_Closed.
                var mypredoc = new cticketfactureView(MyDataContext.Entity.cfactureid, MyDataContext.Entity.clientid, MyDataContext.Entity);
                mypredoc.Closed += Cblfact_Closed;
                mypredoc.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Closed handler for the delivery-note and ticket windows: refreshes the view model and
        /// rebuilds the frame, since those windows can change the invoice lines.
        /// </summary>
        private void Cblfact_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception)
            {
                return;
            }
        }

        private void linknote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The note window is owned by the first MetroWindow when one exists, like the
                // margin window, and refreshes the view model when it closes.
                var myview = new notedocView(this.MyDataContext, 3, MyDataContext.Entity.cfactureid);
                myview.Closed += Cmpp_Closed;
                try
                {
                    var win = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        myview.Owner = win;
                    }
                }
                catch (Exception)
                {
                }
                myview.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// Opens client details for the current invoice, only when one is open. The window is owned
        /// by the main MetroWindow when one is found.
        /// </summary>
        private void updateinfoclient()
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return;
                var myview = new infosclient(this.MyDataContext, 3, MyDataContext.Entity.cfactureid);
                myview.Closed += Wpinfoclt_Closed;
                try
                {
                    var win = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        myview.Owner = win;
                    }
                }
                catch (Exception)
                {
                }
                myview.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// After client details change, reload is called on the view model rather than myrefresh.
        /// </summary>
        private void Wpinfoclt_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.reload();
            }
            catch (Exception)
            {
                return;
            }
        }

        private void txtraison_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F12 in the raison field opens the client-details window and is marked handled so
                // the editor does not process it.
                if (Keyboard.IsKeyDown(Key.F12))
                {
                    e.Handled = true;
                    updateinfoclient();
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        private void txtraison_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The field's button opens the same client-details window as F12.
                updateinfoclient();
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
