/*
 * Lets the user edit three label/value pairs stored on a cfacture record and write them back to
 * the database. The constructor copies the entity's current values into the six input controls. On
 * validation, the record is reloaded by its id in a new departmentContext, the control values are
 * copied onto it, and it is saved before the window closes. Pressing Enter moves focus to the next
 * control, and the other buttons close the window without saving.
 */
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid.Helpers;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour infosexport.xaml
    /// </summary>
    public partial class infosexport : Window , INotifyPropertyChanged
    {
        #region Context

        departmentContext _context;
        protected departmentContext mycontext
        {
            // Creates the context on first access and reuses it after that.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        #endregion
        #region INotifyChangedProperty

        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        public cfacture Entity { get; set; }
        public infosexport(cfacture _Entity)
        {
            try
            {
                InitializeComponent();
                // Binding the window to itself lets the XAML bindings resolve against this
                // window's properties.
                this.DataContext = this;
                Entity = _Entity;
                // With a null entity the controls keep their XAML defaults; any exception during
                // setup is caught, so the window still opens.
                if (Entity != null)
                {
                    txtlibelleimport1.Text = Entity.libelleimport1;
                    txtvaleurimport1.Value = Entity.valeurimport1;
                    txtlibelleimport2.Text = Entity.libelleimport2;
                    txtvaleurimport2.Value = Entity.valeurimport2;
                    txtlibelleimport3.Text = Entity.libelleimport3;
                    txtvaleurimport3.Value = Entity.valeurimport3;
                }
            }
            catch (Exception)
            {
            }
        }
        object Myviewmodel;
        int Mytypeid;
        long Mydocumentid;
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no entity, the click returns early and the window stays open.
                if (Entity is null)
                    return;
                using (var cont = new departmentContext())
                {
                    // The record is fetched again by id in a fresh context, so the save applies to
                    // a tracked copy rather than the entity passed in; if the record is not found,
                    // nothing is saved but the window still closes.
                    var ent = cont.cfactures.Where(x => x.cfactureid==Entity.cfactureid).FirstOrDefault();
                    if(ent is not null)
                    {
                        ent.libelleimport1 = txtlibelleimport1.Text;
                        ent.valeurimport1 = txtvaleurimport1.Value;

                        ent.libelleimport2 = txtlibelleimport2.Text;
                        ent.valeurimport2 = txtvaleurimport2.Value;

                        ent.libelleimport3 = txtlibelleimport3.Text;
                        ent.valeurimport3 = txtvaleurimport3.Value;
                        // Marking the entry Modified makes SaveChanges write every mapped column,
                        // not only the changed ones.
                        cont.Entry(ent).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        cont.SaveChanges();
                    }
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // On failure the message is shown and the window stays open, so the user can
                // retry.
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves focus to the next control, and Handled stops the key from being
                // processed further.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null)
                        elementWithFocus.MoveFocus(request);
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
