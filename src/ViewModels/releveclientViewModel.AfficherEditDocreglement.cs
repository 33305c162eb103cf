/*
 * Handles the commands of the client statement screen. Afficher rebuilds the statement for
 * Selectedclient and notifies the bound collections. Getmygridglobal and LoadList keep the grid
 * and list controls that later calls use. getdocreglement and getTypeFacture turn database rows
 * from mycontext into display text. Edit opens the tab or modal dialog that matches a statement
 * row, and closing a payment dialog reloads the statement. RefreshClient swaps one client's fresh
 * figures into LookUpclients. That list is loaded on first read and sorted by descending balance
 * only at that load.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid.Helpers;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.ViewModels
{
    public partial class releveclientViewModel
    {
        /// <summary>
        /// Holds the tab index last passed to EditOrder.
        /// </summary>
        public int tabindex { get; set; }

        public detreleveclient SelectedEntity { get; set; }

        /// <summary>
        /// Rebuilds the statement lines for the current client through remplir_releve. It then
        /// raises change notifications for Detreleves, Journalclt and Detreleve2s so that bound
        /// grids read them again. Any exception is swallowed, so the view keeps what it showed
        /// before.
        /// </summary>
        [Command]
        public void Afficher(object obj)
        {
            try
            {
                remplir_releve(Selectedclient); 
                var det = Detreleves;
                RaisePropertyChanged("Detreleves");
                RaisePropertyChanged("Journalclt");
                RaisePropertyChanged("Detreleve2s");
            }
            catch (Exception ee) { }
        }

        /// <summary>
        /// Stores the grid only when the command passes one, but recomputes both totals on every
        /// call. Reading LookUpclients here loads the client list on first use.
        /// </summary>
        [Command]
        public void Getmygridglobal(object obj)
        {
            try
            {
               
                if (obj != null)
                    mygridglobal = obj as SfDataGrid;
                // Sums over every loaded client. If LookUpclients returns null, Sum throws, the
                // catch ends the method, and both totals keep their earlier values.
                Mytotalsolde = LookUpclients.Sum(x => x.solde);
                RaisePropertyChanged("Mytotalsolde");
                Mytotalecheance  = LookUpclients.Sum(x => x.echeance);
                RaisePropertyChanged("Mytotalecheance");
            }
            catch (Exception ee) { }
        }


        /// <summary>
        /// Captures the ListView that RefreshClient later uses to push an updated balance into the
        /// selected item. The "as" cast yields null for another control type rather than throwing.
        /// </summary>
        [Command]
        public void LoadList(object obj)
        {
            try
            {
                if (obj != null)
                {
                    this.mylistview = obj as ListView;
                }

            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }

        }

        /// <summary>
        /// Removes the tab registered in the main menu under the key "releveclientView".
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("releveclientView");
            }
            catch (Exception EE) { }

        }

        /// <summary>
        /// Builds the text listing the documents a payment covers, with entries separated by "
        /// \r\n". A payment tied to one document (documentid not 0) gives that document's number.
        /// Otherwise its detail rows in creglementdets are read one by one. The det argument is
        /// overwritten in every branch before it is read. If a lookup finds no row and is
        /// dereferenced, the catch returns the text gathered so far. A typeid not matched by any
        /// case returns an empty string.
        /// </summary>
        private string getdocreglement(creglement creg, List<creglementdet> det)
        {
            string prod = "";
            try
            {
                // Each case picks the table searched: 0 cfactures, 1 ctickets, 2 cbls, 3
                // ccommandes, 99 cavoirs and 98 cbrs.
                switch (creg.typeid)
                {
                    case 0:
                        if (creg.documentid != 0)
                            prod = mycontext.cfactures.Where(x => x.cfactureid == creg.documentid).FirstOrDefault().cfacturenumero.ToString();
                        else
                        {
                            // Example: details pointing to invoice 101 and to no document
                            // (documentid 0) give "101 \r\nAcompte sur Solde".
                            det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                // The separator goes before every entry except the first, so a
                                // single entry has no line break.
                                if (prod != "")
                                    prod = prod + " \r\n";
                                // A detail with documentid 0 or below counts as a deposit on the
                                // balance rather than a document.
                                if (ff.documentid > 0)
                                {
                                    // Inside an invoice payment, a detail with typeid 0 is an
                                    // invoice and one with 5 is an avoir. Any other typeid adds
                                    // only the separator.
                                    if (ff.typeid == 0)
                                    {
                                        var biitem = mycontext.cfactures.Where(x => x.cfactureid == ff.documentid).FirstOrDefault();
                                        if (biitem != null)
                                            prod = prod + biitem.cfacturenumero.ToString();
                                    }
                                    else if (ff.typeid == 5)
                                    {
                                        var biitem = mycontext.cavoirs.Where(x => x.cavoirid == ff.documentid).FirstOrDefault();
                                        if (biitem != null)
                                            prod = prod + biitem.cavoirnumero.ToString();
                                    }
                                }
                                else
                                    prod = prod + "Acompte sur Solde";
                            }
                        }
                        break;
                    case 1:
                        if (creg.documentid != 0)
                            prod = mycontext.ctickets.Where(x => x.cticketid == creg.documentid).FirstOrDefault().cticketnumero.ToString();
                        else
                        {
                            det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (prod != "")
                                    prod = prod + " \r\n";
                                // Each detail linked to a document is read as a ticket, with no
                                // check on its typeid.
                                if (ff.documentid > 0)
                                    prod = prod + mycontext.ctickets.Where(x => x.cticketid == ff.documentid).FirstOrDefault().cticketnumero.ToString();
                                else
                                    prod = prod + "Acompte sur Solde";
                            }
                        }
                        break;
                    case 2:
                        if (creg.documentid != 0)
                            prod = mycontext.cbls.Where(x => x.cblid == creg.documentid).FirstOrDefault().cblnumero.ToString();
                        else
                        {
                            det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (prod != "")
                                    prod = prod + " \r\n";
                                if (ff.documentid > 0)
                                {
                                    // For a BL payment, detail typeid 0 is read from cbls and
                                    // typeid 6 from cbrs.
                                    if (ff.typeid == 0)
                                    {
                                        var biitem = mycontext.cbls.Where(x => x.cblid == ff.documentid).FirstOrDefault();
                                        if (biitem != null)
                                            prod = prod + biitem.cblnumero.ToString();
                                    }
                                    else if (ff.typeid == 6)
                                    {
                                        var biitem = mycontext.cbrs.Where(x => x.cbrid == ff.documentid).FirstOrDefault();
                                        if (biitem != null)
                                            prod = prod + biitem.cbrnumero.ToString();
                                    }
                                }
                                else
                                    prod = prod + "Acompte sur Solde";
                            }
                        }
                        break;
                    case 3:
                        if (creg.documentid != 0)
                            prod = mycontext.ccommandes.Where(x => x.ccommandeid == creg.documentid).FirstOrDefault().ccommandenumero.ToString();
                        else
                        {
                            det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (prod != "")
                                    prod = prod + " \r\n";
                                if (ff.documentid > 0)
                                {
                                    // Only details with typeid 3 resolve to an order number. Other
                                    // linked details add just the separator.
                                    if (ff.typeid == 3)
                                    {
                                        var biitem = mycontext.ccommandes.Where(x => x.ccommandeid == ff.documentid).FirstOrDefault();
                                        if (biitem != null)
                                            prod = prod + biitem.ccommandenumero.ToString();
                                    }
                                }
                                else
                                    prod = prod + "Acompte sur Solde";
                            }
                        }
                        break;
                    case 99:
                        det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                        // Details with no document add only the separator here, unlike cases 0 to
                        // 3, which write "Acompte sur Solde".
                        foreach (var ff in det)
                        {
                            if (prod != "")
                                prod = prod + " \r\n";
                            if (ff.documentid > 0)
                            {
                                var biitem = mycontext.cavoirs.Where(x => x.cavoirid == ff.documentid).FirstOrDefault();
                                if (biitem != null)
                                    prod = prod + biitem.cavoirnumero.ToString();
                            }
                        }
                        break;
                    case 98:
                        // Every linked detail is looked up as a cbr, whatever its typeid.
                        det = mycontext.creglementdets.Where(x => x.creglementid == creg.creglementid).ToList();
                        foreach (var ff in det)
                        {
                            if (prod != "")
                                prod = prod + " \r\n";
                            if (ff.documentid > 0)
                            {


                                var biitem = mycontext.cbrs.Where(x => x.cbrid == ff.documentid).FirstOrDefault();
                                if (biitem != null)
                                    prod = prod + biitem.cbrnumero.ToString();
                            }
                        }
                        break;
                }
            }
            catch (Exception ee) { }
            return prod;
        }
        /// <summary>
        /// Returns null for a null typeid, and "(libelle)" when a typefactures row matches. For
        /// example, a label X gives "(X)". It returns an empty string when nothing matches or the
        /// query fails.
        /// </summary>
        private string getTypeFacture(int? typeid)
        {
            string prod = "";
            if (typeid == null)
                return null;
            try
            {
                var mm = mycontext.typefactures.Where(x => x.typefactureid == typeid).FirstOrDefault();
                if (mm != null)
                    prod = "(" + mm.libelle + ")";
            }
            catch (Exception ee) { }
            return prod;
        }
        /// <summary>
        /// Opens the editor for a statement row, chosen by its typelibelle text. A label not listed
        /// in the switch does nothing.
        /// </summary>
        [Command]
        public void Edit(detreleveclient projectionEntity)
        {
            try
            {
                var GetAllmodereglements = mycontext.modereglements.Select(x => x.libelle).Distinct().ToList();
                if (projectionEntity == null)
                    return;
                // The row's detid becomes the primary key the document view model loads. No
                // unit-of-work factory is supplied.
                ViewModelInitInfo myinfo = new ViewModelInitInfo();
                myinfo.UnitOfWorkPolicy = UnitOfWorkPolicy.Default;
                myinfo.PrimaryKey = projectionEntity.detid;
                myinfo.UnitOfWorkFactory = null;
                myinfo.IsSharedTreeRoot = false;
                // The key joins a type prefix and the detid. The same key names the view model and
                // is passed to Showdetail with the new tab.
                string key = null;
                switch (projectionEntity.typelibelle)
                {
                    case "Facture":
                        key = "cfacture " + projectionEntity.detid;
                        cfactureViewModel facture = cfactureViewModel.Create(null, myinfo, key);
                        facture.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cfactureView() { DataContext = facture }, "Facture Client " + projectionEntity.docid.ToString(), key));
                        break;
                    case "Ticket":
                        key = "cticket " + projectionEntity.detid;
                        // Tickets use cfactureViewModel as the data context of cticketView.
                        cfactureViewModel ticket = cfactureViewModel.Create(null, myinfo, key);
                        ticket.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cticketView() { DataContext = ticket }, "Ticket Client " + projectionEntity.docid.ToString(), key));
                        break;
                    case "BL":
                        key = "cbl " + projectionEntity.detid;
                        cblViewModel bl = cblViewModel.Create(null, myinfo, key);
                        bl.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cblView() { DataContext = bl }, "BL Client " + projectionEntity.docid.ToString(), key));
                        break;
                    case "Commande":
                        // The order key uses the prefix "ccommand", and pcommandeViewModel.Create
                        // takes one more argument, passed as null.
                        key = "ccommand " + projectionEntity.detid;
                        pcommandeViewModel commande = pcommandeViewModel.Create(null, myinfo, key, null);
                        commande.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.ccommandeView() { DataContext = commande }, "Commande Client " + projectionEntity.docid.ToString(), key));
                        break;
                    case "Avoir":
                        key = "cavoir " + projectionEntity.detid;
                        cavoirViewModel cav = cavoirViewModel.Create(null, myinfo, key);
                        cav.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cavoirView() { DataContext = cav }, "Avoir Client " + projectionEntity.docid.ToString(), key));
                        break;
                    case "BR":
                        key = "cbr " + projectionEntity.detid;
                        cbrViewModel cbr = cbrViewModel.Create(null, myinfo, key);
                        cbr.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cbrView() { DataContext = cbr }, "Br Client " + projectionEntity.docid.ToString(), key));
                        break;
                    case "Reglement":
                        // The payment is read untracked and shown in a modal window. Its Closed
                        // handler reloads the statement, so edits made in the dialog appear
                        // afterwards. If no payment has this id, nothing opens.
                        var CR = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == projectionEntity.detid).FirstOrDefault();
                        if (CR == null)
                            return;
                        var j = new Views.creglementwindow(CR);
                        j.Title = "Reglement CLient " + projectionEntity.detid;
                        j.Closed += Reglement_Closed;
                        j.ShowDialog();
                        break;
                    // Both money-return rows and client-credit rows open depenseView modally with
                    // the "depense" key prefix. Only the window title differs.
                    case "Retour Argent":
                        key = "depense " + projectionEntity.detid;
                        depenseViewModel dep = depenseViewModel.Create(null, myinfo, key);
                        dep.ParentViewModel = this;
                        new Views.depenseView(dep) { Title = "Retour Argent " + projectionEntity.detid.ToString() }.ShowDialog();
                        break;
                    case "Credit Client":
                        key = "depense " + projectionEntity.detid;
                        depenseViewModel dep1 = depenseViewModel.Create(null, myinfo, key);
                        dep1.ParentViewModel = this;
                        new Views.depenseView(dep1) { Title = "Depense " + projectionEntity.detid.ToString() }.ShowDialog();
                        break;

                }
            }
            catch (Exception ee) { }
        }

        /// <summary>
        /// Reloads the statement of the currently selected client once the payment dialog closes.
        /// </summary>
        private void Reglement_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_releve(Selectedclient);
            }
            catch (Exception ee) { }
        }

        /// <summary>
        /// Unboxes the command parameter to int. A parameter of any other type throws
        /// InvalidCastException, which is caught and leaves tabindex unchanged.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (parameter == null)
                    return;
                tabindex = (int)parameter;
            }
            catch (Exception ee)
            {
            }
        }


        /// <summary>
        /// Replaces one client's entry in LookUpclients with figures recomputed from the database.
        /// Nothing happens when the payment is null, the list is null, or the client is not in the
        /// list, since IndexOf then returns -1.
        /// </summary>
        public void RefreshClient(Galvalia.Model.creglement reglement)
        {
            try
            {
                if (reglement == null || LookUpclients == null)
                    return;

                // The query is filtered to the payment's client and passed to
                // client.GetclientInfo, and the first result becomes the new entry.
                var myitem = mycontext.clients.AsNoTracking().Where(x => x.clientid == reglement.clientid);
                var myitem1 = client.GetclientInfo(myitem, false).FirstOrDefault();
                // The selection is saved before it is cleared, so it can be restored after the
                // entry is swapped.
                var IsSelected = this.Selectedclient;
                var entity = LookUpclients.FirstOrDefault(i => i.clientid == reglement.clientid);
                int index = LookUpclients.IndexOf(entity);
                if (index >= 0)
                {
                    // The entry is replaced in place, so the list keeps its position and is not
                    // sorted again by the new balance.
                    LookUpclients[index] = myitem1;
                    Selectedclient = null;
                    if (IsSelected != null)
                    {
                        this.Myclientid = IsSelected.clientid;
                        RaisePropertyChanged("Myclientid");
                        // The selection moves to the new object only when the selected client is
                        // the one refreshed. Otherwise the earlier selection is restored.
                        if (this.Myclientid == reglement.clientid)
                            IsSelected = myitem1;
                        // After this, the new balance is copied into the ListView's selected item.
                        // That needs mylistview from LoadList and a selected client item; without
                        // either, the catch ends the method silently.
                        Selectedclient = IsSelected;
                        RaisePropertyChanged("Selectedclient");
                        (mylistview.SelectedItem as Galvalia.Model.client).solde = Selectedclient.solde;
                    }
                }
            }
            catch (Exception ee)
            { }
        }

        /// <summary>
        /// Filled by Getmygridglobal. These are plain auto-properties, so change notifications are
        /// raised there by hand.
        /// </summary>
        public decimal Mytotalsolde {
            get; set;}
        public decimal Mytotalecheance {
            get; set;}

        /// <summary>
        /// Loaded on first read, untracked, with each client's figures built by
        /// client.GetclientInfo.
        /// </summary>
        public ObservableCollection<client> LookUpclients {
            get
            {
                try
                {
                    if (_LookUpclients == null)
                    {
                        // Clients are sorted by descending balance only here. Later replacements
                        // keep their positions.
                        _LookUpclients = new ObservableCollection<client>(client.GetclientInfo(mycontext.clients.AsNoTracking(), false).OrderByDescending(x=>x.solde));
                    }
                    return _LookUpclients;
                }
                catch (Exception ee) { }
                // If the load throws, null is returned and the backing field stays null, so the
                // next read tries the load again.
                return null;
            }
            set
            {
                _LookUpclients = value;
                RaisePropertyChanged("LookUpclients");
            }
        }


        #region Helpers


        /// <summary>
        /// Backing-field property whose setter raises "Detreleve2s". Afficher also raises this name
        /// after rebuilding the statement.
        /// </summary>
        public ObservableCollection<detreleveclient> Detreleve2s {
            get
            {
                try
                {
                    return _detreleve2s;
                }
                catch (Exception ee) { }
                return null;
            }
            set
            {
                _detreleve2s = value;
                RaisePropertyChanged("Detreleve2s");
            }
        }

        /// <summary>
        /// The setter notifies bindings under the name "journaldoc".
        /// </summary>
        public ObservableCollection<echeancier> journaldoc { get
            {
                try
                {
                    return _journaldoc;
                }
                catch (Exception ee) { }
                return null;
            }
            set
            {
                _journaldoc = value;
                RaisePropertyChanged("journaldoc");
            }
        }
        /// <summary>
        /// Afficher raises "Journalclt" after rebuilding, so bindings read this property again even
        /// when the field was set directly.
        /// </summary>
        public ObservableCollection<echeancier> Journalclt { get
            {
                try
                {
                    return _journalclt;
                }
                catch (Exception ee) { }
                return null;
            }
            set
            {
                _journalclt = value;
                RaisePropertyChanged("Journalclt");
            }
        }



        #endregion

    }
}
