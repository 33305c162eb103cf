/*
 * Lets the user pick documents to clone from. Choosing sales or purchases in ComboAV reloads the
 * party list lstfrsclt from clients or suppliers, and afficherdocument gathers that side's
 * documents into ViewDocumentInfo, limited to one party or not. Selecting documents in griddoc or
 * toggling chckregroupe calls afficherdetails to show their lines, and changing the line selection
 * in gridprod calls calculTotal. afficherdocument takes party names from lstfrsclt, so names
 * appear only after ComboAV has filled that list for the same side.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;
using System.Data;
using Dapper;
using System.Security.Policy;
using System.Data.SqlClient;
using System.Data.Common;
using Syncfusion.UI.Xaml.ScrollAxis;
using FastReport.Utils;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour clonageView.xaml
    /// </summary>
    public partial class clonageView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// One shape for both clients and suppliers, so a single list can serve either side; id
        /// holds clientid or fournisseurid depending on ComboAV.
        /// </summary>
        public class cltfrs
        {
            public long id { get; set; }
            public string nom { get; set; }
        }
       

        /// <summary>
        /// Wraps _Ischecked without raising PropertyChanged, so bindings are not told about values
        /// set from code.
        /// </summary>
        public bool Ischecked { get { return _Ischecked; } set { _Ischecked = value; } }

        private void ComboAV_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                lstfrsclt = new List<cltfrs>();
                // Index 1 loads suppliers; any other index, including -1 when nothing is selected,
                // loads clients.
                if (ComboAV.SelectedIndex == 1)
                {
                    // ToList reads whole rows before the projection, so the mapping to cltfrs runs
                    // in memory.
                    var frs = mycontext.fournisseurs.ToList();
                    lstfrsclt = frs.Select(dd => new cltfrs
                    {
                        id = dd.fournisseurid,
                        nom = dd.nom
                    }).ToList();

                }
                else
                {
                    var clts = mycontext.clients.ToList();
                    lstfrsclt = clts.Select(dd => new cltfrs
                    {
                        id = dd.clientid,
                        nom = dd.nom
                    }).ToList();
                }
                // lstfrsclt is replaced rather than changed in place, so the binding has to be
                // told to read the new list.
                RaisePropertyChanged("lstfrsclt");

            }
            catch (Exception ex)
            {

            }

        }

        private void btaddrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing 0 for both parties makes afficherdocument fall back to the party chosen
                // in frsclt, or list every document when none is chosen.
                afficherdocument(0, 0);


            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Fills ViewDocumentInfo with the documents that can be cloned from: the purchase
        /// documents and transfers when ComboAV is on index 1, the sales documents otherwise. A
        /// cltid or frsid above 0 keeps only that customer's or supplier's documents; with 0 the
        /// party chosen in the list (frsclt) is used, and with none every document is listed. Each
        /// row's typedoc is the label afficherdetails reads its lines by.
        /// </summary>
        public void afficherdocument(long cltid, long frsid)
        {
            // The rows are collected in a new collection and assigned once at the end, so the grid
            // receives a single replacement.
            var docs = new System.Collections.ObjectModel.ObservableCollection<MyDocumentInfo>();
            // Looks the party name up in the already loaded lstfrsclt; an id not in the list, or a
            // null list, gives a null name. Because it sits in the final Select, EF Core runs it
            // on the client after reading each row.
            Func<long, string> tiers = id => lstfrsclt?.FirstOrDefault(t => t.id == id)?.nom;
            if (ComboAV.SelectedIndex == 1)
            {
                // Example: frsid 0 with frsclt id 7 gives fid 7; frsid 12 gives 12 whatever frsclt
                // holds; frsid 0 with no frsclt gives 0, which turns the Where filters off.
                long fid = frsid > 0 ? frsid : (frsclt != null ? frsclt.id : 0);
                // Each table is read with AsNoTracking because the rows are only displayed, and
                // the rows are added in table order: invoices, delivery notes, quotes, orders,
                // transfers, returns, credit notes.
                foreach (var d in mycontext.ffactures.AsNoTracking().Where(x => fid <= 0 || x.fournisseurid == fid).Select(x => new MyDocumentInfo { id = x.ffactureid, typedoc = "Facture", numero = x.ffacturenumero, tiers = tiers(x.fournisseurid), date = x.ffacturedate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.fbls.AsNoTracking().Where(x => fid <= 0 || x.fournisseurid == fid).Select(x => new MyDocumentInfo { id = x.fblid, typedoc = "Bon de Livraison", numero = x.fblnumero, tiers = tiers(x.fournisseurid), date = x.fbldate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.fdeviss.AsNoTracking().Where(x => fid <= 0 || x.fournisseurid == fid).Select(x => new MyDocumentInfo { id = x.fdevisid, typedoc = "Devis", numero = x.fdevisnumero, tiers = tiers(x.fournisseurid), date = x.fdevisdate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.fcommandes.AsNoTracking().Where(x => fid <= 0 || x.fournisseurid == fid).Select(x => new MyDocumentInfo { id = x.fcommandeid, typedoc = "Bon de commande", numero = x.fcommandenumero, tiers = tiers(x.fournisseurid), date = x.fcommandedate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                // Transfers belong to no supplier, so they are listed only without a supplier filter.
                if (fid <= 0)
                    foreach (var d in mycontext.bontransferts.AsNoTracking().Select(x => new MyDocumentInfo { id = x.bontransfertid, typedoc = "Bon Transfert", numero = x.bontransfertnumero, date = x.bontransfertdate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                // Supplier returns carry the same "Retour" label as client returns; the side is
                // told apart by ComboAV.
                foreach (var d in mycontext.fbrs.AsNoTracking().Where(x => fid <= 0 || x.fournisseurid == fid).Select(x => new MyDocumentInfo { id = x.fbrid, typedoc = "Retour", numero = x.fbrnumero, tiers = tiers(x.fournisseurid), date = x.fbrdate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.favoirs.AsNoTracking().Where(x => fid <= 0 || x.fournisseurid == fid).Select(x => new MyDocumentInfo { id = x.favoirid, typedoc = "Avoir", numero = x.favoirnumero, tiers = tiers(x.fournisseurid), date = x.favoirdate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
            }
            else
            {
                // Same fallback as on the supplier side: an explicit cltid, then the chosen party,
                // then 0 for all clients.
                long cid = cltid > 0 ? cltid : (frsclt != null ? frsclt.id : 0);
                foreach (var d in mycontext.cfactures.AsNoTracking().Where(x => cid <= 0 || x.clientid == cid).Select(x => new MyDocumentInfo { id = x.cfactureid, typedoc = "Facture", numero = x.cfacturenumero, tiers = tiers(x.clientid), date = x.cfacturedate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.cbls.AsNoTracking().Where(x => cid <= 0 || x.clientid == cid).Select(x => new MyDocumentInfo { id = x.cblid, typedoc = "Bon de Livraison", numero = x.cblnumero, tiers = tiers(x.clientid), date = x.cbldate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.cdeviss.AsNoTracking().Where(x => cid <= 0 || x.clientid == cid).Select(x => new MyDocumentInfo { id = x.cdevisid, typedoc = "Devis", numero = x.cdevisnumero, tiers = tiers(x.clientid), date = x.cdevisdate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.ccommandes.AsNoTracking().Where(x => cid <= 0 || x.clientid == cid).Select(x => new MyDocumentInfo { id = x.ccommandeid, typedoc = "Bon de commande", numero = x.ccommandenumero, tiers = tiers(x.clientid), date = x.ccommandedate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                // Transport delivery notes exist only on the sales side.
                foreach (var d in mycontext.cblts.AsNoTracking().Where(x => cid <= 0 || x.clientid == cid).Select(x => new MyDocumentInfo { id = x.cbltid, typedoc = "BL Transport", numero = x.cbltnumero, tiers = tiers(x.clientid), date = x.cbltdate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.cbrs.AsNoTracking().Where(x => cid <= 0 || x.clientid == cid).Select(x => new MyDocumentInfo { id = x.cbrid, typedoc = "Retour", numero = x.cbrnumero, tiers = tiers(x.clientid), date = x.cbrdate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
                foreach (var d in mycontext.cavoirs.AsNoTracking().Where(x => cid <= 0 || x.clientid == cid).Select(x => new MyDocumentInfo { id = x.cavoirid, typedoc = "Avoir", numero = x.cavoirnumero, tiers = tiers(x.clientid), date = x.cavoirdate, totalht = x.totalnetht, totalttc = x.totalttc }).ToList()) docs.Add(d);
            }
            // Ids come from separate tables and can repeat, so a row is identified by typedoc and
            // id together.
            ViewDocumentInfo = docs;
        }


        private void griddoc_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
        }

        private void griddoc_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {

                // The lines are rebuilt on every change of the document selection.
                afficherdetails();

            }
            catch (Exception ex)
            {

            }

        }

        private void chckregroupe_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Rebuilds the lines so the grouping choice is applied at once.
                afficherdetails();
            }
            catch (Exception ex)
            {

            }
        }

        private void gridprod_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {
                // The totals follow the lines currently selected in gridprod.
                calculTotal();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
