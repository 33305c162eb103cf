/*
 * Drives the editing screen for one ffacture and its lines. A DevExpress grid shows the
 * Detailvente lines from the view model's Listedets, and an entry panel built from the grid's
 * visible columns composes the next line in Row0. Edits in either place are recalculated locally
 * by the same formulas, then passed to the view model (addrowdet, editrowdet, deleterowdet), which
 * saves and reloads. Loading runs UserControl_Loaded (column settings), griddet_Loaded (entry
 * editors), then the first LayoutUpdated after the grid loads (alignment). btcompta_Click closes
 * the invoice, optionally copying it to a second database context in a transaction.
 */
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.ViewModels;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


namespace Galvalia.Views;

public partial class ffacturewindowView : UserControl
{
	/// <summary>
	/// View model given to the constructor. Nearly every handler reads the current header from its
	/// Entity and the lines from Listedets, and calls it to add, edit, delete or reload lines. It
	/// is not set as DataContext here, which is why the F5 and F1 shortcuts go through
	/// base.DataContext instead.
	/// </summary>
	private ffactureViewModel MyDataContext;

	/// <summary>
	/// Window most recently opened by AddProduit or EditProduit. Each call replaces it, and its
	/// Closed event reloads the product list.
	/// </summary>
	private Window? wdd;

	/// <summary>
	/// Created only in the export branch of btcompta_Click. The finally block of that method closes
	/// it whenever it is non-null.
	/// </summary>
	private ProgressDialog pb;

	/// <summary>
	/// Set once the grid view reports IsLoaded. Together with istextboxcreate, it makes
	/// Griddet_LayoutUpdated position the entry editors only once.
	/// </summary>
	private bool isgridloaded;

	/// <summary>
	/// Becomes true after the first call to CreateDynamiclayoutitems, so later layout passes skip
	/// the positioning.
	/// </summary>
	private bool istextboxcreate;

	/// <summary>
	/// Re-entrancy guard. It is true while changevaluerow0 or affectrow0tospinedit writes values
	/// into the spin editors, so Spinedit_EditValueChanged ignores the change events those writes
	/// raise instead of recalculating again.
	/// </summary>
	private bool currentcalcrow0;

	/// <summary>
	/// Entry-panel items gathered by initrow0, both those reused from the panel and those built
	/// there. affectrow0tospinedit walks this list to push Row0 values into the spin editors.
	/// </summary>
	private List<LayoutItem> layoutItems = new List<LayoutItem>();

	public ffacturewindowView(ffactureViewModel MyDataContext)
	{
		// Exceptions are swallowed here. A failure in InitializeComponent leaves MyDataContext
		// null, and each later handler then fails inside its own catch block.
		try
		{
			InitializeComponent();
			this.MyDataContext = MyDataContext;
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Accepts a grid row only when focus is on the "action" column or in an in-place editor. In
	/// any other case the pending edit is discarded and focus goes back to the entry panel. An
	/// accepted row is valid only if qte is above zero, and a valid row is saved through
	/// editrowdet. The finally block resets the entry row on every path, early returns included.
	/// </summary>
	private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
	{
		int num = 0;
		Detailvente detailvente = null;
		try
		{
			try
			{
				IInputElement focusedElement = Keyboard.FocusedElement;
				bool flag = false;
				GridColumn focusedColumn = gridview.FocusedColumn;
				// The focused element is matched by the string its ToString returns, so the test
				// only recognises that exact DevExpress editor type.
				if ((focusedColumn != null && focusedColumn.FieldName == "action") || (focusedElement != null && focusedElement.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit"))
				{
					flag = true;
				}
				if (!flag)
				{
					// Cancelling both the edit and the row changes undoes anything typed into the
					// row. The return still runs the finally block, so focucednewrow runs twice on
					// this path.
					gridview.CancelRowEdit();
					gridview.CancelRowChanges();
					focucednewrow();
					return;
				}
			}
			catch (Exception)
			{
			}
			if (e.Row == null)
			{
				return;
			}
			detailvente = (Detailvente)e.Row;
			// A quantity of zero or less makes the row invalid. gridview_InvalidRowException then
			// suppresses the grid's own error display.
			e.IsValid = detailvente.qte > 0m;
			if (e.IsValid)
			{
				num = 2;
			}
			// num is 2 only when the row is valid, so this returns for invalid rows without saving
			// them.
			if (num <= 0 || num != 2)
			{
				return;
			}
			MyDataContext.editrowdet(detailvente);
			// RefreshData redraws the grid with the values editrowdet has stored.
			griddet.RefreshData();
		}
		catch (Exception)
		{
		}
		finally
		{
			focucednewrow();
		}
	}

	/// <summary>
	/// Selects a product for the entry row. It accepts either a long id or an object exposing
	/// produitid, which is read dynamically; either way the id is sent to setproduitbycode as a
	/// string. If the view model then holds a product id, focus moves to the SpinEdit that
	/// TreeHelper.FindChild returns inside dynamicInputPanel, so typing can continue there.
	/// </summary>
	public void setproduct(object prodselected)
	{
		try
		{
			// Starting from a fresh Row0 keeps values from a previous entry out of the newly
			// chosen product.
			focucednewrow();
			if (prodselected is long)
			{
				MyDataContext.setproduitbycode(prodselected.ToString());
			}
			else
			{
				// An object without produitid makes the dynamic call throw at run time, and the
				// catch below ignores it.
				MyDataContext.setproduitbycode(((dynamic)prodselected).produitid.ToString());
			}
			if (MyDataContext.Myproduitid.HasValue)
			{
				SpinEdit spinEdit = TreeHelper.FindChild<SpinEdit>(dynamicInputPanel, null);
				if (spinEdit != null)
				{
					spinEdit.Focus();
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Opens the discount editor for the current grid line. The user needs the "updatedocachat"
	/// right, and the editor is refused when the invoice has both acompte and totalqte above zero.
	/// The dialog receives the header, the line, the view model, whether the focused row is the
	/// grid's new-item row, and the product's qtecolisage. Any exception is shown in a message box.
	/// </summary>
	private void EditRemise()
	{
		try
		{
			if (!mydbinit.verifdroitbyname("updatedocachat"))
			{
				DXMessageBox.Show("Modification non autorisé");
			}
			else if (!(MyDataContext.Entity.acompte > 0m) || !(MyDataContext.Entity.totalqte > 0m))
			{
				// Nothing is done when no grid line is current.
				object currentItem = griddet.CurrentItem;
				if (currentItem == null)
				{
					return;
				}
				Detailvente detailvente = (Detailvente)currentItem;
				if (detailvente != null && detailvente.produitid.HasValue)
				{
					bool flag = gridview.FocusedRowHandle == GridControl.NewItemRowHandle;
					// If the product is not in LookUpproduits, selectedProd is null and reading
					// qtecolisage throws. The message box below then shows that exception.
					produitsview selectedProd = MyDataContext.LookUpproduits.Where((produitsview x) => x.produitid == detailvente.produitid).FirstOrDefault();
					editremiseView editremiseView = new editremiseView(MyDataContext.Entity, detailvente, MyDataContext, 16, flag, selectedProd.qtecolisage);
					editremiseView.Closed += Editremise_Closed;
					mydbinit.Showwindow(editremiseView);
				}
			}
			else
			{
				DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
			}
		}
		catch (Exception ex)
		{
			DXMessageBox.Show(ex.Message);
		}
	}

	private void Editremise_Closed(object? sender, EventArgs e)
	{
		try
		{
			// DialogResult.Value throws when no result was set, and the catch turns that into no
			// action. Only an explicit true reloads the header and lines.
			if (((editremiseView)sender).DialogResult.Value)
			{
				MyDataContext.myrefresh();
				MyDataContext.remplirgriddet();
				focucednewrow();
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Opens a maximised modal window to create a product through ProduitViewModel with no primary
	/// key, using produitView in mode 1. ShowDialog blocks until the window closes, and Wdd_Closed
	/// then reloads the product list so the new product can be picked.
	/// </summary>
	private void AddProduit()
	{
		try
		{
			ViewModelInitInfo init_info = new ViewModelInitInfo
			{
				UnitOfWorkFactory = null,
				IsSharedTreeRoot = false
			};
			// The view model uri is the fixed prefix followed by today's long date string.
			string uri = "produitViewNew" + DateTime.Now.ToLongDateString();
			ProduitViewModel produitViewModel = ProduitViewModel.Create(null, init_info, uri, null, 1, false);
			produitViewModel.ParentViewModel = this;
			wdd = new Window();
			wdd.DataContext = produitViewModel;
			wdd.Content = new produitView(1)
			{
				DataContext = produitViewModel
			};
			wdd.WindowState = WindowState.Maximized;
			wdd.Title = string.Format("Nouveau Produit");
			wdd.Closed += Wdd_Closed;
			wdd.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Reloads the product lookup after either product window closes, so created or edited products
	/// show up in the entry panel.
	/// </summary>
	private void Wdd_Closed(object? sender, EventArgs e)
	{
		try
		{
			MyDataContext.remplirproduit();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Same flow as AddProduit, but the view model is given produitid as its primary key and
	/// produitView runs in mode 2. The window title shows the product's label.
	/// </summary>
	private void EditProduit(long produitid, string libelle)
	{
		try
		{
			ViewModelInitInfo init_info = new ViewModelInitInfo
			{
				PrimaryKey = produitid,
				UnitOfWorkFactory = null,
				IsSharedTreeRoot = false
			};
			string uri = $"Produit {produitid}";
			ProduitViewModel.Create(null, init_info, uri, null, 1, false).ParentViewModel = this;
			ProduitViewModel produitViewModel = ProduitViewModel.Create(null, init_info, uri, null, 1, false);
			produitViewModel.ParentViewModel = this;
			wdd = new Window();
			wdd.DataContext = produitViewModel;
			wdd.Content = new produitView(2)
			{
				DataContext = produitViewModel
			};
			wdd.WindowState = WindowState.Maximized;
			wdd.Title = $"Produit {libelle}";
			wdd.Closed += Wdd_Closed;
			wdd.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Resets the entry row, then opens the product picker for the current site through
	/// mydbinit.Showwindow. The picked product is applied in Produitshow_Closed.
	/// </summary>
	private void Search()
	{
		try
		{
			focucednewrow();
			produitshowView produitshowView = new produitshowView(this, 1, MyDataContext.Mysiteid);
			produitshowView.Closed += Produitshow_Closed;
			mydbinit.Showwindow(produitshowView);
		}
		catch (Exception ex)
		{
			DXMessageBox.Show(ex.Message);
		}
	}

	private void Produitshow_Closed(object? sender, EventArgs e)
	{
		try
		{
			produitshowView produitshowView = sender as produitshowView;
			// GetValueOrDefault treats a dialog closed without a result as cancelled.
			if (produitshowView.DialogResult.GetValueOrDefault())
			{
				setproduct(produitshowView.SelectedProduct);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Keyboard shortcuts for the whole control. Enter behaves like Tab. Ctrl+P prints, Ctrl+F and
	/// F2 open search, Ctrl+R and F8 open the discount editor, and all of these require Isedit. F5
	/// saves, F1 creates the "ffacture" document, and Escape resets the entry row. The Ctrl test
	/// comes before the function-key tests, so Ctrl with a function key is handled by the Ctrl
	/// branch.
	/// </summary>
	private void view_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			if (e.Key == Key.Return)
			{
				// Moving focus to the next element and marking the key handled stops the grid and
				// editors from also acting on Enter.
				TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
				(Keyboard.FocusedElement as UIElement)?.MoveFocus(request);
				e.Handled = true;
			}
			else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				if (MyDataContext.Isedit)
				{
					if (Keyboard.IsKeyDown(Key.P))
					{
						e.Handled = true;
						MyDataContext.MyPrint("ffacture");
					}
					else if (Keyboard.IsKeyDown(Key.F))
					{
						e.Handled = true;
						Search();
					}
					else if (Keyboard.IsKeyDown(Key.R))
					{
						e.Handled = true;
						EditRemise();
					}
				}
			}
			else if (e.Key == Key.F2)
			{
				if (MyDataContext.Isedit)
				{
					e.Handled = true;
					// Keyboard.IsKeyDown checks the key's current state again before acting.
					if (Keyboard.IsKeyDown(Key.F2))
					{
						Search();
					}
				}
			}
			else if (e.Key == Key.F8)
			{
				if (MyDataContext.Isedit)
				{
					e.Handled = true;
					if (Keyboard.IsKeyDown(Key.F8))
					{
						EditRemise();
					}
				}
			}
			else if (e.Key == Key.F5)
			{
				// F5 and F1 go through the control's DataContext cast to ffactureViewModel. A
				// DataContext of another type gives null, and the call throws into the catch.
				if (base.DataContext == null)
				{
					return;
				}
				(base.DataContext as ffactureViewModel).Save();
			}
			else if (e.Key == Key.F1)
			{
				if (base.DataContext == null)
				{
					return;
				}
				(base.DataContext as ffactureViewModel).CreateDocument("ffacture");
			}
			else if (e.Key == Key.Escape)
			{
				focucednewrow();
			}
		}
		catch (Exception)
		{
		}
	}

	private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Closes the invoice. It requires Isedit, a positive totalttc and an invoice not yet declared.
	/// When mydbinit.typefactureid is set, the invoice's type must match it, and the user must
	/// confirm. In export mode, the invoice, its supplier, lines, products, families and
	/// subfamilies are copied into a departmentContext created with true, in one transaction; the
	/// source invoice is then marked declare=true and etatfactureid 3 in a separate transaction.
	/// Without export mode only the marking runs. Any failure returns before the reload.
	/// </summary>
	private void btcompta_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			if (!MyDataContext.Isedit)
			{
				return;
			}
			if (MyDataContext.Entity.totalttc <= 0m)
			{
				DXMessageBox.Show("Montant non valide");
			}
			else
			{
				if (MyDataContext.Entity.declare)
				{
					return;
				}
				departmentContext mycontext;
				if (mydbinit.typefactureid > 0 && MyDataContext.Entity.typefactureid != mydbinit.typefactureid)
				{
					return;
				}
				if (DXMessageBox.Show("Confirmation", "Voulez vous Cloturer cette facture ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
				{
					return;
				}
				long docid = MyDataContext.Entity.ffactureid;
				long cltid = MyDataContext.Entity.fournisseurid;
				mycontext = MyDataContext.mycontext;
				if (mydbinit.isbaseexport)
				{
					pb = new ProgressDialog();
					int num = 0;
					// All source data is read into memory before the target context is opened.
					// Only the header and lines are read with AsNoTracking, and every family and
					// subfamily is loaded.
					List<ffacture> listeff = mycontext.ffactures.AsNoTracking().Where((ffacture x) => x.ffactureid == docid).ToList();
					List<detffacture> listeffs = mycontext.detffactures.AsNoTracking().Where((detffacture x) => x.ffactureid == docid).ToList();
					List<fournisseur> listefournisseurs = mycontext.fournisseurs.Where((fournisseur x) => x.fournisseurid == cltid).ToList();
					List<long> distprodid = listeffs.Select((detffacture x) => x.produitid).Distinct().ToList();
					List<produit> listproduit = mycontext.produits.AsNoTracking().Where((produit x) => distprodid.Any((long vv) => vv == x.produitid)).ToList();
					List<famille> listfamilles = mycontext.familles.AsNoTracking().ToList();
					List<sousfamille> listsousfamilles = mycontext.sousfamilles.AsNoTracking().ToList();
					// The progress range is the number of lines, and num counts lines as they are
					// copied.
					pb.SetProgressProprity(1.0, listeffs.Count, false);
					pb.Show();
					using (departmentContext dep = new departmentContext(true))
					{
						try
						{
							dep.Database.BeginTransaction();
							// listeff is filtered on one id, so this loop handles at most one
							// header.
							foreach (ffacture ff in listeff)
							{
								pb.UpdateProgress(num);
								// A supplier is copied only when the target lacks it. It is saved
								// immediately, so it exists before the header that refers to it is
								// inserted.
								if (dep.fournisseurs.Where((fournisseur x) => x.fournisseurid == ff.fournisseurid).FirstOrDefault() == null)
								{
									fournisseur fournisseur2 = listefournisseurs.Where((fournisseur x) => x.fournisseurid == ff.fournisseurid).FirstOrDefault();
									if (fournisseur2 != null)
									{
										dep.fournisseurs.Add(new fournisseur
										{
											fournisseurid = fournisseur2.fournisseurid,
											fournisseurcode = fournisseur2.fournisseurcode,
											nom = fournisseur2.nom,
											mf = fournisseur2.mf,
											rc = fournisseur2.rc,
											tel = fournisseur2.tel,
											adressefacturation = fournisseur2.adressefacturation,
											adresselivraison = fournisseur2.adresselivraison,
											fax = fournisseur2.fax,
											modepieceid = fournisseur2.modepieceid
										});
										dep.SaveChanges();
									}
								}
								// The copied header takes the current site's siteid and
								// etatfactureid 3 whatever the source values are. Only the listed
								// fields are carried over.
								dep.ffactures.Add(new ffacture
								{
									ffactureid = ff.ffactureid,
									fournisseurid = ff.fournisseurid,
									ffacturenumero = ff.ffacturenumero,
									numerointerne = ff.numerointerne,
									ffacturedate = ff.ffacturedate,
									totalbrutht = ff.totalbrutht,
									siteid = mydbinit.mysite.siteid,
									droittimbre = ff.droittimbre,
									declare = ff.declare,
									etatfactureid = 3,
									modepieceid = ff.modepieceid,
									raison = ff.raison
								});
								dep.SaveChanges();
								// For each line, the product it refers to is created in the target
								// first if missing, after its family and subfamily. Each insert is
								// saved right away so the next one can refer to it.
								foreach (detffacture dd in listeffs.Where((detffacture x) => x.ffactureid == ff.ffactureid))
								{
									if (dep.produits.Where((produit x) => x.produitid == dd.produitid).FirstOrDefault() == null)
									{
										produit produitorigine = listproduit.Where((produit x) => x.produitid == dd.produitid).FirstOrDefault();
										if (produitorigine != null)
										{
											if (dep.familles.Where((famille x) => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
											{
												famille famille = listfamilles.Where((famille x) => x.familleid == produitorigine.familleid).FirstOrDefault();
												if (famille != null)
												{
													// The family object read from the source context is
													// added to the target as it is.
													dep.familles.Add(famille);
													dep.SaveChanges();
												}
											}
											if (dep.sousfamilles.Where((sousfamille x) => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
											{
												sousfamille sousfamille = listsousfamilles.Where((sousfamille x) => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
												if (sousfamille != null)
												{
													dep.sousfamilles.Add(sousfamille);
													dep.SaveChanges();
												}
											}
											dep.produits.Add(new produit
											{
												produitid = produitorigine.produitid,
												produitcode = produitorigine.produitcode,
												produitlibelle = produitorigine.produitlibelle,
												produitlibellecourt = produitorigine.produitlibellecourt,
												typeproduitid = produitorigine.typeproduitid,
												familleid = produitorigine.familleid,
												sousfamilleid = produitorigine.sousfamilleid,
												reference = produitorigine.reference,
												uniteid = produitorigine.uniteid,
												ht_achat = produitorigine.ht_achat,
												ttc_achat = produitorigine.ttc_achat,
												ht_vente = produitorigine.ht_vente,
												ht_vente2 = produitorigine.ht_vente2,
												ttc_vente = produitorigine.ttc_vente,
												ttc_vente2 = produitorigine.ttc_vente2,
												fodecachat = produitorigine.fodecachat,
												dcachat = produitorigine.dcachat,
												fodecvente = produitorigine.fodecvente,
												dcvente = produitorigine.dcvente,
												tvaachat = produitorigine.tvaachat,
												tvavente = produitorigine.tvavente,
												taxefamilleid = produitorigine.taxefamilleid,
												barcode2 = produitorigine.barcode2
											});
											dep.SaveChanges();
										}
									}
									// The line's tax amounts are recalculated from totalhtnet
									// instead of copied. For example, totalhtnet 100, taxe1 1,
									// taxe2 0 and tva 19 give vtaxe1 1, vtaxe2 0 and vtva 101 ×
									// 0.19 = 19.19.
									dep.detffactures.Add(new detffacture
									{
										ffactureid = ff.ffactureid,
										siteid = mydbinit.mysite.siteid,
										produitid = dd.produitid,
										description = dd.description,
										ht = dd.ht,
										ttc = dd.ttc,
										qte = dd.qte,
										remise = dd.remise,
										taxe1 = dd.taxe1,
										vtaxe1 = dd.totalhtnet * dd.taxe1 / 100m,
										taxe2 = dd.taxe2,
										vtaxe2 = dd.totalhtnet * dd.taxe2 / 100m,
										tva = dd.tva,
										vtva = dd.totalhtnet * (1m + (dd.taxe1 + dd.taxe2) / 100m) * (dd.tva / 100m),
										taxefamilleid = dd.taxefamilleid,
										totalht = dd.totalht,
										totalhtnet = dd.totalhtnet,
										totalttc = dd.totalttc,
										totalttcnet = dd.totalttcnet
									});
									num++;
								}
								// Saves the lines inserted for this header before the transaction
								// is committed.
								dep.SaveChanges();
							}
							dep.Database.CommitTransaction();
						}
						catch (Exception)
						{
							// A rollback here returns straight away. The source invoice is then
							// not marked, and the finally block still closes the progress dialog.
							dep.Database.RollbackTransaction();
							return;
						}
					}
					using departmentContext dep2 = new departmentContext();
					try
					{
						dep2.Database.BeginTransaction();
						// The {0} placeholder is sent to the database as a parameter holding
						// docid.
						dep2.Database.ExecuteSqlRaw("update ffactures set declare=true,etatfactureid=3 where ffactureid={0}", docid);
						dep2.SaveChanges();
						dep2.Database.CommitTransaction();
					}
					catch (Exception)
					{
						dep2.Database.RollbackTransaction();
						return;
					}
				}
				else
				{
					using departmentContext dep3 = new departmentContext();
					try
					{
						dep3.Database.BeginTransaction();
						dep3.Database.ExecuteSqlRaw("update ffactures set declare=true,etatfactureid=3 where ffactureid={0}", docid);
						dep3.SaveChanges();
						dep3.Database.CommitTransaction();
					}
					catch (Exception)
					{
						dep3.Database.RollbackTransaction();
						return;
					}
				}
				// Reached only when every transaction above committed. It reloads the header so
				// the declared state is shown.
				MyDataContext.reload();
			}
		}
		catch (Exception)
		{
		}
		finally
		{
			// pb is set only in the export branch, so for other paths this closes a dialog left
			// from an earlier export or does nothing.
			if (pb != null)
			{
				pb.Close();
			}
		}
	}

	/// <summary>
	/// Runs in order: saved column settings are applied first, then focus goes to the supplier
	/// lookup for a new document or to the entry row for an existing one. LayoutUpdated is hooked
	/// so the entry editors can be aligned later. The grid is handed to the view model and bound to
	/// Listedets, and the description box is wired for changes.
	/// </summary>
	private void UserControl_Loaded(object sender, RoutedEventArgs e)
	{
		try
		{
			loadcolumns();
			if (!MyDataContext.Isedit)
			{
				lookfournisseur.Focus();
			}
			else
			{
				focucednewrow();
			}
			griddet.LayoutUpdated += Griddet_LayoutUpdated;
			// When modestock is above zero, the labels stkd and stkn show the libelle of the
			// typestock with the lowest and the highest typestockid.
			if (mydbinit.modestock > 0)
			{
				IOrderedQueryable<typestock> orderedQueryable = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);
				if (orderedQueryable.Any())
				{
					stkd.Content = orderedQueryable.FirstOrDefault().libelle;
					stkn.Content = orderedQueryable.LastOrDefault().libelle;
				}
			}
			MyDataContext.Mygriddet = griddet;
			MyDataContext.Mygriddet.ItemsSource = MyDataContext.Listedets;
			txtdescription.EditValueChanged += txtdescription_EditValueChanged;
			// The colour-related bar item is shown only in mydbinit.Istaillecouleur mode.
			brupcolor.IsVisible = mydbinit.Istaillecouleur;
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// F4 in the description box opens the long-description dialog for the entry row instead of a
	/// grid line.
	/// </summary>
	private void txtdescription_KeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			if (Keyboard.IsKeyDown(Key.F4))
			{
				e.Handled = true;
				editdescription(isrow0: true);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Edits the two descriptions either of the current grid line (isrow0 false) or of the entry
	/// row. The dialog is owned by the first MetroWindow when there is one and kept topmost. After
	/// a grid edit is confirmed, both cells and the row object are updated. focucednewrow moves
	/// focus to the entry panel, so the focused handle and current item are saved first and
	/// restored afterwards.
	/// </summary>
	private void editdescription(bool isrow0 = false)
	{
		try
		{
			if (!isrow0 && griddet.CurrentItem != null)
			{
				Detailvente detailvente = (Detailvente)griddet.CurrentItem;
				// detailvente.id.Value throws for a line without an id, and the outer catch then
				// skips the dialog.
				EditdescriptionView editdescriptionView = new EditdescriptionView(detailvente, 16, MyDataContext.Entity.ffactureid, detailvente.id.Value);
				MetroWindow metroWindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
				if (metroWindow != null)
				{
					editdescriptionView.Owner = metroWindow;
					editdescriptionView.Topmost = true;
				}
				bool? flag = editdescriptionView.ShowDialog();
				if (flag.HasValue && flag.Value)
				{
					GridColumn gridColumn = griddet.Columns.Where((GridColumn x) => x.FieldName == "description").FirstOrDefault();
					if (gridColumn != null)
					{
						griddet.SetCellValue(gridview.FocusedRowHandle, gridColumn, editdescriptionView.txtdescription.Text);
					}
					GridColumn gridColumn2 = griddet.Columns.Where((GridColumn x) => x.FieldName == "descriptiontechnique").FirstOrDefault();
					if (gridColumn2 != null)
					{
						griddet.SetCellValue(gridview.FocusedRowHandle, gridColumn2, editdescriptionView.txtdescriptiontechnique.Text);
					}
					detailvente.description = editdescriptionView.txtdescription.Text;
					detailvente.descriptiontechnique = editdescriptionView.txtdescriptiontechnique.Text;
					object currentItem = griddet.CurrentItem;
					int focusedRowHandle = gridview.FocusedRowHandle;
					griddet.RefreshRow(focusedRowHandle);
					focucednewrow();
					gridview.FocusedRowHandle = focusedRowHandle;
					griddet.CurrentItem = currentItem;
				}
			}
			else if (isrow0)
			{
				// The entry row has no stored line yet, so 0 is passed as the line id.
				EditdescriptionView editdescriptionView2 = new EditdescriptionView(Row0, 16, MyDataContext.Entity.ffactureid, 0L);
				MetroWindow metroWindow2 = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
				if (metroWindow2 != null)
				{
					editdescriptionView2.Owner = metroWindow2;
					editdescriptionView2.Topmost = true;
				}
				bool? flag2 = editdescriptionView2.ShowDialog();
				if (flag2.HasValue && flag2.Value)
				{
					Row0.description = editdescriptionView2.txtdescription.Text;
					Row0.descriptiontechnique = editdescriptionView2.txtdescriptiontechnique.Text;
					// Setting the text box raises txtdescription_EditValueChanged, which writes
					// the same text into Row0.description again.
					txtdescription.Text = editdescriptionView2.txtdescription.Text;
				}
			}
		}
		catch (Exception)
		{
		}
	}

	private void txtdescription_Button_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			editdescription(isrow0: true);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Mirrors the description box into Row0. A cleared box stores an empty string, never null.
	/// </summary>
	private void txtdescription_EditValueChanged(object sender, EditValueChangedEventArgs e)
	{
		try
		{
			if (e.NewValue != null)
			{
				Row0.description = e.NewValue.ToString();
			}
			else
			{
				Row0.description = "";
			}
		}
		catch (Exception)
		{
		}
	}

	private void Button_Click(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Derives the net values of a line from totalht, prixttc and the three discounts, which are
	/// applied one after another. For example, totalht 200 with remise 10, remise2 5 and remise3 0
	/// gives totalhtnet 200 × 0.90 × 0.95 = 171. totalttc is rebuilt as prixttc × qte unless the
	/// edited column is totalttc itself, in which case the typed total is kept. Because Detailvente
	/// is a class, `in` only stops the reference being replaced; the property writes reach the
	/// caller's object.
	/// </summary>
	private void calculprix(in Detailvente rr, string colname, decimal colvalue)
	{
		try
		{
			rr.totalhtnet = rr.totalht * (1m - rr.remise / 100m) * (1m - rr.remise2 / 100m) * (1m - rr.remise3 / 100m);
			rr.totalttc = ((colname != "totalttc") ? (rr.prixttc * rr.qte) : rr.totalttc);
			rr.totalttcnet = rr.totalttc * (1m - rr.remise / 100m) * (1m - rr.remise2 / 100m) * (1m - rr.remise3 / 100m);
			rr.prixttcnet = rr.prixttc * (1m - rr.remise / 100m) * (1m - rr.remise2 / 100m) * (1m - rr.remise3 / 100m);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Recalculates a grid line as soon as one of its price, quantity or discount cells is edited.
	/// Each case checks that the value parses, with qte above 0 and discounts between 0 and 100,
	/// then writes it and the values derived from it into the row. A value that parses but fails
	/// the range check is still written. A non-numeric value makes Convert.ToDecimal throw, and the
	/// row is left unchanged.
	/// </summary>
	private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
	{
		try
		{
			bool flag = false;
			Detailvente detailvente = (Detailvente)e.Row;
			decimal result;
			decimal result2;
			switch (e.Column.FieldName)
			{
			case "qte":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag && result2 > 0m;
				result = Convert.ToDecimal(e.Value);
				detailvente.qte = result;
				detailvente.totalht = detailvente.qte * detailvente.prixht;
				calculprix(in detailvente, e.Column.FieldName, result);
				break;
			case "prixht":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag;
				result = Convert.ToDecimal(e.Value);
				detailvente.prixht = result;
				detailvente.totalht = detailvente.qte * detailvente.prixht;
				// Gross price from net price. With prixht 10, dc 1, fodec 1 and tva 19: 10 × 1.02
				// × 1.19 = 12.138.
				detailvente.prixttc = detailvente.prixht * (1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m);
				calculprix(in detailvente, e.Column.FieldName, result);
				break;
			case "remise":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag && result2 >= 0m && result2 <= 100m;
				result = Convert.ToDecimal(e.Value);
				detailvente.remise = result;
				calculprix(in detailvente, e.Column.FieldName, result);
				break;
			case "remise2":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag && result2 >= 0m && result2 <= 100m;
				result = Convert.ToDecimal(e.Value);
				detailvente.remise2 = result;
				calculprix(in detailvente, e.Column.FieldName, result);
				break;
			case "remise3":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag && result2 >= 0m && result2 <= 100m;
				result = Convert.ToDecimal(e.Value);
				detailvente.remise3 = result;
				calculprix(in detailvente, e.Column.FieldName, result);
				break;
			case "totalht":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag;
				result = Convert.ToDecimal(e.Value);
				detailvente.totalht = result;
				// A qte of 0 makes this division throw. totalht has then already been written, but
				// the fields after it have not.
				detailvente.prixht = detailvente.totalht / detailvente.qte;
				detailvente.prixttc = detailvente.prixht * (1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m);
				calculprix(in detailvente, e.Column.FieldName, result);
				break;
			case "prixttc":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag;
				result = Convert.ToDecimal(e.Value);
				detailvente.prixttc = result;
				detailvente.totalttc = result * detailvente.qte;
				detailvente.prixttc = detailvente.totalttc / detailvente.qte;
				// The inverse of the prixht formula: dividing by the same factor takes the TTC
				// total back to HT.
				detailvente.totalht = detailvente.totalttc / ((1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m));
				detailvente.prixht = detailvente.totalht / detailvente.qte;
				calculprix(in detailvente, e.Column.FieldName, result);
				break;
			case "totalttc":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag;
				result = Convert.ToDecimal(e.Value);
				detailvente.totalttc = result;
				detailvente.prixttc = detailvente.totalttc / detailvente.qte;
				detailvente.totalht = detailvente.totalttc / ((1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m));
				detailvente.prixht = detailvente.totalht / detailvente.qte;
				calculprix(in detailvente, e.Column.FieldName, result);
				break;
			// Editing the net total turns the whole reduction into remise alone and clears remise2
			// and remise3. If the net is above the gross, or the gross is 0, the gross is raised
			// to the net and every discount is cleared. For example, totalttc 100 and totalttcnet
			// 90 give remise (1 − 0.9) × 100 = 10. calculprix is not called in this case.
			case "totalttcnet":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag;
				result = Convert.ToDecimal(e.Value);
				detailvente.totalttcnet = result;
				detailvente.prixttcnet = detailvente.totalttcnet / detailvente.qte;
				detailvente.totalhtnet = detailvente.totalttcnet / ((1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m));
				if (detailvente.totalttc < detailvente.totalttcnet)
				{
					detailvente.totalttc = detailvente.totalttcnet;
					detailvente.prixttc = detailvente.totalttcnet / detailvente.qte;
					detailvente.remise = 0m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
					detailvente.totalht = detailvente.totalttc / ((1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m));
					detailvente.prixht = detailvente.totalht / detailvente.qte;
				}
				else if (detailvente.totalttc == 0m)
				{
					detailvente.remise = 0m;
					detailvente.totalttc = detailvente.totalttcnet;
					detailvente.prixttc = detailvente.totalttcnet / detailvente.qte;
					detailvente.remise = 0m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
					detailvente.totalht = detailvente.totalttc / ((1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m));
					detailvente.prixht = detailvente.totalht / detailvente.qte;
				}
				else
				{
					detailvente.remise = (1m - detailvente.totalttcnet / detailvente.totalttc) * 100m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
				}
				break;
			// Same rules as totalttcnet, starting from a net unit price multiplied by qte.
			case "prixttcnet":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag;
				result = Convert.ToDecimal(e.Value);
				detailvente.prixttcnet = result;
				detailvente.totalttcnet = result * detailvente.qte;
				detailvente.totalhtnet = detailvente.totalttcnet / ((1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m));
				if (detailvente.totalttc < detailvente.totalttcnet)
				{
					detailvente.totalttc = detailvente.totalttcnet;
					detailvente.prixttc = detailvente.totalttcnet / detailvente.qte;
					detailvente.remise = 0m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
					detailvente.totalht = detailvente.totalttc / ((1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m));
					detailvente.prixht = detailvente.totalht / detailvente.qte;
				}
				else if (detailvente.totalttc == 0m)
				{
					detailvente.remise = 0m;
					detailvente.totalttc = detailvente.totalttcnet;
					detailvente.prixttc = detailvente.totalttcnet / detailvente.qte;
					detailvente.remise = 0m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
					detailvente.totalht = detailvente.totalttc / ((1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m));
					detailvente.prixht = detailvente.totalht / detailvente.qte;
				}
				else
				{
					detailvente.remise = (1m - detailvente.totalttcnet / detailvente.totalttc) * 100m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
				}
				break;
			// Works like the TTC net cases but compares the HT totals. For example, totalht 200
			// and totalhtnet 150 give remise 25. The TTC net values are derived from the HT net
			// using the same tax factors.
			case "totalhtnet":
				flag = decimal.TryParse(e.Value.ToString(), out result2);
				e.IsValid = flag;
				result = Convert.ToDecimal(e.Value);
				detailvente.totalhtnet = result;
				detailvente.totalttcnet = detailvente.totalhtnet * (1m + (detailvente.dc + detailvente.fodec) / 100m) * (1m + detailvente.tva / 100m);
				detailvente.prixttcnet = detailvente.totalttcnet / detailvente.qte;
				if (detailvente.totalht < detailvente.totalhtnet)
				{
					detailvente.totalttc = detailvente.totalttcnet;
					detailvente.prixttc = detailvente.totalttcnet / detailvente.qte;
					detailvente.remise = 0m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
					detailvente.totalht = detailvente.totalhtnet;
					detailvente.prixht = detailvente.totalht / detailvente.qte;
				}
				else if (detailvente.totalht == 0m)
				{
					detailvente.totalht = detailvente.totalhtnet;
					detailvente.prixht = detailvente.totalht / detailvente.qte;
					detailvente.totalttc = detailvente.totalttcnet;
					detailvente.prixttc = detailvente.totalttcnet / detailvente.qte;
					detailvente.remise = 0m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
				}
				else
				{
					detailvente.remise = (1m - detailvente.totalhtnet / detailvente.totalht) * 100m;
					detailvente.remise2 = 0m;
					detailvente.remise3 = 0m;
				}
				break;
			}
		}
		catch (Exception)
		{
		}
	}

	private void PART_code_EditValueChanged(object sender, EditValueChangedEventArgs e)
	{
	}

	private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
	{
	}

	/// <summary>
	/// Each change of the product lookup starts a fresh Row0, which getproduitbyid fills for the
	/// parsed id or with null when the value is cleared or not numeric. The reference and code
	/// boxes are then refilled. Writing txtreference raises txtreference_EditValueChanged, which
	/// calls setproduitbycode. Finally the spin editors are refreshed from Row0.
	/// </summary>
	private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e)
	{
		try
		{
			Row0 = new Detailvente();
			if (e.NewValue != null)
			{
				if (long.TryParse(e.NewValue.ToString(), out var result))
				{
					MyDataContext.getproduitbyid(result, Row0);
				}
				else
				{
					MyDataContext.getproduitbyid(null, Row0);
				}
			}
			else
			{
				MyDataContext.getproduitbyid(null, Row0);
			}
			if (Row0 != null)
			{
				txtreference.EditValue = Row0.reference;
				txtcode.EditValue = Row0.code;
			}
			else
			{
				txtreference.EditValue = "";
				txtcode.EditValue = "";
			}
			affectrow0tospinedit();
		}
		catch (Exception)
		{
		}
	}

	private long? produitid { get; set; }

	/// <summary>
	/// The line being composed in the entry panel. focucednewrow and lookproduct_EditValueChanged
	/// replace it with a new object, and addrow0 hands it to the view model.
	/// </summary>
	private Detailvente Row0 { get; set; }

	private void Button_Click_1(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Deletes the current grid line, and does nothing when mydbinit.isdbcompta is set. Deletion is
	/// refused when etatfactureid is above 1, when the user lacks "deletedocachat", or when qte
	/// equals qtetrans, and the user must confirm. In size/colour mode, if another line has the
	/// same product, the user may choose to pass that line's produitid to deleterowdet as the
	/// parent; otherwise 0 is passed.
	/// </summary>
	private void btdelete_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			if (mydbinit.isdbcompta)
			{
				return;
			}
			object currentItem = griddet.CurrentItem;
			if (currentItem == null)
			{
				return;
			}
			// The cast throws for an item that is not a Detailvente, so the null test only covers
			// a null item.
			Detailvente detailvente = (Detailvente)currentItem;
			if (detailvente == null)
			{
				return;
			}
			if (MyDataContext.Entity.etatfactureid > 1)
			{
				DXMessageBox.Show("Suppression non autorisé,Vérifiez Etat Facture");
			}
			else if (!mydbinit.verifdroitbyname("deletedocachat"))
			{
				DXMessageBox.Show("Suppression non autorisé");
			}
			else if (detailvente.qte == detailvente.qtetrans)
			{
				DXMessageBox.Show("Suppression impossible ,bl facturé");
			}
			else if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) != MessageBoxResult.No)
			{
				if (mydbinit.Istaillecouleur)
				{
					bool flag = false;
					Detailvente detailvente2 = MyDataContext.Listedets.Where((Detailvente x) => x.produitid == detailvente.produitid && x.id != detailvente.id).FirstOrDefault();
					if (detailvente2 != null && DXMessageBox.Show(Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						flag = true;
					}
					if (flag)
					{
						MyDataContext.deleterowdet(detailvente.id.Value, detailvente2.produitid.Value);
					}
					else
					{
						MyDataContext.deleterowdet(detailvente.id.Value, 0L);
					}
				}
				else
				{
					MyDataContext.deleterowdet(detailvente.id.Value, 0L);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	private void mybuttonadd_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			focucednewrow();
		}
		catch (Exception)
		{
		}
	}

	private void mybuttonadd_GotFocus(object sender, RoutedEventArgs e)
	{
	}

	private void mybuttonadd_LostFocus(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Moves the focused line up one place, then Rorder(2) renumbers the lines and the moved row is
	/// focused again. The row handle is used as the index into Listedets, which holds only while
	/// the grid shows the rows in collection order. For example, handle 3 becomes Move(3, 2) and
	/// focus goes to 2; handle 0 does nothing.
	/// </summary>
	private void btuprow_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			if (griddet.CurrentItem == null)
			{
				return;
			}
			int focusedRowHandle = gridview.FocusedRowHandle;
			if (focusedRowHandle > 0)
			{
				int matchedetat = focusedRowHandle - 1;
				MyDataContext.Listedets.Move(focusedRowHandle, focusedRowHandle - 1);
				MyDataContext.Rorder(2);
				griddet.UnselectAll();
				griddet.View.FocusedRowHandle = matchedetat;
				griddet.SelectItem(matchedetat);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Mirror of btuprow_Click. The last row (handle Count − 1) cannot move down, and the new-item
	/// row's negative handle is excluded.
	/// </summary>
	private void btdownrow_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			if (griddet.CurrentItem == null)
			{
				return;
			}
			int focusedRowHandle = gridview.FocusedRowHandle;
			if (focusedRowHandle >= 0 && focusedRowHandle < MyDataContext.Listedets.Count - 1)
			{
				int matchedetat = focusedRowHandle + 1;
				MyDataContext.Listedets.Move(focusedRowHandle, focusedRowHandle + 1);
				MyDataContext.Rorder(2);
				griddet.UnselectAll();
				griddet.View.FocusedRowHandle = matchedetat;
				griddet.SelectItem(matchedetat);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Suppresses the grid's own message and editor lock when TableView_ValidateRow rejects a row.
	/// </summary>
	private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
	{
		try
		{
			e.Handled = true;
			e.ExceptionMode = ExceptionMode.NoAction;
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Blocks editing a grid line when any of these holds: modeaffichedetdocument is 1,
	/// etatfactureid is above 1, the user lacks "updatedocachat", or the user's notupdatedocregle
	/// flag is set while acompte and totalqte are both above zero. Unlike the other handlers,
	/// exceptions are rethrown to the grid.
	/// </summary>
	private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
	{
		try
		{
			if (mydbinit.modeaffichedetdocument == 1)
			{
				e.Cancel = true;
			}
			if (MyDataContext.Entity.etatfactureid > 1)
			{
				e.Cancel = true;
			}
			if (!mydbinit.verifdroitbyname("updatedocachat"))
			{
				e.Cancel = true;
			}
			if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0m && MyDataContext.Entity.totalqte > 0m)
			{
				e.Cancel = true;
			}
		}
		catch (Exception)
		{
			throw;
		}
	}

	private void gridview_InitNewRow(object sender, InitNewRowEventArgs e)
	{
	}

	private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e)
	{
	}

	/// <summary>
	/// Product of the last line added through addrow0. When mydbinit.Showlastprod is set,
	/// focucednewrow preselects it.
	/// </summary>
	private long? Ancienprodid { get; set; }

	/// <summary>
	/// Resets the entry panel: a new Row0 with qte 1, prixht 0 and an empty description, and no
	/// selected product. Focus then goes to the product lookup when Showlastprod is set, otherwise
	/// to the reference box or the code box if its label is visible, and otherwise to the lookup.
	/// Almost every action in this view ends by calling it.
	/// </summary>
	private void focucednewrow()
	{
		try
		{
			Row0 = new Detailvente();
			Row0.produitid = null;
			Row0.qte = 1m;
			Row0.prixht = 0m;
			Row0.description = "";
			txtdescription.EditValue = "";
			MyDataContext.Myproduitid = null;
			if (mydbinit.Showlastprod)
			{
				MyDataContext.Myproduitid = Ancienprodid;
				if (Ancienprodid.HasValue)
				{
					MyDataContext.setproduitbycode(Ancienprodid.ToString());
				}
				lookproduct.Focus();
			}
			else if (lb_reference.Visibility == Visibility.Visible)
			{
				txtreference.Focus();
			}
			else if (lb_code.Visibility == Visibility.Visible)
			{
				txtcode.Focus();
			}
			else
			{
				lookproduct.Focus();
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Grid key handling. F2 searches, F4 edits the line description, F8 and Ctrl+R open the
	/// discount editor, and Ctrl+F searches. Any Ctrl combination is marked handled. Tab,
	/// Shift+Tab, Enter and the left and right arrows then move one cell, and Escape resets the
	/// entry row.
	/// </summary>
	private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			GridControl gridControl = (GridControl)sender;
			if (e.Key == Key.F2)
			{
				e.Handled = true;
				Search();
			}
			else if (e.Key == Key.F4)
			{
				e.Handled = true;
				editdescription();
			}
			else if (e.Key == Key.F8)
			{
				if (MyDataContext.Isedit)
				{
					e.Handled = true;
					if (Keyboard.IsKeyDown(Key.F8))
					{
						EditRemise();
					}
				}
			}
			else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				e.Handled = true;
				if (Keyboard.IsKeyDown(Key.F))
				{
					Search();
				}
				else if (Keyboard.IsKeyDown(Key.R))
				{
					EditRemise();
				}
			}
			int num = 0;
			switch (e.Key)
			{
			case Key.Tab:
				// Shift+Tab moves back one cell and plain Tab moves forward.
				num = (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? (-1) : 1);
				break;
			case Key.Return:
				num = 1;
				break;
			case Key.Right:
				num = 1;
				break;
			case Key.Left:
				num = -1;
				break;
			case Key.Escape:
				focucednewrow();
				return;
			}
			if (num != 0)
			{
				ColumnBase val;
				do
				{
					val = gridControl.CurrentColumn;
					if (num == 1)
					{
						gridControl.View.MoveNextCell();
					}
					else
					{
						gridControl.View.MovePrevCell();
					}
				}
				while (!gridControl.CurrentColumn.TabStop && val != gridControl.CurrentColumn);
				e.Handled = true;
			}
		}
		catch (Exception)
		{
		}
	}

	private void buttonsave_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			focucednewrow();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// After every grid edit ends, focus returns to a fresh entry row.
	/// </summary>
	private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
	{
		try
		{
			focucednewrow();
		}
		catch (Exception)
		{
		}
	}

	private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e)
	{
	}

	/// <summary>
	/// Opens the column chooser for this view's key and the Detailvente type over griddet. Closing
	/// it reapplies the saved settings through loadcolumns.
	/// </summary>
	private void btconfig_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			ChoixColonneWindow choixColonneWindow = new ChoixColonneWindow("ffacturewindowView", "Detailvente", griddet);
			choixColonneWindow.Closed += Choixcolonne_Closed;
			choixColonneWindow.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Applies the saved column layout from the first masterview for "ffacturewindowView". In a
	/// first pass, each non-fixed column found in the settings gets its visibility, caption and
	/// minimum width. In a second pass, the visible settings, ordered by ordree, receive
	/// consecutive visible indexes starting after the left-fixed columns, together with tab stop
	/// and read-only. For example, one left-fixed column and visible entries A and B give A index 1
	/// and B index 2. Columns without settings keep their XAML values.
	/// </summary>
	private void loadcolumns()
	{
		try
		{
			List<masterview> mastorviewlist = mydbinit.GetListMasterview("ffacturewindowView", MyDataContext.mycontext);
			if (mastorviewlist == null || !mastorviewlist.Any())
			{
				return;
			}
			int MyViewid = mastorviewlist.FirstOrDefault().masterviewid;
			IOrderedQueryable<masterviewdet> orderedQueryable = MyDataContext.mycontext.masterviewdets.AsNoTracking().Where((masterviewdet x) => x.masterviewid == MyViewid).OrderBy((masterviewdet x) => x.ordree);
			int num = griddet.Columns.Where((GridColumn x) => x.Fixed == FixedStyle.Left).Count();
			foreach (GridColumn col in griddet.Columns)
			{
				if (col.Fixed == FixedStyle.Right || col.Fixed == FixedStyle.Left)
				{
					continue;
				}
				// orderedQueryable is still a query, so each lookup here runs its own database
				// query.
				masterviewdet configcolonne = orderedQueryable.Where((masterviewdet x) => x.libelle == col.FieldName).FirstOrDefault();
				if (configcolonne != null)
				{
					col.Visible = configcolonne.visible;
					col.Header = configcolonne.caption;
					col.MinWidth = configcolonne.minlargeur;
				}
			}
			int num2 = num;
			foreach (masterviewdet cc in orderedQueryable.Where((masterviewdet x) => x.visible).OrderBy((masterviewdet x) => x.ordree))
			{
				GridColumn val = griddet.Columns.Where((GridColumn x) => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();
				if (val != null)
				{
					val.Header = cc.caption;
					val.VisibleIndex = num2;
					val.ActualVisibleIndex = num2;
					val.MinWidth = cc.minlargeur;
					val.TabStop = cc.isfocusable;
					val.ReadOnly = cc.isreadonly;
					num2++;
				}
			}
			griddet.RefreshData();
		}
		catch (Exception)
		{
		}
	}

	private void Choixcolonne_Closed(object? sender, EventArgs e)
	{
		try
		{
			loadcolumns();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Returns an empty string when the document may be changed, otherwise the message to show. Any
	/// exception is reported as "Modification non autorisé".
	/// </summary>
	private string verifupdatedoc()
	{
		try
		{
			if (!MyDataContext.Isedit)
			{
				return "Document Vide";
			}
			if (!mydbinit.verifdroitbyname("updatedocachat"))
			{
				return "Modification non autorisé";
			}
			if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0m && MyDataContext.Entity.totalqte > 0m)
			{
				return "Operation Réfusé,Reglement affecté ! ";
			}
		}
		catch (Exception)
		{
			return "Modification non autorisé";
		}
		return "";
	}

	/// <summary>
	/// Opens the document-level discount dialog after verifupdatedoc allows it. The gross amount
	/// num is the sum of line totalttc when a header remise exists, otherwise the header totalttc.
	/// myvremisettc = num − totalttc − droittimbre; for example, 1190 − 1072 − 1 = 117. With no
	/// remise, num equals totalttc, so myvremisettc is minus droittimbre.
	/// </summary>
	private void txtremise_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			string text = verifupdatedoc();
			if (text != null && text.Length > 0)
			{
				DXMessageBox.Show(text);
				return;
			}
			decimal totalttc = MyDataContext.Entity.totalttc;
			decimal totalnetht = MyDataContext.Entity.totalnetht;
			decimal remise = MyDataContext.Entity.remise;
			decimal vremise = MyDataContext.Entity.vremise;
			decimal totalbrutht = MyDataContext.Entity.totalbrutht;
			decimal droittimbre = MyDataContext.Entity.droittimbre;
			decimal num = 0m;
			if (remise > 0m)
			{
				num = MyDataContext.Listedets.Sum((Detailvente x) => x.totalttc);
			}
			else
			{
				num = totalttc;
			}
			decimal myvremisettc = num - totalttc - droittimbre;
			int num2 = 16;
			masterremise window = new masterremise();
			var viewModel = new masterremiseViewModel(window);
			Dictionary<string, object> inparams = new Dictionary<string, object>
			{
				{
					"documentid",
					MyDataContext.Entity.ffactureid
				},
				{
					"Mytitle",
					" Facture Achat N° : " + MyDataContext.Entity.ffacturenumero.ToString()
				},
				{
					"Myinitnet",
					MyDataContext.Entity.totalttc
				},
				{
					"Myinitbrutnet",
					num
				},
				{
					"Myinithtnet",
					totalnetht
				},
				{
					"Myinitpremise",
					remise
				},
				{
					"Myinitvremise",
					vremise
				},
				{
					"Myvremisettc",
					myvremisettc
				},
				{
					"typeid",
					num2
				},
				{
					"Myinittimbre",
					droittimbre
				},
				{
					"Myinitht",
					totalbrutht
				}
			};
			// The parameters are handed to the view model before it is set as DataContext and the
			// dialog is shown.
			viewModel.getparams(inparams);
			window.DataContext = viewModel;
			window.Closed += refreshallafter_Closed;
			window.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Reloads the header and lines however the dialog was closed.
	/// </summary>
	private void refreshallafter_Closed(object? sender, EventArgs e)
	{
		try
		{
			MyDataContext.myrefresh();
			MyDataContext.remplirgriddet();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Shows the product history for the product chosen in the entry panel if there is one.
	/// Otherwise it uses the current grid line, except the new-item row.
	/// </summary>
	private void btshowjournal_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			if (MyDataContext.Myproduitid.HasValue)
			{
				MyDataContext.ShowMyJournal(MyDataContext.Myproduitid);
			}
			else if (griddet.CurrentItem != null && gridview.FocusedRowHandle != GridControl.NewItemRowHandle)
			{
				txtjournal.Text = "";
				Detailvente detailvente = griddet.CurrentItem as Detailvente;
				if (detailvente != null)
				{
					MyDataContext.ShowMyJournal(detailvente.produitid);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	private void btfonction1_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			MyDataContext.Cloner(null);
		}
		catch (Exception)
		{
		}
	}

	private void btfonction2_Click(object sender, RoutedEventArgs e)
	{
	}

	private void btprint1_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			MyDataContext.MyPrint("ffacture_sansprix");
		}
		catch (Exception)
		{
		}
	}

	private void btsearch_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			Search();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// The entry editors are built before focusing, so focucednewrow finds the editors initrow0
	/// adds.
	/// </summary>
	private void griddet_Loaded(object sender, RoutedEventArgs e)
	{
		try
		{
			initrow0();
			if (MyDataContext.Isedit)
			{
				focucednewrow();
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Builds the entry panel in column order from the visible grid columns, skipping "ordre" and
	/// columns whose name starts with "action". An item already named "lb_&lt;field&gt;" is moved
	/// to the end of the panel. Otherwise a SpinEdit is created for decimal or spin-edit columns
	/// and a TextEdit for the rest, each read-only unless editing is allowed and sized to the
	/// column's ActualWidth. Tab indexes start at 4 and advance only for TabStop columns; for
	/// example qte and prixht (tab stops) then totalht (not) get 4, 5 and −1, and the add button 6.
	/// </summary>
	private void initrow0()
	{
		try
		{
			int num = 4;
			foreach (GridColumn item in from x in griddet.Columns
										where x.Visible && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")
										orderby x.VisibleIndex
										select x)
			{
				string text = "lb_" + item.FieldName;
				LayoutItem layoutItem = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, text);
				if (layoutItem != null)
				{
					layoutItems.Add(layoutItem);
					dynamicInputPanel.Children.Remove(layoutItem);
					dynamicInputPanel.Children.Add(layoutItem);
					// A reused item keeps its own tab index and does not advance the counter.
					continue;
				}
				LayoutItem layoutItem2 = new LayoutItem
				{
					LabelPosition = LayoutItemLabelPosition.Top,
					Label = ((item.Header.ToString() != "") ? item.Header : "   "),
					Tag = text,
					Name = text,
					FontWeight = FontWeights.DemiBold,
					HorizontalContentAlignment = HorizontalAlignment.Center,
					LabelHorizontalAlignment = HorizontalAlignment.Center
				};
				if (item.FieldType.Name == "Decimal" || (item.EditSettings != null && item.EditSettings is SpinEditSettings))
				{
					SpinEdit spinEdit = new SpinEdit();
					spinEdit.IsReadOnly = item.AllowEditing != DevExpress.Utils.DefaultBoolean.True;
					spinEdit.DisplayFormatString = item.ActualEditSettings.DisplayFormat;
					spinEdit.AllowSpin = false;
					spinEdit.SelectAllOnMouseUp = true;
					spinEdit.SelectAllOnGotFocus = true;
					spinEdit.HorizontalAlignment = HorizontalAlignment.Stretch;
					spinEdit.Tag = item.FieldName;
					spinEdit.Name = "spin_" + item.FieldName;
					spinEdit.ValidateOnEnterKeyPressed = true;
					spinEdit.ValidateOnTextInput = false;
					spinEdit.EditValueChanged += Spinedit_EditValueChanged;
					spinEdit.PreviewKeyDown += Spinedit_KeyDown;
					spinEdit.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth")
					{
						Source = item
					});
					Binding binding = new Binding("DataRow." + item.FieldName);
					spinEdit.SetBinding(TextEditBase.TextProperty, binding);
					layoutItem2.Content = spinEdit;
					spinEdit.TabIndex = (item.TabStop ? num : (-1));
				}
				else
				{
					TextEdit textEdit = new TextEdit();
					textEdit.IsReadOnly = item.AllowEditing != DevExpress.Utils.DefaultBoolean.True;
					textEdit.Tag = item.FieldName;
					textEdit.Name = "text_" + item.FieldName;
					textEdit.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth")
					{
						Source = item
					});
					Binding binding2 = new Binding("DataRow." + item.FieldName);
					textEdit.SetBinding(TextEditBase.TextProperty, binding2);
					layoutItem2.Content = textEdit;
					textEdit.TabIndex = (item.TabStop ? num : (-1));
				}
				layoutItems.Add(layoutItem2);
				dynamicInputPanel.Children.Add(layoutItem2);
				if (item.TabStop)
				{
					num++;
				}
			}
			btaddrow0.TabIndex = num;
			// The add button is moved from lgjournal into the panel, after the last editor.
			lgjournal.Children.Remove(btaddrow0);
			dynamicInputPanel.Children.Add(btaddrow0);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Forwards a typed value from an entry-panel SpinEdit to changevaluerow0, using the field name
	/// kept in its Tag. Changes raised by the code's own writes are skipped through
	/// currentcalcrow0. An empty or null value is ignored, and text that does not parse is passed
	/// on as 0, since TryParse sets 0 on failure.
	/// </summary>
	private void Spinedit_EditValueChanged(object sender, EditValueChangedEventArgs e)
	{
		try
		{
			if (currentcalcrow0)
			{
				return;
			}
			SpinEdit val = (SpinEdit)sender;
			if (val == null)
			{
				return;
			}
			object obj = val.Tag;
			if (obj != null)
			{
				obj = obj.ToString();
			}
			decimal newval = 0m;
			if (e.NewValue != null && e.NewValue.ToString() != "")
			{
				decimal.TryParse(e.NewValue.ToString(), out newval);
				changevaluerow0(obj.ToString(), newval);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// LayoutUpdated fires on every layout pass. The two flags let only the first pass after the
	/// grid view is loaded position the entry items. Their widths stay bound to the columns, but
	/// their left offsets are not recomputed later.
	/// </summary>
	private void Griddet_LayoutUpdated(object? sender, EventArgs e)
	{
		try
		{
			if (gridview.IsLoaded)
			{
				isgridloaded = true;
			}
			if (isgridloaded && !istextboxcreate)
			{
				CreateDynamiclayoutitems();
				istextboxcreate = true;
				if (MyDataContext.Isedit)
				{
					focucednewrow();
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Hides the entry items of hidden columns, then places the visible ones left to right at the
	/// running total of the column widths, starting at 50. The "action" column's slot holds the add
	/// button. Each item is one unit narrower than its column; for example, qte of width 80 sits at
	/// 50 with width 79, and the next item starts at 130.
	/// </summary>
	private void CreateDynamiclayoutitems()
	{
		try
		{
			double num = 50.0;
			foreach (GridColumn item in from x in griddet.Columns
										where !x.Visible
										select x)
			{
				string text = "lb_" + item.FieldName;
				LayoutItem val = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, text);
				if (val != null)
				{
					val.Visibility = Visibility.Collapsed;
				}
			}
			foreach (GridColumn item2 in from x in griddet.Columns
										 where x.Visible && x.FieldName != "ordre"
										 orderby x.VisibleIndex
										 select x)
			{
				if (item2.FieldName == "action")
				{
					double actualWidth = item2.ActualWidth;
					btaddrow0.Width = actualWidth;
					Canvas.SetLeft(btaddrow0, num);
					num += item2.ActualWidth;
					continue;
				}
				string text = "lb_" + item2.FieldName;
				LayoutItem val2 = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, text);
				if (val2 != null)
				{
					double actualWidth2 = item2.ActualWidth;
					val2.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
					val2.Width = actualWidth2 - 1.0;
					val2.MinWidth = actualWidth2 - 1.0;
					Canvas.SetLeft(val2, num);
					num += item2.ActualWidth;
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// True only when the grid's new-item row has focus. Errors count as false.
	/// </summary>
	private bool isnewrow()
	{
		try
		{
			if (gridview.FocusedRowHandle == GridControl.NewItemRowHandle)
			{
				return true;
			}
			return false;
		}
		catch (Exception)
		{
		}
		return false;
	}

	/// <summary>
	/// Opens the fcomplement dialog for this invoice with 3 as its second argument. Closing it
	/// reloads only the header.
	/// </summary>
	private void linkcomplement_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			fcomplement fcomplement = new fcomplement(MyDataContext, 3, MyDataContext.Entity.ffactureid);
			fcomplement.Closed += Cmpp_Closed;
			fcomplement.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	private void Cmpp_Closed(object? sender, EventArgs e)
	{
		try
		{
			MyDataContext.myrefresh();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Opens the payment dialog with the invoice's netapayer, totalttc and tauxrs, and only for a
	/// loaded document. Closing it reloads the header.
	/// </summary>
	private void linkreglement_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			if (!MyDataContext.Isedit)
			{
				return;
			}
			freglementfact freglementfact = new freglementfact(0, MyDataContext.Entity.netapayer, MyDataContext.Entity.ffactureid, MyDataContext.Entity.fournisseurid, MyDataContext.Entity.totalttc, MyDataContext.Entity.tauxrs);
			freglementfact.Closed += Cmpp_Closed;
			freglementfact.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	private void linkbc_Click(object sender, RoutedEventArgs e)
	{
	}

	private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
	{
	}

	private void linkjournal_Click(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Opens the purchase history of a product for the given document, supplier and type id. A null
	/// product or one with a non-positive id is ignored.
	/// </summary>
	public void ShowMyJournal(produitsview prod, long docid, long clientid, int typeid)
	{
		try
		{
			if (prod == null || prod.produitid <= 0L)
			{
				return;
			}
			historiqueproduitView historiqueproduitView = new historiqueproduitView(null);
			Dictionary<string, object> inparams = new Dictionary<string, object>
			{
				{ "documentid", docid },
				{ "typeid", typeid },
				{ "Mytitle", "Historique Achat : " + prod.produitlibelle },
				{ "prodid", prod.produitid },
				{ "fournisseurid", clientid }
			};
			historiqueproduitView.getparams(inparams);
			historiqueproduitView.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Context-menu dispatcher keyed by the item's Tag string. The current line's product is looked
	/// up in a separate try, so a failure just leaves selectedProd null. The actions that need a
	/// product (edit product, history) then do nothing. Tag "4" reuses the delete handler with null
	/// event arguments.
	/// </summary>
	private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
	{
		try
		{
			object tag = e.Item.Tag;
			if (tag == null)
			{
				return;
			}
			long prodid = 0L;
			produitsview selectedProd = null;
			try
			{
				Detailvente detailvente = griddet.CurrentItem as Detailvente;
				if (detailvente != null && detailvente.produitid.HasValue)
				{
					prodid = detailvente.produitid.Value;
					selectedProd = MyDataContext.LookUpproduits.Where((produitsview x) => x.produitid == prodid).FirstOrDefault();
				}
			}
			catch (Exception)
			{
			}
			switch (tag.ToString())
			{
			case "0":
				editdescription();
				break;
			case "1":
				AddProduit();
				break;
			case "2":
				if (selectedProd == null)
				{
					return;
				}
				EditProduit(selectedProd.produitid, selectedProd.produitlibelle);
				break;
			case "3":
				if (selectedProd == null)
				{
					return;
				}
				ShowMyJournal(selectedProd, MyDataContext.Entity.ffactureid, MyDataContext.Entity.fournisseurid, 15);
				break;
			case "4":
				btdelete_Click(sender, null);
				break;
			case "5":
				EditRemise();
				break;
			case "6":
				editdetcolor();
				break;
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Opens editmultiple in colour-edit mode for the current line. It runs only in size/colour
	/// mode and not on the new-item row. The lines passed in are those with the same product and
	/// the same couleurlibelle, and the window is shown through mydbinit.Showwindow. Closing it
	/// reloads the header and lines.
	/// </summary>
	private void editdetcolor()
	{
		try
		{
			if (!mydbinit.Istaillecouleur || isnewrow())
			{
				return;
			}
			object currentItem = griddet.CurrentItem;
			if (currentItem == null)
			{
				return;
			}
			Detailvente row = (Detailvente)currentItem;
			List<Detailvente> listecouleur = MyDataContext.Listedets.Where((Detailvente x) => x.produitid == row.produitid && x.couleurlibelle == row.couleurlibelle).ToList();
			produitsview selectedProd = MyDataContext.LookUpproduits.Where((produitsview x) => x.produitid == row.produitid).FirstOrDefault();
			editmultiple editmultiple = new editmultiple(MyDataContext.Entity.ffacturedate, 16, row.produitid.Value, MyDataContext.Entity.ffactureid, true, true, MyDataContext.Entity.siteid, null, 0, selectedProd, true, new ObservableCollection<object>(listecouleur));
			editmultiple.Closed += Me_Closed;
			editmultiple.iseditcolor = true;
			mydbinit.Showwindow(editmultiple);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Output of showjournal, read by settxtjournal. Both values are reset at the start of every
	/// call, so a product with no history shows no old values.
	/// </summary>
	private string Mylastdate { get; set; }

	private decimal Mylastventeht { get; set; }

	/// <summary>
	/// Finds the latest purchase of a product from one supplier, looking both at lines whose fbl is
	/// not transferred and at lines tied to an ffacture. The newest of the two, by date then docid,
	/// gives Mylastdate and the unit price totalhtnet / qte; for example 45 / 3 = 15. A qte of 0
	/// throws after the date is set, leaving the price at 0, so settxtjournal omits it. A product
	/// id of 0 returns at once. These queries use mydbinit.mycontext, not the view model's context.
	/// </summary>
	private void showjournal(long prodid, long Myclientid)
	{
		try
		{
			Mylastdate = "";
			Mylastventeht = 0m;
			if (prodid == 0L)
			{
				return;
			}
			IQueryable<detffacture> detbls = mydbinit.mycontext.detffactures.AsNoTracking().Where((detffacture x) => x.produitid == prodid);
			IQueryable<fbl> bls = mydbinit.mycontext.fbls.AsNoTracking().Where((fbl x) => x.fournisseurid == Myclientid && x.transfere == false);
			journalproduit lastbl = detbls.Join(bls, (detffacture l1) => l1.fblid, (fbl l3) => l3.fblid, (detffacture l1, fbl l3) => new journalproduit
			{
				docid = l1.detffactureid,
				qte = l1.qte,
				qtetrans = l1.qtetrans,
				transfere = l1.qte == l1.qtetrans,
				totalht = l1.totalht,
				ht = l1.ht,
				ttc = l1.ttc,
				remise = l1.remise,
				totalhtnet = l1.totalhtnet,
				totalttc = l1.totalttcnet,
				tva = l1.vtva,
				date = l3.fbldate,
				totalttcnet = l1.totalttcnet,
				typeid = 15,
				doclibelle = "BL",
				doctype = "Achat"
			}).OrderByDescending((journalproduit x) => x.date.Date).ThenByDescending((journalproduit x) => x.docid).FirstOrDefault();
			IQueryable<detffacture> detfactures = mydbinit.mycontext.detffactures.AsNoTracking().Where((detffacture x) => x.produitid == prodid);
			IQueryable<ffacture> factures = mydbinit.mycontext.ffactures.AsNoTracking().Where((ffacture x) => x.fournisseurid == Myclientid);
			journalproduit lastfacture = detfactures.Join(factures, (detffacture l1) => l1.ffactureid, (ffacture l3) => l3.ffactureid, (detffacture l1, ffacture l3) => new journalproduit
			{
				docid = l1.detffactureid,
				qte = l1.qte,
				qtetrans = l1.qtetrans,
				transfere = l1.qte == l1.qtetrans,
				totalht = l1.totalht,
				ht = l1.ht,
				ttc = l1.ttc,
				remise = l1.remise,
				totalhtnet = l1.totalhtnet,
				totalttc = l1.totalttcnet,
				tva = l1.vtva,
				date = l3.ffacturedate,
				totalttcnet = l1.totalttcnet,
				typeid = 16,
				doclibelle = "FACTURE",
				doctype = "Achat"
			}).OrderByDescending((journalproduit x) => x.date.Date).FirstOrDefault();
			List<journalproduit> listejournal = new List<journalproduit>();
			if (lastbl != null)
			{
				listejournal.Add(lastbl);
			}
			if (lastfacture != null)
			{
				listejournal.Add(lastfacture);
			}
			journalproduit last = listejournal.OrderByDescending((journalproduit x) => x.date.Date).ThenByDescending((journalproduit x) => x.docid).FirstOrDefault();
			if (last != null)
			{
				Mylastdate = last.date.ToString("dd/MM/yyyy");
				Mylastventeht = last.totalhtnet / last.qte;
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Writes the product information line: label, ht_achat and ttc_achat with three decimals, and
	/// the last purchase price and date when both are known. With isadd true, it uses the view
	/// model's SelectedProduct. Otherwise it takes the product of the current grid line (not the
	/// new-item row), stores it as SelectedProduct, and clears the text when the product is not in
	/// LookUpproduits.
	/// </summary>
	private void settxtjournal(bool isadd)
	{
		try
		{
			if (isadd)
			{
				produitsview selectedProduct = MyDataContext.SelectedProduct;
				if (selectedProduct != null)
				{
					showjournal(selectedProduct.produitid, MyDataContext.Myfournisseurid);
					string lastachat = "";
					if (Mylastventeht > 0m && !string.IsNullOrEmpty(Mylastdate))
					{
						lastachat = string.Format("Dernier AchatHT {0}  Le {1}", Mylastventeht.ToString("0.000"), Mylastdate);
					}
					txtjournal.Text = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", selectedProduct.produitlibelle, selectedProduct.ht_achat.ToString("0.000"), selectedProduct.ttc_achat.ToString("0.000"), lastachat);
				}
				else
				{
					txtjournal.Text = "";
				}
			}
			else if (griddet.CurrentItem != null && gridview.FocusedRowHandle != GridControl.NewItemRowHandle)
			{
				txtjournal.Text = "";
				Detailvente detailvente = griddet.CurrentItem as Detailvente;
				if (detailvente == null)
				{
					return;
				}
				produitsview prod = MyDataContext.LookUpproduits.Where((produitsview x) => x.produitid == detailvente.produitid).FirstOrDefault();
				if (prod != null)
				{
					MyDataContext.SelectedProduct = prod;
				}
				else
				{
					txtjournal.Text = "";
					return;
				}
				produitsview selectedProduct2 = MyDataContext.SelectedProduct;
				if (selectedProduct2 != null)
				{
					showjournal(selectedProduct2.produitid, MyDataContext.Myfournisseurid);
					string lastachat2 = "";
					if (Mylastventeht > 0m && !string.IsNullOrEmpty(Mylastdate))
					{
						lastachat2 = string.Format("Dernier AchatHT {0}  Le {1}", Mylastventeht.ToString("0.000"), Mylastdate);
					}
					txtjournal.Text = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", selectedProduct2.produitlibelle, selectedProduct2.ht_achat.ToString("0.000"), selectedProduct2.ttc_achat.ToString("0.000"), lastachat2);
				}
				else
				{
					txtjournal.Text = "";
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Keeps the information line in step with the grid line under the cursor.
	/// </summary>
	private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
	{
		try
		{
			settxtjournal(false);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// New grid rows start with qte 1, the same default focucednewrow gives Row0.
	/// </summary>
	private void gridview_AddingNewRow(object sender, AddingNewEventArgs e)
	{
		try
		{
			e.NewObject = new Detailvente
			{
				qte = 1m
			};
		}
		catch (Exception)
		{
		}
	}

	private void btaddrowClick(object sender, RoutedEventArgs e)
	{
		try
		{
			focucednewrow();
		}
		catch (Exception)
		{
		}
	}

	private void btaddrow_KeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			if (e.Key == Key.Return)
			{
				btaddrowClick(sender, e);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Abandons the current grid edit. The handle is read before cancelling so the new-item row can
	/// be told apart. An existing row is reloaded through remplirgriddet, because
	/// gridview_ValidateCell has already written recalculated values into the row object.
	/// </summary>
	private void btcancelClick(object sender, RoutedEventArgs e)
	{
		try
		{
			int focusedRowHandle = gridview.FocusedRowHandle;
			gridview.CancelRowEdit();
			gridview.CancelRowChanges();
			if (focusedRowHandle != GridControl.NewItemRowHandle)
			{
				MyDataContext.remplirgriddet();
			}
			focucednewrow();
		}
		catch (Exception)
		{
		}
	}

	private void btprint2_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			MyDataContext.MyPrint("Retenue");
		}
		catch (Exception)
		{
		}
	}

	private void linkbl_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			fblfacturewindow fblfacturewindow = new fblfacturewindow(MyDataContext.Entity.ffactureid, MyDataContext.Entity.fournisseurid, MyDataContext.Entity);
			fblfacturewindow.Closed += Cblfact_Closed;
			fblfacturewindow.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	private void Cblfact_Closed(object? sender, EventArgs e)
	{
		try
		{
			MyDataContext.myrefresh();
			MyDataContext.remplirgriddet();
		}
		catch (Exception)
		{
		}
	}

	private void btfonction3_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			MyDataContext.CreateDocument("bontransfert");
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Prints barcodes for the lines the grid currently shows, in display order. If VisibleItems is
	/// not an ObservableCollection&lt;object&gt;, the cast gives null and the resulting error is
	/// shown in a message box.
	/// </summary>
	private void btprint3_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			string Mytitle = "";
			List<Detailvente> list = (griddet.VisibleItems as ObservableCollection<object>).Select((object x) => x as Detailvente).ToList();
			Mytitle = "Impression Code à Barre Facture Achat N° " + MyDataContext.Entity.numerointerne;
			barcodeprintctView barcodeprintctView = new barcodeprintctView(list, Mytitle, 16, false, null, null, false, 0m);
			barcodeprintctView.ShowDialog();
		}
		catch (Exception e1)
		{
			System.Windows.MessageBox.Show(e1.Message);
		}
	}

	/// <summary>
	/// In size/colour mode, double-clicking a stored line opens a modal editmultiple for its
	/// product. The new-item row is ignored.
	/// </summary>
	private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		try
		{
			if (gridview.FocusedRowHandle == GridControl.NewItemRowHandle)
			{
				return;
			}
			if (mydbinit.Istaillecouleur && !isnewrow())
			{
				object currentItem = griddet.CurrentItem;
				if (currentItem != null)
				{
					Detailvente row = (Detailvente)currentItem;
					produitsview selectedProd = MyDataContext.LookUpproduits.Where((produitsview x) => x.produitid == row.produitid).FirstOrDefault();
					editmultiple editmultiple = new editmultiple(MyDataContext.Entity.ffacturedate, 16, row.produitid.Value, MyDataContext.Entity.ffactureid, true, true, MyDataContext.Entity.siteid, null, 0, selectedProd, false, null);
					editmultiple.Closed += Me_Closed;
					editmultiple.ShowDialog();
				}
			}
		}
		catch (Exception)
		{
		}
	}

	private void Me_Closed(object? sender, EventArgs e)
	{
		try
		{
			MyDataContext.myrefresh();
			MyDataContext.remplirgriddet();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Opens the notes dialog for this invoice. Its owner is looked up inside its own try, so a
	/// failure there still shows the dialog. Closing it reloads the header.
	/// </summary>
	private void linknote_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			notedocView notedocView = new notedocView(MyDataContext, 16, MyDataContext.Entity.ffactureid);
			notedocView.Closed += Cmpp_Closed;
			try
			{
				MetroWindow metroWindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
				if (metroWindow != null)
				{
					notedocView.Owner = metroWindow;
				}
			}
			catch (Exception)
			{
			}
			notedocView.ShowDialog();
		}
		catch (Exception)
		{
		}
	}

	private void btaddrow0_KeyDown(object sender, KeyEventArgs e)
	{
	}

	private void btsearch_KeyDown(object sender, KeyEventArgs e)
	{
	}

	/// <summary>
	/// Looks up the product whose reference is typed. An empty or null value clears the selected
	/// product id.
	/// </summary>
	private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e)
	{
		try
		{
			if (e.NewValue != null)
			{
				string text = e.NewValue.ToString();
				if (!string.IsNullOrEmpty(text))
				{
					MyDataContext.setproduitbycode(text);
				}
				else
				{
					MyDataContext.Myproduitid = null;
				}
			}
			else
			{
				MyDataContext.Myproduitid = null;
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Recalculates Row0 after an entry-panel edit, using the same formulas and branches as
	/// gridview_ValidateCell but with no range checks. currentcalcrow0 is held true throughout, so
	/// refreshing the editors through affectrow0tospinedit does not call back into this method. A
	/// qte of 0 makes the divisions throw, and the catch leaves Row0 partly updated.
	/// </summary>
	private void changevaluerow0(string FieldName, decimal FieldValue)
	{
		try
		{
			if (Row0 == null)
			{
				return;
			}
			currentcalcrow0 = true;
			decimal prixcompose = FieldValue;
			Detailvente rr;
			switch (FieldName)
			{
			case "qte":
				Row0.qte = prixcompose;
				Row0.totalht = Row0.qte * Row0.prixht;
				rr = Row0;
				calculprix(in rr, FieldName, prixcompose);
				break;
			case "prixht":
				Row0.prixht = prixcompose;
				Row0.totalht = Row0.qte * Row0.prixht;
				Row0.prixttc = Row0.prixht * (1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m);
				rr = Row0;
				calculprix(in rr, FieldName, prixcompose);
				break;
			case "remise":
				Row0.remise = prixcompose;
				rr = Row0;
				calculprix(in rr, FieldName, prixcompose);
				break;
			case "remise2":
				Row0.remise2 = prixcompose;
				rr = Row0;
				calculprix(in rr, FieldName, prixcompose);
				break;
			case "remise3":
				Row0.remise3 = prixcompose;
				rr = Row0;
				calculprix(in rr, FieldName, prixcompose);
				break;
			case "totalht":
				Row0.totalht = prixcompose;
				Row0.prixht = Row0.totalht / Row0.qte;
				Row0.prixttc = Row0.prixht * (1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m);
				rr = Row0;
				calculprix(in rr, FieldName, prixcompose);
				break;
			case "prixttc":
				Row0.prixttc = prixcompose;
				Row0.totalttc = prixcompose * Row0.qte;
				Row0.prixttc = Row0.totalttc / Row0.qte;
				Row0.totalht = Row0.totalttc / ((1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m));
				Row0.prixht = Row0.totalht / Row0.qte;
				rr = Row0;
				calculprix(in rr, FieldName, prixcompose);
				break;
			case "totalttc":
				Row0.totalttc = prixcompose;
				Row0.prixttc = Row0.totalttc / Row0.qte;
				Row0.totalht = Row0.totalttc / ((1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m));
				Row0.prixht = Row0.totalht / Row0.qte;
				rr = Row0;
				calculprix(in rr, FieldName, prixcompose);
				break;
			case "prixttcnet":
				Row0.prixttcnet = prixcompose;
				Row0.totalttcnet = prixcompose * Row0.qte;
				Row0.totalhtnet = Row0.totalttcnet / ((1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m));
				if (Row0.totalttc < Row0.totalttcnet)
				{
					Row0.totalttc = Row0.totalttcnet;
					Row0.prixttc = Row0.totalttcnet / Row0.qte;
					Row0.remise = 0m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
					Row0.totalht = Row0.totalttc / ((1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m));
					Row0.prixht = Row0.totalht / Row0.qte;
				}
				else if (Row0.totalttc == 0m)
				{
					Row0.remise = 0m;
					Row0.totalttc = Row0.totalttcnet;
					Row0.prixttc = Row0.totalttcnet / Row0.qte;
					Row0.remise = 0m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
					Row0.totalht = Row0.totalttc / ((1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m));
					Row0.prixht = Row0.totalht / Row0.qte;
				}
				else
				{
					// The whole reduction is expressed as remise. For example, a gross of 120 and
					// a net of 96 give (1 − 0.8) × 100 = 20.
					Row0.remise = (1m - Row0.totalttcnet / Row0.totalttc) * 100m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
				}
				break;
			case "totalttcnet":
				Row0.totalttcnet = prixcompose;
				Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
				Row0.totalhtnet = Row0.totalttcnet / ((1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m));
				if (Row0.totalttc < Row0.totalttcnet)
				{
					Row0.totalttc = Row0.totalttcnet;
					Row0.prixttc = Row0.totalttcnet / Row0.qte;
					Row0.remise = 0m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
					Row0.totalht = Row0.totalttc / ((1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m));
					Row0.prixht = Row0.totalht / Row0.qte;
				}
				else if (Row0.totalttc == 0m)
				{
					Row0.remise = 0m;
					Row0.totalttc = Row0.totalttcnet;
					Row0.prixttc = Row0.totalttcnet / Row0.qte;
					Row0.remise = 0m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
					Row0.totalht = Row0.totalttc / ((1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m));
					Row0.prixht = Row0.totalht / Row0.qte;
				}
				else
				{
					Row0.remise = (1m - Row0.totalttcnet / Row0.totalttc) * 100m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
				}
				break;
			case "totalhtnet":
				Row0.totalhtnet = prixcompose;
				Row0.totalttcnet = Row0.totalhtnet * (1m + (Row0.dc + Row0.fodec) / 100m) * (1m + Row0.tva / 100m);
				Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
				if (Row0.totalht < Row0.totalhtnet)
				{
					Row0.totalttc = Row0.totalttcnet;
					Row0.prixttc = Row0.totalttcnet / Row0.qte;
					Row0.remise = 0m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
					Row0.totalht = Row0.totalhtnet;
					Row0.prixht = Row0.totalht / Row0.qte;
				}
				else if (Row0.totalht == 0m)
				{
					Row0.totalht = Row0.totalhtnet;
					Row0.prixht = Row0.totalht / Row0.qte;
					Row0.totalttc = Row0.totalttcnet;
					Row0.prixttc = Row0.totalttcnet / Row0.qte;
					Row0.remise = 0m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
				}
				else
				{
					Row0.remise = (1m - Row0.totalhtnet / Row0.totalht) * 100m;
					Row0.remise2 = 0m;
					Row0.remise3 = 0m;
				}
				break;
			}
			affectrow0tospinedit();
		}
		catch (Exception)
		{
		}
		finally
		{
			currentcalcrow0 = false;
		}
	}

	/// <summary>
	/// Copies every Row0 field that has an entry SpinEdit into that editor, matching the item's
	/// "lb_&lt;field&gt;" Tag to the editor's Tag. TextEdits are not refreshed here. The guard flag
	/// is cleared after the try block, so it is reset even when an exception occurs.
	/// </summary>
	private void affectrow0tospinedit()
	{
		try
		{
			currentcalcrow0 = true;
			foreach (LayoutItem layoutItem in layoutItems)
			{
				if (layoutItem.Tag != null && layoutItem.Tag.ToString().StartsWith("lb_"))
				{
					string text = layoutItem.Tag.ToString().Replace("lb_", "");
					SpinEdit val = layoutItem.Content as SpinEdit;
					if (val != null && val.Tag.ToString() == text)
					{
						val.EditValue = Row0.GetValue(text);
					}
				}
			}
		}
		catch (Exception)
		{
		}
		currentcalcrow0 = false;
	}

	/// <summary>
	/// Down arrow in an entry SpinEdit adds Row0 as a new line, and F2 opens product search.
	/// </summary>
	private void Spinedit_KeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			if (e.Key == Key.Down)
			{
				e.Handled = true;
				addrow0();
			}
			else if (e.Key == Key.F2)
			{
				e.Handled = true;
				Search();
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Commits the entry row as a new invoice line. The product comes from the view model's
	/// Myproduitid, not from what Row0 already holds. The line is refused with a message when no
	/// product is selected, when qte is not positive, or when prixht is not positive while
	/// mydbinit.notacceptprixachat0 is set. On success the product is remembered in Ancienprodid.
	/// The finally block resets the entry panel even after a refusal, so values typed before it are
	/// discarded.
	/// </summary>
	private void addrow0()
	{
		try
		{
			if (Row0 == null)
			{
				return;
			}
			Row0.produitid = MyDataContext.Myproduitid;
			if (!Row0.produitid.HasValue)
			{
				DXMessageBox.Show("Veuillez selectionner article");
				return;
			}
			if (Row0.qte <= 0m)
			{
				DXMessageBox.Show("Qte non Valide");
				return;
			}
			if (Row0.prixht <= 0m && mydbinit.notacceptprixachat0)
			{
				DXMessageBox.Show("Erreur ,Prix 0");
				return;
			}

			MyDataContext.addrowdet(Row0);
			Ancienprodid = Row0.produitid;
		}
		catch (Exception)
		{
		}
		finally
		{
			focucednewrow();
		}
	}

	private void btaddrow0Click(object sender, RoutedEventArgs e)
	{
		try
		{
			addrow0();
		}
		catch (Exception)
		{
		}
	}
}
