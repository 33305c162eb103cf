namespace Galvalia
{
    /// <summary>
    /// Holds the row kept for one group (the first stock row of a product), read back through
    /// disttocks.
    /// </summary>
    public class dm<T>
    {
        public dm(T item)
        {
            disttocks = item;
        }

        public T disttocks { get; set; }
    }
}
