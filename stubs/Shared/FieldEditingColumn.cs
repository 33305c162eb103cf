// Part of the grid stand-ins (DevExpress WPF Grid and Syncfusion SfDataGrid, not served by any registry here),
// compiled into both DevExpress.Xpf.Grid and Syncfusion.SfGrid.WPF: the editing half of a WPF DataGrid column
// that edits one field of a record. Its editing element remembers the value it started from and the field's
// type, and gives back what the user typed as that type.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StandIns.Grids
{
    internal abstract class FieldEditingColumn : DataGridColumn
    {
        /// <summary>State of an editing element: the value it started from and the field's type.</summary>
        protected sealed class EditorState
        {
            public object Original;
            public string OriginalText;
            public Type Type;
        }

        /// <summary>A borderless text box holding the value as text (the state keeps that text).</summary>
        protected static TextBox TextEditor(object value, EditorState state)
        {
            var box = new TextBox { Text = Convert.ToString(value, CultureInfo.CurrentCulture), BorderThickness = new Thickness(0), Padding = new Thickness(0) };
            state.OriginalText = box.Text;
            return box;
        }

        protected static DatePicker DateEditor(object value)
            => new DatePicker { SelectedDate = value is DateTime date ? date : (DateTime?)null, BorderThickness = new Thickness(0) };

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            if (editingElement is TextBox box)
            {
                box.Focus();
                if (editingEventArgs is TextCompositionEventArgs typed)
                {
                    box.Text = typed.Text;
                    box.Select(box.Text.Length, 0);
                }
                else box.SelectAll();
            }
            else editingElement.Focus();
            return (editingElement.Tag as EditorState)?.Original;
        }

        /// <summary>The value a date picker or text box holds, as the field's type when the text reads as one; false
        /// when unchanged.</summary>
        protected static bool ReadField(FrameworkElement element, EditorState state, out object value)
        {
            value = null;
            switch (element)
            {
                case DatePicker picker:
                    value = picker.SelectedDate;
                    return !Equals(value, state.Original as DateTime?);
                case TextBox box:
                    if (box.Text == state.OriginalText) return false;
                    value = ParseText(box.Text, state.Type);
                    return true;
            }
            return false;
        }

        private static object ParseText(string text, Type type)
        {
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (plain == typeof(string) || plain == typeof(object)) return text;
            if (string.IsNullOrWhiteSpace(text)) return plain != type || !type.IsValueType ? null : (object)text;
            try { return plain.IsEnum ? Enum.Parse(plain, text, true) : Convert.ChangeType(text, plain, CultureInfo.CurrentCulture); }
            catch (Exception) { return text; }
        }
    }
}
