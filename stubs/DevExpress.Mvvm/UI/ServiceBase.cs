// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// ServiceBase, the base of the services a view declares in Interaction.Behaviors: it registers
// itself (keyed by its x:Name) in the service container of the view's DataContext, and moves when
// the DataContext changes. Also the ViewModelSource markup extension.
using System;
using System.Windows;
using System.Windows.Markup;
using Interactivity = DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI {
    public abstract class ServiceBase : Interactivity.Behavior<FrameworkElement> {
        ISupportServices registeredIn;

        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.DataContextChanged += OnDataContextChanged;
            Register(AssociatedObject.DataContext);
        }
        protected override void OnDetaching() {
            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            Unregister();
            base.OnDetaching();
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            Unregister();
            Register(e.NewValue);
        }
        void Register(object dataContext) {
            ISupportServices viewModel = dataContext as ISupportServices;
            if(viewModel == null)
                return;
            viewModel.ServiceContainer.RegisterService(Name, this);
            registeredIn = viewModel;
        }
        void Unregister() {
            registeredIn?.ServiceContainer.UnregisterService(this);
            registeredIn = null;
        }
    }

    // {dxmvvm:ViewModelSource Type=...}: creates the POCO view model of the given type.
    [MarkupExtensionReturnType(typeof(object))]
    public class ViewModelSourceExtension : MarkupExtension {
        public ViewModelSourceExtension() { }
        public ViewModelSourceExtension(Type type) {
            Type = type;
        }
        [ConstructorArgument("type")]
        public Type Type { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return Type == null ? null : DevExpress.Mvvm.POCO.ViewModelSource.Create(Type);
        }
    }
}
