/*
 * Hosts the editing screen for a sales credit note ("Avoir Vente") and forwards most work to the
 * cavoirViewModel passed to the constructor. The detail lines live in the framedet frame as a
 * framedetvente built from this control, the view model, type code 6 and the current entity.
 * loadframe builds that frame, and reloadframe first calls myrefresh so the new frame sees current
 * data. Keyboard shortcuts drive save, new and print, and links open modal dialogs whose Closed
 * handlers refresh the view model or rebuild the frame. Most handlers catch any exception and stop
 * there without reporting it.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views.Journal;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    public partial class cavoirwindowView : UserControl
    {
        /// <summary>
        /// View model given to the constructor; every handler except the F5 and F1 branches reads
        /// this field rather than the control's DataContext property.
        /// </summary>
        cavoirViewModel MyDataContext;
        ProgressDialog pb;

        public cavoirwindowView(cavoirViewModel MyDataContext)
        {
            try
            {
                this.InitializeComponent();
                // Assigned after InitializeComponent, so anything raised while the XAML loads
                // would still see this field as null.
                this.MyDataContext = MyDataContext;
            }
            catch (Exception ex) { }
        }



        private void btnHistorique_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A history view needs a selected client; without one the user gets a message and
                // nothing opens.
                if (MyDataContext == null || MyDataContext.Selectedclient == null)
                {
                    DXMessageBox.Show("Aucun client selectionné");
                    return;
                }

                // The page receives the client id, or 0 if none, and a title built from the client
                // name and balance, formatted with "# ##0.000" so that 1234.5 shows as "1
                // 234.500".
                var page = new ResumeClientWindow(MyDataContext?.Myclientid ?? 0, $"{MyDataContext?.Selectedclient.nom ?? "(client)"}   /// (Solde Actuel={MyDataContext?.Selectedclient.solde.ToString("# ##0.000") ?? "0"})");

                // The page is wrapped in a new maximized Window and opened through
                // mydbinit.Showwindow instead of as a dialog.
                var window = new Window { Content = page };
                window.WindowState = WindowState.Maximized;
                window.Title = "Historique Client";
                mydbinit.Showwindow(window);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// If the frame hosts a framedetvente, focus goes to its new-row entry point; otherwise the
        /// frame itself takes focus.
        /// </summary>
        private void focucednewrow()
        {
            try
            {
                var frame1 = framedet.Content as Galvalia.Views.framedetvente;
                if (frame1 != null)
                    frame1.focucednewrow();
                else
                    framedet.Focus();

            }
            catch (Exception ex) { }
        }

        void loadframe()
        {
            try
            {
                // Type code 6 is the same value passed to the complement, note and client-info
                // dialogs and sent as typeid to the discount dialog.
                framedet.Content = new Galvalia.Views.framedetvente(this, MyDataContext, 6, MyDataContext.Entity);
                focucednewrow();
            }
            catch (Exception ex) { }

        }


        void reloadframe()
        {
            try
            {
                // The view model is refreshed before the frame is replaced, so the new
                // framedetvente is built from reloaded data rather than stale values.
                MyDataContext.myrefresh();
                framedet.Content = new Galvalia.Views.framedetvente(this, MyDataContext, 6, MyDataContext.Entity);
                focucednewrow();
            }
            catch (Exception ex) { }

        }


        /// <summary>
        /// Closed handler for the discount dialog, so new totals and lines appear once it closes.
        /// </summary>
        private void refreshallafter_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Wired to KeyDown in the XAML. Enter moves focus to the next control instead of reaching
        /// the editor. Ctrl+P and F2 are swallowed only while a document is being edited, and Ctrl+P
        /// prints it. F5 saves and F1 creates a new document.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);

                    e.Handled = true;

                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // In edit mode only Ctrl+P is marked handled, for printing; other Ctrl
                    // combinations are left to the focused editor.
                    if (MyDataContext.Isedit == true)
                    {
                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            e.Handled = true;
                            MyDataContext.MyPrint("cavoir");
                        }
                    }

                }
                else if (e.Key == Key.F2)
                {
                    if (MyDataContext.Isedit == true)
                    {
                        e.Handled = true;
                    }

                }
                else if (e.Key == Key.F5)
                {
                    // F5 and F1 go through the DataContext property cast to cavoirViewModel, so
                    // they act on whatever is bound in XAML rather than on the MyDataContext
                    // field.
                    if (DataContext == null) return;
                    (DataContext as cavoirViewModel).Save();

                }
                else if (e.Key == Key.F1)
                {
                    if (DataContext == null) return;
                    (DataContext as cavoirViewModel).CreateDocument("cavoir");

                }

            }
            catch (Exception ex) { }
        }

        private long? Ancienprodid { get; set; }

        private void lookclient_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// A new document (not in edit mode) puts focus on the client lookup, while an existing one
        /// loads the detail frame at once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MyDataContext.Isedit)
                    lookclient.Focus();
                else
                    loadframe();
                if (mydbinit.modestock > 0)
                {
                    // Read without change tracking and ordered by typestockid, so FirstOrDefault
                    // gives the lowest-id stock type for stkd and LastOrDefault the highest for
                    // stkn; with a single row both labels show the same text.
                    var getstock = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);
                    if (getstock.Any())
                    {
                        stkd.Content = getstock.FirstOrDefault()?.libelle;
                        stkn.Content = getstock.LastOrDefault()?.libelle;
                    }
                }
            }
            catch (Exception ex) { }
        }

        private void PART_code_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }




        /// <summary>
        /// Clicking this button only rebuilds the detail frame through loadframe.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                loadframe();
            }
            catch (Exception ex) { }
        }

        private void txtmarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the "showinfoachat" right the click does nothing and shows no message.
                if (!mydbinit.verifdroitbyname("showinfoachat")) return;
                infosmarge cmpp = new infosmarge(MyDataContext.Entity);
                cmpp.Closed += Cmpp_Closed;
                try
                {
                    // The first open MetroWindow becomes the owner; this lookup sits in its own
                    // try so a failure here still lets the dialog open unowned.
                    var mainWindow = Application.Current.Windows
                       .OfType<MahApps.Metro.Controls.MetroWindow>()
                       .FirstOrDefault();
                    if (mainWindow != null)
                        cmpp.Owner = mainWindow;
                }
                catch { }
                cmpp.ShowDialog();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Returns an empty string when adding is allowed, otherwise the message to show. It
        /// refuses when no document is being edited, or when the user's notupdatedocregle flag is
        /// set and the document has both acompte above 0 and totalqte above 0.
        /// </summary>
        string verifaddindoc()
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return "Document Vide";
                else
                    if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                    return "Operation Réfusé,Reglement affecté ! ";
            }
            catch (Exception ex) { return "Ajout non autorisé"; }
            return "";
        }
        /// <summary>
        /// Same contract as verifaddindoc, plus the "updatedocvente" right. For example, with the
        /// flag set, acompte 50 and totalqte 3 the result is the refusal message, and with acompte
        /// 0 it is "". Any exception also yields a refusal.
        /// </summary>
        string verifupdatedoc()
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return "Document Vide";
                else
                if (!mydbinit.verifdroitbyname("updatedocvente")) return "Modification non autorisé";
                if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                    return "Operation Réfusé,Reglement affecté ! ";
            }
            catch (Exception ex) { return "Modification non autorisé"; }
            return "";

        }
        private void txtremise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On an accounting database without autoriserupdatedbcompta the click exits
                // silently before any rights message.
                if (mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta) return;
                var indocc = verifupdatedoc();
                if (indocc != null && indocc.Length > 0)
                {
                    DXMessageBox.Show(indocc);
                    return;

                }
                long indocnum = MyDataContext.Entity.cavoirnumero;
                decimal totalttce = MyDataContext.Entity.totalttc;
                decimal totalht = MyDataContext.Entity.totalnetht;
                decimal remiseentete = MyDataContext.Entity.remise;
                decimal vremiseenteete = MyDataContext.Entity.vremise;
                var totalhtbrut = MyDataContext.Entity.totalbrutht;
                decimal totalttcbrut = default;
                decimal droittimbre = MyDataContext.Entity.droittimbre;
                // With a header discount the gross total is the sum of the detail lines' totalttc;
                // otherwise it is the document total itself.
                if (remiseentete > 0)
                {
                    totalttcbrut = MyDataContext.Listedets.Sum(x => x.totalttc);
                }
                else
                {
                    totalttcbrut = totalttce;
                }
                // With line totals of 1000, totalttc 950 and droittimbre 10 this gives 1000 - 950
                // - 10 = 40; without a header discount it is 0.
                decimal vremiseennetto = remiseentete > 0 ? totalttcbrut - totalttce - droittimbre : 0;
                int doctype = 6;
                masterremise mstr = new masterremise();
                var mvm = new masterremiseViewModel(mstr);
                // These keys are what masterremiseViewModel.getparams receives; the dialog opens
                // with the document's current net, gross, HT, discount and stamp values.
                var param = new Dictionary<string, object>();
                param.Add("documentid", MyDataContext.Entity.cavoirid);
                param.Add("Mytitle", " Avoir Vente N° : " + MyDataContext.Entity.cavoirnumero.ToString());
                param.Add("Myinitnet", MyDataContext.Entity.totalttc);
                param.Add("Myinitbrutnet", totalttcbrut);
                param.Add("Myinithtnet", totalht);
                param.Add("Myinitpremise", remiseentete);
                param.Add("Myinitvremise", vremiseenteete);
                param.Add("Myvremisettc", vremiseennetto);
                param.Add("typeid", doctype);
                param.Add("Myinittimbre", droittimbre);
                param.Add("Myinitht", totalhtbrut);
                mvm.getparams(param);
                mstr.DataContext = mvm;
                // Closing the discount dialog runs reloadframe, which refreshes the view model and
                // rebuilds the detail lines.
                mstr.Closed += refreshallafter_Closed;
                mstr.ShowDialog();
            }
            catch { }
        }




        private void linkcomplement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                complementcfacture complem = new complementcfacture(MyDataContext, 6, MyDataContext.Entity.cavoirid);
                complem.Closed += Cmpp_Closed;
                complem.ShowDialog();
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Shared Closed handler for the margin, complement and note dialogs; it refreshes the view
        /// model without rebuilding the detail frame.
        /// </summary>
        private void Cmpp_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
            }
            catch (Exception ex) { }
        }



        private void linkjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The journal is scoped to the "cavoirs" header table, its "detcavoirs" detail
                // table and this document's cavoirid as a string key.
                new journaltransactionbytableView { tablename = "cavoirs", detailname = "detcavoirs", keyid = MyDataContext.Entity.cavoirid.ToString(), Title = " Journal Transaction Avoir N° " + MyDataContext.Entity.cavoirnumero.ToString() }.ShowDialog();

            }
            catch (Exception ex) { }
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Isedit == false)
                    return;
            }
            catch (Exception ex) { }
        }

        private void Creg_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
            }
            catch (Exception ex) { }
        }



        private void linkbc_Click(object sender, RoutedEventArgs e)
        {

        }

        private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
        {

        }



        /// <summary>
        /// Prints with the "nv" argument, whereas Ctrl+P in edit mode prints with "cavoir".
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("nv");
            }
            catch (Exception ex) { }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.Cloner(null);
            }
            catch (Exception ex) { }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.SendEmail();
            }
            catch (Exception ex) { }
        }

        private void bteditprod_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the detail frame after refreshing, as refreshallafter_Closed does.
        /// </summary>
        private void Cblfact_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex) { }

        }
        private void linknote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                notedocView ndecint = new notedocView(MyDataContext, 6, MyDataContext.Entity.cavoirid);
                ndecint.Closed += Cmpp_Closed;
                try
                {
                    var mainWindow = Application.Current.Windows
                       .OfType<MahApps.Metro.Controls.MetroWindow>()
                       .FirstOrDefault();
                    if (mainWindow != null)
                        ndecint.Owner = mainWindow;
                }
                catch { }

                ndecint.ShowDialog();
            }
            catch (Exception ex) { }

        }
        /// <summary>
        /// Opens the client-info dialog only while a document is being edited; on close
        /// Wpinfoclt_Closed calls reload rather than myrefresh.
        /// </summary>
        void updateinfoclient()
        {
            try
            {
                if (MyDataContext.Isedit == false)
                    return;
                infosclient infosclient = new infosclient(MyDataContext, 6, MyDataContext.Entity.cavoirid);
                infosclient.Closed += Wpinfoclt_Closed;
                try
                {
                    var mainWindow = Application.Current.Windows
                       .OfType<MahApps.Metro.Controls.MetroWindow>()
                       .FirstOrDefault();
                    if (mainWindow != null)
                        infosclient.Owner = mainWindow;
                }
                catch { }
                infosclient.ShowDialog();
            }
            catch (Exception ex) { }
        }

        private void Wpinfoclt_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.reload();
            }
            catch { }
        }

        private void txtraison_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Checks the live key state, so F12 pressed in the client name field opens the
                // same dialog as the field's button.
                if (Keyboard.IsKeyDown(Key.F12))
                {
                    e.Handled = true;
                    updateinfoclient();
                }
            }
            catch { }

        }

        private void txtraison_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                updateinfoclient();
            }
            catch { }
        }
    }
}
