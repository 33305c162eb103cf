/*
 * Holds a single page-name string as a plain data object with no logic.
 */
namespace Galvalia.Model
{
    public class GoToPageMessage
    {
        public string PageName { get; set; }
    }
}
