/*
 * Lets the user attach extra barcodes to one product and lists the barcodes already attached to
 * it. The constructor stores the product and loads its rows through remplir_det, which fills
 * Listedets from a lazily created shared context without change tracking. The control is its own
 * DataContext, so the bound grid sees each reload through PropertyChanged. Adding and deleting
 * each open their own short-lived context, save, then call remplir_det again, so the list is read
 * again rather than edited in place. Any exception during construction or loading is swallowed,
 * which leaves the list null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for codesimilaireView.xaml
    /// </summary>
    public partial class codesimilaireView : UserControl, INotifyPropertyChanged
    {
        private departmentContext _context = null;
        /// <summary>
        /// Created on first read and kept for the control's lifetime; only the read query in
        /// remplir_det uses it.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null) _context = new departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
             
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        private produit Myproduit { get; set; }
      
        /// <summary>
        /// Myproduit must be set before remplir_det runs, because the query filters on its
        /// produitid.
        /// </summary>
        public codesimilaireView(Model.produit prod)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;  
                this.Myproduit = prod;
                remplir_det();
                // The close button shows only if the control's parent is already a Window at this
                // point in construction.
                btclose.Visibility = base.Parent is Window ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            { }
        }
       
        void remplir_det()   
        {
            try
            {
               
                // Replaces the whole list through the setter, which raises the change notification
                // only when a different list instance is assigned.
                Listedets = mycontext.produitsimilaires.AsNoTracking().Where(x => x.produitid == Myproduit.produitid).ToList();
                txtlibelle.Text = "" ;
                txtlibelle.Focus();
            }
            catch (Exception)
            { }
        }
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rejects blank input before any database work is done.
                if (string.IsNullOrEmpty(txtlibelle.Text)) { DXMessageBox.Show("Erreur,Code non valide"); return; }
                using (var db = new departmentContext())
                {
                    try
                    {
                        // The duplicate check ignores case and covers every product, so if "ABC"
                        // is attached to any product, entering "abc" here is refused.
                        if (db.produitsimilaires.Where(x => x.barcode.ToLower() == txtlibelle.Text.ToLower()).FirstOrDefault() != null)
                        { DXMessageBox.Show("Code existe déja"); return; }
                        db.produitsimilaires.Add(new produitsimilaire { barcode = txtlibelle.Text, produitid = Myproduit.produitid });
                        db.SaveChanges();
                    }
                    catch (Exception ce) { DXMessageBox.Show(ce.Message); }
                }
                // Reloads the list even when the save failed, because the inner catch only reports
                // the error.
                remplir_det();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }
      
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
         
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          
        }

        public List<produitsimilaire> Listedets
        {
            get
            {
                // The first read triggers loading; if loading throws, the field stays null and
                // null is returned.
                try { if (_Listedets == null) { remplir_det(); } }
                catch (Exception)
                { }
                return this._Listedets;

            }
            set
            {

                if (this._Listedets != value)
                {
                    this._Listedets = value;
                    RaisePropertyChanged("Listedets");
                }
            }
        }
        private List<produitsimilaire> _Listedets=null;

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var MyCurrentItem = griddet.CurrentItem as produitsimilaire;
                if (MyCurrentItem == null) { return; }
                
                if (DXMessageBox.Show(Localization.ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo)== MessageBoxResult.No) return;
                using (var db = new departmentContext())
                {              
                    // Looks the row up again in the new context by product and exact barcode,
                    // because the grid item came from an untracked query; if no row matches,
                    // nothing is deleted.
                    var myLiv = db.produitsimilaires.Where(x => x.produitid == MyCurrentItem.produitid && x.barcode == MyCurrentItem.barcode).FirstOrDefault();
                    if (myLiv != null)
                    {                      
                        db.produitsimilaires.Remove(myLiv);
                        db.SaveChanges();                       
                    }
                }
               
               remplir_det();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtlibelle.Focus();
        }

        private void txtlibelle_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Tab with non-empty text acts like the add button; the finally block puts the
                // focus back in the text box whether or not an add happened.
                if (e.Key == Key.Tab && !string.IsNullOrEmpty(txtlibelle.Text) && txtlibelle.Text.Length>0)
                {
                    btadd_Click(sender, e);
                }
            }
            catch (Exception)
            { }
            finally
            {
                this.txtlibelle.Focus();
            }
        }
    }
}
