/*
 * Handles the sale-detail grid's buttons and keys. The up and down buttons move the focused line
 * in Listedets, call Rorder(2), then refocus the moved line. The config button opens a column
 * chooser and reloads the grid columns once it closes. The journal button opens a product history
 * window, and the arrow keys move focus between the entry fields. Every handler catches and
 * ignores any exception, so a failure shows no message and leaves the state as it was when the
 * exception was thrown.
 */
using DevExpress.Data.Filtering;
using DevExpress.Data.Helpers;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using MessageBox = DevExpress.Xpf.Core.DXMessageBox;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for framedetvente.xaml
    /// </summary>
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {
        private void btuprow_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                {
                    return;
                }

                var dec = griddet.CurrentItem;
                int focusedhandle = gridview.FocusedRowHandle;
                // The focused row handle is used directly as the Listedets index. Handle 0 is the
                // top row and negative handles are not data rows, so these return. For handle 3,
                // the item moves to index 2 and the focus goes to 2.
                if (focusedhandle <= 0) return;
                int newhandle = focusedhandle - 1;

                Listedets.Move(focusedhandle, focusedhandle - 1);

                // Rorder(2) runs after the move, so it works on the list in its new order.
                Rorder(2);
                griddet.UnselectAll();
                // Selection and focus are reset to the new handle so the moved line stays active
                // and repeated clicks keep moving the same item.
                griddet.View.FocusedRowHandle = newhandle;
                griddet.SelectItem(newhandle);


            }
            catch (Exception Ex)
            {

            }
        }

        private void btdownrow_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                {
                    return;
                }

                var dec = griddet.CurrentItem;
                int focusedhandle = gridview.FocusedRowHandle;
                // The last visible row cannot move down. With 5 visible rows, handle 4 returns,
                // while handle 3 moves to 4.
                if (focusedhandle < 0 || focusedhandle >= (griddet.VisibleRowCount - 1)) return;

                int newhandle = focusedhandle + 1;
                Listedets.Move(focusedhandle, focusedhandle + 1);

                Rorder(2);
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newhandle;
                griddet.SelectItem(newhandle);
            }
            catch (Exception Ex)
            {

            }
        }


        private void btconfig_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // The chooser receives the class name, the "Detailvente" key and the grid itself.
                var cc = new ChoixColonneWindow(libclassename, "Detailvente", griddet);
                // Subscribed before ShowDialog, which blocks until the window closes, so Closed is
                // not missed.
                cc.Closed += Choixcolonne_Closed;
                cc.ShowDialog();


            }
            catch (Exception Ex)
            {

            }
        }

        private void Choixcolonne_Closed(object? sender, EventArgs e)
        {
            try
            {

                // Reloads the grid columns so the choices made in the chooser take effect.
                loadcolumns();

            }
            catch (Exception Ex)
            {

            }
        }

        private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            try
            {
                // Marking the event handled with NoAction means the grid takes no action of its
                // own when a row fails validation.
                e.Handled = true;
                e.ExceptionMode = ExceptionMode.NoAction;

            }
            catch (Exception Ex)
            {
            }
        }

        private void btshowjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Myproduitid takes precedence, and the current grid line's product is used only
                // when it is null.
                var prodid = Myproduitid;
                if (prodid == null && griddet.CurrentItem!=null)
                {
                    var ligne = griddet.CurrentItem as Galvalia.ViewModels.Detailvente;

                    prodid=  ligne.produitid;
                }
                if (prodid != null)
                {
                    var libelleproduit = "";
                    // The label stays empty when LookUpproduits has no match, giving the title
                    // "Historique Vente : ".
                    var prod = LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                    if (prod != null)
                    {
                        libelleproduit=prod.produitlibelle;
                    }

                    // prodid.Value is read only after the null check above, so the history view
                    // always gets a product id.
                    var parametres = new Dictionary<string, object>
                    {
                        { "documentid", Mydocumentid },
                        { "typeid",Mytypeid },
                        {"Mytitle","Historique Vente : "+ libelleproduit },
                        {"prodid",prodid.Value },
                        { "clientid",Myclientid },


                    };

                    mydbinit.Showwindow(new historiqueproduitView(parametres));

                }

            }
            catch (Exception Ex) { }
        }


        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void lookproduct_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Left returns to the reference field when its label is visible, otherwise to the
                // code field. If neither label is visible, focus stays where it is.
                if (e.Key == Key.Left)
                {
                    if (lb_reference.Visibility == Visibility.Visible)
                    {
                        txtreference.Focus();
                    }
                    else if (lb_code.Visibility == Visibility.Visible)
                    {
                        txtcode.Focus();
                    }
                }
                else if (e.Key == Key.Right)
                {
                    // Right moves to the next focusable element. The event is marked handled even
                    // when the move fails, so the key never reaches the lookup itself.
                    TraversalRequest differentFocusableElement = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement focusedElement)
                        if (focusedElement.MoveFocus(differentFocusableElement)) e.Handled = true;
                    e.Handled = true;
                }

            }
            catch (Exception Ex) { }
        }

        private void txtdescription_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Up moves focus to the previous element, mirroring Right on the product lookup.
                if (e.Key == Key.Up)
                {
                    TraversalRequest differentFocusableElement = new TraversalRequest(FocusNavigationDirection.Previous);
                    if (Keyboard.FocusedElement is UIElement focusedElement)
                        if (focusedElement.MoveFocus(differentFocusableElement)) e.Handled = true;
                    e.Handled = true;
                }
            }
            catch (Exception Ex) { }
        }
        private void lookproduct_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Right moves on only while the popup is closed, so the arrow still works inside
                // an open dropdown.
                if (e.Key == Key.Right && !lookproduct.IsPopupOpen)
                {
                    // Move to the next control
                    TraversalRequest differentFocusableElement = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement focusedElement)
                        if (focusedElement.MoveFocus(differentFocusableElement)) e.Handled = true;
                    e.Handled = true;
                }
            }
            catch (Exception Ex) { }
        }

        private void gridview_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dynamic layout items are created once the grid view has loaded.
                CreateDynamiclayoutitems();
            }
            catch (Exception Ex) { }
        }

        private void lddecor_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus is placed on the new row as soon as this element has loaded.
                focucednewrow();

            }
            catch (Exception Ex) { }
        }

    }
}
