/*
 * Lets the user pick production order lines that still have quantity left to plan and adds them to
 * the production plan identified by planningid. When the grid loads, remplir_griddet reads
 * suiviecmdprod2 rows without change tracking, optionally bounded by the start and end date
 * editors, and binds them to the grid. The user selects rows and may lower their qtereste in the
 * grid, which TableView_ValidateCell checks. Add then turns each selected row into a
 * detplanningprod with a running priority, saves them through its own context and closes the
 * window. planningid must be set before Add runs, since every new line is tied to it.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Galvalia.Views.Production
{
    /// <summary>
    /// Logique d'interaction pour detplanningprodView.xaml
    /// </summary>
    public partial class detplanningprodView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Properties
        /// </summary>
        public departmentContext mycontext { get; set; } = new departmentContext();

        /// <summary>
        /// Rows shown in the grid, rebuilt on every reload; since they are read untracked, grid
        /// edits to qtereste live only in these objects until Add reads them.
        /// </summary>
        private ObservableCollection<suiviecmdprod2> detplanningproductions = new ObservableCollection<suiviecmdprod2>();
        private bool _allowedit;
        /// <summary>
        /// Plan that new lines are attached to; Add also counts this plan's existing lines to
        /// continue their priorities.
        /// </summary>
        public long planningid { get; set; }
        public DateTime dateplan { get; set; }
        public string observation { get; set; }
        /// <summary>
        /// Raises PropertyChanged on every assignment so XAML bindings on it update.
        /// </summary>
        public bool allowedit
        {
            get { return _allowedit; }
            set
            {
                _allowedit = value;
                RaisePropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public detplanningprodView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ignores its arguments, so it can be called directly, as the Loaded handler does. An
        /// empty DisplayText on a date editor leaves that side of the range open; both bounds are
        /// inclusive.
        /// </summary>
        private void remplir_griddet(object sender, RoutedEventArgs e)
        {
            try
            {
                gridControldetplanning.ItemsSource = new DevExpress.Xpf.Grid.GridControl();
                detplanningproductions = new ObservableCollection<suiviecmdprod2>();
                // Each branch keeps only rows still short of their ordered quantity: qte 10 with
                // qteprod 4 and qteplanning 5 passes (10 > 9), while qteplanning 6 fails (10 > 10
                // is false).
                if (datefin.DisplayText == "" && datedebut.DisplayText == "")
                    detplanningproductions = new ObservableCollection<suiviecmdprod2>(mycontext.suiviecmdprod2s.AsNoTracking().Where(x => x.qte > x.qteprod + x.qteplanning));
                else if (datedebut.DisplayText == "")
                    detplanningproductions = new ObservableCollection<suiviecmdprod2>(mycontext.suiviecmdprod2s.AsNoTracking().Where(x => x.date <= datefin.DateTime && true && x.qte > x.qteprod + x.qteplanning));
                else if (datefin.DisplayText == "")
                    detplanningproductions = new ObservableCollection<suiviecmdprod2>(mycontext.suiviecmdprod2s.AsNoTracking().Where(x => x.date >= datedebut.DateTime && true && x.qte > x.qteprod + x.qteplanning));
                else
                    detplanningproductions = new ObservableCollection<suiviecmdprod2>(mycontext.suiviecmdprod2s.AsNoTracking().Where(x =>true && x.date >= datedebut.DateTime && x.date <= datefin.DateTime && x.qte > x.qteprod + x.qteplanning));

                // Binding the new collection replaces any rows and edits shown before.
                gridControldetplanning.ItemsSource = detplanningproductions;

            }
            catch (Exception)
            {   }
        }

        private void Add(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rows the user selected; each is cast to suiviecmdprod2 in the loop below, and a
                // failed cast lands in the outer catch.
                IList mm = gridControldetplanning.SelectedItems;

                // A short-lived context separate from mycontext, which only reads untracked rows
                // for display.
                using (departmentContext ct = new departmentContext())
                {
                    List<detplanningprod> myItems = new List<detplanningprod>();
                    // Priorities continue after the lines already in the plan. For an empty plan
                    // prioritecourante becomes -1, so the first pre-increment gives 0. With 3 existing lines,
                    // the first new line gets 4.
                    var prioritecourante = mycalcul.Count(ct.detplanningprods.Where(x => x.planningprodid == planningid));
                    if (prioritecourante == 0)
                        prioritecourante = -1;
                    foreach (suiviecmdprod2 ff in mm)
                    {
                        detplanningprod z = new detplanningprod();
                        z.detccid = ff.detccid;
                        z.datecreation = DateTime.Now;
                        z.planningproddate = ff.date;
                        z.planningprodid = planningid;
                        // qtereste may have been lowered in the grid, within the limit
                        // TableView_ValidateCell enforces.
                        z.qte = ff.qtereste;
                        // Only the time of day is kept, to whole seconds, dropping the date part
                        // of heuredebut and heurefin.
                        z.heuredebut = new TimeSpan(ff.heuredebut.Hour, ff.heuredebut.Minute, ff.heuredebut.Second);
                        z.heurefin = new TimeSpan(ff.heurefin.Hour, ff.heurefin.Minute, ff.heurefin.Second);
                        // Rows with nothing left are skipped and take no priority, so the
                        // priorities given stay consecutive.
                        if (ff.qtereste > 0)
                        {
                            prioritecourante++;
                            z.priorite = prioritecourante;
                            myItems.Add(z);
                        }
                    }
                    foreach (detplanningprod lg in myItems)
                    {
                        try
                        {
                            ct.detplanningprods.Add(lg);
                        }
                        catch (Exception)
                        { }
                    }
                    // All selected lines are saved in one SaveChanges; on failure the exception is
                    // shown to the user and the window stays open.
                    ct.SaveChanges();
                    // Parameterless Window.Close, reached only after SaveChanges succeeded.
                    Close();
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }

        }
        /// <summary>
        /// Button handler; the inner call has no arguments, so it resolves to Window.Close rather
        /// than to this method.
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Fills the grid when the grid control finishes loading.
        /// </summary>
        public void gridControldetplanning_Loaded(object sender, RoutedEventArgs e)
        {
            remplir_griddet(null, null);
        }

        /// <summary>
        /// Only edits to qtereste are checked: the new value may not exceed the row's current
        /// qtereste, so a quantity can be lowered but not raised. With qtereste 8, entering 5
        /// passes and 10 is flagged Critical with "Qte non valide".
        /// </summary>
        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                var ss = (suiviecmdprod2)e.Row;
                if (ss != null)
                {
                    if (e.Column.FieldName == "qtereste")
                    {
                        e.IsValid = (decimal)e.Value <= ss.qtereste;
                        if (!e.IsValid)
                        {
                            e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                            e.ErrorContent = "Qte non valide";
                        }
                        else
                        {
                            // A valid edit on a row that is not selected is discarded, since Add
                            // reads only selected rows.
                            var zz = gridControldetplanning.CurrentItem;
                            if (!gridControldetplanning.SelectedItems.Contains(zz))
                            {
                                gridtableview.CancelRowEdit();

                            }
                        }
                            
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
