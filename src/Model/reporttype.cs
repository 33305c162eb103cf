/*
 * Pairs a report type id with its label and nothing more.
 */
namespace Galvalia.Model
{
     public class reporttype
            {
                public int reporttypeid { get; set; }
                public string libelle { get; set; }
    }
  
}
