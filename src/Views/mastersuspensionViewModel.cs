/*
 * View model for a window that lists the detail lines of one document (rows of detcfactures). The
 * user ticks lines in a grid, and valider sets the tax rates and amounts of the ticked lines to
 * zero. It then recomputes the tax columns of the unticked lines from each product's rates, with
 * the rates used chosen by the flags of the selected mode. loadgrid receives the grid and adds the
 * checkbox column that drives this split. getparams stores the incoming ids and loads the lines
 * when the type is 3. Saved grid views are looked up by a fixed class name, and a view change made
 * after loadgrid is broadcast through the DevExpress messenger.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using System.Data;
using Dapper;
using System.Linq.Expressions;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public class mastersuspensionViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Stays true until loadgrid has run, so the default view picked in the constructor does
        /// not send the refresh message.
        /// </summary>
        private bool _is_first = true;
        /// <summary>
        /// Created lazily by mycontext and then reused; valider reads the mode through it, while
        /// all its writes go through separate short-lived contexts.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Window passed to the constructor; CloseWindow closes it.
        /// </summary>
        System.Windows.Window window;
        /// <summary>
        /// Together with _is_first, gates the refresh message sent from the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Gets or sets the _context.
        /// </summary>
        /// <value>
        /// The _context.
        /// </value>
        protected departmentContext mycontext
        {
            // The first read creates the context, and later reads reuse it until a new one is
            // assigned through the setter.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        private int _Myviewid;
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                // The message is sent only after loadgrid has cleared _is_first and while
                // refrechcolumns is true; receivers must subscribe to this exact string.
                if (!_is_first & refrechcolumns)
                {
                    Messenger.Default.Send<string>("Myviewrefrech");
                }
            }
        }
        private masterview _Selectedview;
        private bool _Showtypefacture = true;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged("Selectedview");

            }
        }
        List<masterview> _view;

        /// <summary>
        /// Calls mydbinit.GetListMasterview again on every read, since _view is overwritten each
        /// time; the constructor reads it up to twice.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    // With no class name there is nothing to look up, so callers get null rather
                    // than an empty list.
                    if (string.IsNullOrEmpty(Classename))
                    {
                        _view = null;
                    }
                    else
                    {
                        _view = mydbinit.GetListMasterview(Classename, mycontext);
                    }

                    return _view;
                }
                catch (Exception ex)
                {
                }
                // Reached only when the lookup throws; the exception is dropped and bindings see
                // null.
                return null;
            }
            // A value stored here is replaced on the next read whenever Classename is set, because
            // the getter reloads the list.
            set
            {
                _view = value;
                RaisePropertyChanged("Lookupviews");

            }
        }
        /// <summary>
        /// Gets or sets the classename.
        /// </summary>
        /// <value>
        /// The classename.
        /// </value>
        public string Classename { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [showtypefacture].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [showtypefacture]; otherwise, <c>false</c>.
        /// </value>
        public bool Showtypefacture
        {
            get { return _Showtypefacture; }
            set
            {
                _Showtypefacture = value;
                RaisePropertyChanged("Showtypefacture");
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="mastersuspensionViewModel"/> class.
        /// </summary>
        public mastersuspensionViewModel(Window mywindows)
        {

            try
            {
                window = mywindows;
                // The invoice type picker is shown only when mydbinit holds a positive default
                // type id; getparams falls back to that same id.
                Showtypefacture = mydbinit.typefactureid > 0;
                RaisePropertyChanged("Showtypefacture");
                // Fixed class name that keys the saved grid views; it has to be set before
                // Lookupviews is read just below.
                Classename = "detailcfactureView";
                RaisePropertyChanged("Classename");
                // A view flagged isdefault wins; otherwise the first standard view is used, and
                // with neither, Myviewid stays 0. Because _is_first is still true, these
                // assignments do not broadcast the refresh message.
                var myview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (myview != null)
                {
                    Myviewid = myview.masterviewid;
                }
                else
                {
                    var myview2 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (myview2 != null)
                    {
                        Myviewid = myview2.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Gets or sets the grid_detail.
        /// </summary>
        /// <value>
        /// The grid_detail.
        /// </value>
        public SfDataGrid grid_detail { get; set; }

        /// <summary>
        /// Loadgrids the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {

                // Only the first grid passed in is kept, and later calls with another grid leave
                // grid_detail unchanged.
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (SfDataGrid)obj;
                        if (grid_detail != null)
                        {
                            // The checkbox column is added only once; if a column already maps to
                            // isselected, nothing is inserted.
                            var d = grid_detail.Columns.Where(x => x.MappingName == "isselected").FirstOrDefault();
                            if (d == null)
                            {
                                // Editable, header-less, 50-pixel column inserted at index 0 so it
                                // is leftmost; its isselected binding is what valider reads to
                                // split cleared lines from recomputed ones.
                                GridCheckBoxColumn myd = new GridCheckBoxColumn()
                                {
                                  
                                    MappingName = "isselected",
                                    IsReadOnly = false,
                                    HeaderText = "",

                                    Width = 50
                                };
                                grid_detail.Columns.Insert(0, myd);
                            }
                        }
                    }
                }
               

                // Set even when obj is null, so from here on any Myviewid change sends the refresh
                // message.
                _is_first = false;
            }
            catch (Exception ex)
            {
                // Unlike most handlers in this class, a failure here is shown to the user.
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                // Does nothing when no window was given, and any exception thrown by Close is
                // dropped.
                if (window != null)
                {
                    window.Close();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Getparamses the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void getparams(Dictionary<string, object> parameter)
        {
            // Keys are matched by exact, case-sensitive name, and values are read with unboxing
            // casts, so each value must be boxed as exactly that type. For example, an int passed
            // for documentid throws; the catch drops it, and the keys not yet reached and the
            // loading below are skipped.
            try
            {
                if (parameter != null)
                {
                    foreach (var kvp in parameter)
                    {
                        if (kvp.Key == "typeid")
                        {
                            Mytypeid = (int)kvp.Value;

                        }
                        else if (kvp.Key == "Mytitle")
                        {
                            // A null value makes ToString throw, which ends processing in the same
                            // way as a bad cast.
                            Mytitle = (kvp.Value).ToString();

                        }
                        else if (kvp.Key == "documentid")
                        {
                            Mydocumentid = (long)kvp.Value;

                        }
                        else if (kvp.Key == "modeid")
                        {
                            Mymodeid = (int)kvp.Value;
                            RaisePropertyChanged("Mymodeid");

                        }
                        else if (kvp.Key == "typefactureid")
                        {
                            Mytypefactureid = (int)kvp.Value;
                            RaisePropertyChanged("Mytypefactureid");

                        }
                        else if (kvp.Key == "typetransfertid")
                        {
                            Mytypetransfertid = (int)kvp.Value;
                        }
                    }
                    // The operation date is reset to the current time each time parameters arrive.
                    Mydate = DateTime.Now;
                    RaisePropertyChanged("Mydate");
                    // A typefactureid passed in wins. Only when none was passed, or it was 0, does
                    // the default from mydbinit apply, and only if that default is positive.
                    if (Mytypefactureid == 0 && mydbinit.typefactureid > 0)
                    {
                        Mytypefactureid = mydbinit.typefactureid;
                        RaisePropertyChanged("Mytypefactureid");

                    }

                    // Lines are loaded only for type 3, highest ordre first; any other type leaves
                    // Listedets as it was, and valider then works on that list.
                    if (Mytypeid == 3)
                    {
                        // The backing field is written directly, so the notification on the next
                        // line is the only one raised.
                        _Listedets = new ObservableCollection<detcfacture>(detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid).OrderByDescending(x => x.ordre)));
                        RaisePropertyChanged("Listedets");
                    }

                }

            }
            catch (Exception e)
            {
            }
        }



        
        /// <summary>
        /// Gets or sets the listedets.
        /// </summary>
        /// <value>
        /// The listedets.
        /// </value>
        private ObservableCollection<detcfacture> _Listedets = new ObservableCollection<detcfacture>();
        public ObservableCollection<detcfacture> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception e)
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
        private int mymodeid;
        public int Mymodeid
        {
            get
            {
                return mymodeid;
            }
            set
            {
                // Equal values return early without notifying; getparams raises the notification
                // again after assigning anyway.
                if (mymodeid == value)
                    return;
                else
                {
                    mymodeid = value;
                    RaisePropertyChanged("Mymodeid");
                }


            }
        }

        /// <summary>
        /// Gets the mytypefactureid.
        /// </summary>
        /// <value>
        /// The mytypefactureid.
        /// </value>
        private int _Mytypefactureid;
        public int Mytypefactureid
        {
            get { return _Mytypefactureid; }
            set
            {

                if (_Mytypefactureid == value)
                    return;
                else
                {
                    _Mytypefactureid = value;
                    RaisePropertyChanged("Mytypefactureid");

                }
            }
        }
        private List<typefacture> _Lookuptype;
        /// <summary>
        /// Gets or sets the lookuptype.
        /// </summary>
        /// <value>
        /// The lookuptype.
        /// </value>
        public List<typefacture> Lookuptype
        {
            get
            {
                // Loaded from the database on the first read only; the cached list is kept unless
                // replaced through the setter.
                if (_Lookuptype == null)
                {
                    _Lookuptype = mycontext.typefactures.ToList();
                }


                return _Lookuptype;
            }
            set
            {
                if (_Lookuptype == value)
                    return;
                else
                {
                    _Lookuptype = value;
                    RaisePropertyChanged("Lookuptype");
                }
            }
        }
        private List<modepiece> _Lookupmode;
        /// <summary>
        /// Gets or sets the lookupmode.
        /// </summary>
        /// <value>
        /// The lookupmode.
        /// </value>
        public List<modepiece> Lookupmode
        {
            get
            {
                if (_Lookupmode == null)
                {
                    // Same one-time load for the modes. The id of the chosen mode ends up in
                    // Mymodeid and decides which tax branch valider runs.
                    _Lookupmode = mycontext.modepieces.ToList();
                }


                return _Lookupmode;
            }
            set
            {
                if (_Lookupmode == value)
                    return;
                else
                {
                    _Lookupmode = value;
                    RaisePropertyChanged("Lookupmode");
                }
            }
        }
        /// <summary>
        /// Gets or sets the mydate.
        /// </summary>
        /// <value>
        /// The mydate.
        /// </value>
        public virtual DateTime Mydate { get; set; }

        /// <summary>
        /// Gets or sets the mytypetransfertid.
        /// </summary>
        /// <value>
        /// The mytypetransfertid.
        /// </value>
        public int Mytypetransfertid { get; set; }

        /// <summary>
        /// Gets or sets the mytypeid.
        /// </summary>
        /// <value>
        /// The mytypeid.
        /// </value>
        public int Mytypeid { get; set; }

        /// <summary>
        /// Gets or sets the mydocumentid.
        /// </summary>
        /// <value>
        /// The mydocumentid.
        /// </value>
        public long Mydocumentid { get; set; }
        /// <summary>
        /// Gets or sets the mytitle.
        /// </summary>
        /// <value>
        /// The mytitle.
        /// </value>
        public string Mytitle { get; set; }


        /// <summary>
        /// Called when [parameter changed].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void OnParameterChanged(object parameter)
        {
            // Adds nothing to the base behaviour; the ids and title used here are filled by
            // getparams.
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// Validates the specified objj.
        /// </summary>
        /// <param name="objj">The objj.</param>
        [Command]
        public void valider(object objj)
        {
            try
            {
                // Step one runs in a single transaction. Every ticked line gets its three rates
                // and three tax amounts set to 0, and each TTC column copied from its HT
                // counterpart. A failure rolls back all of them and, since the catch does not
                // rethrow, processing goes on with the unticked lines.
                using (var context = new departmentContext())
                {

                    try
                    {
                        context.Database.BeginTransaction();

                        foreach (var item in Listedets.Where(x=>x.isselected))
                        {
                            // ExecuteSqlRaw turns the {0} placeholder into a database parameter
                            // instead of inserting the id into the SQL text.
                            context.Database.ExecuteSqlRaw("update detcfactures set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where detcfactureid={0}", item.detcfactureid);
                        }


                        context.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        context.Database.RollbackTransaction();
                    }
                }

                // The mode is read through the long-lived mycontext. When no mode matches, none of
                // the branches below runs, and only the clearing step has taken effect.
                var mymodepiece = mycontext.modepieces.Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                // Deferred query over the in-memory lines, enumerated again by Any and by each
                // loop below. The raw updates do not change these objects, so their HT fields
                // still hold the values loaded earlier.
                var mydetailfacture = Listedets.Where(x => !x.isselected);
                // When every line was ticked, nothing is left to recompute.
                if (!mydetailfacture.Any())
                {
                    CloseWindow();
                    return;
                }
                if (mymodepiece is not null)
                {
                    // A mode with both flags clears the unticked lines in the same way as the
                    // ticked ones. Each line gets its own transaction, so a failing line is rolled
                    // back alone and the others still commit.
                    if (mymodepiece.istaxe && mymodepiece.istva)
                    {
                        using (var context = new departmentContext())
                        {
                            foreach (var item in mydetailfacture)
                            {
                                try
                                {
                                    context.Database.BeginTransaction();

                                    context.Database.ExecuteSqlRaw("update detcfactures set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where detcfactureid={0}", item.detcfactureid);


                                    context.Database.CommitTransaction();

                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                    }
                    else if (mymodepiece.istva)
                    {
                        // With only istva set, the product's dcvente and fodecvente rates are
                        // applied one on top of the other, and tva and vtva are written as 0.
                        // Example: totalhtnet 100 with rates 1 and 1 gives vtaxe1 1, totalttcnet
                        // 101, vtaxe2 1.01 and totalttcnet 102.01.
                        decimal taxe1 = 0, taxe2 = 0, tva = 0, vtaxe1 = 0, vtaxe2 = 0, vtva = 0, ttc = 0, totalttc = 0, totalttcnet = 0;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                foreach (var item in mydetailfacture)
                                {

                                    // FirstOrDefault yields null for a missing product, and
                                    // reading its rates then throws. That rolls back every line of
                                    // this branch and is rethrown to the message box at the end,
                                    // so the window stays open.
                                    var myproduct = context.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();

                                    taxe1 = myproduct.dcvente;
                                    taxe2 = myproduct.fodecvente;
                                    // taxe1

                                    vtaxe1 = item.totalhtnet * taxe1 / 100;
                                    totalttcnet = item.totalhtnet * (1 + taxe1 / 100);
                                    //taxe2
                                    vtaxe2 = (totalttcnet) * taxe2 / 100;
                                    totalttcnet = totalttcnet * (1 + taxe2 / 100);


                                    //totalttc
                                    totalttc = item.totalht + vtaxe1 + vtaxe2 ;
                                    // ttc
                                    ttc = item.ht * (1 + taxe1 / 100) * (1 + taxe2 / 100);
                                    // totalttc adds both tax amounts to totalht, while totalttcnet
                                    // compounds the rates on totalhtnet; ttc applies the same two
                                    // factors to the unit HT, so ht 10 with rates 1 and 1 gives
                                    // 10.201.
                                    context.Database.ExecuteSqlRaw("update detcfactures set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcfactureid={9}", taxe1, taxe2, tva, vtaxe1, vtaxe2, vtva, ttc, totalttc, totalttcnet, item.detcfactureid);
                                }
                              

                                // One commit covers every unticked line, so this branch updates
                                // all of them or none.
                                context.Database.CommitTransaction();

                            }
                            catch (Exception)
                            {
                                context.Database.RollbackTransaction();
                                throw;
                            }
                        }
                    }
                    else if (mymodepiece.istaxe)
                    {
                        // With only istaxe set, only the product's tvavente rate applies, and the
                        // other tax columns are reset to 0 for every line. Example: totalhtnet 100
                        // at rate 19 gives vtva 19 and totalttcnet 119, and ttc is ht times 1.19.
                        decimal taxe1 = 0, taxe2 = 0, tva = 0, vtaxe1 = 0, vtaxe2 = 0, vtva = 0, ttc = 0, totalttc = 0, totalttcnet = 0;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                foreach (var item in mydetailfacture)
                                {
                                    taxe1 = 0;
                                    taxe2 = 0;
                                    tva = 0;
                                    vtaxe1 = 0;
                                    vtaxe2 = 0;
                                    vtva = 0;
                                    ttc = 0;
                                    totalttc = 0;
                                    totalttcnet = item.totalhtnet;
                                    // A missing product makes the rate read throw, which rolls
                                    // back the whole branch and rethrows.
                                    var myproduit = context.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                    tva = myproduit.tvavente;
                                    vtva = totalttcnet * tva / 100;
                                    totalttcnet = totalttcnet * (1 + tva / 100);
                                    totalttc = item.totalht + vtva;
                                    ttc = item.ht * (1 + tva / 100);
                                    context.Database.ExecuteSqlRaw("update detcfactures set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcfactureid={9}", taxe1, taxe2, tva, vtaxe1, vtaxe2, vtva, ttc, totalttc, totalttcnet, item.detcfactureid);


                                }


                                context.Database.CommitTransaction();

                            }
                            catch (Exception)
                            {
                                context.Database.RollbackTransaction();
                                throw;
                            }
                        }
                    }
                    else
                    {
                        // With neither flag, all three product rates are compounded in the order
                        // dcvente, fodecvente, tvavente, each applied to the running net total.
                        // Example: 100 with rates 1, 1 and 19 gives 101, then 102.01, then vtva
                        // 19.3819 and totalttcnet 121.3919.
                        decimal taxe1 = 0, taxe2 = 0, tva = 0, vtaxe1 = 0, vtaxe2 = 0, vtva = 0, ttc = 0, totalttc = 0, totalttcnet = 0;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                foreach (var item in mydetailfacture)
                                {

                                    // As in the other branches, a missing product throws here, and
                                    // every line of this branch is rolled back.
                                    var myproduct = context.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();

                                    taxe1 = myproduct.dcvente;
                                    taxe2 = myproduct.fodecvente;
                                    // taxe1

                                    vtaxe1 = item.totalhtnet * taxe1 / 100;
                                    totalttcnet = item.totalhtnet * (1 + taxe1 / 100);
                                    //taxe2
                                    vtaxe2 = (totalttcnet) * taxe2 / 100;
                                    totalttcnet = totalttcnet * (1 + taxe2 / 100);
                                    tva = myproduct.tvavente;
                                    //tva
                                    vtva = (totalttcnet) * tva / 100;
                                    totalttcnet = totalttcnet * (1 + tva / 100);

                                    //totalttc
                                    totalttc = item.totalht + vtaxe1 + vtaxe2+ vtva;

                                    // ttc
                                    ttc = item.ht * (1 + taxe1 / 100) * (1 + taxe2 / 100) * (1 + tva / 100);
                                    // totalttc adds the three tax amounts to totalht, and ttc
                                    // multiplies the unit HT by all three factors; with the
                                    // example rates, ht 10 gives 10 × 1.01 × 1.01 × 1.19 =
                                    // 12.13919.
                                    context.Database.ExecuteSqlRaw("update detcfactures set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcfactureid={9}", taxe1, taxe2, tva, vtaxe1, vtaxe2, vtva, ttc, totalttc, totalttcnet, item.detcfactureid);
                                }
                              

                                context.Database.CommitTransaction();

                            }
                            catch (Exception)
                            {
                                context.Database.RollbackTransaction();
                                throw;
                            }
                        }
                    }
                }
                // The window is still closed when the clearing step or a line of the both-flags
                // branch rolled back, because those catches do not rethrow.
                CloseWindow();
            }
            catch (Exception ex)
            {
                // Failures rethrown by the three recomputing branches end here: the message is
                // shown and CloseWindow is not reached, so the window stays open.
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Mycloses the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        [Command]
        public void MyClose(object obj)
        {


        }

        /// <summary>
        /// Customs the method.
        /// </summary>
        /// <param name="Data">The data.</param>
        private void CustomMethod(string Data)
        {
            try
            {
                if (Data == null)
                {
                    return;
                }

                if (Data == "MyTitle")
                {

                }

            }
            catch (Exception ex)
            {

            }
        }
    }
}
