/*
 * Chooses the Monday-to-Sunday period shown by a suiviecmdprodViewModel found in DataContext and
 * has it reload the griddata grid. The constructor asks for the current week, and the next and
 * previous handlers shift the view model's datefin by seven days either way. Every period change
 * goes through showperiode, which sets datedebut and datefin and reloads only once grid_detail
 * exists. Errors from the week handlers are shown in a message box.
 */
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
                // If DataContext is not yet a suiviecmdprodViewModel at this point, showperiode
                // returns and no period is set.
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
        /// The context is created on first read and then reused by later reads until the setter
        /// replaces it.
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
            moveweek(7);
        }

        public virtual void week(object sender, RoutedEventArgs e)
        {
        }

        public virtual void precedentweek(object sender, RoutedEventArgs e)
        {
            moveweek(-7);
        }

        /// <summary>
        /// Shows the week that ends the given number of days after the current period's end (the
        /// coming Sunday when no end is set), Monday to Sunday.
        /// </summary>
        private void moveweek(int days)
        {
            try
            {
                var vm = DataContext as ViewModels.suiviecmdprodViewModel;
                if (vm == null) return;
                DateTime dt = DateTime.Today;
                // Without a datefin, this starts from the coming Sunday: a Wednesday (DayOfWeek 3)
                // gets 4 days added. The result, shifted by days, becomes the end, and the six
                // days before it become the start, whatever weekday datefin fell on.
                var fin = (vm.datefin ?? ((dt.DayOfWeek == DayOfWeek.Sunday) ? dt : dt.AddDays(7 - (int)dt.DayOfWeek))).Date.AddDays(days);
                showperiode(fin.AddDays(-6), fin);
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of propagating out of the button handler.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hands the period to the view model and lists its rows. Before the grid has loaded, its
        /// Loaded (loadgrid) lists them.
        /// </summary>
        private void showperiode(DateTime debut, DateTime fin)
        {
            var vm = DataContext as ViewModels.suiviecmdprodViewModel;
            if (vm == null) return;
            vm.datedebut = debut;
            vm.datefin = fin;
            if (vm.grid_detail != null) vm.loadgrid(griddata);
        }

        private void scheduler_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void semaineactuel(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime dt = DateTime.Today;
                // Sunday is DayOfWeek 0, so it is kept as is, because 7 - 0 would jump a whole
                // week ahead. A Monday (1) gets 6 added, reaching Sunday, and tt1 then goes back
                // to that Monday.
                var tt = (dt.DayOfWeek == DayOfWeek.Sunday) ? dt : dt.AddDays(7 - (int)dt.DayOfWeek);
                var tt1 = tt.AddDays(-6);
                showperiode(tt1, tt);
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
