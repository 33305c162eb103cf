/*
 * Code-behind for a scheduler window bound to a cblplanningViewModel. Opening an appointment's
 * edit window is intercepted: the appointment Id is read as a cbl number, a matching record opens
 * in a modal cblcardView by its key, and an Id of zero or less opens a new record instead. Both
 * cases prefill the card with the appointment's start and end. When a card window closes, Appts is
 * rebuilt from a fresh no-tracking query and the scheduler redraws.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Scheduling;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cblplanning.xaml
    /// </summary>
    public partial class cblplanning : Window
    {
        public cblplanning()
        {
            try
            {
                InitializeComponent();
                this.scheduler.Views.WeekView.AllDayAppointmentMinHeight = 200;
               
            }
            catch (Exception) { }
        }

        private void scheduler_AppointmentWindowShowing(object sender, AppointmentWindowShowingEventArgs e)
        {
            try
            {
                var appointment = e.Appointment;

                if (appointment != null)
                {
                    // A null Id becomes a null string, which Convert.ToInt32 turns into 0, so it
                    // takes the new-record branch; a non-numeric Id throws and lands in the empty
                    // catch.
                    int mynum = Convert.ToInt32(appointment.Id?.ToString());
                    if(mynum > 0)
                    {
                        // The Id is matched against cblnumero, and the found row's cblid becomes
                        // the card's primary key; for example Id 57 finds the row whose cblnumero
                        // is 57 and opens it by that row's cblid.
                        var entity = mydbinit.mycontext.cbls.AsNoTracking().Where(x => x.cblnumero == mynum).FirstOrDefault();
                        // Returning here skips the e.Cancel assignment after the try block, so
                        // with no matching row the scheduler's own appointment window is not
                        // suppressed.
                        if(entity == null) { return; } 
                        
                       
                        long id = entity.cblid;
                        DevExpress.Mvvm.ViewModel.ViewModelInitInfo modelInitInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseSharedUnitOfWork,
                            PrimaryKey = id,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false,
                        };

                        string docmentname = $"cbl {id}";

                        var ViewModel = cblcardViewModel.Create(null, modelInitInfo, docmentname, 0);
                        // The loaded entity's dates are overwritten with the appointment's start
                        // and end.
                        ViewModel.Entity.cbldate = appointment.Start;
                        ViewModel.Entity.datefin = appointment.End;
                        ViewModel.ParentViewModel = this;
                        cblcardView myviewcbl = new cblcardView();
                        myviewcbl.DataContext = ViewModel;

                        myviewcbl.Title = "BL Vente N° " + appointment.Id?.ToString();
                        myviewcbl.Closed += Cblcard_Closed;
                        myviewcbl.ShowDialog();
                        
                    }
                    else
                    {
                        DevExpress.Mvvm.ViewModel.ViewModelInitInfo modelInitInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseSharedUnitOfWork,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false,
                        };

                        string docmentname = "cblViewNew" + DateTime.Now.ToLongDateString();

                        // A new card is created for the current user's client id, or for 0 when
                        // that id is null.
                        var ViewModel = cblcardViewModel.Create(null, modelInitInfo, docmentname, (mydbinit.CurrentUser.clientid != null) ? (long)mydbinit.CurrentUser.clientid : 0);
                        ViewModel.ParentViewModel = this;
                        ViewModel.Entity.cbldate = appointment.Start;
                        ViewModel.Entity.datefin = appointment.End;
                        ViewModel.ParentViewModel = this;
                        cblcardView myviewcbl = new cblcardView() {DataContext = ViewModel, Title = "Nouveau BL Vente" };
                        myviewcbl.Closed += Cblcard_Closed;
                        myviewcbl.ShowDialog();
                       
                    }

                    // ShowDialog blocks, so this refresh runs only after the card window has
                    // closed and its Closed handler has reloaded Appts.
                    scheduler.RefreshData();
                }
            }
            catch(Exception) { }
            // Reached after either branch or a caught exception, this cancels the scheduler's
            // built-in edit window.
            e.Cancel = true;
        }

        private void Cblcard_Closed(object? sender, EventArgs e)
        {
            try
            {
                cblplanningViewModel listview = this.DataContext as cblplanningViewModel;
                if (listview == null) return;
                // A new collection replaces the bound one so that the Appts setter raises its
                // change notification; unlike the other handlers, exceptions here are rethrown.
                listview.Appts = new ObservableCollection<cbl>(cbl.GetblInfo(mydbinit.mycontext.cbls.AsNoTracking()));
                scheduler.RefreshData();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void scheduler_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void scheduler_AppointmentAdded(object sender, AppointmentAddedEventArgs e)
        {
            
        }

        private void scheduler_CustomAllowAppointmentCreate(object sender, AppointmentItemOperationEventArgs e)
        {
        }
    }
}
