namespace DevExpress.Xpf.Native.OrmMeta.EF7
{
    /// <summary>
    /// Sequential values starting at 0; they differ from the flag values of
    /// Galvalia.Common.EntityState.
    /// </summary>
    internal enum EntityStateRuntimeWrapper
    {
        Detached = 0,
        Unchanged = 1,
        Deleted = 2,
        Modified = 3,
        Added = 4
    }

    /// <summary>
    /// Exposes the underlying object wrapped at runtime.
    /// </summary>
    internal interface IWrapper
    {
        object Object { get; }
    }
}
