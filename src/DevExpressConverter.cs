/*
 * WPF glue for DevExpress grids and dock panels, driven by a list of Column descriptors. Each
 * Column carries a FieldType and an optional mask. Three value converters read that descriptor to
 * choose a column filter mode, an auto-filter clause and an editor settings object, so a grid
 * bound to a collection of Columns can be built from XAML. GridUpdateService lets view models
 * suspend and resume grid refreshes through a bound GridControl, and ColorToAppearanceConverter
 * supplies a fixed tab appearance. Every converter returns itself from ProvideValue, so it can be
 * written inline in XAML as a markup extension.
 */
using System;
using System.Linq;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Data;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors.Settings;
using System.Windows.Media;
using static System.Net.Mime.MediaTypeNames;
using DevExpress.Xpf.Docking;
using DevExpress.Mvvm.UI;
using System.Windows.Threading;
using System.Data.SqlTypes;

namespace Galvalia
{
    public class ColorToAppearanceConverter : MarkupExtension, IMultiValueConverter
    {
        Color color = (Color)ColorConverter.ConvertFromString("#00C000");
        /// <summary>
        /// The bound values, target type and parameter are ignored. Every call builds a new
        /// Appearance: the active tab is bold black text on white with a blue tab color, and other
        /// tabs are semi-bold black on a white tab color, all at size 14. Any exception while
        /// building it yields null.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                Appearance appearance = new Appearance()
                {
                    Active = new AppearanceObject()
                    {
                        Foreground = Brushes.Black,
                        FontWeight = FontWeights.Bold,
                        FontSize = 14,
                        TabBackgroundColor = Colors.Blue,
                        Background = Brushes.White
                    },
                    Normal = new AppearanceObject()
                    {
                        Foreground = Brushes.Black,
                        FontWeight = FontWeights.DemiBold,
                        FontSize = 14,
                        TabBackgroundColor = Colors.White
                    }
                };
                return appearance;
            }
            catch
            {

                return null;
            }

        }

        public object[] ConvertBack(object? value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class GridUpdateService : ServiceBase, IGridUpdateService
    {
        /// <summary>
        /// GridControl is registered as a dependency property so the grid can be supplied by a XAML
        /// binding. While it is null, both update calls do nothing.
        /// </summary>
        public static readonly DependencyProperty GridControlProperty = DependencyProperty.Register("GridControl", typeof(GridControl), typeof(GridUpdateService));

        public DevExpress.Xpf.Grid.GridControl GridControl
        {
            get { return (DevExpress.Xpf.Grid.GridControl)GetValue(GridControlProperty); }
            set { SetValue(GridControlProperty, value); }
        }


        /// <summary>
        /// Dispatcher.Invoke runs the call synchronously on the service's UI thread. A view model
        /// on a worker thread can therefore call it, and the grid has stopped refreshing before the
        /// call returns. Pair each BeginUpdate with an EndUpdate, because the grid holds back data
        /// refreshes until EndDataUpdate runs.
        /// </summary>
        public void BeginUpdate()
        {
            Dispatcher.Invoke(() =>
            {
                if (GridControl != null)
                    (GridControl).BeginDataUpdate();
            });
        }

        /// <summary>
        /// This releases the suspension started by BeginUpdate, again on the UI thread, and the
        /// grid then applies the data changes made in between.
        /// </summary>
        public void EndUpdate()
        {
            Dispatcher.Invoke(() =>
            {
                if (GridControl != null)
                    (GridControl).EndDataUpdate();
            });
        }
    }
    public class Column
    {
        public string FieldName { get; set; }
        public string Header { get; set; }
        public string? Mask { get; set; }
        public FieldTypes FieldType { get; set; }
        public int Modefilterrow { get; set; }
        public int Width { get; set; }
        public int MinWidth { get; set; }
        public int MaxWidth { get; set; }
        public bool Istotal { get; set; }
        public bool ShowCriteria { get; set; }

        /// <summary>
        /// Width, MinWidth and MaxWidth all default to 100, so a column built without them is fixed
        /// at 100 wide. Modefilterrow is not set here and stays 0. The ShowCriteria parameter hides
        /// the property of the same name, which is why the assignment needs the this qualifier.
        /// </summary>
        public Column(string field, string header, FieldTypes type, string? mask = null, int _Width = 100,int _MinWidth = 100, int _MaxWidth = 100
            ,bool istotal = false,bool ShowCriteria = false)
        {
            FieldName = field;
            Header = header;
            FieldType = type;
            Width = _Width;
            MinWidth = _MinWidth;
            MaxWidth = _MaxWidth;
            Mask = mask;
            Istotal = istotal;
            this.ShowCriteria = ShowCriteria;
        }
    }

    public class ModefilterColumnToModeConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        public DevExpress.Data.Filtering.Helpers.ClauseType? AutoFilterCriteria { get; set; }
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
                 // A null value yields null. String and Int columns filter on the displayed text,
                 // while Decimal and every other type filter on the underlying value. So an Int
                 // column is filtered by its formatted text, not by numeric equality.
                 if (value == null) return null;
            return ((Column)value).FieldType switch

            {
                FieldTypes.String => ColumnFilterMode.DisplayText,
                FieldTypes.Int =>  ColumnFilterMode.DisplayText,
                FieldTypes.Decimal => ColumnFilterMode.Value,
                _ => ColumnFilterMode.Value

             };
        }

        public object ConvertBack(object? value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

    }
    public class ModefilterrowToModeConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        public DevExpress.Data.Filtering.Helpers.ClauseType? AutoFilterCriteria { get; set; }
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This follows the same split as the filter-mode converter: String and Int columns get
            // a Contains clause, and all other types get Equals. Example: typing 23 in the filter
            // row of an Int column matches 1234, while in a Decimal column it matches only 23.
            if (value == null) return null;
            return ((Column)value).FieldType switch

            {
                FieldTypes.String => DevExpress.Data.Filtering.Helpers.ClauseType.Contains,
                FieldTypes.Int => DevExpress.Data.Filtering.Helpers.ClauseType.Contains,
                FieldTypes.Decimal => DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                _ => DevExpress.Data.Filtering.Helpers.ClauseType.Equals

            };
        }

        public object ConvertBack(object? value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

    }
    public class FieldTypeToEditSettingsConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each call creates a new settings object. String and Int get left-aligned text
            // editors. Decimal and Date use the column Mask as their display format. Bool gets a
            // two-state check box that shows null as unchecked. Any FieldTypes value not listed
            // throws ArgumentOutOfRangeException, so a new enum member needs its own case here.
            if (value == null) return null;
            var column = ((Column)value);
            return column.FieldType switch

            {
                FieldTypes.String => new TextEditSettings() { HorizontalContentAlignment = EditSettingsHorizontalAlignment.Left, },
                FieldTypes.Int => new TextEditSettings() { HorizontalContentAlignment = EditSettingsHorizontalAlignment.Left, },
                FieldTypes.Decimal =>  new SpinEditSettings() { DisplayFormat = column.Mask },
                FieldTypes.Date =>  new DateEditSettings() { DisplayFormat = column.Mask },
                FieldTypes.Bool =>  new CheckEditSettings() { IsThreeState = false,NullValue = false},
                _ => throw new ArgumentOutOfRangeException()

            };
        }

        public object ConvertBack(object? value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

    }
}
