/*
 * Keyboard and button handlers for a detail grid editor. Down moves the focused row one place
 * lower in Listedets, calls Rorder with the type id, then refocuses and reselects the moved row. A
 * column-chooser dialog gets the grid and reloads the column layout once it closes. Other handlers
 * open a product history window, move focus between entry fields with the arrow keys, hide
 * invalid-row messages, and build the layout once the grid loads.
 */
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Core;
namespace Galvalia.Views
{
    public partial class framedetachat : UserControl, INotifyPropertyChanged
    {

        private void btdownrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                    return;

                var cr = griddet.CurrentItem;
                int current = gridview.FocusedRowHandle;

                // Negative handles are not data rows, and the last visible row has nothing below
                // it; with 5 visible rows (handles 0 to 4), handle 4 returns here and handle 2
                // moves to 3.
                if (current < 0 || current >= griddet.VisibleRowCount - 1)
                    return;

                // Déplacement dans la collection source
                int newIndex = current + 1;
                // The grid row handle is used directly as the position in Listedets, and Rorder
                // runs only after the move.
                Listedets.Move(current, current + 1);
                Rorder(Mytypeid);

                // Mise à jour du focus + sélection

                griddet.UnselectAll();
                // Focus and selection follow the moved item to its new position, so repeated
                // clicks keep moving the same row down.
                griddet.View.FocusedRowHandle = newIndex;
                griddet.SelectItem(newIndex);
            }
            catch (Exception ex)
            {

            }
        }
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                ChoixColonneWindow cs = new ChoixColonneWindow(libclassename, "Detailvente", griddet);
                // The handler is attached before ShowDialog so it runs when the modal window
                // closes.
                cs.Closed += Choixcolonne_Closed; ; ;
                cs.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }
        private void Choixcolonne_Closed(object sender, EventArgs e)
        {
            try
            {
                // Reloads columns from whatever the chooser window changed.
                loadcolumns();
            }
            catch (Exception ex)
            {

            }
        }

        private void gridview_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {
            try
            {
                // Marking the error handled with NoAction means an invalid row shows no message
                // and triggers no further grid action.
                e.Handled = true; // Supprime le message
                e.ExceptionMode = ExceptionMode.NoAction; // Optionnel : aucune action
            }
            catch (Exception ex)
            {
            }
        }
        private void btshowjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The control's own product id takes priority, and the current grid row's product
                // is used only when it is null.
                var prodid = Myproduitid;


                if (prodid == null)
                {
                    if (griddet.CurrentItem != null)
                    {
                        // If the current item is not a Detailvente, the cast yields null, the next
                        // line throws, and the catch ends the handler without opening a window.
                        var dets = griddet.CurrentItem as Detailvente;
                        prodid = dets.produitid;
                    }
                }


                if (prodid != null)
                {
                    // If the product is not in LookUpproduits, the title keeps an empty label.
                    var libprod = "";
                    var obj = LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                    if (obj != null)
                        libprod = obj.produitlibelle;



                    // prodid is known to be non-null here, so .Value cannot fail.
                    Dictionary<string, object> data = new()
                    {
                        { "documentid" , Mydocumentid },
                        { "typeid" , Mytypeid },
                        { "Mytitle" , "Historique Vente : " + libprod },

                { "prodid" ,  prodid.Value }    ,
                        { "clientid" ,  Myclientid   }

                    };


                    mydbinit.Showwindow(new historiqueproduitView(data));
                }

            }
            catch (Exception ex)
            {
            }
        }
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {

        }

        private void lookproduct_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Left goes to the reference box if its label is shown, otherwise to the code box,
                // and does nothing if neither label is visible.
                if (e.Key == Key.Left)
                {
                    if (lb_reference.Visibility == Visibility.Visible)
                    {
                        txtreference.Focus();
                    }
                    else
                    if (lb_code.Visibility == Visibility.Visible)
                    {
                        txtcode.Focus();
                    }
                }
                else
                if (e.Key == Key.Right)
                {
                    // The key is marked handled whether or not focus moved, so the lookup editor
                    // never processes the Right arrow itself.
                    TraversalRequest request = new(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement keyboardFocus && keyboardFocus.MoveFocus(request))
                    {

                        e.Handled = true;
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void txtdescription_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Up)
                {
                    // Up moves focus back to the previous focusable element.
                    TraversalRequest request = new(FocusNavigationDirection.Previous);
                    if (Keyboard.FocusedElement is UIElement keyboardFocus && keyboardFocus.MoveFocus(request))
                    {
                        e.Handled = true;
                    }
                    e.Handled = true;

                }
            }
            catch (Exception ex)
            {
            }
        }

        private void lookproduct_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Right)
                {
                    // While the dropdown is open, Right is left to the lookup editor; focus moves
                    // on only when the popup is closed.
                    if (!lookproduct.IsPopupOpen)
                    {

                        TraversalRequest request = new(FocusNavigationDirection.Next);
                        if (Keyboard.FocusedElement is UIElement keyboardFocus && keyboardFocus.MoveFocus(request))
                        {
                            e.Handled = true;
                        }

                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void gridview_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dynamic layout items are created once the grid view has loaded.
                CreateDynamiclayoutitems();
            }
            catch (Exception ex)
            {
            }
        }

        private void lddecor_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the layout container loads, focus is placed on the new-row entry.
                focucednewrow();
            }
            catch (Exception ex)
            {
            }
        }

    }//fin class
}//fin namesapce
