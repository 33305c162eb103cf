/*
 * Imports physical count quantities from a spreadsheet, CSV or text file into the detail lines of
 * the current inventory, deletes a single detail line, and resolves a typed barcode to a product
 * selection. Import reads each row's key and quantity, matches a product in LookUpproduits by the
 * file name's prefix, and reads that product's stock at Mysiteid. It then writes the row in its
 * own context and transaction. Import and DeleteProduit finish by calling remplirgrid. The methods
 * share the loaded Entity, the long-lived mycontext, the progress dialog pb and the IsBusy flag.
 */
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.Win32;
using MimeKit;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.XlsIO;
using System;
using System.Data;
using System.IO;
using System.Linq;
using MailKit.Security;
using MailKit.Net.Smtp;
using System.Windows;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using System.Net.NetworkInformation;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System.Transactions;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public partial class inventaireViewModel: SingleObjectViewModel<inventaire, Int64, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
		[CommandAttribute()]
		public void Import()
		{
			// Errors outside the per-row handlers are shown in a message box, and finally closes
			// the progress dialog.
			try
			{
				//ouvrir fichier exele
				if (base.IsNew())
					return;
				// With Istaillecouleur set, the whole import goes through Importproduit2 and none
				// of the code below runs.
				if (mydbinit.Istaillecouleur)
				{
					Importproduit2();
					return;
				}
				else
				{
					// pb is created before the file dialog so that finally can close it even when
					// the user cancels.
					pb = new ProgressDialog();
					exeltype.Add(".xls");
					exeltype.Add(".xlsx");
					exeltype.Add(".csv");
					var openFileDialog = new Microsoft.Win32.OpenFileDialog();
					if (openFileDialog.ShowDialog() == true)
					{
						string selectedFileName = openFileDialog.FileName;
						string extension = System.IO.Path.GetExtension(selectedFileName);
						string filename = System.IO.Path.GetFileName(selectedFileName);
						// Comparing both casings lets ".XLSX" and ".xlsx" pass; a ".txt" file
						// fails this test and goes to the reader branch.
						if ((exeltype.Contains(extension.ToUpper().ToString()) || exeltype.Contains(extension.ToLower().ToString())))
						{
							using (ExcelEngine excelEngine = new ExcelEngine())
							{
								//Instantiate the excel application object.
								IApplication application = excelEngine.Excel;

								application.DefaultVersion = ExcelVersion.Excel2016;
								IWorkbook workbook = application.Workbooks.Open(selectedFileName, Syncfusion.XlsIO.ExcelOpenType.Automatic);
								// Only the first worksheet is read.
								IWorksheet worksheet = workbook.Worksheets[0];

								//Import the content of the Workbook.
								System.Data.DataTable dataTable = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
								pb.SetProgressProprity(1, dataTable.Rows.Count, false);
								pb.Show();
								// i is incremented before each UpdateProgress call, so with 3 rows
								// the dialog receives 2, 3 and 4.
								int i = 1;
								foreach (DataRow row in dataTable.Rows)
								{
									string myproduitcode = null;
									decimal myqteqtestock = 0;
									// In a .csv the whole line arrives in the first column and is
									// split on ';', e.g. "A100;5" gives key "A100" and quantity 5.
									if (extension.ToLower().ToString() == ".csv")
									{
										string[] champs = (row[0].ToString()).Split(';');
										myproduitcode = champs[0];
										myqteqtestock = Convert.ToDecimal(champs[1].ToString());
									}
									else
									{
										myproduitcode = row[0].ToString();
										myqteqtestock = Convert.ToDecimal(row[1].ToString());
									}
									produit myprod = null;
									// The file name's prefix (barcode, reference, code, id)
									// selects the match key; a name with none of these prefixes
									// matches on the product code, the key new products get.
									if (filename.StartsWith("barcode"))
									{
										myprod = LookUpproduits.Where(x => x.barcode2 == myproduitcode).FirstOrDefault();
									}
									else if (filename.StartsWith("reference"))
									{
										myprod = LookUpproduits.Where(x => x.reference == myproduitcode).FirstOrDefault();
									}
									else if (filename.StartsWith("code"))
									{
										myprod = LookUpproduits.Where(x => x.produitcode == myproduitcode).FirstOrDefault();
									}
									else if (filename.StartsWith("id"))
									{
										// A non-numeric key makes Int64.Parse throw here, outside
										// the per-row try, so the outer handler reports it and the
										// remaining rows are not imported.
										myprod = LookUpproduits.Where(x => x.produitid == Int64.Parse(myproduitcode)).FirstOrDefault();
									}
									else
									{
										myprod = LookUpproduits.Where(x => x.produitcode == myproduitcode).FirstOrDefault();
									}
									// qtestock is the theoretical stock at the inventory's site,
									// read untracked; it stays 0 for an unknown product or a
									// missing stock row.
									decimal qtestock = 0;
									if (myprod != null)
									{
										var ST = mycontext.stocks.AsNoTracking().Where(x => x.produitid == myprod.produitid && x.siteid == Mysiteid).FirstOrDefault();
										if (ST != null)
											qtestock = ST.qtestock;
									}
									// Each row gets its own context and transaction, so a failure
									// rolls back only that row and the loop moves on.
									using (departmentContext dbContext = new departmentContext())
									{
										try
										{
											IsBusy = true;
											dbContext.Database.BeginTransaction();
											if (myprod == null)
											{
												// Unknown keys become new products: column 2 gives
												// the label and column 3 the reference, which is
												// also used as barcode2. In a two-column sheet, the
												// label, reference and barcode2 all take the key.
												int columnCount = row.Table.Columns.Count;
												string mylibelle = columnCount > 2 ? row[2].ToString() : myproduitcode;
												string myreference = columnCount > 3 ? row[3].ToString() : myproduitcode;
												var newproduit = dbContext.produits.Add(new produit
												{
                                                
                                                produitcode = myproduitcode,
                                                produitlibelle=mylibelle,
                                                reference=myreference,
                                                barcode2=myreference,
                                                tvaachat = 19,
                                                tvavente = 19,
                                                typeproduitid = 4,
                                            });
                                                // The new product is saved inside the row's
                                                // transaction, so a later failure in the same row
                                                // rolls it back as well.
                                                dbContext.SaveChanges();
                                                myprod =newproduit.Entity;
											}
											if (myprod == null)
											{
												DXMessageBox.Show("Information", "Article " + myproduitcode + " Inexistant", MessageBoxButton.OK);
												continue;
											}
											else
											{
												// A product already on this inventory is added to
												// rather than duplicated: counts of 5 and then 3 for
												// it give stockreel 8.
												var detail = dbContext.detinventaires.Where(x => x.inventaireid == Entity.inventaireid && x.produitid == myprod.produitid).FirstOrDefault();
												// ExecuteSqlRaw passes the {0}..{2} values as
												// parameters and writes straight to the database,
												// outside the change tracker.
												if (detail != null)
													dbContext.Database.ExecuteSqlRaw("update detinventaires set stockreel=stockreel+{0} where  produitid = {1} and detinventaireid={2}", myqteqtestock, myprod.produitid, detail.detinventaireid);
												else
													dbContext.detinventaires.Add(new detinventaire
													{
														produitid = myprod.produitid,
														stockactuelle = qtestock,
														stockreel = myqteqtestock,
														ecart = myqteqtestock - qtestock,
														siteid = Entity.siteid,
														dateaffectaion = Entity.dateouverture,
														pointer = true,
														validee = false,
														inventaireid = Entity.inventaireid,
														htachat = myprod.ht_achat,
														htvente = myprod.ht_vente,
														ttcachat = myprod.ttc_achat,
														ttcvente = myprod.ttc_vente,
														pamp = myprod.pamp,
														dernachat = myprod.dernachat,
														prixrevient = myprod.prix_revient,
													});
												dbContext.SaveChanges();
											}
											// IsBusy is set and cleared once for each row, so the
											// busy state only covers one row's write.
											dbContext.Database.CommitTransaction();
											IsBusy = false;
											this.RaisePropertyChanged(x => x.IsBusy);
										}
										catch (Exception exc)
										{
											// A failed row is rolled back and reported, and the
											// busy state is cleared.
											dbContext.Database.RollbackTransaction();
											IsBusy = false;
											this.RaisePropertyChanged(x => x.IsBusy);
											DXMessageBox.Show(exc.Message);
										}
									}
									i++;
									pb.UpdateProgress(i);
								}
							}
						}
						else if (extension.ToLower().ToString().EndsWith("txt"))
						{
							// The text branch uses no ExcelEngine and does not show the progress
							// dialog; each line must read "key;quantity".
							using (var reader = new StreamReader(selectedFileName))
							{
								while (reader.Peek() >= 0)
								{
									string[] champs = (reader.ReadLine()).Split(';');
									string myproduitcode = champs[0];
									// A line without ';' makes champs[1] throw, which the outer
									// handler catches, ending the import.
									decimal myqteqtestock = Convert.ToDecimal(champs[1]);
									produit myprod = null;

									// Only the barcode, code and id prefixes are recognised here;
									// with any other file name myprod stays null and every line is
									// reported as Inexistant.
									if (filename.StartsWith("barcode"))
									{
										myprod = LookUpproduits.Where(x => x.barcode2 == myproduitcode).FirstOrDefault();
									}
									else if (filename.StartsWith("code"))
									{
										myprod = LookUpproduits.Where(x => x.produitcode == myproduitcode).FirstOrDefault();
									}
									else if (filename.StartsWith("id"))
									{
										myprod = LookUpproduits.Where(x => x.produitid == Int64.Parse(myproduitcode)).FirstOrDefault();
									}
									if (myprod == null)
									{
										DXMessageBox.Show("Information", "Article " + myproduitcode + " Inexistant", MessageBoxButton.OK);
									}
									else if (LookUpdetinventaires == null || mycalcul.Count(LookUpdetinventaires.Where(x => x.produitid == myprod.produitid)) <= 0)
									{
										// This stock lookup is filtered on the count's site.
										var ST = mycontext.stocks.Where(x => x.produitid == myprod.produitid && x.siteid == Mysiteid).FirstOrDefault();
										decimal qtestock = 0;
										if (ST != null)
											qtestock = ST.qtestock;
										using (departmentContext dbContext = new departmentContext())
										{
											try
											{
												IsBusy = true;
												dbContext.Database.BeginTransaction();
												dbContext.detinventaires.Add(new detinventaire
												{
													produitid = myprod.produitid,
													stockactuelle = qtestock,
													stockreel = myqteqtestock,
													ecart = myqteqtestock - qtestock,
													siteid = Entity.siteid,
													dateaffectaion = Entity.dateouverture,
													pointer = true,
													validee = false,
													inventaireid = Entity.inventaireid,
													prixrevient=myprod.prix_revient,
												});
												dbContext.SaveChanges();
												dbContext.Database.CommitTransaction();
												IsBusy = false;
												this.RaisePropertyChanged(x => x.IsBusy);
											}
											catch (Exception exc)
											{
												dbContext.Database.RollbackTransaction();
												IsBusy = false;
												this.RaisePropertyChanged(x => x.IsBusy);
												DXMessageBox.Show(exc.Message);
											}
										}
									}
								}
							}
						}
						// remplirgrid runs after either branch, including when the extension
						// matched neither branch.
						remplirgrid();
					}
				}
			}
			catch (Exception exc)
			{
				DXMessageBox.Show(exc.Message);
			}
			finally
			{
				// Closing in finally covers cancellation, early returns and errors alike.
				if (pb != null)
					pb.Close();
			}
		}

		public string Mybarcodefilter
		{
			get { return mybarcodefilter; }
			set
			{
				// PropertyChanged is raised only when the value actually changes.
				if (mybarcodefilter == value) return;
				mybarcodefilter = value;
				this.RaisePropertyChanged(x => x.Mybarcodefilter);
			}
		}
		public void DeleteProduit()
		{
			try
			{
				if (MyCurrentItem == null)
					return;
				// Once the whole inventory is validee, no line can be deleted.
				if (Entity.validee)
					return;
				if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
					return;
				// The line is re-read from the database, so a line validated after the grid was
				// loaded is refused too.
				var pint = mycontext.detinventaires.AsNoTracking().Where(x => x.detinventaireid == MyCurrentItem.detinventaireid && x.validee).FirstOrDefault();
				if (pint != null)
				{
					DXMessageBox.Show("Ligne validée");
					return;
				}
				using (departmentContext dbcontext = new departmentContext())
				{
					// The delete uses its own context; if the line has already gone, nothing is
					// removed and the grid is still refilled.
					var pintask = dbcontext.detinventaires.Where(x => x.detinventaireid == MyCurrentItem.detinventaireid).FirstOrDefault();
					if (pintask != null)
					{
						dbcontext.detinventaires.Remove(pintask);
						dbcontext.SaveChanges();
					}
				}
				remplirgrid();
			}
			catch (Exception ex)
			{
			}
		}
		/// <summary>
		/// Matching is exact on barcode2, trimmed and case-insensitive; only a match sets
		/// Myproduitid, with no message when nothing matches.
		/// </summary>
		[CommandAttribute()]
		public void filterBarcode2(string barcode)
		{
			try
			{
				// Empty input leaves Mybarcodefilter unchanged.
				if (string.IsNullOrEmpty(barcode))
				{
					return;
				}

				Mybarcodefilter = barcode;
				bool isbarcode = false;
				var prod = LookUpproduits.Where(x => x.barcode2 != null && x.barcode2.ToUpper() == Mybarcodefilter.Trim().ToUpper()).FirstOrDefault();
				if (prod != null)
					isbarcode = true;
				if (isbarcode)
				{
					Myproduitid = prod.produitid;
					this.RaisePropertyChanged(x => x.Myproduitid);
				}
			}
			catch (Exception exc)
			{
				DXMessageBox.Show(exc.Message);
			}
		}
		
		/// <summary>
		/// Unlike filterBarcode2, this matches barcode2 by substring and reports empty or unmatched
		/// input, clearing the filter.
		/// </summary>
		[CommandAttribute()]
		public void filterBarcode(string barcode)
		{
			try
			{
				if (string.IsNullOrEmpty(barcode))
				{
					DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);

					Mybarcodefilter = null;
					this.RaisePropertyChanged(x => x.Mybarcodefilter);
					return;
				}

				Mybarcodefilter = barcode;
				bool isbarcode = false;
                if (mydbinit.Istaillecouleur)
                {
                    // The query is deferred, so Any and FirstOrDefault each run it against the
                    // database; the first produit2 returned becomes Selectedproduit2.
                    var listecouleur = mycontext.produit2s.AsNoTracking().Where(x => x.barcode2.ToUpper().Contains(Mybarcodefilter.Trim().ToUpper()));
                    if (listecouleur.Any())
                        isbarcode = true;
                    if (isbarcode)
                    {
                        Selectedproduit2 = listecouleur.FirstOrDefault();
                        this.RaisePropertyChanged(x => x.Selectedproduit2);
                    }
                    else
                    {
                        DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
                        Mybarcodefilter = null;
                        this.RaisePropertyChanged(x => x.Mybarcodefilter);
                        return;
                    }
                }
				else
				{
					// Substring match on the in-memory list: "12" matches both "1234" and "5120",
					// and the first in LookUpproduits order becomes Selectedproduit.
					var list = LookUpproduits.Where(x => x.barcode2 != null && x.barcode2.ToUpper().Contains(Mybarcodefilter.Trim().ToUpper()));
					if (list.Any())
						isbarcode = true;
					if (isbarcode)
					{
						Selectedproduit = list.FirstOrDefault();
						this.RaisePropertyChanged(x => x.Selectedproduit);
					}
					else
					{

						DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
						Mybarcodefilter = null;
						this.RaisePropertyChanged(x => x.Mybarcodefilter);
					}
				}
 
			}
			catch (Exception exc)
			{
				DXMessageBox.Show(exc.Message);
			}
		}
	}
}
