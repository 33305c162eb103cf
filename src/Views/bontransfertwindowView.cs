/*
 * Code-behind for the WPF editor of one transfer document: a DevExpress grid of Detailvente lines,
 * a strip of editors above the grid for typing a new line, and toolbar actions for printing,
 * importing, sending and confirming. The constructor and SetEnableButton lock buttons and quantity
 * columns from the user's rights, the user's site and the document state. On load, loadcolumns
 * applies the saved column layout. Then initrow0 and CreateDynamiclayoutitems build and place one
 * editor per visible column, lined up with the grid columns. Values typed into that strip go into
 * the unsaved Row0 line through changevaluerow0 and calculprix, and addrow0 hands Row0 to the view
 * model. Grid edits of saved lines are recomputed in gridview_ValidateCell and saved in
 * TableView_ValidateRow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;

using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Pretty;
using Syncfusion.Data.Extensions;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour bontransfertwindowView.xaml
    /// </summary>
    public partial class bontransfertwindowView : UserControl
    {
        /// <summary>
        /// View model given to the constructor and never replaced; almost every handler reads the
        /// document (Entity), the detail list and the product chosen for the new line through it,
        /// but the F1, F3 and F5 shortcuts in view_PreviewKeyDown go through base.DataContext
        /// instead.
        /// </summary>
        bontransfertViewModel MyDataContext=null;
        /// <summary>
        /// Window opened by AddProduit or EditProduit; each call replaces it, and its Closed event
        /// reloads the product list.
        /// </summary>
        Window wdd;
        /// <summary>
        /// Progress dialog of bimport_Click; it is created inside the import transaction and closed
        /// by that method's finally block.
        /// </summary>
        ProgressDialog pb = null;
        /// <summary>
        /// Set on the first LayoutUpdated after the grid view reports IsLoaded; together with
        /// istextboxcreate it makes the editor strip get placed only once.
        /// </summary>
        bool isgridloaded = false;
        /// <summary>
        /// Becomes true after CreateDynamiclayoutitems has run, so that later LayoutUpdated events,
        /// which fire often, do not place the strip again.
        /// </summary>
        bool istextboxcreate = false;
        /// <summary>
        /// Guard against re-entry: while changevaluerow0 or affectrow0tospinedit writes computed
        /// values into the spin editors, Spinedit_EditValueChanged sees this flag and returns, so a
        /// computed value is not taken as a new user entry.
        /// </summary>
        bool currentcalcrow0 = false;
        /// <summary>
        /// Every LayoutItem of the new-line strip, both those from the XAML that were reused and
        /// those created in initrow0; affectrow0tospinedit walks this list to push Row0 values into
        /// the spin editors.
        /// </summary>
        List<LayoutItem> layoutItems = new List<LayoutItem>();

        /// <summary>
        /// Sets which buttons and quantity columns can be used before the view loads. Any exception
        /// is caught, and the control then keeps its XAML defaults.
        /// </summary>
        public bontransfertwindowView(bontransfertViewModel _viewModel)
        {
            try
            {
                InitializeComponent();
                this.MyDataContext = _viewModel;
                // When modebontransfert is 0, the send, confirm and receive buttons are collapsed
                // and none of the rights checks below run.
                if (mydbinit.modebontransfert == 0)
                {
                   
                    this.bsend.Visibility = Visibility.Collapsed;

                    this.bconfitmer.Visibility = Visibility.Collapsed;

                    this.brecep.Visibility = Visibility.Collapsed;

                    // VisibleIndex is set to 0 one after another on qteenvoi, qterecu and
                    // qteecart, so each moves to the front and the last one set, qteecart, ends up
                    // first.
                    this.griddet.Columns["qteenvoi"].VisibleIndex = 0;

                    this.griddet.Columns["qterecu"].VisibleIndex = 0;

                    this.griddet.Columns["qteecart"].VisibleIndex = 0;



                }
                else
                {
                    // userdroitid 1, or a modeupdatetransfert value above zero, opens all three
                    // quantity columns for editing and enables send and confirm, whatever the
                    // document's sites or state.
                    if (mydbinit.CurrentUser.userdroitid == 1 || mydbinit.CurrentUserdroit.modeupdatetransfert>0)
                    {
                        this.bsend.IsEnabled = true;

                        this.bconfitmer.IsEnabled = true;

                        this.griddet.Columns["qterecu"].ReadOnly = false;

                        this.griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;

                        this.griddet.Columns["qte"].ReadOnly = false;

                        this.griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;



                        this.griddet.Columns["qteenvoi"].ReadOnly = false;

                        this.griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                    }
                    else
                    {
                        // The emitting site, when the document state is 1, may send but not
                        // confirm, and cannot type received quantities. A missing state counts as
                        // 0 through GetValueOrDefault and goes to the last branch.
                        if (MyDataContext.Entity.siteid == mydbinit.mysite.siteid && MyDataContext.Entity.etatbontransfertid.GetValueOrDefault() == 1)
                        {
                            this.bsend.IsEnabled = true;

                            this.bconfitmer.IsEnabled = false;

                            this.griddet.Columns["qterecu"].ReadOnly = true;

                            this.griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                        }
                        else if (MyDataContext.Entity.siterecepteurid == mydbinit.mysite.siteid && MyDataContext.Entity.etatbontransfertid.GetValueOrDefault() == 2)
                        {
                            this.bsend.IsEnabled = false;

                            this.bconfitmer.IsEnabled = false;

                            this.griddet.Columns["qte"].ReadOnly = true;

                            this.griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                            this.griddet.Columns["qteenvoi"].ReadOnly = true;

                            this.griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                        }
                        else
                        {
                            // Any other mix of site and state disables send, receive and confirm,
                            // and locks all three quantity columns for editing.
                            this.bsend.IsEnabled = false;

                            this.brecep.IsEnabled = false;

                            this.bconfitmer.IsEnabled = false;

                            this.griddet.Columns["qte"].ReadOnly = true;

                            this.griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                            this.griddet.Columns["qteenvoi"].ReadOnly = true;

                            this.griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                            this.griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                        }

                    }

                }
                 

            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Applies the saved column layout first, so the editor strip built later follows the
        /// configured columns. It then prepares either a new document or an existing one, and
        /// attaches the handlers that place the strip and copy the description.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadcolumns();
                // For a new document the emitting site becomes the current site, and
                // RaisePropertyChanged on Entity makes the bound lookups show it. Focus goes to
                // the receiving-site lookup, since that is the next thing to fill in.
                if (!MyDataContext.Isedit)
                {
                    this.looksiterecp.Focus();
                    this.MyDataContext.Entity.siteid = mydbinit.mysite.siteid;
                    MyDataContext.RaisePropertyChanged(x => x.Entity);
                    // The emitting site stays editable only for userdroitid 1, or for users who
                    // hold the "updatesiteemetteurtransfert" right. For an existing document it is
                    // always read-only.
                    this.looksite.IsReadOnly= mydbinit.CurrentUser.userdroitid>1 && !mydbinit.verifdroitbyname("updatesiteemetteurtransfert"); 
                }
                else
                {
                    this.looksite.IsReadOnly = true;
                    focucednewrow();
                }

                // This subscription comes after loadcolumns, so the first strip layout in
                // Griddet_LayoutUpdated uses the configured column order and widths.
                this.griddet.LayoutUpdated += Griddet_LayoutUpdated;
                // Without size/colour mode, the taillelibelle and couleurlibelle columns are
                // hidden. Because CreateDynamiclayoutitems collapses the strip items of hidden
                // columns, their editors disappear too.
                if (!mydbinit.Istaillecouleur)
                {
                    this.griddet.Columns["taillelibelle"].Visible = false;
                    this.griddet.Columns["couleurlibelle"].Visible = false;
                }

                // Attached last, so the clearing of txtdescription done by focucednewrow during
                // load does not reach this handler; later clears do, and set Row0.description to
                // "".
                this.txtdescription.EditValueChanged += Txtdescription_EditValueChanged;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the free-text description into the pending Row0 line; a null value becomes "". If
        /// Row0 is null the exception is caught and nothing changes.
        /// </summary>
        private void Txtdescription_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    String mydesc = e.NewValue.ToString();
                    Row0.description = mydesc;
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

        /// <summary>
        /// Applies the column layout saved under this view's name: caption, visibility and minimum
        /// width for each configured column, then the visible ones in saved order. Left- and
        /// right-fixed columns keep their own settings. It runs on load and again when the column
        /// chooser closes.
        /// </summary>
        private void loadcolumns()
        {
            try
            {
                 
                var lm = mydbinit.GetListMasterview(nameof(bontransfertwindowView), MyDataContext.mycontext);
                // With no saved layout for this view the XAML column setup stays as it is; when
                // there are several, only the first one's masterviewid is used.
                if (lm == null || !lm.Any()) return;
                int MyViewid = lm.FirstOrDefault().masterviewid;
                // mdet stays an EF query and is not a list, so each FirstOrDefault and Where below
                // runs as its own database query.
                var mdet = MyDataContext.mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);
                // Left-fixed columns keep the first display positions, so the configured columns
                // are numbered from their count on. For example, with 2 left-fixed columns and
                // saved visible columns A (ordree 1) and B (ordree 2), A gets VisibleIndex 2 and B
                // gets 3.
                int mm = this.griddet.Columns.Where(x => x.Fixed ==FixedStyle.Left).Count();
                foreach (GridColumn col in this.griddet.Columns)
                {
                    // First pass: every non-fixed grid column whose FieldName matches a saved
                    // libelle takes its visibility, caption and minimum width; columns with no
                    // saved entry keep their XAML values.
                    if (col.Fixed != FixedStyle.Left && col.Fixed != FixedStyle.Right)
                    {
                        var configcolonne = mdet.FirstOrDefault(x => x.libelle == col.FieldName);
                        if (configcolonne != null)
                        {
                            col.Visible = configcolonne.visible;
                            col.Header = configcolonne.caption;
                            col.MinWidth = configcolonne.minlargeur;
                        }
                    }
                }
                // Second pass: only the visible entries, in ordree order, get consecutive display
                // positions, plus tab-stop and read-only flags. Grid columns without a saved entry
                // keep whatever index they had.
                foreach (var cc in mdet.Where(x=>x.visible).OrderBy(x=>x.ordree))
                {
                    var mc = this.griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();
                    if (mc != null)
                    {
                        mc.Header = cc.caption;
                        mc.VisibleIndex = mm;
                        mc.ActualVisibleIndex = mm;
                        mc.MinWidth = cc.minlargeur;
                        mc.TabStop = cc.isfocusable;
                        mc.ReadOnly = cc.isreadonly;
                        mm++;
                    }
                }
                this.griddet.RefreshData();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Drops whatever is pending in the new-line strip and puts focus back on its first input;
        /// no data is written here.
        /// </summary>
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
        /// Prints through the view model using the report name "bontransfert2".
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("bontransfert2");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refreshcollection is called before MyClose; if either throws, the exception is caught
        /// and the view stays open.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.Refreshcollection();
                MyDataContext.MyClose();
            }
            catch (Exception)
            {


            }


        }
        /// <summary>
        /// Loads a product picked elsewhere into the new-line strip. The strip is reset first, so
        /// the chosen product replaces any half-entered line.
        /// </summary>
        public void setproduct(object prodselected)
        {
            try
            {
                focucednewrow();
                // A boxed Int64 is taken as the product id itself; any other object is read
                // through dynamic for a produitid member. An object without that member throws,
                // and the catch ends the call quietly.
                if (prodselected is System.Int64)
                {
                    MyDataContext.setproduitbycode(prodselected.ToString());

                }
                else
                {
                    MyDataContext.setproduitbycode(((dynamic)prodselected).produitid.ToString());
                }

                if (MyDataContext.Myproduitid!=null)
                {
                    // With a product found, focus goes to the first SpinEdit found in the strip,
                    // so the user can type the quantity right away.
                    var x = MahApps.Metro.Controls.TreeHelper.FindChild<SpinEdit>(dynamicInputPanel, null);
                    if (x != null) 
                    {
                        x.Focus();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Opens the discount dialog for the focused detail line. It stops with a message when the
        /// user lacks the "updatedocachat" right, or when both acompte and totalqte are above zero.
        /// </summary>
        void EditRemise()
        {
            try
            {
                if (!mydbinit.verifdroitbyname("updatedocachat"))
                {
                    DXMessageBox.Show("Modification non autorisé");
                    return;
                }
                if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                {
                    DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                    return;
                }
                if (this.griddet.CurrentItem != null)
                {
                    Detailvente dv = (Detailvente)this.griddet.CurrentItem;
                    if (dv == null || !dv.produitid.HasValue)
                    {
                        return;
                    }
                    // Int32.MinValue + 1 is the DevExpress new-item row handle; the dialog is told
                    // whether the line being edited is that unsaved row.
                    bool isnewrow = gridview.FocusedRowHandle == System.Int32.MinValue + 1;
                    var mm = new editremiseView(MyDataContext.Entity, dv, MyDataContext, 16, isnewrow);
                    mm.Closed += Editremise_Closed;
                    try
                    {
                        // The dialog is owned by the first MetroWindow of the application when
                        // there is one; if looking it up fails, the dialog opens without an owner.
                        MahApps.Metro.Controls.MetroWindow win = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (win != null)
                        {

                            mm.Owner = win;
                        }

                    }
                    catch (Exception)
                    {


                    }
                    mm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only a dialog closed with DialogResult true refreshes the document, reloads the detail
        /// grid and resets the new-line strip.
        /// </summary>
        private void Editremise_Closed(object sender, EventArgs e)
        {
            try
            {
                if ((sender as editremiseView).DialogResult.GetValueOrDefault())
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
        /// Opens a maximized, modal window for creating a product, with this view as parent of the
        /// new ProduitViewModel.
        /// </summary>
        void AddProduit()
        {
            try
            {
                var ssi = new ViewModelInitInfo { UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                // The key includes only the long date string, so every product window created on
                // the same day gets the same key.
                string key = "produitViewNew" + DateTime.Now.ToLongDateString();
                var vm = ProduitViewModel.Create(null, ssi, key, null,1); ;
                vm.ParentViewModel = this;
                wdd = new Window();
                wdd.DataContext = vm;
                wdd.Content = new produitView(modeid: 1) { DataContext = vm };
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
        /// Runs after either product window closes, whether or not anything was saved, and reloads
        /// the product list used by the lookup.
        /// </summary>
        private void Wdd_Closed(object sender, EventArgs e)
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
        /// Opens the product with this id in a maximized modal window titled with its label, for
        /// editing.
        /// </summary>
        void EditProduit(long produitid, string libelle)
        {
            try
            {
                var ssi = new ViewModelInitInfo { PrimaryKey = produitid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                string key = string.Format("Produit {0}", produitid);
                var vm = ProduitViewModel.Create(null, ssi, key);
                vm.ParentViewModel = this;
                vm = ProduitViewModel.Create(null, ssi, key);
                vm.ParentViewModel = this;
               
                wdd = new Window();
                wdd.DataContext = vm;
                wdd.Content = new produitView(modeid: 2) { DataContext = vm };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = string.Format("Produit {0}",  libelle);
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Resets the new-line strip and opens the product picker filtered on the document's site;
        /// the choice comes back through Produitshow_Closed.
        /// </summary>
        void Search()
        {
            try
            {
                focucednewrow();
                produitshowView mm = new produitshowView(this,modeliste:1,siteid: MyDataContext.Mysiteid);
                mm.Closed += Produitshow_Closed;
                mydbinit.Showwindow(mm);
                
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Only a picker closed with DialogResult true passes its SelectedProduct on to setproduct.
        /// </summary>
        private void Produitshow_Closed(object sender, EventArgs e)
        {
            try
            {

                produitshowView mm = sender as produitshowView;
                if (mm.DialogResult.GetValueOrDefault())
                {
                   
                    setproduct(mm.SelectedProduct);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Toolbar items are told apart by their Tag text: "1" adds a product, "2" edits the
        /// product selected in the lookup (it does nothing if none is selected), and "4" deletes
        /// the focused detail line. Any other tag, or no tag, does nothing.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
         

            try
            {
                object tag = (e.Item as BarButtonItem).Tag;
                if (tag == null)
                {
                    return;
                }
                switch (tag.ToString())
                {
                    case "1":
                        AddProduit();
                        break;
                    case "2":
                        if (MyDataContext.SelectedProduct == null) return;
                        EditProduit(MyDataContext.SelectedProduct.produitid, MyDataContext.SelectedProduct.produitlibelle);
                        break;
                    case "4":
                        // btdelete_Click does not read its event arguments, so passing null is
                        // enough here.
                        btdelete_Click(sender, null);
                        break;
                    default:
                        break;
                }
              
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
        /// <summary>
        /// Enter on the add button acts like a click, which resets the new-line strip.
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
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Drops the pending grid edit and puts focus on the reference cell of the new-item row,
        /// with no product selected.
        /// </summary>
        private void btcancelClick(object sender, RoutedEventArgs e)
        {
            try
            {           
                int curHandle = gridview.FocusedRowHandle;
                gridview.CancelRowEdit();
                gridview.CancelRowChanges();
                // Only when the row being edited was a saved line is the grid reloaded from the
                // view model, so cancelled changes to its values do not stay on screen.
                if (curHandle != System.Int32.MinValue + 1)
                {
                    MyDataContext.remplirgriddet();
                }
                // Int32.MinValue + 1 is the DevExpress new-item row handle; the focus moves there
                // and the current column becomes "reference".
                int newhandle = System.Int32.MinValue + 1;
                var cur_Column = griddet.Columns["reference"];
                griddet.CurrentColumn = cur_Column;
                var z = gridview.GetCellElementByRowHandleAndColumn(newhandle, cur_Column);
                gridview.FocusedRowHandle = newhandle; MyDataContext.Myproduitid = null;
                
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Imports quantities from the import dialog into a document that has already been saved. A
        /// product already on the document gets its quantity replaced; any other product is added
        /// as a new line. The changes run in one transaction, and the grid is reloaded afterwards
        /// whether the import worked or not.
        /// </summary>
        private void bimport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A document not yet saved has no bontransfertid to attach lines to, so the import
                // is refused without a message.
                if (MyDataContext.IsNew())
                {
                    return;
                }
                import im = new import(9);
                var rez = im.ShowDialog();
                if (rez.GetValueOrDefault())
                {
                    
                    // New lines continue the numbering after the last line in Listedets; with no
                    // lines they start at 1.
                    var lastdet = MyDataContext.Listedets.LastOrDefault();
                    int itemorder = 0;
                    if (lastdet != null)
                    {
                        itemorder = lastdet.ordre;
                    }
                    // The import uses its own departmentContext and not the view model's context,
                    // so the grid only shows the result after remplirgriddet below.
                    using (var ctx = new departmentContext())
                    {
                        try
                        {
                            pb = new ProgressDialog();
                            // The progress range is the number of items plus 10, and the first
                            // step jumps by 10. For example, 40 items give a maximum of 50, shown
                            // at 10 before the first item.
                            pb.SetProgressProprity(1, im.Mydataimport.Count()+10, false);
                            pb.Show();
                            pb.UpdateProgress(10);
                            // BeginTransaction covers both the raw SQL updates, which run at once,
                            // and the added entities, which are written by SaveChanges. The final
                            // commit or the rollback applies to both together.
                            ctx.Database.BeginTransaction();
                            foreach (var item in im.Mydataimport)
                            {
                                // An existing line is matched on product id and, in size/colour
                                // mode, also on produit2id. The query reads the database view, so
                                // lines added earlier in this loop and not yet saved are not
                                // found. A product that appears twice in the import and is not yet
                                // on the document is therefore added twice.
                                var detbt = ctx.detbontransfertsviews.Where(x => x.bontransfertid == MyDataContext.Entity.bontransfertid && x.produitid == item.produitid && (mydbinit.Istaillecouleur ? x.produit2id == item.produit2id : true)).FirstOrDefault();
                                if (detbt != null)
                                {
                                    if (detbt.produit2id == null)
                                    {
                                        // Only qte is replaced on an existing line. The values go
                                        // in as command parameters through the {n} placeholders,
                                        // and produit2id uses "is null" because an equality test
                                        // never matches null in SQL.
                                        ctx.Database.ExecuteSqlRaw("update detbontransferts set qte={0} where bontransfertid={1} and produitid={2} and produit2id is null", item.qte, MyDataContext.Entity.bontransfertid, item.produitid);
                                    }
                                    else
                                    {
                                        ctx.Database.ExecuteSqlRaw("update detbontransferts set qte={0} where bontransfertid={1} and produitid={2} and produit2id={3}", item.qte, MyDataContext.Entity.bontransfertid, item.produitid, detbt.produit2id);
                                    }
                                }
                                else
                                {

                                    // Amounts are computed from the imported ht, remise, taxe1,
                                    // taxe2 and tva. For example, ht 100, qte 2, remise 10, taxe1
                                    // 1, taxe2 0 and tva 19 give a net HT of 180, vt1 of 1.8, vtva
                                    // of 180 × 1.01 × 0.19 = 34.542, and a net TTC of 180 × 1.01 ×
                                    // 1.19 = 216.342.
                                    var qte = item.qte;
                                    itemorder = itemorder + 1;
                                    var vt1 = item.ht * qte * (1 - item.remise / 100) * (item.taxe1 / 100);
                                    var vt2 = item.ht * qte * (1 - item.remise / 100) * (item.taxe2 / 100);
                                    var vtva = item.ht * qte * (1 - item.remise / 100) * (1 + ((item.taxe1 + item.taxe2) / 100)) * (item.tva / 100);
                                    var totalht = item.ht * qte;
                                    var totalhtnet = item.ht * qte * (1 - item.remise / 100);
                                    var totalttc = item.ht * qte * (1 - item.remise / 100) * (1 + ((item.taxe1 + item.taxe2) / 100)) * (1 + item.tva / 100);

                                    // The new line starts in state 1, with the sent, received and
                                    // gap quantities at 0. totalttc is item.ttc × qte, totalttcnet
                                    // is the net TTC computed above, and remise is stored as 0
                                    // even though item.remise was used in the amounts.
                                    ctx.detbontransferts.Add(new detbontransfert
                                    {
                                        bontransfertid = MyDataContext.Entity.bontransfertid,
                                        produitid = item.produitid,
                                        produit2id = item.produit2id,
                                        date = DateTime.Now,
                                        qte = qte,
                                        qteecart = 0,
                                        qteenvoi = 0,
                                        qterecu = 0,
                                        siteid = MyDataContext.Entity.siteid,
                                        siterecepteurid = MyDataContext.Entity.siterecepteurid,
                                        etatbontransfertid = 1,
                                        ordre = itemorder,
                                        taxefamilleid = item.taxefamilleid,
                                        ht = item.ht,
                                        ttc = item.ttc,
                                        totalht = totalht,
                                        totalhtnet = totalhtnet,
                                        totalttc = (item.ttc * qte),
                                        totalttcnet = totalttc,
                                        remise = 0,
                                        tva = item.tva,
                                        vtva = vtva,
                                        taxe1 = item.taxe1,
                                        vtaxe1 = vt1,
                                        taxe2 = item.taxe2,
                                        vtaxe2 = vt2,
                                        taxe3 = 0,
                                        vtaxe3 = 0,
                                        taxe4 = 0,
                                        vtaxe4 = 0,
                                    });
                                }
                                pb.UpdateProgress(1);
                            }
                            // SaveChanges writes the added lines inside the open transaction, and
                            // nothing becomes permanent until CommitTransaction.
                            ctx.SaveChanges();
                            ctx.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // Any failure inside the loop rolls back both the updates and the
                            // additions, shows the error, and then lets the grid reload below.
                            ctx.Database.RollbackTransaction();
                            PrettyMessageBox.Show("Problème d'import ", ex.Message, ex);
                        }
                    }
                    // Reloads the detail lines through the view model so the imported quantities
                    // show up.
                    MyDataContext.remplirgriddet();
                }
            }
            catch (Exception mex)
            {
                if (pb != null)
                {
                    pb.Close();
                }
                PrettyMessageBox.Show("Problème d'import ", mex.Message, mex);
            }
            finally
            {
                // The progress dialog is closed here on every path out of the method.
                if (pb != null)
                {
                    pb.Close();
                }
            }

        }
        private void btshowjournal_Click(object sender, RoutedEventArgs e)
        {
        }

       
        /// <summary>
        /// Keyboard handling inside the grid: F2 or Ctrl+F opens the product search. Escape resets
        /// the new-item row. Tab, Shift+Tab, Enter and the arrow keys move the current cell,
        /// skipping columns whose TabStop is off.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
               var gridControl = (GridControl)sender;
                    ColumnBase oldColumn;
                int columnOffset = 0;
                if (e.Key==Key.F2)
                {
                    e.Handled = true;
                    Search();
                }
                else if ( ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    e.Handled = true;
                    if (Keyboard.IsKeyDown(Key.F))
                    {
                        Search();
                    }
                }
                // columnOffset is +1 for Tab, Enter and Right, and -1 for Shift+Tab and Left; any
                // other key leaves it at 0, and the method then returns without moving.
                switch (e.Key)
                {
                    case Key.Tab:
                        columnOffset = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1;
                        break;
                    case Key.Enter:
                        columnOffset = 1;
                        break;
                    case Key.Right:
                        columnOffset = 1;
                        break;
                    case Key.Left:
                        columnOffset = -1;
                        break;
                    // Escape moves to the reference cell of the new-item row, drops the chosen
                    // product and writes default values (no product, qte 1, price 0, empty code
                    // and reference) into that row, before focusing the cell.
                    case Key.Escape:
                        int curHandle = System.Int32.MinValue + 1;
                        var cur_Column = griddet.Columns["reference"];
                        griddet.CurrentColumn = cur_Column;
                        
                        var z = gridview.GetCellElementByRowHandleAndColumn(curHandle, cur_Column);
                        gridview.FocusedRowHandle = curHandle; 
                        MyDataContext.Myproduitid = null;
                        try
                        {
                            griddet.SetCellValue(curHandle, "produitid", null);
                            griddet.SetCellValue(curHandle, "qte", 1);
                            griddet.SetCellValue(curHandle, "ttc_vente", 0);
                            griddet.SetCellValue(curHandle, "code", "");
                            griddet.SetCellValue(curHandle, "reference", "");
                            griddet.CurrentColumn = cur_Column;
                            griddet.CurrentColumn.Focus();
                        }
                        catch (Exception)
                        {
                        }
                        
                        z?.Focus();
                        return;
                }
                if (columnOffset == 0)
                    return;
                // The view keeps moving one cell at a time until it reaches a column whose TabStop
                // is on, or until a move leaves the column unchanged, which stops the loop at the
                // first or last column.
                do
                {

                    oldColumn = gridControl.CurrentColumn;
                    if (columnOffset == 1)
                        gridControl.View.MoveNextCell();
                    else
                        gridControl.View.MovePrevCell();
                }
                while (!gridControl.CurrentColumn.TabStop && oldColumn != gridControl.CurrentColumn);
                e.Handled = true;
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
        /// Builds the new-line strip once the grid exists and, for an existing document, moves
        /// focus to the strip's first input.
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
        #region row0
        /// <summary>
        /// Builds the editors above the grid, one LayoutItem per visible column except "ordre" and
        /// columns whose name starts with "action", taken in display order. Items declared in XAML
        /// with the name lb_&lt;field&gt; are reused; the others are created here. The add-row
        /// button is then moved from lgjournal to the end of the strip.
        /// </summary>
        private void initrow0()
        {
            try
            {
                // Tab order of the created editors starts at 4 and goes up only for tab-stop
                // columns. For example, three tab-stop columns get 4, 5 and 6, and btaddrow0 gets
                // 7.
                int tabindex = 4;
                int colindex = 0;
                foreach (GridColumn col in this.griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")).OrderBy(x => x.VisibleIndex))
                {
                    string lbname = "lb_" + col.FieldName;
                    var mlb = MahApps.Metro.Controls.TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, lbname);
                    // A reused XAML item is removed and added again, which moves it to the end of
                    // the panel so that the children follow the column order. It gets no new
                    // editor, handlers or tab index.
                    if (mlb != null)
                    {
                        layoutItems.Add(mlb);
                        dynamicInputPanel.Children.Remove(mlb);
                        dynamicInputPanel.Children.Add(mlb);
                    }
                    else
                    {
                        LayoutItem lb = new LayoutItem
                        {
                            LabelPosition = LayoutItemLabelPosition.Top,
                            Label = col.Header.ToString() != "" ? col.Header : "   ",
                            Tag = lbname,
                            Name = lbname,
                            FontWeight = FontWeights.DemiBold,
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                            LabelHorizontalAlignment = System.Windows.HorizontalAlignment.Center,

                        };
                        // Decimal columns and columns with SpinEditSettings get a SpinEdit that
                        // recalculates the line as values change; all other columns get a plain
                        // TextEdit with no change handler.
                        if (col.FieldType.Name == "Decimal" || (col.EditSettings != null && (col.EditSettings is DevExpress.Xpf.Editors.Settings.SpinEditSettings)))
                        {
                            SpinEdit sp = new SpinEdit();
                            // An editor is read-only unless its grid column explicitly allows
                            // editing (AllowEditing True); Default counts as not allowed.
                            sp.IsReadOnly = col.AllowEditing != DevExpress.Utils.DefaultBoolean.True;
                            sp.DisplayFormatString = col.ActualEditSettings.DisplayFormat;
                            sp.AllowSpin = false;
                            sp.SelectAllOnMouseUp = true;
                            sp.SelectAllOnGotFocus = true;
                            sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                            sp.Tag = col.FieldName;
                            sp.Name = "spin_" + col.FieldName;
                            sp.EditValueChanged += Spinedit_EditValueChanged;
                            sp.KeyDown += Spinedit_KeyDown;
                            sp.PreviewKeyDown += Spinedit_KeyDown;
                            sp.ValidateOnEnterKeyPressed = true;
                            sp.ValidateOnTextInput = false;
                            // Each editor's width is bound to its column's ActualWidth, so it
                            // follows column resizing, and its text is bound to DataRow.<field> on
                            // the inherited DataContext.
                            sp.SetBinding(TextEdit.WidthProperty, new Binding("ActualWidth") { Source = col });
                            var exp = new Binding("DataRow." + col.FieldName);
                            sp.SetBinding(TextEdit.TextProperty, exp);
                            lb.Content = sp;
                            // A tab index of -1 takes the editor out of keyboard order for columns
                            // whose TabStop is off.
                            sp.TabIndex = col.TabStop ? tabindex : -1;
                        }
                        else
                        {

                            TextEdit sp = new TextEdit();
                            sp.IsReadOnly = col.AllowEditing != DevExpress.Utils.DefaultBoolean.True;

                            sp.Tag = col.FieldName;
                            sp.Name = "text_" + col.FieldName;
                            sp.SetBinding(TextEdit.WidthProperty, new Binding("ActualWidth") { Source = col });
                            var exp = new Binding("DataRow." + col.FieldName);
                            sp.SetBinding(TextEdit.TextProperty, exp);
                            lb.Content = sp;
                            sp.TabIndex = col.TabStop ? tabindex : -1;
                        }


                        layoutItems.Add(lb);
                        dynamicInputPanel.Children.Add(lb);
                        if (col.TabStop)
                        {
                            tabindex = tabindex + 1;
                        }
                    }
                    colindex = colindex + 1;

                }
                // The add button is moved into the strip after all the editors and gets the next
                // tab index, so Tab from the last editor reaches it.
                this.btaddrow0.TabIndex = tabindex;
                lgjournal.Children.Remove(btaddrow0);
                dynamicInputPanel.Children.Add(btaddrow0);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Recomputes the new line when the user changes a spin editor: the editor's Tag holds the
        /// column field name, which changevaluerow0 uses to pick the formula.
        /// </summary>
        private void Spinedit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Values written by changevaluerow0 or affectrow0tospinedit raise this event as
                // well; the guard keeps them from starting another recalculation.
                if (currentcalcrow0) return;
                var mploy = sender as SpinEdit;
                if (mploy == null)
                {
                    return;
                }
                var datafield = mploy.Tag;
                if (datafield != null)
                {
                    datafield = datafield.ToString();
                }

                decimal mvalue = 0;

                if (e.NewValue != null && e.NewValue.ToString() != "")
                {
                    // A value that does not parse leaves mvalue at 0, and 0 is still passed on. An
                    // empty or null value is ignored and leaves Row0 unchanged.
                    bool isvalidecal = decimal.TryParse(e.NewValue.ToString(), out mvalue) ? mvalue > 0 : false;

                    changevaluerow0(datafield.ToString(), mvalue);

                }

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Places the strip on the first layout pass after the grid view has loaded, when the
        /// column widths are known. For an existing document, focus then goes to the strip.
        /// </summary>
        private void Griddet_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                if (this.gridview.IsLoaded)
                {
                    isgridloaded = true;
                }
                // Once istextboxcreate is set, later layout passes skip the placement; widths
                // still follow the columns through the bindings set in initrow0.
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
        /// Lines each strip item up over its grid column by setting Canvas.Left and width from the
        /// column's actual width. Items of hidden columns are collapsed.
        /// </summary>
        private void CreateDynamiclayoutitems()
        {
            try
            {
                // Placement starts 50 units from the left and adds each placed column's
                // ActualWidth. For example, widths of 80, 120 and an action column of 60 put the
                // first item at 50 with width 79, the second at 130 with width 119, and the add
                // button at 250 with width 60.
                double colproperty = 50;
                foreach (GridColumn col in this.griddet.Columns.Where(x => !x.Visible))
                {
                    string lbname = "lb_" + col.FieldName;
                    var xx = MahApps.Metro.Controls.TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, lbname);
                    if (xx != null)
                    {
                        xx.Visibility = Visibility.Collapsed;
                    }
                }
                foreach (GridColumn col in this.griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre").OrderBy(x => x.VisibleIndex))
                {
                    // The "action" column holds the add-row button, which takes the column's full
                    // width at the current position.
                    if (col.FieldName == "action")
                    {

                        double cwidth = col.ActualWidth;
                        this.btaddrow0.Width = cwidth;
                        
                        Canvas.SetLeft(this.btaddrow0, colproperty);
                        colproperty = colproperty + col.ActualWidth;
                    }
                    else
                    {
                        string lbname = "lb_" + col.FieldName;
                        var xx = MahApps.Metro.Controls.TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, lbname);
                        // A visible column with no strip item does not move the position on, so
                        // the items after it shift left by that column's width.
                        if (xx != null)
                        {
                            double cwidth = col.ActualWidth;
                            xx.Margin = new Thickness(0, 0, 0, 0);
                            // One unit less than the column width keeps a gap between neighbouring
                            // items.
                            xx.Width = cwidth-1;
                            xx.MinWidth = cwidth-1;
                            
                            Canvas.SetLeft(xx, colproperty);
                            colproperty = colproperty + col.ActualWidth;
                        }
                    }
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// True when the focused row is the DevExpress new-item row (handle Int32.MinValue + 1); if
        /// the check throws, it returns false.
        /// </summary>
        bool isnewrow()
        {
            try
            {
                return gridview.FocusedRowHandle == System.Int32.MinValue + 1;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// After any row edit ends, focus goes back to the new-line strip with an empty Row0.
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
        /// <summary>
        /// Grid lines cannot be edited once the document state is above 1, or when
        /// modeaffichedetdocument is 1. Any exception here is thrown again, not swallowed.
        /// </summary>
        private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {
            try
            {
                if ((MyDataContext.Entity.etatbontransfertid>1 || mydbinit.modeaffichedetdocument==1))
                {
                    e.Cancel = true;
                }
               
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
           
        }
        /// <summary>
        /// On saved lines, code and reference cannot be edited, so a line's product cannot be
        /// changed in place; on the new-item row they stay editable.
        /// </summary>
        private void gridview_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
                if (((DataViewBase)gridview).FocusedRowHandle != System.Int32.MinValue + 1)
                {
                    if (e.Column.FieldName == "code" || e.Column.FieldName == "reference")
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Recomputes the net amounts of a line from its gross amounts and three discounts applied
        /// one after another. For example, totalht 200 with remise 10 and remise2 5 gives
        /// totalhtnet 200 × 0.9 × 0.95 = 171.
        /// </summary>
        void calculprix(in  Detailvente rr, string colname, decimal colvalue)
        {
            try
            {
                rr.totalhtnet = rr.totalht * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100)) * (1 - (rr.remise3 / 100));

                // totalttc is rebuilt as prixttc × qte unless the user typed totalttc itself, in
                // which case the typed total is kept. For example, prixttc 23.8 and qte 10 give
                // 238, and with the discounts above the net is 238 × 0.855 = 203.49.
                rr.totalttc = (colname != "totalttc") ? rr.prixttc * rr.qte : rr.totalttc;
                rr.totalttcnet = rr.totalttc * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100)) * (1 - (rr.remise3 / 100));

                rr.prixttcnet = rr.prixttc * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100)) * (1 - (rr.remise3 / 100));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Recalculates a saved grid line when one of its amount cells is changed. The typed value
        /// is written into the row, the related prices and totals are rebuilt, and calculprix then
        /// updates the net amounts. Columns without a case here are not checked.
        /// </summary>
        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                bool isnumerique;
                Detailvente line = (Detailvente)e.Row;
                decimal mvalue;
                decimal mnewvalue;
                switch (e.Column.FieldName)
                {
                    case "qte":

                        // IsValid is set from the parse, but the row is updated right after in
                        // either case. A value Convert.ToDecimal cannot read throws, and the catch
                        // then leaves the row as it was.
                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique && mnewvalue > 0;
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.qte = mvalue;
                        line.totalht = line.qte * line.prixht;
                        calculprix(line, e.Column.FieldName, mvalue);
                        break;
                    case "prixht":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique;
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.prixht = mvalue;
                        line.totalht = line.qte * line.prixht;
                        // prixttc is computed as prixht × (1 + (dc + fodec)/100) × (1 + tva/100).
                        // For example, prixht 100, dc 1, fodec 1 and tva 19 give 100 × 1.02 × 1.19
                        // = 121.38.
                        line.prixttc = line.prixht * (1 + (line.dc + line.fodec) / 100) * (1 + line.tva / 100);

                        calculprix(line, e.Column.FieldName, mvalue);

                        break;
                    case "remise":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique && (mnewvalue >= 0 && mnewvalue <= 100);
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.remise = mvalue;

                        calculprix(line, e.Column.FieldName, mvalue);

                        break;
                    case "remise2":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique && (mnewvalue >= 0 && mnewvalue <= 100);
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.remise2 = mvalue;

                        calculprix(line, e.Column.FieldName, mvalue);

                        break;
                    case "remise3":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique && (mnewvalue >= 0 && mnewvalue <= 100);
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.remise3 = mvalue;

                        calculprix(line, e.Column.FieldName, mvalue);

                        break;
                    case "totalht":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique;
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.totalht = mvalue;
                        // The unit price is the total divided by qte, so a qte of 0 throws
                        // DivideByZeroException, which the catch absorbs.
                        line.prixht = line.totalht / line.qte;

                        line.prixttc = line.prixht * (1 + (line.dc + line.fodec) / 100) * (1 + line.tva / 100);

                        calculprix(line, e.Column.FieldName, mvalue);

                        break;

                    case "prixttc":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique;
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.prixttc = mvalue;

                        // The typed TTC unit price is turned into a total and then back into a
                        // unit price; the HT total is recovered by dividing out the tax factor.
                        // For example, 121.38 × 2 = 242.76, then 242.76 / 1.2138 = 200 HT, or 100
                        // per unit.
                        line.totalttc = mvalue * line.qte;

                        line.prixttc = line.totalttc / line.qte;
                        line.totalht = line.totalttc / (((1 + (line.dc + line.fodec) / 100) * (1 + line.tva / 100)));
                        line.prixht = line.totalht / line.qte;

                        calculprix(line, e.Column.FieldName, mvalue);

                        break;

                    case "totalttc":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique;
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.totalttc = mvalue;

                        line.prixttc = line.totalttc / line.qte;

                        line.totalht = line.totalttc / (((1 + (line.dc + line.fodec) / 100) * (1 + line.tva / 100)));
                        line.prixht = line.totalht / line.qte;

                        calculprix(line, e.Column.FieldName, mvalue);

                        break;
                    case "totalttcnet":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique;
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.totalttcnet = mvalue;
                        line.prixttcnet = line.totalttcnet / line.qte;
                        line.totalhtnet = line.totalttcnet / (((1 + (line.dc + line.fodec) / 100) * (1 + line.tva / 100)));

                        // When the typed net TTC is above the gross, the gross is raised to match
                        // and all discounts are cleared; a gross of 0 is handled the same way.
                        // Otherwise only remise is set, with remise2 and remise3 cleared.
                        if (line.totalttc < line.totalttcnet)
                        {
                            line.totalttc = line.totalttcnet;
                            line.prixttc = line.totalttcnet / line.qte;
                            line.remise = 0;
                            line.remise2 = 0;
                            line.remise3 = 0;
                            line.totalht = line.totalttc / (((1 + (line.dc + line.fodec) / 100) * (1 + line.tva / 100)));
                            line.prixht = line.totalht / line.qte;
                        }
                        else if (line.totalttc == 0)
                        {
                            line.remise = 0;
                            line.totalttc = line.totalttcnet;
                            line.prixttc = line.totalttcnet / line.qte;
                            line.remise = 0;
                            line.remise2 = 0;
                            line.remise3 = 0;
                            line.totalht = line.totalttc / (((1 + (line.dc + line.fodec) / 100) * (1 + line.tva / 100)));
                            line.prixht = line.totalht / line.qte;

                        }
                        else
                        {
                            // The discount is worked back from the two totals. For example, a
                            // gross of 200 and a net of 150 give remise (1 - 0.75) × 100 = 25.
                            line.remise = (1 - (line.totalttcnet / line.totalttc)) * 100;
                            line.remise2 = 0;
                            line.remise3 = 0;
                        }

                        break;

                    case "totalhtnet":

                        isnumerique = decimal.TryParse(e.Value.ToString(), out mnewvalue);
                        e.IsValid = isnumerique;
                        mvalue = System.Convert.ToDecimal(e.Value);
                        line.totalhtnet = mvalue;
                        // The net HT typed is taken through the tax factor to get the net TTC, and
                        // the same three cases as totalttcnet are then applied to the HT totals.
                        line.totalttcnet = line.totalhtnet * (1 + (line.dc + line.fodec) / 100) * (1 + line.tva / 100);
                        line.prixttcnet = line.totalttcnet / line.qte;

                        if (line.totalht < line.totalhtnet)
                        {
                            line.totalttc = line.totalttcnet;
                            line.prixttc = line.totalttcnet / line.qte;
                            line.remise = 0;
                            line.remise2 = 0;
                            line.remise3 = 0;
                            line.totalht = line.totalhtnet;
                            line.prixht = line.totalht / line.qte;

                        }
                        else if (line.totalht == 0)
                        {
                            line.totalht = line.totalhtnet;
                            line.prixht = line.totalht / line.qte;

                            line.totalttc = line.totalttcnet;
                            line.prixttc = line.totalttcnet / line.qte;
                            line.remise = 0;
                            line.remise2 = 0;
                            line.remise3 = 0;
                        }
                        else
                        {
                            // For example, totalht 100 and totalhtnet 90 give remise 10, with
                            // remise2 and remise3 reset to 0.
                            line.remise = (1 - (line.totalhtnet / line.totalht)) * 100;
                            line.remise2 = 0;
                            line.remise3 = 0;
                        }


                        break;


                }
            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// Product of the last line added through addrow0; when Showlastprod is on, focucednewrow
        /// preloads it into the next new line.
        /// </summary>
        long? Ancienprodid { get; set; }
        /// <summary>
        /// Resets the pending new line: a fresh Row0 with qte 1, price 0 and an empty description,
        /// and no product selected. It then puts focus on the first usable input. It is called
        /// after nearly every action, so whatever was typed and not yet added is dropped.
        /// </summary>
        void focucednewrow()
        {
            try
            {
                
                // A new Detailvente object replaces the old one each time, so nothing from the
                // previous line is carried over except the product when Showlastprod applies.
                Row0 = new Detailvente();
                Row0.produitid = null;
                Row0.qte = 1;
                Row0.prixht = 0;
                Row0.description = "";
                this.txtdescription.EditValue = "";
                MyDataContext.Myproduitid = null;
                // With Showlastprod, the previous product id is set again and, when there is one,
                // reloaded by code; focus goes to the product lookup.
                if (mydbinit.Showlastprod)
                {
                    MyDataContext.Myproduitid = Ancienprodid;
                    if (Ancienprodid != null)
                    {

                        MyDataContext.setproduitbycode(Ancienprodid.ToString());
                    }
                    lookproduct.Focus();
                }
                else if (lb_reference.Visibility == Visibility.Visible)
                {
                    // Without Showlastprod, focus goes to the reference box if its item is
                    // visible, otherwise to the code box, otherwise to the product lookup.
                    this.txtreference.Focus();
                }
                else if (lb_code.Visibility == Visibility.Visible)
                {
                    this.txtcode.Focus();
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
        /// Saves a grid line once the user leaves it, but only when the focus sits in the "action"
        /// column or in an in-place cell editor. In any other case the edit is dropped. A kept edit
        /// is saved through editrowdet when qte is above 0. The new-line strip is reset on every
        /// path.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            int mmode = 0;
            Detailvente mydata = null;
            try
            {
                try
                {
                    var focusel = Keyboard.FocusedElement;
                    bool igonore = false;
                    var currentcol = gridview.FocusedColumn;
                    // The focused element is matched by its ToString text against the DevExpress
                    // in-place editor type name, which is the text object.ToString returns for
                    // types that do not override it.
                    if ((currentcol != null && currentcol.FieldName == "action") || (focusel != null && focusel.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit"))
                    {
                        igonore = true;
                    }
                    // Leaving the row by any other route cancels the pending changes, resets the
                    // strip and returns; the finally block then resets the strip a second time.
                    if (!igonore)
                    {
                        ((DataViewBase)gridview).CancelRowEdit();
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
                mydata = (Detailvente)e.Row;


                // A line is valid only with a quantity above 0; an invalid line is not saved and
                // the grid keeps it in error.
                e.IsValid = mydata.qte > 0;
                if (e.IsValid)
                {
                    mmode = 2;
                }
                if (mmode > 0 && mmode == 2)
                {
                    MyDataContext.editrowdet(mydata);
                    griddet.RefreshData();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every exit, including the early returns above, so focus always goes back
                // to the new-line strip.
                focucednewrow();
            }

        }
        long? produitid { get; set; }
        /// <summary>
        /// The pending line typed in the strip, created by focucednewrow or
        /// lookproduct_EditValueChanged and filled by changevaluerow0; addrow0 passes it to the
        /// view model.
        /// </summary>
        Detailvente Row0 { get; set; }
        /// <summary>
        /// Picking a product in the lookup starts a fresh Row0, which getproduitbyid fills from the
        /// product. Its reference and code are copied into the text boxes, and its amounts into the
        /// spin editors.
        /// </summary>
        private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                Row0 = new Detailvente();
                if (e.NewValue != null)
                {
                    long modelid;
                    // A value that is not a whole number, or no value, asks getproduitbyid with a
                    // null id.
                    if (long.TryParse(e.NewValue.ToString(), out modelid))
                    {
                        this.MyDataContext.getproduitbyid(modelid, Row0);
                    }
                    else
                    {

                        this.MyDataContext.getproduitbyid(null, Row0);
                    }
                }
                else
                {
                    this.MyDataContext.getproduitbyid(null, Row0);
                }
                // With Row0 null the two text boxes are cleared. Row0 is assigned just above, so
                // this branch only runs if getproduitbyid leaves it null in some way not seen
                // here.
                if (Row0!=null)
                {
                    this.txtreference.EditValue = Row0.reference;
                    this.txtcode.EditValue = Row0.code;
                }
                else
                {
                    this.txtreference.EditValue =  "";
                    this.txtcode.EditValue ="";
                }
                // Pushes the loaded prices and quantity into the spin editors without starting a
                // recalculation.
                affectrow0tospinedit();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        /// <summary>
        /// View-wide shortcuts: Enter moves focus to the next element. Ctrl+P prints and Ctrl+F
        /// searches, both only while editing. F2 searches while editing, F5 saves, F1 creates the
        /// document and F3 prints. Save errors are shown in a message box.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
            try
            {
                // Enter is marked handled after moving focus, so editors and buttons do not also
                // act on it.
                if(e.Key == Key.Enter)
            {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement focusedElement)
                    {
                        focusedElement.MoveFocus(request);
                    }
                    e.Handled = true;
                }
                else if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Ctrl shortcuts act only on a document that is being edited; on a new
                    // document they do nothing, and the key is not marked handled.
                    if (MyDataContext.Isedit)
                    {
                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            MyDataContext.MyPrint("bontransfert");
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
                    // F1, F3 and F5 go through the control's DataContext cast to
                    // bontransfertViewModel. A DataContext of another type makes the cast null,
                    // and the call then throws, which the outer catch absorbs.
                    if (base.DataContext == null) return;
                    try
                    {
                        (base.DataContext as bontransfertViewModel).Save();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message, "Erreur");
                    }
                }
                else if (e.Key == Key.F1)
                {
                    if (base.DataContext == null) return;
                    (base.DataContext as bontransfertViewModel).CreateDocument("bontransfert");
                }
                else if (e.Key == Key.F3)
                {
                    if (base.DataContext == null) return;
                    (base.DataContext as bontransfertViewModel).MyPrint("bontransfert");
                }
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
        /// <summary>
        /// Opens the transaction journal for this document, filtered on the bontransferts and
        /// detbontransferts tables and keyed by the document id.
        /// </summary>
        private void linkjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Journal.journaltransactionbytableView jn = new Journal.journaltransactionbytableView
                    {
                    tablename = "bontransferts",
                      detailname = "detbontransferts",
                    keyid = MyDataContext.Entity.bontransfertid.ToString(),
                    Title = " Journal Transaction BT N° " + MyDataContext.Entity.bontransfertnumero.ToString()


                    };
                jn.ShowDialog();
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Deletes the focused line after three checks: the "deletedocachat" right, a document
        /// state of 1 or below, and a Yes answer to the confirmation. The rights check comes first.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.griddet.CurrentItem != null)
                {
                    Detailvente dv = (Detailvente)this.griddet.CurrentItem;
                    if (!mydbinit.verifdroitbyname("deletedocachat"))
                    {
                        DXMessageBox.Show("Suppression non autorisé");
                        return;
                    }
                    if(MyDataContext.Entity.etatbontransfertid>1)
                    {
                        DXMessageBox.Show("Suppression impossible ");
                        return;
                    }
                    if ((DXMessageBox.Show(Localization.ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No))
                    {
                        return;
                    }
                    // The line is deleted by its id; a line with a null id throws on the cast, and
                    // the exception is swallowed.
                    MyDataContext.deleterowdet((long)dv.id);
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
        /// Moves the focused line one place up: the row handle is used as its index in Listedets,
        /// so this relies on the grid showing rows in list order. Rorder(2) then renumbers the
        /// lines.
        /// </summary>
        private void btuprow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                {
                    return;
                }
                var mydet = griddet.CurrentItem;
                int curr = gridview.FocusedRowHandle;
                if (curr > 0)
                {
                    int newh = 0;
                    newh = curr - 1;
                    // For example, focused handle 3 moves the item from index 3 to 2, and focus
                    // and selection follow it to handle 2. Handle 0, the first line, cannot move
                    // up.
                    MyDataContext.Listedets.MoveTo(curr, curr - 1);
                    MyDataContext.Rorder(2);
                    griddet.UnselectAll();
                    griddet.View.FocusedRowHandle = newh;
                    griddet.SelectItem(newh);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves the focused line one place down, with the same index rule as btuprow_Click.
        /// </summary>
        private void btdownrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                {
                    return;
                }
                var mydet = griddet.CurrentItem;
                int curr = gridview.FocusedRowHandle;
                // The last visible line (handle VisibleRowCount - 1) and negative handles, such as
                // the new-item row, are left in place.
                if (curr >= 0 && curr < griddet.VisibleRowCount-1)
                {
                    int newh = 0;
                    newh = curr + 1;
                    MyDataContext.Listedets.MoveTo(curr, curr + 1);
                    MyDataContext.Rorder(2);
                    griddet.UnselectAll();
                    griddet.View.FocusedRowHandle = newh;
                    griddet.SelectItem(newh);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the column chooser for this view and the Detailvente grid; once it closes,
        /// loadcolumns applies the saved layout again.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              ChoixColonneWindow cc =  new ChoixColonneWindow(nameof(bontransfertwindowView), nameof(Detailvente), griddet);
                cc.Closed += Choixcolonne_Closed;
                cc.ShowDialog();


            }
            catch (Exception)
            {


            }
        }

        private void Choixcolonne_Closed(object sender, EventArgs e)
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
        /// Opens the checking dialog for the document while its state is 2 or below; afterwards
        /// Pbt_Closed refreshes the document and the button states.
        /// </summary>
        private void bpointer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.etatbontransfertid > 2)
                {
                    return;
                }
                    pointagebontransfertView pbt = new pointagebontransfertView(MyDataContext);
                    pbt.Closed += Pbt_Closed;
                    pbt.ShowDialog();
            }
            catch (Exception)
            {



            }
        }
        /// <summary>
        /// Sets the same buttons and column locks as the constructor, after the document state may
        /// have changed. Here only userdroitid 1 gets full access: modeupdatetransfert and
        /// modebontransfert are not checked.
        /// </summary>
        void SetEnableButton()
        {
            try
            {
                if (mydbinit.CurrentUser.userdroitid == 1)
                {
                    this.bsend.IsEnabled = true;

                    this.bconfitmer.IsEnabled = true;

                    this.griddet.Columns["qterecu"].ReadOnly = false;

                    this.griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;

                    this.griddet.Columns["qte"].ReadOnly = false;

                    this.griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;



                    this.griddet.Columns["qteenvoi"].ReadOnly = false;

                    this.griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                }
                else
                {
                    if (MyDataContext.Entity.siteid == mydbinit.mysite.siteid && MyDataContext.Entity.etatbontransfertid.GetValueOrDefault() == 1)
                    {
                        this.bsend.IsEnabled = true;

                        this.bconfitmer.IsEnabled = false;

                        this.griddet.Columns["qterecu"].ReadOnly = true;

                        this.griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    }
                    else if (MyDataContext.Entity.siterecepteurid == mydbinit.mysite.siteid && MyDataContext.Entity.etatbontransfertid.GetValueOrDefault() == 2)
                    {
                        this.bsend.IsEnabled = false;

                        this.bconfitmer.IsEnabled = false;

                        this.griddet.Columns["qte"].ReadOnly = true;

                        this.griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                        this.griddet.Columns["qteenvoi"].ReadOnly = true;

                        this.griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    }
                    else
                    {
                        this.bsend.IsEnabled = false;

                        this.brecep.IsEnabled = false;

                        this.bconfitmer.IsEnabled = false;

                        this.griddet.Columns["qte"].ReadOnly = true;

                        this.griddet.Columns["qte"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                        this.griddet.Columns["qteenvoi"].ReadOnly = true;

                        this.griddet.Columns["qteenvoi"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                        this.griddet.Columns["qterecu"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    }
                }

                }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Refreshes the document, so that its new state reaches SetEnableButton. Unlike most
        /// handlers, exceptions here are thrown again.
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
        /// Confirmation is left entirely to the view model; the button's enabled state is the only
        /// check in this view.
        /// </summary>
        private void bconfitmer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.Confirmer();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Sends only from state 1; in any other state the click does nothing.
        /// </summary>
        private void bsend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.etatbontransfertid.GetValueOrDefault() == 1)
                {
                      MyDataContext.Envoyer();
                    
                }
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Cancelling a send applies only in state 2.
        /// </summary>
        private void bcancelsend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.etatbontransfertid.GetValueOrDefault() == 2)
                {
                    MyDataContext.CancelEnvoie();
                }
            }
            catch (Exception)
            {
             }
        }

        /// <summary>
        /// Cancelling a confirmation applies only in state 3.
        /// </summary>
        private void bcancelvalidation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.etatbontransfertid.GetValueOrDefault() == 3)
                {
                    MyDataContext.CancelConfirmation();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs after a size/colour line editor closes; it refreshes the document and reloads the
        /// detail grid.
        /// </summary>
        private void Me_Closed(object sender, EventArgs e)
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
        /// Double-clicking a saved line opens the size/colour editor for its product. This works
        /// only in size/colour mode, and only for users on the emitting site or with userdroitid 1;
        /// the new-item row is ignored.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gridview.FocusedRowHandle == System.Int32.MinValue + 1) return;//nouvelle ligne
                if (MyDataContext.Entity.siteid == mydbinit.mysite.siteid || mydbinit.CurrentUser.userdroitid==1)
                {
                    if (mydbinit.Istaillecouleur)
                    {

                        if (!isnewrow())
                        {
                            var currentItem = this.griddet.CurrentItem;
                            if (currentItem != null)
                            {
                                Detailvente row = (Detailvente)currentItem;
                                var produit = MyDataContext.LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();
                                // modesaisiedeclinaison 0 opens editmultiple; any other value
                                // opens editmultiple2. Both get the same arguments and reload the
                                // grid when they close.
                                if (mydbinit.modesaisiedeclinaison==0)
                                {
                                    editmultiple wb = new editmultiple(MyDataContext.Entity.bontransfertdate, 9, (long)row.produitid, MyDataContext.Entity.bontransfertid, isachat: true, isadd: false, MyDataContext.Mysiteid,null,MyDataContext.Mysite2id);
                                    wb.Closed += Me_Closed;
                                    mydbinit.Showwindow(wb);

                                }
                                else
                                {
                                    editmultiple2 wb = new editmultiple2(MyDataContext.Entity.bontransfertdate, 9, (long)row.produitid, MyDataContext.Entity.bontransfertid, isachat: true, isadd: false, MyDataContext.Mysiteid,null,MyDataContext.Mysite2id);
                                    wb.Closed += Me_Closed;
                                    mydbinit.Showwindow(wb);

                                }
                                

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prints promotion display labels for the lines shown in the grid, at the discount rate of
        /// a promotion code chosen in a modal dialog.
        /// </summary>
        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal remdup = 0;
                promoshowView mm = new promoshowView(this);
                // The document is refreshed before the dialog opens, so the sites and number read
                // after it are current.
                MyDataContext.myrefresh();
                mm.Closed += Promoshow_Closed;
                try
                {
                    MahApps.Metro.Controls.MetroWindow win = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        mm.Owner = win;
                    }

                }
                catch (Exception)
                {
                }
                mm.ShowDialog();
                // Mycodepromo is set only by Promoshow_Closed on a confirmed choice. If the dialog
                // is cancelled, nothing is printed.
                if (Mycodepromo == null)
                {
                    return;
                }
                string mtitle = "";
                // Mycodepromo is never cleared in this view, so after one confirmed choice,
                // cancelling the dialog on a later click still prints with the previously chosen
                // code.
                remdup = Mycodepromo.remiseduau;
                // Only the rows the grid currently shows are printed, so grid filters narrow the
                // labels.
                List<Detailvente> recdetails = this.griddet.VisibleItems.OfType<Detailvente>().ToList();
                mtitle = "Impression Promo Vitrine Transfert N° " + MyDataContext.Entity.bontransfertnumero.ToString() ;
                var msitertc = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siterecepteurid).FirstOrDefault();
                var fsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siteid).FirstOrDefault();


                barcodeprintctView wndw = new barcodeprintctView(recdetails, mtitle, 9,false, fsite,msitertc, ispromo:true, tauxpromo:remdup);
                wndw.ShowDialog();




            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// Promotion code chosen in the promo dialog; it is set only by Promoshow_Closed and kept
        /// for the life of the view.
        /// </summary>
        codepromo Mycodepromo { get; set; }
        /// <summary>
        /// Keeps the dialog's SelectedProduct only when the dialog closed with DialogResult true.
        /// </summary>
        private void Promoshow_Closed(object sender, EventArgs e)
        {
            try
            {
                promoshowView mm = sender as promoshowView;
                if (mm.DialogResult.GetValueOrDefault())
                {
                    Mycodepromo = mm.SelectedProduct;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Prints the ticket layout through the view model's "bontransfertticket" report.
        /// </summary>
        private void btprint5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("bontransfertticket");
            }
            catch (Exception)
            {
                
                
            }
        }

        /// <summary>
        /// Opens the direct barcode print window for the lines in the grid. It needs a document
        /// being edited, a barcode model name that exists in masterreports, and a barcode printer
        /// name. It returns false with a message when one of these is missing, and true otherwise,
        /// including after a caught exception.
        /// </summary>
        async Task<bool> directprint()
        {
            try
            {
                if (!MyDataContext.Isedit) return false;
                if (!string.IsNullOrEmpty(mydbinit.mybarcodemodele1))
                {
                    var modeletteimpress = MyDataContext.mycontext.masterreports.AsNoTracking().Where(x => x.libelle == mydbinit.mybarcodemodele1).FirstOrDefault();
                    if (modeletteimpress == null)
                    {
                        DXMessageBox.Show("Model Barcode non valide");
                        return false;
                    }
                    string myprintname = mydbinit.mybarcodeprinter;
                    if (string.IsNullOrEmpty(myprintname))
                    {
                        DXMessageBox.Show("Imprimante Barcode non valide");
                        return false;
                    }
                    var prchecked = this.griddet.VisibleItems.OfType<Detailvente>().ToList();
                    // When modeaffichedetdocument is above 0, the lines are reloaded from the
                    // detail view for each distinct product shown, through GetInfocbontransfert,
                    // and sorted by ordre, in place of the grid rows.
                    if (mydbinit.modeaffichedetdocument > 0)
                    {
                        var distprodid = prchecked.Where(x => x.produitid != null).Select(x => x.produitid.Value).Distinct().ToList();
                        prchecked = Detailvente.GetInfocbontransfert(MyDataContext.mycontext.detbontransfertsviews.AsNoTracking().Where(x => x.bontransfertid == this.MyDataContext.Entity.bontransfertid && distprodid.Any(vv => vv == x.produitid)), 0).OrderBy(x => x.ordre).ToList();
                    }
                    this.MyDataContext.myrefresh();
                    var lsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siterecepteurid).FirstOrDefault();
                    var fsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siteid).FirstOrDefault();

                    // The print window opens without blocking, so this method returns while
                    // printing is still in progress.
                    new PrintbarcodedirectView(modeletteimpress, myprintname, prchecked, MyDataContext.Entity.bontransfertnumero, fsite, lsite, MyDataContext.Entity.bontransfertid, 0, 0).Show();
                }
                else
                {
                    DXMessageBox.Show("Model Barcode non valide");
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

     

        /// <summary>
        /// Needs the "printetiquettetransfert" right; without it the click does nothing and shows
        /// no message.
        /// </summary>
        private async void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printetiquettetransfert"))
                {
                    return;
                }
                await directprint();
            }
            catch (Exception)
            {


            }

        }
        /// <summary>
        /// Prints barcodes through mydbinit.printbarcode under the same model, printer and line
        /// rules as directprint, but without a rights check. The message "Model Barcode non valide"
        /// shows when no model name is set.
        /// </summary>
        private async void btprintbarcode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MyDataContext.Isedit)
                {
                    return;
                }
                MyDataContext.myrefresh();

                if (!string.IsNullOrEmpty(mydbinit.mybarcodemodele1))
                {
                    var modeletteiq = MyDataContext.mycontext.masterreports.AsNoTracking();
                    var modeletteimpress = modeletteiq.Where(x => x.libelle == mydbinit.mybarcodemodele1).FirstOrDefault();
                    if (modeletteimpress == null)
                    {
                        DXMessageBox.Show("Model Barcode non valide");
                        return;
                    }
                    string myprintname = mydbinit.mybarcodeprinter;
                    if (string.IsNullOrEmpty(myprintname))
                    {
                        DXMessageBox.Show("Imprimante Barcode non valide");

                        return;
                    }
                    var prchecked = this.griddet.VisibleItems.OfType<Detailvente>().ToList();
                    if (mydbinit.modeaffichedetdocument>0)
                    {
                        var distprodid=prchecked.Where(x=>x.produitid != null).Select(x => x.produitid.Value).Distinct().ToList();
                        prchecked = Detailvente.GetInfocbontransfert(MyDataContext.mycontext.detbontransfertsviews.AsNoTracking().Where(x => x.bontransfertid == this.MyDataContext.Entity.bontransfertid && distprodid.Any(vv=>vv==x.produitid)), 0).OrderBy(x => x.ordre).ToList();
                    }

                    var lsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siterecepteurid).FirstOrDefault();
                    var fsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siteid).FirstOrDefault();

                    // The whole produitctviews view is read into memory and passed to printbarcode
                    // together with the lines.
                    var listecode = MyDataContext.mycontext.produitctviews.AsNoTracking().ToList();

                    await mydbinit.printbarcode(modeletteimpress,
                                                 myprintname,
                                                  prchecked,
                                                    MyDataContext.Entity.bontransfertnumero,
                                                    fsite,
                                                    lsite,
                                                    listecode,
                                                    MyDataContext.Entity.bontransfertid
                                                    );

                    return;

                }

                DXMessageBox.Show("Model Barcode non valide");


            }
            catch (Exception)
            {


            }


        }
        /// <summary>
        /// Opens the sale-label window (mode 3) for the grid's lines with the receiving site. It
        /// needs the "printetiquettetransfert" right and returns quietly when the grid shows no
        /// lines.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printetiquettetransfert"))
                {
                    return;
                }
                var prchecked = this.griddet.VisibleItems.OfType<Detailvente>().ToList();
                if (prchecked == null || !prchecked.Any()) return;
                if (mydbinit.modeaffichedetdocument>0)
                {
                    var distprodid=prchecked.Where(x=>x.produitid!=null).Select(x => x.produitid.Value).Distinct().ToList();
                    prchecked = Detailvente.GetInfocbontransfert(MyDataContext.mycontext.detbontransfertsviews.AsNoTracking().Where(x => x.bontransfertid == this.MyDataContext.Entity.bontransfertid && distprodid.Any(vv => vv == x.produitid)), 0).OrderBy(x => x.ordre).ToList();

                }
                this.MyDataContext.myrefresh();
                   var lsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siterecepteurid).FirstOrDefault();
                   var fsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siteid).FirstOrDefault();

                  // No promotion code or promotion lines are passed in this mode; only the
                  // receiving site id and the lines are.
                  var fenetreetiquette = new barcodesoldeView(null, null, 3, MyDataContext.Entity.siterecepteurid, prchecked);
                fenetreetiquette.Title = "Impresion Etiquette Transfert Solde";
                try
                {
                    MahApps.Metro.Controls.MetroWindow win = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        fenetreetiquette.Owner = win;
                    }

                }
                catch (Exception)
                {

                    
                }
                fenetreetiquette.Show();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Opens the sale display window (mode 4) for the most recent active sale promotion, taken
        /// by latest datedebut, together with its lines that carry at least one discount.
        /// </summary>
        private void btprint42_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printetiquettetransfert"))
                {
                    return;
                }
                // With no active promotion lastcodepromo is null, and building the line query
                // throws when it reads codesoldepromoid; the catch shows the error message.
                codesoldepromo lastcodepromo = this.MyDataContext.mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true).OrderByDescending(x => x.datedebut).FirstOrDefault();

                // The discount filter runs in memory after ToList, keeping lines where any of
                // remise to remise4 is above 0.
                ObservableCollection<vdetcodesoldepromo> vdetcodesoldepromos = new System.Collections.ObjectModel.ObservableCollection<vdetcodesoldepromo>(
                    MyDataContext.mycontext.vdetcodesoldepromos.Where(x => x.codesoldepromoid == lastcodepromo.codesoldepromoid).ToList().Where(x => x.remise > 0 || x.remise2 > 0 || x.remise3 > 0 || x.remise4 > 0)
                    );
                // When the promotion has no discounted lines, nothing is opened.
                if (vdetcodesoldepromos == null || !vdetcodesoldepromos.Any()) return;
                var prchecked = this.griddet.VisibleItems.OfType<Detailvente>().ToList();
                if (mydbinit.modeaffichedetdocument>0)
                {
                    var distprodid=prchecked.Where(x=>x.produitid!=null).Select(x => x.produitid.Value).Distinct().ToList();

                    prchecked = Detailvente.GetInfocbontransfert(MyDataContext.mycontext.detbontransfertsviews.AsNoTracking().Where(x => x.bontransfertid == this.MyDataContext.Entity.bontransfertid && distprodid.Any(vv => vv == x.produitid)), 0).OrderBy(x => x.ordre).ToList();

                }
                this.MyDataContext.myrefresh();
                var lsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siterecepteurid).FirstOrDefault();
                var fsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siteid).FirstOrDefault();

                var fenetreetiquette = new barcodesoldeView(lastcodepromo, vdetcodesoldepromos, 4, MyDataContext.Entity.siterecepteurid, prchecked);
                fenetreetiquette.Title = "Impresion Vitrine Transfert Solde";
                try
                {
                    MahApps.Metro.Controls.MetroWindow win = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        fenetreetiquette.Owner = win;
                    }

                }
                catch (Exception)
                {


                }
                fenetreetiquette.Show();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Cloning is left to the view model; errors are shown in a message box.
        /// </summary>
        private void btcloner_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.Cloner(null);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

            }
        }
        private void btaddrow0_KeyDown(object sender, KeyEventArgs e)
        {
         

        }
        private void btsearch_KeyDown(object sender, KeyEventArgs e)
        {
         
        }

        /// <summary>
        /// Typing a reference selects the product with that code through the view model; an empty
        /// or null reference clears the chosen product.
        /// </summary>
        private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
              
                if (e.NewValue != null)
                {
                    string recep = e.NewValue.ToString();
                    if (!string.IsNullOrEmpty(recep))
                    {
                        MyDataContext.setproduitbycode(recep);
                        
                    }
                    else
                    {
                        MyDataContext.Myproduitid = null;
                    }
                }else
                {
                    MyDataContext.Myproduitid = null;
                }
                
            }
            catch (Exception ex)
            {
                
                
            }

        }

        /// <summary>
        /// Recalculates the pending line after one of its spin editors changes. The same formulas
        /// as gridview_ValidateCell apply, plus a prixttcnet case, and the results are pushed back
        /// into the editors. Unknown field names change nothing but still refresh the editors.
        /// </summary>
        void changevaluerow0(string FieldName, decimal FieldValue)
        {
            try
            {
                if (Row0 == null)
                {
                    return;
                }
                // Set before any field is written, so the editor updates made by
                // affectrow0tospinedit do not come back here through Spinedit_EditValueChanged.
                currentcalcrow0 = true;

                decimal mvalue = FieldValue;

                switch (FieldName)
                {
             
                    case "qte":
                       
                        Row0.qte = mvalue;
                        Row0.totalht = Row0.qte * Row0.prixht;
                        calculprix(Row0, FieldName, mvalue);

                        break;
                    case "prixht":
                      
                        Row0.prixht = mvalue;
                        Row0.totalht = Row0.qte * Row0.prixht;
                        Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);

                        calculprix(Row0, FieldName, mvalue);

                        break;
               
                    case "remise":

                        Row0.remise = mvalue;
                        calculprix(Row0, FieldName, mvalue);

                        break;
                    case "remise2":
                       
                        Row0.remise2 =mvalue;
                        calculprix(Row0, FieldName, mvalue);

                        break;
                    case "remise3":
                     
                        Row0.remise3 = mvalue;
                        calculprix(Row0, FieldName, mvalue);

                        break;
                  
                    case "totalht":

                       
                        Row0.totalht = mvalue;
                        Row0.prixht = Row0.totalht / Row0.qte;

                        Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);

                        calculprix(Row0, FieldName, mvalue);

                        break;

                    case "prixttc":

                      
                        Row0.prixttc = mvalue;

                        Row0.totalttc = mvalue * Row0.qte;

                        Row0.prixttc = Row0.totalttc / Row0.qte;
                        Row0.totalht = Row0.totalttc / (((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100)));
                        Row0.prixht = Row0.totalht / Row0.qte;

                        calculprix(Row0, FieldName, mvalue);

                        break;

                    case "totalttc":

                      
                        Row0.totalttc = mvalue;

                        Row0.prixttc = Row0.totalttc / Row0.qte;

                        Row0.totalht = Row0.totalttc / (((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100)));
                        Row0.prixht = Row0.totalht / Row0.qte;

                        calculprix(Row0, FieldName, mvalue);

                        break;
                    // A net TTC unit price is turned into a net total first. For example, qte 2
                    // and prixttcnet 50 give totalttcnet 100; with a gross totalttc of 125 the
                    // else branch sets remise to (1 - 100/125) × 100 = 20.
                    case "prixttcnet":

                     
                        Row0.prixttcnet = mvalue;

                        Row0.totalttcnet = mvalue * Row0.qte;

                        Row0.totalhtnet = Row0.totalttcnet / (((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100)));

                        // A net above the gross, or a gross of 0, makes the net the new gross with
                        // no discounts, and the HT unit price is recovered through the tax factor.
                        if (Row0.totalttc < Row0.totalttcnet)
                        {
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalttc / (((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100)));
                            Row0.prixht = Row0.totalht / Row0.qte;
                        }
                        else if (Row0.totalttc == 0)
                        {
                            Row0.remise = 0;
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalttc / (((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100)));
                            Row0.prixht = Row0.totalht / Row0.qte;

                        }
                        else
                        {
                            Row0.remise = (1 - (Row0.totalttcnet / Row0.totalttc)) * 100;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                        }
                        break;

                    case "totalttcnet":

                        Row0.totalttcnet = mvalue;
                        Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
                        Row0.totalhtnet = Row0.totalttcnet / (((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100)));

                        if (Row0.totalttc < Row0.totalttcnet)
                        {
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalttc / (((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100)));
                            Row0.prixht = Row0.totalht / Row0.qte;
                        }
                        else if (Row0.totalttc == 0)
                        {
                            Row0.remise = 0;
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalttc / (((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100)));
                            Row0.prixht = Row0.totalht / Row0.qte;

                        }
                        else
                        {
                            Row0.remise = (1 - (Row0.totalttcnet / Row0.totalttc)) * 100;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                        }

                        break;

                    // A net HT total is turned into net TTC through the tax factor. For example,
                    // 100 with dc 1, fodec 1 and tva 19 gives 121.38, which is then divided by
                    // qte.
                    case "totalhtnet":

                       
                        Row0.totalhtnet = mvalue;
                        Row0.totalttcnet = Row0.totalhtnet * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                        Row0.prixttcnet = Row0.totalttcnet / Row0.qte;

                        if (Row0.totalht < Row0.totalhtnet)
                        {
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalhtnet;
                            Row0.prixht = Row0.totalht / Row0.qte;

                        }
                        else if (Row0.totalht == 0)
                        {
                            Row0.totalht = Row0.totalhtnet;
                            Row0.prixht = Row0.totalht / Row0.qte;

                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                        }
                        else
                        {
                            Row0.remise = (1 - (Row0.totalhtnet / Row0.totalht)) * 100;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                        }


                        break;


                }
              
                // Shows the recomputed Row0 in every spin editor; any field of the line may have
                // changed, not only the one typed.
                affectrow0tospinedit();
               
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // affectrow0tospinedit has already cleared the flag; this makes sure it is also
                // cleared when an exception stops the calculation part way.
                currentcalcrow0=false;
            }


        }

        /// <summary>
        /// Writes Row0's current values into each spin editor of the strip, finding the field by
        /// stripping "lb_" from the item's Tag and checking it against the editor's Tag.
        /// </summary>
        void affectrow0tospinedit()
        {

            try
            {
                // Raising the flag keeps each EditValue assignment from starting a recalculation
                // in Spinedit_EditValueChanged.
                currentcalcrow0 = true;
                foreach (LayoutItem li in layoutItems)
                {
                    if (li.Tag != null && li.Tag.ToString().StartsWith("lb_"))
                    {
                        string mfield = li.Tag.ToString().Replace("lb_", "");
                        var mspinedit = li.Content as SpinEdit;
                        if (mspinedit != null && mspinedit.Tag.ToString() == mfield)
                        {
                            // Row0.GetValue is read by field name; with Row0 null this throws on
                            // the first editor, and the remaining editors keep their old values.
                            mspinedit.EditValue = Row0.GetValue(mfield);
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
        /// Down arrow in a spin editor adds the pending line, and F2 opens the product search.
        /// </summary>
        private void Spinedit_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The handler is attached to both PreviewKeyDown and KeyDown; setting Handled in
                // the preview pass keeps the bubbling KeyDown from calling it again.
                if(e.Key==Key.Down)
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
        /// Adds the pending line to the document through addrowdet, after checking that a product
        /// is chosen, that the quantity is above 0 and, when notacceptprixachat0 is set, that the
        /// price is above 0.
        /// </summary>
        private  void addrow0()
        {
            try
            {
                if (Row0 != null)
                {
                    // The product comes from the view model's current selection and not from what
                    // Row0 held, so the last product picked in the lookup or by reference is the
                    // one used.
                    Row0.produitid = MyDataContext.Myproduitid;
                    if (Row0.produitid == null)
                    {
                        DXMessageBox.Show("Veuillez selectionner article");
                        return;
                    }
                    if (Row0.qte <= 0)
                    {
                        DXMessageBox.Show("Qte non Valide");
                        return;
                    }
                    // For example, prixht 0 is refused only while notacceptprixachat0 is true;
                    // otherwise a zero-price line is accepted.
                    if (Row0.prixht <= 0 && mydbinit.notacceptprixachat0)
                    {
                        DXMessageBox.Show("Erreur ,Prix 0");
                        return;
                    }
                    // The product of the accepted line is remembered for Showlastprod.
                    MyDataContext.addrowdet(Row0);
                    Ancienprodid = Row0.produitid;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The strip is reset on every exit, including after a validation message, so
                // values typed for a refused line are cleared too.
                focucednewrow();
            }


        }
        /// <summary>
        /// Clicking the add button in the strip adds the pending line the same way as the Down key.
        /// </summary>
        private  void btaddrow0Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                 addrow0();
            }
            catch (Exception)
            {
                
            }
           
        }
        /// <summary>
        /// Opens the label window with preview (mode 32, Isbarcode on) for the grid's lines, using
        /// the emitting site's id. It needs the "printetiquettetransfert" right and at least one
        /// visible line.
        /// </summary>
        private void btprint32_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("printetiquettetransfert"))
                {
                    return;
                }
                var prchecked = this.griddet.VisibleItems.OfType<Detailvente>().ToList();
                if (prchecked == null || !prchecked.Any()) return;
                if (mydbinit.modeaffichedetdocument>0)
                {
                    var distprodid=prchecked.Where(x=>x.produitid!=null).Select(x => x.produitid.Value).Distinct().ToList();

                    prchecked = Detailvente.GetInfocbontransfert(MyDataContext.mycontext.detbontransfertsviews.AsNoTracking().Where(x => x.bontransfertid == this.MyDataContext.Entity.bontransfertid && distprodid.Any(vv => vv == x.produitid)), 0).OrderBy(x => x.ordre).ToList();

                }
                this.MyDataContext.myrefresh();
                var lsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siterecepteurid).FirstOrDefault();
                var fsite = MyDataContext.mycontext.sites.Where(x => x.siteid == MyDataContext.Entity.siteid).FirstOrDefault();

                // fsite comes from FirstOrDefault; when the emitting site is not found, reading
                // siteid throws and the error is shown in a message box.
                var fenetreetiquette = new barcodesoldeView(null, null, 32, fsite.siteid, prchecked);
                fenetreetiquette.Isbarcode = true;
                fenetreetiquette.Title = "Impresion Etiquette Transfert avec Apérçu";
                try
                {
                    MahApps.Metro.Controls.MetroWindow win = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        fenetreetiquette.Owner = win;
                    }

                }
                catch (Exception)
                {
                }
                fenetreetiquette.Show();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }


        }
    }
}
