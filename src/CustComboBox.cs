/*
 * A ComboBox whose drop-down shows a DataGrid of the items, with a search box above it that
 * filters the rows. OnApplyTemplate finds the template parts, copies the Columns collection into
 * the grid and wires every handler once. Each edit in the search box restarts a 200 ms timer; when
 * it fires, RecalcDisplaySource swaps the grid's source for a CollectionViewSource view that runs
 * yourFilter on each item. While the list is open, arrow and page keys move the view's current
 * item and any other key sends focus back to the search box. Closing the list copies the grid
 * selection into the ComboBox, clears the search and can move focus to a following control under
 * UIParent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;





namespace Galvalia
{ // For Search panel control.
    /// <summary>
    /// ContentProperty makes DataGridTextColumn children written inside the control in XAML go into
    /// Columns, which OnApplyTemplate later copies into the popup grid.
    /// </summary>
    [DefaultProperty("Columns")]
    [ContentProperty("Columns")]
    public class CustComboBox : ComboBox
    {
        /// <summary>
        /// Stopped by RecalcDisplaySource and _timer_Tick, and given no interval or Tick handler
        /// here.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        // For popup datagrid
        const string partPopupDataGrid = "PART_PopupDataGrid";
        const string partbtnClearTextBox = "PART_btnClearTextBox";
        const string partSearchControl = "PART_SearchControl";
        const string parttextboccmd = "PART_EditableTextBox";
        const string partpopup = "PART_Popup";
        const string partthumb1 = "PART_Thumb1";
        const string partthumb2 = "PART_Thumb2";
        const string partthumb3 = "PART_Thumb3";

        // Variables
        ObservableCollection<DataGridTextColumn> columns;
        DataGrid popupDataGrid;
        Button btnclear;
        TextBox txt_search;
        Popup myPopup;
        TextBox mytextBoxcmd;
        Thumb mythumb1, mythumb2, mythumb3;
        public static readonly DependencyProperty TableNameProperty;
        public static readonly DependencyProperty UIParentProperty;
        public static readonly DependencyProperty DropDownHeightProperty;
        public static readonly DependencyProperty MinDropDownHeightProperty;
        public static readonly DependencyProperty MinDropDownWidthProperty;
        public static readonly DependencyProperty HeightDataGridProperty;


        /// <summary>
        /// Becomes true once a CollectionViewSource is created, so later recalculations reuse that
        /// one view instead of wrapping the already filtered view again.
        /// </summary>
        bool isfirst = false;
        ICollectionView DisplaySource = null;
        /// <summary>
        /// One space: the search text is split on it into separate terms, and every term must match
        /// for a row to be shown.
        /// </summary>
        private const string Separateur = " ";

        /// <summary>
        /// Registers the dependency properties with null defaults and overrides the default style
        /// key, so WPF looks up the theme style keyed to CustComboBox, which must supply the PART_
        /// elements.
        /// </summary>
        static CustComboBox()
        {
            TableNameProperty = DependencyProperty.Register("TableName", typeof(string),
                typeof(CustComboBox), new PropertyMetadata(null));
            UIParentProperty = DependencyProperty.Register("UIParent", typeof(UIElement),
               typeof(CustComboBox), new PropertyMetadata(null));
            DropDownHeightProperty = DependencyProperty.Register("DropDownHeight", typeof(object),
                typeof(CustComboBox), new PropertyMetadata(null));
            MinDropDownHeightProperty = DependencyProperty.Register("MinDropDownHeight", typeof(object),
                typeof(CustComboBox), new PropertyMetadata(null));
            MinDropDownWidthProperty = DependencyProperty.Register("MinDropDownWidth", typeof(object),
                typeof(CustComboBox), new PropertyMetadata(null));
            HeightDataGridProperty = DependencyProperty.Register("HeightDataGrid", typeof(object),
                typeof(CustComboBox), new PropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustComboBox), new FrameworkPropertyMetadata(typeof(CustComboBox)));
        }
        public string TableName
        {
            get { return (string)GetValue(TableNameProperty); }
            set { SetValue(TableNameProperty, value); }
        }
        public UIElement UIParent
        {
            get { return (UIElement)GetValue(UIParentProperty); }
            set { SetValue(UIParentProperty, value); }
        }

        /// <summary>
        /// The setter also copies the value to the base MaxDropDownHeight and sets HeightDataGrid
        /// to the value minus 80, leaving room for the search row: 400 gives a grid of 320. A value
        /// that is not a double makes the cast throw, and that exception is swallowed.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.TypeConverter(typeof(System.Windows.LengthConverter))]
        public object DropDownHeight
        {
            get { return (double)GetValue(DropDownHeightProperty); }
            set
            {
                try
                {
                    SetValue(DropDownHeightProperty, value);
                    SetValue(MaxDropDownHeightProperty, value);
                    if ((double)value > 0)
                        SetValue(HeightDataGridProperty, (double)value - 80);
                }
                catch (Exception) { }
            }

        }



        /// <summary>
        /// Stores the value only; any exception from SetValue is swallowed.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.TypeConverter(typeof(System.Windows.LengthConverter))]
        public object MinDropDownHeight
        {
            get { return (double)GetValue(MinDropDownHeightProperty); }
            set
            {
                try
                {
                    SetValue(MinDropDownHeightProperty, value);
                }
                catch (Exception) { }
            }
        }


        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.TypeConverter(typeof(System.Windows.LengthConverter))]
        public object MinDropDownWidth
        {
            get { return (double)GetValue(MinDropDownWidthProperty); }
            set
            {
                try
                {
                    SetValue(MinDropDownWidthProperty, value);
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Also written by the DropDownHeight setter, so a later DropDownHeight assignment
        /// overwrites a value set here.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.TypeConverter(typeof(System.Windows.LengthConverter))]
        public object HeightDataGrid
        {
            get { return (double)GetValue(HeightDataGridProperty); }
            set
            {
                try
                {
                    SetValue(HeightDataGridProperty, value);
                }
                catch (Exception) { }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<DataGridTextColumn> Columns
        {
            // Created on first read and then reused, so columns added from XAML before the
            // template is applied are still there when OnApplyTemplate copies them.
            get { return columns ?? (columns = new ObservableCollection<DataGridTextColumn>()); }
        }
        public override void OnApplyTemplate()
        {
            try
            {
                // The popup is looked up on every template application, but the grid, buttons and
                // handlers only on the first one, while popupDataGrid is still null.
                myPopup = Template.FindName(partpopup, this) as Popup;
                if (popupDataGrid == null)
                {
                    popupDataGrid = Template.FindName(partPopupDataGrid, this) as DataGrid;
                    btnclear = Template.FindName(partbtnClearTextBox, this) as Button;
                    txt_search = Template.FindName(partSearchControl, this) as TextBox;
                    // Each edit restarts the debounce timer in Txt_search_TextChanged1 rather than
                    // filtering at once.
                    txt_search.TextChanged += Txt_search_TextChanged1;

                    this.KeyDown += CustComboBox_KeyDown;

                    // The preview handler runs before the focused element sees the key, which lets
                    // navigation keys be taken away from the search box while the list is open.
                    this.PreviewKeyDown += CustComboBox_PreviewKeyDown1;

                    // Columns are copied and grid handlers attached only when both the grid part
                    // and the Columns collection exist; without columns the clear button and
                    // DropDownOpened handlers are not attached either.
                    if (popupDataGrid != null && columns != null)
                    {
                        // Add columns to popupDataGrid
                        for (int i = 0; i < columns.Count; i++)
                        {
                            popupDataGrid.Columns.Add(columns[i]);
                        }
                        // Handle for DataGrid events
                        popupDataGrid.MouseDown += popupDataGrid_MouseDown;
                        popupDataGrid.SelectionChanged += popupDataGrid_SelectionChanged;
                        // Releasing the mouse over the grid commits its selection and closes the
                        // list, in PopupDataGrid_MouseEnter1.
                        popupDataGrid.MouseUp += PopupDataGrid_MouseEnter1;


                        // Each row container gets hover handlers as it is generated, so hovering
                        // selects the row in Row_MouseEnter.
                        popupDataGrid.LoadingRow += PopupDataGrid_LoadingRow;
                        popupDataGrid.IsTabStop = true;

                        // Handle for other events
                        btnclear.Click += Btnclear_Click;
                        this.DropDownOpened += CustComboBox_DropDownOpened;
                    }
                    // The base template logic runs only on the first pass, inside the same guard
                    // as the wiring.
                    base.OnApplyTemplate();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Handles mouse up on the grid: the ComboBox takes whatever row the grid has selected,
        /// which hovering usually set, then closes the drop-down, and OnDropDownClosed copies the
        /// selection again.
        /// </summary>
        private void PopupDataGrid_MouseEnter1(object sender, MouseEventArgs e)
        {
            try
            {
                this.SelectedItem = popupDataGrid.SelectedItem;
                this.IsDropDownOpen = false;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Does nothing while the list is closed. Up, Down, Left, Right, Add, Subtract, PageUp and
        /// PageDown are marked handled so the search box and base ComboBox do not act on them. Only
        /// Up/PageUp and Down/PageDown move the view's current item, one step each. Any other key
        /// moves keyboard focus to the search box so typing goes into the filter.
        /// </summary>
        private void CustComboBox_PreviewKeyDown1(object sender, KeyEventArgs ky)
        {
            if (!IsDropDownOpen) return;

            if (ky.Key == Key.Up || ky.Key == Key.Down || ky.Key == Key.Right || ky.Key == Key.Left
               || ky.Key == Key.Add || ky.Key == Key.Subtract || ky.Key == Key.PageUp || ky.Key == Key.PageDown)
            {
                ky.Handled = true;


                if (ky.Key == Key.Up)
                {
                    // Works on the default view of the grid's current ItemsSource, which after
                    // filtering is the filtered view, so navigation stays within visible rows.
                    ICollectionView collectionView1 = CollectionViewSource.GetDefaultView(popupDataGrid.ItemsSource);
                    if (collectionView1.CurrentPosition > 0)
                        collectionView1.MoveCurrentToPrevious();

                    if (collectionView1.CurrentItem != null)
                        popupDataGrid.ScrollIntoView(collectionView1.CurrentItem);

                }

                if (ky.Key == Key.Down)
                {
                    ICollectionView collectionView2 = CollectionViewSource.GetDefaultView(popupDataGrid.ItemsSource);
                    // At the last item MoveCurrentToNext moves past the end, so CurrentItem
                    // becomes null and the check below skips scrolling.
                    if (collectionView2.CurrentPosition < popupDataGrid.Items.Count)
                        collectionView2.MoveCurrentToNext();

                    if (collectionView2.CurrentItem != null)
                        popupDataGrid.ScrollIntoView(collectionView2.CurrentItem);

                }

                if (ky.Key == Key.PageUp)
                {
                    ICollectionView collectionView3 = CollectionViewSource.GetDefaultView(popupDataGrid.ItemsSource);
                    if (collectionView3.CurrentPosition > 0)
                        collectionView3.MoveCurrentToPrevious();

                    if (collectionView3.CurrentItem != null)
                        popupDataGrid.ScrollIntoView(collectionView3.CurrentItem);

                }
                if (ky.Key == Key.PageDown)
                {
                    ICollectionView collectionView4 = CollectionViewSource.GetDefaultView(popupDataGrid.ItemsSource);
                    if (collectionView4.CurrentPosition < popupDataGrid.Items.Count)
                        collectionView4.MoveCurrentToNext();

                    if (collectionView4.CurrentItem != null)
                        popupDataGrid.ScrollIntoView(collectionView4.CurrentItem);

                }


            }
            else { Keyboard.Focus(txt_search); }
        }

        /// <summary>
        /// Bubbling counterpart of the preview handler: while the list is open it handles PageUp
        /// and PageDown the same way, one item per press, and sends other non-navigation keys to
        /// the search box. Exceptions are swallowed.
        /// </summary>
        private void CustComboBox_KeyDown(object sender, KeyEventArgs ky)
        {
            try
            {
                if (!IsDropDownOpen) return;

                if (ky.Key == Key.Up || ky.Key == Key.Down || ky.Key == Key.Right || ky.Key == Key.Left
                    || ky.Key == Key.Add || ky.Key == Key.Subtract || ky.Key == Key.PageUp || ky.Key == Key.PageDown)
                {
                    ky.Handled = true;

                    if (ky.Key == Key.PageUp)
                    {
                        ICollectionView collectionView1 = CollectionViewSource.GetDefaultView(popupDataGrid.ItemsSource);
                        if (collectionView1.CurrentPosition > 0)
                            collectionView1.MoveCurrentToPrevious();

                        if (collectionView1.CurrentItem != null)
                            popupDataGrid.ScrollIntoView(collectionView1.CurrentItem);

                    }

                    if (ky.Key == Key.PageDown)
                    {
                        ICollectionView collectionView2 = CollectionViewSource.GetDefaultView(popupDataGrid.ItemsSource);
                        if (collectionView2.CurrentPosition < popupDataGrid.Items.Count)
                            collectionView2.MoveCurrentToNext();

                        if (collectionView2.CurrentItem != null)
                            popupDataGrid.ScrollIntoView(collectionView2.CurrentItem);
                    }


                }
                else
                    txt_search.Focus();
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Called as each row container is created; marks it as a tab stop and attaches the hover
        /// handlers.
        /// </summary>
        private void PopupDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                e.Row.IsTabStop = true;
                e.Row.MouseEnter += Row_MouseEnter;
                e.Row.MouseLeave += Row_MouseLeave;

            }
            catch (Exception) { }
        }

        private void Row_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Hovering a row selects it, sets SelectedIndex from the container's index, makes it the
        /// view's current item and scrolls to it, then returns focus to the ComboBox.
        /// </summary>
        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {

            try
            {

                (sender as DataGridRow).IsSelected = true;

                this.popupDataGrid.SelectedIndex = this.popupDataGrid.ItemContainerGenerator.IndexFromContainer(sender as DataGridRow);

                this.popupDataGrid.SelectedItem = (sender as DataGridRow).Item;
                ICollectionView collectionView1 = CollectionViewSource.GetDefaultView(popupDataGrid.ItemsSource);
                if (collectionView1.CurrentPosition < popupDataGrid.Items.Count)
                    collectionView1.MoveCurrentTo((sender as DataGridRow).Item);

                if (collectionView1.CurrentItem != null)
                    popupDataGrid.ScrollIntoView(collectionView1.CurrentItem);
                this.Focus();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Closes the drop-down when a touch enters the grid.
        /// </summary>
        private void PopupDataGrid_TouchEnter(object sender, TouchEventArgs e)
        {
            try
            {
                if (sender is DataGrid)
                    this.IsDropDownOpen = false;
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Debounce timer for filtering; created on the first edit with AutoReset off, so it fires
        /// once per Start.
        /// </summary>
        private System.Timers.Timer FilterWaitTimer { get; set; }

        /// <summary>
        /// Each change stops and restarts the 200 ms timer, so filtering runs once, 200 ms after
        /// the last edit; typing "a" then "b" 100 ms apart gives a single recalculation 200 ms
        /// after "b".
        /// </summary>
        private void Txt_search_TextChanged1(object sender, TextChangedEventArgs e)
        {
            try
            {
                var ss = GetSearchStrings().Select(a => a.ToUpperInvariant());
                if (ss.Count() > 0 && ss.LastOrDefault() == " ")
                    return;
                if (FilterWaitTimer == null)
                {
                    FilterWaitTimer = new System.Timers.Timer(200);
                    FilterWaitTimer.AutoReset = false;
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so the
                    // recalculation is posted to the control's Dispatcher to touch the UI on its
                    // own thread.
                    FilterWaitTimer.Elapsed += (a, b) =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => {

                            RecalcDisplaySource();
                        }), System.Windows.Threading.DispatcherPriority.Normal);


                    };

                }
                else
                {

                    FilterWaitTimer.Stop();
                }
                FilterWaitTimer.Start();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The first call wraps the grid's ItemsSource in a new CollectionViewSource bound to it.
        /// Every call attaches yourFilter and puts the view into the grid, so the grid then shows
        /// only the items yourFilter accepts. The search strings computed at the start are not used
        /// afterwards.
        /// </summary>
        public void RecalcDisplaySource()
        {




            try
            {
                var jj = this.popupDataGrid.ItemsSource;
                var searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());
                var h = searchStrings.Count();

                // Later calls skip this because the grid's ItemsSource is by then the filtered
                // view; binding to it again would filter a filtered view.
                if (!isfirst)
                {

                    _itemSourceList = new CollectionViewSource();

                    Binding b = new Binding();
                    b.Source = jj;
                    BindingOperations.SetBinding(_itemSourceList, CollectionViewSource.SourceProperty, b);
                    isfirst = true;

                }
                _itemSourceList.Filter += new FilterEventHandler(yourFilter);
                DisplaySource = _itemSourceList.View;


                popupDataGrid.ItemsSource = DisplaySource;
                _timer.Stop();


            }
            catch (Exception) { }

        }
        /// <summary>
        /// Holds the source wrapped by the first recalculation; its View is what the grid shows
        /// from then on.
        /// </summary>
        CollectionViewSource _itemSourceList;
        /// <summary>
        /// Does the same steps as RecalcDisplaySource and stops _timer again in finally, so the
        /// timer is stopped even when an exception is swallowed.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            try
            {

                var jj = this.popupDataGrid.ItemsSource;
                var searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());
                var h = searchStrings.Count();

                if (!isfirst)
                {

                    _itemSourceList = new CollectionViewSource();

                    Binding b = new Binding();
                    b.Source = jj;
                    BindingOperations.SetBinding(_itemSourceList, CollectionViewSource.SourceProperty, b);
                    isfirst = true;

                }
                _itemSourceList.Filter += new FilterEventHandler(yourFilter);
                DisplaySource = _itemSourceList.View;


                popupDataGrid.ItemsSource = DisplaySource;
                _timer.Stop();

            }

            catch (Exception) { }
            finally
            {
                _timer.Stop();
            }
        }

        private bool isclosesearch = false;

        /// <summary>
        /// FilterEventArgs.Accepted starts out true, so each early return keeps the item visible.
        /// Otherwise the item is accepted only if every search term is found, case-insensitively,
        /// in some visible column and the list is open. For "jo pa" the terms are JO and PA: an
        /// item with Name "John" and City "Paris" gives i2 = 2 and is shown, one with only "John"
        /// gives 1 and is hidden.
        /// </summary>
        void yourFilter(object sender, FilterEventArgs e)
        {
            try
            {
                var item = e.Item;
                if (item == null)
                    return;
                // An empty search, a single character or a text made only of '0' characters ("0",
                // "000") skips filtering, so all items stay visible.
                if (string.IsNullOrEmpty(txt_search.Text))
                {
                    return;
                }

                var searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());
                var h = searchStrings.Count();

                if (txt_search.Text.Length == 1 || txt_search.Text.Count(x => x == '0') == txt_search.Text.Length)
                    return;
                var ss = GetSearchStrings().Select(a => a.ToUpperInvariant());
                if (ss.Count() > 0 && ss.LastOrDefault() == " ")
                    return;

                // list1 records the terms already matched, so a term found in several columns is
                // counted once in i2.
                List<bool> Matches = new List<bool>();
                int ii = 0, i2 = 0;
                List<string> list1 = new List<string>();
                foreach (var col in popupDataGrid.Columns.Where(x => x.Visibility == System.Windows.Visibility.Visible))
                {


                    foreach (var searchstring in searchStrings)
                    {





                        // The column's SortMemberPath picks the property: the first property whose
                        // name contains that path, so "Name" can also match "FirstName".
                        var prop = col.SortMemberPath;
                        var pname = Convert.ToString(prop);
                        PropertyInfo propinfo = item.GetType().GetProperties().Where(x => x.Name.Contains(pname)).FirstOrDefault();
                        // For a dotted path such as "Client.Name" with no direct match, it takes
                        // the last property whose name contains "Client", reads its value, then
                        // looks on that value for a property containing "Name".
                        if (propinfo == null && prop.LastIndexOf(".") > 0)
                        {
                            int index = prop.LastIndexOf(".");
                            string mfild = prop.Substring(0, index);
                            var v = item.GetType().GetProperties().Where(x => x.Name.Contains(mfild)).LastOrDefault().GetValue(item);
                            if (v != null)
                            {
                                pname = prop.Substring(index + 1);

                                propinfo = v.GetType().GetProperties().Where(x => x.Name.Contains(pname)).FirstOrDefault();

                                if (Convert.ToString(propinfo.GetValue(v)).ToUpper().Contains(searchstring) && !list1.Contains(searchstring))
                                {
                                    i2 += 1; list1.Add(searchstring);
                                }
                            }
                        }
                        else
                        {
                            var hh = item.GetType();
                            if (propinfo != null)
                            {
                                var kk = Convert.ToString(propinfo.GetValue(item)).ToLower();
                                // The value is converted to a string and upper-cased before the
                                // Contains test, because the terms were upper-cased with
                                // ToUpperInvariant.
                                if (Convert.ToString(propinfo.GetValue(item)).ToUpper().Contains(searchstring) && !list1.Contains(searchstring))
                                {
                                    i2 += 1; list1.Add(searchstring);
                                }
                            }
                        }
                    }






                    var ss1 = i2;
                    int ff = searchStrings.Count();
                }
                // i2 counts distinct matched terms, so equality with the term count means all
                // terms matched; while the list is closed no item passes this check.
                if (i2 == searchStrings.Count() && IsDropDownOpen)
                {
                    ii++;
                    if (popupDataGrid.Items.Count > 0)
                    {
                        // Whenever an item is accepted and the grid has rows, the first row's item
                        // becomes the grid's selection.
                        DataGridRow g = this.popupDataGrid.ItemContainerGenerator.ContainerFromIndex(0) as DataGridRow;

                        if (g != null)
                            popupDataGrid.SelectedItem = g.Item;
                        e.Accepted = true;
                    }
                }
                else
                    e.Accepted = false;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Terms come from the search box's current text each time, so this must run on the UI
        /// thread.
        /// </summary>
        private IEnumerable<string> GetSearchStrings()
        {
            return GetAllStringVariants(txt_search.Text);

        }
        /// <summary>
        /// Leading spaces are trimmed first. The text is split on spaces, empty pieces are dropped
        /// and repeated words are kept once in order: "ab  cd ab" gives ["ab", "cd"]. Any exception
        /// leaves whatever was collected up to that point.
        /// </summary>
        private static IEnumerable<string> GetAllStringVariants(string text)
        {
            var searchStrings = new List<string>();
            try
            {
                text = text.TrimStart(' ');
                if (text.StartsWith(Separateur, StringComparison.Ordinal) && text.EndsWith(Separateur, StringComparison.Ordinal))
                {
                    var first = searchStrings.FirstOrDefault();
                    if (first != null)
                    {
                        first = first.Replace(Separateur, string.Empty);
                        searchStrings[0] = first;
                    }
                }
                else if (text.StartsWith(Separateur, StringComparison.Ordinal))
                {
                    searchStrings[0] = searchStrings.First().Replace(Separateur, string.Empty);

                    text = text.Replace(Separateur, string.Empty);
                    searchStrings.AddRange(text.Split(new string[] { Separateur }, // " "
                        StringSplitOptions.RemoveEmptyEntries).ToList());
                    searchStrings.Remove(text);

                }
                else
                {
                    // Where is lazy and checks searchStrings while it is being filled, and the
                    // loop below checks again, so each word is added only once.
                    var words = text.TrimEnd().Split(new string[] { Separateur }, StringSplitOptions.RemoveEmptyEntries).ToList().Where(a => !(searchStrings).Contains(a));

                    {
                        // Check if there is no overlap
                        foreach (var word in words)
                        {
                            if (!searchStrings.Contains(word.TrimEnd()))
                                searchStrings.Add(word.TrimEnd());
                        }
                    }
                }
            }
            catch (Exception) { }
            return searchStrings;
        }

        /// <summary>
        /// On Enter, moves focus to the next element in tab order from this control; an exception
        /// is shown in a message box rather than swallowed.
        /// </summary>
        private void CustComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    var jj = new TraversalRequest(FocusNavigationDirection.Next);

                    var h = Keyboard.FocusedElement as UIElement;

                    this.MoveFocus(jj);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Opening the list hands focus to the search box so the user can type a filter at once.
        /// </summary>
        private void CustComboBox_DropDownOpened(object sender, EventArgs e)
        {

            try
            {

                Util.FocusThatWorks(txt_search);
            }
            catch (Exception) { }
        }

        private void CustComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the ComboBox's selection and value; the grid's own selection and the search text
        /// stay as they are.
        /// </summary>
        private void Btnclear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedItem = null;
                SelectedValue = null;

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Outside the designer, copies the grid's selected row into the ComboBox.
        /// </summary>
        private void PopupDataGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                DataGrid dg = sender as DataGrid;
                if (dg != null)
                {
                    SelectedItem = dg.SelectedItem;
                }
            }
        }
        /// <summary>
        /// Acts only while the drop-down is closed: it copies the grid selection to the ComboBox
        /// and gives focus to the search box. While the list is open, hover and keys change the
        /// grid selection without committing it.
        /// </summary>
        private void popupDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    DataGrid dg = sender as DataGrid;


                    if (dg != null && !IsDropDownOpen)
                    {
                        SelectedItem = dg.SelectedItem;
                        IsDropDownOpen = false;
                        Util.FocusThatWorks(txt_search);

                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Any mouse press on the grid closes the drop-down, and OnDropDownClosed then takes the
        /// grid's selection.
        /// </summary>
        private void popupDataGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid)
            {
                this.IsDropDownOpen = false;

                return;
            }
        }
        /// <summary>
        /// Opens the drop-down from code; OnDropDownOpened then syncs the grid selection and
        /// focuses the search box.
        /// </summary>
        public void ShowPupup()
        {
            try
            {
                IsDropDownOpen = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// While the list is open, mirrors a new ComboBox selection into the grid and scrolls to
        /// it; it does nothing before the template has supplied the grid.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            try
            {
                base.OnSelectionChanged(e);
                if (popupDataGrid == null) return;

                if (!DesignerProperties.GetIsInDesignMode(this) && IsDropDownOpen)
                {
                    popupDataGrid.SelectedItem = SelectedItem;
                    if (popupDataGrid.SelectedItem != null)

                        popupDataGrid.ScrollIntoView(popupDataGrid.SelectedItem);
                }

            }
            catch (Exception) { }

        }
        /// <summary>
        /// With no current selection the grid selects index 1, the second row; otherwise it selects
        /// the ComboBox's item. The grid is then made non-focusable so keyboard focus stays in the
        /// search box, where the preview handler intercepts navigation keys.
        /// </summary>
        protected override void OnDropDownOpened(EventArgs e)
        {

            try
            {
                if (this.SelectedItem == null)
                    this.popupDataGrid.SelectedIndex = 1;
                else
                    this.popupDataGrid.SelectedItem = this.SelectedItem;
                base.OnDropDownOpened(e);
                if (popupDataGrid.SelectedItem != null)
                    popupDataGrid.ScrollIntoView(popupDataGrid.SelectedItem);

                popupDataGrid.Focusable = false;
                Util.FocusThatWorks(txt_search);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Copies the grid selection into SelectedItem, and into SelectedValue when both use the
        /// same SelectedValuePath. Clearing the search text restarts the debounce, and an empty
        /// search lets yourFilter keep every item.
        /// </summary>
        protected override void OnDropDownClosed(EventArgs e)
        {

            try
            {
                if (!IsDropDownOpen)
                {
                    SelectedItem = popupDataGrid.SelectedItem;
                    if (SelectedValuePath == popupDataGrid.SelectedValuePath)
                    {
                        SelectedValue = popupDataGrid.SelectedValue;
                        SelectedValuePath = popupDataGrid.SelectedValuePath;
                    }
                    IsDropDownOpen = false;
                }
                isclosesearch = true;



                txt_search.Clear();
                int index = TabIndex;
                if (UIParent != null)
                {
                    Focus();
                    // Collects the Control descendants of UIParent and focuses the one with the
                    // lowest TabIndex above TabIndex + 1: with TabIndex 3 that is the first
                    // control with TabIndex 5 or more. If none qualifies, abc is null and the
                    // exception is swallowed, leaving focus on this control.
                    var jj = Util.FindVisualChildren<Control>(UIParent);
                    var hg = jj.Cast<Control>().Select(x => x.TabIndex);

                    var abc = jj.Cast<Control>().OrderBy(x => x.TabIndex).FirstOrDefault(t => t.TabIndex > index + 1);

                    abc.Focus();
                    Keyboard.Focus(abc);
                }

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Posts the focus calls to the element's Dispatcher at Render priority, so they run after
        /// the current handler has returned rather than straight away.
        /// </summary>
        private void FocusThatWorks(UIElement element)
        {
            element.Dispatcher.BeginInvoke(
                new Action(
                    delegate ()
                    {
                        element.Focus();
                        Keyboard.Focus(element);
                    }),
                System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Property names from SearchProperties that SearchFor reads on each item, with dotted
        /// paths allowed; null means items are compared by ToString.
        /// </summary>
        private string[] properties;

        /// <summary>
        /// Search property defined.
        /// </summary>
        public string SearchProperties
        {
            get
            {
                if (properties == null)
                    return null; ;
                return String.Join(",", properties);
            }
            set
            {
                // "Name, City,,Code" is stored as ["Name", "City", "Code"], and the getter joins
                // them back as "Name,City,Code".
                properties = value
                    .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim())
                    .ToArray();
            }
        }

        /// <summary>
        /// A dotted path is walked one property at a time: "Client.Address.City" reads Client, then
        /// Address, then City, and returns null as soon as a step yields null.
        /// </summary>
        private object GetPropertyValue(object obj, string qualifiedProperty)
        {
            if (qualifiedProperty.Contains('.'))
            {

                foreach (var currentProperty in qualifiedProperty.Split('.'))
                {
                    obj = obj.GetType().GetProperty(currentProperty).GetValue(obj, null);
                    if (obj == null) return null;
                }
                return obj;
            }
            obj = obj.GetType().GetProperty(qualifiedProperty).GetValue(obj, null);
            return obj;
        }
        /// <summary>
        /// Bounds for resizing the popup with the thumbs, in device-independent pixels.
        /// </summary>
        const int MaxSize = 800;
        const int MinSize = 50;

        /// <summary>
        /// Lazily yields items of the base ItemsSource in which any listed property, or ToString
        /// when no properties are set, contains str ignoring case under the current culture. The
        /// break stops after the first matching property, so each item is yielded at most once.
        /// </summary>
        private System.Collections.IEnumerable SearchFor(string str)
        {
            foreach (var item in ItemsSource)
            {
                if (properties != null)
                {
                    foreach (var property in properties)
                    {
                        var tmpValue = GetPropertyValue(item, property);
                        if (tmpValue != null)
                            if (tmpValue.ToString().IndexOf(str, StringComparison.CurrentCultureIgnoreCase) > -1)
                            {
                                yield return item; break;
                            }
                    }
                }
                else
                {
                    if (item != null)
                        if (item.ToString().IndexOf(str, StringComparison.CurrentCultureIgnoreCase) > -1)
                            yield return item;
                }
            }
        }

        /// <summary>
        /// The thumb's cursor picks the axis: SizeWE changes width, SizeNS height and SizeNWSE
        /// both. Each dimension is clamped to 50–800, so a width of 300 dragged by +600 becomes
        /// 800.
        /// </summary>
        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb thumb = sender as Thumb;

            if (thumb.Cursor == Cursors.SizeWE || thumb.Cursor == Cursors.SizeNWSE)
                myPopup.Width = Math.Min(MaxSize, Math.Max(myPopup.Width + e.HorizontalChange, MinSize));

            if (thumb.Cursor == Cursors.SizeNS || thumb.Cursor == Cursors.SizeNWSE)
                myPopup.Height = Math.Min(MaxSize, Math.Max(myPopup.Height + e.VerticalChange, MinSize));
        }

        private void ThumbDragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void ThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {

        }
    }
}
