/*
 * Three WPF converters that are also markup extensions, so XAML can create them inline, decide
 * from a DevExpress grid row's indicator state, row handle and amounts whether row buttons are
 * enabled and whether a delete button is shown. The single-value forms read only the indicator
 * state, or the RowData for visibility. The multi-binding forms also read the row handle, where
 * int.MinValue + 1 is the grid's new item row handle, and boxed decimal amounts. Each Convert
 * catches any exception, such as a bad cast from elements bound in the wrong order, and falls back
 * to a fixed result; no multi-binding converts back.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Data;

namespace Galvalia
{
    #region EnabledConvert
    // The dependency converter
    [MarkupExtensionReturnType(typeof(bool))]
    public class EnabledbuttonobtConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// True only for Changed, AutoFilterRow or Error; any other state, or a value that is not
        /// an IndicatorState, gives false. FocusedError counts only in the multi-value form below.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is IndicatorState)
                {
                    if (value.Equals(IndicatorState.Changed) ||
                       value.Equals(IndicatorState.AutoFilterRow) || value.Equals(IndicatorState.Error))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Expects exactly [indicator state, row handle, amount A, amount B, selector], where the
        /// selector chooses which amount must be a positive decimal.
        /// </summary>
        public Object Convert(Object[] values, Type targetType,
                                        Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values == null) { return false; }
                var number = mycalcul.Count(values);
                if (values != null && mycalcul.Count(values) == 5)
                {
                    // A missing or mistyped element makes these casts throw, and the catch then
                    // turns that into false.
                    IndicatorState mystate = (IndicatorState)values[0];
                    bool isNewItem = (int)values[1] == int.MinValue + 1;

                    var no = (int)values[4];
                    // The new item row qualifies in any state except None; other rows need
                    // FocusedError, Changed, AutoFilterRow or Error.
                    if ((isNewItem && !mystate.Equals(IndicatorState.None)) || mystate.Equals(IndicatorState.FocusedError) ||
                        mystate.Equals(IndicatorState.Changed) || mystate.Equals(IndicatorState.AutoFilterRow) ||
                        mystate.Equals(IndicatorState.Error))
                    {
                        // Example: [Changed, 5, 10m, 0m, 1] gives true through values[2]; the same
                        // array with selector 2 checks values[3] = 0m and gives false. An amount
                        // boxed as int or double fails the decimal test and gives false.
                        if (no == 1)
                        {
                            if (values[2] is decimal && (decimal)values[2] > 0)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (values[3] is decimal && (decimal)values[3] > 0)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
            }
                return false;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter,
                                           System.Globalization.CultureInfo culture)
        {
            // Returns the value unchanged, while the multi-value ConvertBack throws.
            return value;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the instance itself, so each XAML use of the markup extension gets its own
        /// converter object.
        /// </summary>
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
    #endregion

    #region EnabledConvert
    // The dependency converter
    [MarkupExtensionReturnType(typeof(Boolean))]
    public class EnabledbuttonokConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Same state rule as the single-value form of the converter above: Changed, AutoFilterRow
        /// or Error give true.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is IndicatorState)
                {
                    if (value.Equals(IndicatorState.Changed) ||
                       value.Equals(IndicatorState.AutoFilterRow) || value.Equals(IndicatorState.Error))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Expects exactly [indicator state, row handle, amount A, amount B] with no selector, and
        /// both amounts must be positive decimals. Example: [Error, 3, 2m, 0m] gives false, [Error,
        /// 3, 2m, 1m] gives true.
        /// </summary>
        public Object Convert(Object[] values, Type targetType,
                                        Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values != null && mycalcul.Count(values) == 4)
                {
                    IndicatorState mystate = (IndicatorState)values[0];
                    bool isNewItem = (int)values[1] == int.MinValue + 1;
                    // Same row rule as the five-element converter above: the new item row in any
                    // state but None, or FocusedError, Changed, AutoFilterRow or Error.
                    if ((isNewItem && !mystate.Equals(IndicatorState.None)) || mystate.Equals(IndicatorState.FocusedError) ||
                        mystate.Equals(IndicatorState.Changed) || mystate.Equals(IndicatorState.AutoFilterRow) ||
                        mystate.Equals(IndicatorState.Error))
                    {
                        if ((values[2] is Decimal) && (values[3] is Decimal))
                        {
                            decimal val1 = (decimal)values[2];
                            decimal val2 = (decimal)values[3];
                            if (val1 > 0 && val2 > 0)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter,
                                           System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
    #endregion

    #region VisibilityBt Suppression

    // The dependency converter
    [MarkupExtensionReturnType(typeof(Visibility))]
    public class VisibilitybtdeleteConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Takes a RowData: any row except the new item row shows the button, and a value that is
        /// not a RowData collapses it.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is RowData)
                {
                    if (!(value as RowData).IndicatorState.Equals(IndicatorState.NewItemRow))
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
            // After an exception the button stays visible, whereas an unmatched value collapses
            // it.
            return Visibility.Visible;
        }

        /// <summary>
        /// Element order here is [row handle, indicator state], the reverse of the two converters
        /// above.
        /// </summary>
        public Object Convert(Object[] values, Type targetType,
                                        Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values != null && mycalcul.Count(values) == 2)
                {
                    var no = (int)values[0];
                    IndicatorState mystate = (IndicatorState)values[1];
                    bool isNewItem = no == int.MinValue + 1;

                    // Visible only for an existing row whose state is neither Error nor None.
                    // Example: [7, Changed] gives Visible; [int.MinValue + 1, Changed] and [7,
                    // None] give Collapsed.
                    if (!isNewItem && !mystate.Equals(IndicatorState.Error) && !mystate.Equals(IndicatorState.None))
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
            return Visibility.Visible;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter,
                                           System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }


        #endregion
}
