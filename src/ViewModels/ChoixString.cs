/*
 * Provides a bindable pair of an integer ID and a label, plus a converter between a bound sequence
 * and a collection of those pairs. Convert copies the source into a new List<object>. ConvertBack
 * expects that same List<object> back and casts each item to ChoixString, collecting them into a
 * new ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using DevExpress.Mvvm;
using System.Windows.Markup;
using System.Collections.ObjectModel;

namespace Galvalia.ViewModels
{
    public class ChoixString : BindableBase
    {
        private int _value;
        private string _name;
        public int ValeurID
        {
            get { return _value; }

            set { SetProperty(ref _value, value, nameof(ValeurID)); }
        }

        public string libelle
        {
            get { return _name; }

            set { SetProperty(ref _name, value, nameof(libelle)); }
        }
    }

    public class SelectedItemsConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets XAML use the converter inline as a markup
            // extension, with no resource declaration.
            return this;
        }

        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return new List<object>((IEnumerable<object>)value);
            }

            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<ChoixString> list = new ObservableCollection<ChoixString>();
            // A null value gives an empty collection, not null; a value of another type makes this
            // cast throw.
            List<object> itms = (List<object>)value;
            if (itms != null)
            {
                foreach (var itemProvider in itms)
                {
                    list.Add((ChoixString)itemProvider);
                }
            }

            return list;
        }

        #endregion
    }

}
