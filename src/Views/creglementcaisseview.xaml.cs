/*
 * Code-behind for a payment-entry window tied to a ticket, whose view model comes from the
 * window's DataContext. The constructor gives the amount editor myspin2 to that view model through
 * GetSpin. Activation, focus on the total zone and mouse clicks all send keyboard focus back to
 * myspin2, so typed amounts always reach it. When any of four info zones is visible, the layout
 * grows. The delete button removes the selected payment row from the database and then has the
 * view model reload its grid.
 */
using Galvalia.Localization;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// logique d'interaction pour creglementcaisseView.xaml
    /// </summary>
    public partial class creglementcaisseView : Window
    {
        /// <summary>
        /// The ticket being settled, assigned once in the constructor.
        /// </summary>
        public Galvalia.Model.cticket myentity;

        /// <summary>
        /// Payment mode id from the constructor, 0 when the caller leaves it out.
        /// </summary>
        public int modereglementid { get; set; }
        public creglementcaisseView(Galvalia.Model.cticket _myentity,int _modeid=0)
        {
            try
            {
                // Must run first, because the named controls and the DataContext used below are
                // only set up by InitializeComponent.
                InitializeComponent();
                myentity = _myentity;
                modereglementid = _modeid;
                myspin2.Value = 0;
                myspin2.Focus();
                // If the DataContext is not a creglementcaisseViewModel, ctx is null and GetSpin
                // throws, which the catch shows in a message box.
                var ctx = (this.DataContext as Galvalia.ViewModels.creglementcaisseViewModel);
                ctx.GetSpin(myspin2);
              

                // Leaves 200 units beyond the item list, for example 300 becomes 500, until a
                // visibility change resizes it.
                layoutitemcontrol.Height = MyItems.Height+200;
                // Refocusing on every activation returns input to the amount after the user
                // switches away and back.
                this.Activated += CreglementcaisseView_Activated;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void CreglementcaisseView_Activated(object? sender, EventArgs e)
        {
            myspin2.Focus();
        }

        private void LayoutGroup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // With an info zone shown, the row takes a star share and the control a fixed 254.
                // Otherwise the row sizes to content and the control matches MyItems without the
                // extra 200.
                if (zoneinforeglement.Visibility == Visibility.Visible || zoneinfoavoire.Visibility == Visibility.Visible || zoneinticketrestau.Visibility == Visibility.Visible || zoneinfobonachat.Visibility == Visibility.Visible)
                {
                    rowgrid.Height = new GridLength(15, GridUnitType.Star);
                    layoutitemcontrol.Height = 254;
                }
                else
                {
                    rowgrid.Height = new GridLength(20, GridUnitType.Auto);
                    layoutitemcontrol.Height = MyItems.Height;
                }
            }
            catch (Exception ex) { }
        }

        private void zonetotal_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns without action when the editor is not assigned yet.
                if (myspin2 == null)
                    return;
                myspin2.Focus();

            }
            catch (Exception ex) { }
        }

        private void LoadingDecorator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
        private void showkeybord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                // Opens the Windows on-screen keyboard; a failure to start it is silently ignored.
                Process.Start("osk.exe");
            }
            catch (Exception ex) { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes without setting DialogResult.
                Close();
            }
            catch (Exception ex) {DXMessageBox.Show(ex.Message); }
        }

        private void myspin2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    var ctx = (this.DataContext as Galvalia.ViewModels.creglementcaisseViewModel);
                    if (ctx.Selectedreglementdet != null && ctx.Selectedreglementdet.montant>0)
                    {
                    }
                }
                else
                {
                    // Every key except Enter passes the editor to Util.keybordFocusThatWorks.
                    Util.keybordFocusThatWorks(myspin2);
                }
            }
            catch (Exception ex) { DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
        }
       
        private void myspin2_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void myspin2_Loaded_1(object sender, RoutedEventArgs e)
        {
            
               
        }
        private void myspin2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Util.keybordFocusThatWorks(myspin2);
        }

        private void myspin2_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Besides focusing, selects the whole value so the next typed digits replace it.
        /// </summary>
        private void zonetotal_GotFocus(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (myspin2 == null)
                return;
            myspin2.Focus();
            myspin2.SelectAll();
        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works on the grid's current row, not on a checked selection.
                var selitem = griddet.CurrentItem as Model.creglement;
                if (selitem == null)
                    return;
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                using (var ctx = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        // ExecuteSqlRaw turns {0} into a database parameter, so the id is not
                        // spliced into the SQL text.
                        ctx.Database.ExecuteSqlRaw("delete from creglements  where  creglementid={0} ", selitem.creglementid);
                    }
                    catch (Exception ex) {  ctx.Database.RollbackTransaction(); }
                   
                }
                var ctxvm = (this.DataContext as Galvalia.ViewModels.creglementcaisseViewModel);
                // Reload so the grid no longer shows the deleted row.
                ctxvm.remplir_gridreglementdet();

            }
            catch (Exception ex) { }
           
        }

        private void myspin2_ValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
          
        }
    }
}
