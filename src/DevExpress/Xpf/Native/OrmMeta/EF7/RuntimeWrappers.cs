/*
 * Reads the properties of EF Core metadata and change-tracking objects, and calls their methods,
 * by name through reflection on values held only as object. Each wrapper's static Wrap turns null
 * into null, so a missing value passes down a chain such as context, ChangeTracker, Entries,
 * Metadata as null instead of throwing. Every reflective read goes through RuntimeTypesHelper,
 * which rethrows the inner exception of a failed invocation, so callers see EF Core's own
 * exception type. Types are looked up by full name through RuntimeAssembly, which maps the
 * ModelExtensions name to a local shim when the assembly has no such type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace DevExpress.Xpf.Native.OrmMeta.EF7
{
    /// <summary>
    /// Reflection helpers for the runtime wrappers: EF Core is reached by name, so the wrappers work
    /// with whatever EF Core version the program runs with.
    /// </summary>
    internal static class RuntimeTypesHelper
    {
        public static RuntimeAssembly LoadAssembly(string assemblyName)
        {
            // An assembly already loaded under that simple name is preferred; only when none is
            // loaded is it loaded here, and Assembly.Load throws if it cannot be found.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                ?? Assembly.Load(new AssemblyName(assemblyName));
            return new RuntimeAssembly(assembly);
        }

        public static IEnumerable<MethodInfo> GetMethods(Type type, string name, bool instance)
        {
            // Public members only, either instance or static but not both; the result may hold
            // several overloads, and choosing among them is left to the caller.
            var flags = BindingFlags.Public | (instance ? BindingFlags.Instance : BindingFlags.Static);
            return type.GetMethods(flags).Where(m => m.Name == name);
        }

        public static object GetPropertyValue(object obj, string name)
        {
            // GetProperty returns null for a missing name, so an unknown property fails with a
            // NullReferenceException that is not a TargetInvocationException and therefore passes
            // through unchanged.
            return UnwrapInvocationException(() => obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance).GetValue(obj));
        }

        /// <summary>Calls a public instance method by name and parameter count (interface methods included).</summary>
        public static object InvokeMethod(object obj, string name, params object[] args)
        {
            var type = obj.GetType();
            // Public methods of the type come first, then every method of each implemented
            // interface, so explicit interface implementations can also be reached. The first
            // method matching on name and parameter count wins; overloads with the same count are
            // not told apart by argument types, and First throws InvalidOperationException when
            // none match.
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Concat(type.GetInterfaces().SelectMany(i => i.GetMethods()))
                .First(m => m.Name == name && m.GetParameters().Length == args.Length && !m.IsGenericMethodDefinition);
            return UnwrapInvocationException(() => method.Invoke(obj, args));
        }

        /// <summary>Runs a reflection call and rethrows the exception of the called member itself.</summary>
        public static T UnwrapInvocationException<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // Capture keeps the inner exception's own stack trace; Throw never returns, and
                // the throw after it is never reached but lets the catch block end without a
                // value.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>
    /// An assembly whose types are looked up by name. Static helper classes that later EF Core
    /// versions folded into the metadata interfaces (ModelExtensions) resolve to
    /// <see cref="ModelExtensionsShim"/>, which calls the interface members.
    /// </summary>
    internal sealed class RuntimeAssembly
    {
        private readonly Assembly assembly;

        public RuntimeAssembly(Assembly assembly)
        {
            this.assembly = assembly;
        }

        public Type GetType(string name)
        {
            var type = assembly.GetType(name);
            // Only this one name falls back to the shim; any other missing type still returns
            // null.
            if (type == null && name == "Microsoft.EntityFrameworkCore.ModelExtensions")
                return typeof(ModelExtensionsShim);
            return type;
        }
    }

    internal static class ModelExtensionsShim
    {
        public static Microsoft.EntityFrameworkCore.Metadata.IEntityType FindEntityType(Microsoft.EntityFrameworkCore.Metadata.IModel model, Type type)
        {
            // Takes the model as its first argument, as a static extension helper would, and
            // forwards the call to the interface's own FindEntityType.
            return model.FindEntityType(type);
        }
    }

    /// <summary>Base of the wrappers: keeps the wrapped EF Core object.</summary>
    internal abstract class RuntimeWrapperBase : IWrapper
    {
        protected RuntimeWrapperBase(object obj)
        {
            // The wrapped object is fixed at construction and exposed through Object for callers
            // that need the raw EF Core instance.
            Object = obj;
        }

        public object Object { get; private set; }

        protected object Get(string propertyName)
        {
            // Nothing is cached: every read goes through reflection again and returns the current
            // value.
            return RuntimeTypesHelper.GetPropertyValue(Object, propertyName);
        }
    }

    internal sealed class DbContextRuntimeWrapper : RuntimeWrapperBase
    {
        private DbContextRuntimeWrapper(object obj) : base(obj) { }

        public static DbContextRuntimeWrapper Wrap(object obj)
        {
            // The constructor is private, so Wrap is the only way to get a wrapper, and it maps
            // null to null.
            return obj == null ? null : new DbContextRuntimeWrapper(obj);
        }

        /// <summary>
        /// A new wrapper is built on every access, over whatever the context returns at that
        /// moment.
        /// </summary>
        public IModelRuntimeWrapper Model { get { return IModelRuntimeWrapper.Wrap(Get("Model")); } }
        public ChangeTrackerRuntimeWrapper ChangeTracker { get { return ChangeTrackerRuntimeWrapper.Wrap(Get("ChangeTracker")); } }
    }

    internal sealed class ChangeTrackerRuntimeWrapper : RuntimeWrapperBase
    {
        private ChangeTrackerRuntimeWrapper(object obj) : base(obj) { }

        public static ChangeTrackerRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new ChangeTrackerRuntimeWrapper(obj);
        }

        public IEnumerable<EntityEntryRuntimeWrapper> Entries()
        {
            // InvokeMethod is given no arguments, so this picks an Entries overload with no
            // parameters.
            var entries = (System.Collections.IEnumerable)RuntimeTypesHelper.InvokeMethod(Object, "Entries");
            // ToList makes the result a snapshot of the tracked entries at call time, not a live
            // view.
            return entries.Cast<object>().Select(EntityEntryRuntimeWrapper.Wrap).ToList();
        }
    }

    internal sealed class EntityEntryRuntimeWrapper : RuntimeWrapperBase
    {
        private EntityEntryRuntimeWrapper(object obj) : base(obj) { }

        public static EntityEntryRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new EntityEntryRuntimeWrapper(obj);
        }

        public object Entity { get { return Get("Entity"); } }

        /// <summary>The entry's state, converted by name (EF Core numbers its states differently).</summary>
        public EntityStateRuntimeWrapper State
        {
            // The match is on the name from ToString, so a state name missing from
            // EntityStateRuntimeWrapper makes Enum.Parse throw ArgumentException.
            get { return (EntityStateRuntimeWrapper)Enum.Parse(typeof(EntityStateRuntimeWrapper), Get("State").ToString()); }
        }

        public IEntityTypeRuntimeWrapper Metadata { get { return IEntityTypeRuntimeWrapper.Wrap(Get("Metadata")); } }
    }

    internal sealed class DbUpdateExceptionRuntimeWrapper : RuntimeWrapperBase
    {
        private DbUpdateExceptionRuntimeWrapper(object obj) : base(obj) { }

        public static DbUpdateExceptionRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new DbUpdateExceptionRuntimeWrapper(obj);
        }

        public IEnumerable<EntityEntryRuntimeWrapper> Entries
        {
            // Here Entries is a property of the exception, not a method, and it is copied into a
            // new list on each access.
            get { return ((System.Collections.IEnumerable)Get("Entries")).Cast<object>().Select(EntityEntryRuntimeWrapper.Wrap).ToList(); }
        }
    }

    internal interface IModelRuntimeWrapper : IWrapper
    {
        /// <summary>
        /// A static member on the interface gives the same null-in, null-out factory as the class
        /// wrappers, with the private nested Impl as its only implementation.
        /// </summary>
        public static IModelRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new Impl(obj);
        }

        /// <summary>
        /// Declares no members of its own; it only carries the wrapped model under the interface
        /// type.
        /// </summary>
        private sealed class Impl : RuntimeWrapperBase, IModelRuntimeWrapper
        {
            public Impl(object obj) : base(obj) { }
        }
    }

    internal interface IEntityTypeRuntimeWrapper : IWrapper
    {
        string Name { get; }
        Type ClrType { get; }

        public static IEntityTypeRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new Impl(obj);
        }

        private sealed class Impl : RuntimeWrapperBase, IEntityTypeRuntimeWrapper
        {
            public Impl(object obj) : base(obj) { }
            /// <summary>
            /// The cast throws InvalidCastException if the EF Core property returns something other
            /// than a string.
            /// </summary>
            public string Name { get { return (string)Get("Name"); } }
            public Type ClrType { get { return (Type)Get("ClrType"); } }
        }
    }

    internal interface IPropertyBaseRuntimeWrapper : IWrapper
    {
        string Name { get; }

        public static IPropertyBaseRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new Impl(obj);
        }

        private sealed class Impl : RuntimeWrapperBase, IPropertyBaseRuntimeWrapper
        {
            public Impl(object obj) : base(obj) { }
            public string Name { get { return (string)Get("Name"); } }
        }
    }

    internal interface IPropertyRuntimeWrapper : IPropertyBaseRuntimeWrapper
    {
        /// <summary>
        /// new hides the base interface's Wrap, so calling IPropertyRuntimeWrapper.Wrap builds this
        /// interface's Impl rather than the base one.
        /// </summary>
        public static new IPropertyRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new Impl(obj);
        }

        private sealed class Impl : RuntimeWrapperBase, IPropertyRuntimeWrapper
        {
            public Impl(object obj) : base(obj) { }
            /// <summary>
            /// Declared again because each Impl derives from RuntimeWrapperBase, not from the base
            /// interface's Impl.
            /// </summary>
            public string Name { get { return (string)Get("Name"); } }
        }
    }

    internal interface INavigationRuntimeWrapper : IPropertyBaseRuntimeWrapper
    {
        /// <summary>
        /// Hides the base Wrap in the same way as IPropertyRuntimeWrapper.
        /// </summary>
        public static new INavigationRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new Impl(obj);
        }

        private sealed class Impl : RuntimeWrapperBase, INavigationRuntimeWrapper
        {
            public Impl(object obj) : base(obj) { }
            public string Name { get { return (string)Get("Name"); } }
        }
    }

    internal interface IKeyRuntimeWrapper : IWrapper
    {
        public static IKeyRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new Impl(obj);
        }

        private sealed class Impl : RuntimeWrapperBase, IKeyRuntimeWrapper
        {
            public Impl(object obj) : base(obj) { }
        }
    }

    internal interface IForeignKeyRuntimeWrapper : IWrapper
    {
        public static IForeignKeyRuntimeWrapper Wrap(object obj)
        {
            return obj == null ? null : new Impl(obj);
        }

        private sealed class Impl : RuntimeWrapperBase, IForeignKeyRuntimeWrapper
        {
            public Impl(object obj) : base(obj) { }
        }
    }
}
