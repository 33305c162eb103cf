/*
 * Fills the detail grids of the payment window with the open documents of the current client
 * (Myclientid) that still carry an unpaid amount, then sets which grid columns show. With mode 1
 * it rebuilds the row collections from scratch and picks the source tables by Mytypeid. Each
 * record becomes a Detailreglements row whose resteapaye is the total minus what is already paid
 * and whose montantaffecte starts at zero. Rows go into Listedet2s and, for some types, a second
 * set goes into Listedetaffectavs; Listedetaffects then becomes a copy of Listedet2s.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
	public partial class creglementwindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Any mode other than 1 leaves every collection and selection as it is and only reapplies
		/// the column layout below.
		/// </summary>
		public void remplir_gridreglementdet(int modeaffcihage)
		{
// Any exception from the queries or the grid setup is shown to the user in a message box instead
// of reaching the caller.
try
{
string libelle = "";
if (modeaffcihage == 1)
{
// The collections are replaced and the selections cleared first, so rows or selections from a
// previous client or type never remain. A Mytypeid not handled by the switch leaves all lists
// empty.
Listedet2s = new ObservableCollection<Detailreglements>();
Listedetaffects = new ObservableCollection<Detailreglements>();
Listedetaffectavs = new ObservableCollection<Detailreglements>();
Listedetaffectimps = new ObservableCollection<Detailreglements>();
SelectedItems = null;
SelectedItemavs = null;
int num = Mytypeid;
switch (num)
{
case 77:
{
// For type 77, only entries with status 4 whose net amount minus the unpaid deposit, rounded to
// three decimals, is above 0.010 are loaded. For example, 50.000 - 49.995 = 0.005 is skipped,
// while 50.000 - 20.000 = 30.000 gives a row with resteapaye 30.000.
foreach (creglement item in creglement.GetfichesuivedetInfo(from x in mycontext.creglements.AsNoTracking()
																						  where (x.statusreglementid == 4) && (x.clientid==Myclientid) && Math.Round(x.montantnet-x.acompteimpaye,3)>0.010m
																						  orderby x.echeance , x.creglementid
																						  select x).ToList())
				{
					// The label is read from the mode navigation without a null check, unlike the
					// invoice case below. A null there goes to the outer catch and ends the whole
					// fill.
					libelle = item.modereglement.libelle;
					var element = new Detailreglements
					{
						typelib = "IMP",
						id = item.creglementid,
						numero = item.creglementid,
						numero2 = item.numero,
						libelle = libelle,
						date = item.date,
						totalttc = item.montantnet,
						dejapaye = item.acompteimpaye,
						resteapaye = item.montantnet - item.acompteimpaye,
						montantaffecte = 0m
					};
					Listedet2s.Add(element);
				}
				// Listedetaffectimps is built from the items of Listedet2s as a separate
				// collection, so later adds or removes in one do not change the other.
				Listedetaffectimps = new ObservableCollection<Detailreglements>(Listedet2s);
				break;
			}
			case 0:
			{
				// For type 0, invoices with a rounded net amount above 0.010 are listed by date
				// then number. resteapaye is totalttc minus acompte, e.g. 118.000 - 18.000 =
				// 100.000.
				foreach (cfacture item3 in cfacture.GetfactureInfo(from x in mycontext.cfactures.AsNoTracking()
																				  where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0.010m
																				  orderby x.cfacturedate, x.cfacturenumero
																				  select x).ToList())
				{
					// An invoice without a type gets an empty label instead of failing.
					libelle = ((item3.typefacture != null) ? item3.typefacture.libelle : "");
					var element2 = new Detailreglements
					{
						typelib = "F",
						id = item3.cfactureid,
						numero = item3.cfacturenumero,
						libelle = libelle,
						date = item3.cfacturedate,
						totalttc = item3.totalttc,
						rs = item3.totalrs,
						rspaye = item3.rspaye,
						dejapaye = item3.acompte,
						resteapaye = item3.totalttc - item3.acompte,
						montantaffecte = 0m
					};
				Listedet2s.Add(element2);
				}

				// For type 0, credit notes go into the separate Listedetaffectavs list, not into
				// Listedet2s, so they stay apart from the invoices.
				foreach (cavoir item5 in (from x in mycontext.cavoirs.AsNoTracking()
																	  where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0.010m
																	  orderby x.cavoirdate, x.cavoirnumero
																	  select x).ToList())
				{
					var element3 = new Detailreglements
					{
						typelib = "AV",
						id = item5.cavoirid,
						numero = item5.cavoirnumero,
						date = item5.cavoirdate,
						totalttc = item5.totalttc,
						rs = item5.totalrs,
						rspaye = item5.rspaye,
						dejapaye = item5.acompte,
						resteapaye = item5.totalttc - item5.acompte,
						montantaffecte = 0m
					};
				Listedetaffectavs.Add(element3);
				}

				break;
			}
			case 99:
			{
				foreach (cavoir item9 in (from x in mycontext.cavoirs.AsNoTracking()
																	 where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0.010m
																	 orderby x.cavoirdate, x.cavoirnumero
																	 select x).ToList())
				{
					var element5 = new Detailreglements
					{
						typelib = "AV",
						id = item9.cavoirid,
						numero = item9.cavoirnumero,
						date = item9.cavoirdate,
						totalttc = item9.totalttc,
						rs = item9.totalrs,
						rspaye = item9.rspaye,
						dejapaye = item9.acompte,
						resteapaye = item9.totalttc - item9.acompte,
						montantaffecte = 0m
					};
				Listedet2s.Add(element5);
				}

				break;
			}				
			case 98:
			{
				// Here the rounded net amount only has to be above zero, so a note with 0.005
				// still appears, while the other queries require more than 0.010.
				foreach (cbr item11 in (from x in mycontext.cbrs.AsNoTracking()
																where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0m
																orderby x.cbrdate, x.cbrnumero
																select x).ToList())
				{
					var element6 = new Detailreglements
					{
						typelib = "BR",
						id = item11.cbrid,
						numero = item11.cbrid,
						date = item11.cbrdate,
						totalttc = item11.totalttc,
						rs = 0m,
						rspaye = 0m,
						dejapaye = item11.acompte,
						resteapaye = item11.totalttc - item11.acompte,
						montantaffecte = 0m
					};
				Listedet2s.Add(element6);
				}

				break;
			}
			case 5:
			{
				foreach (cavoir item13 in (from x in mycontext.cavoirs.AsNoTracking()
																	 where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0.010m
																	 orderby x.cavoirdate, x.cavoirnumero
																	 select x).ToList())
				{
					var element7 = new Detailreglements
					{
						typelib = "AV",
						id = item13.cavoirid,
						numero = item13.cavoirnumero,
						date = item13.cavoirdate,
						totalttc = item13.totalttc,
						rs = item13.totalrs,
						rspaye = item13.rspaye,
						dejapaye = item13.acompte,
						resteapaye = item13.totalttc - item13.acompte,
						montantaffecte = 0m
					};
				Listedet2s.Add(element7);
				}

				break;
			}				
			case 6:
			{
				foreach (cbr item15 in (from x in mycontext.cbrs.AsNoTracking()
																where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0m
																orderby x.cbrdate, x.cbrnumero
																select x).ToList())
				{
					var element8 = new Detailreglements
					{
						typelib = "BR",
						id = item15.cbrid,
						numero = item15.cbrid,
						date = item15.cbrdate,
						totalttc = item15.totalttc,
						rs = 0m,
						rspaye = 0m,
						dejapaye = item15.acompte,
						resteapaye = item15.totalttc - item15.acompte,
						montantaffecte = 0m
					};
				Listedet2s.Add(element8);
				}

				break;
			}				
			case 1:
			{
				// Only tickets not yet transferred are listed. These rows set journalcaisseid and
				// leave typelib unset.
				foreach (cticket item17 in (from x in mycontext.ctickets.AsNoTracking()
																	  where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0.010m && x.transfere == false
																	  orderby x.cticketdate, x.cticketnumero
																	  select x).ToList())
				{
					var element9 = new Detailreglements
					{
						id = item17.cticketid,
						numero = item17.cticketnumero,
						date = item17.cticketdate,
						totalttc = item17.totalttc,
						dejapaye = item17.acompte,
						resteapaye = item17.totalttc - item17.acompte,
						journalcaisseid = item17.journalcaisseid,
						montantaffecte = 0m
					};
				Listedet2s.Add(element9);
				}

				// For type 1, the cbr records with an open amount are loaded into
				// Listedetaffectavs, beside the tickets in Listedet2s.
				foreach (cbr item19 in (from x in mycontext.cbrs.AsNoTracking()
																where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0.010m
																orderby x.cbrdate, x.cbrnumero
																select x).ToList())
				{
					var element10 = new Detailreglements
					{
						id = item19.cbrid,
						numero = item19.cbrnumero,
						date = item19.cbrdate,
						totalttc = item19.totalttc,
						rs = 0m,
						rspaye = 0m,
						dejapaye = item19.acompte,
						resteapaye = item19.totalttc - item19.acompte,
						montantaffecte = 0m
					};
				Listedetaffectavs.Add(element10);
				}

				break;
			}				
			case 2:
			{
				// This query is sorted in memory after ToList, by cbldate only, so delivery notes
				// with the same date keep the order the query returned them in.
				foreach (cbl item21 in (from x in mycontext.cbls.AsNoTracking()
																where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0.010m && x.transfere == false
																select x).ToList().OrderBy(x => x.cbldate).ThenBy(x => x.cbldate))
				{
					var element11 = new Detailreglements
					{
						id = item21.cblid,
						numero = item21.cblnumero,
						date = item21.cbldate,
						totalttc = item21.totalttc,
						dejapaye = item21.acompte,
						resteapaye = item21.totalttc - item21.acompte,
						montantaffecte = 0m
					};
				Listedet2s.Add(element11);
				}

				// For type 2, the cbr records are sorted in memory by date then number and go into
				// Listedetaffectavs.
				foreach (cbr item23 in (from x in mycontext.cbrs.AsNoTracking()
																where x.clientid == Myclientid  && Math.Round(x.netapayer,3)>0.010m
																select x).ToList().OrderBy(x => x.cbrdate).ThenBy(x => x.cbrnumero))
				{
					var element12 = new Detailreglements
					{
						id = item23.cbrid,
						numero = item23.cbrnumero,
						date = item23.cbrdate,
						totalttc = item23.totalttc,
						rs = 0m,
						rspaye = 0m,
						dejapaye = item23.acompte,
						resteapaye = item23.totalttc - item23.acompte,
						montantaffecte = 0m
					};
				Listedetaffectavs.Add(element12);
				}

				break;
			}
			case 3:
			{
				foreach (ccommande item25 in (from x in mycontext.ccommandes.AsNoTracking()
																	   where x.clientid == Myclientid && Math.Round(x.netapayer,3)>0.010m && x.transfere == false
																	   orderby x.ccommandedate, x.ccommandenumero
																	   select x).ToList())
				{
					var element13 = new Detailreglements
					{
						id = item25.ccommandeid,
						numero = item25.ccommandenumero,
						date = item25.ccommandedate,
						totalttc = item25.totalttc,
						dejapaye = item25.acompte,
						resteapaye = item25.totalttc - item25.acompte,
						montantaffecte = 0m
					};
				Listedet2s.Add(element13);
				}

				break;
			}
			}
			// Listedetaffects becomes a separate copy of whatever the chosen case put into
			// Listedet2s, which is empty when no case matched.
			Listedetaffects = new ObservableCollection<Detailreglements>(Listedet2s);
		}
		// When typefactureid is 0, the first column of both grids is hidden. The count checks
		// avoid an index error while a grid has no columns yet.
		if (mydbinit.typefactureid == 0)
		{
			if (griddet1.Columns.Count > 0)
			{
				griddet1.Columns[0].Visible = false;
			}

			if (griddet2.Columns.Count > 0)
			{
				griddet2.Columns[0].Visible = false;
			}
		}

		// Layout errors here, such as a column key not found, are caught and ignored so they don't
		// stop the method or show a message.
		try
		{
			if (Mytypeid == 77)
			{
				// For type 77, numero holds the entry id and numero2 the entry's own number, so
				// the header reads ID and numero2 is shown in both grids.
				griddet1.Columns["numero"].Header = "ID";
				griddet2.Columns["numero"].Header = "ID";
				griddet2.Columns["numero2"].Visible = true;
				griddet1.Columns["numero2"].Visible = true;
				griddet2.Columns["numero2"].Visible = true;
			}
			else
			{
				// Every other type fills no numero2 value, so that column is hidden.
				griddet1.Columns["numero2"].Visible = false;
				griddet2.Columns["numero2"].Visible = false;
			}
		}
		catch (Exception)
		{
		}
	}
	catch (Exception ex)
	{
		// Only the exception text is shown. The lists keep whatever was built before the failure.
		System.Windows.MessageBox.Show(ex.Message);
	}
}

}
}
