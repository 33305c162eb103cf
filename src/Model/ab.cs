namespace Galvalia.Model
{
    /// <summary>
    /// Carries one invoice (sales or purchase) through the in-memory pass that recomputes its
    /// status before the list is shown.
    /// </summary>
    public class ab<T>
    {
        public ab(T myfacture)
        {
            this.myfacture = myfacture;
        }

        public T myfacture { get; }
    }
}
