// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// builds the XxxCommand of a view model method (used by the POCO generator and by ViewModelBase):
// void M() / void M(T) -> DelegateCommand / DelegateCommand<T>, Task M() / Task M(T) -> AsyncCommand,
// with CanM() / CanM(T) (or [Command(CanExecuteMethodName)]) as CanExecute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;

namespace DevExpress.Mvvm {
    internal sealed class CommandInfo {
        public MethodInfo Method;
        public MethodInfo CanExecuteMethod;
        public string PropertyName;
        public bool UseCommandManager;
        public bool IsAsync { get { return typeof(Task).IsAssignableFrom(Method.ReturnType); } }
        public Type PropertyType { get { return IsAsync ? typeof(IAsyncCommand) : typeof(ICommand); } }
    }

    internal static class CommandHelper {
        const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // attributedOnly: ViewModelBase exposes [Command] methods only; POCO view models also turn
        // every public void (or Task) method with at most one parameter into a command.
        public static List<CommandInfo> GetCommands(Type type, bool attributedOnly) {
            var result = new List<CommandInfo>();
            var names = new HashSet<string>();
            // GetMethods gives the most derived declaration of each virtual method.
            foreach(MethodInfo method in type.GetMethods(InstanceMembers).OrderBy(m => Depth(m.DeclaringType, type))) {
                CommandInfo info = GetCommandInfo(type, method, attributedOnly);
                if(info != null && names.Add(info.PropertyName))
                    result.Add(info);
            }
            return result;
        }
        static int Depth(Type declaring, Type type) {
            int depth = 0;
            for(Type t = type; t != null && t != declaring; t = t.BaseType)
                depth++;
            return depth;
        }

        static CommandInfo GetCommandInfo(Type type, MethodInfo method, bool attributedOnly) {
            if(method.IsSpecialName || method.IsGenericMethodDefinition || method.IsStatic)
                return null;
            if(method.DeclaringType == typeof(object) || method.DeclaringType == typeof(BindableBase) || method.DeclaringType == typeof(ViewModelBase))
                return null;
            CommandAttribute attribute = method.GetCustomAttribute<CommandAttribute>(true);
            if(attribute != null && !attribute.IsCommand)
                return null;
            if(attribute == null && (attributedOnly || !method.IsPublic))
                return null;
            if(method.ReturnType != typeof(void) && !typeof(Task).IsAssignableFrom(method.ReturnType))
                return null;
            ParameterInfo[] parameters = method.GetParameters();
            if(parameters.Length > 1 || parameters.Any(p => p.ParameterType.IsByRef || p.IsOut))
                return null;
            var info = new CommandInfo {
                Method = method,
                PropertyName = !string.IsNullOrEmpty(attribute?.Name) ? attribute.Name : method.Name + "Command",
                UseCommandManager = attribute?.UseCommandManager ?? true,
            };
            string canName = !string.IsNullOrEmpty(attribute?.CanExecuteMethodName) ? attribute.CanExecuteMethodName : "Can" + method.Name;
            info.CanExecuteMethod = type.GetMethods(InstanceMembers)
                .Where(m => m.Name == canName && m.ReturnType == typeof(bool) && !m.IsGenericMethodDefinition)
                .Where(m => m.GetParameters().Length == 0 || (parameters.Length == 1 && m.GetParameters().Length == 1
                    && m.GetParameters()[0].ParameterType.IsAssignableFrom(parameters[0].ParameterType)))
                .OrderByDescending(m => m.GetParameters().Length)
                .FirstOrDefault();
            return info;
        }

        public static ICommand CreateCommand(object target, CommandInfo info) {
            ParameterInfo[] parameters = info.Method.GetParameters();
            if(parameters.Length == 0) {
                Func<bool> canExecute = null;
                if(info.CanExecuteMethod != null)
                    canExecute = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), target, info.CanExecuteMethod);
                if(info.IsAsync) {
                    MethodInfo method = info.Method;
                    return new AsyncCommand(() => (Task)InvokeUnwrapped(method, target, null), canExecute, info.UseCommandManager);
                }
                Action execute = (Action)Delegate.CreateDelegate(typeof(Action), target, info.Method);
                return new DelegateCommand(execute, canExecute, info.UseCommandManager);
            }
            MethodInfo generic = typeof(CommandHelper).GetMethod(nameof(CreateGenericCommand), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(parameters[0].ParameterType);
            return (ICommand)generic.Invoke(null, new object[] { target, info });
        }

        static ICommand CreateGenericCommand<T>(object target, CommandInfo info) {
            Func<T, bool> canExecute = null;
            if(info.CanExecuteMethod != null) {
                MethodInfo can = info.CanExecuteMethod;
                if(can.GetParameters().Length == 0) {
                    Func<bool> f = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), target, can);
                    canExecute = x => f();
                } else {
                    canExecute = x => (bool)InvokeUnwrapped(can, target, new object[] { x });
                }
            }
            MethodInfo method = info.Method;
            if(info.IsAsync)
                return new AsyncCommand<T>(x => (Task)InvokeUnwrapped(method, target, new object[] { x }), canExecute, info.UseCommandManager);
            return new DelegateCommand<T>(x => InvokeUnwrapped(method, target, new object[] { x }), canExecute, info.UseCommandManager);
        }

        static object InvokeUnwrapped(MethodInfo method, object target, object[] args) {
            try {
                return method.Invoke(target, args);
            } catch(TargetInvocationException e) when(e.InnerException != null) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
