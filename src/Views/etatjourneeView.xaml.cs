/*
 * Builds a day-end cash report for one cash journal and binds it to five grids: per-product,
 * per-subfamily and per-seller sales, a cash summary, and payment totals by mode. Afficher runs on
 * load or when the display button is clicked. It reloads the journal, sets the window title, and
 * calls Consulter. Consulter reads the journal's ticket lines and then takes one of two paths. For
 * a closed journal it shows the totals already stored on the journal. Otherwise it recomputes them
 * from tickets, expenses and settlements and writes them onto the in-memory journal. The
 * recalculate button forces that second path and saves the recomputed totals through a separate
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvalia.Model;
using Galvalia.ViewModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Cv = System.Convert;
using Microsoft.Win32;

namespace Galvalia.Views;

public partial class etatjourneeView : INotifyPropertyChanged
{
	/// <summary>
	/// Backing field for mycontext; stays null until the getter first runs.
	/// </summary>
	private departmentContext _context;

	/// <summary>
	/// Progress dialog created by each Afficher call and closed at the end of it, whether or not an
	/// exception occurred.
	/// </summary>
	private ProgressDialog pb;

	private ObservableCollection<detcticketsview> _Listedets;

	/// <summary>
	/// Lazily creates the shared context on first read. Every query in Consulter and Afficher goes
	/// through this instance; only brecalculer_Click saves through a context of its own.
	/// </summary>
	public departmentContext mycontext
	{
		get
		{
			return _context ?? (_context = new departmentContext());
		}
		set
		{
			_context = value;
			RaisePropertyChanged("mycontext");
		}
	}

	/// <summary>
	/// Zero until Afficher copies the id from the journal; Consulter returns immediately while it
	/// is zero or negative.
	/// </summary>
	private long Myjournalcaisseid { get; set; }

	/// <summary>
	/// Starts as the journal passed to the constructor. Afficher replaces it with a fresh untracked
	/// load, and Consulter either reads its stored totals or overwrites them.
	/// </summary>
	private journalcaisse Myjournalcaisse { get; set; }

	private List<employee> employees { get; set; } = new List<employee>();

	private List<journalcaisseview> journalcaisses { get; set; } = new List<journalcaisseview>();

	/// <summary>
	/// Per-product rows (sales and returns) for gridControl1, rebuilt by each Consulter call.
	/// </summary>
	private List<detcticketsview> detcticketViews { get; set; } = new List<detcticketsview>();

	/// <summary>
	/// Per-subfamily rows (sales and returns) for gridControl2.
	/// </summary>
	private List<detcticketsview> detcticketViewsbyfamille { get; set; } = new List<detcticketsview>();

	/// <summary>
	/// Per-seller rows for gridControl5; remise in these rows holds the seller's percentage share
	/// of net sales.
	/// </summary>
	private List<detcticketsview> detcticketViewsbyvendeur { get; set; } = new List<detcticketsview>();

	/// <summary>
	/// Labelled summary rows for gridControl3. Only description and totalttc are filled, plus
	/// Couleur and produitcode on the highlighted recette rows.
	/// </summary>
	private List<journalproduit> Caisse { get; set; } = new List<journalproduit>(7);

	/// <summary>
	/// Payment-mode rows for gridControl4, in a fixed order starting with cash.
	/// </summary>
	private List<journalproduit> Reglements { get; set; } = new List<journalproduit>();

	private List<journalproduit> chiffreaffaires { get; set; } = new List<journalproduit>();

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Raises PropertyChanged only when a handler is attached, so setting a property before binding
	/// is harmless.
	/// </summary>
	private void RaisePropertyChanged(string propertyName)
	{
		if (this.PropertyChanged != null)
		{
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Any exception during initialisation is swallowed, so the window can open without its data
	/// context set. The recalculate button is shown for every journal.
	/// </summary>
	public etatjourneeView(journalcaisse journalcaisse)
	{
		try
		{
			InitializeComponent();
			base.DataContext = this;
			Myjournalcaisse = journalcaisse;
			brecalculer.Visibility = Visibility.Visible;
		}
		catch (Exception)
		{
		}
	}

	private void MyPrint(object obj)
	{
	}

	private void Rr_Closed(object sender, EventArgs e)
	{
	}

	private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
	{
	}

	private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
	{
	}

	/// <summary>
	/// Hands the conditional-formatting value straight back as the cell appearance and marks the
	/// event handled so the grid's own logic is skipped.
	/// </summary>
	private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
	{
		try
		{
			e.Result = e.ConditionalValue;
			e.Handled = true;
		}
		catch (Exception)
		{
			throw;
		}
	}

	/// <summary>
	/// Detaches the data list from the grid when it unloads, so the grid holds no reference to the
	/// report rows.
	/// </summary>
	private void gridControl_Unloaded(object sender, RoutedEventArgs e)
	{
		try
		{
			((GridControl)sender).ItemsSource = null;
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Removes the journal menu entry, then disposes the shared context; any failure in either step
	/// is swallowed.
	/// </summary>
	private void btclose_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			DevAVDbViewModel.DefaultMenu.RemoveByid("journalcaisseCollectionView");
			mycontext.Dispose();
		}
		catch (Exception)
		{
		}
	}

	public virtual DateTime? datedebut { get; set; }

	public virtual DateTime? datefin { get; set; }

	/// <summary>
	/// Rebuilds every report list from the database and binds them to the grids. Exceptions are
	/// rethrown, so callers such as Afficher and brecalculer_Click show the message. Sorting and
	/// grouping happen in memory after the ticket lines are loaded once.
	/// </summary>
	private void Consulter()
	{
		try
		{
			// Guards against running before Afficher has set the id, as happens when the window
			// failed to load a journal.
			if (Myjournalcaisseid <= 0)
			{
				return;
			}

			// Fresh lists on each call, so a recalculation never appends to rows from a previous
			// run.
			journalcaisses = new List<journalcaisseview>();
			Reglements = new List<journalproduit>();
			Caisse = new List<journalproduit>();
			chiffreaffaires = new List<journalproduit>();
			detcticketViewsbyfamille = new List<detcticketsview>();
			detcticketViews = new List<detcticketsview>();
			// The only database read for line details. Everything below filters this in-memory
			// collection, ordered by ticket id.
			ObservableCollection<detcticketsview> details = new ObservableCollection<detcticketsview>(from x in mycontext.detcticketsviews
				where x.journalcaisseid == Myjournalcaisseid
				orderby x.cticketid
				select x);
			// Sales and returns are aggregated separately, so one product can show up as two rows,
			// one with retour false and one with retour true.
			List<detcticketsview> ventes = (from x in details
				where !x.retour
				select x).ToList();
			List<detcticketsview> retours = (from x in details
				where x.retour
				select x).ToList();
			// The grouping key depends on the size/colour setting: produit2id when it is on,
			// produitid otherwise. Only the key used is filled on the aggregate rows. The labels
			// and remise come from the first line of each group.
			if (mydbinit.Istaillecouleur)
			{
				// Per group, qte, totalttcnet and totalttc are sums. remise2 is totalttc minus
				// totalttcnet, floored at zero: 120 and 100 give 20, while 120 and 130 give 0. ttc
				// is the average gross price, totalttc / qte: 120 / 3 = 40, and 0 when qte is
				// zero.
				List<detcticketsview> ventesParProduit = (from x in ventes
					group x by x.produit2id into x
					select new detcticketsview
					{
						produit2id = x.Key,
						produitlibelle = x.FirstOrDefault().produitlibelle,
						reference = x.FirstOrDefault().reference,
						taillelibelle = x.FirstOrDefault().taillelibelle,
						couleurlibelle = x.FirstOrDefault().couleurlibelle,
						qte = x.Sum((detcticketsview j) => j.qte),
						remise = x.FirstOrDefault().remise,
						totalttcnet = x.Sum((detcticketsview j) => j.totalttcnet),
						totalttc = x.Sum((detcticketsview j) => j.totalttc),
						remise2 = ((!(x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet) > 0m)) ? 0m : (x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet))),
						ttc = ((x.Sum((detcticketsview j) => j.qte) > 0m) ? (x.Sum((detcticketsview j) => j.totalttc) / x.Sum((detcticketsview j) => j.qte)) : 0m),
						retour = false
					}).ToList();
				detcticketViews.AddRange(ventesParProduit);
				// Same aggregation for returned lines; these rows are flagged retour true so the
				// grid can tell them apart.
				List<detcticketsview> retoursParProduit = (from x in retours
					group x by x.produit2id into x
					select new detcticketsview
					{
						produit2id = x.Key,
						produitlibelle = x.FirstOrDefault().produitlibelle,
						reference = x.FirstOrDefault().reference,
						taillelibelle = x.FirstOrDefault().taillelibelle,
						couleurlibelle = x.FirstOrDefault().couleurlibelle,
						qte = x.Sum((detcticketsview j) => j.qte),
						remise = x.FirstOrDefault().remise,
						totalttcnet = x.Sum((detcticketsview j) => j.totalttcnet),
						totalttc = x.Sum((detcticketsview j) => j.totalttc),
						remise2 = ((!(x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet) > 0m)) ? 0m : (x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet))),
						ttc = ((x.Sum((detcticketsview j) => j.qte) > 0m) ? (x.Sum((detcticketsview j) => j.totalttc) / x.Sum((detcticketsview j) => j.qte)) : 0m),
						retour = true
					}).ToList();
				detcticketViews.AddRange(retoursParProduit);
			}
			else
			{
				// Without size/colour, lines of all variants of a product are summed into one row
				// keyed by produitid.
				List<detcticketsview> ventesParProduit = (from x in ventes
					group x by x.produitid into x
					select new detcticketsview
					{
						produitid = x.Key,
						produitlibelle = x.FirstOrDefault().produitlibelle,
						reference = x.FirstOrDefault().reference,
						taillelibelle = x.FirstOrDefault().taillelibelle,
						couleurlibelle = x.FirstOrDefault().couleurlibelle,
						qte = x.Sum((detcticketsview j) => j.qte),
						remise = x.FirstOrDefault().remise,
						totalttcnet = x.Sum((detcticketsview j) => j.totalttcnet),
						totalttc = x.Sum((detcticketsview j) => j.totalttc),
						remise2 = ((!(x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet) > 0m)) ? 0m : (x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet))),
						ttc = ((x.Sum((detcticketsview j) => j.qte) > 0m) ? (x.Sum((detcticketsview j) => j.totalttc) / x.Sum((detcticketsview j) => j.qte)) : 0m),
						retour = false
					}).ToList();
				detcticketViews.AddRange(ventesParProduit);
				List<detcticketsview> retoursParProduit = (from x in retours
					group x by x.produitid into x
					select new detcticketsview
					{
						produitid = x.Key,
						produitlibelle = x.FirstOrDefault().produitlibelle,
						reference = x.FirstOrDefault().reference,
						taillelibelle = x.FirstOrDefault().taillelibelle,
						couleurlibelle = x.FirstOrDefault().couleurlibelle,
						qte = x.Sum((detcticketsview j) => j.qte),
						remise = x.FirstOrDefault().remise,
						totalttcnet = x.Sum((detcticketsview j) => j.totalttcnet),
						totalttc = x.Sum((detcticketsview j) => j.totalttc),
						remise2 = ((!(x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet) > 0m)) ? 0m : (x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet))),
						ttc = ((x.Sum((detcticketsview j) => j.qte) > 0m) ? (x.Sum((detcticketsview j) => j.totalttc) / x.Sum((detcticketsview j) => j.qte)) : 0m),
						retour = true
					}).ToList();
				detcticketViews.AddRange(retoursParProduit);
			}

			// Sales and return rows are then interleaved by descending net amount rather than kept
			// in two blocks.
			detcticketViews = detcticketViews.OrderByDescending((detcticketsview x) => x.totalttcnet).ToList();
			// Subfamily totals use the same sums and remise2/ttc formulas as the product rows,
			// grouped by sousfamilleid.
			List<detcticketsview> ventesParFamille = (from x in ventes
				group x by x.sousfamilleid into x
				select new detcticketsview
				{
					sousfamilleid = x.Key,
					sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
					qte = x.Sum((detcticketsview j) => j.qte),
					remise = x.FirstOrDefault().remise,
					totalttcnet = x.Sum((detcticketsview j) => j.totalttcnet),
					totalttc = x.Sum((detcticketsview j) => j.totalttc),
					remise2 = ((!(x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet) > 0m)) ? 0m : (x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet))),
					ttc = ((x.Sum((detcticketsview j) => j.qte) > 0m) ? (x.Sum((detcticketsview j) => j.totalttc) / x.Sum((detcticketsview j) => j.qte)) : 0m),
					retour = false
				}).ToList();
			detcticketViewsbyfamille.AddRange(ventesParFamille);
			List<detcticketsview> retoursParFamille = (from x in retours
				group x by x.sousfamilleid into x
				select new detcticketsview
				{
					sousfamilleid = x.Key,
					sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
					qte = x.Sum((detcticketsview j) => j.qte),
					remise = x.FirstOrDefault().remise,
					totalttcnet = x.Sum((detcticketsview j) => j.totalttcnet),
					totalttc = x.Sum((detcticketsview j) => j.totalttc),
					remise2 = ((!(x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet) > 0m)) ? 0m : (x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet))),
					ttc = ((x.Sum((detcticketsview j) => j.qte) > 0m) ? (x.Sum((detcticketsview j) => j.totalttc) / x.Sum((detcticketsview j) => j.qte)) : 0m),
					retour = true
				}).ToList();
			detcticketViewsbyfamille.AddRange(retoursParFamille);
			// Sorted by net amount, highest first, after the sales and return rows are combined.
			detcticketViewsbyfamille = detcticketViewsbyfamille.OrderByDescending((detcticketsview x) => x.totalttcnet).ToList();
			// A closed journal is shown from its stored totals with no further queries. Both
			// branches insert the summary rows in the same order, so the grid layout does not
			// depend on closure state.
			if (Myjournalcaisse.isclosed)
			{
				// Each Insert uses a position equal to the current count, so rows effectively
				// append in the order written.
				int position = 0;
				journalproduit ventesReglees = new journalproduit
				{
					description = "VENTES REGLEES",
					totalttc = Myjournalcaisse.ventereglee
				};
				Caisse.Insert(position, ventesReglees);
				position++;
				journalproduit acomptesNv = new journalproduit
				{
					description = "ACOMPTES ( N.V )",
					totalttc = Myjournalcaisse.acomptenewticket
				};
				Caisse.Insert(position, acomptesNv);
				position++;
				journalproduit acomptesAv = new journalproduit
				{
					description = "ACOMPTES ( A.V )",
					totalttc = Myjournalcaisse.complementacompte
				};
				Caisse.Insert(position, acomptesAv);
				position++;
				journalproduit retoursLigne = new journalproduit
				{
					description = "RETOURS",
					totalttc = Myjournalcaisse.retourticket
				};
				Caisse.Insert(position, retoursLigne);
				position++;
				journalproduit recetteBrute = new journalproduit
				{
					description = "RECETTE BRUTE",
					totalttc = Myjournalcaisse.recettebrut,
					Couleur = "recettebrutcolor",
					produitcode = "recettebrutalign"
				};
				Caisse.Insert(position, recetteBrute);
				position++;
				journalproduit depensesLigne = new journalproduit
				{
					description = "DEPENSES",
					totalttc = Myjournalcaisse.depensedivers
				};
				Caisse.Insert(position, depensesLigne);
				position++;
				journalproduit acomptesPersonnels = new journalproduit
				{
					description = "ACOMPTES PERSONNELS",
					totalttc = Myjournalcaisse.acomptepersonnel
				};
				Caisse.Insert(position, acomptesPersonnels);
				position++;
				journalproduit commissions = new journalproduit
				{
					description = "Commission PERSONNELS",
					totalttc = Myjournalcaisse.totalcommission
				};
				Caisse.Insert(position, commissions);
				position++;
				journalproduit recetteNette = new journalproduit
				{
					description = "RECETTE NETTE",
					totalttc = Myjournalcaisse.recettenet,
					Couleur = "recettenetcolor",
					produitcode = "recettenetalign"
				};
				Caisse.Insert(position, recetteNette);
				// The variable is reused for the RECETTE PHYSIQUE row; the RECETTE NETTE row is
				// already in the list, so reassigning it does not affect that row.
				recetteNette = new journalproduit
				{
					description = "RECETTE PHYSIQUE",
					totalttc = Myjournalcaisse.recettephysique,
					Couleur = "recettenetcolor",
					produitcode = "recettenetalign"
				};
				position++;
				Caisse.Insert(position, recetteNette);
				position++;
				journalproduit coupon = new journalproduit
				{
					description = "Coupon ",
					totalttc = Myjournalcaisse.totalcoupon
				};
				Caisse.Insert(position, coupon);
				position++;
				journalproduit credit = new journalproduit
				{
					description = "Crédit",
					totalttc = Myjournalcaisse.totalcredit
				};
				Caisse.Insert(position, credit);
				position++;
				journalproduit creditAcompte = new journalproduit
				{
					description = "Crédit Acompte",
					totalttc = Myjournalcaisse.totalcreditacompte
				};
				Caisse.Insert(position, creditAcompte);
				position++;
				journalproduit offre = new journalproduit
				{
					description = "Offre",
					totalttc = Myjournalcaisse.totaloffre
				};
				Caisse.Insert(position, offre);
				// Payment rows are built in their own list with a separate position counter,
				// starting at zero.
				int positionReglement = 0;
				journalproduit reglement = new journalproduit
				{
					description = "Espèces",
					totalttc = Myjournalcaisse.totalespece
				};
				Reglements.Insert(positionReglement, reglement);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Depenses",
					totalttc = Myjournalcaisse.totaldepense
				};
				Reglements.Insert(positionReglement, reglement);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Espèces Net",
					totalttc = Myjournalcaisse.totalespecenet
				};
				Reglements.Insert(positionReglement, reglement);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Chèques",
					totalttc = Myjournalcaisse.totalcheque
				};
				Reglements.Insert(positionReglement, reglement);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Carte Crédit",
					totalttc = Myjournalcaisse.totaltpe
				};
				Reglements.Insert(positionReglement, reglement);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Bon d'achats",
					totalttc = Myjournalcaisse.totalbonconvention
				};
				Reglements.Insert(positionReglement, reglement);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Chèque Cadeau",
					totalttc = Myjournalcaisse.totaltkresto
				};
				Reglements.Insert(positionReglement, reglement);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Autres",
					totalttc = Myjournalcaisse.totalregautre
				};
				Reglements.Insert(positionReglement, reglement);
			}
			else
			{
				// An open journal, or one forced open by brecalculer_Click, is recomputed from its
				// tickets, expenses and settlements. Each total is shown and also stored on
				// Myjournalcaisse, which is what brecalculer_Click later saves.
				ObservableCollection<cticketsview> tickets = new ObservableCollection<cticketsview>(from x in mycontext.cticketsviews
					where x.journalcaisseid == Myjournalcaisseid
					orderby x.cticketid
					select x);
				ObservableCollection<depensesview> depenses = new ObservableCollection<depensesview>(from x in mycontext.depensesviews
					where x.journalcaisseid == Myjournalcaisseid
					orderby x.depenseid
					select x);
				ObservableCollection<creglementsview> creglements = new ObservableCollection<creglementsview>(from x in mycontext.creglementsviews
					where x.journalcaisseid == Myjournalcaisseid
					orderby x.creglementid
					select x);
				// Settlements counted as cash received: positive amounts, plus any line described
				// "Retour Argent" or of mode 8 whatever its sign. Mode 7 lines are always excluded
				// here and summed separately into totalOffre.
				List<creglementsview> reglementsRetenus = (from x in creglements
					where (x.montant > 0m || x.description == "Retour Argent" || x.modereglementid == 8) && x.modereglementid != 7
					select x).ToList();
				decimal totalOffre = creglements.Where((creglementsview x) => x.modereglementid == 7).Sum((creglementsview x) => x.montant);
				// Difference amounts carried by mode 8 settlements. They are added back to the
				// gross takings and subtracted from sales settled.
				decimal ecartBons = creglements.Where((creglementsview x) => x.modereglementid == 8).Sum((creglementsview x) => x.montantecart);
				// Sum of the retained settlements.
				decimal totalEncaisse = (from x in reglementsRetenus
					where x.modereglementid != 7
					select x).Sum((creglementsview x) => x.montant);
				// Tickets in this journal that carry a deposit and still have more than 0.01 left
				// to pay.
				List<long> ticketsAcompte = (from x in tickets
					where x.acompte > 0m && x.netapayer > 0.01m
					select x.cticketid).ToList();
				// Deposits on new sales: type 1 settlements that point at one of those tickets.
				decimal acomptesNouvellesVentes = (from x in reglementsRetenus
					where x.typeid == 1 && ticketsAcompte.Contains(x.documentid)
					select x).Sum((creglementsview x) => x.montant);
				List<long> ticketIds = (from x in tickets
					select x.cticketid).ToList();
				// Type 1 positive settlements whose document is not a ticket of this journal, so
				// they complete deposits taken outside this journal's tickets.
				decimal complementsAcompte = (from x in reglementsRetenus
					where (x.typeid == 1) && !ticketIds.Contains(x.documentid) && x.montant > 0m
					select x).Sum((creglementsview x) => x.montant);
				int position = 0;
				// VENTES REGLEES is what was received minus deposits and mode-8 differences.
				// Example: received 1000, new-sale deposits 150, complements 50, difference 20
				// gives 1000 - (150 + 50 + 20) = 780.
				journalproduit ventesReglees = new journalproduit
				{
					description = "VENTES REGLEES",
					totalttc = totalEncaisse - (acomptesNouvellesVentes + complementsAcompte + ecartBons)
				};
				Caisse.Insert(position, ventesReglees);
				Myjournalcaisse.ventereglee = totalEncaisse - (acomptesNouvellesVentes + complementsAcompte + ecartBons);
				// The stored difference combines the mode 8 differences with those of mode 55
				// settlements.
				Myjournalcaisse.totalecart = ecartBons + creglements.Where((creglementsview x) => x.modereglementid == 55).Sum((creglementsview x) => x.montantecart);
				journalproduit acomptesNv = new journalproduit
				{
					description = "ACOMPTES ( N.V )",
					totalttc = acomptesNouvellesVentes
				};
				position++;
				Caisse.Insert(position, acomptesNv);
				Myjournalcaisse.acomptenewticket = acomptesNouvellesVentes;
				position++;
				journalproduit acomptesAv = new journalproduit
				{
					description = "ACOMPTES ( A.V )",
					totalttc = complementsAcompte
				};
				Caisse.Insert(position, acomptesAv);
				Myjournalcaisse.complementacompte = complementsAcompte;
				position++;
				// Sum of totalttc over tickets flagged as returns, computed once for the row and
				// again for the stored field.
				journalproduit retoursLigne = new journalproduit
				{
					description = "RETOURS",
					totalttc = tickets.Where((cticketsview x) => x.retour).Sum((cticketsview x) => x.totalttc)
				};
				Caisse.Insert(position, retoursLigne);
				Myjournalcaisse.retourticket = tickets.Where((cticketsview x) => x.retour).Sum((cticketsview x) => x.totalttc);
				position++;
				// Gross takings add the mode 8 differences back onto the amount received: 1000 +
				// 20 = 1020.
				journalproduit recetteBrute = new journalproduit
				{
					description = "RECETTE BRUTE",
					totalttc = totalEncaisse + ecartBons,
					Couleur = "recettebrutcolor",
					produitcode = "recettebrutalign"
				};
				Caisse.Insert(position, recetteBrute);
				Myjournalcaisse.recettebrut = totalEncaisse + ecartBons;
				// Expense families 7, 12 and 13 are split out below. Divers, personnel and
				// commission together cover every expense exactly once, so their sum equals
				// totaldepense.
				List<depensesview> depensesDivers = (from x in depenses
					where x.familledepenseid != 12 && x.familledepenseid != 7 && x.familledepenseid != 13
					select x).ToList();
				journalproduit depensesDiv = new journalproduit
				{
					description = "DEPENSES DIV",
					totalttc = depensesDivers.Sum((depensesview x) => x.montant)
				};
				position++;
				Caisse.Insert(position, depensesDiv);
				Myjournalcaisse.depensedivers = depensesDivers.Sum((depensesview x) => x.montant);
				// Families 7 and 12 form the ACOMPTES PERSONNELS row.
				List<depensesview> depensesPersonnel = (from x in depenses
					where x.familledepenseid == 7 || x.familledepenseid == 12
					select x).ToList();
				journalproduit acomptesPersonnels = new journalproduit
				{
					description = "ACOMPTES PERSONNELS",
					totalttc = depensesPersonnel.Sum((depensesview x) => x.montant)
				};
				position++;
				Caisse.Insert(position, acomptesPersonnels);
				Myjournalcaisse.acomptepersonnel = depensesPersonnel.Sum((depensesview x) => x.montant);
				// Family 13 alone forms the commission row.
				decimal totalCommission = (from x in depenses
					where x.familledepenseid == 13
					select x).Sum((depensesview x) => x.montant);
				journalproduit commissions = new journalproduit
				{
					description = "Commission PERSONNELS",
					totalttc = totalCommission
				};
				position++;
				Caisse.Insert(position, commissions);
				Myjournalcaisse.totalcommission = totalCommission;
				// All expenses regardless of family; used for RECETTE NETTE and the cash-net
				// figure.
				decimal totalDepenses = depenses.Sum((depensesview x) => x.montant);
				Myjournalcaisse.totaldepense = totalDepenses;
				position++;
				// Net takings are gross takings minus all expenses. Example: 1020 - 300 = 720.
				decimal recetteNetteMontant = totalEncaisse + ecartBons - totalDepenses;
				journalproduit recetteNette = new journalproduit
				{
					description = "RECETTE NETTE",
					totalttc = recetteNetteMontant,
					Couleur = "recettenetcolor",
					produitcode = "recettenetalign"
				};
				Caisse.Insert(position, recetteNette);
				Myjournalcaisse.recettenet = recetteNetteMontant;
				position++;
				// Physical takings are not derived here; the row shows zero and the stored field
				// is reset to zero on each recomputation.
				recetteNette = new journalproduit
				{
					description = "RECETTE PHYSIQUE",
					totalttc = 0m,
					Couleur = "recettenetcolor",
					produitcode = "recettenetalign"
				};
				Caisse.Insert(position, recetteNette);
				Myjournalcaisse.recettephysique = 0m;
				position++;
				// Coupon total includes both the amount and the difference of mode 9 settlements.
				decimal totalCoupon = creglements.Where((creglementsview x) => x.modereglementid == 9).Sum((creglementsview x) => x.montant + x.montantecart);
				Myjournalcaisse.totalcoupon = totalCoupon;
				journalproduit coupon = new journalproduit
				{
					description = "Coupon ",
					totalttc = Myjournalcaisse.totalcoupon
				};
				Caisse.Insert(position, coupon);
				position++;
				// Credit is the unpaid balance of sale tickets that took no deposit; returns and
				// fully paid tickets add nothing.
				decimal totalCredit = (from x in tickets
					where !x.retour && x.netapayer > 0m && x.acompte == 0m
					select x).Sum((cticketsview x) => x.netapayer);
				journalproduit credit = new journalproduit
				{
					description = "Crédit",
					totalttc = totalCredit
				};
				Caisse.Insert(position, credit);
				Myjournalcaisse.totalcredit = totalCredit;
				position++;
				// Same unpaid balance, but only for sale tickets that did take a deposit, so the
				// two credit rows never count the same ticket.
				decimal totalCreditAcompte = (from x in tickets
					where !x.retour && x.netapayer > 0m && x.acompte > 0m
					select x).Sum((cticketsview x) => x.netapayer);
				journalproduit creditAcompte = new journalproduit
				{
					description = "Crédit Acompte",
					totalttc = totalCreditAcompte
				};
				Caisse.Insert(position, creditAcompte);
				Myjournalcaisse.totalcreditacompte = totalCreditAcompte;
				position++;
				journalproduit offre = new journalproduit
				{
					description = "Offre",
					totalttc = totalOffre
				};
				Caisse.Insert(position, offre);
				Myjournalcaisse.totaloffre = totalOffre;
				int positionReglement = 0;
				// Cash net is mode 1 settlements minus all expenses. Example: 600 cash and 300
				// expenses gives 300. The value is negative when expenses exceed cash.
				decimal especesNet = creglements.Where((creglementsview x) => x.modereglementid == 1).Sum((creglementsview x) => x.montant) - Myjournalcaisse.totaldepense;
				journalproduit reglement = new journalproduit
				{
					description = "Espèces",
					totalttc = creglements.Where((creglementsview x) => x.modereglementid == 1).Sum((creglementsview x) => x.montant)
				};
				Reglements.Insert(positionReglement, reglement);
				Myjournalcaisse.totalespece = creglements.Where((creglementsview x) => x.modereglementid == 1).Sum((creglementsview x) => x.montant);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Depenses",
					totalttc = Myjournalcaisse.totaldepense
				};
				Reglements.Insert(positionReglement, reglement);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Espèces Net",
					totalttc = especesNet
				};
				Reglements.Insert(positionReglement, reglement);
				Myjournalcaisse.totalespecenet = especesNet;
				positionReglement++;
				decimal totalCheques = creglements.Where((creglementsview x) => x.modereglementid == 2).Sum((creglementsview x) => x.montant);
				reglement = new journalproduit
				{
					description = "Chèques",
					totalttc = totalCheques
				};
				Reglements.Insert(positionReglement, reglement);
				Myjournalcaisse.totalcheque = totalCheques;
				positionReglement++;
				decimal totalCarte = creglements.Where((creglementsview x) => x.modereglementid == 4).Sum((creglementsview x) => x.montant);
				reglement = new journalproduit
				{
					description = "Carte Crédit",
					totalttc = totalCarte
				};
				Reglements.Insert(positionReglement, reglement);
				Myjournalcaisse.totaltpe = totalCarte;
				positionReglement++;
				// Mode 8 settlements summed by amount; their differences were handled in
				// ecartBons.
				decimal totalBons = creglements.Where((creglementsview x) => x.modereglementid == 8).Sum((creglementsview x) => x.montant);
				reglement = new journalproduit
				{
					description = "Bons d'achat",
					totalttc = totalBons
				};
				Reglements.Insert(positionReglement, reglement);
				Myjournalcaisse.totalbonconvention = totalBons;
				decimal totalChequeCadeau = creglements.Where((creglementsview x) => x.modereglementid == 5).Sum((creglementsview x) => x.montant);
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Chèque Cadeau",
					totalttc = totalChequeCadeau
				};
				Reglements.Insert(positionReglement, reglement);
				Myjournalcaisse.totaltkresto = totalChequeCadeau;
				// Autres is the remainder: all settlement amounts minus the other listed modes,
				// minus cash net, and minus the three expense groups. Example: settlements 2000,
				// cheque gift 50, cash net 300, cheques 400, card 700, vouchers 100, expenses 150
				// + 100 + 50 gives 2000 - 1850 = 150.
				decimal totalAutres = creglements.Sum((creglementsview x) => x.montant) - totalChequeCadeau - especesNet - totalCheques - totalCarte - totalBons - Myjournalcaisse.depensedivers - Myjournalcaisse.acomptepersonnel - Myjournalcaisse.totalcommission;
				positionReglement++;
				reglement = new journalproduit
				{
					description = "Autres",
					totalttc = totalAutres
				};
				Reglements.Insert(positionReglement, reglement);
				Myjournalcaisse.totalregautre = totalAutres;
			}

			// Net total of all lines, returns included. It is the denominator for each seller's
			// share below.
			decimal totalttc = details.Sum((detcticketsview x) => x.totalttcnet);
			// Seller rows mix sales and returns. ttc comes from the seller's first line, not an
			// average. remise holds the share of net sales: 250 of 1000 gives 25, and 0 when the
			// total is zero.
			detcticketViewsbyvendeur = (from x in details
				group x by x.employeeid into x
				select new detcticketsview
				{
					employeeid = x.Key,
					employee = x.FirstOrDefault().employee,
					qte = x.Sum((detcticketsview j) => j.qte),
					ttc = x.FirstOrDefault().ttc,
					totalttcnet = x.Sum((detcticketsview j) => j.totalttcnet),
					remise2 = ((!(x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet) > 0m)) ? 0m : (x.Sum((detcticketsview j) => j.totalttc) - x.Sum((detcticketsview j) => j.totalttcnet))),
					remise = (totalttc != 0m) ? (x.Sum((detcticketsview j) => j.totalttcnet) / totalttc * 100m) : 0m
				}).ToList();
			detcticketViewsbyvendeur = detcticketViewsbyvendeur.OrderByDescending((detcticketsview x) => x.totalttcnet).ToList();
			// Grids are rebound to the new list instances on every call, since the fields were
			// replaced above.
			gridControl1.ItemsSource = detcticketViews;
			gridControl2.ItemsSource = detcticketViewsbyfamille;
			gridControl3.ItemsSource = Caisse;
			gridControl4.ItemsSource = Reglements;
			gridControl5.ItemsSource = detcticketViewsbyvendeur;
		}
		catch (Exception)
		{
			// Rethrown so the caller's handler shows the error and no partial binding is reported
			// as success.
			throw;
		}
	}

	/// <summary>
	/// Full refresh: reloads the journal so stored totals and closure state are current, updates
	/// the title, then rebuilds the report. Errors appear in a message box and the progress dialog
	/// is still closed.
	/// </summary>
	private void Afficher(object obj)
	{
		try
		{
			pb = new ProgressDialog();
			pb.SetProgressProprity(1.0, 100.0, issplash: false);
			pb.Show();
			pb.UpdateProgress(10.0);
			if (Myjournalcaisse != null)
			{
				// The id is captured before the reload, because the reload replaces the object it
				// came from.
				Myjournalcaisseid = Myjournalcaisse.journalcaisseid;
				// Reloaded without tracking, so changes made later by Consulter are never saved
				// through mycontext. If no row matches, the title line below throws and the
				// message is shown.
				Myjournalcaisse = journalcaisse.GetjournalcaisseInfo3(from x in mycontext.journalcaisses.AsNoTracking()
					where x.journalcaisseid == Myjournalcaisseid
					select x).FirstOrDefault();
				// Title shows site, register number, opening date and time (12-hour clock),
				// closure state and user.
				string title = "CLÔTURE DE LA CAISSE " + Myjournalcaisse.site.libelle + "  ||  CAISSE N° " + Myjournalcaisse.caisse.numero + " " + Myjournalcaisse.dateouverture.ToString("dd-MM-yyyy hh:mm") + " - " + (Myjournalcaisse.isclosed ? "CAISSE CLÔTURÉE" : "CAISSE NON CLÔTURÉE") + " || OUVRIR PAR " + Myjournalcaisse.user;
				base.Title = title;
			}

			// Consulter leaves its lists empty for a missing journal, because the id stays zero.
			Consulter();
			pb.UpdateProgress(50.0);
			pb.UpdateProgress(60.0);
			pb.UpdateProgress(100.0);
		}
		catch (Exception ex)
		{
			DXMessageBox.Show(ex.Message);
		}

		// Runs after the catch, so the dialog closes on both success and failure.
		if (pb != null)
		{
			pb.Close();
		}
	}

	public ObservableCollection<detcticketsview> Listedets
	{
		get
		{
			return _Listedets;
		}
		set
		{
			_Listedets = value;
			RaisePropertyChanged("Listedets");
		}
	}

	private void btnfiltre_Click(object sender, RoutedEventArgs e)
	{
	}

	private void SimpleButton_Click(object sender, RoutedEventArgs e)
	{
	}

	private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
	{
	}

	private void btremplir_Click(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Same refresh as on window load.
	/// </summary>
	private void bafficher_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			Afficher(null);
		}
		catch (Exception)
		{
		}
	}

	private void SplitButton_Click(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Prints the three detail lists from the last Consulter run; before any run they are the empty
	/// initial lists.
	/// </summary>
	private void bprint_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// Returns silently when the user lacks the print right. If the check itself throws,
			// the exception is ignored and printing goes ahead.
			try
			{
				if (!mydbinit.verifdroitbyname("printjournalcaisse"))
				{
					return;
				}
			}
			catch (Exception)
			{
			}

			mycalcul.printetatjournee(Myjournalcaisse, detcticketViews, detcticketViewsbyfamille, detcticketViewsbyvendeur);
		}
		catch (Exception)
		{
		}
	}

	private string indicateurlib { get; set; }

	private void btprint2_Click(object sender, RoutedEventArgs e)
	{
	}

	private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
	}

	/// <summary>
	/// The report is built once when the window loads; errors surface through Afficher's message
	/// box.
	/// </summary>
	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		try
		{
			Afficher(null);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Forces recomputation from live data and saves the result onto the journal row, even for a
	/// journal already closed.
	/// </summary>
	private void brecalculer_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// Only steers Consulter into the recompute branch. The row saved below keeps its own
			// stored closure flag, because that field is not copied.
			Myjournalcaisse.isclosed = false;
			// Must run before the copy, since it fills the totals on Myjournalcaisse that are
			// written back below.
			Consulter();
			using departmentContext context = new departmentContext();
			// Myjournalcaisseid must already be set by Afficher, and the record must still exist.
			// Otherwise the result is null and the exception is shown.
			journalcaisse journalcaisse = context.journalcaisses.Where((journalcaisse x) => x.journalcaisseid == Myjournalcaisseid).FirstOrDefault();
			// Field-by-field copy of the recomputed totals onto the freshly loaded row; any field
			// not listed keeps its stored value.
			journalcaisse.ventereglee = Myjournalcaisse.ventereglee;
			journalcaisse.retourticket = Myjournalcaisse.retourticket;
			journalcaisse.acomptenewticket = Myjournalcaisse.acomptenewticket;
			journalcaisse.complementacompte = Myjournalcaisse.complementacompte;
			journalcaisse.recettebrut = Myjournalcaisse.recettebrut;
			journalcaisse.totaldepense = Myjournalcaisse.totaldepense;
			journalcaisse.depensedivers = Myjournalcaisse.depensedivers;
			journalcaisse.acomptepersonnel = Myjournalcaisse.acomptepersonnel;
			journalcaisse.recettenet = Myjournalcaisse.recettenet;
			journalcaisse.totalecart = Myjournalcaisse.totalecart;
			journalcaisse.totalespece = Myjournalcaisse.totalespece;
			journalcaisse.totalespecenet = Myjournalcaisse.totalespecenet;
			journalcaisse.totalcheque = Myjournalcaisse.totalcheque;
			journalcaisse.totaltpe = Myjournalcaisse.totaltpe;
			journalcaisse.totalregautre = Myjournalcaisse.totalregautre;
			journalcaisse.totaltkresto = Myjournalcaisse.totaltkresto;
			journalcaisse.totalcredit = Myjournalcaisse.totalcredit;
			journalcaisse.totalcreditacompte = Myjournalcaisse.totalcreditacompte;
			journalcaisse.totalbonconvention = Myjournalcaisse.totalbonconvention;
			journalcaisse.totalcommission = Myjournalcaisse.totalcommission;
			journalcaisse.totalcoupon = Myjournalcaisse.totalcoupon;
			journalcaisse.totaloffre = Myjournalcaisse.totaloffre;
			// Marking the entity Modified makes SaveChanges write every column of the row, not
			// only the copied ones.
			context.journalcaisses.Attach(journalcaisse);
			context.Entry(journalcaisse).State = EntityState.Modified;
			context.SaveChanges();
		}
		catch (Exception ex)
		{
			DXMessageBox.Show(ex.Message);
		}
	}
}
