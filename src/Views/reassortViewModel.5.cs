using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using System.Windows;
using DevExpress.XtraGrid.Views.BandedGrid;
using Galvalia.Model;
using MailKit.Search;

namespace Galvalia.Views
{
    public partial class reassortViewModel : ViewModelBase
    {
    }

}
