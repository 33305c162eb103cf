/*
 * Holds a named, described set of columns that belongs to one masterview through masterviewid.
 */
namespace Galvalia.Model
{
    public class columnsview
    {
        public int columnsviewid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }

        public int masterviewid { get; set; }

        public virtual masterview masterview { get; set; }
        

    }
}
