/*
 * A window that manages which employees are assigned to one production planning detail, identified
 * by detplanningprodid. The left grid lists every employee, and the right grid lists the employees
 * already linked through planningprodemp rows. Affecter adds links for the selected employees and
 * Supprimer removes them. Each change is saved through its own short-lived departmentContext, and
 * the right grid is then rebuilt by reading through the long-lived mycontext.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views.Production
{
    /// <summary>
    /// Logique d'interaction pour employeeView.xaml
    /// </summary>
    public partial class employeeView : Window
    {
        /// <summary>
        /// Long-lived context that the window uses for reads; writes go through separate contexts
        /// created per employee.
        /// </summary>
        public departmentContext mycontext { get; set; }= new departmentContext();
        ObservableCollection<employee> employees = new ObservableCollection<employee>();
        ObservableCollection<employee> allemployees = new ObservableCollection<employee>();
        public employeeView()
        {
            InitializeComponent();
            // Takes a copy of all employees when the window is built, so the left grid does not
            // reflect later changes.
            allemployees = new ObservableCollection<employee>(mycontext.employees);
            gridControlallemployee.ItemsSource = allemployees;
        }
        /// <summary>
        /// Must be set by the opener before the grids load, because every query filters links by
        /// this id.
        /// </summary>
        public long detplanningprodid { get; set; }
        public string description { get; set; }
        private void Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Affecter(object sender, RoutedEventArgs e)
        {
            try
            {
                // ToList copies the selection, so the loop does not depend on the grid's live
                // SelectedItems collection.
                foreach (employee item in gridControlallemployee.SelectedItems.OfType<employee>().ToList())
                {
                    planningprodemp planningprodemp = new planningprodemp();
                    planningprodemp.employeeid = item.employeeid;
                    planningprodemp.detplanningprodid = detplanningprodid;
                    // A fresh context per employee saves each link separately, so one failed save
                    // does not stop the remaining employees.
                    using (var x = new departmentContext())
                    {
                        try
                        {
                            planningprodemp p = x.planningprodemps.Where(x => x.detplanningprodid == detplanningprodid && x.employeeid == item.employeeid).FirstOrDefault();
                            // The link is added only if no row with this detail and employee
                            // exists, so selecting an already assigned employee adds nothing.
                            if (p == null)
                            {
                                x.planningprodemps.Add(planningprodemp);
                                x.SaveChanges();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rollback is attempted only when a transaction is open on this
                            // context.
                            if (x.Database.CurrentTransaction != null)
                                x.Database.RollbackTransaction();

                        }
                    }
                }

                // Rebuilds the assigned-employees grid so that the new links appear.
                gridControlallemployee_Loaded(null, null);

            }
            catch (Exception ex)
            {


            }
        }
        private void gridControlallemployee_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                gridControlemployee.ItemsSource = new DevExpress.Xpf.Grid.GridControl();
                employees = new ObservableCollection<employee>();
                // Only the employee of each link returned by planningprodemp.GetInfo is shown, in
                // the order GetInfo returns them.
                foreach (planningprodemp item in planningprodemp.GetInfo(mycontext.planningprodemps.Where(x => x.detplanningprodid == detplanningprodid)))
                {
                    employees.Add(item.employee);
                }
                gridControlemployee.ItemsSource = employees;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Supprimer(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (employee item in gridControlemployee.SelectedItems.OfType<employee>().ToList())
                {
                    using (var x = new departmentContext())
                    {
                        try
                        {
                            // The link is found by the pair of detail id and employee id, the same
                            // key Affecter uses to avoid duplicates.
                            planningprodemp planningprodemp = x.planningprodemps.Where(x => x.detplanningprodid == detplanningprodid && x.employeeid == item.employeeid).FirstOrDefault();
                            x.planningprodemps.Remove(planningprodemp);
                            x.SaveChanges();
                        }
                        catch (Exception ex)
                        {
                            if (x.Database.CurrentTransaction != null)
                                x.Database.RollbackTransaction();

                        }
                    }
                }

                // Rebuilds the assigned list after the removals.
                gridControlallemployee_Loaded(null, null);

            }
            catch (Exception ex)
            {


            }
        }
    }
}
