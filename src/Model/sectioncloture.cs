/*
 * Defines a section with two labels, a description, a priority, and flags for visibility and email
 * sending.
 */
namespace Galvalia.Model
{
  public  class sectioncloture
    {
        public int sectionclotureid { get; set; }
        public string libelle { get; set; }
        public string libelle2 { get; set; }
        public string description { get; set; }
        public int priorite { get; set; }
        public bool isvisible { get; set; }
        public bool issendemail { get; set; }
    }
}
