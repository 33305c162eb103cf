/*
 * Edits the per-tarif price rows of one product in a DevExpress grid and writes them all back in
 * one database transaction. The caller sets Myproduitid before the window is shown, and
 * Window_Loaded then reads that product's produittarif rows, untracked, into Listetarifs, which
 * becomes the grid's ItemsSource, so cell edits change those objects directly.
 * TableView_ValidateCell recomputes the net and tax-inclusive prices as a discount or TTC cell is
 * edited, using the tax rates held in myprod. Button_Click deletes the product's stored rows,
 * re-inserts Listetarifs and, for the row with tarifid 1, copies its prices and a margin
 * percentage onto the product.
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
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views 
{ 
    public partial class produittarifmanagerView : Window
	{
		/// <summary>
		/// Product whose purchase cost and sale tax rates feed the price and margin formulas; both
		/// TableView_ValidateCell and Button_Click read its fields.
		/// </summary>
		Galvalia.Model.produit myprod;
		/// <summary>
		/// Key of the product whose rows are loaded, deleted and rewritten; it must be set before
		/// the window loads.
		/// </summary>
		public long Myproduitid { get; set; }
		public decimal Myqte { get; set; }
		public int Mysiteid { get; set; }
		public int Mytarifid { get; set; }
		public int Mynumlot { get; set; }
		public List<Galvalia.Model.produittarif> Listetarifs { get; set; }

		public produittarifmanagerView()
        {
			try
			{
				InitializeComponent();
				// Binding the window to itself lets bindings resolve against its own public
				// properties.
				this.DataContext = this;
				var listetarifs= Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking(mydbinit.mycontext.tarifs);
				GridColumn mycol=new GridColumn();
                mycol.FieldName = "column1";
                mycol.Header = "Test";
                mycol.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
				// The as cast gives null rather than throwing when the resource is not a
				// DataTemplate.
				mycol.CellTemplate = this.Resources["myCellTemplate"] as DataTemplate;
				// Adds a read-only column at run time whose cells are drawn by the myCellTemplate
				// resource.
				gridControl.Columns.Add(mycol);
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

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				using (var context = new departmentContext())
				{
					try
					{
						// The delete, the inserts and the product update share one transaction, so
						// a failure rolls back the delete as well and the stored rows stay as they
						// were.
						context.Database.BeginTransaction();
						// Removes every stored row of the product first, so the loop below
						// replaces the rows rather than merging with them; the {0} placeholder is
						// sent as a database parameter.
						var deltarif = context.Database.ExecuteSqlRaw("delete from produittarifs where produitid={0}", Myproduitid);
						foreach (var rr in Listetarifs)
						{
							// Each row is re-created under the current site id, whatever site the
							// loaded row had.
							var tarif = context.produittarifs.Add(new Galvalia.Model.produittarif {
								tarifid= rr.tarifid, 
								produitid= Myproduitid, ht=rr.ht,remise=rr.remise,htnet=rr.htnet,ttc=rr.ttc,siteid=mydbinit.mysite.siteid
							});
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
                                    // dcachat plus fodecachat 2 and frais 4 give 50 × 0.9 × 1.02 +
                                    // 4 = 49.9; products of type 3 take cout_revient as it is.
                                    pr = myprod.typeproduitid == 3 ? myprod.cout_revient : (myprod.ht_achat * (1 - myprod.remise_achat / 100) * (1 + (myprod.dcachat + myprod.fodecachat) / 100)) + myprod.frais;
                                }
								decimal margeuro = rr.ht - pr;
								if (mydbinit.modemarge == 1) margeuro = rr.ttc - pr;
								// The margin is measured against cost: ht 120 on a cost of 100
								// gives margeuro 20 and 20 %. A cost of zero or below gives 0 %
								// instead of a division by zero.
								decimal margepourcent = (pr > 0) ? (margeuro / pr) * 100 : 0;
								// Runs at once, outside the change tracker, so only the inserted
								// rows wait for SaveChanges.
								context.Database.ExecuteSqlRaw("update produits set ht_vente={0},remise_vente={1},ttc_vente={2},pmarge={3} where produitid={4}", rr.ht, rr.remise, rr.ttc, margepourcent, Myproduitid);
							}
							
						}
						// Writes the added rows; the raw SQL above has already run inside the open
						// transaction.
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
				DXMessageBox.Show(ex.Message);
            }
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
							val = decimal.TryParse(Convert.ToString(e.Value), out v);
							// The discount must parse and lie in [0, 100). Example: 10 on ht 100
							// gives htnet 90, and with dcvente plus fodecvente 1 and tvavente 19,
							// ttc = 90 × 1.01 × 1.19 = 108.171.
							e.IsValid = val && v >= 0 && v < 100;
							if (!e.IsValid) return;
							var remise = Convert.ToDecimal(e.Value);
							var htnet = rr.ht * (1 - remise / 100);
							var ttc = (htnet * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100));
							rr.htnet = htnet;
							rr.ttc = ttc;
						}
						else
						{
							// An empty discount cell is rejected.
							e.IsValid = false;
						}
					}else if (e.Column.FieldName == "ttc")
                    {
						if (e.CellValue != null)
						{
							decimal v;
							val = decimal.TryParse(Convert.ToString(e.Value), out v);
							e.IsValid = val && v > 0;
							if (!e.IsValid) return;
							var ttc = Convert.ToDecimal(e.Value);
							rr.remise = 0;
							// Entering TTC clears the discount and strips both tax factors: ttc
							// 119 with no dcvente or fodecvente and tvavente 19 gives ht = htnet =
							// 100.
							rr.ht = ttc / ( (1+(myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100));
							rr.htnet = rr.ht;
						}
						else
						{
							e.IsValid = false;
						}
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
			try
			{
				// Loads the rows of product Myproduitid here, as the properties are set only after
				// the constructor has run.
				Listetarifs = Galvalia.Model.produittarif.GetProduitInfo(mydbinit.mycontext.produittarifs.AsNoTracking().Where(x => x.produitid == Myproduitid)).OrderBy(x => x.produit.produitcode).ToList();
				gridControl.ItemsSource = Listetarifs;
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(ex.Message);
			}
        }
    }
}
