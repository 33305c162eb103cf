/*
 * Lets a user add counted product quantities to an open inventory, close (validate) that
 * inventory, and import counts from spreadsheet or text files. Each database write opens its own
 * departmentContext with an explicit transaction that is committed on success or rolled back on
 * error, and remplirgrid then reloads the grid. Both ajouterproduit and importprod2 either merge
 * into an existing detinventaire line by adding to stockreel or insert a new line, storing a
 * snapshot of prices. Confirmer can first add zero-count lines for stock that was never counted,
 * then marks every line validated. Importproduit2 reads the file row by row and hands each row to
 * importprod2.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Syncfusion.XlsIO;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels;

public partial class inventaireViewModel : SingleObjectViewModel<inventaire, long, IdepartmentContextUnitOfWork>
{
    /// <summary>
    /// Records Myqte units of Selectedproduit in this inventory. Nothing is done for a new
    /// (unsaved) inventory or a closed one. When lots are mandatory, Mylot and dlc must be set.
    /// When lots are not mandatory and nothing is selected, text in Mybarcodefilter triggers
    /// Addproduit instead.
    /// </summary>
    [Command]
	public void ajouterproduit()
	{
        bool commited = false;


        try
		{
			if(base.IsNew())
				return;

			if (Entity.validee)
			{
				DXMessageBox.Show("Inventaire Cloturé");
				return;
			}

			// ajouter stays true unless the in-memory LookUpdetinventaires already holds a line
			// for this product. In that case the existing row is looked up and updated below
			// instead of a new one being added.
			bool ajouter = true;

			if (mydbinit.lotachatobligatoire)
			{
				if (string.IsNullOrEmpty(Mylot))
				{
					DXMessageBox.Show("Lot obligatoire ");
					return;
				}

				if (dlc == null)
				{
					DXMessageBox.Show("DLC obligatoire ");
					return;
				}

				if (Selectedproduit == null)
					return;
			}
			else if (Selectedproduit == null)
			{
				if (!string.IsNullOrEmpty(Mybarcodefilter))
					this.Addproduit();

				return;

			}


			// With mandatory lots the match key is product plus lot, so two lots of one product
			// stay on separate lines; otherwise the product id alone is the key.
			if(mydbinit.lotachatobligatoire)
			{
				if (LookUpdetinventaires != null && mycalcul.Count(LookUpdetinventaires.Where(x => x.produitid == Selectedproduit.produitid && x.lot == Mylot)) > 0)
					ajouter = false;
			}
			else if (LookUpdetinventaires != null && mycalcul.Count(LookUpdetinventaires.Where(x => x.produitid == Selectedproduit.produitid)) > 0)
				ajouter = false;


			decimal my_stock_actuel;

			my_stock_actuel = 0;


			DateTime date = DateTime.Now;

			// The theoretical stock is read once, at the same timestamp later stored in
			// dateaffectaion, and is used as stockactuelle whether a line is inserted or updated.
			my_stock_actuel = getstockactuel(Selectedproduit.produitid, Mysiteid, date, 0, Selectedproduit);

			using (departmentContext dc = new departmentContext())
			{
				try
				{
					dc.Database.BeginTransaction();

					if (ajouter)
					{

						// New line: ecart is counted minus theoretical, so Myqte 5 against a stock
						// of 8 gives -3. Purchase and sale prices, pamp and cost price are copied
						// from the selected product at this moment.
						dc.detinventaires.Add(new detinventaire()
						{
                            produitid = Selectedproduit.produitid,
							stockactuelle = my_stock_actuel,
							stockreel = Myqte,
							ecart = Myqte - my_stock_actuel,
							siteid = Entity.siteid,
							pointer = true,
							validee = false,
							inventaireid = Entity.inventaireid,
							dateaffectaion = date,
                            qteav =0,
							htachat = Selectedproduit.ht_achat,
							htvente = Selectedproduit.ht_vente,
							ttcachat = Selectedproduit.ttc_achat,
							ttcvente = Selectedproduit.ttc_vente,
							pamp = Selectedproduit.pamp,
                            dernachat = Selectedproduit.dernachat,
                            prixrevient = Selectedproduit.prix_revient,
                            lot = Mylot,
                            dlc = dlc
                        });

					}
					else
					{
						// The grid said a line exists, but it is searched for again in the
						// database. If it is not found there, a fresh line is inserted rather than
						// failing.
						if(mydbinit.lotachatobligatoire)
						{
                            detinventaire mydet = dc.detinventaires.Where(x => x.inventaireid == Entity.inventaireid && x.produitid == Selectedproduit.produitid && x.lot==Mylot).FirstOrDefault();

                            if(mydet!=null)
                            {



                                mydet.stockactuelle = my_stock_actuel;

                                // Counts accumulate across scans: an existing stockreel of 4 plus
                                // Myqte 3, against a stock of 8, gives stockreel 7 and ecart -1.
                                // stockactuelle is refreshed to the current value.
                                mydet.stockreel = Myqte + mydet.stockreel;
                                mydet.ecart = mydet.stockreel - my_stock_actuel;
                                mydet.dateaffectaion = date;
                                mydet.siteid = Entity.siteid;
                                dc.detinventaires.Attach(mydet);

                                // Marking the entry Modified makes SaveChanges write every column
                                // of the row, not just the ones changed above.
                                dc.Entry(mydet).State = EntityState.Modified;
                            }
                            else
                            {
                                dc.detinventaires.Add(new detinventaire()
                                {
									produitid= Selectedproduit.produitid,
									stockactuelle = my_stock_actuel,
									stockreel = Myqte,
									ecart = Myqte - my_stock_actuel,
									siteid = Entity.siteid,
									pointer = true,
									validee = false,
									inventaireid = Entity.inventaireid,
									dateaffectaion = date,
									qteav = 0,
									htachat = Selectedproduit.ht_achat,
									htvente = Selectedproduit.ht_vente,
									ttcachat = Selectedproduit.ttc_achat,
									ttcvente = Selectedproduit.ttc_vente,
									pamp = Selectedproduit.pamp,
									dernachat = Selectedproduit.dernachat,
									prixrevient = Selectedproduit.prix_revient,
									lot = Mylot,
									dlc = dlc
								});
                            }

                        }
						else
						{

                            // Without lots, the first line for this product in the inventory is
                            // used, whatever lot it carries.
                            detinventaire mydet = dc.detinventaires.Where(x => x.inventaireid == Entity.inventaireid && x.produitid == Selectedproduit.produitid).FirstOrDefault();
                            if(mydet!=null)
                            {
                                mydet.stockactuelle = my_stock_actuel;

                                mydet.stockreel = Myqte + mydet.stockreel;
                                mydet.ecart = mydet.stockreel - my_stock_actuel;
                                mydet.dateaffectaion = date;
                                mydet.siteid = Entity.siteid;
                                dc.detinventaires.Attach(mydet);

                                dc.Entry(mydet).State = EntityState.Modified;
                                
                            }
                            else
							{

								dc.detinventaires.Add(new detinventaire()
								{
									produitid = Selectedproduit.produitid,
									stockactuelle = my_stock_actuel,
									stockreel = Myqte,
									ecart = Myqte - my_stock_actuel,
									siteid = Entity.siteid,
									pointer = true,
									validee = false,
									inventaireid = Entity.inventaireid,
									dateaffectaion = date,
									qteav = 0,
									htachat = Selectedproduit.ht_achat,
									htvente = Selectedproduit.ht_vente,
									ttcachat = Selectedproduit.ttc_achat,
									ttcvente = Selectedproduit.ttc_vente,
									pamp = Selectedproduit.pamp,
									dernachat = Selectedproduit.dernachat,
									lot = Mylot,
									dlc = dlc,
                                    prixrevient = Selectedproduit.prix_revient


                                });
                            }
						}


					}
					// Changes are saved inside the transaction and then committed. Myqte is reset
					// to 1 only once the commit succeeds, ready for the next scan.
					dc.SaveChanges();

					dc.Database.CommitTransaction();

					Myqte = 1;
				}
				catch (Exception ex)
				{
					// This catch handles the error itself, so execution continues to remplirgrid
					// and commited still becomes true, which clears the selection below.
					dc.Database.RollbackTransaction();
					DXMessageBox.Show(ex.Message);
				}

			}
			remplirgrid();
			commited = true;

		}
		catch (Exception ex)
		{
			DXMessageBox.Show(ex.Message);
		}
		finally
		{
            // The selection and lot are cleared only when the outer try ran to its end, so after
            // an early return or an outer exception the user's input is kept.
            if (commited == true)
            {
                Selectedproduit = null;
                this.RaisePropertyChanged(x => x.Selectedproduit);

				Mylot = "";
			}
		}

    }
	public bool Isroot { get; set; }

	/// <summary>
	/// IsGlobal and IsPartiel share the single _isPartiel field; IsGlobal is always its negation.
	/// </summary>
	public bool IsGlobal
	{
		get
		{
			return !_isPartiel;
		}
		set
		{
			_isPartiel = !value;

			this.RaisePropertyChanged(x => x.IsGlobal);
		}
	}
	public bool IsPartiel
	{
		get
		{
			return _isPartiel;
		}
		set
		{
			// Setting IsPartiel also runs the IsGlobal setter, which writes the same value back to
			// _isPartiel and raises IsGlobal.
			_isPartiel = value;
			if (_isPartiel == true)
				IsGlobal = false;
			else
				IsGlobal = true;

			this.RaisePropertyChanged(x => x.IsPartiel);
			this.RaisePropertyChanged(x => x.IsGlobal);
			// Only a new inventory gets the mode copied onto Entity.ispartiel; for an existing one
			// only the view-model flag changes.
			if (base.IsNew())
				Entity.ispartiel = IsPartiel;
		}
	}

	/// <summary>
	/// After a Yes answer, validation runs in one transaction. In global mode every site stock row
	/// not already counted is added with stockreel 0, so an uncounted item with 12 in stock gets
	/// ecart -12. Then all lines are marked validated, and the inventory is stamped with validee
	/// and a validation date.
	/// </summary>
	[Command]
	public void Confirmer()
	{
		try
		{
			if (base.IsNew())
				return;


			if (DXMessageBox.Show("Confirmation", "Voulez vous valider ce inventaire ?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
				using (departmentContext dc = new departmentContext())
				{
					// The previous validation state is kept so the in-memory entity can be
					// restored if the transaction fails.
					bool anciennevalidee = Entity.validee;
					var anciennedatevalidation = Entity.datevalidation;
					try
					{
						dc.Database.BeginTransaction();

						if (IsGlobal)
						{

							// With size/colour variants, uncounted stock is found by variant id
							// (produit2id) in stock2s; otherwise by product id in stocks.
							if (mydbinit.Istaillecouleur)
							{
								// A counted line whose produit2id is null makes .Value throw; the
								// catch below then rolls everything back.
								var lookuinv = LookUpdetinventaires.Select(x => x.produit2id.Value).Distinct();


								var mystk = dc.stock2s.Where(x => x.siteid == Entity.siteid && !lookuinv.Contains(x.produit2id));

								if (mystk != null && mystk.Any())
								{
									// All products are loaded once so that prices for each stock
									// row can be looked up in memory rather than queried per row.
									List<produit> myproduits = dc.produits.ToList();
									foreach (stock2 dd in mystk)
									{
										produit dprd = myproduits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
										// These lines are created already validated and pointed,
										// with qteav holding the stock quantity at the time of
										// validation.
										dc.detinventaires.Add(new detinventaire()
										{
											produitid = dd.produitid,
											produit2id = dd.produit2id,
											stockactuelle = dd.qtestock,
											stockreel = 0,
											ecart = -dd.qtestock,
											pointer = true,
											validee = true,
											siteid = Entity.siteid,
											inventaireid = Entity.inventaireid,
											dateaffectaion = DateTime.Now,
											qteav = dd.qtestock,
											htachat = dprd.ht_achat,
											htvente = dprd.ht_vente,
											ttcachat = dprd.ttc_achat,
											ttcvente = dprd.ttc_vente,
											pamp = dd.produit.pamp,
											dernachat = dprd.dernachat,
											prixrevient = dprd.prix_revient
										});

									}
									dc.SaveChanges();
								}

							}
							else
							{
								var lookuinv = LookUpdetinventaires.Select(x => x.produitid).Distinct();

								var mystk = dc.stocks.Where(x => x.siteid == Entity.siteid && !lookuinv.Contains(x.produitid));
								// Only products that have not been counted are loaded, matching
								// the stock filter above.
								var myprd = dc.produits.Where(x => !lookuinv.Contains(x.produitid)).ToList();
								if (mystk != null && mystk.Any())
								{
									foreach (stock dd in mystk)
									{
										produit dprd = myprd.Where(x => x.produitid == dd.produitid).FirstOrDefault();
										dc.detinventaires.Add(new detinventaire()
										{
											produitid = dd.produitid,
											produit2id = dd.produit2id,
											stockactuelle = dd.qtestock,
											stockreel = 0,
											ecart = -dd.qtestock,
											pointer = true,
											validee = true,
											siteid = Entity.siteid,
											inventaireid = Entity.inventaireid,
											dateaffectaion = DateTime.Now,
											qteav = dd.qtestock,
											htachat = dprd.ht_achat,
											htvente = dprd.ht_vente,
											ttcachat = dprd.ttc_achat,
											ttcvente = dprd.ttc_vente,
											pamp = dprd.pamp,
											dernachat = dprd.dernachat,
											prixrevient = dprd.prix_revient
										});

									}

									dc.SaveChanges();
								}
							}
						}
						// Pending lines are flushed before the raw SQL runs, so the update below
						// also covers the lines just added.
						dc.SaveChanges();


						// Every line of the inventory is validated and its ecart recomputed from
						// the stored stockreel and stockactuelle, overriding the ecart values
						// written earlier.
						dc.Database.ExecuteSqlRaw("update detinventaires set validee={0},ecart=stockreel-stockactuelle where inventaireid={1}", true, Entity.inventaireid);

						Entity.datevalidation = DateTime.Now;


						Entity.validee = true;


						// Entity belongs to the view model's own context; attaching it to dc and
						// marking it Modified lets this transaction write it.
						dc.inventaires.Attach(Entity);
						dc.Entry(Entity).State = EntityState.Modified;

						dc.SaveChanges();



						dc.Database.CommitTransaction();


						// After a successful commit, IsValider becomes false because the entity is
						// now validated.
						IsValider = Entity.validee == false;
						this.RaisePropertyChanged(x => x.IsValider);

					}
					catch (Exception ex)
					{
						// On failure the in-memory entity is reverted, so the screen does not show
						// a closure that was never saved.
						dc.Database.RollbackTransaction();
						Entity.validee = anciennevalidee;
						Entity.datevalidation = anciennedatevalidation;
						DXMessageBox.Show(ex.Message);
					}

					// The grid is reloaded whether validation succeeded or not.
					remplirgrid();
				}

		}

		catch (Exception ex)
		{
			DXMessageBox.Show(ex.Message);
		}
	}



	/// <summary>
	/// The third argument is the imported file's name, and its prefix picks the lookup column:
	/// "barcode" matches barcode2, "code" matches produit2code, and "id" parses the value as a
	/// produit2id. "barcode" is tested first. Any other prefix leaves myprod null and reports the
	/// article as missing, and a non-numeric id makes long.Parse throw into the outer catch.
	/// </summary>
	private void importprod2(string myproduitcode, decimal myqte, string fullname)
    {
        try
        {
            produit2 myprod = null;
            if (fullname.StartsWith("barcode"))
            {
                myprod = mycontext.produit2s.AsNoTracking().Where(x => x.barcode2 == myproduitcode).FirstOrDefault();


            }
            else if (fullname.StartsWith("code"))
            {
                myprod = mycontext.produit2s.AsNoTracking().Where(x => x.produit2code == myproduitcode).FirstOrDefault();


            }
            else if (fullname.StartsWith("id"))
            {

                myprod = mycontext.produit2s.AsNoTracking().Where(x => x.produit2id ==long.Parse(myproduitcode) ).FirstOrDefault();


            }
            decimal my_stock_actuel;
            my_stock_actuel = 0;
            if (myprod != null)
            {
                // Theoretical stock comes from the variant's stock2 row for the current site; it
                // stays 0 when no such row exists.
                stock2 mystk = mycontext.stock2s.AsNoTracking().Where(x => x.produitid == myprod.produitid && x.produit2id == myprod.produit2id && x.siteid == Mysiteid).FirstOrDefault();
                if (mystk != null)
                    my_stock_actuel = mystk.qtestock;
            }
            else
            {
                DXMessageBox.Show("Information", "Article " + myproduitcode + " Inexistant", System.Windows.MessageBoxButton.OK);
                return;
            }
            using (departmentContext dc = new departmentContext())
            {
                try
                {
                    IsBusy = true;
                    dc.Database.BeginTransaction();

                    // An existing line is matched on inventory, product and variant, so repeated
                    // rows for the same article accumulate.
                    detinventaire mydetinv = dc.detinventaires.Where(x => x.inventaireid == Entity.inventaireid && x.produitid == myprod.produitid && x.produit2id == myprod.produit2id).FirstOrDefault();

                    if (mydetinv != null)
                    {
                        // The SET expressions read the row's pre-update values, which is why ecart
                        // adds {1} again. With stockreel 4, an import of 2 and a stock of 10, the
                        // result is stockreel 6 and ecart -4.
                        dc.Database.ExecuteSqlRaw("update detinventaires set stockactuelle={0},stockreel=stockreel+{1},ecart=stockreel+{1}-{0} where " +
                               " produitid = {2} and produit2id={3} and detinventaireid={4}", my_stock_actuel, myqte, myprod.produitid, myprod.produit2id, mydetinv.detinventaireid);

                     
                    }
                    else
                    {
                        // Prices come from the parent product. The new line is dated with the
                        // inventory's opening date, not the import time.
                        produit myprd = dc.produits.Where(x => x.produitid == myprod.produitid).FirstOrDefault();
                        dc.detinventaires.Add(new detinventaire()
                        {
                            produitid = myprod.produitid,
                            produit2id = myprod.produit2id,
                            stockactuelle = my_stock_actuel,
                            stockreel = myqte,
                            ecart = myqte - my_stock_actuel,
                            siteid = Entity.siteid,
                            dateaffectaion = Entity.dateouverture,
                            pointer = true,
                            validee = false,
                            inventaireid = Entity.inventaireid,
                            htachat = myprd.ht_achat,
                            htvente = myprd.ht_vente,
                            ttcachat = myprd.ttc_achat,
                            ttcvente = myprd.ttc_vente,
                            pamp = myprd.pamp,
                            dernachat = myprd.dernachat,
                            prixrevient = myprd.prix_revient
                        });
                    }
                    dc.SaveChanges();

                    dc.Database.CommitTransaction();
                    IsBusy = false;
                    this.RaisePropertyChanged(x => x.IsBusy);

                }
                catch (Exception ex)
                {
                    dc.Database.RollbackTransaction();
                    DXMessageBox.Show("Article " + myproduitcode + " : " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            DXMessageBox.Show("Article " + myproduitcode + " : " + ex.Message);
        }

    }

    /// <summary>
    /// Lets the user pick a file and imports one article per row, with column 0 as the code and
    /// column 1 as the quantity. For .xls, .xlsx and .csv files, only the first worksheet is read
    /// and its first row is treated as column names. For .csv, the whole row is expected in the
    /// first cell and split on ';'. For .txt files every line is split on ';', with no header
    /// skipped. Any other extension imports nothing.
    /// </summary>
    private void Importproduit2()
    {
        try
        {
            if (base.IsNew())
                return;

            pb = new ProgressDialog();
            // exeltype is appended to on every call, so it can hold duplicates; Contains is
            // unaffected.
            exeltype.Add(".xls");
            exeltype.Add(".xlsx");
            exeltype.Add(".csv");

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();

            if (openFileDialog.ShowDialog() == true)
            {
                var fullname = openFileDialog.FileName;
                string extention = Path.GetExtension(fullname);
                string filename = Path.GetFileName(fullname);

                // The extension is tested in upper or lower case, so ".XLSX" and ".xlsx" are
                // accepted but a mixed case such as ".Xlsx" matches neither form.
                if (exeltype.Contains(extention.ToUpper().ToString()) || (exeltype.Contains(extention.ToLower().ToString())))
                {
                    using (ExcelEngine excelEngine = new ExcelEngine())
                    {
                        IApplication application = excelEngine.Excel;
                        application.DefaultVersion = Syncfusion.XlsIO.ExcelVersion.Excel2016;
                        IWorkbook workbook = application.Workbooks.Open(fullname, ExcelOpenType.Automatic);
                        IWorksheet worksheet = workbook.Worksheets[0];
                        var dt = worksheet.ExportDataTable(worksheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                        // The progress range runs from 1 to the number of data rows, and x
                        // advances once per row.
                        pb.SetProgressProprity(1, dt.Rows.Count, false);
                        pb.Show();

                        var x = 1;
                        foreach (System.Data.DataRow myrow in dt.Rows)
                        {
                            string myproduitcode = null;
                            decimal myqte = 0;
                            if (extention.ToLower().ToString() == ".csv")
                            {

                                string[] row = myrow[0].ToString().Split(';');

                                myproduitcode = row[0];
                                myqte = Convert.ToDecimal(row[1].ToString());
                            }
                            else
                            {
                                myproduitcode = myrow[0].ToString();
                                myqte = Convert.ToDecimal(myrow[1].ToString());
                            }
                            // The file name, not a column value, tells importprod2 which product
                            // column the code refers to.
                            importprod2(myproduitcode , myqte , filename);
                            x++;
                            pb.UpdateProgress(x);

                        }
                    }
                }
                else 
                if (extention.ToLower().ToString().EndsWith("txt"))
                {
                    var x = 1;

                    using (var streamReader = new StreamReader(fullname))
                    {
                        while (streamReader.Peek() >= 0)
                        {
                            string ligne = streamReader.ReadLine();
                            string[] tu = ligne.Split(';');

                            var myproduitcode = tu[0];
                            var myqte = Convert.ToDecimal(tu[1]);
                            importprod2(myproduitcode, myqte,filename);
                            x++;
                            pb.UpdateProgress(x);
                        }



                    }
                }
                // The grid is refreshed once after the whole file, rather than after each row.
                remplirgrid();

            }
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);

        }
        finally
        {
            // The progress dialog is closed on every exit path, including errors during the
            // import.
            if (pb != null)
                pb.Close();
        }

    }



}
