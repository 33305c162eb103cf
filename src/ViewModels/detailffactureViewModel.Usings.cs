using System.Dynamic;
using System.Windows.Controls;
using DevExpress.Mvvm;
using Microsoft.EntityFrameworkCore;
using Galvalia;
using System.Windows;
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics.Metrics;
using Galvalia.Models;
using MailKit.Search;
using static Galvalia.ViewModels.detailffactureViewModel;
using System.Windows.Forms.VisualStyles;
using MimeKit.Cryptography;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
    }
}
