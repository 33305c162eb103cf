using Galvalia.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Syncfusion.Windows.Shared;
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using WpfGrid = Syncfusion.UI.Xaml.Grid.SfDataGrid;
using Object = System.Object;
using System.Xml.Serialization;
using System.Net.Http;
using System.Windows.Media.Effects;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour dispatchingView.xaml
    /// </summary>
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
    }

}
