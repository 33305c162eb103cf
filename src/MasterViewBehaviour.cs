/*
 * Configures a Syncfusion SfDataGrid from a stored view definition: its columns, sort order,
 * fonts, colours, filter row, column sizing and a bottom summary row. The definition comes from
 * mydbinit.GetMasterview, called with the Classename and Masterviewid properties and a
 * departmentContext that is created on first use and then reused. myrefrech does all the work. It
 * runs on the grid's first Loaded event and again whenever a "Myviewrefrech" string arrives
 * through the DevExpress Messenger. A message also sets Myfirst to false, so existing sort
 * descriptions are cleared and ItemsSource is detached and reattached around the new ones. Column
 * changes are bracketed by Columns.Suspend and Resume, and Resume sits in a finally block, so it
 * runs even when loading fails.
 */
using Syncfusion.Data;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Collections.Generic;
using Galvalia.Model;
using System.Collections.ObjectModel;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using DevExpress.Mvvm;
using Galvalia.Common;

namespace Galvalia
{
    /// <summary>
    /// Both inputs are dependency properties, so they can be bound in XAML. Nothing is built until
    /// the grid raises Loaded or a refresh message arrives.
    /// </summary>
    public class MasterViewBehaviour : Behavior<Syncfusion.UI.Xaml.Grid.SfDataGrid>
    {
        /// <summary>
        /// Passed with Masterviewid to mydbinit.GetMasterview to choose the view definition.
        /// Defaults to null.
        /// </summary>
        public static readonly DependencyProperty ClassenameProperty =
          DependencyProperty.Register("Classename", typeof(string), typeof(MasterViewBehaviour), new PropertyMetadata(null));

        /// <summary>
        /// Registered with PropertyMetadata(0), so the default value comes from the metadata and
        /// matches the int type.
        /// </summary>
        public static readonly DependencyProperty MasterviewidProperty =
          DependencyProperty.Register("Masterviewid", typeof(int), typeof(MasterViewBehaviour), new PropertyMetadata(0));
        /// <summary>
        /// Defaults to false. When true, myrefrech adds the stored sort descriptions to the
        /// existing ones and leaves ItemsSource attached. Every "Myviewrefrech" message sets it
        /// back to false before rebuilding.
        /// </summary>
        public static readonly DependencyProperty MyfirstProperty =
DependencyProperty.Register("Myfirst", typeof(bool), typeof(MasterViewBehaviour), new PropertyMetadata(false));
        /// <summary>
        /// Backing field for mycontext. It is created on first access and shared by every later
        /// refresh.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Last definition returned by GetMasterview. When it is null, columns, summaries and
        /// sorting are all left as they were.
        /// </summary>
        private masterview Masterview;
        /// <summary>
        /// Re-entry guard for CustomMethod. It is true only while a message-driven rebuild runs, so
        /// a message arriving during that rebuild returns at once.
        /// </summary>
        private bool isencoure;
         /// <summary>
         /// Visible column definitions of the current view, sorted by ordree. The list is replaced
         /// on each rebuild.
         /// </summary>
         private List<masterviewdet> mydet;

        public MasterViewBehaviour()
        {

        }
        /// <summary>
        /// Lazily creates the context, so a behaviour that never builds never creates one.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
        }
        public string Classename
        {
            get { return (string)GetValue(ClassenameProperty); }
            set { SetValue(ClassenameProperty, value); }
        }

        public int Masterviewid
        {
            get { return (int)GetValue(MasterviewidProperty); }
            set { SetValue(MasterviewidProperty, value); }
        }
        public bool Myfirst
        {
            get { return (bool)GetValue(MyfirstProperty); }
            set { SetValue(MyfirstProperty, value); }
        }

        /// <summary>
        /// Loaded drives the first build. The Messenger registration lets other code ask for a
        /// rebuild by sending a string message.
        /// </summary>
        protected override void OnAttached()
        {
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
            Messenger.Default.Register<string>(this, CustomMethod);
        }
        /// <summary>
        /// Lets AssociatedObject_Loaded build the grid only once. Loaded can fire again when the
        /// grid re-enters the visual tree, and those repeats are ignored; later rebuilds come only
        /// through messages.
        /// </summary>
        private bool firstload = true;
        private Brush backcolorcell = new BrushConverter().ConvertFrom("#FF0000") as SolidColorBrush;
        /// <summary>
        /// Only the exact string "Myviewrefrech" triggers a rebuild; any other non-null string only
        /// resets the guard. If the rebuild throws, the catch clears isencoure, so later messages
        /// are still handled.
        /// </summary>
        private void CustomMethod(string Data)
        {
            try
            {
                if (Data == null)
                {
                    return;
                }
                if (isencoure)
                {
                    return;
                }
                if (Data == "Myviewrefrech")
                {
                    // Forces the path that clears the current sort and detaches the rows while the
                    // stored sort is reapplied.
                    Myfirst = false;
                    isencoure = true;
                    myrefrech();

                }
                // Reached for every non-null message that got past the guard, so the flag is false
                // again after each handled call.
                isencoure = false;

            }
            catch (Exception)
            {

                isencoure = false;
            }


        }

        private void AssociatedObject_AutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e)
        {
        }
        /// <summary>
        /// Rebuilds the grid in a fixed order. It loads the definition, clears columns and summary
        /// rows, applies sorting and then the grid-wide appearance. It then adds one column per
        /// visible detail, with its summary entries. Last it adds the summary row and its cell
        /// style.
        /// </summary>
        void myrefrech()
        {
            try
            {
                // Suspends column updates while columns are removed and added. The matching Resume
                // is in the finally block.
                this.AssociatedObject.Columns.Suspend();

                // Fetched again on every call, each time with the same context.
                Masterview = mydbinit.GetMasterview(Classename, Masterviewid, mycontext);
                if (Masterview != null)
                {
                    var maview = Masterview;

                    // Hidden details are dropped here. ordree sets the left-to-right column order.
                    mydet = Masterview.Mymasterviewdet.Where(x => x.visible == true).OrderBy(x => x.ordree).ToList();
                    FontFamilyConverter converter = new FontFamilyConverter();
                    // Columns and summary rows are cleared before new ones are added, so a rebuild
                    // does not append to the previous layout.
                    this.AssociatedObject.Columns.Clear();

                    this.AssociatedObject.TableSummaryRows.Clear();

                    if (Masterview.masterviewtrie != null)
                    {
                        // Holds the current rows so they can be put back after the sort
                        // descriptions are replaced.
                        var itemssource = this.AssociatedObject.ItemsSource;
                        if (!Myfirst)
                        {

                            // Detaches the rows and empties the sort list, so the new descriptions
                            // are all in place before the rows come back below.
                            this.AssociatedObject.ItemsSource = null;
                            this.AssociatedObject.SortColumnDescriptions.Clear();
                        }

                        // Sort keys are added in ordree order, so the first one is the primary
                        // sort. Only a tritype of exactly "Descending" sorts downward; any other
                        // value, null included, sorts upward.
                        foreach (var opt in Masterview.masterviewtrie.OrderBy(x => x.ordree))
                        {
                            ListSortDirection sortdir = ListSortDirection.Ascending;
                            if (opt.tritype == "Descending")
                            {
                                sortdir = ListSortDirection.Descending;
                            }
                            SortColumnDescription mysortcol = new SortColumnDescription();
                            mysortcol.ColumnName = opt.libelle;
                            mysortcol.SortDirection = sortdir;
                            this.AssociatedObject.SortColumnDescriptions.Add(mysortcol);
                        }
                        if (!Myfirst)
                        {
                            this.AssociatedObject.ItemsSource = itemssource;
                        }
                    }


                    // Collects the summary columns built in the column loop. Both the title
                    // builder and the summary row below read it.
                    var sumcol = new ObservableCollection<ISummaryColumn>();


                    this.AssociatedObject.RowHeight = (double)maview.rowheight;
                    this.AssociatedObject.FontFamily = converter.ConvertFromString(maview.fontfamily) as FontFamily;
                    this.AssociatedObject.FontSize = (double)maview.fontsize;
                    // isgras chooses Bold; otherwise DemiBold is used, so the grid text is never
                    // set to Normal weight here.
                    if (maview.isgras)
                    {
                        this.AssociatedObject.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        this.AssociatedObject.FontWeight = FontWeights.DemiBold;
                    }
                    Color mycolor = (Color)ColorConverter.ConvertFromString(System.Drawing.Color.Black.Name);
                    if (maview.fontcolor != null)
                    {
                        mycolor = (Color)ColorConverter.ConvertFromString(maview.fontcolor);
                    }
                    Brush colorbrach = new SolidColorBrush(mycolor);
                    // Null or empty selection colours keep the grid's current brushes. The != test
                    // compares brush references, so a new brush is assigned only when it is a
                    // different object.
                    if (maview.selectedrowcolor != null && maview.selectedrowcolor != "")
                    {
                        var brushselection = new BrushConverter().ConvertFrom(maview.selectedrowcolor) as Brush;
                        if (brushselection != this.AssociatedObject.RowSelectionBrush)
                        {
                            this.AssociatedObject.RowSelectionBrush = brushselection;
                        }
                    }
                    if (maview.selectedcontentrowcolor != null && maview.selectedcontentrowcolor != "")
                    {
                        var brushselection = new BrushConverter().ConvertFrom(maview.selectedcontentrowcolor) as Brush;
                        if (brushselection != this.AssociatedObject.SelectionForegroundBrush)
                        {

                            this.AssociatedObject.SelectionForegroundBrush = brushselection;
                        }
                    }

                    // A null value leaves the grid's filter row setting untouched. An unrecognised
                    // string falls through to None.
                    if (maview.filterrowposition != null)
                    {
                        FilterRowPosition filterrowposition = FilterRowPosition.None;
                        switch (maview.filterrowposition)
                        {
                            case "FixedTop":
                                filterrowposition = FilterRowPosition.FixedTop;
                                break;
                            case "Bottom":
                                filterrowposition = FilterRowPosition.Bottom;
                                break;
                            case "Top":
                                filterrowposition = FilterRowPosition.Top;
                                break;
                            case "None":
                                filterrowposition = FilterRowPosition.None;
                                break;

                        }
                        this.AssociatedObject.FilterRowPosition = filterrowposition;

                    }
                    // These three flags are copied on every rebuild, whatever their previous
                    // values.
                    this.AssociatedObject.AllowFiltering = maview.allowfiltercolumn;
                    this.AssociatedObject.AllowSorting = maview.allowSorting;
                    this.AssociatedObject.AllowResizingColumns = maview.allowresizecolumn;

                    // True until the first visible column is handled. This adds at most one
                    // row-count summary, bound to that first column, and none when mydet is empty.
                    var conter = true;
                    // One group size of 3, shared by every decimal column. With the separators and
                    // three decimals set below, 1234567.5 displays as "1 234 567.500".
                    var GridNumericCol = new Int32Collection();
                    GridNumericCol.Add(3);
                    foreach (var det in mydet)
                    {
                        GridColumn mygc;
                       
                        // coltype holds a .NET type name. Decimal, DateTime and Boolean get
                        // dedicated column types; every other value, null included, becomes a text
                        // column.
                        if (det.coltype == "System.Decimal")
                        {
                            GridNumericColumn gc = new GridNumericColumn();
                            gc.HeaderText = det.caption;
                            gc.MappingName = det.libelle;
                            gc.NumberDecimalDigits = 3;
                            gc.NumberDecimalSeparator = ".";
                            gc.NumberGroupSeparator = " ";
                            gc.NumberGroupSizes = GridNumericCol;
                            gc.TextAlignment = TextAlignment.Right;
                            mygc = gc;

                            // With a displayformat, the cell display goes through CustomConverter
                            // with the format as ConverterParameter. The binding is one-way, so
                            // displayed text never writes back to the item.
                            if (!String.IsNullOrEmpty(det.displayformat))
                            {
                                Binding mytest = new Binding(det.libelle);
                                mytest.Mode = BindingMode.OneWay;
                                mytest.ConverterParameter = det.displayformat;
                                mytest.Converter = new CustomConverter();

                                mygc.DisplayBinding = mytest;

                            }
                            // Takes a shared style from application resources. If the key is
                            // missing, the lookup yields null and CellStyle is set to null.
                            if (det.libelle == "netapayer")
                            {
                                var temp = Application.Current.Resources["netapayerCellStyle"] as Style;
                                mygc.CellStyle = temp;
                            }
                            
                           
                        }
                        else if (det.coltype == "System.DateTime")
                        {
                            // Without a displayformat, dates use the pattern day/month/four-digit
                            // year.
                            if (!String.IsNullOrEmpty(det.displayformat))
                            {
                                GridDateTimeColumn gc = new GridDateTimeColumn();
                                gc.HeaderText = det.caption;
                                gc.MappingName = det.libelle;
                                gc.CustomPattern = det.displayformat;
                                mygc = gc;
                            }
                            else
                            {
                                GridDateTimeColumn gc = new GridDateTimeColumn();
                                gc.HeaderText = det.caption;
                                gc.MappingName = det.libelle;
                                gc.CustomPattern = "dd/MM/yyyy";
                                mygc = gc;
                            }
                        }
                        else if (det.coltype == "System.Boolean")
                        {
                            GridCheckBoxColumn gc = new GridCheckBoxColumn();
                            gc.HeaderText = det.caption;
                            gc.MappingName = det.libelle;
                            mygc = gc;
                        }
                        else
                        {
                            GridTextColumn gc = new GridTextColumn();

                            gc.HeaderText = det.caption;
                            gc.MappingName = det.libelle;
                            mygc = gc;

                            // Both status columns share one resource style, looked up the same way
                            // as the decimal style above.
                            if (det.libelle == "etatcommande.libelle"|| det.libelle == "statusreglement.libelle")
                            {
                                var temp = Application.Current.Resources["etatcommandeCellStyle"] as Style;
                                mygc.CellStyle = temp;
                            }
                        }
                        #region align
                        // A null alignment keeps the column's current value, such as Right for
                        // decimal columns. Unrecognised strings give Left, and "Stretch" maps to
                        // Justify.
                        if (det.alignementhorizontal != null)
                        {
                            TextAlignment textAlignment = TextAlignment.Left;
                            switch (det.alignementhorizontal)
                            {
                                case "Left":
                                    textAlignment = TextAlignment.Left;
                                    break;
                                case "Right":
                                    textAlignment = TextAlignment.Right;
                                    break;
                                case "Center":
                                    textAlignment = TextAlignment.Center;
                                    break;
                                case "Stretch":
                                    textAlignment = TextAlignment.Justify;
                                    break;

                            }
                            mygc.TextAlignment = textAlignment;

                        }
                        // A null value keeps the column's default. Unrecognised strings give
                        // Center.
                        if (det.alignementverticale != null)
                        {
                            VerticalAlignment verticalAlignment = VerticalAlignment.Center;
                            switch (det.alignementverticale)
                            {
                                case "Center":
                                    verticalAlignment = VerticalAlignment.Center;
                                    break;
                                case "Bottom":
                                    verticalAlignment = VerticalAlignment.Bottom;
                                    break;
                                case "Top":
                                    verticalAlignment = VerticalAlignment.Top;
                                    break;
                                case "Stretch":
                                    verticalAlignment = VerticalAlignment.Stretch;
                                    break;
                            }
                            mygc.VerticalAlignment = verticalAlignment;

                        }
                        // Unrecognised sizer strings give None. Maximum and minimum widths are set
                        // only in this branch and only when non-zero, so they have no effect when
                        // columnSizer is null.
                        if (det.columnSizer != null)
                        {
                            GridLengthUnitType gridLengthUnitType = GridLengthUnitType.None;
                            switch (det.columnSizer)
                            {
                                case "Auto":
                                    gridLengthUnitType = GridLengthUnitType.Auto;
                                    break;
                                case "AutoLastColumnFill":
                                    gridLengthUnitType = GridLengthUnitType.AutoLastColumnFill;
                                    break;
                                case "AutoWithLastColumnFill":
                                    gridLengthUnitType = GridLengthUnitType.AutoWithLastColumnFill;
                                    break;
                                case "None":
                                    gridLengthUnitType = GridLengthUnitType.None;
                                    break;
                                case "SizeToCells":
                                    gridLengthUnitType = GridLengthUnitType.SizeToCells;
                                    break;
                                case "SizeToHeader":
                                    gridLengthUnitType = GridLengthUnitType.SizeToHeader;
                                    break;
                                case "Star":
                                    gridLengthUnitType = GridLengthUnitType.Star;
                                    break;

                            }

                            mygc.ColumnSizer = gridLengthUnitType;
                            if (det.maxlargeur != 0)
                            {
                                mygc.MaximumWidth = det.maxlargeur;
                            }
                            if (det.minlargeur != 0)
                            {
                                mygc.MinimumWidth = det.minlargeur;
                            }
                           





                        }
                        // largeur becomes a fixed width only when there is no sizer or the sizer
                        // is "None"; otherwise the sizer decides the width.
                        if(det.columnSizer ==null || det.columnSizer == "None")
                        {
                            mygc.Width = det.largeur;
                        }
                       
                        #endregion
                        #region base
                        // Every branch already set HeaderText. It is set again here for whichever
                        // column type was built.
                        mygc.HeaderText = det.caption;
                        // The ordree column sorts by its raw value rather than its displayed text.
                        if (mygc.MappingName == "ordree")
                        {
                            mygc.SortMode = DataReflectionMode.Value;
                        }
                        #endregion
                        #region total

                        if (conter)
                        {

                            // The name "Nbrligne" is what the title builder below looks for. The
                            // count is bound to the first visible column, whatever its type.
                            sumcol.Add(new GridSummaryColumn
                            {
                                Name = "Nbrligne",
                                MappingName = det.libelle,
                                SummaryType = Syncfusion.Data.SummaryType.CountAggregate,
                                Format = "Lignes:{Count:d}"
                            });
                            conter = false;
                        }
                        // Adds a sum shown with three decimals. In the non-standard layout the
                        // caption is part of the format, so a caption "Total" with sum 1234.5
                        // shows "Total : " followed by 1234.500 in the current culture's n3 form.
                        // The standard layout shows only the number.
                        if (det.istotal)
                        {
                            if (!mydbinit.ShowSummarystandard)
                            {
                                sumcol.Add(new GridSummaryColumn
                                {
                                    Name = mygc.MappingName + "sum",
                                    MappingName = mygc.MappingName,
                                    SummaryType = Syncfusion.Data.SummaryType.DoubleAggregate,
                                    Format = det.caption + " : {Sum:n3}"
                                });
                            }
                            else
                            {
                                sumcol.Add(new GridSummaryColumn
                                {
                                    Name = mygc.MappingName + "sum",
                                    MappingName = mygc.MappingName,
                                    SummaryType = Syncfusion.Data.SummaryType.DoubleAggregate,
                                    Format =  "{Sum:n3}"
                                });
                            }
                        }

                        #endregion


                        this.AssociatedObject.Columns.Add(mygc);
                    }
                    // Builds the title for a summary shown as one text row. The title is "TOTAL
                    // " and then one placeholder per summary in sumcol order, joined by " | ". A
                    // count plus a sum named xsum gives "TOTAL   {Nbrligne}", padding, then "|
                    // {xsum}". It stays empty in the standard layout or when sumcol is empty.
                    var mystring = "";
                    if (!mydbinit.ShowSummarystandard)
                    {
                        foreach (var item in sumcol)
                        {
                            if (item.Name == "Nbrligne")
                            {
                                if (mystring != "")
                                {
                                    mystring += " ";
                                }
                                else
                                {
                                    mystring += "TOTAL   ";
                                }
                                mystring += "{Nbrligne}        ";
                            }
                            else
                            {
                                if (mystring != "")
                                {
                                    mystring += " | ";
                                }
                                else
                                {
                                    mystring += "TOTAL   ";
                                }

                                mystring += "{" + item.Name + "}";
                            }

                        }
                    }
                    #region mysumrow
                    // When showsummary is false, the grid has no summary row, because summary rows
                    // were cleared above, and the sumcol and title work goes unused.
                    if (Masterview.showsummary)
                    {
                        // The non-standard layout adds a single text row and skips it when the
                        // title is empty. The standard layout always adds a row with a cell per
                        // summary column, even when sumcol is empty.
                        if (!mydbinit.ShowSummarystandard)
                        {


                            if (mystring != "")
                            {
                                this.AssociatedObject.TableSummaryRows.Add(new GridTableSummaryRow { Title = mystring, ShowSummaryInRow = true, Position = Syncfusion.UI.Xaml.Grid.TableSummaryRowPosition.Bottom, SummaryColumns = sumcol });
                            }
                        }
                        else
                        {

                            this.AssociatedObject.TableSummaryRows.Add(new GridTableSummaryRow { ShowSummaryInRow = false, Position = Syncfusion.UI.Xaml.Grid.TableSummaryRowPosition.Bottom, SummaryColumns = sumcol });
                        }

                        // Default colours are a grey background and border with black text.
                        // backcolorsummary and foregroundsummary replace the first two; the border
                        // stays grey.
                        var mybackcolor = new BrushConverter().ConvertFrom("#808080") as Brush;
                        var myfrontcolor = new BrushConverter().ConvertFrom("#000000") as Brush;
                        var mybordercolor = new BrushConverter().ConvertFrom("#808080") as Brush;
                        if (!String.IsNullOrEmpty(maview.backcolorsummary))
                        {
                            mybackcolor = new BrushConverter().ConvertFrom(maview.backcolorsummary) as Brush;
                        }
                        if (!String.IsNullOrEmpty(maview.foregroundsummary))
                        {
                            myfrontcolor = new BrushConverter().ConvertFrom(maview.foregroundsummary) as Brush;
                        }
                      
                        var mystyle = this.AssociatedObject.TableSummaryCellStyle;
                        // The new style is based on the grid's current summary cell style, so it
                        // inherits those setters and overrides font weight, size and colours.
                        var newStyle = new Style(typeof(GridTableSummaryCell), mystyle);
                        if (maview.isgrassummary)
                        {
                            newStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
                        }
                        else
                        {
                            newStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Normal));
                        }
                        // A zero or negative fontsizesummary adds no setter, so the inherited size
                        // stays.
                        if (maview.fontsizesummary > 0)
                        {
                            newStyle.Setters.Add(new Setter(Control.FontSizeProperty, (double)maview.fontsizesummary));

                        }

                        
                        newStyle.Setters.Add(new Setter(Control.BackgroundProperty, mybackcolor));
                        newStyle.Setters.Add(new Setter(Control.ForegroundProperty, myfrontcolor));
                        newStyle.Setters.Add(new Setter(Control.BorderBrushProperty, mybordercolor));
                        this.AssociatedObject.TableSummaryCellStyle = newStyle;

                        }
                    #endregion

                }
                return;
            }
            catch (Exception ex)
            {
                // Errors from loading or building stop the rebuild. Any columns already added
                // before the error stay in the grid.
                return;

            }
            finally
            {
                // Runs on every exit, including a null definition and a caught exception, so the
                // columns are not left suspended.
                this.AssociatedObject.Columns.Resume();
                GridHelper.RefreshColumns(this.AssociatedObject);
            }
        }

        /// <summary>
        /// firstload is cleared only after myrefrech returns. If an exception escapes its finally
        /// block, this catch swallows it and leaves firstload true, so the next Loaded tries again.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!firstload)
                {
                    return;
                }
                myrefrech();
                firstload = false;

            }
            catch (Exception)
            {


            }
        }
    }
}
