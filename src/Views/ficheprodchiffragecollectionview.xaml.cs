/*
 * Shows ficheprodchiffrage rows in a DevExpress grid and lets the user change their status, print
 * or edit them. When the control loads, one status button is built for each etatficheprod row.
 * Clicking a status button writes the new etatficheprodid to the database with raw SQL inside one
 * transaction. It then sets the same status on the grid items in memory and refreshes the view.
 * Printing and editing are passed on to the ficheprodchiffrageCollectionViewModel found in
 * DataContext. Most handlers catch exceptions and drop them; only a failed status update shows a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DevExpress.Data.Helpers;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using DevExpress.Xpf.Bars;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid.HitInfo;
using DevExpress.Mvvm.UI.Interactivity;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ficheprodchiffrageCollectionView.xaml
    /// </summary>
    public partial class ficheprodchiffrageCollectionView : UserControl
    {
        #region properties
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// This is expression-bodied with no setter, so every read returns DockState.Document.
        /// </summary>
        public Syncfusion.Windows.Tools.Controls.DockState State => Syncfusion.Windows.Tools.Controls.DockState.Document;
        #endregion
        #region constructeur
        public ficheprodchiffrageCollectionView()
        {
            // Catching here stops construction from failing, but if XAML loading throws partway,
            // named elements such as gridControl may stay unset.
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            // The value computed by conditional formatting is passed back as the cell's result,
            // and Handled marks the appearance as supplied by this handler.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
        #endregion

       

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens when DataContext is not the view model. The "0" argument is the
                // only difference from btprint2_Click, which passes "1".
                var Vm = DataContext as ficheprodchiffrageCollectionViewModel;
                if (Vm is null) return;
                Vm.Print("0");
            }
            catch (Exception)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var Vm = DataContext as ficheprodchiffrageCollectionViewModel;
                if (Vm is null) return;
                Vm.Print("1");
            }
            catch (Exception)
            {
            }
        }

        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                
                // The Tag holds a status id. Only the value whose string form is "3" leads to an
                // action below.
                object currentstatusid = e.Item.Tag;
                if (currentstatusid is null) return;
                List<long> Listids = new List<long>();
                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count>0) Listids = gridControl.SelectedItems.Cast<ficheprodchiffrage>().Select(x => x).Select(x => x.ficheprodchiffrageid).ToList();
                else if (gridControl.CurrentItem != null) Listids.Add((gridControl.CurrentItem as ficheprodchiffrage).ficheprodchiffrageid);
                // Comparing ToString() output means both an integer 3 and the string "3" match.
                if (currentstatusid.ToString() == "3")
                {

                    var Vm = DataContext as ficheprodchiffrageCollectionViewModel;
                    if (Vm is null) return;
                    // Edit is given the current row only, even when several rows are selected.
                    ficheprodchiffrage rset = gridControl.CurrentItem as ficheprodchiffrage;
                    if (rset != null) Vm.Edit(rset);
                }
            }
            catch (Exception)
            {

            }
        }
       

        private void Refreshdata_Closed(object sender, EventArgs e)
        {
            try
            {
                // Re-reads the grid's bound data after whatever raised Closed has finished.
                gridControl.RefreshData();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// BrushConverter accepts strings such as "#FF0000" or named colors. Null or unparsable
        /// input throws inside the try, so the method returns null.
        /// </summary>
        private System.Windows.Media.SolidColorBrush getcolor(string libcolor)
        {
            try
            {
                var converter = new System.Windows.Media.BrushConverter();

                return (SolidColorBrush)converter.ConvertFrom(libcolor);

            }
            catch (Exception)
            {

            }
            return null;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Statuses are read once when the control loads, ordered by id so the menu order
                // stays stable. AsNoTracking is used because they are only displayed. Each status
                // becomes a menu entry whose Tag holds its id, which Status_ItemClick reads back.
                liststatus = mydbinit.mycontext.etatficheprods.AsNoTracking().OrderBy(x => x.etatficheprodid).ToList();
                foreach (etatficheprod etatdemandeD in liststatus)
                {
                    // If couleurcode cannot be parsed, Background is null and the button keeps its
                    // default look.
                    BarButtonItem btstatus = new BarButtonItem()
                    {
                        Content = etatdemandeD.libelle,
                        Tag = etatdemandeD.etatficheprodid,
                        Background = getcolor(etatdemandeD.couleurcode),
                    };
                    btstatus.ItemClick += Status_ItemClick;
                    brStatus.Items.Add(btstatus);
                }
            }
            catch (Exception)
            {

            }
        }
        #region etat demande client
        /// <summary>
        /// This stays null until UserControl_Loaded fills it. Status_ItemClick uses it to find the
        /// status object that matches a clicked id.
        /// </summary>
        List<etatficheprod> liststatus;

        private void Status_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {

                object currentstatusid = e.Item.Tag;
                if (currentstatusid is null) return;
                // The Tag holds the etatficheprodid that UserControl_Loaded set, so parsing its
                // string form gives back that id.
                int selectstatus = int.Parse(currentstatusid.ToString());
                try
                {
                    List<long> Listids = new List<long>();
                    // The selection is used only when more than one row is selected. With zero or
                    // one selected row, only the current row's id is taken.
                    if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1) Listids = gridControl.SelectedItems.Cast<ficheprodchiffrage>().ToList().Select(x => x).Select(x => x.ficheprodchiffrageid).ToList();
                    else if (gridControl.CurrentItem != null) Listids.Add((gridControl.CurrentItem as ficheprodchiffrage).ficheprodchiffrageid);
                    // A new departmentContext is created here, separate from mydbinit.mycontext,
                    // so the updates run in their own connection and transaction.
                    using (departmentContext ctx = new departmentContext())
                    {
                        try
                        {
                            ctx.Database.BeginTransaction();
                            foreach (long id in Listids)
                            {

                                // EF Core turns {0} and {1} into DbParameters, so the values are
                                // not spliced into the SQL text. One UPDATE runs per id, and an
                                // empty list commits no change.
                                ctx.Database.ExecuteSqlRaw("update ficheprodchiffrages set etatficheprodid={0} where ficheprodchiffrageid={1}", selectstatus, id);

                            }
                            ctx.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // Rollback undoes any UPDATE already run, so no row keeps a partial
                            // change. The early return leaves the in-memory items as they were.
                            ctx.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                            return;
                        }
                    }
                
                  // The in-memory objects are updated so the grid shows the new status without
                  // reloading. With two ids selected, both items get the new id and the matching
                  // etatficheprod from liststatus. If no status matches, FirstOrDefault gives
                  // null.
                  if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 0)
                    {
                        etatficheprod etatficheprodC = liststatus.Where(x => x.etatficheprodid == selectstatus).FirstOrDefault();
                        foreach (object Item in gridControl.SelectedItems)
                        {
                            (Item as ficheprodchiffrage).etatficheprodid = selectstatus; 
                            (Item as ficheprodchiffrage).etatficheprod = etatficheprodC;
                        }
                    }
                    else if (gridControl.CurrentItem != null)
                    {
                        etatficheprod etatficheprodC = liststatus.Where(x => x.etatficheprodid == selectstatus).FirstOrDefault();
                        (gridControl.CurrentItem as ficheprodchiffrage).etatficheprodid = selectstatus;
                        (gridControl.CurrentItem as ficheprodchiffrage).etatficheprod = etatficheprodC;
                    }
                    // The view model's Refresh is used when DataContext is the view model.
                    // Otherwise the grid only re-reads its current data.
                    var vm = DataContext as ficheprodchiffrageCollectionViewModel;
                    if (vm != null) { vm.Refresh(); }
                    else gridControl.RefreshData();
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
