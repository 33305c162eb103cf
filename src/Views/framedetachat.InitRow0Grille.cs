/*
 * Builds and drives a row of input editors shown above the detail grid, one per visible grid
 * column, and handles the grid's keyboard, selection, journal text and row-reorder actions.
 * initrow0 creates or reuses a LayoutItem named "lb_" plus the column's field name for each
 * column. CreateDynamiclayoutitems later finds those items by the same name and places them
 * horizontally to match column widths; Griddet_LayoutUpdated runs it only once, guarded by
 * isgridloaded and istextboxcreate. Editor values reach changevaluerow0 through
 * Spinedit_EditValueChanged unless currentcalcrow0 is set. Moving a row up saves the new order
 * through Rorder, which rewrites the ordre column in one transaction and then reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using MahApps.Metro.Controls;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using BaseEdit = DevExpress.Xpf.Editors.BaseEdit;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetachat.xam
    /// </summary>
   
    public partial class framedetachat : UserControl, INotifyPropertyChanged
    {

        #region initialize
        /// <summary>
        /// Walks the visible columns in VisibleIndex order and gives each one a labelled editor in
        /// dynamicInputPanel. An existing item is only moved to the end of the panel, while a
        /// missing one is built new. Decimal or spin-configured columns get a SpinEdit, and every
        /// other column gets a TextEdit. Every item also goes into layoutItems. Tab indexes are
        /// handed out only to new, tab-stop editors. For example, new columns with TabStop true,
        /// false, true get 3, -1 and 4, and the add button then gets 5.
        /// </summary>
        private void initrow0()
        {
            try
            {
               
                // Numbering starts at 3. tb always holds the next free tab index, and the add
                // button receives its final value.
                int tb = 3;
                // The ordre column and any column whose field starts with "action" get no editor.
                // A column named exactly "action" is only used in CreateDynamiclayoutitems, to
                // place btaddrow0.
                foreach (var column in griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")).OrderBy(x=>x.VisibleIndex))
                {
               
#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                    var textboxName = "lb_" + column.FieldName;
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.



#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                    // FindChild matches by element Name, which is why new items below get Name set
                    // to the same "lb_" string.
                    LayoutItem lb = dynamicInputPanel.FindChild<LayoutItem>(textboxName);
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                    if (lb != null)
                        {
                        layoutItems.Add(lb);
                        
                        // Removing and re-adding moves the reused item to the last child position.
                        // As a result, panel child order follows column order, and the backward
                        // search in focusedprecedentitem walks that order. Reused items keep their
                        // earlier tab indexes and do not advance tb.
                        dynamicInputPanel.Children.Remove(lb);
                        dynamicInputPanel.Children.Add(lb);
                      
                    }
                    else
                    {
                        var newlb = new LayoutItem()
                     {
                         LabelPosition = DevExpress.Xpf.LayoutControl.LayoutItemLabelPosition.Top,
                         
                         Label = column.Header.ToString() != "" ? column.Header : "   ",


                         Tag = textboxName,
                         Name = textboxName,
                         FontWeight = FontWeights.DemiBold,
                         HorizontalContentAlignment = HorizontalAlignment.Center,
                         LabelHorizontalAlignment = HorizontalAlignment.Center

                     };


                        var mb = column.EditSettings;

                        // FieldType.Name is "Decimal" only for a non-nullable decimal; a decimal?
                        // column reports "Nullable`1". Such a column gets a SpinEdit only when its
                        // EditSettings is a SpinEditSettings.
                        if (column.FieldType.Name == "Decimal" || (mb != null && mb is SpinEditSettings))

                        {

                            var sp = new SpinEdit()
                            {
                                IsReadOnly = column.AllowEditing != DevExpress.Utils.DefaultBoolean.True,
                                DisplayFormatString = column.ActualEditSettings.DisplayFormat,
                                AllowSpin = false,
                                SelectAllOnMouseUp=true,
                                SelectAllOnGotFocus = true,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                Tag = column.FieldName,
                                Name = "spin" + "_" + column.FieldName,
                                ValidateOnEnterKeyPressed = true,
                                ValidateOnTextInput = false,
                                TabIndex = column.TabStop ? tb : -1,

                            };

                            // Only SpinEdits get the value-changed handler, so values typed into a
                            // TextEdit never reach changevaluerow0 through this path.
                            sp.EditValueChanged += Spinedit_EditValueChanged;
                            sp.KeyDown += Spinedit_KeyDown;
                            sp.KeyUp += Spinedit_KeyUp;
#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                            // The width is bound to the grid column itself, so the editor tracks
                            // the column's current ActualWidth.
                            sp.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = column });
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.


                            // The binding has no Source, so "DataRow.<field>" resolves against the
                            // DataContext the editor inherits from the panel.
                            var b = new Binding("DataRow." + column.FieldName);

#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                            sp.SetBinding(TextEditBase.TextProperty, b);
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.

                            newlb.Content = sp;
                        
                            // Columns without TabStop get index -1 and are made non-focusable, so
                            // keyboard navigation skips them.
                            sp.TabIndex = column.TabStop ? tb : -1;
                            sp.Focusable = column.TabStop;


                        }
                        else
                        {
                            // A plain TextEdit shares the key handlers, but its changes are not
                            // routed through the value-changed logic.
                            var sp = new TextEdit()
                            {
                                IsReadOnly = column.AllowEditing != DevExpress.Utils.DefaultBoolean.True,
                                Tag = column.FieldName,
                                Name = "text" + "_" + column.FieldName,

                            };

#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                            sp.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = column });
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.


                            var b = new Binding("DataRow." + column.FieldName);

#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                            sp.SetBinding(TextEditBase.TextProperty, b);
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.
                            sp.KeyDown += Spinedit_KeyDown;
                            sp.KeyUp += Spinedit_KeyUp;
                            newlb.Content = sp;
                            sp.TabIndex = column.TabStop ? tb : -1;
                            sp.Focusable = column.TabStop;
                        }
                        // The wrapper item gets -1, and the numbered index is carried by the
                        // editor inside it.
                        newlb.TabIndex = -1;
                        layoutItems.Add(newlb);
                        

                        dynamicInputPanel.Children.Add(newlb);

                        // Only tab-stop columns use up a number, which keeps the tab sequence
                        // without gaps.
                        if (column.TabStop)
                        {
                            tb++;
                        }

                    }

                    




                }
                // The add button takes the index after the last editor. A WPF element can have
                // only one parent, so it is taken out of lgjournal before being added to the input
                // panel after the editors.
                btaddrow0.TabIndex = tb;
                lgjournal.Children.Remove(btaddrow0);
                dynamicInputPanel.Children.Add(btaddrow0);

            }
            catch (Exception ex)
            {


            }

        }

        /// <summary>
        /// Up moves keyboard focus to the previous element in tab order. The move is skipped when
        /// the source editor's TabIndex is 0 or less, meaning the first field or a non-tab-stop
        /// field. Down calls addrow0.
        /// </summary>
        private void Spinedit_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Up)
                {
                    // Qunad il n'y a pas de focuse à la suite
                    if (e.OriginalSource is TextEdit)

                    {
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                        // SpinEdit derives from TextEdit, so this check covers both editor kinds.
                        // When the original source is some other element, the guard is skipped and
                        // focus is moved anyway.
                        if ((e.OriginalSource as TextEdit).TabIndex <= 0)
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                        {
                        return;
                        }

                    }
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.
                    if (keyboardFocus != null)
                    {
                        if (keyboardFocus.MoveFocus(tRequest))
                        {
                            e.Handled = true;
                        }
                    }
                    // The key is marked handled whether or not MoveFocus succeeded.
                    e.Handled = true;

                }
                else if (e.Key == Key.Down)
                {
                    addrow0();

                }
            }

            catch (Exception ex)
            {

            }

        }


        /// <summary>
        /// For a SpinEdit, locates its LayoutItem by "lb_" plus its Tag. It then steps backwards
        /// through the panel children and focuses the content of the first LayoutItem with a
        /// non-negative TabIndex. Any other argument type does nothing. Example: with children
        /// lb_a, lb_b, lb_c and champ inside lb_c, the search starts at index 1. If lb_b has
        /// TabIndex -1, the search moves on to lb_a at index 0.
        /// </summary>
        private void focusedprecedentitem(object champ)
        {


            try
            {
                if (champ == null)
                {
                    return;
                }

                if (champ is SpinEdit)
                {
                    var txted = champ as SpinEdit;
                    var pare = txted.Parent;
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                    // An editor at tab index 0 or below is treated as having no predecessor.
                    if (txted.TabIndex <= 0)
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                    {
                        return;
                    }

#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                    DevExpress.Xpf.LayoutControl.LayoutItem lb = dynamicInputPanel.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>("lb_" + txted.Tag?.ToString());
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                    if (lb != null)
                    {
                        var currentIndex = dynamicInputPanel.Children.IndexOf(lb);
                        currentIndex--;

                        if (currentIndex >= 0)
                        {

                            var x = false;
                            while (!x && currentIndex >= 0)
                            {
                                try
                                {
                                    // Children that are not LayoutItems, such as btaddrow0, cast
                                    // to null and are skipped.
                                    var layoutItem = dynamicInputPanel.Children[currentIndex] as LayoutItem;

                                    if (layoutItem != null && layoutItem.TabIndex >= 0)
                                    {
                                        var uiele = layoutItem.Content;
                                        if (uiele != null)
                                        {
                                            uiele.Focus();
                                            // The search stops after the first Focus call,
                                            // whatever that call returns.
                                            x = true;
                                        }
                                    }
                                }
                                catch (Exception)
                                {


                                }

                                // Runs after each check, so the loop ends once the index passes 0
                                // without a match.
                                currentIndex--;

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
        /// F2 in any generated editor, spin or text, starts Search.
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
            catch (Exception ex)
            {
            }

        }




        /// <summary>
        /// Forwards a SpinEdit's new value, together with the field name kept in its Tag, to
        /// changevaluerow0.
        /// </summary>
        private void Spinedit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // While currentcalcrow0 is set, every change is ignored, so values written into
                // the editors during that time do not start another changevaluerow0 call.
                if (currentcalcrow0)
                {
                    return;

                }
                SpinEdit? myspinedit = sender as SpinEdit;
                if (myspinedit == null)
                {
                    return;
                }

#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                var myvalue = myspinedit.Tag;
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                if (myvalue != null)
                {
                    myvalue = myvalue.ToString();
                }
#pragma warning disable CS8625 // Impossible de convertir un littéral de référence Null en type référence non-Null.
                decimal myqte = 0;
#pragma warning restore CS8625 // Impossible de convertir un littéral de référence Null en type référence non-Null.



                // A null or empty new value sends nothing. Text that fails decimal.TryParse still
                // calls changevaluerow0 with 0. Parsing follows the current culture, so whether
                // "12.5" or "12,5" becomes 12.5 depends on it.
                if (e.NewValue != null && e.NewValue.ToString() != "")
                {
                    if (decimal.TryParse(e.NewValue.ToString(), out myqte))
                    {

                    }
                    
                    
                    
                    
                    
                    changevaluerow0(myvalue.ToString(), myqte);



                }
            }
            catch (Exception ex)
            {
            }

        }


        #endregion
        /// <summary>
        /// LayoutUpdated fires on every layout pass. isgridloaded latches once the view reports
        /// loaded, and istextboxcreate makes positioning and new-row focus happen a single time.
        /// Later layout passes, including column resizes, do not reposition the items.
        /// </summary>
        private void Griddet_LayoutUpdated(object sender, EventArgs e)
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

                    focucednewrow();



                }

            }
            catch (Exception ex)
            {


            }
        }


        /// <summary>
        /// Collapses the items of hidden columns, then lays out the visible ones from x = 50. Each
        /// item's width is its column's ActualWidth capped at MaxWidth, minus 1, and the next
        /// position advances by the uncapped ActualWidth, so items follow the grid's column edges.
        /// Example: widths 100 and 80 put items at 50 (width 99) and 150 (width 79). An "action"
        /// column with ActualWidth 60 and MaxWidth 50 then places the button at 230 with width 50.
        /// </summary>
        private void CreateDynamiclayoutitems()
        {
            try
            {
                var widthtotal = 50.0;
                var first = true;
                foreach (var column in griddet.Columns.Where(x => !x.Visible))
                {
#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                    var textboxName = "lb_" + column.FieldName;
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.

#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                    DevExpress.Xpf.LayoutControl.LayoutItem ly = dynamicInputPanel.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(textboxName);
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                    if (ly != null)
                    {
                        ly.Visibility = Visibility.Collapsed;
                    



                    }

                }

                // Unlike initrow0, this query keeps the "action" column, because that column's
                // slot gives the button its position.
                foreach (var column in griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre").OrderBy(x => x.VisibleIndex))
                {
                    if (column.FieldName == "action")
                    {
                        var mywidth = column.ActualWidth > column.MaxWidth ? column.MaxWidth : column.ActualWidth;
                        btaddrow0.Width = mywidth;
                        Canvas.SetLeft(btaddrow0, widthtotal);

                        widthtotal += column.ActualWidth;
                    }
                    else
                    {


#pragma warning disable CS8604 // Existence possible d'un argument de référence null.
                        var textboxName = "lb_" + column.FieldName;
#pragma warning restore CS8604 // Existence possible d'un argument de référence null.

#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                        DevExpress.Xpf.LayoutControl.LayoutItem ly = dynamicInputPanel.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(textboxName);
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                        if (ly != null)
                        {

                            var mywidth = column.ActualWidth > column.MaxWidth ? column.MaxWidth : column.ActualWidth;
                            if (first)
                            {
                                first = false;
                                // Only the first positioned item gets a 25-unit left margin; all
                                // others get none.
                                ly.Margin = new Thickness(25, 0, 0, 0);
                            }
                            else
                            {
                                ly.Margin = new Thickness(0, 0, 0, 0);
                            }

                            ly.Width = mywidth - 1;
                            ly.MinWidth = mywidth - 1;
                            Canvas.SetLeft(ly, widthtotal);

                            // A visible column with no matching item adds nothing to widthtotal,
                            // so the items after it shift left by that column's width.
                            widthtotal += column.ActualWidth ;
                        }
                    }



                }
            }
            catch (Exception ex)
            { }


        }

        private bool isnewrow()
        {
            try
            {
                // The grid's new-item row has its own fixed handle, so a match means the focus is
                // on the row for entering new lines. Any exception reads as false.
                return gridview.FocusedRowHandle == DataControlBase.NewItemRowHandle;

            }
            catch (Exception ex)
            {


            }

            return false;
        }

        /// <summary>
        /// Runs when the edit popup closes and reloads data so the grid reflects what the popup
        /// changed.
        /// </summary>
        private void Me_Closed(object? sender, EventArgs e)
        {
            try
            {
                myrefresh();



                remplirgriddet();


            }
            catch (Exception ex)
            {
            }
        }

        #region grid


        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Double-click editing works only when Istaillecouleur is set, and never on the
                // new-item row.
                if (mydbinit.Istaillecouleur)
                {
                    if (isnewrow())
                    {
                        return;
                    }
                    if (griddet.CurrentItem != null)
                    {
#pragma warning disable CS8629 // Un type valeur nullable peut être null.
                        // A current item of another type, or a null produitid at .Value below,
                        // throws and the catch drops the double-click.
                        Detailvente row = (Detailvente)griddet.CurrentItem;
#pragma warning restore CS8629 // Un type valeur nullable peut être null.


#pragma warning disable CS8629 // Un type valeur nullable peut être null.
                        var currentprod = LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();
#pragma warning restore CS8629 // Un type valeur nullable peut être null.

                        // The popup is modal. Its Closed handler reloads the grid after ShowDialog
                        // returns control.
                        var mypopup = new editmultiple(Mydocumentdate, Mytypeid, row.produitid.Value, Mydocumentid, Mytypeid != 7, true, Entity.siteid, null, 0, currentprod);
                        mypopup.Closed += Me_Closed;
                        mypopup.ShowDialog();


                    }
                }
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the text actually differs, compared by string value.
        /// </summary>
        public string Mytxtjournal
        {
            get { return _Mytxtjournal; }
            set
            {
                if (_Mytxtjournal != value)
                {
                    _Mytxtjournal = value;
                    RaisePropertyChanged(nameof(Mytxtjournal));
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
                    RaisePropertyChanged(nameof(Mytxtjournal2));
                }
            }
        }

        /// <summary>
        /// Builds the two journal lines for the product from SelectedProduct or, failing that, from
        /// the current grid row. It looks up this client's most recent line for that product with
        /// modedocid 2 or 4. Every early return still passes through finally, which then clears
        /// both texts to empty strings.
        /// </summary>
        private void settxtjournal()
        {
            var myvente = "";
            var mydernierachat = "";
            var mydernieredateachat = "";
            decimal dernierprixht = 0;
            try
            {
                var showinfoachat = mydbinit.verifdroitbyname("showinfoachat");
                var currentprod = SelectedProduct;

                if (currentprod == null)
                {
                    if (griddet.CurrentItem != null)
                    {
#pragma warning disable CS8600 // Conversion de littéral null ou de possible valeur null en type non-nullable.
                        Detailvente row = griddet.CurrentItem as Detailvente;
#pragma warning restore CS8600 // Conversion de littéral null ou de possible valeur null en type non-nullable.
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                        var currentprodx = LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                        if (currentprodx != null)
                        {
                            currentprod = currentprodx;
                        }
                        else
                        {
                            return;
                        }

                    }
                    else
                    {
                        return;
                    }


                }

                // Sorting by datedocument descending and taking the first row gives the latest
                // matching line. No match leaves the date and price empty, so that part is
                // omitted.
                var currentdix = mycontext.vdetventeachats.Where(x => x.produitid == currentprod.produitid && x.cltid == Myclientid && (x.modedocid == 2 || x.modedocid == 4)).OrderByDescending(x => x.datedocument).FirstOrDefault();
                if (currentdix != null)
                {
                    mydernieredateachat = currentdix.datedocument.ToString("dd/MM/yyyy");
                    // The unit price is net total divided by quantity. For example, qte 4 and
                    // totalhtnet 50 give 12.5, shown as 12.500. A quantity of zero or less gives 0
                    // and hides the segment.
                    dernierprixht = currentdix.qte > 0 ? currentdix.totalhtnet / currentdix.qte : 0;

                }
                var infodernierevente = "";
                if (dernierprixht > 0 && !string.IsNullOrEmpty(mydernieredateachat))
                {
                    infodernierevente = String.Format("Dernier VenteHT {0}  Le {1}", dernierprixht.ToString("0.000"), mydernieredateachat);
                }

                // The purchase-price line is filled only when the user holds the showinfoachat
                // right; otherwise Mytxtjournal2 ends up empty.
                if (showinfoachat)
                {
                    myvente = String.Format("PrixAchHT {0}", currentprod.prix_revient.ToString("0.000"));
                }

                mydernierachat = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", currentprod.produitlibelle, currentprod.ht_vente.ToString("0.000"), currentprod.ttc_vente.ToString("0.000"), infodernierevente);




            }
            catch (Exception ex)
            {


            }

            finally
            {
                // Assigning in finally means both properties are set on every path, including
                // exceptions, using whatever had been built by then.
                Mytxtjournal = mydernierachat;
                Mytxtjournal2 = myvente;
            }
        }

        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                settxtjournal();
            }
            catch (Exception ex)
            {


            }
        }

        private void btcancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Edits are cancelled first, then the grid is reloaded and focus goes back to the
                // new-item row.
                gridview.CancelRowEdit();
                gridview.CancelRowChanges();
                remplirgriddet();
                focucednewrow();

            }
            catch (Exception ex)
            {


            }
        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                focucednewrow();
            }
            catch (Exception ex)
            {


            }
        }




        /// <summary>
        /// Enter on the add button behaves exactly like a click.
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
        /// Saves the current order of Listedets into the ordre column of the table chosen by
        /// Mytypeid. Numbers are written in descending order: with three rows, the first gets 3,
        /// the second 2 and the last 1. The parameter hides the member of the same name inside this
        /// method. Errors during the updates roll back all of them and the grid is reloaded anyway.
        /// Errors outside the transaction show a message box.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                if (Listedets.Any())
                {
                    var mytable = "";
                    var myid = "";

                    // Only type ids 0 to 8 map to a table. For any other id both names stay empty
                    // and the update statement cannot run, which ends in the rollback.
                    switch (Mytypeid)
                    {
                        case 0:
                            mytable = "detcdeviss";
                            myid = "detcdevisid";
                            break;
                        case 1:
                            mytable = "detccs";
                            myid = "detccid";
                            break;
                        case 2:
                        case 7:
                            mytable = "detbonsorties";
                            myid = "detbonsortieid";
                            break;
                        case 8:
                            mytable = "detbonentrees";
                            myid = "detbonentreeid";
                            break;
                        case 3:
                            mytable = "detcfactures";
                            myid = "detcfactureid";
                            break;
                        case 5:
                            mytable = "detcbrs";
                            myid = "detcbrid";
                            break;
                        case 6:
                            mytable = "detcavoirs";
                            myid = "detcavoirid";
                            break;
                        case 4:
                            mytable = "detctickets";
                            myid = "detcticketid";

                            break;
                    }

                    using (var bigcontext = new departmentContext())
                    {
                        try
                        {


                            bigcontext.Database.BeginTransaction();
                            var maxrows = Listedets.Count;
                            foreach (var detevente in Listedets)
                            {
                                // Table and key column names are joined into the SQL text. The
                                // order number and id are passed as {0} and {1}, which
                                // ExecuteSqlRaw turns into command parameters.
                                bigcontext.Database.ExecuteSqlRaw("update " + mytable + " set ordre={0} where " + myid + "={1} ", maxrows, detevente.id);
                                maxrows--;
                            }
                            bigcontext.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            bigcontext.Database.RollbackTransaction();
                        }
                    }
                    remplirgriddet();
                }


            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btuprow_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                
                if (griddet.CurrentItem == null)
                {
                    return;
                };
                var currentrow = griddet.CurrentItem;
                int currentrowhandle = gridview.FocusedRowHandle;
                // A handle of 0 is the first row, and the new-item row has a negative handle, so
                // neither can move up.
                if (currentrowhandle <= 0)
                {
                    return;
                }

                var newidx = currentrowhandle - 1;

                // The row handle is used directly as the index into Listedets, so this relies on
                // grid rows being in the same order as the list. Example: handle 2 moves to 1, and
                // after saving, row 1 is focused and selected.
                Listedets.Move(currentrowhandle, currentrowhandle - 1);

                // The move is saved with the Mytypeid the screen was opened with.
                Rorder(Mytypeid);
                // Focus and selection are restored after Rorder has reloaded the grid.
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newidx;
                griddet.SelectItem(newidx);


            }
            catch (Exception ex)
            {


            }



        }






        #endregion
    }
}
