/*
 * Lists open order lines (detcc) in a grid so the user can pick one and link it to a
 * fichesuiveuseViewModel. The constructor queries the lines, optionally narrowed to one product
 * and one client, and binds them to the grid. The window is its own DataContext, so the selected
 * row is available in Mycurrentitem. Validation passes that row's detccid to the view model's
 * affectccommande and then closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour affectccprodView.xaml
    /// </summary>
    public partial class affectccprodView : Window
    {
        public long Myid { get; set; }
        public long Myproduitid { get; set; }
        public long Myclientid { get; set; }
        int mygroupeid;


        public List<detcc> Listeccs { get; set; }
     
        fichesuiveuseViewModel Myfichemodel;

        public detcc Mycurrentitem { set; get; }
        /// <summary>
        /// A prodid or cltid of zero or less turns off that filter, so (0, 0) lists every open
        /// line.
        /// </summary>
        public affectccprodView(fichesuiveuseViewModel myfiche,long prodid,long cltid)
        {
            try
            {              
                InitializeComponent();
                Myfichemodel = myfiche;
                Myproduitid = prodid;
                Myclientid = cltid;
                // Bindings in the view resolve against this window's own properties, such as
                // Mycurrentitem.
                this.DataContext = this;

                // A line is kept only while both qtetrans and qteprod are below qte; with qte 100,
                // a line with qteprod 60 and qtetrans 20 is shown, and one with qteprod 100 is
                // not.
                Listeccs = (detcc.GetProduitInfo(mydbinit.mycontext.detccs.AsNoTracking().Where(x => x.qtetrans < x.qte && (prodid > 0 ? x.produitid == prodid : true) && (cltid > 0 ? x.ccommande.clientid == cltid : true) && x.qteprod < x.qte)).ToList());


                gridControl.ItemsSource = (Listeccs);
            }
            catch (Exception ex)
            {
            }
        }
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (Mycurrentitem==null)
                {
                    DXMessageBox.Show("Veuillez selectionnner ligne commande");
                    return;
                }
                // The window closes only if affectccommande returns normally; if it throws, the
                // message is shown and the dialog stays open.
                Myfichemodel.affectccommande(Mycurrentitem.detccid);
                this.Close();


                return;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return;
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
                // Enter moves focus to the next control like Tab, and marking the event handled
                // stops Enter from routing any further.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                   if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }



        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
            return;
        }



        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
