// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// the extension methods view models call on themselves: this.RaisePropertyChanged(x => x.Prop),
// this.RaisePropertiesChanged(), this.GetService<T>(), this.RaiseCanExecuteChanged(x => x.Method()),
// this.GetCommand, IsInDesignMode.
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using DevExpress.Mvvm.POCO.Internal;

namespace DevExpress.Mvvm.POCO {
    public static class POCOViewModelExtensions {
        public static bool IsInDesignMode(this object viewModel) {
            return ViewModelBase.IsInDesignModeStatic;
        }

        public static void RaisePropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> propertyExpression) {
            RaisePropertyChangedCore(viewModel, GetPropertyName(propertyExpression));
        }
        public static void RaisePropertiesChanged<T>(this T viewModel) {
            RaisePropertyChangedCore(viewModel, string.Empty);
        }

        static void RaisePropertyChangedCore(object viewModel, string propertyName) {
            if(viewModel is IPOCOViewModel poco)
                poco.RaisePropertyChanged(propertyName);
            else if(viewModel is BindableBase bindable)
                bindable.RaisePropertyChangedInternal(propertyName);
            else if(viewModel is INotifyPropertyChanged)
                POCOHelper.RaiseBasePropertyChanged(viewModel, propertyName);
            else
                throw new ViewModelSourceException("Object doesn't implement IPOCOViewModel.");
        }

        static string GetPropertyName(LambdaExpression expression) {
            return BindableBase.GetPropertyNameFast(expression);
        }

        public static void SetParentViewModel(this object viewModel, object parentViewModel) {
            ISupportParentViewModel target = viewModel as ISupportParentViewModel;
            if(target == null)
                throw new ViewModelSourceException("Object doesn't implement ISupportParentViewModel.");
            target.ParentViewModel = parentViewModel;
        }

        // Services -------------------------------------------------------------------------------
        public static TService GetService<TService>(this object viewModel) where TService : class {
            return GetServiceContainer(viewModel).GetService<TService>();
        }
        public static TService GetService<TService>(this object viewModel, string key) where TService : class {
            return GetServiceContainer(viewModel).GetService<TService>(key);
        }
        public static TService GetService<TService>(this object viewModel, ServiceSearchMode searchMode) where TService : class {
            return GetServiceContainer(viewModel).GetService<TService>(searchMode);
        }
        public static TService GetRequiredService<TService>(this object viewModel) where TService : class {
            return GetServiceContainer(viewModel).GetRequiredService<TService>();
        }
        public static TService GetRequiredService<TService>(this object viewModel, string key) where TService : class {
            return GetServiceContainer(viewModel).GetRequiredService<TService>(key);
        }
        static IServiceContainer GetServiceContainer(object viewModel) {
            ISupportServices supportServices = viewModel as ISupportServices;
            if(supportServices == null)
                throw new ViewModelSourceException("Object doesn't implement ISupportServices.");
            return supportServices.ServiceContainer;
        }

        // Commands -------------------------------------------------------------------------------
        public static void RaiseCanExecuteChanged<T>(this T viewModel, Expression<Action<T>> methodExpression) {
            (GetCommandCore(viewModel, methodExpression) as IDelegateCommand)?.RaiseCanExecuteChanged();
        }
        public static IDelegateCommand GetCommand<T>(this T viewModel, Expression<Action<T>> methodExpression) {
            return GetCommandCore(viewModel, methodExpression) as IDelegateCommand;
        }

        static ICommand GetCommandCore(object viewModel, LambdaExpression methodExpression) {
            MethodCallExpression call = methodExpression.Body as MethodCallExpression;
            if(call == null)
                throw new ArgumentException("Method call expression is expected.", "methodExpression");
            MethodInfo method = call.Method;
            DataAnnotations.CommandAttribute attribute = method.GetCustomAttribute<DataAnnotations.CommandAttribute>(true);
            string name = !string.IsNullOrEmpty(attribute?.Name) ? attribute.Name : method.Name + "Command";
            PropertyDescriptor property = TypeDescriptor.GetProperties(viewModel)[name];
            if(property == null)
                throw new ViewModelSourceException("Command not found: " + name);
            return property.GetValue(viewModel) as ICommand;
        }
    }

    public class ViewModelSourceException : Exception {
        public ViewModelSourceException(string message) : base(message) { }
    }
}
