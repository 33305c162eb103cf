/*
 * Lists freglement rows by due date for a payment mode and attaches them to a bordereau or a
 * pointage by direct SQL updates. The window builds the view model from its constructor arguments.
 * The view model picks a saved grid view, sets datefin to today and fills Listeproduits; Filtrer
 * refills the list. The XAML grid hands itself over through loadgrid. After that, view changes
 * broadcast "Myviewrefrech", and Myvalide writes the chosen rows in one transaction before
 * refreshing the parent fpointageViewModel.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Printing;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour freglementsearch.xaml
    /// </summary>
    public class freglementsearchViewModel : ViewModelBase
    {
        departmentContext _context;
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        private bool Ispointage;
        public int Myagenceid;
        public int Mymodeid;
        public int Mystatusid;
        /// <summary>
        /// Mybordid is stored as the fpointageid in pointage mode and as the bordereauid otherwise.
        /// </summary>
        public long Mybordid;
        /// <summary>
        /// This flag stays true until loadgrid runs, so setting Myviewid in the constructor sends
        /// no refresh message.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Nothing in this class sets this to false, so only _is_first decides whether the message
        /// is sent.
        /// </summary>
        bool refrechcolumns = true;
        private int _Myviewid;
        masterview _Selectedview; List<masterview> _view; DevExpress.Xpf.Grid.GridControl mygrid;
        public ObservableCollection<object> _Selectedreglements;

        ObservableCollection<freglement> _Selected = new ObservableCollection<freglement>();
        ObservableCollection<freglement> _Myprodselects = new ObservableCollection<freglement>();
        ObservableCollection<freglement> _Listeproduits = new ObservableCollection<freglement>();
        freglement myCurrentItem;
        public freglementsearchViewModel(int modeid, long bordid,int agenceid, int statusid=3, bool ispointage = false)
        {
            try
            {
                Mymodeid = modeid;
                Mybordid = bordid;
                Mystatusid = statusid;
                Ispointage = ispointage;
                Myagenceid = agenceid;
                // The default view wins; a standard view is the fallback. If neither exists,
                // Myviewid stays 0. Lookupviews returns null on a failed read, which also leaves
                // Myviewid at 0.
                var masterviewfirst = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                if (masterviewfirst != null)
                {
                    Myviewid = masterviewfirst.masterviewid;
                }
                else
                {
                    var masterviewfirsts = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                    if (masterviewfirsts != null)
                    {
                        Myviewid = masterviewfirsts.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }
                // Using .Date gives today at midnight, so the default range ends today. datedebut
                // stays null, which leaves the range without a lower bound.
                datefin = DateTime.Now.Date;
                RaisePropertyChanged("datefin");
                remplir_griddet();
            }
            catch (Exception ex)
            {

            }
        }
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }

            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                // "Myviewrefrech" goes through the DevExpress Messenger only after loadgrid has
                // marked the grid as loaded.
                if (_is_first == false)
                {
                    if (refrechcolumns == true)
                    {
                        Messenger.Default.Send<string>("Myviewrefrech");
                    }
                }
            }
        }
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }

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
                try
                {
                    // Each get calls GetListMasterview again, so the constructor can read the view
                    // list twice.
                    _view = mydbinit.GetListMasterview("freglementCollectionView", mycontext);
                    return _view;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _view = value;
                RaisePropertyChanged("Lookupviews");
            }
        }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as DevExpress.Xpf.Grid.GridControl;
                    // _is_first becomes false for any non-null argument, even one that is not a
                    // GridControl, in which case mygrid is set to null.
                    _is_first = false;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void remplir_griddet()
        {
            try
            {
                // When Ispointage is false, Listeproduits is not reassigned and keeps its current
                // contents, which start empty.
                if (Ispointage == true)
                {
                    // Only rows with modereglementid equal to Mymodeid are kept, and both date
                    // bounds are inclusive on echeance. For example, a range of the 1st to the
                    // 10th keeps due dates from the 1st through the 10th, newest first. A null
                    // bound removes that limit.
                    Listeproduits = new ObservableCollection<freglement>(freglement.GetfichesuivedetInfo(
                  mycontext.freglements.Where(x => (datedebut != null ? x.echeance.Date >= datedebut : true)
                  && (datefin != null ? x.echeance.Date <= datefin : true)
                  && x.modereglementid == Mymodeid)).OrderByDescending(x => x.echeance.Date));
                }
                RaisePropertyChanged("Listeproduits");
            }
            catch (Exception ex)
            {
            }
        }
        public ObservableCollection<freglement> Selected
        {
            get; set;
        }
       
        public virtual DateTime? datedebut { get; set; }
       
        public virtual DateTime? datefin { get; set; }
        [Command]
        public void Filtrer(object obj)
        {
            try
            {
               
                remplir_griddet();
            }
            catch (Exception ex)
            {

            }
        }

        public ObservableCollection<object> Selectedreglements
        {
            get
            {
                return this._Selectedreglements;
            }

            set
            {
                // Assigning the same collection again returns early and raises no notification.
                if (this._Selectedreglements == value)
                {
                    return;
                }
                this._Selectedreglements = value;
                RaisePropertyChanged("Selectedreglements");
            }
        }
        [Command]
        public void Myvalide(object obj)
        {
            try
            {
                ObservableCollection<freglement> mydetailsel = new ObservableCollection<freglement>();
                // Passing "0" takes the grid's selected rows; any other argument, null included,
                // takes every visible row.
                if (obj != null && obj.ToString() == "0")
                {
                    if (mygrid != null)
                    {
                        var t = mygrid.SelectedItems;
                        if (t != null)
                        {
                            foreach (var item in t)
                            {
                                mydetailsel.Add(item as freglement);
                            }
                        }
                    }
                }
                else
                {
                    // This branch needs loadgrid to have set mygrid. Without it, the outer catch
                    // ends the command and no row is updated.
                    mydetailsel = new ObservableCollection<freglement>((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as freglement).ToList());
                }
                // Rows are written only when the parent view model is an fpointageViewModel;
                // otherwise the command does nothing.
                var boncomViewModel = ((ISupportParentViewModel)this).ParentViewModel as fpointageViewModel;
                if (boncomViewModel != null)
                {
                    using (var _context = new departmentContext())
                    {
                        try
                        {
                            // Every row update shares one transaction. Any failure rolls them all
                            // back, shows the message and returns before the parent is refreshed.
                            _context.Database.BeginTransaction();
                            foreach (var item in mydetailsel)
                            {
                                if (Ispointage == true)
                                {
                                    // EF Core turns the {0} to {2} placeholders into database
                                    // parameters. For example, Mybordid 12, Mystatusid 3 and row
                                    // 45 set fpointageid to 12 and statusreglementid to 3 on
                                    // freglementid 45.
                                    _context.Database.ExecuteSqlRaw("update freglements "
                                        + " set "
                                        + " fpointageid={0},"
                                        + "statusreglementid={1}"
                                        + " where freglementid={2}", Mybordid, Mystatusid, item.freglementid);
                                }
                                else
                                {
                                    // Outside pointage mode, the same id goes into bordereauid
                                    // instead of fpointageid.
                                    _context.Database.ExecuteSqlRaw("update freglements "
                                   + " set "
                                   + " bordereauid={0},"
                                   + "statusreglementid={1}"
                                   + "  where freglementid={2}", Mybordid, Mystatusid, item.freglementid);
                                }
                            }
                            _context.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            _context.Database.RollbackTransaction();
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }

                    // The parent is refreshed only after a commit.
                    boncomViewModel.Remplirbord(_Myprodselects);
                }
            }
            catch (Exception ex)
            {
            }
        }

        [Command]
        public void MyClose(object obj)
        {

        }
        public ObservableCollection<freglement> Myprodselects
        {
            get
            {
                try
                {
                    return _Myprodselects;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Myprodselects = value;
                RaisePropertyChanged("Myprodselects");
            }
        }
        public ObservableCollection<freglement> Listeproduits
        {
            get
            {
                try
                {
                    return _Listeproduits;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Listeproduits = value;
                RaisePropertyChanged("Listeproduits");
            }
        }

        public freglement MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // Setting the same item again returns early and raises no notification.
                if (this.myCurrentItem == value)
                {
                    return;
                }
                this.myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }

        void CustomMethod(string Data)
        {
            if (Data == null) return;
            switch (Data)
            {
                case "MyTitle":
                    break;
            }
        }

    }
    public partial class freglementsearch : Window
    {

        public freglementsearch(int modeid, long bordid,int agenceid,int statusid ,bool ispointage)
        {
            InitializeComponent();
            // Each window gets a new view model built from the constructor's arguments.
            this.DataContext = new freglementsearchViewModel(modeid, bordid,agenceid,statusid,ispointage);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close(); 
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the left button anywhere on the window lets the user drag it.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }

    }
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
