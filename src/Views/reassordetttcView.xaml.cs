/*
 * Drives a window that edits how much of each variant (colour and size) of one product a
 * reassortment moves from a shipping site to each destination site, working with the view model
 * set as DataContext. Picking a row in griddet loads that site's detreassorttc lines into
 * CurrentProduit2, shows them in pivotGridControl1, and remplir_declinaisons turns them into
 * Mydata: one ExpandoObject per colour, keyed by size id and bound to griddynamique. Fill,
 * generate and copy handlers rewrite either Mydata or the view model's journal lines.
 * bvalider_Click persists Mydata by deleting and re-inserting the site's stored lines in one
 * transaction, and RefreshMinMaxProduit then reloads the journal from mydbinit.mycontext. The
 * allowSave flag marks unsaved grid changes so that moving to another site row saves them first,
 * and several handlers return early once Myentity.confirme is set.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ComboBoxEdit = DevExpress.Xpf.Editors.ComboBoxEdit;
using GridControl = DevExpress.Xpf.Grid.GridControl;
using Label = System.Windows.Controls.Label;
using ValidationEventArgs = DevExpress.Xpf.Editors.ValidationEventArgs;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Dynamic;
using DevExpress.Xpf.PivotGrid.Internal;
using DevExpress.Xpf.PivotGrid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour reassordetttcView.xaml
    /// </summary>
    public partial class reassordetttcView 
    {

        /// <summary>
        /// Row currently chosen in griddet. Its reassortid, produitid, siteexpid and sitedestid key
        /// the loads and saves below. While it is null, handlers that read it throw and end in
        /// their catch blocks.
        /// </summary>
        private vdetreassort Selectedrow
        {
            get;
            set;
        }
        /// <summary>
        /// Product id taken from the first line of the view model's detjournalreassorttcs before
        /// each pivot edit or fill. This assumes that collection holds a single product, which is
        /// how RefreshMinMaxProduit loads it.
        /// </summary>
        Nullable<Int64> CurrentProduitid = -1 ;
        /// <summary>
        /// Pivot row and column of the last cell handled by EditValue. They stay -1 until a cell is
        /// edited.
        /// </summary>
        int CurrentRowIndex = -1;
        int CurrentColumnIndex = -1;
       /// <summary>
       /// Destination site id of the loaded row, set in griddet_CurrentItemChanged. EditValue and
       /// the fill handlers filter journal lines by it, so while it is still -1 those filters match
       /// no line.
       /// </summary>
       private  int selectedSite = -1;

        /// <summary>
        /// Pivot selection captured in TextEdit_MouseDown when a data cell enters edit mode.
        /// </summary>
        DevExpress.XtraPivotGrid.Selection.ReadOnlyCells selectedCells;
        /// <summary>
        /// Progress dialog shared by bvalider_Click, btngenerer_Click and afficherstats. Each
        /// creates a new dialog and closes it in its finally block, so the field only holds the
        /// last one created.
        /// </summary>
        private ProgressDialog pb;
        /// <summary>
        /// Set when grid contents change without being written: validated cells, fills and
        /// generated rows. griddet_CurrentItemChanged saves before switching rows only while this
        /// is true. bvalider_Click clears it only after a save that did not throw.
        /// </summary>
        private bool allowSave;
        /// <summary>
        /// Mode 1 shows the qteentree field and column, mode 2 shows qtesortie, and mode 3 shows
        /// both, in the pivot and in griddet alike. Any other mode hides both. Exceptions during
        /// construction are swallowed without a message.
        /// </summary>
        public reassordetttcView()
        {

            try
            {
                this.InitializeComponent();
                // At index 0 afficherstats returns at once, so no recalculation runs while the
                // window opens.
                comboBoxmode.SelectedIndex = 0;
                fieldqteentree.Visible = mydbinit.modeaffichagereassort == 1 || mydbinit.modeaffichagereassort == 3;
                fieldqtesortie.Visible = mydbinit.modeaffichagereassort == 2 || mydbinit.modeaffichagereassort == 3;
                griddet.Columns["qteentree"].Visible = mydbinit.modeaffichagereassort == 1 || mydbinit.modeaffichagereassort == 3;
                griddet.Columns["qtesortie"].Visible = mydbinit.modeaffichagereassort == 2 || mydbinit.modeaffichagereassort == 3;

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lines of the current product at the selected destination site, one per variant
        /// (produit2id). They feed the pivot and the Mydata grid built by remplir_declinaisons.
        /// They also supply the stock fields used by bvalider_Click and the quantities copied by
        /// btngenerer_Click.
        /// </summary>
        List<detreassorttc> CurrentProduit2 = new List<detreassorttc>();
        /// <summary>
        /// Buffer for the copy/paste menu. It holds the copied site's journal lines, which are the
        /// same objects the view model keeps, so a paste reads their quantities as they stand at
        /// paste time.
        /// </summary>
        List<detreassorttc> DeclinaisonToCopy = new List<detreassorttc>();


        /// <summary>
        /// Switches the editor to the newly current site row. Pending grid changes of the previous
        /// row are saved first, then the new row's lines are queried and the pivot and colour/size
        /// grid are rebuilt from them.
        /// </summary>
        private void griddet_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {




            try
            {

                // Runs before Selectedrow is replaced, because bvalider_Click saves Mydata against
                // the Selectedrow still in place. The null sender makes bvalider_Click skip
                // RefreshMinMaxProduit(true), so griddet's ItemsSource is not replaced during its
                // own CurrentItemChanged.
                if (CurrentProduit2.Count > 0 && allowSave)
                
                    bvalider_Click(null, null);


                   
             


                    // If the new current item is not a vdetreassort, or there is none, every view
                    // keeps showing the previous row.
                    Selectedrow = griddet.CurrentItem as vdetreassort;
                    if (Selectedrow != null)
                    {
                    CurrentProduit2 = new List<detreassorttc>();
                    pivotGridControl1.DataSource = null;
                    var vm = this.DataContext as reassorttcView;

                   // Queried without tracking, so these objects are detached from
                   // mydbinit.mycontext and differ from the view model's journal lines. The result
                   // of detreassorttc.GetInfo is sorted by ordree before it becomes the pivot
                   // source.
                   CurrentProduit2 = detreassorttc.GetInfo(
                   mydbinit.mycontext.detreassorttcs
               .AsNoTracking()
               .Where(x => x.produitid == Selectedrow.produitid && x.sitedestid == Selectedrow.sitedestid && x.reassortid == Selectedrow.reassortid)).OrderBy(x=>x.ordree).ToList();
                    pivotGridControl1.DataSource = null;
                    pivotGridControl1.DataSource = CurrentProduit2;
                    pivotGridControl1.RefreshData();
                    // Kept apart from Selectedrow because EditValue and the fill handlers filter
                    // journal lines by this id.
                    selectedSite = Selectedrow.sitedestid;

               var distinct = CurrentProduit2.Sum(x => x.qtetrans).ToString("0.###");
                // The header shows the site label and the sum of qtetrans over the loaded lines;
                // for example, lines of 2, 3 and 5 show a total of 10.
                headerdeclinaison.Content = " Site : " + Selectedrow.sitedestlibelle + " Quantité Trans " + CurrentProduit2.Sum(x => x.qtetrans).ToString();
                    // Must run after CurrentProduit2 and Selectedrow are set, since it builds
                    // Mydata and the griddynamique columns from both.
                    remplir_declinaisons();
                   
                }

            }
            catch (Exception ex) { Pretty.PrettyMessageBox.Show("Erreur ", "Problème d'initialisation ", ex); }
        }
        /// <summary>
        /// Puts a pivot data cell's in-place editor into active edit mode on mouse down. Total
        /// cells are left as they are, so only ordinary data cells are opened for typing.
        /// </summary>
        private void TextEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DevExpress.Xpf.Editors.TextEdit editor && editor.DataContext is CellsAreaItem cell)
                {
                    
                    if (cell.IsTotalAppearance)
                        return;
                    selectedCells = this.pivotGridControl1.MultiSelection.SelectedCells;
                    editor.EditMode = DevExpress.Xpf.Editors.EditMode.InplaceActive;

                }
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }

        }


        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }
        /// <summary>
        /// Applies a value typed in a pivot cell to the view model's journal line for that variant
        /// at the selected site, then rebinds the pivot to those journal lines. Only the in-memory
        /// collection changes: nothing is written to the database and griddynamique is not rebuilt.
        /// </summary>
        void EditValue(object sender )
        {
            try
            {
                var viewmodel = this.DataContext as reassorttcView;
                // A confirmed reassortment is read-only, and this return skips every later step.
                if (viewmodel.Myentity.confirme)
                    return;
                // With an empty journal collection, prod is null and the next line throws into the
                // catch, which shows the message.
                var prod =  viewmodel.detjournalreassorttcs.FirstOrDefault();
                CurrentProduitid = prod.produitid;

                if (sender is DevExpress.Xpf.Editors.TextEdit editor && editor.DataContext is CellsAreaItem cell)
                {

                    var rowValue = cell.RowValue;
                    var columnIndex = cell.ColumnIndex;
                    CurrentRowIndex = cell.RowIndex;
                    CurrentColumnIndex = cell.ColumnIndex;
                    decimal i;
                    // Input that is missing or not a number leaves all data untouched.
                    if (editor.EditValue != null && decimal.TryParse(editor.EditValue.ToString(), out  i))
                    {
                        var selectedRow = pivotGridControl1.Selection.Top;
                        var selectedCell = pivotGridControl1.Selection.Left;
                        // The drill-down lists the source rows behind this cell. Only a cell
                        // backed by exactly one row maps to a single variant, so total and
                        // multi-row cells are ignored.
                        PivotDrillDownDataSource drilldown = pivotGridControl1.CreateDrillDownDataSource(cell.ColumnIndex, cell.RowIndex);
                        if (drilldown.RowCount == 1)
                        {
                            PivotDrillDownDataRow row = drilldown[0];
                            // ListSourceRowIndex indexes the pivot's DataSource, which this class
                            // only ever sets to a List<detreassorttc>. With any other source type,
                            // record is null and the edit is dropped.
                            var record = (pivotGridControl1.DataSource as List<detreassorttc>)?[(int)row.ListSourceRowIndex];
                            if (record != null)
                            {
                                // The line is matched by product, selected site and variant rather
                                // than taken from the record itself. The pivot may be showing
                                // detached copies from griddet_CurrentItemChanged, while the
                                // change must land on the view model's own line.
                                var   dtcupdate  = viewmodel.detjournalreassorttcs.Where(x => x.produitid == CurrentProduitid && x.sitedestid == selectedSite &&
                                x.produit2id == record.produit2id).FirstOrDefault();
                                if (dtcupdate != null)
                                {
                                    // The previous quantity is kept so that a refusal at the stock
                                    // prompt can restore it.
                                    var oldqte = dtcupdate.qtetrans;
                                    dtcupdate.qtetrans = i;

                                    // Stock check across all destination sites of this variant,
                                    // with the new value already in the sum. Example: qtestockexp
                                    // 20, other sites 8 and a new value of 7 give a total of 15
                                    // and stockrest 5. With stockexpmin 6 the prompt appears, and
                                    // No restores the old value.
                                    var qtetotaltrans = viewmodel.detjournalreassorttcs.Where(x => x.produit2id == record.produit2id).Sum(x => x.qtetrans);
                                    var stockmin = viewmodel.detjournalreassorttcs.Where(x => x.produit2id == record.produit2id).FirstOrDefault().stockexpmin ;
                                    var stockrest = viewmodel.detjournalreassorttcs.Where(x => x.produit2id == record.produit2id).FirstOrDefault().qtestockexp - qtetotaltrans;
                                    // The check only applies when the view model's
                                    // SelectedModeIndex is 1; in other modes any quantity is
                                    // accepted without a prompt.
                                    if (viewmodel.SelectedModeIndex ==1 && stockrest< stockmin &&  Pretty.PrettyMessageBox.Show("Alert",
                                        "La Somme de quantité transférée est supérieure au stock minimal d'expéditeur !! Voulez-vous contenir", Pretty.ImageOptions.Warning, Pretty.ButtonOptions.YesNo)==Pretty.MessageBoxResults.No)
                                    {
                                           dtcupdate.qtetrans = oldqte;
                                           return;
                                    }

                                    // After an accepted edit, the pivot shows the view model's own
                                    // lines for this product and site, so later edits and
                                    // drill-downs resolve to those objects. CurrentProduit2 is not
                                    // reassigned here.
                                    var detreassorttclist = viewmodel.detjournalreassorttcs.Where(x => x.produitid == CurrentProduitid && x.sitedestid == selectedSite
                                    ).ToList(); ;
                                    pivotGridControl1.DataSource = detreassorttclist; 
                                }
                            }
                        }
                    }


                }
            }
            catch (Exception ex) {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }
        }
        /// <summary>
        /// Accepts any value that parses as a double, negatives included. EditValue later parses
        /// the value again as a decimal.
        /// </summary>
        private void TextEdit_Validate(object sender, ValidationEventArgs e)
        {
            try
            {

              
                double i;
                if (e.Value != null && double.TryParse(e.Value.ToString(), out i))
                    e.IsValid = true;
                else
                    e.IsValid = false;
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }
        }

        /// <summary>
        /// Leaving a pivot cell commits its value through EditValue, the same path that Enter takes
        /// in TextEdit_KeyDown.
        /// </summary>
        private void TextEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                EditValue(sender);

            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }
        }
        private void TextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter commits the cell at once; other keys keep editing.
                if (e.Key == Key.Enter)
                    EditValue(sender);

            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }
        }

        /// <summary>
        /// Fills the current site's lines through the view model's remplir, using the quantity from
        /// the Myqteremplir editor. It then rebuilds CurrentProduit2, Mydata and the pivot from the
        /// journal lines. Unlike the auto and sold fills, it neither sorts by ordree nor sets
        /// allowSave.
        /// </summary>
        private void bremplir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewmodel = this.DataContext as reassorttcView;
                if (viewmodel.Myentity.confirme)
                    return;
                var prod = viewmodel.detjournalreassorttcs.FirstOrDefault();
                CurrentProduitid = prod.produitid;
                // The view model reads the fill quantity from its own Myqteremplir property, so
                // the editor's value is copied there before remplir runs.
                viewmodel.Myqteremplir = Myqteremplir.Value;
                viewmodel.remplir (CurrentProduitid, selectedSite);                              
                pivotGridControl1.DataSource = null;          
                // CurrentProduit2 now holds the view model's own journal objects rather than
                // detached copies, so later in-memory edits to those lines show up in it.
                CurrentProduit2 = viewmodel.detjournalreassorttcs.Where(x => x.produitid == CurrentProduitid && x.sitedestid == selectedSite
               ).ToList();
              

                // Runs before the pivot is rebound, because it reads CurrentProduit2 directly.
                remplir_declinaisons();

                pivotGridControl1.DataSource = CurrentProduit2;
                pivotGridControl1.RefreshData();
                headerdeclinaison.Content = " Site : " + Selectedrow.sitedestlibelle + " Quantité Trans " + CurrentProduit2.Sum(x => x.qtetrans).ToString();
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }

        }
        /// <summary>
        /// Same refresh sequence as bremplir_Click, but the quantities come from the view model's
        /// remplirauto and the lines are sorted by ordree. It also sets allowSave, so the result is
        /// saved on the next row change or save click.
        /// </summary>
        private void bremplirauto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewmodel = this.DataContext as reassorttcView;
                if (viewmodel.Myentity.confirme)
                    return;
                var prod = viewmodel.detjournalreassorttcs.FirstOrDefault();
                CurrentProduitid = prod.produitid;
                viewmodel.remplirauto((long)CurrentProduitid, selectedSite);
                allowSave = true;
                pivotGridControl1.DataSource = null;

                CurrentProduit2 = viewmodel.detjournalreassorttcs.Where(x => x.produitid == CurrentProduitid && x.sitedestid == selectedSite
              ).OrderBy(x=>x.ordree).ToList(); ;
                remplir_declinaisons();


                pivotGridControl1.DataSource = CurrentProduit2;
                pivotGridControl1.RefreshData();
                headerdeclinaison.Content = " Site : " + Selectedrow.sitedestlibelle + " Quantité Trans " + CurrentProduit2.Sum(x => x.qtetrans).ToString();
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }

        }
        /// <summary>
        /// Same sequence again, with the view model's remplirvendu as the source of the quantities;
        /// allowSave marks the grid for saving.
        /// </summary>
        private void bremplirvendu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewmodel = this.DataContext as reassorttcView;
                if (viewmodel.Myentity.confirme)
                    return;
                var prod = viewmodel.detjournalreassorttcs.FirstOrDefault();
                CurrentProduitid = prod.produitid;
                viewmodel.remplirvendu((long)CurrentProduitid, selectedSite);
                allowSave = true;
                pivotGridControl1.DataSource = null;

                CurrentProduit2 = viewmodel.detjournalreassorttcs.Where(x => x.produitid == CurrentProduitid && x.sitedestid == selectedSite
              ).OrderBy(x=>x.ordree).ToList(); ;
              
                remplir_declinaisons();
                pivotGridControl1.DataSource = CurrentProduit2;
                pivotGridControl1.RefreshData();
                var ds = CurrentProduit2.Sum(x => x.qtetrans);

                headerdeclinaison.Content = " Site : " + Selectedrow.sitedestlibelle + " Quantité Trans " + CurrentProduit2.Sum(x => x.qtetrans).ToString();
            }
            catch (Exception ex)
            {

                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }

        }
        /// <summary>
        /// Sets every size cell of the current colour row in griddynamique to the Myqteremplir
        /// value and copies the other rows unchanged. It then saves at once through bvalider_Click
        /// and reloads the view model's journal lines.
        /// </summary>
        private void bremplirrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewmodel = this.DataContext as reassorttcView;
                if (viewmodel.Myentity.confirme)
                    return;
                // CurrentItem is one of the ExpandoObject rows of Mydata, so couleurid is read
                // dynamically.
                dynamic currentitem = griddynamique.CurrentItem;
                if (currentitem != null)
                {
                    
                     var couleur = currentitem.couleurid;

                    try
                    {
                        // Negative quantities are refused. Because this return sits inside the
                        // try, the finally block still resets Myqteremplir to 0.
                        if (Myqteremplir.Value < 0)
                        {
                            Pretty.PrettyMessageBox.Show("Alert" ,"Valeur non valide");
                            return;
                        }
                        if (Mydata.Count >= 1)
                        {

                            // Each row is rebuilt as a new ExpandoObject rather than edited in
                            // place, and griddynamique is then rebound to the new collection.
                            var tempdata = new ObservableCollection<object>();

                            foreach (var item in Mydata)
                            {
                                dynamic dynobject = item;
                                IDictionary<string, object> result = new ExpandoObject();

                                var obj = dynobject as IDictionary<string, object>;
                                result["couleurid"] = obj["couleurid"];
                                result["couleur"] = obj["couleur"];
                                result["couleurcode"] = obj["couleurcode"];
                                // Ids are compared as strings because the stored value is a boxed
                                // object; for example, a stored 4 and a dynamic couleurid of 4
                                // both give "4".
                                if (obj["couleurid"].ToString() == couleur.ToString())
                                {
                                    foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                                    {
                                        result[key] = Myqteremplir.Value;
                                    }
                                }
                                else
                                    foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                                    {
                                        result[key] = obj[key];
                                    }
                                tempdata.Add(result as ExpandoObject);
                            }
                            Mydata = tempdata;

                            int tailleidcolonne = 0;
                            if (griddynamique == null)
                                return;

                            griddynamique.ItemsSource = null;
                            griddynamique.ItemsSource = Mydata;
                            // Reapplies the size-column layout after the rebind, the same setup
                            // remplir_declinaisons uses.
                            foreach (GridColumn col in griddynamique.Columns)
                            {

                                if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                                {
                                    try
                                    {
                                        // Only size columns have numeric field names, and the
                                        // parsed id is used below to look up the header label.
                                        tailleidcolonne = Convert.ToInt32(col.FieldName);
                                        col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                        // The fixed width of 50 replaces the star width assigned
                                        // just before it.
                                        col.Width =50;
                                        col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                        col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                                    }
                                    catch (Exception ex) { }
                                    if (tailleidcolonne > 0)
                                    {
                                        var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                        if (colelt != null)
                                        {
                                            col.Header = colelt.taillelibelle;
                                        }
                                    }
                                }
                                else
                                {
                                    // couleurid and couleurcode stay hidden, leaving the couleur
                                    // label as the only visible non-size column.
                                    if (col.FieldName != "couleur")
                                    {

                                        col.Visible = false;
                                    }
                                }
                            }
                            griddynamique.RefreshData();
                            // The null sender makes bvalider_Click skip
                            // RefreshMinMaxProduit(true). The next call reloads the journal lines
                            // with isrefrech false, so griddet keeps its ItemsSource.
                            bvalider_Click(null, null);
                            RefreshMinMaxProduit(false);
                        }

                    }
                    catch (Exception ex)
                    {
                        Pretty.PrettyMessageBox.Show("Erreur ", ex.Message,ex);
                    }
                    finally
                    {
                        // Runs on every exit path, including the refusal of a negative value.
                        Myqteremplir.Value = 0;
                    }
                }

            }
            catch (Exception) { }

        }
        /// <summary>
        /// Sets one size column, the grid's current column, to the Myqteremplir value in every
        /// colour row. It then saves immediately, as bremplirrow_Click does.
        /// </summary>
        private void bremplircolumn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewmodel = this.DataContext as reassorttcView;
                if (viewmodel.Myentity.confirme)
                    return;

                var columnfield = griddynamique.CurrentColumn;
                if (columnfield != null)
                {
                    var currentcolumn=  columnfield.FieldName;

                    try
                    {

                        if (Myqteremplir.Value < 0)
                        {
                            DXMessageBox.Show("Valeur non valide");
                            return;
                        }
                        if (Mydata.Count >= 1)
                        {

                            var tempdata = new ObservableCollection<object>();

                            foreach (var item in Mydata)
                            {
                                dynamic dynobject = item;
                                IDictionary<string, object> result = new ExpandoObject();

                                var obj = dynobject as IDictionary<string, object>;
                                result["couleurid"] = obj["couleurid"];
                                result["couleur"] = obj["couleur"];
                                result["couleurcode"] = obj["couleurcode"];
                               
                                foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                                {
                                    // Row keys are size ids as strings, so the column's FieldName
                                    // matches a key directly; for example, current column "14"
                                    // fills key "14" in each row.
                                    if (key == currentcolumn.ToString())
                                    {
                                        result[key] = Myqteremplir.Value;

                                    }
                                    else result[key] = obj[key];
                                }

                                tempdata.Add(result as ExpandoObject);
                            }
                            Mydata = tempdata;
                            int tailleidcolonne = 0;
                            if (griddynamique == null)
                                return;
                            griddynamique.ItemsSource = Mydata;
                            foreach (GridColumn col in griddynamique.Columns)
                            {
                                if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                                {
                                    try
                                    { 
                                        tailleidcolonne = Convert.ToInt32(col.FieldName);
                                        col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                                        col.Width = 50;
                                    col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                  
                                        col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                                    }
                                    catch (Exception ex) { }
                                    if (tailleidcolonne > 0)
                                    {
                                        var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                        if (colelt != null)
                                        {
                                            col.Header = colelt.taillelibelle;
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
                            // Set before the save; bvalider_Click clears it again when the save
                            // succeeds.
                            allowSave = true;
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
                        Myqteremplir.Value = 0;
                    }
                }


            }
            catch (Exception) { }
        }
        /// <summary>
        /// convert grid to emtity
        /// </summary>
        /// <returns></returns>
        public void bvalider_Click(object sender, RoutedEventArgs e)
        {
            // Saves Mydata for the reassortment, product, shipping site and destination site of
            // Selectedrow. All stored lines for that key are deleted, then one line is inserted
            // for each colour/size cell that has both a variant and a line in CurrentProduit2.
            // Both steps run in one transaction on a new departmentContext. Passing a null sender,
            // as the internal callers do, skips the griddet reload at the end.
            try
            {
                // An empty grid returns before anything is deleted, so an empty Mydata never
                // removes the stored lines.
                if (Mydata == null || Mydata.Count() == 0)
                    return;
                using (var context = new departmentContext())
                {
                    try
                    {
                        // ExecuteSqlRaw turns the placeholders {0} to {3} into parameters, filled
                        // in the order of the arguments on the call below.
                        string query = "delete from detreassorttcs where reassortid={0}" +
                        " and  produitid={1}" +
                        "  and siteexpid={2}" +
                        " and sitedestid={3}";
                        decimal qtetrans = 0;
                        // Variants are looked up through this new context; each lookup inside the
                        // loop runs its own query.
                        var produitlist = context.produit2s.Where(x => x.produitid == Selectedrow.produitid);
                        var getlastelt = CurrentProduit2.LastOrDefault();
                        pb = new ProgressDialog();
                        pb.Show();
                        pb.SetProgressProprity(1, 100, false);
                        pb.Show();
                        pb.UpdateProgress(50);
                        // The delete and the inserts share this transaction, so a failure anywhere
                        // rolls back to the stored lines.
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw(query, Selectedrow.reassortid, Selectedrow.produitid, Selectedrow.siteexpid, Selectedrow.sitedestid);

                        foreach (var item in Mydata)
                        {
                            dynamic dynobject = item;
                            var obj = dynobject as IDictionary<string, object>;
                            var couleur = obj["couleurid"];

                            var  colorabrev = LookUpcouleurs.Where(x => x.couleurid == (int)couleur).FirstOrDefault().couleurlibelle;

                            foreach (var key in obj.Where(x => x.Key != "couleurid" && x.Key != "couleur" && x.Key != "couleurcode"))
                            {
                                // A cell maps to its variant by colour id and size id. A key that
                                // is not an integer makes Convert.ToInt32 throw, which rolls back
                                // the whole save.
                                var produitelt = produitlist.Where(x => x.couleurid == (int)couleur && x.tailleid == Convert.ToInt32(key.Key)).FirstOrDefault();
                                if (produitelt != null)
                                {
                                    var colelt = LookUptailles.Where(x => x.tailleid == Convert.ToInt32(key.Key)).FirstOrDefault().taillelibelle;
                                    qtetrans = Convert.ToDecimal(key.Value);
                                    // The cell value becomes qtetrans. The stock, qteentree,
                                    // qtesortie and destination fields come from the
                                    // CurrentProduit2 line of the same variant, and ordree comes
                                    // from the variant.
                                    var detreceptiontc = CurrentProduit2.Where(x => x.produit2id == produitelt.produit2id).FirstOrDefault();
                                    // Cells whose variant has no line in CurrentProduit2 are not
                                    // inserted, so after the delete that variant has no stored
                                    // line for this site.
                                    if (detreceptiontc != null)
                                        context.detreassorttcs.Add(new Model.detreassorttc()
                                        {
                                            reassortid = Selectedrow.reassortid,
                                            produitid = Selectedrow.produitid,
                                            produit2id = produitelt.produit2id,
                                            qtetrans = qtetrans,
                                            qtestockdest = detreceptiontc.qtestockdest,
                                            qteentree = detreceptiontc.qteentree,
                                            qtesortie = detreceptiontc.qtesortie,
                                            sitedestid = detreceptiontc.sitedestid,
                                            siteexpid = Selectedrow.siteexpid,
                                            qtestockexp = detreceptiontc.qtestockexp,
                                            ordree = produitelt.ordree
                                        }); ;

                                }
                            }
                        }

                        context.SaveChanges();
                        context.Database.CommitTransaction();
                        pb.UpdateProgress(100);
          }
                    catch (Exception ex)
                    {
                        // The transaction is rolled back and the exception rethrown; the outer
                        // catch shows it, and allowSave stays true.
                        context.Database.RollbackTransaction();
                        throw;
                    }
                }
                // Only a real button click, with a non-null sender, reloads the journal lines and
                // rebinds griddet.
                if (sender != null)   
                    RefreshMinMaxProduit(true);
                allowSave = false;
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message ,ex);
            }
            finally
            {
                if (pb != null)
                    pb.Close();
            }
        }
        Nullable<Int64> CopyFrom { get; set; }
        /// <summary>
        /// Copies one site's quantities onto another within the in-memory journal. Tag "1"
        /// remembers the current site and its lines; Tag "2" writes their qtetrans onto the same
        /// variants at the current site. Nothing is saved to the database here.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {

                var selected = e.Item.Tag;

                if (selected == null)
                    return;
                var viewmodel = this.DataContext as reassorttcView;
                if (viewmodel.Myentity.confirme)
                    return;
                switch (selected.ToString())
                {
                    case "1":
                        CopyFrom = Selectedrow.sitedestid;
                        DeclinaisonToCopy = viewmodel.detjournalreassorttcs.Where(x => x.produitid == Selectedrow.produitid && x.sitedestid == Selectedrow.sitedestid).ToList();

                        break;
                    case "2":
                        // A paste needs a prior copy and a current site different from the copied
                        // one; otherwise the buffer is just cleared below.
                        if (DeclinaisonToCopy != null && CopyFrom != null && CopyFrom != Selectedrow.sitedestid)
                        {
                            // The stock warning is shown at most once per paste: after a Yes, no
                            // further line triggers a prompt.
                            bool warning = true;
                            foreach (var item in DeclinaisonToCopy)
                            {
                                // Each copied line is matched by variant at the current site. The
                                // stock check then uses the total over all sites after the
                                // assignment, as EditValue does.
                                viewmodel.detjournalreassorttcs.Where(x => x.produit2id == item.produit2id && x.sitedestid == Selectedrow.sitedestid).FirstOrDefault().qtetrans = item.qtetrans;
                                var qtetotaltrans =viewmodel.detjournalreassorttcs.Where(x => x.produit2id == item.produit2id).Sum(x => x.qtetrans);
                                var stockmin = viewmodel.detjournalreassorttcs.Where(x => x.produit2id == item.produit2id).FirstOrDefault().stockexpmin;
                                var stockrest = viewmodel.detjournalreassorttcs.Where(x => x.produit2id == item.produit2id).FirstOrDefault().qtestockexp - qtetotaltrans;
                                if (viewmodel.SelectedModeIndex == 1 && stockrest < stockmin && warning)
                                {

                                    // No stops the paste at once. Lines already pasted, including
                                    // this one, keep their new values, and the buffer is not
                                    // cleared.
                                    if (Pretty.PrettyMessageBox.Show("Alert",
                                        "La Somme de quantité transférée est supérieure au stock minimal d'expéditeur !! Voulez-vous contenir",Pretty.ImageOptions.Warning, Pretty.ButtonOptions.YesNo) == Pretty.MessageBoxResults.No)

                                        return;
                                    else
                                        warning = false;
                                }
                            }
                            pivotGridControl1.DataSource = null;
                            // The pivot is rebound to the current site's journal lines, but
                            // CurrentProduit2 and Mydata are not rebuilt.
                            pivotGridControl1.DataSource = viewmodel.detjournalreassorttcs.Where(x => x.produitid == Selectedrow.produitid && x.sitedestid == Selectedrow.sitedestid).ToList();
                            pivotGridControl1.RefreshData();


                        }
                        // Clearing both makes the next paste require a new copy, whether or not
                        // this paste ran.
                        DeclinaisonToCopy = null;
                        CopyFrom = null;


                        break;
                }
            }
            catch (Exception)
            {

            }
        }

        private void bclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception) { }
        }

        private void pivotGridControl1_CellSelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var teSelection = pivotGridControl1.Selection;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Enter moves to the next cell. The key is not marked handled, so the grid still receives
        /// it.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                GridControl gridControl = (GridControl)sender;
                if (e.Key == Key.Enter)
                {
                   
                   gridControl.View.MoveNextCell();

                    
                }

            }
            catch (Exception) { }
        }



        /// <summary>
        /// Copies the size values of the current colour row into every colour row, while each row
        /// keeps its own couleurid, couleur and couleurcode. For example, a current row with 3
        /// under size 12 and 5 under size 14 gives every colour 3 and 5 in those columns. The
        /// result is then saved.
        /// </summary>
        public void bgenererligne(object sender, RoutedEventArgs e)
        {
            try
            {
                dynamic currentitem = griddynamique.CurrentItem;
                if (currentitem != null)
                {
                     var couleur = currentitem.couleurid;
                    try
                    {
                           
                        if (Mydata.Count >= 1)
                        {

                            var tempdata = new ObservableCollection<object>();

                            foreach (var item in Mydata)
                            {
                                dynamic dynobject = item;
                                IDictionary<string, object> result = new ExpandoObject();

                                // Keys come from the current row, so every rebuilt row gets
                                // exactly the current row's size columns.
                                var obj = currentitem as IDictionary<string, object>;
                                var rowobj = dynobject as IDictionary<string, object>;
                                result["couleurid"] = rowobj["couleurid"];
                                result["couleur"] = rowobj["couleur"];
                                result["couleurcode"] = rowobj["couleurcode"];
                                foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                                {

                                    int out_;
                                    // Only keys that parse as integers are size ids and get
                                    // copied.
                                    var isnumber = int.TryParse(key, out out_);
                                    var val = obj[key].ToString();
                                    if (isnumber)
                                    {
                                        result[key] = obj[key];
                                    }
                                }

                                tempdata.Add(result as ExpandoObject);
                            }
                            Mydata = tempdata;
                            // allowSave is set here, so the check below always passes and the grid
                            // is saved immediately.
                            allowSave = true;

                            int tailleidcolonne = 0;
                            if (griddynamique == null)
                                return;

                            griddynamique.ItemsSource = null;
                            griddynamique.ItemsSource = Mydata;
                            foreach (GridColumn col in griddynamique.Columns)
                            {

                                if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                                {
                                    try
                                    {

                                        tailleidcolonne = Convert.ToInt32(col.FieldName);
                                        col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);

                                        col.Width = 50;
                                        col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                        col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                                    }
                                    catch (Exception ex) { }
                                    if (tailleidcolonne > 0)
                                    {
                                        var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                        if (colelt != null)
                                        {
                                            col.Header = colelt.taillelibelle;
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
                               if(allowSave)
                            {
                                bvalider_Click(null, null);
                                RefreshMinMaxProduit(false);
                            }
                            
                        }
                    }
                    catch (Exception ex) {
                        Pretty.PrettyMessageBox.Show("Erreur ", ex.Message,ex);
                    }
                }

            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }

        }
        /// <summary>
        /// Within each colour row, copies that row's own value in the current column into all of
        /// its size columns. For example, a row with 12→3 and 14→5 and current column "14" becomes
        /// 12→5, 14→5. Unlike bgenerercolumn2, each row keeps its own value. The result is saved
        /// immediately.
        /// </summary>
        public void bgenerercolumn(object sender, RoutedEventArgs e)
        {
            try
            {
                var columnfield = griddynamique.CurrentColumn;
                var currentitem = griddynamique.CurrentItem;
                if (currentitem != null)
                {
                    try
                    {
                        
                        if (Mydata.Count >= 1)
                        {

                            var getselectedcolumvalue = columnfield.FieldName;
                            var tempdata = new ObservableCollection<object>();

                            foreach (var item in Mydata)
                            {
                                dynamic dynobject = item;
                                IDictionary<string, object> result = new ExpandoObject();

                                var obj = currentitem as IDictionary<string, object>;
                                var rowobj = dynobject as IDictionary<string, object>;
                                result["couleurid"] = rowobj["couleurid"];
                                result["couleur"] = rowobj["couleur"];
                                result["couleurcode"] = rowobj["couleurcode"];
                                var tempvalue = obj[getselectedcolumvalue.ToString()];
                                foreach (var key in rowobj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                                {

                                    int out_;
                                    var isnumber = int.TryParse(key, out out_);
                                    if (isnumber)
                                    {
                                     
                                                // The value is read from the row being rebuilt
                                                // (rowobj), not from the current row.
                                                result[key] = rowobj[getselectedcolumvalue.ToString()];
                                    }
                                    
                                }

                             
                                tempdata.Add(result as ExpandoObject);
                            }
                            Mydata = tempdata;

                            int tailleidcolonne = 0;
                            if (griddynamique == null)
                                return;

                            griddynamique.ItemsSource = null;
                            griddynamique.ItemsSource = Mydata;
                            foreach (GridColumn col in griddynamique.Columns)
                            {

                                if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                                {
                                    try
                                    {

                                        tailleidcolonne = Convert.ToInt32(col.FieldName);
                                        col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);

                                        col.Width = 50;
                                        col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                        col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                                    }
                                    catch (Exception ex) { }
                                    if (tailleidcolonne > 0)
                                    {
                                        var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                        if (colelt != null)
                                        {
                                            col.Header = colelt.taillelibelle;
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
                }


            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }
        }

        /// <summary>
        /// Produces the same rows as bgenererligne: the current colour row's size values are copied
        /// into every colour. The grid is then saved, since allowSave is set just before the check.
        /// </summary>
        public void bgenererligne3(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentitem = griddynamique.CurrentItem;
                if (currentitem != null)
                {
                     var couleur = (currentitem as dynamic).couleurid;
                    try
                    {
                      
                        if (Mydata.Count >= 1)
                        {

                            var tempdata = new ObservableCollection<object>();

                            foreach (var item in Mydata)
                            {
                                dynamic dynobject = item;
                                IDictionary<string, object> result = new ExpandoObject();

                                var obj = currentitem as IDictionary<string, object>;
                                var rowobj = dynobject as IDictionary<string, object>;
                                result["couleurid"] = rowobj["couleurid"];
                                result["couleur"] = rowobj["couleur"];
                                result["couleurcode"] = rowobj["couleurcode"];
                                foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                                {

                                    int out_;
                                    var isnumber = int.TryParse(key, out out_);
                                    var val = obj[key].ToString();
                                    if (isnumber)
                                    {
                                        result[key] = obj[key];
                                    }
                                }


                                tempdata.Add(result as ExpandoObject);
                            }
                            Mydata = tempdata;
                            allowSave = true;
                            int tailleidcolonne = 0;
                            if (griddynamique == null)
                                return;

                            griddynamique.ItemsSource = null;
                            griddynamique.ItemsSource = Mydata;
                            foreach (GridColumn col in griddynamique.Columns)
                            {

                                if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                                {
                                    try
                                    {
                                        tailleidcolonne = Convert.ToInt32(col.FieldName);
                                        col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);

                                        col.Width = 50;
                                        col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                        col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                                    }
                                    catch (Exception ex) { }
                                    if (tailleidcolonne > 0)
                                    {
                                        var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                        if (colelt != null)
                                        {
                                            col.Header = colelt.taillelibelle;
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
                            if (allowSave)
                            {
                                bvalider_Click(null, null);
                                RefreshMinMaxProduit(false);
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);

                    }
                }

            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }

        }

        /// <summary>
        /// Variants of the product, loaded by remplir_declinaisons when the collection is null or
        /// empty and reused afterwards.
        /// </summary>
        public ObservableCollection<Galvalia.Model.produit2> LookUpproduit2s { get;  set; }
        /// <summary>
        /// Rows of griddynamique: one ExpandoObject per colour with the keys couleurid, couleur and
        /// couleurcode, plus one key per size id (as a string) holding the transfer quantity.
        /// bvalider_Click saves from these rows.
        /// </summary>
        public ObservableCollection<object> Mydata { get; set; }
        /// <summary>
        /// Size lookup used for the column headers and by bvalider_Click; loaded once when empty.
        /// </summary>
        public ObservableCollection<Galvalia.Model.taille> LookUptailles { get; set; }

   
        /// <summary>
        /// Colour lookup for labels and codes; loaded once when empty.
        /// </summary>
        public ObservableCollection<Galvalia.Model.couleur> LookUpcouleurs { get; set; }
        /// <summary>
        /// Writes the current row's value in the current column into every size cell of every
        /// colour row, then saves immediately. For example, 5 in column "14" of the current row
        /// sets every cell of the grid to 5.
        /// </summary>
        public void bgenerercolumn2(object sender, RoutedEventArgs e)
        {
            try
            {
                var columnfield = griddynamique.CurrentColumn;
                var currentitem = griddynamique.CurrentItem;
                if (currentitem != null)
                {
                    try
                    {
             
                        if (Mydata.Count >= 1)
                        {
                            var getselectedcolumvalue = columnfield.FieldName;
                          
                            var tempdata = new ObservableCollection<object>();

                            foreach (var item in Mydata)
                            {
                                dynamic dynobject = item;
                                IDictionary<string, object> result = new ExpandoObject();

                                var obj = currentitem as IDictionary<string, object>;
                                var rowobj = dynobject as IDictionary<string, object>;
                                result["couleurid"] = rowobj["couleurid"];
                                result["couleur"] = rowobj["couleur"];
                                result["couleurcode"] = rowobj["couleurcode"];
                                var tempvalue = obj[getselectedcolumvalue.ToString()];
                                foreach (var key in rowobj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                                {

                                    int out_;
                                    var isnumber = int.TryParse(key, out out_);
                                    if (isnumber)
                                    {

                                        result[key] = tempvalue;
                                    }

                                }


                                tempdata.Add(result as ExpandoObject);
                            }
                          
                            Mydata = tempdata;
                        
                            int tailleidcolonne = 0;
                            if (griddynamique == null)
                                return;

                            griddynamique.ItemsSource = null;
                            griddynamique.ItemsSource = Mydata;
                            foreach (GridColumn col in griddynamique.Columns)
                            {

                                if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                                {
                                    try
                                    {

                                        tailleidcolonne = Convert.ToInt32(col.FieldName);
                                        col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);

                                        col.Width = 50;
                                        col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                        col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                                    }
                                    catch (Exception ex) { }
                                    if (tailleidcolonne > 0)
                                    {
                                        var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                        if (colelt != null)
                                        {
                                            col.Header = colelt.taillelibelle;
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
                }

            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds Mydata, the colour-by-size matrix of quantities, from CurrentProduit2, then binds
        /// it to griddynamique with generated, formatted columns.
        /// </summary>
        public void remplir_declinaisons()
        {
            try
            {
                if (Selectedrow == null)
                    return;

                // The lookups are fetched only when null or empty and are reused afterwards.
                // LookUpproduit2s is filtered by the product of the row that was current at its
                // first load, and the product filter is applied again below.
                if (LookUpcouleurs == null || !LookUpcouleurs.Any())

                    LookUpcouleurs = new ObservableCollection<couleur>(mydbinit.mycontext.couleurs

                   .AsNoTracking().ToList());

                if (LookUptailles == null || !LookUptailles.Any())

                    LookUptailles = new ObservableCollection<taille>(mydbinit.mycontext.tailles

                   .AsNoTracking().ToList());
                if (LookUpproduit2s == null || !LookUpproduit2s.Any())
                    LookUpproduit2s = new ObservableCollection<produit2>(mydbinit.mycontext.produit2s
                 .AsNoTracking().Where(x => x.produitid == Selectedrow.produitid).ToList());

                Mydata = new System.Collections.ObjectModel.ObservableCollection<object>();
                // Colours and sizes are taken only from variants that have a line in
                // CurrentProduit2.
                var distinctproduit2id = CurrentProduit2.Select(x => x.produit2id).Distinct();

                var produit2s = LookUpproduit2s.Where(x => x.produitid == Selectedrow.produitid && distinctproduit2id.Contains(x.produit2id));
                if (produit2s != null && produit2s.Any())
                {
                    List<int> liststailleid = new List<int>();
                    List<int> listcouleurid = new List<int>();
                    // Going through variants by ordree sets the order in which size ids and colour
                    // rows are first added.
                    foreach (var item in produit2s.OrderBy(p => p.ordree))
                    {
                        if (!liststailleid.Contains(item.tailleid))
                            liststailleid.Add(item.tailleid);
                        if (!listcouleurid.Contains(item.couleurid))
                            listcouleurid.Add(item.couleurid);
                    }

                    // ToDictionary requires unique couleurid and tailleid values. A duplicate
                    // throws, and the empty catch then leaves griddynamique showing its previous
                    // rows.
                    var LookUpcouleurid = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    var LookUptailleid = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);

                    var LookUpcouleurcodeid = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);


                    foreach (var col in listcouleurid)
                    {
                        dynamic objdyn = new ExpandoObject();
                        IDictionary<string, object> result = objdyn;
                        // Example: variants (red, size 1), (red, size 2) and (blue, size 1) give a
                        // red row and a blue row, each with keys "1" and "2". Blue's "2" is 0
                        // because no such variant exists.
                        result["couleurid"] = col;
                        if (LookUpcouleurid.ContainsKey(col))
                        {
                            result["couleur"] = LookUpcouleurid[col];
                        }
                        else
                            result["couleur"] = "inconnu";
                        // A colour missing from LookUpcouleurs gets the label "inconnu" and no
                        // couleurcode key at all.
                        if (LookUpcouleurcodeid.ContainsKey(col))
                        {
                            result["couleurcode"] = LookUpcouleurcodeid[col];
                        }
                        foreach (var tt in liststailleid)
                        {
                            var  produit2 = produit2s.Where(x => x.tailleid == tt && x.couleurid == col).FirstOrDefault();
                            if (produit2 != null)
                            {

                               var detreass = CurrentProduit2.Where(x => x.produit2id == produit2.produit2id).FirstOrDefault();
                                if (detreass != null)
                                {
                                    var qtetrans = Convert.ToDecimal(detreass.qtetrans);

                                    result[tt.ToString()] =qtetrans;

                                }
                                else
                                    result[tt.ToString()] = 0m;
                            }
                            else
                                result[tt.ToString()] = 0m;

                        }
                        Mydata.Add(result as ExpandoObject);
                    }
                    }

                griddynamique.ItemsSource = Mydata;
                // PopulateColumns creates one column per key of the rows, so the size columns
                // exist only once Mydata is filled.
                griddynamique.PopulateColumns();

                int tailleidcolonne = 0;
                // Size columns get a fixed width, a centred header, spin editors showing up to
                // three decimals, and the size label as header. couleurid and couleurcode are
                // hidden, and couleur is shown with an empty header.
                foreach (GridColumn col in griddynamique.Columns)
                {
                    if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                    {
                        try
                        {
                        
                            // Size column field names are tailleid strings, so parsing them yields
                            // the id for the header lookup.
                            tailleidcolonne = Convert.ToInt32(col.FieldName);
                            col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);
                            
                            col.Width = 50;
                            col.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                            col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                            col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                        }
                        catch (Exception ex) { }
                        if (tailleidcolonne > 0)
                        {
                            var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                            if (colelt != null)
                            {
                                col.Header = colelt.taillelibelle;
                            }
                        }
                    }
                    else
                    {
                        if (col.FieldName != "couleur")

                            col.Visible = false;
                        else
                            col.Header = "";
                    }
                }
                griddynamique.RefreshData();

            }
            catch (Exception) { }
        }



        /// <summary>
        /// Reloads the view model's journal lines for this reassortment and product, across all
        /// sites, from mydbinit.mycontext, so stock checks and copies see the saved values. With
        /// isrefrech true it also rebinds griddet to the per-site summary rows.
        /// </summary>
        private void RefreshMinMaxProduit(bool isrefrech)
        {
            try
            {

               var viewmodel = this.DataContext as reassorttcView;
                // The collection object is replaced, so references to the old lines, such as
                // CurrentProduit2 after a fill or DeclinaisonToCopy, keep pointing at the previous
                // objects.
                viewmodel.detjournalreassorttcs = new ObservableCollection<detreassorttc>(detreassorttc.GetInfo(mydbinit.mycontext.detreassorttcs
                .Where(x => x.reassortid == Selectedrow.reassortid && x.produitid == Selectedrow.produitid)));

                // The per-site summary lines for the left grid are loaded without tracking, as
                // vdetreassort rows, the type griddet_CurrentItemChanged reads.
                // The left grid lists destination sites in their configured order.
                var vv = mydbinit.mycontext.vdetreassorts.AsNoTracking().Where(x => x.produitid == Selectedrow.produitid && x.reassortid == Selectedrow.reassortid)
              .Join(mydbinit.mycontext.sites, x => x.sitedestid, s => s.siteid, (x, s) => new { x, s.ordre }).OrderBy(j => j.ordre).Select(j => j.x).ToList();
                // The summary query runs in both cases; only the rebinding of griddet depends on
                // the flag.
                if (isrefrech) {
                    griddet.ItemsSource = vv;
                    griddet.RefreshData();
                }
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", "Problème Rfresh Min-Max Produit",ex);
            }
        }

        /// <summary>
        /// In size columns, accepts decimal values of zero or more; colour columns pass unchecked.
        /// allowSave is set after any size-cell validation, valid or not, so the next row change
        /// triggers a save.
        /// </summary>
        private void TableView_ValidateCell2(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {

                if (e.Column.FieldName == "couleurid" || e.Column.FieldName == "couleur" || e.Column.FieldName=="couleurcode")
                    return;
                bool valid = false;
                try
                {
                    if (e.Value != null)
                    {
                        decimal onh;
                        valid = decimal.TryParse(e.Value.ToString(), out onh);
                        e.IsValid = valid && onh >= 0;
                    }
                    else
                    {
                        e.IsValid = false;
                    }
                }
                catch (Exception ex) { e.IsValid = false; }

                allowSave = true;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Sets every size cell of every colour row to the Myqteremplir value and regenerates the
        /// columns. It neither sets allowSave nor saves. Negative values are refused, and the
        /// editor is reset to 0 in all cases.
        /// </summary>
        public void Affectdeclinaison()
        {
            try
            {
                if (Myqteremplir.Value < 0)
                {
                    DXMessageBox.Show("Valeur non valide");
                    return;
                }
                if (Mydata.Count >= 1)
                {

                    var tempdata = new ObservableCollection<object>();

                    foreach (var item in Mydata)
                    {
                        dynamic dynobject = item;
                        IDictionary<string, object> result = new ExpandoObject();

                        var obj = dynobject as IDictionary<string, object>;
                        result["couleurid"] = obj["couleurid"];
                        result["couleur"] = obj["couleur"];
                        result["couleurcode"] = obj["couleurcode"];
                        foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                        {
                          result[key] = Myqteremplir.Value;
                           
                        }
                        tempdata.Add(result as ExpandoObject);
                    }
                    Mydata = tempdata;

                    int tailleidcolonne = 0;
                    if (griddynamique == null)
                        return;
                  
                    griddynamique.ItemsSource = Mydata;
                    griddynamique.PopulateColumns();
                    foreach (GridColumn col in griddynamique.Columns)
                    {

                        if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                        {
                            try
                            {
                                tailleidcolonne = Convert.ToInt32(col.FieldName);
                                col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);

                                col.Width = 50;
                                col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                            }
                            catch (Exception ex) { }
                            if (tailleidcolonne > 0)
                            {
                                var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                if (colelt != null)
                                {
                                    col.Header = colelt.taillelibelle;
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
                Myqteremplir.Value = 0;
            }
        }
        /// <summary>
        /// Sets the size cells of the colour whose id is colid to the Myqteremplir value and copies
        /// the other rows unchanged. It sets allowSave, so the change is saved on the next row
        /// change or save click rather than immediately.
        /// </summary>
        public void Affectcouleurdeclinaison(int colid)
        {
            try
            {
                if (Myqteremplir.Value < 0)
                {
                    Pretty.PrettyMessageBox.Show("Alert", "Valeur non valide");
                    return;
                }
                if (Mydata.Count >= 1)
                {

                    var tempdata = new ObservableCollection<object>();

                    foreach (var item in Mydata)
                    {
                        dynamic dynobject = item;
                        IDictionary<string, object> result = new ExpandoObject();

                        var obj = dynobject as IDictionary<string, object>;
                        result["couleurid"] = obj["couleurid"];
                        result["couleur"] = obj["couleur"];
                        result["couleurcode"] = obj["couleurcode"];
                        // Compared as strings because the stored couleurid is a boxed object; a
                        // colid of 4 matches a stored 4.
                        if (obj["couleurid"].ToString()== colid.ToString())
                        {
                            foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                            {
                                result[key] = Myqteremplir.Value;

                            }
                        }
                        else
                            foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                            {                              
                                    result[key] = obj[key];
                            }                      
                        tempdata.Add(result as ExpandoObject);
                    }
                    Mydata = tempdata;

                    int tailleidcolonne = 0;
                    if (griddynamique == null)
                        return;

                    griddynamique.ItemsSource = null;
                    griddynamique.ItemsSource = Mydata;
                    griddynamique.PopulateColumns();
                    foreach (GridColumn col in griddynamique.Columns)
                    {

                        if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                        {
                            try
                            {
                                tailleidcolonne = Convert.ToInt32(col.FieldName);
                                col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);

                                col.Width = 50;
                                col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                            }
                            catch (Exception ex) { }
                            if (tailleidcolonne > 0)
                            {
                                var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                if (colelt != null)
                                {
                                    col.Header = colelt.taillelibelle;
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
                        allowSave = true;

                }
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }
            finally
            {
                Myqteremplir.Value = 0;
            }
        }

        /// <summary>
        /// Sets one size column, the key tailleid, to the Myqteremplir value in every colour row.
        /// Like Affectcouleurdeclinaison, it marks allowSave without saving.
        /// </summary>
        public void Affecttailledeclinaison(string tailleid )
        {
            try
            {
                if (Myqteremplir.Value < 0)
                {
                    DXMessageBox.Show("Valeur non valide");
                    return;
                }
                if (Mydata.Count >= 1)
                {

                    var tempdata = new ObservableCollection<object>();

                    foreach (var item in Mydata)
                    {
                        dynamic dynobject = item;
                        IDictionary<string, object> result = new ExpandoObject();

                        var obj = dynobject as IDictionary<string, object>;
                        result["couleurid"] = obj["couleurid"];
                        result["couleur"] = obj["couleur"];
                        result["couleurcode"] = obj["couleurcode"];
                        foreach (var key in obj.Keys.Where(x => !x.Equals("couleurid") && !x.Equals("couleur") && !x.Equals("couleurcode")))
                        {
                            if (key == tailleid.ToString())
                            {
                                result[key] = Myqteremplir.Value;
                            
                            }
                            else
                                result[key] = obj[key];
                        }
                        tempdata.Add(result as ExpandoObject);
                    }
                    Mydata = tempdata;

                    int tailleidcolonne = 0;
                    if (griddynamique == null)
                        return;
                  
                    griddynamique.ItemsSource = Mydata;
                    griddynamique.PopulateColumns();
                    foreach (GridColumn col in griddynamique.Columns)
                    {

                        if (col.FieldName != "couleurid" && col.FieldName != "couleur" && col.FieldName != "couleurcode")
                        {
                            try
                            {
                                tailleidcolonne = Convert.ToInt32(col.FieldName);
                                col.Width = new DevExpress.Xpf.Grid.GridColumnWidth(100d, DevExpress.Xpf.Grid.GridColumnUnitType.Star);

                                col.Width = 50;
                                col.HorizontalHeaderContentAlignment = System.Windows.HorizontalAlignment.Center;
                                col.EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings() { DisplayFormat = "0.###", HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center };
                            }
                            catch (Exception ex) { }
                            if (tailleidcolonne > 0)
                            {
                                var colelt = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                                if (colelt != null)
                                {
                                    col.Header = colelt.taillelibelle;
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
                    allowSave = true;

                }
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
            }
            finally
            {
                Myqteremplir.Value = 0;
            }
        }

        /// <summary>
        /// Copies the current site's variant quantities to destination sites picked in
        /// popupgenererminmaxbysite, then writes them to the database. For each picked site, the
        /// stored lines of this reassortment and product are replaced by a set holding the copied
        /// quantities.
        /// </summary>
        private void btngenerer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myvm = this.DataContext as reassorttcView;
                if (myvm.Myentity.confirme)
                    return;
                if (Selectedrow==null)
                    return;
                // Candidates are the other destination sites found in the view model's
                // detjournalreassorts, with the current site excluded. The popup receives the
                // current site and these candidates, and uses this window as its DataContext.
                var mydistinctsiteid= myvm.detjournalreassorts.Where(x=>x.sitedestid!=Selectedrow.sitedestid).Select(x => x.sitedestid).Distinct().ToList();
                var autressites = myvm.sites.Where(x => mydistinctsiteid.Contains(x.siteid)).ToList();
                popupgenererminmaxbysite mpopup = new popupgenererminmaxbysite(myvm.mycontext.sites.Where(x=>x.siteid==Selectedrow.sitedestid).FirstOrDefault(), autressites);
                mpopup.DataContext = this;
                if (mpopup.ShowDialog() == true)
                {
                        // Existing lines of every other site are read from the database, so the
                        // copy merges with what is stored there and not with in-memory edits.
                        List<detreassorttc> distinctrows = detreassorttc.GetInfo(mydbinit.mycontext.detreassorttcs
                  .Where(x => x.sitedestid != Selectedrow.sitedestid && x.reassortid == myvm.Myentity.reassortid && x.produitid == Selectedrow.produitid )).ToList();

                        pb = new ProgressDialog();
                        // The maximum is picked sites × 10 + 30, matching the UpdateProgress(10)
                        // calls below: one before the loop, one per site and two around the save.
                        // Three sites give 60.
                        pb.SetProgressProprity(1, ((System.Collections.ObjectModel.ObservableCollection<object>)(mpopup.mylistview.SelectedItems)).Count * 10+30, false);
                        pb.Show();
                        pb.UpdateProgress(10);

                        var distinctid =new List<int>();
                        foreach (var mysite in mpopup.mylistview.SelectedItems)
                        {
                             
                          distinctid.Add((mysite as Model.site).siteid);
                            // Quantities come from CurrentProduit2, not from Mydata, so values
                            // changed only in griddynamique are not copied. A variant already
                            // stored for the site gets the new qtetrans and keeps its other
                            // fields. A missing one is added with the current site's stock fields
                            // and the picked site's id.
                            foreach (var item in CurrentProduit2)
                            {
                               if (mycalcul.Count(distinctrows.Where(x => x.sitedestid == (mysite as Model.site).siteid && x.produit2id == item.produit2id)) > 0)
                                    distinctrows.Where(x => x.sitedestid == (mysite as Model.site).siteid && x.produit2id == item.produit2id).FirstOrDefault().qtetrans = item.qtetrans;
                                else
                                distinctrows.Add(new Model.detreassorttc() {
                                    reassortid = item.reassortid,
                                    produitid = item.produitid,
                                    produit2id =item.produit2id,
                                    qtetrans = item.qtetrans,
                                    qtestockdest = item.qtestockdest,
                                    qteentree = item.qteentree,
                                    qtesortie = item.qtesortie,
                                    sitedestid = (mysite as Model.site).siteid,
                                    siteexpid = item.siteexpid,
                                    qtestockexp = item.qtestockexp,
                                    ordree=item.ordree
                                }) ;
                            }
                            pb.UpdateProgress(10);
                        }

                        // Lines of the picked sites are deleted and re-inserted in one
                        // transaction. Variants stored for a picked site but absent from
                        // CurrentProduit2 are re-inserted with their stored quantities.
                        if (mycalcul.Count(distinctrows) > 0)
                        {

                        using (var mycontext = new departmentContext())
                        {
                            try
                            {
                                mycontext.Database.BeginTransaction();

                                // Rows are matched by picked site, reassortment and product.
                                // RemoveRange marks them deleted, and SaveChanges below sends the
                                // deletes together with the inserts.
                                var reassortlinestodelete = mycontext.detreassorttcs.Where(x => distinctid.Contains(x.sitedestid) && x.reassortid == Selectedrow.reassortid && x.produitid == Selectedrow.produitid);
                                mycontext.RemoveRange(reassortlinestodelete);
                                    pb.UpdateProgress(10);

                                    foreach (var item in distinctrows.Where(x => distinctid.Contains(x.sitedestid)).ToList())
                                {
                                    mycontext.detreassorttcs.Add(
                                     new Model.detreassorttc() { reassortid = item.reassortid,
                                         produitid = item.produitid,
                                         produit2id = item.produit2id,
                                         qtetrans = item.qtetrans,
                                         qtestockdest = item.qtestockdest,
                                         qteentree = item.qteentree,
                                         qtesortie = item.qtesortie,
                                         sitedestid = item.sitedestid,
                                         siteexpid = item.siteexpid,
                                         qtestockexp = item.qtestockexp,
                                         ordree=item.ordree } );
                                }
                                     pb.UpdateProgress(10);
                                    mycontext.SaveChanges();
                                mycontext.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    mycontext.Database.RollbackTransaction();
                                    Pretty.PrettyMessageBox.Show("Erreur ", ex.Message, ex);
                                }
                            }
                            // Reloads the journal lines so the view model sees the copied
                            // quantities; griddet is not rebound.
                            RefreshMinMaxProduit(false);
                        }
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                if (pb != null)
                    pb.Close();
               
            }
        }

        private void bshowmode_Click(object sender, RoutedEventArgs e) {

           

        }
        /// <summary>
        /// Recalculates qteentree, qtesortie or both for the current lines through the view model's
        /// recalculentreesortie, according to comboBoxmode (1, 2 or 3). The results are written
        /// onto CurrentProduit2 and the matching journal lines, and the matching pivot fields are
        /// shown. Index 0 leaves data and field visibility untouched.
        /// </summary>
        void afficherstats()
        {
            try
            {
                if (comboBoxmode.SelectedIndex == 0)
                    return;
                var vm = this.DataContext as reassorttcView;
                List<journalproduit> resultentree= new List<journalproduit>();
                List<journalproduit> resultsortie = new List<journalproduit>();
                pb=new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);

                pb.Show();
                pb.UpdateProgress(40);
                switch (  comboBoxmode.SelectedIndex)
                {
                    case 1:
                        resultentree = vm.recalculentreesortie(true, CurrentProduit2, Selectedrow.sitedestid);
                        break;
                    case 2:
                        resultsortie = vm.recalculentreesortie(false, CurrentProduit2, Selectedrow.sitedestid);
                        break;
                    case 3:
                        resultentree = vm.recalculentreesortie(true, CurrentProduit2, Selectedrow.sitedestid);
                        resultsortie = vm.recalculentreesortie(false, CurrentProduit2, Selectedrow.sitedestid);
                        break;
                }
              
                pb.UpdateProgress(30);
                // When both result lists are empty, nothing is overwritten. Otherwise every line
                // gets its variant's value or 0, so a mode that computes one side resets the other
                // to 0. For example, mode 1 sets each qteentree from the results and every
                // qtesortie to 0.
                if (resultentree.Count > 0 || resultsortie.Count > 0)
                {
                    foreach (var item in this.CurrentProduit2)
                    {
                        var itemindb = vm.detjournalreassorttcs.Where(x => x.produitid == item.produitid && x.produit2id == item.produit2id
                        && x.sitedestid == item.sitedestid).FirstOrDefault();
                        item.qteentree = resultentree.Where(x => x.produit2id == item.produit2id).FirstOrDefault()?.qte ?? 0;
                        item.qtesortie = resultsortie.Where(x => x.produit2id == item.produit2id).FirstOrDefault()?.qte ?? 0;
                        // Mirrors the values onto the view model's journal line for the same
                        // variant and site, so both copies agree.
                        itemindb.qteentree = item.qteentree;
                        itemindb.qtesortie= item.qtesortie;
                    }
                    pivotGridControl1.RefreshData();
                
                }
                pb.UpdateProgress(30);
                fieldqteentree.Visible = comboBoxmode.SelectedIndex == 1 || comboBoxmode.SelectedIndex == 3;
                fieldqtesortie.Visible = comboBoxmode.SelectedIndex == 2 || comboBoxmode.SelectedIndex == 3;
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Erreur ", ex.Message);
            }
            finally
            {
                if (pb != null)
                    pb.Close();
            }

        }

        /// <summary>
        /// Each selection change reruns afficherstats; index -1 (no selection) is ignored.
        /// </summary>
        private void comboBoxmode_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (comboBoxmode.SelectedIndex >= 0)
                    afficherstats();

            }
            catch (Exception ex) { }
        }
    }

}
