/*
 * Builds a dated stock-movement journal for one product, and optionally one variant, at the
 * selected site, with a running balance on each row. The command reads the current stock figure,
 * picks a starting point, and gathers movements from several sources: sales documents, costing
 * exits, transformations, inventories and purchases. Each row then gets its running balance. The
 * entered, issued and resulting quantities are published to the view through property-change
 * notifications.
 */
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using System.Windows.Forms;
using System.Data;
using System.Drawing.Printing;
using Galvalia.Model;
using System.Net.Mail;
using MailKit.Net.Smtp;
using System.Windows.Threading;

namespace Galvalia.Views
{
	public partial class verifstockViewModel : DevExpress.Mvvm.ViewModelBase
	{


		[Command]
		public void Consulter(object args)
		{

			// Any exception is shown in a message box, and the journal keeps whatever collection
			// was last assigned to it.
			try
			{
				bool isinterval = false;
				DateTime? datedepart = null;
				TimeSpan? timedepart = null;
				List<journalproduit> jr = new List<journalproduit>();
				// The journal is emptied and announced before the guard checks, so the view is
				// cleared even when no site or product is selected.
				detjournalproduits = new ObservableCollection<journalproduit>();
				RaisePropertyChanged("detjournalproduits");
				if (Mysiteid == 0) return;
				if (Myproduitid <= 0) return;

				List<vdetventeachat> listdet;

				// Stock per variant is read from stock2s only when the size/colour mode is on and
				// a variant is chosen; otherwise the stocks table is used, matching the variant
				// only if one is set.
				if (mydbinit.Istaillecouleur && Myproduit2id != null)
				{
					stock2 s2 = mycontext.stock2s.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && x.produit2id == Myproduit2id).FirstOrDefault();
					if (s2 != null)
					{
						Myqtestock = s2.qtestock;
					}
					else
					{
						Myqtestock = 0;
					}
				}
				else
				{

					stock s1 = mycontext.stocks.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && ((x.produit2id == Myproduit2id && Myproduit2id != null) || Myproduit2id == null)).FirstOrDefault();
					if (s1 != null)
					{
						Myqtestock = s1.qtestock;

					}
					else
					{
						Myqtestock = 0;
					}


				}
				RaisePropertyChanged("Myqtestock");

				// The starting row (typeid 99) comes either from calculdepart at datedebut or from
				// the latest validated inventory line dated up to datefin.
				if (datedebut != null)
				{
					// The key of the returned pair is used as the row date and the value as the
					// opening quantity.
					var cp1 = calculdepart(null, datedebut);
					jr.Add(new journalproduit() { qte = cp1.Value, date = cp1.Key, typeid = 99, doclibelle = "Stock Départ", doctype = "Stock", docnumero = 0 });
				}
				else
				{
					Model.detinventaire dti;
					// Inventory lines are sorted in memory by date, then time of day, so
					// FirstOrDefault yields the most recent one.
					dti = detinventaire.GetdetinventaireInfo(mycontext.detinventaires.AsNoTracking()
							  .Where(x => x.siteid == Mysiteid && x.validee == true
							  && x.produitid == Myproduitid && x.produit2id == Myproduit2id
							  && (x.dateaffectaion <= datefin || datefin == null))).ToList().OrderByDescending(x => x.dateaffectaion.Date).ThenByDescending(x => x.dateaffectaion.TimeOfDay).FirstOrDefault();
					if (dti != null)
					{

						// datedepart is set only on this branch, and it later bounds the movement
						// queries when no period is given.
						datedepart = dti.dateaffectaion;
						timedepart = dti.dateaffectaion.TimeOfDay;
						jr.Add(new journalproduit() { qte = dti.stockreel, date = dti.dateaffectaion, typeid = 99, doclibelle = "Stock Départ", doctype = "Stock", docnumero = dti.inventaire.inventairenumero, tiers = "Inventaire" });

					}
				}


				var contextname = mycontext.clients.AsNoTracking();

				// When either bound is set, isinterval makes every datedepart condition below
				// true, so only datebut and datefin filter the dates.
				if (datedebut != null || datefin != null) isinterval = true;
				// The combined sales/purchase view is loaded once and then split in memory by
				// modedocid, and the same list is passed to getachat.
				listdet = mycontext.vdetventeachats.AsNoTracking().Where(x =>
				(x.siteid == Mysiteid)
				&& x.produitid == Myproduitid && ((x.produit2id == Myproduit2id && Myproduit2id != null) || Myproduit2id == null)
				&& (x.datedocument >= datedepart || datedepart == null || isinterval == true)
				&& (x.datedocument >= datedebut || datedebut == null)
				&& (x.datedocument <= datefin || datefin == null)).ToList();


				//BL Vente
				IEnumerable<journalproduit> listj = listdet.Where(x => x.modedocid == 2).ToList().Select(l1 => new journalproduit()
				{
					qte2 = l1.qte,
					date = l1.datedocument,
					totalttcnet = l1.totalttcnet,
					typeid = 2,
					doclibelle = "BL Vente",
					doctype = "Vente",
					docnumero = l1.documentnumero,
					tiers = l1.clientlibelle
				});
				jr.AddRange(listj);

				//Retour BL Vente
				listj = listdet.Where(x => x.modedocid == 3).ToList().Select(l1 => new journalproduit()
				{
					qte = -l1.qte,
					date = l1.datedocument,
					totalttcnet = l1.totalttcnet,
					typeid =5,
					doclibelle = "Retour Vente",
					doctype = "Vente",
					docnumero = l1.documentnumero,
					tiers = l1.clientlibelle
				});
				jr.AddRange(listj);
				// Tickets (modedocid 0 and 1) are skipped entirely when ignoreticket is set.
				if (!mydbinit.ignoreticket)
				{
					//Ticket Vente
					listj = listdet.Where(x => x.modedocid == 0).ToList().Select(l1 => new journalproduit()
					{
						qte2 = l1.qte,
						date = l1.datedocument,
						totalttcnet = l1.totalttcnet,
						typeid = 4,
						doclibelle = "Ticket Vente",
						doctype = "Vente",
						docnumero = l1.documentnumero,
						tiers = l1.clientlibelle
					});
					jr.AddRange(listj);
					//Retour Ticket Vente
					listj = listdet.Where(x => x.modedocid == 1).ToList().Select(l1 => new journalproduit()
					{
						qte = -l1.qte,
						date = l1.datedocument,
						totalttcnet = l1.totalttcnet,
						typeid = 4,
						doclibelle = "Retour TK Vente",
						doctype = "Vente",
						docnumero = l1.documentnumero,
						tiers = l1.clientlibelle
					});
					jr.AddRange(listj);
				}
				// Invoices and credit notes (modedocid 4 and 5) are skipped when ignorecfacture is
				// set.
				if (!mydbinit.ignorecfacture)
				{
					//Facture Vente
					listj = listdet.Where(x => x.modedocid == 4).ToList().Select(l1 => new journalproduit()
					{
						qte2 = l1.qte,
						date = l1.datedocument,
						totalttcnet = l1.totalttcnet,
						typeid = 3,
						doclibelle = "Facture Vente",
						doctype = "Vente",
						docnumero = l1.documentnumero,
						tiers = l1.clientlibelle
					});
					jr.AddRange(listj);
					//Avoir Facture Vente
					listj = listdet.Where(x => x.modedocid == 5).ToList().Select(l1 => new journalproduit()
					{
						qte = -l1.qte,
						date = l1.datedocument,
						totalttcnet = l1.totalttcnet,
						typeid = 5,
						doclibelle = "Avoir Vente",
						doctype = "Vente",
						docnumero = l1.documentnumero,
						tiers = l1.clientlibelle
					});
					jr.AddRange(listj);
				}

				//Chiffrage
				if (mydbinit.ischiffrage)
				{

					// The upper date bound here is strict (< datefin), whereas the sales query
					// uses <= datefin.
					List<vdetficheprodchiffrage> li5 = mycontext.vdetficheprodchiffrages.AsNoTracking().Where(x => x.siteid == Mysiteid && x.qteprod > 0 && x.produitcmpid == Myproduitid
					&& (x.datesortie >= datedepart || datedepart == null || isinterval == true)
					&& (x.datesortie >= datedebut || datedebut == null)
					&& (x.datesortie < datefin || datefin == null)).ToList();

					// qteprod is always counted as leaving stock; in states 1 and 6 it is also
					// counted as entering. For example, qteprod 5 in state 1 gives qte 5 and qte2
					// 5, leaving the balance unchanged.
					var listchiff = li5.Select(l1 => new journalproduit()
					{
						qte2 = l1.qteprod,
						qte = l1.etatficheprodid == 1 || l1.etatficheprodid == 6 ? l1.qteprod : 0,
						date = l1.datesortie,
						totalttcnet = 0,
						typeid = 44,
						doclibelle = "Sortie Chiffrage " + l1.etatproductionlibelle,
						doctype = "Chiffrage",
						docnumero = l1.chiffragenumero,
						tiers = l1.affairelibelle + "-" + l1.produitlibelle
					});
					jr.AddRange(listchiff);
				}

				//Transformation
				if(mydbinit.modetransformation>0)
				{
					// Transformations where this product is the source are recorded as exits of
					// qtesource.
					List<bontransformation> litr = mycontext.bontransformations.AsNoTracking()
						.Where(x => x.siteid == Mysiteid && x.qtesource > 0 && x.produitsourceid == Myproduitid
					&& (x.datetransformation >= datedepart || datedepart == null || isinterval == true)
					&& (x.datetransformation >= datedebut || datedebut == null)
					&& (x.datetransformation < datefin || datefin == null)).ToList();

					var listtr = litr.Select(l1 => new journalproduit()
					{
						qte2 = l1.qtesource,
						date = l1.datetransformation,
						totalttcnet = 0,
						typeid = 7878,
						doclibelle = "Sortie Transformation " +  l1.transformationnumero.ToString(),
						doctype = "Transformation",
						docnumero = l1.transformationnumero
					});
					jr.AddRange(listtr);

					// A second query records transformations where this product is the target, as
					// entries of qtecible.
					litr = mycontext.bontransformations.AsNoTracking()
						.Where(x => x.siteid == Mysiteid && x.qtecible > 0 && x.produitcibleid == Myproduitid
					&& (x.datetransformation >= datedepart || datedepart == null || isinterval == true)
					&& (x.datetransformation >= datedebut || datedebut == null)
					&& (x.datetransformation < datefin || datefin == null)).ToList();

					listtr = litr.Select(l1 => new journalproduit()
					{
						qte=l1.qtecible,
						date = l1.datetransformation,
						totalttcnet = 0,
						typeid = 7878,
						doclibelle = "Entrée Transformation " + l1.transformationnumero.ToString(),
						doctype = "Transformation",
						docnumero = l1.transformationnumero
					});
					jr.AddRange(listtr);

				}

				//Inventaire
				if (isinterval)
				{
					var listinvD = mycontext.detinventaires.AsNoTracking()
							  .Where(x => x.siteid == Mysiteid && x.validee == true
							  && x.produitid == Myproduitid && ((x.produit2id == Myproduit2id && Myproduit2id != null)||Myproduit2id==null)
							  && (x.dateaffectaion > datedepart || datedepart == null || isinterval == true)
							  && (x.dateaffectaion >= datedebut || datedebut == null)
							  && (x.dateaffectaion <= datefin || datefin == null));
					var contextname0 = detinventaire.GetdetinventaireInfo(listinvD);
					var listinv = contextname0.ToList().Select(l1 => new journalproduit()
					{
						qte = l1.stockreel,
						date = l1.dateaffectaion,
						totalttcnet = l1.valeurstockttc,
						typeid = 98,
						doclibelle = "Inventaire AncienStock " + l1.stockactuelle.ToString("0.###") + " Ecart " + l1.ecart.ToString("0.###"),
						doctype = "Stock",
						docnumero = l1.inventaire.inventairenumero
					});
					jr.AddRange(listinv);

				}
				// getachat may return null, in which case no purchase rows are added.
				var listachats = getachat(datedepart, timedepart, datedebut, datefin, isinterval, listdet);

				if (listachats != null)
				{
					jr.AddRange(listachats);
				}

				// LINQ OrderBy is stable, so rows sharing a timestamp keep their insertion order.
				// The starting row therefore precedes same-time movements, and purchases come
				// last.
				detjournalproduits = new ObservableCollection<journalproduit>(jr.OrderBy(x => x.date.Date).ThenBy(x => x.date.TimeOfDay));

				decimal qtives = 0;
				Myqteentree = 0;
				Myqtesortie = 0;
				foreach (var le in detjournalproduits)
				{
					// A starting or inventory row resets the running balance and the totals to its
					// counted quantity; later rows accumulate from there.
					if(le.typeid==99 || le.typeid == 98)
					{
						Myqteentree = le.qte;
						Myqtesortie = 0;
						qtives = le.qte;
						le.qtestock = qtives;
					}
					else
					{
						// Example: start 10, a delivery out of 3, then a return entering 1 gives
						// balances 10, 7 and 8, with entered 11 and issued 3.
						Myqteentree += le.qte;
						Myqtesortie += le.qte2;
						qtives += le.qte - le.qte2;
						le.qtestock = qtives;
					}

				}
				RaisePropertyChanged("detjournalproduits");
				RaisePropertyChanged("Myqteentree");
				RaisePropertyChanged("Myqtesortie");
				// The real stock equals the entries since the last reset minus the exits, which
				// matches the final running balance.
				Myqtestockreel = Myqteentree - Myqtesortie;
				RaisePropertyChanged("Myqtestockreel");
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}
		}

	}
}
