// Stand-in for DevExpress WPF scheduler (not served by any registry here): lists the appointments built
// from DataSource.AppointmentsSource through AppointmentMappings (ListBox, Subject shown) for the current
// week; a double-click on one raises AppointmentWindowShowing with it, a double-click beside them asks
// CustomAllowAppointmentCreate and raises AppointmentWindowShowing with a new appointment (Id 0, today's
// slot). No calendar is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Xpf.Scheduling
{
    public struct DateTimeRange
    {
        public DateTimeRange(DateTime start, DateTime end) { Start = start; End = end; }
        public DateTime Start { get; }
        public DateTime End { get; }
    }

    /// <summary>An appointment built from a source object through the mappings.</summary>
    public class AppointmentItem
    {
        public object Id { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public override string ToString() => Subject;
    }

    /// <summary>Names of the source object's properties that hold each appointment field.</summary>
    public class AppointmentMappings : DependencyObject
    {
        public string Id { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
    }

    public class DataSource : FrameworkContentElement
    {
        public static readonly DependencyProperty AppointmentsSourceProperty = DependencyProperty.Register(nameof(AppointmentsSource), typeof(object), typeof(DataSource),
            new PropertyMetadata(null, (d, e) => ((DataSource)d).Changed?.Invoke(d, EventArgs.Empty)));
        public object AppointmentsSource { get => GetValue(AppointmentsSourceProperty); set => SetValue(AppointmentsSourceProperty, value); }
        public AppointmentMappings AppointmentMappings { get; set; } = new AppointmentMappings();
        internal event EventHandler Changed;
    }

    public abstract class ViewBase : DependencyObject
    {
    }

    public class WeekView : ViewBase
    {
        public double AllDayAppointmentMinHeight { get; set; }
    }

    public class ViewCollection : ObservableCollection<ViewBase>
    {
        /// <summary>The first week view (one is added when there is none).</summary>
        public WeekView WeekView
        {
            get
            {
                var view = this.OfType<WeekView>().FirstOrDefault();
                if (view == null) Add(view = new WeekView());
                return view;
            }
        }
    }

    public class AppointmentWindowShowingEventArgs : EventArgs
    {
        public AppointmentWindowShowingEventArgs(AppointmentItem appointment) { Appointment = appointment; }
        public AppointmentItem Appointment { get; private set; }
        public bool Cancel { get; set; }
    }

    public class AppointmentAddedEventArgs : EventArgs
    {
    }

    public class AppointmentItemOperationEventArgs : EventArgs
    {
        public AppointmentItemOperationEventArgs(AppointmentItem appointment) { Appointment = appointment; }
        public AppointmentItem Appointment { get; private set; }
    }

    [ContentProperty(nameof(Views))]
    public class SchedulerControl : ListBox
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(DataSource), typeof(SchedulerControl),
            new PropertyMetadata(null, (d, e) => ((SchedulerControl)d).OnDataSourceChanged((DataSource)e.OldValue, (DataSource)e.NewValue)));

        public SchedulerControl()
        {
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            VisibleIntervals = Enumerable.Range(0, 7).Select(i => new DateTimeRange(monday.AddDays(i), monday.AddDays(i + 1))).ToList();
            DisplayMemberPath = nameof(AppointmentItem.Subject);
        }

        public DataSource DataSource { get => (DataSource)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public ViewCollection Views { get; } = new ViewCollection();
        public IReadOnlyList<DateTimeRange> VisibleIntervals { get; private set; }

        public event EventHandler VisibleIntervalsChanged;
        public event EventHandler<AppointmentWindowShowingEventArgs> AppointmentWindowShowing;
        public event EventHandler<AppointmentAddedEventArgs> AppointmentAdded;
        public event EventHandler<AppointmentItemOperationEventArgs> CustomAllowAppointmentCreate;

        void OnDataSourceChanged(DataSource oldSource, DataSource newSource)
        {
            if (oldSource != null) oldSource.Changed -= OnSourceChanged;
            if (newSource != null) newSource.Changed += OnSourceChanged;
            RefreshData();
        }

        void OnSourceChanged(object sender, EventArgs e) => RefreshData();

        /// <summary>Rebuilds the appointments from the data source.</summary>
        public void RefreshData()
        {
            var source = DataSource;
            var items = source?.AppointmentsSource as IEnumerable;
            ItemsSource = items == null ? new List<AppointmentItem>() : items.Cast<object>().Where(x => x != null).Select(x => Build(x, source.AppointmentMappings)).ToList();
        }

        static AppointmentItem Build(object data, AppointmentMappings mappings)
        {
            object Get(string name) => string.IsNullOrEmpty(name) ? null : data.GetType().GetProperty(name)?.GetValue(data);
            return new AppointmentItem
            {
                Id = Get(mappings.Id),
                Start = Get(mappings.Start) as DateTime? ?? default,
                End = Get(mappings.End) as DateTime? ?? default,
                Subject = Get(mappings.Subject)?.ToString(),
                Description = Get(mappings.Description)?.ToString(),
                Location = Get(mappings.Location)?.ToString(),
            };
        }

        /// <summary>A double-click on an appointment asks AppointmentWindowShowing to show it; a double-click
        /// beside the appointments makes a new one (Id 0) for the chosen day, which is today in the shown week
        /// (else the week's first day), from the day's start to an hour later: CustomAllowAppointmentCreate is
        /// asked, then AppointmentWindowShowing shows it.</summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (ContainerFromElement(this, e.OriginalSource as DependencyObject) is ListBoxItem item)
            {
                if (ItemContainerGenerator.ItemFromContainer(item) is AppointmentItem appointment)
                    AppointmentWindowShowing?.Invoke(this, new AppointmentWindowShowingEventArgs(appointment));
                return;
            }
            SelectedItem = null;
            DateTime day = VisibleIntervals.Any(x => x.Start <= DateTime.Now && DateTime.Now < x.End) ? DateTime.Today : VisibleIntervals[0].Start;
            var created = new AppointmentItem { Id = 0, Start = day, End = day.AddHours(1) };
            CustomAllowAppointmentCreate?.Invoke(this, new AppointmentItemOperationEventArgs(created));
            AppointmentWindowShowing?.Invoke(this, new AppointmentWindowShowingEventArgs(created));
        }
    }
}
