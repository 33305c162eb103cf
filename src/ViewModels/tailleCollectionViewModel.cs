/*
 * Lists taille records sorted by ordre and edits one at a time. Selecting a row binds it as
 * Selectedtaille, and the save command inserts or updates it after checking that no other taille
 * has the same taillelibelle. Rows can be moved up or down in the Syncfusion grid captured by
 * loadgrid; a move swaps the ordre values of two neighbours in memory only. Rorder then writes
 * each loaded row's current ordre back to the tailles table in one transaction. Delete refuses a
 * taille that a produit2 references and otherwise removes it with raw SQL.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class tailleCollectionViewModel : CollectionViewModel<Galvalia.Model.taille, int, IdepartmentContextUnitOfWork>
    {
        public static tailleCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new tailleCollectionViewModel(unitOfWorkFactory));
        }

        public Galvalia.Model.taille TailleInfo = new Galvalia.Model.taille();

        /// <summary>
        /// Backing field for mycontext, created on first use and then kept for the life of the view
        /// model.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        /// <summary>
        /// Loading ordered by ordre makes list position follow ordre, which the move commands and
        /// Rorder rely on.
        /// </summary>
        protected tailleCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.tailles, query => query.OrderBy(t => t.ordre))
        {

           
            var inpc = this as INotifyPropertyChanged;
            if (inpc != null)
                inpc.PropertyChanged += Inpc_PropertyChanged;
            _saveTailleCommand = new RelayCommand(ExecuteSaveTaille, SaveTailleCanExecute);


            ViewLoadedCommand = new DelegateCommand(ExecuteViewLoadedCommand);

            // Runs the selection hook once at construction, so a blank Selectedtaille with ISNEW
            // true is bound before any row is chosen.
            this.UpdateSelectedEntity();


         
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           


        }
        public ICommand ViewLoadedCommand { get; private set; }
        private void ExecuteViewLoadedCommand()
        {

            try
            {


                Refresh();



            }
            catch (Exception ex)
            {

            }








        }



        public override void Delete(taille projectionEntity)
        {
            try
            {
                if (projectionEntity == null)
                {
                    return;
                }

                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }


                // Any produit2 row whose tailleid matches blocks the delete; this check runs on
                // the long-lived mycontext, while the delete itself uses a fresh context.
                if (mycontext.produit2s.Where(x => x.tailleid == projectionEntity.tailleid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible  Taille Utilisé");
                    return;
                }


                using (departmentContext mycontext2 = new departmentContext())
                {
                    try
                    {


                        mycontext2.Database.BeginTransaction();
                        // ExecuteSqlRaw sends the {0} placeholder to the database as a parameter
                        // rather than pasting it into the SQL text.
                        var result = mycontext2.Database.ExecuteSqlRaw("delete from tailles  where tailleid={0} ", projectionEntity.tailleid);
                        mycontext2.Database.CommitTransaction();




                    }
                    catch (Exception ex)
                    {
                        // A failed delete is rolled back without any message, and the list is
                        // still refreshed below.
                        mycontext2.Database.RollbackTransaction();
                    }
                }

                Refresh();








            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        public Syncfusion.UI.Xaml.Grid.SfDataGrid griddet { get; set; }
        /// <summary>
        /// Keeps the first SfDataGrid passed as the command parameter; later calls leave griddet
        /// unchanged, and a parameter of another type raises a cast error that is shown in a
        /// message box.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {



                if (obj != null)
                {
                    if (griddet == null)
                    {
                        griddet = (Syncfusion.UI.Xaml.Grid.SfDataGrid)obj;
                    }


                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

        }
        /// <summary>
        /// Reads a named property by reflection and converts it to int; a missing property, a null
        /// object or a failed conversion all give 0, and a null value also converts to 0.
        /// </summary>
        private int getmyvalue3(object myObject, string nameproperty)
        {
            try
            {



                PropertyInfo Propinfo = myObject.GetType().GetProperty(nameproperty);
                if (Propinfo == null) { return 0; }
                return Convert.ToInt32(Propinfo.GetValue(myObject, null));
            }
            catch (Exception ex)
            {

                return 0;
            }





        }
        /// <summary>
        /// Writes a named property by reflection; a missing property or a failed set is ignored
        /// without notice.
        /// </summary>
        private void setmyvalue(object myObject, string nameproperty, object myval)
        {

            try
            {


                PropertyInfo Propinfo = myObject.GetType().GetProperty(nameproperty);
                if (Propinfo == null) { return; }
                Propinfo.SetValue(myObject, myval, null);
            }
            catch (Exception ex)
            {


            }



        }
        [Command]
        public void MoveRowUp(object obj)
        {
            try
            {
                var olditem = this.SelectedEntity;

                // Worked case: with rows X (ordre 1), A (2) and B (3), and B selected at index 2,
                // myitem1 is A and myitem3 is B. A then gets ordre 3, B gets 2, and Entities
                // becomes X, B, A.
                var index = griddet.SelectedIndex;
                // The top row has nothing above it, so index 0 does nothing.
                if (index == 0) { return; }
                var rowindex = griddet.ResolveToRowIndex(this.SelectedEntity);
                var myitem1 = griddet.View.Records[index - 1].Data as Galvalia.Model.taille;
                var myitem3 = griddet.View.Records[index].Data as Galvalia.Model.taille;

                var myvaleur = getmyvalue3(myitem3, "ordre");
                var myvaleur2 = getmyvalue3(myitem1, "ordre");
                // Both the grid records and the items in Entities get the swapped ordre values.
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[index - 1].Data, "ordre", myvaleur);
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[index].Data, "ordre", myvaleur2);
                // Both items are removed and reinserted at the upper item's former position in
                // swapped order; this assumes the grid's record order matches Entities.
                var newind = Entities.IndexOf(myitem1);
                Entities.Remove(myitem1); Entities.Remove(myitem3);
                setmyvalue(myitem3, "ordre", myvaleur2);
                setmyvalue(myitem1, "ordre", myvaleur);
                Entities.Insert(newind, myitem3);
                Entities.Insert(newind + 1, myitem1);
                griddet.View.Refresh();


                // Restores the selection to the moved row; the new order stays in memory until
                // Rorder saves it.
                SelectedEntity = olditem;


            }
            catch (Exception et)
            {
                MessageBox.Show(et.Message);
            }
        }
        [Command]
        public void MoveRowDown(object obj)
        {
            try
            {
                var olditem = this.SelectedEntity;
                var index = griddet.SelectedIndex;
                // The last row cannot move down, so the method returns.
                if (index == griddet.View.Records.Count - 1) { return; }
                var myitem1 = griddet.View.Records[index + 1].Data as Galvalia.Model.taille;
                var myitem3 = griddet.View.Records[index].Data as Galvalia.Model.taille;

                var myvaleur = getmyvalue3(myitem3, "ordre");
                var myvaleur2 = getmyvalue3(myitem1, "ordre");
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[index + 1].Data, "ordre", myvaleur);
                griddet.View.GetPropertyAccessProvider().SetValue(griddet.View.Records[index].Data, "ordre", myvaleur2);
                var newind = Entities.IndexOf(myitem1);
                Entities.Remove(myitem1); Entities.Remove(myitem3);

                setmyvalue(myitem3, "ordre", myvaleur2);
                setmyvalue(myitem1, "ordre", myvaleur);
                // The second insert at the same index pushes myitem3 after myitem1. With X, A, B
                // and A selected, newind is 2 and the list shrinks to X. A goes in at 1, then B at
                // 1, giving X, B, A.
                Entities.Insert(newind - 1, myitem3);
                Entities.Insert(newind - 1, myitem1);
                griddet.View.Refresh();

                SelectedEntity = olditem;


            }
            catch (Exception et)
            {
                MessageBox.Show(et.Message);
            }
        }
        [Command]
        public void Rorder(object arr)
        {

            try
            {
                if (!Entities.Any()) { return; }


                // Nothing is written unless the user answers Yes.
                if (DXMessageBox.Show("Modification ordre", "Voulez vous Enregistrer l'ordre affiché ?",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { return; };




                using (departmentContext mycontext2 = new departmentContext())
                {
                    try
                    {
                        mycontext2.Database.BeginTransaction();


                        // Writes the in-memory ordre of each loaded row as one parameterised
                        // UPDATE per row inside a single transaction, so after a move both swapped
                        // rows get their new values along with the unchanged ones.
                        foreach (var item in this.Entities)
                        {
                            var oritem = item.ordre;
                            var result = mycontext2.Database.ExecuteSqlRaw("update tailles set ordre={0} where tailleid={1} ", oritem, item.tailleid);


                        }





                        mycontext2.Database.CommitTransaction();



                    }
                    catch (Exception ep)
                    {
                        // A failed save is rolled back and the error is shown to the user.
                        mycontext2.Database.RollbackTransaction();
                        MessageBox.Show(ep.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Setting SelectedEntity to null does not run the selection hook if it was already null,
        /// so UpdateSelectedEntity is called to bind a blank taille with ISNEW true.
        /// </summary>
        public override void New()
        {

            this.SelectedEntity = null;



            this.UpdateSelectedEntity();

        }

        /// <summary>
        /// The empty override replaces the base Edit, so a row is edited in place on Selectedtaille
        /// and written only by the save command.
        /// </summary>
        public override void Edit(taille projectionEntity)
        {

        }


        /// <summary>
        /// Created lazily on first read and reused afterwards; the setter replaces it and raises a
        /// change for mycontext.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Galvalia.Model.departmentContext()); }
            set
            {
                _context = value;
                this.RaisePropertyChanged(x => x.mycontext);
            }
        }

        protected override void OnSelectedEntityChanged()
        {
            base.OnSelectedEntityChanged();
            Busy = false;

            if (this.SelectedEntity != null)
            {
                // The list's own row instance is bound for editing, so form changes show in that
                // row before they are saved.
                this.Selectedtaille = this.SelectedEntity;


             

                ISNEW = false;
                // The title uses the libelle; for example, a taille named "XL" gives "Détails
                // Taille:XL".
                TileEdit = "Détails Taille:" + this.SelectedEntity.taillelibelle;
            }
            else
            {
                this.Selectedtaille = new Galvalia.Model.taille();

              
                ISNEW = true;
                TileEdit = "Taille:Nouveau";
            }
            this.RaisePropertyChanged(x => x.TileEdit);
        }
        public override void UpdateSelectedEntity()
        {
            try
            {
                base.UpdateSelectedEntity();
                OnSelectedEntityChanged();

            }
            catch (Exception er)
            {
               
            }
        }

        public virtual taille Selectedtaille { get; set; }
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// True while Selectedtaille is a blank object not yet inserted; it decides between insert
        /// and update on save.
        /// </summary>
        public virtual bool ISNEW { get; set; }


         /// <summary>
         /// Cleared on every selection change and read by MyCanExecutePredicate.
         /// </summary>
         bool Busy;

        private RelayCommand _saveTailleCommand;

        public RelayCommand SaveTailleCommand
        {
            get
            {
                return _saveTailleCommand;
            }

            set
            {
                _saveTailleCommand = value;
            }
        }
        public bool CommandEnabled { get; set; }

        private void ExecuteSaveTaille(object o)
        {
            try
            {
                if (ISNEW)
                {
                    using (departmentContext mycontext2 = new departmentContext())
                    {
                        // A new taille is refused when any row already has the same taillelibelle.
                        if (mycontext2.tailles.Where(x => x.taillelibelle == Selectedtaille.taillelibelle).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Taille Existe Déja");
                            return;
                        }
                        // Only the four editable fields are copied into a fresh entity so the
                        // database assigns tailleid, which is copied back after SaveChanges.
                        var added = new Galvalia.Model.taille
                        {
                            taillelibelle = Selectedtaille.taillelibelle,
                            description = Selectedtaille.description,
                            ordre = Selectedtaille.ordre,
                            bloque = Selectedtaille.bloque
                        };
                        mycontext2.tailles.Add(added);
                        mycontext2.SaveChanges();
                        Selectedtaille.tailleid = added.tailleid;
                    }
                }
                else
                {

                    using (departmentContext mycontext2 = new departmentContext())
                    {


                        // Excluding the edited row's own id lets a taille keep its name: renaming
                        // id 5 to "L" fails only if another id, such as 3, is already "L".
                        if (mycontext2.tailles.Where(x => x.taillelibelle == Selectedtaille.taillelibelle && x.tailleid != Selectedtaille.tailleid).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Taille Existe Déja");
                            return;
                        }
                        // Attach plus Modified updates every mapped column of the row by its key,
                        // without loading the row first.
                        mycontext2.tailles.Attach(Selectedtaille);
                        mycontext2.Entry(Selectedtaille).State = EntityState.Modified;

                        mycontext2.SaveChanges();
                    }
                }





            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {

                // Runs even when a duplicate made the method return, so the list reloads, then the
                // selection is set back to the edited instance once it has an id.
                Refresh();
                // Reselecting runs OnSelectedEntityChanged, which sets ISNEW to false, so saving
                // the same instance again updates rather than inserts. A rejected new taille keeps
                // id 0 and stays in new mode.
                if (Selectedtaille.tailleid != 0)
                    this.SelectedEntity = Selectedtaille;
            }









        }
        /// <summary>
        /// The command needs a selected taille with a non-empty taillelibelle; an empty name keeps
        /// it disabled.
        /// </summary>
        private bool SaveTailleCanExecute(object o)
        {

            if (Selectedtaille == null || string.IsNullOrEmpty(Selectedtaille.taillelibelle))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same test as SaveTailleCanExecute, but it also returns false while Busy is true.
        /// </summary>
        bool MyCanExecutePredicate()
        {
            if (Selectedtaille == null || string.IsNullOrEmpty(Selectedtaille.taillelibelle) || Busy)
            {
                return false;
            }
            return true;
        }
    }

}
