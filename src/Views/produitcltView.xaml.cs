/*
 * Shows the product lines recorded for one client in a grid and lets the user add, edit or delete
 * them through a side editor panel. The control is its own DataContext. remplir_griddet reloads
 * Listedets from the database, filtered by Myclient.clientid. Selecting a row through
 * MyCurrentItem copies its fields into the editable Myxxx properties and switches ISADD off.
 * ExecuteSavedet then inserts a new row or updates the selected one, and Deletedetail removes a
 * row unless other records reference it. Each write uses a short-lived departmentContext, then
 * reloads the grid and sets MyCurrentItem to null, which puts the editor back into add mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.Reflection;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for produitcltView.xaml

    public partial class produitcltView : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first use and kept for the control's lifetime; remplir_griddet reads through
        /// it, while the insert, update and delete below each open their own departmentContext.
        /// </summary>
        departmentContext _context;
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings that one property changed; several members here do not raise this from
        /// their setters, so callers invoke it by hand after assigning.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The setter raises no notification, so OpenSearchPanel, CloseSearchPanel, Adddetail and
        /// Editdetail each call RaisePropertyChanged("ShowProductsPanel") themselves after setting
        /// it.
        /// </summary>
        bool _showProductsPanel = true;
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; }
        }
        bool _is_first = true;

        private client Entity;

        /// <summary>
        /// DataContext is set to the control itself so the XAML bindings resolve against the
        /// properties declared here. Any exception, including one caused by a null client, is
        /// swallowed, and the grid then keeps its initial empty collection.
        /// </summary>
        public produitcltView(client _Entity)
        {

            try
            {
                InitializeComponent();
                DataContext = this;
                
                
                    Entity = _Entity;
                    // Myclient must be assigned before remplir_griddet, because the grid query
                    // filters on Myclient.clientid.
                    Myclient = _Entity;
                    remplir_griddet();      
            }
            catch (Exception ex)
            {
            }
        }

        public bool ShowTaxePanel { get; set; }
        public bool ShowLot { get; set; }
        public bool ShowPoid { get; set; }
        public WindowState WindowState { get; set; }
        public bool MyfirstSorting { get; set; }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            RaisePropertyChanged("ShowProductsPanel");

        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            RaisePropertyChanged("ShowProductsPanel");


        }

        public string Classename { get; set; }

        public client Myclient { get; set; }


        /// <summary>
        /// Only a Dictionary&lt;String, Object&gt; is acted on; any other non-null parameter is
        /// ignored. The value under the "client" key is cast with as, so a value of another type
        /// sets Myclient to null. The grid is reloaded and _is_first cleared after the loop even
        /// when no "client" key was present.
        /// </summary>
        public void initparams(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    if (parameter is Dictionary<String, Object>)
                    {
                        foreach (var ss in (parameter as Dictionary<String, Object>))
                        {
                            if (ss.Key == "client")
                            {
                                Myclient = ss.Value as Galvalia.Model.client;
                                
                                

                            }

                        }

                        remplir_griddet();
                        _is_first = false;
                    }



                }

            }
            catch (Exception ex)
            {
            }

        }

        
        /// <summary>
        /// Bound by the grid; remplir_griddet replaces this instance with a new collection rather
        /// than filling it in place.
        /// </summary>
        ObservableCollection<object> _Listedets = new ObservableCollection<object>();

        public ObservableCollection<object> Listedets
        {
            get
            {
                try
                {


                    return _Listedets;
                }
                catch (Exception ex)
                {
                }

                return null;

            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }



        /// <summary>
        /// Reads the client's rows with AsNoTracking, so the entities in the grid, and therefore
        /// MyCurrentItem, are not tracked by mycontext. Because the field is assigned directly
        /// rather than through the Listedets setter, the explicit RaisePropertyChanged("Listedets")
        /// is what makes the grid rebind. On failure the previous list stays and no message is
        /// shown.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
                _Listedets = new ObservableCollection<object>(produitclt.GetProduitInfo(mycontext.produitclts.AsNoTracking().Where(x=>x.clientid == Myclient.clientid)));
                RaisePropertyChanged("Listedets");
            }
            catch (Exception ex)
            {
            }
        }

        
        #region Field Collection
        /// <summary>
        /// Editable copies of the selected row's fields, bound to the editor panel; ExecuteSavedet
        /// reads them when saving and MyCurrentItem fills or blanks them.
        /// </summary>
        private decimal _Myqte = 0;
        private long _Myproduitid = 0;
        private string mylibelle;
        private string mydescription;
        private string myreference;
        
        private string mybarcode;
        private string mylot;

        /// <summary>
        /// Each setter in this region raises PropertyChanged even when the value is unchanged, so
        /// assigning the same value again still refreshes bound editors.
        /// </summary>
        public decimal Myqte
        {
            get { return _Myqte; }
            set
            {
                if (_Myqte != value)
                {
                    _Myqte = value;

                }
                RaisePropertyChanged("Myqte");
            }
        }
        public long Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid != value)
                {
                    _Myproduitid = value;

                }
                RaisePropertyChanged("Myproduitid");
            }
        }
        public string Mylibelle
        {
            get { return mylibelle; }
            set
            {
                if (mylibelle != value)
                {
                    mylibelle = value;

                }
                RaisePropertyChanged("Mylibelle");
            }
        }

        public string Mydescription
        {
            get { return mydescription; }
            set
            {
                if (mydescription != value)
                {
                    mydescription = value;

                }
                RaisePropertyChanged("Mydescription");
            }
        }
        public string Myreference
        {
            get { return myreference; }
            set
            {
                if (myreference != value)
                {
                    myreference = value;

                }
                RaisePropertyChanged("Myreference");
            }
        }



        public string Mybarcode
        {
            get { return mybarcode; }
            set
            {
                if (mybarcode != value)
                {
                    mybarcode = value;

                }
                RaisePropertyChanged("Mybarcode");
            }
        }
        public string Mylot
        {
            get { return mylot; }
            set
            {
                if (mylot != value)
                {
                    mylot = value;

                }
                RaisePropertyChanged("Mylot");
            }
        }
        #endregion
        #region add edit delete 

        bool IsLockedPrix = false;
 
        /// <summary>
        /// Assigning null to MyCurrentItem goes through its setter, which turns ISADD on, blanks
        /// the editor fields and sets the add-mode title. The next save therefore inserts instead
        /// of updating.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Adddetail()
        {
            try
            {

                MyCurrentItem = null;
                if (!ShowProductsPanel)
                {
                    ShowProductsPanel = true;
                    RaisePropertyChanged("ShowProductsPanel");
                }
                Mydescription = "";
                
                RaisePropertyChanged("Mydescription");
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);

            }

        }


        /// <summary>
        /// Only opens the panel; the editor fields were already filled when the row became
        /// MyCurrentItem.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Editdetail()
        {
            try
            {
                if (!ShowProductsPanel)
                {
                    ShowProductsPanel = true;
                    RaisePropertyChanged("ShowProductsPanel");
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Does nothing without a selection, then asks for confirmation. The row is looked up again
        /// by produitcltid in a fresh context; if it no longer exists, nothing is deleted but the
        /// grid is still reloaded. Database errors are shown in an error box.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Deletedetail()
        {
            try
            {
                if (MyCurrentItem == null) { return; }

                if (DXMessageBox.Show("Confirmation",
                  Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                using (var ctx = new departmentContext())
                {
                    var monrow = ctx.produitclts.Where(x => x.produitcltid == MyCurrentItem.produitcltid).FirstOrDefault();
                    if (monrow != null)
                    {

                            // Deletion is refused while any sortieclts or entreeclts row
                            // references this produitcltid; the sortieclts check runs first and
                            // either match returns before Remove.
                            var sortieexistante = ctx.sortieclts.Where(x => x.produitcltid == monrow.produitcltid).FirstOrDefault();
                            if(sortieexistante != null)
                                {
                                DXMessageBox.Show("Suppression Impossible ,Produit utilisé");
                                return;
                            }
                            var rr = ctx.entreeclts.Where(x => x.produitcltid == monrow.produitcltid).FirstOrDefault();
                            if (rr != null)
                            {
                                DXMessageBox.Show("Suppression Impossible ,Produit utilisé");
                                return;
                            }
                            

                        

                        ctx.Remove(monrow);
                        ctx.SaveChanges();
                    }
                    
                    
                }

                // Reloading and then clearing the selection leaves the editor in add mode with
                // blank fields.
                remplir_griddet();
                MyCurrentItem = null;



            }


            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }






        }


        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Refreshdetail()
        {
            try
            {
                remplir_griddet();
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// This and the following get helpers read a public property by name through reflection and
        /// convert its value. A missing property or a failed conversion returns a fallback (0, ""
        /// or null) instead of throwing, so the callers never need their own checks.
        /// </summary>
        private decimal getmyvalue(object myObject, string nameproperty)
        {
            try
            {


                PropertyInfo oProp = myObject.GetType().GetProperty(nameproperty);
                if (oProp == null)
                {
                    return 0;
                }
                return Convert.ToDecimal(oProp.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Writes a property by name; an unknown name or a value of the wrong type is ignored
        /// without notice, leaving that property as it was.
        /// </summary>
        private void setmyvalue(object myObject, string nameproperty,object myval)
        {
            try
            {


                PropertyInfo oProp = myObject.GetType().GetProperty(nameproperty);
                if (oProp == null)
                {
                    return ;
                }

                oProp.SetValue(myObject,myval, null);
                
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Example: reading "lot" returns "" both when the lot value is null and when the object
        /// has no lot property at all.
        /// </summary>
        private string getmyvaluestring(object myObject, string nameproperty)
        {
            try
            {


                PropertyInfo oProp = myObject.GetType().GetProperty(nameproperty);
                if (oProp == null)
                {
                    return "";
                }
                var rr= oProp.GetValue(myObject, null);
                return rr!=null ? rr.ToString():"";
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Convert.ToDateTime turns a null property value into DateTime.MinValue, so null comes
        /// back only when the property is missing or the conversion throws.
        /// </summary>
        private DateTime? getmyvaluedate(object myObject, string nameproperty)
        {
            try
            {


                PropertyInfo oProp = myObject.GetType().GetProperty(nameproperty);
                if (oProp == null)
                {
                    return null;
                }
                return Convert.ToDateTime(oProp.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return null; ;
            }
        }

        private Int32 getmyvalueint(object myObject, string nameproperty)
        {
            try
            {


                PropertyInfo oProp = myObject.GetType().GetProperty(nameproperty);
                if (oProp == null)
                {
                    return 0;
                }
                return Convert.ToInt32(oProp.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Used to read produitcltid from the selected row; Convert.ToInt64 turns a null value into
        /// 0.
        /// </summary>
        private Int64 getmyvaluelong(object myObject, string nameproperty)
        {
            try
            {


                PropertyInfo oProp = myObject.GetType().GetProperty(nameproperty);
                if (oProp == null)
                {
                    return 0;
                }
                return Convert.ToInt64(oProp.GetValue(myObject, null));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        public bool Loadeddetcommande { get; set; }
        private produitclt myCurrentItem;
        /// <summary>
        /// The selected row decides the editor mode: null means add, a row means edit with its
        /// values loaded into the Myxxx properties.
        /// </summary>
        public produitclt MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // This branch runs before the equality check, so assigning null while nothing is
                // selected still blanks the fields and resets ISADD and TileEdit.
                if (value == null)
                {
                    this.ISADD = true;
                    RaisePropertyChanged("ISADD");
                    this.Mylibelle = "";
                   
                   
                    this.Myreference = "";
                    this.Mylot = "";
                    this.Mydescription = "";

                    this.Mybarcode = "";
                    this.TileEdit = "Nouveau Ligne";
                    RaisePropertyChanged("TileEdit");

                }

                // Re-assigning the row that is already selected returns here without reloading the
                // editor fields, so text typed into the editor is kept.
                if (myCurrentItem == value)
                    return;

                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    this.ISADD = false;
                    RaisePropertyChanged("ISADD");
                    
                    // Fields are read by property name through reflection; a name the entity lacks
                    // loads as "" (or 0 for the id).
                    this.Myproduitid = getmyvaluelong(this.MyCurrentItem, "produitcltid");
                    this.Mylibelle = getmyvaluestring(this.MyCurrentItem, "libelle");
                    this.Myreference = getmyvaluestring(this.MyCurrentItem, "reference");
                    
                    this.Mybarcode = getmyvaluestring(this.MyCurrentItem, "barcode");
                    this.Mylot = getmyvaluestring(this.MyCurrentItem, "lot");
                    this.Mydescription = getmyvaluestring(this.MyCurrentItem, "description");

                    this.TileEdit = "Modification Ligne ";
                    RaisePropertyChanged("TileEdit");
                    
                }
            }
        }

        public virtual string TileEdit { get; set; }
        public virtual bool ISADD { get; set; }
        /// <summary>
        /// An empty libelle is rejected first. Duplicates are checked per client and
        /// case-insensitively, by comparing ToLower() of both sides. Example: with "Vis M6" stored,
        /// adding "vis m6" for the same client is refused, but for another client it is accepted.
        /// </summary>
        private void ExecuteSavedet(object o)
        {

            try
            {
                if (string.IsNullOrEmpty(Mylibelle))
                {
                    DXMessageBox.Show("Libelle Vide !!");
                    return;
                }
                if (ISADD)
                {
                    // In add mode any existing row with the same libelle blocks the insert; this
                    // lookup runs on mydbinit.mycontext with AsNoTracking, not on this view's
                    // context.
                    var doublon = mydbinit.mycontext.produitclts.AsNoTracking().Where(x => x.clientid == Myclient.clientid && x.libelle.ToLower() == Mylibelle.ToLower()).FirstOrDefault();
                    if(doublon != null)
                    {
                        DXMessageBox.Show("Libelle existe déja");
                        return;
                    }
                    using (var ctx = new departmentContext())
                    {


                        // The new row takes clientid from Myclient; produitcltid is not set here.
                        ctx.produitclts.Add(new produitclt
                        {

                            libelle=Mylibelle,
                            reference = Myreference,
                            lot = Mylot,
                            barcode=Mybarcode,
                            description=Mydescription,
                            clientid = Myclient.clientid
                        });
                        ctx.SaveChanges();
                    }


                }
                else
                {
                    // In edit mode the row being edited is excluded, so saving it with an
                    // unchanged libelle passes the check.
                    var doublon = mydbinit.mycontext.produitclts.AsNoTracking().Where(x => x.clientid == Myclient.clientid && x.produitcltid!= MyCurrentItem.produitcltid && x.libelle.ToLower() == Mylibelle.ToLower()).FirstOrDefault();
                    if (doublon != null)
                    {
                        DXMessageBox.Show("Libelle existe déja");
                        return;
                    }
                    // The editor values are copied onto the selected entity itself through
                    // reflection before it is attached below.
                    setmyvalue(MyCurrentItem, "libelle", this.Mylibelle);
                    setmyvalue(MyCurrentItem, "reference", this.Myreference);
                    
                    setmyvalue(MyCurrentItem, "lot", this.Mylot);
                    
                    setmyvalue(MyCurrentItem, "barcode", this.Mybarcode);
                    setmyvalue(MyCurrentItem, "description", this.Mydescription);
                    using (var ctx = new departmentContext())
                    {
                        // Attaching the entity and marking its entry Modified makes SaveChanges
                        // update every mapped column of that row, not only the ones changed in the
                        // editor.
                        ctx.produitclts.Attach(MyCurrentItem);
                        ctx.Entry(MyCurrentItem).State = EntityState.Modified;
                        ctx.SaveChanges();
                    } 

                }

                // Reloading and then clearing the selection puts the editor back into add mode
                // with blank fields.
                remplir_griddet();
                MyCurrentItem = null;

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;

            }


        }

        #endregion

        #region grid 
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            try
            {

            }
            catch(Exception ex)
            {

            }

        }

        private void TableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {

        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Tab)
                {
                }
                else
                {
                    if (e.Key == Key.Enter)
                    {

                    }

                }
                // Passes the key event on to the UserControl's own OnPreviewKeyDown.
                base.OnPreviewKeyDown(e);

            }
            catch (Exception ex)
            {
            }

        }
        #endregion



        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {

        }

        /// <summary>
        /// The button handlers call the same methods the commands use; any exception that gets past
        /// those methods is swallowed here.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExecuteSavedet(null);

            }
            catch(Exception ex)
            {

            }
        }

        private void badd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Adddetail();

            }
            catch (Exception ex)
            {

            }
        }

        private void bdeletedet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Deletedetail();

            }
            catch (Exception ex)
            {

            }
        }
    }
}
