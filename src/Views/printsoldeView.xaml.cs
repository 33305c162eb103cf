/*
 * A product-picker window lists either purchase or sale products from departmentContext, depending
 * on the isachat flag. It closes with DialogResult true once a product is selected and confirmed
 * by double-click, Enter or the add-row button. Every confirming path goes through setproduct,
 * which does nothing while SelectedProduct is null. The product list is queried once and cached on
 * first read.
 */
using DevExpress.Mvvm.Native;
using DsxGridCtrl;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.XlsIO;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SimpleButton = DevExpress.Xpf.Core.SimpleButton;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour printsoldeView.xaml
    /// </summary>
    public partial class printsoldeView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext, which creates it on first use.
        /// </summary>
        departmentContext _context;
        object Windowparent;
        bool Isachat;
        protected departmentContext mycontext
        {
            get
            {
                // The context is created on first access and reused for every later read, so all
                // queries share one instance.
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;

                RaisePropertyChanged("mycontext");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Constructors
        /// <summary>
        /// isachat decides which product list LookUpproduits loads. The window is sized to 80% of
        /// the primary screen, so a 1920x1080 screen gives 1536x864.
        /// </summary>
        public printsoldeView(object wdclt = null, bool isachat = false)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                this.Isachat = isachat;
                this.Windowparent = wdclt;

                this.Height = SystemParameters.PrimaryScreenHeight * .80;
                this.Width = SystemParameters.PrimaryScreenWidth * .80;

            }
            catch (Exception ex)
            {


            }
        }
        #endregion
        /// <summary>
        /// setproduct reads this. While it is null, confirming leaves the window open.
        /// </summary>
        public produitsview SelectedProduct { get; set; }

        private ObservableCollection<produitsview> _LookUpproduits;
        public ObservableCollection<produitsview> LookUpproduits
        {
            // On the first read, this keeps products whose isachat (purchase mode) or isvente flag
            // is true, ordered by produitcode and loaded untracked. Later reads return that cached
            // collection without querying again.
            get => (Isachat) ? _LookUpproduits = _LookUpproduits ?? new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat == true).OrderBy(v => v.produitcode)) :
             _LookUpproduits = _LookUpproduits ?? new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));
            set
            {
                // Assigning the same instance returns early, so no change notification is raised.
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;

                RaisePropertyChanged("LookUpproduits");
            }
        }




        #region Methodes



        public void remplirgriddet()
        {

        }



        #endregion

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            try
            {
                // Enter moves to the next grid cell instead of its default action, and Handled
                // stops the key from travelling further.
                if (e.Key == Key.Return)
                {

                    ((DevExpress.Xpf.Grid.TableView)sender).MoveNextCell();
                    e.Handled = true;

                }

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
                setproduct();


            }
            catch (Exception ex)
            {


            }
        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {

                setproduct();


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


            } }

        /// <summary>
        /// Assigning DialogResult works only when the window was opened with ShowDialog. Otherwise
        /// WPF throws, and the catch swallows the exception, so the window stays open.
        /// </summary>
        void setproduct()
        {
            try
            {
                if (SelectedProduct != null)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {


            }
        }
        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                // Enter in the product list confirms the current selection.
                if (e.Key == Key.Return)
                {
                    setproduct();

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

                // Same Enter-to-confirm behaviour as Viewclt_KeyDown, for the grid's preview key
                // event.
                if (e.Key == Key.Return)
                {
                    setproduct();

                }

                base.OnPreviewKeyDown(e);

            }
            catch (Exception ex)
            {


            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {


                // The focus call is queued on the dispatcher, so it runs after the Loaded handling
                // finishes and the grid's search box receives keyboard focus when the window
                // opens.
                Dispatcher.BeginInvoke(new Action(() =>
                {


                    ((DevExpress.Xpf.Grid.GridControl)sender).View.SearchControl.Focus();
                }));

            }
            catch (Exception ex)
            {


            }
        }
    }
}
