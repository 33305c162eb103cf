/*
 * Recalculates the stock difference recorded on the latest validated inventory line for the
 * current site and product. Corriger asks for confirmation, then finds that line through the
 * shared mycontext. In a separate departmentContext it sums every stock movement dated before the
 * inventory, with each document type given its sign. It writes the total and the resulting gap
 * back with raw SQL, then reloads the view through Consulter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using Galvalia.Model;
namespace Galvalia.Views
{
	public partial class verifstockViewModel : ViewModelBase
    {
        public bool Iscorrection { get; set; }
        public decimal Myqtestockreel { get; set; }
        public decimal Myqteentree { get; set; }
        public decimal Myqtesortie { get; set; }
        [Command]
        public void Corriger(object obj)
        {
            // Any exception from the dialog, the queries or the refresh is swallowed here, and no
            // message is shown.
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous recalcuer stock ?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                // Sorting by date and then by time of day puts the newest validated line first.
                // AsNoTracking keeps this read-only lookup out of mycontext's change tracker.
                var mydetinventaire = Galvalia.Model.detinventaire.GetdetinventaireInfo(mycontext.detinventaires.AsNoTracking().Where(x => x.siteid == Mysiteid && x.validee == true && x.produitid==Myproduitid)).OrderByDescending(x=>x.dateaffectaion.Date).ThenByDescending(x=>x.dateaffectaion.TimeOfDay).FirstOrDefault();
                // If no validated inventory line exists for this site and product, nothing is
                // recalculated.
                if (mydetinventaire == null) return;
                // A fresh context is used for the sums and the update, and it is disposed when the
                // block ends.
                using (var context = new departmentContext())
                {
                    var dateaffectation = mydetinventaire.dateaffectaion;
                    var prodid = mydetinventaire.produitid;
                    // Each sum uses a strict "before" on the inventory's date. Movements stamped
                    // at exactly dateaffectation are left out, as is the current inventory itself.
                    var treception = -context.detcbls.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.cbl.cbldate < dateaffectation).Sum(x => x.qte);
                    var tventeclient = -context.detctickets.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.retour == false && x.cticket.cticketdate < dateaffectation).Sum(x => x.qte);

                    var toantiretourclient = context.detctickets.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.retour == true && x.cticket.cticketdate < dateaffectation).Sum(x => x.qte);
                    // These terms become zero when the mydbinit flags turn them off. Only invoice
                    // lines with no detcblid count here.
                    var tventeclientgr = mydbinit.ignorecfacture ? 0 : -context.detcfactures.Where(x => x.produitid == prodid && x.detcblid == null && x.siteid == Mysiteid && x.cfacture.cfacturedate < dateaffectation).Sum(x => x.qte);
                    var treceptiongr = context.detfbls.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.fbl.fbldate < dateaffectation).Sum(x => x.qte);
                    var tfactureavoirfourn = context.detffactures.Where(x => x.produitid == prodid && x.detfblid == null && x.siteid == Mysiteid && x.ffacture.ffacturedate < dateaffectation).Sum(x => x.qte);
                    var tantiretovenclt = context.detcbrs.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.cbr.cbrdate < dateaffectation).Sum(x => x.qte);
                    var tantiretourfournisseur = -context.detfbrs.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.fbr.fbrdate < dateaffectation).Sum(x => x.qte);
                    var tantiavoirclient = context.detcavoirs.Where(x => x.produitid == prodid && x.detcbrid == null && x.siteid == Mysiteid && x.cavoir.cavoirdate < dateaffectation).Sum(x => x.qte);
                    var tantiavoirfourn = -context.detfavoirs.Where(x => x.produitid == prodid && x.detfbrid == null && x.siteid == Mysiteid && x.favoir.favoirdate < dateaffectation).Sum(x => x.qte);
                    var tbonsortie = -context.detbonsorties.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.bonsortie.bonsortiedate < dateaffectation).Sum(x => x.qte);
                    var tbonentree = context.detbonentrees.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.bonentree.bonentreedate < dateaffectation).Sum(x => x.qte);
                    var tbontransfertdepart = -context.detbontransferts.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation).Sum(x => x.qte);
                    var tbontransfertrecepteur = context.detbontransferts.Where(x => x.produitid == prodid && x.siterecepteurid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation).Sum(x => x.qte);
                    var tventechiffrage = mydbinit.ischiffrage ? -(context.vdetficheprodchiffrages.Where(x => x.produitcmpid == prodid && x.etatficheprodid > 1 && x.siteid == Mysiteid && x.datesortie < dateaffectation && x.qteprod > 0).Sum(x => x.qteprod)) : 0;
                    // The ecart values of earlier validated inventories for this product and site
                    // count as movements too.
                    var tinven = context.detinventaires.Where(x => x.produitid == prodid && x.validee == true && x.siteid == Mysiteid && x.dateaffectaion < dateaffectation).Sum(x => x.ecart);
                    // Each confirmed sheet adds qtereel divided by qteunitaire, with 1 used when
                    // qteunitaire is zero or negative. For example, qtereel 12 and qteunitaire 4
                    // add 3, while qtereel 12 and qteunitaire 0 add 12.
                    var tfsproduction = !mydbinit.isproduction ? 0 : context.fichesuiveuses.Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveusedate < dateaffectation).Sum(x => x.qtereel / (x.qteunitaire > 0 ? x.qteunitaire : 1));
                    var tentreitem = mydbinit.isproduction ? -context.fichesuiveusedets.Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(x => x.qtereel): 0;
                    var temballage = mydbinit.isproduction ? -context.emballages.Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(x => x.qte) : 0;

                    var totalmvt = tventechiffrage + treception + tventeclient + tventeclientgr + toantiretourclient + tfactureavoirfourn + treceptiongr 
                                    + tantiavoirclient + tantiretovenclt + tantiretourfournisseur + tantiavoirfourn + tbonsortie + tbonentree + tbontransfertdepart + tbontransfertrecepteur
                                    + tinven +tfsproduction + tentreitem + temballage;
                    // The new gap is counted stock minus computed stock. For example, stockreel
                    // 100 and totalmvt 80 give an ecart of 20.
                    var nvecart = mydetinventaire.stockreel - totalmvt;
                    try
                    {
                        context.Database.BeginTransaction();
                        // EF Core turns the {0} to {3} placeholders into parameters. The update
                        // hits every row with this product and inventaireid, not only the row
                        // fetched above.
                        context.Database.ExecuteSqlRaw("update detinventaires set stockactuelle={0},ecart={1} where produitid={2} and inventaireid={3}", totalmvt, nvecart, prodid, mydetinventaire.inventaireid);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // After a rollback, execution still goes on to the refresh and the
                        // completion message.
                        context.Database.RollbackTransaction();
                    }
                    // Consulter reloads the data, so the grid shows the rewritten stockactuelle
                    // and ecart.
                    Consulter(null);

                    DXMessageBox.Show("calcul terminé !");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
