/*
 * Lists price tariffs in a grid and edits the selected one through a form beside it. remplirgrid
 * reloads the list without tracking, ordered by tarifid, and clears the form. Selecting a row
 * copies it into the form and into MyCurrentItem. btsave_Click uses MyCurrentItem to choose
 * between inserting a new tariff (when it is null) and updating the selected one. Deletion refuses
 * tarifid 1 and any tariff still referenced by product tariffs or clients. Each write opens its
 * own departmentContext and then reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for tarifView.xaml
    /// </summary>
    public partial class tarifView : UserControl
    {
       
        private bool ISADD { get; set; }
        public List<tarif> Listetarifs { get; set; }

        public tarifView()
        {
            try
            {
                InitializeComponent();
                remplirgrid();
            }
            catch (Exception)
            { }
        }


        void remplirgrid()
        {
            try
            {
                // AsNoTracking returns detached objects, so changes made to them in the grid are
                // not saved through this context; every save goes through btsave_Click.
                Listetarifs = mydbinit.mycontext.tarifs.AsNoTracking().OrderBy(x => x.tarifid).ToList();

                gridControl.ItemsSource = Listetarifs;
                // Clearing both the grid's current item and MyCurrentItem puts the form in
                // new-tariff mode, so the next save inserts. The remise editor is not reset here.
                gridControl.CurrentItem = null;
                MyCurrentItem = null;
                txtlibelle.Text = "";
                txtdescripton.Text = "";
                txtbloque.IsChecked = false;
                grpligne.Header = "Nouveau Tarif";
            }
            catch (Exception)
            { }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Resets the form to new-tariff mode. MyCurrentItem is not cleared directly here; the
        /// CurrentItemChanged handler below nulls it when the grid's current item becomes null.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                ISADD = true;
                gridControl.CurrentItem = null;
                txtlibelle.Text = "";
                txtdescripton.Text = "";
                txtbloque.IsChecked = false;
                grpligne.Header = "Nouveau Tarif";
            }
            catch (Exception)
            { }
        }
        public tarif MyCurrentItem { get; set; }
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selected tariff there is nothing to delete.
                if (MyCurrentItem == null) return;
                // Tariff 1 can never be deleted, and btsave_Click also restricts how it is
                // updated.
                if (MyCurrentItem.tarifid == 1)
                {
                    DXMessageBox.Show("Opération non autorisé !");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                using (var MyContent = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        // Finding a single product-tariff row that references this tariff is
                        // enough to block deletion. Returning here leaves the grid and the form
                        // unchanged.
                        if (MyContent.produittarifs.Where(x => x.tarifid == MyCurrentItem.tarifid).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Tarif utilisé !");
                            return;
                        }
                        if (MyContent.clients.Where(x => x.tarifid == MyCurrentItem.tarifid).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Tarif utilisé par des clients !");
                            return;
                        }
                        // The delete runs in a transaction. On any exception it is rolled back
                        // without a message, and the grid is still reloaded below.
                        MyContent.Database.BeginTransaction();
                        MyContent.Database.ExecuteSqlRaw("delete from tarifs  where tarifid=" + MyCurrentItem.tarifid.ToString() + " ");
                        MyContent.Database.CommitTransaction();

                    }
                    catch (Exception)
                    {
                        MyContent.Database.RollbackTransaction();
                    }
                }
                // Reloading and resetting removes the deleted row and stops MyCurrentItem from
                // pointing at it.
                remplirgrid();
                Button_Click_1(sender, e);

            }
            catch (Exception)
            { }
        }

        private void btclose_Click( object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("tarifView");
            }
            catch (Exception)
            {}
        }

        private void btsave_Click( object sender, RoutedEventArgs e)
        {
            try
            {
                // A null MyCurrentItem means the form describes a new tariff. tarifid is not set
                // here and is left to the database to assign.
                if (MyCurrentItem == null)
                {
                    using (var MyContent = new Galvalia.Model.departmentContext())
                    {
                        
                        MyContent.tarifs.Add(new tarif()
                        {
                            libelle = txtlibelle.Text,
                            description = txtdescripton.Text,

                            isbloque = txtbloque.IsChecked.Value,
                            remise = txtremise.Value
                        });

                        MyContent.SaveChanges();

                    }
                }
                else
                {
                    // For tariff 1, the update is refused while the blocked box is unchecked, so
                    // it can only be saved with the box checked.
                    if (MyCurrentItem.tarifid == 1 & txtbloque.IsChecked == false)
                    {
                        DXMessageBox.Show("opération non autorisé");
                        return ;
                    }
                    using (var MyContent = new Galvalia.Model.departmentContext())
                    {

                        // ExecuteSqlRaw sends the {0}..{4} placeholders as database parameters
                        // instead of splicing them into the text. A null text box is saved as an
                        // empty string.
                        MyContent.Database.ExecuteSqlRaw("update tarifs set libelle={0},remise={1},description={2},isbloque={3} where tarifid={4}",
                            txtlibelle.Text ?? "", txtremise.Value, txtdescripton.Text ?? "", txtbloque.IsChecked.Value, MyCurrentItem.tarifid);


                        MyContent.SaveChanges();


                    }
                }
               
                // Reloading clears MyCurrentItem, so after any save the form is back in new-tariff
                // mode.
                remplirgrid();
            }
            catch (Exception ex)
            {
                // Save errors are shown to the user instead of being swallowed. These include the
                // InvalidOperationException from IsChecked.Value when the box's IsChecked is null.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the selected tier into the form, including its remise.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                {

                    // The grid's source is the list built by remplirgrid, so this is the same
                    // tarif instance that the row displays.
                    MyCurrentItem = (gridControl.CurrentItem as tarif);

                    txtlibelle.Text = MyCurrentItem.libelle;
                   txtdescripton.Text = MyCurrentItem.description;
                    txtbloque.IsChecked = MyCurrentItem.isbloque;
                    // remise is converted to decimal to match the editor's Value type.
                    txtremise.Value = Convert.ToDecimal(MyCurrentItem.remise);
                    grpligne.Header = MyCurrentItem.libelle;

                }
                else
                {
                    // Clearing MyCurrentItem makes the next save an insert. The remise value and
                    // the group header keep their previous contents.
                    MyCurrentItem = null;

                    txtlibelle.Text = "";
                    txtdescripton.Text = "";
                    txtbloque.IsChecked = false;

                }

            }
            catch (Exception)
            {
            }
        }

    }
}
