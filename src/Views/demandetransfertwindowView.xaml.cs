/*
 * Drives the editing control for one demandetransfert document. The constructor and
 * SetEnableButton choose which of bsend, bconfitmer and brecep are usable and which quantity
 * columns can be edited, from mydbinit.modebontransfert, the user's userdroitid, the current site
 * and the document's etatdemandetransfertid. Lines are entered on the grid's new-item row: a code
 * typed in code or reference, a lookup change, or a product picked in the search window leaves a
 * product id in the view model's Myproduitid. TableView_ValidateRow then hands the row to
 * addrowdet or editrowdet, clears Myproduitid and puts focus back on the reference cell of the
 * new-item row. Other handlers import lines in a database transaction, reorder or delete lines,
 * apply stored column layouts and map keys to search, save and print.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.ViewModels;
using Galvalia.Views.Journal;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Syncfusion.Data.Extensions;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour demandetransfertwindowView.xaml
    /// </summary>
    /// 


    public partial class demandetransfertwindowView : UserControl
    {
        /// <summary>
        /// View model passed to the constructor; every handler reads the document (Entity), its
        /// lines and Myproduitid through it. It is not assigned to DataContext here, yet the F5, F1
        /// and F3 shortcuts in view_PreviewKeyDown go through DataContext instead.
        /// </summary>
        demandetransfertViewModel MyDataContext;
        /// <summary>
        /// Progress dialog for bimport_Click, held as a field so the outer catch and finally blocks
        /// of that method can close it.
        /// </summary>
        ProgressDialog pb;

        /// <summary>
        /// Sets button and column access once, from values known at construction. In the validation
        /// mode the branches are tested in order and the first match wins, so userdroitid 1 unlocks
        /// everything whatever the document's state. Controls a branch does not touch keep their
        /// XAML settings.
        /// </summary>
        public demandetransfertwindowView(demandetransfertViewModel _viewModel)
        {
            try
            {
                InitializeComponent();

                MyDataContext = _viewModel;
              


                // In mode 0 the three action buttons are collapsed, not just disabled, so the
                // state-based rules below are not applied at all.
                if(mydbinit.modebontransfert==0)//sans validation
                {
                    bsend.Visibility = Visibility.Collapsed;
                    bconfitmer.Visibility = Visibility.Collapsed;
                    brecep.Visibility = Visibility.Collapsed;
                    // All three quantity columns get VisibleIndex 0 in turn, so their final order
                    // at the front comes from the order of these three assignments.
                    griddet.Columns["qteenvoi"].VisibleIndex = 0;
                    griddet.Columns["qterecu"].VisibleIndex = 0;
                    griddet.Columns["qteecart"].VisibleIndex = 0;
                }
                else //avec validation standard
                {

                    // Same rules as SetEnableButton, which Pbt_Closed re-runs after a refresh so
                    // access follows a state change.
                    if (mydbinit.CurrentUser.userdroitid == 1)
                    {
                        bsend.IsEnabled = true;
                        bconfitmer.IsEnabled = true;
                        griddet.Columns["qterecu"].ReadOnly = false;
                        griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                        griddet.Columns["qte"].ReadOnly = false;
                        griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                        griddet.Columns["qteenvoi"].ReadOnly = false;
                        griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;

                    }
                    else if (MyDataContext.Entity.siteid == mydbinit.mysite.siteid && MyDataContext.Entity.etatdemandetransfertid == 1)
                    {
                        // Sending site on a document in state 1: bsend is allowed, bconfitmer is
                        // not, and qterecu is locked while qte and qteenvoi keep their XAML
                        // settings.
                        bsend.IsEnabled = true;
                        bconfitmer.IsEnabled = false;
                        griddet.Columns["qterecu"].ReadOnly = true;
                        griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    }
                    else if (MyDataContext.Entity.siterecepteurid == mydbinit.mysite.siteid && MyDataContext.Entity.etatdemandetransfertid == 2)
                    {
                        // Receiving site on a document in state 2: both bsend and bconfitmer are
                        // disabled and qte and qteenvoi are locked, leaving qterecu as set in
                        // XAML.
                        bsend.IsEnabled = false;
                        bconfitmer.IsEnabled = false;
                        griddet.Columns["qte"].ReadOnly = true;
                        griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                        griddet.Columns["qteenvoi"].ReadOnly = true;
                        griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    }
                    else
                    {
                        // Any other combination disables all three buttons. qterecu only gets
                        // AllowEditing False here, while the other two columns are also set
                        // ReadOnly.
                        bsend.IsEnabled = false;
                        brecep.IsEnabled = false;
                        bconfitmer.IsEnabled = false;
                        griddet.Columns["qte"].ReadOnly = true;
                        griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                        griddet.Columns["qteenvoi"].ReadOnly = true;
                        griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                        griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    }
                }
            }
            catch (Exception ex)
            {
               
            }
        }

     

        #region ucInventaire

        /// <summary>
        /// Runs after the grid exists, so loadcolumns can apply the stored layout before focus is
        /// set. A new document (Isedit false) starts on the receiving-site lookup, while an
        /// existing one starts in the reference cell of the new-item row.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadcolumns();


                if (!MyDataContext.Isedit)
                {
                    looksiterecp.Focus();
                    // A new document is stamped with the current site as sender.
                    // RaisePropertyChanged on Entity makes the bindings re-read the object, since
                    // changing one of its properties alone is not announced here.
                    MyDataContext.Entity.siteid = mydbinit.mysite.siteid;
                    MyDataContext.RaisePropertyChanged(x => x.Entity);

                    // Only users with userdroitid 0 or 1 may change the sending site of a new
                    // document; an existing document's site is always locked below.
                    looksite.IsReadOnly = !(mydbinit.CurrentUser.userdroitid <= 1);

                }
                else
                {
                    looksite.IsReadOnly = true;
                    griddet.Focus();
                    // Focusing NewItemRowHandle puts the user straight into entering a new line.
                    gridview.FocusedRowHandle = GridControl.NewItemRowHandle;
                    griddet.CurrentColumn = griddet.Columns["reference"];
                    griddet.CurrentColumn.Focus();

                }


                // Size and colour columns are hidden when that feature is off, after loadcolumns,
                // so a stored layout cannot show them again.
                if (!mydbinit.Istaillecouleur)
                {
                    griddet.Columns["taillelibelle"].Visible = false;
                    griddet.Columns["couleurlibelle"].Visible = false;
                }
            }
            catch (Exception ex)
            {


            }
        }


        /// <summary>
        /// Applies the stored column layout named "demandetransfertwindowView", the same name
        /// btconfig_Click passes to ChoixColonneWindow. Left- and right-fixed columns keep their
        /// place and settings; the others take visibility, caption and minimum width from the
        /// config, and visible ones are then renumbered in ordree order.
        /// </summary>
        void loadcolumns()
        {


            try
            {

                // With no stored view, or an empty one, the grid keeps its XAML layout; only the
                // first view returned is used.
                var listview = mydbinit.GetListMasterview("demandetransfertwindowView", MyDataContext.mycontext);
                if (listview == null) return;
                if (!listview.Any()) return;
                int MyViewid = listview.FirstOrDefault().masterviewid;
                // dets is an EF Core query that has not run yet, so each FirstOrDefault below and
                // the second loop run it again against mycontext. AsNoTracking keeps these rows
                // out of the context's change tracking.
                var dets = MyDataContext.mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);



                // i starts at the value mycalcul.Count gives for the left-fixed columns, so
                // renumbered columns are placed after them.
                int i = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == FixedStyle.Left));

                // First pass: a configured column gets its visibility, caption and width; columns
                // with no config row are left unchanged.
                foreach (var col in griddet.Columns)
                {
                    if (col.Fixed != FixedStyle.Left && col.Fixed != FixedStyle.Right)
                    {
                        var configcolonne = dets.FirstOrDefault(x => x.libelle == col.FieldName);
                        if (configcolonne != null)
                        {
                            col.Visible = configcolonne.visible;
                            col.Header = configcolonne.caption;
                            col.MinWidth = configcolonne.minlargeur;
                        }
                    }
                }
                // Second pass gives visible configured columns consecutive VisibleIndex values.
                // Example: with two left-fixed columns and visible config rows ordered reference
                // then qte, reference gets 2 and qte gets 3. Config rows with no matching
                // non-fixed column are skipped without using up an index.
                foreach (var cc in dets.Where(x => x.visible).OrderBy(x => x.ordree))
                {
                    GridColumn gridc = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();
                    if (gridc != null)
                    {
                        gridc.Header = cc.caption;
                        gridc.VisibleIndex = i;
                        gridc.ActualVisibleIndex = i;
                        gridc.MinWidth = cc.minlargeur;
                        gridc.TabStop = cc.isfocusable;
                        // TabStop set here is what the Tab, Enter and arrow loop in
                        // griddet_PreviewKeyDown uses to skip columns.
                        gridc.ReadOnly = cc.isreadonly;
                        i++;
                    }
                }
                // RefreshData redraws the grid so the new captions, order and read-only flags show
                // at once.
                griddet.RefreshData();
            }
            catch (Exception ex)
            {
                
            }
        }



        #endregion
        #region Action
        /// <summary>
        /// Re-enables the grid and puts the caret in the reference cell of the new-item row; it
        /// does not save anything itself.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                griddet.IsEnabled = true;
                griddet.Focus();
                int myrowhandle;

                myrowhandle = GridControl.NewItemRowHandle;
                GridColumn Column2 = griddet.Columns["reference"];
                griddet.CurrentColumn = Column2;
                // The cell element exists only once the row is realized; when it is null the row
                // is still focused but keyboard focus is left where it was.
                FrameworkElement myelem = gridview.GetCellElementByRowHandleAndColumn(myrowhandle, Column2);
                gridview.FocusedRowHandle = myrowhandle;
                if (myelem == null) { return; }
                myelem.Focus();
                               
            }
            catch (Exception ex)
            {

            }
        }
 

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              
                // Prints with the "demandetransfert2" layout name, while Ctrl+P and F3 use
                // "demandetransfert".
                MyDataContext.MyPrint("demandetransfert2");
            }
            catch (Exception ex)
            {

            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyClose();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens an empty product form in a new tab of DevAVDbViewModel.DefaultMenu, with this
        /// control as the view model's ParentViewModel.
        /// </summary>
        void AddProduit()
        {
            try
            {
                var parameters = new ViewModelInitInfo
                {
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The tab key is the fixed prefix plus the current date as long date text.
                string key = "produitViewNew" + DateTime.Now.ToLongDateString();
                var myViewModel = ProduitViewModel.Create(null, parameters, key, null, 1, false);
                myViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = myViewModel }, "Nouveau Produit", key, null));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the product form for produitid in a tab; the key "Produit {id}" is the same for
        /// every call on a given product.
        /// </summary>
        void EditProduit(long produitid, string libelle)
        {
            try
            {


                var parameters = new ViewModelInitInfo
                {
                    PrimaryKey = produitid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The key holds the id while the tab caption holds the product label.
                string key = string.Format("Produit {0}", produitid);
                var myViewModel = ProduitViewModel.Create(null, parameters, key, null, 1, false);
                myViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new produitView(0) { DataContext = myViewModel }, string.Format("Produit {0}", libelle), key, null));
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Menu commands are picked by the item's Tag text: "1" adds a product, "2" edits the view
        /// model's SelectedProduct and does nothing when none is selected, "4" deletes the current
        /// line. Any other tag, or none, is ignored.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {

            try
            {

                var itemtag = e.Item.Tag;
                if (itemtag == null) return;

                // ToString lets both string and numeric tags match the cases.
                switch (itemtag.ToString())
                {
                    case "1":
                        AddProduit();
                        break;
                    case "2":
                        if (MyDataContext.SelectedProduct == null) return;
                        EditProduit(MyDataContext.SelectedProduct.produitid, MyDataContext.SelectedProduct.produitlibelle);
                        break;
                    case "4":
                        // RoutedEventArgs is passed as null, which btdelete_Click never reads.
                        btdelete_Click(sender, null);
                        break;


                    default: break;

                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// When the new-item row already has focus its pending line is added with AddNewRow;
        /// otherwise the click only moves focus there, so a second click is needed to add.
        /// </summary>
        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridview.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    this.gridview.AddNewRow();
                }
                else
                {
                    gridview.FocusedRowHandle = GridControl.NewItemRowHandle;
                }

            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Enter on the add button acts like a click.
        /// </summary>
        private void btaddrow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    btaddrowClick(sender, e);
                }
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Drops the pending edit, brings back the saved lines when an existing line was being
        /// edited, then returns the user to the reference cell of the new-item row.
        /// </summary>
        private void btcancelClick(object sender, RoutedEventArgs e)
        {
            try
            {


                // The focused handle is saved before CancelRowEdit and CancelRowChanges, which can
                // move focus.
                int Myfocusedrow = this.gridview.FocusedRowHandle;
                this.gridview.CancelRowEdit();
                this.gridview.CancelRowChanges();

                // Edits to an existing line are undone by reloading all lines through
                // remplirgriddet; for the new-item row the cancel calls alone are enough.
                if (Myfocusedrow != GridControl.NewItemRowHandle)
                {
                    MyDataContext.remplirgriddet();
                }
                int myrowhandle;
                myrowhandle = GridControl.NewItemRowHandle;
                GridColumn Column2 = griddet.Columns["reference"];
                griddet.CurrentColumn = Column2;

                FrameworkElement myelem = gridview.GetCellElementByRowHandleAndColumn(GridControl.NewItemRowHandle, Column2);
                gridview.FocusedRowHandle = myrowhandle;

                // Clearing Myproduitid stops the next validation of the new-item row from reusing
                // the product picked before the cancel.
                MyDataContext.Myproduitid = null;
            }
            catch (Exception ex)
            {
                
            }

        }

        /// <summary>
        /// Reads lines from the import dialog and merges them into the saved document: a product
        /// already on the document has its qte overwritten, any other becomes a new line at the
        /// end. Everything is written in one transaction on a separate departmentContext, then the
        /// grid is reloaded from the view model.
        /// </summary>
        private void bimport_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                // A document that is not saved yet is skipped, since every row is keyed on
                // Entity.demandetransfertid.
                if (MyDataContext.IsNew()) return;
                import cc = new import(10);
                // Only an accepted dialog (ShowDialog true) imports; cancelling or closing it does
                // nothing.
                if(cc.ShowDialog()==true)
                {

                    // New lines continue numbering from the ordre of the last item in Listedets,
                    // which is taken as the highest. Example: last ordre 7 gives 8, 9 and so on to
                    // the new lines.
                    var maxord = MyDataContext.Listedets.LastOrDefault();
                    int ordre = 0;

                    if (maxord != null) ordre = maxord.ordre;

                    // The view model's own context does not see these writes until remplirgriddet
                    // reloads after the using block.
                    using (departmentContext dc = new departmentContext())
                    {
                        try
                        {

                            pb = new ProgressDialog();

                            // The bar's range is the item count plus 10; it starts at 10 and then
                            // grows by 1 per item, so it reaches the end after the last one.
                            pb.SetProgressProprity(1d, mycalcul.Count(cc.Mydataimport) + 10, false);
                            pb.Show();
                            pb.UpdateProgress(10);
                            // The raw updates below run right away inside this transaction, while
                            // new lines wait for SaveChanges, so a failure on either path rolls
                            // back both.
                            dc.Database.BeginTransaction();

                            foreach (journalproduit item in cc.Mydataimport)
                            {
                                // When size/colour is off, a match is checked on the product
                                // alone. The update below filters on the matched line's produit2id.
                                var detdt = dc.detdemandetransfertsviews.Where(x => x.demandetransfertid == MyDataContext.Entity.demandetransfertid&& x.produitid == item.produitid && (mydbinit.Istaillecouleur ? x.produit2id == item.produit2id : true)).FirstOrDefault();
                                if (detdt != null)
                                {
                                    // SQL "= null" never matches, so a line without produit2id
                                    // needs its own "is null" statement. The {0} placeholders in
                                    // ExecuteSqlRaw are sent as parameters; only qte is changed,
                                    // with totals and ordre left as they are.
                                    if (detdt.produit2id == null)
                                    {
                                        dc.Database.ExecuteSqlRaw("update detdemandetransferts set qte={0} where demandetransfertid={1} and produitid={2} and produit2id is null", item.qte, MyDataContext.Entity.demandetransfertid, item.produitid);
                                    }
                                    else
                                    {
                                        dc.Database.ExecuteSqlRaw("update detdemandetransferts set qte={0} where demandetransfertid={1} and produitid={2} and produit2id={3}", item.qte, MyDataContext.Entity.demandetransfertid, item.produitid, detdt.produit2id);
                                    }
                                }
                                else
                                {
                                    // A product found neither in the database nor in the file
                                    // earlier becomes a new line. Lines added earlier in this loop
                                    // are not saved yet and the lookup above does not see them, so
                                    // a product listed twice in the file yields two lines.
                                    var qte = item.qte;
                                    ordre = ordre + 1;
                                    // Taxes come from the net amount after remise, and VAT from
                                    // net plus taxe1 and taxe2. Example: ht 10, qte 2, remise 10,
                                    // taxe1 5, taxe2 0, tva 20 gives net 18, vtaxe1 0.9, vtva 18 x
                                    // 1.05 x 0.2 = 3.78, totalht 20, totalhtnet 18 and the local
                                    // totalttc 22.68, which is stored as totalttcnet.
                                    var vtaxe1 = item.ht * qte * (1 - (item.remise / 100)) * (item.taxe1 / 100);
                                    var vtaxe2 = item.ht * qte * (1 - (item.remise / 100)) * (item.taxe2 / 100);
                                    var vtva = item.ht * qte * (1 - (item.remise / 100)) * (1 + ((item.taxe1 + item.taxe2) / 100)) * (item.tva / 100);
                                    var totalht = (item.ht * qte);
                                    var totalhtnet = (item.ht * qte) * (1 - (item.remise / 100));
                                    var totalttc = (item.ht * qte) * (1 - (item.remise / 100)) * (1 + ((item.taxe1 + item.taxe2) / 100)) * (1 + (item.tva / 100));
                                    dc.detdemandetransferts.Add(new detdemandetransfert
                                    {
                                        demandetransfertid = MyDataContext.Entity.demandetransfertid,
                                        produitid = item.produitid,
                                        produit2id=item.produit2id,
                                        date = DateTime.Now,
                                        qte = qte,
                                        qteecart = 0,
                                        qteenvoi = 0,
                                        qterecu = 0,
                                        siteid = MyDataContext.Entity.siteid,
                                        siterecepteurid = MyDataContext.Entity.siterecepteurid,
                                        etatdemandetransfertid = 1,
                                        ordre = ordre,
                                        taxefamilleid = item.taxefamilleid,
                                        ht = item.ht,
                                        ttc = item.ttc,
                                        totalht = totalht,
                                        totalhtnet = totalhtnet,
                                        totalttc = item.ttc * qte,
                                        totalttcnet = totalttc,
                                        remise = 0,
                                        tva = item.tva,
                                        vtva = vtva,
                                        taxe1 = item.taxe1,
                                        vtaxe1 = vtaxe1,
                                        taxe2 = item.taxe2,
                                        vtaxe2 = vtaxe2,
                                        taxe3 = 0,
                                        vtaxe3 = 0,
                                        taxe4 = 0,
                                        vtaxe4 = 0

                                    });


                                }
                                // One progress step per imported item, whether it was updated or
                                // added.
                                pb.UpdateProgress(1);
                            };


                            // SaveChanges has to come before the commit so the added lines are
                            // part of the transaction.
                            dc.SaveChanges();

                            dc.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // A failed import is rolled back and its message shown; the grid is
                            // still reloaded below.
                            dc.Database.RollbackTransaction();
                            Pretty.PrettyMessageBox.Show("Problème d'import ", ex.Message, ex);
                        }



                    }

                    // Runs after both success and rollback so the grid shows what is really
                    // stored.
                    MyDataContext.remplirgriddet();
                }

            }
            catch (Exception ex)
            {
                // Covers failures outside the transaction block, such as opening the dialog, and
                // closes the progress window before showing the message.
                if (pb != null) { pb.Close(); }
                Pretty.PrettyMessageBox.Show("Problème d'import ", ex.Message, ex);
            }
            finally
            {
                if (pb != null) { pb.Close(); }
            }
        }

        private void btshowjournal_Click(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// F2 and Ctrl+F open the product search. Tab, Shift+Tab, Enter and Left/Right move cell by
        /// cell but skip columns whose TabStop is false, and Escape resets the new-item row. Every
        /// other key returns before the move loop.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                GridControl gc = (GridControl)sender;

                int i = 0;
                if (e.Key == Key.F2)
                {
                    e.Handled = true;
                    Search();
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Any Control combination is marked handled, whether or not it is Ctrl+F.
                    e.Handled = true;
                    if (Keyboard.IsKeyDown(Key.F))
                    {
                        Search();
                    }
                }
                // i holds the move direction: 1 forward, -1 back, 0 none.
                switch (e.Key)
                {



                    case Key.Tab:
                        i = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1;
                        break;

                    case Key.Enter:

                        i = 1;

                        break;
                    case Key.Right:

                        i = 1;

                        break;
                    case Key.Left:

                        i = -1;

                        break;


                    // Escape clears the new-item row's product, quantity, price and code fields,
                    // puts quantity back to 1, forgets Myproduitid and returns without running the
                    // move loop.
                    case Key.Escape:
                        int myrowhandle;
                        myrowhandle = GridControl.NewItemRowHandle;
                        GridColumn Column2 = griddet.Columns["reference"];
                        griddet.CurrentColumn = Column2;

                        FrameworkElement myelem = gridview.GetCellElementByRowHandleAndColumn(GridControl.NewItemRowHandle, Column2);
                        gridview.FocusedRowHandle = GridControl.NewItemRowHandle;
                        MyDataContext.Myproduitid = null;
                        try
                        {
                            // A failed SetCellValue is caught here so focus can still be restored
                            // below.
                            griddet.SetCellValue(myrowhandle, "produitid", null);
                            griddet.SetCellValue(myrowhandle, "qte", 1);
                            griddet.SetCellValue(myrowhandle, "ttc_vente", 0);
                            griddet.SetCellValue(myrowhandle, "code", "");
                            griddet.SetCellValue(myrowhandle, "reference", "");
                            griddet.CurrentColumn = Column2;
                            griddet.CurrentColumn.Focus();

                        }
                        catch (Exception) { }

                        myelem?.Focus();
                        return;
                    default:
                        return;
                }

                // Only reached when i has been set, since every other key already returned.
                if (i == 0) { return; }

                GridColumn c;
                // Moves one cell and keeps going while the new column has TabStop false. It stops
                // when the column did not change, at the first or last cell, so it cannot loop
                // forever. Example: from qte with the next two columns set TabStop false, Tab
                // moves three cells.
                do
                {
                    c = gc.CurrentColumn;
                    if (i == 1)
                    {
                        gc.View.MoveNextCell();
                    }
                    else
                    {
                        gc.View.MovePrevCell();
                    }
                } while (!gc.CurrentColumn.TabStop && c != gc.CurrentColumn);
                // The key is handled here so the grid does not move a second time with its own
                // behaviour.
                e.Handled = true;

            }
            catch (Exception ex)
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
        /// Puts a search button into the grid's indicator header by walking its visual tree for the
        /// template parts "PART_Indicator" and its "PART_Border". The button's default click runs
        /// btsearch_Click.
        /// </summary>
        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The parts only exist once the template is applied, which is why this runs in
                // Loaded rather than in the constructor.
                var indicator = DevExpress.Mvvm.UI.LayoutTreeHelper.GetVisualChildren(griddet).OfType<IndicatorColumnHeader>().FirstOrDefault(x => x.Name == "PART_Indicator");
                Border b1 = DevExpress.Mvvm.UI.LayoutTreeHelper.GetVisualChildren(indicator).OfType<Border>().FirstOrDefault(x => x.Name == "PART_Border");

                ButtonEdit buttonedit = new ButtonEdit();
                buttonedit.AllowDefaultButton = true;
                buttonedit.ShowText = false;

                buttonedit.DefaultButtonClick += btsearch_Click;

                // Replacing the border's Child removes whatever the template had placed there.
                b1.Child = buttonedit;
                gridview.FocusedRowHandle = GridControl.NewItemRowHandle;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// After each row edit ends, focus goes back to the reference cell of the new-item row,
        /// ready for the next line.
        /// </summary>
        private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
        {
            try
            {

                int myrowhandle;
                myrowhandle = GridControl.NewItemRowHandle;
                GridColumn Column2 = griddet.Columns["reference"];
                griddet.CurrentColumn = Column2;
                FrameworkElement myelem = gridview.GetCellElementByRowHandleAndColumn(myrowhandle, Column2);
                gridview.FocusedRowHandle = myrowhandle;
                if (myelem == null) { return; }
                myelem.Focus();
            }
            catch (Exception ex)
            {

            }
        }

        private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Lines of a document past state 1 cannot be edited, whatever the column settings are.
        /// </summary>
        private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.etatdemandetransfertid > 1) e.Cancel = true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {

        }

        private void gridview_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
        }

        /// <summary>
        /// On the new-item row, a value entered in code or reference is looked up at once so the
        /// product is known before the row is validated. When a product is found, the caret jumps
        /// forward to the next column.
        /// </summary>
        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {

                if (e.RowHandle == GridControl.NewItemRowHandle)
                {
                    if ((e.Column.FieldName == "code"|| e.Column.FieldName == "reference"))
                    {
                        if (e.Value != null)
                        {

                            string code = e.Value.ToString();
                            if (!string.IsNullOrEmpty(code))
                            {
                                // setproduitbycode is expected to set Myproduitid; the check below
                                // tells whether the lookup found a product.
                                MyDataContext.setproduitbycode(code);

                                if (MyDataContext.Myproduitid != null)
                                {
                                    // Columns[4] is the fifth column in the collection, not the
                                    // fifth visible one, so it changes when the XAML column order
                                    // changes.
                                    griddet.CurrentColumn = griddet.Columns[4];
                                    griddet.CurrentColumn.Focus();
                                }
                            }
                            else
                            {
                                // An empty code forgets any earlier product so validation will
                                // reject the row.
                                MyDataContext.Myproduitid = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Validates and saves a line. It goes on only when focus is in the "action" column or in
        /// an in-place grid editor; otherwise the edit is dropped and the new-item row is reset.
        /// For the new-item row the product comes from Myproduitid and qte must be above 0. The
        /// finally block sends the row to addrowdet (istb 1) or editrowdet (istb 2) only after
        /// e.IsValid is true.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {

            int istb = 0;
            Detailvente myrow = null;
            try
            {
                var f = Keyboard.FocusedElement;

                bool f1 = false;

                GridColumn gridc = gridview.FocusedColumn;
                // && binds tighter than ||, so this is (focused column is "action") or (focused
                // element's ToString is the InplaceBaseEdit type name). Objects that do not
                // override ToString return their type's full name.
                if (gridc != null && gridc.FieldName == "action" || f != null && f.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit")
                {
                    f1 = true;
                }
                // This path returns with IsValid untouched after cancelling the edit, so nothing
                // is saved and istb stays 0.
                if (!f1)
                {
                    this.gridview.CancelRowEdit();
                    this.gridview.CancelRowChanges();
                    int myrowhandle;
                    myrowhandle = GridControl.NewItemRowHandle;
                    GridColumn Column2 = griddet.Columns["reference"];
                    griddet.CurrentColumn = Column2;

                    FrameworkElement myelem = gridview.GetCellElementByRowHandleAndColumn(myrowhandle, Column2);
                    gridview.FocusedRowHandle = myrowhandle;
                    MyDataContext.Myproduitid = null;
                    return;
                }



            }
            catch (Exception ex)
            {
            }


            // Null rows stop here; any other row must be a Detailvente for the cast.
            if (e.Row == null) return;
            myrow = (Detailvente)e.Row;
            try
            {


                if (e.RowHandle == GridControl.NewItemRowHandle)
                {
                    if (myrow != null)
                    {

                        // The grid row does not carry the product itself; it takes the id from the
                        // last code lookup, search or lookup edit.
                        myrow.produitid = MyDataContext.Myproduitid;

                        // With no product the new line is cancelled and rejected; returning from
                        // the try still runs finally, but istb is 0 so nothing is saved.
                        if (myrow.produitid == null)
                        {
                            DXMessageBox.Show("Veuillez selectionner article");
                            e.IsValid = false;
                            e.Handled = true;
                            this.gridview.CancelRowEdit();
                            MyDataContext.Myproduitid = null;
                            return;

                        }
                        // Zero or negative quantity rejects the row without cancelling, so the
                        // user can correct it.
                        if (myrow.qte <= 0)
                        {
                            DXMessageBox.Show("Qte non Valide");
                            e.IsValid = false;
                            e.Handled = true;
                            return;

                        }
                        e.IsValid = (MyDataContext.Myproduitid != null) && (myrow.qte > 0);
                        if (e.IsValid) { istb = 1; }
                    }
                    else
                    {
                        e.IsValid = false;
                        istb = 0;
                    }
                }
                else
                {
                    // Existing lines are only checked for quantity; their product is not re-read
                    // from Myproduitid.
                    if (myrow.qte <= 0)
                    {
                        DXMessageBox.Show("Qte non Valide");
                        e.IsValid = false;
                        e.Handled = true;
                        return;
                    }
                    e.IsValid = (myrow.qte > 0);
                    if (e.IsValid) { istb = 2; }
                }

            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Saving happens in finally, so a valid row is handed on even when a later step in
                // the try failed. Afterwards Myproduitid is cleared, the grid refreshed and focus
                // returned to the new-item row's reference cell.
                if (istb > 0)
                {
                    if (istb == 1)
                    {
                        MyDataContext.addrowdet(myrow);
                    }
                    else if (istb == 2)
                    {
                        MyDataContext.editrowdet(myrow);
                    }

                    MyDataContext.Myproduitid = null;
                    griddet.RefreshData();
                    int myrowhandle;
                    myrowhandle = GridControl.NewItemRowHandle;
                    GridColumn Column2 = griddet.Columns["reference"];
                    griddet.CurrentColumn = Column2;
                    FrameworkElement myelem = gridview.GetCellElementByRowHandleAndColumn(myrowhandle, Column2);
                    gridview.FocusedRowHandle = myrowhandle;
                    if (myelem != null)
                    myelem.Focus();
                }



            }
        }

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
        }

        private void lookproduct_AccessKeyPressed(object sender, System.Windows.Input.AccessKeyPressedEventArgs e)
        {

        }

        /// <summary>
        /// Works only on the new-item row: a value that parses as a long loads that product into
        /// the current row via getproduitbyid; a null or non-numeric value passes null.
        /// </summary>
        private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {


                if (gridview.FocusedRowHandle == GridControl.NewItemRowHandle)
                {

                    Detailvente lignecourante = (Detailvente)griddet.GetRow(gridview.FocusedRowHandle);
                    var dd = e.Source;
                    if (e.NewValue != null)
                    {

                        long produitid;
                        if (long.TryParse(e.NewValue.ToString(), out produitid))
                        {
                            // The row is passed with in, a read-only reference, so getproduitbyid
                            // can set its fields but cannot swap in another row object.
                            MyDataContext.getproduitbyid(produitid, in lignecourante);
                        }
                        else
                        {
                            MyDataContext.getproduitbyid(null, in lignecourante);
                        }
                    }
                    else
                    {
                        MyDataContext.getproduitbyid(null, in lignecourante);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

     

        /// <summary>
        /// Shortcuts for the whole control. Enter moves focus to the next element, Ctrl+P and
        /// Ctrl+F print or search only on an existing document (Isedit), and F2 searches likewise.
        /// F5 saves, F1 calls CreateDocument and F3 prints.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {

                    // TraversalRequest with Next moves focus as Tab would, from whatever element
                    // has keyboard focus.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Ctrl combinations do nothing on a new document.
                    if (MyDataContext.Isedit)
                    {
                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            MyDataContext.MyPrint("demandetransfert");
                        }
                        else if (Keyboard.IsKeyDown(Key.F))
                        {
                            Search();
                        }
                    }
                }
                else if (e.Key == Key.F2)
                {
                    if (MyDataContext.Isedit)
                    {
                        e.Handled = true;
                        if (Keyboard.IsKeyDown(Key.F2))
                        {
                            Search();
                        }
                    }
                }
                else if (e.Key == Key.F5)
                {
                    // F5 shows a save failure in a message box instead of letting it reach the
                    // outer handler.
                    if (DataContext == null) { return; }
                    try
                    {
                        (DataContext as demandetransfertViewModel).Save();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message, "Erreur");
                    }
                }
                else if (e.Key == Key.F1)
                {
                    if (DataContext == null) { return; }
                    (DataContext as demandetransfertViewModel).CreateDocument("demandetransfert");
                }
                else if (e.Key == Key.F3)
                {
                    if (DataContext == null) { return; }

                    (DataContext as demandetransfertViewModel).MyPrint("demandetransfert");
                }


            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Resets the new-item row, then opens the product picker as a modal window. The chosen
        /// product is applied in Produitshow_Closed.
        /// </summary>
        void Search()
        {
            try
            {
                int myrowhandle;
                myrowhandle = GridControl.NewItemRowHandle;
                GridColumn Column2 = griddet.Columns["reference"];
                griddet.CurrentColumn = Column2;

                FrameworkElement myelem = gridview.GetCellElementByRowHandleAndColumn(GridControl.NewItemRowHandle, Column2);
                gridview.FocusedRowHandle = GridControl.NewItemRowHandle;
                MyDataContext.Myproduitid = null;
                // The reset mirrors Escape in griddet_PreviewKeyDown but clears prixht and sets
                // isnewrow, so both paths leave the row empty before a product is applied.
                try
                {
                    griddet.SetCellValue(myrowhandle, "produitid", null);
                    griddet.SetCellValue(myrowhandle, "qte", 1);
                    griddet.SetCellValue(myrowhandle, "prixht", 0);
                    griddet.SetCellValue(myrowhandle, "code", "");
                    griddet.SetCellValue(myrowhandle, "reference", "");
                    griddet.SetCellValue(myrowhandle, "isnewrow", true);
                    griddet.CurrentColumn = Column2;
                    griddet.CurrentColumn.Focus();

                }
                catch (Exception) { }
                myelem?.Focus();


                // ShowDialog blocks until the picker closes, and Closed is hooked first, so
                // Produitshow_Closed has run setproduct before Search returns.
                produitshowView produitshow = new produitshowView(this, 2, MyDataContext.Mysiteid);
                produitshow.Closed += new EventHandler(Produitshow_Closed);
                produitshow.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Only an accepted picker (DialogResult true) sends its SelectedProduct to setproduct.
        /// </summary>
        private void Produitshow_Closed(object sender, EventArgs e)
        {
            try
            {
                produitshowView produitshow = sender as produitshowView;
                if (produitshow.DialogResult == true)
                {
                    setproduct(produitshow.SelectedProduct);


                }
            }
            catch (Exception ex)
            {

            }
        }

   
        /// <summary>
        /// Applies a chosen product to the new-item row through the same code lookup as typing,
        /// sets quantity 1 and moves the caret to qte. If the focused row has no object, a new row
        /// is added; otherwise focus goes to the new-item row and its pending changes are dropped.
        /// </summary>
        public void setproduct(object prodselected)
        {
            try
            {

                int myrowhandle;
                myrowhandle = GridControl.NewItemRowHandle;
                if (((Detailvente)griddet.GetRow(gridview.FocusedRowHandle)) == null)
                {
                    MyDataContext.Myproduitid = null;
                    this.gridview.AddNewRow();

                }
                else
                {
                    gridview.FocusedRowHandle = myrowhandle;
                    this.gridview.CancelRowChanges();
                    this.gridview.CancelRowEdit();
                }
                // dynamic is used so any selected object with a produitid member works; its id is
                // turned into text because setproduitbycode takes a code.
                MyDataContext.setproduitbycode(((dynamic)prodselected).produitid.ToString());
                // Quantity is reset to 1 after the lookup so the user only needs to change it when
                // more are wanted.
                griddet.SetCellValue(myrowhandle, "qte", 1);

                GridColumn Column2 = griddet.Columns["qte"];
                griddet.CurrentColumn = Column2;
                FrameworkElement myelem = gridview.GetCellElementByRowHandleAndColumn(myrowhandle, Column2);
                gridview.FocusedRowHandle = myrowhandle;
                if (myelem == null) { return; }
                myelem.Focus();
            }
            catch (Exception ex)
            {

            }

        }



        private void linkbc_Click(object sender, RoutedEventArgs e)
        {
            
        }

     

        private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
        {
       
        }

        /// <summary>
        /// Opens the change journal for this document, filtered on the demandetransferts table, its
        /// detdemandetransferts lines and the document's id, with the document number in the title.
        /// </summary>
        private void linkjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                journaltransactionbytableView ll = new journaltransactionbytableView() {
                    tablename = "demandetransferts",
                    detailname = "detdemandetransferts",
                    keyid = MyDataContext.Entity.demandetransfertid.ToString(),
                    Title = " Journal Transaction BT N° " + MyDataContext.Entity.demandetransfertnumero.ToString() };
                ll.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        #endregion




        #region masterview

        /// <summary>
        /// Deletes the current line after three checks in order: the "deletedocachat" right, the
        /// document still in state 1 or below, and a Yes on the confirmation.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object selectRow = griddet.CurrentItem;
                if (selectRow != null)
                {
                    Detailvente currentjournalproduit = (Detailvente)selectRow;
                    if (!mydbinit.verifdroitbyname("deletedocachat"))
                    {
                        DXMessageBox.Show("Suppression non autorisé");
                        return;
                    }

                    if (MyDataContext.Entity.etatdemandetransfertid > 1)
                    {
                        DXMessageBox.Show("Suppression impossible ");
                        return;
                    }


                    if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }


                    // The line's id goes to deleterowdet; the grid itself is not touched here.
                    MyDataContext.deleterowdet((long)currentjournalproduit.id);
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Moves the focused line one place up in Listedets, calls Rorder(2), then focuses and
        /// selects it at its new place.
        /// </summary>
        private void btuprow_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (griddet.CurrentItem == null) { return; }
                var currentrow = griddet.CurrentItem;
                int focusedRowHandle = this.gridview.FocusedRowHandle;
                // Handle 0 is the first row, and the new-item row and other special rows have
                // negative handles, so both stop here.
                if (focusedRowHandle <= 0) return;
                int newrow = focusedRowHandle - 1;
                // The row handle is used as a list index, which only matches while the grid shows
                // Listedets unsorted and unfiltered. Example: handle 3 moves the item to index 2
                // and focus follows to handle 2.
                MyDataContext.Listedets.MoveTo(focusedRowHandle, focusedRowHandle - 1);
                MyDataContext.Rorder(2);
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newrow;
                griddet.SelectItem(newrow);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Moves the focused line one place down, mirroring btuprow_Click.
        /// </summary>
        private void btdownrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (griddet.CurrentItem == null) { return; }
                var currentrow = griddet.CurrentItem;
                int focusedRowHandle = this.gridview.FocusedRowHandle;
                // With 5 visible rows, handle 4 is the last and stops here, as does any negative
                // handle.
                if (focusedRowHandle < 0 || focusedRowHandle >= griddet.VisibleRowCount - 1) return;
                int newrow = focusedRowHandle + 1;
                MyDataContext.Listedets.MoveTo(focusedRowHandle, focusedRowHandle + 1);
                MyDataContext.Rorder(2);
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newrow;
                griddet.SelectItem(newrow);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the column chooser for the same layout name loadcolumns reads, and reapplies the
        /// layout when the chooser closes.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ChoixColonneWindow choixcolonne = new ChoixColonneWindow("demandetransfertwindowView", "Detailvente", griddet);
                choixcolonne.Closed += new EventHandler(Choixcolonne_Closed);
                choixcolonne.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs after the chooser closes, whatever its result, so the grid always shows the stored
        /// layout.
        /// </summary>
        private void Choixcolonne_Closed(object sender, EventArgs e)
        {
            try
            {
                loadcolumns();
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region rapport

        private void bpointer_Click(object sender, RoutedEventArgs e)
        {

        }



        #endregion

        /// <summary>
        /// Re-applies the validation-mode button and column rules from the constructor, without
        /// checking modebontransfert again.
        /// </summary>
        private void SetEnableButton()
        {
            try
            {

                if (mydbinit.CurrentUser.userdroitid == 1)
                {
                    bsend.IsEnabled = true;
                    bconfitmer.IsEnabled = true;
                    griddet.Columns["qterecu"].ReadOnly = false;
                    griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                    griddet.Columns["qte"].ReadOnly = false;
                    griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                    griddet.Columns["qteenvoi"].ReadOnly = false;
                    griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;

                }
                else if (MyDataContext.Entity.siteid == mydbinit.mysite.siteid && MyDataContext.Entity.etatdemandetransfertid == 1)
                {
                    bsend.IsEnabled = true;
                    bconfitmer.IsEnabled = false;
                    griddet.Columns["qterecu"].ReadOnly = true;
                    griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                }
                else if (MyDataContext.Entity.siterecepteurid == mydbinit.mysite.siteid && MyDataContext.Entity.etatdemandetransfertid == 2)
                {
                    bsend.IsEnabled = false;
                    bconfitmer.IsEnabled = false;
                    griddet.Columns["qte"].ReadOnly = true;
                    griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    griddet.Columns["qteenvoi"].ReadOnly = true;
                    griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                }
                else
                {
                    bsend.IsEnabled = false;
                    brecep.IsEnabled = false;
                    bconfitmer.IsEnabled = false;
                    griddet.Columns["qte"].ReadOnly = true;
                    griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    griddet.Columns["qteenvoi"].ReadOnly = true;
                    griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                }







            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reloads the document through myrefresh first, so SetEnableButton sees the new
        /// etatdemandetransfertid.
        /// </summary>
        private void Pbt_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
                SetEnableButton();
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// No state check is done in the view; any check lies in Confirmer.
        /// </summary>
        private void bconfitmer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.Confirmer();
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Envoyer is only called from state 1.
        /// </summary>
        private void bsend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(MyDataContext.Entity.etatdemandetransfertid ==1)
                {
                    MyDataContext.Envoyer();
                }
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// CancelEnvoie is only called from state 2.
        /// </summary>
        private void bcancelsend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.etatdemandetransfertid == 2)
                {
                    MyDataContext.CancelEnvoie();
                }



            }
            catch (Exception ex)
            {

            }
        }





        /// <summary>
        /// CancelConfirmation is only called from state 3.
        /// </summary>
        private void bcancelvalidation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.etatdemandetransfertid == 3)
                {
                    MyDataContext.CancelConfirmation();
                }
            }
            catch (Exception)
            {

            }
        
        }

        /// <summary>
        /// A double-click opens line editing only for a document in state 1, and only for the
        /// sending site or userdroitid 1.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.etatdemandetransfertid == 1)
                {
                    if(MyDataContext.Entity.siteid == mydbinit.mysite.siteid|| mydbinit.CurrentUser.userdroitid == 1)
                    {
                        MyDataContext.EditRow();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Prints barcodes for the lines as the grid shows them now, with sorting and filtering
        /// applied, with both sites passed along.
        /// </summary>
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                string libelle = "";
                // VisibleItems is read as ObservableCollection<object>; if it is another type, the
                // as cast gives null and the resulting error is shown in the message box.
                List<Detailvente> tt = (griddet.VisibleItems as ObservableCollection<Object>).Select(x => x as Detailvente).ToList();

                libelle = "Impression Code à Barre Transfert N° " + MyDataContext.Entity.demandetransfertnumero.ToString();
                
                // site2 is the receiving site and site1 the sending site; either is null when no
                // row matches.
                site site2 = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siterecepteurid).FirstOrDefault();
                site site1 = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siteid).FirstOrDefault();
                barcodeprintctView cc = new barcodeprintctView(tt, libelle, 9,false,site1,site2);

                cc.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same as btprint3_Click but for the promotion print: the user first picks a promo code,
        /// whose remiseduau is passed on with the true flag.
        /// </summary>
        private void btprint4_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                decimal remiseduau=0;
                promoshowView promoshow = new promoshowView(this);
                promoshow.Closed += new EventHandler(Promoshow_Closed);
                // The promo window is modal. Mycodepromo is set by Promoshow_Closed before
                // ShowDialog returns, so it keeps a code chosen on an earlier call if this one is
                // closed without choosing.
                promoshow.ShowDialog();

                if (Mycodepromo == null) { return; }
                string libelle = "";
                remiseduau = Mycodepromo.remiseduau;
                List<Detailvente> tt = (griddet.VisibleItems as ObservableCollection<Object>).Select(x => x as Detailvente).ToList();
                libelle = "Impression Promo Vitrine Transfert N° " + MyDataContext.Entity.demandetransfertnumero.ToString();

                site site2 = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siterecepteurid).FirstOrDefault();
                site site1 = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siteid).FirstOrDefault();
                // Only the remiseduau value of the chosen code is passed on.
                barcodeprintctView cc = new barcodeprintctView(tt, libelle, 9, false, site1, site2,true,remiseduau);

                cc.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Last promo code accepted in promoshowView; it stays set between calls to btprint4_Click.
        /// </summary>
        codepromo Mycodepromo { get; set; }
        /// <summary>
        /// The code is stored only when the window was accepted, so closing it another way leaves
        /// the earlier value.
        /// </summary>
        private void Promoshow_Closed(object sender, EventArgs e)
        {
            try
            {

                promoshowView promoshow = sender as promoshowView;
                if (promoshow.DialogResult == true)
                {
                  
                    Mycodepromo = promoshow.SelectedProduct;


                }

            }
            catch (Exception ex)
            {

            }
        }
    }
}
