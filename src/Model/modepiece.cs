/*
 * Holds a label and description, five boolean switches, and two decimal values, retenuetva and
 * avsurimpot, with no behaviour of its own.
 */
using System.Windows;


namespace Galvalia.Model
{
    public class modepiece
    {

        public int modepieceid { get; set; }

        public string libelle { get; set; }

        public string description { get; set; }

        public bool istva { get; set; }

        public bool istaxe { get; set; }

        public bool istimbre { get; set; }

        public bool ispoid { get; set; }

        public bool isimport { get; set; }

        public decimal retenuetva { get; set; }


        public decimal avsurimpot { get; set; }

    }
}
