/*
 * Implements a WPF search box that filters the items of an attached ListView as the user types.
 * OnApplyTemplate looks up the text box, clear button and adorner decorator from the template and
 * wires their events; each text change then runs FilterItems, which installs a predicate on the
 * default collection view of the ListView's ItemsSource. The predicate turns each item into a
 * one-row DataTable through GetDatatable and LINQToDataTable, chosen by TableName, and keeps the
 * item only if every search word appears in some column of that row. Ctrl+F and Escape on the
 * adorner layer show and hide the control, and hiding clears the text, which removes the filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Linq;
using DevExpress.Xpf.Core;

namespace Galvalia
{
    /// <summary>
    /// Templated search control whose fields are filled from the template in OnApplyTemplate, so
    /// TextBox, ClearButton and AdornerLayer are null until the template has been applied.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class SearchControl2 : Control, IDisposable
    {
        /// <summary>
        ///     Search listview control.
        /// </summary>
        public ListView ListView
        {
            get { return (ListView)GetValue(ListViewProperty); }
            set { SetValue(ListViewProperty, value); }
        }

        /// <summary>
        ///     Name of the table shown in the listview.
        /// </summary>
        public string TableName
        {
            // Selects which model type and id property GetDatatable uses to build a row for an
            // item; the recognised values are produit, couleur, client, fournisseur and
            // mygroupeproduit.
            get { return (string)GetValue(TableNameProperty); }
            set { SetValue(TableNameProperty, value); }
        }
        /// <summary>
        ///     Search clear button control of the control.
        /// </summary>
        internal Button ClearButton;

        /// <summary>
        ///     Stores search textbox control of the control.
        /// </summary>
        internal TextBox SearchTextBox;

        /// <summary>
        ///     Stores adorner layer of the control.
        /// </summary>
        internal AdornerDecorator AdornerLayer;

        /// <summary>
        ///     Word separator.
        /// </summary>
        private const string Separateur = " ";

        public SearchControl2()
        {
            // Points the control at the style keyed by its own type, which is where the template
            // with the PART_ elements comes from.
            DefaultStyleKey = typeof(SearchControl2);
        }

        public SearchControl2(ListView mylistview)
        {
            // Assigns the ListView dependency property directly; DefaultStyleKey is set only by
            // the parameterless constructor.
            ListView = mylistview;
        }
        /// <summary>
        /// Needs the template applied, because both branches use SearchTextBox and the hide branch
        /// also needs ListView.
        /// </summary>
        internal void UpdateSearchControl2Visiblity(bool visible)
        {
            if (visible)
            {
                Visibility = Visibility.Visible;
                SearchTextBox.Focus();
            }
            else
            {
                Visibility = Visibility.Collapsed;
                // Clearing raises TextChanged, which reaches FilterItems with an empty phrase and
                // sets the view filter to null, so hiding the control shows all items again.
                SearchTextBox.Clear();
                ListView.Focus();
            }
        }

        /// <summary>
        ///     When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each part must exist in the template, since the as casts leave a missing part null
            // and the following Focus or WireEvents call then throws.
            SearchTextBox = GetTemplateChild("PART_TextBox") as TextBox;
            ClearButton = GetTemplateChild("PART_Clear") as Button;
            AdornerLayer = GetTemplateChild("PART_AdornerLayer") as AdornerDecorator;
            SearchTextBox.Focus();
            WireEvents();
        }

        /// <summary>
        ///     Wires events.
        /// </summary>
        private void WireEvents()
        {
            SearchTextBox.TextChanged += OnTextChanged;
            AdornerLayer.KeyDown += OnAdornerLayerKeyDown;
            ClearButton.Click += ClearButton_Click;
        }

        /// <summary>
        /// Builds a DataTable for one item by casting it to the model type named by TableName and
        /// selecting every element of source with the same id, which usually gives one row. An
        /// unrecognised TableName leaves the table empty, and an exception, such as a null cast
        /// result, is shown in a message box and also yields an empty table.
        /// </summary>
        private DataTable GetDatatable(object data, object source)
        {
            DataTable table = new DataTable();
            try
            {
                switch (TableName)
                {
                    case "produit":
                        Model.produit myprod = data as Model.produit;
                        // The Where predicate runs only when LINQToDataTable enumerates varlist,
                        // so a null myprod fails inside the try.
                        var varlist = (source as System.Collections.ObjectModel.ObservableCollection<Model.produit>).Where(x => x.produitid == myprod.produitid).AsEnumerable();
                        table = LINQToDataTable(varlist);
                        break;
                    case "couleur":
                        Model.couleur mycol = data as Model.couleur;
                        var varlist1 = (source as System.Collections.ObjectModel.ObservableCollection<Model.couleur>).Where(x => x.couleurid == mycol.couleurid).AsEnumerable();
                        table = LINQToDataTable(varlist1);
                        break;
                    case "client":
                        Model.client myclt = data as Model.client;
                        var varlist2 = (source as System.Collections.ObjectModel.ObservableCollection<Model.client>).Where(x => x.clientid == myclt.clientid).AsEnumerable();
                        table = LINQToDataTable(varlist2);
                        break;
                    case "fournisseur":
                        Model.fournisseur myfrs = data as Model.fournisseur;
                        var varlist3 = (source as System.Collections.ObjectModel.ObservableCollection<Model.fournisseur>).Where(x => x.fournisseurid == myfrs.fournisseurid).AsEnumerable();
                        table = LINQToDataTable(varlist3);
                        break;
                    case "mygroupeproduit":
                        Model.mygroupeproduit mygrp = data as Model.mygroupeproduit;
                        var varlist4 = (source as System.Collections.ObjectModel.ObservableCollection<Model.mygroupeproduit>).Where(x => x.id == mygrp.id).AsEnumerable();
                        table = LINQToDataTable(varlist4);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

            return table;
        }
        /// <summary>
        ///     Filters items.
        /// </summary>
        /// <param name="source"> Item source to be filtered.</param>
        /// <param name="searchPhrase">Key word for filtering.</param>
        private void FilterItems(object source, string searchPhrase)
        {
            IEnumerable<string> searchStrings;
            try
            {
                // A null source gives a null view here, and the resulting exception is swallowed
                // by the empty catch below.
                var defaultView = System.Windows.Data.CollectionViewSource.GetDefaultView(source);
                if (string.IsNullOrEmpty(searchPhrase))
                {
                    defaultView.Filter = null;
                }
                else
                {
                    if (string.IsNullOrEmpty(searchPhrase))
                        return;
                    // Counts the '0' characters so that a phrase made only of zeros, such as
                    // "000", can be told apart.
                    int num = searchPhrase.Count(x => x == '0');
                    // A one-character phrase or an all-zero phrase returns without touching the
                    // view, so the filter set for the previous text stays in place; for example,
                    // backspacing from "ab" to "a" keeps the "ab" filter.
                    if (searchPhrase.Length == 1 || num == searchPhrase.Length)
                        return;
                    // The terms are read again from SearchTextBox.Text rather than from
                    // searchPhrase, which matches here because OnTextChanged passes that same
                    // text. Uppercasing both the terms and the column values makes the substring
                    // match ignore case.
                    searchStrings = GetSearchStrings().Select(a => a.ToUpperInvariant());

                    // The predicate runs for every item each time the view refreshes, and each
                    // call scans the whole source inside GetDatatable.
                    defaultView.Filter = o =>
                    {
                        int nbreegalite = 0;
                        // Remembers the terms already counted, so a term found in several columns
                        // adds only one to nbreegalite.
                        List<string> valmemoire = new List<string>();
                        bool isPositifnonunique = false;
                        var datatable = GetDatatable(o, source);

                        // An item that yields no row keeps isPositifnonunique false and is hidden,
                        // which is what happens for every item when TableName is not recognised.
                        if (datatable.Rows.Count > 0)
                        {
                            foreach (DataColumn col in datatable.Columns)
                            {
                                // Only the first row is examined; DBNull values become an empty
                                // string and match nothing.
                                var val = datatable.Rows[0][col.ColumnName].ToString().ToUpperInvariant();

                                foreach (var val1 in searchStrings)
                                {
                                    if (val.Contains(val1) && !valmemoire.Contains(val1))
                                    {
                                        nbreegalite++;
                                        valmemoire.Add(val1);
                                    }
                                }
                                if (nbreegalite == searchStrings.Count())
                                {
                                    isPositifnonunique = true;
                                }
                            }
                            // This final check alone decides the result. For terms AB and CD, an
                            // item with the column values ABX and YCD reaches a count of 2 and is
                            // kept, while an item matching only AB stays at 1 and is hidden. With
                            // no terms, for example a phrase of only spaces, the count 0 equals 0
                            // and every item with a row is kept.
                            if (nbreegalite == searchStrings.Count())
                            {
                                isPositifnonunique = true;

                            }
                            else
                            {
                                isPositifnonunique = false;
                            }
                        }

                        return isPositifnonunique;
                    };
                }
            }
            catch (Exception)
            {
            }
        }
        #region Events
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clear raises TextChanged, so the filter is removed through OnTextChanged before
                // focus returns to the box.
                SearchTextBox.Clear();
                SearchTextBox.Focus();
            }
            catch (Exception)
            {
            }
        }

        private void OnAdornerLayerKeyDown(object sender, KeyEventArgs e)
        {
            // The bitwise test accepts Ctrl+F while other modifiers are also held, such as
            // Ctrl+Shift+F.
            if (e.Key == Key.F && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                UpdateSearchControl2Visiblity(true);
            }
            else if (e.Key == Key.Escape)
            {
                UpdateSearchControl2Visiblity(false);

            }
        }
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Every keystroke rebuilds the filter from the current ItemsSource, so a ListView
                // whose items come from Items instead of ItemsSource passes null.
                FilterItems(ListView.ItemsSource, SearchTextBox.Text);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        ///     Unwires events.
        /// </summary>
        private void UnWireEvents()
        {
            // Detaches the text handler so that typing no longer refilters the ListView.
            SearchTextBox.TextChanged -= OnTextChanged;
        }

        /// <summary>
        ///     Return a list of all strings for filtering.
        /// </summary>
        /// <returns>A list of all strings for filtering.</returns>
        private IEnumerable<string> GetSearchStrings()
        {
            return GetAllStringVariants(SearchTextBox.Text);
        }


        /// <summary>
        ///     Flattens the support to support filtering list items based on search phrase.
        /// </summary>
        /// <param name="text">Text of the search phrase.</param>
        /// <returns>Returns All strings.</returns>
        private static IEnumerable<string> GetAllStringVariants(string text)
        {
            List<string> strings = new List<string>();
            try
            {
                // For " ab cd ab " the split with empty entries removed gives ab and cd; the words
                // contain no spaces, so the replace that follows leaves the first one as it is.
                if (text.StartsWith(Separateur, StringComparison.Ordinal) && text.EndsWith(Separateur, StringComparison.Ordinal))
                {
                    strings.AddRange(text.Split(new string[1] { Separateur }, StringSplitOptions.RemoveEmptyEntries).Distinct());
                    var val = strings.FirstOrDefault();
                    if (val != null)
                    {
                        val = val.Replace(Separateur, string.Empty);
                        strings[0] = val;
                    }
                }
                else if (text.StartsWith(Separateur, StringComparison.Ordinal))
                {
                    // For " ab cd" the split gives ab and cd, the joined text abcd is added and
                    // then removed again, leaving ab and cd.
                    strings.AddRange(text.Split(new string[1] { Separateur }, StringSplitOptions.RemoveEmptyEntries).Distinct());
                    text = text.Replace(Separateur, string.Empty);
                    strings.AddRange(text.Split(new string[1]
                    {
                        Separateur
                    }, StringSplitOptions.RemoveEmptyEntries).ToList());
                    strings.Remove(text);
                }
                else
                {
                    // Where is lazy and reads strings while the loop below fills it, so a repeated
                    // word is skipped; "ab cd ab" gives ab and cd.
                    IEnumerable<string> strings1 = text.TrimEnd().Split(new string[1]
                    {
                        Separateur
                    }, StringSplitOptions.RemoveEmptyEntries).ToList().Where(a => !strings.Contains(a));

                    foreach (string str in strings1)
                    {
                        if (!strings.Contains(str.TrimEnd()))
                            strings.Add(str.TrimEnd());
                    }
                }
            }
            catch (Exception)
            {
            }

            return strings;
        }
        /// <summary>
        /// Converts a sequence into a DataTable with one column per public property of the first
        /// record's runtime type; a null sequence returns an empty table and an empty sequence
        /// returns a table with no columns.
        /// </summary>
        public DataTable LINQToDataTable<T>(IEnumerable<T> varlist)
        {
            DataTable dtReturn = new DataTable();

            // column names 
            System.Reflection.PropertyInfo[] oProps = null;

            if (varlist == null) return dtReturn;

            foreach (T rec in varlist)
            {
                // Use reflection to get property names, to create table, Only first time, others will follow 
                if (oProps == null)
                {
                    // Columns are taken from the first record only, and later records are read
                    // with the same PropertyInfo objects, so every record must be of that type.
                    oProps = rec.GetType().GetProperties();
                    foreach (System.Reflection.PropertyInfo pi in oProps)
                    {
                        Type colType = pi.PropertyType;

                        if ((colType.IsGenericType) && (colType.GetGenericTypeDefinition()
                        == typeof(Nullable<>)))
                        {
                            // DataColumn does not accept Nullable<T>, so a property such as int?
                            // becomes an int column.
                            colType = colType.GetGenericArguments()[0];
                        }

                        dtReturn.Columns.Add(new DataColumn(pi.Name, colType));
                    }
                }

                DataRow dr = dtReturn.NewRow();

                foreach (System.Reflection.PropertyInfo pi in oProps)
                {
                    // Null property values are stored as DBNull.Value, the value DataRow uses for
                    // a missing value.
                    dr[pi.Name] = pi.GetValue(rec, null) == null ? DBNull.Value :
                    pi.GetValue(rec, null);
                }

                dtReturn.Rows.Add(dr);
            }
            return dtReturn;
        }
        /// <summary>
        ///     Disposes the control.
        /// </summary>
        public void Dispose()
        {
            // Clearing ListView after unwiring drops the control's reference to the list it
            // filtered.
            UnWireEvents();
            ListView = null;
        }
        #region DependencyProperties
        /// <summary>
        ///     The <see cref="DependencyProperty" /> for the <see cref="ListView" /> property.
        /// </summary>
        public static readonly DependencyProperty ListViewProperty = DependencyProperty.Register("ListView", typeof(ListView), typeof(SearchControl2), new PropertyMetadata(null));

        /// <summary>
        ///     The <see cref="DependencyProperty" /> for the <see cref="TableName" /> property.
        /// </summary>
        public static readonly DependencyProperty TableNameProperty = DependencyProperty.Register("TableName", typeof(string), typeof(SearchControl2), new PropertyMetadata(null));

        #endregion
    }
}
