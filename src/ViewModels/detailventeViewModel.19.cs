using DevExpress.Mvvm;
using DevExpress.Xpf.Printing;
using ExcelDataReader;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
    }
}
