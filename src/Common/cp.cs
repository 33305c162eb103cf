namespace Galvalia
{
    /// <summary>
    /// A pair of rows joined in memory: a document line (l1) with its product (l2), built either as
    /// new cp&lt;A, B&gt;(l1, l2) or with an initializer { l1 = ..., l2 = ... }.
    /// </summary>
    public class cp<T1, T2>
    {
        public cp()
        {
        }

        public cp(T1 l1, T2 l2)
        {
            this.l1 = l1;
            this.l2 = l2;
        }

        public T1 l1 { get; set; }
        public T2 l2 { get; set; }
    }
}
