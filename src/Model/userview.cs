/*
 * Links one user to one masterview and carries an accorde flag for that pair.
 */
namespace Galvalia.Model
{
    public class userview
    {
        public int userviewid { get; set; }

        public int masterviewid { get; set; }
        public virtual masterview masterview { get; set; }

        public int userid { get; set; }
        public virtual user user { get; set; }
        public bool accorde { get; set; }


    }
}
