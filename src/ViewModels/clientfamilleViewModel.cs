/*
 * Backs an editor for client families (clientfamille), with a list loaded from departmentContext
 * and a form of plain edit properties. Assigning MyCurrentItem copies the chosen family into
 * Mylibelle, Mydescription and isbloque and clears ISNEW; assigning null clears the form and
 * switches to new-item mode. Savegroupe inserts or updates through a short-lived context, reloads
 * the list, passes the new id to a parent clientViewModel when there is one, and then returns to
 * new-item mode. Deletegroupe refuses to remove a family that any client still references. Save
 * and delete show errors in a message box, while the other members ignore exceptions silently.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System.ComponentModel;
using System.Timers;
using Microsoft.EntityFrameworkCore;
namespace Galvalia.ViewModels
{
    public class clientfamilleViewModel : ViewModelBase
    {
        departmentContext _context;
        /// <summary>
        /// Created on first read and reused afterwards. The setter swaps in a new instance, which
        /// is how Refresch makes later queries start from a fresh context.
        /// </summary>
        protected departmentContext mycontext { get => _context ??= new departmentContext(); set { _context = value;  this.RaisePropertyChanged("mycontext"); } }
        /// <summary>
        /// Starts as true, and the setter raises a change only when the value actually differs.
        /// </summary>
        private bool _isBusy = true;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                this.RaisePropertyChanged(nameof(IsBusy));
            }
        }
   
        /// <summary>
        /// remplir_griddet replaces this collection rather than clearing it, so bound views pick up
        /// the new list only through the raised "Listeclientfamille" notification.
        /// </summary>
        ObservableCollection<clientfamille> _Listeclientfamilles = new ObservableCollection<clientfamille>();
        SfDataGrid mygrid;

        /// <summary>
        /// Assigning null still runs the reset branch of the MyCurrentItem setter even though the
        /// field is already null, so the form opens in new-item mode.
        /// </summary>
        public clientfamilleViewModel()
        {
            try
            {
                remplir_griddet();
                MyCurrentItem = null;

              
                
            }
            catch (Exception ex)
            {

              

            }
        }
        /// <summary>
        /// Looks up the id in the list that was just loaded. An id of zero or less, or one that
        /// matches no row, leaves obje null and opens the form in new-item mode.
        /// </summary>
        public clientfamilleViewModel(int id)
        {
            try
            {
                remplir_griddet();

               
                if (id > 0)
                {
                             
                            clientfamille obje = Listeclientfamille.Where(x => x.clientfamilleid == id).FirstOrDefault();

                            MyCurrentItem = obje;
                }
                else
                    MyCurrentItem = null;
               
              
            }
            catch (Exception ex)
            {

            }

        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        { }
        /// <summary>
        /// These edit properties raise no notifications of their own, so the MyCurrentItem setter
        /// raises their names by hand after changing them.
        /// </summary>
        public virtual List<string> Listprint { get; set; }
        public long Mycode { get; set; }
        public string Mylibelle { get; set; }

        public string Mylibellecourt { get; set; }
        public string Mydescription { get; set; }
        public bool isbloque { get; set; }
        clientfamille mySelectedclientfamille;
        /// <summary>
        /// In edit mode this is the same object as MyCurrentItem, so Savegroupe writes edits
        /// straight onto the list entry. In new-item mode it is a blank placeholder that only has
        /// to be non-null for a save to go ahead.
        /// </summary>
        public clientfamille Selectedclientfamille
        {
            get { return mySelectedclientfamille; }
            set { if (this.mySelectedclientfamille == value) return; mySelectedclientfamille = value; this.RaisePropertyChanged("Selectedclientfamille"); }
        }
        clientfamille myCurrentItem;
        public clientfamille MyCurrentItem
        {
            get { return myCurrentItem; }
            // The null branch runs before the equality check, so assigning null resets the form
            // every time, even when no item was selected.
            set { if(value == null)
                {
                  
                    ISNEW = true;
                    Selectedclientfamille = new clientfamille();
                        Mylibelle =  "";
                        Mydescription = "";
                        Mylibellecourt ="";
                        isbloque = false;
                        this.RaisePropertyChanged("isbloque");
                    Tilegroupe = "Nouveau Famille";
                    this.RaisePropertyChanged("Tilegroupe");
                    this.RaisePropertyChanged("Mylibelle");
                    this.RaisePropertyChanged("Mylibellecourt");
                    this.RaisePropertyChanged("Mydescription");
                    this.RaisePropertyChanged("Mycode");

                } if (this.myCurrentItem == value) return; myCurrentItem = value; this.RaisePropertyChanged("MyCurrentItem");
                // Copies the selected family into the edit fields. For example, a family with
                // libelle "Nord" sets Tilegroupe to "Détail Zone  Nord".
                if(myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        Selectedclientfamille = MyCurrentItem;
                        {
                            Mylibelle = MyCurrentItem.libelle;
                            Mydescription = myCurrentItem.description;
                            isbloque = MyCurrentItem.bloque;
                            this.RaisePropertyChanged("isbloque");
                            Tilegroupe = "Détail Zone  "+Mylibelle;
                         
                            this.RaisePropertyChanged("Tilegroupe");
                           
                            this.RaisePropertyChanged("Mylibellecourt");
                            this.RaisePropertyChanged("Mylibelle");
                            this.RaisePropertyChanged("Mydescription");
                            this.RaisePropertyChanged("Mycode");
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                
              
            }
        }
        [Command]
        public void MyClose()
        {
            try
            {
                // Finds the tab whose content has this view model as its DataContext and removes
                // it by ID. If no tab matches, a null ID is passed.
                DevAVDbViewModel.DefaultMenu.RemoveByid(DevAVDbViewModel.DefaultMenu.TabItems.FirstOrDefault(x => (x.Content as System.Windows.FrameworkElement)?.DataContext == this)?.ID);
            }

            catch (Exception ex)
            {

            }
        }
       
        public virtual string TileEdit { get; set; }
        public virtual string Tilegroupe { get; set; }
        public virtual bool ISNEW { get; set; }
        /// <summary>
        /// Stored as dynamic and read lazily from ISupportParentViewModel.ParentViewModel. The
        /// value is cached once it is non-null.
        /// </summary>
        dynamic _Myparent;
        public object Myparent
        {
            get
            {
                if (_Myparent == null)
                {
                    _Myparent = ((ISupportParentViewModel)this).ParentViewModel;
                     
                }
                return _Myparent;
            }
            set
            {
                if (_Myparent == value) return;
                _Myparent = value;         
                this.RaisePropertyChanged("Myparent");
             
            }
        }


        [Command]
        public void Newgroupe(Object obj)
        {

            try
            {
                // Assigning null already sets ISNEW and clears the fields; the explicit raise
                // afterwards refreshes bindings that watch MyCurrentItem.
                MyCurrentItem = null;

                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);




            }
            catch (Exception ex)
            {
               
            }
        }
        [Command]
        public void Deletegroupe(Object obj)
        {

            try
            {
                if (myCurrentItem == null) return;
              

                // Asks for confirmation first and returns on anything other than Yes.
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                // The reference check runs on the long-lived mycontext, while the delete below
                // uses its own context that is disposed at the end of the method.
                var clientlie = mycontext.clients.Where(x => x.clientfamilleid == MyCurrentItem.clientfamilleid).FirstOrDefault();
                if (clientlie != null)
                {
                    DXMessageBox.Show("Suppression Impossible Zone utilisée");
                    return;
                }


                using departmentContext db = new();
                // The row is fetched again inside the new context, because list items are loaded
                // without tracking and cannot be removed directly.
                var item = db.clientfamilles.Where(z=>z.clientfamilleid==myCurrentItem.clientfamilleid).FirstOrDefault();
                if (item != null)
                {
                    db.clientfamilles.Remove(item);
                    db.SaveChanges();
                }

                // Reloads the list and clears the form so the deleted family is no longer shown or
                // selected.
                remplir_griddet();
                MyCurrentItem = null;



            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public void Savegroupe(Object obj)
        {

            try
            { 
                // A save needs a non-empty label. Selectedclientfamille is checked too, and it is
                // always set after any MyCurrentItem assignment.
                if(Selectedclientfamille == null || string.IsNullOrEmpty(Mylibelle)) return;
                

                using (departmentContext db = new())
                {
                        if (ISNEW)
                        {
                            // Only the label, description and blocked flag are copied;
                            // clientfamilleid is not set here.
                            clientfamille groupea = new clientfamille()
                            {

                              
                                libelle = Mylibelle,
                                description = Mydescription,
                                bloque = isbloque,
                               

                            };
                             db.clientfamilles.Add(groupea);
                            
                            
                            
                            db.SaveChanges();
                        
                        

                        }
                        else
                        {
                        Selectedclientfamille.libelle = Mylibelle;
                        Selectedclientfamille.description = Mydescription;
                        Selectedclientfamille.bloque = isbloque;
                        // The list entry was loaded with AsNoTracking, so it is attached to this
                        // fresh context and marked Modified, which makes SaveChanges write all of
                        // its columns.
                        db.clientfamilles.Attach(Selectedclientfamille);
                        db.Entry(Selectedclientfamille).State=EntityState.Modified;
                        db.SaveChanges();
                    }
                }
                // The list must be reloaded before the lookup below so that a newly inserted row
                // is present in it.
                remplir_griddet();
                if(Myparent is clientViewModel)
                {
                   int IDNEW=0;
                    // A new row's id is recovered by matching the label in the reloaded list, and
                    // the first match in list order is taken. IDNEW stays 0 for updates or when
                    // nothing matches.
                    if(ISNEW)
                    {
                        var iditem = Listeclientfamille.Where(x => x.libelle == Mylibelle).FirstOrDefault();
                        if(iditem != null)
                        {
                            IDNEW = iditem.clientfamilleid;
                        }
                           
                    }
                    (Myparent as clientViewModel).MyPropertyChanged("clientfamilleCollectionView", IDNEW);
                }
                // Runs after ISNEW has already been read above, then puts the form back into
                // new-item mode.
                Newgroupe(null);


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                 
               

            }
        }
        [Command]
        public void Getgridprint(Object obj)
        {

            try
            {
                // The `as` cast leaves mygrid null when the argument is not an SfDataGrid.
                if (obj != null)
                {
                    mygrid = obj as SfDataGrid;
                    
                }

            }
            catch (Exception ex)
            {
                

            }
            
        }
        

      

        void remplir_griddet()
        {
            try 
            {
               

                    // Rows are read without tracking into a new collection, so later edits to them
                    // are saved only through explicit Attach calls.
                    _Listeclientfamilles = new ObservableCollection<clientfamille>(mycontext.clientfamilles.AsNoTracking());
                   
                
               this.RaisePropertyChanged("Listeclientfamille");


            }
            catch (Exception ex)
            {

            }
        }

       
        
        [Command]
        public void Refresch()
        {

            try
            {
                // Replacing the context drops anything the old one cached before the list is
                // reloaded.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// The getter returns the current backing collection. The setter replaces it and raises the
        /// same notification that remplir_griddet uses.
        /// </summary>
        public ObservableCollection<clientfamille> Listeclientfamille
        {
            get {
                
                try 
                {

                    return _Listeclientfamilles;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
       
            set{
                _Listeclientfamilles = value;
                this.RaisePropertyChanged("Listeclientfamille");
            }
        }
    }
}
