/*
 * Groups loosely typed values and numeric ids into one settable object with no logic; each
 * property stays null or zero until assigned.
 */
namespace Galvalia.Views
{
    public class barcodeprintinfo
    {
        public object mymasterredport { get; set; }
        public string Myimprimante { get; set; }
        public object lsdatasolde { get; set; }
        public object lssite { get; set; }
        /// <summary>
        /// Unlike the int ids below, this one is a long, so it can hold values beyond the int
        /// range.
        /// </summary>
        public long docid { get; set; }
        public int modeprintid { get; set; }
        public int demarqueid { get; set; }
        public object Lsdatatransfert { get; set; }
        public object Lsdatastock { get; set; }
        public int modearticlesoldeid { get; set; }
    }
}
