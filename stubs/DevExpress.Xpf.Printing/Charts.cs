// Stand-in for DevExpress WPF charts (not served by any registry here): a chart holds its diagram, series
// (with their data source and members), titles and legends, so the program can fill them; nothing is drawn,
// so the custom-draw events are never raised.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    public enum ScaleType { Auto, DateTime }

    public class DrawOptions
    {
        public Color Color { get; set; }
    }

    public class CustomDrawSeriesPointEventArgs : EventArgs
    {
        public CustomDrawSeriesPointEventArgs(DrawOptions drawOptions) { DrawOptions = drawOptions; }
        public DrawOptions DrawOptions { get; private set; }
    }

    public class CustomDrawCrosshairEventArgs : EventArgs
    {
    }

    public delegate void CustomDrawSeriesPointEventHandler(object sender, CustomDrawSeriesPointEventArgs e);
    public delegate void CustomDrawCrosshairEventHandler(object sender, CustomDrawCrosshairEventArgs e);

    public class Title : ContentControl
    {
    }

    public class Legend : Control
    {
    }

    /// <summary>A series: keeps its data source and the members that give arguments and values.</summary>
    public abstract class Series : Control
    {
        /// <summary>
        /// The values are only held in this stub: no points are built from DataSource and the data
        /// members, while DevExpress builds the series' points from them.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(Series));
        public static readonly DependencyProperty ArgumentDataMemberProperty = DependencyProperty.Register(nameof(ArgumentDataMember), typeof(string), typeof(Series));
        public static readonly DependencyProperty ValueDataMemberProperty = DependencyProperty.Register(nameof(ValueDataMember), typeof(string), typeof(Series));
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register(nameof(DisplayName), typeof(string), typeof(Series));
        public static readonly DependencyProperty LabelsVisibilityProperty = DependencyProperty.Register(nameof(LabelsVisibility), typeof(bool), typeof(Series));
        public static readonly DependencyProperty DataSourceSortedProperty = DependencyProperty.Register(nameof(DataSourceSorted), typeof(bool), typeof(Series));
        public static readonly DependencyProperty ArgumentScaleTypeProperty = DependencyProperty.Register(nameof(ArgumentScaleType), typeof(ScaleType), typeof(Series));

        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string ArgumentDataMember { get => (string)GetValue(ArgumentDataMemberProperty); set => SetValue(ArgumentDataMemberProperty, value); }
        public string ValueDataMember { get => (string)GetValue(ValueDataMemberProperty); set => SetValue(ValueDataMemberProperty, value); }
        public string DisplayName { get => (string)GetValue(DisplayNameProperty); set => SetValue(DisplayNameProperty, value); }
        public bool LabelsVisibility { get => (bool)GetValue(LabelsVisibilityProperty); set => SetValue(LabelsVisibilityProperty, value); }
        public bool DataSourceSorted { get => (bool)GetValue(DataSourceSortedProperty); set => SetValue(DataSourceSortedProperty, value); }
        public ScaleType ArgumentScaleType { get => (ScaleType)GetValue(ArgumentScaleTypeProperty); set => SetValue(ArgumentScaleTypeProperty, value); }
    }

    public class BarSideBySideSeries2D : Series { }
    public class SplineSeries2D : Series { }
    public class PieSeries2D : Series
    {
        public static readonly DependencyProperty HoleRadiusPercentProperty = DependencyProperty.Register(nameof(HoleRadiusPercent), typeof(double), typeof(PieSeries2D));
        public double HoleRadiusPercent { get => (double)GetValue(HoleRadiusPercentProperty); set => SetValue(HoleRadiusPercentProperty, value); }
    }
    public class PieSeries3D : Series { }

    /// <summary>Holds its series as logical children, so they inherit the chart's DataContext.</summary>
    [ContentProperty(nameof(Series))]
    public abstract class Diagram : Control
    {
        protected Diagram()
        {
            Series.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (Series old in e.OldItems) RemoveLogicalChild(old);
                if (e.NewItems != null) foreach (Series added in e.NewItems) AddLogicalChild(added);
            };
        }

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();
        protected override IEnumerator LogicalChildren => Series.GetEnumerator();
    }

    public class SimpleDiagram2D : Diagram { }
    public class SimpleDiagram3D : Diagram { }

    /// <summary>An XY diagram; SeriesItemsSource makes one series per item from SeriesItemTemplate.</summary>
    public class XYDiagram2D : Diagram
    {
        public static readonly DependencyProperty SeriesDataMemberProperty = DependencyProperty.Register(nameof(SeriesDataMember), typeof(string), typeof(XYDiagram2D));
        public static readonly DependencyProperty SeriesTemplateProperty = DependencyProperty.Register(nameof(SeriesTemplate), typeof(Series), typeof(XYDiagram2D));
        public static readonly DependencyProperty SeriesItemTemplateProperty = DependencyProperty.Register(nameof(SeriesItemTemplate), typeof(DataTemplate), typeof(XYDiagram2D));
        public static readonly DependencyProperty SeriesItemsSourceProperty = DependencyProperty.Register(nameof(SeriesItemsSource), typeof(IEnumerable), typeof(XYDiagram2D),
            new PropertyMetadata(null, (d, e) => ((XYDiagram2D)d).OnSeriesItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        /// <summary>
        /// SeriesDataMember and SeriesTemplate are only stored here and no series is made from
        /// them, whereas in DevExpress the diagram makes one series per distinct SeriesDataMember
        /// value of the chart's data, copied from SeriesTemplate.
        /// </summary>
        public string SeriesDataMember { get => (string)GetValue(SeriesDataMemberProperty); set => SetValue(SeriesDataMemberProperty, value); }
        public Series SeriesTemplate { get => (Series)GetValue(SeriesTemplateProperty); set => SetValue(SeriesTemplateProperty, value); }
        public DataTemplate SeriesItemTemplate { get => (DataTemplate)GetValue(SeriesItemTemplateProperty); set => SetValue(SeriesItemTemplateProperty, value); }
        public IEnumerable SeriesItemsSource { get => (IEnumerable)GetValue(SeriesItemsSourceProperty); set => SetValue(SeriesItemsSourceProperty, value); }

        void OnSeriesItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotify) oldNotify.CollectionChanged -= OnSeriesItemsChanged;
            if (newSource is INotifyCollectionChanged notify) notify.CollectionChanged += OnSeriesItemsChanged;
            GenerateSeries();
        }

        void OnSeriesItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => GenerateSeries();

        void GenerateSeries()
        {
            Series.Clear();
            if (SeriesItemsSource == null || SeriesItemTemplate == null) return;
            foreach (var item in SeriesItemsSource)
                if (SeriesItemTemplate.LoadContent() is Series series)
                {
                    series.DataContext = item;
                    Series.Add(series);
                }
        }
    }

    /// <summary>A chart: holds its diagram (content), titles and legends.</summary>
    [ContentProperty(nameof(Diagram))]
    public class ChartControl : Control
    {
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register(nameof(Diagram), typeof(Diagram), typeof(ChartControl),
            new PropertyMetadata(null, (d, e) => ((ChartControl)d).OnDiagramChanged((Diagram)e.OldValue, (Diagram)e.NewValue)));
        public static readonly DependencyProperty LegendProperty = DependencyProperty.Register(nameof(Legend), typeof(Legend), typeof(ChartControl));
        /// <summary>
        /// This property is only stored: no series reads it in this stub, while in DevExpress a
        /// series without its own DataSource takes its points from the chart's.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(ChartControl));

        public Diagram Diagram { get => (Diagram)GetValue(DiagramProperty); set => SetValue(DiagramProperty, value); }
        public Legend Legend { get => (Legend)GetValue(LegendProperty); set => SetValue(LegendProperty, value); }
        /// <summary>The data source of the series that have none of their own.</summary>
        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public ObservableCollection<Legend> Legends { get; } = new ObservableCollection<Legend>();
        public ObservableCollection<Title> Titles { get; } = new ObservableCollection<Title>();

        public event CustomDrawSeriesPointEventHandler CustomDrawSeriesPoint;
        public event CustomDrawCrosshairEventHandler CustomDrawCrosshair;

        void OnDiagramChanged(Diagram oldDiagram, Diagram newDiagram)
        {
            if (oldDiagram != null) RemoveLogicalChild(oldDiagram);
            if (newDiagram != null) AddLogicalChild(newDiagram);
        }

        protected override IEnumerator LogicalChildren => (Diagram == null ? new object[0] : new object[] { Diagram }).GetEnumerator();
    }
}
