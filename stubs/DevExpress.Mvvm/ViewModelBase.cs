// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// ViewModelBase: parameter, parent view model, service container, design-mode flag, the
// OnInitializeInRuntime / OnParameterChanged hooks, and XxxCommand properties for its [Command]
// methods (offered to bindings through ICustomTypeDescriptor).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace DevExpress.Mvvm {
    public abstract class ViewModelBase : BindableBase, ISupportParentViewModel, ISupportServices, ISupportParameter, ICustomTypeDescriptor {
        static bool? isInDesignMode;
        public static bool IsInDesignModeStatic {
            get {
                if(isInDesignMode == null) {
                    isInDesignMode = WpfBridge.IsInDesignMode();
                }
                return isInDesignMode.Value;
            }
            set { isInDesignMode = value; }
        }

        object parameter;
        object parentViewModel;
        IServiceContainer serviceContainer;

        protected ViewModelBase() {
            // In design mode this constructor runs no hook at all. DevExpress's ViewModelBase
            // calls OnInitializeInDesignMode in that case, and this stub does not declare that
            // method.
            if(!IsInDesignMode)
                OnInitializeInRuntime();
        }

        protected bool IsInDesignMode { get { return IsInDesignModeStatic; } }

        protected virtual void OnInitializeInRuntime() { }

        protected object Parameter {
            get { return parameter; }
            set {
                if(Equals(parameter, value))
                    return;
                parameter = value;
                OnParameterChanged(value);
            }
        }
        protected virtual void OnParameterChanged(object parameter) { }
        object ISupportParameter.Parameter {
            get { return Parameter; }
            set { Parameter = value; }
        }

        // Public: the program sets it from outside (vm.ParentViewModel = this).
        public object ParentViewModel {
            get { return parentViewModel; }
            set {
                if(ReferenceEquals(parentViewModel, value))
                    return;
                if(ReferenceEquals(value, this))
                    throw new InvalidOperationException("ViewModel cannot be parent of itself.");
                // The new parent is stored with no further hook. DevExpress's ViewModelBase also
                // calls OnParentViewModelChanged here, and this stub does not declare that method.
                parentViewModel = value;
            }
        }
        object ISupportParentViewModel.ParentViewModel {
            get { return ParentViewModel; }
            set { ParentViewModel = value; }
        }

        protected IServiceContainer ServiceContainer {
            get { return serviceContainer ?? (serviceContainer = new ServiceContainer(this)); }
        }
        IServiceContainer ISupportServices.ServiceContainer { get { return ServiceContainer; } }

        protected T GetService<T>() where T : class {
            return ServiceContainer.GetService<T>(ServiceSearchMode.PreferLocal);
        }
        protected T GetService<T>(ServiceSearchMode searchMode) where T : class {
            return ServiceContainer.GetService<T>(searchMode);
        }
        protected T GetService<T>(string key) where T : class {
            return ServiceContainer.GetService<T>(key, ServiceSearchMode.PreferLocal);
        }
        protected T GetService<T>(string key, ServiceSearchMode searchMode) where T : class {
            return ServiceContainer.GetService<T>(key, searchMode);
        }
        protected T GetRequiredService<T>() where T : class {
            return ServiceContainerExtensions.CheckService(GetService<T>(), null);
        }
        protected T GetRequiredService<T>(string key) where T : class {
            return ServiceContainerExtensions.CheckService(GetService<T>(key), key);
        }

        // [Command] methods -> XxxCommand properties ------------------------------------------
        static readonly ConcurrentDictionary<Type, List<CommandInfo>> commandInfos = new ConcurrentDictionary<Type, List<CommandInfo>>();
        Dictionary<string, ICommand> commands;

        internal ICommand GetCommand(CommandInfo info) {
            if(commands == null)
                commands = new Dictionary<string, ICommand>();
            ICommand command;
            if(!commands.TryGetValue(info.PropertyName, out command)) {
                command = CommandHelper.CreateCommand(this, info);
                commands[info.PropertyName] = command;
            }
            return command;
        }
        internal static List<CommandInfo> GetCommandInfos(Type type) {
            return commandInfos.GetOrAdd(type, t => CommandHelper.GetCommands(t, true)
                .Where(c => !t.GetProperties().Any(p => p.Name == c.PropertyName)).ToList());
        }

        sealed class CommandPropertyDescriptor : PropertyDescriptor {
            readonly CommandInfo info;
            public CommandPropertyDescriptor(CommandInfo info) : base(info.PropertyName, null) {
                this.info = info;
            }
            public override Type ComponentType { get { return typeof(ViewModelBase); } }
            public override bool IsReadOnly { get { return true; } }
            public override Type PropertyType { get { return info.PropertyType; } }
            public override bool CanResetValue(object component) { return false; }
            public override object GetValue(object component) { return ((ViewModelBase)component).GetCommand(info); }
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { throw new NotSupportedException(); }
            public override bool ShouldSerializeValue(object component) { return false; }
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        string ICustomTypeDescriptor.GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() { return GetPropertiesCore(null); }
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) { return GetPropertiesCore(attributes); }
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }

        static readonly ConcurrentDictionary<Type, PropertyDescriptorCollection> propertiesCache = new ConcurrentDictionary<Type, PropertyDescriptorCollection>();

        PropertyDescriptorCollection GetPropertiesCore(Attribute[] attributes) {
            if(attributes == null || attributes.Length == 0)
                return propertiesCache.GetOrAdd(GetType(), t => BuildProperties(null));
            return BuildProperties(attributes);
        }
        PropertyDescriptorCollection BuildProperties(Attribute[] attributes) {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, attributes, true);
            List<CommandInfo> infos = GetCommandInfos(GetType());
            if(infos.Count == 0)
                return properties;
            var all = properties.Cast<PropertyDescriptor>().ToList();
            foreach(CommandInfo info in infos) {
                if(properties.Find(info.PropertyName, false) == null)
                    all.Add(new CommandPropertyDescriptor(info));
            }
            return new PropertyDescriptorCollection(all.ToArray(), true);
        }
    }
}
