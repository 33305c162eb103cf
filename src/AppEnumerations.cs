namespace Galvalia.Helpers
{
    /// <summary>
    /// Status codes stored in the database that the screens compare by name.
    /// </summary>
    public static class AppEnumerations
    {
        /// <summary>
        /// etatchiffrageid of a costing component: 2 is validated, and a validated row is no
        /// longer edited (as the component screens test with etatchiffrageid == 2).
        /// </summary>
        public enum etatchiffrage
        {
            Valide = 2
        }
    }
}
