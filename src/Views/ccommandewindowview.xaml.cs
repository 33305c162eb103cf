/*
 * Code-behind for a WPF order-editing view built on DevExpress controls. It keeps the
 * ccommandeViewModel handed to its constructor and hosts a framedetvente detail grid inside the
 * framedet content control. It opens modal windows for client history, margin info, discount,
 * payment, complement, notes, journal, work file and client info, and refreshes the view model
 * when they close. Keyboard shortcuts map to focus movement, saving, document creation and
 * printing. Most handlers wrap their body in a try/catch that discards the exception, so a failure
 * leaves the view as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using Galvalia.Model;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using System.Windows.Media.Animation;
using System.Data;
using Microsoft.EntityFrameworkCore;
using System.Windows.Interop;
using Galvalia.Views.Journal;
using System.IO;
using MahApps.Metro.Controls;

namespace Galvalia.Views {
    /// <summary>
    /// Interaction logic for ccommandewindowView.xaml
    /// </summary>
    public partial class ccommandewindowView : System.Windows.Controls.UserControl {

        /// <summary>
        /// The view model passed to the constructor; nearly every handler reads this field rather
        /// than DataContext, which the constructor does not set.
        /// </summary>
        private ccommandeViewModel MyDataContext;
        private System.Windows.Window wdd;
        private List<LayoutItem> layoutItems = new List<LayoutItem>();
        private bool isgridloaded = false;
        private bool istextboxcreate;
        /// <summary>
        /// If InitializeComponent throws, the exception is swallowed and MyDataContext stays
        /// unassigned.
        /// </summary>
        public ccommandewindowView(ccommandeViewModel MyDataContext) {
            try {
                InitializeComponent();
                this.MyDataContext = MyDataContext;
            } catch (Exception ex) {
            }
        }

        private void btnHistorique_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                // Opening the history requires a selected client; otherwise a message is shown and
                // nothing opens.
                if (MyDataContext == null || MyDataContext.Selectedclient == null) {
                    DXMessageBox.Show("Aucun client selectionné");
                    return;
                }
                // The title carries the client name and its balance with three decimals and a
                // literal space before the last three integer digits, e.g. 1234.5 is shown as "1
                // 234.500" where the culture uses a dot. A missing client id is passed as 0.
                ResumeClientWindow uc = new ResumeClientWindow(MyDataContext?.Myclientid ?? 0, string.Format("{0}   /// (Solde Actuel={1})", MyDataContext?.Selectedclient.nom ?? "(client)", MyDataContext?.Selectedclient.solde.ToString("# ##0.000") ?? "0"));
                System.Windows.Window win = new System.Windows.Window() { Content = uc, WindowState = System.Windows.WindowState.Maximized };
                win.Title = "Historique Client";
                mydbinit.Showwindow(win);
            } catch { }
        }
        /// <summary>
        /// Returns an empty string when the document may be edited, otherwise a French refusal
        /// message; callers treat any non-empty result as a refusal.
        /// </summary>
        private string verifupdatedoc() {
            try {
                // Checks run in order: the document must be saved, not transferred, and the user
                // must hold the "updatedocvente" right.
                if (!MyDataContext.Isedit) return "Document Vide";
                if (MyDataContext.Entity.transfere) return "Document transferé";
                if (MyDataContext.Entity.transfere) return "Modification impossible ,ligne bl facturé";
                if (!mydbinit.verifdroitbyname("updatedocvente")) {
                    return "Modification non autorisé";
                }
                // Users flagged with notupdatedocregle cannot edit a document with a payment on
                // account, e.g. acompte 50 and totalqte 3 gives a refusal.
                if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0) {
                    return "Operation Réfusé,Reglement affecté ! ";
                }
            } catch (Exception) {
                return "Modification non autorisé";
            }
            return "";
        }
        private long? Ancienprodid { get; set; }
        /// <summary>
        /// Moves focus to the detail grid's new-row line when the frame is loaded; otherwise it
        /// only focuses the empty host control.
        /// </summary>
        private void focucednewrow() {
            try {
                var frame = this.framedet.Content as framedetvente;
                if (frame != null) {
                    frame.focucednewrow();
                } else {
                    framedet.Focus();
                }
            } catch (Exception ex) {
            }
        }
        /// <summary>
        /// PreviewKeyDown tunnels, so marking a key handled here keeps it from reaching the focused
        /// control.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e) {
            try {
                // Enter acts like Tab, moving focus to the next element. It is handled even when
                // no UIElement has focus, so no control ever receives Enter.
                if (e.Key == Key.Enter) {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null) {
                        keyboardFocus.MoveFocus(request);
                    }
                    e.Handled = true;
                } else {
                    // On a saved document only Ctrl+P is consumed here, printing with the "0"
                    // state; other Ctrl combinations are left to the focused control.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                        if (MyDataContext.Isedit) {
                            if (Keyboard.IsKeyDown(Key.P)) {
                                e.Handled = true;
                                MyDataContext.MyPrint("0");
                            }
                        }
                    } else if (e.Key == Key.F2) {
                        // F2 is consumed only on a saved document, where it prints the "ccommande"
                        // state.
                        if (MyDataContext.Isedit) {
                            e.Handled = true;
                            if (Keyboard.IsKeyDown(Key.F2)) {
                                MyDataContext.MyPrint("ccommande");
                            }
                        }
                    } else if (e.Key == Key.F5) {
                        // F5, F1 and F3 go through DataContext cast to ccommandeViewModel instead
                        // of the MyDataContext field; any failure of that call is caught below.
                        if (this.DataContext == null) return;
                        (this.DataContext as ccommandeViewModel).Save();
                    } else if (e.Key == Key.F1) {
                        if (this.DataContext == null) return;
                        (this.DataContext as ccommandeViewModel).CreateDocument("ccommande");
                    } else if (e.Key == Key.F2) {
                        if (this.DataContext == null) return;
                        (this.DataContext as ccommandeViewModel).MyPrint("etat_bl");
                    } else if (e.Key == Key.F3) {
                        if (this.DataContext == null) return;
                        ((this.DataContext) as ccommandeViewModel).MyPrint("etat_ticket");
                    }
                }


            } catch (Exception) {
            }
        }
        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e) {
        }



        /// <summary>
        /// New documents start on the client lookup; saved ones get their detail frame built
        /// immediately.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (!MyDataContext.Isedit) {
                    lookclient.Focus();
                } else {
                    loadframe();
                }
                // With stock mode on, the two labels show the libelle of the lowest and highest
                // typestockid, e.g. types 1, 2 and 3 give the labels of 1 and 3. A single type
                // fills both labels with the same text.
                if (mydbinit.modestock > 0) {
                    // AsNoTracking keeps these read-only lookups out of the context's change
                    // tracker.
                    var query = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);
                    if (query.Any()) {
                        stkd.Content = query.FirstOrDefault().libelle;
                        stkn.Content = query.LastOrDefault().libelle;
                    }
                }
            } catch (Exception ex) {
            }
        }


        private void Lddecor_Loaded(object sender, RoutedEventArgs e) {
            try {

                // Gives keyboard focus to the detail host once the layout is loaded.
                framedet.Focus();
            } catch (Exception ex) {
            }
        }


        private void PART_code_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e) {
        }
        private void Button_Click_1(object sender, RoutedEventArgs e) {
        }

        private void mybuttonadd_Click(object sender, RoutedEventArgs e) {
        }

        private void mybuttonadd_GotFocus(object sender, RoutedEventArgs e) {
        }

        private void mybuttonadd_LostFocus(object sender, RoutedEventArgs e) {
        }

        private void gridview_InitNewRow(object sender, InitNewRowEventArgs e) {
        }




        private void buttonsave_Click(object sender, RoutedEventArgs e) {
            try {

                // This handler only rebuilds the detail frame from the current view model,
                // replacing any frame already shown.
                loadframe();
            } catch (Exception ex) {
            }
        }

        private void Cc_Closed(object sender, EventArgs e) {
        }



        private void txtmarge_Click(object sender, RoutedEventArgs e) {
            try {
                // Users without the "showinfoachat" right get no window and no message.
                if (!mydbinit.verifdroitbyname("showinfoachat")) return;
                var wpinfos = new infosmarge(MyDataContext.Entity);
                wpinfos.Closed += Cmpp_Closed;
                try {
                    // The dialog is owned by the first open MetroWindow when one exists; failing
                    // to find one still lets it open unowned.
                    var parent = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (parent != null) wpinfos.Owner = parent;
                } catch (Exception ex) {

                }

                // Closing runs Cmpp_Closed, which refreshes the view model.
                wpinfos.ShowDialog();
            } catch (Exception) {
            }
        }

        private void txtremise_Click(object sender, RoutedEventArgs e) {
            try {
                // Discounts can only be applied when verifupdatedoc allows editing the document.
                string msg = verifupdatedoc();
                if (msg != null && msg.Length > 0) {
                    DXMessageBox.Show(msg);
                    return;
                }
                long mynumero = MyDataContext.Entity.ccommandenumero;
                decimal Myinitnet = MyDataContext.Entity.totalttc;
                decimal Myinithtnet = MyDataContext.Entity.totalnetht;
                decimal Myinitpremise = MyDataContext.Entity.remise;
                decimal Myinitvremise = MyDataContext.Entity.vremise;
                decimal Myinitbrutht = MyDataContext.Entity.totalbrutht;
                decimal Myinitbrutnet = 0;
                decimal Myinittimbre = 0;
                // With a percentage discount the gross TTC is rebuilt from the line totals;
                // without one the current TTC is taken as gross.
                if (Myinitpremise > 0) {
                    Myinitbrutnet = MyDataContext.Listedets.Sum(x => x.totalttc);
                } else {
                    Myinitbrutnet = Myinitnet;
                }
                // The TTC discount amount is gross minus net minus stamp, and the stamp is always
                // 0 here. Example: lines sum to 120, totalttc 108, remise 10, giving 12; with
                // remise 0 it is 0.
                decimal Myvremisettc = (Myinitbrutnet - Myinitnet) - Myinittimbre;
                int typeid = 1;
                var remise = new masterremise();
                var remiseview = new masterremiseViewModel(remise);
                // The discount window reads these values by key name, so the keys must match what
                // getparams expects.
                remiseview.getparams(new Dictionary<string, object> {
                    { "documentid",MyDataContext.Entity.ccommandeid },
                    { "Mytitle"," Commande N° : "+ MyDataContext.Entity.ccommandenumero.ToString() },
                  { "Myinitnet", MyDataContext.Entity.totalttc },
                  { "Myinitbrutnet",Myinitbrutnet },
                    { "Myinithtnet",Myinithtnet },
                     { "Myinitpremise",Myinitpremise },
                      { "Myinitvremise",Myinitvremise },
                      { "Myvremisettc",Myvremisettc },
                      { "typeid",typeid },
                      { "Myinittimbre",Myinittimbre },
                      { "Myinitht",Myinitbrutht },
                });
                remise.DataContext = remiseview;
                // After the discount window closes, the view model is refreshed and the detail
                // frame rebuilt so new totals and lines appear.
                remise.Closed += refreshallafter_Closed;
                remise.ShowDialog();
            } catch (Exception ex) {
            }
        }
        private void loadframe() {
            try {
                // Each call creates a new frame bound to this view, the view model and the current
                // entity, and discards the previous one.
                var frame = new framedetvente(this, MyDataContext, 1, MyDataContext.Entity);
                this.framedet.Content = frame;
                focucednewrow();
            } catch (Exception ex) {
            }
        }
        private void reloadframe() {
            try {
                // Refreshing first makes the rebuilt frame read the reloaded entity rather than
                // stale data.
                MyDataContext.myrefresh();
                var frame = new framedetvente(this, MyDataContext, 1, MyDataContext.Entity);
                this.framedet.Content = frame;
                focucednewrow();
            } catch (Exception ex) {
            }
        }
        private void refreshallafter_Closed(object sender, EventArgs e) {
            try {
                reloadframe();
            } catch (Exception ex) {
            }
        }

        private void linkdv_Click(object sender, RoutedEventArgs e) {
        }

        private void linkpiecejoint_Click(object sender, RoutedEventArgs e) {
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e) {
            try {

                // Payments can only be recorded on a saved document.
                if (!this.MyDataContext.Isedit) return;
                reglementwindow win = new reglementwindow(3, MyDataContext.Entity.netapayer, this.MyDataContext.Entity.ccommandeid, this.MyDataContext.Entity.clientid, this.MyDataContext.Entity.totalttc, 0, this.MyDataContext.Entity);
                // Closing the payment window refreshes the view model but does not rebuild the
                // detail frame.
                win.Closed += Creg_Closed;

                win.ShowDialog();
            } catch (Exception ex) {
            }
        }

        private void Creg_Closed(object sender, EventArgs e) {
            try {
                MyDataContext.myrefresh();
            } catch (Exception ex) {
            }
        }

        private void linkcomplement_Click(object sender, RoutedEventArgs e) {
            try {
                complementcfacture win = new complementcfacture(MyDataContext, 1, MyDataContext.Entity.ccommandeid);
                win.Closed += Cmpp_Closed;
                win.ShowDialog();
            } catch (Exception ex) {
            }
        }

        /// <summary>
        /// Shared close handler for the margin, complement and note windows; it refreshes the view
        /// model only.
        /// </summary>
        private void Cmpp_Closed(object sender, EventArgs e) {
            try {
                MyDataContext.myrefresh();

            } catch (Exception ex) {
            }
        }

        private void linkjournal_Click(object sender, RoutedEventArgs e) {
            try {
                // The journal is filtered on the "ccommandes" table and "detccs" detail rows,
                // keyed by the order id as a string.
                journaltransactionbytableView wjr = new journaltransactionbytableView() {
                    tablename = "ccommandes",
                    detailname = "detccs",
                    keyid = MyDataContext.Entity.ccommandeid.ToString(),
                    Title = " Journal Transaction Commande N° " + MyDataContext.Entity.ccommandenumero.ToString()
                };
                wjr.ShowDialog();

            } catch (Exception ex) {
            }
        }

        private void Wdd_Closed(object sender, EventArgs e) {
            try {
                // Reloads the view model's product data when a window using this handler closes.
                MyDataContext.remplirproduit();
            } catch (Exception ex) {
            }
        }

        private void btdossiertravail_Click(object sender, RoutedEventArgs e) {
            try {
                try {
                    Detailvente currentitem = null;
                    // Works on the row currently selected in the hosted detail grid; with no frame
                    // or no selected row nothing opens.
                    var frame = this.framedet.Content as Galvalia.Views.framedetvente;
                    if (frame != null) {
                        currentitem = frame.griddet.CurrentItem as Detailvente;
                    }

                    if (currentitem == null) return;
                    var p = currentitem;
                    // A row without an id throws here, and the exception is caught below, so only
                    // saved lines can have a work file.
                    var detccid = p.id.Value;
                    // At most one work file is expected per order line; when none exists a new one
                    // is created, otherwise the existing one is opened by its key.
                    var doctrv = MyDataContext.mycontext.dossiertravails.Where(x => x.detccid == detccid).FirstOrDefault();
                    if (doctrv == null) {
                        var initinfo = new ViewModelInitInfo() {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.RegisterAsCurrent,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false
                        };
                        var modelviewid = "dossiertravail";
                        // A new work file view model gets the line id, so the record it creates is
                        // tied to this order line.
                        var ss = dossiertravailViewModel.Create(null, initinfo, modelviewid, detccid);
                        ss.ParentViewModel = this;

                        // Order header data is reread without tracking so it reflects the stored
                        // order; a missing order or client throws and is caught.
                        var commandeinfo = ccommande.GetcommandeInfo(MyDataContext.mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == MyDataContext.Entity.ccommandeid)).FirstOrDefault();
                        var clt = MyDataContext.mycontext.clients.Where(x => x.clientid == commandeinfo.clientid).FirstOrDefault();
                        ss.Mynumero = commandeinfo.ccommandenumero.ToString();
                        ss.MyProduit = p.libelle;
                        // The product text joins name and description with a space, e.g. "A" and
                        // "B" give "A B"; an empty description leaves the name alone.
                        if (!string.IsNullOrEmpty(p.description)) {
                            ss.MyProduit = p.libelle + " " + p.description;
                        }
                        ss.Myqte = p.qte;
                        ss.Mydate = commandeinfo.ccommandedate;
                        ss.Myclient = clt.nom;
                        ss.Myclienttel = clt.tel;
                        ss.Mydateprevu = commandeinfo.datelivraison;

                        if (commandeinfo.employee != null) {
                            ss.Myemployee = commandeinfo.employee.name;
                        }
                        ss.Mydescription = currentitem.descriptiontechnique;
                        if (commandeinfo.modelivraison != null) {
                            ss.Mymoyen = commandeinfo.modelivraison.libelle;
                        }
                        var uc = new dossiertravailView() { DataContext = ss };
                        uc.ShowDialog();
                    } else {
                        var initinfo = new ViewModelInitInfo() {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.RegisterAsCurrent,
                            PrimaryKey = doctrv.dossiertravailid,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false
                        };
                        // The view model id includes the work file key so each existing record
                        // gets its own id.
                        var modelviewid = $"dossiertravail {doctrv.dossiertravailid}";
                        var ss = dossiertravailViewModel.Create(null, initinfo, modelviewid);
                        ss.ParentViewModel = this;
                        // The same header fields are filled as for a new file, so an opened file
                        // shows current order and client data, not what was stored when it was
                        // created.
                        var commandeinfo = ccommande.GetcommandeInfo(MyDataContext.mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == MyDataContext.Entity.ccommandeid)).FirstOrDefault();
                        var clt = MyDataContext.mycontext.clients.Where(x => x.clientid == commandeinfo.clientid).FirstOrDefault();
                        ss.Mynumero = commandeinfo.ccommandenumero.ToString();
                        ss.MyProduit = p.libelle;
                        if (!string.IsNullOrEmpty(p.description)) {
                            ss.MyProduit = p.libelle + " " + p.description;
                        }
                        ss.Myqte = p.qte;
                        ss.Mydate = commandeinfo.ccommandedate;
                        ss.Myclient = clt.nom;
                        ss.Myclienttel = clt.tel;
                        ss.Mydateprevu = commandeinfo.datelivraison;
                        ss.Mydescription = currentitem.descriptiontechnique;
                        if (commandeinfo.employee != null) {
                            ss.Myemployee = commandeinfo.employee.name;
                        }
                        if (commandeinfo.modelivraison != null) {
                            ss.Mymoyen = commandeinfo.modelivraison.libelle;
                        }
                        var uc = new dossiertravailView() { DataContext = ss };
                        uc.ShowDialog();

                    }
                } catch (Exception ex) {
                }
            } catch (Exception ex) {
            }
        }

        private void btfonction0_Click(object sender, RoutedEventArgs e) {
            try {
                // Creates a "sortie" document from the current order through the view model.
                MyDataContext.CreateDocument("sortie");
            } catch (Exception ex) {
            }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e) {
            try {
                MyDataContext.Cloner(null);
            } catch (Exception ex) {
            }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e) {
            try {
                MyDataContext.SendEmail();
            } catch (Exception ex) {
            }
        }

        private void btfonction3_Click(object sender, RoutedEventArgs e) {
            try {
                MyDataContext.Updateprix();
            } catch (Exception ex) {
            }
        }
        private void btfonction4_Click(object sender, RoutedEventArgs e) {
            try {

                // The frame is rebuilt in the finally block, so the grid is reloaded even when the
                // discount update throws.
                MyDataContext.Updateremise();
                
            } catch (Exception ex) {
            } finally {
                try {
                    reloadframe();
                } catch (Exception ex) {

                }
            }

        }

        private void bttransfert1_Click(object sender, RoutedEventArgs e) {
            try {
                // Transfers the order into a "bl" document; bttransfert2 does the same for
                // "facture".
                MyDataContext.Transfert("bl");
            } catch (Exception ex) {
            }
        }

        private void bttransfert2_Click(object sender, RoutedEventArgs e) {
            try {
                MyDataContext.Transfert("facture");
            } catch (Exception ex) {
            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e) {
            try {
                // Prints the "ccommande_sansprix" state; btprint2 prints "proforma".
                MyDataContext.MyPrint("ccommande_sansprix");
            } catch (Exception ex) {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e) {
            try {
                MyDataContext.MyPrint("proforma");
            } catch (Exception ex) {
            }
        }

        private string Mylastdate { get; set; }
        private decimal Mylastventeht { get; set; }



        private void Me_Closed(object sender, EventArgs e) {
            try {
                // The entity is refreshed before the detail lines are refilled, so the grid is
                // filled from reloaded data.
                MyDataContext.myrefresh();
                MyDataContext.remplirgriddet();
            } catch (Exception ex) {
            }
        }

        private void linknote_Click(object sender, RoutedEventArgs e) {
            try {
                // Notes are bound to this order's id; closing the window refreshes the view model
                // through Cmpp_Closed.
                notedocView win = new notedocView(MyDataContext, 1, MyDataContext.Entity.ccommandeid);
                win.Closed += Cmpp_Closed;
                try {
                    var parent = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (parent != null) win.Owner = parent;
                } catch (Exception ex) {

                }
                win.ShowDialog();
            } catch (Exception ex) {
            }
        }

        private void updateinfoclient() {
            try {
                // Client details can only be edited on a saved document.
                if (!MyDataContext.Isedit) return;
                infosclient win = new infosclient(MyDataContext, 1, MyDataContext.Entity.ccommandeid);
                win.Closed += Wpinfoclt_Closed;
                try {
                    var parent = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (parent != null) win.Owner = parent;
                } catch (Exception ex) {

                }
                win.ShowDialog();
            } catch (Exception ex) {
            }
        }

        private void Wpinfoclt_Closed(object sender, EventArgs e) {
            try {
                // Calls reload rather than myrefresh after the client window closes.
                MyDataContext.reload();
            } catch (Exception ex) {
            }
        }

        private void txtraison_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            try {
                // F12 in the client name box opens the client info window and is consumed so the
                // box does not process it.
                if (Keyboard.IsKeyDown(Key.F12)) {
                    e.Handled = true;
                    updateinfoclient();
                }
            } catch (Exception ex) {
            }
        }

        private void txtraison_Button_Click(object sender, RoutedEventArgs e) {
            try {
                // The button beside the client name opens the same window as F12.
                updateinfoclient();
            } catch (Exception ex) {

            }
        }
    }
}
