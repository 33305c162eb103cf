/*
 * Runs an editor for one client's list of produitclt rows: a grid bound to Listedets and a side
 * panel whose My* fields either add a new row or edit the selected one. The client comes in
 * through a parameter dictionary under the key "client", and it triggers a no-tracking load of
 * that client's rows. Selecting a row copies its values into the My* fields by reflection and
 * turns ISADD off. Clearing the selection blanks the fields and turns ISADD on. Saving writes
 * through a fresh departmentContext and reloads the list, while deleting goes through the shared
 * mydbinit.mycontext and removes the row from the list in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Common;
using DevExpress.Mvvm.Native;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public class produitcltViewModel : ViewModelBase
    {
        private bool IsLockedPrix;

        /// <summary>
        /// The setter raises no change notification, so every caller that changes the panel's
        /// visibility calls RaisePropertyChanged("ShowProductsPanel") itself.
        /// </summary>
        public bool ShowProductsPanel
        {
            get
            {
                return this._showProductsPanel;
            }
            set
            {
                this._showProductsPanel = value;
            }
        }
        
         public bool ShowTaxePanel { get; set; }
        public bool ShowLot { get; set; }
       
         public bool ShowPoid { get; set; }
        /// <summary>
        /// Starts as true, but the constructor sets it to false, so the panel opens hidden.
        /// </summary>
        private bool _showProductsPanel = true;

        public WindowState WindowState { get; set; }
        public bool MyfirstSorting { get; set; }
        /// <summary>
        /// Stays true until the first load has happened, so loadgrid can skip a redundant reload on
        /// its first call.
        /// </summary>
        private bool _is_first = true;

        [Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged("ShowProductsPanel");
        }
        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged("ShowProductsPanel");
        }

        /// <summary>
        /// remplir_griddet replaces this whole collection on each load instead of clearing and
        /// refilling it, so the grid sees the change only through the Listedets notification.
        /// </summary>
        private ObservableCollection<object> _Listedets = new ObservableCollection<object>();
        public produitcltViewModel()
        {

            try
            {
                // Saving is allowed only while SavedetCanExecute returns true, which requires a
                // non-empty libelle.
                SavedetCommand = new RelayCommand(ExecuteSavedet, SavedetCanExecute);
                ShowProductsPanel = false;
                this.RaisePropertyChanged("ShowProductsPanel");
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        public SfDataGrid griddet { get; set; }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                // Only the first non-null grid is kept; later calls with a different object leave
                // griddet unchanged.
                if (obj != null && griddet == null)
                {
                    griddet = (SfDataGrid)obj;
                }


                // On the first call the data comes from the parameter handling. If initparams has
                // already run, it has cleared _is_first, so this call reloads the list.
                if (!_is_first)
                {
                    Refreshdetail();
                }
                ISADD = true;
                // Assigning null runs the MyCurrentItem setter's reset branch, which blanks the
                // edit fields and sets the title to the new-row text.
                MyCurrentItem = null;

                _is_first = false;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        public string Classename { get; set; }
        public client Myclient { get; set; }
        public void initparams(object parameter)
        {
            try
            {
                // Anything other than a string-keyed dictionary is ignored, and the list is not
                // loaded.
                if (parameter != null && parameter is Dictionary<string, object>)
                {
                    foreach (var pr in (parameter as Dictionary<string, object>))
                    {
                        if (pr.Key == "client")
                        {
                            // A "client" entry whose value is null or not a client sets Myclient
                            // to null. The load below then fails inside remplir_griddet and leaves
                            // the list unchanged.
                            Myclient = pr.Value as client;
                        }
                    }
                    // The load runs once the whole dictionary has been scanned, so it uses the
                    // last "client" entry found.
                    remplir_griddet();
                    // Marks the first load as done, so the next loadgrid call refreshes instead of
                    // skipping.
                    _is_first = false;
                }

            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Same handling as initparams, except that a null "client" value is skipped and the
        /// previous client is kept. It also leaves _is_first unchanged.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null && parameter is Dictionary<string, object>)
                {
                    foreach (var pr in (parameter as Dictionary<string, object>))
                    {
                        if (pr.Key == "client" && pr.Value != null)
                        {
                            Myclient = pr.Value as client;
                            
                        }
                    }
                    remplir_griddet();
                    
                }

            }
            catch (Exception e)
            {

            }
        }
        public ObservableCollection<object> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception rr)
                {

                }

                return null;
            }
            set
            {
                _Listedets = value;
                this.RaisePropertyChanged("Listedets");
            }
        }
        /// <summary>
        /// Any exception, such as Myclient being null, is caught here and the previous list stays
        /// in place.
        /// </summary>
        void remplir_griddet()
        {
            try
            {
                // The rows are read with AsNoTracking, so the context does not track the items
                // placed in the list. Delete and save therefore attach them again themselves.
                _Listedets = new ObservableCollection<object>(produitclt.GetProduitInfo(mydbinit.mycontext.produitclts.AsNoTracking()
                 .Where(x => x.clientid == Myclient.clientid)));

                this.RaisePropertyChanged("Listedets");

            }
            catch (Exception)
            {


            }
        }
        decimal _Myqte;
        long _Myproduitid;
        string mylibelle;
        string mydescription;
        string myreference;
        string mybarcode;
        string mylot;
        public decimal Myqte
        {
            get
            {
                return _Myqte;
            }
            // The change notification is raised even when the value is unchanged, which forces
            // bindings to refresh. The same pattern holds for every My* property below.
            set
            {
                if (_Myqte != value)
                {
                    _Myqte = value;
                }
                this.RaisePropertyChanged("Myqte");
            }
        }
        public long Myproduitid
        {
            get
            {
                return _Myproduitid;
            }
            set
            {
                if (_Myproduitid != value)
                {
                    _Myproduitid = value;
                }
                this.RaisePropertyChanged("Myproduitid");
            }
        }
        public string Mylibelle
        {
            get
            {

                return mylibelle;
            }
            set
            {
                if (mylibelle != value)
                {
                    mylibelle = value;
                }
                this.RaisePropertyChanged("Mylibelle");
            }
        }
        public string Mydescription
        {
            get
            {

                return mydescription;
            }
            set
            {
                if (mydescription != value)
                {
                    mydescription = value;
                }
                this.RaisePropertyChanged("Mydescription");
            }
        }
        public string Myreference
        {
            get
            {

                return myreference;
            }
            set
            {
                if (myreference != value)
                {
                    myreference = value;
                }
                this.RaisePropertyChanged("Myreference");
            }
        }
        public string Mybarcode
        {
            get
            {

                return mybarcode;
            }
            set
            {
                if (mybarcode != value)
                {
                    mybarcode = value;
                }
                this.RaisePropertyChanged("Mybarcode");
            }
        }
        public string Mylot
        {
            get
            {

                return mylot;
            }
            set
            {
                if (mylot != value)
                {
                    mylot = value;
                }
                this.RaisePropertyChanged("Mylot");
            }
        }
        public ICommand GetLookUpEditCommand { get; private set; }
        [Command]
        public void Adddetail()
        {
            try
            {
                // Clearing the selection puts the panel into add mode (ISADD true) and empties the
                // fields before the panel is shown.
                MyCurrentItem = null;

                if (!ShowProductsPanel)
                {
                    ShowProductsPanel = true;
                    this.RaisePropertyChanged("ShowProductsPanel");
                }
                Mydescription = "";
                this.RaisePropertyChanged("Mydescription");
            }
            catch (Exception c)
            {
                DXMessageBox.Show(c.Message);
            }
        }
        [Command]
        public void Editdetail()
        {
            try
            {
                // Only opens the panel. The fields already hold the selected row's values, because
                // the MyCurrentItem setter copied them.
                if (!ShowProductsPanel)
                {
                    ShowProductsPanel = true;
                    this.RaisePropertyChanged("ShowProductsPanel");
                }

            }
            catch (Exception c)
            {
                DXMessageBox.Show(c.Message);
            }
        }
        [Command]
        public void Deletedetail()
        {
            try
            {
                // Does nothing when no row is selected.
                if (MyCurrentItem == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;

                // Remove on an untracked entity attaches it to the shared context in the Deleted
                // state, so the next SaveChanges issues the delete.
                mydbinit.mycontext.Remove(MyCurrentItem);
                try
                {
                    mydbinit.mycontext.SaveChanges();
                }
                catch (Exception)
                {
                    // Detaching on failure keeps the row from staying queued for deletion in the
                    // shared context, where a later SaveChanges from any caller would retry it.
                    // The rethrow sends the error to the outer message box, and the row stays in
                    // the grid.
                    mydbinit.mycontext.Entry(MyCurrentItem).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    throw;
                }
                // On success the row leaves the in-memory list directly, without a reload from the
                // database.
                Listedets.Remove(MyCurrentItem);

                this.RaisePropertyChanged("Listedets");

                this.MyCurrentItem = null;


            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public void Refreshdetail()
        {
            try
            {
                remplir_griddet();


            }
            catch (Exception p)
            {

            }
        }
        /// <summary>
        /// The reflection helpers below read or write a property by name. A missing property or a
        /// failed conversion yields the type's default (0, "" or null) instead of an exception, and
        /// setmyvalue then does nothing. For example, getmyvaluelong(row, "produitcltid") returns
        /// the row's id, and an unknown name returns 0.
        /// </summary>
        decimal getmyvalue(object myObject, string nameproperty)
        {
            try
            {
                PropertyInfo pinfo = myObject.GetType().GetProperty(nameproperty);
                if (pinfo == null)
                {
                    return 0;
                }
                return Convert.ToDecimal(pinfo.GetValue(myObject, null));
            }
            catch (Exception)
            {
                return 0;

            }
        }
        void setmyvalue(object myObject, string nameproperty, object myval)
        {
            try
            {
                PropertyInfo pinfo = myObject.GetType().GetProperty(nameproperty);
                if (pinfo == null)
                {
                    return;
                }
                pinfo.SetValue(myObject, myval, null);
            }
            catch (Exception)
            {


            }
        }
        string getmyvaluestring(object myObject, string nameproperty)
        {
            try
            {
                PropertyInfo pinfo = myObject.GetType().GetProperty(nameproperty);
                if (pinfo == null)
                {
                    return "";
                }
                // A null property value makes ToString throw, and the catch turns that into "", so
                // null columns show as empty text.
                return pinfo.GetValue(myObject, null).ToString();
            }
            catch (Exception)
            {
                return "";

            }
        }
        DateTime? getmyvaluedate(object myObject, string nameproperty)
        {
            try
            {
                PropertyInfo pinfo = myObject.GetType().GetProperty(nameproperty);
                if (pinfo == null)
                {
                    return null;
                }
                return (DateTime)Convert.ToDateTime(pinfo.GetValue(myObject, null));
            }
            catch (Exception)
            {
                return null;

            }
        }
        int getmyvalueint(object myObject, string nameproperty)
        {
            try
            {
                PropertyInfo pinfo = myObject.GetType().GetProperty(nameproperty);
                if (pinfo == null)
                {
                    return 0;
                }
                return Convert.ToInt32(pinfo.GetValue(myObject, null));
            }
            catch (Exception)
            {
                return 0;

            }
        }
        long getmyvaluelong(object myObject, string nameproperty)
        {
            try
            {
                PropertyInfo pinfo = myObject.GetType().GetProperty(nameproperty);
                if (pinfo == null)
                {
                    return 0;
                }
                return Convert.ToInt64(pinfo.GetValue(myObject, null));
            }
            catch (Exception)
            {
                return 0;

            }
        }
        public bool Loadeddetcommande { get; set; }
        produitclt myCurrentItem;
        public produitclt MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // This branch runs before the equality check, so assigning null always resets the
                // fields and title, even when nothing was selected. Myproduitid is not reset here
                // and keeps the last row's id.
                if (value == null)
                {
                    ISADD = true;
                    this.RaisePropertyChanged("ISADD");
                    Mylibelle = "";
                    Myreference = "";
                    Mylot = "";
                    Mydescription = "";
                    Mybarcode = "";
                   
                    

                    TileEdit = "Nouveau Ligne";

                    this.RaisePropertyChanged("TileEdit");

                }

                // Re-selecting the same row returns early, so any unsaved edits in the My* fields
                // are kept.
                if (myCurrentItem == value)
                {
                    return;
                }



                myCurrentItem = value;

                this.RaisePropertyChanged("MyCurrentItem");

                if (myCurrentItem != null)
                {

                    ISADD = false;
                    this.RaisePropertyChanged("ISADD");
                    // The edit fields are filled from the row by property name. Each setter raises
                    // its own notification, so the panel updates field by field.
                    Myproduitid = getmyvaluelong(MyCurrentItem, "produitcltid");
                    Mylibelle = getmyvaluestring(MyCurrentItem, "libelle");
                    Myreference = getmyvaluestring(MyCurrentItem, "reference");
                    Mybarcode = getmyvaluestring(MyCurrentItem, "barcode");

                    Mylot = getmyvaluestring(MyCurrentItem, "lot");
                    Mydescription = getmyvaluestring(MyCurrentItem, "description");
                  
                    TileEdit = "Ligne  : " + getmyvalueint(MyCurrentItem, "libelle").ToString();
                    this.RaisePropertyChanged("TileEdit");
                }

            }
        }
        public virtual string TileEdit { get; set; }

        public virtual bool ISADD { get; set; }
        #region Savedet


        public RelayCommand SavedetCommand { get; set; }
        private void ExecuteSavedet(object o)
        {
            try
            {
                if (ISADD)
                {
                    // Duplicate check for a new row: the libelle must be unique within this
                    // client, compared case-insensitively by lower-casing both sides. For example,
                    // "Bolt" clashes with an existing "bolt".
                    if (mydbinit.mycontext.produitclts.AsNoTracking().FirstOrDefault(x => x.clientid == Myclient.clientid && x.libelle.ToLower() == Mylibelle.ToLower()) != null)
                    {

                        DXMessageBox.Show("Libelle existe déja");
                        return;
                    }

                    // Each save uses its own short-lived context, separate from the shared
                    // mydbinit.mycontext that loads and deletes use.
                    using (var dbcontext = new departmentContext())
                    {
                        dbcontext.produitclts.Add(new produitclt()
                        {
                            libelle =Mylibelle,
                            reference = Myreference,
                            barcode = Mybarcode,
                            
                            lot = Mylot,
                            description = Mydescription,
                            clientid = Myclient.clientid,

                        });

                        dbcontext.SaveChanges();

                    }
                  

                }
                else
                {
                   
                    // Same uniqueness rule as for adding, but the row being edited is excluded by
                    // its id, so saving it under its own libelle does not count as a duplicate.
                    if (mydbinit.mycontext.produitclts.AsNoTracking().FirstOrDefault(x => x.clientid == Myclient.clientid && x.produitcltid != MyCurrentItem.produitcltid && x.libelle.ToLower() == Mylibelle.ToLower()) != null)
                    {

                        DXMessageBox.Show("Libelle existe déja");
                        return;
                    }

                    // The panel values are written back into the selected row object itself, so
                    // the grid shows them even before the reload.
                    setmyvalue(MyCurrentItem, "libelle",Mylibelle);
                    setmyvalue(MyCurrentItem, "reference", Myreference);
                    setmyvalue(MyCurrentItem, "lot", Mylot);
                  
                    setmyvalue(MyCurrentItem, "barcode", Mybarcode);
                    setmyvalue(MyCurrentItem, "description", Mydescription);
                   
                    using (var dbcontext = new departmentContext())
                    {
                        // Attaching the row and marking it Modified makes SaveChanges update every
                        // column of the row, not only the ones that changed.
                        dbcontext.produitclts.Attach(MyCurrentItem);
                        dbcontext.Entry(MyCurrentItem).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dbcontext.SaveChanges();

                    }
                   
                }

                // A reload after either path picks up the new row's generated id and any changes
                // made by the database.
                remplir_griddet();

                // Clearing the selection returns the panel to add mode with empty fields, ready
                // for the next entry.
                MyCurrentItem = null;

            }

            catch (Exception modifEx)
            {
                DXMessageBox.Show(modifEx.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
               

            }

        }


        bool SavedetCanExecute(object o)
        {
            // Libelle is the only required field, and it is also the key used in the duplicate
            // checks.
            if (String.IsNullOrEmpty(Mylibelle))
            {
                return false;
            }
            return true;
        }
       #endregion
    }
}
