/*
 * Creates, extends, shows and reorders column-mapping templates for the spreadsheet import window.
 * Each template is a templateimport head with dettemplateimport rows that are kept in order by
 * priorite, numbered 0, 1, 2… within the template. Every handler branches on modelimport. "Model2"
 * copies each column name into both source and target. "Model1" takes source, caption and target
 * from preset inittable lists and keeps the captions. The handlers share Templatename.EditValue,
 * the chosen template label, and find detail rows by that label. newtemplate_Click and
 * addcolonne_Click write rows and MoveRowUp swaps priorities, then remplirgrid rebuilds
 * gridControl from the database.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Galvalia.Views {
	/// <summary>
	/// Logique d'interaction pour importxlsView.xaml
	/// </summary>
	public partial class importxlsView : Window {
		/// <summary>
		/// Returns "Template " + tablename + " " + num, with num raised until no template has
		/// that label.
		/// </summary>
		private string Libelletemplatelibre(departmentContext dt, int num) {
			// Every pass runs one query over all templates, not only this table's, but since the
			// label embeds the table name only same-table labels can match. Example: with num 3
			// and "Template client 3" already taken, the loop moves to 4 and returns "Template
			// client 4" if that label is free.
			while (dt.templateimports.Any(x => x.libelle == "Template " + tablename + " " + num.ToString()))
			{
				num++;
			}
			return "Template " + tablename + " " + num.ToString();
		}

		/// <summary>
		/// Creates a new template for the selected table in one database transaction, then reloads
		/// the template labels offered for that table.
		/// </summary>
		private void newtemplate_Click(object sender, RoutedEventArgs e) {
			if (modelimport == "Model2") {
				try {
					if (tablename == null)
					{
						DXMessageBox.Show("Selectionner table");
						return;
					}
					List<string> doctemplate = new List<string>();
					using (departmentContext dt = new departmentContext()) {
						// Only the count of this list is used, as the starting number for the new
						// label.
						var doccode = dt.templateimports.Where(x => x.tablename == tablename).ToList();
						// Model2 seeds the template from a fixed column list per table; a table
						// not named in these branches gets a template head with no columns.
						if (tablename == "produit") {
							doctemplate.Add("Produitcode");
							doctemplate.Add("Reference");
							doctemplate.Add("Libelle");
							doctemplate.Add("Familleid");
							doctemplate.Add("Sousfamilleid");
							doctemplate.Add("Uniteid");
							doctemplate.Add("TVAAchat");
							doctemplate.Add("TVAVente");
							doctemplate.Add("PrixAHT");
							doctemplate.Add("PrixVHT");
							doctemplate.Add("PrixATTC");
							doctemplate.Add("PrixVTTC");
						} else	if (tablename == "client") {
							doctemplate.Add("anciencode");
							doctemplate.Add("nom");
							doctemplate.Add("MF");
							doctemplate.Add("RC");
							doctemplate.Add("Tel");
							doctemplate.Add("adressefacturation");
							doctemplate.Add("Fax");

						}
						else if (tablename == "fournisseur") {
							doctemplate.Add("anciencode");
							doctemplate.Add("nom");
							doctemplate.Add("MF");
							doctemplate.Add("RC");
							doctemplate.Add("Tel");
							doctemplate.Add("adressefacturation");
							doctemplate.Add("Fax");

						} else if (tablename == "famille") {
							doctemplate.Add("description");
							doctemplate.Add("famillelibelle");
							doctemplate.Add("libellecourt");

						} else if (tablename == "sousfamille") {
							doctemplate.Add("description");
							doctemplate.Add("Famillelibelle");
							doctemplate.Add("libellecourt");
							doctemplate.Add("sousfamillelibelle");

						}
						try {
							dt.Database.BeginTransaction();
							// The label is "Template " + table + " " + (number of existing
							// templates for that table + 1). With 2 existing "client" templates,
							// the new one is "Template client 3". Other handlers find the template
							// by this label, not by id, so a name already taken is raised until free.
							var head = dt.templateimports.Add(new templateimport() 
							{
								tablename = tablename , 
								libelle = Libelletemplatelibre(dt, doccode.Count + 1)});
							// The head is saved first so that its generated templateimportid is
							// set on head.Entity before any detail row refers to it.
							dt.SaveChanges();
							// save id pour dtdoc
							templateimport templatehead = head.Entity;
							// priorite follows list order from 0, so the first name is row 0;
							// addcolonne_Click and MoveRowUp rely on these numbers staying
							// contiguous.
							int i = 0;
							foreach (string colname in doctemplate) {
								dettemplateimport detail = new dettemplateimport();
								detail.templateimportid = templatehead.templateimportid;
								detail.libelle = templatehead.libelle.ToString();
								detail.priorite = i;
								i++;
								// In Model2 source and target are the same name; remplirgrid later
								// turns the target into a caption through datacolumnetranges.
								detail.sourcename = colname;
								detail.ciblename = colname;

								dt.dettemplateimports.Add(detail);

								// SaveChanges runs once per detail row, all inside the open
								// transaction, so a later failure still undoes the earlier rows.
								dt.SaveChanges();
							}
							dt.Database.CommitTransaction();
							// The editor gets the new label only after the commit succeeds.
							Templatename.EditValue = templatehead.libelle;
						} catch (Exception ex) {
							// Any failure in the head or the details rolls back the whole
							// template; the exception is not reported and the label list below is
							// still reloaded.
							dt.Database.RollbackTransaction();
						}
						// The editor's choices are rebuilt from the database, so they hold only
						// this table's labels, including the new one when it was committed.
						var list = dt.templateimports.Where(x => x.tablename == tablename).ToList();
						doctemplate.Clear();
						foreach (var item in list) {
							doctemplate.Add(item.libelle);
						}
						Templatename.ItemsSource = doctemplate;
					}



				} catch (Exception e2) {

					throw;
				}
			}

			if (modelimport == "Model1") {
				try {
					if (tablename == null) 
					{
						DXMessageBox.Show("Selectionner table");
						return;
					}

					List<string> doctemplate = new List<string>();
					using (departmentContext dt = new departmentContext()) {
						// As in Model2, only the count is used, to start the label number.
						var doccode = dt.templateimports.Where(x => x.tablename == tablename).ToList();
						try {
							dt.Database.BeginTransaction();
							
							// The label is "Template " + table + " " + (number of existing
							// templates for that table + 1). With 2 existing "produit" templates,
							// the new one is "Template produit 3". Other handlers find the
							// template by this label, not by id, so a name already taken is raised
							// until free.
							var head = dt.templateimports.Add(new templateimport() { tablename = tablename, libelle = Libelletemplatelibre(dt, doccode.Count + 1) });
							dt.SaveChanges();
							// save id pour dtdoc
							templateimport templatehead = head.Entity;
							int i = 0;

							//insert des colonnes par défaut
							if (tablename == "produit") {
								foreach (inittable colname in listproduit) {
									dettemplateimport detail = new dettemplateimport();
									detail.templateimportid = templatehead.templateimportid;
									detail.libelle = templatehead.libelle;
									detail.priorite = i;
									i++;
									detail.sourcename = colname.src;
									// The caption comes from the preset and is what remplirgrid
									// shows for Model1.
									detail.caption = colname.cap;
									detail.ciblename = colname.cib;
									dt.dettemplateimports.Add(detail);						
								}
								dt.SaveChanges();
								
								dt.Database.CommitTransaction();
							}
							else if (tablename == "client") {
								foreach (inittable colname in listclt) {
									dettemplateimport detail = new dettemplateimport();
									detail.templateimportid = templatehead.templateimportid;
									detail.libelle = templatehead.libelle;
									detail.priorite = i;
									i++;
									detail.sourcename = colname.src;
									detail.caption = colname.cap;
									detail.ciblename = colname.cib;
									dt.dettemplateimports.Add(detail);
								}
								dt.SaveChanges();

								dt.Database.CommitTransaction();
							}
							else if (tablename == "fournisseur") {
								foreach (inittable colname in listfrs) {
									dettemplateimport detail = new dettemplateimport();
									detail.templateimportid = templatehead.templateimportid;
									detail.libelle = templatehead.libelle;
									detail.priorite = i;
									i++;
									detail.sourcename = colname.src;
									detail.caption = colname.cap;
									detail.ciblename = colname.cib;
									dt.dettemplateimports.Add(detail);
								}
								dt.SaveChanges();

								dt.Database.CommitTransaction();
							}
							else if (tablename == "couleur")
							{
								foreach (inittable colname in listcouleur)
								{
									dettemplateimport detail = new dettemplateimport();
									detail.templateimportid = templatehead.templateimportid;
									detail.libelle = templatehead.libelle;
									detail.priorite = i;
									i++;
									detail.sourcename = colname.src;
									detail.caption = colname.cap;
									detail.ciblename = colname.cib;
									dt.dettemplateimports.Add(detail);
								}
								dt.SaveChanges();

								dt.Database.CommitTransaction();
							}
							else if (tablename == "taille")
							{
								foreach (inittable colname in listtaille)
								{
									dettemplateimport detail = new dettemplateimport();
									detail.templateimportid = templatehead.templateimportid;
									detail.libelle = templatehead.libelle;
									detail.priorite = i;
									i++;
									detail.sourcename = colname.src;
									detail.caption = colname.cap;
									detail.ciblename = colname.cib;
									dt.dettemplateimports.Add(detail);
								}
								dt.SaveChanges();

								dt.Database.CommitTransaction();
							}
							else if (tablename == "famille") {
								foreach (inittable colname in listfm) {
									dettemplateimport detail = new dettemplateimport();
									detail.templateimportid = templatehead.templateimportid;
									detail.libelle = templatehead.libelle;
									detail.priorite = i;
									i++;
									detail.sourcename = colname.src;
									detail.caption = colname.cap;
									detail.ciblename = colname.cib;
									dt.dettemplateimports.Add(detail);
								}
								dt.SaveChanges();

								dt.Database.CommitTransaction();
							}
							else if (tablename == "sousfamille") {
								foreach (inittable colname in listsousfm) {
									dettemplateimport detail = new dettemplateimport();
									detail.templateimportid = templatehead.templateimportid;
									detail.libelle = templatehead.libelle;
									detail.priorite = i;
									i++;
									detail.sourcename = colname.src;
									detail.caption = colname.cap;
									detail.ciblename = colname.cib;
									dt.dettemplateimports.Add(detail);
								}
								dt.SaveChanges();

								dt.Database.CommitTransaction();
							}

							// The new label is placed in the template editor once the rows are
							// written.
							Templatename.EditValue = templatehead.libelle;
						} catch (Exception ex)
						{
							// Failures roll back the head and its rows without any message, and
							// the list below is reloaded anyway.
							dt.Database.RollbackTransaction();
						}
						var list = dt.templateimports.Where(x => x.tablename == tablename).ToList();
						doctemplate.Clear();
						foreach (var item in list) {
							doctemplate.Add(item.libelle);
						}
						Templatename.ItemsSource = doctemplate;
					}



				} catch (Exception e2) {

					throw ;
				}
			}
		}

		/// <summary>
		/// Appends the column named in Ciblecolonne to the end of the selected template, unless
		/// that template already has a row with the same source name.
		/// </summary>
		private void addcolonne_Click(object sender, RoutedEventArgs e) {
			if (modelimport == "Model2") {
				try {
					var templatelibelle = Templatename.EditValue;
					var ciblecol = Ciblecolonne.EditValue;
					if (templatelibelle == null || ciblecol==null) 
					{
						DXMessageBox.Show("Selectionner template");
						return;
					}

					List<string> doctemplate = new List<string>();
					using (departmentContext dt = new departmentContext())
					{
						// The template is looked up by label, which Libelletemplatelibre keeps
						// unique across all tables.
						var template = dt.templateimports.Where(x => x.libelle == templatelibelle.ToString()).FirstOrDefault();
						var detail= dt.dettemplateimports.Where(x => x.templateimportid ==template.templateimportid).ToList();
						// Source names are compared ignoring case, so an existing "Tel" blocks
						// "tel"; on a match the method returns with no message.
						var existe = dt.dettemplateimports.Where(x => x.templateimportid == template.templateimportid && x.sourcename.ToLower()==ciblecol.ToString().ToLower()).FirstOrDefault();
						if (existe != null)
						{
							return;
						}
						try
						{
							
							dettemplateimport newelement = new dettemplateimport();
							newelement.templateimportid = template.templateimportid;
							newelement.libelle = template.libelle.ToString();
							// Existing priorities run from 0 to Count-1, so Count puts the new row
							// last: with rows 0, 1 and 2 it gets 3.
							newelement.priorite = detail.Count;
							newelement.sourcename = ciblecol.ToString();
							newelement.ciblename = ciblecol.ToString();
							dt.dettemplateimports.Add(newelement);

							dt.SaveChanges();
						} catch (Exception ex)
						{
							// A failed save ends the click silently, leaving Ciblecolonne and the
							// grid unchanged.
							return;
						}
						// The input is emptied and the grid reloaded only after a successful save.
						Ciblecolonne.EditValue = "";
						remplirgrid();
					}
				}
				catch (Exception e2)
				{
					return;
				}
			} 
			if (modelimport == "Model1") {
				try {
					var templatelibelle = Templatename.EditValue;
					var ciblecol = Ciblecolonne.EditValue;
					if (templatelibelle == null || ciblecol == null)
					{
						DXMessageBox.Show("Selectionner template");
						return;
					}

					List<string> doctemplate = new List<string>();

					
					using (departmentContext dt = new departmentContext()) {
						
						var template = dt.templateimports.FirstOrDefault(x=>x.libelle == templatelibelle.ToString());
						var detail = dt.dettemplateimports.Where(x => x.templateimportid == template.templateimportid).ToList();
						// Same case-insensitive duplicate check as Model2, made in one query.
						var existe = dt.dettemplateimports.FirstOrDefault(x => x.templateimportid == template.templateimportid && x.sourcename.ToLower() == ciblecol.ToString().ToLower());
						if (existe != null) {
							return;
						}
						try {
							
							dettemplateimport newelement = new dettemplateimport();
							newelement.templateimportid = template.templateimportid;
							newelement.libelle = template.libelle.ToString();
							newelement.priorite = detail.Count;
							newelement.sourcename = ciblecol.ToString();
							newelement.ciblename = ciblecol.ToString();
							// Model1 also fills caption, with the same name, because its grid
							// shows the stored caption.
							newelement.caption = ciblecol.ToString();
							dt.dettemplateimports.Add(newelement);
							dt.SaveChanges();
						} catch (Exception ex) {
							return;
						}
						Ciblecolonne.EditValue = "";
						remplirgrid();
					}
				} catch (Exception e2) {
				}
			}

			}
		/// <summary>
		/// Rebuilds gridControl from the detail rows of the template named in Templatename, in
		/// priorite order.
		/// </summary>
		private void remplirgrid() {
			if (modelimport == "Model2") {
				try {
					// A null EditValue makes ToString throw, and the catch below turns that into a
					// silent return.
					string templatelibelle = Templatename.EditValue.ToString();
					List<datacolumn> cols = new List<datacolumn>();
					// The grid is bound to the empty list before querying, so a template with no
					// rows leaves the grid empty.
					gridControl.ItemsSource = cols;
					using (departmentContext dt = new departmentContext()) {
						// Rows are selected by the label copied into each detail row, not by
						// templateimportid.
						List<dettemplateimport> templatecols = dt.dettemplateimports.Where(x => x.libelle == templatelibelle).OrderBy(x => x.priorite).ToList();
						if (templatecols.Count != 0) {
							foreach (var col in templatecols) {
								// Each row is looked up again by label and by source name ignoring
								// case, and the row found supplies the target name.
								dettemplateimport existeitem = dt.dettemplateimports.Where(x => x.libelle == templatelibelle && x.sourcename.ToLower() == col.sourcename.ToLower()).FirstOrDefault();
								if (existeitem != null) {
									// A found row with a null or empty source name adds nothing to
									// the grid.
									if(existeitem.sourcename !=null && existeitem.sourcename != "")
									{
										if (existeitem.ciblename != null && existeitem.ciblename != "")
										{
											// datacolumnetranges maps column names to captions: a
											// target matching a colname, ignoring case, is shown
											// as that entry's captionname, otherwise the raw
											// target name is shown.
											datacolumnetrange val=datacolumnetranges.Find(x => x.colname.ToLower() == existeitem.ciblename.ToLower());
											if (val != null)
											{
												cols.Add(new datacolumn() { ciblecolumn = val.captionname, sourcecolumn = col.sourcename });
											} else
											{
												cols.Add(new datacolumn() { ciblecolumn =existeitem.ciblename, sourcecolumn = existeitem.sourcename });

											}

										} else
										{
											// A row without a target shows an empty target cell
											// next to its source name.
											cols.Add(new datacolumn() { ciblecolumn =""					, sourcecolumn =col.sourcename });
										}
									}
								} else
								{
									// When the second query finds no row, the source name itself
									// is looked up in datacolumnetranges to give the target
									// caption.
									datacolumnetrange val = datacolumnetranges.Find(x => x.colname.ToLower() == col.sourcename.ToLower());
									if (val != null)
									{
										cols.Add(new datacolumn() { ciblecolumn = val.captionname    , sourcecolumn =col.sourcename });
									}
									else
									{
										cols.Add(new datacolumn() { ciblecolumn = ""    , sourcecolumn =col.sourcename });

									}
								}
							}

							gridControl.ItemsSource = cols;
						}
					}
				} catch (Exception e2) {
					return;
				}
			} 
			if (modelimport == "Model1") {
				try {
					string templatelibelle = Templatename.EditValue.ToString();
					List<datacolumn> cols = new List<datacolumn>();
					gridControl.ItemsSource = cols;

					using (departmentContext dt = new departmentContext())
					{
						// Model1 shows the stored target, source and caption as they are, with no
						// lookup in datacolumnetranges.
						List<dettemplateimport> templatecols = dt.dettemplateimports.Where(x => x.libelle == templatelibelle).OrderBy(x => x.priorite).ToList();
						if (templatecols.Count != 0)
						{
							foreach (var col in templatecols)
							{
								cols.Add(new datacolumn() { ciblecolumn =col.ciblename  , sourcecolumn = col.sourcename,caption=col.caption });
							}
							gridControl.ItemsSource = cols;
						}
					}
				}
				catch (Exception e2)
				{
				}
			}
		}

		/// <summary>
		/// Reloads the mapping grid when another template is chosen.
		/// </summary>
		private void Templatename_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e) {
			if (modelimport == "Model2") {
				try {
					var libelletemplate = Templatename.EditValue;
					var celchemin = txtcheminxls.EditValue;
					// MAJ goes back to its first entry before the null check, so it is reset even
					// when no template is chosen.
					MAJ.SelectedIndex = 0;
					// Model2 also needs a spreadsheet path in txtcheminxls before it shows the
					// grid; Model1 needs only a template.
					if (libelletemplate == null || celchemin == null) { return; }
					string lb = libelletemplate.ToString();
				
					// The old binding is dropped before remplirgrid binds a new list.
					gridControl.ItemsSource = null;
					remplirgrid();
				} catch (Exception e2) {
					return;
				}
			} 
			if (modelimport == "Model1") {
				try {
					var libelletemplate = Templatename.EditValue;
					MAJ.SelectedIndex = 0;
					if (libelletemplate == null) { return; }
					string lb = libelletemplate.ToString();
				
					gridControl.ItemsSource = null;
					remplirgrid();
				} catch (Exception e2) {
				}
			}

		}

		/// <summary>
		/// Moves the selected mapping row up one place by swapping its priorite with the row above,
		/// then reloads the grid.
		/// </summary>
		private void MoveRowUp(object sender, RoutedEventArgs e)
		{
			if (modelimport == "Model2") {
				try {
					var selectedItem = gridControl.SelectedItem as datacolumn;
					if (selectedItem == null) { return;}
					using (departmentContext dt = new departmentContext()) {
						// The selected grid row is matched to its detail row by the source name
						// shown in sourcecolumn, within the template picked by label.
						var currentindex = dt.dettemplateimports.Where(x=>x.libelle == Templatename.EditValue.ToString() && x.sourcename == selectedItem.sourcecolumn).FirstOrDefault().priorite;
						// Priority 0 is the top row, so it cannot move up.
						if (currentindex == 0) { return; }
						// Because priorities are contiguous from 0 within a label, currentindex -
						// 1 names the row directly above. Example: moving the row at 2 sets it to
						// 1 and sets the former row 1 to 2.
						dettemplateimport currentrow = dt.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.priorite == currentindex).FirstOrDefault();
						dettemplateimport UprRow=dt.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.priorite == currentindex - 1).FirstOrDefault();

						currentrow.priorite = currentindex - 1;
						dt.dettemplateimports.Update(currentrow);
						UprRow.priorite= currentindex;
						dt.dettemplateimports.Update(UprRow);

						// One SaveChanges writes both updated priorities together.
						dt.SaveChanges();

						// The selection is cleared because remplirgrid replaces every datacolumn
						// object in the grid.
						gridControl.SelectedItem = null;

						remplirgrid();

					}
				} catch (Exception ex) {
					// Unlike most handlers in this window, errors while moving are rethrown to the
					// caller.
					throw;
				}
			} 
			if (modelimport == "Model1") {
				try {
					var selectedItem = gridControl.SelectedItem as datacolumn;
					if (selectedItem == null) { return; }
					using (departmentContext dt = new departmentContext())
					{
						// The selected grid row is matched to its detail row by the target and
						// source names, within the template picked by label.
						var currentindex = dt.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.ciblename == selectedItem.ciblecolumn && x.sourcename == selectedItem.sourcecolumn).FirstOrDefault().priorite;
						// Top row: nothing to swap.
						if (currentindex == 0) { return; }
						// Rows are located by priority within the label, as in the Model2 branch.
						dettemplateimport currentrow = dt.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.priorite == currentindex).FirstOrDefault();
						dettemplateimport UprRow = dt.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString() && x.priorite == currentindex - 1).FirstOrDefault();

						currentrow.priorite = currentindex - 1;
						dt.dettemplateimports.Update(currentrow);
						UprRow.priorite = currentindex;
						dt.dettemplateimports.Update(UprRow);

						// Both priorities are written in one save before the grid is rebuilt.
						dt.SaveChanges();

						gridControl.SelectedItem = null;

						remplirgrid();
					}
				}
				catch (Exception ex)
				{
					// Errors here are rethrown rather than ignored.
					throw;
				}
			}


		}
	}
}
