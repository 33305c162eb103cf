/*
 * Moves product families (famille) into and out of one groupe. The left grid lists the families
 * whose groupeid is this group's id, and the right grid lists families with no group. Each move
 * button writes a single groupeid change with raw SQL through a new departmentContext. It then
 * re-reads both lists from mydbinit.mycontext and rebinds the grids, so a family appears in
 * exactly one list after each move. Families that belong to other groups appear in neither grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour affectfamille.xaml
    /// </summary>
    public partial class affectfamille : Window
    {
        /// <summary>
        /// The group being edited; its groupeid drives every query and update, and its label fills
        /// the title.
        /// </summary>
        groupe mygrp;
       
        int mygroupeid;
        decimal montantnet;
       
        public List<famille> Listefamilles { get; set;}

        public List<famille> Listefamille2s { get; set;}
        public decimal Montantnet { get; set; }

        /// <summary>
        /// Selection in the left grid (current members), used by the detach button.
        /// </summary>
        public famille MyCurrentItem { set; get; } 

        /// <summary>
        /// Selection in the right grid (unassigned families), used by the attach button.
        /// </summary>
        public famille MyCurrentItem2 { set; get; } 

        public int Myagencebid { set; get; }

        

        /// <summary>
        /// A null mygrp fails when groupeid is read, inside the try, so the exception is swallowed
        /// and the grids get no items.
        /// </summary>
        public affectfamille(groupe mygrp)
        {
            try
            {
                InitializeComponent();

                this.mygrp = mygrp;
                mygroupeid = mygrp.groupeid;
                this.DataContext = this;


                // Because this and the next query use AsNoTracking, they return database values
                // instead of entities cached by the long-lived shared context.
                Listefamilles = ((mydbinit.mycontext.familles.AsNoTracking().Where(x => x.groupeid==mygroupeid)).ToList());
                Listefamille2s = ((mydbinit.mycontext.familles.AsNoTracking().Where(x => x.groupeid == null )).ToList());

               
                // These list properties raise no change notification, so the grids receive their
                // items directly rather than through bindings.
                gridControl1.ItemsSource = (Listefamilles);
                gridControl2.ItemsSource = (Listefamille2s);
                txttitle.Text = mygrp.groupelibelle;



            }
            catch (Exception ex)
            {
            }
        }
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var dmcontext = new Galvalia.Model.departmentContext())
                {
                }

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
            return;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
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
            try
            {
                // With no unassigned family selected, the click does nothing.
                if (MyCurrentItem2==null)
                {
                    return;
                }
                using (var dmcontext = new Galvalia.Model.departmentContext())
                {
                    // ExecuteSqlRaw turns {0} and {1} into parameters and the statement takes
                    // effect at once, without SaveChanges; with group 3 and famille 12, row 12
                    // gets groupeid 3 and moves from the right grid to the left.
                    dmcontext.Database.ExecuteSqlRaw("update familles set groupeid={0} where familleid={1}", mygroupeid, MyCurrentItem2.familleid);
                }

                // Both lists are reloaded and reassigned so the moved family leaves one grid and
                // shows up in the other.
                Listefamilles = ((mydbinit.mycontext.familles.AsNoTracking().Where(x => x.groupeid == mygroupeid)).ToList());
                Listefamille2s = ((mydbinit.mycontext.familles.AsNoTracking().Where(x => x.groupeid == null)).ToList());


                gridControl1.ItemsSource = (Listefamilles);
                gridControl2.ItemsSource = (Listefamille2s);

               
                return;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return;
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null)
                {
                    return;
                }
                using (var dmcontext = new Galvalia.Model.departmentContext())
                {
                    // Setting groupeid to null returns the family to the unassigned list; the
                    // group id is not checked, because the left grid holds only this group's
                    // members.
                    dmcontext.Database.ExecuteSqlRaw("update familles set groupeid=null where familleid={0}", MyCurrentItem.familleid);
                }

                Listefamilles = ((mydbinit.mycontext.familles.AsNoTracking().Where(x => x.groupeid == mygroupeid)).ToList());
                Listefamille2s = ((mydbinit.mycontext.familles.AsNoTracking().Where(x => x.groupeid == null)).ToList());


                gridControl1.ItemsSource = (Listefamilles);
                gridControl2.ItemsSource = (Listefamille2s);


                return;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return;
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
            return;
        }
    }
}
