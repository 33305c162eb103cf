/*
 * Stores one column entry with libelle, caption and sequence, tied to its columnsview through
 * columnsviewid.
 */
namespace Galvalia.Model
{
    public class columnslist
    {
        public long columnslistid { get; set; }

        public string libelle { get; set; }
        public string caption { get; set; }

        public int sequence { get; set; }

        public int columnsviewid { get; set; }

        public virtual columnsview columnsview { get; set; }

       
    }
}
