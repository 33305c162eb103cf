/*
 * Backs a screen for editing configfichesuiveuse rows: the grid lists them, picking a row fills an
 * edit panel, and commands add, update, delete and reorder rows. Listing and row selection go
 * through one lazily created departmentContext kept for the view model's life. Save, Rorder and
 * Delete each open a short-lived context with its own transaction. Reordering happens in two
 * steps: MoveRowUp and MoveRowDown swap ordre values in memory through the grid captured by
 * loadgrid, and only Rorder writes them to the database.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Galvalia.Localization;
namespace Galvalia.ViewModels
{
    public class configfichesuiveuseViewModel : ViewModelBase
    {

        private departmentContext _context;

        /// <summary>
        /// Created on first use and reused by every later read of Listedets until Annuler disposes
        /// it.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
        }
        private bool _showConfigPanel = true;
        /// <summary>
        /// The setter raises no change notification, so each caller that changes it calls
        /// RaisePropertyChanged("ShowConfigPanel") itself.
        /// </summary>
        public bool ShowConfigPanel
        {
            get { return _showConfigPanel; }
            set
            {
                _showConfigPanel = value;
            }
        }

        public virtual string TileEdit { get; set; }


        /// <summary>
        /// Starts with the edit panel hidden; it opens only through New or Edit.
        /// </summary>
        public configfichesuiveuseViewModel()
        {

            try
            {
                ShowConfigPanel = false;

                RaisePropertyChanged("ShowConfigPanel");
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        private configfichesuiveuse _SelectedConfig;
        public configfichesuiveuse SelectedConfig
        {
            get { return _SelectedConfig; }
            set
            {
                _SelectedConfig = value;
                RaisePropertyChanged("SelectedConfig");
            }
        }
        /// <summary>
        /// Starts a blank entry and marks it as an insert for Save.
        /// </summary>
        [Command]
        public void New()
        {
            try
            {
                #region
                var pre = SelectedConfig;
                SelectedConfig = null;
                SelectedConfig = new configfichesuiveuse();
                ShowConfigPanel = true;
                RaisePropertyChanged("ShowConfigPanel");
                TileEdit = "Nouveau paramètre";
                RaisePropertyChanged("TileEdit");
                IsNew = true;
                // Carries pageimpression, typeid and typelibelle over from the previous selection,
                // so several entries of the same type can be added in a row without entering them
                // again.
                if (pre != null)
                {
                    SelectedConfig.pageimpression = pre.pageimpression;
                    SelectedConfig.typeid = pre.typeid;
                    SelectedConfig.typelibelle = pre.typelibelle;
                }
                RaisePropertyChanged("SelectedConfig");
                #endregion
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        private configfichesuiveuse myCurrentItem;

        /// <summary>
        /// Set from the grid's current row; the setter acts only when the value actually changes.
        /// </summary>
        public configfichesuiveuse MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }

            set
            {
                if (myCurrentItem != value)
                {

                    myCurrentItem = value;
                    RaisePropertyChanged("MyCurrentItem");
                    // When the new value is null, SelectedConfig stays a fresh empty object and
                    // IsNew keeps its earlier value.
                    SelectedConfig = new configfichesuiveuse();
                    if (myCurrentItem != null)
                    {
                        // The panel edits the same instance as the grid row rather than a copy, so
                        // changes show in the row before Save runs.
                        SelectedConfig = myCurrentItem;
                        TileEdit = "Paramètre : " + myCurrentItem.paramname;
                        RaisePropertyChanged("TileEdit");
                        IsNew = false;
                    }
                    RaisePropertyChanged("SelectedConfig");
                }
            }
        }

        [Command]
        public void Edit()
        {
            try
            {
                // With no current row nothing happens; otherwise the panel shows the row that the
                // MyCurrentItem setter already put into SelectedConfig.
                if (MyCurrentItem == null) return;
                {
                    ShowConfigPanel = true;
                    RaisePropertyChanged("ShowConfigPanel");

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        public ObservableCollection<configfichesuiveuse> Listedets
        {
            get
            {
                // Each read runs a new query on the shared context, sorted by ordre descending,
                // and wraps it in a new collection. RaisePropertyChanged("Listedets") makes
                // bindings read it again.
                return new ObservableCollection<configfichesuiveuse>(mycontext.configfichesuiveuses.OrderByDescending(x => x.ordre));
            }
        }
        /// <summary>
        /// True after New, false after a non-null row is selected; Save uses it to choose between
        /// insert and update.
        /// </summary>
        private bool IsNew { get; set; }

        public SfDataGrid griddet { get; set; }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {


                // Keeps only the first grid passed in. MoveRowUp and MoveRowDown need this grid,
                // so loadgrid must have run before either of them.
                if (obj != null && griddet == null)
                { griddet = (SfDataGrid)obj; }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        #region [Command : Close SearchPanel]
        [Command]
        public void CloseSearchPanel()
        {
            ShowConfigPanel = false;
            RaisePropertyChanged("ShowConfigPanel");
        }
        #endregion [Command : Close SearchPanel]
        /// <summary>
        /// Swaps the ordre of the selected record with the one just above it in the grid view. It
        /// changes memory only; nothing is saved until Rorder.
        /// </summary>
        [Command]
        public void MoveRowUp(object obj)
        {
            try
            {
                #region row up

                #region
                var pre = myCurrentItem;
                var index = griddet.SelectedIndex;
                // The top row cannot move up. With no selection the index is -1, the record lookup
                // throws, and the message is shown.
                if (index == 0) return;
                _ = GridIndexResolver.ResolveToRowIndex(griddet, myCurrentItem);


                var itemUp = griddet.View.Records[index - 1].Data as configfichesuiveuse;

                var itemDown = griddet.View.Records[index].Data as configfichesuiveuse;

                var ordreDown = itemDown.ordre;

                var ordreUp = itemUp.ordre;
                // Example: the selected record at index 2 has ordre 5 and the one at index 1 has
                // ordre 7. After these two calls, index 1 holds 5 and index 2 holds 7. The values
                // are set through the view's property provider so the grid sees the change.
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[index - 1].Data, "ordre", ordreDown);
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[index].Data, "ordre", ordreUp);
                var x = Listedets.IndexOf(itemUp);
                Listedets.Remove(itemUp);
                Listedets.Remove(itemDown);
                itemDown.ordre = ordreUp;
                itemUp.ordre = ordreDown;
                Listedets.Insert(x, itemDown);
                Listedets.Insert(x + 1, itemUp);
                griddet.View.Refresh();
                // Restores the row that was current before the refresh.
                MyCurrentItem = pre;

                #endregion row up
                #endregion
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Mirror of MoveRowUp: swaps ordre with the record just below. The last row cannot move
        /// down.
        /// </summary>
        [Command]
        public void MoveRowDown(object obj)
        {
            try
            {
                #region row down

                #region
                var pre = myCurrentItem;

                var index = griddet.SelectedIndex;
                if (index == griddet.View.Records.Count - 1) return;
                var itemUp = griddet.View.Records[index + 1].Data as configfichesuiveuse;

                var itemDown = griddet.View.Records[index].Data as configfichesuiveuse;

                var ordreDown = itemDown.ordre;

                var ordreUp = itemUp.ordre;
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[index + 1].Data, "ordre", ordreDown);
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[index].Data, "ordre", ordreUp);
                var x = Listedets.IndexOf(itemUp);
                Listedets.Remove(itemUp);
                Listedets.Remove(itemDown);
                itemDown.ordre = ordreUp;
                itemUp.ordre = ordreDown;
                // Example: itemDown at 2 and itemUp at 3 give x = 3. After both are removed,
                // inserting itemDown at 2 and then itemUp at 2 leaves itemUp at 2 and itemDown at
                // 3.
                Listedets.Insert(x - 1, itemDown);
                Listedets.Insert(x - 1, itemUp);
                griddet.View.Refresh();
                MyCurrentItem = pre;

                #endregion row down
                #endregion
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Writes SelectedConfig through a new context, either inserting a copy of its fields or
        /// updating the row in place. It does nothing when SelectedConfig is null.
        /// </summary>
        [Command]
        public void Save(object obj)
        {
            try
            {

                { if (SelectedConfig == null) return; }



                var last = Listedets.LastOrDefault();
                if (last != null)
                {
                    _ = last.ordre;
                }

                using (var ctx = new departmentContext())
                {
                    try
                    {
                        ctx.Database.BeginTransaction();
                        if (IsNew)
                        {
                            // A new entity is built from the panel's fields, so the object being
                            // edited is never added itself.
                            ctx.configfichesuiveuses.Add(new configfichesuiveuse()
                            {
                                paramname = SelectedConfig.paramname,
                                paramvalue = SelectedConfig.paramvalue,
                                typeid = SelectedConfig.typeid,
                                typelibelle = SelectedConfig.typelibelle,
                                pageimpression = SelectedConfig.pageimpression,
                                ordre = SelectedConfig.ordre,
                            });
                        }
                        else
                        {
                            {
                                // The selected row is attached to the new context and marked
                                // Modified, so every mapped column of the row is written, not just
                                // the changed ones.
                                ctx.configfichesuiveuses.Attach(SelectedConfig);
                                ctx.Entry(SelectedConfig).State = EntityState.Modified;
                            }

                        }
                        ctx.SaveChanges();
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // A failed save is rolled back and the error is passed to the outer
                        // handler, which shows it. The list is not refreshed and no new entry is
                        // started.
                        ctx.Database.RollbackTransaction();
                        throw;
                    }


                    // Only reached on success. The list is re-read, and New prepares the next
                    // entry with the type fields carried over.
                    RaisePropertyChanged("Listedets");
                    New();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves the displayed order: each row's current ordre is written to the database.
        /// </summary>
        [Command]
        public void Rorder(object arr)
        {
            try
            {
                // An empty list skips the prompt, and answering anything but Yes leaves the
                // database unchanged.
                if (!Listedets.Any()) return;
                if (DXMessageBox.Show("Modification ordre", "Voulez vous Enregistrer l'ordre affiché ?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        ctx.Database.BeginTransaction();
                        // Every row is written with its current ordre, one UPDATE per row, all in
                        // a single transaction. If any row fails, the whole set is rolled back and
                        // the error is shown.
                        foreach (var item in Listedets)
                        {
                            var order = item.ordre;
                            _ = ctx.Database
                            .ExecuteSqlRaw("update configfichesuiveuses set ordre={0} where configfichesuiveuseid={1} ", order, item.configfichesuiveuseid);
                        }
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        ctx.Database.RollbackTransaction();
                        throw;
                    }
                }

            }

            catch (Exception ex)
            {
                // Unlike the other commands, errors here are shown with the standard WPF
                // MessageBox as an error icon.
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Deletes the current row by its key after a Yes confirmation; with no current row nothing
        /// happens.
        /// </summary>
        [Command]
        public void Delete()
        {
            try
            {

                if (MyCurrentItem == null) return;
                if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Voulez vous supprimer la ligne sélectionnée", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        ctx.Database.BeginTransaction();
                        _ = ctx.Database.ExecuteSqlRaw("delete from configfichesuiveuses  where configfichesuiveuseid={0}", MyCurrentItem.configfichesuiveuseid);
                        ctx.Database.CommitTransaction();
                        // The list is re-read only after the commit succeeds.
                        RaisePropertyChanged("Listedets");
                    }
                    catch (Exception)
                    {
                        // A failure is rolled back and the list is left as it was.
                        ctx.Database.RollbackTransaction();
                    }
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the screen by removing its menu entry and disposing the shared context. Listedets
        /// reads through that context, so this must be the last command used.
        /// </summary>
        [Command]
        public void Annuler()
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("configfichesuiveuseView");
                mycontext.Dispose();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
