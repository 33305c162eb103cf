/*
 * A supplier picker opened from a relevefournisseurwindowView, which it uses for its size and as
 * the place to return the choice. The window binds to itself and lists suppliers loaded once from
 * the database, untracked and sorted by solde from highest to lowest. A double-click, the add
 * button, or Enter on a selected row copies Selectedfournisseur onto the calling window and then
 * closes. The database context is created on its first use.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fournisseurshowView.xaml
    /// </summary>
    public partial class fournisseurshowView : Window, INotifyPropertyChanged
    {
        departmentContext _context;
         /// <summary>
         /// The context is created on the first get and reused afterwards; a set replaces it and
         /// raises a change notification.
         /// </summary>
         protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The calling window that receives the chosen supplier; while it is null, choosing only
        /// closes this window.
        /// </summary>
        relevefournisseurwindowView Windowreleve =null;
        public fournisseurshowView(relevefournisseurwindowView wdclt=null)
        {
            try
            {

                InitializeComponent();
                // The window is its own DataContext, so XAML bindings resolve to
                // LookUpfournisseurs and Selectedfournisseur on this class.
                this.DataContext = this;
                Windowreleve = wdclt;
                // The size follows the calling window: an owner of 1000 by 800 gives 950 by 640.
                Width = wdclt.Width * 0.95;
                Height = wdclt.Height * 0.8;
            }
            catch (Exception ex)
            {
            }
         
        }
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        public fournisseur Selectedfournisseur { set; get; }
        ObservableCollection<fournisseur> _LookUpfournisseurs = null;
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    if (_LookUpfournisseurs == null)
                    {
                        // The list is built only on the first get, and later gets return the same
                        // collection until the setter replaces it. AsNoTracking keeps the context
                        // from tracking these entities. For soldes 50, 200 and -10, the order is
                        // 200, 50, -10.
                        _LookUpfournisseurs = new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs.AsNoTracking()).OrderByDescending(x => x.solde));
                    }
                    return _LookUpfournisseurs;
                }
                catch (Exception ex)
                {
                }
                // After a failed load the field stays null, so the next get tries the load again.
                return null;

            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        public void remplirgriddet()
        {

        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    ((DevExpress.Xpf.Grid.TableView)sender).MoveNextCell();
                    e.Handled = true;
                }
                // This passes the same event arguments to the Window's own OnPreviewKeyDown.
                base.OnPreviewKeyDown(e);

            }
            catch (Exception ex)
            {

            }
        }
        private void btfiltrer_Click(object sender, RoutedEventArgs e)
        {
          
        }

        private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Windowreleve != null)
                {
                    // A double-click passes the selection on even when it is null.
                    Windowreleve.Selectedfournisseur = Selectedfournisseur;
                }
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                {
                    if (Windowreleve != null)
                    {
                        Windowreleve.Selectedfournisseur = Selectedfournisseur;
                    }
                    this.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                base.OnPreviewKeyDown(e);
            
            }
            catch (Exception ex)
            {

            }
        }

        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Enter closes only when a row is selected; other keys pass through without
                    // effect.
                    if (Selectedfournisseur != null)
                    {
                        if (Windowreleve != null)
                        {
                            Windowreleve.Selectedfournisseur = Selectedfournisseur;
                        }
                        this.Close();
                    }
                }
                base.OnPreviewKeyDown(e);

            }
            catch (Exception ex)
            {

            }
        }

        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The same Enter handling runs here in the preview phase, so it acts before the
                // grid processes the key.
                if (e.Key == Key.Enter)
                {
                    if (Selectedfournisseur != null)
                    {
                        if (Windowreleve != null)
                        {
                            Windowreleve.Selectedfournisseur = Selectedfournisseur;
                        }
                        this.Close();
                    }
                }
                base.OnPreviewKeyDown(e);

            }
            catch (Exception ex)
            {

            }
        }
    }
}
