/*
 * Builds a row of entry editors above a sales-detail grid and handles that grid's keyboard
 * navigation, product info text and line reordering. When the grid loads, initrow0 creates or
 * reorders one labelled LayoutItem per visible column, each holding a SpinEdit or TextEdit bound
 * to DataRow.<field>, and then moves the add button to the end of the panel. Once the grid view
 * reports loaded, CreateDynamiclayoutitems places those items on a canvas so they line up under
 * the grid columns. Editor keys open search (F2), move focus back (Up) or add a row (Down), and
 * spin edits pass their values to changevaluerow0. Selecting a grid row refreshes two journal text
 * properties, and Rorder rewrites the ordre column of the matching detail table inside one
 * transaction.
 */
using DevExpress.Data;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using Galvalia.Model;
using Galvalia.ViewModels;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace Galvalia.Views;
public partial class framedetvente : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Because the focus call sits in finally, the new-item row is focused even when loading
    /// throws.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            loadusercontrol();
        }
        catch (System.Exception)
        {
        }
        finally
        {
            focucednewrow();
        }
    }
    /// <summary>
    /// Only when this is true does griddet_Loaded move focus to the new row after building the
    /// entry editors.
    /// </summary>
    private bool Isedit { get; set; }
    private void griddet_Loaded(object sender, RoutedEventArgs e)
    {
        try {
            // initrow0 catches its own exceptions, so the finally block runs after it in every
            // case.
            initrow0(); 
        }
        catch (System.Exception) { }
        finally {
            if (Isedit) { focucednewrow(); }
        }
    }
    private void initrow0()
    {
        try
        {
            // Tab indexes start at 3 and grow by one for each newly created tab-stop column. For
            // example, new columns A (tab stop), B (not a tab stop) and C (tab stop) get 3, -1 and
            // 4, and btaddrow0 then gets 5.
            int tabIndexCounter = 3;
            // créer les textbox dynamiquements contenant les champ défini sur la grid 
            foreach (GridColumn Mycol in griddet.Columns.Where(x => x.Visible == true && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")).OrderBy(x => x.VisibleIndex))
            {
                // The key "lb_" + field name is also used to find items in
                // CreateDynamiclayoutitems and focusedprecedentitem.
                string myname = "lb_" + Mycol.FieldName;
                LayoutItem myitem = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, myname);
                // An item that already exists is removed and re-added, so the panel's child order
                // follows the columns' visible order. It keeps its existing editor and does not
                // advance the tab counter.
                if (myitem != null)
                {
                    layoutItems.Add(myitem);
                    dynamicInputPanel.Children.Remove(myitem);
                    dynamicInputPanel.Children.Add(myitem);
                }
                else
                {
                    // Name and Tag both carry the lb_ key so FindChild can locate the item later.
                    // An empty header is replaced by blank label text.
                    LayoutItem myitem2 = new LayoutItem { LabelPosition = LayoutItemLabelPosition.Top, Label = Mycol.Header.ToString() != "" ? Mycol.Header : "   ", Tag = myname, Name = myname, FontWeight = FontWeights.DemiBold, HorizontalContentAlignment = HorizontalAlignment.Center, LabelHorizontalAlignment = HorizontalAlignment.Center };
                    BaseEditSettings Mosettings = Mycol.EditSettings;
                    // Decimal columns, and columns whose EditSettings are SpinEditSettings, get a
                    // SpinEdit; every other column gets a TextEdit. Only spin edits subscribe to
                    // EditValueChanged, so only they pass values to changevaluerow0.
                    if (Mycol.FieldType.Name == "Decimal" || (Mosettings != null && Mosettings is SpinEditSettings))
                    {
                        // The editor is read-only unless AllowEditing is explicitly True, so a
                        // column left at Default is read-only here. Spinning is off, the text is
                        // selected on focus, and validation happens on Enter rather than on every
                        // keystroke.
                        SpinEdit spinedit = new SpinEdit
                        {
                            IsReadOnly = Mycol.AllowEditing != DevExpress.Utils.DefaultBoolean.True,
                            DisplayFormatString = Mycol.ActualEditSettings.DisplayFormat,
                            AllowSpin = false,
                            SelectAllOnMouseUp = true,
                            SelectAllOnGotFocus = true,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            Tag = Mycol.FieldName,
                            Name = "spin_" + Mycol.FieldName,
                            ValidateOnEnterKeyPressed = true,
                            ValidateOnTextInput = false,
                            TabIndex = Mycol.TabStop ? tabIndexCounter : -1
                        };
                        spinedit.EditValueChanged += Spinedit_EditValueChanged;
                        spinedit.KeyDown += Spinedit_KeyDown;
                        spinedit.KeyUp += Spinedit_KeyUp;
                        // Binding Width to the column's ActualWidth makes the editor follow the
                        // column when it is resized.
                        spinedit.SetBinding(SpinEdit.WidthProperty, new Binding("ActualWidth") { Source = Mycol });
                        // The binding has no Source, so the path resolves against the inherited
                        // DataContext. That context must expose a DataRow object with a property
                        // named after the column's field.
                        Binding textBinding = new Binding($"DataRow.{Mycol.FieldName}");
                        spinedit.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, textBinding);
                        myitem2.Content = spinedit;
                        spinedit.TabIndex = Mycol.TabStop ? tabIndexCounter : -1;
                        // An editor that is not a tab stop cannot take focus at all, neither from
                        // the keyboard nor from a click.
                        spinedit.Focusable = Mycol.TabStop;
                    }
                    else
                    {
                        // Follows the same read-only, width and binding rules as the spin editor,
                        // but has only the F2 and Up/Down key handlers.
                        TextEdit textedit = new TextEdit
                        {
                            IsReadOnly = Mycol.AllowEditing != DevExpress.Utils.DefaultBoolean.True,
                            Tag = Mycol.FieldName,
                            Name = "text_" + Mycol.FieldName,
                        };
                        textedit.SetBinding(Control.WidthProperty, new Binding("ActualWidth") { Source = Mycol });
                        Binding textBinding = new Binding($"DataRow.{Mycol.FieldName}");
                        textedit.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, textBinding);
                        textedit.KeyDown += Spinedit_KeyDown;
                        textedit.KeyUp += Spinedit_KeyUp;
                        myitem2.Content = textedit;
                        textedit.TabIndex = Mycol.TabStop ? tabIndexCounter : -1;
                        textedit.Focusable = Mycol.TabStop;
                    }
                    myitem2.TabIndex = -1;
                    // layoutItems receives both reused and newly created items, in visible column
                    // order.
                    layoutItems.Add(myitem2);
                    dynamicInputPanel.Children.Add(myitem2);
                    if (Mycol.TabStop) { tabIndexCounter++; }
                }
            }
            // The add button gets the first tab index after the last editor and is moved out of
            // lgjournal into the entry panel, so it ends the row.
            btaddrow0.TabIndex = tabIndexCounter;
            lgjournal.Children.Remove(btaddrow0);
            dynamicInputPanel.Children.Add(btaddrow0);
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// On Up, focus moves to the previous element. On Down, addrow0 is called.
    /// </summary>
    private void Spinedit_KeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Up)
            {
                if (e.OriginalSource is TextEdit myte)
                {
                    // An editor with TabIndex 0 or less is either not a tab stop or sits at the
                    // start of the order, so Up leaves focus where it is.
                    if (myte.TabIndex <= 0) { return; }
                }
                var ve = new TraversalRequest(FocusNavigationDirection.Previous);
                if (Keyboard.FocusedElement is UIElement focusedElement && focusedElement.MoveFocus(ve)) {
                    e.Handled = true;
                }
                // The key is marked handled whether or not focus actually moved.
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                addrow0();
            }
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// Starting just before the editor's own LayoutItem in dynamicInputPanel.Children, walks
    /// backwards and focuses the content of the first LayoutItem whose TabIndex is zero or more.
    /// For example, if the item is at index 4, indexes 3, 2, 1 and 0 are tried in that order. Only
    /// SpinEdit senders are handled.
    /// </summary>
    private void focusedprecedentitem(object champ)
    {
        try
        {
            if (champ == null) { return; }
            if (champ is SpinEdit)
            {
                SpinEdit txted = champ as SpinEdit;
                var parenttxt = txted.Parent;
                if (txted.TabIndex <= 0)
                {
                    return;
                }
                else
                {
                    // The editor's Tag holds its field name, so prefixing it with lb_ gives the
                    // name of its own item.
                    string MyLeftColHeader = "lb_" + txted.Tag?.ToString();
                    var itemleft = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, MyLeftColHeader);
                    if (itemleft != null)
                    {
                        int indexleft = dynamicInputPanel.Children.IndexOf(itemleft);
                        indexleft = indexleft - 1;
                        if (indexleft >= 0)
                        {
                            bool find = false;
                            // The loop stops at the first match or after index 0. Children that
                            // are not LayoutItems, such as the add button, are passed over.
                            while (!find && indexleft >= 0)
                            {
                                try
                                {
                                    if (dynamicInputPanel.Children[indexleft] is LayoutItem layoutItem && layoutItem.TabIndex>=0)
                                    {
                                        UIElement element = layoutItem.Content;
                                        if (element != null)
                                        {
                                            element.Focus();
                                            find = true;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                indexleft--;
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// F2 from any entry editor opens the product search.
    /// </summary>
    private void Spinedit_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.F2)
            {
                Search();
            }
        }
        catch (System.Exception)
        {
        }
    }
    private void Spinedit_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        try
        {
            // Changes raised while currentcalcrow0 is true are ignored.
            if (currentcalcrow0) { return; }
            SpinEdit myspin = (SpinEdit)sender;
            if (myspin == null) { return; }
            var colname = myspin.Tag;
            colname = colname?.ToString();
            decimal mynewvalue = 0;
            // A null or empty new value is skipped entirely. Text that cannot be parsed under the
            // current culture leaves TryParse at 0, so for example "abc" leads to
            // changevaluerow0(column, 0).
            if (e.NewValue != null && e.NewValue.ToString() != "")
            {
                decimal.TryParse(e.NewValue.ToString(), out mynewvalue);
                changevaluerow0(colname.ToString(), mynewvalue);
            }
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// LayoutUpdated fires often, so two flags ensure the positioning step runs once. isgridloaded
    /// latches true as soon as the view is loaded, and istextboxcreate stops any later repeat.
    /// </summary>
    private void Griddet_LayoutUpdated(object sender, EventArgs e)
    {
        try
        {
            if (gridview.IsLoaded) { isgridloaded = true; }
            if (isgridloaded && !istextboxcreate)
            {
                CreateDynamiclayoutitems();
                istextboxcreate = true;
                focucednewrow();
            }
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// First collapses the items of hidden columns. It then places the visible items left to right
    /// on the canvas, starting at x 50 and advancing by each column's full ActualWidth. For
    /// example, with widths 80 and 120 and a MaxWidth of 100, the items sit at 50 and 130 with
    /// widths 79 and 99, and the next position is 250.
    /// </summary>
    private void CreateDynamiclayoutitems()
    {
        try
        {
            double currentlefdoublet = 50;
            bool isfirst = true;
            // cache les controls non utilisé 
            foreach (GridColumn Mycol in griddet.Columns.Where(x => x.Visible == false))
            {
                string myname = "lb_" + Mycol.FieldName;
                var myitem = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, myname);
                if (myitem != null)
                {
                    // Items are only collapsed here and are never made visible again in this
                    // method.
                    myitem.Visibility = Visibility.Collapsed;
                }
            }
            // maj leur top et le left 
            foreach (GridColumn Mycol in
                     griddet.Columns.Where(x => x.Visible == true && x.FieldName != "ordre").OrderBy(x => x.VisibleIndex))
            {
                // Only the column named exactly "action" positions the add button. Other columns
                // whose names start with action have no lb_ item, so they are skipped without
                // advancing x.
                if (Mycol.FieldName == "action")
                {
                    double Mywidth = Mycol.ActualWidth > Mycol.MaxWidth ? Mycol.MaxWidth : Mycol.ActualWidth;
                    btaddrow0.Width = Mywidth;
                    Canvas.SetLeft(btaddrow0, currentlefdoublet);
                    currentlefdoublet = currentlefdoublet + Mycol.ActualWidth;
                }
                else
                {
                    string myname = "lb_" + Mycol.FieldName;
                    var myitem = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, myname);
                    if (myitem != null)
                    {
                        double Mywidth = Mycol.ActualWidth > Mycol.MaxWidth ? Mycol.MaxWidth : Mycol.ActualWidth;
                        // Only the first placed item gets a left margin of 25.
                        if (isfirst)
                        {
                            isfirst = false;
                            myitem.Margin = new Thickness(25, 0, 0, 0);
                        }
                        else
                        {
                            myitem.Margin = new Thickness(0, 0, 0, 0);
                        }

                        // Each item is one pixel narrower than its column width after that width
                        // is capped at MaxWidth.
                        myitem.Width = Mywidth - 1;
                        myitem.MinWidth = Mywidth - 1;
                        Canvas.SetLeft(myitem, currentlefdoublet);
                        currentlefdoublet = currentlefdoublet + Mycol.ActualWidth;
                    }
                }
            }
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// Returns false if reading the focused handle throws.
    /// </summary>
    private bool isnewrow()
    {
        try
        {
            return gridview.FocusedRowHandle == DevExpress.Xpf.Grid.GridControl.NewItemRowHandle;
        }
        catch (System.Exception)
        {
        }
        return false;
    }
    /// <summary>
    /// After the edit dialog closes, the data is refreshed and the detail grid is reloaded.
    /// </summary>
    private void Me_Closed(object? sender, EventArgs e)
    {
        try
        {
            myrefresh();
            remplirgriddet();
        }
        catch (System.Exception)
        {
        }
    }
    private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // The dialog opens only when Istaillecouleur is on and the focused row is not the
            // new-item row.
            if (mydbinit.Istaillecouleur && !isnewrow())
            {
                var currentRow = griddet.CurrentItem;
                if (currentRow != null)
                {
                    // A current item that is not a Detailvente makes this cast throw, and the
                    // catch below swallows it. myprod may be null when the product is missing from
                    // LookUpproduits.
                    var myrow = (Detailvente)currentRow;
                    var myprod = LookUpproduits.Where(x => x.produitid == myrow.produitid).FirstOrDefault();
                    var Me = new editmultiple(Mydocumentdate, Mytypeid, (long)myrow.produitid, Mydocumentid, false, true, Entity.siteid, null, 0, myprod);
                    Me.Closed += Me_Closed;
                    Me.ShowDialog();
                }
            }
        }
        catch (System.Exception)
        {
        }
    }
    public string Mytxtjournal
    {
        get { return _Mytxtjournal; }
        set
        {
            // PropertyChanged is raised only when the text actually changes.
            if (_Mytxtjournal != value)
            {
                _Mytxtjournal = value;
                RaisePropertyChanged("Mytxtjournal");
            }
        }
    }
    public string Mytxtjournal2
    {
        get { return _Mytxtjournal2; }
        set
        {
            if (_Mytxtjournal2 != value)
            {
                _Mytxtjournal2 = value;
                RaisePropertyChanged("Mytxtjournal2");
            }
        }
    }
    /// <summary>
    /// The first message shows the product name, its HT and TTC sale prices and the last sale to
    /// this client. The second shows the purchase cost, but only when the user has the
    /// showinfoachat right. The finally block always assigns both texts, so an early return or an
    /// error leaves them with whatever was built, often empty.
    /// </summary>
    private void settxtjournal()
    {
        produitsview produit;
        string Mymsg2 = "";
        string Mymsg = "";
        string mylastventedate = "";
        decimal lastprixht = 0;
        try
        {
            bool isdroit = mydbinit.verifdroitbyname("showinfoachat");
            produit = SelectedProduct;
            // When SelectedProduct is null, the product of the grid's current row is used instead.
            // If that product is not found in LookUpproduits, both texts are cleared.
            if (produit == null && griddet.CurrentItem != null)
            {
                var mycurrentrow = griddet.CurrentItem as Detailvente;
                if (mycurrentrow == null) { return; }
                var myprod = LookUpproduits.Where(x => x.produitid == mycurrentrow.produitid).FirstOrDefault();
                if (myprod != null) { produit = myprod; }
                else { return; }
            }
            // Finds this client's newest document for the product with modedocid 2 or 4. When no
            // product and no current row exist, produit is still null here, the query throws, and
            // both texts end up empty.
            var detvent = mycontext.vdetventeachats.Where(x => x.produitid == produit.produitid && x.cltid == Myclientid && (x.modedocid == 2 || x.modedocid == 4)).OrderByDescending(x => x.datedocument).FirstOrDefault();
            if (detvent != null)
            {
                mylastventedate = detvent.datedocument.ToString("dd/MM/yyyy");
                // The unit price is net HT divided by quantity, so 150 over a quantity of 4 gives
                // 37.500. A quantity of 0 or less gives 0, which hides the last-sale part of the
                // message.
                lastprixht = detvent.qte > 0 ? detvent.totalhtnet/detvent.qte : 0;
            }
            string mylastmsg = "";
            if (lastprixht>0 && !string.IsNullOrEmpty(mylastventedate))
            {
                mylastmsg = $"Dernier VenteHT {lastprixht.ToString("0.000")}  Le {mylastventedate}";
            }
            if (isdroit) { Mymsg2 = $"PrixAchHT {produit.prix_revient.ToString("0.000")}"; }
            Mymsg = $"{produit.produitlibelle}   PrixHT {produit.ht_vente.ToString("0.000")} PrixTTC {produit.ttc_vente.ToString("0.000")}  {mylastmsg}";
        }
        catch (System.Exception)
        {
        }
        finally { Mytxtjournal = Mymsg; Mytxtjournal2 = Mymsg2; }
    }
    /// <summary>
    /// Each change of current row rebuilds the product info text.
    /// </summary>
    private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {
        try
        {
            settxtjournal();
        }
        catch (System.Exception)
        {
        }
    }
    private void btcancelClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Both the open row edit and any pending row changes are discarded before the detail
            // rows are reloaded and the new row is focused.
            gridview.CancelRowEdit();
            gridview.CancelRowChanges();
            remplirgriddet();
            focucednewrow();
        }
        catch (System.Exception)
        {
        }
    }
    private void btaddrowClick(object sender, RoutedEventArgs e)
    {
        try
        {
            focucednewrow();
        }
        catch (System.Exception)
        {
        }
    }
    private void btaddrow_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter on the add button acts like a click.
            if (e.Key == Key.Enter) { btaddrowClick(sender, e); }
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// Maps the document type to its detail table and key column, then numbers the rows of
    /// Listedets in descending order. The first item gets Count and the last gets 1; for example,
    /// three items get 3, 2 and 1.
    /// </summary>
    public void Rorder(int Mytypeid)
    {
        try
        {
            if (Listedets.Any() != true) { return; }
            
            string Mytable = "", MyPk = "";
            switch (Mytypeid)
            {
                case 0:
                    Mytable = "detcdeviss";
                    MyPk = "detcdevisid";
                    break;
                case 1:
                    Mytable = "detccs";
                    MyPk = "detccid";
                    break;
                case 2:
                    Mytable = "detcbls";
                    MyPk = "detcblid";
                    break;
                case 3:
                    Mytable = "detcfactures";
                    MyPk = "detcfactureid";
                    break;
                case 5:
                    Mytable = "detcbrs";
                    MyPk = "detcbrid";
                    break;
                case 6:
                    Mytable = "detcavoirs";
                    MyPk = "detcavoirid";
                    break;
                case 4:
                    Mytable = "detctickets";
                    MyPk = "detcticketid";
                    break;
            }
            // A separate context is used for this batch, not the shared mycontext.
            using (var Mycontext = new departmentContext())
            {
                try
                {
                    var myord = Listedets.Count;
                    Mycontext.Database.BeginTransaction();
                    foreach (var myitem in Listedets)
                    {
                        // The values go in as {0}/{1} placeholders, which ExecuteSqlRaw turns into
                        // parameters. The table and key names come only from the switch above.
                        Mycontext.Database.ExecuteSqlRaw("update " + Mytable + " set ordre={0} where " + MyPk + "={1} ", myord, myitem.id);
                        myord--;
                    }
                    Mycontext.Database.CommitTransaction();
                }
                catch (Exception exception)
                {
                    // A failed update rolls back every row, and the grid is still reloaded
                    // afterwards.
                    Mycontext.Database.RollbackTransaction();
                }
            }
            remplirgriddet();
        }
        catch (Exception ex)
        {
            // Only errors raised outside the transaction block reach the user in a message box.
            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
