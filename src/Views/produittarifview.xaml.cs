/*
 * Edits the sale prices of one product under each tarif and saves every accepted cell edit
 * straight to the database. The constructor loads the product and its stored produittarif rows
 * except tarifid 1, then adds a row for each tarif still missing, prefilled from the product's own
 * sale prices, so a tarif with id 1 is shown with the product's ht_vente, remise_vente and
 * ttc_vente. TableView_ValidateCell recalculates the dependent prices of the edited row and hands
 * it to savetarif, which writes tarif 1 onto the produits table with a margin and the other tarifs
 * into produittarifs. TableView_ShowingEditor blocks discount editing on the tarif 1 row.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Views;
using DevExpress.Xpf.Grid;
using System.Windows.Controls.Primitives;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views 
{ 
    public partial class produittarifView : Window
	{
		ProduitViewModel Myfichemodel;
		/// <summary>
		/// Read untracked in the constructor; supplies the default prices for new rows and the tax
		/// and cost figures used by the formulas.
		/// </summary>
		Galvalia.Model.produit myprod;
		public long Myproduitid { get; set; }
		public int Mysiteid { get; set; }

		public List<Galvalia.Model.produittarif> Listetarifs { get; set; }

		public produittarifView(Galvalia.ViewModels.ProduitViewModel myfiche,long prodid)
        {
			try
			{
				InitializeComponent();
				Myfichemodel = myfiche;
				Myproduitid = prodid;
				this.DataContext = this;
				var listetarifs= Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking(mydbinit.mycontext.tarifs);
				myprod = Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking(mydbinit.mycontext.produits)
					.Where(x => x.produitid == prodid).FirstOrDefault();
				// Stored rows with tarifid 1 are left out so that this tarif is rebuilt below from
				// the product's own prices.
				Listetarifs = Galvalia.Model.produittarif.GetProduitInfo(mydbinit.mycontext.produittarifs.AsNoTracking().Where(x=>x.produitid==prodid &&x.tarifid!=1)).ToList();
				foreach(var rr in listetarifs)
                {
					// Only tarifs with no row yet get a default one, built in memory and not saved
					// until one of its cells passes validation.
					if(Listetarifs.Where(x=>x.tarifid==rr.tarifid).FirstOrDefault()==null)
                    {
						// Defaults example: ht_vente 100 and remise_vente 10 give htnet 100 × 0.9
						// = 90.
						Listetarifs.Add(new Galvalia.Model.produittarif
						{
							tarifid = rr.tarifid,
							tarif = rr,
							produitid = prodid,
							ht = myprod.ht_vente,
							remise = myprod.remise_vente,
							htnet = myprod.ht_vente * (1- myprod.remise_vente/100),
							ttc = myprod.ttc_vente,
							siteid = mydbinit.mysite.siteid
						});
                    }
                }
				// Sorting by tarifid puts the defaults appended at the end back among the stored
				// rows.
				Listetarifs = Listetarifs.OrderBy(x=>x.tarifid).ToList();
				gridControl.ItemsSource = Listetarifs;

				txtlibelle.Text = myprod.produitlibelle;

			}
			catch (Exception ex )
            {
				var msg=DXMessageBox.Show(ex.Message);
            }
        }


        private void PART_Clear_Click(object sender, RoutedEventArgs e)
        {
        }
        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {
        }
        private void buttondown_Click(object sender, RoutedEventArgs e)
        {
        }

        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
 
        }

		/// <summary>
		/// Persists one edited row in its own context and transaction: tarifid 1 goes to the
		/// produits table, other tarifs to produittarifs, updated when a row exists and inserted
		/// otherwise.
		/// </summary>
		private void savetarif(Galvalia.Model.produittarif rr)
		{
			try
			{
				using (var context = new departmentContext())
				{
					try
					{
						context.Database.BeginTransaction();
						if(rr.tarifid==1)
						{
							decimal pr;
							// calcul prix de revient du produit
							pr = 0;
							if (mydbinit.prixrevientttc)
							{
								pr = myprod.typeproduitid == 3 ? myprod.cout_revient : myprod.ttc_achat;
							}
							else
							{
								// Example without TTC costing: ht_achat 50, remise_achat 10,
								// dcachat plus fodecachat 2 and frais 4 give 50 × 0.9 × 1.02 + 4 =
								// 49.9; type 3 products use cout_revient directly.
								pr = myprod.typeproduitid == 3 ? myprod.cout_revient : (myprod.ht_achat * (1 - myprod.remise_achat / 100) * (1 + (myprod.dcachat+myprod.fodecachat) / 100)) + myprod.frais;
							}

							decimal margeuro = rr.ht-pr;
							if (mydbinit.modemarge == 1) margeuro = rr.ttc - pr;
							// Margin is on HT, or on TTC when modemarge is 1, measured against
							// cost: ht 120 on cost 100 gives 20 %; a cost of zero or below gives 0
							// %.
							decimal margepourcent = (pr > 0) ? (margeuro / pr) * 100 : 0;
							context.Database.ExecuteSqlRaw("update produits set ht_vente={0},remise_vente={1},ttc_vente={2},pmarge={3} where produitid={4}", rr.ht, rr.remise, rr.ttc, margepourcent, Myproduitid);
                        }
                        else
                        {
							// The existence check reads through this fresh context, so a row
							// inserted by an earlier edit is found and updated rather than added a
							// second time.
							var tarifex=context.produittarifs.Where(x => x.produitid == rr.produitid && x.tarifid == rr.tarifid).FirstOrDefault();
							if (tarifex!=null)
							{
								// The update goes through raw SQL, so SaveChanges below has
								// nothing to write in this branch.
								context.Database.ExecuteSqlRaw("update produittarifs set ht={0},remise={1},htnet={2},ttc={3} where produitid={4} and tarifid={5}", rr.ht, rr.remise, rr.htnet, rr.ttc, rr.produitid, rr.tarifid);
							}
							else
                            {
								var tarif = context.produittarifs.Add(new Galvalia.Model.produittarif
								{
									tarifid = rr.tarifid,
									produitid = Myproduitid,
									ht = rr.ht,
									remise = rr.remise,
									htnet = rr.htnet,
									ttc = rr.ttc,
									siteid = mydbinit.mysite.siteid
								});
							}
						}
                        
						// Only an insert from the else branch is pending here.
						context.SaveChanges();
						context.Database.CommitTransaction();
					}
					catch (Exception ex)
					{
						context.Database.RollbackTransaction();
						DXMessageBox.Show(ex.Message);
					}

				}
			}
            catch (Exception ex)
            {

            }
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
		}

        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
			try
			{
				// The tarif id and label columns get no check.
				if (e.Column.FieldName == "tarifid" || e.Column.FieldName == "tarif.libelle") return;
				bool val = false;
				try
				{
					var rr = (produittarif)e.Row;
					if (e.Column.FieldName == "remise")
					{

						if (e.CellValue != null)
						{
							decimal v;
							val = decimal.TryParse(e.Value.ToString(), out v);
							// The discount must parse and lie in [0, 100): 10 on ht 100 gives
							// htnet 90, and with dcvente plus fodecvente 1 and tvavente 19, ttc =
							// 90 × 1.01 × 1.19 = 108.171.
							e.IsValid = val && v >= 0 && v < 100;
							if (!e.IsValid) return;
							var remise = Convert.ToDecimal(e.Value);
							var htnet = rr.ht * (1 - remise / 100);
							var ttc = (htnet * (1 + (myprod.dcvente+myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100));
							rr.remise = remise;
							rr.htnet = htnet;
							rr.ttc = ttc;
						}
						else
						{
							e.IsValid = false;
						}
					}
                    else if (e.Column.FieldName == "ht")
                    {
						if (e.CellValue != null)
						{
							decimal v;
							val = decimal.TryParse(e.Value.ToString(), out v);
							// A new HT keeps the current discount: ht 200 with remise 25 gives
							// htnet 150, then both tax factors give ttc.
							e.IsValid = val && v > 0;
							if (!e.IsValid) return;
							var ht = Convert.ToDecimal(e.Value);
							rr.ht = ht;
							var htnet = ht * (1 - rr.remise / 100);
							var ttc = (htnet * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100));
							rr.htnet = htnet;
							rr.ttc = ttc;
						}
						else
						{
							e.IsValid = false;
						}
					}
					else if (e.Column.FieldName == "ttc")
                    {
						if (e.CellValue != null)
						{
							decimal v;
							val = decimal.TryParse(e.Value.ToString(), out v);
							e.IsValid = val && v > 0;
							if (!e.IsValid) return;
							var ttc = Convert.ToDecimal(e.Value);
							rr.ttc = ttc;
							// Works back from TTC while keeping the discount: ttc 121 with
							// tvavente 21 and no dcvente or fodecvente gives htnet 100, and remise
							// 20 gives ht = 100 / 0.8 = 125.
							rr.htnet = ttc / ((1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100));
							rr.ht = rr.htnet / (1 - rr.remise / 100);
						}
						else
						{
							e.IsValid = false;
						}
                    }
					// Saves as soon as the cell passes, so each accepted edit reaches the database
					// with no separate save step; the row object already holds the recalculated
					// values.
					if(e.IsValid==true)
                    {
						savetarif(rr);
                    }
				}
                catch (Exception ex)
                {
					// A failed cast or conversion marks the cell invalid instead of propagating.
					e.IsValid = false;
                }
			}
            catch (Exception ex)
            {
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {

        }

        private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
			try
			{
				// Only the discount column is locked, and only on the tarif 1 row, whose prices
				// savetarif writes onto the product.
				if (e.Column.FieldName != "remise") return;
				var rr = (produittarif)e.Row;
                if (rr.tarifid==1)
                {
					e.Cancel = true;
                }	
			}
			catch (Exception ex)
			{

			}
		}
    }
}
