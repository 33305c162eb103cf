/*
 * Filters the rows of a DsxDataGrid as the user types into a templated text box. Each text change
 * restarts a 500 ms DispatcherTimer, so the filter is built only once typing pauses. The tick
 * splits the text into distinct words, installs a predicate on the default collection view of the
 * grid's current ItemsSource, and puts the filtered rows back into ItemsSource. The grid's
 * PART_ItemsSource holds the full set and is restored when the text is emptied, shortened or
 * cleared with the button. Events are wired in OnApplyTemplate, and Dispose removes the text
 * handler and the grid reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Linq;
using System.Collections;
using DsxGridCtrl;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Galvalia
{
    /// <summary>
    /// Custom control that does no filtering until ListView is set to the grid to search. Its look
    /// comes from the default style registered in the static constructor.
    /// </summary>
    public class DsxSearchControl : Control , IDisposable
    {
        #region Dependency properties block

        /// <summary>
        /// Handles ListView Dependency property
        /// </summary>
        public static readonly DependencyProperty ListViewProperty = DependencyProperty.Register("ListView", typeof(DsxDataGrid), typeof(DsxSearchControl), new PropertyMetadata(null));

        /// <summary>
        /// Handles TableName Dependency property.
        /// </summary>
        public static readonly DependencyProperty TableNameProperty = DependencyProperty.Register("TableName", typeof(string), typeof(DsxSearchControl), new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// Gets or sets the DsxDataGrid. This is a Dependency Property.
        /// </summary>
        public DsxDataGrid ListView
        {
            // The search handlers read ListView without a null check, so it must be set before the
            // user types, clicks the clear button or hides the control.
            get { return (DsxDataGrid)GetValue(ListViewProperty); }
            set { SetValue(ListViewProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DsxDataGrid TableName. This is a Dependency Property.
        /// </summary>
        public string TableName
        {
            get { return (string)GetValue(TableNameProperty); }
            set { SetValue(TableNameProperty, value); }
        }

        #region Fields block

        /// <summary>
        /// Template parts filled by OnApplyTemplate; they stay null until the template has been
        /// applied.
        /// </summary>
        internal Button ClearButton;
        public TextBox SearchTextBox;
        internal AdornerDecorator AdornerLayer;
        bool blocksearch = false;
        /// <summary>
        /// Text length at the last timer tick. A shorter text later means the search was widened,
        /// so OnTextChanged restores the full set before filtering again; it is reset to 0 whenever
        /// the search is emptied or cleared.
        /// </summary>
        int OldNbrtext = 0;
        /// <summary>
        /// Debounce timer: OnTextChanged restarts it on every keystroke and the tick stops it in
        /// its finally block, so it fires once per pause in typing.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer();
        CollectionViewSource _itemSourceList;
       

        /// <summary>
        /// View filtered by the last tick. It is the default view of whatever ItemsSource held at
        /// that moment, which after a first search is the already filtered sequence.
        /// </summary>
        ICollectionView collectionView;

        #endregion

        #region Private constants

        /// <summary>
        /// Separator for splitting the search text into words: a single space.
        /// </summary>
        private const string Separateur = " ";
        #endregion

        /// <summary>
        /// Points DefaultStyleKey at this type so WPF takes the control's template from its theme
        /// style, which has to provide the PART_ elements looked up in OnApplyTemplate.
        /// </summary>
        static DsxSearchControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DsxSearchControl), new FrameworkPropertyMetadata(typeof(DsxSearchControl)));
        }

        public DsxSearchControl()
        {
            // The filter runs only after 500 ms without a new keystroke.
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += _timer_Tick;
        }

        /// <summary>
        /// This overload sets up the timer as the parameterless constructor does, then binds the
        /// given grid.
        /// </summary>
        public DsxSearchControl(DsxDataGrid mylistview)
            : this()
        {

            this.ListView = mylistview;

        }


        /// <summary>
        /// Hidden keeps the control's layout space, unlike Collapsed. Clearing the text raises
        /// TextChanged, which starts the timer, and the tick then sees empty text and restores the
        /// unfiltered source.
        /// </summary>
        internal void UpdateDsxSearchControlVisiblity(bool visible)
        {
            if (visible)
            {
                this.Visibility = Visibility.Visible;
                SearchTextBox.Focus();
            }
            else
            {
                this.Visibility = Visibility.Hidden;
                SearchTextBox.Clear();
                ListView.Focus();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each of the three parts must exist with the expected type, because WireEvents
            // subscribes to them without null checks.
            SearchTextBox = GetTemplateChild("PART_TextBox") as TextBox;
            ClearButton = GetTemplateChild("PART_Clear") as Button;
            AdornerLayer = GetTemplateChild("PART_AdornerLayer") as AdornerDecorator;


            // Focus moves to the search box as soon as the template is applied.
            SearchTextBox.Focus();

            WireEvents();
        }

        #region Wire and unwire events

        private void WireEvents()
        {
            SearchTextBox.TextChanged += OnTextChanged;
            AdornerLayer.KeyDown += OnAdornerLayerKeyDown;
            ClearButton.Click += ClearButton_Click;
        }


        #endregion

        /// <summary>
        /// Builds the same word filter as the timer tick on the default view of the given source,
        /// but has no nested lookup for dotted field names and leaves ItemsSource unchanged. An
        /// empty phrase simply removes the filter.
        /// </summary>
        private void FilterItems(object source, string searchPhrase)
        {
            try
            {


                var TEST = CollectionViewSource.GetDefaultView(source);
                blocksearch = true;

                if (string.IsNullOrEmpty(searchPhrase))
                {

                    TEST.Filter = null;
                }

                else
                {
                    if (string.IsNullOrEmpty(searchPhrase))
                    {
                        return;
                    }


                    var searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());

                    int nbzeros = searchPhrase.Count(x => x == '0');
                    // A single character, or text made only of '0' characters such as "000",
                    // returns early and leaves any current filter in place.
                    if (searchPhrase.Length == 1 || nbzeros == searchPhrase.Length)
                    {
                        return;
                    }



                    searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());


                    int myfilter = 0;


                    // The predicate runs once per row whenever the view refreshes. Its counters
                    // are recreated on every call, so one row's matches never carry over to the
                    // next.
                    TEST.Filter = o =>
                    {


                        int myindex = 0;
                        List<string> myelement = new List<string>();

                        bool rt = false;

                        // myelement makes each word count at most once per row, however many
                        // columns contain it, so myindex equals the word count only when every
                        // word was found somewhere. Example: with words AB and CD, where AB
                        // appears in two columns and CD in one, myindex is 2 and the row is kept.
                        foreach (GridViewColumn col in ListView.Columns)
                        {
                            DsxColumn atCol = col as DsxColumn;



                            if (atCol.IsVisible)
                            {


                                foreach (var item in searchStrings)
                                {
                                    string myname = atCol.FieldName;
                                    string nomchamp = Convert.ToString(myname);

                                    // Takes the first property whose name contains the column's
                                    // FieldName, which need not be an exact name match. Its value
                                    // is upper-cased with the current culture and tested for the
                                    // invariant-upper-cased word as a substring.
                                    PropertyInfo propertyInfo = o.GetType().GetProperties()
                                          .Where(x => x.Name.Contains(nomchamp)).FirstOrDefault();



                                    if (propertyInfo != null)
                                    {
                                        if (Convert.ToString(propertyInfo.GetValue(o)).ToUpper().Contains(item) && !myelement.Contains(item))
                                        {
                                            myindex++;
                                            myelement.Add(item);
                                        }

                                    }

                                }

                                if (myindex == searchStrings.Count())
                                {
                                    rt = true;
                                }
                            }

                        }


                        // The decision is made only after all columns are seen; the per-column
                        // check above just sets rt, which is overwritten here.
                        if (myindex == searchStrings.Count())
                        {
                            rt = true;

                            myfilter++;
                        }
                        else
                        {
                            rt = false;

                        }

                        return rt;
                    };


                    if (myfilter == 0)
                        ListView.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                blocksearch = false;

            }
            finally { blocksearch = false; }
        }

        /// <summary>
        /// Returns the DataGridCell at a column index in a row container, or null when the
        /// container is null or still has no cells presenter after its template is applied. A cell
        /// that has not been generated yet, as under virtualization, is scrolled into view and
        /// looked up once more, and may still be null.
        /// </summary>
        public static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = Util.FindVisualChild<DataGridCellsPresenter>(rowContainer);

                // try to get the cell but it may possibly be virtualized
                if (presenter == null)
                {
                    // Try updating the layout tree if the DataGrid happens to be refreshed
                    rowContainer.ApplyTemplate();
                    presenter = Util.FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }

                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell == null)
                    {
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }

            return null;
        }


        /// <summary>
        /// Restores the full set at once instead of waiting for the timer. Clear also raises
        /// TextChanged, so the later tick finds empty text and drops the view filter as well.
        /// Resetting OldNbrtext keeps the next search from being treated as a shortened one.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SearchTextBox.Clear();

                ListView.ItemsSource = ListView.PART_ItemsSource;

                SearchTextBox.Focus();
                OldNbrtext = 0;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// The handler sits on the adorner layer, so it sees keys from inside the template. Ctrl+F
        /// shows and focuses the search box, also with Shift or Alt held, since only the Control
        /// bit is tested. Escape hides the box and clears its text.
        /// </summary>
        private void OnAdornerLayerKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                UpdateDsxSearchControlVisiblity(true);
            }

            else if (e.Key == Key.Escape)
            {
                UpdateDsxSearchControlVisiblity(false);

            }
        }




        /// <summary>
        /// Decides whether to reset the grid before the debounced search runs. When words are
        /// present and the text has two characters or fewer, it returns without restarting the
        /// timer, so a search needs at least three characters and the grid keeps its current rows
        /// meanwhile.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {



                var searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());

                if (searchStrings.Count() > 0)
                {
                    if (searchStrings.LastOrDefault() == " " || SearchTextBox.Text.Length <= 2)
                    {
                        return;
                    }
                }
                else
                {
                    // With no words (empty text or only spaces), the full set is shown at once;
                    // the timer still starts, and the tick clears the filter when the text is
                    // empty.
                    ListView.ItemsSource = ListView.PART_ItemsSource;
                }

                // Text shorter than at the last tick means a wider search. ItemsSource holds the
                // previous result, so the full set must come back first, or the new filter would
                // only see the old matches. Typing more characters instead keeps narrowing the
                // rows already filtered.
                if (OldNbrtext > SearchTextBox.Text.Length && !string.IsNullOrEmpty(SearchTextBox.Text))
                {
                    ListView.ItemsSource = ListView.PART_ItemsSource;
                }

                // Stop followed by Start resets the interval, so the tick fires 500 ms after the
                // last keystroke.
                _timer.Stop();
                _timer.Start();


            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }


        }

        /// <summary>
        /// Runs the search once typing pauses. It filters the default view of the current
        /// ItemsSource, which is the full set or the previous result depending on OnTextChanged.
        /// The filtered rows then go back to the grid, and the finally block stops the timer on
        /// every path.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {

            try
            {


                var source = this.ListView.ItemsSource;
                collectionView = CollectionViewSource.GetDefaultView(source);
                // Recorded before the early returns so that OnTextChanged can detect a later
                // shortening.
                OldNbrtext = SearchTextBox.Text.Length;
                blocksearch = true;

                // Empty text drops the filter, clears the grid's HasSerch flag and restores the
                // full set.
                if (string.IsNullOrEmpty(SearchTextBox.Text))
                {

                    collectionView.Filter = null;
                    ListView.HasSerch = false;
                    OldNbrtext = 0;
                    ListView.ItemsSource = ListView.PART_ItemsSource;
                    return;

                }

                else
                {
                    if (string.IsNullOrEmpty(SearchTextBox.Text))
                    {
                        return;
                    }


                    var searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());

                    int nbzeros = SearchTextBox.Text.Count(x => x == '0');
                    // One character, or only '0' characters such as "000", ends the tick without
                    // setting a new filter or a new ItemsSource.
                    if (SearchTextBox.Text.Length == 1 || nbzeros == SearchTextBox.Text.Length)
                    {
                        return;
                    }



                    searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());


                    int myfilter = 0;


                    // Same word-count predicate as in FilterItems, with a fallback for dotted
                    // field names.
                    collectionView.Filter = o =>
                    {


                        int myindex = 0;
                        List<string> myelement = new List<string>();

                        bool rt = false;

                        foreach (GridViewColumn col in ListView.Columns)
                        {
                            DsxColumn atCol = col as DsxColumn;



                            if (atCol.IsVisible)
                            {


                                foreach (var item in searchStrings)
                                {
                                    string myname = atCol.FieldName;
                                    string nomchamp = Convert.ToString(myname);

                                    PropertyInfo propertyInfo = o.GetType().GetProperties()
                                          .Where(x => x.Name.Contains(nomchamp)).FirstOrDefault();

                                    // Applies when FieldName has no direct match and contains a
                                    // dot after its first character, e.g. "Parent.Name". Every
                                    // property whose name contains "Parent" is read, and on each
                                    // non-null value the first property whose name contains "Name"
                                    // is tested. Only the text after the last dot names the nested
                                    // property, so a single level of nesting is followed.
                                    if (propertyInfo == null && myname.LastIndexOf(".") > 0)
                                    {
                                        var endPos = myname.LastIndexOf(".");
                                        string mfild = myname.Substring(0, endPos);

                                        IList<PropertyInfo> lste = o.GetType().GetProperties().Where(x => x.Name.Contains(mfild)).ToList();

                                        foreach (var proprieteparent in lste)
                                        {


                                            var oRes = proprieteparent.GetValue(o);
                                            if (oRes != null)
                                            {
                                                nomchamp = myname.Substring(endPos + 1);

                                                propertyInfo = oRes.GetType().GetProperties()
                                                          .Where(x => x.Name.Contains(nomchamp)).FirstOrDefault();

                                                if (propertyInfo != null)
                                                {
                                                    if (Convert.ToString(propertyInfo.GetValue(oRes)).ToUpper().Contains(item) && !myelement.Contains(item))
                                                    {
                                                        myindex++;
                                                        myelement.Add(item);
                                                    }
                                                }

                                            }

                                        }

                                        // continue keeps the nested property found above from
                                        // being read against the row object itself in the direct
                                        // lookup below.
                                        continue;
                                    }


                                    if (propertyInfo != null)
                                    {
                                        if (propertyInfo != null)
                                        {
                                            if (propertyInfo != null && Convert.ToString(propertyInfo.GetValue(o)).ToUpper().Contains(item) && !myelement.Contains(item))
                                            {
                                                myindex++;
                                                myelement.Add(item);
                                            }
                                        }

                                    }

                                }

                                if (myindex == searchStrings.Count())
                                {
                                    rt = true;
                                }
                            }

                        }


                        if (myindex == searchStrings.Count())
                        {
                            rt = true;

                            myfilter++;
                        }
                        else
                        {
                            rt = false;

                        }

                        return rt;
                    };



                    if (myfilter == 0)
                        ListView.Items.Refresh();
                }


                ListView.HasSerch = true;
                // Enumerating the view yields only the rows that pass the filter, in view order.
                // Assigning this sequence to ItemsSource makes those rows the grid's items and the
                // base for the next, narrower search.
                IEnumerable<object> myd = collectionView.Cast<object>();

                ListView.ItemsSource = myd;
            }
            catch (Exception ex)
            { blocksearch = false; }
            finally
            {
                blocksearch = false;
                _timer.Stop();
            }

        }

        /// <summary>
        /// Only the TextChanged handler is removed; the key and clear-button handlers stay attached
        /// to the template parts.
        /// </summary>
        private void UnWireEvents()
        {
            SearchTextBox.TextChanged -= OnTextChanged;
        }

        private IEnumerable<string> GetSearchStrings()
        {
            return GetAllStringVariants(SearchTextBox.Text);
        }

        /// <summary>
        /// Splits the text on spaces into distinct words with duplicates removed, e.g. "ab cd ab"
        /// gives ["ab","cd"]. Leading spaces are dropped first.
        /// </summary>
        private static IEnumerable<string> GetAllStringVariants(string text)
        {
            var strings = new List<string>();
            try
            {
                // With null text this line throws, the catch swallows the exception and an empty
                // list is returned.
                text = text.TrimStart(' ');
                var newstr = text.TrimEnd().Split(new[] { Separateur }, StringSplitOptions.RemoveEmptyEntries).ToList().Where(a => !strings.Contains(a));

                foreach (var item in newstr)
                {
                    if (!strings.Contains(item.TrimEnd()))
                    {
                        strings.Add(item.TrimEnd());

                    }

                }
            }
            catch (Exception ex) 
            {
              

            }
      

            return strings;
        }



        /// <summary>
        /// Builds a DataTable whose columns are the public properties of the first element's
        /// runtime type, then writes each element as one row using that same property list. A null
        /// sequence gives an empty table, and an empty sequence gives a table with no columns.
        /// </summary>
        public System.Data.DataTable LINQToDataTable<T>(IEnumerable<T> varlist)

        {

            DataTable dtReturn = new DataTable();



            // column names 

            PropertyInfo[] oProps = null;



            if (varlist == null) return dtReturn;



            foreach (T rec in varlist)

            {

                // Use reflection to get property names, to create table, Only first time, others  

                if (oProps == null)

                {

                    oProps = rec.GetType().GetProperties();

                    foreach (PropertyInfo pi in oProps)

                    {

                        Type colType = pi.PropertyType;



                        // DataColumn does not accept Nullable<T> as its type, so an int? property
                        // becomes an int column; nulls are stored as DBNull below.
                        if ((colType.IsGenericType) && (colType.GetGenericTypeDefinition()

                        == typeof(Nullable<>)))

                        {

                            colType = colType.GetGenericArguments()[0];

                        }



                        dtReturn.Columns.Add(new DataColumn(pi.Name, colType));
                    }

                }



                DataRow dr = dtReturn.NewRow();



                foreach (PropertyInfo pi in oProps)

                {

                    dr[pi.Name] = pi.GetValue(rec, null) == null ? DBNull.Value : pi.GetValue

                    (rec, null);

                }



                dtReturn.Rows.Add(dr);

            }

            return dtReturn;

        }

        /// <summary>
        /// Removes the text handler and releases the grid reference.
        /// </summary>
        public void Dispose()
        {
            UnWireEvents();
            ListView = null;
        }
    }
}
