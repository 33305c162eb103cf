/*
 * Shows the stock of each déclinaison row of one product at one site, and lets the user export it
 * to Excel. The constructor stores the product id, site id and site label, and makes the window
 * its own binding source. On load, remplirgriddet queries both views through a lazily created
 * departmentContext and merges them into LookUpproduits. It then writes the product and the summed
 * stock into the title. Enter closes the window, and the export button saves the pivot grid to an
 * .xlsx file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Galvalia.Model;
using Microsoft.Win32;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PivotGrid;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for declinaisonstkview.xaml
    /// </summary>
    public partial class declinaisonstkView : INotifyPropertyChanged
    {
        private departmentContext _context;
        /// <summary>
        /// Created on first read and then reused, so every query in remplirgriddet runs against the
        /// same context instance.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return this._context ?? (this._context = new departmentContext()); }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

       private void RaisePropertyChanged(string propertyName)
       {
           PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
       }
     private List<produitctview> _LookUpproduits;

  

        /// <summary>
        /// These three are set only by the constructor. With the default arguments, the queries
        /// look for product id 0 and site id 0.
        /// </summary>
        private long Myproduitid { get; set; }
        private int Mysiteid { get; set; }
        private string Mysitelibelle { get; set; }
        
        public declinaisonstkView(long prodid=0, int siteid=0, string sitelib="")
        {
           try
            {
                InitializeComponent();

                // Binding to itself lets the XAML reach LookUpproduits directly, with no separate
                // view model.
                this.DataContext = this;

                Myproduitid = prodid;
                Mysiteid = siteid;
                Mysitelibelle = sitelib;

                // The window opens at half the width and half the height of the primary screen.
                this.Height = SystemParameters.PrimaryScreenHeight * 0.50;
                this.Width = SystemParameters.PrimaryScreenWidth * 0.50;

            }
            catch (Exception exx)
           {

           }
        }
        #region prooerties
        public List<produitctview> LookUpproduits
        {
            get { return _LookUpproduits; }
            set { if (_LookUpproduits == value) return; _LookUpproduits = value; RaisePropertyChanged("LookUpproduits"); }
        }
        #endregion
        public void remplirgriddet()
        {
            try
            {

                // Loads every row for the product, with no site filter, so rows appear even when
                // the site holds no stock for them.
                var flux = mycontext.produitctviews.Where(x => x.produitid == Myproduitid).ToList();

                // Only stock rows that match both the product and the current site are kept.
                var stklst = mycontext.stockstcviews.AsNoTracking()
                                                    .Where(x => (x.produitid == Myproduitid && x.siteid == Mysiteid) ).ToList();

                // GroupJoin followed by SelectMany with DefaultIfEmpty is a left outer join on
                // produit2id. For example, rows with produit2id 5 and 7, against stock for 5 only
                // with qtestock 12, give 12 for 5 and 0 for 7. The object returned is the row from
                // flux itself, with its qtestock overwritten in place; the freshly created
                // produitctview is replaced before use.
                LookUpproduits = flux.GroupJoin(stklst,
                                            t1 => t1.produit2id, t2 => t2.produit2id,
                                            (t1, j1) => new { t1, j1 }).SelectMany(a => a.j1.DefaultIfEmpty(),
                                                                                   (a, j2) => new { vprod = a.t1, qtestock = (j2 == null ? 0 : j2.qtestock) })
                                                                          .Select(x => { var xx = new produitctview(); xx = x.vprod; xx.qtestock = x.qtestock; return xx; }).ToList();

                        var Myfirst = LookUpproduits.FirstOrDefault();
                if (Myfirst != null)
                {
                   
                    // The first row supplies the reference and label for the title. The total adds
                    // up qtestock over every row, so a value of 1234.5 is shown as "1 234.5", with
                    // the decimal mark following the current culture.
                    decimal qtetotalstock = LookUpproduits.Sum(x => x.qtestock) ;
                    this.Title = $"Stock/Déclinaison  : {Myfirst.reference}   {Myfirst.produitlibelle} Site:{Mysitelibelle} QteTolal={qtetotalstock.ToString("# ##0.###")}";
                }
                else
                {
                    // When no rows come back for the product, the title carries no product, site
                    // or total.
                    this.Title = $"Stock/Déclinaison";
                }
            }
            catch (Exception exx)
            {

            }
        }
        #region Import/Export
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Tab moves to the next cell of the TableView that raised the event, and Handled
                // stops normal focus traversal from leaving the grid. The cast throws if the
                // sender is not a TableView.
                if (e.Key == Key.Tab)
                {
                    var focusedView = (DevExpress.Xpf.Grid.TableView)sender;
                    focusedView.MoveNextCell();
                    e.Handled = true;
                }
                // Enter closes the whole window, not just the editor.
                if (e.Key == Key.Enter)
                {
                    Close();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception exx)
            {

            }
        }
        #endregion
        private void btfiltrer_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Passes the key event on to the window's preview handling without acting on any key
        /// itself.
        /// </summary>
        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                base.OnPreviewKeyDown(e);
            }
            catch (Exception exx)
            {

            }
        }

        /// <summary>
        /// Like gridclt_PreviewKeyDown, Enter closes the window before the event is passed on.
        /// </summary>
        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    Close();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception exx)
            {

            }
        }

        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    Close();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception exx)
            {

            }
        }
     
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid is filled only once the window has loaded, not in the constructor.
                remplirgriddet();


            }
            catch (Exception exx)
            {

            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               

                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                // Builds a timestamp from the year, then the two-digit month, day, hour, minute
                // and second, so exports made in different seconds get different default names.
                string yy = DateTime.Now.Year +
                                DateTime.Now.Month.ToString("00") +
                                DateTime.Now.Day.ToString("00") +
                                DateTime.Now.Hour.ToString("00") +
                                DateTime.Now.Minute.ToString("00") +
                                DateTime.Now.Second.ToString("00");
                dialog.FileName = "StockDeclinaison"+ yy ;
                dialog.DefaultExt = ".xlsx";
                // Cancelling the dialog ends the handler without writing anything.
                if (dialog.ShowDialog() != true)
                    return;
             

                var dd = dialog.FileName;
                // Writes the pivot grid, as it currently looks, to the path chosen in the dialog.
                mypivot.ExportToXlsx(dd);
            }
            catch (Exception exx)
            {

            }

        }

        private void mypivot_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void mypivot_CustomFieldListSort(object sender, PivotCustomFieldListSortEventArgs e)
        {

        }
    }
}
