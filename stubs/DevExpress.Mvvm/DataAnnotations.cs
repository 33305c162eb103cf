// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// the attributes the view models put on their classes, methods and service properties; the POCO
// generator (ViewModelSource) and ViewModelBase read them.
using System;

namespace DevExpress.Mvvm.DataAnnotations {
    // Marks a method as a command (XxxCommand); [Command(false)] keeps a public method from becoming one.
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class CommandAttribute : Attribute {
        public CommandAttribute() : this(true) { }
        public CommandAttribute(bool isCommand) {
            IsCommand = isCommand;
            UseCommandManager = true;
        }
        public bool IsCommand { get; private set; }
        public string Name { get; set; }
        public string CanExecuteMethodName { get; set; }
        public bool UseCommandManager { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class POCOViewModelAttribute : Attribute {
    }

    // A virtual getter whose type is a service interface returns the service found by the view model.
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ServicePropertyAttribute : Attribute {
        public ServicePropertyAttribute() : this(true) { }
        public ServicePropertyAttribute(bool isServiceProperty) {
            IsServiceProperty = isServiceProperty;
        }
        public bool IsServiceProperty { get; private set; }
        public string Key { get; set; }
        public ServiceSearchMode SearchMode { get; set; }
    }
}
