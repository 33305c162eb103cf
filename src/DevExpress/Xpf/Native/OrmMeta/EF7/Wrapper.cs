/*
 * Lets reflection code wrap a raw EF Core object when it knows only the wrapper type it needs.
 */
using System;

namespace DevExpress.Xpf.Native.OrmMeta.EF7
{
    internal static class Wrapper
    {
        /// <summary>
        /// Compares type by exact equality with each known wrapper and calls the first match's Wrap
        /// factory. Any other type, including a derived one, gets obj back unchanged: for example,
        /// Wrap(typeof(string), x) returns x itself.
        /// </summary>
        public static Object Wrap(Type type, Object obj)
        {
            if (type == typeof(DbContextRuntimeWrapper)) return DbContextRuntimeWrapper.Wrap(obj);
            if (type == typeof(ChangeTrackerRuntimeWrapper)) return ChangeTrackerRuntimeWrapper.Wrap(obj);
            if (type == typeof(EntityEntryRuntimeWrapper)) return EntityEntryRuntimeWrapper.Wrap(obj);
            if (type == typeof(DbUpdateExceptionRuntimeWrapper)) return DbUpdateExceptionRuntimeWrapper.Wrap(obj);
            if (type == typeof(IModelRuntimeWrapper)) return IModelRuntimeWrapper.Wrap(obj);
            if (type == typeof(IEntityTypeRuntimeWrapper)) return IEntityTypeRuntimeWrapper.Wrap(obj);
            if (type == typeof(INavigationRuntimeWrapper)) return INavigationRuntimeWrapper.Wrap(obj);
            if (type == typeof(IForeignKeyRuntimeWrapper)) return IForeignKeyRuntimeWrapper.Wrap(obj);
            if (type == typeof(IKeyRuntimeWrapper)) return IKeyRuntimeWrapper.Wrap(obj);
            if (type == typeof(IPropertyRuntimeWrapper)) return IPropertyRuntimeWrapper.Wrap(obj);
            if (type == typeof(IPropertyBaseRuntimeWrapper)) return IPropertyBaseRuntimeWrapper.Wrap(obj);
            return obj;
        }
    }
}
