using System.Dynamic;
using System.Windows.Controls;
using DevExpress.Mvvm;
using Microsoft.EntityFrameworkCore;
using DevExpress.XtraEditors.DXErrorProvider;
using Galvalia;
using System.Windows;
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics.Metrics;
using Galvalia.Models;
using static Galvalia.ViewModels.detailFactureViewModel;
using DevExpress.Office.Utils;
using DevExpress.Xpo;
using MailKit.Search;
using static Galvalia.ViewModels.detailffactureViewModel;
using DevExpress.Xpf.Core.HandleDecorator;
using System.Windows.Forms.VisualStyles;
using MimeKit.Cryptography;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
    }
}
