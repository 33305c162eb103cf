namespace Galvalia.Views
{
    /// <summary>
    /// Plain data holder with no logic; strings start null and numeric properties start at zero
    /// until assigned.
    /// </summary>
    public class TodoItem
    {
        public string libelle { get; set; }
        public string Title { get; set; }
        public long id { get; set; }
        public string value { get; set; }
        public string tool { get; set; }

        public int ordreaffichage { get; set; }
        public int pageid { get; set; }


    }
}
