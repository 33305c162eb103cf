/*
 * Backs a search grid of creglement rows that can be linked either to a bordereau or to a
 * cpointage. The constructor records its arguments, picks a saved grid view, sets the end date to
 * today and loads rows through a lazily created context that later reads reuse. loadgrid must
 * receive the GridControl before Myvalide can read selected or visible rows. Myvalide then updates
 * the link and status of each chosen row in its own context and transaction, and calls Remplirbord
 * on the parent view model. Filtrer reloads the list with the current date bounds.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using static Galvalia.Views.creglementsearchViewModel;
using Galvalia.Views;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using SelectionMode = System.Windows.Controls.SelectionMode;
using System.Data;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using RelationalDatabaseFacadeExtensions = Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions;
using System.Windows.Input;


namespace Galvalia.Views
{
    public class creglementsearchViewModel : ViewModelBase
    {

        private departmentContext _context;
        /// <summary>
        /// Created on first read and then reused by every later read in this view model, so
        /// Lookupviews and remplir_griddet share one context, while Myvalide writes through a
        /// separate one.
        /// </summary>
        protected departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set { _context = value; RaisePropertyChanged("mycontext"); } }
        /// <summary>
        /// Selects the mode: true links rows to a cpointage and lists them whatever their status;
        /// false links them to a bordereau and lists only status 1 rows that have none yet.
        /// </summary>
        bool Ispointage;
        /// <summary>
        /// Mystatusid is the status written into each chosen row together with the Mybordid link.
        /// </summary>
        public int Myagenceid, Mymodeid,Mystatusid;
        /// <summary>
        /// The id written into the rows: it goes to cpointageid in pointage mode and to bordereauid
        /// otherwise.
        /// </summary>
        public long Mybordid;
       
        /// <summary>
        /// _is_first stays true until loadgrid runs, which keeps the Myviewid assignment made in
        /// the constructor from broadcasting a refresh.
        /// </summary>
        bool _is_first = true,refrechcolumns = true;
        private int _Myviewid;
        masterview _Selectedview;
        List<masterview> _view;
        /// <summary>
        /// Set only by loadgrid; Myvalide reads its SelectedItems or VisibleItems.
        /// </summary>
        GridControl mygrid;
       
        ObservableCollection<creglement> _Selected = new ObservableCollection<creglement>();
        public ObservableCollection<object> _Selectedreglements;
        private creglement myCurrentItem;
        private ObservableCollection<creglement> _Myprodselects = new ObservableCollection<creglement>();
        private ObservableCollection<creglement> _Listeproduits = new ObservableCollection<creglement>();

        public creglementsearchViewModel( int modeid, long bordid,int agenceid,int statusid=3, bool ispointage = false)
        {
            try
            {
                Mymodeid= modeid;
                Mybordid = bordid;
                Mystatusid = statusid;
                Ispointage = ispointage;
                Myagenceid = agenceid;
                var views = Lookupviews;
                // A view with isdefault wins; only when there is none is the first standard view
                // taken. If the lookup returned null, neither branch sets Myviewid, which then
                // stays 0.
                var items = views?.Where(x => x.isdefault == true).FirstOrDefault();
                if (items != null) Myviewid = items.masterviewid;
                else
                {
                    var Itemsview = views?.Where(x => x.standard == true).FirstOrDefault();
                    if (Itemsview != null)
                    {
                        Myviewid = Itemsview.masterviewid;
                        RaisePropertyChanged("Myviewid");

                    }
                }


                // Only the upper bound gets a value here; datedebut stays null, so the first load
                // has no lower date limit and shows matching rows due up to today.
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
            get => _Myviewid;
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                // Sends the string message "Myviewrefrech" through the default messenger only
                // after loadgrid has run, so choosing the initial view in the constructor never
                // sends it.
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview
        {
            get => _Selectedview;
            set
            {
                _Selectedview = value;
                RaisePropertyChanged("Selectedview");
            }
        }
        /// <summary>
        /// Each read queries the database again, so the constructor reads it once.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // Each read calls mydbinit.GetListMasterview with the key
                    // "creglementCollectionView" and caches the result in _view. Any exception is
                    // swallowed and the getter returns null, which callers must allow for.
                    return _view = mydbinit.GetListMasterview("creglementCollectionView", mycontext);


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
                // A null argument is ignored and _is_first stays true. An argument that is not a
                // GridControl leaves mygrid null but still clears _is_first.
                if (obj != null)
                {
                    mygrid = obj as GridControl;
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
                // Both queries bound echeance.Date by the optional dates, and a null bound turns
                // its test into true. Example: with datedebut null and datefin at today's
                // midnight, a row due today at any hour has a Date equal to datefin and is kept,
                // while a row due tomorrow is dropped.
                if (Ispointage)
                {
                    // Pointage mode ignores status and bordereau and keeps only the
                    // modereglementid filter. The query result passes through
                    // creglement.GetfichesuivedetInfo and is then sorted with the latest echeance
                    // first.
                    Listeproduits = new ObservableCollection<creglement>(creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => (datedebut != null ? x.echeance.Date >= (datedebut) : true) && (datefin != null ? x.echeance.Date <= (datefin) : true) && (x.modereglementid == Mymodeid))).OrderByDescending(x => x.echeance.Date));

                }
                else
                {
                    // Outside pointage mode, only status 1 rows with no bordereauid are offered,
                    // so a row already placed in a bordereau is not listed again.
                    Listeproduits = new ObservableCollection<creglement>(creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.statusreglementid==1 && (datedebut != null ? x.echeance.Date >= (datedebut) : true) && (datefin != null ? x.echeance.Date <= (datefin) : true) && (x.modereglementid == Mymodeid)&& x.bordereauid==null)).OrderByDescending(x => x.echeance.Date));

                }
                RaisePropertyChanged("Listeproduits");

            }
            catch (Exception ex)
            {


            }


        }


        public ObservableCollection<creglement> Selected { get; set; }
        /// <summary>
        /// These are the filter range read by remplir_griddet. Setting them does not reload the
        /// list, so Filtrer has to run after they change.
        /// </summary>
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
        public ObservableCollection<object> Selectedreglements { get { return _Selectedreglements; } set { if (_Selectedreglements == value) return; _Selectedreglements = value; RaisePropertyChanged("Selectedreglements"); } }
        [Command]
        public void Myvalide(object obj)
        {

            try
            {
                ObservableCollection<creglement> items = new ObservableCollection<creglement>();
                // The argument "0" takes the rows selected in the grid; any other value, including
                // null, takes every row the grid currently shows.
                if(obj!=null && obj.ToString() == "0")
                {
                    if (mygrid != null)
                    {
                        var allitems = mygrid.SelectedItems;
                        if (allitems != null)
                        {
                            foreach (var item in allitems)
                            {
                                items.Add(item as creglement);
                            }
                        }
                    }
                }
                else
                {
                    items = new ObservableCollection<creglement>(((ObservableCollection<object>)mygrid.VisibleItems).Select(x => x as creglement).ToList());

                }

                


            // The parent is read as bordereauViewModel, or as cpointageViewModel in pointage mode.
            // It is held as dynamic so the same Remplirbord call works on either type, and with
            // any other parent nothing is written.
            dynamic vms = ((ISupportParentViewModel)this).ParentViewModel as bordereauViewModel;
                if (Ispointage) vms = ((ISupportParentViewModel)this).ParentViewModel as cpointageViewModel;
                if (vms != null)
                {
                    // Uses a new context rather than mycontext, so the writes and their
                    // transaction stay apart from the context used for reading.
                    using (var context = new departmentContext())
                    {
                        try
                        {

                            // All updates share one transaction: if any statement throws, the
                            // rollback undoes those already run and the error message is shown, so
                            // the batch is undone as a whole.
                            context.Database.BeginTransaction();
                            foreach (var item in items)
                            {
                                if (Ispointage)
                                {

                                    // ExecuteSqlRaw turns the {0}, {1} and {2} placeholders into
                                    // parameters, so the ids are sent as values rather than
                                    // spliced into the SQL text.
                                    RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(context.Database, "update creglements  set  cpointageid={0},statusreglementid={1} where creglementid={2}", Mybordid, Mystatusid, item.creglementid);
                                }
                                else RelationalDatabaseFacadeExtensions.ExecuteSqlRaw(context.Database, "update creglements  set  bordereauid={0},statusreglementid={1}  where creglementid={2}", Mybordid, Mystatusid, item.creglementid);

                            }
                            context.Database.CommitTransaction();


                        }
                        catch (Exception ex)
                        {

                            context.Database.RollbackTransaction();
                            MessageBox.Show(ex.Message);

                        }



                    }
                    // Runs after the context is disposed, whether the commit succeeded or was
                    // rolled back.
                    vms.Remplirbord(_Myprodselects);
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

        public ObservableCollection<creglement> Myprodselects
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
        public ObservableCollection<creglement> Listeproduits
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
        public creglement MyCurrentItem { get => myCurrentItem; set { if (myCurrentItem == value) return; myCurrentItem = value; RaisePropertyChanged("MyCurrentItem"); } }

        void CustomMethod(string Data)
        {
            try
            {
                if (Data != null)
                {
                    if (Data == "MyTitle")
                    {

                    }
                }
            }
            catch (Exception ex)
            {

                 
            }
        }
       
      



    }
}
