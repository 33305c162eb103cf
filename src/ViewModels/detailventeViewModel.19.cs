using DevExpress.Mvvm;
using DevExpress.Xpf.Printing;
using ExcelDataReader;
using Galvalia.Views.DetailVente;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
    }
}
