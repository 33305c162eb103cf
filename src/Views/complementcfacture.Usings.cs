using Dapper;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.CodeDom;
using System.Data.Common;
using System.Runtime.Intrinsics.Arm;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;

using Point = System.Windows.Point;

namespace Galvalia.Views;

/// <summary>
/// Logique d'interaction pour complementcfacture.xaml
/// </summary>
public partial class complementcfacture : Window
{
}
