using DevExpress.Mvvm;

namespace Galvalia.ViewModels
{
    public partial class clonageViewModel : ViewModelBase
    {
        /// <summary>
        /// Summary figures the screen binds to: line count, quantity, pre-tax and taxed totals.
        /// </summary>
        public int lignetotal { get; set; }
        public decimal totalqte { get; set; }
        public decimal totalht { get; set; }
        public decimal totalttc { get; set; }
    }

}
