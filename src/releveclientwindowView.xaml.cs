/*
 * Backs a WPF window that shows one client's statement and lets the user pick a client and record
 * a payment. The window is its own DataContext, so XAML bindings read its properties, and the
 * notifying setters of Selectedclient, Detreleves and mycontext push changes to the view. The
 * constructor, the search dialog, the payment dialog and the refresh button each end by passing
 * Selectedclient to Remplir_releve. A single Entity Framework context, created lazily, is shared
 * by every lookup. That includes getdocreglement, which turns a payment and its detail rows into a
 * multi-line text naming the documents it settles, and getTypeFacture, which labels an invoice
 * type.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using TextBox = System.Windows.Controls.TextBox;

namespace Galvalia
{
    public partial class releveclientwindowView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext. It stays null until the getter first runs; after that,
        /// every query in this window goes through the same context instance unless the setter
        /// replaces it.
        /// </summary>
        private departmentContext _context;

        protected departmentContext mycontext
        {
            get
            {
                // The null-coalescing assignment creates the context on first access only, so
                // queries here that omit AsNoTracking leave their entities tracked by this
                // long-lived instance.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                // Raising the notification lets any binding on mycontext pick up the replacement
                // instance.
                this.RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. Callers pass the property name
        /// as a literal string, so renaming a property means updating that string too.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// cltinit is optional. With a client the statement is filled at once; without one the
        /// window opens empty until Search sets Selectedclient. Any exception, including one from
        /// InitializeComponent, is shown in a message box instead of propagating, so the
        /// constructor still completes with whatever was set before the failure.
        /// </summary>
        public releveclientwindowView(client? cltinit = null)
        {
            try
            {
                InitializeComponent();

                // Using the window itself as DataContext lets XAML bind directly to
                // Selectedclient, Detreleves and the total properties.
                this.DataContext = this;
                combomode.SelectedIndex = mydbinit.modereleve;
                // Comparing with == true means any other value hides the button. Hidden keeps the
                // button's layout space, unlike Collapsed.
                btaffectretenue.Visibility = mydbinit.isroot == true ? Visibility.Visible : Visibility.Hidden;

                if (cltinit != null)
                {
                    // Assigning through the property copies solde and echeance into Mysolde and
                    // Myecheance before the statement is filled.
                    this.Selectedclient = cltinit;
                    Remplir_releve(this.Selectedclient);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Regler()
        {
            try
            {
                // Without a selected client there is no id to pass, so the command does nothing.
                if (Selectedclient == null) return;

                // The payment window is modal, so the statement is refreshed in Document_Closed only
                // after the payment window is closed.
                creglementwindow frm = new creglementwindow(null);
                frm.Title = "Nouveau Reglement Client";
                // Closed is subscribed before ShowDialog because ShowDialog blocks until the
                // dialog closes, and the handler must already be attached by then.
                frm.Closed += Document_Closed;
                // Myclientid is set before the dialog is shown, so the value is in place before
                // ShowDialog blocks.
                frm.Myclientid = Selectedclient.clientid;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }

        [Command]
        public void Search()
        {
            try
            {
                // The search window receives this window, so it can set Selectedclient.
                // Clientshow_Closed then refreshes only if a client is selected.
                clientshowView frm = new clientshowView(this);
                frm.Closed += Clientshow_Closed;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Runs after the search dialog closes; if no client was chosen, the current statement is
        /// left as it is. Exceptions are swallowed silently here, whereas the commands show them in
        /// a message box.
        /// </summary>
        private void Clientshow_Closed(object? sender, EventArgs e)
        {
            try
            {
                if (Selectedclient != null)
                {
                    Remplir_releve(this.Selectedclient);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refreshes after the payment dialog closes. Regler opens that dialog only when a client
        /// is selected, so Selectedclient is normally set here; any exception from the refresh is
        /// ignored.
        /// </summary>
        private void Document_Closed(object? sender, EventArgs e)
        {
            try
            {
                Remplir_releve(this.Selectedclient);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Manual refresh for the current client. There is no null check, so with no client
        /// Remplir_releve receives null, and any exception it throws is ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Remplir_releve(this.Selectedclient);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// These auto-properties raise no PropertyChanged when set, so a binding sees a new value
        /// only if a notification for that name is raised separately, as Selectedclient's setter
        /// does for Mysolde and Myecheance.
        /// </summary>
        public decimal Mytotalsolde { get; set; }
        public decimal Mytotalecheance { get; set; }
        public decimal Myecheance { get; set; }
        public decimal Mysolde { get; set; }

        public decimal Mytotalnaffect { get; set; }

        /// <summary>
        /// These are nullable, so an unset period bound can be told apart from an actual date.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual string Mytitle { get; set; }
        public virtual decimal Mysoldedepart { get; set; }
        public virtual decimal Mysoldefinal { get; set; }
        public virtual decimal Mytotalfacture { get; set; }
        public virtual decimal Mytotalbl { get; set; }
        public virtual decimal Mytotalretour { get; set; }
        public virtual decimal Mytotalreglement { get; set; }
        public virtual decimal Mytotalavoir { get; set; }
        public decimal Mytotalrestefacture { get; set; }
        public decimal Mytotalrestebl { get; set; }
        public decimal Mytotalrestebr { get; set; }
        public decimal Mytotalresteavoir { get; set; }

        private client selectedclient;
        public client Selectedclient
        {
            get
            {
                return selectedclient;
            }
            set
            {
                // Assigning the same client returns early, so neither the balances are copied nor
                // any notification is raised.
                if (selectedclient == value) return;
                selectedclient = value;
                if (selectedclient != null)
                {
                    // The balances are copied once. Later changes to the client's solde or
                    // echeance do not reach Mysolde or Myecheance until a client is assigned
                    // again.
                    Mysolde = selectedclient.solde;
                    Myecheance = selectedclient.echeance;
                }
                else
                {
                    // Clearing the client resets both balances to zero, so the view does not keep
                    // showing the previous client's figures.
                    Mysolde = 0;
                    Myecheance = 0;
                    this.RaisePropertyChanged("Myecheance");
                }

                this.RaisePropertyChanged("Mysolde");
                this.RaisePropertyChanged("Selectedclient");
            }
        }

        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private System.Collections.ObjectModel.ObservableCollection<detreleveclient> _detreleves;
        /// <summary>
        /// The setter raises Detreleves so that a grid bound to it rebinds when a whole new
        /// collection is assigned. Additions and removals inside the collection are reported by
        /// ObservableCollection itself.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<detreleveclient> Detreleves
        {
            get
            {
                try
                {
                    return _detreleves;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _detreleves = value;
                this.RaisePropertyChanged("Detreleves");
            }
        }
        /// <summary>
        /// Returns null for a null id, and an empty string when no type matches or the query
        /// throws. Otherwise it returns the type's libelle in parentheses, so a libelle X gives
        /// "(X)".
        /// </summary>
        private string getTypeFacture(int? typeid)
        {
            string r = "";
            if(typeid == null) return null;
            try
            {
                var vt = mycontext.typefactures.Where(x => x.typefactureid == typeid).FirstOrDefault();
                if (vt != null)
                {
                    r ="("+vt.libelle + ")";
                }
            }
            catch (Exception)
            {
            }
            return r;

        }
        /// <summary>
        /// Builds the description of what payment creg settles by dispatching on creg.typeid. Codes
        /// 0 to 3 handle a payment tied to one document when documentid is non-zero and read its
        /// detail rows otherwise; 99 lists avoirs and 98 lists BRs from detail rows; any other code
        /// returns an empty string. The det argument is replaced by a fresh query in each branch
        /// that reads details. Because the catch falls through to return r, a failed lookup returns
        /// the text built so far.
        /// </summary>
        private string getdocreglement(creglement creg,List<creglementdet> det)
        {
            string r = "";
            try
            {
                switch(creg.typeid)
                {
                    case 0:
                        
                        // A non-zero documentid means the whole payment goes to one invoice, so
                        // only its number is shown, with no amount, unlike cases 1 to 3.
                        if (creg.documentid != 0)
                        {
                            var fac = mycontext.cfactures.Where(x => x.cfactureid == creg.documentid).FirstOrDefault();
                            if (fac != null)
                            {
                                r = " > F " + fac.cfacturenumero;
                            }
                        }
                        else
                        {
                            det = mycontext.creglementdets.AsNoTracking().Where(x => x.creglementid == creg.creglementid).ToList();
                            // Example: an invoice row (documentid above zero, typeid 0) followed
                            // by a row with documentid 0 yields " > F number amount \r\n > Acompte
                            // sur Solde amount".
                            foreach (var item in det)
                            {
                                // The separator is added before the row is examined. A row whose
                                // document is not found, or whose typeid matches no branch,
                                // therefore leaves a separator with no text after it.
                                if (r != "") r += " \r\n";
                                // A documentid of zero or less marks an amount put against the
                                // balance rather than against a document.
                                if (item.documentid>0)
                                {
                                    if (item.typeid == 0)
                                    {
                                        var fac = mycontext.cfactures.Where(x => x.cfactureid == item.documentid).FirstOrDefault();
                                        if (fac != null)
                                        {
                                            // Amounts use the pattern "# ##0.000": three decimals,
                                            // a literal space in the integer part, and the current
                                            // culture's decimal separator.
                                            r = r + " > F " + fac.cfacturenumero+" "+item.montant.ToString("# ##0.000");
                                        }
                                    }
                                    else if(item.typeid == 5)
                                    {
                                        var fac = mycontext.cavoirs.Where(x => x.cavoirid == item.documentid).FirstOrDefault();
                                        if (fac != null)
                                        {
                                            r = r + " > AV " + fac.cavoirnumero + " " + item.montant.ToString("# ##0.000");
                                        }
                                    }

                                }
                                else
                                {
                                    r = r + " > Acompte sur Solde " + item.montant.ToString("# ##0.000");
                                }

                            }
                           
                        }
                        break;
                    case 1:
                        // A payment tied to one ticket appends the payment's own net amount, since
                        // there are no detail rows to read for it.
                        if (creg.documentid != 0)
                        {
                            var fac = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == creg.documentid).FirstOrDefault();
                            if (fac != null)
                            {
                                r = " > TK " + fac.cticketnumero+ " " + creg.montantnet.ToString("# ##0.000");
                            }
                        }
                        else
                        {
                            det = mycontext.creglementdets.AsNoTracking().Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var item in det)
                            {
                                if (r != "") r += " \r\n";
                                if (item.documentid > 0)
                                {
                                    // Detail rows of a ticket payment may point at tickets, at
                                    // avoirs (typeid 5) or at BRs (typeid 6); other typeids add
                                    // nothing.
                                    if (item.typeid == 1)
                                    {
                                        var fac = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == item.documentid).FirstOrDefault();
                                        if (fac != null)
                                        {
                                            r = r + " > TK " + fac.cticketnumero + " " + item.montant.ToString("# ##0.000");
                                        }
                                    }
                                    else if (item.typeid == 5)
                                    {
                                        var fac = mycontext.cavoirs.AsNoTracking().Where(x => x.cavoirid == item.documentid).FirstOrDefault();
                                        if (fac != null)
                                        {
                                            r = r + " > AV " + fac.cavoirnumero + " " + item.montant.ToString("# ##0.000");
                                        }
                                    }
                                    else if (item.typeid == 6)
                                    {
                                        var fac = mycontext.cbrs.AsNoTracking().Where(x => x.cbrid == item.documentid).FirstOrDefault();
                                        if (fac != null)
                                        {
                                            r = r + " > BR " + fac.cbrnumero + " " + item.montant.ToString("# ##0.000");
                                        }
                                    }

                                }
                                else
                                {
                                    r = r + " > Acompte sur Solde " + item.montant.ToString("# ##0.000");
                                }

                            }

                        }
                        break;
                    case 2:
                        if (creg.documentid != 0)
                        {
                            
                            var fac = mycontext.cbls.AsNoTracking().Where(x => x.cblid == creg.documentid).FirstOrDefault();
                            if (fac != null)
                            {
                                r = " > BL " + fac.cblnumero + " " + creg.montantnet.ToString("# ##0.000");
                            }
                        }
                        else
                        {
                            det = mycontext.creglementdets.AsNoTracking().Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var item in det)
                            {
                                if (r != "") r += " \r\n";
                                if (item.documentid > 0)
                                {
                                    // Detail rows of a BL payment are matched only to BLs (typeid
                                    // 2) and BRs (typeid 6).
                                    if (item.typeid == 2)
                                    {
                                        var fac = mycontext.cbls.AsNoTracking().Where(x => x.cblid == item.documentid).FirstOrDefault();
                                        if (fac != null)
                                        {
                                            r = r + " > BL " + fac.cblnumero + " " + item.montant.ToString("# ##0.000");
                                        }
                                    }
                                    else if (item.typeid == 6)
                                    {
                                        var fac = mycontext.cbrs.AsNoTracking().Where(x => x.cbrid == item.documentid).FirstOrDefault();
                                        if (fac != null)
                                        {
                                            r = r + " > BR " + fac.cbrnumero + " " + item.montant.ToString("# ##0.000");
                                        }
                                    }

                                }
                                else
                                {
                                    r = r + " > Acompte sur Solde " + item.montant.ToString("# ##0.000");
                                }

                            }

                        }
                        break;
                    case 3:
                        if (creg.documentid != 0)
                        {
                            var fac = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == creg.documentid).FirstOrDefault();
                            if (fac != null)
                            {
                                r = " > BC " + fac.ccommandenumero + " " + creg.montantnet.ToString("# ##0.000");
                            }
                        }
                        else
                        {
                            det = mycontext.creglementdets.AsNoTracking().Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var item in det)
                            {
                                if (r != "") r += " \r\n";
                                if (item.documentid > 0)
                                {
                                    // Only BC rows (typeid 3) are recognised here; rows pointing
                                    // at other document types add nothing.
                                    if (item.typeid == 3)
                                    {
                                        var fac = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == item.documentid).FirstOrDefault();
                                        if (fac != null)
                                        {
                                            r = r + " > BC " + fac.ccommandenumero + " " + item.montant.ToString("# ##0.000");
                                        }
                                    }
                                  
                                }
                                else
                                {
                                    r = r + " > Acompte sur Solde " + item.montant.ToString("# ##0.000");
                                }

                            }

                        }
                        break;
                    case 99:
                        // Case 99 reads every detail row of the payment and looks each documentid
                        // up among avoirs only, without checking the row's typeid. Rows with no
                        // document add no Acompte line here.
                        det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                        foreach (var item in det)
                        {
                            if (r != "") r += " \r\n";
                            if (item.documentid > 0)
                            {
                                var fac = mycontext.cavoirs.AsNoTracking().Where(x => x.cavoirid == item.documentid).FirstOrDefault();
                                if (fac != null)
                                {
                                    r = r + " > AV " + fac.cavoirnumero + " " + item.montant.ToString("# ##0.000");
                                }
                            }
                        }
                        break;
                    case 98:
                        // Case 98 follows the same steps as case 99 but resolves each documentid
                        // against BRs.
                        det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                        foreach (var item in det)
                        {
                            if (r != "") r += " \r\n";
                            if (item.documentid > 0)
                            {
                                var fac = mycontext.cbrs.AsNoTracking().Where(x => x.cbrid == item.documentid).FirstOrDefault();
                                if (fac != null)
                                {
                                    r = r + " > BR " + fac.cbrnumero + " " + item.montant.ToString("# ##0.000");
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }


            // An empty result means either an unknown type code, no matching documents, or a
            // failure before any text was added.
            return r;
        }


    }
}
