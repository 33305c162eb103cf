// Stand-in for the Syncfusion WPF charts (paid licence, not served here): only the pie label
// (adornment) types that the program's value converters read. Nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Charts
{
    public class ChartColorModel
    {
        private static readonly Color[] Metro =
        {
            Color.FromRgb(0x1B, 0xA1, 0xE2), Color.FromRgb(0xA0, 0x50, 0x00), Color.FromRgb(0x33, 0x99, 0x33), Color.FromRgb(0xA2, 0xC1, 0x39),
            Color.FromRgb(0xD8, 0x00, 0x73), Color.FromRgb(0xF0, 0x96, 0x09), Color.FromRgb(0xE6, 0x71, 0xB8), Color.FromRgb(0xA2, 0x00, 0xFF),
            Color.FromRgb(0xE5, 0x14, 0x00), Color.FromRgb(0x00, 0xAB, 0xA9),
        };

        /// <summary>The default palette.</summary>
        public List<Brush> GetMetroBrushes()
        {
            var brushes = new List<Brush>();
            foreach (Color color in Metro)
                brushes.Add(new SolidColorBrush(color));
            return brushes;
        }
    }

    public class ChartSeriesBase : FrameworkElement
    {
        public ObservableCollection<ChartAdornment> Adornments { get; } = new ObservableCollection<ChartAdornment>();
        public ChartColorModel ColorModel { get; set; } = new ChartColorModel();
    }

    public class ChartAdornment : DependencyObject
    {
        public ChartSeriesBase Series { get; set; }
        public object Item { get; set; }
    }

    public class ChartPieAdornment : ChartAdornment { }
}
