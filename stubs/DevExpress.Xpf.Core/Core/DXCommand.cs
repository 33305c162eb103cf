// Stand-in for DevExpress WPF (not served by any registry here): the DXCommand markup extension, which
// XAML uses without a prefix (its namespace is mapped into the WPF presentation schema). It gives a
// command that runs the Execute expression - method calls on the DataContext, such as
// 'loadgrid2(null)' - and answers CanExecute with the CanExecute expression (true when empty).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "DevExpress.Xpf.DXBinding")]

namespace DevExpress.Xpf.DXBinding
{
    public class DXCommandExtension : MarkupExtension
    {
        public DXCommandExtension() { }
        public DXCommandExtension(string execute) { Execute = execute; }

        /// <summary>Statements run on Execute, separated by ';': calls of the DataContext's methods with literal arguments or @parameter.</summary>
        public string Execute { get; set; }
        /// <summary>A call of a DataContext method returning bool (empty: always true).</summary>
        public string CanExecute { get; set; }

        /// <summary>Binds to the target's DataContext and turns it into the command.</summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding { Converter = new DataContextToCommandConverter(this), Mode = BindingMode.OneWay };
            return binding.ProvideValue(serviceProvider);
        }

        sealed class DataContextToCommandConverter : IValueConverter
        {
            readonly DXCommandExtension owner;
            public DataContextToCommandConverter(DXCommandExtension owner) { this.owner = owner; }
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => new ExpressionCommand(value, owner.Execute, owner.CanExecute);
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => throw new NotSupportedException();
        }

        sealed class ExpressionCommand : ICommand
        {
            readonly object source;
            readonly string execute;
            readonly string canExecute;

            public ExpressionCommand(object source, string execute, string canExecute)
            {
                this.source = source; this.execute = execute; this.canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                if (source == null) return false;
                if (string.IsNullOrWhiteSpace(canExecute)) return true;
                return Run(canExecute, parameter) is bool b && b;
            }

            public void Execute(object parameter)
            {
                if (source != null && !string.IsNullOrWhiteSpace(execute))
                    Run(execute, parameter);
            }

            object Run(string statements, object parameter)
            {
                object result = null;
                foreach (string statement in statements.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
                    result = Call(statement, parameter);
                return result;
            }

            /// <summary>Calls name(arg, ...) on the DataContext; a bare name reads a property.</summary>
            object Call(string statement, object parameter)
            {
                // Only two forms are understood: a bare property name, or a method call whose
                // arguments are literals, null, true, false or @parameter. DevExpress's DXCommand
                // parses a full expression language with operators, property paths and nested
                // calls, and none of these work in this stub.
                int open = statement.IndexOf('(');
                if (open < 0)
                    return source.GetType().GetProperty(statement)?.GetValue(source);
                string name = statement.Substring(0, open).Trim();
                int close = statement.LastIndexOf(')');
                string argText = close > open ? statement.Substring(open + 1, close - open - 1) : string.Empty;
                object[] args = SplitArguments(argText).Select(a => Literal(a, parameter)).ToArray();
                MethodInfo method = source.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method == null)
                    throw new MissingMethodException(source.GetType().Name, name);
                ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < args.Length; i++)
                    args[i] = ConvertTo(args[i], parameters[i].ParameterType);
                return method.Invoke(source, args);
            }

            static IEnumerable<string> SplitArguments(string text)
            {
                if (string.IsNullOrWhiteSpace(text)) yield break;
                int start = 0; char quote = '\0';
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (quote != '\0') { if (c == quote) quote = '\0'; }
                    else if (c == '\'' || c == '"') quote = c;
                    else if (c == ',') { yield return text.Substring(start, i - start).Trim(); start = i + 1; }
                }
                yield return text.Substring(start).Trim();
            }

            static object Literal(string text, object parameter)
            {
                if (text == "null") return null;
                if (text == "true") return true;
                if (text == "false") return false;
                if (text == "@parameter") return parameter;
                if (text.Length >= 2 && (text[0] == '\'' || text[0] == '"') && text[text.Length - 1] == text[0])
                    return text.Substring(1, text.Length - 2);
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
                if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d)) return d;
                return text;
            }

            static object ConvertTo(object value, Type type)
            {
                if (value == null || type.IsInstanceOfType(value)) return value;
                Type target = Nullable.GetUnderlyingType(type) ?? type;
                return value is IConvertible ? System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture) : value;
            }
        }
    }
}
