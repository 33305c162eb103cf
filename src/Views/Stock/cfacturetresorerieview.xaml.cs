/*
 * Lists cfacture rows whose netapayer is above 0.1 within a date window that defaults to the
 * current month. Users can set each row's modereglementtheo and echeancetheo directly in the grid.
 * remplirdata queries through the shared, lazily created mycontext without tracking, passes the
 * query to cfacture.GetfactureInfo and publishes the result as detjournalproduits; it runs when
 * the window opens and on the validate button. Each committed edit in either field is written at
 * once by updatecfacture through its own departmentContext. Printing sends the selected rows and a
 * period caption to mycalcul.Printetattresorcfacture.
 */
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Core;
using System.ComponentModel;
using System.Data.SqlClient;
using Microsoft.Win32;
using Dapper;
using FastReport;
using System.Data;
using FastReport.Export.Pdf;
using Syncfusion.UI.Xaml.Grid;
using System.Diagnostics.Contracts;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views.Stock
{
    /// <summary>
    /// Logique d'interaction pour cfacturetresorerieView.xaml
    /// </summary>
    public partial class cfacturetresorerieView : Window, INotifyPropertyChanged
    {
        private departmentContext _context;
        /// <summary>
        /// Cache for ModeCollection, filled on its first read.
        /// </summary>
        private ObservableCollection<string> modeCollection;

        /// <summary>
        /// Created on first read and kept for the window's lifetime; remplirdata and ModeCollection
        /// both use it.
        /// </summary>
        public departmentContext mycontext
        {
            get { return this._context ?? (this._context = new departmentContext()); }

            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The query treats a null bound as no limit on that side.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        public cfacturetresorerieView()
        {
            try
            {

                InitializeComponent();
                DataContext = this;
                // The default range runs from the first day of the current month to the day given
                // by LastDay() on today. RaisePropertyChanged is needed because these
                // auto-properties don't notify and DataContext is already set.
                datedebut =new DateTime( DateTime.Now.Year, DateTime.Now.Month, 1);
                RaisePropertyChanged("datedebut");
                datefin = new DateTime( DateTime.Now.Year, DateTime.Now.Month , DateTime.Now.LastDay().Day );
                RaisePropertyChanged("datefin");


                // Loads the grid once when the window opens; failures are swallowed, which leaves
                // the grid empty.
                remplirdata();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Holds the distinct libelle values of modereglements, read only once, so modes added
        /// later appear only in a new window. Assigning the property raises PropertyChanged.
        /// </summary>
        public ObservableCollection<string> ModeCollection
        {
            get
            {
                if (modeCollection == null)
                    modeCollection = new ObservableCollection<string>(mycontext.modereglements.Select(x => x.libelle).Distinct().ToList());
                return modeCollection;
            }
            set
            {
                modeCollection = value; RaisePropertyChanged("ModeCollection");
            }
        }

        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the query again with the current date bounds.
                remplirdata();

            }
            catch (Exception)
            { }
        }

        private void bclose_Click(object sender, RoutedEventArgs e)
        {

        }

        private ObservableCollection<cfacture> _detjournalproduits;

        /// <summary>
        /// The setter raises change notification, so assigning a new collection rebinds the grid.
        /// </summary>
        public ObservableCollection<cfacture> detjournalproduits
        {
            get
            {
                try
                {
                    return this._detjournalproduits;
                }
                catch (Exception)
                { }
                return null;
            }

            set
            {
                this._detjournalproduits = value;
                RaisePropertyChanged("detjournalproduits");

            }
        }

        private void remplirdata()
        {
            try
            {
                // Only the date part of cfacturedate is compared with the bounds, so an invoice at
                // any hour on the datefin day is kept: with datefin on day 31, an invoice at 18:00
                // on day 31 passes. Rows with netapayer at or below 0.1 are left out.
                var mylist = mycontext.cfactures.AsNoTracking().Where(x => x.netapayer > (decimal)0.1 && (datedebut.HasValue ? (x.cfacturedate.Date >= datedebut.Value) : true) && (datefin.HasValue ? (x.cfacturedate.Date <= datefin.Value) : true));
                // ToList runs the query, so the collection holds rows already read from the
                // database.
                var mylist2 = cfacture.GetfactureInfo(mylist).ToList();
                detjournalproduits = new ObservableCollection<cfacture>(mylist2);
                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception)
            { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Writes only modereglementtheo and echeancetheo for the row with the same cfactureid,
        /// using a fresh context. Other columns are written back exactly as they were just read. A
        /// missing row is ignored, and errors are shown in a message box.
        /// </summary>
        private void updatecfacture(cfacture cfacture, string modreglement, DateTime? echeance)
        {

            try
            {
                if (cfacture == null) return;
                using (var context = new departmentContext())
                {
                    cfacture cfacture1 = context.cfactures.Where(x => x.cfactureid == cfacture.cfactureid).FirstOrDefault();
                    if (cfacture1 != null)
                    {
                        cfacture1.modereglementtheo = modreglement;
                        cfacture1.echeancetheo = echeance;

                        context.cfactures.Attach(cfacture1);
                        context.Entry(cfacture1).State = EntityState.Modified;
                        context.SaveChanges();
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs when a cell edit is validated. e.Value holds the new value while the row still
        /// holds the other field, so each case combines the new value with the row's current value
        /// for the other field. A cleared mode is stored as an empty string and a cleared due date
        /// as null.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                cfacture myitem = (cfacture)e.Row;
                switch (e.Column.FieldName.ToString())
                {
                    case "modereglementtheo":
                        {
                            if (e.Value != null)
                            {
                                updatecfacture(myitem, e.Value.ToString(), myitem.echeancetheo);
                            }
                            else
                            {
                                updatecfacture(myitem, "", myitem.echeancetheo);
                            }
                        }
                        break;
                    case "echeancetheo":
                        {
                            if (e.Value != null)
                            {
                                // Convert.ToDateTime throws on a value that is not a date; the
                                // outer catch swallows the exception and nothing is saved.
                                updatecfacture(myitem, myitem.modereglementtheo, Convert.ToDateTime(e.Value));
                            }
                            else
                            {
                                updatecfacture(myitem, myitem.modereglementtheo, null);
                            }
                        }
                        break;

                }
            }
            catch (Exception)
            {
            }
        }


        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
        }

        /// <summary>
        /// The caption is "Periode DU : start AU : end" when both bounds are set; if only datefin
        /// is set, it begins with " AU : ".
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = "";
                if (this.datedebut.HasValue)
                {

                    str = str + "Periode DU : " + this.datedebut.Value.ToShortDateString();

                }
                if (this.datefin.HasValue)
                {

                    str = str + " AU : " + this.datefin.Value.ToShortDateString();

                }

                // The report is printed for the selected rows, one or more; with no row selected
                // nothing is printed.
                if (this.griddet.SelectedItems != null && this.griddet.SelectedItems.Count > 0)
                {
                    // The selected items are converted to cfacture and passed together with the
                    // caption; any failure here is swallowed without a message.
                    mycalcul.Printetattresorcfacture(new ObservableCollection<cfacture>(((this.griddet.SelectedItems as ObservableCollection<object>).Select(x =>
                        (x as cfacture)
                    )).ToList()), str);



                }

            }
            catch (Exception)
            { }
        }
    }
}
