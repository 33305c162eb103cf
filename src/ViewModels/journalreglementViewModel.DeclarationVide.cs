using DevExpress.Mvvm;

namespace Galvalia.ViewModels {
    public partial class journalreglementViewModel : ViewModelBase {
    }
}
