/*
 * Code-behind for the stock grid view. Two toolbar buttons open modal windows for the grid's
 * current stock row: one checks stock by site and product, the other shows stock by lot. A print
 * button asks for a promo code and sends every visible stock row to a barcode print window. The
 * promo dialog hands its choice back through the Closed handler into Mycodepromo, which the print
 * button reads after ShowDialog returns. A lazily created departmentContext supplies the site
 * lookup.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour stockcollectionview.xaml
    /// </summary>
    public partial class stockCollectionView : UserControl
    {
        public stockCollectionView()
        {

            try
            {
                InitializeComponent();
                

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the stock check dialog for the selected row. The view model gets the row's siteid
        /// and produitid through getparams before it becomes the window's DataContext. Exceptions
        /// are rethrown to the caller.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem == null) return;
                var current = gridControl.CurrentItem as stock;
                verifstockView fenetreverifstock = new verifstockView();
                verifstockViewModel dd1 = new verifstockViewModel(false);
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("siteid", current.siteid);
                values.Add("produitid", current.produitid);
                fenetreverifstock.Title = "Verification Stock " + current.produit.produitlibelle;
                dd1.getparams(values);
                fenetreverifstock.DataContext = dd1;
                fenetreverifstock.ShowDialog();

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private void BarButtonItem_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem == null) return;
                var current = gridControl.CurrentItem as stock;
                stockbylotView dd = new stockbylotView(current.produit, current.produitid,current.codesimilaire, current.siteid);
                dd.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Calls verifdroitbyname with "showinfoachat" when the control loads and discards its
        /// return value; any exception is ignored.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                mydbinit.verifdroitbyname("showinfoachat");
            }
            catch (Exception ex)
            {
            }
        }

        private codepromo Mycodepromo { get; set; }
        /// <summary>
        /// Stores the chosen code only when the dialog closed with a true result; a null
        /// DialogResult makes .Value throw, which is caught, so Mycodepromo stays null.
        /// </summary>
        private void Promoshow_Closed(object sender, EventArgs e)
        {
            try
            {
              
                var promoshow = (sender as promoshowView);
                if (promoshow.DialogResult.Value)
                {
                    Mycodepromo = promoshow.SelectedProduct;
                }

            }
            catch (Exception ex)
            {
            }
        }


        protected departmentContext mycontext
        {
            get
            {
                // Created on first access, then reused for the life of the view unless the setter
                // replaces it.
                return _context ?? (_context = new departmentContext());
            }
            set { _context = value; }
        }
        private departmentContext _context;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {

             
               var stockview = this.DataContext as stockCollectionViewModel;

   
                decimal deuxpourc = 0;
                // Cleared before the dialog so a code kept from an earlier click cannot trigger
                // printing when this dialog is cancelled.
                Mycodepromo = null;
                promoshowView promoshow = new promoshowView(this);
                promoshow.Closed += Promoshow_Closed;
                // ShowDialog blocks until the window closes, and Closed is raised before it
                // returns, so Mycodepromo is already set or still null here.
                promoshow.ShowDialog();
                if (Mycodepromo == null)
                    return;
                string titre = "";
                deuxpourc = Mycodepromo.remiseduau;
                // Takes the rows the grid currently shows; any item that is not a stock becomes
                // null in the list.
                var listsstock = (gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as stock).ToList();
                titre = "Impression Promo Vitrine ";
                // The site comes from the first visible row only; with no visible rows nothing is
                // printed.
                var findsite = listsstock.FirstOrDefault();
                if (findsite != null)
                {
                    var siteid = findsite.siteid;
                    var gf2 = mycontext.sites.Where(x => x.siteid == siteid).FirstOrDefault();
                    var gf = mycontext.sites.Where(x => x.siteid == siteid).FirstOrDefault();
                    barcodeprintctView fenetreimpression = new barcodeprintctView(listsstock, titre, 66, false, gf, gf2,true, deuxpourc);
                    fenetreimpression.ShowDialog();
                }



            }
            catch (Exception ex1)
            {
                DXMessageBox.Show(ex1.Message);
            }

        }
    }
}
