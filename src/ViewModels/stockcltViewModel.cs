/*
 * View model for a screen listing client stock: it loads the clients that own stock rows, shows
 * the stock of the selected client, and opens entry or exit pages for that client in navigation
 * frames. At construction it picks a saved layout, fills the client list, then clears the stock
 * grid because no client is selected yet. Every query goes through one lazily created
 * departmentContext, which Refresch replaces so later reads use a new context. The view must hand
 * over its grids through loadgrid and loadgrid2 before Print can read rows, and the tab index in
 * myindex decides what EditOrder does.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Windows;
using Galvalia.Model;
using System.Linq;
using DevExpress.Mvvm.POCO;

namespace Galvalia.ViewModels
{
    public class stockcltViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing context; it stays null until mycontext is first read.
        /// </summary>
        private departmentContext _context;
        protected IDocumentManagerService DocumentManagerService { get { return this.GetService<IDocumentManagerService>(); } }
        protected departmentContext mycontext
        {
            get
            {
                // Creates the context on first use and reuses it afterwards.
                return _context ?? (_context = new departmentContext());

            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        private int _Myviewid;

        private bool _isBusy = true;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy)
                    return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// True only while the constructor runs, so that choosing the initial layout does not
        /// broadcast a refresh message.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Second switch for the layout refresh message; Myviewid sends it only while this is true.
        /// </summary>
        bool refrechcolumns=true;
        private masterview _Selectedview;
        private List<masterview> _view;

        private produitclt _Selectedstock;

        private client mySelectedclient;

        public virtual List<string> Listprint { get; set; }
        
        
        public stockcltViewModel()
        {
            try
            {
                ////////Selected view
                var view = Lookupviews?.FirstOrDefault(x => x.isdefault == true);
                if (view != null)
                {
                    Myviewid = view.masterviewid;
                }
                else
                {


                    var vw = Lookupviews?.FirstOrDefault(x => x.standard == true);
                    if (vw != null)
                    {
                        Myviewid = vw.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }

                _is_first = false;

                // The client ids come from the stock rows, so the client list holds only clients
                // that have stock; Distinct keeps each id once.
                var distclt = produitclt.GetProduitInfo(mycontext.produitclts).Select(x => x.clientid).Distinct();
                if (distclt != null)
                {
                    _Listeclients = new ObservableCollection<client>(mycontext.clients.Where(x => distclt.Contains(x.clientid)));
                }
                else
                {
                    _Listeclients.Clear();
                }
                RaisePropertyChanged("Listeclients");
                
                // Selectedclient is still null here, so this clears the stock list and resets
                // myindex to 0.
                remplir_griddet();
                
            }
            catch (Exception ex)
            {


            }

        }

        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                // Sends "Myviewrefrech" on the default messenger only after construction and while
                // refrechcolumns is true; the layout id is stored and announced in every case.
                if (!_is_first &&refrechcolumns) Messenger.Default.Send<string>("Myviewrefrech");
            }
        }


        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged("Selectedview");

            }
        }


        public List<masterview> Lookupviews
        {
            get
            {
                // Views are looked up under the key "stockcltView" in the current context; on any
                // exception the getter returns null.
                try
                {
                    _view = mydbinit.GetListMasterview("stockcltView", mycontext);
                    return _view;

                }
                catch (Exception)
                {


                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }


        public int Mytypeid { get; set; }
        public long? Myclientid { get; set; }
        public long Mydocumentid { get; set; }


        public string Mylibelle { get; set; }
        public string Mydescription { get; set; }
        public DateTime Mydate { get; set; }

        public produitclt Selectedstock
        {
            get { return _Selectedstock; }
            set
            {
                // Reference equality guard, so setting the same row again raises no notification.
                if (_Selectedstock == value)
                {
                    return;
                }
                _Selectedstock = value;
                RaisePropertyChanged("Selectedstock");
                
            }
        }


        public client Selectedclient
        {
            get { return mySelectedclient; }
            set
            {
                if (mySelectedclient == value) return;
                mySelectedclient = value;
              
                RaisePropertyChanged("Selectedclient");

            }
        }

        private client myCurrentItem;

        public client MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // A null item switches the form to new-client mode: a blank client becomes
                // Selectedclient, the text fields are cleared and the date is set to now.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedclient = new client();
                    Mylibelle = "";
                    Mydescription = "";
                    Tileclient = "Nouveau client";
                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged(x => x.Mydate);
                    this.RaisePropertyChanged(x => x.Mylibelle);
                    this.RaisePropertyChanged(x => x.Mydescription);
                }

                // The reset above runs before this guard, so assigning null again still clears the
                // fields while raising no MyCurrentItem change.
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);

                if (myCurrentItem != null)
                {
                    try
                    {
                        // A real item leaves new-client mode and becomes the selected client.
                        ISNEW = false;
                        Selectedclient = MyCurrentItem;
                       
                    }
                    catch (Exception)
                    { }

                }
            }
        }

        public virtual string TileEdit { get; set; }
        public virtual string Tileclient { get; set; }
        public virtual bool ISNEW { get; set; }

        [Command]
        public void Newclient(object obj)
        {
            try
            {
                // Goes through the setter to reset the form to a new client.
                MyCurrentItem = null;
                ISNEW = true;
                // Raised explicitly because the setter returns early when the item was already
                // null.
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception a1)
            {

            }
        }

        /// <summary>
        /// Index of the active tab; remplir_griddet sets it back to 0.
        /// </summary>
        public int myindex { get; set; }
        bool Loadedentree { get; set; }
        bool Loadedsortie { get; set; }

        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                // Nothing happens unless the view passes a parameter; its value is otherwise
                // unused.
                if (parameter != null)
                {
                    switch (myindex)
                    {
                        // Tab 0 or below reloads the stock of the selected client.
                        case int i when i <= 0:
                            if (Selectedclient != null)
                            {
                                remplir_griddet();
                            }
                            break;
                        case 1:
                            if (this == null || Selectedclient == null) return;
                            DevExpress.Mvvm.INavigationService nsize = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationentree");
                            // Opens the entry page in the frame registered as
                            // "dxFrameNavigationentree", with the client id as parameter and this
                            // view model as parent.
                            nsize.Navigate("entreecltView", Selectedclient.clientid, this);

                            break;
                        case 2:
                            // Tab 2 opens the exit page in its own frame in the same way.
                            DevExpress.Mvvm.INavigationService nsoir = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationsortie");
                            nsoir.Navigate("sortiecltView", Selectedclient.clientid, this);


                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // The `as` cast yields null when the view sends something other than an
                    // SfDataGrid.
                    mygrid2 = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                }
            }
            catch (Exception)
            {
            }
        }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                }
            }
            catch (Exception)
            {
            }
        }

        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid2 { get; set; }
        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid { get; set; }

        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                // The id also names the tab: for classename "stockcltView" it is
                // "EditMasterViewstockcltView" with header "MasterViewstockcltView".
                string _id = "EditMasterView" + classename;

                detailMasterViewModel vm = detailMasterViewModel.Create(null, classename, _id);

                // Sets the parent so the layout editor can reach this view model.
                vm.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.EditMasterView(null) { DataContext = vm }, "MasterView" + classename, _id, null));
            }
            catch (Exception a)
            {

                // Unlike most commands here, errors are shown to the user.
                DXMessageBox.Show("Ereur", a.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ObservableCollection<client> _Listeclients = new ObservableCollection<client>();
        ObservableCollection<produitclt> _Listestocks = new ObservableCollection<produitclt>();


        private void remplir_griddet()
        {
            try
            {
                 
                // The view is switched back to the first tab whenever the stock grid is reloaded.
                myindex = 0;
                RaisePropertyChanged("myindex");

                if (Selectedclient!=null)
                {
                    // Builds a new collection from the selected client's stock rows, so bindings
                    // see the change only through the Listestocks notification below.
                    _Listestocks = new ObservableCollection<produitclt>(produitclt.GetProduitInfo(mycontext.produitclts.Where(x=>x.clientid==Selectedclient.clientid)));

                }
                else
                {
                    // Without a selected client the current collection is emptied in place.
                    _Listestocks.Clear();
                }

                RaisePropertyChanged("Listestocks");
                

            }
            catch (Exception a)
            {

 
            }
           
        }
      
       
      

        [Command]
        public void Refresch()
        {
            try
            {
                // A fresh context drops any entities the old one had cached, so the reload reads
                // current data; the setter also raises a notification for mycontext.
                mycontext = new Model.departmentContext();
                remplir_griddet();
               
            }
            catch (Exception)
            {
            }
        }

        [Command]
        public void Editclt(object obj)
        {
            try
            {

                // Reloads the stock grid for the client that is selected now.
                remplir_griddet();

            }
            catch (Exception)
            {
            }
        }

        [Command]
        public void Edit(object obj)
        {
        }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // Closes the tab by the id "stockcltView" in the main menu.
                DevAVDbViewModel.DefaultMenu.RemoveByid("stockcltView");
            }
            catch (Exception)
            {
            }



        }


        public ObservableCollection<client> Listeclients
        {
            get
            {
                try
                {
                    return _Listeclients;
                }
                catch (Exception)
                {

                }
                // Only reached if the return above throws, which a field read does not.
                return null;
            }
            set
            {
                _Listeclients = value;
                RaisePropertyChanged("Listeclients");

            }
        }

        public ObservableCollection<produitclt> Listestocks
        {
            get
            {
                try
                {
                    return _Listestocks;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _Listestocks = value;
                RaisePropertyChanged("Listestocks");

            }
        }
        [Command]
        public void Print(string obj)
        {
            try
            {

                // Printing needs a selected client, since its name goes into the title.
                if (Selectedclient == null) return;
                string titre = "";
                // Rows are taken from mygrid's view rather than from Listestocks, so the printout
                // follows what the grid's view holds; mygrid must have been set by loadgrid first.
                ObservableCollection<produitclt> _listydetvente = new ObservableCollection<produitclt>(mygrid.View.Records.Select(recordentry => recordentry.Data).Select(x => x as produitclt).ToList());
                // "0" prints the stock list and "2" prints the preparatory list. Any other value
                // prints with an empty title, and the value is still passed on as the report type.
                switch (obj)
                {
                    case "0":
                        titre = "Stock/Client : " + Selectedclient.nom + "";
                        break;
                    case "2":
                        titre = "Stock Préparatoire/Client : " + Selectedclient.nom + "";
                        break;

                }
                // For obj "2" the title reads "Stock Préparatoire/Client : " followed by the
                // client name, and "2" is passed on as the report type.
                mycalcul.PrintMystockcltliste(_listydetvente, titre, obj.ToString());

            }
            catch (Exception ex)
            {
                // Any failure, such as mygrid not yet being set, is reported in a message box.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
