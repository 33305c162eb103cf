/*
 * Lets the user view and set the minimum and maximum stock of one product per site, using a site
 * grid (gridControl) and a second grid (griddynamique) of produit2 values for the selected site.
 * The constructor picks one of two modes from mydbinit.Istaillecouleur. With it, site rows are
 * read-only, and selecting one loads that site's produit2minmaxbysite lines into CurrentProduit2,
 * which remplir_declinaisons pivots into Mydata: one ExpandoObject per couleurid, with one key per
 * tailleid. Without it, site cells are edited directly and TableView_ValidateCell saves each valid
 * edit through savetproduitminmax. The fill buttons and generate handlers rewrite Mydata, then
 * bvalider_Click replaces the site's produit2 lines from Mydata and RefreshMinMaxProduit writes
 * their totals back to the site row. Selectedrow, CurrentProduit2, Mydata and allowSave are the
 * shared state, and allowSave makes a row change save the previous site before the next one loads.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    public partial class produitminmaxView : Window
    {
       
        #region private

        private ProduitViewModel Myfichemodel;
        /// <summary>
        /// Loaded once in the constructor without tracking. Its stock_min seeds the rows created
        /// for sites that have none, and its produitlibelle goes into the window title.
        /// </summary>
        private produit myprod;
        private DevExpress.XtraPivotGrid.Selection.ReadOnlyCells selectedCells;

        #endregion

        #region Variable

        public bool Isadd { get; set; }

        /// <summary>
        /// Product whose levels are edited, set from the constructor argument. remplir_declinaisons
        /// returns at once while it is 0, and bvalider_Click uses it both for the delete and for
        /// the produit2s lookup.
        /// </summary>
        public long Myproduitid { get; set; }

        /// <summary>
        /// Set by the copy action (tag "1") to the same list object as CurrentProduit2, not to a
        /// copy of it. Selecting another site assigns a new list to CurrentProduit2, so this
        /// reference keeps the copied site's lines. The paste action (tag "2") sets it back to
        /// null.
        /// </summary>
        private List<produit2minmaxbysite> DeclinaisonToCopy = new List<produit2minmaxbysite>();
        /// <summary>
        /// Pivot grid created in code. EditValue reads its DataSource back as a
        /// List&lt;produit2minmaxbysite&gt;, and every assignment in this class sets that
        /// DataSource to CurrentProduit2 itself.
        /// </summary>
        private DevExpress.Xpf.PivotGrid.PivotGridControl pivotGridControl1 = new DevExpress.Xpf.PivotGrid.PivotGridControl();
        /// <summary>
        /// Lines of the selected site: its saved lines plus a default line for each produit2 of the
        /// product not yet saved. The list is rebuilt on each selection and kept ordered by ordree.
        /// It feeds remplir_declinaisons, the pivot grid, the generate and paste actions, and the
        /// maximum total in RefreshMinMaxProduit.
        /// </summary>
        private List<produit2minmaxbysite> CurrentProduit2 = new List<produit2minmaxbysite>();
        private List<produit2minmaxbysite> CurrentProduit2original = new List<produit2minmaxbysite>();
        private static ProgressDialog pb;
        /// <summary>
        /// siteid of the site whose lines were copied with tag "1". The paste with tag "2" runs
        /// only when this is set and differs from the selected site, so pasting onto the source
        /// site changes nothing.
        /// </summary>
        private long? CopyFrom { get; set; }
       
        public bool ShowPivite {  get; set; }
        /// <summary>
        /// EditValue, EditValueMin and RefreshMinMaxProduit declare locals with this same name,
        /// which hide this property inside those methods.
        /// </summary>
        public int Mysiteid { get; set; }

        private DevExpress.Xpf.Editors.TextEdit currentEdit = null;
        private System.Drawing.Point currentPosition = new System.Drawing.Point();

        #endregion

        #region Class

        /// <summary>
        /// Marks unsaved changes in Mydata or CurrentProduit2. bremplir_Click, the two generate
        /// handlers, the paste, EditValue and TableView_ValidateCell2 set it. bvalider_Click and
        /// bvalider_Click2 clear it after saving. griddet_CurrentItemChanged checks it to save the
        /// old site before loading the next one.
        /// </summary>
        private bool allowSave {  get; set; }
        /// <summary>
        /// Site row whose produit2 lines are loaded, taken from the first selected row of
        /// gridControl on each selection change. Most handlers read its siteid and produitid, so
        /// while no row is selected they fail into their catch blocks.
        /// </summary>
        public produitminmaxbysite Selectedrow { get; set; }
        public produitminmaxbysite Selectedrow2 { get; set; }
        /// <summary>
        /// One row per site for the product, sorted by the site's ordre and bound to gridControl.
        /// It is rebuilt from the database after generation and whenever RefreshMinMaxProduit is
        /// called with true.
        /// </summary>
        public List<produitminmaxbysite> Listetdets { get; set; }
        /// <summary>
        /// All sites, loaded once. The constructor adds a row for each site without a saved row,
        /// and btngenerer_Click offers every site except the selected one as a target.
        /// </summary>
        private List<site> sites { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Sets up gridControl for the mode, loads the sites, the product and the saved site rows,
        /// and completes the list so that each site has exactly one row. Any failure is caught and
        /// reported through Pretty.PrettyMessageBox, so the window is still constructed with
        /// whatever had been set up by then.
        /// </summary>
        public produitminmaxView(ProduitViewModel myfiche, long prodid)
        {
            try
            {
                InitializeComponent();
                Myfichemodel = myfiche;
                Myproduitid = prodid;
                this.DataContext = this;
                // In this mode the site values are derived from produit2 lines, so the site grid
                // is read-only with whole-row selection. The stock_max column and the
                // layoutstkmaxremplir item are shown only when mydbinit.modeaffichagestockreassort
                // is 1.
                if (mydbinit.Istaillecouleur)
                {
                    gridControl.Columns["stock_max"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    gridControl.Columns["stock_min"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    gridControl.SelectionMode = MultiSelectMode.Row;
                    gridControl.View.NavigationStyle = GridViewNavigationStyle.Row;
                    gridControl.View.AllowEditing = false;
                    layoutstkmaxremplir.Visibility = mydbinit.modeaffichagestockreassort == 1 ? Visibility.Visible : Visibility.Collapsed;
                    gridControl.Columns["stock_max"].Visible = mydbinit.modeaffichagestockreassort == 1 ? true : false;
                }
                else
                {
                    // Otherwise both columns can be edited cell by cell, and each valid edit is
                    // saved at once by TableView_ValidateCell.
                    pivotGridControl1.Visibility = Visibility.Visible;
                    gridControl.Columns["stock_max"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                    gridControl.Columns["stock_min"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                    gridControl.SelectionMode = MultiSelectMode.Cell;
                    gridControl.View.NavigationStyle = GridViewNavigationStyle.Cell;
                    gridControl.View.AllowEditing = true;
                }
                // These loads use AsNoTracking, so mycontext does not track the entities. Changes
                // to them are written through separate departmentContext instances or through raw
                // SQL.
                sites = mydbinit.mycontext.sites.AsNoTracking().ToList();
                // FirstOrDefault yields null for an unknown prodid. The later reads of myprod then
                // throw into the catch below.
                myprod = mydbinit.mycontext.produits.AsNoTracking().Where(x => x.produitid == prodid).FirstOrDefault();
                // Saved site rows of this product, passed through
                // produitminmaxbysite.GetProduitInfo and ordered by ordre.
                Listetdets = produitminmaxbysite.GetProduitInfo(mydbinit.mycontext.produitminmaxbysites.AsNoTracking().Where(x => x.produitid == prodid)).OrderBy(x => x.ordre).ToList();
                // Adds a default row for each site without one: stock_min from the product,
                // stock_max 0, ordre from the site. For example, with three sites and saved rows
                // for two of them, one row is appended.
                foreach (var rr in sites.OrderBy(x => x.ordre))
                {
                    if (Listetdets.Where(x => x.siteid == rr.siteid).FirstOrDefault() == null)
                    {
                        var newline = new produitminmaxbysite() { produitid = prodid, siteid = rr.siteid, site = rr, stock_min = myprod.stock_min, stock_max = 0, ordre = rr.ordre };
                        // Only when mydbinit.Istaillecouleur is set is the new row written at
                        // once. In the other mode it stays in memory until a cell edit on it
                        // passes TableView_ValidateCell and is saved.
                        if (mydbinit.Istaillecouleur)
                        {
                            savetproduitminmax(newline);
                        }
                        Listetdets.Add(newline);
                    }
                }
                // Sorted again because the new rows were appended after the saved ones.
                Listetdets = Listetdets.OrderBy(x => x.ordre).ToList();
                gridControl.ItemsSource = Listetdets;
                this.Title = "Produit Min-Max " + myprod.produitlibelle;
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", "Problème d'initialisation ", ex);
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Runs on each current-item change of gridControl, and only when mydbinit.Istaillecouleur
        /// is set. It first saves pending edits of the previous site. It then loads the lines of
        /// the newly selected site, adds default lines for produit2 entries not yet saved, and
        /// rebuilds griddynamique.
        /// </summary>
        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (!mydbinit.Istaillecouleur)
                {
                    return;
                }
                // Order matters: bvalider_Click runs before Selectedrow is updated, so it saves
                // Mydata under the previous site's siteid. Passing a null sender keeps it from
                // reloading the site grid here.
                if (CurrentProduit2.Count > 0 && allowSave == true)
                {
                    Selectedrow2 = gridControl.CurrentItem as produitminmaxbysite;
                    bvalider_Click(null, null);
                }
                // Updated only after that save, from the first selected row. A null result leaves
                // the lower grid as it was.
                Selectedrow = gridControl.View.SelectedRows.Cast<produitminmaxbysite>().FirstOrDefault();
                if (Selectedrow != null)
                {
                    // Saved lines for this site and product, passed through
                    // produit2minmaxbysite.GetProduitInfo. This query goes through the shared
                    // mycontext without AsNoTracking.
                    CurrentProduit2 = (produit2minmaxbysite.GetProduitInfo(mydbinit.mycontext.produit2minmaxbysites.Where(x => x.siteid == Selectedrow.siteid && x.produitid == Selectedrow.produitid))).ToList();
                    // produitctviews rows of the product, one per produit2. They supply the taille
                    // and couleur labels and the ordree of each produit2.
                    var dendtcoul = mydbinit.mycontext.produitctviews.Where(x => x.produitid == Selectedrow.produitid).ToList();
                    foreach (var p2 in dendtcoul)
                    {
                        // A produit2 with no saved line for the site gets one in memory, copying
                        // the site row's stock_min and stock_max. For instance, a site row with
                        // stock_min 5 gives 5 to every unsaved produit2. Nothing is written to the
                        // database here.
                        if (CurrentProduit2.Where(x => x.siteid == Selectedrow.siteid && x.produit2id == p2.produit2id).FirstOrDefault() == null)
                        {
                            CurrentProduit2.Add(new produit2minmaxbysite
                            {
                                produitid = Selectedrow.produitid,
                                produit2id = p2.produit2id,
                                siteid = Selectedrow.siteid,
                                site = Selectedrow.site,
                                stock_min = Selectedrow.stock_min,
                                stock_max = Selectedrow.stock_max,
                                taille = p2.taillelibelle,
                                couleur = p2.couleurlibelle,
                                ordree = p2.ordree
                            });
                        }
                    }
                    // Ordered by ordree so that remplir_declinaisons meets tailles and couleurs in
                    // that order.
                    CurrentProduit2 = CurrentProduit2.OrderBy(x => x.ordree).ToList();
                    remplir_declinaisons();
                    headerdeclinaison.Content = " Site : " + Selectedrow.site.libelle;
                }
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", "Problème Sélection ", ex);

            }
        }

        /// <summary>
        /// Lookups loaded lazily by remplir_declinaisons, each one only while it is null or empty.
        /// Once loaded, they stay as they are for the life of the window.
        /// </summary>
        public ObservableCollection<produit2> LookUpproduit2s { get; set; }
        /// <summary>
        /// Rows of griddynamique, one ExpandoObject per couleurid. Every fill method replaces this
        /// with a new collection instead of changing the rows, and bvalider_Click reads it to save.
        /// </summary>
        public ObservableCollection<object> Mydata { get; set; }
        public ObservableCollection<taille> LookUptailles { get; set; }
        public ObservableCollection<couleur> LookUpcouleurs { get; set; }

        #region col dynamique 

        /// <summary>
        /// Pivots CurrentProduit2 into Mydata: one row per distinct couleurid and one decimal value
        /// per distinct tailleid, keyed by the tailleid as a string and holding stock_min. It then
        /// regenerates and formats the columns of griddynamique. Any exception is swallowed without
        /// a message, leaving the grid in whatever state it had reached.
        /// </summary>
        public void remplir_declinaisons()
        {
            try
            {
                // Nothing is shown before a product id is known; the grid keeps its previous
                // content.
                if (Myproduitid == 0)
                {
                    return;
                }
                if (this.LookUpcouleurs == null || !this.LookUpcouleurs.Any())
                {
                    LookUpcouleurs = new ObservableCollection<couleur>(mydbinit.mycontext.couleurs.AsNoTracking());
                }
                if (LookUptailles == null || !LookUptailles.Any())
                {
                    LookUptailles = new ObservableCollection<taille>(mydbinit.mycontext.tailles.AsNoTracking());
                }
                if (LookUpproduit2s == null || !LookUpproduit2s.Any())
                {
                    LookUpproduit2s = new ObservableCollection<produit2>(mydbinit.mycontext.produit2s.AsNoTracking()
                    .Where(x => x.produitid == Myproduitid));
                }
                Mydata = new ObservableCollection<object>();
                // Keeps only the produit2 entries that have a line in CurrentProduit2. With none,
                // Mydata stays empty and the grid is bound to an empty collection.
                var distinctproduit2id = CurrentProduit2.Select(x => x.produit2id).Distinct();
                var selectedproduit2 = LookUpproduit2s.Where(x => x.produitid == Myproduitid && distinctproduit2id.Contains(x.produit2id));
                if (selectedproduit2 != null && selectedproduit2.Any())
                {
                    {
                        List<int> distincttailleid = new List<int>();
                        List<int> distinctcouleurid = new List<int>();
                        // Walks the entries in ordree order, so the order of taille columns and of
                        // couleur rows follows their first appearance. Example: entries (taille 3,
                        // couleur 7), (taille 4, couleur 7), (taille 3, couleur 9) give tailles
                        // [3, 4] and couleurs [7, 9].
                        foreach (produit2 p in selectedproduit2.OrderBy(p => p.ordree))
                        {
                            if (!distincttailleid.Contains(p.tailleid))
                            {
                                distincttailleid.Add(p.tailleid);
                            }
                            if (!distinctcouleurid.Contains(p.couleurid))
                            {
                                distinctcouleurid.Add(p.couleurid);
                            }
                        }
                        // ToDictionary throws on a repeated key, so couleurid and tailleid must be
                        // unique in the lookups. Such a throw ends in the silent catch.
                        var couleurdic = this.LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                        // Used as the couleur label when the couleurid is missing from
                        // LookUpcouleurs.
                        var libelleinconnu = "inconnu";
                        var taillelibelledic = this.LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                        var couleurdicode = this.LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);
                        foreach (Int32 uu in distinctcouleurid)
                        {
                            IDictionary<string, object> dedline = new ExpandoObject();
                            dedline["couleurid"] = uu;

                            if (couleurdic.ContainsKey(uu))
                            {
                                dedline["couleur"] = couleurdic[uu];
                            }
                            else
                            {
                                dedline["couleur"] = libelleinconnu;
                            }
                            // When the couleurid is not in LookUpcouleurs, the row gets no
                            // couleurcode key at all. Every row does get couleurid and couleur.
                            if (couleurdicode.ContainsKey(uu))
                            {
                                dedline["couleurcode"] = couleurdicode[uu];
                            }
                            // Each taille becomes a key of the row. Continuing the example,
                            // couleur 9 has no entry for taille 4, so its row holds "3" with the
                            // saved stock_min and "4" with 0m. A produit2 without a line in
                            // CurrentProduit2 also gives 0m.
                            foreach (Int32 tt in distincttailleid)
                            {
                                var pp2 = selectedproduit2.Where(x => x.tailleid == tt && x.couleurid == uu).FirstOrDefault();
                                if (pp2 != null)
                                {
                                    var pr2minmax = CurrentProduit2.Where(x => x.produit2id == pp2.produit2id).FirstOrDefault();
                                    if (pr2minmax != null)
                                    {
                                        // Only stock_min is placed in this grid; the lines'
                                        // stock_max is not shown here.
                                        decimal kk = (System.Convert.ToDecimal(pr2minmax.stock_min));
                                        dedline[tt.ToString()] = kk;
                                    }
                                    else
                                    {
                                        dedline[tt.ToString()] = 0m;
                                    }

                                }
                                else
                                {
                                    dedline[tt.ToString()] = 0m;
                                }
                            }
                            Mydata.Add((ExpandoObject)dedline);


                        }
                    }
                }
                // Bound before the columns are rebuilt, so the loop below formats columns made
                // from the new rows.
                griddynamique.ItemsSource = Mydata;
                griddynamique.PopulateColumns();
                int tailleidcolonne = 0;
                // couleurid and couleurcode columns are hidden, and the couleur column is kept
                // with an empty header. Each taille column gets a spin editor and the taille label
                // as its header.
                foreach (DevExpress.Xpf.Grid.GridColumn col in griddynamique.Columns)
                {
                    if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                    {
                        try
                        {
                            // The field name is parsed as a tailleid so its label can be used as
                            // the header. tailleidcolonne starts at 0, so columns that cannot be parsed and
                            // have no earlier value get no header lookup.
                            tailleidcolonne = System.Convert.ToInt32(col.FieldName);
                            col.Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                            // This second width assignment replaces the star width set just above,
                            // so the column ends at 50.
                            col.Width = 50;
                            col.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                            col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                            // DisplayFormat "0.###" shows up to three decimals and drops trailing
                            // zeros, so 2.50 is shown as 2.5.
                            col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                            {
                                DisplayFormat = "0.###",
                                HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                            };
                        }
                        catch (Exception)
                        {
                        }
                        // The header is looked up in LookUptailles; an id with no match keeps its
                        // default header.
                        if (tailleidcolonne > 0)
                        {
                            taille tfil = this.LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                            if (tfil != null)
                            {
                                col.Header = tfil.taillelibelle;
                            }
                        }

                    }
                    else
                    {
                        if (col.FieldName != "couleur")
                        {
                            col.Visible = false;
                        }
                        else
                        {
                            col.Header = "";
                        }
                    }

                }

                griddynamique.RefreshData();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Sets every taille cell of every row to Mystkminremplir.Value, saves the site's lines and
        /// updates the site totals. The method contains no await, so although it is marked async it
        /// runs through on the UI thread like the other handlers.
        /// </summary>
        private async void bremplir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              
                // Negative values are refused; the finally block still resets the input to 0.
                if (Mystkminremplir.Value < 0)
                {
                    DXMessageBox.Show("Valeur non valide");
                    return;
                }
                // Nothing happens on an empty grid. A null Mydata throws into the catch.
                if (Mydata.Count >= 1)
                {
                    // Builds new ExpandoObject rows rather than editing the bound ones, then swaps
                    // in the whole collection.
                    ObservableCollection<object> temporail = new ObservableCollection<object>();
                    foreach (ExpandoObject de in Mydata)
                    {
                        IDictionary<string, object> dedline = new ExpandoObject();
                        var dictprop = de as IDictionary<string, object>;
                        var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                        dedline["couleurid"] = dictprop["couleurid"];
                        dedline["couleur"] = dictprop["couleur"];
                        dedline["couleurcode"] = dictprop["couleurcode"];
                        foreach (var it in listekeys)
                        {
                            // Every key other than the three couleur keys is a taille cell.
                            // Filling 4 turns a row {"3": 2, "4": 0} into {"3": 4, "4": 4}.
                            dedline[it] = Mystkminremplir.Value;
                        }
                        temporail.Add((ExpandoObject)dedline);
                    }
                    Mydata = temporail;
                    // Marks the change as pending; the save below clears the flag again once it
                    // commits.
                    allowSave = true;
                    int tailleidcolonne = 0;
                    if (griddynamique == null)
                    {
                        return;
                    }
                    // The grid is rebound to the new collection. The columns are kept, since the
                    // rows carry the same keys, and are only reformatted below.
                    griddynamique.ItemsSource = null;
                    griddynamique.ItemsSource = Mydata;
                    foreach (DevExpress.Xpf.Grid.GridColumn col in griddynamique.Columns)
                    {
                        if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                        {
                            try
                            {
                                tailleidcolonne = System.Convert.ToInt32(col.FieldName);
                                col.Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                col.Width = 50;
                                col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                                col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                {
                                    DisplayFormat = "0.###",
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                                };
                            }
                            catch (Exception)
                            {
                            }
                            if (tailleidcolonne > 0)
                            {
                                taille tfil = this.LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                if (tfil != null)
                                {
                                    col.Header = tfil.taillelibelle;
                                }
                            }

                        }
                        else
                        {
                            if (col.FieldName != "couleur")
                            {
                                col.Visible = false;
                            }
                        }

                    }
                    griddynamique.RefreshData();
                    // Saved with a null sender, so bvalider_Click does not reload the site grid.
                    // RefreshMinMaxProduit(false) then writes the new totals to the site row,
                    // again without reloading the grid.
                    bvalider_Click(null, null);
                    RefreshMinMaxProduit(false);
                }

            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", "Problème Remplir ", ex);
            }
            finally
            {

                // Runs after every outcome, including the early returns.
                Mystkminremplir.Value = 0;

            }

        }
        /// <summary>
        /// Like bremplir_Click, but only for the row with the current couleurid; other rows are
        /// copied unchanged. It does not set allowSave, and nothing happens when no row is current.
        /// </summary>
        private void bremplirrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                dynamic curentrow = griddynamique.CurrentItem;

                if (curentrow != null)
                {
                    // Read through dynamic from the current ExpandoObject row.
                    var idcol = curentrow.couleurid;
                    try
                    {
                        if (Mystkminremplir.Value < 0)
                        {
                            Pretty.PrettyMessageBox.Show("Alert", "Valeur non valide");
                            return;
                        }
                        if (Mydata.Count >= 1)
                        {
                            ObservableCollection<object> temporail = new ObservableCollection<object>();
                            foreach (ExpandoObject de in Mydata)
                            {
                                IDictionary<string, object> dedline = new ExpandoObject();
                                var dictprop = de as IDictionary<string, object>;
                                // couleurid values are compared as text, since idcol comes from a
                                // dynamic member read.
                                if (dictprop["couleurid"].ToString() == idcol.ToString())
                                {
                                    var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                                    dedline["couleurid"] = dictprop["couleurid"];
                                    dedline["couleur"] = dictprop["couleur"];
                                    dedline["couleurcode"] = dictprop["couleurcode"];
                                    foreach (var it in listekeys)
                                    {
                                        dedline[it] = Mystkminremplir.Value;
                                    }

                                }
                                else
                                {
                                    var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                                    dedline["couleurid"] = dictprop["couleurid"];
                                    dedline["couleur"] = dictprop["couleur"];
                                    dedline["couleurcode"] = dictprop["couleurcode"];
                                    foreach (var it in listekeys)
                                    {
                                        dedline[it] = dictprop[it];
                                    }
                                }
                                temporail.Add(dedline as ExpandoObject);
                            }

                            Mydata = temporail;
                            int tailleidcolonne = 0;
                            if (griddynamique == null)
                            {
                                return;
                            }
                            griddynamique.ItemsSource = null;
                            griddynamique.ItemsSource = Mydata;
                            foreach (DevExpress.Xpf.Grid.GridColumn col in griddynamique.Columns)
                            {
                                if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                                {
                                    try
                                    {
                                        tailleidcolonne = System.Convert.ToInt32(col.FieldName);
                                        col.Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                        col.Width = 50;
                                        col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                                        col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                        {
                                            DisplayFormat = "0.###",
                                            HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                                        };
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    if (tailleidcolonne > 0)
                                    {
                                        taille tfil = this.LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                        if (tfil != null)
                                        {
                                            col.Header = tfil.taillelibelle;
                                        }
                                    }

                                }
                                else
                                {
                                    if (col.FieldName != "couleur")
                                    {
                                        col.Visible = false;
                                    }

                                }

                            }
                            griddynamique.RefreshData();
                            // Same save and total update as in bremplir_Click.
                            bvalider_Click(null, null);
                            RefreshMinMaxProduit(false);

                        }

                    }
                    catch (Exception ex)
                    {
                        Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
                    }
                    finally
                    {
                        Mystkminremplir.Value = 0;
                    }
                }
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", "Problème Remplir Ligne ", ex);
            }
        }
        /// <summary>
        /// Sets one taille column, the current column of griddynamique, to the fill value in every
        /// row, then saves as bremplir_Click does. If the current column is one of the couleur
        /// columns, no key matches, the rows are copied unchanged and the save still runs.
        /// </summary>
        private void bremplircolumn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentcol = griddynamique.CurrentColumn;
                if (currentcol != null)
                {
                    var fieldname = currentcol.FieldName;
                    try
                    {
                        if (Mystkminremplir.Value < 0)
                        {
                            DXMessageBox.Show("Valeur non valide");
                            return;
                        }
                        if (Mydata.Count >= 1)
                        {
                            ObservableCollection<object> temporail = new ObservableCollection<object>();
                            foreach (ExpandoObject de in Mydata)
                            {
                                IDictionary<string, object> dedline = new ExpandoObject();
                                var dictprop = de as IDictionary<string, object>;
                                var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                                dedline["couleurid"] = dictprop["couleurid"];
                                dedline["couleur"] = dictprop["couleur"];
                                dedline["couleurcode"] = dictprop["couleurcode"];
                                foreach (var it in listekeys)
                                {
                                    // fieldname is the taille key of the current column; other
                                    // cells keep their value. Filling 7 in column "4" turns {"3":
                                    // 2, "4": 0} into {"3": 2, "4": 7}.
                                    if (it == fieldname.ToString())
                                    {
                                        dedline[it] = Mystkminremplir.Value;
                                    }
                                    else
                                    {
                                        dedline[it] = dictprop[it];
                                    }


                                }
                                temporail.Add((ExpandoObject)dedline);
                            }
                            Mydata = temporail;
                            int tailleidcolonne = 0;

                            if (griddynamique == null)
                            {
                                return;
                            }
                            // Here ItemsSource is swapped without first being set to null.
                            griddynamique.ItemsSource = Mydata;
                            foreach (DevExpress.Xpf.Grid.GridColumn col in griddynamique.Columns)
                            {
                                if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                                {
                                    try
                                    {
                                        tailleidcolonne = System.Convert.ToInt32(col.FieldName);
                                        col.Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                        col.Width = 50;
                                        col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                                        col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                        {
                                            DisplayFormat = "0.###",
                                            HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                                        };
                                    }
                                    catch (Exception)
                                    { }
                                    if (tailleidcolonne > 0)
                                    {
                                        taille tfil = this.LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                        if (tfil != null)
                                        {
                                            col.Header = tfil.taillelibelle;
                                        }
                                    }

                                }
                                else
                                {
                                    if (col.FieldName != "couleur")
                                    {
                                        col.Visible = false;
                                    }
                                }

                            }
                            griddynamique.RefreshData();
                            bvalider_Click(null, null);
                            RefreshMinMaxProduit(false);

                        }

                    }
                    catch (Exception ex)
                    {
                        Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
                    }
                    finally
                    {
                        Mystkminremplir.Value = 0;
                    }
                }
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", "Problème Remplir Colonne ", ex);
            }


        }
        /// <summary>
        /// Copies the selected site's lines to the sites chosen in popupgenererminmaxbysite. It
        /// replaces those sites' produit2 lines in one transaction and sets their site rows to the
        /// totals of the copied lines. The site grid is then reloaded. Errors are swallowed without
        /// a message, and the progress dialog is closed in finally.
        /// </summary>
        private void btngenerer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Selectedrow == null)
                {
                    return;
                }

                // The popup receives the source site and every other site, and its DataContext is
                // set to this window.
                popupgenererminmaxbysite pp = new popupgenererminmaxbysite(Selectedrow.site, sites.Where(x => x.siteid != Selectedrow.siteid).ToList());
                pp.DataContext = this;
                if (pp.ShowDialog() == true)
                {
                    // Loads the lines of every other site of the product, not only the chosen
                    // ones. The delete below therefore covers all those sites, and the lines of
                    // sites not chosen are written back unchanged.
                    List<produit2minmaxbysite> calculprod2 = produit2minmaxbysite.GetProduitInfo(mydbinit.mycontext.produit2minmaxbysites.Where(x => x.siteid != Selectedrow.siteid && x.produitid == Selectedrow.produitid)).ToList();
                    pb = new ProgressDialog();
                    // The maximum is 10 per chosen site plus 30, matching the steps below: 10 at
                    // the start, 10 per site, 10 after the delete and 10 after the save. With two
                    // sites the maximum is 50, and the steps add up to 10 + 20 + 10 + 10 = 50.
                    pb.SetProgressProprity(1, ((pp.mylistview.SelectedItems.Count * 10) + 30), false);
                    pb.Show();

                    pb.UpdateProgress(10);
                    foreach (var mysite in pp.mylistview.SelectedItems)
                    {
                        foreach (produit2minmaxbysite item in CurrentProduit2)
                        {
                            // An existing line of the target site for the same produit2 takes the
                            // source's stock_min and stock_max; otherwise a new line is added in
                            // memory.
                            if (calculprod2.Where(x => x.siteid == (mysite as site).siteid && x.produit2id == item.produit2id).Count() > 0)
                            {
                                var newint2 = calculprod2.Where(x => x.siteid == (mysite as site).siteid && x.produit2id == item.produit2id).FirstOrDefault();
                                newint2.stock_max = item.stock_max;
                                newint2.stock_min = item.stock_min;
                            }
                            else
                            {
                                calculprod2.Add(new produit2minmaxbysite
                                {
                                    produitid = item.produitid,
                                    produit2id = item.produit2id,
                                    siteid = (mysite as site).siteid,
                                    stock_min = item.stock_min,
                                    stock_max = item.stock_max,
                                    taille = item.taille,
                                    couleur = item.couleur,
                                    ordree = item.ordree
                                });
                            }
                        }
                        pb.UpdateProgress(10);
                    }
                    // Skipped entirely when there are no lines to write, which also skips the site
                    // grid reload.
                    if (calculprod2.Count() > 0)
                    {
                        // Every site present in calculprod2, which can include sites not chosen in
                        // the popup.
                        IEnumerable<int> distinctsiteid = calculprod2.Select(x => x.siteid).Distinct();
                        using (var ddctx = new departmentContext())
                        {
                            try
                            {
                                // The delete, the inserts and the site updates run in one
                                // transaction on a fresh departmentContext.
                                ddctx.Database.BeginTransaction();
                                IQueryable<produit2minmaxbysite> tocont = ddctx.produit2minmaxbysites.Where(x => distinctsiteid.Contains(x.siteid) && x.produitid == Selectedrow.produitid);
                                // RemoveRange marks every line of the product for those sites as
                                // deleted. They are removed at SaveChanges together with the
                                // inserts below.
                                ddctx.RemoveRange(tocont);
                                pb.UpdateProgress(10);
                                foreach (var pdr in calculprod2)
                                {
                                    
                                    // New entity objects are added rather than the loaded ones, so
                                    // this context inserts every line again.
                                    ddctx.produit2minmaxbysites.Add(new produit2minmaxbysite { produitid = pdr.produitid, produit2id = pdr.produit2id, siteid = pdr.siteid, stock_min = pdr.stock_min, stock_max = pdr.stock_max, taille = pdr.taille, couleur = pdr.couleur, ordree = pdr.ordree });
                                }
                                ddctx.SaveChanges();
                                pb.UpdateProgress(10);
                                // Totals come from the source site's lines. Lines with stock_min
                                // 2, 3 and 5 give 10, and each chosen site row receives that
                                // value.
                                var totalmin = CurrentProduit2.Sum(x => x.stock_min);
                                var totalmax = CurrentProduit2.Sum(x => x.stock_max);
                                foreach (var mysite in pp.mylistview.SelectedItems)
                                {
                                    // ExecuteSqlRaw passes the {0} to {3} placeholders as
                                    // parameters instead of pasting them into the SQL text.
                                    var rawsql = "update  produitminmaxbysites set stock_min={0},stock_max={1} where produitid={2}  and siteid={3}";
                                    ddctx.Database.ExecuteSqlRaw(rawsql, totalmin, totalmax, Selectedrow.produitid, (mysite as site).siteid);
                                }
                                ddctx.Database.CommitTransaction();

                            }
                            catch (Exception ex)
                            {
                                // After a rollback the exception is dropped. The reload below
                                // still runs and shows the unchanged rows.
                                ddctx.Database.RollbackTransaction();
                            }

                        }
                        // Reloaded through the shared mycontext without tracking, so the rows
                        // reflect what the other context committed.
                        Listetdets = produitminmaxbysite.GetProduitInfo(mydbinit.mycontext.produitminmaxbysites.AsNoTracking().Where(x => x.produitid == Selectedrow.produitid)).ToList();
                        Listetdets = Listetdets.OrderBy(x => x.ordre).ToList();
                        gridControl.ItemsSource = Listetdets;
                        gridControl.RefreshData();
                    }

                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // The progress dialog is closed on every path, including errors.
                if (pb != null)
                {
                    pb.Close();
                }
            }

        }


        private void TextEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
     
        private void TextEditMin_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void PivotGridControl1_OnFocusedCellChanged(object sender, RoutedEventArgs e)
        {

        }
        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }
        /// <summary>
        /// Handles Enter in an in-place editor of pivotGridControl1. It parses the text as a
        /// decimal, finds the CurrentProduit2 line behind the cell and sets its stock_max. Editors
        /// not bound to a CellsAreaItem are ignored.
        /// </summary>
        private void EditValue(object sender)
        {
            try
            {

                produit2minmaxbysite record;
                // Read before any check, so with no selected site this throws and the catch shows
                // a message.
                long MyProduitid = Selectedrow.produitid;
                int Mysiteid = Selectedrow.siteid;
                if (sender is DevExpress.Xpf.Editors.TextEdit)
                {
                    DevExpress.Xpf.Editors.TextEdit txt = sender as DevExpress.Xpf.Editors.TextEdit;
                    if (txt == null || !(txt.DataContext is DevExpress.Xpf.PivotGrid.Internal.CellsAreaItem))
                    {
                        return;
                    }

                    DevExpress.Xpf.PivotGrid.Internal.CellsAreaItem item = txt.DataContext as DevExpress.Xpf.PivotGrid.Internal.CellsAreaItem;
                    var sel_rowvalue = item.RowValue;
                    var selectedcolindex = item.ColumnIndex;
                    decimal number = 0;
                    // Text that does not parse leaves both the data and the editor state
                    // unchanged.
                    if (txt.EditValue != null && decimal.TryParse(txt.EditValue.ToString(), out number))
                    {
                        var selcol = pivotGridControl1.Selection.Top;
                        var selrow = pivotGridControl1.Selection.Left;
                        DevExpress.Xpf.PivotGrid.PivotDrillDownDataSource ds = pivotGridControl1.CreateDrillDownDataSource(item.ColumnIndex, item.RowIndex);
                        // Only a cell backed by exactly one source row is edited. A cell that sums
                        // several lines, or none, is left alone.
                        if (ds.RowCount == 1)
                        {
                            DevExpress.Xpf.PivotGrid.PivotDrillDownDataRow dr = ds[0];
                            // ListSourceRowIndex indexes into DataSource. The ?. gives null when
                            // DataSource is not a List<produit2minmaxbysite>.
                            record = (pivotGridControl1.DataSource as List<produit2minmaxbysite>)?[dr.ListSourceRowIndex];
                            if (record != null)
                            {
                                // The record is matched to CurrentProduit2 by product, site and
                                // produit2id before its value changes.
                                var ligneproduit2 = CurrentProduit2.Where(x => x.produitid == MyProduitid && x.siteid == Mysiteid && x.produit2id == record.produit2id).FirstOrDefault();
                                if (ligneproduit2 != null)
                                {
                                    ligneproduit2.stock_max = number;
                                    // Rebound and refreshed so the pivot shows the new value.
                                    // allowSave then lets the next site change save it.
                                    pivotGridControl1.DataSource = null;
                                    pivotGridControl1.DataSource = CurrentProduit2;
                                    pivotGridControl1.RefreshData();
                                    allowSave = true;
                                }
                            }
                        }
                        // Leaves in-place edit mode whenever the text parsed, even if no line was
                        // changed.
                        txt.EditMode = DevExpress.Xpf.Editors.EditMode.InplaceInactive;
                    }
                }
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", "Problème Modification ", ex);

            }
        }
        /// <summary>
        /// Writes the totals of the selected site's lines into its produitminmaxbysites row, in a
        /// transaction on the shared mycontext. With isrefrech set, the site grid is reloaded as
        /// well.
        /// </summary>
        private void RefreshMinMaxProduit(bool isrefrech)
        {
            try
            {
                var crdetail = gridControl.View.SelectedRows.Cast<produitminmaxbysite>().FirstOrDefault();
                var MyProduitid = Selectedrow.produitid;
                var Mysiteid = Selectedrow.siteid;
                // The minimum total comes from the variant lines saved for the site. The maximum
                // total comes from CurrentProduit2 as loaded in memory.
                decimal totalmin = mydbinit.mycontext.produit2minmaxbysites.Where(x => x.produitid == MyProduitid && x.siteid == Mysiteid).Sum(x => x.stock_min);
                // bvalider_Click saves every line with stock_max 0, while this total reads the
                // in-memory stock_max values of CurrentProduit2.
                decimal totalmax = CurrentProduit2.Sum(x => x.stock_max);
                var rawsql = "update  produitminmaxbysites set stock_min={0},stock_max={1} where produitid={2}  and siteid={3}";
                mydbinit.mycontext.Database.BeginTransaction();
                mydbinit.mycontext.Database.ExecuteSqlRaw(rawsql, totalmin, totalmax, MyProduitid, Mysiteid);
                mydbinit.mycontext.Database.CommitTransaction();
                // The generate handlers and bvalider_Click on a real button click pass true; the
                // fill handlers pass false.
                if (isrefrech)
                {
                    Listetdets = produitminmaxbysite.GetProduitInfo(mydbinit.mycontext.produitminmaxbysites.AsNoTracking().Where(x => x.produitid == Selectedrow.produitid)).ToList();
                    Listetdets = Listetdets.OrderBy(x => x.ordre).ToList();
                    gridControl.ItemsSource = Listetdets;
                    gridControl.RefreshData();
                }
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", "Problème Rfresh Min-Max Produit", ex);
            }
        }
        private void EditValueMin(object sender)
        {
            var MyProduitid = Selectedrow.produitid;
            var Mysiteid = Selectedrow.siteid;
            if (sender is DevExpress.Xpf.Editors.TextEdit)
            {
                DevExpress.Xpf.Editors.TextEdit txt = sender as DevExpress.Xpf.Editors.TextEdit;
                if (txt == null || !(txt.DataContext is DevExpress.Xpf.PivotGrid.Internal.CellsAreaItem))
                {
                    return;
                }

                DevExpress.Xpf.PivotGrid.Internal.CellsAreaItem item = txt.DataContext as DevExpress.Xpf.PivotGrid.Internal.CellsAreaItem;
                var sel_rowvalue = item.RowValue;
                var selectedcolindex = item.ColumnIndex;
            }

        }
        /// <summary>
        /// Accepts any value that parses as a double, negative ones included. A null value is
        /// rejected.
        /// </summary>
        private void TextEdit_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            double number = 0;
            if (e.Value != null && double.TryParse(e.Value.ToString(), out number))
            {
                e.IsValid = true;
            }
            else
            {
                e.IsValid = false;
            }

        }

        /// <summary>
        /// Enter commits the typed value through EditValue; errors are swallowed.
        /// </summary>
        private void pivotfild_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    this.EditValue(sender);
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Same as pivotfild_KeyDown, for the other in-place editor.
        /// </summary>
        private void TextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    this.EditValue(sender);
                }
            }
            catch (Exception)
            {
            }
        }

        private void TextEditMin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.EditValueMin(sender);
            }
        }
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// Saves CurrentProduit2, rather than Mydata, as the selected site's lines, keeping each
        /// line's stock_min and stock_max.
        /// </summary>
        private void bvalider_Click2(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentProduit2.Count == 0 || Selectedrow == null)
                {
                    return;
                }

                long MyProduitid = Selectedrow.produitid;
                int Mysiteid = Selectedrow.siteid;

                using (var ddctx = new departmentContext())
                {
                    try
                    {
                        string rawsql1 = "delete from produit2minmaxbysites where produitid={0}  and siteid={1}";
                        // The delete is committed in its own transaction before the inserts start,
                        // so a failure while inserting rolls back only the inserts.
                        ddctx.Database.BeginTransaction();
                        ddctx.Database.ExecuteSqlRaw(rawsql1, MyProduitid, Mysiteid);
                        ddctx.Database.CommitTransaction();
                        ddctx.Database.BeginTransaction();
                        foreach (produit2minmaxbysite pdr in CurrentProduit2)
                        {
                            var ddr = pdr.produit2id;
                            ddctx.produit2minmaxbysites.Add(new produit2minmaxbysite{ produitid=pdr.produitid,produit2id=pdr.produit2id,siteid=pdr.siteid,stock_min=pdr.stock_min,stock_max=pdr.stock_max,taille=pdr.taille,couleur=pdr.couleur,ordree=pdr.ordree});

                        }
                        ddctx.SaveChanges();
                        ddctx.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        ddctx.Database.RollbackTransaction();
                    }
                }
                // Reached whether the inner block committed or rolled back, since the inner catch
                // does not rethrow.
                allowSave = false;

            }
            catch (Exception ex)
            {
                var database = mydbinit.mycontext.Database;
                database.RollbackTransaction();

                Pretty.PrettyMessageBox.Show("Erreur ", "Problème Validation", ex);
            }
        }
        /// <summary>
        /// Replaces the selected site's produit2 lines with the values in Mydata, all in one
        /// transaction on a fresh departmentContext. Each taille cell that matches a produit2 of
        /// the product becomes a line with stock_min from the cell and stock_max 0. A failure is
        /// rolled back and rethrown to the outer catch, which shows it and leaves allowSave
        /// unchanged.
        /// </summary>
        public void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is deleted when the grid has no rows, so an empty Mydata never clears a
                // site's lines.
                if (Mydata == null || Mydata.Count == 0)
                {
                    return;
                }

                using (var ddctx = new departmentContext())
                {
                    try
                    {
                        string rawsql1 = "delete from produit2minmaxbysites where produitid={0}  and siteid={1}";
                        ddctx.Database.BeginTransaction();
                        // Deletes under Selectedrow.siteid, so callers must run this before
                        // Selectedrow moves to another site.
                        ddctx.Database.ExecuteSqlRaw(rawsql1, Myproduitid, Selectedrow.siteid);
                        decimal num;
                        // Not materialised: each lookup inside the loop below runs its own query.
                        // For example, two couleur rows with two taille keys run four.
                        var pm2coul =ddctx.produit2s.Where(x=>x.produitid==Myproduitid);
                        var modele_last = CurrentProduit2.LastOrDefault();
                        foreach (dynamic d in Mydata)
                        {
                            var dynDictionary = (ExpandoObject)d;
                            // remplir_declinaisons stored couleurid as an Int32, which this
                            // unboxing cast relies on.
                            var mycoulekv = (int)dynDictionary.Where(x => x.Key == "couleurid").FirstOrDefault().Value;
                            // Each row's couleurid must be in LookUpcouleurs. Otherwise the null
                            // result throws and the whole save is rolled back.
                            var mycouletiext = LookUpcouleurs.Where(x => x.couleurid == mycoulekv).FirstOrDefault().couleurlibelle;
                            var keys = dynDictionary.Where(x => x.Key != "couleurid"  && x.Key != "couleur"  && x.Key != "couleurcode");
                            foreach (var item in keys)
                            {
                                // Cells without a produit2 for their couleur and taille pair,
                                // shown as 0 in the grid, are skipped and produce no line.
                                var pr2coul = pm2coul.Where(x => x.couleurid == mycoulekv && x.tailleid == Convert.ToInt32(item.Key)).FirstOrDefault();
                                if(pr2coul!=null)
                                {
                                    
                                    var mytailletiext = LookUptailles.Where(x => x.tailleid == Convert.ToInt32(item.Key)).FirstOrDefault().taillelibelle;
                                    num = (Convert.ToDecimal(item.Value));
                                    // Example: in the row for couleur 7, key "3" holding 4 inserts
                                    // the line of the produit2 with couleur 7 and taille 3, with
                                    // stock_min 4 and stock_max 0, labelled from the lookups.
                                    ddctx.produit2minmaxbysites.Add(new produit2minmaxbysite { produitid = Myproduitid, produit2id=pr2coul.produit2id, siteid = Selectedrow.siteid, stock_min = num, stock_max = 0, taille = mytailletiext, couleur = mycouletiext, ordree = pr2coul.ordree});
                                }
                               
                            }
                        }
                        ddctx.SaveChanges();
                        ddctx.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        ddctx.Database.RollbackTransaction();
                        throw;
                    }
                }

                // A null sender marks a call from another handler, which then does its own total
                // update or none.
                if (sender != null)
                {
                    RefreshMinMaxProduit(true);
                }
                // Reached only when the save above has been committed.
                allowSave = false;
            }

            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }
        }

      

        /// <summary>
        /// Sets every taille cell to Mystkminremplir.Value and rebinds the grid, without saving and
        /// without setting allowSave. The input is reset to 0 on every path.
        /// </summary>
        public void Affectdeclinaison()
        {
            try
            {
                
                if (Mystkminremplir.Value < 0)
                {
                    DXMessageBox.Show("Valeur non valide");
                    return;
                }
                if (Mydata.Count >= 1)
                {
                    ObservableCollection<object> temporail = new ObservableCollection<object>();
                    foreach (ExpandoObject de in Mydata)
                    {
                        IDictionary<string, object> dedline = new ExpandoObject();
                        var dictprop = de as IDictionary<string, object>;
                        var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                        dedline["couleurid"] = dictprop["couleurid"];
                        dedline["couleur"] = dictprop["couleur"];
                        dedline["couleurcode"] = dictprop["couleurcode"];
                        foreach (var it in listekeys)
                        {
                            dedline[it] = Mystkminremplir.Value;
                        }
                        temporail.Add((ExpandoObject)dedline);
                    }
                    Mydata = temporail;

                    if (griddynamique == null)
                    {
                        return;
                    }
                    griddynamique.ItemsSource = null;
                    griddynamique.ItemsSource = Mydata;
                    griddynamique.RefreshData();
                    griddynamique.ItemsSource = Mydata;
                }

                return;

            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
                return;

            }
            finally
            {
                Mystkminremplir.Value = 0;

            }

        }
        /// <summary>
        /// Sets every taille cell of the row whose couleurid matches colid to
        /// Mystkminremplir.Value, then regenerates and formats the columns. Nothing is saved. colid
        /// is compared with each row's couleurid as text.
        /// </summary>
        public void Affectcouleurdeclinaison(int colid)
        {
            try
            {
               
                if (Mystkminremplir.Value < 0)
                {
                    Pretty.PrettyMessageBox.Show("Alert", "Valeur non valide");
                    return;
                }
                if (Mydata.Count >= 1)
                {
                    ObservableCollection<object> temporail = new ObservableCollection<object>();
                    foreach (ExpandoObject de in Mydata)
                    {
                        IDictionary<string, object> dedline = new ExpandoObject();
                        var dictprop = de as IDictionary<string, object>;
                        if (dictprop["couleurid"].ToString() == colid.ToString())
                        {
                            var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                            dedline["couleurid"] = dictprop["couleurid"];
                            dedline["couleur"] = dictprop["couleur"];
                            dedline["couleurcode"] = dictprop["couleurcode"];
                            foreach (var it in listekeys)
                            {
                                dedline[it] = Mystkminremplir.Value;
                            }

                        }
                        else
                        {
                            var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                            dedline["couleurid"] = dictprop["couleurid"];
                            dedline["couleur"] = dictprop["couleur"];
                            dedline["couleurcode"] = dictprop["couleurcode"];
                            foreach (var it in listekeys)
                            {
                                dedline[it] = dictprop[it];
                            }
                        }
                        temporail.Add((ExpandoObject)dedline);
                    }
                    Mydata = temporail;
                    int tailleidcolonne = 0;
                    if (griddynamique == null)
                    {
                        return;
                    }
                    griddynamique.ItemsSource = Mydata;
                    // Columns are regenerated here, so the formatting below applies to fresh
                    // columns.
                    griddynamique.PopulateColumns();
                    foreach (DevExpress.Xpf.Grid.GridColumn col in griddynamique.Columns)
                    {
                        if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                        {
                            try
                            {
                                tailleidcolonne = System.Convert.ToInt32(col.FieldName);
                                col.Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                col.Width = 50;
                                col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                                col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                {
                                    DisplayFormat = "0.###",
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                                };
                            }
                            catch (Exception)
                            {
                            }
                            if (tailleidcolonne > 0)
                            {
                                taille tfil = this.LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                if (tfil != null)
                                {
                                    col.Header = tfil.taillelibelle;
                                }
                            }

                        }
                        else
                        {
                            if (col.FieldName != "couleur")
                            {
                                col.Visible = false;
                            }
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }
            finally
            {
                Mystkminremplir.Value = 0;

            }
        }
        /// <summary>
        /// Sets the column whose key equals tailleid to Mystkminremplir.Value in every row and
        /// leaves other cells as they were. Like Affectcouleurdeclinaison, it regenerates the
        /// columns and saves nothing.
        /// </summary>
        public void Affecttailledeclinaison(string tailleid)
        {
            try
            {
                
                if (Mystkminremplir.Value < 0)
                {
                    DXMessageBox.Show("Valeur non valide");
                    return;
                }
                if (Mydata.Count >= 1)
                {
                    ObservableCollection<object> temporail = new ObservableCollection<object>();
                    foreach (ExpandoObject de in Mydata)
                    {
                        IDictionary<string, object> dedline = new ExpandoObject();
                        var dictprop = de as IDictionary<string, object>;
                        var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                        dedline["couleurid"] = dictprop["couleurid"];
                        dedline["couleur"] = dictprop["couleur"];
                        dedline["couleurcode"] = dictprop["couleurcode"];
                        foreach (var it in listekeys)
                        {
                            if (it == tailleid.ToString())
                            {
                                dedline[it] = Mystkminremplir.Value;
                            }
                            else
                            {
                                dedline[it] = dictprop[it];
                            }


                        }
                        temporail.Add((ExpandoObject)dedline);
                    }
                    Mydata = temporail;
                    int tailleidcolonne = 0;

                    if (griddynamique == null)
                    {
                        return;
                    }
                    griddynamique.ItemsSource = Mydata;
                    griddynamique.PopulateColumns();
                    foreach (DevExpress.Xpf.Grid.GridColumn col in griddynamique.Columns)
                    {
                        if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                        {
                            try
                            {
                                tailleidcolonne = System.Convert.ToInt32(col.FieldName);
                                col.Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                col.Width = 50;
                                col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                                col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                {
                                    DisplayFormat = "0.###",
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                                };
                            }
                            catch (Exception)
                            { }
                            if (tailleidcolonne > 0)
                            {
                                taille tfil = this.LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                if (tfil != null)
                                {
                                    col.Header = tfil.taillelibelle;
                                }
                            }

                        }
                        else
                        {
                            if (col.FieldName != "couleur")
                            {
                                col.Visible = false;
                            }
                        }

                    }

                }
                return;

            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);

                return;
            }
            finally
            {
                Mystkminremplir.Value = 0;

            }
        }

        /// <summary>
        /// Validates edits of taille cells: a value is valid when it parses as a decimal and is 0
        /// or more. For example, 3 passes, while -1 and non-numeric text fail.
        /// </summary>
        private void TableView_ValidateCell2(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // Cells of the three couleur columns are not checked.
                if (e.Column.FieldName == "couleurid" || e.Column.FieldName == "couleur" || e.Column.FieldName == "couleurcode")
                {
                    return;
                }
                bool ais = false;
                try
                {
                    if (e.Value != null)
                    {
                        decimal decValue;
                        ais = decimal.TryParse(e.Value.ToString(), out decValue);
                        e.IsValid = (ais == true) && decValue >= 0 ? true : false;
                    }
                    else
                    {
                        e.IsValid = false;

                    }
                }
                catch (Exception ex)
                {
                    e.IsValid = false;
                }
                // Set after every checked taille cell, whether or not the value passed, so the
                // next site change triggers bvalider_Click.
                allowSave = true;
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Copies the taille values of the current row into every row, keeping each row's own
        /// couleur keys, then saves and reloads the site grid. Example: a current row {"3": 4, "4":
        /// 6} makes every row {"3": 4, "4": 6}.
        /// </summary>
        public void bgenererligne(object sender, RoutedEventArgs e)
        {
            try
            {
                dynamic curentrow = griddynamique.CurrentItem;

                if (curentrow != null)
                {
                    var idcol = curentrow.couleurid;
                    if (Mydata.Count >= 1)
                    {
                        ObservableCollection<object> temporail = new ObservableCollection<object>();

                        foreach (ExpandoObject de in Mydata)
                        {
                            IDictionary<string, object> dedline = new ExpandoObject();
                            var dictprop = curentrow as IDictionary<string, object>;
                            var trdictprop = de as IDictionary<string, object>;
                            // Keys are taken from the current row, and only those that parse as
                            // integers are copied.
                            var listekeys = dictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                            dedline["couleurid"] = trdictprop["couleurid"];
                            dedline["couleur"] = trdictprop["couleur"];
                            dedline["couleurcode"] = trdictprop["couleurcode"];
                            int numkey = 0;
                            foreach (var it in listekeys)
                            {

                                bool isNumeric = int.TryParse(it, out numkey);
                                var dd = dictprop[it].ToString();
                                if (isNumeric)
                                {
                                    dedline[it] = dictprop[it];
                                }
                            }
                            temporail.Add((ExpandoObject)dedline);
                        }

                        Mydata = temporail;
                        allowSave = true;

                        int tailleidcolonne = 0;
                        if (griddynamique == null)
                        {
                            return;
                        }
                        griddynamique.ItemsSource = null;
                        griddynamique.ItemsSource = Mydata;
                        foreach (DevExpress.Xpf.Grid.GridColumn col in griddynamique.Columns)
                        {
                            if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                            {
                                try
                                {
                                    tailleidcolonne = System.Convert.ToInt32(col.FieldName);
                                    col.Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                    col.Width = 50;
                                    col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                                    col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                    {
                                        DisplayFormat = "0.###",
                                        HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                                    };
                                }
                                catch (Exception)
                                { }
                                if (tailleidcolonne > 0)
                                {
                                    taille tfil = this.LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                    if (tfil != null)
                                    {
                                        col.Header = tfil.taillelibelle;
                                    }
                                }

                            }
                            else
                            {
                                if (col.FieldName != "couleur")
                                {
                                    col.Visible = false;
                                }
                                
                            }

                        }
                        griddynamique.RefreshData();
                        // allowSave was set just above, so this branch is always taken and the
                        // save and full refresh always follow.
                        if (allowSave == true)
                        {

                            bvalider_Click(null, null);
                            RefreshMinMaxProduit(true);
                        }

                    }

                }
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }
        }

        /// <summary>
        /// For each row, copies that row's own value in the current column into all its taille
        /// cells. Example with current column "3": {"3": 4, "4": 6} becomes {"3": 4, "4": 4}, and
        /// {"3": 1, "4": 2} becomes {"3": 1, "4": 1}. It then saves and reloads like bgenererligne.
        /// </summary>
        public void bgenerercolumn(object sender, RoutedEventArgs e)
        {
            try
            {
                var curentrow = griddynamique.CurrentColumn;
                dynamic trcurentrow = griddynamique.CurrentItem;
                if (trcurentrow != null)
                {
                    // The field name of the current column chooses the source cell in each row.
                    var idcol = curentrow.FieldName;
                    if (Mydata.Count >= 1)
                    {
                        ObservableCollection<object> temporail = new ObservableCollection<object>();

                        foreach (ExpandoObject de in Mydata)
                        {
                            IDictionary<string, object> dedline = new ExpandoObject();
                            var dictprop = trcurentrow as IDictionary<string, object>;
                            var trdictprop = de as IDictionary<string, object>;
                            int numkey = 0;
                            var listekeys = trdictprop.Keys.Where(x => x.Equals("couleurid") == false && x.Equals("couleur") == false && x.Equals("couleurcode") == false);
                            dedline["couleurid"] = trdictprop["couleurid"];
                            dedline["couleur"] = trdictprop["couleur"];
                            dedline["couleurcode"] = trdictprop["couleurcode"];
                            var tu = dictprop[idcol.ToString()];
                            foreach (var it in listekeys)
                            {
                                bool isNumeric = int.TryParse(it,out numkey);
                                if (isNumeric)
                                {
                                    // The value comes from the row being rebuilt, so each row
                                    // takes its own value from the chosen column.
                                    dedline[it] = trdictprop[idcol.ToString()];
                                }
                            }
                            temporail.Add((ExpandoObject)dedline);
                        }

                        Mydata = temporail;
                        allowSave = true;

                        int tailleidcolonne = 0;
                        if (griddynamique == null)
                        {
                            return;
                        }
                        griddynamique.ItemsSource = null;
                        griddynamique.ItemsSource = Mydata;
                        foreach (DevExpress.Xpf.Grid.GridColumn col in griddynamique.Columns)
                        {
                            if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                            {
                                try
                                {
                                    tailleidcolonne = System.Convert.ToInt32(col.FieldName);
                                    col.Width = new GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                    col.Width = 50;
                                    col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                                    col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                    {
                                        DisplayFormat = "0.###",
                                        HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center
                                    };
                                }
                                catch (Exception)
                                { }
                                if (tailleidcolonne > 0)
                                {
                                    taille tfil = this.LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                    if (tfil != null)
                                    {
                                        col.Header = tfil.taillelibelle;
                                    }
                                }

                            }
                            else
                            {
                                if (col.FieldName != "couleur")
                                {
                                    col.Visible = false;
                                }
                            }

                        }
                        griddynamique.RefreshData();
                        if (allowSave == true)
                        {

                            bvalider_Click(null, null);
                            RefreshMinMaxProduit(true);
                        }

                    }
                }
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);

            }

        }

        #endregion

        #endregion


        /// <summary>
        /// Enter moves to the next cell of the grid that raised the event. e.Handled is not set, so
        /// the key still reaches the grid afterwards.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                GridControl mygrid = (GridControl)sender;
               
                if (e.Key == Key.Enter)
                {
                    mygrid.View.MoveNextCell();
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Tag "1" copies the selected site's lines, and tag "2" pastes them into the selected
        /// site. Any other tag does nothing, and errors are swallowed.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var tag = e.Item.Tag;
                if (tag == null)
                {
                    return;
                }
                string tagStr = tag.ToString();
                switch (tagStr)
                {
                    case "1":
                        {
                            // Keeps the source site and a reference to its line list.
                            CopyFrom = Selectedrow.siteid;
                            DeclinaisonToCopy = CurrentProduit2;
                            break;
                        }
                    case "2":
                        {
                            // The paste needs a prior copy and a different target site; otherwise
                            // only the clearing below happens.
                            if (CopyFrom!=null && CopyFrom != Selectedrow.siteid)
                            {
                                foreach (produit2minmaxbysite item in DeclinaisonToCopy)
                                {
                                    // Lines are matched by produit2id. A copied produit2id absent
                                    // from the current lines gives null here, and the throw ends
                                    // in the empty catch, leaving lines already changed as they
                                    // are with allowSave unset.
                                    var curdecl=CurrentProduit2.Where(x => x.produit2id == item.produit2id).FirstOrDefault();
                                    curdecl.stock_min = item.stock_min;
                                    curdecl.stock_max = item.stock_max;
                                }


                                pivotGridControl1.DataSource = null;
                                pivotGridControl1.DataSource = CurrentProduit2;
                                pivotGridControl1.RefreshData();
                                // remplir_declinaisons rebuilds Mydata from the pasted values, and
                                // allowSave makes the next site change save them.
                                remplir_declinaisons();
                                allowSave = true;
                            }

                            // The copy is used once: it is cleared even when the paste was
                            // skipped.
                            DeclinaisonToCopy = null;
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Writes one site row. An existing row gets its stock_min and stock_max updated. A new
        /// row is inserted with both min and max.
        /// </summary>
        private void savetproduitminmax(produitminmaxbysite rr)
        {
            try
            {
                using (var ddctx = new departmentContext())
                {
                    try
                    {
                        ddctx.Database.BeginTransaction();
                    
                        // The existence check and the write share one transaction on a fresh
                        // departmentContext.
                        if (ddctx.produitminmaxbysites.Where(x => x.produitid == rr.produitid && x.siteid == rr.siteid).FirstOrDefault() != null)
                        {
                            // The update goes through raw SQL with parameters, so SaveChanges
                            // after it has nothing of its own to write.
                            string rawsql2 = "update produitminmaxbysites set stock_min={0},stock_max={1} where produitid={2} and siteid={3}";
                            ddctx.Database.ExecuteSqlRaw(rawsql2, rr.stock_min, rr.stock_max, rr.produitid, rr.siteid);
                        }
                        else
                        {
                            // The inserted entity carries only produitid, siteid, stock_min and
                            // stock_max from rr.
                            ddctx.produitminmaxbysites.Add(new produitminmaxbysite { produitid = rr.produitid, stock_min = rr.stock_min, stock_max=rr.stock_max, siteid = rr.siteid });
                        }

                        ddctx.SaveChanges();
                        ddctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Failures are rolled back and dropped; the caller is not told.
                        ddctx.Database.RollbackTransaction();
                    }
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
        /// Validates and saves site-grid edits when mydbinit.Istaillecouleur is not set. stock_min
        /// must parse as a decimal from 0 up to, but not including, 100; stock_max must be above 0.
        /// Example: stock_min 99 passes and 100 fails; stock_max 0 fails.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // tarifid and tarif.libelle columns return without any check.
                if (e.Column.FieldName == "tarifid" || e.Column.FieldName == "tarif.libelle")
                {
                    return;
                }
                bool ais = false;
                try
                {
                    // The edited row object itself; a valid new value is copied into it before the
                    // save.
                    produitminmaxbysite? rr = (produitminmaxbysite?)e.Row;
                    if (e.Column.FieldName == "stock_min")
                    {
                        if (e.Value != null)
                        {
                            decimal decValue;
                            ais = decimal.TryParse(e.Value.ToString(), out decValue);
                            e.IsValid = (ais == true) && decValue >= 0 && decValue < 100 ? true : false;
                            // An invalid value returns before the row object is touched.
                            if (!e.IsValid) return;
                            decimal mydecValue = Convert.ToDecimal(e.Value);
                            rr.stock_min = mydecValue;
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                    }
                    if (e.Column.FieldName == "stock_max")
                    {
                        if (e.Value != null)
                        {
                            decimal decValue;
                            ais = decimal.TryParse(e.Value.ToString(), out decValue);
                            e.IsValid = (ais == true) && decValue > 0 ? true : false;
                            if (!e.IsValid) return;
                            decimal mydecValue = Convert.ToDecimal(e.Value);
                            rr.stock_max = mydecValue;
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                    }
                    // Only valid edits reach the row object and the database.
                    if (e.IsValid == true)
                    {
                        // Writes both stock_min and stock_max of the row, so a row first created
                        // in memory by the constructor is inserted at its first valid edit.
                        savetproduitminmax(rr);
                    }


                }
                catch (Exception ex)
                {
                    e.IsValid = false;
                }
            }
            catch (Exception ex)
            {

            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
               
            }

            catch (Exception ex)
            {

            }
        }

        private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
            }

            catch (Exception ex)
            {

            }
        }
    }
}
