/*
 * Plain data holder: three public settable properties, with no logic or validation.
 */
namespace Galvalia.ViewModels
{
    public class LookupView
    {

        public int masterviewid { get; set; }

        public bool isdefault { get; set; }

        public bool standard { get; set; }
    }
}
