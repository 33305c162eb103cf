/*
 * Shows a window for picking one active promo code. The list is loaded once, on first access, from
 * a departmentContext that is also created on first access; the query uses no change tracking and
 * sorts by codepromoid, and the window is its own binding source. A double-click, the add button
 * or Enter calls setpromo, which closes the window with DialogResult true only when
 * SelectedProduct is set, so the caller reads the choice from SelectedProduct. After the grid
 * loads, its search box gets focus.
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
    public partial class promoshowView : Window, INotifyPropertyChanged
    {
         private departmentContext _context;
        protected departmentContext mycontext
        {
            // Created on first read and reused after that; assigning a new context later does not
            // reload LookUpproduits, which keeps the list it already holds.
            get => _context ??= new departmentContext();
            set
            {
                _context = value;
                RaisePropertyChanged(propertyName: "mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(sender: this, new PropertyChangedEventArgs(propertyName));
        }

        object Windowparent;
        public promoshowView(Object wdclt =null)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                Windowparent = wdclt;
                // Sizes the window to half the primary screen's height and half its width.
                Height = SystemParameters.PrimaryScreenHeight * 0.5;
                Width = SystemParameters.PrimaryScreenWidth * 0.5;
            }
            catch (Exception)
            { }
        }

        public codepromo SelectedProduct { get; set; }

        ObservableCollection<codepromo> _LookUpproduits;
        public ObservableCollection<codepromo> LookUpproduits
        {
            // The query runs the first time the property is read; because of AsNoTracking, changes
            // made to these codepromo objects are not tracked by mycontext.
            get => _LookUpproduits ??= new ObservableCollection<codepromo>(mycontext.codepromos.AsNoTracking().Where(x => x.promoactif == true).OrderBy(v => v.codepromoid));
            set
            {
                    // Assigning the same collection again is ignored and raises no change
                    // notification.
                    if (_LookUpproduits == value) return;
                    _LookUpproduits = value;
                RaisePropertyChanged(propertyName: "LookUpproduits");
            }

        }

        
        public void remplirgriddet()
        {
            
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next cell and is marked handled, so the grid does not also
                // apply its own Enter action.
                if (e.Key == Key.Enter)
                {
                    (sender as DevExpress.Xpf.Grid.TableView).MoveNextCell();
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);

            }
            catch (Exception)
            { }
        }

        private void btfiltrer_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                setpromo();
            }
            catch (Exception)
            { }
        }


        private void btaddrowClick(object sender, RoutedEventArgs e)
        {

            try
            {
                setpromo();
                }
                catch (Exception)
                {
                }
        }

        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// With nothing selected the window stays open. Setting DialogResult to true closes a
        /// window opened with ShowDialog; for a window opened any other way, the assignment throws
        /// and the empty catch swallows it, so the window stays open.
        /// </summary>
        void setpromo()
        {
            try
            {
                if (SelectedProduct != null)
                {

                    DialogResult = true;
                    Close();
                }

            }
            catch (Exception)
            { }
        }


        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    setpromo();
                }
                base.OnPreviewKeyDown(e);

            }
            catch (Exception)
            { }
        }

        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter anywhere in the grid takes the selected promo and closes the window.
                if (e.Key == Key.Enter)
                {
                    setpromo();
                }
                base.OnPreviewKeyDown(e);

            }
            catch (Exception)
            { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                gridclt.Focus();
            }
            catch (Exception)
            { }
        }

        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Focus is queued on the dispatcher so it is applied after the current Loaded
                // handling finishes, not while the grid is still being set up.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as DevExpress.Xpf.Grid.GridControl).View.SearchControl.Focus();
                }));
            }
            catch (Exception)
            { }
        }
    }
}
