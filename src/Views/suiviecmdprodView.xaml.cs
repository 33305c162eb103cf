using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for suiviecmdprodView.xaml
    /// </summary>
    public partial class suiviecmdprodView : UserControl
    {
        public suiviecmdprodView()
        {
            try
            {
                this.InitializeComponent();
                // Called after InitializeComponent, with null arguments, because the method reads
                // neither sender nor event args.
                semaineactuel(null, null);
            }
            catch (Exception )
            {

            }   
        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
        }

        private departmentContext _context;
        /// <summary>
        /// Creates one context on first access and reuses it for the life of the view; nothing
        /// shown ever disposes it.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; }
        }

        private void SchedulerControl_EditAppointmentFormShowing(object sender, DevExpress.XtraScheduler.AppointmentFormEventArgs e)
        {
        }

        public virtual void suivantweek(object sender, RoutedEventArgs e)
        {
        }

        public virtual void week(object sender, RoutedEventArgs e)
        {
        }

        public virtual void precedentweek(object sender, RoutedEventArgs e)
        {
        }

        private void scheduler_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void semaineactuel(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime dt = DateTime.Today;
                // Finds the Sunday that ends the current week, taking Sunday as the last day: on
                // Wednesday (3) it adds 4 days, and on Sunday it keeps today.
                var tt = (dt.DayOfWeek == DayOfWeek.Sunday) ? dt : dt.AddDays(7 - (int)dt.DayOfWeek);
                // The Monday that begins that week, six days before the Sunday.
                var tt1 = tt.AddDays(-6);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        private void saveas(object sender, RoutedEventArgs e)
        {
        }

        private void Imprimer(object sender, RoutedEventArgs e)
        {
        }
    }
}
