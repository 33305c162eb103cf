/*
 * Lists employees in a grid and edits one at a time through a form. Listeemployees is loaded
 * untracked from a lazily created departmentContext. Setting MyCurrentItem copies a record into
 * the editable Myname, Mycode, Myfunction and Mytauxcommission properties, and setting it to null
 * blanks them for a new entry. Saveemployee and Deleteemployee each open their own short-lived
 * context to write, then reload the list and reset the form. Most exceptions are caught and
 * dropped; only save and delete show the message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using Syncfusion.UI.Xaml.Grid;


namespace Galvalia.ViewModels
{
    public class employeeViewModel : ViewModelBase
    {
        /// <summary>
        /// IsBusy starts as true.
        /// </summary>
        private bool _isBusy = true;
        private departmentContext _context;
        /// <summary>
        /// Created on first access and reused for every list load until Refresch replaces it.
        /// </summary>
        protected departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set { _context = value; this.RaisePropertyChanged("mycontext"); } }
         private dynamic _Myparent;
         /// <summary>
         /// On first read while unset, this falls back to ParentViewModel and keeps it, so later
         /// reads return the stored value.
         /// </summary>
         public object Myparent
         {
             get
             {               
                 if (_Myparent == null)
                 {
                     _Myparent = ParentViewModel;
                 }
                 return _Myparent;
             }
             set
             {
                 if (value == _Myparent) return;
                 _Myparent = value;
                 this.RaisePropertyChanged("Myparent");             
             }
         }
         public Boolean IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }
        public virtual List<string> Listprint { get; set; }

        private ObservableCollection<employee> _Listeemployees = new ObservableCollection<employee>();
        /// <summary>
        /// Loads the list, then puts the form in new-entry mode; any failure is swallowed so the
        /// view model is still constructed.
        /// </summary>
        public employeeViewModel()
        {
            try
            {
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception)
            {
            }

        }
        public employeeViewModel( int id)
        {

            try
            {
                remplir_griddet();
                MyCurrentItem = null;
                // With a positive id, the matching employee from the freshly loaded list is
                // selected; if none matches, FirstOrDefault gives null and the form stays blank.
                if (id > 0)
                {
                    employee item = Listeemployees.Where(x => x.employeeid == id).FirstOrDefault();
                    MyCurrentItem = item;
                }
            }
            catch (Exception)
            {
            }


        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        public string Myname { get; set; }
        public string Myfunction { get; set; }
        public string Mycode { get; set; }
        public decimal Mytauxcommission { get; set; }
        private Galvalia.Model.employee mySelectedemployee;
        public Galvalia.Model.employee Selectedemployee
         { get { return mySelectedemployee; } set { if (mySelectedemployee == value) return; mySelectedemployee = value; this.RaisePropertyChanged("Selectedemployee"); } }
        private Galvalia.Model.employee myCurrentItem;
        public Galvalia.Model.employee MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // This reset runs before the equality check, so assigning null while already null
                // still blanks the fields and raises their notifications.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedemployee = new employee();
                    Myname = "";
                    Mycode = "";
                    Myfunction = "";
                    Mytauxcommission = 0;
                    Tileemployee = "Nouveau employee";
                    RaisePropertyChanged("Tileemployee");
                    RaisePropertyChanged("Myname");
                    RaisePropertyChanged("Mycode");
                    RaisePropertyChanged("Myfunction");
                    RaisePropertyChanged("Mytauxcommission");

                }
                // For a non-null value equal to the current item, nothing is copied or raised.
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                this.RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    try
                    {

                        ISNEW = false;
                        // Selectedemployee becomes the same object held in Listeemployees, so an
                        // update in Saveemployee changes that list entry in place.
                        Selectedemployee = MyCurrentItem;
                        Myname = MyCurrentItem.name;
                        Mycode = MyCurrentItem.code  ;
                        Mytauxcommission = MyCurrentItem.tauxcommission;
                        Myfunction = myCurrentItem.fonction;
                        RaisePropertyChanged("Myfunction");
                        // For a name "Ana" the title becomes "Détail Employee  Ana", with two
                        // spaces.
                        Tileemployee = "Détail Employee  " + Myname;
                        RaisePropertyChanged("Tileemployee");
                        RaisePropertyChanged("Myname");
                        RaisePropertyChanged("Mycode");
                        RaisePropertyChanged("Mytauxcommission");
                    }
                    catch (Exception)
                    {
                    }
                }

            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyClose()
        {
            try
            {
                // Removes the menu entry keyed "employeeView"; errors are ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid("employeeView");
            }
            catch (Exception)
            {
            }
        }
        public virtual string TileEdit
        { get; set; }
        public virtual string Tileemployee
        { get; set; }

        public virtual bool ISNEW
        { get; set; }
       
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Newemployee(object obj)
        {
            try
            {
                // Setting null already sets ISNEW and blanks the form; the extra notification
                // fires even when the item was already null.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception)
            {
            }

        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Deleteemployee(object obj)
        {
            try
            {
                // Without a selected employee there is nothing to delete.
                if (myCurrentItem == null) return;
                // Any answer other than Yes cancels the delete.
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
                using (departmentContext cont = new departmentContext())
                {
                    // The row is looked up again by id in a new context because list entries were
                    // loaded untracked; if it no longer exists, nothing is removed but the list is
                    // still reloaded.
                    var myrow = cont.employees.Where(x => x.employeeid == myCurrentItem.employeeid).FirstOrDefault();
                    if (myrow != null)
                    {

                        cont.employees.Remove(myrow);

                        cont.SaveChanges();

                    }

                }
                remplir_griddet();
                MyCurrentItem = null;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Saveemployee(object obj)
        {
            try
            {
                // A name is required; with an empty name the save returns silently.
                if (Selectedemployee == null || String.IsNullOrEmpty(Myname)) return;

                using (departmentContext cont = new departmentContext())
                {
                    if (ISNEW)
                    {
                        // A new entity is built only from the form fields; the blank
                        // Selectedemployee made for new entries is not itself saved.
                        cont.employees.Add(new Model.employee() { name = Myname, code = Mycode , fonction = Myfunction ,tauxcommission=Mytauxcommission });
                        cont.SaveChanges();
                    }
                    else
                    {
                        // The form values are copied onto the detached entity, then attached and
                        // marked Modified, which has Entity Framework Core write all of its
                        // properties on SaveChanges.
                        Selectedemployee.name = Myname;
                        Selectedemployee.code = Mycode;
                        Selectedemployee.fonction = Myfunction;
                        Selectedemployee.tauxcommission = Mytauxcommission;
                        cont.employees.Attach(Selectedemployee);
                        cont.Entry(Selectedemployee).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        cont.SaveChanges();

                    }

                }
                remplir_griddet();
                // After a save, the list is reloaded and the form returns to a blank new entry.
                Newemployee(null);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Getgridprint(object obj)
        {
            try
            {
                // Because of the as cast, a non-null argument that is not an SfDataGrid sets
                // mygrid to null.
                if (obj != null) mygrid = obj as SfDataGrid;
            }
            catch (Exception)
            {


            }
        }
        SfDataGrid mygrid;
        void remplir_griddet()
        {
            try
            {
                // A new collection replaces the old one instead of being refilled, so views see it
                // only through the notification below; on failure the previous list stays.
                _Listeemployees = new ObservableCollection<employee>(mycontext.employees.AsNoTracking());
                RaisePropertyChanged("Listeemployees");
            }
            catch (Exception)
            {


            }

        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Refresch()
          {
            try
            {
                // A new context drops whatever the previous one held before the list is reloaded.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// The setter swaps the backing collection and notifies bindings of the new instance.
        /// </summary>
        public ObservableCollection<employee> Listeemployees { get { try { return _Listeemployees; } catch (Exception) { } return null; } set { _Listeemployees = value; RaisePropertyChanged("Listeemployees"); } }

    }
}
