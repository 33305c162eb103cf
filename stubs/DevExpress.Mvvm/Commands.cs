// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// DelegateCommand / DelegateCommand<T> / AsyncCommand / AsyncCommand<T>, real ICommand
// implementations (CanExecute, Execute, RaiseCanExecuteChanged, CommandManager requery).
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm {
    public interface IDelegateCommand : ICommand {
        void RaiseCanExecuteChanged();
    }
    public interface IAsyncCommand : IDelegateCommand {
        bool IsExecuting { get; }
    }

    public abstract class CommandBase : IDelegateCommand {
        readonly bool useCommandManager;
        EventHandler canExecuteChanged;

        protected CommandBase(bool? useCommandManager) {
            this.useCommandManager = useCommandManager ?? true;
        }
        public event EventHandler CanExecuteChanged {
            add {
                if(useCommandManager)
                    WpfBridge.AddRequerySuggested(value);
                canExecuteChanged += value;
            }
            remove {
                if(useCommandManager)
                    WpfBridge.RemoveRequerySuggested(value);
                canExecuteChanged -= value;
            }
        }
        public void RaiseCanExecuteChanged() {
            if(useCommandManager)
                WpfBridge.InvalidateRequerySuggested();
            canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        bool ICommand.CanExecute(object parameter) {
            return CanExecuteCore(parameter);
        }
        void ICommand.Execute(object parameter) {
            ExecuteCore(parameter);
        }
        protected abstract bool CanExecuteCore(object parameter);
        protected abstract void ExecuteCore(object parameter);

        internal static T ConvertParameter<T>(object parameter) {
            if(parameter == null)
                return default(T);
            if(parameter is T typed)
                return typed;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            TypeConverter converter = TypeDescriptor.GetConverter(target);
            if(converter != null && converter.CanConvertFrom(parameter.GetType()))
                return (T)converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, parameter);
            return (T)Convert.ChangeType(parameter, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class DelegateCommand : CommandBase {
        readonly Action executeMethod;
        readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, null, null) { }
        public DelegateCommand(Action executeMethod, bool useCommandManager) : this(executeMethod, null, useCommandManager) { }
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, bool? useCommandManager = null) : base(useCommandManager) {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException("executeMethod");
            this.canExecuteMethod = canExecuteMethod;
        }
        public bool CanExecute() {
            return canExecuteMethod == null || canExecuteMethod();
        }
        public void Execute() {
            if(CanExecute())
                executeMethod();
        }
        protected override bool CanExecuteCore(object parameter) { return CanExecute(); }
        protected override void ExecuteCore(object parameter) { Execute(); }
    }

    public class DelegateCommand<T> : CommandBase {
        readonly Action<T> executeMethod;
        readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null, null) { }
        public DelegateCommand(Action<T> executeMethod, bool useCommandManager) : this(executeMethod, null, useCommandManager) { }
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, bool? useCommandManager = null) : base(useCommandManager) {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException("executeMethod");
            this.canExecuteMethod = canExecuteMethod;
        }
        public bool CanExecute(T parameter) {
            return canExecuteMethod == null || canExecuteMethod(parameter);
        }
        public void Execute(T parameter) {
            if(CanExecute(parameter))
                executeMethod(parameter);
        }
        protected override bool CanExecuteCore(object parameter) {
            T typed;
            if(!TryConvert(parameter, out typed))
                return false;
            return CanExecute(typed);
        }
        protected override void ExecuteCore(object parameter) {
            Execute(ConvertParameter<T>(parameter));
        }
        static bool TryConvert(object parameter, out T typed) {
            try {
                typed = ConvertParameter<T>(parameter);
                return true;
            } catch(Exception) {
                typed = default(T);
                return false;
            }
        }
    }

    /// <summary>
    /// Unlike the DevExpress class, this stub has no CancelCommand, IsCancellationRequested,
    /// cancellation token source or AllowMultipleExecution. A running command therefore can't be
    /// cancelled, and it never starts again until its task ends.
    /// </summary>
    public abstract class AsyncCommandBase : CommandBase, IAsyncCommand, INotifyPropertyChanged {
        bool isExecuting;
        protected AsyncCommandBase(bool? useCommandManager) : base(useCommandManager) { }

        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsExecuting {
            get { return isExecuting; }
            private set {
                if(isExecuting == value)
                    return;
                isExecuting = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExecuting"));
                RaiseCanExecuteChanged();
            }
        }
        protected override bool CanExecuteCore(object parameter) {
            return !IsExecuting && CanExecuteAsyncCore(parameter);
        }
        protected override async void ExecuteCore(object parameter) {
            if(!CanExecuteCore(parameter))
                return;
            IsExecuting = true;
            try {
                Task task = StartCore(parameter);
                if(task != null)
                    await task;
            } finally {
                IsExecuting = false;
            }
        }
        protected abstract bool CanExecuteAsyncCore(object parameter);
        protected abstract Task StartCore(object parameter);
    }

    public class AsyncCommand : AsyncCommandBase {
        readonly Func<Task> executeMethod;
        readonly Func<bool> canExecuteMethod;

        public AsyncCommand(Func<Task> executeMethod) : this(executeMethod, null, null) { }
        public AsyncCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod, bool? useCommandManager = null) : base(useCommandManager) {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException("executeMethod");
            this.canExecuteMethod = canExecuteMethod;
        }
        public bool CanExecute() {
            return CanExecuteCore(null);
        }
        public void Execute() {
            ExecuteCore(null);
        }
        protected override bool CanExecuteAsyncCore(object parameter) {
            return canExecuteMethod == null || canExecuteMethod();
        }
        protected override Task StartCore(object parameter) {
            return executeMethod();
        }
    }

    public class AsyncCommand<T> : AsyncCommandBase {
        readonly Func<T, Task> executeMethod;
        readonly Func<T, bool> canExecuteMethod;

        public AsyncCommand(Func<T, Task> executeMethod) : this(executeMethod, null, null) { }
        public AsyncCommand(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod, bool? useCommandManager = null) : base(useCommandManager) {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException("executeMethod");
            this.canExecuteMethod = canExecuteMethod;
        }
        public bool CanExecute(T parameter) {
            return CanExecuteCore(parameter);
        }
        public void Execute(T parameter) {
            ExecuteCore(parameter);
        }
        protected override bool CanExecuteAsyncCore(object parameter) {
            if(canExecuteMethod == null)
                return true;
            try {
                return canExecuteMethod(ConvertParameter<T>(parameter));
            } catch(Exception) {
                return false;
            }
        }
        protected override Task StartCore(object parameter) {
            return executeMethod(ConvertParameter<T>(parameter));
        }
    }
}
