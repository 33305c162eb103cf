/*
 * Plain type pairing an integer id with a libelle label.
 */
namespace Galvalia.ViewModels
{
    public class typefilterposition
    {
        public int typefilterpositionid { get; set; }
        public string libelle { get; set; }
    }
}
