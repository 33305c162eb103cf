/*
 * Lets the user manage the employees attached to one fichesuiveuse record, and hosts that list in
 * a page that moves on to the next step. The view model captures the record from the static
 * fichesuiveuseViewModel.Defaultfichesuiveuse at construction and filters every list read by its
 * id. New and Edit prepare the form state and set IsNew; Save then inserts or updates a
 * personnelfichesuiveuse row, and Delete removes the current row, each in its own short-lived
 * context and transaction. After each write, raising a change for Listedets makes the bound grid
 * re-read the rows through the cached context.
 */
using Microsoft.EntityFrameworkCore;
using System;
using MvvmHelpers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Galvalia.Views
{
    public class personnesparticipantViewModel : DevExpress.Mvvm.ViewModelBase
    {
        private Model.departmentContext _context;
        /// <summary>
        /// The read context is created lazily on first use and kept for the view model's lifetime;
        /// writes use separate contexts.
        /// </summary>
        protected Model.departmentContext mycontext { get { return _context ?? (_context = new Model.departmentContext()); } }

        private Model.fichesuiveuse Entity;
        /// <summary>
        /// Starts at 0 rather than null; it is shown for editing, but Save never reads it.
        /// </summary>
        private System.Nullable<int> myemployeeid = 0;
        private System.Nullable<DateTime> _MyDate;
        private Model.employee selectedemployee;
        private Model.personnelfichesuiveuse myCurrentItem;

        public personnesparticipantViewModel()
        {
            try
            {
                // Entity is read only here, so later changes to the shared default record do not
                // redirect this view model; if it is null, Listedets returns null.
                Entity = ViewModels.fichesuiveuseViewModel.Defaultfichesuiveuse.Entity;
                New();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each read produces a fresh query and a new collection, ordered by employeeid.
        /// </summary>
        public ObservableRangeCollection<Model.employee> Lookupemployees { get { return new ObservableRangeCollection<Model.employee>(mycontext.employees.OrderBy(x => x.employeeid)); } }

        public int? Myemployeeid
        {
            get => myemployeeid;
            set
            {
                if (myemployeeid == value) return;
                myemployeeid = value;
                RaisePropertyChanged(nameof(Myemployeeid));
            }
        }

        public DateTime? MyDate
        {
            get => _MyDate;
            set
            {
                // The notification is raised even when the value is unchanged, unlike the other
                // setters.
                if (_MyDate != value) _MyDate = value;
                RaisePropertyChanged(nameof(MyDate)); // Notifier que MyDate a changé
            }
        }

        public Model.employee Selectedemployee
        {
            get => selectedemployee;
            set
            {
                if (selectedemployee == value) return;
                selectedemployee = value;
                RaisePropertyChanged(nameof(Selectedemployee));
            }
        }

        public bool IsNew { get; set; }

        public Model.personnelfichesuiveuse MyCurrentItem
        {
            get => myCurrentItem;
            set
            {
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged(nameof(MyCurrentItem));
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void New()
        {
            try
            {
                Selectedemployee = null;
                MyDate = null;
                // The explicit notifications follow the setters so that bindings refresh even when
                // the values were already null.
                RaisePropertyChanged(nameof(Selectedemployee));
                RaisePropertyChanged(nameof(Myemployeeid));
                RaisePropertyChanged(nameof(MyDate));
                // IsNew stays true until Edit clears it. Save therefore inserts until an
                // existing row is taken into edit.
                IsNew = true;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Edit()
        {
            try
            {
                if (MyCurrentItem == null)
                    return;


                // Only the employee id and date are copied into the form; Selectedemployee keeps
                // its previous value, and Save still needs it to be non-null.
                Myemployeeid = MyCurrentItem.employeeid;
                MyDate = MyCurrentItem.date;
                IsNew = false;
                RaisePropertyChanged(nameof(Myemployeeid));
                RaisePropertyChanged(nameof(MyDate));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Save()
        {
            try
            {
                if (!IsNew)
                {
                    if (MyCurrentItem == null)
                        return;
                }

                if (Selectedemployee == null)
                    return;

                // Duplicates are checked against the rows already listed for this record: if
                // employee 7 is already attached, a second insert of employee 7 is refused with a
                // message. Updates skip this check.
                if (IsNew && Listedets.Where(x => x.employeeid == Selectedemployee.employeeid).Any())
                {
                    DXMessageBox.Show("Personne Existe Déja");
                    return;
                }

                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();

                        if (IsNew)
                        {
                            context.personnelfichesuiveuses.Add(new Model.personnelfichesuiveuse
                            {
                                fichesuiveuseid = Entity.fichesuiveuseid,
                                employeeid = Selectedemployee.employeeid,
                                date = MyDate,
                            });
                        }
                        else
                        {
                            // The update writes back through the same object held as
                            // MyCurrentItem, changing only its date. Attaching it to the new
                            // context and marking it Modified makes SaveChanges update all of its
                            // columns.
                            Model.personnelfichesuiveuse updatedEntity = MyCurrentItem;
                            updatedEntity.date = this.MyDate;


                            context.personnelfichesuiveuses.Attach(updatedEntity);
                            context.Entry(updatedEntity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        }

                        context.SaveChanges();
                        context.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        // On failure the transaction is rolled back and the error is shown.
                        // Execution then continues to the refresh, so the user sees an unchanged
                        // list.
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }


                }

                RaisePropertyChanged(nameof(Listedets));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Delete()
        {
            try
            {

                if (MyCurrentItem == null)
                    return;

                if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer la ligne sélectionnée", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();



                        // The row is removed with raw SQL by its key, bypassing change tracking;
                        // the {0} placeholder is sent as a parameter, not pasted into the text.
                        context.Database.ExecuteSqlRaw("delete from personnelfichesuiveuses  where personnelfichesuiveuseid={0}", MyCurrentItem.personnelfichesuiveuseid);

                        context.Database.CommitTransaction();

                    }
                    catch (Exception )
                    {
                        // A failed delete is rolled back without any message, and the list is
                        // still refreshed afterwards.
                        context.Database.RollbackTransaction();
                    }


                }

                RaisePropertyChanged(nameof(Listedets));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public Syncfusion.UI.Xaml.Grid.SfDataGrid griddet { get; set; }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void loadgrid(object obj)
        {
            try
            {
                // Only the first non-null grid passed in is kept; later calls just refresh the
                // list.
                if (obj != null && griddet == null)
                {
                    griddet = (Syncfusion.UI.Xaml.Grid.SfDataGrid)obj;
                }

                RaisePropertyChanged(nameof(Listedets));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<Model.personnelfichesuiveuse> Listedets
        {

            get
            {
                if (Entity == null)
                    return null;
                // Each read runs a new query on the cached context and returns this record's rows,
                // ordered by their id, in a new collection. Raising a change for Listedets is what
                // triggers this reload.
                return new System.Collections.ObjectModel.ObservableCollection<Model.personnelfichesuiveuse>(mycontext.personnelfichesuiveuses.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid).OrderBy(x => x.personnelfichesuiveuseid));
            }
        }


    }
    /// <summary>
    /// Logique d'interaction pour personnesparticipantView.xaml
    /// </summary>
    public partial class personnesparticipantView : Page
    {
        public personnesparticipantView()
        {

            try
            {
                // The view model is assigned before InitializeComponent, so bindings find their
                // source as soon as the markup loads. An exception from either step is shown in a
                // message box.
                DataContext = new personnesparticipantViewModel(); ;


                InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void PART_NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each click creates a new etapedepesageView page and navigates to it through the
                // hosting navigation service.
                etapedepesageView ETP = new();

                this.NavigationService.Navigate(ETP); ;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
